/*
 * Event handlers for the trainer window: its load, show, hide and close cycle, plus a few
 * augmentation and summary buttons. Window_Loaded restores the window's geometry and its controls
 * from DefaultSettings and wires the training-image file watcher. It then sets IsReady and toggles
 * visibility so that Window_VisibleChanged makes its first real pass. Each time the window becomes
 * visible, that handler checks the model and training folders, points the watcher at the training
 * folder, reviews pending prediction errors and refreshes the counts. Hiding the window hides the
 * helper windows and stops the update timer, and a close request is always cancelled and turned
 * into a Hide, so the same instance is reused.
 */
using Microsoft.ML.Data;
using Microsoft.ML.Vision;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainer.xaml
    /// </summary>
    public partial class WndTrainer : Window
    {
        /// <summary>
        /// Stops an augmentation run. Both flags are cleared first, so any loop polling
        /// ShouldTerminate or IsAugmenting can see them during the 100 ms delay. Only after that
        /// pause are the trainer controls re-enabled, image adding stopped and the plot orientation
        /// reset.
        /// </summary>
        private async void Button_StopAugmenting(object c, RoutedEventArgs _1)
        {
            MainWindow.Object.ShouldTerminate = true;
            ClassData.IsAugmenting = false;
            await ClassGlobal.Delay("@D65.056", 100);
            spTrainerControls.IsEnabled = true;
            await StopAddingImages();
            SetPlotOrientation0();
            return;
        }

        /// <summary>
        /// Rebuilds the rotate-angle text box as a symmetric list from the saved
        /// DefaultSettings.RotateAngleList, not from what is currently typed in the box. Entries
        /// that do not parse as integers are skipped, as are zero and values beyond ±60. If no
        /// angle in range is found, the box is left unchanged.
        /// </summary>
        private void Button_RotateAnglesFill(object c, RoutedEventArgs _1)
        {
            String[] angles = DefaultSettings.RotateAngleList.Split(',', StringSplitOptions.TrimEntries);
            List<int> rotateAngles = new List<int> { };
            // The first pass keeps only negative angles in [-60, -1]. If any exist, the positive
            // entries in the saved list are ignored entirely.
            foreach (String angle in angles)
            {
                if (int.TryParse(angle.Trim(), out int angleValue))
                {
                    if (angleValue == 0) continue;
                    if (-60 <= angleValue && angleValue < 0) rotateAngles.Add(angleValue);
                }
            }
            // Writes the negatives in their saved order, then appends them reversed and negated as
            // a mirror. Example: saved "-30,-10,20" gives negatives [-30,-10], so the text becomes
            // "-30,-10,". The reversed list [-10,-30] is negated to "10,30", ending as
            // "-30,-10,10,30".
            if (rotateAngles.Count > 0)
            {
                tbRotateAngleList.Text = "";
                foreach (int angle in rotateAngles)
                {
                    tbRotateAngleList.Text += $"{angle},";
                }
                // Reversing makes the mirrored half climb away from zero. Only the last mirrored
                // value is written without a trailing comma.
                rotateAngles.Reverse();
                int n = rotateAngles.Count;
                for (int i = 0; i < n; ++i)
                {
                    int angle = -rotateAngles[i];
                    if (i < n - 1) tbRotateAngleList.Text += $"{angle},";
                    else tbRotateAngleList.Text += $"{angle}";
                }
                return;
            }
            // Reached only when no negative angle was found, so rotateAngles is still empty and
            // the saved list is parsed again for positives in [1, 60].
            foreach (String angle in angles)
            {
                if (int.TryParse(angle.Trim(), out int angleValue))
                {
                    if (0 < angleValue && angleValue <= 60) rotateAngles.Add(angleValue);
                }
            }
            // Mirrors in the other direction: saved "10,40" becomes "10,40,-40,-10". Only this
            // branch disables the fill button.
            if (rotateAngles.Count > 0)
            {
                tbRotateAngleList.Text = "";
                foreach (int angle in rotateAngles)
                {
                    tbRotateAngleList.Text += $"{angle},";
                }
                rotateAngles.Reverse();
                int n = rotateAngles.Count;
                for (int i = 0; i < n; ++i)
                {
                    int angle = -rotateAngles[i];
                    if (i < n - 1) tbRotateAngleList.Text += $"{angle},";
                    else tbRotateAngleList.Text += $"{angle}";
                }
                bnRotateImagesFill.IsEnabled = false;
                return;
            }
        }

        /// <summary>
        /// Validates the augment-since hours as the user types. A blank box returns early with the
        /// background cleared, leaving both the stored value and the checkbox untouched.
        /// </summary>
        private void Button_AugmentSinceChanged(object c, TextChangedEventArgs _1)
        {
            tbAugmentSince.Background = null;

            if (String.IsNullOrWhiteSpace(tbAugmentSince.Text))
            {
                return;
            }

            // Values of at least 0.1 hours are stored in the sinceHoursAgo field and in
            // DefaultSettings. Anything else, such as "0.05" or non-numeric text, turns the box
            // pink and unchecks the augment-since option, and the last valid value stays stored.
            if (double.TryParse(tbAugmentSince.Text.Trim(), out double since) && 0.1 <= since)
            {
                sinceHoursAgo = since;
                DefaultSettings.AugmentSinceHoursAgo = since;
            }
            else
            {
                tbAugmentSince.Background = Brushes.Pink;
                xbAugmentSince.IsChecked = false;
            }
            return;
        }

        private void Button_AugmentSince(object c, RoutedEventArgs _1)
        {
            // The cast reads the checkbox's nullable IsChecked as a plain bool; a null
            // (indeterminate) state would throw InvalidOperationException here.
            DefaultSettings.AugmentSince = (bool)xbAugmentSince.IsChecked;
            return;
        }

        private void Button_TrainMacroModel(object c, RoutedEventArgs _1)
        {
            // Delegates entirely to the main window; nothing on this form changes.
            MainWindow.Object.TrainMacroModel();
            return;
        }

        /// <summary>
        /// Reports how many .png training images exist. The first count searches every subfolder,
        /// so it can exceed the sum of the W, S and L totals listed below it.
        /// </summary>
        private void Button_Summary(object c, RoutedEventArgs _1)
        {
            String folder = ClassData.GetTrainingImagesFolder();
            if (Directory.Exists(folder))
            {
                int count = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories).Length;
                if (count == 0)
                {
                    MB.OK(this, $"Could not find any training images in the folder:\r\n\r\n'" + folder + "'", "Training Images Summary");
                    return;
                }
                String message = $"Total training images {count}\r\n\r\n";
                // Each category is a direct subfolder whose .png files are counted without
                // recursion. A missing subfolder adds only its heading line to the message. count
                // is reused here, so it no longer holds the overall total.
                String[] categories = new String[] { "W", "S", "L" };
                foreach (String category in categories)
                {
                    message += $"Image type \'{category}\'{Environment.NewLine}";
                    String catfolder = folder + "\\" + category;
                    if (Directory.Exists(catfolder))
                    {
                        if ((count = Directory.GetFiles(catfolder, "*.png", SearchOption.TopDirectoryOnly).Length) == 0)
                        {
                            message += $" Total images = 0{Environment.NewLine}{Environment.NewLine}";
                            continue;
                        }
                        // r is fixed at zero, so Normal always equals the category total and
                        // Rotated R always shows 0. Example: 40 images in W gives Normal 40,
                        // Rotated R 0, Total 40.
                        int r = 0;
                        int n = count - r;
                        message += $" Normal \t {n}{Environment.NewLine}";
                        message += $" Rotated R \t {r}{Environment.NewLine}";
                        message += $" Total \t {count}{Environment.NewLine}";
                        message += $"{Environment.NewLine}";
                    }
                }
                MB.OK(this, message, "Training Images Summary");
            }
            else
            {
                // The missing folder path becomes the message text, and the failure goes in the
                // title.
                MB.OK(this, folder, "Could not find the training images folder");
            }
            return;
        }

        /// <summary>
        /// Runs on each visibility change but does nothing until Window_Loaded has set IsReady.
        /// </summary>
        private async void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
        {
            if (!IsReady) return;
            if (IsVisible)
            {
                // The window stays disabled while the macro-folder check runs, so a Close from
                // that check happens before any control can be used.
                IsEnabled = false;
                // The switch-to-classifier button needs an existing model zip file, and the
                // spControls panel is usable only with the micro model.
                bnSwitchToClassifier.IsEnabled = File.Exists(ClassModels.GetModelZipFile());

                spControls.IsEnabled = (ClassModels.TypeModel == TypeModel.Micro);

                // If in macro-mode then MacroModelFolder must exist
                if (ClassModels.TypeModel == TypeModel.Macro && !Directory.Exists(ClassModels.GetMacroModelClassFolder()))
                {
                    MB.OK(this,
                     $"The 'Macro-Model' folder is undefined.\r\n\r\n" +
                        $"To define the 'Macro-Model', select the 'Models' menu.",
                        "Could not enable the Trainer form");
                    // Close is routed to Window_Closing, which cancels it and hides the window
                    // instead.
                    Close();
                    return;
                }
                IsEnabled = true;

                timerUpdateControls.Start();

                if (DefaultSettings.WndTrainerProgressLog)
                {
                    WndTrainerProgressLog.Show();
                }
                else
                {
                    WndTrainerProgressLog.Hide();
                }

                // Awaited before the folder checks below, at a point where the window is already
                // enabled and the timer is running.
                await ScheduledShorelineChanged();

                String folder;
                // Macro mode checks the macro-model folder; micro mode checks the current
                // scan-mode folder.
                if (ClassModels.TypeModel == TypeModel.Macro)
                    folder = ClassModels.GetMacroModelFolder();
                else
                    folder = ClassData.GetScanModeFolder();

                String training = ClassData.GetTrainingImagesFolder();

                // A missing training folder is not fatal. The window stays open with a pink note
                // in the model zip box, and the watcher keeps its previous path and state.
                if (Directory.Exists(training))
                {
                    if (Directory.Exists(folder))
                    {
                        // Restart watching the current training image folder
                        TrainingImageWatcher.Path = training;
                        TrainingImageWatcher.EnableRaisingEvents = true;
                        TrainingImageWatcher.Filter = "*.png";
                    }
                    else
                    {
                        if (ClassModels.TypeModel == TypeModel.Macro)
                        {
                            if (String.IsNullOrWhiteSpace(folder)) folder = "The 'Macro-Model' folder is undefined.";
                            MB.OK(this,
                                $"Could not find the Macro-Model folder:\r\n\r\n" +
                                $"'" + folder + "'\r\n\r\n" +
                                $"To define the folder, select the 'Models' menu.",
                                "Could not enable the Trainer form");
                        }
                        else // MICRO_MODEL
                        {
                            if (String.IsNullOrWhiteSpace(folder)) folder = "The 'Z#\\W#H#\\scan-mode' folder is undefined.";
                            MB.OK(this,
                                $"Could not find the Micro-Model scan-mode folder:\r\n\r\n" +
                                $"'" + folder + "'\r\n\r\n" +
                                $"To define the folder, select the 'Models' menu.",
                                "Could not enable the Trainer form");
                        }
                        // Either message path closes the form, which Window_Closing turns into a
                        // hide.
                        Close();
                        return;
                    }
                }
                else
                {
                    tbModelZipFile.Text = "Undefined 'Training Images' folder. Refer to the 'Models' menu.";
                    tbModelZipFile.Background = Brushes.Pink;
                }

                // Pending prediction errors or warnings are reviewed on each show. This handler is
                // async void, so an escaping exception would be raised on the dispatcher with no
                // caller to catch it. Failures are therefore logged under the tag instead.
                if (predictionErrors.Count > 0 || predictionWarnings.Count > 0)
                {
                    try
                    {
                        await ReviewPredictionErrors();
                    }
                    catch (Exception e)
                    {
                        Log.Write(true, "@E65.058", e.Message);
                    }
                }

                // Counts are refreshed after the folder checks and the review.
                UpdateTrainingImageCount();

                ShowTrainingImageCounts(false, true);
            }
            else // If window not visible then hide the counts and progress forms and stop the timer
            {
                // Hiding puts away all three count windows and the progress log and stops the
                // periodic control updates; the next show restarts the timer.
                wndTrainingImageWSLCounts.Hide();
                wndTrainingImageWLCounts.Hide();
                wndTrainingImageMUCounts.Hide();
                WndTrainerProgressLog.Hide();
                timerUpdateControls.Stop();
            }
        }
        /// <summary>
        /// Turns every close request into a hide, so the form and its helper windows can be shown
        /// again. Cancel is set synchronously before the first await, because the caller reads it
        /// as soon as the handler returns at its first await.
        /// </summary>
        private async void Window_Closing(object c, CancelEventArgs e)
        {
            e.Cancel = true;
            if (IsVisible)
            {
                e.Cancel = true;
                // IsClosing blocks a second close request while this one is still awaiting
                // StopAddingImages.
                if (IsClosing) return;

                // If the trainer is currently training, stop training.
                if (ClassData.IsTraining)
                {
                    var response = MB.Yes(this,
                        $"The program is training the image classifier.\r\n\r\n" +
                        $"Do you want to stop training now?",
                        "Warning: Could not close the form");

                    // Declining leaves the form visible and training running; Cancel is already
                    // set, so nothing closes.
                    if (!response)
                    {
                        return;
                    }
                    StopTrainer(false);
                }

                IsClosing = true;

                // The helper windows only hide on Close, so the same instances can be shown again.
                wndReviewTrainerPredictionResults.Close();
                WndTrainerProgressLog.Close();
                wndTrainingImageWSLCounts.Close();
                wndTrainingImageWLCounts.Close();
                wndTrainingImageMUCounts.Close();

                // This save runs only when a session exists; the later save runs unconditionally.
                if (ClassSession.Exists())
                {
                    DefaultSettings.Save();
                }

                // These flags record each helper window's visibility as read after the Close calls
                // above. Window_Loaded uses them to decide which count window to show next time.
                DefaultSettings.WndTrainingImageWSLCounts = wndTrainingImageWSLCounts.IsVisible;
                DefaultSettings.WndTrainingImageWLCounts = wndTrainingImageWLCounts.IsVisible;
                DefaultSettings.WndTrainingImageMUCounts = wndTrainingImageMUCounts.IsVisible;
                DefaultSettings.WndTrainerProgressLog = WndTrainerProgressLog.IsVisible;

                // Save on the app specific settings
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                // The window is set to normal state before its actual size and position are
                // copied. StartupLocation becomes Manual, so the next load uses these saved
                // bounds.
                WindowState = WindowState.Normal;
                DefaultSettings.Height = this.ActualHeight;
                DefaultSettings.Width = this.ActualWidth;
                DefaultSettings.Left = this.Left;
                DefaultSettings.Top = this.Top;
                DefaultSettings.Save();

                // IsClosing is cleared only after image adding has stopped, so close requests
                // during that wait return early.
                await StopAddingImages();
                IsClosing = false;
            }

            // Both termination flags are reset on every close request, visible or not, just before
            // the window is hidden.
            MainWindow.Object.ShouldTerminate = false;
            ShouldTerminate = false;
            Hide();
        }

        /// <summary>
        /// Restores the form from DefaultSettings once it loads. An error shows a message box but
        /// still lets IsReady be set and the final hide and show run.
        /// </summary>
        private void Window_Loaded(Object c, RoutedEventArgs _1)
        {
            try
            {
                // Restore the window location and size
                DefaultSettings.Reload();
                this.Height = DefaultSettings.Height;
                this.Width = DefaultSettings.Width;
                this.Left = DefaultSettings.Left;
                this.Top = DefaultSettings.Top;
                (this.Top, this.Left) = ClassGlobal.MoveInToDisplay(this.Top, this.Left, this.ActualWidth, this.ActualHeight);
                this.WindowStartupLocation = DefaultSettings.StartupLocation;

                // Watcher handlers are attached here; the watch path is set later, each time the
                // window becomes visible.
                TrainingImageWatcher.Created += new FileSystemEventHandler(TrainingImageWatcher_Created);
                TrainingImageWatcher.Changed += new FileSystemEventHandler(TrainingImageWatcher_Changed);
                TrainingImageWatcher.Deleted += new FileSystemEventHandler(TrainingImageWatcher_Deleted);
                TrainingImageWatcher.Renamed += new RenamedEventHandler(TrainingImageWatcher_Renamed);
                TrainingImageWatcher.Error += new ErrorEventHandler(TrainingImageWatcher_Error);

                // The title names the session and the current mode's model, with Shorelines used
                // for any mode other than Calibration or Samples.
                if (ClassMode.Current == MODE.Calibration) Title = "Trainer: Session '" + ClassSession.Current + "' Calibration Model";
                else if (ClassMode.Current == MODE.Samples) Title = "Trainer: Session '" + ClassSession.Current + "' Samples Model";
                else Title = "Trainer: Session '" + ClassSession.Current + "' Shorelines Model";
                WndTrainerProgressLog.Title = "Trainer progress: Session '" + ClassSession.Current + "' model";

                // Window controls
                SizeToContent = DefaultSettings.SizeToContent;

                xbNormalize.IsChecked = DefaultSettings.Normalize;

                xbFilterColors.IsChecked = DefaultSettings.FilterColors;
                xbFilterLBG.IsChecked = DefaultSettings.FilterLBG;
                xbFilterLBR.IsChecked = DefaultSettings.FilterLBR;
                xbFilterWRG.IsChecked = DefaultSettings.FilterWRG;
                xbFilterWRB.IsChecked = DefaultSettings.FilterWRB;

                xbJitter.IsChecked = DefaultSettings.Jitter;
                xbJitterX.IsChecked = DefaultSettings.JitterX;
                xbJitterS.IsChecked = DefaultSettings.JitterS;
                xbJitterWL.IsChecked = DefaultSettings.JitterWL;
                xbJitterDraw.IsChecked = DefaultSettings.JitterDraw;

                xbRotate360.IsChecked = DefaultSettings.Rotate360;
                tbRotationStepSize.Text = DefaultSettings.RotateStepSize.ToString();

                // Rotate360 and RotateAngles are kept exclusive: with Rotate360 on, the angle-list
                // option starts unchecked whatever its saved value.
                if (DefaultSettings.Rotate360)
                {
                    xbRotateAngles.IsChecked = false;
                }
                else
                {
                    xbRotateAngles.IsChecked = DefaultSettings.RotateAngles;
                }
                tbRotateAngleList.Text = DefaultSettings.RotateAngleList;
                // Blank saved lists fall back to defaults: ±10 to ±60 in steps of 10 for angles,
                // and 3,6,9 for jitter.
                if (String.IsNullOrWhiteSpace(tbRotateAngleList.Text)) tbRotateAngleList.Text = "-60,-50,-40,-30,-20,-10,10,20,30,40,50,60";
                xbRotateJittered.IsChecked = DefaultSettings.JitterRotate;

                tbJitterList.Text = DefaultSettings.JitterList;
                if (String.IsNullOrWhiteSpace(tbJitterList.Text)) tbJitterList.Text = "3,6,9";

                // Shown with one decimal. The same 0.1-hour minimum as in
                // Button_AugmentSinceChanged decides whether the saved checkbox state is kept or
                // the box turns pink and unchecked.
                tbAugmentSince.Text = $"{DefaultSettings.AugmentSinceHoursAgo:F1}";
                if (DefaultSettings.AugmentSinceHoursAgo >= 0.1)
                {
                    xbAugmentSince.IsChecked = DefaultSettings.AugmentSince;
                    tbAugmentSince.Background = null;
                }
                else
                {
                    tbAugmentSince.Background = Brushes.Pink;
                    xbAugmentSince.IsChecked = false;
                }

                EnableRotateJittered();

                xbSaveRetrainedModels.IsChecked = DefaultSettings.SaveRetrainedModels;
                tbMaxRetrainCount.Text = DefaultSettings.MaxRetrainCount.ToString();
                xbRetrainModels.IsChecked = DefaultSettings.RetrainModels;

                xbViewAugmentedImage.IsChecked = DefaultSettings.ViewAugmentImage;
                xbViewPresavedImage.IsChecked = DefaultSettings.ViewPresavedImage;
                xbViewJustSavedImages.IsChecked = DefaultSettings.ViewJustSavedImage;

                tbScanDrawDelay.Text = DefaultSettings.DrawScanRectangleDelay.ToString();
                tbMaxRetrainCount.Text = DefaultSettings.MaxRetrainCount.ToString();

                // The minimum metrics are copied into the shared tracer data first; the metric
                // boxes further down display them from there.
                ClassShorelineTracerData.MinMetricL = DefaultSettings.MinMetricL;
                ClassShorelineTracerData.MinMetricS = DefaultSettings.MinMetricS;
                ClassShorelineTracerData.MinMetricW = DefaultSettings.MinMetricW;

                // Initialize the classification test options
                xbTestClassifyAll.IsChecked = false;
                xbTestClassifyFinal.IsChecked = false;
                if (DefaultSettings.TestClassifyFinal)
                {
                    xbTestClassifyFinal.IsChecked = true;
                }
                else if (DefaultSettings.TestClassifyAll)
                {
                    xbTestClassifyAll.IsChecked = true;
                }

                tbTraceMargin.Text = $"{DefaultSettings.TraceMargin}";
                tbMinProbabilities.Text = $"{DefaultSettings.MinProbabilities}";

                xbShowTrainingImageCounts.IsChecked = DefaultSettings.ShowTrainingImageCounts;

                tbStepSize.Text = ClassData.GetTrainerStepSize().ToString();

                // Owned windows stay in front of this form and minimize with it.
                WndTrainerProgressLog.Owner = this;
                MainWindow.Object.wndImageMagnifier.Owner = this;
                MainWindow.Object.wndImageMagnifier.Owner = this;
                wndTrainingImageWLCounts.Owner = this;
                wndTrainingImageWSLCounts.Owner = this;

                // Both location combo boxes offer the same five choices and start at "none".
                cbTrainingImageLocations.Items.Clear();
                cbTrainingImageLocations.Items.Add("W");
                cbTrainingImageLocations.Items.Add("S");
                cbTrainingImageLocations.Items.Add("L");
                cbTrainingImageLocations.Items.Add("all");
                cbTrainingImageLocations.Items.Add("none");
                cbTrainingImageLocations.SelectedItem = "none";

                cbSelectedTrainingImageLocations.Items.Clear();
                cbSelectedTrainingImageLocations.Items.Add("W");
                cbSelectedTrainingImageLocations.Items.Add("S");
                cbSelectedTrainingImageLocations.Items.Add("L");
                cbSelectedTrainingImageLocations.Items.Add("all");
                cbSelectedTrainingImageLocations.Items.Add("none");
                cbSelectedTrainingImageLocations.SelectedItem = "none";

                // The jitter delay setting is cast to int into ClassData, and that value is what
                // gets displayed.
                ClassData.JitterDelay = (int)DefaultSettings.JitterDelay;
                tbJitterDelay.Text = ClassData.JitterDelay.ToString();

                // Only one count window is restored, in the order WSL, then WL, then MU, even if
                // several were saved as visible.
                if (DefaultSettings.WndTrainingImageWSLCounts)
                {
                    wndTrainingImageWSLCounts.Owner = this;
                    wndTrainingImageWSLCounts.Activate();
                    wndTrainingImageWSLCounts.Show();
                }
                else if (DefaultSettings.WndTrainingImageWLCounts)
                {
                    wndTrainingImageWLCounts.Owner = this;
                    wndTrainingImageWLCounts.Activate();
                    wndTrainingImageWLCounts.Show();
                }
                else if (DefaultSettings.WndTrainingImageMUCounts)
                {
                    wndTrainingImageMUCounts.Owner = this;
                    wndTrainingImageMUCounts.Activate();
                    wndTrainingImageMUCounts.Show();
                }
                else
                {
                    wndTrainingImageWSLCounts.Hide();
                    wndTrainingImageWLCounts.Hide();
                    wndTrainingImageMUCounts.Hide();
                }

                if (DefaultSettings.WndTrainerProgressLog)
                {
                    WndTrainerProgressLog.Show();
                }
                else
                {
                    WndTrainerProgressLog.Hide();
                }

                menuEvaluateArchitectures.IsChecked = DefaultSettings.EvaluateArchitectures;
                menuEvaluateLearningRates.IsChecked = DefaultSettings.EvaluateLearningRates;
                menuEvaluateBatchSizes.IsChecked = DefaultSettings.EvaluateBatchSizes;
                menuEvaluateEpochs.IsChecked = DefaultSettings.EvaluateEpochs;
                tbArchitectures.Text = DefaultSettings.EvaluateArchitectureList;
                tbLearningRates.Text = DefaultSettings.EvaluateLearningRateList;
                tbBatchSizes.Text = DefaultSettings.EvaluateBatchSizeList;
                tbEpochs.Text = DefaultSettings.EvaluateEpochList;

                GetEvaluateArchitectures();
                GetEvaluateLearningRates();
                GetEvaluateBatchSizes();
                GetEvaluateEpochs();

                cbTrainingArchitecture.Items.Clear();
                // The tile scale is shown zero-padded to two digits, for example 5 as "Z05". The
                // macro model always shows a fixed 256 by 256 scan size; the micro model shows the
                // current scan width and height.
                tbTileScale.Text = $"Z{ClassData.TileScale:D2}";
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    tbScanSize.Text = "W256H256";
                }
                else
                {
                    tbScanSize.Text = $"W{ClassData.ScanWidth}H{ClassData.ScanHeight}";
                }
                ShouldEnableTrainerControls();
                // Lists the first four values of the ML.NET architecture enum by casting 0 to 3.
                // The saved architecture is selected by name, so if it is not among these four,
                // nothing is selected.
                for (int i = 0; i < 4; ++i)
                {
                    ImageClassificationTrainer.Architecture architecture = (ImageClassificationTrainer.Architecture)i;
                    cbTrainingArchitecture.Items.Add(architecture.ToString());
                }
                cbTrainingArchitecture.SelectedItem = ClassShorelineTracerData.Architecture.ToString();
                // The learning rate is shown with four decimals, for example 0.01 as "0.0100".
                tbTrainingLearningRate.Text = ClassShorelineTracerData.LearningRate.ToString("F4");
                tbTrainingBatchSize.Text = ClassShorelineTracerData.BatchSize.ToString();
                tbTrainingEpochs.Text = ClassShorelineTracerData.Epochs.ToString();

                minMetricL.Text = $"{ClassShorelineTracerData.MinMetricL:F3}";
                minMetricS.Text = $"{ClassShorelineTracerData.MinMetricS:F3}";
                minMetricW.Text = $"{ClassShorelineTracerData.MinMetricW:F3}";

                UpdateTrainingImageCount();
                timerUpdateControls.Start();
                // Raising and then lowering the height by one leaves the size unchanged but makes
                // WPF process a height change.
                this.Height += 1;
                this.Height -= 1;
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message + "\r\n" + ex.StackTrace, "An unexpected error occurred");
            }

            // IsReady must be set before the hide and show. The pair flips IsVisible twice, so the
            // visibility handler runs its hidden branch and then its visible branch with the full
            // checks; without IsReady set, both passes would return at its IsReady test.
            IsReady = true;
            Hide();
            Show();
        }
    }
}
