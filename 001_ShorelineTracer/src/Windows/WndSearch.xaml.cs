/*
 * Searches the help folder's HTML files for a typed keyword and lists each matching file as a
 * green button that opens that help topic. The search button is enabled only while the key box
 * holds non-whitespace text, and F1 opens the "Search" help topic. Window size and position come
 * from user-scoped settings on load, are kept within the visible display, drive control sizes on
 * every resize, and are written back when the window closes.
 */
#region Using directives

using System;
using System.IO;
using System.Configuration;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;
using Microsoft.VisualBasic;

using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

#endregion Using directive

namespace Shoreline_Tracer.Windows;

// *** The Window ***

public partial class WndSearch
{
    // *** Variables ***

    #region Internal Variables

    private readonly        ClassLog         Log             = new(nameof(WndSearch));

    #endregion Internal Variables

    // ** Class to save the user settings when the Window is closed **
    protected               Settings         DefaultSettings = new();


    // *** Constructor ***

    public WndSearch() => InitializeComponent();


    // *** Event Handlers ***

    // ** Window Handlers **
    #region Window Handlers

    private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
    {
        // Any failure while showing help is logged here rather than left to escape the key
        // handler.
        try
        {
            // Only F1 is marked handled; every other key passes on unchanged.
            if (e.Key == Key.F1)
            {
                // ** Show the help form **
                ClassHelp.Show("Search");

                // ** This will stop the message getting passed on **
                e.Handled = true;
            }
        }
        catch (Exception e2)
        {
            Log.Write("Keyboard_PreviewKeyDown: " + e2.Message);
        }
    }

    #endregion Window Handlers

    // ** Text Box Handlers **
    #region Text Box Handlers

    private void TextBox_KeyChange(object c, TextChangedEventArgs _1)
    {
        // ** Check for valid search key and enable the Search button if key is valid **
        bnSearch.IsEnabled = false;

        // ** Search key **
        if (!string.IsNullOrWhiteSpace(tbKey.Text))
            bnSearch.IsEnabled = true;
    }

    #endregion Text Box Handlers

    // ** Buttom Handlers **
    #region Button Handlers

    private void Button_ListItemClick(object sender, RoutedEventArgs _)
    {
        // ** Open the help file **
        if (sender is Button bn)
            ClassHelp.Show((string) bn.Content);
    }

