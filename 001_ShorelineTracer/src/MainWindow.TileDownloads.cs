/*
 * Runs the main window's tile menu commands. The longest of these walks every point of the
 * shorelines loaded from session csv-files, over a range of zoom levels, and asks for the missing
 * cached tiles around each new tile position. It saves checkpoints through this.Resume: the csv
 * list, the current file, the shoreline index, the tile scale and the point index. A later run can
 * then start again near where the last one stopped. The other handlers find, show, replace and
 * delete bad cached tiles, which are kept in three lists: transparent, solid color and other. All
 * of them share ShouldTerminate as a stop flag, and they save the view check states before a run
 * and restore them afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Shoreline_Tracer_Library;

using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace Shoreline_Tracer
{
    // The application "main window" ///////////////////////////////////////////

    public partial class MainWindow : Window
    {
        #region Download shoreline tiles

        /// <summary>
        /// Runs in two phases. The first phase builds the work list: if saved resume data names
        /// csv-files, the user can resume or edit that position; otherwise a file picker and a
        /// confirmation run. The second phase, from StartMethod, nests its loops as csv file, then
        /// shoreline, then tile scale, then point. It redraws the plot at each new tile and awaits
        /// DownloadTiles around it. EndMethod writes the totals. FinishMethod is always reached,
        /// and it restores the UI and closes the resume store.
        /// </summary>
        private async void Tiles_DownloadShorelineMissingTiles(object c, RoutedEventArgs _1)
        {
            // Closes the Tiles menu so it is not left open behind the dialogs and the long run
            // that follow.
            this.menuTiles.IsSubmenuOpen = false;

            // These three view options are saved here because StartMethod turns all of them on;
            // FinishMethod puts the saved values back.
            bool
                showIndexes = this.menuTileShowIndexes.IsChecked,
                showRectangles = this.menuTileShowRectangles.IsChecked,
                showCross = this.viewDiagonalCenterMark.IsChecked;

            this.popupDownloadShorelineMissingTiles.IsOpen = false;

            string resumeFile = "";

            int totalShorelines = 0, iCsvFile = 0, nCsvFiles = 0;
            string s;
            List<string> lsCsvFilenames = new List<string>();

            // The inclusive zoom range walked by the tile-scale loop; when minZ is greater than
            // maxZ, that loop makes no passes.
            byte
                minZ = this.DefaultSettings.DownloadMinZ,
                maxZ = this.DefaultSettings.DownloadMaxZ;

            // Limits from the settings on the number of tile steps in x and y that are passed to
            // DownloadTiles.
            byte
                ux = this.DefaultSettings.DownloadArraySizeX,
                uy = this.DefaultSettings.DownloadArraySizeY;

            // The number of 256-pixel tiles needed to cover the canvas, rounded up; a canvas 1000
            // pixels wide gives 1000/256 = 3.9, so px = 4.
            byte px = (byte)Math.Ceiling(this.canvasTiles.ActualWidth / 256);
            byte py = (byte)Math.Ceiling(this.canvasTiles.ActualHeight / 256);
            // Half the visible tile count, rounded up: px = 4 gives 2, and px = 5 gives 2.5, which
            // rounds to 3.
            byte rx = (byte)Math.Ceiling(px / 2.0F);
            byte ry = (byte)Math.Ceiling(py / 2.0F);

            // When the setting is smaller than the full visible count, the setting replaces the
            // half count. With px = 4 and ux = 3, rx becomes 3; with ux = 6, rx stays 2.
            if (ux < px)
            {
                rx = ux;
            }

            if (uy < py)
            {
                ry = uy;
            }

            // The saved position in the work. It is filled from the resume store, may be edited in
            // the resume dialog, and is used to skip work already done.
            int resumeShorelineIndex = 0;
            int resumePointIndex = 0;
            byte resumeTileScale = 0;

            // True only on the path that jumps to StartMethod from the resume prompt. It is set
            // false after the first partial pass, so every later shoreline and scale runs in full.
            bool resume = false;

            try
            {
                // The resume store is prepared and activated before any reads, and it is closed at
                // the very end of FinishMethod.
                this.Resume.SetDocumentFolder();
                this.Resume.Activate();

                // The empty catch leaves the list empty when no saved list can be read, which
                // skips the resume offer and goes straight to a fresh start.
                try
                {
                    lsCsvFilenames = this.Resume.GetCsvFileList();
                }
                catch
                {
                }

                nCsvFiles = lsCsvFilenames.Count;

                // A resume is offered only when a saved csv list exists. Each saved value that
                // cannot be read falls back to an empty string or zero, so one bad entry does not
                // block the others.
                if (nCsvFiles > 0)
                {
                    try
                    {
                        resumeFile = this.Resume.GetCsvFile();
                    }
                    catch
                    {
                        resumeFile = "";
                    }

                    try
                    {
                        resumeShorelineIndex = this.Resume.GetShorelineIndex();
                    }
                    catch
                    {
                        resumeShorelineIndex = 0;
                    }

                    try
                    {
                        resumePointIndex = this.Resume.GetPointIndex();
                    }
                    catch
                    {
                        resumePointIndex = 0;
                    }

                    try
                    {
                        resumeTileScale = this.Resume.GetTileScale();
                    }
                    catch
                    {
                        resumeTileScale = 0;
                    }

                    int nShorelines = 0, nPoints = 0;

                    // Loads the saved file only to count its shorelines and its points for the
                    // dialog. If the load fails, or the saved shoreline index is out of range,
                    // every count and the position reset to zero, but the dialog still opens.
                    try
                    {
                        ClassShorelineTrace.Load(this, resumeFile);
                        this.GetShorelineLength();

                        nPoints = ClassShorelineTrace.Shorelines[resumeShorelineIndex].Points.Count;
                        nShorelines = ClassShorelineTrace.Shorelines.Count;
                    }
                    catch (Exception exc0)
                    {
                        MB.OK(this, exc0.Message + "\r\n'" + resumeFile + "'", "Cannot resume from the prior csv-file");

                        resumeShorelineIndex = 0;
                        resumePointIndex = 0;
                        resumeTileScale = 0;
                        nShorelines = 0;
                        nPoints = 0;
                    }

                    // A saved scale above maxZ is handled as a finished shoreline. For example,
                    // with maxZ 18 and a saved scale of 19, the shoreline index goes up by one,
                    // the scale becomes 18 and the point index becomes 0.
                    if (resumeTileScale > maxZ)
                    {
                        // try the next shoreline
                        resumeShorelineIndex++;
                        resumeTileScale = maxZ;
                        resumePointIndex = 0;
                    }

                    // The dialog shows the saved position, the file list and the step counts; it
                    // may change them, and they are read back after it closes.
                    Windows.WndResumeDownloadingShorelineTiles Win = new Windows.WndResumeDownloadingShorelineTiles
                    {
                        Owner = this,

                        SessionFiles = lsCsvFilenames,

                        SelectedFile = resumeFile,
                        ShorelineIndex = resumeShorelineIndex,
                        MaxShorelines = nShorelines,
                        PointIndex = resumePointIndex,
                        TileScale = resumeTileScale,
                        MaxPoints = nPoints,
                        StepsX = rx,
                        StepsY = ry,
                        MinZ = minZ,
                        MaxZ = maxZ
                    };

                    // A false result ends at FinishMethod, which skips the totals but still
                    // restores the UI.
                    bool? YResume = Win.ShowDialog();

                    if (YResume.Value == false)
                    {
                        goto FinishMethod;
                    }

                    // The values from the dialog replace the saved and computed ones, including
                    // the step counts rx and ry used by every DownloadTiles call.
                    resumeFile = Win.SelectedFile;
                    resumeShorelineIndex = Win.ShorelineIndex;
                    resumePointIndex = Win.PointIndex;
                    resumeTileScale = Win.TileScale;
                    rx = Win.StepsX;
                    ry = Win.StepsY;

                    string dFileName = "";

                    // The name shown in the prompt falls back to the first listed file when no
                    // current file was saved.
                    if (string.IsNullOrWhiteSpace(resumeFile))
                    {
                        dFileName = System.IO.Path.GetFileNameWithoutExtension(lsCsvFilenames[0]);
                    }
                    else
                    {
                        dFileName = System.IO.Path.GetFileNameWithoutExtension(resumeFile);
                    }

                    // s serves two uses: it is shown in the prompt, and on Yes it is also written
                    // to the download record.
                    s =
                    $"Resume download of missing shoreline tiles.\r\n" +
                    $"File: '{dFileName}'\r\n" +
                    $"Shoreline index = {resumeShorelineIndex} of {nShorelines} shorelines,\r\n" +
                    $"Point-index = {resumePointIndex:N0} of {nPoints} points.\r\n" +
                    $"Tile-scale = {resumeTileScale}, range {minZ} to {maxZ} Z.\r\n" +
                    $"Tiles = {rx}x and {ry}y steps,\r\n\r\n";

                    MessageBoxResult YN = MB.YesNoCancel(this,
                        s + "Select:\r\n\r\n" +
                        " - Yes: Resume the prior missing tile downloads.\r\n\r\n" +
                        " - No: Restart the missing tile downloads.\r\n\r\n" +
                        " - Cancel: Exit the tile download method.",
                        "Verify: Resume the download of missing shoreline tiles");

                    // Cancel leaves without touching the saved resume data.
                    if (YN == MessageBoxResult.Cancel)
                    {
                        goto FinishMethod;
                    }

                    // Yes keeps lsCsvFilenames as the saved list and jumps past the file picker.
                    // No deletes the saved data and falls through to a fresh start.
                    if (YN == MessageBoxResult.Yes)
                    {
                        this.WndWebView.RecordDownload(s);
                        resume = true;
                        goto StartMethod;
                    }
                    else
                    {
                        this.Resume.DeleteResumeData();
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure in the resume branch is logged, and the method carries on with a
                // fresh start.
                this.Log.Write(true, "@E01.358", exc.Message);
            }

            // Only a fresh start checks that the cache folder exists; the resume path jumps past
            // this check.
            string cacheFolder = ClassData.GetTileCacheFolder();

            if (Directory.Exists(cacheFolder) == false)
            {
                MB.OK(this, $"Folder: '{cacheFolder}'", "Could not find the tile-cache folder");
                goto EndMethod;
            }

            // A Windows Forms dialog that allows several csv-files to be picked, starting in the
            // sessions folder.
            System.Windows.Forms.OpenFileDialog Dlg = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Search for and select one or more csv-files (*.csv) . . .",
                Filter = "Shorelines (*.csv)|*.csv|All Files(*.*)|*.*",
                InitialDirectory = ClassData.GetSessionsFolder(),

                Multiselect = true,
                DefaultExt = "csv",
            };

            if (Dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                goto EndMethod;
            }

            string sFolders = "";

            // The old checkpoints are cleared before the new file list is saved, so a later resume
            // cannot mix the two runs.
            try
            {
                this.Resume.DeleteResumeData();
            }
            catch (Exception exc)
            {
                this.Log.Write(true, "@E01.359", "DeleteResumeData: " + exc.Message);
            }

            // The saved or empty list is replaced with the picked files, kept in the order the
            // dialog returns them.
            lsCsvFilenames.Clear();

            foreach (string fileName in Dlg.FileNames)
            {
                sFolders += $"file={fileName}\r\n";
                lsCsvFilenames.Add(fileName);
            }

            nCsvFiles = lsCsvFilenames.Count;

            // The list is saved here and saved again after StartMethod on a fresh run, so it is
            // stored even before the confirmation.
            try
            {
                this.Resume.SaveCsvFileList(lsCsvFilenames);
            }
            catch (Exception exc)
            {
                this.Log.Write(true, "@E01.360", "DeleteResumeData: " + exc.Message);
            }

            // Plural suffix: 1 gives an empty suffix, and any other count gives "s".
            string SS = nCsvFiles == 1 ? "" : "s";

            s =
                $"For tile-scales {minZ} to {maxZ}," +
                $"the program will try to download the {rx}x and {ry}y missing tiles " +
                $"around the points of the {nCsvFiles:N0} selected shoreline{SS}.\r\n\r\n" +
                "For a large number of shorelines, the program will require several days to complete. " +
                "If interrupted, the program can resume downloading from the saved resume points." +
                "\r\n\r\nDo you want to download the tiles now?";

            // Answering No ends at FinishMethod, which reports 0 of the selected files reviewed.
            if (!MB.Yes(this, s, "Verify: Download missing shoreline tiles"))
            {
                goto FinishMethod;
            }

        // The fresh path and the resumed path both enter the download loops here.
        StartMethod:

            this.ShouldTerminate = false;
            // The whole window is disabled for the run and enabled again in FinishMethod;
            // ShouldTerminate is checked after each DownloadTiles call.
            this.IsEnabled = false;
            // The tile indexes, the tile rectangles and the center mark are forced on for the run;
            // FinishMethod restores the values saved at the top.
            this.menuTileShowIndexes.IsChecked = true;
            this.menuTileShowRectangles.IsChecked = true;
            this.viewDiagonalCenterMark.IsChecked = true;

            try
            {
                // The open session is closed and the side windows are hidden before each csv-file
                // is loaded into the shared ClassShorelineTrace.
                ClassSession.Close();
                this.WndClassifier.Hide();
                this.WndSchedules.Hide();
                this.WndTrainer.Hide();
                this.WndModels.Hide();

                this.SetTitle();

                long totalShorelinePoints = 0;

                this.WndWebView.ClearDownloadCounts();
                this.WndWebView.ShouldTerminate = false;

                // This flag stays set for the whole run and is cleared in FinishMethod.
                ClassData.IsDownloadingShorelineMissingTiles = true;

                try
                {
                    // Only a fresh run saves the list again; a resumed run keeps the saved list
                    // unchanged.
                    if (resume == false)
                    {
                        this.Resume.SaveCsvFileList(lsCsvFilenames);
                    }
                }
                catch (Exception exc)
                {
                    this.Log.Write(true, "@E01.361", exc.Message);
                }

                // iCsvFile counts every file reached, including files skipped before the resume
                // file and files that are missing. The final message reports that count.
                foreach (string csvFile in lsCsvFilenames)
                {
                    iCsvFile++;

                    // While resuming, files are skipped until the saved file comes up, and resume
                    // stays true until that file is reached. An empty saved file name means the
                    // run starts from the first file at shoreline 0.
                    if (resume)
                    {
                        if (string.IsNullOrWhiteSpace(resumeFile))
                        {
                            resumeShorelineIndex = 0;
                        }
                        else if (csvFile != resumeFile)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // On a fresh run, each file starts at shoreline 0, and its path is saved
                        // as the current file for a later resume.
                        resumeShorelineIndex = 0;

                        try
                        {
                            this.Resume.SaveCsvFile(csvFile);
                        }
                        catch (Exception exc)
                        {
                            this.Log.Write(true, "@E01.362", exc.Message);
                        }
                    }

                    string fileName = System.IO.Path.GetFileNameWithoutExtension(csvFile);

                    s = $"Get missing tiles from session {iCsvFile:N0} of {nCsvFiles:N0}: {fileName}";
                    this.WndWebView.RecordDownload(s);
                    SetStatus(s);

                    try
                    {
                        // A missing file is recorded and skipped; the loop goes on with the next
                        // file.
                        if (File.Exists(csvFile) == false)
                        {
                            this.WndWebView.RecordDownload("Could not find the file.");
                            continue;
                        }

                        // The undefined session data is cleared first, then Load and
                        // GetShorelineLength run in the same order used for the resume preview
                        // above.
                        ClassShorelineTracerData.ClearUndefinedSessionData();

                        ClassShorelineTrace.Load(this, csvFile);
                        this.GetShorelineLength();

                        int nShorelines = ClassShorelineTrace.Shorelines.Count;
                        // totalShorelines adds up across files for the file and overall summaries.
                        totalShorelines += nShorelines;

                        this.WndWebView.ClearDownloadCounts();

                        for (int iShoreline = 0; iShoreline < nShorelines; iShoreline++)
                        {
                            // While resuming, shorelines below the saved index are skipped. On a
                            // fresh run, each shoreline index is saved as a checkpoint.
                            if (resume)
                            {
                                if (iShoreline < resumeShorelineIndex)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                resumeTileScale = 0;

                                try
                                {
                                    this.Resume.SaveShorelineIndex(iShoreline);
                                }
                                catch (Exception exc)
                                {
                                    this.Log.Write(true, "@E01.363", exc.Message);
                                }
                            }

                            ClassShoreline shoreline = ClassShorelineTrace.Shorelines[iShoreline];

                            //
                            // add one reference point if shoreline has no points
                            //

                            if (shoreline.Points.Count == 0)
                            {
                                // A shoreline with no points gets one point from StartPoint. It is
                                // skipped when there is no start point, or when the latitude is
                                // outside -90 to 90 or the longitude is outside -180 to 180 -
                                // 1E-6.
                                if (ClassShorelineTracerData.StartPoint == null)
                                {
                                    continue;
                                }

                                double lat = ClassShorelineTracerData.StartPoint.Lat;
                                double lon = ClassShorelineTracerData.StartPoint.Lon;

                                if (double.IsNaN(lat))
                                {
                                    continue;
                                }

                                if (lat < -90 || lat > 90 || double.IsNaN(lon) || lon < -180 || lon > (180 - 1E-6))
                                {
                                    continue;
                                }

                                // The point is written in the same "lat,lon" text form that is
                                // split below. The shoreline is marked modified and saved, so the
                                // csv-file keeps the added point.
                                shoreline.Points.Add($"{lat:F6},{lon:F6}");

                                ClassShorelineTrace.IsModified = true;

                                this.SaveShorelines();
                            }

                            s = $"Shoreline {iShoreline + 1} of {nShorelines}, points {shoreline.Points.Count:N0}, kilometers {shoreline.Kilometers:F3}";
                            this.WndWebView.RecordDownload(s);
                            SetStatus(s);

                            totalShorelinePoints += shoreline.Points.Count;

                            // The previous tile is reset once per shoreline, not once per scale.
                            // The last tile of one scale is therefore compared with the first tile
                            // of the next scale.
                            int prevTilePosX = -1;
                            int prevTilePosY = -1;

                            int nPoints = shoreline.Points.Count;

                            // Scales run from minZ to maxZ inclusive. While resuming, scales below
                            // the saved scale are skipped; on a fresh run, each scale is saved as
                            // a checkpoint.
                            for (byte tileScale = minZ; tileScale <= maxZ; tileScale++)
                            {
                                if (resume)
                                {
                                    if (tileScale < resumeTileScale)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        this.Resume.SaveTileScale(tileScale);
                                    }
                                    catch (Exception exc)
                                    {
                                        this.Log.Write(true, "@E01.364", exc.Message);
                                    }
                                }

                                // The counts and the maximum-not-found flag are reset for each
                                // scale; when that flag is set during downloads, the rest of this
                                // scale is cut short.
                                this.WndWebView.ClearDownloadCounts();
                                ClassData.NotifyMaximumTilesNotFound = false;

                                await ClassGlobal.Delay("@D01.365", 30);

                                int iPoint = 0;

                                if (resume)
                                {
                                    // Only the first pass after a resume starts at the saved
                                    // point. A saved point index at or past the point count skips
                                    // that scale, and then the loop goes on to the next scale.
                                    resume = false;         // resume from iShoreline on next foreach-shoreline pass

                                    iPoint = resumePointIndex;

                                    if (iPoint >= nPoints)
                                    {
                                        continue;
                                    }
                                }

                                // The progress bar runs from 0 to the point count of this
                                // shoreline.
                                this.pbStatus.Value = 0;
                                this.pbStatus.Maximum = nPoints;

                                while (iPoint < nPoints)
                                {
                                    this.pbStatus.Value = iPoint;

                                    // A checkpoint is saved at points 0, 500, 1000 and so on, so a
                                    // resume repeats at most 499 points that were already done.
                                    if ((iPoint % 500) == 0)
                                    {
                                        try
                                        {
                                            this.Resume.SavePointIndex(iPoint);
                                        }
                                        catch (Exception exc)
                                        {
                                            this.Log.Write(true, "@E01.366", exc.Message);
                                        }
                                    }

                                    string gLatLon = shoreline.Points[iPoint];

                                    // Points whose text holds HIDE in any case are skipped
                                    // completely, with no status update.
                                    if (gLatLon.ToUpper().Contains("HIDE") == false)
                                    {
                                        // Only an entry with exactly two parts is parsed; an entry
                                        // with any other count is passed over without a log.
                                        string[] ls = gLatLon.Split(',', StringSplitOptions.TrimEntries);

                                        if (ls.Length == 2)
                                        {
                                            // The latitude must lie in -90 to 90 and the longitude
                                            // in -180 up to, but not including, 180.
                                            if (ClassGlobal.GetLatLon(ls[0], ls[1], out double lat, out double lon) && (lat >= -90 && lat <= 90) && (lon >= -180 && lon < 180))
                                            {
                                                // The tile coordinates are truncated to integers.
                                                // Consecutive points in the same tile cause only one
                                                // redraw and one download. For example, ten points
                                                // that all fall in tile (512,340) at a given scale
                                                // trigger a single DownloadTiles call.
                                                ClassTilePosition gTP = ClassTiles.WorldToTilePos(lat, lon, tileScale);

                                                int tilePosX = (int)gTP.X;
                                                int tilePosY = (int)gTP.Y;

                                                if (tilePosX == prevTilePosX && tilePosY == prevTilePosY)
                                                {
                                                    // This branch moves iPoint forward itself before
                                                    // continue, because continue skips the increment at
                                                    // the bottom of the loop.
                                                    iPoint++;
                                                    continue;
                                                }
                                                else if (this.DefaultSettings.DrawShorelineTileCentered)
                                                {
                                                    // In tile-centered mode the plot is centered on the
                                                    // middle of the tile, at (x+0.5, y+0.5), and the
                                                    // tile is computed again from that center so that
                                                    // the previous-tile check tracks it.
                                                    ClassCoordinate center = ClassTiles.TileToWorldPos(tilePosX + 0.5, tilePosY + 0.5, tileScale);

                                                    // get  the new tile for the tile center
                                                    ClassTilePosition gTP_ = ClassTiles.WorldToTilePos(center.lat, center.lon, tileScale);

                                                    SetPlotCenter(center.lat, center.lon);

                                                    tilePosX = (int)gTP_.X;
                                                    tilePosY = (int)gTP_.Y;
                                                }
                                                else
                                                {
                                                    SetPlotCenter(lat, lon);
                                                }

                                                prevTilePosX = tilePosX;
                                                prevTilePosY = tilePosY;

                                                // The plot scale changes only when it differs from
                                                // the current scale. The plot is then redrawn, and
                                                // DownloadTiles is awaited around the point's own
                                                // lat and lon, with rx and ry steps.
                                                if (tileScale != this.MP.Scale)
                                                {
                                                    await this.SetPlotScale(tileScale);
                                                }

                                                await this.RedrawAllAsync();

                                                await this.DownloadTiles(lat, lon, rx, ry);
                                                // A stop request jumps to EndMethod and skips all
                                                // remaining work. The maximum-not-found flag ends
                                                // only this scale's point loop.
                                                if (this.ShouldTerminate)
                                                {
                                                    goto EndMethod;
                                                }
                                                if (ClassData.NotifyMaximumTilesNotFound)
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                this.Log.Write("@E01.367 Invalid (lat,lon) from '" + gLatLon + "'");
                                            }
                                        }

                                        // The percentage uses integer division: point 250 of 1000
                                        // shows 25%.
                                        SetStatus($"Session {iCsvFile:N0} to {nCsvFiles:N0}, shoreline {iShoreline + 1:N0} to {nShorelines:N0}, Z {tileScale} to {maxZ} at {100 * iPoint / nPoints}%, file: {fileName}");
                                        SetActivityNotification("Checking the shoreline for missing tiles . . . please wait", ActivityType.ShortDuration);
                                    }

                                    iPoint++;
                                }

                                // The counts for the scale just finished are recorded under its
                                // tile scale.
                                this.WndWebView.RecordDownloadCounts(tileScale);

                                resume = false;
                            }

                            resume = false;
                        }

                        // The summary for each file reports that no missing tiles were found when
                        // no tile requests were counted.
                        if (this.WndWebView.CurrentTileRequests == 0)
                        {
                            s = $"Session {iCsvFile:N0} to {nCsvFiles:N0}: {fileName}, shorelines {nShorelines:N0}/{totalShorelines:N0}\r\nCould not find any missing tiles.";
                            this.WndWebView.RecordDownload(s);
                            SetStatus(s);
                        }
                        else
                        {
                            s =
                            $"Session {iCsvFile:N0} to {nCsvFiles:N0}: {fileName}, shorelines {nShorelines:N0}/{totalShorelines:N0}\r\n" +
                            $"requests {this.WndWebView.CurrentTileRequests:N0}/{this.WndWebView.TotalTileRequests:N0}, " +
                            $"downloads {this.WndWebView.CurrentTileDownloads:N0}/{this.WndWebView.TotalTileDownloads:N0}, " +
                            $"not found {this.WndWebView.CurrentTilesNotFound:N0}/{this.WndWebView.TotalTilesNotFound:N0}, " +
                            $"bads {this.WndWebView.CurrentTileBads:N0}/{this.WndWebView.TotalTileBads:N0}, " +
                            $"errors {this.WndWebView.CurrentTileErrors:N0}/{this.WndWebView.TotalTileErrors:N0}";

                            this.WndWebView.RecordDownload(s);
                            SetStatus(s);
                        }

                        // resume is cleared even for a file with no shorelines, so later files are
                        // not skipped.
                        resume = false;
                    }
                    catch (Exception exc)
                    {
                        // An error in one file is logged, and the loop goes on with the next file.
                        this.Log.Write(true, "@E01.368", exc.Message + " '" + csvFile + "'");
                    }
                }

                // After all files, a summary of the session is written when any requests were
                // counted.
                if (this.WndWebView.CurrentTileRequests > 0)
                {
                    s =
                    $"Session tiles: total shorelines {totalShorelines:N0}\r\n" +
                    $"requests {this.WndWebView.CurrentTileRequests:N0}/{this.WndWebView.TotalTileRequests:N0}, " +
                    $"downloads {this.WndWebView.CurrentTileDownloads:N0}/{this.WndWebView.TotalTileDownloads:N0}, " +
                    $"not found {this.WndWebView.CurrentTilesNotFound:N0}/{this.WndWebView.TotalTilesNotFound:N0}, " +
                    $"bads {this.WndWebView.CurrentTileBads:N0}/{this.WndWebView.TotalTileBads:N0}, " +
                    $"errors {this.WndWebView.CurrentTileErrors:N0}/{this.WndWebView.TotalTileErrors:N0}";

                    this.WndWebView.RecordDownload(s);
                    SetStatus(s);
                }
            }
            catch (Exception exc)
            {
                this.Log.Write(true, "@E01.369", "Tiles_DownloadShorelineMissingTiles: " + exc.Message);
            }

        // Reached after the loops, after a stop request, after a missing cache folder, or after a
        // cancelled file picker; the totals are written only when any tile was requested.
        EndMethod:

            if (this.WndWebView.TotalTileRequests > 0)
            {
                s =
                    $"Total tiles of {totalShorelines:N0} shorelines:\r\n" +
                    $"requests {this.WndWebView.TotalTileRequests:N0}, " +
                    $"downloads {this.WndWebView.TotalTileDownloads:N0}, " +
                    $"not found {this.WndWebView.TotalTilesNotFound:N0}, " +
                    $"bads {this.WndWebView.TotalTileBads:N0}, " +
                    $"errors {this.WndWebView.TotalTileErrors:N0}";

                this.WndWebView.RecordDownload(s);
                SetStatus(s);
            }

        // Every path ends here, including the cancel paths that skip EndMethod.
        FinishMethod:

            MB.OK(this, $"Reviewed {iCsvFile} of {nCsvFiles} selected session csv-files.", "Finished: Download missing shoreline tiles");

            this.viewDiagonalCenterMark.IsChecked = showCross;
            this.menuTileShowRectangles.IsChecked = showRectangles;
            this.menuTileShowIndexes.IsChecked = showIndexes;

            // The counts are cleared only after the totals above have been written.
            this.WndWebView.ClearDownloadCounts();
            ClassData.IsDownloadingShorelineMissingTiles = false;

            SetActivityNotification("", ActivityType.ShortDuration);
            this.ShouldTerminate = false;
            DownloadCountClose();
            SetStatus("ready");
            this.pbStatus.Value = 0;
            this.IsEnabled = true;
            this.Resume.Close();
        }

        /// <summary>
        /// Closes the download popup without starting a run.
        /// </summary>
        private void Tiles_DownloadShorelineMissingTilesClose(object c, RoutedEventArgs _1)
        {
            this.popupDownloadShorelineMissingTiles.IsOpen = false;
        }

        #endregion

        #region Download counts

        /// <summary>
        /// Shows the grid of download counts when it is hidden, and hides it when it is shown.
        /// </summary>
        private void Tiles_ShowTileDownloadCounts(object c, RoutedEventArgs _1)
        {
            this.menuTiles.IsSubmenuOpen = false;

            if (this.gridDownloadCounts.IsVisible)
            {
                this.gridDownloadCounts.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.gridDownloadCounts.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region View or we all waiting for Godot

        /// <summary>
        /// Runs when the bad tiles menu opens. The display and delete items are enabled only when
        /// the BadTiles list has entries, and display is unchecked when that list is empty.
        /// </summary>
        private void Tiles_BadTilesOpened(object c, RoutedEventArgs _1)
        {
            int N = this.BadTiles.Count();

            this.menuDisplayBadTileLocations.IsEnabled = N > 0;
            this.menuDeleteBadTiles.IsEnabled = N > 0;

            if (N == 0)
            {
                this.menuDisplayBadTileLocations.IsChecked = false;
            }
        }

        #endregion

        #region Find bad tiles

        /// <summary>
        /// Checks that the document and cache folders exist, and offers to keep any existing lists.
        /// It then empties and recreates all three lists and awaits ScanTileCache. FindingBadTiles
        /// and ShouldTerminate are cleared afterwards, even when the scan throws.
        /// </summary>
        private async void Tiles_FindAllBadTiles(object c, RoutedEventArgs _1)
        {
            string s = "";
            string documentsFolder = ClassGlobal.GetDocumentFolder();

            if (Directory.Exists(documentsFolder) == false)
            {
                MB.OK(this, $"Could not find the 'Shoreline Tracer' document folder: '" + documentsFolder + "'", "Could not find the bad tiles");
                return;
            }

            string tileCacheFolder = ClassData.GetTileCacheFolder();

            if (string.IsNullOrWhiteSpace(tileCacheFolder))
            {
                MB.OK(this, $"The 'Tile-Cache' folder is undefined.", "Could not find the bad tiles");
                return;
            }

            if (Directory.Exists(tileCacheFolder) == false)
            {
                MB.OK(this, $"Could not find the 'Tile-Cache' folder: '" + tileCacheFolder + "'", "Could not find the bad tiles");
                return;
            }

            // Builds the names of the lists that have entries; transparent and unknown entries
            // give "'transparent' 'unknown'".
            if (BadTransparentTiles.Count() > 0)
            {
                s = "'transparent'";
            }

            if (BadSolidColorTiles.Count() > 0)
            {
                if (s == "")
                {
                    s = "'solid color'";
                }
                else
                {
                    s = s + " 'solid color'";
                }
            }

            if (BadTiles.Count() > 0)
            {
                if (s == "")
                {
                    s = "'unknown'";
                }
                else
                {
                    s = s + " 'unknown'";
                }
            }

            if (s != "")
            {
                // Yes keeps the existing lists and leaves; No goes on to a new scan.
                if (MB.Yes(this, "The prior scan found " + s + " bad tile list files.\r\n\r\nSelect:\r\n\r\n Yes: Exit to display, delete, or replace.\r\n\r\n No: Create new listings of bad tiles.", "Verify: Replace the existing listings of bad tiles"))
                {
                    return;
                }
            }

            s =
                $"In the tile-cache folder:\r\n\r\n'{tileCacheFolder}'\r\n\r\n" +
                "The program will examine each '..\\Z\\X\\Y.png' image. If an image is transparent, of a solid color, or cannot be accessed, the program will add the tile index to the related bad tile list-file." +
                "\r\n\r\nYou can use the bad list\r\n" +
                " - to review each tile location,\r\n" +
                " - to delete the useless tile files, and\r\n" +
                " - to try to download replacement tiles.\r\n\r\nDo you want to scan the 'Tile-Cache' now?";

            if (MB.Yes(this, s, "Scan the 'Tile-Cache' for bad tiles.") == false)
            {
                return;
            }

            this.FindingBadTiles = true;
            this.ShouldTerminate = false;
            string title = "Finding all bad tiles . . . please wait";

            // Each list is cleared before it is created, so a new scan starts from empty lists.
            this.BadTransparentTiles.Clear();
            this.BadSolidColorTiles.Clear();
            this.BadTiles.Clear();

            this.BadTransparentTiles.Create();
            this.BadSolidColorTiles.Create();
            this.BadTiles.Create();

            SetActivityNotification(title, ActivityType.ShortDuration);
            SetStatus(title);

            try
            {
                await ScanTileCache();
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E01.370", "Tiles_FindAllBadTiles (transparent): " + exc.Message);
            }

            this.FindingBadTiles = false;
            this.ShouldTerminate = false;
            SetStatus("ready");
        }

        /// <summary>
        /// The same menu item both starts and stops the work, with its header text as the state. A
        /// click while a run is active resets the header and sets ShouldTerminate. The running call
        /// checks that flag after each ReplaceBadTiles call and stops before the next list.
        /// </summary>
        private async void Tiles_DownloadReplacementTiles(object c, RoutedEventArgs _1)
        {
            if ((string)this.menuDownloadReplacementTiles.Header == "Stop replacing bad tiles")
            {
                this.menuDownloadReplacementTiles.Header = "Download replacement tiles...";
                this.ShouldTerminate = true;
                return;
            }

            this.menuDownloadReplacementTiles.Header = "Stop replacing bad tiles";

            // Two view options are saved, forced on for the run, and restored at the end.
            bool
                showRectangles = this.menuTileShowRectangles.IsChecked,
                showIndexes = this.menuTileShowIndexes.IsChecked;

            this.menuTileShowRectangles.IsChecked = true;
            this.menuTileShowIndexes.IsChecked = true;

            this.ShouldTerminate = false;
            this.WndWebView.ShouldTerminate = false;

            await this.RedrawAllAsync();

            // Set again before each of the three lists.
            this.ShouldVerifyReplacedBadTiles = true;

            string s;
            int n;

            // A list is processed only when its list file exists. It is opened, with open errors
            // ignored, replaced after confirmation, and then saved. A stop request jumps to the
            // end before that list is saved.
            if (File.Exists(this.BadTransparentTiles.ListFile))
            {
                try
                {
                    this.BadTransparentTiles.Open();
                }
                catch
                {
                }

                if (this.BadTransparentTiles.Count() > 0)
                {
                    if (MB.Yes(this, "For each file in the 'Transparent' tile list,\r\n\r\n - the program will display the tile location,\r\n - will delete the existing tile png-file,\r\n - will download the replacement tile, and \r\n - will display the new tile image.\r\n\r\nDo you want to replace the tiles now?", "Verify: Download / replace 'transparent' tiles"))
                    {
                        await this.ReplaceBadTiles(this.BadTransparentTiles.List, "transparent");
                    }
                }

                if (this.ShouldTerminate)
                {
                    goto EndMethodNow;
                }

                try
                {
                    this.BadTransparentTiles.Save();
                }
                catch (Exception exc)
                {
                    this.Log.Write(true, "@E01.371", exc.Message);
                }
            }

            this.ShouldVerifyReplacedBadTiles = true;

            if (File.Exists(this.BadSolidColorTiles.ListFile))
            {
                try
                {
                    this.BadSolidColorTiles.Open();
                }
                catch
                {
                }

                if (this.BadSolidColorTiles.Count() > 0)
                {
                    if (MB.Yes(this, "For each file in the 'Solid color' tile list,\r\n\r\n - the program will display the tile location,\r\n - will delete the existing tile png-file,\r\n - will download the replacement tile, and \r\n - will display the new tile image.\r\n\r\nDo you want to replace the tiles now?", "Verify: Download / replace 'solid color' tiles"))
                    {
                        await this.ReplaceBadTiles(this.BadSolidColorTiles.List, "solid color");
                    }
                }

                if (this.ShouldTerminate)
                {
                    goto EndMethodNow;
                }

                try
                {
                    this.BadSolidColorTiles.Save();
                }
                catch (Exception exc)
                {
                    this.Log.Write(true, "@E01.372", exc.Message);
                }
            }

            this.ShouldVerifyReplacedBadTiles = true;

            if (File.Exists(this.BadTiles.ListFile))
            {
                try
                {
                    this.BadTiles.Open();
                }
                catch
                {
                }

                if (this.BadTiles.Count() > 0)
                {
                    if (MB.Yes(this, "For each file in the 'Bad' tile list,\r\n\r\n - the program will display the tile location,\r\n - will delete the existing tile png-file,\r\n - will download the replacement tile, and \r\n - will display the new tile image.\r\n\r\nBad tiles are invalid, corrupted, and unusable.\r\n\r\nDo you want to replace the tiles now?", "Verify: Download / replace 'solid color' tiles"))
                    {
                        await this.ReplaceBadTiles(this.BadTiles.List, "bad");
                    }
                }

                if (this.ShouldTerminate)
                {
                    goto EndMethodNow;
                }

                try
                {
                    this.BadTiles.Save();
                }
                catch (Exception exc)
                {
                    this.Log.Write(true, "@E01.373", exc.Message);
                }
            }

        EndMethodNow:

            n = this.BadTiles.Count() + this.BadSolidColorTiles.Count() + this.BadTransparentTiles.Count();

            if (n > 0)
            {
                s = "Tiles remaining to download and replace = " + n.ToString() + ".";
            }
            else
            {
                s = "There are no bad tiles remaining to replace.";
            }

            MB.OK(this, s, "Replace bad tiles method has ended");

            // Resetting the header lets the next click start a new run instead of stopping one.
            this.menuDownloadReplacementTiles.Header = "Download replacement tiles...";

            this.menuTileShowRectangles.IsChecked = showRectangles;
            this.menuTileShowIndexes.IsChecked = showIndexes;

            this.ShouldTerminate = false;
        }

        /// <summary>
        /// Toggles the check. When checked, the solid color tile locations are drawn, with drawing
        /// errors ignored; when unchecked, the overload with no list redraws without them.
        /// </summary>
        private void Tiles_DisplaySolidColorTileLocations(object c, RoutedEventArgs _1)
        {
            this.menuDisplaySolidColorTileLocations.IsChecked = !this.menuDisplaySolidColorTileLocations.IsChecked;

            if (this.menuDisplaySolidColorTileLocations.IsChecked)
            {
                try
                {
                    DrawScaledTileLocations(this.BadSolidColorTiles.List);
                }
                catch
                {
                }
            }
            else
            {
                DrawScaledTileLocations();
            }
        }

        /// <summary>
        /// Same toggle as for solid color tiles, using the transparent tile list.
        /// </summary>
        private void Tiles_DisplayTranparentTileLocations(object c, RoutedEventArgs _1)
        {
            this.menuDisplayTransparentTileLocations.IsChecked = !this.menuDisplayTransparentTileLocations.IsChecked;

            if (this.menuDisplayTransparentTileLocations.IsChecked)
            {
                try
                {
                    DrawScaledTileLocations(this.BadTransparentTiles.List);
                }
                catch
                {
                }
            }
            else
            {
                DrawScaledTileLocations();
            }
        }

        /// <summary>
        /// Deletes the png file of each transparent tile in the cache folder and removes its entry.
        /// It then unchecks the display of those locations, redraws, and reports how many were
        /// deleted.
        /// </summary>
        private async void Tiles_DeleteTransparentTiles(object c, RoutedEventArgs _1)
        {
            int okCount = 0;

            int nTiles = this.BadTransparentTiles.Count();

            string SS = nTiles == 1 ? "" : "s";

            if (MB.Yes(this, $"Do you want to delete the {nTiles} image{SS} now?", "Verify: Delete all transparent image tiles") == false)
            {
                return;
            }

            string cachePath = ClassData.GetTileCacheFolder();

            bool gaveUp = false;

            // Always takes the first entry; a successful delete removes it, which moves the loop
            // on. File.Delete does not throw for a file that is already gone, so such entries are
            // removed and counted.
            while (this.BadTransparentTiles.Count() > 0 && gaveUp == false)
            {
                string t = this.BadTransparentTiles.List[0];
                // The list entry is a path under the cache folder without the .png extension.
                string fileName = cachePath + @"\" + t + ".png";

                int nRetries = 0;

                while (true)
                {
                    try
                    {
                        File.Delete(fileName);
                        this.BadTransparentTiles.Remove(t);

                        okCount++;
                    }
                    catch (Exception exc)
                    {
                        // Each entry gets five attempts: failures 1 to 4 retry, and the fifth
                        // failure logs and stops the whole loop, leaving the rest of the list
                        // untouched.
                        if (++nRetries < 5)
                        {
                            continue;
                        }

                        this.Log.Write(true, "@E01.374", "Could not delete a transparent tile: " + exc.Message);
                        gaveUp = true;
                    }
                    break;
                }
            }

            this.menuDisplayTransparentTileLocations.IsChecked = false;

            await this.RedrawAllAsync();

            SS = (okCount == 1 ? "" : "s");
            MB.OK(this, $"Deleted {okCount} transparent image tile{SS}.", "Delete the transparent image tiles");
        }

        #endregion
    }
}
