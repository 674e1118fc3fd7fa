using Microsoft.Win32;
using Shoreline_Tracer_Library;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static Shoreline_Tracer.GlobalObjects;
using static Shoreline_Tracer.ShorelineTracer;
using static Shoreline_Tracer.UserInterface;
using static Shoreline_Tracer_Library.Classes;
using static Shoreline_Tracer_Library.Constants;
using static Shoreline_Tracer_Library.ViewWindowFunctions;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace Shoreline_Tracer.Windows {
    public partial class WndTrainer : Window {
        #region Layout
        StackPanel topPanel = new();
        TextBox tbStatus = new();
        TextBox tbMacroModelClass = new();
        TextBox tbModelZipFile = new();
        Button bnTrainerSettings = new();
        Border bdModelClass = new();
        TextBlock tbModelClass = new();
        Button bnTrainMacroModel = new();
        Button bnStopAugmenting = new();
        TextBox tbAugmenting = new();
        StackPanel spTrainerControls = new();
        StackPanel spControls = new();
        Button bnOrient = new();
        Button bnTrainerSelect = new();
        Button bnTrainerAugment = new();
        Button bnTrainerDelete = new();
        Button bnView = new();
        Button bnSwitchToClassfier = new();
        TextBox tbTileScale = new();
        TextBox tbScanSize = new();
        TextBox tbScanMode = new();
        TextBox tbStepSize = new();
        CheckBox xbShowTrainingImageCounts = new();
        Border trainingImageCounts = new();
        TextBlock tbExistingW = new();
        TextBlock tbExistingS = new();
        TextBlock tbExistingL = new();
        TextBlock tbExistingM = new();
        TextBlock tbExistingU = new();
        TextBlock tbExistingT = new();
        Button bnReviewTrainingImages = new();
        CheckBox xbTestClassifyFinal = new();
        Button bnTrainingStart = new();
        Button bnOpenTracingProgressLog = new();
        Button bnReviewPredictionErrors = new();
        Popup popupTrainerSelect = new();
        MenuItem traceVerticalTrainingImages = new();
        StackPanel selectWSL = new();
        Button bnSelectWSL = new();
        Button bnSelectWL = new();
        TextBox tbTraceMargin = new();
        Button bnUndoLastWSL = new();
        MenuItem traceAnyAngleTrainingImages = new();
        StackPanel spSelectW = new();
        Button bnSelectW = new();
        Button bnClickW1 = new();
        Button bnUndoLastW = new();
        Button bnClearW = new();
        StackPanel spSelectS = new();
        Button bnSelectS = new();
        Button bnClickS1 = new();
        Button bnUndoLastS = new();
        Button bnClearS = new();
        StackPanel spSelectL = new();
        Button bnSelectL = new();
        Button bnClickL1 = new();
        Button bnUndoLastL = new();
        Button bnClearL = new();
        Button bnCreateSelectedTrainingImages = new();
        Button bnClearWSL = new();
        ComboBox cbSelectedTrainingImageLocations = new();
        Button bnCopyTrainingImageLocations = new();
        TextBox tbNewScanWidth = new();
        TextBox tbNewScanHeight = new();
        TextBox tbNewScanMode = new();
        Button bnCreateTrainingImagesFromList = new();
        Button bnCreateTrainingImagesStop = new();
        Button bnClearTrainingImageList = new();
        Popup popupTrainerAugment = new();
        CheckBox xbJitter = new();
        CheckBox xbJitterX = new();
        CheckBox xbJitterWL = new();
        TextBox tbJitterList = new();
        CheckBox xbJitterS = new();
        CheckBox xbJitterDraw = new();
        TextBox tbJitterDelay = new();
        CheckBox xbRotateJittered = new();
        CheckBox xbRotate360 = new();
        TextBox tbRotationStepSize = new();
        CheckBox xbRotateAngles = new();
        TextBox tbRotateAngleList = new();
        Button bnRotateImagesFill = new();
        CheckBox xbFilterColors = new();
        CheckBox xbFilterLBG = new();
        CheckBox xbFilterLBR = new();
        CheckBox xbFilterWRG = new();
        CheckBox xbFilterWRB = new();
        CheckBox xbNormalize = new();
        CheckBox xbAugmentSince = new();
        TextBox tbAugmentSince = new();
        Border bdAugment = new();
        TextBlock tbAugment = new();
        StackPanel spAugment = new();
        Button bnAugmentAll = new();
        Button bnAugmentWImages = new();
        Button bnAugmentSImages = new();
        Button bnAugmentLImages = new();
        Popup popupTrainerDelete = new();
        Button bnDeleteSelectedTrainingImages = new();
        Popup popupTrainerSettings = new();
        TextBox minMetricW = new();
        TextBox minMetricS = new();
        TextBox minMetricL = new();
        ComboBox cbTrainingArchitecture = new();
        TextBox tbTrainingLearningRate = new();
        TextBox tbTrainingBatchSize = new();
        TextBox tbTrainingEpochs = new();
        Button bnEvaluateSettingOpen = new();
        Popup popupEvaluateSettings = new();
        MenuItem menuEvaluateArchitectures = new();
        TextBox tbArchitectures = new();
        MenuItem menuEvaluateLearningRates = new();
        TextBox tbLearningRates = new();
        MenuItem menuEvaluateBatchSizes = new();
        TextBox tbBatchSizes = new();
        MenuItem menuEvaluateEpochs = new();
        TextBox tbEpochs = new();
        TextBlock tbTotalEvaluationSettings = new();
        MenuItem menuEvaluateSettings = new();
        MenuItem menuEvaluateStart = new();
        Button bnRetainOptions = new();
        Popup popupRetrainOptions = new();
        CheckBox xbRetrainModels = new();
        TextBox tbMaxRetrainCount = new();
        CheckBox xbSaveRetrainedModels = new();
        CheckBox xbTestClassifyAll = new();
        TextBox tbMinProbabilities = new();
        Button bnTestClassifyNow = new();
        Popup popupView = new();
        ComboBox cbTrainingImageLocations = new();
        CheckBox xbViewAugmentedImage = new();
        CheckBox xbViewPresavedImage = new();
        CheckBox xbViewJustSavedImages = new();
        TextBox tbScanDrawDelay = new();

        public WndTrainer() {
            BuildLayout();
        }

        private static void AddChildren(Panel panel, params UIElement[] children) {
            foreach (UIElement child in children) {
                panel.Children.Add(child);
            }
        }

        private static void HookToggle(ToggleButton box, RoutedEventHandler handler) {
            box.Checked += handler;
            box.Unchecked += handler;
        }

        private void BuildLayout() {
            IsVisibleChanged += Window_VisibleChanged;
            PreviewKeyDown += Keyboard_PreviewKeyDown;
            Closing += Window_Closing;
            Loaded += Window_Loaded;

            // Header
            bnTrainerSettings.Click += Trainer_SettingsOpen;
            bdModelClass.Child = tbModelClass;
            bnTrainMacroModel.Click += Button_TrainMacroModel;
            bnStopAugmenting.Click += Button_StopAugmenting;
            AddChildren(topPanel, tbStatus, tbMacroModelClass, tbModelZipFile, bnTrainerSettings, bdModelClass, bnTrainMacroModel, bnStopAugmenting, tbAugmenting);

            // Trainer controls
            bnOrient.Click += Trainer_OrientImages;
            bnTrainerSelect.Click += Trainer_SelectOpen;
            bnTrainerAugment.Click += Trainer_AugmentOpen;
            bnTrainerDelete.Click += Trainer_DeleteOpen;
            bnView.Click += Trainer_ViewOpen;
            bnSwitchToClassfier.Click += Button_SwitchToClassifier;
            AddChildren(spControls, bnOrient, bnTrainerSelect, bnTrainerAugment, bnTrainerDelete, bnView, bnSwitchToClassfier);

            tbStepSize.TextChanged += TextBox_StepSizeChanged;
            HookToggle(xbShowTrainingImageCounts, CheckBox_ShowTrainingImageCounts);

            Button bnSummary = new();
            bnSummary.Click += Button_Summary;

            Button bnTrainingImageCountLocation = new();
            bnTrainingImageCountLocation.Click += Trainer_SetTrainingImageCountWindowLocation;
            StackPanel spTrainingImageCounts = new();
            AddChildren(spTrainingImageCounts, tbExistingW, tbExistingS, tbExistingL, tbExistingM, tbExistingU, tbExistingT, bnTrainingImageCountLocation);
            trainingImageCounts.Child = spTrainingImageCounts;

            bnReviewTrainingImages.Click += Trainer_ReviewTrainingImages;
            HookToggle(xbTestClassifyFinal, CheckBox_TestClassifyFinal);
            bnTrainingStart.Click += Trainer_StartTraining;
            bnOpenTracingProgressLog.Click += Trainer_ShowProgress;
            bnReviewPredictionErrors.Click += Trainer_ReviewPredictionErrors;

            AddChildren(spTrainerControls, spControls, tbTileScale, tbScanSize, tbScanMode, tbStepSize, xbShowTrainingImageCounts, bnSummary, trainingImageCounts,
                bnReviewTrainingImages, xbTestClassifyFinal, bnTrainingStart, bnOpenTracingProgressLog, bnReviewPredictionErrors);

            // Select pop up
            popupTrainerSelect.Opened += Trainer_SelectOpened;
            bnSelectWSL.Click += Trainer_SelectWSLTrainingImageFromTrace;
            bnSelectWL.Click += Trainer_SelectWLTrainingImageFromTrace;
            tbTraceMargin.TextChanged += Trainer_TraceMarginChanged;
            bnUndoLastWSL.Click += Trainer_UndoLastSelected;
            AddChildren(selectWSL, bnSelectWSL, bnSelectWL, tbTraceMargin, bnUndoLastWSL);
            traceVerticalTrainingImages.Items.Add(selectWSL);

            bnSelectW.Click += Trainer_SelectWSLTrainingImageFromTrace;
            bnClickW1.Click += Trainer_ClickWTrainingImages;
            bnUndoLastW.Click += Trainer_UndoLastSelected;
            bnClearW.Click += Trainer_ClearSelections;
            AddChildren(spSelectW, bnSelectW, bnClickW1, bnUndoLastW, bnClearW);

            bnSelectS.Click += Trainer_SelectWSLTrainingImageFromTrace;
            bnClickS1.Click += Trainer_ClickSTrainingImages;
            bnUndoLastS.Click += Trainer_UndoLastSelected;
            bnClearS.Click += Trainer_ClearSelections;
            AddChildren(spSelectS, bnSelectS, bnClickS1, bnUndoLastS, bnClearS);

            bnSelectL.Click += Trainer_SelectWSLTrainingImageFromTrace;
            bnClickL1.Click += Trainer_ClickLTrainingImages;
            bnUndoLastL.Click += Trainer_UndoLastSelected;
            bnClearL.Click += Trainer_ClearSelections;
            AddChildren(spSelectL, bnSelectL, bnClickL1, bnUndoLastL, bnClearL);

            traceAnyAngleTrainingImages.Items.Add(spSelectW);
            traceAnyAngleTrainingImages.Items.Add(spSelectS);
            traceAnyAngleTrainingImages.Items.Add(spSelectL);

            Menu selectMenu = new();
            selectMenu.Items.Add(traceVerticalTrainingImages);
            selectMenu.Items.Add(traceAnyAngleTrainingImages);

            bnCreateSelectedTrainingImages.Click += Trainer_CreateSelectedTrainingImages;
            bnClearWSL.Click += Trainer_ClearSelections;
            cbSelectedTrainingImageLocations.SelectionChanged += Trainer_ShowSelectedTrainingImageLocations;
            bnCopyTrainingImageLocations.Click += Button_CopyTrainingImageLocations;
            tbNewScanWidth.TextChanged += TextBox_NewScanWidthChanged;
            tbNewScanHeight.TextChanged += TextBox_NewScanHeightChanged;
            tbNewScanMode.TextChanged += TextBox_NewScanModeChanged;
            bnCreateTrainingImagesFromList.Click += Button_CreateTrainingImagesFromList;
            bnCreateTrainingImagesStop.Click += Button_CreateTrainingImagesStop;
            bnClearTrainingImageList.Click += Button_ClearTrainingImageList;

            StackPanel spSelectPopup = new();
            AddChildren(spSelectPopup, selectMenu, bnCreateSelectedTrainingImages, bnClearWSL, cbSelectedTrainingImageLocations, bnCopyTrainingImageLocations,
                tbNewScanWidth, tbNewScanHeight, tbNewScanMode, bnCreateTrainingImagesFromList, bnCreateTrainingImagesStop, bnClearTrainingImageList);
            popupTrainerSelect.Child = spSelectPopup;

            // Augment pop up
            popupTrainerAugment.Opened += Trainer_AugmentOpened;
            HookToggle(xbJitter, CheckBox_Jitter);
            HookToggle(xbJitterX, CheckBox_JitterX);
            HookToggle(xbJitterWL, CheckBox_JitterWL);
            tbJitterList.TextChanged += TextBox_JitterChanged;
            HookToggle(xbJitterS, CheckBox_JitterS);
            HookToggle(xbJitterDraw, CheckBox_DrawJitter);
            tbJitterDelay.TextChanged += TextBox_JitterDelayChanged;
            HookToggle(xbRotateJittered, CheckBox_RotateJittered);
            HookToggle(xbRotate360, CheckBox_Rotate360);
            tbRotationStepSize.TextChanged += TextBox_RotationStepSize;
            HookToggle(xbRotateAngles, CheckBox_RotateAngles);
            tbRotateAngleList.TextChanged += Trainer_RotationAnglesChanged;
            bnRotateImagesFill.Click += Button_RotateAnglesFill;
            HookToggle(xbFilterColors, CheckBox_FilterColors);
            HookToggle(xbFilterLBG, CheckBox_FilterLBG);
            HookToggle(xbFilterLBR, CheckBox_FilterLBR);
            HookToggle(xbFilterWRG, CheckBox_FilterWRG);
            HookToggle(xbFilterWRB, CheckBox_FilterWRB);
            HookToggle(xbNormalize, CheckBox_Normalize);
            xbAugmentSince.Click += Button_AugmentSince;
            tbAugmentSince.TextChanged += Button_AugmentSinceChanged;
            bdAugment.Child = tbAugment;
            bnAugmentAll.Click += Button_AugmentAll;
            bnAugmentWImages.Click += Button_AugmentAll;
            bnAugmentSImages.Click += Button_AugmentAll;
            bnAugmentLImages.Click += Button_AugmentAll;
            AddChildren(spAugment, bnAugmentAll, bnAugmentWImages, bnAugmentSImages, bnAugmentLImages);

            StackPanel spAugmentPopup = new();
            AddChildren(spAugmentPopup, xbJitter, xbJitterX, xbJitterWL, tbJitterList, xbJitterS, xbJitterDraw, tbJitterDelay,
                xbRotateJittered, xbRotate360, tbRotationStepSize, xbRotateAngles, tbRotateAngleList, bnRotateImagesFill,
                xbFilterColors, xbFilterLBG, xbFilterLBR, xbFilterWRG, xbFilterWRB, xbNormalize,
                xbAugmentSince, tbAugmentSince, bdAugment, spAugment);
            popupTrainerAugment.Child = spAugmentPopup;

            // Delete pop up
            popupTrainerDelete.Opened += Trainer_DeleteOpened;
            Button bnDeleteAllAugmented = new();
            bnDeleteAllAugmented.Click += Trainer_DeleteAllAugmentedImages;
            Button bnDeleteAllJittered = new();
            bnDeleteAllJittered.Click += Trainer_DeleteAllJitteredImages;
            Button bnDeleteAllRotated = new();
            bnDeleteAllRotated.Click += Trainer_DeleteAllRotatedImages;
            Button bnDeleteAllFiltered = new();
            bnDeleteAllFiltered.Click += Trainer_DeleteAllFilteredImages;
            Button bnDeleteAllFilteredC = new();
            bnDeleteAllFilteredC.Click += Trainer_DeleteAllFilteredC;
            Button bnDeleteAllFilteredL = new();
            bnDeleteAllFilteredL.Click += Trainer_DeleteAllFilteredL;
            Button bnDeleteAllFilteredW = new();
            bnDeleteAllFilteredW.Click += Trainer_DeleteAllFilteredW;
            Button bnDeleteAllNormalized = new();
            bnDeleteAllNormalized.Click += Trainer_DeleteAllNormalizedImages;
            Button bnDeleteAllNonNormalized = new();
            bnDeleteAllNonNormalized.Click += Trainer_DeleteAllNonNormalizedTrainingImages;
            bnDeleteSelectedTrainingImages.Click += Trainer_DeleteSelectedTrainingImages;
            Button bnDeleteAllTraining = new();
            bnDeleteAllTraining.Click += Trainer_DeleteAllTrainingImages;

            StackPanel spDeletePopup = new();
            AddChildren(spDeletePopup, bnDeleteAllAugmented, bnDeleteAllJittered, bnDeleteAllRotated, bnDeleteAllFiltered,
                bnDeleteAllFilteredC, bnDeleteAllFilteredL, bnDeleteAllFilteredW, bnDeleteAllNormalized, bnDeleteAllNonNormalized,
                bnDeleteSelectedTrainingImages, bnDeleteAllTraining);
            popupTrainerDelete.Child = spDeletePopup;

            // Settings pop up
            popupTrainerSettings.Opened += Trainer_SettingsOpened;
            minMetricW.TextChanged += TextBox_MinMetricW;
            minMetricS.TextChanged += TextBox_MinMetricS;
            minMetricL.TextChanged += TextBox_MinMetricL;
            cbTrainingArchitecture.SelectionChanged += Trainer_Architecture;
            tbTrainingLearningRate.TextChanged += Trainer_LearningRate;
            tbTrainingBatchSize.TextChanged += Trainer_BatchSize;
            tbTrainingEpochs.TextChanged += Trainer_Epochs;
            bnEvaluateSettingOpen.Click += Evaluate_SettingsOpen;

            // Evaluate settings pop up
            menuEvaluateArchitectures.Click += Evaluate_Architectures;
            Button bnArchitecturesReset = new();
            bnArchitecturesReset.Click += Evaluate_ArchitecturesReset;
            tbArchitectures.TextChanged += Evaluate_ArchitecturesChanged;
            menuEvaluateLearningRates.Click += Evaluate_LearningRates;
            Button bnLearningRatesReset = new();
            bnLearningRatesReset.Click += Evaluate_LearningRatesReset;
            tbLearningRates.TextChanged += Evaluate_LearningRateChanged;
            menuEvaluateBatchSizes.Click += Evaluate_BatchSizes;
            Button bnBatchSizesReset = new();
            bnBatchSizesReset.Click += Evaluate_BatchSizesReset;
            tbBatchSizes.TextChanged += Evaluate_BatchSizeChanged;
            menuEvaluateEpochs.Click += Evaluate_Epochs;
            Button bnEpochsReset = new();
            bnEpochsReset.Click += Evaluate_EpochsReset;
            tbEpochs.TextChanged += Evaluate_EpochsChanged;
            menuEvaluateSettings.Click += Evaluate_Settings;
            menuEvaluateStart.Click += Evaluate_Start;

            StackPanel spEvaluatePopup = new();
            AddChildren(spEvaluatePopup, menuEvaluateArchitectures, bnArchitecturesReset, tbArchitectures,
                menuEvaluateLearningRates, bnLearningRatesReset, tbLearningRates,
                menuEvaluateBatchSizes, bnBatchSizesReset, tbBatchSizes,
                menuEvaluateEpochs, bnEpochsReset, tbEpochs,
                tbTotalEvaluationSettings, menuEvaluateSettings, menuEvaluateStart);
            popupEvaluateSettings.Child = spEvaluatePopup;

            // Retrain options pop up
            bnRetainOptions.Click += Trainer_RetrainOptions;
            HookToggle(xbRetrainModels, CheckBox_RetrainModels);
            tbMaxRetrainCount.TextChanged += Trainer_MaxRetrainCount;
            HookToggle(xbSaveRetrainedModels, CheckBox_SaveRetrainModels);
            HookToggle(xbTestClassifyAll, CheckBox_TestClassifyAll);
            tbMinProbabilities.TextChanged += Trainer_MinProbabilities;
            bnTestClassifyNow.Click += Trainer_TestClassifyNow;

            StackPanel spRetrainPopup = new();
            AddChildren(spRetrainPopup, xbRetrainModels, tbMaxRetrainCount, xbSaveRetrainedModels, xbTestClassifyAll, tbMinProbabilities, bnTestClassifyNow);
            popupRetrainOptions.Child = spRetrainPopup;

            StackPanel spSettingsPopup = new();
            AddChildren(spSettingsPopup, minMetricW, minMetricS, minMetricL, cbTrainingArchitecture, tbTrainingLearningRate,
                tbTrainingBatchSize, tbTrainingEpochs, bnEvaluateSettingOpen, popupEvaluateSettings, bnRetainOptions, popupRetrainOptions);
            popupTrainerSettings.Child = spSettingsPopup;

            // View pop up
            popupView.Opened += View_MenuOpened;
            cbTrainingImageLocations.SelectionChanged += View_TrainingImageLocations;
            HookToggle(xbViewAugmentedImage, View_PreAugmentImage);
            HookToggle(xbViewPresavedImage, View_PresavedImage);
            HookToggle(xbViewJustSavedImages, View_JustSavedImage);
            tbScanDrawDelay.TextChanged += TextBox_ScanDrawDelayChanged;

            StackPanel spViewPopup = new();
            AddChildren(spViewPopup, cbTrainingImageLocations, xbViewAugmentedImage, xbViewPresavedImage, xbViewJustSavedImages, tbScanDrawDelay);
            popupView.Child = spViewPopup;

            StackPanel root = new();
            AddChildren(root, topPanel, spTrainerControls, popupTrainerSelect, popupTrainerAugment, popupTrainerDelete, popupTrainerSettings, popupView);
            Content = root;
        }
        #endregion

        // Events

        private void Window_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e) {
        }

        #region Buttons

        private void Button_TrainMacroModel(object? sender, RoutedEventArgs e) {
            if (trainerMacroModelClassFolders == null) {
                if (string.IsNullOrEmpty(tbAnalyzeFile.Text)) {
#if (CONDA)
                    OpenFileDialog dlg = new() {
                        DefaultDirectory = "AutoclassToolData",
                        Multiselect = false
                    };
#else
                    OpenFileDialog dlg = new() {
                        Multiselect = false
                    };
#endif
                    bool? result = dlg.ShowDialog();
                    if (result != true) {
                        return;
                    } else {
                        try {
                            tbAnalyzeFile.Text = dlg.FileName;
                        } catch {
                            System.Windows.MessageBox.Show("Open ShorelineTracer file to open name field for model folder.", "ERROR");
                            return;
                        }
                    }
                }

                trainerMacroModelClassFolders = new(
                     modelZipFilePath: tbModelZipFile.Text,
                    analyzeFile: tbAnalyzeFile.Text,
                    macroClass: tbMacroModelClass.Text
                );
                trainerMacroModelClassFolders.ReadAugmentationFolderNames();
                trainerMacroModelClassFolders.ReadModelCount();
            }
            trainerMacroModelClassFolders.TrainMacroModels();
        }

        private void Button_StopAugmenting(object? sender, RoutedEventArgs e) {
            if (trainerMacroModelClassFolders == null) {
                return;
            }

            trainerMacroModelClassFolders.isAugmentationStopped = true;
        }

        #endregion

        #region Model tracing

        private void TextBox_StepSizeChanged(object? sender, TextChangedEventArgs e) {
            if (trainerMacroModelClassFolders is null || trainerMacroModelClassFolders.trainingImages is null || trainerMacroModelClassFolders.trainingImages.Length == 0) {
                return;
            }

            if (!int.TryParse(tbStepSize.Text.Trim(), out int nv)) {
                return;
            }

            if (nv < 1 || nv > trainerMacroModelClassFolders.scanWidth) {
                return;
            }

            trainerMacroModelClassFolders.stepSize = nv;
            trainerMacroModelClassFolders.WriteModelFiles();
            UpdateScanTileGrid(trainerMacroModelClassFolders.trainingImages[0], trainerMacroModelClassFolders.scanWidth, trainerMacroModelClassFolders.scanHeight, trainerMacroModelClassFolders.scanStep);

            UpdateMacroModelSummary();
        }

        #endregion Model tracing

        #region Summary

        #region Summary State
        /// <summary>
        /// Indicates whether we are running on a laptop
        /// </summary>
        bool isOnLaptop;

        /// <summary>
        /// Collection of category borders
        /// </summary>
        Border[]? summaryBorders;

        /// <summary>
        /// Diagnostics for training images
        /// </summary>
        TrainingDataDiagnostics? trainingImageDotaGATE;
        #endregion


        private void CheckBox_ShowTrainingImageCounts(object? sender, RoutedEventArgs e) {
            trainingImageCounts.Visibility = xbShowTrainingImageCounts.IsChecked ?? false ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Button_Summary(object sender, RoutedEventArgs e) {
            ShowSummary();
        }

        private void Trainer_SetTrainingImageCountWindowLocation(object sender, RoutedEventArgs e) {
            xbShowTrainingImageCounts.Focus();

            if (xbShowTrainingImageCounts.IsChecked is null || xbShowTrainingImageCounts.IsChecked == false) {
                return;
            }


            int top = xbShowTrainingImageCounts.IsInside(xbShowTrainingImageCounts.GetType(), SearchLeft, SearchRight, SearchUp, SearchDown);
            int left = xbShowTrainingImageCounts.IsInside(xbShowTrainingImageCounts.GetType(), SearchLeft, SearchRight, SearchUp, SearchDown, top)
                + (int)((double)(SearchDown - SearchUp) / 4) + 20;

            trainingImageCounts.Visibility = Visibility.Visible;
            trainingImageCounts.Margin = new Thickness(left, top, 0, 0);
        }

        private void Trainer_ReviewTrainingImages(object sender, RoutedEventArgs e) {
            ReviewTrainingImages();
        }

        #endregion

        #region Training state
        /// <summary>
        /// Indicates the user is testing a classifier
        /// </summary>
        bool isTestingTraining = false;

        /// <summary>
        /// Indicates the user is testing a classifier against all trace imags, final setting
        /// </summary>
        bool isTestingTrainingAll;
        #endregion
        #region Training

        private void CheckBox_TestClassifyFinal(object sender, RoutedEventArgs e) {
            if (isTestingTraining) {
                return;
            }

            MenuItem_Click(menuTrainerTraceFinal, e);
        }

        private void Trainer_StartTraining(object sender, RoutedEventArgs e) {
            if (isTrainingImageTracing) {
                System.Windows.MessageBox.Show("Stop tracing before training.", "ERROR");

                return;
            }

            if (trainerMacroModelClassFolders is null) {
                trainerMacroModelClassFolders = new(tbModelZipFile.Text,
                    tbAnalyzeFile.Text,
                    tbMacroModelClass.Text
                );
            }
            trainerMacroModelClassFolders.TrainMacroModels();
        }

        private void Trainer_ShowProgress(object sender, RoutedEventArgs e) {
            TracingProgressTextBox.ItemsSource = tracingProgress;
            tbTracingProgress.Text = "";
            imageTracingProgress.Visibility = Visibility.Visible;


            for (int i = 0; i < tracingProgress.Count; i++) {
                tbTracingProgress.Text += $"{i + 1}. {tracingProgress[i]}\r\n";
            }
        }

        private void Trainer_ReviewPredictionErrors(object sender, RoutedEventArgs e) {
            ReviewPredictionErrors();
        }
        #endregion

        #region Select training images
        #region UI
        private void Trainer_SelectOpen(object sender, RoutedEventArgs e) {
            popupTrainerSelect.IsOpen = true;
        }

        private void Trainer_SelectOpened(object? sender, EventArgs e) {
            xbStopSelecting.IsChecked = false;

            if (trainerMacroModelClassFolders is null) {
                spSelectL.IsEnabled = false;
                spSelectW.IsEnabled = false;
                selectWSL.IsEnabled = false;
                spSelectS.IsEnabled = false;
            } else {
                spSelectL.IsEnabled = true;
                spSelectW.IsEnabled = true;
                selectWSL.IsEnabled = true;
                spSelectS.IsEnabled = true;
            }

            tbStopSelecting.Background = System.Windows.Media.Brushes.LightYellow;
            tbStopSelecting.Text = "Stop selecting";
        }


        private void Trainer_ClearSelections(object sender, RoutedEventArgs e) {
            if (trainerMacroModelClassFolders is null) {
                trainerMacroModelClassFolders = new(tbModelZipFile.Text, tbAnalyzeFile.Text, tbMacroModelClass.Text);
            }

            ClearTrainingImageSelection(trainerMacroModelClassFolders);
        }
        #endregion


        #endregion


        #region Augment
        /// <summary>
        /// Indicates the user has opened the augment pop up
        /// </summary>
        bool isTrainerAugmentOpen;
        #region UI

        private void Trainer_AugmentOpen(object sender, RoutedEventArgs e) {
            popupTrainerAugment.IsOpen = true;

            isTrainerAugmentOpen = true;
        }
        private void Trainer_AugmentOpened(object? sender, EventArgs e) {
            xbAugmentSince.IsChecked = !string.IsNullOrEmpty(tbAugmentSince.Text);
        }

        private void Button_AugmentSince(object sender, RoutedEventArgs e) {
            if (xbAugmentSince.IsChecked == true) {
                ExecuteAugmentSince();
            }
        }

        private void Button_AugmentAll(object sender, RoutedEventArgs e) {
            MenuItem_Click(sender, e);
        }
        #endregion

        #endregion

        #region Delete
        #region UI
        private void Trainer_DeleteOpen(object sender, RoutedEventArgs e) {
            popupTrainerDelete.IsOpen = true;
        }

        private void Trainer_DeleteOpened(object? sender, EventArgs e) {
            if (!tbAugmenting.Text.Equals("")) {
                popupTrainerDelete.IsOpen = false;
                return;
            }

        }

        private void Trainer_DeleteAllAugmentedImages(object sender, RoutedEventArgs e) {
            DeleteAllAugmentedImages();
        }

        private void Trainer_DeleteAllJitteredImages(object sender, RoutedEventArgs e) {
            DeleteAllJitteredImages();
        }

        private void Trainer_DeleteAllRotatedImages(object sender, RoutedEventArgs e) {
            DeleteAllRotatedImages();
        }

        private void Trainer_DeleteAllFilteredImages(object sender, RoutedEventArgs e) {
            DeleteAllFilteredImages();
        }

        private void Trainer_DeleteAllFilteredC(object sender, RoutedEventArgs e) {
            DeleteAllFilteredCImages();
        }

        private void Trainer_DeleteAllFilteredL(object sender, RoutedEventArgs e) {
            DeleteAllFilteredLImages();
        }

        private void Trainer_DeleteAllFilteredW(object sender, RoutedEventArgs e) {
            DeleteAllFilteredWImages();
        }

        private void Trainer_DeleteAllNormalizedImages(object sender, RoutedEventArgs e) {
            DeleteAllNormalizedImages();
        }

        private void Trainer_DeleteAllNonNormalizedTrainingImages(object sender, RoutedEventArgs e) {
            DeleteAllNonNormalizedTrainingImages();
        }

        private void Trainer_DeleteSelectedTrainingImages(object sender, RoutedEventArgs e) {
            if (trainerMacroModelClassFolders is null) {
                System.Windows.MessageBox.Show("Initialize training folder for this macromodel before deleting training images.", "ERROR");
                return;
            }

            trainerMacroModelClassFolders.DeleteSelectedTrainingImages();

            ClearTrainingImageSelection(trainerMacroModelClassFolders);

            UpdateMacroModelSummary();
        }

        private void Trainer_DeleteAllTrainingImages(object sender, RoutedEventArgs e) {
            DeleteAllTrainingImages();

            UpdateMacroModelSummary();
        }
        #endregion

        #endregion

        #region Settings
        #region Settings state
        /// <summary>
        /// Indicates the user has opened the settings pop up
        /// </summary>
        bool isTrainerSettingsOpen;
        #endregion
        #region UI
        private void Trainer_SettingsOpen(object sender, RoutedEventArgs e) {
            popupTrainerSettings.IsOpen = true;
        }
        private void Trainer_SettingsOpened(object? sender, EventArgs e) {
            isTrainerSettingsOpen = true;
            if (GetTrainingWindowLocation(out Rect mainLocation) && mainWindow?.GetWindowLocation("Trainer", mainLocation) is Rect location) {
                using System.Drawing.Bitmap? screenGrab = GetScreenBitmap(WindowsMouse.AsDrawingRect(location));
                if (screenGrab is not null) {
                    // Check the top-left pixel color to determine dark mode
                    System.Drawing.Color normalColor = System.Drawing.Color.FromArgb(15, 82, 186);
                    PopupSetColorMode(popupTrainerSettings, normalColor == screenGrab.GetPixel(0, 0));
                }
            }
        }
        private void TextBox_MinMetricW(object sender, TextChangedEventArgs e) {
        }

        private void TextBox_MinMetricS(object sender, TextChangedEventArgs e) {
        }

        private void TextBox_MinMetricL(object sender, TextChangedEventArgs e) {
        }

        private void Trainer_Architecture(object sender, SelectionChangedEventArgs e) {
        }

        private void Trainer_LearningRate(object sender, TextChangedEventArgs e) {
        }

        private void Trainer_BatchSize(object sender, TextChangedEventArgs e) {
        }

        private void Trainer_Epochs(object sender, TextChangedEventArgs e) {
        }
        #endregion

        #endregion

        #region Evaluate settings
        #region Evaluate settings state
        /// <summary>
        /// Indicates the user has opened the evaluate settings pop up
        /// </summary>
        bool isEvaluateSettingsOpen;

        /// <summary>
        /// Indicates to evaluate all the architectures
        /// </summary>
        bool isEvaluateArchitectures;

        /// <summary>
        /// Indicates to evaluate a series of learning rates
        /// </summary>
        bool isEvaluateLearningRates;

        /// <summary>
        /// Indicates to evaluate a series of batch sizes
        /// </summary>
        bool isEvaluateBatchSizes;

        /// <summary>
        /// Indicates to evaluate a series of epoch values
        /// </summary>
        bool isEvaluateEpochs;
        #endregion

        #region Evaluate settings UI

        private void Evaluate_SettingsOpen(object sender, RoutedEventArgs e) {
            popupEvaluateSettings.IsOpen = true;
        }

        private void Evaluate_Architectures(object sender, RoutedEventArgs e) {
            EvaluateArchitectures();
        }

        private void Evaluate_ArchitecturesReset(object sender, RoutedEventArgs e) {
            ResetArchitectures();
        }

        private void Evaluate_ArchitecturesChanged(object sender, TextChangedEventArgs e) {
            ArchitecturesChanged();
        }
        private void Evaluate_LearningRates(object sender, RoutedEventArgs e) {
            EvaluateLearningRates();
        }

        private void Evaluate_LearningRatesReset(object sender, RoutedEventArgs e) {
            ResetLearningRates();
        }

        private void Evaluate_LearningRateChanged(object sender, TextChangedEventArgs e) {
            LearningRateChanged();

        }

        private void Evaluate_BatchSizes(object sender, RoutedEventArgs e) {
            EvaluateBatchSizes();
        }

        private void Evaluate_BatchSizesReset(object sender, RoutedEventArgs e) {
            ResetBatchSizes();
        }

        private void Evaluate_BatchSizeChanged(object sender, TextChangedEventArgs e) {
            BatchSizesChanged();
        }

        private void Evaluate_Epochs(object sender, RoutedEventArgs e) {
            EvaluateEpochs();

        }

        private void Evaluate_EpochsReset(object sender, RoutedEventArgs e) {
            ResetEpochs();

        }

        private void Evaluate_EpochsChanged(object sender, TextChangedEventArgs e) {
            EpochsChanged();
        }


        #endregion
        #endregion

        #region Retrain options
        /// <summary>
        /// Indicates that user has turned error identification by retraining on
        /// </summary>
        bool isRetrainModels = true;
        #region Retrain options UI
        /// <summary>
        /// Retrain button has been clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Trainer_RetrainOptions(object sender, RoutedEventArgs e) {
            popupRetrainOptions.IsOpen = true;
        }

        private void CheckBox_RetrainModels(object sender, RoutedEventArgs e) {
            isRetrainModels = xbRetrainModels.IsChecked is not null && (bool)xbRetrainModels.IsChecked;
        }

        private void Trainer_MaxRetrainCount(object sender, TextChangedEventArgs e) {
            if (trainerMacroModelClassFolders is null) {
                return;
            }

            if (!int.TryParse(tbMaxRetrainCount.Text, out int nv)) {
                return;
            }

            trainerMacroModelClassFolders.MaxRetrainingCount = nv;
        }

        private void CheckBox_SaveRetrainModels(object sender, RoutedEventArgs e) {
            retrainProgress = xbSaveRetrainedModels.IsChecked is not null && (bool)xbSaveRetrainedModels.IsChecked;
        }

        private void CheckBox_TestClassifyAll(object sender, RoutedEventArgs e) {
            isTestingTrainingAll = xbTestClassifyAll.IsChecked is not null && (bool)xbTestClassifyAll.IsChecked;
        }

        private void Trainer_MinProbabilities(object sender, TextChangedEventArgs e) {
            if (trainerMacroModelClassFolders is null) {
                return;
            }

            if (!double.TryParse(tbMinProbabilities.Text, out double nv)) {
                return;
            }

            trainerMacroModelClassFolders.MinProbabilityTrainingImages = nv;
        }

        private void Trainer_TestClassifyNow(object sender, RoutedEventArgs e) {
            MenuItem_Click(menuTrainerClassifyTrainingImages, e);
        }
        #endregion
        #endregion

        #region View Dialog
        #region View state
        /// <summary>
        /// Indicates the user has opened the view pop up
        /// </summary>
        bool isViewOpen;
        #endregion
        #region UI
        private void Trainer_ViewOpen(object sender, RoutedEventArgs e) {
            popupView.IsOpen = true;
        }

        private void View_MenuOpened(object? sender, EventArgs e) {

        }
        private void View_TrainingImageLocations(object sender, SelectionChangedEventArgs e) {
        }

        private void View_PreAugmentImage(object sender, RoutedEventArgs e) {
        }

        private void View_PresavedImage(object sender, RoutedEventArgs e) {
        }

        private void View_JustSavedImage(object sender, RoutedEventArgs e) {
            MenuItem_Click(sender, e);
        }
        #endregion
        #endregion

    }
}
