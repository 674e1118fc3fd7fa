/*
 * Lists the shoreline package files from ClassPackages, each shown with the shoreline name stored
 * in it, and removes the selected ones after confirmation. Window_Loaded restores the bounds from
 * user-scoped settings and then fills the list. UpdateListView rebuilds the list from scratch,
 * writing a two-line item text that the removal handler later splits apart again. The remove
 * button is enabled only while something is selected. Every close stores the size and position
 * back into the settings.
 */
using Shoreline_Tracer.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Drawing.Point;
using MB = Shoreline_Tracer_Library.MB;
using ClassGlobal = Shoreline_Tracer_Library.ClassGlobal;
using ClassPackages = Shoreline_Tracer_Library.ClassPackages;
using ClassLog = Shoreline_Tracer_Library.ClassLog;
using ClassHelp = Shoreline_Tracer.Classes.ClassHelp;

namespace Shoreline_Tracer.Windows
{
    public partial class WndPackagedShorelines : Window
    {
        private readonly ClassLog Log = new("WndPackagedShorelines");
        /// <summary>
        /// User-scoped bounds, reloaded in Window_Loaded and saved on every close.
        /// </summary>
        protected Settings DefaultSettings = new();

        #region Constructor

        public WndPackagedShorelines()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Events

        private void ListView_SelectionChanged(object c, SelectionChangedEventArgs _)
        {
            // Keeps removal possible only while at least one item is selected; clearing the list
            // leaves the button disabled.
            bnRemoveShorelines.IsEnabled = (listView.SelectedItems.Count > 0);
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Note that this is called before any other KeyDown event handler.
            try
            {
                switch (e.Key)
                {
                    case Key.F1:
                        ClassHelp.Show("WndPackagedShorelines");
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception x)
            {
                Log.Write(true, "@E47.001", $"Keyboard_PreviewKeyDown: {x.Message}");
            }
        }

        /// <summary>
        /// Clears and rebuilds the list, so repeated calls never duplicate items; an empty list of
        /// file names leaves the view empty.
        /// </summary>
        private void UpdateListView()
        {
            listView.Items.Clear();

            List<string> list = ClassPackages.GetListOfFileNames();
            foreach (string fileName in list)
            {
                // Get the name of the shoreline embedded in the package.
                string shorelineName = ClassPackages.GetShorelineName(fileName);

                // The file name and the shoreline name are joined by CRLF, the separator
                // Button_RemoveShorelines splits on.
                string packageName = $"{fileName}\r\n{shorelineName}";

                ListViewItem item = new()
                {
                    Content = packageName
                };

                _ = listView.Items.Add(item);
            }
        }


        private void Button_Cancel(object c, RoutedEventArgs _)
        {
            Close();
        }

        private void Button_RemoveShorelines(object c, RoutedEventArgs _)
        {
            try
            {
                int selectedCount = listView.SelectedItems.Count;
                // Plural suffix: one selection reads "shoreline", while zero or three read
                // "shorelines".
                string s = (selectedCount == 1) ? "" : "s";
                // Removal goes ahead only when MB.Yes returns true; any exception outside the
                // per-item removal reaches MB.OK with its message.
                if (MB.Yes(this,
                    $"Remove '{selectedCount}' selected shoreline{s} from the package.\r\n\r\n" +
                    $"Do you really want to remove the shoreline{s}?",
                    $"Verify: Remove '{selectedCount}' shoreline{s} from the package"))
                {
                    // Disabled before the loop; the rebuild below clears the selection, so only a
                    // new choice re-enables it through ListView_SelectionChanged.
                    bnRemoveShorelines.IsEnabled = false;
                    // Get the shorelines selected.
                    foreach (ListViewItem n in listView.SelectedItems)
                    {
                        // Items whose text does not split into exactly two parts are skipped, for
                        // instance a shoreline name that itself contains CRLF.
                        string[] t = ((string) n.Content).Split("\r\n");
                        if (t.Length == 2)
                        {
                            string fileName = t[0].Trim();
                            string shorelineName = t[1].Trim();
                            // A failed removal is logged with both names, and the loop goes on
                            // with the next selected item.
                            try
                            {
                                ClassPackages.RemoveShoreline(fileName);
                            }
                            catch (Exception x)
                            {
                                Log.Write($"WndPackagedShorelines.Button_RemoveShorelines: '{fileName}' '{shorelineName}' {x.Message}");
                            }
                        }
                    }
                    // Rebuilds from ClassPackages so the list shows what is left after removal;
                    // the window closes once nothing remains.
                    UpdateListView();

                    if (listView.Items.Count == 0) Close();
                }
            }
            catch (Exception x)
            {
                MB.OK(this, x.Message, $"ERROR: Remove shorelines");
            }
        }

        private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
        {
            if (IsVisible)
            {
                // Clamps against the working area of the screen that contains point (10, 10). For
                // example, with Bottom at 1040, a Top of 1200 and an ActualHeight of 325, Top
                // becomes 940.
                Rectangle rest = System.Windows.Forms.Screen.GetWorkingArea(new Point(10, 10));
                if (Left < 0) { Left = 0; }
                if (Left > rest.Right) { Left = rest.Right - Math.Min(100, ActualWidth); }
                if (Top < 0) { Top = 0; }
                if (Top > rest.Bottom) { Top = rest.Bottom - Math.Min(100, ActualHeight); }
            }
        }

        private void Window_Loaded(object c, RoutedEventArgs _)
        {
            // Rereads the persisted values so that bounds saved by an earlier close are the ones
            // applied.
            DefaultSettings.Reload();

            Height = DefaultSettings.Height;
            Width = DefaultSettings.Width;
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;

            // The list is filled after the bounds are applied.
            UpdateListView();
        }

        private void Window_SizeChanged(object c, SizeChangedEventArgs _)
        {
            double height = dockPanel.ActualHeight;
            // The list takes the dock panel's height less the button row and its vertical margins;
            // for example, 325 - 30 - 5 - 5 gives 285, and Math.Max stops it from going below 0.
            listView.Height = Math.Max(0, height - buttons.ActualHeight - buttons.Margin.Top - buttons.Margin.Bottom);
        }

        private void Window_Closing(object c, CancelEventArgs _)
        {
            // Saves unconditionally on every close; Manual lets the stored Left and Top be used as
            // given next time.
            DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
            WindowState = WindowState.Normal;
            DefaultSettings.Height = ActualHeight;
            DefaultSettings.Width = ActualWidth;
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;
            DefaultSettings.Save();
        }
        #endregion Events

        #region Classes

        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// The normal state size or the window or "maximized" to show the window maximized
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("Normal")]
            public WindowState WindowState
            {
                // Settings values are stored as objects keyed by property name, so each getter
                // casts back to the declared type.
                get => (WindowState)this[nameof(WindowState)];
                set => this[nameof(WindowState)] = value;
            }

            /// <summary>
            /// Where the window should open
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("CenterScreen")]
            public WindowStartupLocation StartupLocation
            {
                get => (WindowStartupLocation)this[nameof(StartupLocation)];
                set => this[nameof(StartupLocation)] = value;
            }

            /// <summary>
            /// The top of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Top
            {
                get => (double) this[nameof(Top)];
                set => this[nameof(Top)] = value;
            }

            /// <summary>
            /// The left side of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Left
            {
                get => (double) this[nameof(Left)];
                set => this[nameof(Left)] = value;
            }

            /// <summary>
            /// The width of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("225")]
            public double Width
            {
                get => (double) this[nameof(Width)];
                set => this[nameof(Width)] = value;
            }

            /// <summary>
            /// The height of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("325")]
            public double Height
            {
                get => (double) this[nameof(Height)];
                set => this[nameof(Height)] = value;
            }
        }
        #endregion Classes
    }
}
