/*
 * Builds augmented training images by moving and rotating the map view and cropping the scan
 * rectangle to PNG files. The rotation methods center the plot on a latitude and longitude and
 * place iScanR with SetScanR. For each angle offset they set rotateTransform, await RedrawAllAsync
 * and save the RenderScannedImage output, keeping any file that already exists.
 * CreateJitteredImages walks unjittered training images and saves copies with the scan rectangle
 * shifted by dx,dy. It can then hand each new file to CreateRotatedImages. All of them share the
 * window's rotateTransform, iScanR, centerX and centerY, and they poll ShouldTerminate or
 * ClassData.IsAugmenting to stop.
 */
using Microsoft.ML.Vision;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Shoreline_Tracer
{

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rotates one existing training image into a set of new ones. The A angle and (lat,lon) in
        /// the file name center and orient the view, and any J(dx,dy) moves the scan rectangle off
        /// the center. Each value in angles is then added to the A angle. Returns (rotated,
        /// skipped, newFiles): rotated and skipped are each 0 or 1 for the single file, and
        /// newFiles counts PNGs actually written, at most angles.Count.
        /// </summary>
        public async Task<Tuple<int, int, int>> CreateRotatedImages(string file, List<double> angles)
        {
            // The window stays disabled until small_loop, which every exit path reaches, since all
            // exceptions inside are caught.
            IsEnabled = false;
            int skipped = 0;
            int rotated = 0;

            int newFiles = 0;

            // A pending termination counts the file as skipped without touching the view; a
            // missing file counts as neither rotated nor skipped.
            if (ShouldTerminate)
                skipped++;
            else if (File.Exists(file))
            {
                try
                {
                    // EnableUpdateTimer(true) at small_loop runs on every path, including the
                    // early exits that never reach this call.
                    EnableUpdateTimer(false);
                    string savefile;
                    string folder = Path.GetDirectoryName(file);
                    string filename = Path.GetFileNameWithoutExtension(file);

                    // rotated images already have R### (and may have J(?,?))
                    if (filename.ToUpper().Contains("R", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Any file name containing the letter R, in either case, is treated as
                        // already rotated and counted as skipped.
                        skipped++;
                        goto small_loop;
                    }

                    // jittered images have J(?,?)
                    int dx = 0;
                    int dy = 0;
                    if (filename.ToUpper().Contains(" J(", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A jittered source is only rotated when the trainer's rotate-jittered box
                        // is checked; the same box makes CreateJitteredImages queue its new files
                        // for this method.
                        if (!(bool)WndTrainer.xbRotateJittered.IsChecked) // not wanted
                        {
                            skipped++;
                            goto small_loop;
                        }

                        // Splitting 'Image A090 (12.345678,-45.678901) J(-20,15)' on these
                        // separators gives six entries: 'Image A090 (12.345678', '-45.678901', '',
                        // '-20', '15' and a trailing empty entry, so dx and dy sit at indexes 3
                        // and 4. Entries are trimmed but empty ones are kept, which keeps the
                        // count fixed.
                        string[] split = filename.Split(new[] { " J(", ",", ")" }, StringSplitOptions.TrimEntries);

                        // A four-entry split reads dx,dy from indexes 1 and 2. Any count other
                        // than 4 or 6 leaves dx and dy at 0 and carries on as if the image were
                        // unjittered.
                        if (split.Length is 4) // " J(-20,15"
                        {
                            if (int.TryParse(split[1], out dx) && int.TryParse(split[2], out dy))
                                goto do_it;

                            skipped++;
                            Log.Write("Could not rotate the image. Invalid J(x,y) in the filename.\r\n\r\n'" + file + "'");
                            goto small_loop;
                        }
                        else if (split.Length is 6) // ' J(-20,15),A123 (lat,lon)"
                        {
                            // A six-entry split whose J values don't parse is skipped with the
                            // same log message as the four-entry case.
                            if (!int.TryParse(split[3], out dx) || !int.TryParse(split[4], out dy))
                            {
                                skipped++;
                                Log.Write("Could not rotate the image. Invalid J(x,y) in the filename.\r\n\r\n'" + file + "'");
                                goto small_loop;
                            }
                        }
                    }

                    do_it:
                    string imageType = Path.GetFileName(folder);
                    // GetALatLon must find both the A angle and the (lat,lon) pair; the angle
                    // becomes the base to which every offset in angles is added.
                    if (!ClassGlobal.GetALatLon(filename, out int angle, out double lat, out double lon))
                    {
                        skipped++;
                        Log.Write("@E01.275 Could not rotate the image. Could not find the image A### (lat,lon) in the filename in '" + file + "'");
                        goto small_loop;
                    }

                    // centerX and centerY are read as the rotation pivot only after this
                    // recentering and redraw.
                    SetPlotCenter(lat, lon);
                    await RedrawAllAsync();

                    try
                    {
                        // The first rotation pivots on the plot center at the file's A angle. A
                        // failure here logs, removes the canvas transform and sets
                        // ShouldTerminate.
                        rotateTransform.CenterX = centerX;
                        rotateTransform.CenterY = centerY;
                        rotateTransform.Angle = angle;

                        AwaitRenderUpdate();
                        await ClassGlobal.Delay("@D01.276", 0);
                    }
                    catch (Exception ex)
                    {
                        skipped++;
                        // Setting RenderTransform to null detaches the rotation from canvasTiles,
                        // so the map is not left turned after the failure.
                        canvasTiles.RenderTransform = null;
                        Log.Write(true, "@E01.277", ex.Message + "\r\nCould not create the rotated images");
                        ShouldTerminate = true;
                        goto small_loop;
                    }

                    if (ShouldTerminate)
                        goto small_loop;

                    ShowMouseCursorText(null, null, false);
                    // The view is recentered on the same lat,lon after the rotation, and the scan
                    // rectangle is then centered on that point plus the J offsets. For example,
                    // centerX 600, centerY 400 and J(-20,15) center the scan on (580, 415).
                    await CenterRedrawAsync(lat, lon);               

                    SetScanR(centerX + dx, centerY + dy);
                    // The rectangle is drawn and the scan delay awaited only when ShowScanR
                    // returns true.
                    if (ShowScanR())
                    {
                        AwaitRenderUpdate();
                        await ShouldDelayScan();
                    }

                    // With the view-augmented box checked, CreateRenderedImage receives the scan
                    // rectangle's position and size once, before the angle loop starts.
                    if ((bool)WndTrainer.xbViewAugmentedImage.IsChecked)
                        CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);

                    // The pivot moves to the jittered center, so each rotation turns the view
                    // about the same point SetScanR centered on rather than about the plot center.
                    for (int i = 0; i < angles.Count; i++)
                    {
                        if (ShouldTerminate)
                            goto small_loop;

                        double scanAngle = angle + angles[i];
                        try
                        {
                            rotateTransform.CenterX = (centerX + dx);
                            rotateTransform.CenterY = (centerY + dy);
                            rotateTransform.Angle = scanAngle;
                            await ClassGlobal.Delay("@D01.278", 0);
                        }
                        catch (Exception ex)
                        {
                            skipped++;
                            canvasTiles.RenderTransform = null;
                            Log.Write(true, "@E01.279", ex.Message + "\r\nCould not create the rotated images");
                            goto small_loop;
                        }

                        await RedrawAllAsync();

                        // The output name appends R and the truncated angle to the source name,
                        // padded to three digits. A angle 90 plus offset 5 gives ' R095.png',
                        // while a sum of -5 gives ' R-005.png'. That R is also what makes the
                        // check near the top skip these files later.
                        savefile = $"{ClassModels.GetMicroModelTrainingImagesFolder()}\\{imageType}\\{filename} R{(int)scanAngle:D3}.png";

                        if (!File.Exists(savefile))
                        {
                            // A null crop saves nothing and leaves newFiles unchanged, but the
                            // loop still goes on to the next angle.
                            CroppedBitmap? crop = RenderScannedImage(iScanR);

                            if (ShouldTerminate)
                                goto small_loop;

                            // save the rotated image
                            try
                            {
                                // The existence check is repeated after the awaits above, and only
                                // a true result from SaveImage counts as a new file.
                                if (crop is not null && !File.Exists(savefile))
                                    if (await SaveImage(crop, savefile, false))
                                        newFiles++;
                            }
                            catch (Exception ex)
                            {
                                // A save exception stops the whole batch through ShouldTerminate,
                                // unlike a null crop.
                                Log.Write(true, "@E01.280", ex.Message ?? "");
                                ShouldTerminate = true;
                                goto small_loop;
                            }
                        }
                    }

                    // rotated is counted only when every angle has been processed. A
                    // ShouldTerminate exit inside the loop leaves both rotated and skipped
                    // unchanged.
                    rotated++;
                }
                catch (Exception ex)
                {
                    // Any other exception shows a message box, drops the canvas transform and ends
                    // the batch.
                    canvasTiles.RenderTransform = null;
                    MB.OK(this, ex.Message, "Could not create all the rotated images");
                    ShouldTerminate = true;
                    skipped++;
                }
            }

            small_loop:

            IsEnabled = true;

            EnableUpdateTimer(true);

            return new(rotated, skipped, newFiles);
        }


        /// <summary>
        /// Writes one rotated PNG per ClassData.Angles offset into each of the W, S and L folders
        /// for a single location, with no jitter. Names carry A, the lat,lon at six decimals and R
        /// with the truncated absolute angle, for example 'Image A45 (12.345678,-45.678901)
        /// R50.png' for StartAngle 45 and offset 5. Existing files are kept.
        /// </summary>
        public async Task CreateRotatedMicroModelTrainingImages(string folderW, string folderS, string folderL, double lat, double lon, double StartAngle)
        {
            IsEnabled = false;

            if (ShouldTerminate)
                goto small_loop;

            try
            {
                // dx and dy stay 0 here, so the scan rectangle and the pivot are both at the plot
                // center.
                double angle = 0;
                int dx = 0;
                int dy = 0;

                ShowMouseCursorText(null, null, false);
                EnableUpdateTimer(false);

                // Centering and then orienting happen before SetScanR, so centerX and centerY are
                // read after both redraws.
                await CenterRedrawAsync(lat, lon);
                await OrientRedrawAsync(StartAngle);

                SetScanR(centerX + dx, centerY + dy);
                if (ShowScanR())
                {
                    AwaitRenderUpdate();
                    await ShouldDelayScan();
                }

                if ((bool)WndTrainer.xbViewAugmentedImage.IsChecked)
                    CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);

                try
                {
                    // The pivot and StartAngle are set once before the loop. A failure here logs
                    // and exits without setting ShouldTerminate.
                    rotateTransform.CenterX = (centerX + dx);
                    rotateTransform.CenterY = (centerY + dy);
                    rotateTransform.Angle = StartAngle;
                    await ClassGlobal.Delay("@D01.281", 0);
                }
                catch (Exception ex)
                {
                    canvasTiles.RenderTransform = null;
                    Log.Write(true, "@E01.282", ex.Message + "\r\nCould not create the rotated images");
                    goto small_loop;
                }

                // ShouldTerminate is checked before each angle so another caller can stop the run
                // between images.
                for (int i = 0; i < ClassData.Angles.Count; i++)
                {
                    if (ShouldTerminate)
                        goto small_loop;

                    angle = StartAngle + ClassData.Angles[i];

                    try
                    {
                        rotateTransform.CenterX = (centerX + dx);
                        rotateTransform.CenterY = (centerY + dy);
                        rotateTransform.Angle = angle;
                        await ClassGlobal.Delay("@D01.283", 0);
                    }
                    catch (Exception ex)
                    {
                        canvasTiles.RenderTransform = null;
                        Log.Write(true, "@E01.284", ex.Message + "\r\nCould not create the rotated images");
                        goto small_loop;
                    }

                    await RedrawAllAsync();

                    // save white image
                    if (StartAngle < 0) StartAngle += 360;
                    // The name uses lat,lon with a comma between them, and the A value is not
                    // zero-padded.
                    string savefile = $"{folderW}\\Image A{(int)StartAngle} ({lat:F6},{lon:F6}) R{(int)angle}.png";

                    // StartAngle gets 360 added, for the name only, after angle has already been
                    // computed, and the change persists into later iterations. With StartAngle -30
                    // and offsets 5 then 10, the first file is 'A330 ... R-25' and the second
                    // angle is 340, named R340.
                    if (!File.Exists(savefile))
                    {
                        // Each of the three saves calls RenderScannedImage again on the same
                        // iScanR, with no view change between them; a null crop silently skips
                        // that folder.
                        CroppedBitmap? crop = RenderScannedImage(iScanR);
                        try
                        {
                            // The SaveImage result is not used, so a false return goes unreported.
                            if (crop is not null && !File.Exists(savefile))
                                if (await SaveImage(crop, savefile, false))
                                {
                                    // nothing
                                }
                        }
                        catch (Exception ex)
                        {
                            // A save exception logs the message and stack trace, then stops the
                            // run through ShouldTerminate.
                            Log.Write(true, "@E01.285", ex.Message + "\r\n" + ex.StackTrace);
                            ShouldTerminate = true;
                            goto small_loop;
                        }
                    }

                    // save gray image
                    if (StartAngle < 0) StartAngle += 360;
                    // The S name is built the same way as the W name, in folderS.
                    savefile = $"{folderS}\\Image A{(int)StartAngle} ({lat:F6},{lon:F6}) R{(int)angle}.png";

                    if (!File.Exists(savefile))
                    {
                        CroppedBitmap? crop = RenderScannedImage(iScanR);
                        try
                        {
                            if (crop is not null && !File.Exists(savefile))
                                if (await SaveImage(crop, savefile, false))
                                {
                                    // nothing
                                }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E01.286", ex.Message + "\r\n" + ex.StackTrace);
                            ShouldTerminate = true;
                            goto small_loop;
                        }
                    }

                    // save black image
                    if (StartAngle < 0) StartAngle += 360;
                    // The L name is built the same way again, in folderL.
                    savefile = $"{folderL}\\Image A{(int)StartAngle} ({lat:F6},{lon:F6}) R{(int)angle}.png";

                    if (!File.Exists(savefile))
                    {
                        CroppedBitmap? crop = RenderScannedImage(iScanR);
                        try
                        {
                            if (crop is not null && !File.Exists(savefile))
                                if (await SaveImage(crop, savefile, false))
                                {
                                    // nothing
                                }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E01.287", ex.Message + "\r\n" + ex.StackTrace);
                            ShouldTerminate = true;
                            goto small_loop;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                canvasTiles.RenderTransform = null;
                // Exceptions not handled by an inner catch show a message box and set
                // ShouldTerminate.
                MB.OK(this, ex.Message,"Could not create all the rotated images");
                ShouldTerminate = true;
            }

            small_loop:

            IsEnabled = true;

            // Unlike CreateRotatedImages, this method leaves the update timer disabled on every
            // exit.
            EnableUpdateTimer(false);
        }

        /// <summary>
        /// Follows the same flow as CreateRotatedMicroModelTrainingImages but writes two outputs
        /// per angle. The cropped view goes into folderM and an image from CreateUnknownImage goes
        /// into folderU, both named 'Image A{StartAngle} (lat,lon) R{angle}.png'.
        /// </summary>
        public async Task CreateRotatedMacroModelTrainingImages(string folderM, string folderU, double lat, double lon, double StartAngle)
        {
            IsEnabled = false;

            if (ShouldTerminate)
                goto small_loop;

            try
            {
                double angle = 0;
                int dx = 0;
                int dy = 0;

                ShowMouseCursorText(null, null, false);
                EnableUpdateTimer(false);

                await CenterRedrawAsync(lat, lon);
                await OrientRedrawAsync(StartAngle);

                SetScanR(centerX + dx, centerY + dy);
                if (ShowScanR())
                {
                    AwaitRenderUpdate();
                    await ShouldDelayScan();
                }

                if ((bool)WndTrainer.xbViewAugmentedImage.IsChecked)
                    CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);

                try
                {
                    rotateTransform.CenterX = (centerX + dx);
                    rotateTransform.CenterY = (centerY + dy);
                    rotateTransform.Angle = StartAngle;
                    await ClassGlobal.Delay("@D01.288", 0);
                }
                catch (Exception ex)
                {
                    canvasTiles.RenderTransform = null;
                    Log.Write(true, "@E01.289", ex.Message + "\r\nCould not create the rotated images");
                    goto small_loop;
                }

                for (int i = 0; i < ClassData.Angles.Count; i++)
                {
                    if (ShouldTerminate)
                        goto small_loop;

                    angle = StartAngle + ClassData.Angles[i];

                    try
                    {
                        rotateTransform.CenterX = (centerX + dx);
                        rotateTransform.CenterY = (centerY + dy);
                        rotateTransform.Angle = angle;
                        await ClassGlobal.Delay("@D01.290", 0);
                    }
                    catch (Exception ex)
                    {
                        canvasTiles.RenderTransform = null;
                        Log.Write(true, "@E01.291", "Could not rotated the plot image: " + ex.Message);
                        goto small_loop;
                    }

                    await RedrawAllAsync();

                    // save original image in M
                    if (StartAngle < 0) StartAngle += 360;
                    // The same negative-StartAngle adjustment as in the micro-model method
                    // applies, with the same carry-over into later angles.
                    string savefile = $"{folderM}\\Image A{(int)StartAngle} ({lat:F6},{lon:F6}) R{(int)angle}.png";

                    if (!File.Exists(savefile))
                    {
                        CroppedBitmap? crop = RenderScannedImage(iScanR);
                        try
                        {
                            if (crop is not null && !File.Exists(savefile))
                                if (await SaveImage(crop, savefile, false))
                                {
                                    // nothing
                                }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E01.292", ex.Message ?? "");
                            ShouldTerminate = true;
                            goto small_loop;
                        }
                    }

                    // create unknown image and save in U
                    if (StartAngle < 0) StartAngle += 360;
                    savefile = $"{folderU}\\Image A{(int)StartAngle} ({lat:F6},{lon:F6}) R{(int)angle}.png";

                    if (!File.Exists(savefile))
                    {
                        // The U image comes from CreateUnknownImage rather than from the rotated
                        // view; only its file name depends on the angle.
                        BitmapSource unknown;
                        try
                        {
                            unknown = CreateUnknownImage();
                        }
                        catch (Exception ex)
                        {
                            // A failure building the unknown image is rethrown with a prefix and
                            // lands in the outer catch, which shows a message box and ends the
                            // run.
                            throw new Exception("CreateUnknownImage: " + ex.Message);
                        }

                        try
                        {
                            // The bitmap is encoded as a single-frame PNG and written straight to
                            // a new file instead of going through SaveImage. The using declaration
                            // closes the stream at the end of the try block.
                            PngBitmapEncoder encoder = new();
                            encoder.Frames.Add(BitmapFrame.Create(unknown));
                            using FileStream stream = File.Create(savefile);
                            encoder.Save(stream);
                        }
                        catch (Exception ex)
                        {
                            // An encode or write failure shows a message box and sets
                            // ShouldTerminate.
                            MB.OK(this, ex.Message, "Could not create the macro-model training images");
                            ShouldTerminate = true;
                            goto small_loop;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                canvasTiles.RenderTransform = null;
                MB.OK(this, ex.Message, "Could not create all the rotated images");
                ShouldTerminate = true;
            }

            small_loop:

            IsEnabled = true;
            // The update timer is left disabled here as well.
            EnableUpdateTimer(false);
        }


        /// <summary>
        /// Makes shifted copies of every unjittered image in folder. For each file, the A angle and
        /// lat,lon parsed from its name set the rotation and the center. For each byte in
        /// jitterList, the scan rectangle is then moved by that many pixels in x and y before
        /// cropping. New files get J(dx,dy) in their names, and when rotate-jittered is checked
        /// each is passed to CreateRotatedImages with the trainer's rotation angles.
        /// </summary>
        public async Task CreateJitteredImages(string folder, string[] files, List<byte> jitterList)
        {
            Cursor = System.Windows.Input.Cursors.Wait;
            // t0 times the whole run for the remaining-time estimate, and tj throttles progress
            // messages.
            DateTime t0 = DateTime.Now;
            DateTime tj = DateTime.Now;

            int ifile = 0;
            int nfiles = files.Length;
            // T is the last folder name and is used only in progress messages.
            string T = Path.GetFileName(folder);

            // skipList gathers the lat,lon keys of files whose coordinates fail to parse or fall
            // out of range.
            List<string> skipList = new();
            string label;
            // The class label is the folder's name, \W, \S or \L at the end of the path (the path
            // above it holds \W#H#\WL too). It only matters for the water/land side filter.
            if (folder.EndsWith("\\W"))
                label = "W";
            else if (folder.EndsWith("\\S"))
                label = "S";
            else if (folder.EndsWith("\\L"))
                label = "L";
            else
            {
                // A folder not ending in \W, \S or \L is logged and the method returns before any
                // work is done.
                Log.Write("CreateJitteredImages: Training image folder path is missing '\\T\\'=W,S,or L in '" + folder + "'");
                return;
            }

            string message = $"Jittering {T} {0} of {nfiles} files, 0% done. . .";
            WndTrainer.SetAugmenting(message);
            SetActivityNotification(message, ActivityType.ShortDuration);

            // keep only the files that are not jittered
            List<string> list = new();
            // Clearing IsAugmenting during this filter jumps straight to cleanup. With the
            // augment-since box checked, only files accepted by IsSinceTime are kept.
            foreach (string file in files)
            {
                if (!ClassData.IsAugmenting)
                    goto small_loop;

                if (!file.Contains(" J(", System.StringComparison.InvariantCultureIgnoreCase))
                    if (!(bool)WndTrainer.xbAugmentSince.IsChecked || WndTrainer.IsSinceTime(file))
                        list.Add(file);
            }
            // nfiles becomes the filtered count, so progress is reported out of the files actually
            // processed.
            nfiles = list.Count;

            string dmsg;
            foreach (string file in list)
            {
                try
                {
                    // ifile is incremented before the skip checks, so skipped entries still
                    // advance the progress.
                    ifile++;

                    if (!ClassData.IsAugmenting)
                        break;

                    if (file.Contains(" J(", System.StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if ((bool)WndTrainer.xbAugmentSince.IsChecked && !WndTrainer.IsSinceTime(file))
                        continue;

                    // Splitting on A, the parentheses and the comma turns 'Image A090
                    // (12.345678,-45.678901)' into 'Image', '090', '12.345678', '-45.678901' and a
                    // trailing empty entry, five in all. A J(dx,dy) part or an extra capital A
                    // changes the count, and such files are skipped.
                    string[]? Items = Path.GetFileNameWithoutExtension(file).Split(new[] { 'A', '(', ',', ')' }, StringSplitOptions.TrimEntries);

                    // confirm this is not a jittered image
                    if (Items.Length != 5)
                        continue;

                    string? sangle = Items[1];
                    string? slat = Items[2];
                    string? slon = Items[3];
                    // key is the lat and lon text joined by a space and is used only for skipList.
                    string key = slat + " " + slon;

                    if (!ClassData.IsAugmenting)
                        break;

                    // to ensure the angle gets saved in the filename, override the measured rotation angle
                    double oldAngle = rotateTransform.Angle;
                    // An unparsable angle falls back to 0; either way the transform angle is set
                    // before any redraw.
                    if (int.TryParse(sangle, out int angle))
                        rotateTransform.Angle = angle;
                    else
                    {
                        angle = 0;
                        rotateTransform.Angle = angle;
                    }

                    // A negative angle gets 360 added for the file name, so -30 becomes 330, while
                    // the transform keeps the signed value.
                    if (angle < 0)
                        angle += 360;

                    // Redrawing only when the angle changed skips the redraw between consecutive
                    // files at the same orientation.
                    if (oldAngle != rotateTransform.Angle)
                        await RedrawAllAsync();

                    // Truncating elapsed seconds means the message updates only after at least one
                    // full second has passed since the last update. File 3 of 12, for instance,
                    // reports 25%.
                    if ((int)(DateTime.Now - tj).TotalSeconds > 0)
                    {
                        int percent = (int)(100F * ifile / nfiles);
                        dmsg = ClassData.GetEstimatedTimeRemaining(ifile, nfiles, (DateTime.Now - t0).TotalSeconds);
                        message = $"Jittering {T} {ifile} of {nfiles} files, {percent}% done {dmsg} . . .";
                        WndTrainer.SetAugmenting(message);
                        SetActivityNotification(message, ActivityType.ShortDuration);
                        tj = DateTime.Now;
                    }

                    // Latitude must be within -90..90 and longitude within -180 up to but not
                    // including 180. Otherwise the key goes to skipList and nothing is saved for
                    // this file.
                    if (double.TryParse(slat, out double lat) && -90 <= lat && lat <= 90 &&
                    double.TryParse(slon, out double lon) && -180 <= lon && lon < 180)
                    {
                        await CenterRedrawAsync(lat, lon);

                        // This first SetScanR centers the rectangle, sizing it from ClassData if
                        // it is still empty, before the jitter loops move it.
                        SetScanR(centerX, centerY);
                        if (ShowScanR())
                        {
                            await ShouldDelayScan();
                        }

                        // jitteredImageFileList holds only the files newly saved for this source
                        // image, without duplicates, and they are rotated after all jitters are
                        // done.
                        List<string> jitteredImageFileList = new();
                        foreach (byte jitter in jitterList)
                        {
                            if (!ClassData.IsAugmenting)
                                break;

                            Cursor = System.Windows.Input.Cursors.Wait;

                            // For a jitter of 20, both dx and dy step through -20, 0 and 20. That
                            // makes a 3x3 grid whose unshifted center is skipped, leaving eight
                            // offsets.
                            for (int dx = -jitter; dx <= jitter; dx += jitter)  // left <-> right
                            {
                                if (!ClassData.IsAugmenting)
                                    break;

                                // With the water/land box checked, W images keep only dx = -jitter
                                // and L images only dx = +jitter, while S images keep all three.
                                // For W and jitter 20 that leaves (-20,-20), (-20,0) and (-20,20).
                                if ((bool)WndTrainer.xbJitterWL.IsChecked && ((label == "W" && dx >= 0) ||
                                ((label == "L" && dx <= 0))))
                                    continue; // don't allow dx with land on the wrong side

                                double x = centerX + dx;

                                for (int dy = -jitter; dy <= jitter; dy += jitter)  // up <-> down
                                {
                                    if (!ClassData.IsAugmenting)
                                        break;

                                    if (dx == 0 && dy == 0)
                                        continue;

                                    // The X box keeps only diagonal offsets, where both dx and dy
                                    // are nonzero; for S that is four of the eight.
                                    if ((bool)WndTrainer.xbJitterX.IsChecked && (dx == 0 || dy == 0))
                                        continue;

                                    double y = centerY + dy;

                                    // The plot is recentered and redrawn for every offset; only
                                    // the scan rectangle moves by dx,dy.
                                    SetPlotCenter(lat, lon);
                                    await RedrawAllAsync();

                                    SetScanR(x, y);

                                    // With the draw box checked, the moved rectangle is shown and
                                    // the scan delay awaited. If ShowScanR returns false, the
                                    // vertical canvas and the scan drawing are cleared instead.
                                    if ((bool)WndTrainer.xbJitterDraw.IsChecked)
                                    {
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }
                                        else
                                        {
                                            canvasVertical.Children.Clear();
                                            ScanClear();
                                        }
                                    }

                                    // The name uses the plot center read back from GetPlotCenter,
                                    // formatted to six decimals, rather than the parsed strings.
                                    GetPlotCenter(out double alat, out double alon);

                                    if (angle < 0)
                                        angle += 360;

                                    // For example, angle 5, center (12.345678,-45.678901), dx -20
                                    // and dy 15 give 'Image A005 (12.345678,-45.678901)
                                    // J(-20,15).png' in the source's folder.
                                    string dstFile = $"{folder}\\Image A{angle:D3} ({alat:F6},{alon:F6}) J({dx},{dy}).png";

                                    if (!File.Exists(dstFile))
                                    {
                                        CroppedBitmap? crop = RenderScannedImage(iScanR);

                                        if (crop is not null)
                                        {
                                            // A file is queued for rotation only if SaveImage
                                            // succeeds and rotate-jittered is checked. Files that
                                            // already existed are neither rewritten nor rotated
                                            // again.
                                            if (await SaveImage(crop, dstFile, false))
                                            {
                                                // need to rotate them too?
                                                if ((bool)WndTrainer.xbRotateJittered.IsChecked)
                                                    if (!ClassContains.IgnoreCase(jitteredImageFileList, dstFile))
                                                        jitteredImageFileList.Add(dstFile); // save for carrying out the rotations below
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        if (jitteredImageFileList.Count > 0)
                        {
                            // jitter then rotate the images
                            List<double> angles = WndTrainer.GetRotationAngles();
                            // CreateRotatedImages reads the A, lat,lon and J values back from each
                            // queued name. Its returned counts are ignored, and it re-enables the
                            // window and the update timer when it finishes.
                            foreach (string file3 in jitteredImageFileList)
                            {
                                if (!ClassData.IsAugmenting)
                                    break;

                                await CreateRotatedImages(file3, angles);
                            }
                        }
                    }
                    else
                    {
                        skipList.Add(key);
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one file is logged and the loop moves on to the next file.
                    Log.Write(true, "@E01.293", "CreateJitteredImages: " + ex.Message + "\r\n" + ex.Message);
                }
            }

        // Cleanup runs when the file loop ends or the filter jumps here: it clears the scan
        // drawing and the vertical canvas and restores the arrow cursor.
        small_loop:

            ScanClear();

            Cursor = System.Windows.Input.Cursors.Arrow;
            canvasVertical.Children.Clear();
        }
    }
}
