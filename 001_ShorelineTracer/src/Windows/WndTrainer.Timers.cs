/*
 * A self-rescheduling refresh handler rebuilds the trainer window's button states, labels, colors
 * and visibility from shared state in MainWindow.Object, ClassModels, ClassData and
 * DefaultSettings, and from the window's image-count fields nM, nU, nS, nL and nW. Its branches
 * depend on whether training is running, whether the model type is Macro or Micro, and whether the
 * scan mode is WSL or WL. A second timer handler only forwards to ReportProgress. The menu,
 * checkbox and text-box handlers write the user's view choices and the scan draw delay into
 * DefaultSettings.
 */
using Microsoft.ML.Data;
using Microsoft.Win32;
using Shoreline_Tracer;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;


namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainer.xaml
    /// </summary>
    public partial class WndTrainer : Window
    {
        private void Timer_UpdateControls(object? c, EventArgs _1)
        {
            // The timer is stopped here and started again only at the end, so the next refresh is
            // scheduled only after this whole update has finished.
            timerUpdateControls.Stop();
    
            EnableEvaluationStart();

            if (bnStopAugmenting.IsVisible)
            {
                spTrainerControls.Visibility = Visibility.Hidden;
            }
            else
            {
                spTrainerControls.Visibility = Visibility.Visible;
            }

            // MainWindow decides whether a selection can be created. When it can, the label shows
            // the three point-list sizes, for example "W=3, S=0, L=5".
            bnCreateSelectedTrainingImages.IsEnabled = MainWindow.Object.CanCreateTheTrainingImageSelection();
            
            if (bnCreateSelectedTrainingImages.IsEnabled)
            {                
                int w = MainWindow.Object.TrainingImagePointsW.List.Count;
                int s = MainWindow.Object.TrainingImagePointsS.List.Count;
                int l = MainWindow.Object.TrainingImagePointsL.List.Count;

                bnCreateSelectedTrainingImages.Content = $"Create training images W={w}, S={s}, L={l} ...";
            }
            else
            {
                bnCreateSelectedTrainingImages.Content = $"Create selected training images...";
            }


            bnClearWSL.IsEnabled = MainWindow.Object.CanClearTheTrainingImageSelectionList("WSL");

            bnSwitchToClassifier.IsEnabled = File.Exists(ClassModels.MicroModelZipFile);

            // These are the defaults for every state. Only the idle Macro branch below swaps them,
            // showing the macro train button in place of the model-class border.
            bnTrainMacroModel.Visibility = Visibility.Hidden;
            bdModelClass.Visibility = Visibility.Visible;

            // During training the label names the class being trained, orange for Macro and yellow
            // for Micro. When idle, Micro shows a yellow prompt to train.
            if (ClassData.IsTraining)
            {
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    tbModelClass.Text = $"Training the Macro-Model-Class";
                    tbModelClass.Background =Brushes.Orange;
                }
                else
                {
                    tbModelClass.Text = $"Training the Micro-Model-Class";
                    tbModelClass.Background = Brushes.Yellow;
                }
            }
            else
            {
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    bnTrainMacroModel.Visibility = Visibility.Visible;
                    bdModelClass.Visibility = Visibility.Collapsed;
                }
                else
                {
                    tbModelClass.Text = $"Train the Micro-Model-Class";
                    tbModelClass.Background = Brushes.Yellow;
                }
            }

            int ts = ClassData.TileScale;
            // The D2 format pads to two digits, so a scale of 5 shows as "05".
            tbTileScale.Text = $"{ts:D2}";
            
            // Macro models always show W256H256. For Micro, the checked cast throws
            // OverflowException if a scan dimension exceeds 32767.
            short scanW = checked((short)(ClassModels.TypeModel != TypeModel.Macro ? ClassData.ScanWidth : 256));
            short h = checked((short)(ClassModels.TypeModel != TypeModel.Macro ? ClassData.ScanHeight : 256));
            tbScanSize.Text = $"W{scanW}H{h}";

            // Any scan mode other than WSL or WL is shown as "??".
            if (ClassData.ScanMode == SCANMODE.WSL)
            {
                tbScanMode.Text = "WSL";
            }
            else if (ClassData.ScanMode == SCANMODE.WL)
            {
                tbScanMode.Text = "WL";
            }
            else
            {
                tbScanMode.Text = "??";
            }

            // While training, the main control panel is locked and the start button becomes a pink
            // stop button. The settings button and the locations combo are disabled.
            if (ClassData.IsTraining)
            {
                spControls.IsEnabled = false;
                
                bnReviewPredictionErrors.Visibility = Visibility.Collapsed;

                bnTrainingStart.Background = Brushes.Pink;
                bnTrainingStart.Content = "Stop training";

                bnTrainerSettings.IsEnabled = false;
                bnTrainingStart.IsEnabled = true;

                cbTrainingImageLocations.IsEnabled = false;
                cbTrainingImageLocations.Background = null;
            }
            else
            {
                // When idle, the control panel is usable only if the macro-model folder exists and
                // the model type is Micro.
                string modelParentFolder = ClassModels.GetMacroModelClassFolder();

                spControls.IsEnabled = Directory.Exists(modelParentFolder) && ClassModels.TypeModel == TypeModel.Micro;

                bnTrainerSettings.IsEnabled = true;
                
                // The review button is hidden while the review window is open. Otherwise errors
                // win over warnings, and each is detected either from the in-memory list or from
                // its list file on disk.
                if (wndReviewTrainerPredictionResults.IsVisible)
                {
                    bnReviewPredictionErrors.Visibility = Visibility.Collapsed;
                }
                else
                {
                    string errorListFile = ClassData.GetPredictionErrorListFile();
                    string warningListFile = ClassData.GetPredictionWarningListFile();

                    if (predictionErrors.Count>0 || File.Exists(errorListFile))
                    {
                        bnReviewPredictionErrors.Visibility = Visibility.Visible;
                        bnReviewPredictionErrors.Content= "Errors...";
                    }
                    else if (predictionWarnings.Count>0 || File.Exists(warningListFile))
                    {
                        bnReviewPredictionErrors.Visibility = Visibility.Visible;
                        bnReviewPredictionErrors.Content = "Warnings...";
                    }
                    else
                    {
                        bnReviewPredictionErrors.Visibility = Visibility.Collapsed;
                    }

                    // In Macro mode this only ever enables the review button when either nM or nU
                    // is positive. Micro mode sets it explicitly either way.
                    if (ClassModels.TypeModel == TypeModel.Macro)
                    {
                        if (nM > 0 || nU > 0)
                        {
                            bnReviewTrainingImages.IsEnabled = true;
                        }
                    }
                    else
                    {
                        if (nS > 0 || nL > 0 || nW > 0)
                        {
                            bnReviewTrainingImages.IsEnabled = true;
                        }
                        else
                        {
                            bnReviewTrainingImages.IsEnabled = false;
                        }
                    }
                }

                bool modelZipsExist = false;

                bnTrainingStart.Content = "Start training . . .";

                bnSwitchToClassifier.IsEnabled = File.Exists(ClassModels.MicroModelZipFile);

                if (Directory.Exists(modelParentFolder))
                {
                    // The search is recursive, so a zip in any subfolder of the model folder
                    // counts as an existing model.
                    modelZipsExist = Directory.GetFiles(modelParentFolder, "*.zip", SearchOption.AllDirectories).Length!=0;
                }

                // This runs before the start condition below reads nM, nU, nS, nL and nW.
                UpdateTrainingImageCount();
                
                // Training can start only when every class the mode needs has images. Macro needs
                // M and U, WSL needs S, L and W, and WL needs L and W. For example, WL with nW=4
                // and nL=0 keeps the button disabled.
                if ((ClassModels.TypeModel == TypeModel.Macro && nM > 0 && nU > 0) ||
                    (ClassModels.TypeModel != TypeModel.Macro && ClassData.ScanMode == SCANMODE.WSL && nS > 0 && nL > 0 && nW > 0) || 
                    (ClassModels.TypeModel != TypeModel.Macro && ClassData.ScanMode == SCANMODE.WL && nL > 0 && nW > 0))
                {
                    bnTrainingStart.IsEnabled = true;

                    // Precedence for the start button: an open review window disables it.
                    // Otherwise modified training images turn it orange with "Retrain now...",
                    // existing model zips turn it yellow, and a first training shows light green.
                    if (wndReviewTrainerPredictionResults.IsVisible)
                    {
                        bnTrainingStart.Background = null;
                        bnTrainingStart.IsEnabled = false;
                    }
                    else if (IsTrainingImageModified)
                    {
                        bnTrainingStart.Background = Brushes.Orange;
                        bnTrainingStart.Content = "Retrain now...";
                    }
                    else if (modelZipsExist)
                    {
                        bnTrainingStart.Background = Brushes.Yellow;
                    }
                    else
                    {
                        bnTrainingStart.Background = Brushes.LightGreen;
                    }
                }
                else
                {
                    bnTrainingStart.IsEnabled = false;
                    bnTrainingStart.Background = null;
                }

                // The locations combo becomes green and usable when any image of the relevant
                // classes exists. In Macro mode it is not reset when nM and nU are both zero.
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    if (nM > 0 || nU > 0)
                    {
                        cbTrainingImageLocations.Background = Brushes.LightGreen;
                        cbTrainingImageLocations.IsEnabled = true;

                        bnReviewTrainingImages.IsEnabled = true;
                    }
                }
                else
                {
                    if ((nS > 0 || nL > 0 || nW > 0))
                    {
                        cbTrainingImageLocations.Background = Brushes.LightGreen;
                        cbTrainingImageLocations.IsEnabled = true;

                        bnReviewTrainingImages.IsEnabled = true;
                    }
                    else
                    {
                        cbTrainingImageLocations.Background = null;
                        cbTrainingImageLocations.IsEnabled = false;

                        bnReviewTrainingImages.IsEnabled = false;
                    }
                }

                // The save-retrained-models checkbox is usable only when retraining is enabled in
                // the settings.
                xbSaveRetrainedModels.IsEnabled = DefaultSettings.RetrainModels;
            }
            
            
            // Only the count window that matches the current scan mode may remain visible. The
            // other one is hidden on every tick.
            if (ClassData.ScanMode == SCANMODE.WSL)
            {
                wndTrainingImageWLCounts.Hide();
            }
            else
            {
                wndTrainingImageWSLCounts.Hide();
            }
            
            // ShowCounts is true if any of the three count windows is visible after the hiding
            // above.
            ShowCounts = wndTrainingImageWSLCounts.IsVisible || wndTrainingImageWLCounts.IsVisible || wndTrainingImageMUCounts.IsVisible;

            ShouldEnableTrainerControls();

            UpdateImageRotationControls();

            timerUpdateControls.Start();
        }
        private void Timer_ReportProgress(object? c, EventArgs _1)
        {
            ReportProgress();
        }

        #region MENU
        private void View_MenuOpened(object c, EventArgs _1)
        {
        }

        /// <summary>
        /// The selected-locations combo is reset to "none" before MainWindow is asked to draw the
        /// locations of the chosen file.
        /// </summary>
        private async void View_TrainingImageLocations(object c, RoutedEventArgs _1)
        {
            cbSelectedTrainingImageLocations.SelectedItem = "none";

            // The cast throws if the selected item is not a string. A null selection passes
            // through as null.
            string fileName = (string)cbTrainingImageLocations.SelectedItem;

            await MainWindow.Object.ShouldDrawSelectedTrainingImageLocations(fileName);
        }
        /// <summary>
        /// The background is reset to white first. Blank text leaves the settings unchanged without
        /// a warning.
        /// </summary>
        private void TextBox_ScanDrawDelayChanged(object c, RoutedEventArgs _1)
        {
            tbScanDrawDelay.Background = Brushes.White;

            if (!string.IsNullOrWhiteSpace(tbScanDrawDelay.Text))
            {

                ushort x;

                // Values from 0 to 2000 inclusive are stored both in DefaultSettings and in the
                // window field. Input such as "2500", "-1" or "abc" turns the box pink and keeps
                // the previous delay.
                if (ushort.TryParse(tbScanDrawDelay.Text, out x) && x <= 2000)
                {
                    DefaultSettings.DrawScanRectangleDelay = x;
                    DrawScanRectangleDelay = x;
                    return;
                }
                else
                {
                    tbScanDrawDelay.Background = Brushes.Pink;
                }
            }
        }

        private void View_PreAugmentImage(object c, RoutedEventArgs _1)
        {
            // Value throws InvalidOperationException if the checkbox is in its indeterminate
            // (null) state. The same holds for the two handlers below.
            DefaultSettings.ViewAugmentImage = xbViewAugmentedImage.IsChecked.Value;
        }
        /// <summary>
        /// Stores whether a just-saved image should be shown in the settings.
        /// </summary>
        private void View_JustSavedImage(object c, RoutedEventArgs _1)
        {
            DefaultSettings.ViewJustSavedImage = xbViewJustSavedImages.IsChecked.Value;
        }

        /// <summary>
        /// Stores whether the presaved image should be shown in the settings.
        /// </summary>
        private void View_PresavedImage(object c, RoutedEventArgs _1)
        {
            DefaultSettings.ViewPresavedImage = xbViewPresavedImage.IsChecked.Value;
        }
        #endregion
    }
}
