/*
 * Shows an image in a separate window with a red crosshair drawn over it, and remembers where the
 * user placed the window. Callers pass a bitmap to one of the ShowImage overloads. Each overload
 * swaps the image source, redraws the crosshair, pumps the dispatcher at two idle priorities and
 * then waits on the main window, so the new image is on screen before the call returns. A busy
 * flag makes a call that arrives during that wait return at once. Closing only hides the window
 * and unchecks the matching checkbox on the classifier window, so the same instance can be shown
 * again.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// WndImageMagnifier.xaml
    /// </summary>
    public partial class WndImageMagnifier : Window
    {
        private readonly ClassLog Log = new("WndImageMagnifier");
        protected ClassSettings settings = new();
        protected Settings DefaultSettings = new();
        /// <summary>
        /// Per-user settings that keep the startup mode and position between runs; until something
        /// is saved, Top and Left read as zero and the startup mode as CenterOwner.
        /// </summary>
        protected sealed class Settings : System.Configuration.ApplicationSettingsBase
        {
            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation
            {
                get { return (WindowStartupLocation)this["StartupLocation"]; }
                set { this["StartupLocation"] = value; }
            }

            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("0")]
            public double Top
            {
                get { return (double)this["Top"]; }
                set { this["Top"] = value; }
            }

            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("0")]
            public double Left
            {
                get { return (double)this["Left"]; }
                set { this["Left"] = value; }
            }
        }

        public WndImageMagnifier()
        {
            InitializeComponent();
            // ContentRendered sets IsContentRendered to true, and ShowImage clears it on each new
            // image, so the flag tells whether the window has rendered since the last image
            // change.
            this.ContentRendered += WndImageMagnifier_ContentRendered;
        }

        public static bool DrawScannedMicroModelImages { get; set; } = false;
        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            if (e.Key == Key.Z)
            {
                ClassHelp.Show("WndImageMagnifier");
                e.Handled = true;
            }
        }

        private void WndImageMagnifier_ContentRendered(object? c, EventArgs _)
        {
            IsContentRendered = true;
        }

        private void UpdateLineDrawing()
        {
            try
            {

                // The crosshair is laid out for a fixed 300 by 300 area, whatever the canvas size:
                // the vertical line runs at x = 150 from y 0 to 300, and the horizontal line at y
                // = 150 from x 0 to 300.
                var x0 = 300.0;
                var y0 = 300.0;

                // Clearing first keeps repeated calls from stacking extra pairs of lines on the
                // canvas.
                canvasLines.Children.Clear();
                var yLine = new Line
                {
                    StrokeThickness = 1.0,
                    Stroke = Brushes.Red,
                    SnapsToDevicePixels = true,
                    X1 = x0 / 2,
                    Y1 = 0,
                    X2 = x0 / 2,
                    Y2 = y0
                };

                var xLine = new Line
                {
                    StrokeThickness = 1.0,
                    Stroke = Brushes.Red,
                    SnapsToDevicePixels = true,
                    X1 = 0,
                    Y1 = y0 / 2,
                    X2 = x0,
                    Y2 = y0 / 2
                };

                _ = canvasLines.Children.Add(yLine);
                _ = canvasLines.Children.Add(xLine);
                // Aliased edge mode on the window, together with SnapsToDevicePixels, keeps the
                // one-pixel lines sharp rather than spread across two pixels.
                SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// With None the title is the name alone, with Unknown it reads "Scanned: 'name'", and with
        /// any other type it reads "Showing: 'name (Type)' image".
        /// </summary>
        public void SetDescription(string name, WndTrainer.IMAGETYPE imageType = WndTrainer.IMAGETYPE.None)
        {
            if (imageType == WndTrainer.IMAGETYPE.None)
                tbImageTitle.Text = $"{name}";
            else if (imageType == WndTrainer.IMAGETYPE.Unknown)
                tbImageTitle.Text = $"Scanned: '{name}'";
            else
                tbImageTitle.Text = $"Showing: '{name} ({imageType})' image";
        }
        public bool IsContentRendered { get; private set; }

        /// <summary>
        /// When the window is hidden this overload does nothing except clear the busy flag; it
        /// never calls Show, so a hidden magnifier stays hidden.
        /// </summary>
        public void ShowImage(CroppedBitmap croppedBitmap)
        {
            if (IsVisible)
            {
                if (IsShowImageBusy) return;
                IsShowImageBusy = true;
                IsContentRendered = false;
                // Setting the source to null before the new bitmap makes the Image register a
                // change even when the same object is passed again.
                image.Source = null;
                image.Source = croppedBitmap;
                image.InvalidateVisual();
                try
                {
                    UpdateLineDrawing();
                }
                catch (Exception ex)
                {
                    // A crosshair failure is only logged, so the new image still shows.
                    Log.Write(severity: true, "@E43.001", $"wndImageMagnifier.ShowImage.UpdateLineDrawing: {ex.Message}");
                }
                try
                {
                    // Invoking an empty action at ContextIdle and then at ApplicationIdle blocks
                    // until the dispatcher has finished the pending higher-priority layout and
                    // render work, and the short sleeps yield the thread between the two steps.
                    // Errors here are ignored because this block only waits.
                    Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    System.Threading.Thread.Sleep(0);
                    System.Threading.Thread.Sleep(20);
                }
                catch { }
                try
                {
                    Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    System.Threading.Thread.Sleep(0);
                    System.Threading.Thread.Sleep(20);
                }
                catch { }
                MainWindow.Object.AwaitRenderUpdate();
            }
            IsShowImageBusy = false;
        }

        /// <summary>
        /// Unlike the CroppedBitmap overload, this one calls Show first, so the image appears even
        /// if the magnifier was hidden. A call made while another call is still pumping the
        /// dispatcher returns at once, and its image is dropped.
        /// </summary>
        public void ShowImage(ImageSource imageSource)
        {
            if (IsShowImageBusy) return;
            IsShowImageBusy = true;
            Show();
            image.Source = null;
            image.Source = imageSource;
            image.InvalidateVisual();
            try
            {
                UpdateLineDrawing();
            }
            catch (Exception ex)
            {
                Log.Write(severity: true, "@E43.002", $"wndImageMagnifier.ShowImage.UpdateLineDrawing: {ex.Message}");
            }
            try
            {
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                System.Threading.Thread.Sleep(0);
                System.Threading.Thread.Sleep(20);
            }
            catch { }
            try
            {
                Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                System.Threading.Thread.Sleep(0);
                System.Threading.Thread.Sleep(20);
            }
            catch { }
            MainWindow.Object.AwaitRenderUpdate();

            IsShowImageBusy = false;
        }

        public bool IsEmpty()
        {
            return image == null;
        }

        private bool IsReady = false;
        /// <summary>
        /// After Loaded, showing the window redraws the crosshair; hiding it, or any visibility
        /// change before Loaded has run, releases the image source.
        /// </summary>
        private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
        {
            if (IsReady && IsVisible)
            {
                try
                {
                    UpdateLineDrawing();
                }
                catch (Exception ex)
                {
                    Log.Write(severity: true, "@E43.003", $"wndImageMagnifier.ShowImage.UpdateLineDrawing: {ex.Message}");
                }
            }
            else
            {
                image.Source = null;
            }
        }

        /// <summary>
        /// The position is written to disk on every move once the window is loaded and visible, so
        /// the last position is kept even if this window is never closed.
        /// </summary>
        private void Window_LocationChanged(object c, EventArgs _)
        {
            if (IsVisible && IsReady)
            {
                DefaultSettings.Left = this.Left;
                DefaultSettings.Top = this.Top;
                DefaultSettings.Save();
            }
        }

        private void Window_Closing(object c, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this instance alive for reuse. The
            // values set below reach disk only through a later Save call, such as the one in the
            // location handler.
            e.Cancel = true;
            if (IsVisible)
            {
                // Manual startup makes the next load use the stored Left and Top instead of
                // centring on the owner.
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
            }
            // Unchecking the classifier's checkbox keeps that toggle in step with the window being
            // hidden.
            MainWindow.Object.WndClassifier.xbDrawScanMagnifier.IsChecked = false;
            Hide();
        }

        private bool IsShowImageBusy = false;
        private void Window_Loaded(object c, RoutedEventArgs _)
        {
            // Reload reads the stored values. The stored position and the window's actual size are
            // passed to MoveInToDisplay, and Top and Left are set from the pair it returns.
            DefaultSettings.Reload();
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
            // IsReady is set last, so the location events raised by setting Left and Top above
            // cause no save, and visibility changes before this point clear the image instead of
            // drawing.
            IsReady = true;
        }
   }
}
