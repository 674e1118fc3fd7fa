using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The calibration panel: the calibration scan size, the offsets of the scan rectangle and of
    /// the scan-line origin, the scan rectangle display, and the scan at a picked start point.
    /// The main window makes a new one when IsDisposed.
    /// </summary>
    public partial class WndCalibrationSettings : Window
    {
        private readonly ClassLog Log = new("WndCalibrationSettings");

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The plot is in the rotate-around-(0,0) mode.
        /// </summary>
        public bool IsRotated { get; private set; }

        /// <summary>
        /// Offset in pixels of the scan-line origin from the plot centre.
        /// </summary>
        public short PlotXO { get; private set; }
        public short PlotYO { get; private set; }

        /// <summary>
        /// Offset in pixels of the scan rectangle from the point it is centred on.
        /// </summary>
        public short ScanXO { get; private set; }
        public short ScanYO { get; private set; }

        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting()]
            [DefaultSettingValue("32")]
            public byte ScanWidth { get { return (byte)this[nameof(ScanWidth)]; } set { this[nameof(ScanWidth)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("32")]
            public byte ScanHeight { get { return (byte)this[nameof(ScanHeight)]; } set { this[nameof(ScanHeight)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public short ScanXO { get { return (short)this[nameof(ScanXO)]; } set { this[nameof(ScanXO)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public short ScanYO { get { return (short)this[nameof(ScanYO)]; } set { this[nameof(ScanYO)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public short PlotXO { get { return (short)this[nameof(PlotXO)]; } set { this[nameof(PlotXO)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public short PlotYO { get { return (short)this[nameof(PlotYO)]; } set { this[nameof(PlotYO)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation { get { return (WindowStartupLocation)this[nameof(StartupLocation)]; } set { this[nameof(StartupLocation)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Top { get { return (double)this[nameof(Top)]; } set { this[nameof(Top)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Left { get { return (double)this[nameof(Left)]; } set { this[nameof(Left)] = value; } }
        }

        public WndCalibrationSettings()
        {
            InitializeComponent();

            // The text changes apply the stored values to ClassCalibration and to the offsets.
            tbScanWidth.Text = DefaultSettings.ScanWidth.ToString();
            tbScanHeight.Text = DefaultSettings.ScanHeight.ToString();
            tbScanXO.Text = DefaultSettings.ScanXO.ToString();
            tbScanYO.Text = DefaultSettings.ScanYO.ToString();
            tbPlotXO.Text = DefaultSettings.PlotXO.ToString();
            tbPlotYO.Text = DefaultSettings.PlotYO.ToString();
        }

        /// <summary>
        /// A scan size is 1 to 255 pixels, an offset -255 to 255; an invalid entry turns pink and
        /// keeps the prior value.
        /// </summary>
        private void TextBox_SettingChanged(object c, TextChangedEventArgs _1)
        {
            TextBox tb = (TextBox)c;
            bool valid = short.TryParse(tb.Text.Trim(), out short value);
            if (tb == tbScanWidth || tb == tbScanHeight)
            {
                valid = valid && ClassData.MinScanSize <= value && value <= ClassData.MaxScanSize;
                if (valid && tb == tbScanWidth) { ClassCalibration.ScanWidth = (byte)value; }
                else if (valid) { ClassCalibration.ScanHeight = (byte)value; }
            }
            else
            {
                valid = valid && ClassData.MinScanX <= value && value <= ClassData.MaxScanX;
                if (valid && tb == tbScanXO) { ScanXO = value; }
                else if (valid && tb == tbScanYO) { ScanYO = value; }
                else if (valid && tb == tbPlotXO) { PlotXO = value; }
                else if (valid) { PlotYO = value; }
            }
            tb.Background = valid ? null : Brushes.Pink;
        }

        private async void CheckBox_ShowScanR(object c, RoutedEventArgs _1)
        {
            ClassCalibration.ShowScanR = xbShowScanR.IsChecked == true;
            MainWindow.Object.ShowCalibrationScanR(ClassCalibration.ShowScanR);
            await MainWindow.Object.RedrawAsync();
        }

        private async void CheckBox_Is00Locked(object c, RoutedEventArgs _1)
        {
            ClassCalibration.Is00Locked = xbIs00Locked.IsChecked == true;
            await MainWindow.Object.RedrawAsync();
        }

        private async void CheckBox_Rotate(object c, RoutedEventArgs _1)
        {
            IsRotated = xbRotate.IsChecked == true;
            await MainWindow.Object.ShouldRotateImage(IsRotated);
        }

        /// <summary>
        /// The next click on the plot sets the calibration start point and enables the scan.
        /// </summary>
        private void Button_SetStartPoint(object c, RoutedEventArgs _1)
        {
            bnScan.IsEnabled = false;
            ClassCalibration.ClearStartPoint();
            ClassCalibration.GetStartPoint = true;
            MainWindow.Object.SetStartPoint = true;
            MainWindow.Object.Activate();
        }

        /// <summary>
        /// Scans at the start point; while this window is shown the trace rescans that point. The
        /// trace scans only while tracing is on; stopping the trace turns it off.
        /// </summary>
        private async void Button_Scan(object c, RoutedEventArgs _1)
        {
            if (ClassCalibration.StartPoint is null) { bnScan.IsEnabled = false; return; }

            bnScan.IsEnabled = false;
            ClassCalibration.TileScale = ClassData.TileScale;
            ClassData.IsTracing = true;
            await MainWindow.Object.StartTracingShoreline(ClassCalibration.StartPoint, null);
            bnScan.IsEnabled = true;
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndCalibrationSettings");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E27.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            // Closing only hides the window, since the mode changes hide it again; it is closed
            // for good only with the application.
            e.Cancel = true;
            if (IsVisible)
            {
                DefaultSettings.ScanWidth = ClassCalibration.ScanWidth;
                DefaultSettings.ScanHeight = ClassCalibration.ScanHeight;
                DefaultSettings.ScanXO = ScanXO;
                DefaultSettings.ScanYO = ScanYO;
                DefaultSettings.PlotXO = PlotXO;
                DefaultSettings.PlotYO = PlotYO;
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
            Hide();
        }

        private void Window_Closed(object c, EventArgs _1)
        {
            IsDisposed = true;
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;

            xbShowScanR.IsChecked = ClassCalibration.ShowScanR;
            xbIs00Locked.IsChecked = ClassCalibration.Is00Locked;
        }
    }
}
