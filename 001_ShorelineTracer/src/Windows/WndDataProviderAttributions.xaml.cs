/*
 * A WPF dialog for editing the data provider attributions, each a name, a URL and an optional
 * note, held in the shared ClassDataProviderAttributions.List store. Each entry is shown as a
 * button inside a ListViewItem; selecting an entry copies it into the three text boxes, and
 * clicking its button also opens its URL through the shell. The text-change handlers switch
 * between the Add and Commit buttons according to the adding flag, while selectBusy silences them
 * as a selection fills the fields. Add, Commit and Delete change the store and rebuild the list
 * through LoadAttributions, which seeds a default entry when the store is empty. On closing, the
 * store is written to the document folder, and the window bounds go to the session settings when a
 * session exists.
 */
using Microsoft.Web.WebView2.Core;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Shoreline_Tracer.Windows
{
     public partial class WndDataProviderAttributions : Window
     {
          #region Enumerations

          #endregion Enumerations

          #region Constants

          #endregion Constants

          #region Structures

          #endregion Structures

          #region ClassMembers

          #endregion ClassMembers

          #region Constructors

          /// <summary>
          /// Error log for this window; load and settings failures are written here rather than
          /// shown to the user.
          /// </summary>
          readonly ClassLog Log = new ("WndDataProviderAttributions");
          /// <summary>
          /// True while ListView_SelectionChanged is filling the text boxes, so the three
          /// TextChanged handlers return at once instead of reacting to the programmatic edits. It
          /// stays true until the owner's redraw completes, so typing during that await is ignored
          /// as well.
          /// </summary>
          bool selectBusy;
          /// <summary>
          /// Chooses which button a note or URL edit enables: Add when true, Commit when false.
          /// </summary>
          bool adding;

          /// <summary>
          /// Per-session window placement, read in Window_Loaded and written in Window_Closing.
          /// </summary>
          protected ClassSettings settings = new ();

          /// <summary>
          /// An optional name pre-fills the name box once the list has been built.
          /// </summary>
          public WndDataProviderAttributions (string name = "")
          {
               InitializeComponent();

               // Needs MainWindow.Object to be set before the dialog is created; Owner is later
               // cast to MainWindow to request redraws.
               Owner = MainWindow.Object;

               try
               {
                    // A failure here leaves the list empty or partial and is only logged, so the
                    // dialog still opens.
                    LoadAttributions();
               }
               catch (Exception ex)
               {
                    Log.Write(true, "@E32.001", ex.Message);
               }

               // Filled in after LoadAttributions so that a name matching an entry can be looked
               // up against the loaded list.
               if (!string.IsNullOrWhiteSpace(name))
               {
                    tbAttributionName.Text = name.Trim();
               }
          }

          /// <summary>
          /// Escape cancels the dialog and F1 opens this window's help page; other keys pass
          /// through unhandled.
          /// </summary>
          private void Keyboard_PreviewKeyDown (object sender, System.Windows.Input.KeyEventArgs e)
          {
               if (e.Key == System.Windows.Input.Key.Escape)
               {
                    // Assigning DialogResult closes a window shown with ShowDialog, so Escape both
                    // cancels and closes.
                    DialogResult = false;
                    e.Handled = true;
               }

               else if (e.Key == System.Windows.Input.Key.F1)
               {
                    ClassHelp.Show("WndDataProviderAttributions");
                    e.Handled = true;
               }
          }

          /// <summary>
          /// Both arguments are unused, which lets TextBox_NameChanged call this with nulls to
          /// refresh the fields for an item that is already selected.
          /// </summary>
          private async void ListView_SelectionChanged (object sender, SelectionChangedEventArgs _1)
          {
               // Set before any field is touched, because assigning the three Text properties
               // below would otherwise run the change handlers and switch the buttons.
               selectBusy = true;

               if (listView.SelectedItem is ListViewItem lvi)
               {
                    if (lvi.Content is Button button)
                    {
                         // The button's content is the entry name, which is also the key in the
                         // store.
                         var name = (string)button.Content;

                         // Clearing the selection, or a name missing from the store, changes
                         // nothing here and leaves the fields as they were.
                         if (ClassDataProviderAttributions.List.TryGetValue(name, out var attribution))
                         {
                              if (attribution == null)
                              {
                                   bnDelete.IsEnabled = false;
                              }

                              else
                              {
                                   bnDelete.IsEnabled = true;

                                   adding = false;

                                   // Runs before the fields are filled so the note and URL boxes
                                   // are enabled and Add and Commit start disabled for the loaded
                                   // entry.
                                   EnableSourceData();

                                   tbAttributionName.Text = attribution.Name;
                                   tbAttributionNote.Text = attribution.Note;
                                   tbAttributionURL.Text = attribution.URL;

                                   bnUnselect.IsEnabled = true;

                                   tbStatus.Text = "";

                                   // Everything above runs synchronously, so callers that read the
                                   // text boxes right after changing the selection see the
                                   // selected entry's values.
                                   await ((MainWindow)Owner).RedrawAsync();
                              }
                         }
                    }
               }

               // Reached only after the redraw finishes; until then edits in the text boxes are
               // ignored.
               selectBusy = false;
          }

          /// <summary>
          /// Rebuilds the list view from the store; it is called after every change to the store so
          /// the buttons match its keys.
          /// </summary>
          private void LoadAttributions ()
          {
               listView.Items.Clear();

               // The store is never left empty: a GoogleMaps entry is added whenever it has no
               // entries, including after the last entry is deleted.
               if (ClassDataProviderAttributions.List.Count == 0)
               {
                    ClassDataProviderAttributions.Add("GoogleMaps", "https://maps.google.com", "GoogleMaps png-image tiles");
               }

               // Add reuses the existing store entry for each key, so this loop only creates
               // buttons and adds nothing to the store.
               foreach (var key in ClassDataProviderAttributions.List.Keys)
               {
                    var item = ClassDataProviderAttributions.List[key];

                    Add(item.Name, item.URL, item.Note);
               }
          }

          /// <summary>
          /// Returns without doing anything for a blank name. For a new name it stores a new item;
          /// for an existing name it keeps the stored item and still adds a button, so each call
          /// creates one more button.
          /// </summary>
          private void Add (string name, string url, string note = "")
          {
               if (string.IsNullOrWhiteSpace(name))
               {
                    return;
               }

               ClassDataProviderAttributionItem item;

               // The button below takes its tooltip and tag from the url and note arguments, not
               // from the stored item.
               if (ClassDataProviderAttributions.List.ContainsKey(name))
               {
                    item = ClassDataProviderAttributions.List[name];
               }

               else
               {
                    item = new ClassDataProviderAttributionItem(name, url, note);

                    ClassDataProviderAttributions.List.Add(name, item);
               }

               // The width of listView.Width minus 46 must match the value Window_SizeChanged
               // applies, or the buttons would change size on the first resize.
               Button button = new ()
               {
                    Content = name,
                    Width = listView.Width - 46,
                    Margin = new Thickness(32, 0, 0, 0),
                    Padding = new Thickness(4, 0, 4, 0),
                    Background = Brushes.LightGreen,
                    BorderBrush = Brushes.Black,
                    BorderThickness = new Thickness(1),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left,
                    ToolTip = url,
                    Tag = note,

               };

               // The button's click both selects its row and opens the URL, see
               // Button_AttributionsOpen.
               button.Click += Button_AttributionsOpen;

               ListViewItem lvi = new ()
               {
                    Content = button,
               };

               // The ListViewItem is the parent of the button, which Button_AttributionsOpen
               // relies on to select the row.
               _ = listView.Items.Add(lvi);
          }

          /// <summary>
          /// Resets the editor for a typed name: it clears and disables the note and URL boxes and
          /// both Add and Commit, then enables the buttons again according to whether the name is
          /// in the store.
          /// </summary>
          private void SetTileSourceName (string name)
          {
               bnCommit.Background = null;
               bnCommit.IsEnabled = false;

               bnAdd.Background = null;
               bnAdd.IsEnabled = false;

               tbAttributionNote.IsEnabled = false;
               tbAttributionNote.Text = "";

               tbAttributionURL.IsEnabled = false;
               tbAttributionURL.Text = "";

               bnUnselect.IsEnabled = false;

               bnDelete.IsEnabled = false;

               // A blank name also clears the list selection so no entry appears to be edited.
               if (string.IsNullOrWhiteSpace(name))
               {
                    listView.SelectedItem = null;

                    tbStatus.Text = "Enter or select the source name . . .";

                    return;
               }

               // A name not in the store offers Add; the note and URL boxes stay disabled until
               // Button_Add enables them.
               if (!ClassDataProviderAttributions.List.ContainsKey(name)) // Source name does not exist.
               {
                    tbStatus.Text = "Add the new provider . . .";

                    bnAdd.Background = Brushes.LightGreen;
                    bnAdd.IsEnabled = true;
               }

               else
               {
                    tbStatus.Text = "Update the provider data . . .";

                    bnCommit.Background = Brushes.LightGreen;
                    bnCommit.IsEnabled = false;
               }
          }

          /// <summary>
          /// Deletes the entry from the store and rebuilds the list; Save is highlighted because
          /// the store now differs from the last saved state.
          /// </summary>
          private void Remove (string name)
          {
               // The items are cleared before the store entry is removed so the name box cleared
               // below cannot match a row that is about to go.
               listView.Items.Clear();

               ClassDataProviderAttributions.Remove(name);

               tbAttributionName.Text = "";

               bnCommit.Background = null;
               bnCommit.IsEnabled = false;

               bnSave.Background = Brushes.LightGreen;
               bnSave.IsEnabled = true;

               // If this removed the last entry, the reload seeds the default entry again.
               LoadAttributions();
          }

          /// <summary>
          /// Puts the editor into the state for an existing entry: the fields can be edited,
          /// Unselect and Delete are available, and Add and Commit wait for an edit.
          /// </summary>
          private void EnableSourceData ()
          {
               bnAdd.Background = null;
               bnAdd.IsEnabled = false;
               bnCommit.Background = null;
               bnCommit.IsEnabled = false;
               bnUnselect.IsEnabled = true;
               bnDelete.IsEnabled = true;
               tbAttributionNote.IsEnabled = true;
               tbAttributionURL.IsEnabled = true;
          }

          /// <summary>
          /// Typing a name matches it against the store on each keystroke: an exact match selects
          /// that row, anything else resets the editor via SetTileSourceName.
          /// </summary>
          private void TextBox_NameChanged (object sender, TextChangedEventArgs _1)
          {
               // Selection-driven changes to the name are ignored so they do not loop back into
               // selection.
               if (selectBusy)
               {
                    return;
               }

               tbStatus.Text = "";

               var name = tbAttributionName.Text.Trim();

               // The comparison is on the trimmed text and is case-sensitive, so "googlemaps" does
               // not select "GoogleMaps".
               if (ClassDataProviderAttributions.List.ContainsKey(name))
               {
                    foreach (ListViewItem item in listView.Items)
                    {
                         if (item.Content is Button button)
                         {
                              if (name == (string)button.Content)
                              {
                                   // Setting IsSelected on a row that is already selected raises
                                   // no SelectionChanged, so the handler is called directly to
                                   // reload the fields.
                                   if (item.IsSelected)
                                   {
                                        ListView_SelectionChanged(null, null);
                                   }

                                   else
                                   {
                                        item.IsSelected = true;
                                   }

                                   break;
                              }
                         }
                    }
               }

               else
               {
                    // For example, typing "OSM" when only "GoogleMaps" exists clears the note and
                    // URL and enables Add.
                    SetTileSourceName(name);
               }
          }

          /// <summary>
          /// Any note edit enables Add while adding is true and Commit otherwise;
          /// TextBox_UrlChanged uses the same logic and the two should stay in step.
          /// </summary>
          private void TextBox_NoteChanged (object sender, TextChangedEventArgs _1)
          {
               if (selectBusy)
               {
                    return;
               }

               // adding is true only between Button_Add starting and finishing, including after
               // its early returns.
               if (adding)
               {
                    bnCommit.Background = null;
                    bnCommit.IsEnabled = false;

                    bnAdd.Background = Brushes.LightGreen;
                    bnAdd.IsEnabled = true;
               }

               else
               {
                    bnCommit.Background = Brushes.LightGreen;
                    bnCommit.IsEnabled = true;

                    bnAdd.Background = null;
                    bnAdd.IsEnabled = false;
               }
          }

          /// <summary>
          /// Same Add or Commit switching as TextBox_NoteChanged, applied to URL edits.
          /// </summary>
          private void TextBox_UrlChanged (object sender, TextChangedEventArgs _1)
          {
               if (selectBusy)
               {
                    return;
               }

               if (adding)
               {
                    bnCommit.Background = null;
                    bnCommit.IsEnabled = false;

                    bnAdd.Background = Brushes.LightGreen;
                    bnAdd.IsEnabled = true;
               }

               else
               {
                    bnCommit.Background = Brushes.LightGreen;
                    bnCommit.IsEnabled = true;

                    bnAdd.Background = null;
                    bnAdd.IsEnabled = false;
               }
          }

          /// <summary>
          /// Opens the clicked entry's URL with the default shell handler after making that entry
          /// the current selection.
          /// </summary>
          private void Button_AttributionsOpen (object sender, RoutedEventArgs _1)
          {
               if (sender is Button button)
               {
                    try
                    {
                         // Selecting the parent row runs ListView_SelectionChanged, which copies
                         // that entry's URL into the URL box before the next line reads it; if the
                         // row was already selected, the box is read as it currently stands, edits
                         // included.
                         listView.SelectedItem = button.Parent;
                    }

                    catch (Exception ex)
                    {
                         MB.OK(this, ex.Message, "Could not go to the website");

                         return;
                    }

                    // The URL is taken from the text box rather than from the button's tooltip.
                    var url = tbAttributionURL.Text.Trim();

                    if (string.IsNullOrWhiteSpace(url))
                    {
                         MB.OK(this, "The provider's URL is undefined: '" + tbAttributionName.Text.Trim() + "'", "Could not go to the website");

                         return;
                    }

                    try
                    {
                         // UseShellExecute lets the operating system open a URL in the default
                         // browser; without it Process.Start would treat the text as an executable
                         // path.
                         Process.Start(new ProcessStartInfo
                         {
                              UseShellExecute = true,
                              FileName = url,
                         });

                    }

                    catch (Exception ex)
                    {
                         MB.OK(this, "Source: '" + tbAttributionName.Text.Trim() + "'\r\n\r\nURL: '" + tbAttributionURL.Text.Trim() + "'\r\n\r\n" + ex.Message, "Could not go to the website");
                    }
               }
          }

          /// <summary>
          /// Two-stage add: the first click may return early asking for a URL or a note, and a
          /// later click completes the add once the required data is present.
          /// </summary>
          private void Button_Add (object _1, RoutedEventArgs _2)
          {
               // While adding is true, edits to the note or URL enable Add rather than Commit. It
               // is reset at the end of a completed add or when an existing provider is selected,
               // so an early return below keeps the Add path active until then.
               adding = true;

               // Only the name is trimmed here; the note and URL are stored as typed, unlike
               // Button_Commit, which trims all three.
               var name = tbAttributionName.Text.Trim();
               var note = tbAttributionNote.Text;
               var url = tbAttributionURL.Text;

               tbAttributionURL.IsEnabled = true;
               tbAttributionNote.IsEnabled = true;

               bnAdd.Background = null;
               bnAdd.IsEnabled = false;
               bnCommit.Background = null;
               bnCommit.IsEnabled = false;
               bnUnselect.IsEnabled = false;
               bnDelete.IsEnabled = false;

               // A URL is required, so the add stops here with the URL box focused.
               if (string.IsNullOrWhiteSpace(url))
               {
                    tbStatus.Text = "Add the provider's URL . . .";

                    tbAttributionURL.Focus();

                    return;
               }

               // The note is optional: answering no adds the entry without a note, answering yes
               // returns so the note can be typed first.
               if (string.IsNullOrWhiteSpace(note))
               {
                    if (MB.Yes(this, "The optional source attribution note is undefined.\r\n\r\nDo you want to define the note now?", "Add source attribution data") == true)
                    {
                         tbStatus.Text = "Add the source note . . .";

                         tbAttributionNote.Focus();

                         return;
                    }
               }

               // Adds the item to the store and appends its button to the list.
               Add(name, url, note);

               // Clearing the name runs TextBox_NameChanged, which resets the editor through
               // SetTileSourceName before the new row is selected below.
               tbAttributionName.Text = "";

               // Selecting the new row fills the fields back in from the stored entry through
               // ListView_SelectionChanged.
               foreach (ListViewItem item in listView.Items)
               {
                    if (item.Content is Button button)
                    {
                         if (name == (string)button.Content)
                         {
                              item.IsSelected = true;

                              break;
                         }
                    }
               }

               bnSave.Background = Brushes.LightGreen;
               bnSave.IsEnabled = true;

               tbStatus.Text = "ready";

               // Cleared only on a completed add so that later edits of the selected entry enable
               // Commit.
               adding = false;
          }

          /// <summary>
          /// Deletes the entry named in the name box after confirmation; the name is the store key,
          /// so it must match an entry exactly after trimming.
          /// </summary>
          private void Button_Delete (object _1, RoutedEventArgs _2)
          {
               var name = tbAttributionName.Text.Trim();

               // Only an explicit no cancels; any other result from MB.Yes goes ahead with the
               // delete.
               if (MB.Yes(this, "Attribution: " + name + "\r\n\r\nDo you really want to delete the attribution?", "Verify delete attribution data") == false)
               {
                    return;
               }

               Remove(name);
          }

          /// <summary>
          /// Saves edits to an existing entry by removing it and adding it again with the trimmed
          /// name, note and URL.
          /// </summary>
          private void Button_Commit (object _1, RoutedEventArgs _2)
          {
               var name = tbAttributionName.Text.Trim();
               var note = tbAttributionNote.Text.Trim();
               var url = tbAttributionURL.Text.Trim();

               bnCommit.Background = null;
               bnCommit.IsEnabled = false;
               bnDelete.IsEnabled = false;
               bnAdd.IsEnabled = false;

               // On a blank name or URL, Commit stays disabled and only the status text explains
               // why; editing a field enables it again.
               if (string.IsNullOrWhiteSpace(name))
               {
                    tbStatus.Text = "The name is undefined.";

                    return;
               }

               if (string.IsNullOrWhiteSpace(url))
               {
                    tbStatus.Text = "The URL is undefined.";

                    return;
               }

               // Remove also clears the name box and rebuilds the list once; the rebuild below is
               // needed again so the entry added after it gets a button.
               Remove(name);

               ClassDataProviderAttributions.Add(name, url, note);

               bnSave.Background = Brushes.LightGreen;
               bnSave.IsEnabled = true;

               // The rebuilt list has no selection, so the editor is left empty after a commit.
               LoadAttributions();
          }

          /// <summary>
          /// Clears the selection and all three fields, then redraws the owner window.
          /// </summary>
          private async void Button_Unselect (object _1, RoutedEventArgs _2)
          {
               listView.SelectedItem = null;

               tbAttributionName.Text = "";
               tbAttributionNote.Text = "";
               tbAttributionURL.Text = "";

               bnCommit.Background = null;
               bnCommit.IsEnabled = false;
               bnDelete.IsEnabled = false;
               bnAdd.IsEnabled = false;

               // Owner must be a MainWindow here, as set in the constructor.
               await ((MainWindow)Owner).RedrawAsync();
          }

          /// <summary>
          /// Accepts the dialog; the store itself is written in Window_Closing, which runs as a
          /// result of Close.
          /// </summary>
          private void Button_Save (object _1, RoutedEventArgs _2)
          {
               bnSave.Background = null;
               bnSave.IsEnabled = false;

               // Setting DialogResult already closes a modal window; the Close call also covers a
               // window shown without ShowDialog.
               DialogResult = true;
               Close();
          }

          /// <summary>
          /// Restores the saved bounds, then moves the window back onto a display.
          /// </summary>
          private void Window_Loaded (object _1, RoutedEventArgs _2)
          {
               try
               {
                    settings.Load(ClassSession.Current, "WndDataProviderAttributions");
               }

               catch (Exception ex)
               {
                    Log.Write(true, "@E32.002", "MainWindow.Window_Loaded: " + ex.Message);
               }

               // NaN is the default when a value is missing; NaN for Top or Left leaves WPF to
               // choose the position, and NaN for Width or Height sizes the window to its content.
               Top = settings.GetDouble("Top", double.NaN);
               Left = settings.GetDouble("Left", double.NaN);
               Width = settings.GetDouble("Width", double.NaN);
               Height = settings.GetDouble("Height", double.NaN);

               (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
          }

          /// <summary>
          /// Clamps the window into the working area of the screen containing the point (10, 10)
          /// each time it becomes visible.
          /// </summary>
          private void Window_VisibleChanged (object _1, DependencyPropertyChangedEventArgs _2)
          {
               if (IsVisible)
               {
                    // This code moves the window in to the display from afar.

                    var area = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));

                    if (Left < 0)
                    {
                         Left = 0;
                    }

                    // A window beyond the right edge is pulled back so that at most 100 pixels of
                    // it show; for example, with area.Right 1920 and ActualWidth 600, Left becomes
                    // 1820.
                    if (Left > area.Right)
                    {
                         Left = area.Right - Math.Min(100, ActualWidth);
                    }

                    if (Top < 0)
                    {
                         Top = 0;
                    }

                    if (Top > area.Bottom)
                    {
                         Top = area.Bottom - Math.Min(100, ActualHeight);
                    }
               }
          }

          /// <summary>
          /// Writes the attribution store to the document folder on any close while visible,
          /// whatever the DialogResult, so a close with Escape writes it too.
          /// </summary>
          private void Window_Closing (object _1, CancelEventArgs _2)
          {
               // The bounds below are saved only when a session exists, because the settings
               // belong to the current session.
               if (IsVisible)
               {
                    ClassDataProviderAttributions.Save(ClassGlobal.GetDocumentFolder());

                    if (ClassSession.Exists())
                    {
                         // The startup location is stored as Manual so the saved Top and Left are
                         // used next time.
                         settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
                         settings.SetWindowState(WindowState);

                         // The window state is stored first, then the window is put back to Normal
                         // before its bounds are recorded.
                         WindowState = WindowState.Normal;

                         settings.SetDouble("Height", ActualHeight);
                         settings.SetDouble("Width", ActualWidth);
                         settings.SetDouble("Left", Left);
                         settings.SetDouble("Top", Top);

                         settings.Save();
                    }
               }
          }

          /// <summary>
          /// Lays out the controls relative to the window size and resizes every row's button to
          /// match.
          /// </summary>
          private void Window_SizeChanged (object _1, SizeChangedEventArgs _2)
          {
               // Example: with ActualWidth 800, a tbName width of 120 and margins of 5 each, the
               // three text boxes become 800 - 156 = 644 wide.
               var w1 = ActualWidth - (tbName.ActualWidth + tbName.Margin.Left + tbName.Margin.Right + 26); // Width of controls in the 'tbName' line.
               // The list takes the height left below the data panel, minus 45, and is clamped to
               // 0 so a very small window cannot give it a negative height.
               var w2 = ActualHeight - spAttributionData.ActualHeight - 45;

               tbAttributionName.Width = w1;
               tbAttributionNote.Width = w1;
               tbAttributionURL.Width = w1;

               listViewScrollView.Height = Math.Max(0, w2);
               listViewScrollView.Width = ActualWidth - 27;
               // The buttons end up 46 less than this width, the same offset used when Add creates
               // them.
               listView.Width = listViewScrollView.Width - 18; // Adjust for the scroll-bar.

               // Buttons created later by Add read listView.Width directly, so only the existing
               // ones need to be updated here.
               foreach (ListViewItem item in listView.Items)
               {
                    if (item.Content is Button boundry)
                    {
                         boundry.Width = listView.Width - 46;
                    }
               }
          }

          #endregion Constructors

          #region Events

          #endregion Events

          #region Delegates

          #endregion Delegates

          #region Properties

          #endregion Properties

          #region Interfaces

          #endregion Interfaces

          #region Enumerators

          #endregion Enumerators

          #region Methods

          #endregion Methods

     }
}
