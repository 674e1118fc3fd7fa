using Microsoft.Win32;
using Shoreline_Tracer_Library;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace Shoreline_Tracer.Windows {
    public partial class WndTrainer : Window {
        #region Layout
        StackPanel topPanel = new();
        TextBox tbStatus = new() { IsReadOnly = true };
        TextBox tbMacroModelClass = new() { IsReadOnly = true };
        TextBox tbModelZipFile = new() { IsReadOnly = true };
        Button bnTrainerSettings = new() { Content = "Settings..." };
        Border bdModelClass = new();
        TextBlock tbModelClass = new();
        Button bnTrainMacroModel = new() { Content = "Train the macro-model..." };
        Button bnStopAugmenting = new() { Content = "Stop augmenting" };
        TextBox tbAugmenting = new() { IsReadOnly = true };
        StackPanel spTrainerControls = new();
        StackPanel spControls = new() { Orientation = Orientation.Horizontal };
        Button bnOrient = new() { Content = "Orient..." };
        Button bnTrainerSelect = new() { Content = "Select..." };
        Button bnTrainerAugment = new() { Content = "Augment..." };
        Button bnTrainerDelete = new() { Content = "Delete..." };
        Button bnView = new() { Content = "View..." };
        Button bnSwitchToClassifier = new() { Content = "Classifier..." };
        TextBox tbTileScale = new() { IsReadOnly = true, ToolTip = "Tile scale" };
        TextBox tbScanSize = new() { IsReadOnly = true, ToolTip = "Scan size" };
        TextBox tbScanMode = new() { IsReadOnly = true, ToolTip = "Scan mode" };
        internal TextBox tbStepSize = new() { ToolTip = "Step size, 4 to 32" };
        CheckBox xbShowTrainingImageCounts = new() { Content = "Show the training image counts" };
        Border trainingImageCounts = new();
        TextBlock tbExistingW = new();
        TextBlock tbExistingS = new();
        TextBlock tbExistingL = new();
        TextBlock tbExistingM = new();
        TextBlock tbExistingU = new();
        TextBlock tbExistingT = new();
        Button bnReviewTrainingImages = new() { Content = "Review images..." };
        CheckBox xbTestClassifyFinal = new() { Content = "Test classify the final models" };
        Button bnTrainingStart = new() { Content = "Start training . . ." };
        Button bnOpenTracingProgressLog = new() { Content = "Progress..." };
        Button bnReviewPredictionErrors = new() { Content = "Errors..." };
        Popup popupTrainerSelect = new() { StaysOpen = false };
        MenuItem traceVerticalTrainingImages = new() { Header = "Trace a vertical shoreline" };
        StackPanel selectWSL = new() { Orientation = Orientation.Horizontal };
        Button bnSelectWSL = new() { Name = "bnSelectWSL", Content = "Trace WSL" };
        Button bnSelectWL = new() { Name = "bnSelectWL", Content = "Trace WL" };
        TextBox tbTraceMargin = new() { ToolTip = "Trace margin, 1 to 255" };
        Button bnUndoLastWSL = new() { Name = "bnUndoLastWSL", Content = "Undo last" };
        MenuItem traceAnyAngleTrainingImages = new() { Header = "Select W, S or L" };
        StackPanel spSelectW = new() { Orientation = Orientation.Horizontal };
        Button bnSelectW = new() { Name = "bnSelectW", Content = "Trace W" };
        Button bnClickW1 = new() { Name = "bnClickW1", Content = "Click W" };
        Button bnUndoLastW = new() { Name = "bnUndoLastW", Content = "Undo last W" };
        Button bnClearW = new() { Name = "bnClearW", Content = "Clear W" };
        StackPanel spSelectS = new() { Orientation = Orientation.Horizontal };
        Button bnSelectS = new() { Name = "bnSelectS", Content = "Trace S" };
        Button bnClickS1 = new() { Name = "bnClickS1", Content = "Click S" };
        Button bnUndoLastS = new() { Name = "bnUndoLastS", Content = "Undo last S" };
        Button bnClearS = new() { Name = "bnClearS", Content = "Clear S" };
        StackPanel spSelectL = new() { Orientation = Orientation.Horizontal };
        Button bnSelectL = new() { Name = "bnSelectL", Content = "Trace L" };
        Button bnClickL1 = new() { Name = "bnClickL1", Content = "Click L" };
        Button bnUndoLastL = new() { Name = "bnUndoLastL", Content = "Undo last L" };
        Button bnClearL = new() { Name = "bnClearL", Content = "Clear L" };
        Button bnCreateSelectedTrainingImages = new() { Content = "Create selected training images..." };
        Button bnClearWSL = new() { Name = "bnClearWSL", Content = "Clear the selections" };
        internal ComboBox cbSelectedTrainingImageLocations = new() { ToolTip = "Show the selected training image locations" };
        Button bnCopyTrainingImageLocations = new() { Content = "Copy the training image locations..." };
        TextBox tbNewScanWidth = new() { ToolTip = "New scan width" };
        TextBox tbNewScanHeight = new() { ToolTip = "New scan height" };
        TextBox tbNewScanMode = new() { ToolTip = "New scan mode, WL or WSL" };
        Button bnCreateTrainingImagesFromList = new() { Content = "Create the training images from the list..." };
        Button bnCreateTrainingImagesStop = new() { Content = "Stop creating" };
        Button bnClearTrainingImageList = new() { Content = "Clear the list" };
        Popup popupTrainerAugment = new() { StaysOpen = false };
        internal CheckBox xbJitter = new() { Content = "Jitter" };
        internal CheckBox xbJitterX = new() { Content = "Jitter along the shore (X)" };
        internal CheckBox xbJitterWL = new() { Content = "Jitter W and L" };
        internal TextBox tbJitterList = new() { ToolTip = "Jitter pixels" };
        CheckBox xbJitterS = new() { Content = "Jitter S" };
        internal CheckBox xbJitterDraw = new() { Content = "Draw the jitter" };
        TextBox tbJitterDelay = new() { ToolTip = "Jitter delay, 0 to 2000 ms" };
        internal CheckBox xbRotateJittered = new() { Content = "Rotate the jittered images" };
        internal CheckBox xbRotate360 = new() { Content = "Rotate 360°" };
        internal TextBox tbRotationStepSize = new() { ToolTip = "Rotation step size, 1 to 90°" };
        internal CheckBox xbRotateAngles = new() { Content = "Rotate by the angles" };
        TextBox tbRotateAngleList = new() { ToolTip = "Rotation angles" };
        Button bnRotateImagesFill = new() { Content = "Fill the angles" };
        CheckBox xbFilterColors = new() { Content = "Filter the colors" };
        CheckBox xbFilterLBG = new() { Content = "Filter land blue/green" };
        CheckBox xbFilterLBR = new() { Content = "Filter land blue/red" };
        CheckBox xbFilterWRG = new() { Content = "Filter water red/green" };
        CheckBox xbFilterWRB = new() { Content = "Filter water red/blue" };
        CheckBox xbNormalize = new() { Content = "Normalize" };
        internal CheckBox xbAugmentSince = new() { Content = "Augment the images since (hours ago)" };
        TextBox tbAugmentSince = new();
        Border bdAugment = new();
        TextBlock tbAugment = new();
        StackPanel spAugment = new() { Orientation = Orientation.Horizontal };
        Button bnAugmentAll = new() { Name = "bnAugmentAll", Content = "Augment all" };
        Button bnAugmentWImages = new() { Name = "bnAugmentWImages", Content = "Augment W" };
        Button bnAugmentSImages = new() { Name = "bnAugmentSImages", Content = "Augment S" };
        Button bnAugmentLImages = new() { Name = "bnAugmentLImages", Content = "Augment L" };
        Popup popupTrainerDelete = new() { StaysOpen = false };
        Button bnDeleteSelectedTrainingImages = new() { Content = "Delete the selected training images..." };
        Popup popupTrainerSettings = new() { StaysOpen = false };
        TextBox minMetricW = new() { ToolTip = "Minimum metric W, 0.50 to 1.00" };
        TextBox minMetricS = new() { ToolTip = "Minimum metric S, 0.50 to 1.00" };
        TextBox minMetricL = new() { ToolTip = "Minimum metric L, 0.50 to 1.00" };
        ComboBox cbTrainingArchitecture = new() { ToolTip = "Architecture" };
        TextBox tbTrainingLearningRate = new() { ToolTip = "Learning rate" };
        TextBox tbTrainingBatchSize = new() { ToolTip = "Batch size" };
        TextBox tbTrainingEpochs = new() { ToolTip = "Epochs" };
        Button bnEvaluateSettingOpen = new() { Content = "Evaluate the settings..." };
        Popup popupEvaluateSettings = new() { StaysOpen = false };
        MenuItem menuEvaluateArchitectures = new() { Header = "Evaluate the architectures" };
        TextBox tbArchitectures = new();
        MenuItem menuEvaluateLearningRates = new() { Header = "Evaluate the learning rates" };
        TextBox tbLearningRates = new();
        MenuItem menuEvaluateBatchSizes = new() { Header = "Evaluate the batch sizes" };
        TextBox tbBatchSizes = new();
        MenuItem menuEvaluateEpochs = new() { Header = "Evaluate the epochs" };
        TextBox tbEpochs = new();
        TextBlock tbTotalEvaluationSettings = new();
        MenuItem menuEvaluateSettings = new() { Header = "Evaluate the settings" };
        MenuItem menuEvaluateStart = new() { Header = "Start the evaluation" };
        Button bnRetainOptions = new() { Content = "Retrain options..." };
        Popup popupRetrainOptions = new() { StaysOpen = false };
        CheckBox xbRetrainModels = new() { Content = "Retrain the models" };
        TextBox tbMaxRetrainCount = new() { ToolTip = "Maximum retrain count" };
        CheckBox xbSaveRetrainedModels = new() { Content = "Save the retrained models" };
        CheckBox xbTestClassifyAll = new() { Content = "Test classify all models" };
        TextBox tbMinProbabilities = new() { ToolTip = "Minimum probability" };
        Button bnTestClassifyNow = new() { Content = "Test classify the training images" };
        Popup popupView = new() { StaysOpen = false };
        internal ComboBox cbTrainingImageLocations = new() { ToolTip = "Show the training image locations" };
        internal CheckBox xbViewAugmentedImage = new() { Content = "View the augmented image" };
        CheckBox xbViewPresavedImage = new() { Content = "View the presaved image" };
        internal CheckBox xbViewJustSavedImages = new() { Content = "View the just saved images" };
        TextBox tbScanDrawDelay = new() { ToolTip = "Scan draw delay, 0 to 2000 ms" };

#if false // the fuller copy is in the other WndTrainer files
        public WndTrainer() {
            BuildLayout();
        }
#endif

        private static void AddChildren(Panel panel, params UIElement[] children) {
            foreach (UIElement child in children) {
                panel.Children.Add(child);
            }
        }

        private static void HookToggle(ToggleButton box, RoutedEventHandler handler) {
            box.Checked += handler;
            box.Unchecked += handler;
        }

        private void InitializeComponent() {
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
            bnSwitchToClassifier.Click += Button_SwitchToClassifier;
            AddChildren(spControls, bnOrient, bnTrainerSelect, bnTrainerAugment, bnTrainerDelete, bnView, bnSwitchToClassifier);

            tbStepSize.TextChanged += TextBox_StepSizeChanged;
            HookToggle(xbShowTrainingImageCounts, CheckBox_ShowTrainingImageCounts);

            Button bnSummary = new() { Content = "Summary..." };
            bnSummary.Click += Button_Summary;

            Button bnTrainingImageCountLocation = new() { Content = "Counts window" };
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
            Button bnDeleteAllAugmented = new() { Content = "Delete all augmented images..." };
            bnDeleteAllAugmented.Click += Trainer_DeleteAllAugmentedImages;
            Button bnDeleteAllJittered = new() { Content = "Delete all jittered images..." };
            bnDeleteAllJittered.Click += Trainer_DeleteAllJitteredImages;
            Button bnDeleteAllRotated = new() { Content = "Delete all rotated images..." };
            bnDeleteAllRotated.Click += Trainer_DeleteAllRotatedImages;
            Button bnDeleteAllFiltered = new() { Content = "Delete all filtered images..." };
            bnDeleteAllFiltered.Click += Trainer_DeleteAllFilteredImages;
            Button bnDeleteAllFilteredC = new() { Content = "Delete all color filtered images..." };
            bnDeleteAllFilteredC.Click += Trainer_DeleteAllFilteredC;
            Button bnDeleteAllFilteredL = new() { Content = "Delete all land filtered images..." };
            bnDeleteAllFilteredL.Click += Trainer_DeleteAllFilteredL;
            Button bnDeleteAllFilteredW = new() { Content = "Delete all water filtered images..." };
            bnDeleteAllFilteredW.Click += Trainer_DeleteAllFilteredW;
            Button bnDeleteAllNormalized = new() { Content = "Delete all normalized images..." };
            bnDeleteAllNormalized.Click += Trainer_DeleteAllNormalizedImages;
            Button bnDeleteAllNonNormalized = new() { Content = "Delete all non-normalized images..." };
            bnDeleteAllNonNormalized.Click += Trainer_DeleteAllNonNormalizedTrainingImages;
            bnDeleteSelectedTrainingImages.Click += Trainer_DeleteSelectedTrainingImages;
            Button bnDeleteAllTraining = new() { Content = "Delete all training images..." };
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
            Button bnArchitecturesReset = new() { Content = "Reset" };
            bnArchitecturesReset.Click += Evaluate_ArchitecturesReset;
            tbArchitectures.TextChanged += Evaluate_ArchitecturesChanged;
            menuEvaluateLearningRates.Click += Evaluate_LearningRates;
            Button bnLearningRatesReset = new() { Content = "Reset" };
            bnLearningRatesReset.Click += Evaluate_LearningRatesReset;
            tbLearningRates.TextChanged += Evaluate_LearningRateChanged;
            menuEvaluateBatchSizes.Click += Evaluate_BatchSizes;
            Button bnBatchSizesReset = new() { Content = "Reset" };
            bnBatchSizesReset.Click += Evaluate_BatchSizesReset;
            tbBatchSizes.TextChanged += Evaluate_BatchSizeChanged;
            menuEvaluateEpochs.Click += Evaluate_Epochs;
            Button bnEpochsReset = new() { Content = "Reset" };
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

#if false // the fuller copy is in the other WndTrainer files
        private void Window_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e) {
        }
#endif

        #region Buttons

        private async void Trainer_OrientImages(object sender, RoutedEventArgs e) {
            // As the classifier's Orient button: a rotated plot or a set Tag turns orientation off.
            if (MainWindow.Object.IsRotated() || bnOrient.Tag is not null) {
                SetPlotOrientation0();
            } else {
                bnOrient.Background = System.Windows.Media.Brushes.Yellow;
                bnOrient.Tag = true;
                await MainWindow.Object.ShouldOrientImage(true);
            }
        }

#if false // the fuller copy is in the other WndTrainer files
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
#endif

        #endregion

        #region Model tracing

#if false // the fuller copy is in the other WndTrainer files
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
#endif

        #endregion Model tracing

        #region Summary

#if false // the fuller copy is in the other WndTrainer files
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
#endif

        private void Trainer_ReviewTrainingImages(object sender, RoutedEventArgs e) {
            try {
                System.Diagnostics.Process.Start("Explorer.exe", $"\"{ClassData.GetTrainingImagesFolder()}\"");
            } catch (Exception ex) {
                MB.OK(this, ex.Message, "Could not open the Windows File Explorer");
            }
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

#if false // the fuller copy is in the other WndTrainer files
        private void CheckBox_TestClassifyFinal(object sender, RoutedEventArgs e) {
            if (isTestingTraining) {
                return;
            }

            MenuItem_Click(menuTrainerTraceFinal, e);
        }
#endif

        private async void Trainer_StartTraining(object sender, RoutedEventArgs e) {
            if (MainWindow.Object.ImageTraceType != ImageTraceType.None) {
                System.Windows.MessageBox.Show("Stop tracing before training.", "ERROR");

                return;
            }

            await StartTraining();
        }

        private void Trainer_ShowProgress(object sender, RoutedEventArgs e) {
            WndTrainerProgressLog.Show();
            WndTrainerProgressLog.Activate();
        }

        private async void Trainer_ReviewPredictionErrors(object sender, RoutedEventArgs e) {
            await ReviewPredictionErrors();
        }
        #endregion

        #region Select training images
        #region UI
        private void Trainer_SelectOpen(object sender, RoutedEventArgs e) {
            popupTrainerSelect.IsOpen = true;
        }

        private void Trainer_SelectOpened(object? sender, EventArgs e) {
            if (!Directory.Exists(ClassData.GetScanModeFolder())) {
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
            // Clearing the list disables these; a list copied since enables them again.
            bnCreateTrainingImagesFromList.IsEnabled = bnClearTrainingImageList.IsEnabled = trainingImageList.Count > 0;
        }

        private async void Trainer_UndoLastSelected(object sender, RoutedEventArgs e) {
            // bnUndoLastW, S or L removes the last location selected of its type, bnUndoLastWSL the
            // last of each type.
            string types = ((Button)sender).Name.Replace("bnUndoLast", "");
            foreach ((string type, List<string> locations) in new[] { ("W", MainWindow.Object.TrainingImagePointsW.List),
                ("S", MainWindow.Object.TrainingImagePointsS.List), ("L", MainWindow.Object.TrainingImagePointsL.List) }) {
                if (types.Contains(type) && locations.Count > 0) {
                    locations.RemoveAt(locations.Count - 1);
                }
            }

            await MainWindow.Object.RedrawAsync();
        }

        private async void Trainer_ShowSelectedTrainingImageLocations(object sender, SelectionChangedEventArgs e) {
            if (cbSelectedTrainingImageLocations.SelectedItem is string imageType) {
                await MainWindow.Object.ShouldDrawSelectedTrainingImageLocations(imageType);
            }
        }


#if false // the fuller copy is in the other WndTrainer files
        private void Trainer_ClearSelections(object sender, RoutedEventArgs e) {
            if (trainerMacroModelClassFolders is null) {
                trainerMacroModelClassFolders = new(tbModelZipFile.Text, tbAnalyzeFile.Text, tbMacroModelClass.Text);
            }

            ClearTrainingImageSelection(trainerMacroModelClassFolders);
        }
#endif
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

#if false // the fuller copy is in the other WndTrainer files
        private void Button_AugmentSince(object sender, RoutedEventArgs e) {
            if (xbAugmentSince.IsChecked == true) {
                ExecuteAugmentSince();
            }
        }

        private void Button_AugmentAll(object sender, RoutedEventArgs e) {
            MenuItem_Click(sender, e);
        }
#endif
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
            DeleteTrainingImages("*) *.png");
        }

        private void Trainer_DeleteAllJitteredImages(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("* J(*.png");
        }

        private void Trainer_DeleteAllRotatedImages(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("* R*.png");
        }

        private void Trainer_DeleteAllFilteredImages(object sender, RoutedEventArgs e) {
            foreach (string type in new[] { "* C?*.png", "* L?*.png", "* W?*.png" }) DeleteTrainingImages(type);
        }

        private void Trainer_DeleteAllFilteredC(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("* C?*.png");
        }

        private void Trainer_DeleteAllFilteredL(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("* L?*.png");
        }

        private void Trainer_DeleteAllFilteredW(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("* W?*.png");
        }

        private void Trainer_DeleteAllNormalizedImages(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("* N.png");
        }

        private void Trainer_DeleteAllNonNormalizedTrainingImages(object sender, RoutedEventArgs e) {
            string[] files = Directory.GetFiles(ClassData.GetTrainingImagesFolder(), "*.png", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(" N.png")).ToArray();
            if (files.Length > 0 && MB.Yes(this, $"Do you want to delete the {files.Length} non-normalized training images now?",
                "Verify that you want to delete the non-normalized training images")) {
                foreach (string file in files) {
                    File.Delete(file);
                }
            }
        }

        private async void Trainer_DeleteSelectedTrainingImages(object sender, RoutedEventArgs e) {
            List<string> locations = [.. MainWindow.Object.TrainingImagePointsW.List, .. MainWindow.Object.TrainingImagePointsS.List,
                .. MainWindow.Object.TrainingImagePointsL.List];
            if (locations.Count == 0) {
                System.Windows.MessageBox.Show("Select the training image locations before deleting training images.", "ERROR");
                return;
            }

            if (MB.Yes(this, $"Do you want to delete the training images of the {locations.Count} selected locations now?", "Verify that you want to delete the selected training images")) {
                foreach (string location in locations) {
                    DeleteTrainingImages($"* ({location})*.png", false);
                }

                await MainWindow.Object.ClearSelectedTrainingImageList("WSL");

                UpdateTrainingImageCount();
            }
        }

        private void Trainer_DeleteAllTrainingImages(object sender, RoutedEventArgs e) {
            DeleteTrainingImages("*.png");

            UpdateTrainingImageCount();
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
        }
#if false // the fuller copy is in the other WndTrainer files
        private void TextBox_MinMetricW(object sender, TextChangedEventArgs e) {
        }

        private void TextBox_MinMetricS(object sender, TextChangedEventArgs e) {
        }

        private void TextBox_MinMetricL(object sender, TextChangedEventArgs e) {
        }

        private void Trainer_Architecture(object sender, SelectionChangedEventArgs e) {
        }
#endif

        private void Trainer_LearningRate(object sender, TextChangedEventArgs e) {
            if (IsReady && float.TryParse(tbTrainingLearningRate.Text, out float value) && 0 < value) {
                ClassShorelineTracerData.LearningRate = value;
                ClassShorelineTracerData.IsModified = true;
            }
        }

        private void Trainer_BatchSize(object sender, TextChangedEventArgs e) {
            if (IsReady && int.TryParse(tbTrainingBatchSize.Text, out int value) && 0 < value) {
                ClassShorelineTracerData.BatchSize = value;
                ClassShorelineTracerData.IsModified = true;
            }
        }

        private void Trainer_Epochs(object sender, TextChangedEventArgs e) {
            if (IsReady && int.TryParse(tbTrainingEpochs.Text, out int value) && 0 < value) {
                ClassShorelineTracerData.Epochs = value;
                ClassShorelineTracerData.IsModified = true;
            }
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

#if false // the fuller copy is in the other WndTrainer files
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
#endif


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

#if false // the fuller copy is in the other WndTrainer files
        private void CheckBox_RetrainModels(object sender, RoutedEventArgs e) {
            isRetrainModels = xbRetrainModels.IsChecked is not null && (bool)xbRetrainModels.IsChecked;
        }
#endif

        private void Trainer_MaxRetrainCount(object sender, TextChangedEventArgs e) {
            if (!byte.TryParse(tbMaxRetrainCount.Text, out byte nv)) {
                return;
            }

            DefaultSettings.MaxRetrainCount = nv;
        }

#if false // the fuller copy is in the other WndTrainer files
        private void CheckBox_SaveRetrainModels(object sender, RoutedEventArgs e) {
            retrainProgress = xbSaveRetrainedModels.IsChecked is not null && (bool)xbSaveRetrainedModels.IsChecked;
        }

        private void CheckBox_TestClassifyAll(object sender, RoutedEventArgs e) {
            isTestingTrainingAll = xbTestClassifyAll.IsChecked is not null && (bool)xbTestClassifyAll.IsChecked;
        }
#endif

        private void Trainer_MinProbabilities(object sender, TextChangedEventArgs e) {
            if (!double.TryParse(tbMinProbabilities.Text, out double nv)) {
                return;
            }

            DefaultSettings.MinProbabilities = nv;
        }

        private void Trainer_TestClassifyNow(object sender, RoutedEventArgs e) {
            MainWindow.Object.WndClassifier.ClassifyTrainingImages();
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

#if false // the fuller copy is in the other WndTrainer files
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
#endif
        #endregion
        #endregion

    }
}
