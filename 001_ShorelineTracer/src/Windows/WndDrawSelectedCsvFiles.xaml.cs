/*
 * Lets the user choose which shoreline csv-files under the sessions folder get drawn or saved as a
 * path list. Each time the window becomes visible, Window_VisibleChanged re-reads every *.csv
 * below the sessions folder into csvFiles. Window_Loaded and Button_Select turn that array into
 * checked boxes, added to listView and XBoxes in the same order and skipping names containing
 * "Calibration". Button_Draw copies the checked paths into SelectedCsvFiles and awaits
 * MainWindow.Object.RedrawAllAsync. Closing only hides the window and stores its position and size
 * in the user settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Forms = System.Windows.Forms;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

using static Shoreline_Tracer.Classes.ClassHelp;

namespace Shoreline_Tracer.Windows;

/// <summary>
/// Interaction logic for WndDrawSelectedCsvFiles.xaml
/// </summary>
public partial class WndDrawSelectedCsvFiles : Window
{
    public WndDrawSelectedCsvFiles ()
    {
        InitializeComponent();
    }

    private void Keyboard_PreviewKeyDown (object c, KeyEventArgs e)
    {
        // F1 opens this window's help topic, and marking the event handled stops the key from
        // reaching the focused control.
        if (e.Key == Key.F1)
        {
            ClassHelp.Show("WndDrawSelectedCsvFiles");
            e.Handled = true;
        }
    }

    // Checkbox clicked.
    private void CheckBox_Checked (object c, RoutedEventArgs _)
    {
        // Both buttons are disabled first and re-enabled at the first checked box, so they stay
        // off when XBoxes is empty or nothing is checked.
        bnDraw.IsEnabled = false;
        bnSaveAs.IsEnabled = false;

        foreach (CheckBox checkBox in XBoxes)
        {
            if (checkBox.IsChecked!.Value)
            {
                bnSaveAs.IsEnabled = true;
                bnDraw.IsEnabled = true;

                return;
            }
        }
    }

    // Filter string changed.
    private void TextBox_FilterChanged (object c, TextChangedEventArgs _)
    {
        bnSelect.IsEnabled = true;
    }

    // Draw.
    private async void Button_Draw (object c, RoutedEventArgs _)
    {
        // The list is rebuilt on every press, so it holds only the paths checked now.
        SelectedCsvFiles.Clear();

        foreach (CheckBox csvChecked in XBoxes)
            if (csvChecked.IsChecked!.Value)
            {
                string file = (string)csvChecked.Tag;

                if (ClassContains.IgnoreCase(SelectedCsvFiles, file) == false)
                    SelectedCsvFiles.Add(file);
            }

        // With nothing checked, the main window is not asked to redraw.
        if (SelectedCsvFiles.Count > 0)
            await MainWindow.Object.RedrawAllAsync();
    }

    // Load-list again.
    private void Button_Select (object c, RoutedEventArgs _)
    {
        // Both collections are cleared and filled in lockstep, which Button_SaveAs relies on when
        // it indexes listView.Items alongside XBoxes.
        XBoxes.Clear();
        listView.Items.Clear();

        string filterText = tbFilter.Text.Trim();

        for (int i = 0; i < csvFiles.Length; i++)
        {
            string file = csvFiles[i];
            string name = Path.GetFileNameWithoutExtension(file);

            // The filter is matched against the name without extension by a case-sensitive
            // Contains, so "Lake" keeps "Lake_01" but not "lake_01". A blank filter keeps every
            // file.
            if (string.IsNullOrWhiteSpace(filterText) || name.Contains(filterText))
            {
                CheckBox checkBox = new ()
                {
                    IsChecked = true,
                    Content = name,
                    Tag = file,
                    MinHeight = 20,
                    Margin = new(0, 0, 2, 0),
                    ToolTip = name
                };

                // Every check or uncheck goes to the same handler, including changes made from
                // code in Button_X, so the Draw and Save buttons are re-evaluated each time.
                checkBox.Unchecked += new RoutedEventHandler(CheckBox_Checked);
                checkBox.Checked += new RoutedEventHandler(CheckBox_Checked);

                // Skip all calibration files.
                if (name.Contains("Calibration", StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    // Names containing "Calibration" in any case are never listed, unlike the
                    // case-sensitive filter.
                    listView.Items.Add(checkBox);
                    XBoxes.Add(checkBox);
                }
            }
        }
    }

    // Save filename list.
    private void Button_SaveAs (object c, RoutedEventArgs _)
    {
        // Create a text file.
        Forms.SaveFileDialog saveFileDialog = new ()
        {
            InitialDirectory = ClassGlobal.GetDocumentFolder(),
            Filter = "Text (*.txt)|*.txt|All Files(*.*)|*.*",
            Title = "Save the shoreline csv-file paths to a text file . . .",
            FileName = "Selected cvs-file path list",
            DefaultExt = "txt"
        };

        if (saveFileDialog.ShowDialog() == Forms.DialogResult.OK)
        {
            string fileMark = "";

            for (int i = 0; (i < listView.Items.Count) && (i < XBoxes.Count); i++)
            {
                CheckBox checkBox = (CheckBox)listView.Items[i];

                // Each checked box adds one CRLF-ended line, "name | full path".
                if (checkBox.IsChecked!.Value == true)
                    fileMark += $"{(string)checkBox.Content} | {(string)checkBox.Tag}\r\n";
            }

            // If no box is checked, no file is written even though a name was chosen.
            if (string.IsNullOrWhiteSpace(fileMark) == false)
            {
                string fileName = saveFileDialog.FileName;

                try
                {
                    File.WriteAllText(fileName, fileMark);
                }
                catch (Exception ex)
                {
                    // A write failure is shown in a message box instead of escaping the click
                    // handler.
                    MB.OK(this, ex.Message, "Could not save the file path list");
                }
            }
        }
    }

    private void Button_Cancel (object c, RoutedEventArgs _)
        => Close();

    // Toggle: Select all or none.
    private void Button_X (object c, RoutedEventArgs _)
    {
        // xToggle starts true and new boxes start checked, so the first press unchecks everything.
        // Each later press flips between all and none.
        xToggle = !xToggle;

        // Disable Save and Draw buttons until selected.
        bnDraw.IsEnabled = false;
        bnSaveAs.IsEnabled = false;

        string filterText = tbFilter.Text.Trim();

        // While Select is enabled, only boxes passing the current filter are changed and the rest
        // keep their state. Otherwise every box is set.
        if (bnSelect.IsEnabled)
        {
            for (int i = 0; i < XBoxes.Count; i++)
            {
                string name = Path.GetFileNameWithoutExtension((string)XBoxes[i].Tag);

                if (string.IsNullOrWhiteSpace(filterText) || name.Contains(filterText))
                {
                    XBoxes[i].IsChecked = xToggle;

                    if (XBoxes[i].IsChecked!.Value)
                    {
                        bnSaveAs.IsEnabled = true;
                        bnDraw.IsEnabled = true;
                    }
                }
            }
        }
        else
            foreach (CheckBox checkBox in XBoxes)
            {
                checkBox.IsChecked = xToggle;

                if (checkBox.IsChecked!.Value)
                {
                    bnSaveAs.IsEnabled = true;
                    bnDraw.IsEnabled = true;
                }
            }
    }

    // Window closed.
    private void Windows_Closing (object c, CancelEventArgs e)
    {
        // Hide the window instead of closing it.
        e.Cancel = true;

        // Cancelling keeps this instance for reuse. Geometry is saved only while visible, so a
        // Closing on an already hidden window leaves the stored values alone.
        if (IsVisible)
        {
            // Manual makes the restored Left and Top take effect next time instead of the
            // CenterOwner default.
            DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

            DefaultSettings.Height = ActualHeight;
            DefaultSettings.Width = ActualWidth;
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;

            DefaultSettings.Save();
        }

        Hide();
    }

    // Runs when the window is shown or hidden.
    private void Window_VisibleChanged (object c, DependencyPropertyChangedEventArgs _)
    {
        if (IsVisible)
        {
            // Make sure that the Window is inside the screen's working area.
            System.Drawing.Rectangle area = Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));

            if (Left < 0)
                Left = 0;

            // The working area is that of the screen containing point (10,10). A window past the
            // right edge is pulled back so up to 100 pixels stay visible: with area.Right 1920 and
            // ActualWidth 290, Left becomes 1820. The bottom edge is handled the same way.
            if (Left > area.Right)
                Left = area.Right - Math.Min(100, ActualWidth);

            if (Top < 0)
                Top = 0;

            if (Top > area.Bottom)
                Top = area.Bottom - Math.Min(100, ActualHeight);

            // Get files.
            string? sessionsFolder = ClassData.GetSessionsFolder();

            // The search is recursive. A null or missing folder gives an empty array, because
            // Directory.Exists returns false.
            csvFiles = Directory.Exists(sessionsFolder) ? Directory.GetFiles(sessionsFolder, "*.csv", SearchOption.AllDirectories) : Array.Empty<string>();

            // The boxes are not rebuilt here, so fresh files appear only once Button_Select or
            // Window_Loaded builds the list.
            if (csvFiles.Length == 0)
            {
                MB.OK
                    (
                    this,
                    "Could not find any csv-files in the 'Sessions' folder:" +
                      "\r\n\r\n'" + sessionsFolder + "'",
                    "Could not draw the csv-file shorelines"
                    );

                return;
            }
        }
    }

    private void Window_SizeChanged (object c, SizeChangedEventArgs _)
        => UpdateLayout();

    // Only runs when it is first shown.
    private void Window_Loaded (object c, RoutedEventArgs _)
    {
        // Get the old settings.
        DefaultSettings.Reload();

        // After Reload these are the stored values, or the defaults (290 by 500 at 0,0) if nothing
        // has been saved yet.
        Height = DefaultSettings.Height;
        Width = DefaultSettings.Width;
        Left = DefaultSettings.Left;
        Top = DefaultSettings.Top;

        (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

        WindowStartupLocation = DefaultSettings.StartupLocation;

        // Show the shoreline files.
        XBoxes.Clear();
        listView.Items.Clear();

        // Builds the same boxes as Button_Select but with no filter, so every non-calibration file
        // shows checked.
        for (int i = 0; i < csvFiles.Length; i++)
        {
            string file = csvFiles[i];
            string name = Path.GetFileNameWithoutExtension(file);

            CheckBox checkBox = new ()
            {
                IsChecked = true,
                Content = name,
                Tag = file,
                MinHeight = 20,
                Margin = new(0, 0, 2, 0),
                ToolTip = name
            };

            checkBox.Unchecked += new RoutedEventHandler(CheckBox_Checked);
            checkBox.Checked += new RoutedEventHandler(CheckBox_Checked);

            // Skip all calibration files.
            if (name.Contains("Calibration", StringComparison.InvariantCultureIgnoreCase) == false)
            {
                listView.Items.Add(checkBox);
                XBoxes.Add(checkBox);
            }
        }
    }

    // Settings
    protected sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Each property is stored per user under its own name, and its DefaultSettingValue string
        /// is used until a Save stores a value.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("CenterOwner")]
        public WindowStartupLocation StartupLocation
        {
            get => (WindowStartupLocation)this[nameof(StartupLocation)];
            set => this[nameof(StartupLocation)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValueAttribute("0")]
        public double Top
        {
            get => (double)this[nameof(Top)];
            set => this[nameof(Top)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValueAttribute("0")]
        public double Left
        {
            get => (double)this[nameof(Left)];
            set => this[nameof(Left)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValueAttribute("290")]
        public double Width
        {
            get => (double)this[nameof(Width)];
            set => this[nameof(Width)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValueAttribute("500")]
        public double Height
        {
            get => (double)this[nameof(Height)];
            set => this[nameof(Height)] = value;
        }
    }

    protected ClassSettings settings = new ();
    protected Settings DefaultSettings = new ();

    /// <summary>
    /// Full paths from the latest scan of the sessions folder, empty until the window is first
    /// shown.
    /// </summary>
    private string[] csvFiles = Array.Empty<string>();
    /// <summary>
    /// Boxes currently listed, in listView order. Tag holds the full path and Content the name
    /// without extension.
    /// </summary>
    private readonly List<CheckBox> XBoxes = new ();
    private bool xToggle = true;
    /// <summary>
    /// Result of Button_Draw: the paths checked at the last press, each added only when
    /// ClassContains.IgnoreCase reports it absent.
    /// </summary>
    public List<string> SelectedCsvFiles = new ();
}
