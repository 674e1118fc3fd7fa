/*
 * Collects a tile zoom and a tile X/Y, checks each box as it changes, and stores accepted values
 * both in TZ/TX/TY and in a ClassSettings instance. The Go button asks the main window to move to
 * that tile. The zoom sets maxTiles, the upper bound for X and Y. Settings are loaded on Loaded
 * and again on every showing. Closing hides the window and saves its geometry.
 */
using System;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndGoToTileLocation.xaml
    /// </summary>
    public partial class WndGoToTileLocation
    {
        /// <summary>
        /// 2 to the power of the accepted zoom. It is 0 until a zoom is accepted, so before that
        /// only 0 passes the X/Y range test.
        /// </summary>
        int maxTiles;

        /// <summary>
        /// Hold the last accepted values. A rejected X or Y resets to 0, and a new zoom resets
        /// both.
        /// </summary>
        public byte TZ { get; private set; }
        public double TX { get; private set; }
        public double TY { get; private set; }

        private readonly ClassLog Log = new("WndGoToTileLocation");

        protected ClassSettings settings = new();

        #region Constructor, Loaded, Closing, Startup, Popup, Visible Actions

        public WndGoToTileLocation()
        {
            InitializeComponent();
        }

        private void Keyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape /* ESC */)
            {
                Close();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.F1 /* F1 */)
            {
                ClassHelp.Show("WndGotoTileLocation");
                e.Handled = true;
                return;
            }
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Stops at the first blank box, in the order zoom, X, Y. Ranges were already checked as
        /// the text was typed.
        /// </summary>
        private async Task GotoLocation()
        {
            if (string.IsNullOrWhiteSpace(tbTZ.Text))
            {
                tbTZ.Background = Brushes.Pink;
                return;
            }
            if (string.IsNullOrWhiteSpace(tbTX.Text))
            {
                tbTX.Background = Brushes.Pink;
                return;
            }
            if (string.IsNullOrWhiteSpace(tbTY.Text))
            {
                tbTY.Background = Brushes.Pink;
                return;
            }

            tbTZ.Background = Brushes.White;
            tbTX.Background = Brushes.White;
            tbTY.Background = Brushes.White;

            MainWindow.Object.ShouldTerminate = false;
            await MainWindow.Object.GoToTile(TZ, TX, TY);
        }
        #endregion

        #region Control Events

        /// <summary>
        /// A paste such as "12\1205\1540" fills all three boxes. Zoom is written first, and its
        /// acceptance clears X and Y, so the X and Y written afterwards survive. A comma followed
        /// by a space yields an empty part ("12, 5, 6" gives five parts), so such text is not split
        /// and then fails the byte parse.
        /// </summary>
        private void TextBox_TZ(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            tbTZ.Background = Brushes.White;
            if (string.IsNullOrWhiteSpace(tbTZ.Text)) return;

            /////
            //[converting the clipboard text to TZ, TX & TY, separated by a backslash or comma or space]
            /// 

            string z = tbTZ.Text.Trim();
            if (z.Contains('\\') || z.Contains(',') || z.Contains(' '))
            {
                string[] split = z.Split(new char[] { '\\', ',', ' ' }, StringSplitOptions.TrimEntries);
                if (split.Length == 3)
                {
                    tbTZ.Text = split[0];
                    tbTX.Text = split[1];
                    tbTY.Text = split[2];
                    return;
                }
            }

            /////
            //[converting the TZ and putting it into the settings.]
            /// 

            if (byte.TryParse(z, out byte t) && 0 <= t && t <= ClassMercatorProjection.MaxScale)
            {
                // Changing the zoom resets the stored tile position, because a tile number from
                // one zoom is not valid at another. The tile boxes are cleared as well.
                TX = TY = 0;
                tbTX.Text = "";
                tbTY.Text = "";
                settings.SetByte("TZ", TZ = t);
                // Example: zoom 3 gives 1 << 3 = 8, shown as "Enter 0 to 8". The borderRandom
                // control is enabled only above zoom 0.
                maxTiles = 1 << t;
                tbTX.ToolTip = $"Enter 0 to {maxTiles}";
                tbTY.ToolTip = $"Enter 0 to {maxTiles}";
                borderRandom.IsEnabled = 0 < TZ;
                return;
            }

            tbTZ.Background = Brushes.Pink;
        }

        /// <summary>
        /// Splits "5,6" or "5\6" into X and Y. X accepts fractions, and 0 and maxTiles are both
        /// allowed.
        /// </summary>
        private void TextBox_TX(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            tbTX.Background = Brushes.White;
            if (string.IsNullOrWhiteSpace(tbTX.Text))
                return;

            /////
            //[converting the clipboard text to TX & TY, separated by a backslash or comma or space]
            /// 

            string x = tbTX.Text.Trim();
            if (x.Contains('\\') || x.Contains(',') || x.Contains(' '))
            {
                string[] split = x.Split(new char[] { '\\', ',', ' ' }, StringSplitOptions.TrimEntries);
                if (split.Length == 2)
                {
                    tbTX.Text = split[0];
                    tbTY.Text = split[1];
                    return;
                }
            }

            /////
            //[converting the TX and putting it into the settings.]
            /// 

            if (double.TryParse(x, out double t) && 0 <= t && t <= maxTiles)
            {
                settings.SetDouble("TX", TX = t);
                return;
            }

            // Clearing re-enters this handler with empty text, which returns early, and TX is set
            // to 0.
            tbTX.Background = Brushes.Pink;
            tbTX.Text = "";
            TX = 0;
        }

        private void TextBox_TY(object sender, System.Windows.Controls.TextChangedEventArgs args)
        {
            tbTY.Background = Brushes.White;
            if (string.IsNullOrWhiteSpace(tbTY.Text)) return;
            // The Y box has no paste splitting; it only takes a single number in the same
            // 0..maxTiles range.
            if (double.TryParse(tbTY.Text, out double t) && 0 <= t && t <= maxTiles)
            {
                settings.SetDouble("TY", TY = t);
                return;
            }

            tbTY.Background = Brushes.Pink;
            tbTY.Text = "";
            TY = 0;
        }

        /// <summary>
        /// A failed load is logged and defaults are used. Missing Top/Left come back as NaN before
        /// MoveInToDisplay adjusts them. The boxes are filled zoom first, because an accepted zoom
        /// empties the X and Y boxes. A stored NaN zoom fails the byte parse.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            try
            {
                settings.Load(ClassSession.Current, nameof(WndGoToTileLocation));
            }
            catch (Exception e)
            {
                Log.Write(true, "@E42.001", "MainWindow.Window_Loaded: " + e.Message);
            }
            Top = settings.GetDouble("Top", double.NaN);
            Left = settings.GetDouble("Left", double.NaN);
            (Top, Left)= ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

            tbTZ.Text = settings.GetDouble("TZ", double.NaN).ToString();
            tbTX.Text = settings.GetDouble("TX", double.NaN).ToString();
            tbTY.Text = settings.GetDouble("TY", double.NaN).ToString();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Always cancelled so the instance is only hidden. WindowState is recorded before it
            // is set to Normal, and size and position are saved only when visible and
            // ClassSession.Exists() is false.
            e.Cancel = true;

            if (IsVisible && !ClassSession.Exists())
            {
                settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
                settings.SetWindowState(WindowState);
                WindowState = WindowState.Normal;
                settings.SetDouble("Height", ActualHeight);
                settings.SetDouble("Width", ActualWidth);
                settings.SetDouble("Left", this.Left);
                settings.SetDouble("Top", this.Top);
                settings.Save();
            }

            Hide();
        }

        private void Window_VisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Settings are reloaded each time the window is shown, not only on the first load.
            if (IsVisible)
            {
                try
                {
                    settings.Load(ClassSession.Current, nameof(WndGoToTileLocation));
                }
                catch (Exception e)
                {
                    Log.Write(true, "@E42.002", "MainWindow.Window_Loaded: " + e.Message);
                }

                Cursor = Cursors.Wait;
                Cursor = Cursors.Arrow;
            }
        }


        /// <summary>
        /// Runs the tile move and leaves the window open.
        /// </summary>
        private async void Button_OpenFolderBrowser(object sender, RoutedEventArgs args)
        {
            await GotoLocation();
        }

        private void Button_Close(object sender, RoutedEventArgs args)
        {
            Close();
        }

        /// <summary>
        /// The emptied box returns early in its handler, so TZ and maxTiles keep their last
        /// accepted values.
        /// </summary>
        private void Mouse_DownTZ(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            tbTZ.Background = Brushes.White;
            tbTZ.Text = "";
        }

        private void Mouse_DownTX(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            tbTX.Background = Brushes.White;
            tbTX.Text = "";
        }

        private void Mouse_DownTY(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            tbTY.Background = Brushes.White;
            tbTY.Text = "";
        }
        #endregion

    }

}
