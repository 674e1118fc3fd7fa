/*
 * A WPF window that drives shoreline tracing with an ML.NET image classifier. It gathers the
 * tracer's options (the step size, the start and stop points with their proximities, drawing and
 * image-view toggles, and the auto-save interval) and passes the work to MainWindow.Object, which
 * traces, runs test scans and redraws. Most handlers copy a checkbox or box value into the shared
 * static stores ClassData, ClassScanlines, ClassShorelineTracerData or ClassGlobal, often mirror
 * it into DefaultSettings, and then await a redraw. Handlers guarded by IsReady do nothing until
 * that flag is set. Start/Resume hides the trainer and schedule windows, prepares the saved-images
 * folder and the progress windows, picks the calibration or user points, and awaits the trace
 * before showing those windows again.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Runtime;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Shoreline_Tracer.Windows
{
    public partial class WndClassifier : Window
    {
        private bool IsClassifierInitialized { get; set; }
        private bool ShouldTerminate { get; set; }
        /// <summary>
        /// Created once in the constructor and reused. Start/Resume shows it when its auto-open box
        /// is checked.
        /// </summary>
        public WndDrawTracingProgress WndDrawTracingProgress { get; private set; }
        /// <summary>
        /// Cleared at each Start/Resume and shown then if auto-open is checked. The Progress Log
        /// button toggles it between shown and hidden.
        /// </summary>
        private readonly WndClassifierProgressLog WndClassifierProgressLog;
        private PredictionEngine<ImageItem, ClassClassifiedImageData> predictionEngine;

        private readonly Dictionary<string, byte> OrientationIndexes;

        private readonly System.Windows.Forms.SaveFileDialog SaveScanlineProfileDialog;
        private readonly System.Windows.Forms.OpenFileDialog openShorelineTraceFile;
        private readonly System.Windows.Forms.SaveFileDialog saveShorelineTraceFile;
        private readonly DispatcherTimer timerUpdateControls;
        private readonly List<string> classifiedImageList;
        private readonly List<string> ScannedImagesList;

        public  bool EvaluateModelStarted { get; private set; }
        public bool IsDownloadingTiles { get; private set; }
        /// <summary>
        /// Set true by the Test Scan handler before the scan is awaited.
        /// </summary>
        public bool TestScanStarted { get; private set; }

        private readonly ClassLog Log;
        private readonly List<float> offsetList;
        private readonly List<float> radiusList;
        private readonly MLContext mlContext;
        private double SaveImageMinP;
        private double SaveImageMaxP;
        private bool StopTestScanModelBusy;
        private bool StopTestScanBusy;
        private bool AskToRunTestScan;
        private bool IsClosing;
        /// <summary>
        /// Gate for the handlers that check IsReady: while it is false, their control changes are
        /// neither applied nor copied to DefaultSettings.
        /// </summary>
        private bool IsReady;
        private readonly DateTime tTotalStart;
        private DateTime t0;

        /// <summary>
        /// Number of points between auto-saves. The combo-box handler and Start/Resume keep it
        /// equal to DefaultSettings.SaveShorelineInterval.
        /// </summary>
        private int SaveShorelineInterval;
        private int ScanlineIndex;
        private int totalImages;
        private int imageCount;
        private int minScanSteps;
        private int maxScanSteps;
        private int scanStepSize;
        private int scanSteps;
        private int scanMinX;
        private int scanMaxX;
        private int N;
        private string imageClassifierModelFilePath;
        private STATE state;
        /// <summary>
        /// Receives the option values that the handlers below change, so the user's choices are
        /// kept together in one Settings object.
        /// </summary>
        protected Settings DefaultSettings;

        /// <summary>
        /// Static, so every WndClassifier shares one value and it can be read without an instance.
        /// Only the initializer and the magnifier checkbox handler set it.
        /// </summary>
        public static bool DrawScanMagnifier { get; private set; } = false;
        public ushort DrawScanMagnifierDelay { get; private set; } = 100;
        public ushort DrawScanRectangleDelay { get; private set; } = 100;
        /// <summary>
        /// The setter is public and static, so code outside this window can also change it. Here it
        /// follows the 'view just classified image' box.
        /// </summary>
        public static bool ViewJustClassifiedImage { get; set; }
        public ushort DrawScanlineDelay { get; private set; } = 0;

        /// <summary>
        /// InitializeComponent creates the controls the later steps use, so it must run first.
        /// </summary>
        public WndClassifier()
        {
            InitializeComponent();

            DefaultSettings = new Settings();
            Log = new ClassLog("WndClassifier");
            WndClassifierProgressLog = new WndClassifierProgressLog();
            WndDrawTracingProgress = new WndDrawTracingProgress();
            OrientationIndexes = new();
            // DefaultExt makes the dialog add '.profile' to a typed file name that has no
            // extension.
            SaveScanlineProfileDialog = new()
            {
                Filter = "Scanlines (*.profile)|*.profile|All Files(*.*)|*.*",
                Title = "Save a scan-line profile file . . .",
                DefaultExt = "profile"
            };
            openShorelineTraceFile = new();
            saveShorelineTraceFile = new();
            classifiedImageList = new();
            ScannedImagesList = new();
            offsetList = new();
            radiusList = new();
            // A null seed lets ML.NET pick its own, as in the trainer.
            mlContext = new MLContext(null);
            tTotalStart = DateTime.Now;
            // A test scan with no view option asks first, until the user answers No.
            AskToRunTestScan = true;

            // The auto-save intervals, in traced points, as boxed ints; 1 (the default) is below
            // 10 and so saves by hand only.
            foreach (int interval in new[] { 1, 10, 20, 50, 100, 200, 500 })
            {
                // ComboBox_SaveShorelineInterval unboxes SelectedItem with a plain int cast, so
                // every item added here must stay an int.
                cbSaveShorelineInterval.Items.Add(interval);
            }

            // The timer ticks once a second; Window_Loaded starts it.
            timerUpdateControls = new() { Interval = new TimeSpan(0, 0, 1) };
            timerUpdateControls.Tick += Timer_UpdateControls;
        }

        /// <summary>
        /// As a preview handler it gets F1 before the focused child control does. Marking the key
        /// handled stops it from routing any further.
        /// </summary>
        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Classes.ClassHelp.Show(nameof(WndClassifier));
                e.Handled = true;
            }
        }

        /// <summary>
        /// ML.NET reports each step of loading a model; only its warnings and errors are logged.
        /// </summary>
        private void FilterMLContextLog(object c, LoggingEventArgs e)
        {
            if (e.Kind == ChannelMessageKind.Error || e.Kind == ChannelMessageKind.Warning)
            {
                // An Error becomes an error entry and a Warning becomes a warning entry, both
                // under the same code and prefixed with 'ML.NET: '.
                Log.Write(e.Kind == ChannelMessageKind.Error ? ClassLog.Severity.Error : ClassLog.Severity.Warning, "@E28.045", "ML.NET: " + e.Message);
            }
        }

        /// <summary>
        /// Enables or disables the Edit popup's manual-trace item.
        /// </summary>
        public void EnableManualTracing(bool enable)
        {
            menuEditTraceManually.IsEnabled = enable;
        }

        /// <summary>
        /// With 'Save classified images' checked, makes the folder the classified images are saved
        /// in and shows it; false, after a message, when it cannot be made. Unchecked, saving is
        /// switched off and there is nothing to prepare.
        /// </summary>
        private bool InitializeSaveClassifiedImagesFolder()
        {
            // The flag is copied from the box before anything else, so an unchecked box also
            // switches saving off for the tracer.
            ClassData.SaveClassifiedImages = xbSaveClassifiedImages.IsChecked.Value;
            if (!ClassData.SaveClassifiedImages)
            {
                return true;
            }

            // The only test is whether the returned folder exists; when it does, its path is shown
            // in the saved-folder box.
            string folder = ClassData.GetSavedClassifiedImagesFolder();
            if (Directory.Exists(folder))
            {
                tbSavedScannedImageFolder.Text = folder;
                return true;
            }

            MB.OK(this, $"Could not create the 'Saved classified images' folder in the scan-mode folder:\r\n\r\n'{ClassData.GetScanModeFolder()}'", "Could not save the classified images");
            return false;
        }

        /// <summary>
        /// Applies the start-point proximity typed in its box and redraws; text that is not a
        /// number leaves the proximity as it was. The update timer marks a proximity outside 2 to
        /// 10 step sizes.
        /// </summary>
        private async Task StartPointProximityChanged()
        {
            // byte.TryParse also rejects negative values and values above 255; these leave the
            // proximity unchanged and skip the redraw.
            if (byte.TryParse(tbStartPointProximity.Text.Trim(), out byte proximity))
            {
                // Set through SetStartPointProximity, whereas the stop proximity below is assigned
                // directly and flagged as modified by this window.
                ClassShorelineTracerData.SetStartPointProximity(proximity);
                await MainWindow.Object.RedrawAsync();
            }
        }

        /// <summary>
        /// Parses the stop proximity the same way as the start proximity. A value from 0 to 255 is
        /// stored, the trace data is marked modified and the view is redrawn; any other text
        /// changes nothing.
        /// </summary>
        private async Task StopPointProximityChanged()
        {
            if (byte.TryParse(tbStopPointProximity.Text.Trim(), out byte proximity))
            {
                ClassShorelineTracerData.StopProximity = proximity;
                ClassShorelineTracerData.IsModified = true;
                await MainWindow.Object.RedrawAsync();
            }
        }

        /// <summary>
        /// Runs on every text change in the step-size box. Blank text returns with the box white
        /// and nothing applied. A whole number from 2 to 32 is applied. Anything else, such as 1,
        /// 33 or letters, turns the box pink and changes nothing.
        /// </summary>
        private async void Classifier_ImageStepSizeChanged(object c, TextChangedEventArgs _)
        {
            tbStepSize.Background = Brushes.White;

            if (string.IsNullOrWhiteSpace(tbStepSize.Text))
            {
                return;
            }

            if (byte.TryParse(tbStepSize.Text.Trim(), out byte cs) &&  (1 < cs) && (cs <= 32))
            {
                // If the main window cannot convert the step size to meters, the label keeps its
                // old text. A result of zero or less shows '?m'; otherwise one decimal is shown,
                // so 12.36 becomes '~12.4m'.
                if (MainWindow.Object.GetMetersFromCenter(cs, out double meters))
                {
                    if (meters <= 0)
                    {
                        tbSSmeters.Text = "?m";
                    }
                    else
                    {
                        tbSSmeters.Text = $"~{meters:F1}m";

                    }
                }

                ClassData.SetClassifierStepSize(cs);

                // The start proximity is kept at no less than twice the step size. With cs = 5, a
                // proximity of 7 is raised to 10 and redrawn, while 12 is left as it is. 2 * 32 =
                // 64 fits in a byte, so the cast cannot overflow.
                if (ClassShorelineTracerData.StartProximity < 2 * cs)
                {
                    ClassShorelineTracerData.SetStartPointProximity((byte)(2 * cs));
                    await MainWindow.Object.RedrawAsync();
                }

                // The schedules window shows the same step size; its box is updated and its
                // shoreline data is verified again before returning.
                MainWindow.Object.WndSchedules.tbStepSize.Text = cs.ToString();
                await MainWindow.Object.WndSchedules.VerifyShorelineData();
                return;
            }

            tbStepSize.Background = Brushes.Pink;
        }

        /// <summary>
        /// Draws or hides the user's start point. Drawing it switches off the drawing of the
        /// calibration start point.
        /// </summary>
        private async void Classifier_DrawStartPoints(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                ClassShorelineTracerData.ShouldDrawStartPoint = xbDrawStartPoint.IsChecked.Value;

                ClassShorelineTracerData.IsModified = true;

                if (ClassShorelineTracerData.ShouldDrawStartPoint)
                {
                    ClassCalibration.DrawStartPoint = false;
                }

                await MainWindow.Object.RedrawAsync();
            }
        }

        /// <summary>
        /// First leaves any start-point pick mode on the main window. With no start point yet: if
        /// the trace has points, a start point is set from it, and an exception is shown and ends
        /// the handler; with an empty trace, the main window is focused and put into start-point
        /// pick mode. With a start point already set, the typed proximity is applied again and the
        /// status is reset to ready.
        /// </summary>
        private async void Classifier_SetStartPoint(object c, RoutedEventArgs _)
        {
            MainWindow.Object.SetStartPoint = false;

            if (ClassShorelineTracerData.StartPoint == null)
            {
                if (ClassShorelineTrace.Shoreline.Points.Count > 0)
                {
                    try
                    {
                        ClassShorelineTracerData.SetStartPoint();
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, ex.Message, "Could not set the shoreline start-point.");
                        return;
                    }

                    // The draw box is checked before the redraw so that the new point is visible.
                    xbDrawStartPoint.IsChecked = true;

                    await MainWindow.Object.RedrawAsync();

                    return;
                }

                MainWindow.Object.Focus();

                xbDrawStartPoint.IsChecked = true;

                // From here on, input on the main window decides where the start point goes; this
                // handler only sets up the mode and redraws.
                MainWindow.Object.SetStartPoint = true;

                ClassShorelineTracerData.ShouldDrawStartPoint = true;

                if (ClassShorelineTracerData.ShouldDrawStartPoint)
                {
                    ClassCalibration.DrawStartPoint = false;
                }

                SetStatus("Select and add the shoreline trace start-point . . .");

                await MainWindow.Object.RedrawAsync();

                return;
            }

            await StartPointProximityChanged();

            SetStatus("ready");
        }

        private async void Classifier_DrawStopPoint(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                ClassShorelineTracerData.ShouldDrawStopPoint = xbDrawStopPoint.IsChecked.Value;
                ClassShorelineTracerData.IsModified = true;
                await MainWindow.Object.RedrawAsync();
            }
        }

        /// <summary>
        /// Works like Classifier_SetStartPoint, except that a missing stop point is never taken
        /// from the trace. In that case the main window is always put into stop-point pick mode.
        /// </summary>
        private async void Classifier_SetStopPoint(object c, RoutedEventArgs _)
        {
            MainWindow.Object.SetStopPoint = false;

            if (ClassShorelineTracerData.StopPoint == null)
            {
                MainWindow.Object.Focus();

                xbDrawStopPoint.IsChecked = true;

                MainWindow.Object.SetStopPoint = true;

                ClassShorelineTracerData.ShouldDrawStopPoint = true;

                SetStatus("Select and add the shoreline trace stop-point . . .");

                await MainWindow.Object.RedrawAsync();

                return;
            }

            await StopPointProximityChanged();
            SetStatus("ready");
        }

        /// <summary>
        /// Clears the main window's terminate flag first. If a stop point exists, the plot is
        /// centered on its latitude and longitude and everything is redrawn; with no stop point,
        /// only the flag changes.
        /// </summary>
        private async void Button_GotoStopPoint(object c, RoutedEventArgs _)
        {
            MainWindow.Object.ShouldTerminate = false;

            if(ClassShorelineTracerData.StopPoint is not null)
            {
                double lat = ClassShorelineTracerData.StopPoint.Lat;
                double lon = ClassShorelineTracerData.StopPoint.Lon;

                MainWindow.Object.SetPlotCenter(lat, lon);

                await MainWindow.Object.RedrawAllAsync();
            }
        }

        private void Button_ClearStopPoint(object sender, RoutedEventArgs e)
        {
            ClassShorelineTracerData.SetStopPoint();
        }

        /// <summary>
        /// Records whether the trainer and schedule windows were visible and hides them for the
        /// run. They are shown again after the trace returns or fails, because every step in
        /// between sits inside try blocks that only log. Test Scan is enabled again at the end.
        /// </summary>
        private async void Classifier_StartResume(object c, RoutedEventArgs _)
        {
            bool IsTrainerVisible = MainWindow.Object.WndTrainer.IsVisible;
            bool IsScheduleVisible = MainWindow.Object.WndSchedules.IsVisible;

            MainWindow.Object.WndSchedules.Hide();
            MainWindow.Object.WndTrainer.Hide();

            try
            {
                MainWindow.Object.Activate();

                MainWindow.Object.DrawScheduleShorelines = false;
                MainWindow.Object.SetActivityNotification("Starting shoreline tracing . . .", MainWindow.ActivityType.ShortDuration);

                SetStatus("Starting shoreline tracing . . .");

                WndClassifierProgressLog.Clear();

                // Hide the Edit button during shoreline classifier resume
                EnableManualTracing(false);

                IsManuallyTracing(false);

                menuEditAppendHidden.Content = "Append hidden...";
                menuEditAppendHidden.IsEnabled = false;

                bnStartTracing.IsEnabled = false;
                bnTestScan.IsEnabled = false;

                ClassData.IsTracing = true;

                // Selecting the saved interval can raise ComboBox_SaveShorelineInterval. The field
                // is also assigned directly, so it is set whether or not IsReady is true.
                cbSaveShorelineInterval.SelectedItem = DefaultSettings.SaveShorelineInterval;
                SaveShorelineInterval = DefaultSettings.SaveShorelineInterval;

                // If the saved-images folder cannot be prepared, the user has already seen a
                // message and tracing is skipped, but the hidden windows are still shown again
                // below.
                if (InitializeSaveClassifiedImagesFolder())
                {
                    // Do these steps ONLY after the earlier instructions above are performed
                    if (xbAutoOpenProgressLog.IsChecked.Value)
                    {
                        WndClassifierProgressLog.Show();
                    }

                    if (xbAutoOpenProgressTracing.IsChecked.Value)
                    {
                        WndDrawTracingProgress.Show();
                    }

                    try
                    {
                        ClassShorelineStartPoint? start;
                        ClassShorelineStopPoint? stop;

                        // In calibration mode the calibration start point is used with no stop
                        // point; otherwise the user's start and stop points are used, and either
                        // may be null.
                        if (ClassMode.Current == MODE.Calibration)
                        {
                            start = ClassCalibration.StartPoint;
                            stop = null;
                        }
                        else
                        {
                            start = ClassShorelineTracerData.StartPoint;
                            stop = ClassShorelineTracerData.StopPoint;
                        }


                        try
                        {
                            // Awaited, so the code after these try blocks runs only once tracing
                            // returns or throws. Each nested catch logs under its own code, which
                            // shows in the log which level failed.
                            await(MainWindow.Object).StartTracingShoreline(start, stop);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E28.001", "Classifier_StartResume: " + ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E28.002", "Classifier_StartResume: " + ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(true, "@E28.003", "Classifier_StartResume: " + ex.Message);
            }

            // Errors while showing a window again are swallowed, so a failure with one window
            // cannot stop the other from being shown.
            if (IsTrainerVisible)
            {
                try
                {
                    MainWindow.Object.WndTrainer.Show();
                }
                catch { }
            }
            if (IsScheduleVisible)
            {
                try
                {
                    MainWindow.Object.WndSchedules.Show();
                }
                catch { }
            }

            bnTestScan.IsEnabled = true;
        }

        private void Button_OpenTracingProgressLog(object c, RoutedEventArgs _)
        {
            if (WndClassifierProgressLog.IsVisible)
            {
                WndClassifierProgressLog.Hide();
            }
            else
            {
                WndClassifierProgressLog.Show();
            }
        }

        /// <summary>
        /// Refreshes the Options menu each time it opens. Test Scan is enabled only when no
        /// classifying, augmenting, jittering or tracing is under way.
        /// </summary>
        private void Classifier_OptionsMenuOpened(object c, RoutedEventArgs _)
        {
            bnTestScan.IsEnabled = !(ClassData.IsClassifying || ClassData.IsAugmenting || ClassData.IsJittering || ClassData.IsTracing);

            int n =ClassGlobal.StartPointList.Count;

            xbDrawAllStartPoints.IsEnabled = n > 0;
            // The box is checked again whenever any start points exist, so it reopens checked even
            // after the user unchecked it. The label gives the count: n = 1 shows 'Draw 1
            // start-point...' and n = 3 shows 'Draw 3 start-points...'.
            xbDrawAllStartPoints.IsChecked = n > 0;

            if (n > 0)
            {
                string ending = n == 1 ? "" : "s";
                xbDrawAllStartPoints.Content = $"Draw {n} start-point{ending}...";
            }
            else
            {
                xbDrawAllStartPoints.Content = "Draw all starting-points...";
            }

            string folder = ClassData.GetSavedClassifiedImagesFolder();

            if (Directory.Exists(folder))
            {
                // Counts the .png files in the folder and in all its subfolders. When the folder
                // does not exist, the saved-image labels and buttons keep their previous state.
                string[] allfiles = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories);

                if (allfiles.Length > 0)
                {
                    tbSavedClassifiedImages.Text = $"Saved: {allfiles.Length:N0}";
                    tbSavedScannedImageFolder.Text = folder;
                    bnDeleteSavedClassifiedScannedImages.IsEnabled = true;
                    bnOpenClassifiedImagesFolder.IsEnabled = true;
                }
                else
                {
                    tbSavedScannedImageFolder.Text = "Could not find any saved scanned images.";
                    bnDeleteSavedClassifiedScannedImages.IsEnabled = false;
                    bnOpenClassifiedImagesFolder.IsEnabled = false;
                    tbSavedClassifiedImages.Text = "Saved: 0";
                }
            }
        }

        /// <summary>
        /// The confirmation appears only while AskToRunTestScan is true and all three view options
        /// are unchecked. Cancel leaves without starting, Yes runs the scan, and No runs it and
        /// stops the question for the life of this window, because only the constructor sets the
        /// flag to true.
        /// </summary>
        private async void Classifier_TestScan(object c, RoutedEventArgs _)
        {
            menuOptions.IsSubmenuOpen = false;

            if (AskToRunTestScan)
            {
                if (!xbViewPresavedImages.IsChecked.Value)
                {
                    if (!xbViewJustSavedImages.IsChecked.Value)
                    {
                        if (!xbViewJustClassifiedImage.IsChecked.Value)
                        {
                            MessageBoxResult selection = MB.YesNoCancel(this, "The pause and view image options 'pre-saved', 'post-saved', and 'classified' are all unchecked.\r\n\r\nSelect\r\n\r\n - Cancel: Exit the test scan to set options.\r\n\r\n - Yes: Run the test scan without pause.\r\n\r\n - No: Run test and do not ask again.", "The Test Scan view options are undefined.");

                            if (selection == MessageBoxResult.Cancel)
                            {
                                return;
                            }

                            if (selection == MessageBoxResult.No)
                            {
                                AskToRunTestScan = false;
                            }
                        }
                    }
                }
            }

            menuOptions.IsSubmenuOpen = false;

            TestScanStarted = true;

            bnTestScan.IsEnabled = false;
            // IsClassifying is set before the scan is awaited, so the Options menu keeps Test Scan
            // disabled while it runs. StopTestScan runs once StartTestScan returns.
            ClassData.IsClassifying = true;

            await MainWindow.Object.StartTestScan();

            await StopTestScan();
        }

        /// <summary>
        /// Toggles image orientation. Orientation is switched off when the main window reports a
        /// rotation or the button's Tag marks it on; otherwise it is switched on. A null Tag with a
        /// green button means off, and a Tag of true with a yellow button means on.
        /// </summary>
        private async void Classifier_Orient(object c, RoutedEventArgs _)
        {
            if (MainWindow.Object.IsRotated() || bnOrient.Tag is not null)
            {
                await MainWindow.Object.ShouldOrientImage(false);
                bnOrient.Background = Brushes.LightGreen;
                bnOrient.Tag = null;
            }
            else
            {
                await MainWindow.Object.ShouldOrientImage(true);
                bnOrient.Background = Brushes.Yellow;
                bnOrient.Tag = true;
            }
        }

        private async void Classifier_Stop(object c, RoutedEventArgs _)
        {
            await StopClassifier();
        }

        /// <summary>
        /// The choice is also kept in DefaultSettings, and a full redraw follows.
        /// </summary>
        private async void CheckBox_DrawAllStartPoints(object c, RoutedEventArgs _)
        {
            ClassGlobal.DrawAllStartPoints = xbDrawAllStartPoints.IsChecked.Value;
            DefaultSettings.DrawAllStartPoints = ClassGlobal.DrawAllStartPoints;
            await MainWindow.Object.RedrawAllAsync();
        }

        private void CheckBox_ShowScanlinePoints(object c, RoutedEventArgs _)
        {
            (DefaultSettings.ShowScanlineProfileEditBox) = xbShowScanlinePoints.IsChecked.Value;

            if (xbShowScanlinePoints.IsChecked.Value)
            {
                tbScanlinePoints.Visibility = Visibility.Visible;
            }
            else
            {
                tbScanlinePoints.Visibility = Visibility.Collapsed;
            }
        }

        private void CheckBox_AutoOpenProgressTracing(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                DefaultSettings.AutoOpenProgressTracing = xbAutoOpenProgressTracing.IsChecked.Value;
            }
        }

        private void CheckBox_KeepOpenProgressTracing(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                DefaultSettings.KeepOpenProgressTracing = xbKeepOpenProgressTracing.IsChecked.Value;
            }
        }

        /// <summary>
        /// Besides setting the static view flag, turning this view on also checks the magnifier
        /// box. Turning it off leaves the magnifier as it is.
        /// </summary>
        private void CheckBox_DrawJustClassifiedImage(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                ViewJustClassifiedImage = xbViewJustClassifiedImage.IsChecked.Value;

                if (xbViewJustClassifiedImage.IsChecked.Value)
                {
                    xbDrawScanMagnifier.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Only checking is handled here: the folder is prepared, and if that fails the box is
        /// unchecked and saving is switched off. Unchecking does nothing here;
        /// InitializeSaveClassifiedImagesFolder reads the unchecked box at the next Start/Resume.
        /// </summary>
        private void CheckBox_SaveClassifiedImages(object c, RoutedEventArgs _)
        {
            if (xbSaveClassifiedImages.IsChecked.Value)
            {
                if (!InitializeSaveClassifiedImagesFolder())
                {
                    xbSaveClassifiedImages.IsChecked = false;  // Re-entrant
                    ClassData.SaveClassifiedImages = false;
                }
            }
        }

        private void CheckBox_AutoOpenProgressLog(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                DefaultSettings.AutoOpenProgressLog = xbAutoOpenProgressLog.IsChecked.Value;
            }
        }

        private void CheckBox_KeepOpenProgressLog(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                DefaultSettings.KeepOpenProgressLog = xbKeepOpenProgressLog.IsChecked.Value;
            }
        }

        /// <summary>
        /// Like the other view options, checking this one also checks the magnifier box.
        /// </summary>
        private void CheckBox_DrawJustSavedImage(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                if (xbViewJustSavedImages.IsChecked.Value)
                {
                    xbDrawScanMagnifier.IsChecked = true;

                }
            }
        }

        /// <summary>
        /// Checking this view option also checks the magnifier box, as the other view options do.
        /// </summary>
        private void CheckBox_ViewPresavedImage(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                if (xbViewPresavedImages.IsChecked.Value)
                {
                    xbDrawScanMagnifier.IsChecked = true;
                }
            }
        }

        private async void CheckBox_DrawScanlineRectangle(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                // The scanline store and DefaultSettings are both set from the box before the
                // redraw.
                ClassScanlines.DrawScanlineRectangle = xbDrawScanlineRectangle.IsChecked.Value;
                DefaultSettings.DrawScanRectangle = xbDrawScanlineRectangle.IsChecked.Value;
                
                await MainWindow.Object.RedrawAsync();
            }
        }

        /// <summary>
        /// Checking shows the main window's magnifier. Unchecking hides it and unchecks all three
        /// view options. Each view option checks the magnifier when turned on, so once IsReady is
        /// set no view option stays checked while the magnifier is off.
        /// </summary>
        private void CheckBox_DrawScanMagnifier(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                DrawScanMagnifier = xbDrawScanMagnifier.IsChecked.Value;
                DefaultSettings.DrawScanMagnifier = DrawScanMagnifier;

                if (DrawScanMagnifier)
                {
                    MainWindow.Object.wndImageMagnifier.Show();
                }
                else
                {
                    xbViewPresavedImages.IsChecked = false;
                    xbViewJustSavedImages.IsChecked = false;
                    xbViewJustClassifiedImage.IsChecked = false;

                    MainWindow.Object.wndImageMagnifier.Hide();
                }
            }
        }

        private void CheckBox_DownloadTiles(object c, RoutedEventArgs _)
        {
            ClassData.SetDownloadTiles(xbDownloadTiles.IsChecked.Value);
        }

        private async void CheckBox_DrawScanline(object c, RoutedEventArgs _)
        {
            if (IsReady)
            {
                // One chained assignment sets both the scanline store and DefaultSettings to the
                // box value.
                DefaultSettings.DrawScanline = ClassScanlines.DrawScanline = xbDrawScanline.IsChecked.Value;

                await MainWindow.Object.RedrawAsync();
            }
        }

        private void ComboBox_MultiScanlineListChanged(object c, SelectionChangedEventArgs _)
        {
            // SelectedIndex is -1 when nothing is selected, which keeps the Remove button
            // disabled.
            bnMultiScanlineRemove.IsEnabled = cbMultiScanlineList.SelectedIndex > -1;
        }

        /// <summary>
        /// When nothing is selected, 50 is selected first. That selection raises this handler
        /// again, which stores 50, and this call then reads the same 50. The cast unboxes the int
        /// items added by the constructor.
        /// </summary>
        private void ComboBox_SaveShorelineInterval(object c, SelectionChangedEventArgs _)
        {
            if (IsReady)
            {
                if (cbSaveShorelineInterval.SelectedIndex < 0)
                {
                    cbSaveShorelineInterval.SelectedItem = 50;
                }

                int cs = (int)cbSaveShorelineInterval.SelectedItem;

                DefaultSettings.SaveShorelineInterval = cs;
                SaveShorelineInterval = cs;
            }
        }
    }
}
