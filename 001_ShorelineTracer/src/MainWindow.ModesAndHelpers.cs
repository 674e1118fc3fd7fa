/*
 * Part of the main WPF window that switches the program between its Sessions, Samples and None
 * modes, pushes macro-model changes out to the models, trainer, schedules and classifier windows,
 * and drives the map view's center, scale and redraws. Each mode switch first asks the schedules
 * window whether it may close, then disables the documents window while menus and data are
 * reloaded. Mode switching, redraws, fitting and scan-rectangle sizing all read and write the
 * shared ClassData, ClassSession and MP state, so the map's scale and scan sizes stay in step with
 * the loaded data. The rest covers status and title text, clipboard shoreline paste,
 * training-image prompts, retrace point picking and sizing of the scan rectangles.
 */
using Microsoft.ML;
using Microsoft.ML.Vision;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Wpf;
using Shoreline_Tracer_Library;
using Shoreline_Tracer.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using static Microsoft.ML.DataOperationsCatalog;
using System.Windows.Threading;

namespace Shoreline_Tracer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Switches to Sessions mode and reloads the current session's data if one exists. A failed
        /// session load is logged without undoing the menu changes, and the documents window is
        /// enabled again on every path past the first check.
        /// </summary>
        public async Task SetModeSessions()
        {
            // A schedules window that refuses to close stops the whole switch before anything is
            // changed.
            if (!WndSchedules.CanCloseWindow()) { return; }
            WndSchedules.Hide();

            WndDocuments.IsEnabled = false;
            try
            {
                DefaultSettings.CurrentMode = MODE.Sessions;
                menuShorelines.IsEnabled = true;
                menuTilesHide.IsChecked = false;
                menuPackages.IsEnabled = true;
                menuSamples.IsEnabled = false;


                // The inner try keeps a load failure separate from the outer catch, so only the
                // load error is logged.
                if (ClassSession.Exists()) { try { await LoadSessionData(); } catch (Exception ex) { Log.Write(true, "@E01.243", "MainWindow.Window_Loaded: " + ex.Message); } }
            }
            catch (Exception ex) { Log.Write(true, "@E01.244", ex.Message + "\r\n" + ex.StackTrace); }
            WndDocuments.IsEnabled = true;
        }


        /// <summary>
        /// Switches to Samples mode and rebuilds the samples session from the samples folder. Steps
        /// run in order: preferences, shoreline tracer data, land shape file, then the traced
        /// sample. Only the tracer data or the land area set 'loaded'; the traced sample file is
        /// opened only when one of them did.
        /// </summary>
        public async Task SetModeSamples()
        {
            if (!WndSchedules.CanCloseWindow()) { return; }
            WndSchedules.Hide();


            // Disabled during the switch. Failures below that return early re-enable it before
            // returning.
            WndDocuments.IsEnabled = false;
            // Schedule data from the previous session is dropped before the samples session
            // replaces it.
            WndSchedules.ClearSessionData();
            try
            {
                menuSamples.IsEnabled = true;
                menuTilesHide.IsChecked = true;
                DefaultSettings.CurrentMode = MODE.Samples;

                var folder = ClassSamples.GetSamplesFolder();
                // The session is named "Samples" and points at the samples folder even when that
                // folder is missing.
                ClassSession.SetSession("Samples", folder);
                try
                {
                    var loaded = false;
                    if (Directory.Exists(folder))
                    {
                        var file = folder + "\\Samples preferences.data";
                        if (File.Exists(file))
                        {
                            try
                            {
                                await ClassData.Load(file);

                                // The models window controls are brought in line with the
                                // preferences just loaded, from tile scale down to scan size and
                                // scan mode.
                                WndModels.cbTileScale.SelectedItem = ClassData.TileScale;

                                var tileScaleFolder = ClassData.GetTileScaleFolder();
                                if (Directory.Exists(tileScaleFolder))
                                {
                                    menuTilesHide.IsChecked = true;

                                    // Center and scale come from the default sample settings;
                                    // passing false skips the redraw during this setup.
                                    SetPlotCenter(DefaultSettings.SampleCenterLat, DefaultSettings.SampleCenterLon);
                                    await SetPlotScale(DefaultSettings.SamplePlotScale, false);

                                    var W = ClassData.ScanWidth;
                                    var H = ClassData.ScanHeight;
                                    // Scan sizes outside MinScanSize..MaxScanSize blank both scan
                                    // size controls instead of showing an invalid entry.
                                    if (W < ClassData.MinScanSize || ClassData.MaxScanSize < W || H < ClassData.MinScanSize || ClassData.MaxScanSize < H)
                                    {
                                        WndModels.cbScanSize.SelectedIndex = -1;
                                        WndModels.tbScanSize.Text = "";
                                    }
                                    else
                                    {
                                        // The combo key joins width and height, for example W =
                                        // 255 and H = 255 give "W255H255".
                                        var q = $"W{W}H{H}";

                                        var scanSizeFolder = ClassData.GetScanSizeFolder();
                                        if (Directory.Exists(scanSizeFolder))
                                        {
                                            // The key is added only if absent, so repeated
                                            // switches leave no duplicate entries.
                                            if (!WndModels.cbScanSize.Items.Contains(q)) { WndModels.cbScanSize.Items.Add(q); }
                                            WndModels.cbScanSize.SelectedItem = q;
                                            WndModels.tbScanSize.Text = q;

                                            WndModels.rbScanWL.IsChecked = false;
                                            WndModels.rbScanWSL.IsChecked = false;
                                            // The radio buttons reflect ScanMode only when the
                                            // scan mode folder exists; otherwise neither is
                                            // checked.
                                            if (Directory.Exists(ClassData.GetScanModeFolder()))
                                            {
                                                if (ClassData.ScanMode == SCANMODE.WSL) { WndModels.rbScanWSL.IsChecked = true; } else { WndModels.rbScanWL.IsChecked = true; }
                                            }
                                            else { WndModels.rbScanWSL.IsChecked = false; WndModels.rbScanWL.IsChecked = false; }


                                        }
                                        else { WndModels.cbScanSize.SelectedIndex = -1; }
                                    }
                                }
                                else { WndModels.cbTileScale.SelectedIndex = -1; }
                            }
                            catch (Exception ex) { Log.Write(true, "@E01.245", "SetModeSamples @ ClassData.Load: " + ex.Message); WndDocuments.IsEnabled = true; return; }
                        }


                        // A failure loading this file re-enables the documents window and returns,
                        // so the traced sample is not loaded.
                        var file2 = ClassShorelineTracerData.GetShorelineTracerDataFile();
                        if (File.Exists(file2))
                        {
                            try { ClassShorelineTracerData.Load(file2); loaded = true; }
                            catch (Exception ex) { Log.Write(true, "@E01.246", ex.Message + " '" + file2 + "'"); WndDocuments.IsEnabled = true; return; }
                        }


                        // The land shape file is tried only when the macro model classes folder
                        // exists.
                        var folder3 = ClassModels.GetMacroModelClassesFolder();
                        if (Directory.Exists(folder3))
                        {
                            var file4 = DefaultSettings.SampleShapeFile;
                            if (File.Exists(file4)) { if (await LoadSampleLandArea(file4)) { loaded = true; } }
                        }
                    }
                    if (loaded)
                    {
                        var file = ClassSamples.GetTracedSampleFile();
                        if (File.Exists(file))
                        {
                            try
                            {
                                ClassShorelineTrace.Load(this, file);
                                // With the length reset to zero, GetShorelineLength computes it
                                // again from the loaded points.
                                ClassShorelineTrace.Shoreline.Kilometers = 0; // forces the shoreline to be recomputed.
                                GetShorelineLength();
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E01.247", ex.Message + " '" + ClassShorelineTrace.ShorelineFile + "'");
                            }
                        }
                    }
                }
                catch (Exception ex2) { Log.Write(true, "@E01.248", ex2.Message + "\r\n" + ex2.StackTrace); }
            }
            catch (Exception ex) { Log.Write(true, "@E01.249", "SetModeSamples: " + ex.Message); }
            WndDocuments.IsEnabled = true;
        }


        /// <summary>
        /// Clears the schedule session data and disables the samples, trainer and classifier menus,
        /// after the same schedules-window check as the other mode switches.
        /// </summary>
        public void SetModeNone()
        {
            if (!WndSchedules.CanCloseWindow()) { return; }
            WndSchedules.Hide();


            WndDocuments.IsEnabled = false;
            try
            {
                menuSamples.IsEnabled = false;
                menuTrainer.IsEnabled = false;
                menuClassifier.IsEnabled = false;
                WndSchedules.ClearSessionData();
                WndDocuments.IsEnabled = true;
            }
            catch (Exception ex) { Log.Write(true, "@E01.250", "MainWIndow.SetModeNone: " + ex.Message); }
        }


        /// <summary>
        /// Shows or hides the image magnifier window.
        /// </summary>
        public void ShowDiagnosticImageMagnifier(bool show)
        {
            if (show) { wndImageMagnifier.Show(); }
            else { wndImageMagnifier.Hide(); }
        }

        /// <summary>
        /// Opens the trainer and starts training with the scan size fixed at 255 by 255 and scan
        /// mode WL, whatever the previous settings were.
        /// </summary>
        public async Task TrainTheMacroModel()
        {
            WndTrainer.Show();
            WndTrainer.Activate();


            ClassData.SetScanSize((short)255, (short)255);
            ClassData.ScanMode = SCANMODE.WL;

            await WndTrainer.StartTraining();
        }


        // THE MACRO CLASSIFIER INIT AND TRAINING.
        public void UpdateUndefinedModelZipFileChange()
        {
            // Each of these model handlers does nothing while IsCancelled reports true.
            if (IsCancelled()) { return; }


            // Macro model zip file name is not yet known ...
            ClassModels.SetModelZipFile("");

            // Runs the shared update that checks for the zip file and refreshes or clears the
            // model windows.
            ZipFileChanged();
        }
        /// <summary>
        /// Records a selected model zip file, then runs the same shared update.
        /// </summary>
        public void ZipFileChanged(string zipFile)
        {
            if (IsCancelled()) { return; }


            // Macro model zip file name is now known, meaning the model is 'SELECTED'.
            ClassModels.SetModelZipFile(zipFile);


            ZipFileChanged();
        }
        /// <summary>
        /// Passes a model class change to the models, trainer, schedules and classifier windows.
        /// </summary>
        public void TheModelClassChanged()
        {
            if (IsCancelled()) { return; }


            // The model class has changed update the model class' UI components ...
            WndModels.TheModelClassChanged();
            WndTrainer.TheModelClassChanged();
            WndSchedules.TheModelClassChanged();
            WndClassifier.TheModelClassChanged();


            // Training is offered only when the folder for the current model class exists.
            menuTrainer.IsEnabled = Directory.Exists(ClassModels.GetMacroModelClassFolder());
        }


        /// <summary>
        /// Clears the model in all four windows, classifier first and models window last.
        /// </summary>
        public void ZipFileMissing()
        {
            // The macro model zip file is missing, so force the model UIs to undefined.
            WndClassifier.ClearModel();
            WndSchedules.ClearModel();
            WndTrainer.ClearModel();
            WndModels.ClearModel();
        }
        /// <summary>
        /// Refreshes the trainer and classifier menus, then updates the model in all four windows
        /// if the zip file exists, or clears them through ZipFileMissing if it does not.
        /// </summary>
        public void ZipFileChanged() // A macro model zip file exists; finish updating the UI.
        {
            if (IsCancelled()) { return; }


            UpdateTrainerClassifierMenus();

            var file = ClassModels.GetModelZipFile();
            var exists = File.Exists(file);
            if (exists) // The macro model zip file must exist ...
            {
                WndModels.UpdateModel();
                WndTrainer.UpdateModel();
                WndSchedules.UpdateModel();
                WndClassifier.UpdateModel();
            }
            else { ZipFileMissing(); }
        }
        /// <summary>
        /// Shows the scan rectangle at the calibration scan size, or clears the scan canvas.
        /// SetScanSizeR throws when the calibration size is out of range, so nothing is added then.
        /// </summary>
        public void ShowCalibrationScanR(bool show)
        {
            if (show)
            {
                var H = ClassCalibration.ScanHeight;
                var W = ClassCalibration.ScanWidth;


                SetScanSizeR(W, H);
                ScanAdd(ScanR);
            }
            else { ScanClear(); }
        }

        /// <summary>
        /// Shows the classifier window and brings it to the front.
        /// </summary>
        public void ShowImageClassifier()
        {
            WndClassifier.Show();
            WndClassifier.Activate();
        }
        /// <summary>
        /// The scan rectangle counts as visible when it is a child of either the scan canvas or the
        /// overlay canvas.
        /// </summary>
        public bool IsVisibleScanR()
        {
            if (canvasScan.Children.Contains(ScanR)) { return true; }
            if (canvasOverlay.Children.Contains(ScanR)) { return true; }
            return false;
        }
        /// <summary>
        /// Called only with two arguments, because a single-argument call resolves to the other
        /// overload. It skips the cancel check, the lock and the forwarding to child windows. It
        /// can turn the background pink but never restores it.
        /// </summary>
        public void SetStatus(string text, bool error = false)
        {
            if (tbStatus.Text == text) { return; }

            tbStatus.Text = text;
            if (error) { tbStatus.Background = Brushes.Pink; }
        }
        /// <summary>
        /// Sets the status text under SetStatusKey and copies it to visible child windows.
        /// Unchanged text and a cancelled state return early.
        /// </summary>
        public void SetStatus(string text = "")
        {
            if (IsCancelled()) { return; }
            if (tbStatus.Text == text) { return; }

            lock (SetStatusKey)
            {
                try
                {
                    tbStatus.Text = text;

                    // The classifier does not receive the text while classifying or tracing, and
                    // the trainer does not while training, so their own progress status is not
                    // overwritten.
                    if (WndClassifier.IsVisible) { if (!ClassData.IsClassifying && !ClassData.IsTracing) { WndClassifier.SetStatus(text); } }
                    if (WndTrainer.IsVisible) { if (!ClassData.IsTraining) { WndTrainer.SetStatus(text); } }

                    InvalidateVisual();
                }
                catch (Exception ex) { Log.Write(true, "@E01.251", "MainWindow.SetStatus @ AwaitRenderUpdate: " + ex.Message); }
            }
        }
        /// <summary>
        /// Closes the current session first, so even a blank or missing folder leaves no session
        /// open. A valid folder becomes the ClassData document folder.
        /// </summary>
        public void SetDocumentFolder(string documentFolder)
        {
            SetSession("", ""); // current session is being closed.
            if (string.IsNullOrWhiteSpace(documentFolder)) { return; }

            if (!Directory.Exists(documentFolder)) { Log.Write(true, "@E01.252", "Could not find the 'Shoreline Tracer' document folder:\r\n'" + documentFolder + "'"); return; }

            ClassData.SetDocumentFolder(documentFolder);
            SetStatus("Documents: " + documentFolder);
        }

        /// <summary>
        /// Clears the scan rectangle only in the trace modes handled below.
        /// </summary>
        public void HideImageScanRectangle()
        {
            if (CreateTrainingImageMode == TRACESHORELINE.None) { return; }
            // The rectangle stays while the trainer and magnifier are both showing it.
            if (WndTrainer.IsVisible && wndImageMagnifier.IsVisible) { return; }

            if (WndTrainer.ImageType == Windows.WndTrainer.IMAGETYPE.None && CreateTrainingImageMode == TRACESHORELINE.None) { ScanClear(); }
        }

        /// <summary>
        /// Converts tile coordinates at zoom tz to a latitude and longitude and centers the plot
        /// there. The redraw comes from SetPlotScale, which redraws only when tz differs from the
        /// current scale.
        /// </summary>
        public async Task RedrawAllAsync(byte tz, int tx, int ty)
        {
            var T = ClassTiles.TileToWorldPos(tx, ty, tz);
            var lat = T.lat;
            var lon = T.lon;

            SetPlotCenter(lat, lon);
            await SetPlotScale(tz);
        }

        /// <summary>
        /// Redraws everything, waits for the configured RedrawUpdateWait, then polls with Delay(50)
        /// until drawing finishes or termination is requested. Errors in each stage are logged and
        /// do not stop the later stages.
        /// </summary>
        public async Task RedrawAllAsync()
        {
            try
            {
                await RedrawAll();
            }
            catch (Exception ex) { Log.Write(true, "@E01.253", ex.Message); }

            try
            {
                var y = settings.GetInt("RedrawUpdateWait");
                if (0 < y) { await ClassGlobal.Delay("@D01.254", y); }

                if (IsDrawing && !ShouldTerminate) { while (IsDrawing && !ShouldTerminate) { await ClassGlobal.Delay("@D01.255", 50); } }
            }
            catch (Exception ex) { Log.Write(true, "@E01.256", ex.Message); }

            // Runs after the wait so the render update reflects the finished drawing.
            AwaitRenderUpdate();
        }

        /// <summary>
        /// Same waiting as RedrawAllAsync but around Redraw(false). Errors from Redraw itself are
        /// not caught here, and no render update follows.
        /// </summary>
        public async Task RedrawAsync()
        {
            await Redraw(false);

            try
            {
                var y = settings.GetInt("RedrawUpdateWait");
                if (0 < y) { await ClassGlobal.Delay("@D01.257", y); }

                if (IsDrawing && !ShouldTerminate) { while (IsDrawing && !ShouldTerminate) { await ClassGlobal.Delay("@D01.258", 50); } }
            }
            catch (Exception ex) { Log.Write(true, "@E01.259", ex.Message); }
        }

        /// <summary>
        /// Starts the flip-flop timer.
        /// </summary>
        public void TimerFlipFlopStart()
        {
            timerFlipFlop.Start();
        }

        /// <summary>
        /// Tears down the session: hides the trainer and classifier, disables menus, closes samples
        /// and the session, then resets the view to scale 1 centered at 0,0. If the session cannot
        /// be closed, the user is told and the program shuts down.
        /// </summary>
        public async Task DocumentClosed() // Called when a Session is closed.
        {
            WndTrainer.Hide();
            WndClassifier.Hide();
            DisableMenus();


            if (ClassMode.Current == MODE.None) // No session exists, so ...
            {
                // With no mode active the view is reset at once without a redraw; the redraw
                // happens after the session closes.
                await SetPlotScale(1, false);
                SetPlotCenter(0, 0);
            }

            SamplesClose(); // Close any test sample.

            try
            {
                ClassSession.Close();
            }
            catch (Exception ex) { MB.OK(this, ex.Message + "\r\n\r\nThe session state is undefined.\r\n\r\nShutting down.", "Could not close the session"); await Shutdown(); return; }


            SetPlotCenter(0, 0);
            await SetPlotScale(1);

            // SetPlotScale redraws only when the scale changes, so this call makes sure a redraw
            // happens.
            await RedrawAllAsync(); // Clear any spurious image tiles.
            SetTitle();
        }
        /// <summary>
        /// An empty or whitespace session name also clears the shoreline file path and all
        /// shorelines.
        /// </summary>
        public void SetSession(string session = "", string folder = "") // Set session after a user selects a session to load.
        {
            ClassSession.SetSession(session, folder);
            SetTitle();

            if (string.IsNullOrWhiteSpace(session))
            {
                ClassShorelineTrace.ClearShorelineFilePath();
                ClassShorelineTrace.ShorelinesClear();
            }
        }


        /// <summary>
        /// Pastes a shoreline from clipboard text marked "SHORELINE POINTS: " in any letter case.
        /// The rest is split on '|' and each trimmed piece becomes a point string, so "SHORELINE
        /// POINTS: a | b" gives points "a" and "b". Empty pieces become empty strings. Any edit in
        /// progress is cancelled even if nothing is pasted.
        /// </summary>
        public async Task ShorelinePaste()
        {
            ShorelineEdit = SHORELINE_EDIT.None;

            if (System.Windows.Clipboard.ContainsText())
            {
                var text = System.Windows.Clipboard.GetText();
                if (text.Contains("SHORELINE POINTS: ", StringComparison.InvariantCultureIgnoreCase))
                {
                    text = text.Replace("SHORELINE POINTS: ", "", StringComparison.InvariantCultureIgnoreCase);
                    var l = text.Split('|');

                    var S = new ClassShoreline();
                    foreach (var v in l) { S.Points.Add(v.Trim()); }

                    ClassShorelineTrace.AddShoreline(S, false);
                    // The clipboard is cleared after a successful paste, so the same text is not
                    // pasted twice.
                    System.Windows.Clipboard.Clear();
                    await RedrawAsync();
                }
            }
        }

        /// <summary>
        /// Closes the test sample and resets every piece of sample state: images, shorelines, shape
        /// file, classifier CSV, tracing button tag, stored setting and file label.
        /// </summary>
        public void SamplesClose()
        {
            // A failed save prompt is logged so the rest of the close still runs.
            try { ShouldSaveTestSampleImage(); } catch (Exception ex) { Log.Write(true, "@E01.260", ex.Message); }

            ClassSamples.Close(); // Close and delete any sample images.
            ClassSamples.SampleGeoReferencedImageClose(); // Close any reverse-engineered geo-referenced image.

            ClassShorelineTrace.ShorelinesClear(); // Force a redraw, so any prior shoreline is cleared.
            DefaultSettings.SampleShapeFile = ""; // ... per <undefined>.

            WndClassifier.UndefinedCsvFile();

            bnSampleTracingEnable.Tag = null;

            settings.SetString("CurrentLandShapeFile", "");
            tbTestSampleImageFile.Text = "The file is undefined.";
        }
        /// <summary>
        /// Any nonzero rotation angle counts as rotated.
        /// </summary>
        public bool IsRotated()
        {
            if (rotateTransform.Angle == 0) { return false; }

            return true;
        }
        /// <summary>
        /// Builds the window title from the process id, the mode and the session, and shows the
        /// session in the status bar.
        /// </summary>
        public void SetTitle()
        {
            var pid = Environment.ProcessId;
            var session = ClassSession.Current;
            // The version and process id are fixed into the title; the mode is shown in every mode
            // except None.
            var t = $"Shoreline Tracer 2.0.0.0 (PID {pid})";
            // A blank session uses the error overload, which turns the status pink, and is shown
            // as 'undefined session'.
            if (string.IsNullOrWhiteSpace(session)) { SetStatus("Session: undefined", true); session = "'undefined session'"; }
            else { SetStatus("Session: '" + session + "'"); }

            // The mode appears in the title in every mode except None.
            if (ClassMode.Current == MODE.None) { Title = t + ", '" + session + "'"; }
            else { Title = t + $", '{ClassMode.Current}', '{session}'"; }
        }


        /// <summary>
        /// Maps latitude and longitude to canvas coordinates at the current scale, then adds the
        /// offsets. On failure both outputs are NaN and the result is false.
        /// </summary>
        public bool GetCanvasXY(double lat, double lon, double xo, double yo, out double x, out double y)
        {
            if (DrawingData.GetXY(lat, lon, MP.Scale, out x, out y))
            {
                x = x + xo;
                y = y + yo;
                return true;
            }

            x = double.NaN;
            y = double.NaN;
            return false;
        }

        /// <summary>
        /// Centers the cursor, stores the trace type and redraws, then prompts for tracing. A type
        /// outside W, S, L, WL and WSL returns after the redraw without a prompt.
        /// </summary>
        public async Task TraceTrainingImages(ImageTraceType traceType)
        {
            NativeMethods.SetCursor((int)centerX, (int)centerY);

            ImageTraceType = traceType;
            await RedrawAsync();

            string pairType;
            if (traceType == ImageTraceType.W) { pairType = "water (W)"; }
            else if (traceType == ImageTraceType.S) { pairType = "shoreline (S)"; }
            else if (traceType == ImageTraceType.L) { pairType = "land (L)"; }
            else if (traceType == ImageTraceType.WL) { pairType = "W|L water-land pair along shoreline"; }
            else if (traceType == ImageTraceType.WSL) { pairType = "W|S|L water-shoreline-land along shoreline"; }
            else { return; }

            var text = "Trace the " + pairType + " training images or press [Esc]";

            SetActivityNotification(text, ActivityType.ShortDuration);
            SetTraceShoreline(text);
            SetStatus(text);
        }

        /// <summary>
        /// Like TraceTrainingImages, but for click selection. W1 maps to water and L1 to land;
        /// every other type is treated as shoreline.
        /// </summary>
        public async Task ClickTrainingImages(ImageTraceType traceType)
        {
            NativeMethods.SetCursor((int)centerX, (int)centerY);

            ImageTraceType = traceType;
            await RedrawAsync();

            string type;
            if (traceType == ImageTraceType.W1) { type = "water (W)"; }
            else if (traceType == ImageTraceType.L1) { type = "land (L)"; }
            else { type = "shoreline (S)"; }

            var text = "Click only " + type + " training images, or press [Enter] or [Esc]";

            SetActivityNotification(text, ActivityType.ShortDuration);
            SetTraceShoreline(text);
            SetStatus(text);
        }


        /// <summary>
        /// Centers the view on the rectangle and picks the highest scale at which it fits, then
        /// zooms out one level for a margin. If no scale fits or an error occurs, the prior center
        /// and scale are restored and false is returned.
        /// </summary>
        public async Task<bool> FitToView(ClassLatLonRectangle R)
        {
            var priorLat = MP.CenterLat;
            var priorLon = MP.CenterLon;
            var priorScale = MP.Scale;
            try
            {
                var north = R.North;
                var south = R.South;
                var west = R.West;
                var east = R.East;

                var px = MP.LonToX(west);
                var sx = MP.LonToX(east);

                var yv = MP.LatToY(north);
                var yw = MP.LatToY(south);

                // The center is the midpoint of the projected coordinates at the current scale,
                // not the midpoint of the raw latitudes.
                var cx = (px + sx) / 2;
                var cy = (yv + yw) / 2;

                var cLat = MP.YToLat(cy);
                var cLon = MP.XToLon(cx);

                var viewWidth = canvasTiles.ActualWidth;
                var viewHeight = canvasTiles.ActualHeight;


                SetPlotCenter(cLat, cLon);
                // Scales are tried from MaxScale downward, and MP.SetScale changes the projection
                // directly so the extents can be measured. For example, if 9 is the highest scale
                // where the width and height fit the tiles canvas, the view ends at scale 8.
                for (int s = ClassMercatorProjection.MaxScale; 0 <= s; s--)
                {
                    MP.SetScale((byte)s);


                    px = MP.LonToX(west);
                    sx = MP.LonToX(east);
                    yv = MP.LatToY(north);
                    yw = MP.LatToY(south);
                    var M = Math.Abs(px - sx);
                    var N = Math.Abs(yv - yw);

                    if (viewWidth < M || viewHeight < N) { continue; }

                    // One level lower leaves a margin around the region; a fit at scale 0 stays
                    // at scale 0.
                    await SetPlotScale((byte)Math.Max(0, s - 1));
                    return true;
                }
            }
            catch (Exception ex) { MB.OK(this, ex.Message, "Could not fit image into the plot window"); }


            // When nothing fit, the loop has left MP at scale 0, so the restore call applies the
            // prior scale whenever it is not 0.
            SetPlotCenter(priorLat, priorLon);
            await SetPlotScale(priorScale);
            return false;
        }

        /// <summary>
        /// Clamps the scale to MaxScale and acts only when it differs from the current scale. It
        /// then saves the scale, clears ShouldTerminate, syncs ClassData, the zoom combo and MP,
        /// and redraws when asked and the window is ready.
        /// </summary>
        public async Task SetPlotScale(byte z, bool redraw = true)
        {
            if (z < 0) { z = 0; } else if (ClassMercatorProjection.MaxScale < z) { z = ClassMercatorProjection.MaxScale; }
            try
            {
                if (z != MP.Scale)
                {
                    settings.SetByte("PlotScale", z);

                    ShouldTerminate = false;
                    ClassData.PlotScale = z;

                    try
                    {
                        // The zoom combo's index is taken to equal the scale.
                        cbTZ.SelectedIndex = z;

                        MP.SetScale(z);
                        UpdateWorldView();

                        // Redraw errors are ignored, so a failed redraw still leaves the new scale
                        // in place.
                        if (redraw && IsReady) { try { await RedrawAllAsync(); } catch { } }
                    }
                    catch (Exception ex) { Log.Write(true, "@E01.261", ex.Message); }
                }
            }
            catch (Exception ex) { Log.Write(true, "@E01.262", ex.Message); }
        }


        /// <summary>
        /// Starts the WebView2 core only when ClassGlobal allows it and the control has none yet.
        /// The wait cursor and "ready" status are restored even if startup fails, since that
        /// failure is only logged.
        /// </summary>
        public async Task InitializeWebViewCore(Microsoft.Web.WebView2.Wpf.WebView2 webView)
        {
            try
            {
                if (ClassGlobal.CanInitializeWebViewCore && webView.CoreWebView2 == null)
                {
                    SetStatus("Waiting for the Internet 'WebView' core availability . . .");
                    Cursor = Cursors.Wait;
                    try
                    {
                        await ClassGlobal.InitializeWebViewCore(webView);
                    }
                    catch (Exception ex) { Log.Write(true, "@E01.263", "InitializeWebViewCore: " + ex.Message); }

                    Cursor = Cursors.Arrow;
                    SetStatus("ready");
                }
            }
            catch (Exception ex) { Log.Write(true, "@E01.264", "InitializeWebViewCore: " + ex.Message); }
        }

        /// <summary>
        /// Moves the scan rectangle by the jitter offset from the view center. It renders and waits
        /// only when ShowScanR reports the rectangle as shown.
        /// </summary>
        public async Task DrawScanRJitter(byte x, byte y)
        {
            SetScanR(centerX + x, centerY + y);
            if (ShowScanR())
            {
                AwaitRenderUpdate();
                await ShouldDelayScan();
            }
        }


        // MARKING AN ARBITRARY SHORELINE SEGMENT AS INCORRECT.
        public void RetraceShorelineData(bool enabled)
        {
            // Enabling removes the canvas context menu and starts point selection at
            // RetraceMode.P1, the start point. It also activates and focuses the window so clicks
            // land here. Disabling restores the menu, the button text and colour, and clears the
            // notification.
            if (enabled) { SetActivityNotification("Select shoreline retrace start and end points.", ActivityType.ShortDuration); WndClassifier.menuEditRetraceShorelineData.Background = Brushes.Yellow; WndClassifier.menuEditRetraceShorelineData.Content = "Stop retracing"; canvasContextMenu.ContextMenu = null; retraceMode = RetraceMode.P1; Activate(); Focus(); }
            else { WndClassifier.menuEditRetraceShorelineData.Background = Brushes.LightGreen; WndClassifier.menuEditRetraceShorelineData.Content = "Retrace section..."; canvasContextMenu.ContextMenu = canvasMenu; retraceMode = RetraceMode.None; SetActivityNotification(""); }
        }
        /// <summary>
        /// Returns the Point stored in the Tag of the first overlay ellipse whose center lies
        /// within 4 pixels of p on both axes. Ellipses in range with another kind of tag are passed
        /// over.
        /// </summary>
        private Point? GetShorelineLatLon(Point p) // We will use the shoreline's in-tile coordinates.
        {
            var x0 = p.X - 4;
            var x2 = p.X + 4;
            var y0 = p.Y - 4;
            var y2 = p.Y + 4;
            foreach (var i in canvasOverlay.Children)
            {
                if (i is Ellipse e)
                {
                    var y1 = Canvas.GetTop(e) + e.ActualHeight / 2;
                    var x1 = Canvas.GetLeft(e) + e.ActualWidth / 2;
                    if (x1 < x0 || x1 > x2 || y1 < y0 || y1 > y2) { continue; }

                    var tag = e.Tag;
                    if (tag is Point) { return (Point)tag; }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the center of the first overlay ellipse within 4 pixels of p on both axes. For p
        /// = (100,100), a center at (103,97) matches but one at (105,100) does not.
        /// </summary>
        private Point? GetShorelinePoint(Point p) // We will use the shoreline's in-tile coordinates.
        {
            var x0 = p.X - 4;
            var x2 = p.X + 4;
            var y0 = p.Y - 4;
            var y2 = p.Y + 4;
            foreach (var i in canvasOverlay.Children)
            {
                if (i is Ellipse e)
                {
                    var y1 = Canvas.GetTop(e) + e.ActualHeight / 2;
                    var x1 = Canvas.GetLeft(e) + e.ActualWidth / 2;
                    if (x1 < x0 || x1 > x2 || y1 < y0 || y1 > y2) { continue; }
                    return (new Point(x1, y1));
                }
            }
            return null;
        }

        /// <summary>
        /// Sizes all scan rectangles to W by H and their outer margins. Sizes outside
        /// MinScanSize..MaxScanSize throw an exception that includes the current stack trace.
        /// </summary>
        public void SetScanSizeR(int W, int H)
        {
            // With no model type, the size is forced to 255 by 255 and written back to ClassData.
            if (ClassModels.TypeModel == TypeModel.None) { W = H = 255; ClassData.SetScanSize((short)W, (short)H); }

            var minScanSize = ClassData.MinScanSize;
            var maxScanSize = ClassData.MaxScanSize;

            if (minScanSize <= W && minScanSize <= H && W <= maxScanSize && H <= maxScanSize)
            {
                ScanR.Width = W;
                ScanR.Height = H;

                iScanR.Width = W;
                iScanR.Height = H;

                ScanRW.Width = W;
                ScanRW.Height = H;
                ScanRS.Width = W;
                ScanRS.Height = H;
                ScanRL.Width = W;
                ScanRL.Height = H;

                short margin = ClassData.ShorelineTracingMargin;
                // A zero margin becomes 2 plus the diagonal, cast to short; for 255 by 255 that is
                // 2 + 360.6, stored as 362.
                if (margin == 0) { margin = (short)(2 + Math.Sqrt(W * W + H * H)); }

                // An empty jitter list unchecks jitter, so Max is never called on an empty list.
                if (ClassData.JitterList.Count == 0) { WndTrainer.xbJitter.IsChecked = false; }
                // With jitter on, the margin grows by the largest jitter value.
                if (bool.Equals(WndTrainer.xbJitter.IsChecked, true)) { margin += (short)ClassData.JitterList.Max(); }

                ScanE.Width = margin;
                ScanE.Height = margin;

                ScanEW.Width = margin;
                ScanEW.Height = margin;
                ScanES.Width = margin;
                ScanES.Height = margin;
                ScanEL.Width = margin;
                ScanEL.Height = margin;
            }
            else
            {

                var details = Environment.StackTrace;
                if (string.IsNullOrWhiteSpace(details)) { throw new Exception($"SetScanSizeR({W},{H}) is not valid."); }
                throw new Exception($"SetScanSizeR({W},{H}) is not valid.\r\n{details}");
            }
        }
        /// <summary>
        /// Adds the rectangle to the scan canvas once, then positions it at iScanR's X and Y on
        /// every call.
        /// </summary>
        public void ScanAdd(Rectangle R)
        {
            if (!canvasScan.Children.Contains(R)) { canvasScan.Children.Add(R); }
            Canvas.SetLeft(R, iScanR.X);
            Canvas.SetTop(R, iScanR.Y);
        }
    }
}
