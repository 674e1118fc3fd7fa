/*
 * Runs the capture and shutdown steps of a shoreline trace from the main window, plus a few
 * helpers. CopyImage moves and rotates the plot, waits for the redraw, and renders the scan
 * rectangle to an image file. It can also show that image magnified for a set time.
 * StopTracingShoreline saves shorelines and stops the classifier. It can show a finished window
 * and wait for it, then restores the plot and tracing state. The IsTracingShorelineStopping flag
 * keeps this sequence from running twice at once.
 */
using Microsoft.Win32;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view is centered, rotated, redrawn and given time to render before
        /// RenderScannedImage reads the scan rectangle, so the capture shows the new position and
        /// angle rather than the previous one.
        /// </summary>
        public async Task CopyImage(
            int angle, 
            double lat, 
            double lon,
            string trainingImageFolder, 
            string fileName)
        {
            try
            {
                SetPlotCenter(lat, lon);
                rotateTransform.Angle = angle;

                await RedrawAllAsync();

                ShowScanR();

                AwaitRenderUpdate();

                await ClassGlobal.Delay("@D01.201", 30);
            }
            catch
            {
                throw;
            }

            // An existing file is left untouched and nothing is rendered, but the plot has already
            // moved to the requested view.
            var dstFile = trainingImageFolder + "\\" + fileName;
            if (File.Exists(dstFile)) return;

            // A null render stops the copy with an exception instead of saving an empty image.
            var cr = RenderScannedImage(iScanR) ?? throw new Exception("MainWindow.CopyImage RenderScannedImage return null.");

            if(WndClassifier.xbDrawScanMagnifier.IsChecked.Value && WndClassifier.DrawScanMagnifierDelay>0)
            {
                wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                wndImageMagnifier.ShowImage(cr);
                wndImageMagnifier.Show();
                // Waits in 20 ms steps until the count reaches DrawScanMagnifierDelay; a delay of
                // 50 gives i = 0, 20, 40, so three waits or 60 ms in total.
                for (int i = 0; i < WndClassifier.DrawScanMagnifierDelay; i += 20)
                {
                    await ClassGlobal.Delay("@D01.202", 20);
                }
            }

            // A false result from SaveImage is turned into an exception that names the destination
            // file.
            if (!await SaveImage(cr, dstFile, false))
                throw new Exception("MainWindow.CopyImage SaveImage failed for: '" + dstFile + "'.");
        }

        /// <summary>
        /// Does work only while classifying or tracing; ScanClear runs on every call. A NaN
        /// pixelsToStart means no stop-point distance was given.
        /// </summary>
        public async Task StopTracingShoreline(
            bool finished = false,
            double pixelsToStart = Double.NaN)
        {
            if (ClassData.IsClassifying || ClassData.IsTracing)
            {
                // The flag is set before the first await, so a second call made while StopTracing
                // is pending returns at once; it is cleared near the end of the sequence.
                if (IsTracingShorelineStopping) return; // Prevent to reentry

                IsTracingShorelineStopping = true;

                SaveShorelines();

                await WndClassifier.StopTracing(finished);

                ClassShorelineTracerData.ResumeTracingAngle = Double.NaN;

                if (finished)
                {
                    // Hide any image magnifier window.
                    wndImageMagnifier.Hide();

                    // Notify user that shoreline tracing has finished
                    wndFinishedShorelineTrace = new WndFinishedShorelineTrace() { Owner = this };
                    wndFinishedShorelineTrace.Closed += WndShorelineTraceFinished_Closed;

                    // Picks the finished text: NaN shows the session or model folder. A distance
                    // of -2.5 gives the "passed by" text, 0 and 1 have fixed messages, and 3 gives
                    // "less than 3.0 pixels".
                    if (Double.IsNaN(pixelsToStart))
                    {
                        if (ClassMode.Current == MODE.Schedules) wndFinishedShorelineTrace.tbSession.Text = ClassSession.Current;
                        else wndFinishedShorelineTrace.tbSession.Text = ClassModels.GetMacroModelClassFolder();
                    }
                    else if (pixelsToStart < 0) wndFinishedShorelineTrace.tbSession.Text = $"The trace passed the stop-point by {pixelsToStart:F1} pixels.";    // we passed by (Direction crossed) the stop-point
                    else if (pixelsToStart == 0) wndFinishedShorelineTrace.tbSession.Text = "The traced stopped at the stop-point pixel.";                    // we stopped at the stop point.
                    else if (pixelsToStart == 1) wndFinishedShorelineTrace.tbSession.Text = "The trace stopped is 1-pixel from the stop-point.";                   // we stopped within the specified-number of pixels.
                    else wndFinishedShorelineTrace.tbSession.Text = $"The trace stopped is less than {pixelsToStart:F1} pixels from the stop-point.";           // we stopped within the specified-number of pixels.

                    // After showing the window, the method polls every 500 ms until
                    // wndFinishedShorelineTrace becomes null or ShouldTerminate is set, so the
                    // steps below wait for it.
                    wndFinishedShorelineTrace.Show();
                    wndFinishedShorelineTrace.Activate();
                    while (wndFinishedShorelineTrace is not null && !ShouldTerminate) await ClassGlobal.Delay("@D01.203", 500);

                    // Mark it as completed (and ended).
                    if (ClassMode.Current == MODE.Schedules)
                    {
                        // Only in schedule mode, and only after the finished window has been dealt
                        // with, is the schedule marked done and the path closed.
                        WndSchedules.MarkAsCompletedAndEnded();
                        await WndClassifier.CloseTheShorelinePath();
                    }
                }

                // Restores the window and plot for normal use whether or not the trace finished.
                ResizeMode = ResizeMode.CanResizeWithGrip;
                DirectionType = DIRECTION_ANGLE.None;
                wndImageMagnifier.Hide();
                RemoveChildVisual();
                await SetPlotOrientation0();
                EnablePlotControls(true);
                IsTracingShorelineStopping = false;
                // Tracing is marked off before moving to the trace end point and reporting ready.
                ClassData.IsTracing = false;
                await GotoTraceEndPoint();
                SetStatus("ready");
            }

            ScanClear();
        }

        /// <summary>
        /// Each point becomes tile coordinates at the current scale and is multiplied by 256 pixels
        /// per tile, then offset by the view center. For example, tp.X = 1.5 and cx = 400 give x0 =
        /// 784. If either conversion throws, it is logged and no line is drawn.
        /// </summary>
        public void DrawReturnLine(double lat0, double lon0, double lat1, double lon1)
        {
            double cx = DrawingData.GetViewCenterX();
            double cy = DrawingData.GetViewCenterY();
            byte Z = MP.Scale;
            ClassTilePosition tp;

            try { tp = ClassTiles.WorldToTilePos(lat0, lon0, Z, false); }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.204", $"{ex.Message} Z='{Z}' ({lat0:F6},{lon0:F6})");
                return;
            }
            double x0 = 256 * tp.X + cx;
            double y0 = 256 * tp.Y + cy;

            try { tp = ClassTiles.WorldToTilePos(lat1, lon1, Z, false); }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.205", $"{ex.Message} Z='{Z}' ({lat1:F6},{lon1:F6})");
                return;
            }
            double x1 = 256 * tp.X + cx;
            double y1 = 256 * tp.Y + cy;

            Line line = new()
            {
                Stroke = Brushes.Yellow,
                StrokeThickness = 3,
                X1 = x0,
                Y1 = y0,
                X2 = x1,
                Y2 = y1
            };
            canvasOverlay.Children.Add(line);
        }

        /// <param name="documentFolder">If empty then automatic.</param>
        public void StartShorelineTracer(string documentFolder, string session = "")
        {
            // The executable path is built from the folder of the running program, taken from its
            // first command-line argument.
            var d = System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) + "\\" + "Shoreline Tracer.exe";
            if (File.Exists(d))
            {
                // An empty or blank folder is replaced by the default document folder.
                if (string.IsNullOrWhiteSpace(documentFolder)) documentFolder = ClassGlobal.GetDocumentFolder();

                // Settings and startup data are written before launching. A failure in either
                // shows a message and returns without starting the process.
                try
                {
                    // The new start reads the mode from the saved settings.
                    DefaultSettings.Save();

                    ClassSession.WriteStartupData(documentFolder, session);
                }
                catch (Exception ex)
                {
                    MB.OK(this, $"Session '{session}'\r\n{ex.Message}", "Could not start the Shoreline Tracer session");
                    return;
                }

                try
                {
                    // After this attempt the method returns whether or not the launch succeeded; a
                    // failure only shows a message.
                    Process.Start(d);
                }
                catch (Exception ex)
                {
                    MB.OK(this, ex.Message, "Could not start the Shoreline Tracer");
                }
                return;
            }

            MB.OK(this, "Could not find the file:\r\n\r\n'" + d + "'", "Could not start the Shoreline Tracer");
        }

        public void SetActivityNotification(string text = "", int minLines = 1)
        {
            // Blank text hides the notice and resets its background to yellow for the next time it
            // is shown.
            if (string.IsNullOrWhiteSpace(text))
            {
                tbActivityNotification.Visibility = Visibility.Collapsed;
                tbActivityNotification.Background = Brushes.Yellow;
                return;
            }

            tbActivityNotification.Visibility = Visibility.Visible;
            tbActivityNotification.MinLines = minLines;
            tbActivityNotification.Text = text;
            // Waits for rendering so the notice is visible before the caller continues with longer
            // work.
            AwaitRenderUpdate();
        }
    }
}