    private void Button_Search(object c, RoutedEventArgs _)
    {
        // Clearing first means an empty or whitespace key returns with an empty list rather than
        // the previous results.
        listBox.Items.Clear();

        if (string.IsNullOrWhiteSpace(tbKey.Text))
            return;

        // When the help folder is null nothing is searched, the status text is left as it was, and
        // the button ends up enabled.
        if (ClassHelp.HelpFolder != null)
        {
            // ** Save search text in the clipboard **
            Clipboard.SetText(tbKey.Text.Trim());

            // ** Look for html files **
            string[] files = Directory.GetFiles(ClassHelp.HelpFolder, "*.html", SearchOption.AllDirectories);

            // This return comes before the button is disabled, so it stays enabled for another
            // try.
            if (files.Length == 0)
            {
                tbStatus.Text = "Could not find any Shoreline Tracer help files.";

                return;
            }
                
            // ** Disable the search buttom **
            bnSearch.IsEnabled = false;

            tbStatus.Text = "Searching . . .";

            // ** Search help files for the keyword **
            foreach (string file in files)
            {
                // Each file has its own try so an unreadable file is logged with its path and the
                // rest are still searched.
                try
                {
                    // Any file whose name contains "AAA.html" in any letter case, such as
                    // "indexaaa.html", is left out of the results.
                    if (Path.GetFileName(file).Contains("AAA.html", StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // The raw file text, markup included, is compared against the trimmed key
                    // without regard to case.
                    if (File.ReadAllText(file).Contains(tbKey.Text.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The caption is the file name without its extension, so "Tides.html"
                        // shows as "Tides", and Button_ListItemClick passes that caption to
                        // ClassHelp.Show as the topic.
                        Button newItem = new()
                        {
                            Content         = Path.GetFileNameWithoutExtension(file),
                            Background      = Brushes.LightGreen,
                            BorderBrush     = Brushes.Black,
                            BorderThickness = new Thickness(1),
                            Padding         = new Thickness(4, 0, 4, 1)
                        };

                        newItem.Click += Button_ListItemClick;

                        listBox.Items.Add(newItem);
                    }
                }
                catch (Exception e1)
                {
                    Log.Write($"Search: {e1.Message} '{file}'");
                }
            }

            // ** Update results **
            if (listBox.Items.Count == 0)
                tbStatus.Text = "Could not find any related help files.";
            else
                tbStatus.Text = $"Found {listBox.Items.Count} related help files.";
        }

        // ** Enable the search buttom **
        bnSearch.IsEnabled = true;
    }

    /// <summary>
    /// Close raises Window_Closing, so the bounds are saved when the window is cancelled as well.
    /// </summary>
    private void Button_Cancel(object c, RoutedEventArgs _) => Close();

    #endregion Button Handlers

    // ** Window Event Handlers **

    private void Window_Closing(object c, CancelEventArgs _)
    {
        // ** Save the user settings back to the settings object and save them **
        DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

        WindowState = WindowState.Normal;

        // The rendered size is stored, and the next Window_Loaded assigns it to Height and Width.
        DefaultSettings.Height      = ActualHeight;
        DefaultSettings.Width       = ActualWidth;
        DefaultSettings.Left        = Left;
        DefaultSettings.Top         = Top;

        // Saving persists the user-scoped values that Reload reads in Window_Loaded.
        DefaultSettings.Save();
    }

    private void Window_SizeChanged(object c, SizeChangedEventArgs _)
    {
        // The key box gets the width left after the label, both buttons and 47 pixels of margins;
        // at width 358 with a 40-pixel label and two 60-pixel buttons it is 358 - 207 = 151.
        double width  = ActualWidth  - (lbKey.ActualWidth + bnSearch.ActualWidth + bnCancel.ActualWidth + 47);
        double height = ActualHeight - (spKey.ActualHeight + bdStatus.ActualHeight + 70);

        // ** Resize controls **
        listBox.Width  = ActualWidth  - 26;
        // The list height is floored at zero; at height 210 with a 30-pixel key panel and a
        // 25-pixel status bar it is 210 - 125 = 85.
        listBox.Height = Math.Max(0, height);

        tbKey.Width = width;
    }

    private void Window_Loaded(object c, RoutedEventArgs _)
    {
        // ** Load the user settings **
        DefaultSettings.Reload();

        // Before any save, the setting defaults apply: 358 by 210 at left 4, top 4.
        Height = DefaultSettings.Height;
        Width  = DefaultSettings.Width;
        Left   = DefaultSettings.Left;
        Top    = DefaultSettings.Top;

        // ** Move the Window into the current display range **
        (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

        // ** Set startup position **
        WindowStartupLocation = DefaultSettings.StartupLocation;
    }

    // ** Internal Class **
    #region Settings Handler

    protected sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Each property reads and writes the settings store through the base indexer under its own
        /// name, and its default string is converted to the property type, so "CenterScreen"
        /// becomes WindowStartupLocation.CenterScreen.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("CenterScreen")]
        public WindowStartupLocation StartupLocation
        {
            get => (WindowStartupLocation)this[nameof(StartupLocation)];
            set => this[nameof(StartupLocation)] = value;
        }

        /// <summary>
        /// Top and Left both default to 4, placing a first-run window near the top-left corner.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public double Top
        {
            get => (double)this[nameof(Top)];
            set => this[nameof(Top)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public double Left
        {
            get => (double)this[nameof(Left)];
            set => this[nameof(Left)] = value;
        }

        /// <summary>
        /// Width and Height default to 358 and 210, which Window_SizeChanged then splits among the
        /// controls.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("358")]
        public double Width
        {
            get => (double)this[nameof(Width)];
            set => this[nameof(Width)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("210")]
        public double Height
        {
            get => (double)this[nameof(Height)];
            set => this[nameof(Height)] = value;
        }
    }

    #endregion Settings Handler
}
