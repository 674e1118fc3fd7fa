/*
 * Turns manually traced shoreline points into training images, rotates or orients the plotted
 * image, places helper windows, and runs the shoreline package menu. The ShouldTerminate flag is
 * shared across these methods: long loops poll it to stop early, and methods set it back to false
 * when they finish so a cancel does not carry into the next command. Orientation state lives in
 * rotateTransform, scanRTransform and OrientModelClassImage; SetPlotOrientation0 resets the plot
 * angle to 0 and drops scanRTransform. Package handlers enable menu items from ClassPackages
 * state, save choices in DefaultSettings and call RedrawAllAsync to show the result. Many handlers
 * catch exceptions and show or log them instead of letting them escape.
 */
using System.Diagnostics;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Shoreline_Tracer_Library;
using Shoreline_Tracer.Windows;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a summary of how many W, S and L images the traced point lists would give and
        /// which jitter and rotation options are checked in the trainer window, then asks the user.
        /// Cancel clears the lists, Yes creates the images, and No keeps the lists for later. Every
        /// path finishes at the end label, which resets the create mode, the notification and
        /// ShouldTerminate, clears the scan and redraws.
        /// </summary>
        public async Task CreateSelectedTrainingImages()
        {
            ScanClear();
            wndImageMagnifier.Hide();

            // All three lists are counted whatever the scan mode, so with 0 W, 3 S and 0 L points
            // this check passes.
            if (!(TrainingImagePointsW.List.Count + TrainingImagePointsS.List.Count + TrainingImagePointsL.List.Count > 0))
            {
                MB.OK(this, $"Could not find any manually traced shoreline points", "Could not create training images from the trace");
                // Jumping to end still runs the shared cleanup and redraw, so the window is left
                // in the same state as after the other exits.
                goto end;
            }

            string verifyImages = "Create:\r\n";

            // Only WSL mode lists the S count; in the other mode the summary names just the W and
            // L counts.
            if (ClassData.ScanMode is SCANMODE.WSL)
            {
                verifyImages += $"{TrainingImagePointsW.List.Count} 'W' water images,\r\n";
                verifyImages += $"{TrainingImagePointsS.List.Count} 'S' shoreline images,\r\n";
                verifyImages += $"{TrainingImagePointsL.List.Count} 'L' land images.\r\n\r\n";
            }

            else
            {
                verifyImages += $"{TrainingImagePointsW.List.Count} 'W' water images, ";
                verifyImages += $"{TrainingImagePointsL.List.Count} 'L' land images.\r\n\r\n";
            }

            // Each checked augmentation option adds one line here. The block is printed with a " +
            // " prefix on each line only when at least one line was added.
            List<string> jitterRotation = new();

            // Two sub-options choose among four phrasings: xbJitterX selects diagonals and
            // xbJitterWL selects W and L only. The pixel amounts are the raw tbJitterList text and
            // are not parsed here.
            if (WndTrainer.xbJitter.IsChecked.Value is true)
            {
                if (WndTrainer.xbJitterX.IsChecked.Value is true)
                {
                    if (WndTrainer.xbJitterWL.IsChecked.Value is true)
                    {
                        jitterRotation.Add("Jitter diagonals &lt;W and L&gt; by " + WndTrainer.tbJitterList.Text + " pixels.");
                    }

                    else
                    {
                        jitterRotation.Add("Jitter diagonals by " + WndTrainer.tbJitterList.Text + " pixels.");
                    }
                }

                else
                {
                    if (WndTrainer.xbJitterWL.IsChecked.Value)
                    {
                        jitterRotation.Add("Jitter &lt;W and L&gt; by " + WndTrainer.tbJitterList.Text + " pixels.");
                    }

                    else
                    {
                        jitterRotation.Add("Jitter around by " + WndTrainer.tbJitterList.Text + " pixels.");
                    }
                }
            }

            // Rotate 360 wins over the angle list, so if both boxes are checked only the 360 line
            // is added; the step size is the raw text of tbRotationStepSize.
            if (WndTrainer.xbRotate360.IsChecked.Value is true)
            {
                jitterRotation.Add("Rotate 360 by " + WndTrainer.tbRotationStepSize.Text + " degree steps.");
            }

            else if (WndTrainer.xbRotateAngles.IsChecked.Value is true)
            {
                jitterRotation.Add("Rotate by the list of angles.");
            }

            // This option is tested on its own, so its line can be added with or without a
            // rotation line.
            if (WndTrainer.xbRotateJittered.IsChecked.Value is true)
            {
                jitterRotation.Add("Rotate all jittered images.");
            }

            if (jitterRotation.Count > 0)
            {
                verifyImages += "Create related augmentation images:\r\n";

                foreach (string text in jitterRotation)
                {
                    verifyImages += " + " + text + "\r\n";
                }

                verifyImages += "\r\n\r\n";
            }

            wndImageMagnifier.Hide();

            // Cancel, Yes and No lead to the three branches below; the summary built above comes
            // before the fixed instructions.
            MessageBoxResult result = MB.YesNoCancel
                (this, verifyImages + "Select:\r\n Cancel, to delete the current selections.\r\n Yes, to create the images now.\r\n No, create the images later.\r\n\r\nDo you want to create the training images now?", "Verify: Create training images from the traced points");

            // delete
            if (result is MessageBoxResult.Cancel)
            {
                // IsEnabled is set true here although this path never set it false, so the window
                // is enabled however it arrived.
                await ClearTrainingImageLists();
                IsEnabled = true;
                goto end;
            }

            // create
            if (result is MessageBoxResult.Yes)
            {
                try
                {
                    // The window stays disabled while the images are made.
                    // IsCreatingTrainingImages and the create mode are set before the call and
                    // reset after it.
                    IsEnabled = false;
                    IsCreatingTrainingImages = true;
                    CreateTrainingImageMode = TRACESHORELINE.CreatingShorelineImages;
                    SetActivityNotification("Creating the training images . . . please wait", ActivityType.ShortDuration);

                    // All three lists are passed in W, S, L order whatever the scan mode.
                    await CreateTrainingImages(TrainingImagePointsW.List, TrainingImagePointsS.List, TrainingImagePointsL.List);

                    CreateTrainingImageMode = TRACESHORELINE.None; 
                    IsCreatingTrainingImages = false;
                    SetActivityNotification("", ActivityType.ShortDuration);
                    wndImageMagnifier.Hide();
                    // Clear terminate that might have been caused by pressing the cancel key
                    ShouldTerminate = false;
                    IsEnabled = true;
                    await RedrawAsync();
                    MB.OK(this, $"The program finished creating the training images.\r\n\r\nReview the images for unacceptable training images.", "Create training image from a shoreline trace");
                }
                catch (Exception ex)
                {
                    // On failure only IsCreatingTrainingImages and IsEnabled are restored here;
                    // the mode, the notification and ShouldTerminate are reset at the end label.
                    ClassGlobal.Log.Write("CreateTrainingImages: " + ex.Message);
                    IsCreatingTrainingImages = false;
                    IsEnabled = true;
                    MB.OK(this, ex.Message, "Could not create the training images");
                }

                // A successful run also goes through end, which clears the scan and redraws again
                // after the redraw above.
                goto end;
            }

            // result is MB.Result.No
            end: CreateTrainingImageMode = TRACESHORELINE.None; SetActivityNotification("", ActivityType.ShortDuration); ShouldTerminate = false; ScanClear(); await RedrawAsync();
        }

        /// <summary>
        /// Has two modes. When OrientModelClassImage is true, it places ModelClassR on the vertical
        /// canvas at iModelClassR, rotates ScanR by angle, shows the magnified model-class image
        /// and waits briefly for the magnifier to render. Otherwise it only sets the plot's
        /// rotateTransform center and angle and clears scanRTransform, so the next model-class
        /// orient builds a new transform.
        /// </summary>
        public async Task OrientTileImages(double angle)
        {
            // orient the class-model image
            if (OrientModelClassImage is true)
            {
                ScanClear();

                // WPF throws if an element that already has a parent panel is added again, so
                // ModelClassR is added only when it is not yet a child.
                if (canvasVertical.Children.Contains(ModelClassR) is false)
                {
                    canvasVertical.Children.Add(ModelClassR);
                }

                Canvas.SetTop(ModelClassR, iModelClassR.Y);
                Canvas.SetLeft(ModelClassR, iModelClassR.X);

                // rotate around the (0, 0) pixel
                if (scanRTransform is null || ScanR.RenderTransform != scanRTransform)
                {
                    // A new transform is built when there is none or when ScanR's RenderTransform
                    // was replaced elsewhere; otherwise only the angle of the existing one
                    // changes. The casts truncate the center toward zero, so 512.7 becomes 512,
                    // and inside checked they throw OverflowException if the value is outside the
                    // int range.
                    scanRTransform = checked(new System.Windows.Media.RotateTransform(angle, (int)centerX, (int)centerY));
                    ScanR.RenderTransform = scanRTransform;
                }

                else
                {
                    scanRTransform.Angle = angle;
                }

                ShowModelClassMagnifiedImage(iModelClassR);

                // wait for the the image to render
                for (int j = 0; j < 9; j = checked(j + 1))
                {
                    if (wndImageMagnifier.IsContentRendered is true)
                    {
                        break; //SUCCESS: the image is rendered
                    }

                    // wait
                    await Delay("@D01.307", 20);
                }

                return;
            }

            // The plot rotates about (centerX, centerY). Clearing scanRTransform makes the
            // model-class branch build a fresh transform next time.
            rotateTransform.CenterX = centerX;
            rotateTransform.CenterY = centerY;
            rotateTransform.Angle = angle;
            scanRTransform = null;
        }

        public async Task ShouldRotateImage(bool orient)
        {
            // rotate the image orientation
            if (orient is true)
            {
                // Sets rotate mode and flags IsRotatingImage so other code can tell a rotation is
                // in progress.
                SetActivityNotification("Rotate the image around the (0,0) point", ActivityType.ShortDuration);
                trainingImageMode = TrainingImageMode.Orient;
                // Only this branch sets IsRotatingImage to true. Orient 0 is applied and the view
                // redrawn whichever branch ran.
                ClassCalibration.IsRotatingImage = true;
            }

            else
            {
                SetActivityNotification("", ActivityType.ShortDuration);
                // Leaving rotate mode clears the flag and resets the plot to angle 0. A failure in
                // that reset is swallowed so the flag reset and the redraw below still run.
                ClassCalibration.IsRotatingImage = false;
                try
                {
                    await SetPlotOrientation0();
                } 
                catch 
                {
                    // bury it;
                }
            }

            // Delete the terminate that may have been caused by pressing the cancel key
            ShouldTerminate = false;
            // OrientTileImages(0) either turns ScanR back to 0 or resets the plot rotation,
            // depending on OrientModelClassImage at this moment.
            await OrientTileImages(0);

            // redraw the image
            try 
            { 
                await RedrawAllAsync();
            }
            catch
            {
                // bury it;
            }
        }

        /// <summary>
        /// With orient true it stops any image adding, enters orient mode at angle 0, redraws, and
        /// then keeps the caller's await pending, polling once a second until OrientModelClassImage
        /// turns false or ShouldTerminate is set. Neither branch here sets OrientModelClassImage
        /// back to false. With orient false it resets the plot orientation instead.
        /// </summary>
        public async Task ShouldOrientImage(bool orient)
        {
            // set the the image vertical, W|L
            if (orient is true)
            {
                // StopAddingImages leaves ShouldTerminate false when it returns, so the wait loop
                // below does not exit straight away.
                await StopAddingImages();
                OrientModelClassImage = true;
                trainingImageMode = TrainingImageMode.Orient;
                SetActivityNotification("Orient shoreline vertically W|L", ActivityType.ShortDuration);
                await OrientTileImages(0);

                try 
                { 
                    await RedrawAllAsync();
                } 
                catch 
                {
                    // bury it
                }

                // This loop only ends when code outside this method clears OrientModelClassImage
                // or sets ShouldTerminate.
                while (OrientModelClassImage is true && ShouldTerminate is false)
                {
                    await Delay("@D01.308", 1000);
                }

                SetActivityNotification("", ActivityType.ShortDuration);
            }

            // None
            else
            {
                // SetPlotOrientation0 resets the plot angle and redraws first. OrientTileImages(0)
                // then acts on OrientModelClassImage as it currently stands.
                await SetPlotOrientation0();
                await OrientTileImages(0);
                SetActivityNotification("", ActivityType.ShortDuration);
            }

            // Delete the terminate that was caused by pressing the cancel key
            ShouldTerminate = false;
        }

        /// <summary>
        /// Lets the user position reference windows by moving and closing a temporary magnifier
        /// window. Returns 0 for an unknown key or a single magnifier name, 1 for the all-windows
        /// option and 2 for the all-magnifiers option. The temporary window is created on every
        /// call but is shown only for options 1 and 2.
        /// </summary>
        public async Task<int> PlaceWindows(string key)
        {
            WndImageMagnifier wnd = new() { Title = "Set the location of this reference window", Owner = this };

            SetStatus(key + " move and close the window . . .");
            WndImageMagnifierViewClose();
            wndImageMagnifier.Hide();

            switch (key)
            {
                // An unknown key is logged with an error code and returns 0, and nothing is shown.
                default:
                    ClassGlobal.Log.Write(true, "@E01.311", "MainWindow.PlaceWindows('key'): Undefine key '" + key + "'.");
                    return 0;

                // All six names share the one wndImageMagnifier, which is simply shown again.
                case "Model-Class":
                case "Classifier magnifier":
                case "Trainer magnifier":
                case "Orient magnifier":
                case "Cursor magnifier":
                case "Diagnostic magnifier":
                    wndImageMagnifier.Show();
                    return 0;

                case "1 - Set all windows at same location...":
                    wnd.Show();

                    // Polls every 100 ms until the user closes the temporary window, which makes
                    // IsVisible false, or until a cancel sets ShouldTerminate.
                    while (wnd.IsVisible is true && !(ShouldTerminate is true))
                    {
                        await Delay("@D01.309", 100);
                    }

                    if (ShouldTerminate is false)
                    {
                        // The closed window's Left and Top still hold where the user left it.
                        double left = wnd.Left;
                        double top = wnd.Top;

                       // The global offsets apply only to this option. For example, a Left of 300
                       // with a LeftOffset of 10 gives 310.
                       left += ClassGlobal.LeftOffset;
                        top += ClassGlobal.TopOffset;

                        // The magnifier is moved while it is shown and then closed. Its
                        // ActualHeight and ActualWidth, read after the close, size the web view,
                        // so both windows get the same position and size.
                        wndImageMagnifier.Show();

                        wndImageMagnifier.Left = left;
                        wndImageMagnifier.Top = top;
                        wndImageMagnifier.Close();

                        double height = wndImageMagnifier.ActualHeight;
                        double width = wndImageMagnifier.ActualWidth;

                        // stop WndWebView saving its size
                        ClassGlobal.CanInitializeWebViewCore = false;
                        // SetShow receives the position, and then the size and position are also
                        // set directly on the window.
                        WndWebView.SetShow(left, top); WndWebView.Height = height; WndWebView.Width = width; WndWebView.Left = left; WndWebView.Top = top;
                        ClassGlobal.CanInitializeWebViewCore = true;
                    }

                    // Returns 1 even when a cancel skipped the placement.
                    return 1;

                case "2 - Set all magnifier windows...":
                    wnd.Show(); 

                    while (wnd.IsVisible is true && (ShouldTerminate is false))
                    {
                        await Delay("@D01.310", 100);
                    }

                    if (ShouldTerminate is false)
                    {
                        // Unlike option 1, the raw window position is used without the global
                        // offsets, and only the magnifier is moved.
                        double left = wnd.Left;
                        double top = wnd.Top;
                        wndImageMagnifier.Show();

                        wndImageMagnifier.Left = left;
                        wndImageMagnifier.Top = top;
                        wndImageMagnifier.Close();
                    }

                    // Returns 2 whether or not the placement happened.
                    return 2;
            }
        }

        /// <summary>
        /// Returns the plot to its default state: it clears the cursor text and the notification,
        /// leaves training image mode, sets the rotation to 0 about (centerX, centerY), drops
        /// scanRTransform, sets WaitShouldOrientImage, and redraws.
        /// </summary>
        public async Task SetPlotOrientation0()
        {
            ShowMouseCursorText(null, null, false);
            SetActivityNotification("", ActivityType.ShortDuration);
            trainingImageMode = TrainingImageMode.None;
            rotateTransform.CenterX = centerX;
            rotateTransform.CenterY = centerY;
            rotateTransform.Angle = 0;
            scanRTransform = null;
            WaitShouldOrientImage.Set();

            // hide the magnifier window, if the calibration window is not visible
            if (WndCalibrationSettings.IsVisible is false)
            {
                try
                {
                    wndImageMagnifier.Hide();
                }
                catch
                {
                    //bury it;
                }
            }

            // Redraw errors are swallowed, so callers such as ShouldOrientImage always continue.
            try { await RedrawAllAsync(); } catch { } // bury it
        }

        public async Task StopAddingImages()
        {
            // Raises ShouldTerminate and waits 20 ms so code that polls the flag can react. It
            // then hides the magnifier, leaves training image mode and clears the flag, so later
            // commands do not start out terminated.
            ShouldTerminate = true;
            ScanClear();

            // Wait
            await Delay("@D01.312", 20);

            wndImageMagnifier.Hide();
            trainingImageMode = TrainingImageMode.None;

            // Delete the terminate that was caused by stopping adding images
            ShouldTerminate = false;
        }
        #region Properties

        /// <summary>
        /// Wraps a pixel coordinate into the range 0 to MP.MaximumPixels; C# % keeps the sign of v.
        /// With a maximum of 1024: -100 gives 1024 + (-100) = 924, 1500 gives 476, 1024 stays 1024
        /// because only values above it wrap, and -1024 gives 1024.
        /// </summary>
        public double GetMod(double v)
        {
            if (v < 0) // negative V
            {
                return MP.MaximumPixels + (v % MP.MaximumPixels);
            }

            return v > MP.MaximumPixels // positive V
                ? v % MP.MaximumPixels
                : v;
        }

        /// <summary>
        /// RenderSize is the size from the last layout pass and is (0, 0) before the canvas has
        /// been laid out.
        /// </summary>
        public Size GetCanvasSize() { return canvasTiles.RenderSize; }
        public byte GetPlotScale() { return MP.Scale; }
        #endregion Properties
        #region Packages

        // show the Package menu
        private void Package_MenuOpened(object c, RoutedEventArgs _1)
        {
            // Runs each time the menu opens and recomputes every item's enabled state from
            // ClassPackages, so the menu follows packages opened or closed elsewhere.
            try
            {
                // The button caption also holds the add state: while an add runs it reads "Stop
                // adding shorelines", and EnableAddShorelines(false) is applied again.
                if (bnPackageAddShorelines.Content as string == "Add shorelines to the package...")
                {
                    EnableAddShorelines(true);
                }

                else
                {
                    EnableAddShorelines(false);
                }

                // These assignments run after EnableAddShorelines and replace its values for the
                // items they share, such as bnPackageOpen, bnPackageClose and bnPackageUpdate.
                // bnPackageFitToView is assigned twice, and the later IsOpen value is the one that
                // holds.
                bnPackageRemoveShorelines.IsEnabled = ClassPackages.GetListOfFileNames().Count > 0;
                bnPackageAddShorelines.IsEnabled = ClassPackages.IsOpen;
                bnPackageUpdate.IsEnabled = ClassPackages.IsOpen;
                bnPackageFitToView.IsEnabled = ClassPackages.PackageExists();
                bnPackageOpen.IsEnabled = ClassPackages.PackageExists();
                xbPackageDraw.IsEnabled = ClassPackages.IsOpen;
                bnPackageFitToView.IsEnabled = ClassPackages.IsOpen;
                bnPackageClose.IsEnabled = ClassPackages.IsOpen;
                bnPackageDelete.IsEnabled = ClassPackages.FolderExists();
                // The draw box is unchecked when no package is open; otherwise it shows the saved
                // PackageDraw setting.
                if (ClassPackages.IsOpen is false)
                {
                    xbPackageDraw.IsChecked = false;
                }
                else
                {
                    xbPackageDraw.IsChecked = DefaultSettings.PackageDraw;
                }

                // The database path is shown only if the file exists on disk; otherwise the
                // placeholder text is shown.
                if (File.Exists(ClassPackages.ShorelinePackageDbFile))
                {
                    tbPackage.Text = ClassPackages.ShorelinePackageDbFile;
                }

                else
                {
                    tbPackage.Text = "The package is undefined.";
                }
            }

            catch (Exception ex)
            {
                ClassGlobal.Log.Write("MainWindow.Package_MenuOpened: " + ex.Message);
            }
        }

        /// <summary>
        /// Closes any open package and stops if the close fails. It then lets the user pick a
        /// folder, starting in the packages folder, creates the package there, and saves its
        /// database path with drawing on.
        /// </summary>
        private void Package_Create(object c, RoutedEventArgs _1)
        {
            string folder;
            tbPackage.Text = "The package is undefined.";

            try
            {
                ClassPackages.Close();
            }

            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not close the package");
                return; // no package was closed
            }

            // A missing packages folder ends the command before the folder browser is shown.
            folder = ClassPackages.GetShorelinePackagesFolder();

            if (Directory.Exists(folder) is false)
            {
                Shoreline_Tracer_Library.MB.OK
                    (this, "CreatePackage: Could not find the folder: '" + folder + "'.", "Could not create the package");
                return; // no folder
            }

            ShorelinePackageFolderBrowser.InitialDirectory = folder;

            if (ShorelinePackageFolderBrowser.ShowDialog() is System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The package database path is read from ClassPackages after creation, so the
                    // setting holds whatever file CreatePackage produced.
                    ClassPackages.CreatePackage(ShorelinePackageFolderBrowser.SelectedPath);

                    // Saved and drawn as Package_Open does, so the next start reopens it.
                    DefaultSettings.ShorelinePackageFile = ClassPackages.ShorelinePackageDbFile;
                    DefaultSettings.PackageDraw = true;

                    MB.OK(this, "Add selected 'Shoreline-Cache' shoreline-files to the package.\r\n\r\n'" + ShorelinePackageFolderBrowser.SelectedPath + "'\r\n\r\n"
                        + "To add shorelines to the package, select the 'Packages' menu 'Add shorelines' command.", "Created the shorelines package database spdb-file");
                }
                catch (Exception ex)
                {
                    MB.OK(this, ex.Message, "Could not create the shoreline package");
                }
            }
        }

        /// <summary>
        /// When a package is already open, the user must agree to close it first; declining, or a
        /// close failure, leaves the handler without showing the file dialog.
        /// </summary>
        private async void Package_Open(object c, RoutedEventArgs _1)
        {
            if (ClassPackages.IsOpen is true)
            {
                bool result = MB.Yes(this, "A shoreline package is already opened.\r\n\r\n'" + ClassPackages.ShorelinePackageDbFile + "'\r\n\r\n" + "Do you want to close this package and open another?", "Could not open a shoreline package");
                
                if (result is false)
                {
                    return;
                }

                try
                {
                    tbPackage.Text = "The package is undefined.";
                    ClassPackages.Close();
                }
                catch (Exception ex)
                {
                    MB.OK(this, ex.Message, "Could not close the package");
                    return;
                }
            }

            OpenPackageFileDialog.InitialDirectory = ClassPackages.GetShorelinePackagesFolder();

            if (OpenPackageFileDialog.ShowDialog() is System.Windows.Forms.DialogResult.OK)
            {
                string file = OpenPackageFileDialog.FileName;

                try
                {
                    // Open can return without opening the package, so IsOpen is checked
                    // afterwards. The file is saved as the default, with drawing on, only when the
                    // package really opened.
                    ClassPackages.Open(file);

                    if (ClassPackages.IsOpen is true)
                    {
                        DefaultSettings.ShorelinePackageFile = file;
                        DefaultSettings.PackageDraw = true;
                        tbPackage.Text = file;
                        await RedrawAllAsync();
                    }

                    else
                    {
                        tbPackage.Text = "The package is undefined.";
                    }
                }

                catch (Exception ex)
                {
                    // Any failure leaves the placeholder text and reports the error together with
                    // the chosen file path.
                    tbPackage.Text = "The package is undefined.";
                    MB.OK(this, ex.Message + "\r\n\r\n'" + file + "',", "Could not open the selected shoreline package");
                }
            }
        }

        private async void Package_Close(object c, RoutedEventArgs _1)
        {
            try
            {
                // Closes the package and clears the saved file, so the next start opens no
                // package. ShowPackageShorelines turns off, but the saved PackageDraw setting is
                // not changed.
                ClassPackages.Close();
                menuPackages.IsSubmenuOpen = false; 
                
                tbPackage.Text = "The package is undefined.";
                
                DefaultSettings.ShorelinePackageFile = "";
                
                ShowPackageShorelines = false;
                await RedrawAllAsync();
            }

            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not close the package");
            }
        }

        private void Package_Delete(object c, RoutedEventArgs _1)
        {
            // Nothing is deleted here: Explorer opens the "Shoreline Packages" folder under
            // GetDocumentFolder so the user can delete files by hand. The path is quoted so that
            // spaces keep it as one argument.
            try
            {
                string folder = GetDocumentFolder() + "\\Shoreline Packages";
                Process.Start("Explorer.exe", "\"" + folder + "\"");
            }

            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Delete packages: An unexpected error occurred");
            }
        }

        private async void Package_Show(object c, RoutedEventArgs _1)
        {
            // The check box drives both the live flag and the saved setting, and then the view
            // redraws.
            ShowPackageShorelines = xbPackageDraw.IsChecked.Value;
            DefaultSettings.PackageDraw = ShowPackageShorelines;
            await RedrawAllAsync();
        }

        private async void Package_AddShorelines(object c, RoutedEventArgs _1)
        {
            // The caption decides whether this click starts an add or requests a stop.
            if (bnPackageAddShorelines.Content as string == "Add shorelines to the package...")
            {
                try
                {
                    // EnableAddShorelines(false) unchecks the draw box, whose handler saves
                    // PackageDraw = false; the setting from before the add is put back for
                    // EnableAddShorelines(true), which checks the box from it.
                    bool packageDraw = DefaultSettings.PackageDraw;
                    // Flips the button to its stop state and disables the other package items
                    // while the add runs.
                    EnableAddShorelines(false);
                    await PackageAddShorelines();
                    DefaultSettings.PackageDraw = packageDraw;
                    EnableAddShorelines(true);
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E01.313", "Package_UpdateShorelines: " + ex.Message);
                }
            }

            else
            {
                // Sets ShouldTerminate, which the add loop checks before each file, so the file in
                // progress finishes first. The loop then waits until the running add has returned
                // and its EnableAddShorelines(true) has changed the caption.
                ShouldTerminate = true;

                while (bnPackageAddShorelines.Content as string == "Stop adding shorelines")
                {
                    await Delay("@D01.314", 100); 
                }

                EnableAddShorelines(true);
            }
        }

        /// <summary>
        /// Switches the package menu between its normal state and its adding state. In the normal
        /// state the caption reads "Add", the button is green and the draw box follows the saved
        /// setting. In the adding state the caption reads "Stop", the button is pink, the draw box
        /// is unchecked and the other commands are disabled. The draw box stays enabled whenever a
        /// package is open.
        /// </summary>
        private void EnableAddShorelines(bool enabled)
        {
            if (enabled is true)
            {
                bnPackageAddShorelines.Content = "Add shorelines to the package...";
                bnPackageAddShorelines.Background = System.Windows.Media.Brushes.LightGreen;
                xbPackageDraw.IsChecked = DefaultSettings.PackageDraw;
            }
            else
            {
                bnPackageAddShorelines.Content = "Stop adding shorelines";
                bnPackageAddShorelines.Background = System.Windows.Media.Brushes.Pink;
                xbPackageDraw.IsChecked = false;
            }

            xbPackageDrawShorelineRectangles.IsEnabled = enabled;
            xbPackageDraw.IsEnabled = ClassPackages.IsOpen; // always can hide
            bnPackageRemoveShorelines.IsEnabled = enabled;
            xbPackageDrawRectangle.IsEnabled = enabled;
            bnPackageFitToView.IsEnabled = enabled;
            bnPackageCreate.IsEnabled = enabled;
            bnPackageUpdate.IsEnabled = enabled;
            bnPackageClose.IsEnabled = enabled;
            bnPackageOpen.IsEnabled = enabled;
        }

        private async void Package_UpdateShorelines(object c, RoutedEventArgs _1)
        {
            // Runs the same add with ClassPackages.Update set true around the call.
            try
            {
                ClassPackages.Update = true;
                await PackageAddShorelines();
                ClassPackages.Update = false;
            }

            catch (Exception ex)
            {
                Log.Write(true, "@E01.315", "Package_UpdateShorelines: " + ex.Message);
            }
        }

        private async Task PackageAddShorelines()
        {
            // Clears ShouldTerminate first so an old cancel does not stop the new add. The
            // dialog's title is changed for this selection and put back after an OK.
            ShouldTerminate = false;
            string fileTitle = OpenShorelineCacheFileDialog.Title;
            OpenShorelineCacheFileDialog.Title = "Select and open the 'Shoreline-Cache' folder and select one or more shoreline-files . . .";
            OpenShorelineCacheFileDialog.InitialDirectory = Shoreline_Tracer.Classes.ClassShorelineCache.GetShorelineCacheFolder();

            if (OpenShorelineCacheFileDialog.ShowDialog() is System.Windows.Forms.DialogResult.OK)
            {
                SetActivityNotification("Creating the 'Shoreline Package' ... please wait", ActivityType.ShortDuration);
                timerFlipFlop.Start();
                OpenShorelineCacheFileDialog.Title = fileTitle;
                // The ClassPackages counters read in the closing summary are zeroed here, and
                // MaximumShorelines is set to the number of selected files.
                ClassPackages.TilesAdded = 0;
                ClassPackages.AlreadyExists = 0;
                int n = 0, shorelinesAdded = 0;
                int N = OpenShorelineCacheFileDialog.FileNames.Length;
                ClassPackages.MaximumShorelines = N;

                foreach (var file in OpenShorelineCacheFileDialog.FileNames)
                {
                    // Checked before each file, so a stop request takes effect between files.
                    if (ShouldTerminate is true)
                    {
                        break;
                    }

                    // n is increased before use and the percentage uses integer division: with N
                    // of 3, the first file shows "1/3 33".
                    packagingProgress = $"Packaging shoreline {checked(n = n + 1)}/{N} " + $"{checked(n * 100) / N}: {Path.GetFileNameWithoutExtension(file)}";
                    SetStatus(packagingProgress);

                    // ShorelineIndex is n + 1, so the first file gets index 2.
                    ClassPackages.ShorelineIndex = checked(n + 1);

                    try
                    {
                        bool added = await ClassPackages.AddShoreline(file);

                        if (added is true)
                        {
                            shorelinesAdded = checked(shorelinesAdded + 1);
                            // The view redraws after every file that was added, so new shorelines
                            // appear as the loop runs.
                            await RedrawAllAsync();
                        }
                    }

                    catch (Exception ex)
                    {
                        // Yes skips the failed file and goes on. No returns at once, without the
                        // summary and without clearing the activity notification.
                        if (MB.Yes(this, ex.Message + "\r\n'" + file + "'\r\n\r\nDo you want to continue?", "Could not add the shoreline") is true)
                        {
                            continue;
                        }

                        return;
                    }
                }

                int shorelineCount = ClassPackages.GetListOfFileNames().Count;
                int tileCount = ClassPackages.GetTotalTileCount();
                SetActivityNotification("", ActivityType.ShortDuration);

                // The summary counts only files that AddShoreline reported as added. A negative
                // tile count leaves out the total tiles line.
                MB.OK(this, $"Added {shorelinesAdded} of {N:N0} selected shorelines.\r\n\r\n"
                    + $"Added {ClassPackages.TilesAdded} new tiles with shoreline points.\r\n\r\n"
                    + $"{ClassPackages.AlreadyExists} shorelines already exist in package.\r\n\r\n"
                    + $"Total shorelines in package is {shorelineCount:N0}.\r\n\r\n" +
                    (tileCount >= 0 ? $"Total tiles in package is {tileCount:N0}.\r\n\r\n" : "") +
                    "If available, see the log-file for the skipped files.", "Add shorelines to the shorelines package");
            }
        }

        private async void Package_RemoveShorelines(object c, RoutedEventArgs _1)
        {
            WndPackagedShorelines wnd = new() { Owner = this };

            // The dialog is modal, and the view redraws after it closes whether or not anything
            // was removed.
            wnd.ShowDialog();

            await RedrawAllAsync();
        }
         
        private async void Package_FitToView(object c, RoutedEventArgs _1)
        {
            // A null boundary and an invalid one produce different messages; only a valid boundary
            // is fitted and redrawn.
            ClassLatLonRectangle bounds = ClassPackages.Boundary;

            if (bounds is null)
            {
                MB.OK(this, "The package boundary is undefined.", "Could not fit the package into the plot window");
                return;
            }

            if (bounds.IsValid() is true)
            {
                await FitToView(bounds); await RedrawAllAsync();
            }
            else
            {
                MB.OK(this, $"The package boundary is invalid.\r\n\r\n" +
                    $" North \t{ClassPackages.Boundary.North:F6}\r\n West \t{ClassPackages.Boundary.West:F6}\r\n South \t{ClassPackages.Boundary.South:F6}\r\n East \t{ClassPackages.Boundary.East:F6}",
                    "Could not fit the package into the plot window");
            }
        }

        // package draw shoreline rectangle outline
        private async void Package_DrawShorelineRectangles(object c, RoutedEventArgs _1)
        {
            // Until IsReady is true, a change to the box is neither saved nor drawn.
            if (IsReady is false)
            {
                return;
            }

            DefaultSettings.PackageDrawShorelineRectangles
                = xbPackageDrawShorelineRectangles.IsChecked.Value;

            await RedrawAllAsync();
        }

        private async void Package_ShorelineRectangleWidthChanged(object c, TextChangedEventArgs _1)
        {
            if (!IsReady)
                return;

            // The background is reset first so that a valid entry clears an earlier pink error
            // mark.
            tbPackageShorelineRectangleWidth.Background = null;

            // Accepts widths 0 to 9. "12" parses but fails the bound, while "300", "-1" and "abc"
            // fail to parse; each turns the box pink and keeps the old setting.
            if (Byte.TryParse(tbPackageShorelineRectangleWidth.Text.Trim(), out byte r) is true
                && r < 10)
            {
                DefaultSettings.PackageShorelineRectangleLineWidth = r;
                await RedrawAllAsync();
            }

            else
            {
                tbPackageShorelineRectangleWidth.Background = System.Windows.Media.Brushes.Pink;
            }
        }

        private async void Package_ShorelineRectangleColor(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                try
                {
                    // The dialog starts from the current color, and whatever it returns is stored
                    // before the redraw.
                    System.Windows.Media.Color color = DefaultSettings.PackageShorelineRectangleColor;
                    DefaultSettings.PackageShorelineRectangleColor = Shoreline_Tracer.Classes.ClassChooseColorDialog.Show(color);
                    await RedrawAsync();
                }
                catch (Exception ex)
                {
                    ClassGlobal.Log.Write(true, "@E01.316", "Package_ShorelineRectangleColor: " + ex.Message);
                }
            }
        }

        // package draw tile encompassing rectangle
        private async void Package_DrawRectangle(object c, RoutedEventArgs _1)
        {
            if (IsReady is false)
            {
                return;
            }

            // The saved setting follows the check box, and the view redraws.
            DefaultSettings.PackageDrawRectangle = xbPackageDrawRectangle.IsChecked.Value;
            await RedrawAllAsync();
        }

        private async void Package_RectangleWidthChanged(object c, TextChangedEventArgs _1)
        {
            if (!IsReady)
                return;

            tbPackageRectangleWidth.Background = null;

            // The same 0 to 9 rule applies as for the shoreline rectangle width; invalid text
            // turns the box pink and keeps the old width.
            if (Byte.TryParse(tbPackageRectangleWidth.Text.Trim(), out byte r) is true
                && r < 10)
            {
                DefaultSettings.PackageRectangleLineWidth = r;
                await RedrawAsync();
            }

            else
            {
                tbPackageRectangleWidth.Background = System.Windows.Media.Brushes.Pink;
            }
        }

        private async void Package_RectangleColor(object c, RoutedEventArgs _1)
        {
            if (IsReady is false)
            {
                return;
            }

            try
            {
                // The dialog is given the current rectangle color. A failure in the dialog or the
                // redraw is logged with an error code.
                System.Windows.Media.Color color = DefaultSettings.PackageRectangleColor;
                DefaultSettings.PackageRectangleColor
                    = Shoreline_Tracer.Classes.ClassChooseColorDialog.Show(color);

                await RedrawAllAsync();
            }
            catch (Exception ex)
            {
                ClassGlobal.Log.Write(true, "@E01.317", "Package_RectangleColor: " + ex.Message);
            }
        }
        #endregion Packages
    }
}
