/*
 * Scores an image-classifier micro-model by letting it trace the shoreline from the plot center
 * and averaging the probabilities it reports. After loading the model from the given zip file and
 * checking the scan size and image folders, each pass of the main loop empties the scanned-images
 * folder, walks the scanlines of ClassScanlines.List, and cuts and saves scan-rectangle images on
 * their left and right sides, reading the labelled results that appear in classifierResults. A
 * scanline that yields results is scored at CONTINUE; then the heading is turned and the plot
 * center stepped forward before LOOP starts the next pass. A scanline that runs out of points goes
 * to CONTINUE_ScanLine and the next one is tried. Every path ends at EXIT, which records the mean
 * of the scanline scores for the zip file, restores the window, and returns false only when
 * ShouldTerminate is set.
 */
using Microsoft.ML.Data;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassShorelineTrace;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Evaluates the micro model by tracing the shoreline and averaging the classifier probabilities of each scanline.
        /// </summary>
        public async Task<bool> GetMicroModelEvaluationScore(string zipfile)
        {
            // Sum of the per-scanline mean probabilities, divided by totalScanlines at EXIT.
            // Example: scanline means 0.90 and 0.70 give 1.60 here and a score of 0.80.
            double totalScore = 0.0;
            // Counts scored scanlines. As a byte it holds 0 to 255. It is declared outside the try
            // so the EXIT code can read it after any jump or exception.
            byte totalScanlines = 0;

            // clear evaluation track
            Shoreline_Tracer_Library.ClassModels.ModelEvaluationTrack.Clear();

            // Every failure below either jumps to EXIT or is caught at the end. The cleanup after
            // EXIT therefore runs on all paths, including a setup failure before the loop starts.
            try
            {
                // ShouldTerminate is cleared here, so a flag left over from an earlier call does
                // not stop this one. From now on, any code that sets it makes the method return
                // false.
                Cursor = Cursors.Wait;
                ShouldTerminate = false;

                // disable buttons
                EnablePlotControls(false);

                // The main loop keeps running while this flag or ClassData.IsClassifying is true.
                // It is set before scanning, so an evaluation can start even when classification
                // is off.
                ClassData.EvaluateModels = true;

                // clear the test scan rectangle
                ScanClear();

                // Resizing is blocked while the plot is scanned and is set back to
                // CanResizeWithGrip after EXIT.
                ResizeMode = ResizeMode.NoResize;

                SetStatus("Initializing the image classifier . . . please wait");

                // load the image-classifier micro-model
                if (!WndClassifier.InitializeClassifier(zipfile))
                { 
                    // A failed load sets ShouldTerminate, and the next check turns that into a
                    // jump to EXIT. Because no scanline was counted, the zip file then gets a
                    // recorded score of zero.
                    ShouldTerminate = true;
                }

                if (ShouldTerminate)
                { goto EXIT; }

                SetStatus("Getting image classifier Scanned Images folder . . .");

                ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.READONLY;

                // validate the scan-size dimensions
                short scanWidth, scanHeight;
                // Calibration mode takes the scan size from calibration; other modes take it from the
                // data settings.
                if(ClassMode.Current == Shoreline_Tracer_Library.MODE.Calibration) 
                {
                    scanWidth = (short)ClassCalibration.ScanWidth;
                    scanHeight = (short)ClassCalibration.ScanHeight;
                }
                else
                {
                    scanWidth = (short)ClassData.ScanWidth;
                    scanHeight = (short)ClassData.ScanHeight;
                }

                // Both dimensions must lie between MinScanSize and MaxScanSize inclusive. The
                // comparisons are strict, so a size equal to either bound is accepted.
                if (scanWidth < ClassData.MinScanSize || scanWidth > ClassData.MaxScanSize ||
                    scanHeight < ClassData.MinScanSize || scanHeight > ClassData.MaxScanSize )
                {
                    Log.Write("The micro-model scan-size 'W#H#' is invalid or undefined.\r\n\r\n Refer to the 'Models' menu.");
                    ShouldTerminate = true;
                    goto EXIT;
                }

                // The scan size is applied only after both dimensions have passed the range check.
                SetScanSizeR(scanWidth, scanHeight );

                // A blank path and a missing folder are reported separately. Either one ends the
                // run with ShouldTerminate set.
                var scanSize = ClassData.GetScanSizeFolder();
                if (string.IsNullOrWhiteSpace(scanSize))
                {
                    Log.Write(true, "@E01.206", "The micro-model scan-size 'W#H#' folder is undefined.\r\n\r\nRefer to the 'Models' menu.");
                    ShouldTerminate = true;
                    goto EXIT;
                }
                else
                {
                    if (!Directory.Exists(scanSize))
                    {
                        Log.Write("Could not find the micro-model scan-size 'W#H#' folder:\r\n\r\n'" + scanSize + "'\r\n\r\nRefer to the 'Models' menu.");
                        ShouldTerminate = true;
                        goto EXIT;
                    }
                }

                // Scanned images are written to this folder. It is deleted and re-created on every
                // pass of the main loop, which is why its existence is checked once here before
                // the first pass.
                string scannedImagesFolder = ClassModels.GetMicroModelScannedImagesFolder();

                if (string.IsNullOrWhiteSpace(scannedImagesFolder))
                {
                    Log.Write(true, "@E01.207", "ClassModels.GetMicroModelScannedImagesFolder: The scanned image folder is undefined.");
                    ShouldTerminate = true;
                    goto EXIT;
                }
                else
                {
                    if (!Directory.Exists(scannedImagesFolder))
                    {
                        Log.Write( true, "@E01.208", "Could not find the scanned image folder:\r\n'"+ scannedImagesFolder + "'");
                        ShouldTerminate = true;
                        goto EXIT;
                    }
                }

                string status = "Initializing the parameters . . .";
                SetStatus(status);

                // The distance, in the same units as centerY, that the plot center moves forward
                // after each scored scanline (see cy below).
                int stepSize = ClassData.EvaluationStepSize;
                // Counts passes of the main loop so that the classifier progress is refreshed only
                // on every tenth pass.
                int iUpdateProgress = 0;

                // set the SCAN point size
                ScanEP.Width = ClassShorelineTracerData.PointSize;
                ScanEP.Height = ClassShorelineTracerData.PointSize;

                // Holds the heading the trace currently follows. After each scored scanline it is
                // replaced by the new rotateTransform angle.
                double angle = 0;         // the current shoreline angle in degrees
                double scanAngle = double.NaN; // the current scan angle in degrees (0=North, 90=East)

                Point p;

                // current vessel position
                Double lat, lon;

                // drawing canvas
                double x, y;
                
                // plot offsets
                double OffsetX = WndCalibrationSettings.PlotXO;
                double OffsetY = WndCalibrationSettings.PlotYO;

                // The trace starts at the plot center. A NaN in either coordinate ends the run
                // before anything is drawn.
                lat = MP.CenterLat;
                lon = MP.CenterLon;

                if (double.IsNaN(lat) || double.IsNaN(lon))
                {
                    ShouldTerminate = true;
                }

                if (ShouldTerminate)
                { goto EXIT; }

                // current *VESSEL* tile position
                double tlat = lat, tlon = lon;
                ClassTilePosition tileXY = ClassTiles.WorldToTilePos(lat, lon, MP.Scale, false);
                ClassTilePosition centerTileXY = ClassTiles.WorldToTilePos(tlat, tlon, MP.Scale, false);

                // The starting heading comes from ModelEvaluationAngle. A NaN ends the run through
                // EXIT.
                angle = ModelEvaluationAngle;

                if (double.IsNaN(angle))
                {
                    Focus();
                    ShouldTerminate = true;
                    goto EXIT;
                }

                // update the canvas with the new position
                if (GetCanvasXY(lat, lon, OffsetX, OffsetY, out x, out y) && ClassData.IsClassifying)
                {
                    // indicate start or resume point
                    if (CanResume())
                    { WndClassifier.SetProgress($"Resume point ({(int)x},{(int)y}) direction {angle:F1}"); }
                    else
                    { WndClassifier.SetProgress($"Start point ({(int)x},{(int)y}) direction {angle:F1}"); }
                }

                // indicate ML processing in progress
                WndClassifier.TraceStarted();
                SetStatus("Scanning for the shoreline . . .");

                await WndClassifier.UpdateProgress(true);

                if (double.IsNaN(angle))
                {
                    Focus();
                    ShouldTerminate = true;
                    goto EXIT;
                }

                // disable controls while analyzing
                IsEnabled = false;

                totalScanlines = 0;

            // After each scored scanline, goto LOOP restarts the pass from the first scanline. The
            // do-while itself ends only through break, either when all scanlines fail or when
            // classification and evaluation are both off.
            LOOP:
                do
                {
                    // EvaluationSkipThisOne ends this evaluation at the top of each pass. It is
                    // cleared after EXIT, so a later call starts without it.
                    if (EvaluationSkipThisOne)
                    { goto EXIT; }

                    // Leaving through break rather than goto still reaches EXIT, because EXIT
                    // follows the try block.
                    if (!(ClassData.IsClassifying || ClassData.EvaluateModels))
                    {
                        break;
                    }

                    if (ShouldTerminate)
                    { goto EXIT; }

                    // erase any existing scanned images
                    WndClassifier.ClearScannedImageList();

                    // This is a post-increment, so passes 0, 10, 20 and so on refresh the
                    // progress. The first pass therefore refreshes it again right after the
                    // refresh above.
                    if (iUpdateProgress++ % 10 == 0)
                    {
                        await WndClassifier.UpdateProgress(true);
                    }

                    // Tiles are fetched around lat and lon, which hold the plot center set at the
                    // end of the previous pass. A failed download jumps to EXIT without this line
                    // setting ShouldTerminate.
                    if (ClassData.DownloadTiles)
                    {
                        if (!await DownloadTiles(lat, lon, 1, 1))
                        {
                            goto EXIT;
                        }
                    }

                    if (ShouldTerminate)
                    { goto EXIT; }

                    // clean-up any existing scanned images
                    try
                    {
                        // Deleting recursively and then re-creating the folder leaves only this
                        // pass's images in it. Directory.Delete throws when the folder is missing,
                        // and that ends the run like any other failure. The folder must therefore
                        // exist before the first pass, and it is re-created right after.
                        Directory.Delete(scannedImagesFolder, true);
                    }
                    catch (Exception ex)
                    {
                        if (ClassData.IsClassifying)
                        {
                            status = $"Could not resume tracing the shoreline.\r\nCould not delete the scanned shoreline image folder.\r\n{ex.Message}\r\n'{scannedImagesFolder}'";
                            WndClassifier.SetProgress(status);
                        }
                        ShouldTerminate = true;
                        goto EXIT;
                    }

                    try
                    {
                        // A failure here also ends the run with ShouldTerminate set. The progress
                        // message is shown only while classifying.
                        Directory.CreateDirectory(scannedImagesFolder);
                    }
                    catch (Exception ex)
                    {
                        if (ClassData.IsClassifying)
                        {
                            status = $"Could not resume tracing the shoreline.\r\nCould not create the scanned shoreline image folder.\r\n{ex.Message}\r\n'{scannedImagesFolder}'";
                            WndClassifier.SetProgress(status);
                        }
                        ShouldTerminate = true;
                        goto EXIT;
                    }

                    if (ShouldTerminate)
                    { goto EXIT; }

                    // create the scanline image files
                    int iScanline = 0;
                    // Scanlines are tried in list order. A scanline whose side runs out of points
                    // jumps to CONTINUE_ScanLine and the next one is tried, while a scored
                    // scanline jumps to LOOP and the next pass starts again at index 0. When the
                    // list runs out, the break after this loop leaves the main loop.
                    while (iScanline < ClassScanlines.List.Count && !ShouldTerminate)
                    {
                        var scanline = ClassScanlines.List[iScanline];
                        // A false return ends the run without this line setting ShouldTerminate.
                        if (!DrawScanlinePoints(scanline) )
                        {
                            goto EXIT;
                        }

                        AwaitRenderUpdate();

                        // These are the last indexes used in PolyPointsL and PolyPointsR, where -1
                        // means no point has been taken yet. They are declared here so the catch
                        // below can report them.
                        int isL = -1;
                        int isR = -1;

                        // Both lists are emptied for each scanline so that results from the
                        // previous scanline are not scored again.
                        classifierScores.Clear();
                        classifierResults.Clear();

                        try
                        {
                            // The W, S and L counters start at zero for each scanline. The WSL
                            // search below uses nW and nL to decide when it has seen both water
                            // and land.
                            nW = nS = nL = 0;
                            // In test-scan or calibration mode every point on both sides is cut and
                            // evaluated one by one, and the scanline goes straight to scoring
                            // without the left/right search below.
                            if (WndClassifier.TestScanStarted || ClassMode.Current == Shoreline_Tracer_Library.MODE.Calibration )
                            {
                                // just create Left and Right images for each point along the scanline...
                                classifierScoreW = classifierScoreL = "";

                                // Left points are handled first, then right points, each in list
                                // order. AnglesL needs an entry for every index of PolyPointsL; an
                                // index error is caught, logged with its index and ends the run.
                                for( int ip = 0; ip < scanline.PolyPointsL.Count && !ShouldTerminate; ip++ )
                                {
                                    // retrieve left image scan-rectangle position
                                    try
                                    {
                                        // get the scan point
                                        p = scanline.PolyPointsL[ip];
                                        scanAngle = scanline.AnglesL[ip];

                                        SetScanR(p.X, p.Y);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E01.209", $"At pointCollect[ip] ip='{ip}' of {scanline.PolyPointsL.Count}. {ex.Message}");
                                        goto EXIT;
                                    }

                                    // delay for effect
                                    if (ClassScanlines.DrawScanlineRectangle && ShowScanR())
                                    {
                                        // The pause happens only when the rectangle is drawn and
                                        // ShowScanR returns true.
                                        AwaitRenderUpdate();
                                        await ShouldDelayScan();
                                    }

                                    AwaitRenderUpdate();

                                    // descibe the image
                                    GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                    // Builds the text used in the file name: the scan angle
                                    // truncated to an integer and padded to three digits, then the
                                    // position to six decimals. Example: angle 45.7 at 10.5, 20.25
                                    // gives 'A045 (10.500000,20.250000)'.
                                    string showProb = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                    // WndImageMagnify will show the image in its own window...
                                    string desc = scannedImagesFolder + "\\" + "Image " + showProb + ".png";
                                    // A null bitmap ends the run, and no file is written for that
                                    // point.
                                    CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);
                                    if (croppedBitmap == null)
                                    {
                                        goto EXIT;
                                    }

                                    // IsChecked is a nullable bool, so the magnifier stays hidden
                                    // when it is null as well as when it is false.
                                    if (WndClassifier.xbDrawScanMagnifier.IsChecked == true)
                                    {
                                        wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                                        wndImageMagnifier.ShowImage(croppedBitmap);
                                        wndImageMagnifier.Show();
                                    }

                                    // Both lists are emptied before each save, so afterwards they
                                    // hold only what was added for this one image.
                                    classifierScores.Clear();
                                    classifierResults.Clear();

                                    // save the image to file for ML.Net classification
                                    if (!await SaveImage(croppedBitmap, desc, false))
                                    {
                                        // On a failed save the run ends if ShouldTerminate is set.
                                        // While classifying, the point is skipped and the next one
                                        // is tried; otherwise the run ends.
                                        if (ShouldTerminate)
                                        { goto EXIT; }
                                        if (ClassData.IsClassifying)
                                        { continue; }

                                        goto EXIT;
                                    }

                                    try
                                    {
                                        EvaluateClassifiedImages(classifierResults);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E01.210", ex.Message);
                                        goto EXIT;
                                    }
                                }

                                // The right points repeat the left-side steps, except that the
                                // magnifier is not updated and no extra render update follows the
                                // optional pause.
                                for (int ip = 0; ip < scanline.PolyPointsR.Count && !ShouldTerminate; ip++)
                                {
                                    // retrieve right image scan-rectangle position
                                    try
                                    {
                                        // get the scan point
                                        p = scanline.PolyPointsR[ip];
                                        scanAngle = scanline.AnglesR[ip];

                                        SetScanR(p.X, p.Y);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E01.211", $"At pointCollect[ip] ip='{ip}' of {scanline.PolyPointsR.Count}. {ex.Message}");
                                        goto EXIT;
                                    }

                                    // delay for effect
                                    if (ClassScanlines.DrawScanlineRectangle && ShowScanR())
                                    {
                                        AwaitRenderUpdate();
                                        await ShouldDelayScan();
                                    }

                                    // descibe the image
                                    GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                    string showProb = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                    // WndImageMagnify will show the image in its own window...
                                    string desc = scannedImagesFolder + "\\" + "Image " + showProb + ".png";
                                    CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);
                                    if (croppedBitmap == null)
                                    { goto EXIT; }

                                    classifierScores.Clear();
                                    classifierResults.Clear();

                                    // save the image to file for ML.Net classification
                                    if (!await SaveImage(croppedBitmap, desc, false))
                                    {
                                        if (ShouldTerminate)
                                        { goto EXIT; }
                                        if (ClassData.IsClassifying)
                                        { continue; }

                                        goto EXIT;
                                    }

                                    try
                                    {
                                        EvaluateClassifiedImages(classifierResults);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E01.212", ex.Message);
                                        goto EXIT;
                                    }
                                }

                                // After both sides are done, the scan rectangle is cleared and the
                                // scanline goes straight to scoring at CONTINUE, skipping the
                                // classification step further down.
                                ScanClear();

                                goto CONTINUE;
                            }

                            // WSL scanning walks outward, switching between the left and right point
                            // lists based on each label, until it finds shore or has seen both
                            // water and land.
                            if (ClassData.ScanMode == SCANMODE.WSL)
                            {
                                // This is the search state for one scanline. isL and isR advance
                                // one point at a time, and scanLeft chooses the side of the next
                                // image, starting on the left.
                                isL = -1;
                                isR = -1;
                                bool scanLeft = true;

                                // These hold the latest W and L results. At CONTINUE the W result
                                // is placed first and the L result last among the scores.
                                classifierScoreW = classifierScoreL = "";
                                classifierScores.Clear();

                                // Each pass cuts and saves one image. The loop ends through goto
                                // CONTINUE once water and land are both seen or an unknown label
                                // appears. It ends through break when no usable result comes back,
                                // and through CONTINUE_ScanLine when a side runs out of points.
                                do
                                {
                                    // retrieve left image scan-rectangle position
                                    try
                                    {
                                        if (ShouldTerminate)
                                        { goto EXIT; }

                                        classifierResults.Clear();

                                        if (scanLeft)
                                        {
                                            // This is a pre-increment, so the first left image
                                            // uses index 0. Running past the end means the left
                                            // side gave no water, so this scanline is abandoned
                                            // and the next one is tried.
                                            if (++isL >= scanline.PolyPointsL.Count)
                                            {
                                                status = $"Try scan-line {(iScanline + 1)}. Scan left: Could not find any water images.";
                                                WndClassifier.SetProgress(status);
                                                WndSchedules.SetProgress(status);
                                                goto CONTINUE_ScanLine;
                                            }

                                            // get the scan point
                                            try
                                            {
                                                p = scanline.PolyPointsL[isL];
                                                scanAngle = scanline.AnglesL[isL];

                                                SetScanR(p.X, p.Y);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(true, "@E01.213", $"At PolyPointsL[ip] ip='{isL}' of {scanline.PolyPointsL.Count}. {ex.Message}");
                                                goto EXIT;
                                            }
                                        }
                                        else
                                        {
                                            // As on the left side, running past the last right
                                            // point means no land was found, and the next scanline
                                            // is tried.
                                            if (++isR >= scanline.PolyPointsR.Count)
                                            {
                                                status = $"Try scan-line {(iScanline + 1)}. Scan right: Could not find any land images.";
                                                WndClassifier.SetProgress(status);
                                                WndSchedules.SetProgress(status);
                                                goto CONTINUE_ScanLine;
                                            }

                                            // get the scan point
                                            try
                                            {
                                                p = scanline.PolyPointsR[isR];
                                                scanAngle = scanline.AnglesR[isR];

                                                SetScanR(p.X, p.Y);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(true, "@E01.214", $"At PolyPointsR[ip] ip='{isR}' of {scanline.PolyPointsR.Count}. {ex.Message}");
                                                goto EXIT;
                                            }
                                        }

                                        // delay for effect
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }

                                        // descibe the image
                                        GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                        string showProb = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                        // WndImageMagnify will show the image in its own window...
                                        string dstFile = scannedImagesFolder + "\\" + "Image " + showProb + ".png";

                                        // Unlike the test scan, a null bitmap does not end the
                                        // run. Saving is skipped instead, classifierResults stays
                                        // empty, and the search then stops through break.
                                        CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);

                                        // TEST: display the location of the evaluated window
                                        if (WndClassifier.xbDrawScanMagnifier.IsChecked == true &&
                                            WndClassifier.DrawScanMagnifierDelay > 0)
                                        {
                                            wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                                            wndImageMagnifier.ShowImage(croppedBitmap);
                                            wndImageMagnifier.Show();

                                            AwaitRenderUpdate();

                                            // DELAY TIME
                                            for (int i = 0; i < WndClassifier.DrawScanMagnifierDelay; i += 20)
                                            {
                                                // The wait runs in steps of 20 until
                                                // DrawScanMagnifierDelay is reached, which rounds
                                                // up. Example: a delay of 50 gives steps at 0, 20
                                                // and 40, so 60 in all.
                                                await Delay("@D01.215", 20);
                                            }
                                        }

                                        // The list is emptied after the magnifier pause and just
                                        // before the save, so the result read below can only come
                                        // from this save.
                                        classifierResults.Clear();

                                        // A failed save ends the run only when ShouldTerminate is
                                        // also set. Otherwise the loop goes on, and
                                        // classifierResults decides what happens next.
                                        if (croppedBitmap != null && !await SaveImage(croppedBitmap, dstFile, true) && ShouldTerminate)
                                        {
                                            goto EXIT;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any exception while cutting or saving is rethrown with a
                                        // prefix. The catch at the end of the scanline try block
                                        // then calls ClassifierStop and ends the run.
                                        throw new Exception("CreateSampleImage: " + ex.Message);
                                    }

                                    if (ShouldTerminate)
                                    {
                                        goto EXIT;
                                    }

                                    // An empty or malformed result leaves the search loop through
                                    // break and goes to CONTINUE. There the scanline is scored
                                    // with whatever has been collected so far.
                                    if (classifierResults.Count <= 0)
                                    { break; }

                                    // Each result has four '|'-separated fields. The first is the
                                    // label W, S or L, the second the angle text, and the fourth
                                    // the probability, which is read at CONTINUE.
                                    string[] items = classifierResults[0].Split('|');
                                    if (items.Length != 4)
                                    { break; }

                                    string sProb;
                                    // A break inside this switch leaves only the switch. The do
                                    // loop then goes on and cuts the next image on whichever side
                                    // scanLeft now names; only goto ends the search from here.
                                    switch ((sProb = items[0].Trim()))
                                    {
                                        // An S result is always kept for scoring. Every branch
                                        // below leaves scanLeft pointing at the side it already
                                        // had, so S does not change direction. It ends the search
                                        // only once water and land have both been seen.
                                        case "S":
                                            ++nS;
                                            classifierScores.Add(classifierResults[0]);

                                            if (nW == 0)
                                            {
                                                if (scanLeft)
                                                {
                                                    if (isL >= scanline.PolyPointsL.Count)
                                                    {
                                                        scanLeft = false;
                                                        break;
                                                    }
                                                    break;
                                                }
                                                else
                                                {
                                                    scanLeft = false;
                                                    break;
                                                }
                                            }

                                            if (nL == 0)
                                            {
                                                if (!scanLeft)
                                                {
                                                    if (isR >= scanline.PolyPointsR.Count)
                                                    {
                                                        scanLeft = true;
                                                        break;
                                                    }
                                                    break;
                                                }
                                                else
                                                {
                                                    scanLeft = true;
                                                    break;
                                                }
                                            }
                                            goto CONTINUE;

                                        // The latest W result overwrites classifierScoreW.
                                        // Example: starting on the left, a W at index 0 sends the
                                        // search right, and an L at right index 0 then ends it
                                        // with both results held.
                                        case "W":
                                            ++nW;
                                            classifierScoreW = classifierResults[0];

                                            // inner water is found...begin outer scan
                                            if (nW > 0 && nL > 0)
                                            {
                                                goto CONTINUE;
                                            }

                                            // continue searching land
                                            scanLeft = false;
                                            break;

                                        // This mirrors the W case. The latest L result is kept,
                                        // and if no water has been seen yet the search turns to
                                        // the left side.
                                        case "L":
                                            ++nL;
                                            classifierScoreL = classifierResults[0];

                                            // inner water is found...begin outer scan
                                            if (nW > 0 && nL > 0)
                                            {
                                                goto CONTINUE;
                                            }

                                            // continue searching for water
                                            scanLeft = true;
                                            break;

                                        // Any other label ends the search, and the scanline is
                                        // scored as it stands.
                                        default:
                                            goto CONTINUE;
                                    }
                                }
                                while (true);

                                // Reached when the search loop ends through break.
                                goto CONTINUE;
                            }

                            // WL scanning only looks for one water and one land result; water turns the
                            // search right and land turns it left.
                            if (ClassData.ScanMode == SCANMODE.WL)
                            {
                                // The WL search keeps only the latest W and L results and does not
                                // keep S. Its state starts on the left at index -1, as in WSL.
                                isL = -1;
                                isR = -1;
                                bool scanLeft = true;

                                classifierScoreW = classifierScoreL = "";
                                classifierScores.Clear();

                                do
                                {
                                    // retrieve left image scan-rectangle position
                                    try
                                    {
                                        if (ShouldTerminate)
                                        { goto EXIT; }

                                        classifierResults.Clear();

                                        if (scanLeft)
                                        {
                                            // This compares after a pre-increment, so the first
                                            // left image uses index 0. Running past the end calls
                                            // SaveShorelines, reports the failure, and tries the
                                            // next scanline.
                                            if (scanline.PolyPointsL.Count <= ++isL)
                                            {
                                                status = $"Try scan-line {(iScanline + 1)}. ScanWL left: Could find any water images.";
                                                SaveShorelines();
                                                WndClassifier.SetProgress(status);
                                                WndSchedules.SetProgress(status);
                                                goto CONTINUE_ScanLine;
                                            }

                                            // get the scan point
                                            p = scanline.PolyPointsL[isL];
                                            // Unlike WSL there is no inner catch around these
                                            // indexes. An index error goes through the rethrow
                                            // below to the scanline catch, which ends the run.
                                            scanAngle = scanline.AnglesL[isL];

                                            SetScanR(p.X, p.Y);
                                        }
                                        else
                                        {
                                            if (scanline.PolyPointsR.Count <= ++isR)
                                            {
                                                status = $"Try scan-line {(iScanline + 1)}. ScanWL right: Could find any land images.";
                                                SaveShorelines();
                                                WndClassifier.SetProgress(status);
                                                WndSchedules.SetProgress(status);
                                                goto CONTINUE_ScanLine;
                                            }

                                            // get the scan point
                                            p = scanline.PolyPointsR[isR];
                                            scanAngle = scanline.AnglesR[isR];

                                            SetScanR(p.X, p.Y);
                                        }

                                        // delay for effect
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }

                                        // descibe the image
                                        GetPlotLatLon(iScanR.X, iScanR.Y, out lat, out lon);

                                        string showProb = $"A{(int)scanAngle:D3} ({lat:F6},{lon:F6})";

                                        // WndImageMagnify will show the image in its own window...
                                        string dstFile = scannedImagesFolder + "\\" + "Image " + showProb + ".png";

                                        // A null bitmap is skipped when saving and leaves
                                        // classifierResults empty, which ends the search through
                                        // break.
                                        CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);
                                        if (WndClassifier.xbDrawScanMagnifier.IsChecked == true )
                                        {
                                            wndImageMagnifier.SetDescription("Scan-rectangle magnified image", WndTrainer.IMAGETYPE.None);
                                            wndImageMagnifier.ShowImage(croppedBitmap);
                                            wndImageMagnifier.Show();
                                        }

                                        if (croppedBitmap != null && !await SaveImage(croppedBitmap, dstFile, true) && ShouldTerminate)
                                        {
                                            goto EXIT;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new Exception("CreateSampleImage: " + ex.Message);
                                    }

                                    if (ShouldTerminate)
                                    {
                                        goto EXIT;
                                    }

                                    // This is checked before the new result is read, so once both
                                    // W and L are held, no further result is examined.
                                    if (!string.IsNullOrWhiteSpace(classifierScoreW) && !string.IsNullOrWhiteSpace(classifierScoreL))
                                    {
                                        break;
                                    }

                                    if (classifierResults.Count <= 0)
                                    { break; }

                                    string[] items = classifierResults[0].Split('|');
                                    if (items.Length != 4)
                                    { break; }

                                    string sProb;
                                    switch ((sProb = items[0].Trim()))
                                    {
                                        // A new W overwrites the one held. If an L is already
                                        // held, the search ends and both go to scoring.
                                        case "W":
                                            classifierScoreW = classifierResults[0];
                                            if (!string.IsNullOrWhiteSpace(classifierScoreL))
                                            {
                                                goto CONTINUE;
                                            }

                                            // continue searching for land
                                            scanLeft = false;
                                            break;

                                        // A new L overwrites the one held and ends the search if a
                                        // W is already held.
                                        case "L":
                                            classifierScoreL = classifierResults[0];
                                            if (!string.IsNullOrWhiteSpace(classifierScoreW))
                                            {
                                                goto CONTINUE;
                                            }

                                            // continue searching for water
                                            scanLeft = true;
                                            break;

                                        // An S or any other label ends the WL search at once.
                                        default:
                                            goto CONTINUE;
                                    }
                                }
                                while (true);

                                goto CONTINUE;
                            }

                            // Reached when neither the test-scan branch nor a WSL or WL branch
                            // ran. Setting ShouldTerminate sends the run to EXIT right after the
                            // catch.
                            Log.Write(true, "@E01.216", "Could not trace the shoreline: The scan-mode is undefined.");
                            ShouldTerminate = true;
                        }
                        catch (Exception ex)
                        {
                            // Handles exceptions from the scanning above, including the rethrown
                            // CreateSampleImage ones. The scanline in the message is the 0-based
                            // index, unlike the 1-based number in the 'Try scan-line' messages.
                            Focus();
                            await ClassifierStop();

                            status = $"Could not create the scanned shoreline images.\r\n\r\n" +
                                $"scanline #{iScanline}, scanStep L {isL}, R {isR}\r\n" +
                                $"shoreline angle={angle:F1}\r\n\r\n{ex.Message}";

                            SaveShorelines();

                            WndClassifier.SetProgress(status);
                            WndSchedules.SetProgress(status);

                            ShouldTerminate = true;
                        }

                        if (ShouldTerminate)
                        { goto EXIT; }

                        // Skipping here also clears the scanline count, so EXIT records a score of
                        // zero for this zip file.
                        if (EvaluationSkipThisOne)
                        {
                            totalScanlines = 0;
                            goto EXIT;
                        }

                        status = "Classifying the scanned images . . .";
                        SetStatus(status);

                        // call the image classifer
                        try
                        {
                            nW = nS = nL = 0;

                            WndClassifier.ClassifySampleImages(unclassifiedImages, classifierResults, ref nS, ref nL, ref nW );
                        }
                        catch (Exception ex)
                        {
                            // couldn't read the scanned image file?
                            await ClassifierStop();
                            // A classification failure calls ClassifierStop and ends the run
                            // without this line setting ShouldTerminate.
                            goto EXIT;
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        if (EvaluationSkipThisOne)
                        {
                            goto EXIT;
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                    // CONTINUE scores the current scanline. The held W result goes first and the
                    // held L result last, so in WSL mode the list reads W, then the S results in
                    // the order found, then L.
                    CONTINUE:

                        // SCANLINE
                        // ...get the next scan line index

                        if (!string.IsNullOrWhiteSpace(classifierScoreW))
                        {
                            classifierScores.Insert(0, classifierScoreW);
                        }

                        if (!string.IsNullOrWhiteSpace(classifierScoreL))
                        {
                            classifierScores.Add(classifierScoreL);
                        }

                        // With nothing to score, the run ends. ClassifierStop is called only when
                        // classifying.
                        if (classifierScores.Count == 0)
                        {
                            if (ClassData.IsClassifying)
                            {
                                await ClassifierStop();
                            }
                            goto EXIT;
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // get the very best W and L walues
                        double bestProb = 0;
                        // classifierScoresB collects entries of the form 'label | probability |
                        // angle', from which the scanline score and the next heading are taken.
                        // bestProb is the highest probability among all well-formed entries,
                        // whatever their label.
                        List<string> classifierScoresB = new List<string>();

                        // nW, nS and nL are not reset here, so they keep adding to the counts from
                        // the search. In WSL mode the loop stops early once nL exceeds one, by
                        // moving i to the end.
                        for (int i = 0; i < classifierScores.Count && !ShouldTerminate; ++i)
                        {
                            string scanLines = classifierScores[i];
                            if (!string.IsNullOrWhiteSpace(scanLines))
                            {
                                string[] items = scanLines.Split(new char[] { '|' });

                                if (items.Length == 4)
                                {
                                    string W_L_S = items[0].Trim();

                                    string desc = items[1].Trim();    // descriptive direction

                                    // A probability that does not parse calls ClassifierStop and
                                    // ends the run. Non-blank entries without four fields are
                                    // logged further down and skipped.
                                    if (!double.TryParse(items[3].Trim(), out double prob))
                                    {
                                        await ClassifierStop();
                                        goto EXIT;
                                    }

                                    if (bestProb < prob)
                                    {
                                        bestProb = prob;
                                    }

                                    // WSL adds only S entries to classifierScoresB, taking the
                                    // angle from the second field. W and L entries are only
                                    // counted.
                                    if (ClassData.ScanMode == SCANMODE.WSL)
                                    {
                                        switch (W_L_S)
                                        {
                                            case "W":
                                                ++nW;
                                                break;

                                            case "S":
                                                ++nS;

                                                // The out argument writes into angle, the heading
                                                // variable, so each parsed S angle replaces it until
                                                // the heading is recomputed below. Angle text that
                                                // does not parse as a number ends the run.
                                                if (double.TryParse(desc, out angle))
                                                {
                                                    // Stored as 'S | prob | angle', the three-field form
                                                    // that the averaging loop below splits on.
                                                    classifierScoresB.Add($"{W_L_S} | {prob} | {angle}");
                                                }
                                                else
                                                {
                                                    Log.Write(true, "@E01.217", $"Invalid angle '{desc}' in line '{scanLines}'.");
                                                    goto EXIT;
                                                }
                                                break;

                                            case "L":
                                                ++nL;
                                                if (nL > 1)
                                                {
                                                    i = classifierScores.Count;
                                                }
                                                break;
                                        }

                                        continue;
                                    }

                                    // WL adds both W and L entries with their parsed angles,
                                    // keeping the list order: W first, then L.
                                    if (ClassData.ScanMode == SCANMODE.WL)
                                    {
                                        switch (W_L_S)
                                        {
                                            case "W":
                                                ++nW;

                                                if (double.TryParse(desc, out angle))
                                                {
                                                    // format 3 entries: W_L_S | Prob | angle
                                                    classifierScoresB.Add($"{W_L_S} | {prob} | {angle}");
                                                }
                                                else
                                                {
                                                    Log.Write(true, "@E01.218", $"Invalid angle '{desc}' in line '{scanLines}'.");
                                                    goto EXIT;
                                                }
                                                break;

                                            case "L":
                                                ++nL;

                                                if (double.TryParse(desc, out angle))
                                                {
                                                    // format 3 entries: W_L_S | Prob | angle
                                                    classifierScoresB.Add($"{W_L_S} | {prob} | {angle}");
                                                }
                                                else
                                                {
                                                    Log.Write(true, "@E01.219", $"Invalid angle '{desc}' in line '{scanLines}'.");
                                                    goto EXIT;
                                                }
                                                break;
                                        }

                                        continue;
                                    }

                                    // Entries in any other scan mode are passed over and not
                                    // added.
                                    continue;
                                }

                                // Reached for a non-blank entry that does not split into exactly
                                // four fields. It is logged, and the loop goes on.
                                Log.Write(true, "@E01.220", "Invalid scan-line result '" + scanLines + "', expected 4-fields: name | angle | (la,lon) | probability");
                            }
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // This fallback runs when nothing qualified above, and then only if no
                        // entry had a positive probability or the mode is WL. It reads
                        // classifierResults, which holds only what was added since its last clear,
                        // rather than classifierScores.
                        if (classifierScoresB.Count == 0)
                        {
                            if (bestProb == 0.0 || ClassData.ScanMode == SCANMODE.WL)
                            {
                                // This code is used to analyze scans in any direction where
                                // only a W and L result is found.

                                // get any angle for both W and L
                                double angleL = double.NaN;
                                double angleW = double.NaN;

                                // n counts L results, and the loop stops after three of them. Only
                                // the first L angle is kept, while each W overwrites angleW, so
                                // the last W wins.
                                for (int i = 0, n = 0; i < classifierResults.Count && n < 3 && !ShouldTerminate; ++i)
                                {
                                    string[] items = classifierResults[i].Split(new char[] { '|' });

                                    if (items.Length == 4)
                                    {
                                        string W_L_S = items[0].Trim();

                                        // The letter a is removed in either case before parsing,
                                        // so angle text such as 'A045' reads as 45.
                                        string angleResult = items[1].Trim().Replace("a", "", StringComparison.InvariantCultureIgnoreCase);

                                        // A result whose probability does not parse ends this
                                        // fallback scan.
                                        if (!double.TryParse(items[3].Trim(), out double prob))
                                        {
                                            break;
                                        }

                                        if (double.TryParse(angleResult, out angle))
                                        {
                                            switch (W_L_S)
                                            {
                                                case "W":
                                                    angleW = angle;
                                                    break;

                                                case "L":
                                                    ++n;

                                                    if (n == 1)
                                                    {
                                                        angleL = angle;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }

                                // Only WSL turns the pair into an entry, using the mid angle and a
                                // fixed probability of one. Example: a W at 30 and an L at 50 give
                                // 'WL | 1.000 | 40'.
                                if (ClassData.ScanMode == SCANMODE.WSL)
                                {
                                    if (!double.IsNaN(angleW) && !double.IsNaN(angleL))
                                    {
                                        // format 3 entries: WL | Prob | angle
                                        classifierScoresB.Add($"WL | {1.0:F3} | {(angleW + angleL) / 2.0}");
                                    }
                                }
                            }
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // If still nothing qualified, ClassifierStop is called and the run ends
                        // without counting this scanline.
                        if (classifierScoresB.Count == 0)
                        {
                            await ClassifierStop();
                            goto EXIT;
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // get sum of angles for each W_S result
                        double[] angleSums = new double[2];
                        // Slot 0 sums WSL S angles. Slot 1 sums WSL WL angles or the WL water/land
                        // pair. iW and iL count the WL water and land entries used, and avgA with
                        // counterA collect the parsed probabilities for the scanline score.
                        int[] angleCounts = new int[2];
                        int iL = 0;
                        int iW = 0;
                        byte counterA = 0;
                        double avgA = 0;
                        foreach (string line in classifierScoresB)
                        {
                            if (ShouldTerminate)
                            {
                                goto EXIT;
                            }

                            string[] items = line.Split(new char[] { '|' });

                            // Lines not in three-field form are skipped; every line built above
                            // has three fields.
                            if (items.Length != 3)
                            {
                                continue;
                            }

                            string W_L_S = items[0].Trim();
                            string sProb = items[1].Trim();
                            string sAngle = items[2].Trim();
                            
                            // 3 entries: W_L_S | Prob | angle
                            if (double.TryParse(sProb, out double prob))
                            {
                                // Each entry with a parsable probability counts toward the score,
                                // even when its angle does not steer the heading. In WL mode
                                // counting stops where the loop breaks at the first land after
                                // water.
                                avgA += prob;
                                ++counterA;

                                if (double.TryParse(sAngle, out double d1))
                                {
                                    if (ClassData.ScanMode == SCANMODE.WSL)
                                    {
                                        // Only S entries whose probability equals bestProb exactly
                                        // are averaged into the heading. Example: S at 10 and S at
                                        // 20, both 0.95 with best 0.95, give 15, while an S at 30
                                        // with 0.80 is left out.
                                        if (W_L_S == "S" && prob == bestProb)
                                        {
                                            angleSums[0] += d1;
                                            ++angleCounts[0];
                                        }
                                        else if (W_L_S == "WL")
                                        {
                                            angleSums[1] += d1;
                                            ++angleCounts[1];
                                        }

                                        continue;
                                    }

                                    if (ClassData.ScanMode == SCANMODE.WL)
                                    {
                                        // In WL scanning the latest water angle replaces the sum; the
                                        // first land after it is added and the count set to 2,
                                        // giving the mid angle. Example: water 20 and land 40 give
                                        // 30.
                                        if (W_L_S == "W")
                                        {
                                            ++iW;
                                            angleSums[1] = d1;
                                            angleCounts[1] = 1;
                                            continue;
                                        }

                                        if (W_L_S == "L" && iW > 0)
                                        {
                                            // The loop breaks at this land, so later entries add
                                            // neither an angle nor a probability.
                                            ++iL;
                                            angleSums[1] += d1;
                                            angleCounts[1] = 2;
                                            break;
                                        }

                                        continue;
                                    }
                                }
                            }
                        }

                        // test runs don't run forever!
                        if (WndFindMicroModels.MaximumScanlines <= totalScanlines)
                        {
                            // When the count has reached MaximumScanlines, the run ends before
                            // this scanline is scored. At most MaximumScanlines scanlines are
                            // counted.
                            goto EXIT;
                        }

                        // add this score's average probability to the total score
                        if (counterA > 0)
                        {
                            // This is the mean probability of this scanline's entries. Example:
                            // 0.9 and 0.8 give 0.85, which is added to the total.
                            double scanLinesScore = avgA / counterA;
                            totalScore += scanLinesScore;
                        }

                        // add to the total scanlines processed
                        ++totalScanlines;

                        // Shows progress such as '3 of 20' against MaximumScanlines.
                        WndFindMicroModels.tbScanlines.Text = $"{totalScanlines} of {WndFindMicroModels.MaximumScanlines}";
                        await DelayFor("@D01.221", 9);

                        // must have both shorline & land found if in mode SCAN_W_L
                        if (ClassData.ScanMode == SCANMODE.WL)
                        {
                            // In WL mode a scanline without both a water entry and a later land
                            // entry ends the run. It has already been counted in the score by this
                            // point.
                            if (iW == 0 || iL == 0)
                            {
                                goto EXIT;
                            }
                        }

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // update the shoreline angle
                        if (angleCounts[0] > 0)
                        {
                            // The result is a change of heading that is subtracted from
                            // rotateTransform.Angle below. Slot 0 takes precedence over slot 1;
                            // with neither filled, angle keeps whatever value it last received.
                            // Example: rotation 90 and a change of 15 give 75.
                            angle = angleSums[0] / angleCounts[0];
                        }
                        else if (angleCounts[1] > 0)
                        {
                            angle = angleSums[1] / angleCounts[1];
                        }
                        // else: just use the same angle

                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // update the shoreline angle
                        rotateTransform.Angle -= angle;

                        if (ClassData.IsClassifying)
                        {
                            // The change and the new rotation are truncated and padded to three
                            // digits, for example 'dA=015 -> A=075'.
                            WndClassifier.SetProgress($"dA={(int)angle:D3} -> A={(int)rotateTransform.Angle:D3} degrees");
                        }

                        // display accumulated ML.Net results
                        angle = rotateTransform.Angle;

                        await RedrawAllAsync();

                        // do a center-plot
                        double cx = centerX;
                        // The next center is stepSize above the current center in canvas
                        // coordinates. The rotation below maps that point onto the current
                        // heading.
                        double cy = centerY - stepSize;

                        await DrawScanP(cx, cy);

                        // get the new [der-rotated(?)] location as the current lat/lon
                        rotateTransform.Angle = -angle;
                        // The rotation is set to -angle only for this transform and restored right
                        // after. Example: with angle 0 the point is unchanged, and the center
                        // moves stepSize straight up.
                        p = rotateTransform.Transform(new Point(cx, cy));
                        SetPlotCenterXY(p.X, p.Y);
                        rotateTransform.Angle = angle;

                        // The new center becomes lat and lon for the next pass's tile download and
                        // is appended to the evaluation track.
                        GetPlotCenter(out lat, out lon);

                        Shoreline_Tracer_Library.ClassModels.ModelEvaluationTrack.Add($"{lat:F6},{lon:F6}");

                        await RedrawAllAsync();

                        // The next pass starts only while ClassData.IsClassifying is true,
                        // regardless of EvaluateModels. Otherwise the run ends here without
                        // setting ShouldTerminate.
                        if (!ClassData.IsClassifying)
                        {
                            goto EXIT;
                        }
                        if (ShouldTerminate)
                        {
                            goto EXIT;
                        }

                        // Back to LOOP: the folder is cleared again, and the scanlines are tried
                        // from the first one at the new position and heading.
                        goto LOOP;

                    // Reached when a side of the scanline runs out of points. The next scanline in
                    // the list is then tried at the same position.
                    CONTINUE_ScanLine:
                        ++iScanline;
                    }

                    // Reached when the scanlines are exhausted or ShouldTerminate stopped the
                    // while loop. The main loop ends, and control falls through to EXIT.
                    break;
                }
                while (true);
            }
            catch (Exception ex)
            {
                // Any exception not handled above is logged with its stack trace and marks the run
                // as failed.
                Log.Write(true, "@E01.222", "StartTracingShoreline: " + ex.Message + "\r\n" + ex.StackTrace);
                ShouldTerminate = true;
            }

        // With at least one scored scanline, the score is the mean of the scanline means. It is
        // recorded only if double.IsNormal accepts it, so zero, NaN or infinity records nothing.
        // With no scored scanline, a zero score is recorded.
        EXIT:
            if (totalScanlines > 0)
            {
                double modelEvaluationScore = totalScore / (double)totalScanlines;
                if (double.IsNormal(modelEvaluationScore))
                {
                    WndFindMicroModels.RecordQualifiedScore(zipfile, modelEvaluationScore, (int)totalScanlines);
                }
            }
            else
            {
                WndFindMicroModels.RecordQualifiedScore(zipfile, 0, 0);
            }

            try
            {
                // Called after every evaluation, whether it passed or failed. A save error is only
                // logged.
                ClassModels.SaveQualifiedMicroModels();
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.223", ex.Message);
            }

            try
            {
                // Whichever run mode is still active is stopped, then the track is cleared and the
                // window restored. An error in this block is logged and does not change the
                // result.
                if (WndClassifier.TestScanStarted)
                {
                    await StopTestScan();
                }

                if (WndClassifier.EvaluateModelStarted)
                {
                    await EvaluateModelStop();
                }

                Shoreline_Tracer_Library.ClassModels.ModelEvaluationTrack.Clear();

                ResizeMode = ResizeMode.CanResizeWithGrip;

                RemoveChildVisual();

                if (ClassData.IsClassifying)
                {
                    string dateTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                    WndClassifier.SetProgress("Shoreline tracing ended.");
                    WndClassifier.SetProgress(dateTime + "\r\n");
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.224", "StartTracingShoreline: " + ex.Message + "\r\n" + ex.StackTrace);
            }

            // Read before the skip flag and the controls are reset. The method returns true
            // whenever ShouldTerminate is not set, which includes runs ended by the scanline cap,
            // a skip, or a failed tile download.
            bool failed = ShouldTerminate;

            EvaluationSkipThisOne = false;

            // reenable buttons
            EnablePlotControls(true);

            Cursor = Cursors.Arrow;
            IsEnabled = true;

            return !failed;
        }
    }
}
