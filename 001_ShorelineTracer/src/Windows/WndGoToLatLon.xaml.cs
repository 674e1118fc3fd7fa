/*
 * Collects a latitude and longitude, checks each box on every text change, and keeps accepted
 * values both in Lat/Lon and in user-scoped application settings. Go and Okay recenter the main
 * window's plot on those values and redraw it. Closing is cancelled and the window only hides, so
 * the same instance can be shown again; its position is saved at that point. IsOkay is reset each
 * time the window is shown and reports whether the last move succeeded.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Shoreline_Tracer_Library;

using Shoreline_Tracer.Classes;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndGoToLatLon.xaml
    /// </summary>
    public partial class WndGoToLatLon
    {
        /// <summary>
        /// NaN means no value; Clear and Cancel set this back, while rejected text sets 0.
        /// </summary>
        public double Lat { get; private set; } = double.NaN;
        public double Lon { get; private set; } = double.NaN;

        private readonly ClassLog Log = new("WndGoToLatLon");

        #region Settings
        /// <summary>
        /// Used to load and save the default values to the Settings
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// Each property is read and written through the indexer under its own name. With
            /// nothing saved, Lat and Lon start from the "NaN" default and the position from
            /// 400,400.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("NaN")]
            public double Lat
            {
                get { return (double)this["Lat"]; }
                set { this["Lat"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("NaN")]
            public double Lon
            {
                get { return (double)this["Lon"]; }
                set { this["Lon"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation
            {
                get { return (WindowStartupLocation)this["StartupLocation"]; }
                set { this["StartupLocation"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Height
            {
                get { return (double)this["Height"]; }
                set { this["Height"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Width
            {
                get { return (double)this["Width"]; }
                set { this["Width"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("400")]
            public double Top
            {
                get { return (double)this["Top"]; }
                set { this["Top"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("400")]
            public double Left
            {
                get { return (double)this["Left"]; }
                set { this["Left"] = value; }
            }
        }

        /// <summary>
        /// Reloaded in Window_Loaded and saved in Window_Closing. Accepted Lat/Lon values are
        /// written here at once but reach storage only on that save.
        /// </summary>
        protected Settings DefaultSettings = new Settings();

        #endregion

        #region Constructor, Loaded, Closing, Startup, Popup, Visible Actions

        public WndGoToLatLon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// False until a move finishes; an early return for a blank box leaves it false.
        /// </summary>
        public bool IsOkay { get; private set; } = false;

        private void Keyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape /* ESC */)
            {
                DialogResult = false;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.F1 /* F1 */)
            {
                ClassHelp.Show("WndGotoLatLon");
                e.Handled = true;
                return;
            }
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Checks only that the boxes are not blank. Numeric checks already happened in the
        /// TextChanged handlers, so Lat and Lon hold the last accepted values, not necessarily the
        /// text now shown.
        /// </summary>
        private async Task<bool> GoToLatLon()
        {
            // GoToLatLon()

            if (string.IsNullOrWhiteSpace(tbLat.Text))
            {
                tbLat.Background = Brushes.Pink;
                return false;
            }
            if (string.IsNullOrWhiteSpace(tbLon.Text))
            {
                tbLon.Background = Brushes.Pink;
                return false;
            }

            tbLat.Background = Brushes.White;
            tbLon.Background = Brushes.White;

            MainWindow.Object.ShouldTerminate = false;
            MainWindow.Object.SetPlotCenter(Lat, Lon);
            await MainWindow.Object.RedrawAllAsync();
            return true;
        }
        #endregion

        #region Control Events

        /// <summary>
        /// Runs for typing and for code that sets Text, including this handler's own assignments. A
        /// lone "-" is let through so a negative number can be typed.
        /// </summary>
        private void TextBox_Lat(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            tbLat.Background = Brushes.White;
            if (string.IsNullOrWhiteSpace(tbLat.Text) || tbLat.Text.Trim() == "-")
                return;

            /////
            //[converting the clipboard text to Lat & Lon, separated by a comma]
            /// 

            string[] split = tbLat.Text.Trim().Replace("(", "").Replace(")", "").Split(',', StringSplitOptions.TrimEntries);
            // Example: pasting "(12.5, -70.2)" strips the parentheses and splits into "12.5" and
            // "-70.2". Writing tbLat.Text re-enters this handler with "12.5", and writing
            // tbLon.Text runs TextBox_Lon with "-70.2".
            if (split.Length == 2)
            {
                tbLat.Text = split[0];
                tbLon.Text = split[1];
                return;
            }

            /////
            //[converting the Lat and putting it into the DefaultSettings.]
            /// 

            if (double.TryParse(tbLat.Text.Trim(), out double t) && -90 <= t && t <= 90)
            {
                DefaultSettings.Lat = Lat = t;
                return;
            }

            // Clearing the box re-enters this handler with empty text, which returns early; Lat is
            // left at 0.
            tbLat.Background = Brushes.Pink;
            tbLat.Text = "";
            Lat = 0;
        }

        private void TextBox_Lon(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            tbLon.Background = Brushes.White;
            if (string.IsNullOrWhiteSpace(tbLon.Text) || tbLon.Text.Trim() == "-")
                return;
            // -180 is accepted but 180 is not, so each meridian has one value.
            if (double.TryParse(tbLon.Text.Trim(), out double t) && -180 <= t && t < 180)
            {
                DefaultSettings.Lon = Lon = t;
                return;
            }

            tbLon.Background = Brushes.Pink;
            tbLon.Text = "";
            Lon= 0;
        }

        private void Window_VisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (IsVisible == false) return;

            // Each showing starts without a move, so a caller never reads an earlier one's.
            IsOkay = false;

        }
        /// <summary>
        /// Writing the stored values into the boxes fires their TextChanged handlers, which sets
        /// Lat and Lon. A stored NaN parses but fails the range test, so the box is cleared and the
        /// value becomes 0. A failed Reload is logged and the current values are used.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            try
            {
                DefaultSettings.Reload();
            } 
            catch (Exception e)
            {
                Log.Write(true, "@E41.001", "MainWindow.Window_Loaded: " + e.Message);
            }
            Top = DefaultSettings.Top;
            Left = DefaultSettings.Left;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

            tbLat.Text = DefaultSettings.Lat.ToString();
            tbLon.Text = DefaultSettings.Lon.ToString();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Always cancelled so the window hides instead of closing. Settings are saved only
            // while it is visible and ClassSession.Exists() is false.
            e.Cancel = true;

            if (IsVisible && !ClassSession.Exists())
            {
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                WindowState = WindowState.Normal;
                DefaultSettings.Left = this.Left;
                DefaultSettings.Top = this.Top;
                DefaultSettings.Save();
            }

            Hide();
        }


        /// <summary>
        /// Go leaves the window open; Okay below moves and then hides it.
        /// </summary>
        private async void Button_GoTo(object sender, RoutedEventArgs args)
        {
            IsOkay = await GoToLatLon();
        }

        private async void Button_Okay(object sender, RoutedEventArgs args)
        {
            IsOkay = await GoToLatLon();
            Close();
        }

        private void Button_Clear(object sender, RoutedEventArgs args)
        {
            // The empty Text assignments return early in the handlers, so Lat and Lon stay NaN.
            Lat = double.NaN;
            Lon = double.NaN;
            tbLat.Text = "";
            tbLon.Text = "";
        }

        private void Button_Cancel(object sender, RoutedEventArgs args)
        {
            Lat = double.NaN;
            Lon = double.NaN;
            tbLat.Text = "";
            tbLon.Text = "";
            Close();
        }

        /// <summary>
        /// Emptying the box keeps the last accepted Lat, because empty text returns early;
        /// GoToLatLon then stops on the blank box.
        /// </summary>
        private void Mouse_DownLat(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            tbLat.Background = Brushes.White;
            tbLat.Text = "";
        }

        private void Mouse_DownLon(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            tbLon.Background = Brushes.White;
            tbLon.Text = "";

        }

        #endregion

    }
}
