/*
 * Builds PNG training-image sets for the macro and micro models from lists of "lat,lon" entries,
 * and manages the related UI modes. For each entry the map is recentered on the point and turned
 * to the rotation captured when the run started. The scan rectangle is then rendered and cropped
 * into one class folder, and a CreateUnknownImage bitmap is written into another. Rotated variants
 * are delegated to CreateRotatedMacroModelTrainingImages or CreateRotatedMicroModelTrainingImages.
 * The shared ShouldTerminate flag ends each loop and decides the return value. The remaining
 * methods drive the update timer, enable the trainer and classifier menus, let the user click a
 * model-class example point, and switch into calibration or schedules mode.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns true only when the loop ends with ShouldTerminate false. Every setup failure
        /// returns false after a message box, before anything is drawn. ShouldTerminate is read
        /// here but never cleared, so a value left true by earlier code stops the loop after the
        /// first entry and makes the result false.
        /// </summary>
        public async Task<bool> CreateMacroModelTrainingImages()
        {
            // An empty list would produce no images, so the run is refused before any folder is
            // touched.
            if (MacroTrainingImageList.Count == 0)
            {
                MB.OK(this, "The training image location list is empty.", "Could not create the macro-model training images");
                return false;
            }

            // The class folder must already exist; it is only checked here, whereas the image
            // folders below are created on demand.
            string macroModelClassFolder = ClassModels.GetMacroModelClassFolder();

            if (string.IsNullOrWhiteSpace(macroModelClassFolder) == true)
            {
                MB.OK(this, "The selected macro-model folder is undefined.", "Could not create the macro-model training images");
                return false;
            }

            if (Directory.Exists(macroModelClassFolder) == false)
            {
                MB.OK(this, "Could not find the selected macro-model folder: '" + macroModelClassFolder + "'.", "Could not create the macro-model training images");
                return false;
            }

            //  images folder: ...\image
            string folder = ClassModels.GetMacroModelTrainingImageFolder();

            // ClassGlobal.CreateDirectory can throw; each failure is shown with its exception
            // message and stops the method before any image is rendered.
            try
            {
                ClassGlobal.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the macro-model training images folder: '" + folder + "'\r\n" + ex.Message + ".", "Could not create the macro-model training images");
                return false;
            }

            //  positive class M: ...\M
            string folderM = folder + @"\M";

            //  unknown class U: ...\U
            string folderU = folder + @"\U";

            // The M folder receives the rendered map crops, and the U folder receives images from
            // CreateUnknownImage; both share each file name.
            try
            {
                ClassGlobal.CreateDirectory(folderM);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the macro-model training images shoreline S-folder: '" + folderM + "'\r\n" + ex.Message + ".", "Could not create the macro-model training images");
                return false;
            }

            try
            {
                ClassGlobal.CreateDirectory(folderU);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the macro-model training images unknown U-folder: '" + folderU + "'\r\n" + ex.Message + ".", "Could not create the macro-model training images");
                return false;
            }

            // The rotation is captured once so that every location is drawn at the same
            // orientation. The same value is passed on to the rotation method as its base.
            double StartAngle = rotateTransform.Angle;

            // The scan rectangle size is set once from ClassData, so all images in the run have
            // the same width and height.
            SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);

            // X and Y are the view center, and CenterRedrawAsync puts each location there, so the
            // scan rectangle always covers the chosen point.
            double X = centerX;
            double Y = centerY;
            // angle is never changed in this method, so every base image name starts with A000;
            // other angles come only from the rotation method.
            double angle = 0;
            int i = 0;
            string file;
            string name;

            foreach (string s in MacroTrainingImageList)
            {
                // i is incremented before entries are validated, so skipped entries still count
                // toward the "n of total" shown in the status text.
                string message = "Creating " + (++i).ToString() + " of " + MacroTrainingImageList.Count + " training images . . .";
                WndFindMacroModels.tbStatus.Text = message;
                SetStatus(message);
                string[] items = s.Split(',');

                // Entries that do not split into exactly two fields are skipped without a message,
                // e.g. "12.5,-3.25,7" has three fields.
                if (items.Length != 2)
                {
                    continue;
                }

                double lat;
                double lon;

                // A failed parse stops the classifier, reports the bad pair, and ends the whole
                // run rather than only this entry; lat and lon are therefore used only after a
                // successful parse.
                if (ClassGlobal.GetLatLon(items[0], items[1], out lat, out lon) == false)
                {
                    Focus();

                    await ClassifierStop();

                    message = "Could not create the scanned shoreline image at (" + items[0] + "," + items[1] + ").";
                    WndClassifier.SetProgress(message);
                    await ClassGlobal.Delay("@D01.237", 100);

                    // The flag is tested immediately after being set, so this path always leaves
                    // the loop.
                    ShouldTerminate = true;

                    if (ShouldTerminate == true)
                    {
                        break;
                    }
                }

                //  -------------------------------
                //  create and save the macro images
                //  -------------------------------
                try
                {
                    // The map is recentered on the point first, then turned back to StartAngle,
                    // before the scan rectangle is placed at the center.
                    await CenterRedrawAsync(lat, lon);   //  assumes central point
                    await OrientRedrawAsync(StartAngle);  //  always the same angle

                    SetScanR(X, Y);

                    // The render wait and ShouldDelayScan run only when ShowScanR reports the
                    // rectangle as shown.
                    if (ShowScanR() == true)
                    {
                        //  wait for the window to update visually
                        AwaitRenderUpdate();

                        await ShouldDelayScan();
                    }

                    //  -----------------------------
                    //  create and save the RGB image
                    //  -----------------------------
                    name = "A" + ((int)angle).ToString("D3") + " (" + lat.ToString("F6") + "," + lon.ToString("F6") + ")";
                    // Example name: lat 12.5 and lon -3.25 give "A000 (12.500000,-3.250000)"
                    // through F6, so the file is "Image A000 (12.500000,-3.250000).png".
                    CroppedBitmap bitmapM = RenderScannedImage(iScanR);

                    //  save as a PNG file
                    file = folderM + @"\Image " + name + ".png";

                    // Files that already exist are left alone, so a repeated run skips finished
                    // points. The M and U files are checked independently, so one can be filled in
                    // without the other.
                    if (File.Exists(file) == false)
                    {
                        if (bitmapM is not null)
                        {
                            // A false result from SaveImage ends the loop only if ShouldTerminate
                            // has been set; otherwise the U image and the rotations still follow.
                            if ((await SaveImage(bitmapM, file, false)) == false)
                            {
                                if (ShouldTerminate == true)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    //  -----------------------------
                    //  create and save the U image
                    //  -----------------------------
                    //  save as a PNG file
                    file = folderU + @"\Image " + name + ".png";

                    // The U image is not taken from the map. CreateUnknownImage supplies it, and
                    // it is encoded as a single-frame PNG.
                    if (File.Exists(file) == false)
                    {
                        BitmapSource bitmapU;

                        try
                        {
                            bitmapU = CreateUnknownImage();
                        }
                        catch (Exception ex)
                        {
                            // This is rethrown with a prefix so that the outer catch reports which
                            // step failed and sets ShouldTerminate.
                            throw new Exception("CreateUnknownImage: " + ex.Message);
                        }

                        try
                        {
                            PngBitmapEncoder png = new PngBitmapEncoder();
                            png.Frames.Add(BitmapFrame.Create(bitmapU));

                            using (FileStream stream = File.Create(file))
                            {
                                png.Save(stream);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A write failure leaves the loop at once, so the rotation step is
                            // skipped for this point.
                            MB.OK(this, ex.Message, "Could not create the macro-model training images");
                            ShouldTerminate = true;
                            break;
                        }
                    }
                    //  ----------------------------------
                    //  create the other M- and U-rotations
                    //  ----------------------------------
                    await CreateRotatedMacroModelTrainingImages(folderM, folderU, lat, lon, StartAngle);
                }
                catch (Exception ex)
                {
                    // Any exception in the try, including one from the rotation step, is shown and
                    // ends the run through the check below.
                    MB.OK(this, ex.Message, "Could not create the macro-model training images");
                    ShouldTerminate = true;
                }

                if (ShouldTerminate == true)
                {
                    break;
                }
            }

            //  clear the activity notification
            SetActivityNotification("", ActivityType.ShortDuration);

            //  replace message to completed
            string s1 = "Completed creating the training images.\r\n\r\n";

            // Only the first line of the final message depends on ShouldTerminate; the counts are
            // reported either way.
            if (ShouldTerminate == true)
            {
                s1 = "Did not completed creating the training images.\r\n\r\n";
            }

            // The counts cover every PNG currently in each folder, including files from earlier
            // runs, so they show folder totals rather than this run's output.
            int countM = Directory.GetFiles(folderM, "*.png", SearchOption.TopDirectoryOnly).Length;
            int countU = Directory.GetFiles(folderU, "*.png", SearchOption.TopDirectoryOnly).Length;

            MB.OK(this, s1 + "Created " + countM + " 'M' and " + countU + " 'U' macro-model training images.", "Create the shoreline macro-model training images");

            // The result is the inverse of ShouldTerminate, so callers see false after a parse
            // failure, a write failure or any caught exception.
            return !ShouldTerminate;
        }

        /// <summary>
        /// Follows the same steps as the macro method with three class folders. The map crop goes
        /// to S, a CreateUnknownImage bitmap goes to L, and W is only created here and passed to
        /// the rotation method. Returns true only if ShouldTerminate stays false.
        /// </summary>
        public async Task<bool> CreateMicroModelTrainingImages()
        {
            if (MicroTrainingImageList.Count == 0)
            {
                MB.OK(this, "The training image location list is empty.", "Could not create the micro-model training images");
                return false;
            }

            //  scan-mode folder: WL or WSL
            string selectedMode = ClassData.GetScanModeFolder();

            // GetScanModeFolder supplies the scan-mode folder. It must be non-blank and must
            // already exist, because it is checked but not created.
            if (string.IsNullOrWhiteSpace(selectedMode) == true)
            {
                MB.OK(this, "The selected scan-mode folder 'WL' or 'WSL' is undefined.", "Could not create the micro-model training images");
                return false;
            }

            if (Directory.Exists(selectedMode) == false)
            {
                MB.OK(this, "Could not find the selected micro-model folder: '" + selectedMode + "'.", "Could not create the micro-model training images");
                return false;
            }

            //  images folder: ...\image
            string folder = ClassModels.GetMicroModelTrainingImagesFolder();

            // The images folder and its W, S and L subfolders are created in that order. Each
            // failure returns false with the folder path and exception message.
            try
            {
                ClassGlobal.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the micro-model training images folder: '" + folder + "'\r\n" + ex.Message + ".", "Could not create the micro-model training images");
                return false;
            }

            //  land class L: ...\L
            string folderL = folder + @"\L";

            //  water class W: ...\W
            string folderW = folder + @"\W";

            //  unknown class S: ...\S
            string folderS = folder + @"\S";

            try
            {
                ClassGlobal.CreateDirectory(folderW);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the micro-model training images shoreline W-folder: '" + folderW + "'\r\n" + ex.Message + ".", "Could not create the micro-model training images");
                return false;
            }

            try
            {
                ClassGlobal.CreateDirectory(folderS);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the micro-model training images unknown S-folder: '" + folderS + "'\r\n" + ex.Message + ".", "Could not create the micro-model training images");
                return false;
            }

            try
            {
                ClassGlobal.CreateDirectory(folderL);
            }
            catch (Exception ex)
            {
                MB.OK(this, "Could not create the micro-model training images unknown L-folder: '" + folderL + "'\r\n" + ex.Message + ".", "Could not create the micro-model training images");
                return false;
            }

            // As in the macro run, one rotation and one scan size apply to every location, and
            // angle stays 0, so base names start with A000.
            double StartAngle = rotateTransform.Angle;

            SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);

            double X = centerX;
            double Y = centerY;
            double angle = 0;
            int i = 0;
            string file;
            string name;

            foreach (string s in MicroTrainingImageList)
            {
                // The counter counts every entry, including malformed ones that are skipped below.
                string message = "Creating " + (++i).ToString() + " of " + MicroTrainingImageList.Count + " training images . . .";
                WndFindMicroModels.tbStatus.Text = message;
                SetStatus(message);
                string[] items = s.Split(',');

                if (items.Length != 2)
                {
                    continue;
                }

                double lat;
                double lon;

                // A parse failure stops the classifier, reports the pair, sets ShouldTerminate and
                // always leaves the loop.
                if (ClassGlobal.GetLatLon(items[0], items[1], out lat, out lon) == false)
                {
                    Focus();

                    await ClassifierStop();

                    message = $"Could not create the scanned shoreline image at ({items[0]},{items[1]}).";
                    WndClassifier.SetProgress(message);
                    await ClassGlobal.Delay("@D01.238", 100);

                    ShouldTerminate = true;

                    if (ShouldTerminate == true)
                    {
                        break;
                    }
                }

                //  -------------------------------
                //  create and save the micro images
                //  -------------------------------
                try
                {
                    // Recentering happens before re-orientation, so the point sits at the view
                    // center where SetScanR places the rectangle.
                    await CenterRedrawAsync(lat, lon);   //  assumes central point
                    await OrientRedrawAsync(StartAngle);  //  always the same angle

                    SetScanR(X, Y);

                    if (ShowScanR() == true)
                    {
                        //  wait for the window to update visually
                        AwaitRenderUpdate();

                        await ShouldDelayScan();
                    }
                    //  -----------------------------
                    //  create and save the RGB image
                    //  -----------------------------
                    name = "A" + ((int)angle).ToString("D3") + " (" + lat.ToString("F6") + "," + lon.ToString("F6") + ")";
                    // The rendered crop is saved to S; a null bitmap simply writes no S file for
                    // this point.
                    CroppedBitmap bitmapS = RenderScannedImage(iScanR);

                    //  save as a PNG file
                    file = folderS + @"\Image " + name + ".png";

                    // Existing S files are kept. A failed save stops the run only if SaveImage has
                    // left ShouldTerminate set.
                    if (File.Exists(file) == false)
                    {
                        if (bitmapS is not null)
                        {
                            if ((await SaveImage(bitmapS, file, false)) == false)
                            {
                                if (ShouldTerminate == true)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    //  -----------------------------
                    //  create and save the L image
                    //  -----------------------------
                    //  save as a PNG file
                    file = folderL + @"\Image " + name + ".png";

                    // The L file is written only when absent. The bitmap encoded is the one from
                    // the inner CreateUnknownImage call, which reassigns bitmapU.
                    if (File.Exists(file) == false)
                    {
                        BitmapSource bitmapU;

                        try
                        {
                            bitmapU = CreateUnknownImage();
                        }
                        catch (Exception ex)
                        {
                            // This is rethrown with a prefix so the outer catch can report it and
                            // set ShouldTerminate.
                            throw new Exception("CreateUnknownImage: " + ex.Message);
                        }

                        file = folderL + @"\Image " + name + ".png";

                        if (File.Exists(file) == false)
                        {
                            try
                            {
                                bitmapU = CreateUnknownImage();
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("CreateUnknownImage: " + ex.Message);
                            }

                            try
                            {
                                PngBitmapEncoder png = new PngBitmapEncoder();
                                png.Frames.Add(BitmapFrame.Create(bitmapU));

                                using (FileStream stream = File.Create(file))
                                {
                                    png.Save(stream);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while encoding or writing the L file leaves the loop
                                // before the rotation step for this point.
                                MB.OK(this, ex.Message, "Could not create the micro-model training images");
                                ShouldTerminate = true;
                                break;
                            }
                        }
                    }

                    //  ----------------------------------
                    //  create the other W-, S- and L-rotations
                    //  ----------------------------------
                    await CreateRotatedMicroModelTrainingImages(folderW, folderS, folderL, lat, lon, StartAngle);
                }
                catch (Exception ex)
                {
                    // Exceptions from any step, including the W, S and L rotation step, end the
                    // run through the check below.
                    MB.OK(this, ex.Message, "Could not create the micro-model training images");
                    ShouldTerminate = true;
                }

                if (ShouldTerminate == true)
                {
                    break;
                }
            }

            //  clear the activity notification
            SetActivityNotification("", ActivityType.ShortDuration);

            //  replace message to completed
            string s1 = "Completed creating the training images.\r\n\r\n";

            if (ShouldTerminate == true)
            {
                s1 = "Did not completed creating the training images.\r\n\r\n";
            }

            // Each count is the number of PNG files now in the folder, not just the number written
            // by this run.
            int countW = Directory.GetFiles(folderW, "*.png", SearchOption.TopDirectoryOnly).Length;
            int countS = Directory.GetFiles(folderS, "*.png", SearchOption.TopDirectoryOnly).Length;
            int countL = Directory.GetFiles(folderL, "*.png", SearchOption.TopDirectoryOnly).Length;

            MB.OK(this, s1 + "Created " + countW + " 'W', " + countS + " 'S', and " + countL + " 'L' micro-model training images.", "Create the shoreline micro-model training images");

            return !ShouldTerminate;
        }

        /// <summary>
        /// Starts or stops timerUpdateControls. On stop, the expression in the if assigns
        /// ShouldTerminate to bnT.IsEnabled and then tests it.
        /// </summary>
        public void EnableUpdateTimer(bool enable)
        {
            if (enable == true)
            {
                timerUpdateControls.Start();
            }
            else
            {
                timerUpdateControls.Stop();

                // bnT ends up enabled exactly when ShouldTerminate is true; then it turns red and
                // stackTrace is cleared, otherwise its background is reset to the default.
                if (bnT.IsEnabled = ShouldTerminate)
                {
                    bnT.Background = System.Windows.Media.Brushes.Red;
                    stackTrace = "";
                }
                else
                {
                    bnT.Background = null;
                }
            }
        }

        /// <summary>
        /// Sets the enabled state and colour of the trainer and classifier controls from the
        /// current mode, the schedules state and the model files on disk.
        /// </summary>
        public void UpdateTrainerClassifierMenus()
        {
            // Calibration mode leaves all these controls as they are.
            if (ClassMode.Current == MODE.Calibration)
            {
                return;
            }

            // This branch applies only when schedules are idle, a schedules file is open and a
            // session name is set.
            if (WndSchedules.IsBusy == false &&
                ClassSchedules.IsOpen == true &&
                string.IsNullOrWhiteSpace(ClassSession.Current) != true)
            {
                // The controls are enabled only when both the macro class folder and the
                // micro-model zip exist. Otherwise this branch changes nothing, and the controls
                // keep their earlier state.
                if (Directory.Exists(ClassModels.GetMacroModelClassFolder()) == true &&
                    File.Exists(ClassModels.MicroModelZipFile) == true)
                {
                    WndClassifier.bnSwitchToTrainer.IsEnabled = true;

                    WndSchedules.bnOpenClassifier.IsEnabled = true;
                    WndSchedules.bnOpenTrainer.IsEnabled = true;

                    menuClassifier.Background = Brushes.LightGreen;
                    menuClassifier.IsEnabled = true;

                    menuTrainer.Background = Brushes.LightGreen;
                    menuTrainer.IsEnabled = true;
                }
            }
            else
            {
                // Outside an open, idle session, the schedule window's open buttons are always
                // disabled; the two menus are then decided separately below.
                WndSchedules.bnOpenClassifier.IsEnabled = false;
                WndSchedules.bnOpenTrainer.IsEnabled = false;

                // The classifier menu depends only on the micro-model zip being present, shown
                // green when enabled and pink when disabled.
                if (File.Exists(ClassModels.MicroModelZipFile) == true)
                {
                    menuClassifier.Background = Brushes.LightGreen;
                    menuClassifier.IsEnabled = true;
                }
                else
                {
                    menuClassifier.Background = Brushes.Pink;
                    menuClassifier.IsEnabled = false;
                }

                // The trainer menu and the classifier's switch button follow
                // WndModels.CanTrainModel.
                if (WndModels.CanTrainModel() == true)
                {
                    WndClassifier.bnSwitchToTrainer.IsEnabled = true;

                    menuTrainer.Background = Brushes.LightGreen;
                    menuTrainer.IsEnabled = true;
                }
                else
                {
                    WndClassifier.bnSwitchToTrainer.IsEnabled = false;

                    menuTrainer.Background = Brushes.Pink;
                    menuTrainer.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Lets the user click a shoreline point, then recenters and orients the plot and creates
        /// the model-class example image under the class folder's Z subfolder. It does nothing if
        /// the class folder is missing.
        /// </summary>
        public async Task CreateMacroModelImage()
        {
            string macroModelClassFolder = ClassModels.GetMacroModelClassFolder();

            if (Directory.Exists(macroModelClassFolder) == false)
            {
                return;
            }

            // Tile scale, scan size and scan mode are read only to build the prompt text, e.g. Z21
            // and 64x64 in WL mode show "Z21, W64H64, WL".
            byte Z = ClassData.TileScale;
            short W = ClassData.ScanWidth;
            short H = ClassData.ScanHeight;

            string mode;

            if (ClassData.ScanMode == SCANMODE.WSL)
            {
                mode = "WSL";
            }
            else
            {
                mode = "WL";
            }

            // In Samples mode there must be at least one sample coordinate before a point can be
            // picked.
            if (ClassMode.Current == MODE.Samples)
            {
                if (ClassSamples.Coordinates.Count == 0)
                {
                    MB.OK(this, "The 'Samples' image is undefined.", "Could not create the example image");
                    return;
                }
            }

            // Cancel aborts, No turns the prompt off for later calls and carries on, and Yes
            // carries on.
            if (UseSelectImagePrompt == true)
            {
                MessageBoxResult result = MB.YesNoCancel(this,
                    $"In the main plot, Z{Z:D2}, W{W}H{H}, {mode}\r\n\r\n" +
                    " - select the 'Model-Class' example image.\r\n\r\n" +
                    " - on the shoreline image, click the shoreline.\r\n\r\n" +
                    "The program will center the clicked (lat,lon) and\r\n" +
                    "will prompt you to rotate the image so that\r\n" +
                    "the shoreline is vertical: 'W | L'.\r\n\r\n" +
                    "Select:\r\n\r\n" +
                    " - Cancel, do not select an image.\r\n" +
                    " - No, select and do not ask again.\r\n" +
                    " - Yes, select an example image.",
                    "Select the 'Model-Class' example image");

                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }

                if (result == MessageBoxResult.No)
                {
                    //  don't ask again and use the selected image
                    UseSelectImagePrompt = false;
                }
            }

            //  force the mouse buton-down to capture
            //  the shoreline and make this the center
            SelectModelClassImageLocation = true;

            SetActivityNotification("Click the Model-Class image point", ActivityType.ShortDuration);

            // A fresh manual-reset handle is made for each selection, so a signal from an earlier
            // selection is not reused.
            WaitSelectModelClassImageLocation = new EventWaitHandle(false, EventResetMode.ManualReset);

            // A false result from the wait is treated as a timeout: the marker shape is removed,
            // selection and orientation flags are cleared, the magnifier is hidden and the plot is
            // redrawn.
            if (ClassWaitForEvent.Wait(WaitSelectModelClassImageLocation, ClassGlobal.WaitOneMinute) == false)
            {
                canvasVertical.Children.Remove(ModelClassR);

                SelectModelClassImageLocation = false;

                SetActivityNotification("", ActivityType.ShortDuration);
                wndImageMagnifier.Hide();
                OrientModelClassImage = false;

                await RedrawAllAsync();

                // During shutdown the timeout message is not shown.
                if (IsShuttingDown == true)
                {
                    //  in the midst of shutting down, don't continue
                    return;
                }

                MB.OK(this, "The shoreline image selection timed-out after 1-minute.", "Could not create the Model-Class image");

                ShowMouseCursorText(null, null, false);
            }
            else
            {
                SetActivityNotification("", ActivityType.ShortDuration);

                //  give time to remove the hide()
                await ClassGlobal.Delay("@D01.239", 500);

                //  create again, and orient the image grid
                if (SelectedModelClassImageLocation is not null)
                {
                    double lat = SelectedModelClassImageLocation.Value.Y;
                    double lon = SelectedModelClassImageLocation.Value.X;

                    // The plot is centered on the clicked point and redrawn before orientation
                    // starts, so the example image is built around it.
                    SetPlotCenter(lat, lon);

                    //  create an image scaled for the tile scale
                    await RedrawAllAsync();

                    //  start the orientation of the image
                    await ShouldOrientImage(true);

                    //  folder: ...\Z{tile scale}
                    string folder = $"{macroModelClassFolder}\\Z{ClassData.TileScale}";

                    await CreateMacroModelImage(folder, lat, lon);

                    //  remove the temporary shapes used to mark the plot
                    canvasVertical.Children.Remove(ModelClassR);

                    SelectModelClassImageLocation = false;

                    SetActivityNotification("", ActivityType.ShortDuration);
                    wndImageMagnifier.Hide();

                    WndTrainer.SetZeroOrientation();

                    //  hide the orientation grid
                    await ShouldOrientImage(false);
                    OrientModelClassImage = false;

                    await ShouldOrientImage(false);

                    // ShouldTerminate is cleared at the end of a successful selection.
                    ShouldTerminate = false;
                }
            }
        }

        /// <summary>
        /// Clears the stored start point, its notification and the start-point mode, hides the
        /// cursor text, then redraws so the marker disappears.
        /// </summary>
        public async Task RemoveStartPoint()
        {
            ClassShorelineTracerData.RemoveStartPoint(true);

            SetActivityNotification("", ActivityType.ShortDuration);

            SetStartPoint = false;

            ShowMouseCursorText(null, null, false);

            await RedrawAsync();
        }

        /// <summary>
        /// Switches to calibration mode. It returns at once if the schedules window cannot close;
        /// otherwise WndDocuments is disabled until the switch ends, even when an exception is
        /// logged.
        /// </summary>
        public async Task SetModeCalibration()
        {
            if (WndSchedules.CanCloseWindow() == false)
            {
                return;
            }

            WndSchedules.Hide();

            WndDocuments.IsEnabled = false;

            try
            {
                //  default settings use in the past are maintained
                DefaultSettings.CurrentMode = MODE.Calibration;
                // Both the saved default and the live mode are set to Calibration, so
                // UpdateTrainerClassifierMenus leaves its menus alone afterwards.
                ClassMode.Current = MODE.Calibration;

                ClassData.SetDownloadTiles(false);
                menuTilesHide.IsChecked = true;

                DisableMenus();

                SetTitle();

                // The call is made only so that the calibration folder exists; its result is not
                // used.
                ClassCalibration.GetCalibrationFolder();    //  insures that it exists

                //  assumes 'Z21' tile scale creates about the correct images
                //  for building a viable macro model 'S' and 'U' images
                string macroModelClassFolder = ClassModels.GetMacroModelClassFolder();

                // Tile downloading is turned off both in ClassData and in the classifier's
                // checkbox, so they stay consistent.
                WndClassifier.xbDownloadTiles.IsEnabled = false;
                WndClassifier.xbDownloadTiles.IsChecked = false;
                ClassData.SetDownloadTiles(false);

                //  show WndCalibrationSettings - create the window if it was closed
                if (WndCalibrationSettings.IsDisposed == true)
                {
                    WndCalibrationSettings = new Shoreline_Tracer.Windows.WndCalibrationSettings();
                }

                WndCalibrationSettings.Show();

                WndSchedules.Hide();

                //  reset the menu checks for the view
                menuTileShowIndexes.IsChecked = false;
                menuTileShowRectangles.IsChecked = false;
                viewDiagonalCenterMark.IsChecked = true;
                viewAxialCenterMark.IsChecked = false;

                //  view the center mark with the old settings
                settings.SetColor("ViewMarkColor", Colors.White);
                settings.SetBool("ViewMarkCenter", true);
                settings.SetBool("TileShowRectangle", false);
                settings.SetBool("TileShowIndexes", false);

                if (Directory.Exists(macroModelClassFolder) == true)
                {
                    // Tile scales below 16 are raised to 21 in the plot, the selector, ClassData
                    // and PlotScale; otherwise the plot scale follows the current tile scale.
                    if (ClassData.TileScale < 16)
                    {
                        //  reset to Z21, it will need to be done in any case for the create
                        await SetPlotScale(21, false);
                        WndModels.cbTileScale.SelectedItem = (byte)21;
                        ClassData.SetTileScale(21);
                        ClassData.PlotScale = 21;
                    }
                    else
                    {
                        WndModels.cbTileScale.SelectedItem = ClassData.TileScale;
                        ClassData.PlotScale = ClassData.TileScale;
                    }

                    //  reset the scan size from the prior selection
                    short scanWidth = ClassData.ScanWidth;
                    short scanHeight = ClassData.ScanHeight;

                    // A width or height outside the min and max scan size leaves the scan-size box
                    // empty; otherwise it shows e.g. "W64H64".
                    if ((scanWidth < ClassData.MinScanSize) || (ClassData.MaxScanSize < scanWidth) ||
                        (scanHeight < ClassData.MinScanSize) || (ClassData.MaxScanSize < scanHeight))
                    {
                        WndModels.tbScanSize.Text = "";
                    }
                    else
                    {
                        //  scan size tbScan
                        WndModels.tbScanSize.Text = $"W{scanWidth}H{scanHeight}";
                    }
                }

                //  initial set-up
                rotateTransform.CenterX = centerX;
                rotateTransform.CenterY = centerY;
                rotateTransform.Angle = 0;
                ClassData.SetDownloadTiles(false);

                //  set the center coordinate to (0,0)
                SetPlotCenter(0, 0);
                await SetPlotScale(21, false);

                WndCalibrationSettings.Show();

                await RedrawAllAsync();
            }
            catch (Exception ex)
            {
                // Errors are logged rather than shown, and the method still re-enables
                // WndDocuments.
                Log.Write(true, "@E01.240", "MainWindow.CreateCalibrationSession: " + ex.Message);
            }

            WndDocuments.IsEnabled = true;
        }

        /// <summary>
        /// Switches to schedules mode and shows the schedules window. It returns early if the
        /// window is already visible or cannot close.
        /// </summary>
        public async Task SetModeSchedules()
        {
            if (WndSchedules.IsVisible == true)
            {
                return;
            }

            if (WndSchedules.CanCloseWindow() == false)
            {
                return;
            }

            WndDocuments.IsEnabled = false;

            //  wait for documents to fish cancel
            await ClassGlobal.Delay("@D01.241", 0);

            try
            {
                //  default settings use in the past are maintained
                DefaultSettings.CurrentMode = MODE.Schedules;

                menuShorelines.IsEnabled = false;
                menuTilesHide.IsChecked = false;

                menuPackages.IsEnabled = false;
                menuSamples.IsEnabled = false;

                // The menus are refreshed before the window is shown, so the classifier and
                // trainer entries match the current session and model files.
                UpdateTrainerClassifierMenus();

                WndSchedules.Show();
            }
            catch (Exception ex)
            {
                // Failures are logged with their stack trace, and WndDocuments is re-enabled
                // afterwards either way.
                Log.Write(true, "@E01.242", ex.Message + "\r\n" + ex.StackTrace);
            }

            WndDocuments.IsEnabled = true;
        }
    }
}
