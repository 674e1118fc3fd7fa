/*
 * Hosts the trainer window's settings and evaluation controls. Its handlers turn checkbox and menu
 * clicks into flags on DefaultSettings and keep mutually exclusive options in step. Evaluate_Start
 * builds one set of training settings from the current trainer values, overrides each enabled
 * dimension with its first list entry, expands a single dimension and awaits StartTraining. A
 * FileSystemWatcher only raises IsTrainingImageModified for other code to poll. Two one-second
 * DispatcherTimers are set up in the constructor. Most handlers act only once IsLoaded or IsReady
 * is true.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.Win32;
using Microsoft.ML.Vision;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Diagnostics;
using Shoreline_Tracer_Library;
using Shoreline_Tracer;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainer.xaml
    /// </summary>
    public partial class WndTrainer : Window
    {
        /// <summary>
        /// Progress reporters for text and integer updates; they start null, so they must be
        /// assigned before Report is called.
        /// </summary>
        private IProgress<string> ProgressText;
        private IProgress<int> ProgressInt;
        private ClassClassifiedImageData classifiedImageData;

        #region Window, control and timer events
        /// <summary>
        /// The progress log window is created together with the trainer and reused, so log output
        /// builds up across training runs rather than in a fresh window each time.
        /// </summary>
        private readonly WndClassifierProgressLog WndTrainerProgressLog = new()
        {
            Name = "WndTrainerProgressLog",
            Title = "Trainer progress log . . ."
        };

        /// <summary>
        /// The review and per-type count windows are created once per trainer window and are ready
        /// before any training results exist.
        /// </summary>
        private readonly WndReviewTrainerPredictionResults wndReviewTrainerPredictionResults = new();
        private readonly WndTrainingImageWSLCounts wndTrainingImageWSLCounts = new();
        private readonly WndTrainingImageWLCounts wndTrainingImageWLCounts = new();
        private readonly WndTrainingImageMUCounts wndTrainingImageMUCounts = new();

        /// <summary>
        /// Cleared at the start of each Evaluate_Start and filled by the chosen
        /// GetEvaluation…Settings call; training starts only if it holds at least one entry
        /// afterwards.
        /// </summary>
        private readonly List<ClassTrainingSettingsEvaluationData> EvaluationSettingsList = new();
        /// <summary>
        /// Cleared just before an evaluation's training starts.
        /// </summary>
        private readonly List<string> EvaluationList = new();

        /// <summary>
        /// Image categories used by the trainer, plus None for the initial state and Unknown.
        /// </summary>
        public enum IMAGETYPE { L, M, S, U, W, None, Unknown }

        public IMAGETYPE ImageType { get; private set; } = IMAGETYPE.None;

        private readonly List<Tuple<double, double, double, double, double>> metricListE = new();
        private readonly List<Tuple<double, double, double, double>> metricList = new();

        private readonly List<ClassTrainingImageData> images = new();
        /// <summary>
        /// Cancellation flag for a training run, separate from tokenSource.
        /// </summary>
        private bool IsTrainingCancelled = false;

        private readonly List<string> predictionWarnings = new();
        private readonly List<string> predictionErrors = new();
        private readonly List<string> TrainingMetrics = new();
        private readonly List<string> modelPathList = new();

        /// <summary>
        /// Both timers tick every second once started; their intervals and Tick handlers are set in
        /// the constructor.
        /// </summary>
        private readonly DispatcherTimer timerUpdateControls = new();
        private readonly DispatcherTimer timerReportProgress = new();
        /// <summary>
        /// Passing a null seed lets ML.NET choose a random seed, so repeated training runs are not
        /// bit-for-bit reproducible.
        /// </summary>
        private readonly MLContext mlContext = new(null);
        /// <summary>
        /// Per-type tallies keyed by a byte value with unsigned counts, one dictionary for each of
        /// the W, S, L and U image types.
        /// </summary>
        private readonly Dictionary<byte, uint> ProbabilitiesW = new();
        private readonly Dictionary<byte, uint> ProbabilitiesS = new();
        private readonly Dictionary<byte, uint> ProbabilitiesL = new();
        private readonly Dictionary<byte, uint> ProbabilitiesU = new();

        /// <summary>
        /// The class labels of the evaluated model in confusion-matrix order, read by GetMetrics
        /// from the model's label keys: "L", "S", "W" (WSL), "L", "W" (WL) or "M", "U" (macro).
        /// </summary>
        private string[] labels = { "L", "S", "W" };
        /// <summary>
        /// Empty until a training image folder has been chosen.
        /// </summary>
        private string trainingImageFolder = "";

        private string NewScanMode = "";
        private string precision = "";
        /// <summary>
        /// Watches only *.png files in the folder and its subfolders. It raises no events until its
        /// Path is set and EnableRaisingEvents is turned on elsewhere.
        /// </summary>
        private readonly FileSystemWatcher TrainingImageWatcher = new()
        {
            NotifyFilter = NotifyFilters.LastWrite,
            IncludeSubdirectories = true,
            Filter = "*.png"
        };

        /// <summary>
        /// Source of cancellation tokens for background work.
        /// </summary>
        private CancellationTokenSource tokenSource = new();

        private readonly List<string> trainingImageList = new();

        /// <summary>
        /// Every checkbox and menu handler in this window writes the user's choice here, so it
        /// holds the current trainer options.
        /// </summary>
        protected Settings DefaultSettings = new();

        /// <summary>
        /// Sets up the timers and hides the augmentation and review controls, which stay collapsed
        /// until the related work makes them relevant.
        /// </summary>
        public WndTrainer()
        {
            InitializeComponent();

            // One-second tick to refresh the window's controls.
            timerUpdateControls.Interval = new TimeSpan(0, 0, 1);
            timerUpdateControls.Tick += Timer_UpdateControls;

            // One-second tick to report training progress.
            timerReportProgress.Interval = new TimeSpan(0, 0, 1);
            timerReportProgress.Tick += Timer_ReportProgress;

            // Hidden until there are prediction errors to review.
            bnReviewPredictionErrors.Visibility = Visibility.Collapsed;
            // The augmentation stop button, status text and border start hidden and are only
            // meaningful while augmenting.
            bnStopAugmenting.Visibility = Visibility.Collapsed;
            tbAugmenting.Visibility = Visibility.Collapsed;
            bdAugment.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// FileSystemWatcher raises its events on a thread-pool thread, so each of these handlers
        /// only sets a flag and touches no UI; the flag is read and reset elsewhere.
        /// </summary>
        private void TrainingImageWatcher_Created(object sender, System.IO.FileSystemEventArgs e) => IsTrainingImageModified = true;

        private void TrainingImageWatcher_Changed(object sender, FileSystemEventArgs e) => IsTrainingImageModified = true;

        private void TrainingImageWatcher_Deleted(object sender, FileSystemEventArgs e) => IsTrainingImageModified = true;

        private void TrainingImageWatcher_Renamed(object sender, FileSystemEventArgs e) => IsTrainingImageModified = true;

        /// <summary>
        /// Watcher errors, such as an internal buffer overflow, are logged and not rethrown, so the
        /// window keeps running without change notifications.
        /// </summary>
        private void TrainingImageWatcher_Error(object c, ErrorEventArgs e)
        {
            Exception ex = e.GetException();
            Log.Write(true, "@E65.001", $"TrainingImageWatcher_Error: {ex.Message}");
        }

        /// <summary>
        /// Public flags that other windows can read or set; only the IsTrainingImageModified setter
        /// is used in this part of the class.
        /// </summary>
        public bool ShouldTerminate { get; set; }
        public bool IsCreatingTrainingImages { get; private set; } = false;
        public bool IsTrainingImageModified { get; set; }
        public ushort DrawScanRectangleDelay { get; private set; }
        private bool NotifyStartTracing = true;

        private readonly ClassLog Log = new("WndTrainer");

        /// <summary>
        /// Both times are set when the window is constructed, so they hold that moment until a run
        /// resets them.
        /// </summary>
        private DateTime trainingStartTime = DateTime.Now;
        private DateTime t0 = DateTime.Now;

        /// <summary>
        /// State flags shared by the trainer's handlers and timers.
        /// </summary>
        private bool IsStopTrainerBusy = false,
                     EvaluateSettings = false,
                     ShowCounts = false;
        private bool IsClosing = false;
        private bool IsAborted = false;
        private bool IsReady = false;

        private double sinceHoursAgo = -1f;
        private int nS = 0,
                    nL = 0,
                    nW = 0,
                    nM = 0,
                    nU = 0,
                    totalTrainingSeconds = 0,
                    imagesProcessed = 0,
                    priorSeconds = 0,
                    iSettings = 0,
                    nSettings = 0;

        private short NewScanHeight = -1, NewScanWidth = -1;

        /// <summary>
        /// determine the evaluation settings used to try and get the best possible architecture, LearningRate, BatchSize and Epochs
        /// </summary>
        private void Evaluate_SettingsOpen(object c, RoutedEventArgs _1)
        {
            // Each click flips the popup, so one button both opens and closes it.
            popupEvaluateSettings.IsOpen = !popupEvaluateSettings.IsOpen;
        }
        private void Evaluate_Settings(object c, RoutedEventArgs _1)
        {
            // Check events can fire while the XAML is still loading, so calls before Loaded are
            // ignored.
            if (IsLoaded)
            {
                // The handler flips the menu check itself. Evaluating settings and retaining
                // options exclude each other: the retain button is disabled while evaluation is
                // on, and turning evaluation on also clears the retrain checkbox.
                menuEvaluateSettings.IsChecked = !menuEvaluateSettings.IsChecked;
                bnRetainOptions.IsEnabled = !menuEvaluateSettings.IsChecked;

                if (menuEvaluateSettings.IsChecked)
                    xbRetrainModels.IsChecked = false;

            }
        }

        /// <summary>
        /// Candidate values filled by the GetEvaluate… parsers from the text boxes; Evaluate_Start
        /// uses element 0 of each enabled list as the starting value.
        /// </summary>
        public List<Microsoft.ML.Vision.ImageClassificationTrainer.Architecture> EvaluateArchitectures { get; set; } = new();
        public List<float> EvaluateLearningRates { get; set; } = new();
        public List<int> EvaluateBatchSizes { get; set; } = new();
        public List<int> EvaluateEpochs { get; set; } = new();

        private DateTime EvaluateDT;
        private Task TrainToFit;

        private byte retrainCount = 0;
        private bool busyEvaluateArchitectures = false;

        private void Evaluate_Architectures(object c, RoutedEventArgs _1)
        {
            if (IsLoaded)
            {
                // The menu state is copied to DefaultSettings, then the list is re-parsed so the
                // candidates match the text box.
                menuEvaluateArchitectures.IsChecked = !menuEvaluateArchitectures.IsChecked;

                DefaultSettings.EvaluateArchitectures = (bool)menuEvaluateArchitectures.IsChecked;

                GetEvaluateArchitectures();
            }
        }

        private void Evaluate_ArchitecturesReset(object c, RoutedEventArgs _1)
        {
            // Restores the default comma-separated architecture names; the
            // GetEvaluateArchitectures parser then turns the text into EvaluateArchitectures.
            DefaultSettings.EvaluateArchitectureList = "ResnetV2101, InceptionV3, MobilenetV2, ResnetV250";
            tbArchitectures.Text = DefaultSettings.EvaluateArchitectureList;

            GetEvaluateArchitectures();
        }

        /// <summary>
        /// Re-parses on every edit once loaded, so the candidate list always follows the text box.
        /// </summary>
        private void Evaluate_ArchitecturesChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded)
                GetEvaluateArchitectures();
        }

        private void Evaluate_LearningRates(object c, RoutedEventArgs _1)
        {
            if (IsLoaded)
            {
                menuEvaluateLearningRates.IsChecked = !menuEvaluateLearningRates.IsChecked;

                DefaultSettings.EvaluateLearningRates = (bool)menuEvaluateLearningRates.IsChecked;

                GetEvaluateLearningRates();
            }
        }

        private void Evaluate_LearningRatesReset(object c, RoutedEventArgs _1)
        {
            // The chained assignment updates the stored list and the text box to the same default
            // string before re-parsing.
            tbLearningRates.Text = DefaultSettings.EvaluateLearningRateList = "0.1, 0.01, 0.001, 0.0001, 0.00001";
            GetEvaluateLearningRates();
        }

        private void Evaluate_LearningRateChanged(object c, TextChangedEventArgs _1)
        {
            if (IsLoaded)
                GetEvaluateLearningRates();
        }

        private void Evaluate_BatchSizes(object c, RoutedEventArgs _1)
        {
            if (IsLoaded)
            {
                menuEvaluateBatchSizes.IsChecked = !menuEvaluateBatchSizes.IsChecked;

                DefaultSettings.EvaluateBatchSizes = (bool)menuEvaluateBatchSizes.IsChecked;


                GetEvaluateBatchSizes();
            }
        }

        private void Evaluate_BatchSizesReset(object c, RoutedEventArgs _1)
        {
            // Same reset pattern for batch sizes: settings and text box get the default list, then
            // the list is re-parsed.
            tbBatchSizes.Text = DefaultSettings.EvaluateBatchSizeList = "1, 2, 4, 8, 16, 32";

            GetEvaluateBatchSizes();
        }


        private void Evaluate_BatchSizeChanged(object c, TextChangedEventArgs _1)
        {
            if (IsLoaded)
                GetEvaluateBatchSizes();
        }

        private void Evaluate_Epochs(object c, RoutedEventArgs _1)
        {
            if (IsLoaded)
            {
                menuEvaluateEpochs.IsChecked = !menuEvaluateEpochs.IsChecked;

                DefaultSettings.EvaluateEpochs = (bool)menuEvaluateEpochs.IsChecked;

                GetEvaluateEpochs();
            }
        }

        private void Evaluate_EpochsReset(object c, RoutedEventArgs _1)
        {
            // Same reset pattern for epochs.
            tbEpochs.Text = DefaultSettings.EvaluateEpochList = "10, 100, 200, 400, 800, 1600";

            GetEvaluateEpochs();
        }

        private void Evaluate_EpochsChanged(object c, TextChangedEventArgs _1)
        {
            if (IsLoaded)
                GetEvaluateEpochs();
        }

        /// <summary>
        /// Start the evaluate architectures' and epoch's procedure, . . .
        /// </summary>
        private async void Evaluate_Start(object c, RoutedEventArgs _1)
        {
            // Results from any earlier evaluation are discarded before new settings are built.
            EvaluationSettingsList.Clear();

            menuEvaluateStart.IsEnabled = false;

            // Without a current architecture name there is no base setting to start from, so the
            // evaluation stops with a message box.
            if (string.IsNullOrWhiteSpace(ClassShorelineTracerData.Architecture))
            {
                MB.OK(this, "Could not find the default training architecture 'ResNetV2101', . . .", "Could not start the evaluation");

                return;
            }

            try
            {
                // Fallback used when no enum name matches the stored architecture string.
                Microsoft.ML.Vision.ImageClassificationTrainer.Architecture architecture = Microsoft.ML.Vision.ImageClassificationTrainer.Architecture.ResnetV250;

                // Walks the enum values from 0 up to ResnetV250 and compares their names with the
                // stored string. The comparison is case-sensitive: "InceptionV3" selects
                // InceptionV3, while "ResNetV2101" matches no value and leaves ResnetV250.
                for (int i = 0; i <= (int)Microsoft.ML.Vision.ImageClassificationTrainer.Architecture.ResnetV250; ++i)
                {
                    Microsoft.ML.Vision.ImageClassificationTrainer.Architecture ia = (Microsoft.ML.Vision.ImageClassificationTrainer.Architecture)i;

                    if (ia.ToString() == ClassShorelineTracerData.Architecture)
                    {
                        architecture = ia;

                        break;
                    }
                }

                // The starting point is the current trainer settings; enabled evaluation
                // dimensions override them below.
                float learningRate = ClassShorelineTracerData.LearningRate;
                int batchSize = ClassShorelineTracerData.BatchSize;
                int epochs = ClassShorelineTracerData.Epochs;

                ClassTrainingSettingsEvaluationData evaluationData = new()
                {
                    Architecture = architecture,
                    LearningRate = learningRate,
                    BatchSize = batchSize,
                    Epochs = epochs
                };

                // Each enabled, non-empty candidate list replaces the base value with its first
                // entry, so every dimension starts from its first candidate.
                if ((bool)menuEvaluateArchitectures.IsChecked && EvaluateArchitectures.Count > 0)
                {
                    evaluationData.Architecture = EvaluateArchitectures[0];
                }

                if ((bool)menuEvaluateLearningRates.IsChecked && EvaluateLearningRates.Count > 0)
                {
                    evaluationData.LearningRate = EvaluateLearningRates[0];
                }

                if ((bool)menuEvaluateBatchSizes.IsChecked && EvaluateBatchSizes.Count > 0)
                {
                    evaluationData.BatchSize = EvaluateBatchSizes[0];
                }

                if ((bool)menuEvaluateEpochs.IsChecked && EvaluateEpochs.Count > 0)
                {
                    evaluationData.Epochs = EvaluateEpochs[0];
                }

                // Only the first enabled dimension in the order architectures, learning rates,
                // batch sizes, epochs is expanded. For example, with architectures and epochs both
                // checked, the epochs list adds only its first value.
                if ((bool)menuEvaluateArchitectures.IsChecked && EvaluateArchitectures.Count > 0)
                {
                    try
                    {
                        // A failure while building the settings is logged and execution continues;
                        // training then starts only if entries were added before the failure.
                        GetEvaluationArchitectureSettings(evaluationData);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E65.002", $"Evalueate_Start: {ex.Message}");
                    }
                }
                else if ((bool)menuEvaluateLearningRates.IsChecked && EvaluateLearningRates.Count > 0)
                {
                    try
                    {
                        GetEvaluationLearningRateSettings(evaluationData);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E65.003", $"Evalueate_Start: {ex.Message}");
                    }
                }
                else if ((bool)menuEvaluateBatchSizes.IsChecked && EvaluateBatchSizes.Count > 0)
                {
                    try
                    {
                        GetEvaluationBatchSizeSettings(evaluationData);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E65.004", $"Evalueate_Start: {ex.Message}");
                    }

                }
                else if ((bool)menuEvaluateEpochs.IsChecked && EvaluateEpochs.Count > 0)
                {
                    try
                    {
                        GetEvaluationEpochSettings(evaluationData);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E65.005", $"Evalueate_Start: {ex.Message}");
                    }
                }

                EvaluationList.Clear();

                // Awaiting keeps this async void handler running until training finishes;
                // exceptions it throws reach the outer catch.
                if (EvaluationSettingsList.Count > 0)
                    await StartTraining();
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its stack trace rather than escaping the async
                // void handler.
                Log.Write(true, "@E65.006", $"Evaluation_Start: {ex.Message}\r\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// True if the number of training images of each type should be shown.
        /// </summary>
        private void CheckBox_ShowTrainingImageCounts(object c, RoutedEventArgs _1) => DefaultSettings.ShowTrainingImageCounts = (bool)xbShowTrainingImageCounts.IsChecked;

        /// <summary>
        /// True to save the best retrained models.
        /// </summary>
        private void CheckBox_SaveRetrainModels(object c, RoutedEventArgs _1) => DefaultSettings.SaveRetrainedModels = (bool)xbSaveRetrainedModels.IsChecked;

        /// <summary>
        /// True to test classify the best (maybe retrained) final models.
        /// </summary>
        private void CheckBox_TestClassifyFinal(object c, RoutedEventArgs _1)
        {
            // Only the checked state is handled: checking this clears the "all" option, while
            // unchecking leaves both stored settings unchanged.
            if ((bool)xbTestClassifyFinal.IsChecked)
            {
                xbTestClassifyAll.IsChecked = false;
                DefaultSettings.TestClassifyFinal = true;
                DefaultSettings.TestClassifyAll = false;
            }
        }

        /// <summary>
        /// True to test classify all models, not just the final models.
        /// </summary>
        private void CheckBox_TestClassifyAll(object c, RoutedEventArgs _1)
        {
            // Mirror of CheckBox_TestClassifyFinal: checking "all" clears "final", and unchecking
            // changes nothing.
            if ((bool)xbTestClassifyAll.IsChecked)
            {
                xbTestClassifyFinal.IsChecked = false;
                DefaultSettings.TestClassifyFinal = false;
                DefaultSettings.TestClassifyAll = true;
            }
        }

        /// <summary>
        /// True to rotate jittered images.
        /// </summary>
        private void CheckBox_RotateJittered(object c, RoutedEventArgs _1)
        {
            // IsReady guards against check events raised while controls are being initialised from
            // settings.
            if (IsReady)
            {
                // Writes the choice both to the settings and to the static
                // ClassData.CanRotateJittered, which other classes can read.
                DefaultSettings.JitterRotate = ClassData.CanRotateJittered = (bool)xbRotateJittered.IsChecked;
            }
        }

        /// <summary>
        /// True to retrain the models with new training image metrics.
        /// </summary>
        private void CheckBox_RetrainModels(object c, RoutedEventArgs _1)
        {
            // The cast from the nullable IsChecked needs a non-null value, so a three-state
            // checkbox left indeterminate would throw here.
            DefaultSettings.RetrainModels = (bool)xbRetrainModels.IsChecked;

            // Retraining and settings evaluation exclude each other: the evaluation popup button
            // is disabled and the evaluation menu unchecked while retraining is on.
            bnEvaluateSettingOpen.IsEnabled = DefaultSettings.RetrainModels == false;

            if (DefaultSettings.RetrainModels)
            {
                menuEvaluateSettings.IsChecked = false;
            }
        }

        /// <summary>
        /// True to augument training images with rotations at arbitrary angles.
        /// </summary>
        private void CheckBox_RotateAngles(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                DefaultSettings.RotateAngles = (bool)xbRotateAngles.IsChecked;

                // Arbitrary-angle rotation and 360° / 8 rotation exclude each other, so checking
                // one clears the other.
                if ((bool)xbRotateAngles.IsChecked)
                {
                    xbRotate360.IsChecked = false;
                }

                // Refreshes the controls that depend on the rotation and jitter choices after the
                // change.
                EnableRotateJittered();


                EnableAugmentationButton();

                // Leaves the augmentation popup open after the click so several options can be set
                // in a row.
                popupTrainerAugment.IsOpen = true;
            }
        }

        private void CheckBox_DrawJitter(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // Stored only; it takes effect when augmentation runs.
                DefaultSettings.JitterDraw = (bool)xbJitterDraw.IsChecked;

                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// True to augument training images with rotations at 360° / 8 intervals.
        /// </summary>
        private void CheckBox_Rotate360(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // Mirror of CheckBox_RotateAngles for the 360° option.
                DefaultSettings.Rotate360 = (bool)xbRotate360.IsChecked;

                if ((bool)xbRotate360.IsChecked)
                {
                    xbRotateAngles.IsChecked = false;
                }

                EnableRotateJittered();


                EnableAugmentationButton();

                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// Normalize images by scaling pixel levels to their minimum and maximum range.
        /// </summary>
        private void CheckBox_Normalize(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The normalization choice is stored, and the popup stays open for further
                // changes.
                DefaultSettings.Normalize = (bool)xbNormalize.IsChecked;

                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// True to augment images by jittering the bounding box.
        /// </summary>
        private void CheckBox_JitterWL(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The bounding-box jitter choice is stored, and the popup stays open.
                DefaultSettings.JitterWL = (bool)xbJitterWL.IsChecked;

                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// True to augment images by jittering the x (along shore) coordinates.
        /// </summary>
        private void CheckBox_JitterX(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The along-shore jitter choice is stored, and the popup stays open.
                DefaultSettings.JitterX = (bool)xbJitterX.IsChecked;
                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// True to augment images by jittering the S type images
        /// </summary>
        private void CheckBox_JitterS(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The S-image jitter choice is stored, and the popup stays open.
                DefaultSettings.JitterS = (bool)xbJitterS.IsChecked;
                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// True to augment training images with jittered shorelines and scan rectangles.
        /// Once checked, shoreline jitter is enabled.
        /// </summary>
        private void CheckBox_Jitter(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                DefaultSettings.Jitter = (bool)xbJitter.IsChecked;

                // The draw, WL and X jitter options only make sense with jitter on, so they are
                // enabled with it.
                if ((bool)xbJitter.IsChecked)
                {
                    xbJitterDraw.IsEnabled = true;
                    xbJitterWL.IsEnabled = true;
                    xbJitterX.IsEnabled = true;

                    EnableRotateJittered();
                }
                else
                {
                    // Turning jitter off both disables and unchecks every dependent option,
                    // including rotate-jittered, so no hidden sub-option stays checked.
                    xbRotateJittered.IsEnabled = false;
                    xbRotateJittered.IsChecked = false;

                    xbJitterDraw.IsEnabled = false;
                    xbJitterDraw.IsChecked = false;
                    xbJitterWL.IsEnabled = false;
                    xbJitterWL.IsChecked = false;
                    xbJitterX.IsEnabled = false;
                    xbJitterX.IsChecked = false;
                }

                // The augmentation button's state is refreshed after jitter changes.
                EnableAugmentationButton();

                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// true to augment my filtering colors
        /// </summary>
        private void CheckBox_FilterColors(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The colour-filter choice is stored, and the popup stays open.
                DefaultSettings.FilterColors = (bool)xbFilterColors.IsChecked;

                popupTrainerAugment.IsOpen = true;
            }
        }

        /// <summary>
        /// true to augment by filtering land pixels based on blue/green pixel ratio
        /// </summary>
        private void CheckBox_FilterLBG(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The land blue/green filter choice is stored, and the popup stays open.
                DefaultSettings.FilterLBG = (bool)xbFilterLBG.IsChecked;
                popupTrainerAugment.IsOpen = true;
            }
        }

        #endregion // Window, control and timer events
    }
}
