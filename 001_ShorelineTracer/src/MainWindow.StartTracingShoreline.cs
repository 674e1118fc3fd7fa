using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Shoreline_Tracer_Library;
using Shoreline_Tracer.Windows;

namespace Shoreline_Tracer
{
public partial class MainWindow : Window
{
    /// <summary>
    /// startPoint is required and stopPoint may be null. The result is the negation of
    /// ShouldTerminate as read on arrival at FIN, so true means the run ended without a terminating
    /// error; a user declining the resume direction also reaches FIN without this method setting
    /// ShouldTerminate.
    /// </summary>
    public async Task<bool> StartTracingShoreline(ClassShorelineStartPoint startPoint, ClassShorelineStopPoint? stopPoint)
    {
        // A null start point returns before the try block, so none of the cleanup after FIN runs;
        // ShouldTerminate is left set for any code that polls it.
        if (startPoint is null) 
        {
            Log.Write(true, "@E01.169", "MainWindow.StartTracingShoreline: The startPoint is undefined.\r\n" + Environment.StackTrace);
            ShouldTerminate = true;
            return false;
        }

        try
        {
            // Puts the plot into a neutral state before scanning: any scan rectangle is cleared,
            // mouse modes are left, the wait cursor is shown, and a stale ShouldTerminate from an
            // earlier run is cleared so it does not end this run at its first check.
            ScanClear();
            EscapeMouseMode();
            Cursor = Cursors.Wait;
            ShouldTerminate = false;
            // Plot controls stay disabled for the whole run; the closing lines after FIN enable
            // them again on every path that reaches FIN.
            EnablePlotControls(false);
            await GotoTraceEndPoint();

            ResizeMode = ResizeMode.NoResize;      // Prevent minimize / maximize.
            SetActivityNotification("Starting shoreline tracing . . .", ActivityType.ShortDuration);

            // The timestamped line marks where this run's messages begin in the classifier
            // progress window.
            WndClassifier.SetProgress($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\nShoreline Tracing Started.");

            // Ensure scanned image folder is setup.

            short scanWidth, scanHeight;
            string scanImageW;
            double pLat, pLon;
            string msg;

            // Only when no session is current: the mode picks a Calibration or Samples subfolder
            // of the document folder, which is created and made the session.
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // runs reuse it. Any other mode with no session continues with no session set.
            if (string.IsNullOrWhiteSpace(ClassSession.Current))
            {
                string strPathFolder = ClassGlobal.GetDocumentFolder();

                if (Directory.Exists(strPathFolder))
                {
                    if (ClassMode.Current == MODE.Calibration)
                    {
                        string path = strPathFolder + @"\Calibration";

                        try
                        {
                            Directory.CreateDirectory(path);
                        }
                        catch (Exception ex)
                        {
                            // A folder that cannot be created ends the run through FIN, so the
                            // window and controls are still restored.
                            MB.OK(this, ex.Message, "Could not trace the shoreline"); ShouldTerminate = true; goto FIN;
                        }
                        ClassSession.SetSession("Calibration", path);
                    }
                    else if (ClassMode.Current == MODE.Samples)
                    {
                        string path = strPathFolder + @"\Samples";

                        try
                        {
                            Directory.CreateDirectory(path);
                        }
                        catch (Exception ex)
                        {
                            MB.OK(this, ex.Message, "Could not trace the shoreline"); ShouldTerminate = true; goto FIN;
                        }
                        ClassSession.SetSession("Samples", path);
                    }
                }
                else
                {
                    // A missing document folder is reported in a message box and ends the run
                    // before any classifier or file work starts.
                    MB.OK(this, $"Could not find the Shoreline Tracer document folder: '{strPathFolder}'", "Could not trace the shoreline"); 
                    ShouldTerminate = true; goto FIN;
                }
            }

            // A trace begun with no file gets its session's file, which ClassData.Save records
            // for the next start: Samples mode's traced sample file, or a session's
            // {Sessions}\{session}\{session}.csv. An existing one is loaded, not emptied.
            if (string.IsNullOrWhiteSpace(ClassShorelineTrace.ShorelineFile) && !ShouldTestScan
                && (ClassMode.Current == MODE.Sessions || ClassMode.Current == MODE.Samples))
            {
                // Samples mode takes its file from ClassSamples; the only other mode reaching here
                // is Sessions, whose file is named after the session inside the session shorelines
                // folder, so a session 'Bay' gives '...\Bay.csv'.
                string file = ClassMode.Current == MODE.Samples ? ClassSamples.GetTracedSampleFile()
                    : $"{ClassData.GetSessionShorelinesFolder()}\\{ClassSession.Current}.csv";
                try
                {
                    // Loading an existing file keeps its points, which is what later lets a trace
                    // resume from its last point; a new file is created only when none exists.
                    if (File.Exists(file)) ClassShorelineTrace.Load(this, file);
                    else ClassShorelineTrace.CreateFile(file);
                    // The data is marked modified whether the file was loaded or created.
                    ClassData.IsModified = true;
                }
                catch (Exception ex)
                {
                    MB.OK(this, ex.Message, "Could not trace the shoreline"); ShouldTerminate = true; goto FIN;
                }
            }

            // The status line is set before initialisation because InitializeClassifier runs
            // synchronously here and the user sees this text while it works.
            SetStatus("Initializing the image classifier . . . please wait");

            // Initialize classifier to use scanned images model.
            if (ClassMode.Current != MODE.Calibration)
            {
                // Calibration mode skips classifier initialisation; every other mode initialises
                // it with an empty argument, and a failure sets ShouldTerminate so the check below
                // sends the run to FIN.
                if (!WndClassifier.InitializeClassifier(""))
                {
                    ShouldTerminate = true;
                }
            }

            if (ShouldTerminate == true) { goto FIN; }

            SetStatus("Getting image classifier Scanned Images folder . . .");

            // The trace mode is set once, before any scanning, to the micro-model scan.
            ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.ScanMicroModel;

            // These first reads are replaced just below: Calibration mode takes ClassCalibration's
            // scan size and every other mode reads ClassData's values again.
            scanWidth = ClassData.ScanWidth;
            scanHeight = ClassData.ScanHeight;

            if (ClassMode.Current == MODE.Calibration)
            {
                scanWidth = ClassCalibration.ScanWidth;
                scanHeight = ClassCalibration.ScanHeight;
            }
            else
            {
                scanWidth = ClassData.ScanWidth;
                scanHeight = ClassData.ScanHeight;
            }

            // Both dimensions must lie inside the inclusive range MinScanSize to MaxScanSize; a
            // width below the minimum or a height above the maximum ends the run before any scan
            // folder is checked.
            if (scanWidth < ClassData.MinScanSize 
                || scanWidth > ClassData.MaxScanSize 
                || scanHeight < ClassData.MinScanSize 
                || scanHeight > ClassData.MaxScanSize)
            {
                Log.Write("The micro-model scan-size 'W#H#' is invalid or undefined.\r\n\r\n Refer to the 'Models' menu.");
                ShouldTerminate = true; goto FIN;
            }

            // Only checked for presence: the returned path must be non-blank and must exist as a
            // directory, otherwise the run ends at FIN.
            scanImageW = ClassData.GetScanSizeFolder(); // 'W#H#' subfolder.

            if (string.IsNullOrWhiteSpace(scanImageW))
            {
                Log.Write(true, "@E01.170", "The micro-model scan-size 'W#H#' folder is undefined.\r\n\r\nRefer to the 'Models' menu."); 
                ShouldTerminate = true; goto FIN;
            }

            if (!Directory.Exists(scanImageW))
            {
                Log.Write("Could not find the micro-model scan-size 'W#H#' folder:\r\n\r\n'" 
                    + scanImageW + "'\r\n\r\nRefer to the 'Models' menu.");
                ShouldTerminate = true; goto FIN;
            }

            // This folder must already exist here: it is deleted and recreated before every
            // scan-line attempt, so it only ever holds the images of the current attempt.
            string scannedImagesFolder = ClassModels.GetMicroModelScannedImagesFolder();

            if (string.IsNullOrWhiteSpace(scannedImagesFolder))
            {
                Log.Write(true, "@E01.171", "ClassModels.GetMicroModelScannedImagesFolder: The scanned image folder is undefined."); 
                ShouldTerminate = true; goto FIN;
            }

            if (!Directory.Exists(scannedImagesFolder))
            {
                Log.Write(true, "@E01.172", "Could not find the scanned image folder:\r\n'" + scannedImagesFolder + "'"); 
                ShouldTerminate = true; goto FIN;
            }

            SetStatus("Initializing the parameters . . .");

            // Filled by IsFinishedTracing through ref and appended to the rate message; it is
            // reset to empty before each stop test.
            string DTG = "";

            // The stop point is converted once to a tile position at the current map scale
            // MP.Scale, and the same value is passed to every stop test in this run.
            ClassTilePosition tpStopPoint;
            if (stopPoint is not null)
            {
                tpStopPoint = ClassTiles.WorldToTilePos(stopPoint.Lat, stopPoint.Lon, MP.Scale);
            }
            else
            {
                // With no stop point, the start position becomes the stop point, so the stop test
                // measures against where the trace began.
                stopPoint = new ClassShorelineStopPoint(startPoint.Lat, startPoint.Lon);
                tpStopPoint = ClassTiles.WorldToTilePos(stopPoint.Lat, stopPoint.Lon, MP.Scale);
            }

            // The scan end-point marker is sized from the configured point size before it is first
            // drawn.
            ScanEP.Width = (double)ClassShorelineTracerData.PointSize;
            ScanEP.Height = (double)ClassShorelineTracerData.PointSize;

            int distance = 0;

            // StopProximity is a byte, so the stop distance lies in 0..255; a value of zero also
            // disables the interactive stop test further down, which requires stopDistance above
            // zero.
            byte stopDistance = ClassShorelineTracerData.StopProximity;
            byte stepSize;
            // While the calibration settings window is visible the step size is zero, so each
            // accepted turn rotates the plot without moving it forward (the target stays at
            // centreY minus 0).
            if (WndCalibrationSettings.IsVisible)
            {
                stepSize = 0;
            }
            else
            {
                stepSize = ClassData.GetClassifierStepSize();
            }

            // Rejects a stop distance smaller than the step size: proximity 20 with step 30 ends
            // the run, while equal values such as 30 and 30 pass because only a strictly smaller
            // distance is refused.
            if (stopDistance < stepSize)
            {
                MB.OK(this, $"The proximity stop-point stop-distance '{stopDistance}' must be greater than the " 
                    + $"step-size '{stepSize}'.", "Could not trace the shoreline");
                ShouldTerminate = true; goto FIN;
            }

            // converged, distance and priorDistance are carried from step to step through ref
            // parameters of IsFinishedTracing; priorDistance starts at -1 before any step has been
            // measured.
            bool converged = false;
            int iScanline = 0;
            int priorDistance = -1;
            int iUpdateProgress = 0;

            double cx, cy;

            pLat = startPoint.Lat;
            pLon = startPoint.Lon;
            double angle = startPoint.Angle;
            // NaN until the first scan position sets it from the scan-line's angle list.
            double scanAngle = double.NaN;

            // lat and lon start at the start point; the resume branch replaces them with the
            // stored last point, and later they are reused for each scan rectangle's position and
            // for the plot centre before a step.
            double lat = pLat;
            double lon = pLon;

            if (ClassMode.Current == MODE.Calibration)
            {
                // Calibration mode uses the start point with angle zero.
                angle = 0;
            }
            // A test scan starts at its clicked point, never at the resume point.
            else if (!ShouldTestScan && ClassShorelineTrace.CanResume())
            {
                SetStatus("Getting the resume point . . .");

                // Get the latitude longitude of the resume point.
                List<string> points = ClassShorelineTrace.Shoreline.Points;

                // The resume point is the last stored entry, kept as 'lat,lon' text; any entry
                // that does not split into exactly two fields, such as '12.5,3.1,0', is rejected
                // and the run ends.
                var p = points[points.Count - 1];
                string[] fields = p.Split(',');

                if (fields.Length != 2)
                {
                    // Errors are written to the classifier progress window first; the modal
                    // notification is shown only when no schedule is tracing, so a scheduled run
                    // is not held up by a dialog that needs a click.
                    Focus();
                    Cursor = Cursors.Arrow;
                    msg = "Could not resume tracing the shoreline. Invalid ending point item '" + p 
                        + "' in the 'Shoreline trace points list'.";
                    WndClassifier.SetProgress(msg);
                    await ClassGlobal.Delay("@D01.173", 100);
                    if (ClassSchedules.IsTracing == false)
                    {
                        Windows.WndNotify dlg = new Windows.WndNotify("Error: Image Classifier", msg, true)
                        {
                            Owner = this 
                        };
                        dlg.ShowDialog();
                    }
                    ShouldTerminate = true; goto FIN;
                }

                // On success lat and lon now hold the resume point, which replaces the start point
                // as the place tracing continues from.
                if (!ClassGlobal.GetLatLon(fields[0], fields[1], out lat, out lon))
                {
                    Focus();
                    Cursor = Cursors.Arrow;
                    msg = "Could not resume tracing the shoreline. Invalid ending point (lat,lon) '" + p 
                        + "' in the 'Shoreline trace points list'.";
                    WndClassifier.SetProgress(msg);
                    await ClassGlobal.Delay("@D01.174", 100);
                    if (ClassSchedules.IsTracing == false)
                    {
                        Windows.WndNotify dlg = new Windows.WndNotify("Error: Image Classifier", msg, true)
                        {
                            Owner = this
                        };
                        dlg.ShowDialog();
                    }
                    ShouldTerminate = true; goto FIN;
                }

                // The plot is recentred on the resume point and set to orientation zero before the
                // heading is chosen.
                await CenterRedrawAsync(lat, lon);
                await SetPlotOrientation0();

                // Resume tracing angle should have a value, but may not.
                ClassTiles.WorldToTilePos(lat, lon, MP.Scale);

                // The wait cursor is dropped here because the next branch may ask the user for the
                // tracing direction.
                Cursor = Cursors.Arrow;

                // Chooses the resume heading in priority order: a scheduled trace uses
                // ResumeTracingAngle; an open schedules window uses it only when double.IsNormal
                // accepts it, which rejects NaN, infinities and exactly 0, so a stored angle of 0
                // falls through to the prompt; otherwise the user is asked. Declining the prompt
                // stops the classifier and leaves through FIN.
                if (ClassSchedules.IsTracing == true)
                {
                    // Scheduled: Angle is to the first point of the Shoreline trace points string.
                    angle = ClassShorelineTracerData.ResumeTracingAngle;
                    // A scheduled resume with no stored angle falls back to the start point's
                    // angle only when the trace holds fewer than two points; with more points the
                    // angle stays NaN and the check below ends the run.
                    if (double.IsNaN(angle))
                    {
                        if (ClassShorelineTrace.Shoreline.Points.Count < 2
                            && ClassShorelineTracerData.StartPoint != null)
                        {
                            angle = ClassShorelineTracerData.StartPoint.Angle;
                        }
                    }
                }
                else if (WndSchedules.IsVisible == true && double.IsNormal(ClassShorelineTracerData.ResumeTracingAngle))
                {
                    // Use schedule angle parameter for the resume angle.
                    angle = ClassShorelineTracerData.ResumeTracingAngle;
                }
                else if (GetShorelineTracingDirection(DIRECTION_ANGLE.ResumePoint) == false)
                {
                    ClearResumeMessages();
                    await ClassifierStop();
                    goto FIN;
                }
                else
                {
                    // Resume at a shoreline point.
                    angle = ClassShorelineTracerData.ResumeTracingAngle;
                }
                // The stored resume angle is consumed here so a later run does not pick it up
                // again.
                ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                ClearResumeMessages();

                // Any path above that still left the heading undefined ends the run with an error
                // rather than guessing a direction.
                if (double.IsNaN(angle))
                {
                    Focus();
                    msg = "Could not resume tracing the shoreline. The resume tracing direction is undefined.";
                    WndClassifier.SetProgress(msg);
                    await ClassGlobal.Delay("@D01.175", 100);
                    if (ClassSchedules.IsTracing == false)
                    {
                        Windows.WndNotify dlg = new Windows.WndNotify("Error: Image Classifier", msg, true)
                        {
                            Owner = this
                        };
                        dlg.ShowDialog();
                    }
                    ShouldTerminate = true; goto FIN;
                }
            }

            // Cleared on every path, including calibration and fresh starts, so a stale resume
            // angle does not carry into the next run.
            ClassShorelineTracerData.ResumeTracingAngle = double.NaN;

            // Display the rectangle at latitude, longitude.
            await CenterOrientRedrawAsync(lat, lon, 0);
            // The start coordinates are read back from the plot centre after redrawing, so the
            // first stored point is the plot's own centre value rather than the raw start or
            // resume coordinates.
            GetPlotCenter(out pLat, out pLon);

            // cx and cy keep the screen position used for the scan; they appear in the scan error
            // report and are later set to the forward step target.
            cx = centerX;
            cy = centerY;
            string pointString;

            // The first point is recorded only for a real trace; test scans and model evaluation
            // leave the shoreline unchanged. Points use six decimals, for example
            // '12.345678,-98.765432', and the same text already stored, as with a resume point, is
            // not added a second time.
            if (!ShouldTestScan && ClassData.EvaluateModels == false)
            {
                pointString = pLat.ToString("F6") + ","
                            + pLon.ToString("F6");

                if (ClassShorelineTrace.Shoreline.Points.Contains(pointString) == false)
                {
                    ClassShorelineTrace.ShorelineTraceAdd(pointString);
                }
            }

            // Orient plot to the tracing angle.
            try
            {
                // The plot is rotated by the negated heading; the forward step later moves the
                // centre up the screen by stepSize in this rotated view.
                await OrientRedrawAsync(-angle);
            }
            catch (Exception ex)
            {
                Focus();
                await ClassifierStop();
                msg = "Could not resume tracing the shoreline. Could not recenter the current shoreline point in "
                    + "the plot window. " + ex.Message;
                WndClassifier.SetProgress(msg);
                await ClassGlobal.Delay("@D01.176", 100);
                if (ClassSchedules.IsTracing == false)
                {
                    Windows.WndNotify dlg = new Windows.WndNotify("Error: Image Classifier", msg, true)
                    {
                        Owner = this
                    };
                    dlg.ShowDialog();
                }
                ShouldTerminate = true; goto FIN;
            }

            SetStatus("Scanning for the shoreline . . .");
            WndClassifier.TraceStarted();

            await WndClassifier.UpdateProgress(true);
            // A fresh start or test scan takes its heading straight from startPoint, so a NaN
            // start angle is caught here after orientation and ends the run.
            if (double.IsNaN(angle))
            {
                Focus();
                if (ClassSchedules.IsTracing == false)
                {
                    Windows.WndNotify dlg = new Windows.WndNotify("Error: Classifier Test Scan Shoreline",
                        "Could not scan the shoreline.\r\n\r\nThe scan direction is undefined.", true)
                    {
                        Owner = this 
                    };
                    dlg.ShowDialog();
                }
                ShouldTerminate = true; goto FIN;
            }

            // The whole window is disabled while scanning; it is enabled again after FIN.
            IsEnabled = false;

            ShouldTerminate = false;

            // Start time for the tracing rate; it is reset after each rate update, so each rate
            // covers only the latest step.
            DateTime t0 = DateTime.Now; 

            // One counter per scan-line, indexed like ClassScanlines.List and sized once for this
            // run.
            int[] scanlineFailures = new int[ClassScanlines.List.Count]; // Classification failure count: Used to avoid unreliable scan-lines.
            int[] scanlineSucceeds = new int[ClassScanlines.List.Count]; // Classification success count: Used to avoid unreliable scan-lines.

        // Each accepted step jumps back here to scan from the new position; the while condition
        // re-checks that interactive tracing, a scheduled trace or a test scan is still active.
        reTraceShoreline:

            while (ClassData.IsTracing == true || ClassSchedules.IsTracing == true || ShouldTestScan == true)
            {
                // With ShouldTerminate already set the body is skipped; leaving the loop, by the
                // break below or because no tracing flag is set, leads to the 'Could not find the
                // shoreline' notice.
                if (ShouldTerminate == false)
                {
                    // Marks the current plot centre before the scan-lines are tried from it.
                    await DrawScanP(centerX, centerY);

                    WndClassifier.ClearScannedImageList();

                    // An empty scan-line profile ends both this run and the scheduled tracing
                    // flag, since no scan-line can ever produce an angle.
                    if (ClassScanlines.List.Count == 0)
                    {
                        Log.Write(true, "@E01.177", "Could not trace the scheduled shoreline: The scan-line profile is undefined.");
                        ClassSchedules.IsTracing = false;
                        ShouldTerminate = true; goto FIN;
                    }

                    // iScanline still holds the index of the scan-line that produced the last
                    // accepted step, because the jump back to reTraceShoreline does not advance
                    // it; on the first pass it is 0.
                    if (0 <= iScanline
                        && iScanline < ClassScanlines.List.Count 
                        && scanlineSucceeds[iScanline] > 9 )
                    {
                        // Reset clearing the success and failure scan-lines.
                        scanlineFailures[iScanline] = 0;
                        scanlineSucceeds[iScanline] = 0;
                    }

                    // Every time thru reset start at scanLine 0 to try first point again.
                    iScanline = 0;

                    // Tries the scan-lines in order; a scan-line that yields a turn jumps back to
                    // reTraceShoreline, and one that does not reaches nextScanline and the next
                    // index is tried.
                    while (iScanline < ClassScanlines.List.Count && !ShouldTerminate)
                    {
                        // Any scan rectangle and the polylines of every scan-line are taken off
                        // the canvas at the top of each attempt.
                        ScanClear();

                        // Remove the scan-line polylines.
                        foreach (var item in ClassScanlines.List)
                        {
                            canvasVertical.Children.Remove(item.PolyLineL);
                            canvasVertical.Children.Remove(item.PolyLineR);
                        }

                        // Handle invalid scan-lines.
                        if (iScanline > 0
                            && 0 <= iScanline-1  && iScanline-1 < ClassScanlines.List.Count)
                        {
                            int index = iScanline-1;
                            if (index < 0)
                            {
                                index = 0;
                            }

                            // Search based upon failed scan-line.
                            scanlineFailures[index]++;
                            int failureCount = scanlineFailures[index];
                            // Only a count of exactly 10 writes the notice; a skipped scan-line is
                            // charged again each later time it is passed over (11, 12 and on), so
                            // the notice appears once per scan-line.
                            if (failureCount == 10)
                            {
                                WndClassifier.SetProgress($"Ignored scan-line {index}: Failed {failureCount} times.");
                            }
                        }
                        if(scanlineFailures[iScanline] > 9)
                        {
                            // This scanline failed 10 times: skip it.
                            goto nextScanline;
                        }

                        // Shutdown and window closing end the run as well as ShouldTerminate.
                        if (ShouldTerminate == true || IsShuttingDown == true || IsClosing == true)
                        {
                            goto FIN;
                        }

                        ClassScanline scanline = ClassScanlines.List[iScanline];
                        
                        // Pause scheduled shoreline traces at each scanline, if requested.
                        if (WndSchedules.IsPaused == true)
                        {
                            // Polls the pause flag once a second; setting ShouldTerminate while
                            // paused also leaves the loop and the check below ends the run.
                            while (WndSchedules.IsPaused == true && ShouldTerminate == false)
                            {
                                // Loop until script continues.
                                SetActivityNotification("Shoreline tracing is paused!", ActivityType.ShortDuration);
                                await ClassGlobal.Delay("@D01.178", 1000);
                            }
                            SetActivityNotification("", ActivityType.ShortDuration);
                        }

                        if (ShouldTerminate == true)
                        {
                            goto FIN;
                        }

                        // iUpdateProgress counts attempts over the whole run; the post-increment
                        // tests the old value, so the progress window refreshes on attempts 1, 11,
                        // 21 and so on.
                        if (iUpdateProgress++ % 10 == 0)
                        {
                            await WndClassifier.UpdateProgress(true);
                        }

                        if (ClassData.DownloadTiles == true)
                        {
                            // lat and lon here hold the last position written into them: the start
                            // or resume point on the first attempt, later the last scan
                            // rectangle's position or the plot centre before the last step. A
                            // failed download ends the run.
                            bool b = await DownloadTiles(lat, lon, 1, 1);
                            if (b == false) ShouldTerminate = true;
                        }

                        if (ShouldTerminate == true)
                        {
                            goto FIN;
                        }

                        // Clear images folder.
                        try
                        {
                            // Deleting the folder and creating it again empties it of the previous
                            // attempt's images. Directory.Delete throws when the folder is
                            // missing, which ends the run here, so the folder must exist at every
                            // attempt.
                            Directory.Delete(scannedImagesFolder, true);
                        }
                        catch (Exception err)
                        {
                            // The message is written to the progress window only while
                            // classifying; the run ends either way.
                            if (ClassData.IsClassifying == true)
                            {
                                msg = $"Could not resume tracing the shoreline.\r\nCould not delete the scanned shoreline image folder.\r\n{err.Message}\r\n'" 
                                    + scannedImagesFolder + "'"; 
                                WndClassifier.SetProgress(msg);
                            }
                            ShouldTerminate = true; goto FIN;
                        }

                        // Create new scanned images folder.
                        try
                        {
                            Directory.CreateDirectory(scannedImagesFolder);
                        }
                        catch (Exception err)
                        {
                            if (ClassData.IsClassifying == true)
                            {
                                msg = $"Could not resume tracing the shoreline.\r\nCould not create the scanned shoreline image folder.\r\n{err.Message}\r\n'" 
                                    + scannedImagesFolder + "'";
                                WndClassifier.SetProgress(msg);
                            }
                            ShouldTerminate = true;
                        }

                        if (ShouldTerminate == true) goto FIN;

                        // A scan-line that cannot be drawn ends the run instead of moving to the
                        // next scan-line.
                        if (DrawScanlinePoints(scanline) == false)
                        {
                            ShouldTerminate = true;
                            goto FIN;
                        }

                        await ClassGlobal.Delay("@D01.179", 30);

                        // w and isR are the last used indices on the left and right position
                        // lists; -1 lets the first pre-increment give 0. They are declared here so
                        // the error report can show how far each side got.
                        int w = -1;
                        int isR = -1;

                        // Per-attempt results are reset: classifierScoreW and classifierScoreL
                        // hold at most one W and one L result line, classifierScores gathers the
                        // lines to evaluate, and nS, nL and nW count labels seen during this
                        // attempt.
                        classifierScoreW = "";
                        classifierScoreL = "";
                        classifierScores.Clear();
                        classifierResults.Clear();

                        nS = 0;
                        nL = 0;
                        nW = 0;

                        try
                        {
                            // Calibration and test scans render every position of both sides, left
                            // first then right, with no early stop; each image is saved with false
                            // as the third argument, and EvaluateClassifiedImages is handed
                            // classifierResults after each save.
                            if (ClassMode.Current == MODE.Calibration || WndClassifier.TestScanStarted == true)
                            {
                                classifierScoreW = "";
                                classifierScoreL = "";
                                classifierScores.Clear();

                                for (int j = 0; j < scanline.PolyPointsL.Count && !ShouldTerminate; j++)
                                {

                                    // Create scan images for each scan position.

                                    Point point;
                                    try
                                    {
                                        point = scanline.PolyPointsL[j];
                                        scanAngle = scanline.AnglesL[j];
                                        SetScanR(point.X, point.Y);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Also reached when the angle list is shorter than the
                                        // position list, since indexing it throws; the run ends
                                        // rather than skipping the position.
                                        Log.Write(true, "@E01.180", $"At pointCollect[ip] ip='{j}' of {scanline.PolyPointsL.Count}. {ex.Message}");
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }

                                    // When the scan rectangle is shown, the render is awaited and
                                    // the optional scan delay applied before its image is taken.
                                    if (ShowScanR() == true)
                                    {
                                        AwaitRenderUpdate();
                                        await ShouldDelayScan();
                                    }

                                    // The scan rectangle's position on the plot gives the
                                    // coordinates written into the image file name.
                                    GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                    // The name holds the angle truncated and zero-padded to three
                                    // digits and the position to six decimals: angle 45.7 at 12.5,
                                    // -3.25 gives 'A045 (12.500000,-3.250000)'.
                                    string fileName2 = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                    string scanFileL = scannedImagesFolder + @"\Image " + fileName2 + ".png";

                                    // A scan rectangle that cannot be rendered ends the run.
                                    CroppedBitmap? croppedBitmap = RenderScannedImage(iScanR);

                                    if (croppedBitmap == null) 
                                    {
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }

                                    if (WndClassifier.xbDrawScanMagnifier.IsChecked == true)
                                    {
                                        // Show magnified rectangle.
                                        wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                                        wndImageMagnifier.ShowImage(croppedBitmap);
                                        wndImageMagnifier.Show();
                                    }

                                    classifierScoreW = "";
                                    classifierScoreL = "";
                                    classifierScores.Clear();
                                    classifierResults.Clear();

                                    // When saving fails, a terminating run ends, a classifying run
                                    // moves on to the next position on this side and leaves this
                                    // one without a result, and any other run ends at FIN.
                                    if (await SaveImage(croppedBitmap, scanFileL, false) == false)
                                    {
                                        if(ShouldTerminate == true)
                                        {
                                            goto FIN;
                                        }
                                        if (ClassData.IsClassifying == true)
                                        {
                                            continue;
                                        }
                                        goto FIN;
                                    }

                                    try
                                    {
                                        EvaluateClassifiedImages(classifierResults);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E01.181", ex.Message);
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }
                                } // End of for ip
                                for (int ip = 0; ip < scanline.PolyPointsR.Count && !ShouldTerminate; ip++)
                                {

                                    // Create scan images for each scan position.

                                    Point point;
                                    try
                                    {
                                        point = scanline.PolyPointsR[ip];
                                        scanAngle = scanline.AnglesR[ip];
                                        SetScanR(point.X, point.Y);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E01.182", $"At pointCollect[ip] ip='{ip}' of {scanline.PolyPointsR.Count}. {ex.Message}");
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }

                                    if (ShowScanR() == true)
                                    {
                                        AwaitRenderUpdate();
                                        await ShouldDelayScan();
                                    }

                                    GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                    string fileName2 = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                    string scanFileW = scannedImagesFolder + @"\Image " + fileName2 + ".png";

                                    CroppedBitmap? croppedBitmap = RenderScannedImage(iScanR);

                                    if (croppedBitmap == null)
                                    {
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }

                                    classifierScoreW = "";
                                    classifierScoreL = "";
                                    classifierScores.Clear();
                                    classifierResults.Clear();

                                    if (await SaveImage(croppedBitmap, scanFileW, false) == false)
                                    {
                                        if (ShouldTerminate == true)
                                        {
                                            goto FIN;
                                        }
                                        if (ClassData.IsClassifying == true)
                                        {
                                            continue;
                                        }
                                        goto FIN;
                                    }

                                    try
                                    {
                                        EvaluateClassifiedImages(classifierResults);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true,"@E01.183", ex.Message);
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }
                                } // End of for ip

                                // Calibration and test scans jump straight to evaluateScores,
                                // bypassing the Samples classification step that follows the scan
                                // modes.
                                ScanClear();
                                goto evaluateScores;
                            }
                            else if (ClassData.ScanMode == SCANMODE.WSL)
                            {
                                // WSL alternates between sides and stops as soon as the labels
                                // seen are enough to evaluate; scanLeft picks which side the next
                                // image comes from, and running out of positions on the side being
                                // scanned abandons this scan-line.
                                w = -1;
                                isR = -1;
                                bool scanLeft = true;

                                classifierScoreW = "";
                                classifierScoreL = "";
                                classifierScores.Clear();

                                while (true)
                                {
                                    // Create a scan image for each scan position, left then right.
                                    try
                                    {
                                        classifierResults.Clear();
                                        if (scanLeft)
                                        {
                                            if (++w < scanline.PolyPointsL.Count)
                                            {
                                                try
                                                {
                                                    Point point = scanline.PolyPointsL[w];
                                                    scanAngle = scanline.AnglesL[w];
                                                    SetScanR(point.X, point.Y);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Write(true, "@E01.184", $"At PolyPointsL[ip] ip='{w}' of {scanline.PolyPointsL.Count}. {ex.Message}");
                                                    ShouldTerminate = true;
                                                    goto FIN;
                                                }
                                            }
                                            else
                                            {
                                                goto nextScanline;
                                            }
                                        }
                                        // Scan right.
                                        else
                                        {
                                            if (++isR < scanline.PolyPointsR.Count)
                                            {
                                                try
                                                {
                                                    Point point = scanline.PolyPointsR[isR];
                                                    scanAngle = scanline.AnglesR[isR];
                                                    SetScanR(point.X, point.Y);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Write(true, "@E01.185", $"At PolyPointsR[ip] ip='{isR}' of {scanline.PolyPointsR.Count}. {ex.Message}");
                                                    ShouldTerminate = true;
                                                    goto FIN;
                                                }
                                            }
                                            else
                                            {
                                                goto nextScanline;
                                            }
                                        }

                                        // Draw rectangle.
                                        if (ShowScanR() == true)
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }

                                        GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                        string fileName2 = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                        string dstFile = scannedImagesFolder + @"\Image " + fileName2 + ".png";

                                        CroppedBitmap? croppedBitmap = RenderScannedImage(iScanR);

                                        // The magnifier appears only when a delay is set, and is
                                        // then held for that many milliseconds in 20 ms waits; a
                                        // delay of 50 gives three waits (at 0, 20 and 40), about
                                        // 60 ms.
                                        if (WndClassifier.xbDrawScanMagnifier.IsChecked == true && WndClassifier.DrawScanMagnifierDelay > 0)
                                        {
                                            // Show magnified rectangle.
                                            wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                                            wndImageMagnifier.ShowImage(croppedBitmap);
                                            wndImageMagnifier.Show();
                                            AwaitRenderUpdate();
                                            for (int ms = 0; ms < WndClassifier.DrawScanMagnifierDelay; ms += 20)
                                            {
                                                await ClassGlobal.Delay("@D01.186", 20);
                                            }
                                        }

                                        // A null image is not fatal here: nothing is saved,
                                        // classifierResults stays empty, and the count check below
                                        // leaves the loop.
                                        if (croppedBitmap != null)
                                        {
                                            if (await SaveImage(croppedBitmap, dstFile, true) == false)
                                            {
                                                if (ShouldTerminate == true)
                                                {
                                                    goto FIN;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception inside is re-thrown with a
                                        // 'CreateSampleImage: ' prefix and caught after the scan
                                        // modes, where the details are reported and the next
                                        // scan-line is tried.
                                        throw new Exception("CreateSampleImage: " + ex.Message);
                                    }

                                    if (ShouldTerminate == true)
                                    {
                                        goto FIN;
                                    }

                                    // Exactly one result line is expected per saved image; zero or
                                    // several leave the loop, which logs that W, S or L was not
                                    // detected and ends the run.
                                    if (classifierResults.Count != 1)
                                    {
                                        break;
                                    }

                                    // Result lines are '|'-separated with the label first; entries
                                    // are trimmed before the label is compared.
                                    string[] fields = classifierResults[0].Split('|', StringSplitOptions.TrimEntries);
                                    if (fields.Length == 0)
                                    {
                                        if (ShouldTerminate == true)
                                        {
                                            goto FIN;
                                        }
                                        goto evaluateScores;
                                    }

                                    string sLabel = fields[0];
                                    // An S result is kept in classifierScores. With no W seen yet
                                    // the scan stays on the left while its index is in range and
                                    // otherwise turns right; once a W has been seen, the S
                                    // together with that W is enough to evaluate.
                                    if (sLabel == "S")
                                    {
                                        nS++;
                                        classifierScores.Add(classifierResults[0]);
                                        if (nW == 0)
                                        {
                                            if (scanLeft && ++w < scanline.PolyPointsL.Count)
                                            {
                                                continue;
                                            }
                                            scanLeft = false;
                                            continue;
                                        }
                                        if (nW > 0 && nS > 0)
                                        {
                                            goto evaluateScores;
                                        }
                                        if (nL == 0)
                                        {
                                            if (!scanLeft && ++isR < scanline.PolyPointsR.Count)
                                            {
                                                continue;
                                            }
                                            scanLeft = true;
                                            continue;
                                        }
                                        goto evaluateScores;
                                    }
                                    else if (sLabel == "W")
                                    {
                                        // A W on the left before any S becomes the W score and is
                                        // evaluated at once if an L was already seen; a W after
                                        // any S is evaluated; otherwise the scan moves to the
                                        // right side.
                                        nW++;
                                        if (scanLeft && nS == 0)
                                        {
                                            classifierScoreW = classifierResults[0];
                                            if (nL > 0)
                                            {
                                                goto evaluateScores;
                                            }
                                        }
                                        if (nW > 0 && nS > 0)
                                        {
                                            goto evaluateScores;
                                        }
                                        scanLeft = false;
                                    }
                                    else if (sLabel == "L")
                                    {
                                        // An L becomes the L score; with a W already seen it is
                                        // evaluated, otherwise the scan returns to the left side.
                                        nL++;
                                        classifierScoreL = classifierResults[0];
                                        if (nW > 0 && nL > 0)
                                        {
                                            goto evaluateScores;
                                        }
                                        scanLeft = true;
                                    }
                                    else
                                    {
                                        // Any other label evaluates whatever has been gathered so
                                        // far.
                                        if (ShouldTerminate == true)
                                        {
                                            goto FIN;
                                        }
                                        goto evaluateScores;
                                    }
                                }

                                // Reached only when a saved image did not give exactly one result
                                // line.
                                Log.Write(true, "@E01.187", "Could not trace the shoreline: The scan did not detect W, S, or L.");
                                ShouldTerminate = true;
                                goto FIN;
                            }
                            else if (ClassData.ScanMode == SCANMODE.WL)
                            {
                                // WL scans left until a W and right until an L. An L met on the
                                // left is kept and the scan stays left, so a later W on the left
                                // evaluates at once; a W met on the right replaces the W score.
                                // Running out of positions on either side saves the shorelines and
                                // tries the next scan-line.
                                w = -1;
                                isR = -1;
                                bool scanLeft = true;

                                classifierScoreW = "";
                                classifierScoreL = "";
                                classifierScores.Clear();

                                while (true)
                                {
                                    try
                                    {
                                        classifierResults.Clear();
                                        if (scanLeft)
                                        {
                                            if (++w >= scanline.PolyPointsL.Count)
                                            {
                                                Focus();
                                                msg = $"Try scan-line {iScanline + 1}. ScanWL left: Could find any water images.";
                                                WndClassifier.SetProgress(msg);
                                                WndSchedules.SetProgress(msg);
                                                SaveShorelines();
                                                goto nextScanline;
                                            }
                                            Point point = scanline.PolyPointsL[w];
                                            scanAngle = scanline.AnglesL[w];
                                            SetScanR(point.X, point.Y);
                                        }
                                        // Scan right.
                                        else
                                        {
                                            if (++isR >= scanline.PolyPointsR.Count)
                                            {
                                                Focus();
                                                msg = "ScanWL right: Could find any land images. Try the next scan-line.";
                                                WndClassifier.SetProgress(msg);
                                                WndSchedules.SetProgress(msg);
                                                SaveShorelines();
                                                goto nextScanline;
                                            }
                                            Point point = scanline.PolyPointsR[isR];
                                            scanAngle = scanline.AnglesR[isR];
                                            SetScanR(point.X, point.Y);
                                        }

                                        // Draw rectangle.
                                        if (ClassScanlines.DrawScanlineRectangle == true && ShowScanR() == true)
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }

                                        GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                        string fileName2 = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                        string dstFile = scannedImagesFolder + @"\Image " + fileName2 + ".png";

                                        var croppedBitmap = RenderScannedImage(iScanR);

                                        if (WndClassifier.xbDrawScanMagnifier.IsChecked == true)
                                        {
                                            // Show magnified rectangle.
                                            wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                                            wndImageMagnifier.ShowImage(croppedBitmap);
                                            wndImageMagnifier.Show();
                                        }

                                        if (croppedBitmap != null)
                                        {
                                            if (await SaveImage(croppedBitmap, dstFile, true) == false)
                                            {
                                                if (ShouldTerminate == true)
                                                {
                                                    goto FIN;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception("CreateSampleImage: " + ex.Message);
                                    }

                                    // Unlike WSL, a missing or extra result here ends the run at
                                    // once, which includes an image that could not be rendered.
                                    if (classifierResults.Count != 1)
                                    {
                                        ShouldTerminate = true;
                                        goto FIN;
                                    }

                                    if (!string.IsNullOrWhiteSpace(classifierScoreW) && !string.IsNullOrWhiteSpace(classifierScoreL))
                                    {
                                        if (ShouldTerminate == true)
                                        {
                                            goto FIN;
                                        }
                                        MB.OK(this, "Expect item W or L.", "CHKPNT - Invalid image classification count.");
                                        goto FIN;
                                    }

                                    string[] fields = classifierResults[0].Split('|', StringSplitOptions.TrimEntries);
                                    if (fields.Length == 0)
                                    {
                                        goto nextScanline;
                                    }

                                    string sLabel = fields[0];
                                    if (sLabel == "W")
                                    {
                                        classifierScoreW = classifierResults[0];
                                        if (string.IsNullOrWhiteSpace(classifierScoreL))
                                        {
                                            scanLeft = false;
                                            continue;
                                        }
                                        goto evaluateScores;
                                    }

                                    // A label other than W or L leaves the loop and evaluates what
                                    // has been gathered.
                                    if (sLabel != "L")
                                    {
                                        break;
                                    }

                                    // The L is stored; with a W already held the loop ends and
                                    // both are evaluated.
                                    classifierScoreL = classifierResults[0];
                                    if (!string.IsNullOrWhiteSpace(classifierScoreW))
                                    {
                                        break;
                                    }
                                    scanLeft = true;
                                }

                                goto evaluateScores;
                            }
                            else
                            {
                                // An unknown scan mode sets ShouldTerminate, and the check after
                                // the handler ends the run.
                                Log.Write(true, "@E01.188", "Could not trace the shoreline: The scan-mode is undefined.");
                                ShouldTerminate = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The report gives the scan-line, the last indices reached on each
                            // side, the scan rectangle at the saved centre cx, cy and the heading,
                            // so a failing position can be found again.
                            msg = $"Could not create the scanned shoreline images.\r\n\r\n"
                                       + $"scanline #{iScanline}, scanStep L {w}, R {isR}\r\n"
                                       + $"scan rectangle: rx={(int)cx}, ry={(int)cy}, rw={iScanR.Width}, rh={iScanR.Height}\r\n"
                                       + $"shoreline angle={angle:F1}\r\n\r\n"
                                       + $"{ex.Message}"
                                       ;


                            SaveShorelines();
                            WndClassifier.SetProgress(msg);
                            WndSchedules.SetProgress(msg);
                            goto nextScanline; // Attempt to plot and gather images at the point using another scanline.
                        }

                        if (ShouldTerminate == true)
                        {
                            goto FIN;
                        }

                        SetStatus("Classifying the scanned images . . .");
                        // On scan-lines after the first, a trace that is not scheduled shows a
                        // modal box that blocks tracing until it is dismissed.
                        if (iScanline > 0 && ClassSchedules.IsTracing == false) 
                        {
                            MB.OK(this, $"Classify scan-line {iScanline} ", "CHKPNT - scanline N");
                        }
                        // The modal box above may be dismissed after a stop request, so
                        // termination is checked again before classifying.
                        if (ShouldTerminate == true)
                        {
                            goto FIN;
                        }

                        // In Samples mode the collected images are classified together, filling
                        // classifierResults and the label counts by ref; any failure saves the
                        // shorelines and ends the run.
                        if (ClassMode.Current == MODE.Samples)
                        {
                            try
                            {
                                WndClassifier.ClassifySampleImages(unclassifiedImages, classifierResults, ref nS, ref nL, ref nW);
                            }
                            catch (Exception ex)
                            {
                                if (ClassData.IsClassifying == true)
                                {
                                    WndClassifier.SetProgress("Could not trace the shoreline. " + ex.Message);
                                }
                                SaveShorelines();
                                ShouldTerminate = true;
                            }
                            if (ShouldTerminate == true) { goto FIN; }
                        }

                    // Scan results meet here. The W score is placed first and the L score last, so
                    // a WSL attempt is read in the order W, then the S results, then L, for
                    // example [W, S, S, L].
                    evaluateScores:

                        if (!string.IsNullOrWhiteSpace(classifierScoreW))
                        {
                            classifierScores.Insert(0, classifierScoreW); // Add W2
                        }

                        if (!string.IsNullOrWhiteSpace(classifierScoreL))
                        {
                            classifierScores.Add(classifierScoreL); // Add L2
                        }

                        if (ShouldTerminate == true)
                        {
                            goto FIN;
                        }

                        // With no scores, a test scan or model evaluation ends; any other run
                        // saves the shorelines and falls through to nextScanline to try the next
                        // scan-line.
                        if (classifierScores.Count == 0)
                            if (WndClassifier.TestScanStarted == true || WndClassifier.EvaluateModelStarted == true)
                            {
                                goto FIN;
                            }
                            else
                            {
                                SaveShorelines();
                            }
                        else
                        {
                            if (ShouldTerminate == true)
                            {
                                goto FIN;
                            }

                            // Scan mode results.
                            nU =
                            nM =
                            nL =
                            nW =
                            nS = 0;

                            // The label counters were just zeroed, so they are rebuilt from
                            // classifierScores alone and tallies made while scanning are dropped.
                            foreach (string score in classifierScores)
                            {
                                try
                                {
                                    WndClassifier.EvaluateClassifierResult(score, out _, ref nS, ref nL, ref nW, ref nM, ref nU);
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E01.189", ex.Message);
                                    ShouldTerminate = true;
                                    goto FIN;
                                }
                            }

                            // Entries are written as 'label | probability | angle'; the averaging
                            // below reads them back in that order.
                            List<string> angleCollect = new();

                            msg = "";

                            double angleSum = 0;
                            int nS2 = 0;
                            int nW2 = 0;
                            int nL2 = 0;
                            // Each score line must have four '|' fields, label, angle, position
                            // and probability, for example 'S | 12.5 | (lat,lon) | 0.93'; a line
                            // with another field count is logged and skipped.
                            for (int i1 = 0; i1 < classifierScores.Count && ShouldTerminate == false; i1++)
                            {
                                string item = classifierScores[i1];

                                if (string.IsNullOrWhiteSpace(item))
                                {
                                    continue;
                                }

                                msg += item + "\r\n";

                                string[] item1 = item.Split('|');

                                if (item1.Length == 4)
                                {
                                    string sLabel = item1[0].Trim();
                                    string a = item1[1].Trim();
                                    string sValue =  item1[3].Trim();

                                    double dValue;

                                    // A probability that does not parse saves the shorelines,
                                    // reports the line and skips it; the other lines are still
                                    // read.
                                    if (double.TryParse(sValue, out dValue) == false)
                                    {
                                        string s = $"Try scan-line {iScanline + 1}. Could not trace the shoreline. Invalid score in line '{item}'.";
                                        SaveShorelines();
                                        WndClassifier.SetProgress(s);
                                        WndSchedules.SetProgress(s);
                                        continue;
                                    }


                                    // In WSL every S is collected, and once any S has been seen
                                    // later W and L lines are skipped, so [W, S, S, L] collects W,
                                    // S, S. The heading variable angle is the parse target, so
                                    // each parsed result overwrites it until the turn is averaged
                                    // below.
                                    if (ClassData.ScanMode == SCANMODE.WSL)
                                    {
                                        if (sLabel == "S")
                                        {
                                            nS2++;
                                            if (double.TryParse(a, out angle))
                                            {
                                                angleCollect.Add(sLabel + " | " + dValue + " | " + angle);
                                                continue;
                                            }
                                            Log.Write(true, "@E01.190", $"Invalid angle '{a}' in line '{item}'."); ShouldTerminate = true; goto FIN;
                                        }

                                        if (nS2 > 0)
                                        {
                                            continue; // Scan to the beginning of water.
                                        }

                                        if (sLabel == "W")
                                        {
                                            nW2++;
                                            if (double.TryParse(a, out angle))
                                            {
                                                angleCollect.Add(sLabel + " | " + dValue + " | " + angle);
                                                continue;
                                            }
                                            Log.Write(true, "@E01.191", $"Invalid angle '{a}' in line '{item}'."); ShouldTerminate = true; goto FIN;
                                        }

                                        if (sLabel != "L")
                                        {
                                            continue;
                                        }

                                        nL2++;
                                        if (double.TryParse(a, out angle))
                                        {
                                            angleCollect.Add(sLabel + " | " + dValue + " | " + angle);
                                            continue;
                                        }
                                        Log.Write(true, "@E01.192", $"Invalid angle '{a}' in line '{item}'."); ShouldTerminate = true; goto FIN;
                                    }
                                    else
                                    {
                                        // Outside WSL every W is collected and an L counts only
                                        // after a W; in WL the first such L ends the loop, so [L,
                                        // W, L, W] collects W then L and stops.
                                        if (sLabel == "W")
                                        {
                                            nW2++;
                                            if (double.TryParse(a, out angle))
                                            {
                                                angleCollect.Add(sLabel + " | " + dValue + " | " + angle);
                                                continue;
                                            }
                                            Log.Write(true, "@E01.193", $"Invalid angle '{a}' in line '{item}'."); 
                                            ShouldTerminate = true;
                                            goto FIN;
                                        }

                                        if (sLabel != "L" || nW2 == 0)
                                        {
                                            continue;
                                        }

                                        if (double.TryParse(a, out angle))
                                        {
                                            angleCollect.Add(sLabel + " | " + dValue + " | " + angle);
                                        }
                                        else
                                        {
                                            Log.Write(true, "@E01.194", $"Invalid angle '{a}' in line '{item}'.");
                                            ShouldTerminate = true;
                                            goto FIN;
                                        }

                                        if (++nL2 > 1)
                                        {
                                            // Found shoreline point
                                            break;
                                        }
                                        else if (ClassData.ScanMode == SCANMODE.WL 
                                            && nL2 == 1)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A malformed line is only logged; the remaining lines are
                                    // still read.
                                    Log.Write(true, "@E01.195", "Invalid scan-line result '" + item + "', expected 4-fields: name | angle | (la,lon) | probability");
                                }
                            }

                            if (ShouldTerminate == true)
                            {
                                goto FIN;
                            }

                            if (ClassData.ScanMode == SCANMODE.WSL)
                            {
                                if (angleCollect.Count == 0)
                                {
                                    // The fallback reads classifierResults, which still holds the
                                    // last saved image's results, instead of the gathered scores.
                                    if (angleSum == 0 && classifierResults.Count > 0)
                                    {
                                        // Assess the detection results, best effort.
                                        double aL = double.NaN;
                                        double aW = double.NaN;
                                        int nW2b = 0;
                                        // The letter 'a' is stripped from each angle in any case
                                        // before parsing. The last W angle and the first L angle
                                        // are kept, and reading stops once three L results have
                                        // been counted or a probability fails to parse.
                                        for (int i1 = 0, optValue = 0; i1 < classifierResults.Count && optValue < 3 && ShouldTerminate == false; i1++)
                                        {
                                            string[] item1 = classifierResults[i1].Split('|');
                                            if (item1.Length == 4)
                                            {
                                                string sLabel = item1[0].Trim();
                                                string a = item1[1].Trim().Replace("a", "", StringComparison.InvariantCultureIgnoreCase);
                                                string sValue = item1[3].Trim();

                                                double dValue;

                                                if (double.TryParse(sValue, out dValue) == false)
                                                {
                                                    break;
                                                }

                                                if (double.TryParse(a, out angle))
                                                {
                                                    if (sLabel == "W")
                                                    {
                                                        nW2b++;
                                                        aW = angle;
                                                    }
                                                    else if (sLabel == "L")
                                                    {

                                                        if (++optValue == 1)
                                                        {
                                                            aL = angle;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Assessing detection results best effort.
                                        if (ClassData.ScanMode == SCANMODE.WSL
                                            && double.IsNaN(aW) == false
                                            && double.IsNaN(aL) == false)
                                        {
                                            // W and L angles are averaged into one entry with
                                            // probability 1.000: W at 10 and L at 30 give 20.
                                            angleCollect.Add("WL | " + 1.0.ToString("F3") + " | " + (aW + aL) / 2);
                                        }
                                        if (ShouldTerminate == true)
                                        {
                                            goto FIN;
                                        }
                                    }
                                    else
                                    {
                                        msg = "Could not detect the shoreline.";
                                        WndClassifier.SetProgress(msg);
                                        WndSchedules.SetProgress(msg);
                                        goto nextScanline;
                                    }
                                }

                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }

                                // Still empty after the fallback: the shorelines are saved, the
                                // first evaluated result line is reported, and the next scan-line
                                // is tried.
                                if (angleCollect.Count == 0)
                                {
                                    SaveShorelines();
                                    string[] lines1 = msg.Split("\r\n", StringSplitOptions.TrimEntries);
                                    if (lines1.Length > 0)
                                    {
                                        msg = $"Scan WSL: Shoreline tracing at: '{lines1[0]}', " +
                                            $"shoreline '{ClassShorelineTrace.ShorelineFile}'";
                                    }
                                    else
                                    {
                                        msg = $"Scan WSL: Shoreline tracing at: '{msg}', " +
                                            $"shoreline '{ClassShorelineTrace.ShorelineFile}'";
                                    }

                                    WndClassifier.SetProgress(msg);
                                    WndSchedules.SetProgress(msg);
                                    goto nextScanline;
                                }

                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }

                                // An S without any W or L is only reported; it does not stop the
                                // step.
                                if (nS2 > 0 && nW2 == 0)
                                {
                                    msg = $"ScanMode WSL: Detected shoreline before water.";
                                    WndClassifier.SetProgress(msg);
                                    WndSchedules.SetProgress(msg);
                                }

                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }

                                if (nS2 > 0 && nL2 == 0)
                                {
                                    msg = $"ScanMode WSL: Detected shoreline before land.";
                                    WndClassifier.SetProgress(msg);
                                    WndSchedules.SetProgress(msg);
                                }

                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }

                                // WSL steps only when at least one S was collected from the
                                // scores; W and L results alone, including the averaged entry,
                                // send the run on to the next scan-line.
                                if (nS2 == 0)
                                {
                                    msg = "Could not detect the shoreline.";
                                    WndClassifier.SetProgress(msg);
                                    WndSchedules.SetProgress(msg);
                                    goto nextScanline;
                                }

                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }
                            }
                            else if (ClassData.ScanMode == SCANMODE.WL)
                            {
                                // WL with nothing collected saves the shorelines, reports the
                                // first evaluated result line and tries the next scan-line.
                                if (angleCollect.Count == 0)
                                {
                                    SaveShorelines();
                                    string[] lines1 = msg.Split("\r\n", StringSplitOptions.TrimEntries);
                                    if (lines1.Length > 0)
                                    {
                                        msg = $"Scan WL: Shoreline tracing at: '{lines1[0]}', " +
                                            $"shoreline '{ClassShorelineTrace.ShorelineFile}'";
                                    }
                                    else
                                    {
                                        msg = $"Scan WL: Shoreline tracing at: '{msg}', " +
                                            $"shoreline '{ClassShorelineTrace.ShorelineFile}'";
                                    }

                                    WndClassifier.SetProgress(msg);
                                    WndSchedules.SetProgress(msg);
                                    goto nextScanline;
                                }

                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }
                            }

                            double[] angleCollect2 = new double[2];  // Sum of angles collected: [0] shoreline, [1] water and land.

                            int[] angleCount = new int[2];           // Count for the angles collected.

                            int nLb = 0;                             // Count of Ls in the collected angles.
                            int nWb = 0;                             // Count of Ws in the collected angles.

                            // In WSL every S angle is summed into slot 0. Slot 1 takes the latest
                            // W angle and then the first L after it, giving a count of 2 and so
                            // their mean.
                            foreach (string newAngle in angleCollect)
                            {
                                if (ShouldTerminate == true)
                                {
                                    goto FIN;
                                }

                                string[] item1 = newAngle.Split('|');
                                if (item1.Length == 3)
                                {
                                    string sLabel = item1[0].Trim();
                                    string sValue = item1[1].Trim();
                                    string sAngle = item1[2].Trim();

                                    double dValue; // Probability
                                    double angle3;

                                    if (double.TryParse(sValue, out dValue)
                                        && double.TryParse(sAngle, out angle3))
                                    {
                                        if (ClassData.ScanMode == SCANMODE.WSL)
                                        {
                                            if (sLabel == "S")
                                            {
                                                angleCollect2[0] += angle3;
                                                angleCount[0]++;
                                            }
                                            else if (sLabel == "W")
                                            {
                                                nWb++;
                                                angleCollect2[1] = angle3;
                                                angleCount[1] = 1;
                                                if (nLb > 0)
                                                {
                                                    break;
                                                }
                                            }
                                            else if (sLabel == "L" && nWb > 0)
                                            {
                                                nLb++;
                                                angleCollect2[1] += angle3;
                                                angleCount[1] = 2;
                                                break;
                                            }
                                        }
                                        else if (ClassData.ScanMode == SCANMODE.WL)
                                        {
                                            if (sLabel == "W")
                                            {
                                                nWb++;
                                                angleCollect2[1] = angle3;
                                                angleCount[1] = 1;
                                                if (nLb > 0)
                                                {
                                                    break;
                                                }
                                            }
                                            else if (sLabel == "L" && nWb > 0)
                                            {
                                                nLb++;
                                                angleCollect2[1] += angle3;
                                                angleCount[1] = 2;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // WL needs both a W and a following L in the collection; a W alone
                            // does not give a turn.
                            if (ClassData.ScanMode == SCANMODE.WL)
                            {
                                if (nWb == 0 || nLb == 0)
                                {
                                    msg = "Could not find the angle to the next shoreline point. Try the Next scan-line.";
                                    SaveShorelines();
                                    WndClassifier.SetProgress(msg);
                                    WndSchedules.SetProgress(msg);
                                    goto nextScanline;
                                }

                            }

                            // S angles take priority: S at 10 and 20 give a turn of 15. Without
                            // any S the W and L pair is used, W 20 and L 40 giving 30, and a lone
                            // W gives its own angle.
                            if (angleCount[0] > 0)
                            {
                                angle = angleCollect2[0] / angleCount[0];
                            }
                            else if (angleCount[1] > 0)
                            {
                                angle = angleCollect2[1] / angleCount[1];
                            }
                            else
                            {
                                msg = $"Try scan-line {iScanline + 1}. Could not find the angle to the next shoreline point.\r\n";
                                SaveShorelines();
                                WndClassifier.SetProgress(msg);
                                WndSchedules.SetProgress(msg);
                                goto nextScanline;
                            }

                            if (ShouldTerminate == true)
                            {
                                goto FIN;
                            }

                            // Orient to angle left or right.

                            GetPlotCenter(out pLat, out pLon);

                            // The turn is relative: it is subtracted from the current rotation,
                            // and angle then holds the new absolute rotation, so rotation -90 with
                            // a turn of 15 gives -105.
                            rotateTransform.Angle -= angle;

                            if (ClassData.IsClassifying == true)
                            {
                                msg = $"dA={(int)angle:D3} -> A={(int)rotateTransform.Angle:D3} degrees";
                                WndClassifier.SetProgress(msg);
                            }
                            angle = rotateTransform.Angle;

                            // The step target is stepSize pixels above the plot centre on screen:
                            // centre (400,300) with step 30 gives (400,270).
                            cx = centerX;
                            cy = centerY - stepSize;

                            // Move stepSize from the center at the new rotateTransform.Angle.
                            GetPlotCenter(out lat, out lon);

                            await DrawScanP(cx, cy);

                            // The step target is rotated by the negated new rotation to give the
                            // point that becomes the new plot centre; the rotation is then set
                            // back to angle and the plot redrawn in the new orientation.
                            rotateTransform.Angle = -angle;
                            Point p = rotateTransform.Transform(new Point(cx, cy));
                            SetPlotCenterXY(p.X, p.Y);

                            rotateTransform.Angle = angle;
                            await RedrawAllAsync();

                            // pLat and pLon now hold the new centre, which is the point stored and
                            // tested against the stop point.
                            GetPlotCenter(out pLat, out pLon);

                            // Doing a single test scan?
                            if (ShouldTestScan == true)
                            {
                                goto FIN;
                            }

                            // Model evaluation does not store points; a new point is appended only
                            // if its six-decimal text is not already stored, and an error from the
                            // save request is logged without ending the run.
                            if (ClassData.EvaluateModels == false)
                            {
                                pointString = pLat.ToString("F6") + ","
                                          + pLon.ToString("F6");

                                if (ClassShorelineTrace.Shoreline.Points.Contains(pointString) == false)
                                {
                                    ClassShorelineTrace.ShorelineTraceAdd(pointString);

                                    try
                                    {
                                        WndSchedules.ShouldSaveShorelines();
                                    }
                                    catch (Exception err)
                                    {
                                        Log.Write(true, "@E01.196", err.Message);
                                    }
                                }
                            }

                            // DTG is cleared so the rate message only carries text from this
                            // step's stop test.
                            DTG = "";

                            // For a scheduled trace an exception from the stop test is logged and
                            // tracing continues; the interactive test below runs only with a stop
                            // distance above zero and has no handler of its own, so its exceptions
                            // reach the outer handler and end the run. When finished, FIN still
                            // runs its own cleanup, including a second StopTracingShoreline call
                            // with false.
                            if (ClassSchedules.IsTracing == true && stopPoint != null)
                            {
                                try
                                {
                                    if (IsFinishedTracing(startPoint, stopPoint, tpStopPoint, pLat, pLon, stopDistance, stepSize, ref distance, ref priorDistance, ref converged, ref DTG) == true)
                                    {
                                        await StopTracingShoreline(true, distance);
                                        await SetShorelineCanClose();
                                        await RedrawAllAsync();
                                        goto FIN;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E01.197", "IsFinishedTracing: " + ex.Message);
                                }
                            }
                            else if (ShouldTestScan == false && ClassData.IsTracing == true && stopDistance > 0)
                            {
                                if (IsFinishedTracing(startPoint, stopPoint, tpStopPoint, pLat, pLon, stopDistance, stepSize, ref distance, ref priorDistance, ref converged, ref DTG) == true)
                                {
                                    await StopTracingShoreline(true, distance);
                                    await SetShorelineCanClose();
                                    await RedrawAllAsync();
                                    goto FIN;
                                }
                            }

                            if (!ShouldTestScan && double.IsNaN(pLat) == false && double.IsNaN(pLon) == false)
                            {
                                try
                                {
                                    // The step length between the centres before and after the
                                    // move is averaged by GetRunningAverage and converted to
                                    // kilometres; the total adds this averaged value, not the raw
                                    // step.
                                    double km = ClassShorelineTrace.GetRunningAverage(Math.Abs(ClassMercatorProjection.GetDistanceInMeters(pLat, pLon, lat, lon))) / 1000.0;

                                    pLat = lat; pLon = lon;

                                    if (double.IsNaN(km) == false)
                                    {
                                        // Nautical miles are kilometres times 0.5399568: an
                                        // average of 0.2 km over 0.001 hours shows 200.000 kph and
                                        // about 107.991 nmh.
                                        double nM = km * 0.5399568; // km x 0.5399568 = nautical miles.

                                        double currentHours = (DateTime.Now - t0).TotalHours;

                                        ClassShorelineTrace.TotalShorelineKilometers += km; totalKilometers = ClassShorelineTrace.TotalShorelineKilometers;
                                        totalNauticalMiles = 0.5399568 * totalKilometers;

                                        msg = $"Tracing rate: {km / currentHours:F3} kph or {nM / currentHours:F3} nmh. length: {totalKilometers:F3} kms, {totalNauticalMiles:F3} nms.{DTG}";
                                        WndClassifier.tbKilometers.Text = $" Length: {totalKilometers:F3} kms, {totalNauticalMiles:F3} nms";
                                        WndClassifier.SetShorelineTracingRate(msg);

                                        t0 = DateTime.Now;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E01.198", "Display rate of travel: " + ex.Message);
                                }
                            }

                            // Another step is taken only while ClassData.IsTracing is set;
                            // otherwise the run ends here.
                            if (ClassData.IsTracing == false)
                            {
                                goto FIN;
                            }

                            if (ShouldTerminate == true)
                            {
                                goto FIN;
                            }

                            // Tracing continues from the new centre with the scan-lines tried
                            // again from the start.
                            goto reTraceShoreline;

                        } // End of angle taken.

                    // Every route that gives up on the current scan-line lands here; after the
                    // increment, the one just left is charged a failure at the top of the next
                    // attempt.
                    nextScanline:
                        iScanline++;
                    } // End of scan line scans

                    // When every scan-line has been tried without a turn, a test scan or a run
                    // whose ClassData.IsTracing is clear goes to FIN without a notice; otherwise
                    // the break below shows the 'Could not find the shoreline' notice and ends the
                    // run with ShouldTerminate set.
                    if (ShouldTestScan == true)
                    {
                        goto FIN;
                    }

                    if (ClassData.IsTracing == false)
                    {
                        goto FIN;
                    }

                    if (ShouldTerminate == true)
                    {
                        goto FIN;
                    }
                }
                break;
            }

            // Unlike the earlier error notices, this dialog is shown whatever the schedule state.
            msg = "Could not find the shoreline.";
            WndClassifier.SetProgress(msg);
            WndSchedules.SetProgress(msg);
            Windows.WndNotify dlg1 = new Windows.WndNotify("Shoreline Tracer", msg, true, true)
            {
                Owner = this 
            };
            dlg1.ShowDialog();
            ShouldTerminate = true;
            goto FIN;
        }
        catch (Exception ex)
        {
            // The exception is only logged; ShouldTerminate keeps whatever value it had when the
            // exception was thrown, so the result reflects that value.
            Log.Write(true, "@E01.199", "StartTracingShoreline: " + ex.Message + "\r\n" + ex.StackTrace);
            goto FIN;
        }

// Every exit from the try block arrives here. IsOkay is captured before the cleanup clears
// ShouldTerminate, so the result reflects how the run ended and not the reset.
FIN:
        bool IsOkay = !ShouldTerminate;

        try
        {
            // Scan-line polylines are removed on every exit, so none stay on the canvas after a
            // failure.
            foreach (var item in ClassScanlines.List)
            {
                canvasVertical.Children.Remove(item.PolyLineL);
                canvasVertical.Children.Remove(item.PolyLineR);
            }

            // A test scan or model evaluation started for this run is stopped before tracing is
            // shut down.
            if (WndClassifier.TestScanStarted == true)
            {
                await StopTestScan();
            }

            if (WndClassifier.EvaluateModelStarted == true)
            {
                await EvaluateModelStop();
            }

            ResizeMode = ResizeMode.CanResizeWithGrip;       // Allow resizing again.

            // StopTracingShoreline is called with false here even when a stop-point finish already
            // called it with true.
            await StopTracingShoreline(false, double.NaN);
            // Cleared after the shutdown calls so the flag does not carry this run's stop into
            // later checks.
            ShouldTerminate = false;
            RemoveChildVisual();
            await GotoTraceEndPoint();

            string dTG = $"{DateTime.Now:yyyy/MM/dd HH:mm:ss}";
            WndClassifier.SetProgress($"Shoreline tracing ended.");
            WndSchedules.SetProgress($"{dTG}\r\n");
        }
        catch (Exception ex)
        {
            // A cleanup failure is only logged; the lines below still run, so the controls and
            // window are enabled again.
            Log.Write(true, "@E01.200", "StartTracingShoreline: " + ex.Message + "\r\n" + ex.StackTrace);
        }

        // These run on every path through FIN, restoring controls, cursor and window state even
        // after errors.
        EnablePlotControls(true);
        Cursor = Cursors.Arrow;
        IsEnabled = true;    // If disabled from clearing backlogged start of run, then enable all controls at the end of the run.
        ScanClear();
        return IsOkay; // Report whether operation completed.

    } // End of StartTracingShoreline
} // End of MainWindow
} // End of namespace
