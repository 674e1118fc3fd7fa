/*
 * Button handlers of the trainer window that build, copy and augment training image sets. One
 * handler fills trainingImageList with "class | name" entries read from the W, S and L PNG folders
 * of the current training images folder. Another walks that list to copy each location into new W,
 * S and L folders for a smaller scan size, and can then switch the model settings to that size. A
 * shared augmentation handler runs jitter, rotation, color filters and normalization, in that
 * order, on the micro-model training images. ShouldTerminate is the shared stop flag: stop
 * handlers set it, the long loops poll it between awaited steps, and each run resets it, while
 * both long runs end at a LASTLINE label that restores window, plot and scan state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    public partial class WndTrainer
    {
        // CREATE THE IMAGES FOR SCANS OF A DIFFERENT SIZE

        private async void Button_CreateTrainingImagesFromList(object c, RoutedEventArgs _1)
        {
            // Recorded before the schedules window is hidden further down, so the cleanup after
            // LASTLINE re-shows it only if it was open when the click arrived.
            bool showSchedules = MainWindow.Object.WndSchedules.IsVisible;

            // The checks below run in order and the first failure is passed to MB.OK; each failing
            // branch then falls through to LASTLINE, so the cleanup runs even when nothing was
            // created. The new width and height must lie between 4 and the current values
            // inclusive: with a current W64H64, a request of W32H32 passes and W80H32 fails.
            if (trainingImageList.Count == 0)
            {
                MB.OK(this, $"The training image list is empty.", "Could not crete the training images");
            }
            else if (NewScanWidth < 4 || NewScanWidth > ClassData.ScanWidth)
            {
                MB.OK(this, $"The new scan-width '{NewScanWidth}' is not valid.", "Could not crete the training images");
            }
            else if (NewScanHeight < 4 || NewScanHeight > ClassData.ScanHeight)
            {
                MB.OK(this, $"The new scan-height '{NewScanHeight}' is not valid.", "Could not crete the training images");
            }
            else if (NewScanWidth == ClassData.ScanWidth && NewScanHeight == ClassData.ScanHeight && NewScanMode == ClassData.ScanMode.ToString())
            {
                // A run must change something, so equal width, height and mode are refused, while
                // the same size with a different mode (for example WL from a WSL set) is allowed.
                MB.OK(this, $"The new scan-size and scan-mode\r\ncannot be the same as the current values:" +
                    $"\r\n  'W{ClassData.ScanWidth}H{ClassData.ScanHeight}' and '{ClassData.ScanMode}'.", "Could not crete the training images");
            }
            else
            {
                // The new size folders are created beneath the current tile scale folder, so that
                // folder has to exist already.
                string tileScaleFolder = ClassData.GetTileScaleFolder();

                if (!Directory.Exists(tileScaleFolder))
                {
                    MB.OK(this, "Could not find the current tile scale folder: '" + tileScaleFolder + "'.", "Could not crete the training images");
                }
                else if (NewScanMode != "WL" && NewScanMode != "WSL")
                {
                    // Only WL and WSL have class folder layouts here, so any other requested mode
                    // stops before anything is written.
                    MB.OK(this, "The current scan-mode is not 'WL' or 'WSL'.", "Could not crete the training images");
                }
                else if (MB.Yes(this, $"From scale Z{ClassData.TileScale}, scan-size W{ClassData.ScanWidth}H{ClassData.ScanHeight}, scan-mode {ClassData.ScanMode}\r\n\r\n" +
                    $"In the folder:\r\n\r\n '{tileScaleFolder}'\r\n\r\nthe program will create the new folders:\r\n\r\n" +
                    $" 'W{NewScanWidth}H{NewScanHeight}\\{NewScanMode}' with\r\n" +
                    $" '\\Training Images\\W'\r\n" +
                    ((NewScanMode == "WSL") ? $" '\\Training Images\\S'\r\n" : "") +
                    $" '\\Training Images\\L'\r\n\r\n" +
                    $"The program will not replace any existing images.\r\n\r\n" +
                    $"Do you want to create the training images now?", "Verify: Create the new training images"))
                {
                    // Cleared here so a stop left over from an earlier run does not end this loop
                    // at its first entry; the stop button sets it again.
                    ShouldTerminate = false;

                    // Hidden for the whole run; the saved showSchedules value decides in cleanup
                    // whether it comes back.
                    MainWindow.Object.WndSchedules.Hide();

                    MainWindow.Object.SetActivityNotification("Creating new scan-size training images . . . please wait");

                    // Example: with tile scale folder T, W32H32 and WSL, this gives
                    // T\W32H32\WSL\Training Images, and the W, S and L class folders are made
                    // beneath it.
                    string folderMode = $"{tileScaleFolder}\\W{NewScanWidth}H{NewScanHeight}\\{NewScanMode}\\Training Images";

                    try
                    {
                        // Directory.CreateDirectory also creates missing parent folders and does
                        // nothing for a folder that already exists, so a repeat run reuses the
                        // same tree; a failure here jumps straight to cleanup.
                        Directory.CreateDirectory(folderMode);
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, ex.Message, "Could not create the new training images folder");
                        goto LASTLINE;
                    }

                    string folderW = folderMode + "\\W";
                    string folderS = folderMode + "\\S";
                    string folderL = folderMode + "\\L";

                    try
                    {
                        Directory.CreateDirectory(folderW);
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, ex.Message, "Could not create the new training image folder 'W'");
                        goto LASTLINE;
                    }

                    // The S folder is made only for WSL, matching the S entries, which are copied
                    // only in that mode.
                    if (NewScanMode == "WSL")
                    {
                        try
                        {
                            Directory.CreateDirectory(folderS);
                        }
                        catch (Exception ex)
                        {
                            MB.OK(this, ex.Message, "Could not create the new training image folder 'S'");
                            goto LASTLINE;
                        }
                    }

                    try
                    {
                        Directory.CreateDirectory(folderL);
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, ex.Message, "Could not create the new training image folder 'L'");
                        goto LASTLINE;
                    }

                    try
                    {
                        // nitem counts every list entry, including the skipped rotated and
                        // jittered ones, so progress shows the position in the whole list rather
                        // than the number of images copied.
                        int nitem = 0;
                        // IsCreatingTrainingImages stays true until the cleanup after LASTLINE
                        // resets it; enabling the stop button lets Button_CreateTrainingImagesStop
                        // raise ShouldTerminate while the loop is waiting on a copy.
                        IsCreatingTrainingImages = true;
                        bnCreateTrainingImagesStop.IsEnabled = true;

                        // Sets the new scan size and places the scan at the map center before the
                        // first copy; ScanClear and GotoTraceEndPoint after the loop, and again in
                        // cleanup, return the view to the trace end.
                        MainWindow.Object.SetScanSizeR(NewScanWidth, NewScanHeight);

                        Point center = MainWindow.Object.GetCenterPoint();

                        MainWindow.Object.SetScanR(center.X, center.Y); 

                        DateTime t0 = DateTime.Now;
                        foreach (string item in trainingImageList)
                        {
                            ++nitem;

                            // Polled once per entry, so a stop takes effect between copies;
                            // because each copy is awaited, the stop click can be handled on the
                            // window's thread while a copy is in progress.
                            if (ShouldTerminate)
                            {
                                break;
                            }

                            // IGNORE ROTATED AND JITTERED

                            if (!string.IsNullOrWhiteSpace(item) && !item.Contains(") R") && !item.Contains(" J("))
                            {
                                // A trimmed split of "W | Image A12 (45.1,-70.2)" gives "W" and
                                // "Image A12 (45.1,-70.2)"; an entry with no bar, or with more
                                // than one, gives a part count other than 2 and stops the run.
                                string[] itemParts = item.Split('|', StringSplitOptions.TrimEntries);

                                // SHOULD BE "W | filename"

                                if (itemParts.Length == 2)
                                {
                                    // The list holds names without an extension, as
                                    // Button_CopyTrainingImageLocations writes them, so .png is
                                    // added back for the output file.
                                    string name = itemParts[1] + ".png";

                                    // The estimate is fed with the seconds elapsed since the loop
                                    // began and with nitem out of the full list count as progress.
                                    string timeLeft = ClassData.GetEstimatedTimeRemaining(nitem, trainingImageList.Count, (DateTime.Now - t0).TotalSeconds);

                                    SetStatus($"Creating {nitem} of {trainingImageList.Count}: {item} {timeLeft}");

                                    MainWindow.Object.SetActivityNotification($"Creating {nitem} of {trainingImageList.Count}: {item} {timeLeft}");

                                    // The A number and the coordinates are parsed from the name
                                    // itself; a name that does not match stops the whole run
                                    // rather than skipping that entry.
                                    if (!ClassGlobal.GetALatLon(itemParts[1], out int a, out double lat, out double lon))
                                    {
                                        MB.OK(this, "Expected: 'A### (lat,lon)' in '" + item + "'.", "Could not create the new scan-size training images");
                                        goto LASTLINE;
                                    }

                                    // The class letter picks the destination folder; a failed copy
                                    // reports the file name and ends the run, and images already
                                    // copied stay on disk.
                                    if (itemParts[0] == "W")
                                    {
                                        try
                                        {
                                            await MainWindow.Object.CopyImage(a, lat, lon, folderW, name);
                                        }
                                        catch (Exception ex)
                                        {
                                            MB.OK(this, "Could not create item '" + name + "': " + ex.Message, "Could not create the new scan-size training images");
                                            goto LASTLINE;
                                        }
                                    }
                                    else if (itemParts[0] == "S")
                                    {
                                        try
                                        {
                                            // WL mode has no S folder, so S items are left out.
                                            if (NewScanMode == "WSL")
                                            {
                                                await MainWindow.Object.CopyImage(a, lat, lon, folderS, name);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            MB.OK(this, "Could not create item '" + name + "': " + ex.Message, "Could not create the new scan-size training images");
                                            goto LASTLINE;
                                        }
                                    }
                                    else if (itemParts[0] == "L")
                                    {
                                        try
                                        {
                                            await MainWindow.Object.CopyImage(a, lat, lon, folderL, name);
                                        }
                                        catch (Exception ex)
                                        {
                                            MB.OK(this, "Could not create item '" + name + "': " + ex.Message, "Could not create the new scan-size training images");
                                            goto LASTLINE;
                                        }
                                    }
                                    else
                                    {
                                        MB.OK(this, "The training image list item '" + item + "' is not valid. Expected: 'W', 'S', or 'L'", "Could not create the new training images");
                                        goto LASTLINE;
                                    }
                                }
                                else
                                {
                                    // Entries with a part count other than two end the run here
                                    // instead of being skipped.
                                    MB.OK(this, "The training image list item '" + item + "' is not valid. Expected: 'item1 | item2'", "Could not create the new training images");
                                    goto LASTLINE;
                                }
                            }
                        }

                        // Reached on normal completion or after a stop; the scan overlay is
                        // cleared and the view returned to the trace end before the result is
                        // reported.
                        MainWindow.Object.ScanClear();

                        await MainWindow.Object.GotoTraceEndPoint();

                        bnCreateTrainingImagesStop.IsEnabled = false;

                        MainWindow.Object.SetActivityNotification("");

                        // A stopped run leaves the new folders partly filled and jumps to cleanup
                        // without offering the model update.
                        if (ShouldTerminate)
                        {
                            MB.OK(this, "Terminated: Create training images did not finish.", "Create the new scan-size training images");
                            goto LASTLINE;
                        }

                        // Accepting switches the models window to a micro model with the new scan
                        // size and mode and marks the session data as changed; declining keeps the
                        // current settings, and the copied images stay on disk either way.
                        if (MB.Yes(this, $"To train the model with the new images,\r\nthe program needs to update to the new scan values.\r\n\r\n" +
                            $"Alternatively, in the 'Models' form,\r\nselect the micro-model settings.\r\n\r\n" +
                            $"Do you want to update and train the model now?", "Completed creating the training images."))
                        {
                            // The micro-model zip name is emptied and ZipFileChanged is called
                            // before the radio buttons change, so no zip file is named for the
                            // micro model when the new size is applied.
                            ClassModels.MicroModelZipFile = "";

                            MainWindow.Object.ZipFileChanged();

                            MainWindow.Object.WndModels.rbMicroModel.IsEnabled = true;
                            MainWindow.Object.WndModels.rbMicroModel.IsChecked = true;
                            ClassModels.TypeModel = TypeModel.Micro;

                            // The size string has the same W{width}H{height} form as the folder
                            // name created above.
                            MainWindow.Object.WndModels.ModelScanSizeChanged($"W{NewScanWidth}H{NewScanHeight}");

                            if (NewScanMode == "WL")
                            {
                                MainWindow.Object.WndModels.rbScanWL.IsChecked = true;
                            }
                            else
                            {
                                MainWindow.Object.WndModels.rbScanWSL.IsChecked = true;
                            }

                            // The session file is saved at once; a save failure is only logged, so
                            // the new settings stay in memory even when they were not written.
                            ClassData.IsModified = true;

                            try
                            {
                                await ClassData.Save(ClassSchedules.GetSessionDataFile());
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E65.049", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other exception in the copy phase is reported here, after which
                        // control continues to the cleanup below.
                        MB.OK(this, ex.Message, "Could not create the new training images");
                    }
                }
            }

        // Every path through the handler ends here, including validation failures and a declined
        // prompt, so these resets must hold when nothing was started; on a completed run ScanClear
        // and GotoTraceEndPoint run a second time.
        LASTLINE:

            MainWindow.Object.ScanClear();

            IsCreatingTrainingImages = false;
            await MainWindow.Object.GotoTraceEndPoint();

            bnCreateTrainingImagesStop.IsEnabled = false;

            if (showSchedules)
            {
                MainWindow.Object.WndSchedules.Show();
            }

            // Hide, then Show and Activate, bring the trainer window back in front of the other
            // windows.
            Hide();
            Show();
            Activate();
        }

        /// <summary>
        /// Rebuilds trainingImageList from the PNG files of the current training images folder as
        /// "W | name", "S | name" and "L | name" entries, the form that
        /// Button_CreateTrainingImagesFromList later splits.
        /// </summary>
        private void Button_CopyTrainingImageLocations(object c, RoutedEventArgs _1)
        {
            // The list is cleared first, so any failure below leaves it empty rather than holding
            // the previous entries.
            trainingImageList.Clear();

            int nW = 0, nS = 0, nL = 0;

            string data;

            string folderData = ClassData.GetTrainingImagesFolder();

            if (Directory.Exists(folderData))
            {
                string folderW = folderData + "\\W";
                string folderS = folderData + "\\S";
                string folderL = folderData + "\\L";

                // W and L must exist in every mode; S is checked only after the mode is known to
                // be WSL.
                if (!Directory.Exists(folderW))
                {
                    MB.OK(this, "Could not find the training image folder 'W': '" + folderW + "'", "Could not create the training image list");
                    return;
                }

                if (!Directory.Exists(folderL))
                {
                    MB.OK(this, "Could not find the training image folder 'L': '" + folderL + "'", "Could not create the training image list");
                    return;
                }

                // In WL mode any S folder is ignored, and the handler returns after its count
                // report, so the WSL code below never runs.
                if (ClassData.ScanMode == SCANMODE.WL)
                {
                    MainWindow.Object.SetActivityNotification("Copying 'WL' training image location data . . . please wait");

                    string[] dirW = Directory.GetFiles(folderW, "*.png");
                    string[] dirL = Directory.GetFiles(folderL, "*.png");

                    foreach (string file in dirW)
                    {
                        data = "W | " + Path.GetFileNameWithoutExtension(file);

                        // Contains compares whole entries, so each one is added once and nW and nL
                        // count only new additions; because the class prefix is part of the entry,
                        // the same file name in W and in L gives two entries.
                        if (!trainingImageList.Contains(data))
                        {
                            trainingImageList.Add(data);
                            ++nW;
                        }
                    }

                    foreach (string file in dirL)
                    {
                        data = "L | " + Path.GetFileNameWithoutExtension(file);

                        if (!trainingImageList.Contains(data))
                        {
                            trainingImageList.Add(data);
                            ++nL;
                        }
                    }

                    MainWindow.Object.SetActivityNotification("");

                    MB.OK(this, $"The list contains:\r\n\r\n" +
                        $"  W '{nW}'\r\n" +
                        $"  L '{nL}'\r\n",
                        "Training Image List");

                    return;
                }

                // Modes other than WL and WSL stop here with nothing added.
                if (ClassData.ScanMode != SCANMODE.WSL)
                {
                    MB.OK(this, $"Expect the current scan-mode of 'WL' or 'WSL' and not '{ClassData.ScanMode}'.", "Could not create the training image list");
                    return;
                }

                if (!Directory.Exists(folderS))
                {
                    MB.OK(this, "Could not find the training image folder 'S': '" + folderS + "'", "Could not create the training image list");
                    return;
                }

                MainWindow.Object.SetActivityNotification("Copying 'WSL' training image location data . . . please wait");

                // Entries are added W first, then S, then L, which is the order in which the
                // create handler later copies them.
                string[] _dirW = Directory.GetFiles(folderW, "*.png");
                string[] dirS = Directory.GetFiles(folderS, "*.png");
                string[] _dirL = Directory.GetFiles(folderL, "*.png");

                foreach (string file in _dirW)
                {
                    data = "W | " + Path.GetFileNameWithoutExtension(file);

                    if (!trainingImageList.Contains(data))
                    {
                        trainingImageList.Add(data);
                        ++nW;
                    }
                }

                foreach (string file in dirS)
                {
                    data = "S | " + Path.GetFileNameWithoutExtension(file);

                    if (!trainingImageList.Contains(data))
                    {
                        trainingImageList.Add(data);
                        ++nS;
                    }
                }

                foreach (string file in _dirL)
                {
                    data = "L | " + Path.GetFileNameWithoutExtension(file);

                    if (!trainingImageList.Contains(data))
                    {
                        trainingImageList.Add(data);
                        ++nL;
                    }
                }

                MainWindow.Object.SetActivityNotification("");

                MB.OK(this, $"The list contains:\r\n\r\n" +
                    $"  W '{nW}'\r\n" +
                    $"  S '{nS}'\r\n" +
                    $"  L '{nL}'\r\n",
                    "Training Image List");

                return;
            }
            else
            {
                // A missing training images folder is reported with its path and leaves the list
                // empty.
                MB.OK(this, "'" + folderData + "'", "Could not find the training images folder");
            }
        }

        /// <summary>
        /// Only raises the flag; the create loop notices it at its next entry, and the rest of the
        /// stop work happens in that loop's cleanup.
        /// </summary>
        private void Button_CreateTrainingImagesStop(object c, RoutedEventArgs _1)
        {
            ShouldTerminate = true;

            bnCreateTrainingImagesStop.IsEnabled = false;
        }

        /// <summary>
        /// Besides emptying the list, this turns off the controls that need entries, so a create
        /// run cannot be started from an empty list.
        /// </summary>
        private void Button_ClearTrainingImageList(object c, RoutedEventArgs _1)
        {
            trainingImageList.Clear();

            bnClearTrainingImageList.IsEnabled = false;
            bnCreateTrainingImagesFromList.IsEnabled = false;
        }

        /// <summary>
        /// StopAddingImages is awaited before the plot orientation is reset and control passes to
        /// the main window, so the switch happens only after it completes.
        /// </summary>
        private async void Button_SwitchToClassifier(object c, RoutedEventArgs _1)
        {
            Hide();
            WndTrainerProgressLog.Hide();

            await StopAddingImages();

            SetPlotOrientation0();

            wndReviewTrainerPredictionResults.Hide();

            MainWindow.Object.SwitchToClassifier();
        }

        /// <summary>
        /// Serves several buttons told apart by their Name: bnAugmentAll, bnAugmentWImages,
        /// bnAugmentSImages and bnAugmentLImages. Stages run in a fixed order (jitter, rotation,
        /// color filters, normalization), each one skipped once ShouldTerminate is set, and every
        /// exit after the draw flags are saved meets at LASTLINE.
        /// </summary>
        private async void Button_AugmentAll(object sender, RoutedEventArgs _1)
        {
            popupTrainerAugment.IsOpen = false;

            WndTrainerProgressLog.tbProgress.Text = "";
            WndTrainerProgressLog.Hide();

            // While a run is in progress the stop control is visible, and a click then ends that
            // run: clearing IsAugmenting makes the rotation loops leave at their next file, and
            // ShouldTerminate skips the remaining stages. This branch returns at once and leaves
            // the cleanup to the running call.
            if (bnStopAugmenting.IsVisible)
            {
                tbAugmenting.Visibility = Visibility.Collapsed;
                bnStopAugmenting.Visibility = Visibility.Collapsed;

                cbTrainingImageLocations.Background = Brushes.LightGreen;
                cbTrainingImageLocations.IsEnabled = true;

                ClassData.IsAugmenting = false;

                ShouldTerminate = true;

                return;
            }

            // Set before CreateAugmentedTrainingImages; if that call returns false, the handler
            // returns without reaching LASTLINE, so none of the cleanup below runs.
            ClassData.IsAugmenting = true;

            await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);

            if (!CreateAugmentedTrainingImages())
            {
                return;
            }

            await StopAddingImages();

            SetPlotOrientation0();

            // Cleared for the new run only after the early exits above.
            ShouldTerminate = false;

            spTrainerControls.Visibility = Visibility.Hidden;

            MainWindow.Object.ShouldTerminate = false;

            cbTrainingImageLocations.IsEnabled = false;
            cbTrainingImageLocations.Background = null;

            // The micro-model training images folder is the root for every stage; the per-class
            // buttons narrow it to W, S or L only for rotation.
            string folder = ClassModels.GetMicroModelTrainingImagesFolder();

            // The draw flags and plot center are read before the first jump to LASTLINE, which
            // restores them, and C# definite assignment requires that order; shore drawing is then
            // switched off while images are produced.
            bool drawAreas = MainWindow.Object.xbDrawShoreAreas.IsChecked.Value;
            bool drawLines = MainWindow.Object.xbDrawShoreLines.IsChecked.Value;
            bool drawPoints = MainWindow.Object.xbDrawShorePoints.IsChecked.Value;

            MainWindow.Object.GetPlotCenter(out double cLat, out double cLon);

            MainWindow.Object.xbDrawShoreAreas.IsChecked = false;
            MainWindow.Object.xbDrawShoreLines.IsChecked = false;
            MainWindow.Object.xbDrawShorePoints.IsChecked = false;

            MainWindow.Object.IsCreatingTrainingImages = true;

            // Filled only by Normalize; if it does not run, all four stay 0 and the final message
            // omits the counts.
            int normalizedW = 0;
            int normalizedL = 0;
            int notNormalizedW = 0;
            int notNormalizedL = 0;

            if (!Directory.Exists(folder))
            {
                MB.OK(this, "Could not find the folder:\r\n\r\n'" + folder + "'", "Could not create the augmented the training images");
                goto LASTLINE;
            }

            // A sender that is not a Button skips every stage and goes straight to cleanup.
            if (sender is Button bn)
            {
                // Under WSL only the All and S buttons jitter, and the W and L buttons go on to
                // rotation without it; in other modes the All, W and L buttons jitter with the
                // middle flag false, and the S button ends the run at cleanup.
                if (xbJitter.IsChecked.Value)
                {
                    if (ClassData.ScanMode == SCANMODE.WSL)
                    {
                        if (bn.Name == "bnAugmentAll")
                        {
                            await CreateJitteredImages(true, true, true);
                        }
                        else if (bn.Name == "bnAugmentSImages")
                        {
                            await CreateJitteredImages(false, true, false);
                        }
                    }
                    else
                    {
                        if (bn.Name == "bnAugmentAll")
                        {
                            await CreateJitteredImages(true, false, true);
                        }
                        else if (bn.Name == "bnAugmentWImages")
                        {
                            await CreateJitteredImages(true, false, false);
                        }
                        else if (bn.Name == "bnAugmentLImages")
                        {
                            await CreateJitteredImages(false, false, true);
                        }
                        else
                        {
                            goto LASTLINE;
                        }
                    }
                }

                // Rotation, the filters and normalization each check ShouldTerminate first, so a
                // stop during jitter skips everything after it.
                if (!ShouldTerminate)
                {
                    if (xbRotate360.IsChecked.Value || xbRotateAngles.IsChecked.Value)
                    {
                        // The All button rotates the whole training tree, while the other buttons
                        // rotate one class folder, for example folder\W.
                        if (bn.Name != "bnAugmentAll")
                        {
                            if (bn.Name == "bnAugmentWImages")
                            {
                                folder += "\\W";
                            }
                            else if (bn.Name == "bnAugmentSImages")
                            {
                                folder += "\\S";
                            }
                            else if (bn.Name == "bnAugmentLImages")
                            {
                                folder += "\\L";
                            }
                            else
                            {
                                goto LASTLINE;
                            }
                        }

                        if (!Directory.Exists(folder))
                        {
                            MB.OK(this, "Could not find the folder:\r\n\r\n'" + folder + "'", "Could not create the rotated the training images");
                            goto LASTLINE;
                        }

                        // The wait cursor stays until the cleanup sets the arrow back.
                        Cursor = Cursors.Wait;

                        SetStatus("Checking for non-rotated images . . .");

                        if (ShouldTerminate)
                        {
                            goto LASTLINE;
                        }

                        try
                        {
                            // The control update timer is stopped for the rotation and started
                            // again in cleanup.
                            timerUpdateControls.Stop();
                            spTrainerControls.Visibility = Visibility.Hidden;

                            // The pattern matches base images named like "Image A12
                            // (45.1,-70.2).png" in the folder and all its subfolders; an empty
                            // result ends the run before any angles are built.
                            string[] files = Directory.GetFiles(folder, "Image A* (*,*).png", SearchOption.AllDirectories);

                            int nfiles = files.Length;

                            if (nfiles == 0)
                            {
                                MB.OK(this, "Could not rotate the training images in:\r\n\r\n'" + folder + "'", "Could not find any non-augmented training images in the folder");
                                goto LASTLINE;
                            }

                            List<double> angles = null;

                            // A checked angle list takes precedence over the step option. With a
                            // step of 45 the loop adds 45, 90 and so on up to 315, seven angles
                            // with 0 left out; with 100 it adds 100, 200 and 300. A step that does
                            // not parse, or lies outside 1 to 179, leaves the list empty, which is
                            // reported. That empty check belongs to the step branch only, and a
                            // null from GetRotationAngles skips rotation.
                            if (xbRotateAngles.IsChecked.Value)
                            {
                                angles = GetRotationAngles();
                            }
                            else if (xbRotate360.IsChecked.Value)
                            {
                                angles = new List<double>();

                                if (int.TryParse(tbRotationStepSize.Text.Trim(), out int astep))
                                {
                                    if (0 < astep && astep < 180)
                                    {
                                        for (int angle = astep; angle < 360; angle += astep)
                                        {
                                            angles.Add(angle);
                                        }
                                    }
                                }

                                if (angles == null || angles.Count == 0)
                                {
                                    MB.OK(this, "The training image rotation angle list is empty.", "Could not create the rotated the training images");
                                    goto LASTLINE;
                                }
                            }

                            if (angles != null)
                            {
                                int ifile = 0;

                                DateTime t0 = DateTime.Now;

                                bnStopAugmenting.Visibility = Visibility.Visible;
                                tbAugmenting.Visibility = Visibility.Visible;

                                MainWindow.Object.ShouldTerminate = false;

                                // A first pass collects the files to rotate, so nfiles and the
                                // progress percentage count only those files.
                                List<string> newfiles = new();

                                foreach (string file in files)
                                {
                                    if (!ClassData.IsAugmenting)
                                    {
                                        goto LASTLINE;
                                    }

                                    if (IsSinceTime(file))
                                    {
                                        string fname = Path.GetFileNameWithoutExtension(file).ToUpper();

                                        // Names are upper-cased before the letter tests: a name
                                        // containing J is kept only when xbRotateJittered is
                                        // checked, and a name containing R is left out; the fixed
                                        // part "IMAGE A" holds neither letter.
                                        if (xbRotateJittered.IsChecked.Value || !fname.Contains('J'))
                                        {
                                            if (!fname.Contains('R'))
                                            {
                                                newfiles.Add(file);
                                            }
                                        }
                                    }
                                }

                                nfiles = newfiles.Count;

                                foreach (string file in newfiles)
                                {
                                    // IsAugmenting, cleared by a second click, ends this loop with
                                    // a break; the same click also sets ShouldTerminate, which
                                    // skips the stages that follow.
                                    if (!ClassData.IsAugmenting)
                                    {
                                        break;
                                    }

                                    if (IsSinceTime(file))
                                    {
                                        ++ifile;

                                        string fname = Path.GetFileNameWithoutExtension(file).ToUpper();

                                        if (xbRotateJittered.IsChecked.Value || !fname.Contains('J'))
                                        {
                                            if (!fname.Contains('R'))
                                            {
                                                string classFolderName = Path.GetFileName(Path.GetDirectoryName(file));

                                                string _timeLeft = ClassData.GetEstimatedTimeRemaining(ifile, nfiles, (DateTime.Now - t0).TotalSeconds);

                                                // The percentage uses integer division, so file 3 of
                                                // 8 shows 37%.
                                                string progressText = $"Creating rotated {classFolderName}-files:  {ifile} / {nfiles} {(100 * ifile) / nfiles}%{_timeLeft}: {Path.GetFileNameWithoutExtension(file)}";

                                                SetAugmenting(progressText);
                                                SetStatus(progressText);

                                                // Checked after the status update and before the
                                                // rotation, so when a stop arrives the file just
                                                // announced is not rotated.
                                                if (ShouldTerminate)
                                                {
                                                    goto LASTLINE;
                                                }

                                                // The main window's notification gets the same text
                                                // without the file name.
                                                progressText = $"Creating rotated {classFolderName}-files: {ifile} / {nfiles} {(100 * ifile) / nfiles}%{_timeLeft}";

                                                MainWindow.Object.SetActivityNotification(progressText);
                                                await MainWindow.Object.CreateRotatedImages(file, angles);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A rotation error is reported, and the filter and normalization
                            // stages still run afterwards.
                            MB.OK(this, ex.Message, "Could not create the augmented the training images");
                        }
                    }

                    if (!ShouldTerminate)
                    {
                        // Each filter stage stands alone: an exception is only logged under its
                        // own code, and the next checked stage still runs. The four FilterColor
                        // calls differ only in their flags and run in the order LBG, LBR, WRG,
                        // WRB.
                        if (xbFilterColors.IsChecked.Value)
                        {
                            try
                            {
                                FilterColors();
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E65.050", ex.Message);
                            }
                        }

                        if (!ShouldTerminate)
                        {
                            if (xbFilterLBG.IsChecked.Value)
                            {
                                try
                                {
                                    FilterColor(false, false, true, true);
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E65.051", ex.Message);
                                }
                            }

                            if (!ShouldTerminate)
                            {
                                if (xbFilterLBR.IsChecked.Value)
                                {
                                    try
                                    {
                                        FilterColor(false, true, false, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E65.052", ex.Message);
                                    }
                                }

                                if (!ShouldTerminate)
                                {
                                    if (xbFilterWRG.IsChecked.Value)
                                    {
                                        try
                                        {
                                            FilterColor(true, true, true, false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Write(true, "@E65.053", ex.Message);
                                        }
                                    }

                                    if (!ShouldTerminate)
                                    {
                                        if (xbFilterWRB.IsChecked.Value)
                                        {
                                            try
                                            {
                                                FilterColor(true, true, false, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(true, "@E65.054", ex.Message);
                                            }
                                        }

                                        if (!ShouldTerminate)
                                        {
                                            if (xbNormalize.IsChecked.Value)
                                            {
                                                try
                                                {
                                                    // Normalization runs after every other stage, and
                                                    // its counts feed the final message.
                                                    Normalize(out normalizedW, out notNormalizedW, out normalizedL, out notNormalizedL);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Write(true, "@E65.055", ex.Message);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        // Cleanup for every exit after the draw flags were saved: flags and plot center are
        // restored, canvases and scan cleared, orientation reset and the view redrawn.
        LASTLINE:

            ClassData.IsAugmenting = false;

            MainWindow.Object.SetActivityNotification("");

            MainWindow.Object.xbDrawShorePoints.IsChecked = drawPoints;
            MainWindow.Object.xbDrawShoreLines.IsChecked = drawLines;
            MainWindow.Object.xbDrawShoreAreas.IsChecked = drawAreas;

            MainWindow.Object.IsCreatingTrainingImages = false;

            bnStopAugmenting.Visibility = Visibility.Collapsed;
            spTrainerControls.Visibility = Visibility.Visible;
            tbAugmenting.Visibility = Visibility.Collapsed;

            MainWindow.Object.canvasVertical.Children.Clear();
            MainWindow.Object.canvasOverlay.Children.Clear();

            MainWindow.Object.SetPlotCenter(cLat, cLon);

            MainWindow.Object.ScanClear();

            await MainWindow.Object.SetPlotOrientation0();

            SetStatus("ready");

            // The count window for the current mode is shown only if it is not already visible,
            // with the trainer window set as its Owner.
            if (ClassData.ScanMode == SCANMODE.WSL)
            {
                if (!wndTrainingImageWSLCounts.IsVisible)
                {
                    wndTrainingImageWSLCounts.Owner = this;
                    wndTrainingImageWSLCounts.Activate();
                    wndTrainingImageWSLCounts.Show();
                }
            }
            else
            {
                if (!wndTrainingImageWLCounts.IsVisible)
                {
                    wndTrainingImageWLCounts.Owner = this;
                    wndTrainingImageWLCounts.Activate();
                    wndTrainingImageWLCounts.Show();
                }
            }

            await MainWindow.Object.ShouldOrientImage(false);

            // The main window's stop flag is reset before the view returns to the trace end and is
            // redrawn.
            MainWindow.Object.ShouldTerminate = false;

            await MainWindow.Object.GotoTraceEndPoint();

            await MainWindow.Object.RedrawAllAsync();

            cbTrainingImageLocations.Background = Brushes.LightGreen;
            cbTrainingImageLocations.IsEnabled = true;

            MainWindow.Object.wndImageMagnifier.Hide();

            // Restarts the timer stopped before rotation; it is started here even when rotation
            // never ran.
            timerUpdateControls.Start();

            Cursor = Cursors.Arrow;

            // ShouldTerminate marks a stopped run; the normalization counts appear only when
            // Normalize reported a nonzero normalized count for W or L.
            if (ShouldTerminate)
            {
                MB.OK(this, "Augmentation did not complete.", "Augment the training images");
            }
            else
            {
                if (normalizedW > 0 || normalizedL > 0)
                {
                    MB.OK(this, $"Augmentation completed.\r\n\r\n" +
                        $" W normalized {normalizedW}, not normalized {notNormalizedW}\r\n" +
                        $" L normalized {normalizedL}, not normalized {notNormalizedL}",
                        "Augment the training images");
                }
                else
                {
                    MB.OK(this, $"Augmentation completed.", "Augment the training images");
                }
            }

            // Reset last, after the message, so the next run starts with the flag clear.
            ShouldTerminate = false;
        }
    }
}
