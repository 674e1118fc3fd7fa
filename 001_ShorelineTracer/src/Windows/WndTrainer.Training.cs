using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.ML;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    public partial class WndTrainer
    {
        /// <summary>
        /// The IsReady guard keeps events raised while the window loads from overwriting the saved
        /// settings.
        /// </summary>
        private void CheckBox_FilterLBR(object c, RoutedEventArgs _1) { if (IsReady) { DefaultSettings.FilterLBR = xbFilterLBR.IsChecked!.Value; popupTrainerAugment.IsOpen = true; } }
        private void CheckBox_FilterWRG(object c, RoutedEventArgs _1) { if (IsReady) { DefaultSettings.FilterWRG = xbFilterWRG.IsChecked!.Value; popupTrainerAugment.IsOpen = true; } }
        private void CheckBox_FilterWRB(object c, RoutedEventArgs _1) { if (IsReady) { DefaultSettings.FilterWRB = xbFilterWRB.IsChecked!.Value; popupTrainerAugment.IsOpen = true; } }

        #region Validation --------------------------------------------

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ClassHelp.Show("WndTrainer");
                // Marking F1 handled keeps it from reaching other controls.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Determines whether models should be retrained to yield sufficient precision and log-loss.
        /// </summary>
        /// <param name="mlContext">The ML context.</param>
        /// <param name="trainDataView">The training data.</param>
        /// <param name="testDataView">The test data.</param>
        /// <param name="trainedModel">The trained model.</param>
        /// <param name="modelFolder">The training session model folder.</param>
        /// <returns>True if the model should be retrained, otherwise false.</returns>
        private async Task<bool> ShouldRetrain(MLContext mlContext, IDataView trainDataView, IDataView testDataView, ITransformer trainedModel, string modelFolder)
        {
            string zipFile;
            if (predictionErrors.Count > 0)
            {
                // Prediction errors force a retrain without advancing retrainCount, so this path
                // never uses up the retry budget. The file name reuses the precision text from the
                // last evaluation. Tabs become spaces and double spaces are collapsed once, so
                // "0.912\t0.887\t" names the file "... 0.912 0.887.zip".
                zipFile = $"{modelFolder}\\Image Classifier Model #{retrainCount:D2} {precision.Trim()}.zip".Replace("\t", " ").Replace("  ", " ");
                // A failed save sets ShouldTerminate and returns normally, so this method still
                // reports true after a failed save.
                await SaveModel(mlContext, trainDataView, trainedModel, zipFile);
                SetStatus(zipFile);
                return true;
            }

            byte maxRetrainCount = DefaultSettings.MaxRetrainCount;
            // The counter is raised before the comparison. With MaxRetrainCount = 3, calls 1 to 3
            // evaluate, and the fourth returns false without evaluating.
            if (++retrainCount <= maxRetrainCount)
            {
                // Compute the metrics for the FilteredImagesTest images
                Microsoft.ML.Data.MulticlassClassificationMetrics metrics = await GetMetrics(mlContext, testDataView, trainedModel);

                // Evaluate the classification model
                if (ShouldEvaluateModel(metrics))
                {
                    // ShouldEvaluateModel has just rebuilt precision, so this name carries the
                    // metrics of the model being saved. Returning false ends retraining with this
                    // model as the accepted one.
                    zipFile = $"{modelFolder}\\Image Classifier Model #{retrainCount:D2} {precision.Trim()}.zip".Replace("\t", " ").Replace("  ", " ");
                    await SaveModel(mlContext, trainDataView, trainedModel, zipFile);
                    SetStatus(zipFile);
                    return false;
                }
                else if (DefaultSettings.SaveRetrainedModels)
                {
                    // Rejected models are written only when SaveRetrainedModels is set. The file
                    // name keeps the attempt number, so each attempt gets its own file.
                    zipFile = $"{modelFolder}\\Image Classifier Model #{retrainCount:D2} {precision.Trim()}.zip".Replace("\t", " ").Replace("  ", " ");
                    await SaveModel(mlContext, trainDataView, trainedModel, zipFile);
                    SetStatus(zipFile);

                }

                // Reexamine the metrics
                SetStatus($"Retraining {retrainCount + 1} of {maxRetrainCount}: {images.Count} images");
                // True means another pass is wanted. The status line shows the number of the next
                // attempt, not the current one.
                return true;
            }

            // The budget is spent. The last model is kept without being saved here.
            return false;
        }

        #endregion Validation

        #region Training -----------------------------------------------

        /// <summary>
        /// Evaluates that model against a test dataset for its performance metrics 
        /// to guide the model improvement cycle. The type of metrics depend on the 
        /// task (binary or multi-class classification, regression, etc.) and on 
        /// their specialized parameters, if any.
        /// </summary>
        /// <param name="mlContext">The ML Context.</param>
        /// <param name="testDataset">The data with known categories.</param>
        /// <param name="trainedModel">The trained model being evaluated.</param>
        /// <returns>The evaluation metrics.</returns>
        private async Task<Microsoft.ML.Data.MulticlassClassificationMetrics> GetMetrics(MLContext mlContext, IDataView testDataset, ITransformer trainedModel)
        {
            SetProgress("\r\n");
            SetProgress("l . . .");

            IDataView predictionsDataView = trainedModel.Transform(testDataset);
            // The label keys are sorted by value and only hold the classes trained on, so the
            // confusion matrix classes are named from them.
            Microsoft.ML.Data.VBuffer<ReadOnlyMemory<char>> keys = default;
            predictionsDataView.Schema["LabelAsKey"].Annotations.GetValue("KeyValues", ref keys);
            labels = keys.DenseValues().Select(key => key.ToString()).ToArray();
            Microsoft.ML.Data.MulticlassClassificationMetrics metrics 
                = await Task.Run(() => mlContext.MulticlassClassification.Evaluate(
                    predictionsDataView, "LabelAsKey", "Score", "PredictedLabel", 0));

            return metrics;
        }
        /// <summary>
        /// Saves the trained model to a zip-file.
        /// </summary>
        private async Task SaveModel(MLContext mlContext, IDataView trainDataView, ITransformer trainedModel, string zipFile)
        {
            // Exceptions 
            if (trainedModel == null)
            {
                Log.Write(true, "@E65.025", $"Could not save the model '{zipFile}'. The 'trainedModel' object is undefined.");
                SetProgress("The 'trainedModel' object is undefined.");
                ShouldTerminate = true;
                return;
            }

            string? modelFolder = Path.GetDirectoryName(zipFile);
            // Saving does not create folders, so the session folder must already exist.
            if (!Directory.Exists(modelFolder))
            {
                Log.Write(true, "@E65.026", $"Could not find the model folder: '{modelFolder}'.");
                SetProgress($"Could not find the model folder: '{modelFolder}'");
                ShouldTerminate = true;
                return;
            }
            // Paths longer than 256 characters are refused before the save is attempted.
            if (zipFile.Length > 256)
            {
                Log.Write(true, "@E65.027", $"The model file path exceeds 256 characters: '{zipFile}'.");
                SetProgress($"The model file path exceeds 256 characters: '{zipFile}'.");
                ShouldTerminate = true;
                return;
            }

            SetProgress($"Saving the model:\r\n'{zipFile}'\r\n");
            try
            {
                await Task.Run(() => mlContext.Model.Save(trainedModel, trainDataView.Schema, zipFile));               

                // Record the saved zip-file path
                modelPathList.Add(zipFile);
            }
            catch (Exception e)
            {
                Log.Write(true, "@E65.028", $"{e.Message}\r\n'{zipFile}'.");
                SetProgress($": '{e.Message}'");
                ShouldTerminate = true;
                return;
            }

            try
            {
                // Listeners are notified only after the file exists. A failure here also stops
                // training.
                MainWindow.Object.ZipFileChanged(zipFile);
            }
            catch (Exception e)
            {
                Log.Write(true, "@E65.029", $"{e.Message}\r\n{e.StackTrace}\r\n'{zipFile}'.");
                SetProgress($": '{e.Message}'");
                ShouldTerminate = true; 
            }
        }

        /// <summary>
        /// Start training.
        /// </summary>
        public async Task StartTraining()
        {
            // User wants to stop training
            if (ClassData.IsTraining)
            {
                MainWindow.Object.TrainerStop();
                return;
            }

            await StopAddingImages();
            SetPlotOrientation0();

            // Both terminate flags are cleared before any awaited setup, so a stop requested
            // earlier does not cancel this run.
            ShouldTerminate = false;
            MainWindow.Object.ShouldTerminate = false;

            await MainWindow.Object.OrientTileImages(0);
            await MainWindow.Object.GotoTraceEndPoint();

            // The main window stays disabled during setup and training, then is re-enabled after
            // StartTrainer returns.
            MainWindow.Object.IsEnabled = false;
            MainWindow.Object.ScanClear();

            // Close auxiliary windows
            MainWindow.Object.WndClassifier.Hide();
            MainWindow.Object.WndSchedules.Hide();
            MainWindow.Object.WndModels.Hide();

            // Delete the warning and fault lists
            ClassData.DeleteErrorListFile();
            ClassData.DeleteWarningListFile();

            bnReviewPredictionErrors.Visibility = Visibility.Hidden;

            // Show the log window
            WndTrainerProgressLog.Clear();
            WndTrainerProgressLog.Show();

            // Start training
            await StartTrainer();

            // Did we encounter classification faults
            if (predictionErrors.Count > 0 || predictionWarnings.Count > 0) { Trainer_ReviewPredictionErrors(null!, null!); }

            // Once the trainer has started running, we need to un-gray the main window to make the stop button available
            MainWindow.Object.IsEnabled = true;

            // We've completed training
            IsTrainingImageModified = false;
        }

        /// <summary>
        /// Trains the image classifier on the training images of the class folders (W, S, L or M,
        /// U). Each listed settings evaluation, or else the training settings, trains a model,
        /// which ShouldRetrain evaluates, saves and has retrained; the last model is saved too.
        /// The models go to a new 'Models {date time}' folder below the macro-model or scan-mode
        /// folder, and the training images are then test-classified with them. A stop takes effect
        /// when the running fit ends.
        /// </summary>
        /// <param name="done">Reports the status text.</param>
        /// <param name="step">Reports the test classification progress in percent.</param>
        /// <returns>The training seconds and passes, the images trained per second, the validation
        /// seconds and passes, and true if training was not stopped.</returns>
        private async Task<(double totalSecondsTraining, int timesTraining, double trainingRate, double totalSecondsValidation, int timesValidation, bool trainingCompleted)> StartTrainer(IProgress<string> done, IProgress<int> step)
        {
            double totalSecondsTraining = 0, totalSecondsValidation = 0;
            int timesTraining = 0, timesValidation = 0;
            ProgressText = done;
            ProgressInt = step;

            // A new run needs a token source that is not yet cancelled.
            tokenSource = new();
            trainingStartTime = DateTime.Now;
            totalTrainingSeconds = priorSeconds = 0;
            try
            {
                trainingImageFolder = ClassData.GetTrainingImagesFolder();
                images.Clear();
                if (Directory.Exists(trainingImageFolder))
                {
                    images.AddRange(ClassFileUtils.LoadImagesFromDirectory(trainingImageFolder, true).Select(x => new ClassTrainingImageData(x.imagePath, x.label)));
                }
                if (images.Count == 0)
                {
                    SetProgress($"Could not find any training images in the folder:\r\n'{trainingImageFolder}'");
                    return (0, 0, 0, 0, 0, false);
                }

                string modelFolder = ClassModels.TypeModel == TypeModel.Macro ? ClassModels.GetMacroModelFolder() : ClassData.GetScanModeFolder();
                modelFolder += $"\\Models {DateTime.Now:yyyy-MM-dd HH.mm.ss}";
                _ = Directory.CreateDirectory(modelFolder);

                // Settings evaluation trains each listed combination once; a plain training run
                // uses the training settings.
                bool isEvaluating = EvaluationSettingsList.Count > 0;
                List<ClassTrainingSettingsEvaluationData> settingsList = new(EvaluationSettingsList);
                EvaluationSettingsList.Clear();
                if (!isEvaluating)
                {
                    _ = Enum.TryParse(ClassShorelineTracerData.Architecture, out Microsoft.ML.Vision.ImageClassificationTrainer.Architecture architecture);
                    settingsList.Add(new() { Architecture = architecture, LearningRate = ClassShorelineTracerData.LearningRate, BatchSize = ClassShorelineTracerData.BatchSize, Epochs = ClassShorelineTracerData.Epochs });
                }
                nSettings = settingsList.Count;

                timerReportProgress.Start();
                for (iSettings = 0; iSettings < nSettings && ClassData.IsTraining && !ShouldTerminate; iSettings++)
                {
                    ClassTrainingSettingsEvaluationData settings = settingsList[iSettings];
                    SetProgress($"Settings {iSettings + 1} of {nSettings}: {settings.Architecture} {settings.LearningRate:F5} {settings.BatchSize:D4} {settings.Epochs:D4}");
                    IEstimator<ITransformer> pipeline = ClassModels.GetTrainingPipeline(mlContext, settings, ClassData.ScanWidth, ClassData.ScanHeight);

                    // Each settings has its own retrain budget and prediction results.
                    retrainCount = 0;
                    precision = "";
                    predictionErrors.Clear();
                    predictionWarnings.Clear();
                    int firstModel = modelPathList.Count;
                    ITransformer trainedModel;
                    IDataView trainDataView;
                    bool retrain, isSaved = false;
                    do
                    {
                        // Every pass shuffles anew and keeps a fifth of the images for evaluation.
                        var split = mlContext.Data.TrainTestSplit(mlContext.Data.ShuffleRows(mlContext.Data.LoadFromEnumerable(images)), 0.2);
                        trainDataView = split.TrainSet;
                        done.Report($"Training with {images.Count} images . . . please wait");
                        t0 = DateTime.Now;
                        Task<ITransformer> fit = Task.Run(() => pipeline.Fit(split.TrainSet));
                        TrainToFit = fit;
                        trainedModel = await fit;
                        totalSecondsTraining += (DateTime.Now - t0).TotalSeconds;
                        totalTrainingSeconds = (int)totalSecondsTraining;
                        timesTraining++;
                        if (!ClassData.IsTraining || ShouldTerminate) break;

                        DateTime t1 = DateTime.Now;
                        int savedModels = modelPathList.Count;
                        retrain = await ShouldRetrain(mlContext, split.TrainSet, split.TestSet, trainedModel, modelFolder);
                        isSaved = modelPathList.Count > savedModels;
                        totalSecondsValidation += (DateTime.Now - t1).TotalSeconds;
                        timesValidation++;
                    }
                    while (retrain && DefaultSettings.RetrainModels && ClassData.IsTraining && !ShouldTerminate);
                    if (!ClassData.IsTraining || ShouldTerminate) break;

                    // ShouldRetrain saves accepted models only; the last one is kept all the same.
                    if (!isSaved)
                    {
                        string zipFile = $"{modelFolder}\\Image Classifier Model #{retrainCount:D2} {precision.Trim()}.zip".Replace("\t", " ").Replace("  ", " ");
                        await SaveModel(mlContext, trainDataView, trainedModel, zipFile);
                    }

                    // The final model, or every model saved with these settings, classifies the
                    // training images as the classifier would.
                    if (DefaultSettings.TestClassifyAll)
                    {
                        foreach (string zipFile in modelPathList.Skip(firstModel).ToList())
                            await TestClassifyTrainingImages(mlContext.Model.Load(zipFile, out _));
                    }
                    else if (DefaultSettings.TestClassifyFinal)
                    {
                        await TestClassifyTrainingImages(trainedModel);
                    }

                    // The review reads the warning list whenever the error list exists.
                    if (predictionErrors.Count > 0 || predictionWarnings.Count > 0)
                    {
                        await File.WriteAllLinesAsync(ClassData.GetPredictionErrorListFile(), predictionErrors);
                        await File.WriteAllLinesAsync(ClassData.GetPredictionWarningListFile(), predictionWarnings);
                        if (isEvaluating)
                        {
                            await File.WriteAllLinesAsync(ClassData.GetEvaluationPredictionErrorListFile(iSettings), predictionErrors);
                            await File.WriteAllLinesAsync(ClassData.GetEvaluationPredictionWarningListFile(iSettings), predictionWarnings);
                        }
                    }
                    else
                    {
                        // The lists of earlier settings would otherwise stand for these settings'.
                        ClassData.DeleteErrorListFile();
                        ClassData.DeleteWarningListFile();
                    }
                }

                double trainingRate = totalSecondsTraining > 0 ? images.Count * timesTraining / totalSecondsTraining : 0;
                if (trainingRate > 0) ClassData.RunningAverageTrainingImagesPerSecond(trainingRate);
                return (totalSecondsTraining, timesTraining, trainingRate, totalSecondsValidation, timesValidation, ClassData.IsTraining && !ShouldTerminate);
            }
            finally
            {
                timerReportProgress.Stop();
                TrainToFit = null;
                ClassData.IsTraining = false;
            }
        }

        /// <summary>
        /// Classifies every training image with the model, through a prediction engine as the
        /// classifier does. A class other than the image's folder is recorded as an ERROR, a
        /// probability below MinProbabilities as a WARNING.
        /// </summary>
        private async Task TestClassifyTrainingImages(ITransformer model)
        {
            SetProgress($"Test classifying the {images.Count} training images . . .");
            using PredictionEngine<ImageItem, ClassClassifiedImageData> predictionEngine = mlContext.Model.CreatePredictionEngine<ImageItem, ClassClassifiedImageData>(model);
            int count = 0;
            foreach (ClassTrainingImageData image in images)
            {
                if (!ClassData.IsTraining || ShouldTerminate) return;
                classifiedImageData = await Task.Run(() => predictionEngine.Predict(new ImageItem(Array.Empty<byte>(), image.Label, image.ImagePath)));
                if (classifiedImageData.PredictedLabel != image.Label)
                {
                    RecordInvalidPredictionResults(image.ImagePath, "ERROR");
                }
                else if (classifiedImageData.Score.Max() < DefaultSettings.MinProbabilities)
                {
                    RecordInvalidPredictionResults(image.ImagePath, "WARNING");
                }
                ProgressInt.Report(100 * ++count / images.Count);
            }
        }

        /// <summary>
        /// Records prediction results in a fault list.
        /// </summary>
        /// <param name="result">The prediction result.</param>
        /// <param name="invalid">
        /// The invalid indicator;
        /// <para> != string.Empty  means the result is invalid</para>
        /// </param> 
        /// <remarks>This method does not remove the file from the training images.</remarks>
        /// <returns>Always true.</returns>
        private bool RecordInvalidPredictionResults(string result, string invalid)
        {
            // Only record new errors
            if (invalid.ToUpper().Contains("WARNING", StringComparison.InvariantCultureIgnoreCase) && !predictionWarnings.Contains(result))
            {
                predictionWarnings.Add(result);
                WndTrainerProgressLog.ShowInvalid(predictionErrors.Count, predictionWarnings.Count);
                SetStatus($"Classification warnings: {predictionWarnings.Count}");
            }
            else if (invalid.ToUpper().Contains("ERROR", StringComparison.InvariantCultureIgnoreCase) && !predictionErrors.Contains(result))
            {
                predictionErrors.Add(result);
                WndTrainerProgressLog.ShowInvalid(predictionErrors.Count, predictionWarnings.Count);
                string t = $"Classification errors: {predictionErrors.Count}";
                SetStatus(t);
            }

            return true;
        }

        /// <summary>
        /// Reviews the Prediction Errors.
        /// </summary>
        private async Task ReviewPredictionErrors()
        {
            // Review is refused while images are being added or training is running, because both
            // change the training image folder.
            if (bnStopAugmenting.IsVisible || ClassData.IsTraining) { return; }

            await StopAddingImages();
            SetPlotOrientation0();

            ShouldTerminate = false;
            if (Directory.Exists(ClassData.GetTrainingImagesFolder()))
            {
                // Errors take priority. Warnings are listed only when there are no errors.
                if (predictionErrors.Count > 0)
                {
                    wndReviewTrainerPredictionResults.IsErrorList = true;
                    bnReviewPredictionErrors.Visibility = Visibility.Visible;
                    wndReviewTrainerPredictionResults.ListErrors(predictionErrors);
                }
                else if (predictionWarnings.Count > 0)
                {
                    wndReviewTrainerPredictionResults.IsErrorList = false;
                    bnReviewPredictionErrors.Visibility = Visibility.Visible;
                    wndReviewTrainerPredictionResults.ListErrors(predictionWarnings);
                }

                try
                {
                    if (!wndReviewTrainerPredictionResults.IsVisible)
                    {
                        wndReviewTrainerPredictionResults.Owner = this;
                        wndReviewTrainerPredictionResults.Show();
                    }

                    bnReviewPredictionErrors.Visibility = Visibility.Hidden;
                    wndReviewTrainerPredictionResults.Focus();

                    // Wait for the wndReviewTrainerPredictionResults to close
                    while (wndReviewTrainerPredictionResults.IsVisible) { await ClassGlobal.Delay("@D65.030", 20); }

                    // Check to see if all prediction errors were resolved
                    if (File.Exists(ClassData.GetPredictionErrorListFile()))
                    {
                        int eCount = (await File.ReadAllLinesAsync(ClassData.GetPredictionErrorListFile())).Length;
                        int wCount = (await File.ReadAllLinesAsync(ClassData.GetPredictionWarningListFile())).Length;
                        WndTrainerProgressLog.ShowInvalid(eCount, wCount);
                        bnReviewPredictionErrors.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        bnReviewPredictionErrors.Visibility = Visibility.Hidden;
                        predictionWarnings.Clear();
                        predictionErrors.Clear();
                    }
                }
                catch (Exception e)
                {
                    MB.OK(this, e.Message, "Could not display the prediction fault list");
                }
            }
            else if (File.Exists(ClassModels.MicroModelZipFile))
            {
                Log.Write(true, "@E65.031", $"Trainer_ReviewPredictionErrors: Could not find the 'Training Images' folder.");
            }
            else
                Log.Write(true, "@E65.032", $"Trainer_ReviewPredictionErrors: Could not find the 'Training Images' folder. The Micro-Model zip-file is undefined.");

            ShouldTerminate = false;
        }

        /// <summary>
        /// Adds the settings to the  settingsevaluation list.
        /// </summary>
        /// <param name="Architecture">The model architecture</param>
        /// <param name="LearningRate">The learning rate.</param>
        /// <param name="BatchSize">The batch size.</param>
        /// <param name="Epochs">The epochs.</param>
        /// <returns>The settings added to the list.</returns>
        private ClassTrainingSettingsEvaluationData EvaluationSettingsListAdd(Microsoft.ML.Vision.ImageClassificationTrainer.Architecture Architecture, float LearningRate, int BatchSize, int Epochs)
        {
            // The text key is the duplicate check. Learning rate is fixed to five decimals, so two
            // rates that differ only past the fifth decimal count as the same setting. Example:
            // "ResnetV250 0.00100 0016 0050".
            string text = $"{Architecture} {LearningRate:F5} {BatchSize:D4} {Epochs:D4}";

            // Null marks a combination that is already listed. Callers must handle null.
            if (ClassContains.IgnoreCase(EvaluationList, text)) { return null!; }

            ClassTrainingSettingsEvaluationData data = new()
            {
                Architecture = Architecture,
                LearningRate = LearningRate,
                BatchSize = BatchSize,
                Epochs = Epochs
            };

            // Both lists are appended together so they stay index-aligned.
            EvaluationSettingsList.Add(data);
            EvaluationList.Add(text);
            return data;
        }

        /// <summary>
        /// Recursively traverses multiple parameter lists for architecture to compose the list of training settings to evaluate for 
        /// the embedded  <see cref="Microsoft.ML.Vision.ImageClassificationTrainer.Architecture"/> settings.
        /// <para>
        /// IMPORTANT: Ensures the same setting does not appear twice in the evaluation list. While this setting in not an issue with the default training configuration,
        /// it quickly becomes a problem when having  different model training options.
        /// </para>
        /// </summary>
        /// <param name="data">The base settings.</param>
        private void GetEvaluationArchitectureSettings(ClassTrainingSettingsEvaluationData data)
        {
            try
            {
                foreach (Microsoft.ML.Vision.ImageClassificationTrainer.Architecture architecture in EvaluateArchitectures)
                {
                    // A duplicate architecture entry is skipped entirely, so nothing is expanded
                    // below it.
                    ClassTrainingSettingsEvaluationData list = EvaluationSettingsListAdd(architecture, data.LearningRate, data.BatchSize, data.Epochs);
                    if (list != null)
                    {
                        // Only the first enabled list below this level is walked from here. The
                        // deeper levels then chain on to the later lists themselves.
                        if (menuEvaluateLearningRates.IsChecked && EvaluateLearningRates.Count > 0)
                        {
                            try { GetEvaluationLearningRateSettings(list); }
                            catch { throw; }
                        }
                        else if (menuEvaluateBatchSizes.IsChecked && EvaluateBatchSizes.Count > 0)
                        {
                            try { GetEvaluationBatchSizeSettings(list); }
                            catch { throw; }
                        }
                        else if (menuEvaluateEpochs.IsChecked && EvaluateEpochs.Count > 0)
                        {
                            try { GetEvaluationEpochSettings(list); }
                            catch { throw; }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Log.Write(true, "@E65.033", $"GetEvaluationArchitectureSettings: {e.Message}");
            }
        }

        /// <summary>
        /// Recursively traverses multiple parameter lists for learning rate to compose the list of training settings to evaluate for 
        /// the embedded  <see cref="ClassTrainingSettingsEvaluationData.LearningRate"/> settings.
        /// <para>
        /// IMPORTANT: Ensures the same setting does not appear twice in the evaluation list. While this setting in not an issue with the default training configuration,
        /// it quickly becomes a problem when having  different model training options.
        /// </para>
        /// </summary>
        /// <param name="data">The base settings.</param>
        private void GetEvaluationLearningRateSettings(ClassTrainingSettingsEvaluationData data)
        {
            try
            {
                foreach (float learningRate in EvaluateLearningRates)
                {
                    ClassTrainingSettingsEvaluationData list = EvaluationSettingsListAdd(data.Architecture, learningRate, data.BatchSize, data.Epochs);
                    // When the combination already exists, expansion goes on from the parent
                    // settings, so deeper lists are still combined.
                    if (list == null) { list = data; }

                    if (menuEvaluateBatchSizes.IsChecked && EvaluateBatchSizes.Count > 0)
                    {
                        try { GetEvaluationBatchSizeSettings(list); }
                        catch { throw; }
                    }
                    else if (menuEvaluateEpochs.IsChecked && EvaluateEpochs.Count > 0)
                    {
                        try { GetEvaluationEpochSettings(list); }
                        catch { throw; }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(true, "@E65.034", $"GetEvaluationLearningRateSettings: {e.Message}");
            }
        }

        /// <summary>
        /// Recursively traverses multiple parameter lists for batch size to compose the list of training settings to evaluate for 
        /// the embedded  <see cref="ClassTrainingSettingsEvaluationData.BatchSize"/> settings.
        /// <para>
        /// IMPORTANT: Ensures the same setting does not appear twice in the evaluation list. While this setting in not an issue with the default training configuration,
        /// it quickly becomes a problem when having  different model training options.
        /// </para>
        /// </summary>
        /// <param name="data">The base settings.</param>
        private void GetEvaluationBatchSizeSettings(ClassTrainingSettingsEvaluationData data)
        {
            try
            {
                foreach (int batchSize in EvaluateBatchSizes)
                {
                    ClassTrainingSettingsEvaluationData list = EvaluationSettingsListAdd(data.Architecture, data.LearningRate, batchSize, data.Epochs);
                    // Falls back to the parent settings, as the learning-rate level does.
                    if (list == null) { list = data; }

                    if (menuEvaluateEpochs.IsChecked && EvaluateEpochs.Count > 0)
                    {
                        try { GetEvaluationEpochSettings(list); }
                        catch { throw; }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(true, "@E65.035", $"GetEvaluationBatchSizeSettings: {e.Message}");
            }
        }

        /// <summary>
        /// Recursively traverses parameter epoch list to compose the list of training settings to evaluate for 
        /// the embedded  <see cref="ClassTrainingSettingsEvaluationData.Epochs"/> settings.
        /// <para>
        /// IMPORTANT: Ensures the same setting does not appear twice in the evaluation list. While this setting in not an issue with the default training configuration,
        /// it quickly becomes a problem when having  different model training options.
        /// </para>
        /// </summary>
        /// <param name="data">The base settings.</param>
        private void GetEvaluationEpochSettings(ClassTrainingSettingsEvaluationData data)
        {
            try
            {
                // The epoch level is the leaf. Duplicates are dropped silently.
                foreach (int epoch in EvaluateEpochs)
                    EvaluationSettingsListAdd(data.Architecture, data.LearningRate, data.BatchSize, epoch);
            }
            catch (Exception e)
            {
                Log.Write(true, "@E65.036", $"GetEvaluationEpochSettings: {e.Message}");
            }
        }

        /// <summary>
        /// Evaluates model training accuracy based on the FilteredImagesTest.
        /// </summary>
        /// <param name="metrics">The model metrics.</param>
        /// <returns>True if an acceptable model, otherwise false.</returns>
        private bool ShouldEvaluateModel(Microsoft.ML.Data.MulticlassClassificationMetrics metrics)
        {
            // precision is shared state. ShouldRetrain reads it after this call to build the model
            // file name, so it has to be reset and rebuilt on every evaluation.
            precision = "";

            // Flags start true, so a class that is missing from the label list passes by default.
            // Only classes that are present and below their minimum turn a flag false.
            bool LPrecision = true;
            bool SPrecision = true;
            bool WPrecision = true;
            bool MPrecision = true;
            bool UPrecision = true;

            SetStatus("Evaluating the image classifier model . . .");
            try
            {
                // The str string will contain the Precision statistics
                string str1 = "";
                // Column order must match the header rows printed below: attempt, macro accuracy,
                // micro accuracy, log loss, the per-class losses, then the per-class precisions.
                string str = $"{retrainCount:D2}:\t {metrics.MacroAccuracy:F3}\t {metrics.MicroAccuracy:F3}\t {metrics.LogLoss:F3}\t";

                foreach (var item in metrics.PerClassLogLoss)
                    str1 += $"{item:F3}\t ";

                // Compose the precision
                double WPrecis, SPrecis, LPrecis, MPrecis, UPrecis;
                WPrecis = SPrecis = LPrecis = MPrecis = UPrecis = 0;

                for (int i = 0; i < metrics.ConfusionMatrix.NumberOfClasses; i++)
                {
                    // labels holds the confusion matrix classes in order (see GetMetrics).
                    string labelValue = labels[i];
                    double precisionValue = metrics.ConfusionMatrix.PerClassPrecision[i];

                    // The assignment inside the condition records the value for the summary line
                    // and tests it in one step. Precision exactly equal to the minimum passes.
                    if (labelValue == "L") { if ((LPrecis = precisionValue) < ClassShorelineTracerData.MinMetricL) { LPrecision = false; } }
                    else if (labelValue == "S") { if ((SPrecis = precisionValue) < ClassShorelineTracerData.MinMetricS) { SPrecision = false; } }
                    else if (labelValue == "W") { if ((WPrecis = precisionValue) < ClassShorelineTracerData.MinMetricW) { WPrecision = false; } }
                    else if (labelValue == "M") { if ((MPrecis = precisionValue) < ClassModels.MinMacroModelMetricM) { MPrecision = false; } }
                    else if (labelValue == "U") { if ((UPrecis = precisionValue) < ClassModels.MinMacroModelMetricU) { UPrecision = false; } }

                    precision += $"{metrics.ConfusionMatrix.PerClassPrecision[i]:F3}\t";
                }
                str += str1 + precision;

                // Check the viability of the model
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    // Macro models only check M and U. Log loss must be strictly below 0.6, so
                    // 0.600 is rejected.
                    if (!(MPrecision && UPrecision) || !(metrics.LogLoss < 0.6))
                    {
                        str += " *** should retrain";
                    }
                }
                else
                {
                    // WSL mode also checks S. Every other scan mode checks only L and W.
                    if (ClassData.ScanMode == SCANMODE.WSL)
                    {
                        if (!(LPrecision && SPrecision && WPrecision) || !(metrics.LogLoss < 0.6))
                        {
                            str += " *** should retrain";
                        }
                    }
                    else
                    {
                        if (!(LPrecision && WPrecision) || !(metrics.LogLoss < 0.6))
                        {
                            str += " *** should retrain";
                        }
                    }
                }

                // Log the metrics 
                TrainingMetrics.Add(str.Trim());

                // Show the title
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    // The header is printed before every result line so the log stays readable as
                    // it scrolls. The number of Loss columns matches the class count for each
                    // mode.
                    SetProgress("##:\t Macro\t Micro\t Loss\t Loss1\t Loss2\t M\t U");

                }
                else
                {
                    if (ClassData.ScanMode == SCANMODE.WSL)
                    { SetProgress("##:\t Macro\t Micro\t Loss\t Loss1\t Loss2\t Loss3\t L\t S\t W"); }
                    else
                    { SetProgress("##:\t Macro\t Micro\t Loss\t Loss1\t Loss2\t L\t W"); }
                }

                SetProgress(str);

                // Used list the metrics in the metric window
                metricList.Add(new(WPrecis, SPrecis, LPrecis, UPrecis));

                // Check to see if we have found an acceptable model
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    // This repeats the rejection test above in positive form. Both must change
                    // together, or the "should retrain" mark will disagree with the return value.
                    if ((MPrecision && UPrecision) && metrics.LogLoss < 0.6)
                    {
                        SetProgress($"Acceptable: M = {MPrecis:F3}, U = {UPrecis:F3}, Log loss = {metrics.LogLoss:F3}");
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (ClassData.ScanMode == SCANMODE.WSL)
                    {
                        if ((LPrecision && SPrecision && WPrecision) && metrics.LogLoss < 0.6)
                        {
                            SetProgress($"Acceptable: W = {WPrecis:F3}, S = {SPrecis:F3}, L = {LPrecis:F3}, Log loss = {metrics.LogLoss:F3}");
                            return true;
                        }
                        return false;
                    }
                    else if ((LPrecision && WPrecision) && metrics.LogLoss < 0.6)
                    {
                        SetProgress($"Acceptable: W = {WPrecis:F3}, L = {LPrecis:F3}, Log loss = {metrics.LogLoss:F3}");
                        return true;
                    }
                    return false;
                }
            }
            catch(Exception e)
            {
                Log.Write(true, "@E65.037", $"Could not evaluate the image classifier model: {e.Message}");
                SetProgress($"Could not evaluate the image classifier model: {e.Message}");
                // If evaluation fails, the model counts as unacceptable, so the caller retrains
                // until the budget runs out.
                return false;
            }
        }       
        private void ShowTrainingImageCounts(bool show = false, bool autoShow = true)
        {
            if (show || (autoShow && xbShowTrainingImageCounts.IsChecked!.Value))
            {
                // Show the training image count window
                if (ClassModels.TypeModel == TypeModel.Macro)
                {
                    wndTrainingImageMUCounts.Owner = this;
                    // Owner is set before Show so the count window stays above this window.
                    wndTrainingImageMUCounts.Activate();
                    wndTrainingImageMUCounts.Show();
                }
                else if (ClassData.ScanMode == SCANMODE.WSL)
                {
                    wndTrainingImageWSLCounts.Owner = this;
                    wndTrainingImageWSLCounts.Activate();
                    wndTrainingImageWSLCounts.Show();
                }
                else if (ClassData.ScanMode == SCANMODE.WL)
                {
                    wndTrainingImageWLCounts.Owner = this;
                    wndTrainingImageWLCounts.Activate();
                    wndTrainingImageWLCounts.Show();
                }
            }
            else
            {
                // All three count windows are hidden, whichever mode is current.
                wndTrainingImageWSLCounts.Hide();
                wndTrainingImageWLCounts.Hide();
                wndTrainingImageMUCounts.Hide();
            }
        }
        private void EnableEvaluationStart()
        {
            if (!popupEvaluateSettings.IsOpen) return;

            string s = "";
            int index = 0;
            menuEvaluateStart.IsEnabled = false;

            // The total is the product of the sizes of every enabled non-empty list. Example: A=2,
            // LR=3, E=4 gives T=24. The first enabled list seeds the product, so an empty list
            // does not zero it.
            if (menuEvaluateArchitectures.IsChecked && EvaluateArchitectures.Count > 0)
            {
                s += $"A={EvaluateArchitectures.Count} ";
                index += EvaluateArchitectures.Count;
            }
            if (menuEvaluateLearningRates.IsChecked && EvaluateLearningRates.Count > 0)
            {
                s += $"LR={EvaluateLearningRates.Count} ";
                if (index == 0) { index = EvaluateLearningRates.Count; }
                else { index *= EvaluateLearningRates.Count; }
            }
            if (menuEvaluateBatchSizes.IsChecked && EvaluateBatchSizes.Count > 0)
            {
                s += $"BS={EvaluateBatchSizes.Count} ";
                if (index == 0) { index = EvaluateBatchSizes.Count;  }
                else { index *= EvaluateBatchSizes.Count; }
            }
            if (menuEvaluateEpochs.IsChecked && EvaluateEpochs.Count > 0)
            {
                s += $"E={EvaluateEpochs.Count} ";
                if (index == 0) { index = EvaluateEpochs.Count; }
                else { index *= EvaluateEpochs.Count; }
            }

            // Validity counts non-empty lists whether or not they are checked, so the text can
            // read T=0 while the start item is still enabled.
            bool IsValidEvaluation = EvaluateArchitectures.Count > 0 || EvaluateLearningRates.Count > 0 ||
                                         EvaluateBatchSizes.Count > 0 || EvaluateEpochs.Count > 0;

            if (IsValidEvaluation)
            { tbTotalEvaluationSettings.Text = $"Total evaluation settings: T={index} from {s}"; }
            else
            { tbTotalEvaluationSettings.Text = "Total evaluation settings: 0."; }

            menuEvaluateStart.IsEnabled = !ClassData.IsTraining && menuEvaluateSettings.IsChecked && IsValidEvaluation;
        }

        private async void SetPlotOrientation0()
        {
            // This method is async void, so callers continue before the orientation reset
            // finishes.
            SetZeroOrientation();

            await MainWindow.Object.ShouldOrientImage(false);
            WndImageMagnifierOrient.Hide();
        }
        #endregion Training

    }
}
