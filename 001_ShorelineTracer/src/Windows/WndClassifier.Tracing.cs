/*
 * Classifies single image files with an ML.NET prediction engine and drives the classifier
 * window's tracing controls and status text. ClassifierInitialize loads a model zip and builds
 * predictionEngine, and InitializeClassifier wraps it and sets IsClassifierInitialized.
 * ClassifyImage needs both before it predicts, and it can save copies of images into per-label
 * folders named with ScanlineIndex, which ClearScannedImageList advances. ShouldTerminate is
 * shared state: ClassifierInitialize and TraceStarted clear it, and StopTracing or a failed save
 * set it. Once set, ClassifyImage stops predicting. Status text flows from SetRateText to
 * SetStatus and on to the main window, and SetProgress only writes while ClassData.IsClassifying
 * is true.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.VisualBasic;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndClassifier.xaml
    /// </summary>
    public partial class WndClassifier : Window
    {
        /// <summary>
        /// Returns "Label | A | (lat,lon) | score", or "" when the image is skipped, cannot be
        /// predicted, or its name holds no A/lat/lon. Setup problems (engine, initialization,
        /// folders) throw instead. Example: label W, a=7, lat 12.3456789, lon -4.5, score 0.91234
        /// gives "W | 007 | (12.345679,-4.500000) | 0.912".
        /// </summary>
        public string ClassifyImage(string unclassifiedImage)
        {
            if (string.IsNullOrWhiteSpace(unclassifiedImage) ||
                !File.Exists(unclassifiedImage))
                return "";
            // The main window's skip flag short-circuits before any folder checks or file reads.
            if (MainWindow.Object.EvaluationSkipThisOne)
                return "";
            // During a test scan or model evaluation a missing engine is a hard error. Outside
            // those modes a null engine only makes the method fall through to the final empty
            // result.
            if (TestScanStarted || EvaluateModelStarted)
            {
                if (null == predictionEngine)
                {
                    throw new Exception($"Could not classify: '{unclassifiedImage}'\r\n" +
                                        $"The predictionEngine is undefined.");
                }
            }

            // This check runs in every mode, so an uninitialized classifier always throws even
            // when no scan is running.
            if (!IsClassifierInitialized)
            {
                throw new Exception("The image classifier is not initialized.");
            }

            // This document folder is used for the scanned-images list check below. It is later
            // reassigned to the saved-images folder.
            string DocumentFolder = ClassGlobal.GetDocumentFolder();

            if (string.IsNullOrWhiteSpace(DocumentFolder) ||
               !Directory.Exists(DocumentFolder))
            {
                throw new Exception("Could not find the 'Shoreline Tracer' document folder.");
            }

            string ModelFolder;
            // Only the existence of the chosen folder matters here; a missing folder aborts with
            // an exception that quotes the path.
            if (ClassModels.TypeModel == TypeModel.Macro)
            {
                ModelFolder = ClassModels.GetMacroModelReferenceImageFolder();
            }
            else
            {
                // The micro-model lookup can throw, and its message is re-wrapped with a method
                // prefix.
                try
                {
                    ModelFolder = ClassModels.GetMicroModelScannedImagesFolder();
                }
                catch (Exception e)
                {
                    throw new Exception("WndClassifier.ClassifySampleImages: " + e.Message);
                }
            }

            if (!Directory.Exists(ModelFolder))
            {
                throw new Exception($"Could not find the Scanned Images folder:\r\n" +
                                    $"\r\n" +
                                    $"'{ModelFolder}'");
            }
            ImageItem imageItem;
            try
            {
                string label = "";

                // The whole file is read into memory. Read failures are re-thrown with the image
                // path appended.
                byte[] image = File.ReadAllBytes(unclassifiedImage);
                if (label == "W" || label == "S" || label == "L")
                {
                    imageItem = new ImageItem(image, label, unclassifiedImage);
                }
                else
                {
                    // The label comes from a single letter surrounded by spaces in the file name,
                    // case-insensitive, and the first match wins in the order W, S, L, M, U. For
                    // example "tile L W 12" gives "W". A letter at the very start or end of the
                    // name has no surrounding spaces and is not matched, leaving the label empty.
                    string FileName = Path.GetFileNameWithoutExtension(unclassifiedImage);
                    if (FileName.Contains(" W ", StringComparison.InvariantCultureIgnoreCase))
                        label = "W";
                    else if (FileName.Contains(" S ", StringComparison.InvariantCultureIgnoreCase))
                        label = "S";
                    else if (FileName.Contains(" L ", StringComparison.InvariantCultureIgnoreCase))
                        label = "L";
                    else if (FileName.Contains(" M ", StringComparison.InvariantCultureIgnoreCase))
                        label = "M";
                    else if (FileName.Contains(" U ", StringComparison.InvariantCultureIgnoreCase))
                        label = "U";
                    else
                        label = "";
                    imageItem = new ImageItem(image, label, unclassifiedImage);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"WndClassifier.ClassifySampleImages: {e.Message}\r\n" +
                                    $"'{unclassifiedImage}'");
            }

            // Prediction happens only when tracing has not been terminated, the file had bytes and
            // an engine exists; otherwise the result is "".
            if (!ShouldTerminate && imageItem.Image.Length > 0 &&
                null != predictionEngine)
            {
                ClassClassifiedImageData result;
                try
                {
                    // A prediction failure is logged with the image path and returns "" instead of
                    // propagating the exception.
                    result = predictionEngine.Predict(imageItem);
                }
                catch (Exception e)
                {
                    Log.Write(true, "@E28.018", e.Message + "\r\n" + 
                                                $"'{imageItem.ImagePath}'");
                    return "";
                }
                // A blank predicted label becomes "?" so the returned string and the per-label
                // folder name always have a label token.
                if (string.IsNullOrWhiteSpace(result.PredictedLabel))
                    result.PredictedLabel = "?";
                // The score reported is the largest entry of the per-class score array; for
                // example scores 0.05, 0.91, 0.04 give 0.91.
                float Score = result.Score.Max();
                string PredictedLabel = result.PredictedLabel;

                string fileName = Path.GetFileNameWithoutExtension(imageItem.ImagePath);
                // The file name must encode an index and coordinates. If GetALatLon cannot parse
                // them, the prediction is discarded and "" is returned.
                if (ClassGlobal.GetALatLon(fileName, out int a, out double lat, out double lon))
                {
                    // Records a candidate entry such as "005 0.912 W name.png" when saving is on
                    // and the score lies within [SaveImageMinP, SaveImageMaxP], both bounds
                    // inclusive.
                    if (ClassData.SaveClassifiedImages &&
                        Directory.Exists(DocumentFolder) &&
                        SaveImageMinP <= Score && Score <= SaveImageMaxP)
                    {
                        ScannedImagesList.Add($"{ScanlineIndex:D3} {Score:F3} {PredictedLabel} {fileName}.png");
                    }

                    // Save ONLY save when its probability falls between the minimum and maximum ...
                    if (ClassData.SaveClassifiedImages == true &&
                        SaveImageMinP <= Score && Score <= SaveImageMaxP)
                    {
                        // From here the variable names the saved-images folder. If that folder is
                        // missing, nothing is saved, but the result string is still returned.
                        DocumentFolder = ClassData.GetSavedClassifiedImagesFolder();
                        if (Directory.Exists(DocumentFolder))
                        {
                            try
                            {
                                string predictedLabelFolder = DocumentFolder + "\\" + PredictedLabel;
                                // With ScanlineIndex 5, score 0.91234, a=7 and lat/lon
                                // 12.3456789/-4.5, the file becomes "<folder>\W\005 0.912 A007
                                // (12.345679,-4.500000).png". Index and score lead the name so
                                // files sort by scan-line and then by score.
                                string scannedImageFile = $"{predictedLabelFolder}\\{ScanlineIndex:D3} {Score:F3} A{a:D3} ({lat:F6},{lon:F6}).png";
                                try
                                {
                                    // A folder that cannot be created shows a message box and sets
                                    // ShouldTerminate, so later calls stop predicting.
                                    ClassGlobal.CreateDirectory(predictedLabelFolder);
                                }
                                catch (Exception e)
                                {
                                    MB.OK(this, $"@E28.019 {e.Message}\r\n" +
                                                $"'{predictedLabelFolder}'", $"Could not create the sample image folder");
                                    ShouldTerminate = true;
                                    return "";
                                }

                                // An existing file with the same rounded index, score, A and
                                // coordinates is left untouched, and nothing is re-encoded.
                                if (!File.Exists(scannedImageFile))
                                {
                                    // IgnoreImageCache forces a fresh read from disk, and OnLoad
                                    // decodes the whole image at EndInit so the source file is not
                                    // held open afterwards. Both happen under ClassTile.Lock,
                                    // which other tile code also takes.
                                    BitmapImage bitmapImage = new();
                                    lock (ClassTile.Lock)
                                    {
                                        bitmapImage.BeginInit();
                                        bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                        bitmapImage.UriSource = new Uri(imageItem.ImagePath);
                                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                        bitmapImage.EndInit();
                                    }
                                    // The magnifier preview is optional. If showing it fails, the
                                    // image is not saved and tracing is terminated.
                                    if (xbViewPresavedImages.IsChecked.Value)
                                    {
                                        try
                                        {
                                            MainWindow.Object.wndImageMagnifier.SetDescription(Path.GetFileNameWithoutExtension(imageItem.ImagePath), WndTrainer.IMAGETYPE.None);
                                            MainWindow.Object.wndImageMagnifier.ShowImage(bitmapImage);
                                        }
                                        catch (Exception e)
                                        {
                                            Focus();
                                            Log.Write(true, "@E28.020", $"WndClassifier.ClassifySampleImages: " +
                                                               $"{e.Message} " +
                                                               $"Could not save the scanned image");
                                            ShouldTerminate = true;
                                            return "";
                                        }
                                    }
                                    // PNG encoding and the file write happen under the same lock
                                    // as the decode. The using block closes the stream even if
                                    // Save throws, and the outer catch logs and terminates.
                                    lock (ClassTile.Lock)
                                    {
                                        PngBitmapEncoder png = new();
                                        png.Frames.Add(BitmapFrame.Create(bitmapImage));
                                        using (Stream stream = File.Create(scannedImageFile))
                                        {
                                            png.Save(stream);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Focus();
                                Log.Write(true, "@E28.021", $"WndClassifier.ClassifySampleImages: " +
                                                   $"{e.Message} " +
                                                   $"Could not save the scanned image");
                                ShouldTerminate = true;
                                return "";
                            }
                        }
                    }
                    return $"{PredictedLabel} | {a:D3} | ({lat:F6},{lon:F6}) | {Score:F3}";
                }
            }

            return "";
        }
        /// <summary>
        /// Blank text hides the box, marks it pink and disables profile drawing. Otherwise drawing
        /// is enabled only when scan-lines are loaded, and the trimmed text is shown only when the
        /// show-points checkbox is ticked.
        /// </summary>
        public void SetScanlinePointsText(string text = "")
        {
            tbScanlinePoints.Text = text.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                tbScanlinePoints.Visibility = Visibility.Collapsed;
                tbScanlinePoints.Background = Brushes.Pink;
                bnProfileDraw.IsEnabled = false;
                return;
            }
            bnProfileDraw.IsEnabled = ClassScanlines.List.Count > 0;
            tbScanlinePoints.Background = Brushes.Aquamarine;
            if (xbShowScanlinePoints.IsChecked.Value)
            {
                tbScanlinePoints.Visibility = Visibility.Visible;
                return;
            }
            tbScanlinePoints.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// This does nothing while the window is hidden. The labels and scan-line profile are
        /// refreshed only when a shoreline is selected, but the main-window navigation and progress
        /// redraw run either way.
        /// </summary>
        public async Task ScheduledShorelineChanged()
        {
            if (IsVisible)
            {
                Show();
                if (ClassSchedules.GetSelectedShoreline() is not null)
                {
                    tbCsvFile.Text = ClassShorelineTrace.ShorelineFile;
                    tbCsvFile.Background = null;

                    tbSS.Text = $"Scan-size = W{ClassData.ScanWidth}H{ClassData.ScanHeight} ";
                    tbTS.Text = $"Tile-scale = {ClassData.TileScale} ";
                    tbSM.Text = $"Scan-mode = {ClassData.ScanMode} ";


                    LoadScanlineProfile(ClassShorelineTracerData.ScanlineProfileFile);
                }
                await MainWindow.Object.GotoTraceEndPoint();
                await WndDrawTracingProgress.ScheduledShorelineChanged();
            }
        }
        /// <summary>
        /// Returns true only when the file exists, loads, and every scan-line gets both its poly
        /// points and its angles.
        /// </summary>
        public bool LoadScanlineProfile(string file)
        {
            tbScanlineFile.Background = null;

            tbScanlineFile.Text = file;
            if (File.Exists(file))
            {
                try
                {
                    ClassScanlines.Load(file);
                    foreach (ClassScanline scanline in ClassScanlines.List)
                    {
                        // Center point and step size are fetched on each pass, and the poly points
                        // use the center Y minus the step size. For example, center Y 40.0 with
                        // step 8 passes 32.0.
                        Point CenterPointLatLon = MainWindow.Object.GetCenterPoint();
                        byte stepSize = ClassData.GetClassifierStepSize();
                        try
                        {
                            ClassScanlines.GetPolyPoints(scanline,
                                                         CenterPointLatLon.X, CenterPointLatLon.Y - stepSize
                                                         , 0, 0);
                        }
                        catch (Exception e)
                        {
                            Log.Write(true, "@E28.022", e.Message);
                            // A poly-point failure returns false without the pink marking or the
                            // points-text reset that the outer catch applies.
                            return false;
                        }
                        try
                        {
                            ClassScanlines.GetScanlineAngles(scanline, stepSize);
                        }
                        catch (Exception e)
                        {
                            Log.Write(true, "@E28.023", e.Message ?? "");
                            // An angle failure also terminates tracing, which a poly-point failure
                            // does not.
                            ShouldTerminate = true;
                            return false;
                        }
                    }

                    tbScanlineFile.Background = null;
                    // The points text shown here comes from the file just loaded into
                    // ClassScanlines.
                    SetScanlinePointsText(ClassScanlines.ScanlineTextLines);
                }
                catch (Exception e)
                {
                    tbScanlineFile.Background = Brushes.Pink;
                    Log.Write(true, "@E28.024", e.Message);
                    SetScanlinePointsText();
                    return false;
                }
                return true;
            }
            // A missing file sets both path boxes, the status and the pink marker, and hides the
            // points text.
            tbScanlineProfilePath.Text = "Undefined scan-line file.";
            tbScanlineFile.Text        = "Undefined scan-line file.";
            SetStatus("The Scan-line Profile is undefined.");
            tbScanlineFile.Background = Brushes.Pink;
            SetScanlinePointsText();
            return false;
        }
        /// <summary>
        /// Works only in schedules mode. Closing repeats the first vertex as the last and appends "END",
        /// which needs at least three vertices to enclose an area.
        /// </summary>
        public async Task CloseTheShorelinePath()
        {
            if (ClassMode.Current == MODE.Schedules)
            {
                // Manual tracing is turned off and Edit mode is set before the vertex count is
                // validated, so these UI changes stay even if closing fails.
                IsManuallyTracing(false);
                popupEditOpened.IsOpen = false;
                menuEditAppendHidden.Content = "Append hidden...";
                ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.Edit;

                int LineN = ClassShorelineTrace.Shoreline.Points.Count;
                if (LineN > 2)
                {
                    // The first vertex must be a "lat,lon" string that splits into exactly two
                    // parts. "12.5,-4.25" passes, while "12.5,-4.25,0" is rejected.
                    string sLine = ClassShorelineTrace.Shoreline.Points[0];

                    if (string.IsNullOrWhiteSpace(sLine))
                    {
                        Log.Write(true, "@E28.025", "Could not close the shoreline path: Could not find the last shoreline's start-point.");
                        return;
                    }
                    string[] sa = sLine.Split(',');
                    if (sa.Length != 2)
                    {
                        Log.Write(true, "@E28.026", $"Could not close the shoreline path: The last shoreline's start point '{sLine}' is not valid.");
                        return;
                    }
                    if (ClassGlobal.GetLatLon(sa[0], sa[1], out double lat, out double lon))
                    {
                        // The original text of the first vertex is appended unchanged; GetLatLon
                        // only validates that it parses.
                        ClassShorelineTrace.ShorelineTraceAdd(sLine);
                        ClassShorelineTrace.ShorelineTraceAdd("END");
                        // After the path is closed, the start point is removed and every shoreline
                        // is saved.
                        await MainWindow.Object.RemoveStartPoint();
                        MainWindow.Object.SaveShorelines();
                    }
                    else
                    {
                        Log.Write(true, "@E28.027", $"Could not close the shoreline path: The last shoreline's start point '{sLine}' (lat,lon) is not valid.");
                        return;
                    }
                }
                else
                {
                    Log.Write(true, "@E28.028", $"Could not close the shoreline path: The path length is '{LineN}' and is less than the minimum path length of '3' vertices to create a trianglular area.");
                }
            }
        }
        public void SetCsvFile(string csvFile)
        {
            tbCsvFile.Text = csvFile;
            tbCsvFile.Background = null;
            // Redraws the progress view so it reflects the new csv file.
            WndDrawTracingProgress.Refresh();
        }
        public void ClearScannedImageList()
        {
            // SaveClassifiedImages is kept in step with the checkbox each time the list is
            // cleared.
            bool saveScanlineImages = (bool)xbSaveClassifiedImages.IsChecked;
            ClassData.SaveClassifiedImages = saveScanlineImages;
            if (saveScanlineImages)
            {
                // ScanlineIndex is capped at 999 so saved names keep their three-digit prefix. At
                // 998 it moves to 999, and the next call disables and unticks saving for the rest
                // of the session.
                if (ScanlineIndex < 999)
                {
                    ScanlineIndex++;
                }
                else
                {
                    ClassData.SaveClassifiedImages = false;
                    xbSaveClassifiedImages.IsEnabled = false;
                    xbSaveClassifiedImages.IsChecked = false;
                    Log.Write($"The program has saved 999 indexed scan-line images and the program has unchecked and disabled the 'Save scanned images' option." +
                              $" To save additional scan-line images, remove the png-files from the folder\r\n\r\n" +
                              $" '..\\Z{ClassData.TileScale}\\W{ClassData.ScanWidth}H{ClassData.ScanHeight}\\Save scanned images'\r\n\r\n"+
                              $"To re-enable the option, restart the program.");
                }
            }
            // The list is cleared whether or not saving is on, so each scan-line starts with an
            // empty set of entries.
            ScannedImagesList.Clear();
        }
        public async Task StopTestScan()
        {
            // StopTestScanBusy stops a second call from re-entering while the main window's stop
            // is being awaited.
            if (StopTestScanBusy)
            {
                return;
            }
            StopTestScanBusy = true;
            // Only a running test scan restores the trainer and test buttons and clears
            // IsClassifying.
            if (TestScanStarted)
            {
                await MainWindow.Object.StopTestScan();
                bnSwitchToTrainer.IsEnabled = true;
                ClassData.IsClassifying = false;
                bnTestScan.IsEnabled = true;
                TestScanStarted = false;
            }
            StopTestScanBusy = false;
        }
        public void ClassDataChanged()
        {
            UpdateModel();
            tbStepSize.Text = ClassData.GetClassifierStepSize().ToString();
            tbTS.Text       = $"Tile-Scale = {ClassData.TileScale:D2}";
            short w = ClassData.ScanWidth;
            short h = ClassData.ScanHeight;
            tbSS.Text       = $"Scan-Size W{w}H{h}";
            // Scan size is flagged pink when either dimension is below MinStepSize or above
            // MaxScanSize. For example, W0H64 is pink whenever MinStepSize is above zero.
            if (w < ClassData.MinStepSize || w > ClassData.MaxScanSize ||
                h < ClassData.MinStepSize || h > ClassData.MaxScanSize)
                tbSS.Background = Brushes.Pink;
            else
                tbSS.Background = null;
            tbSM.Background = null;
            // Any scan mode other than WSL is displayed as 'WL'.
            if (ClassData.ScanMode == SCANMODE.WSL)
            {
                tbSM.Text = "Scan-Mode 'WSL'";
            }
            else
            {
                tbSM.Text = "Scan-Mode 'WL'";
            }
        }
        public void UndefinedCsvFile()
        {
            tbCsvFile.Text = "Undefined shoreline csv-file.";
            tbCsvFile.Background = Brushes.Pink;
            WndDrawTracingProgress.Clear();
        }
        public void CreateScanline()
        {
            MainWindow.Object.WndClassifier.Show();
            // Each call toggles the scan-line profile popup, so a second call closes it.
            popupScanlineProfiles.IsOpen = !popupScanlineProfiles.IsOpen;
        }
        public bool InitializeClassifier(string zipfile = "")
        {
            try
            {
                SetProgress($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\n" +
                            $"Shoreline Tracing Started.");
                SetStatus("Initializing the shoreline tracer . . . please wait");

                // The evaluation flag is captured before the model loads, so ClassifyImage's
                // null-engine check follows the setting in force at initialization.
                EvaluateModelStarted = ClassData.EvaluateModels;
                string status = "Initializing . . . please wait";
                SetStatus(status);
                WndClassifierProgressLog.tbStatus.Background = Brushes.Yellow;
                SetRateText(status);
                try
                {
                    // IsClassifierInitialized becomes true only on this path. A false result or
                    // any exception leaves it false.
                    if (ClassifierInitialize(zipfile))
                    {
                        SetStatus("Shoreline tracer is initialized.");

                        byte PlotScale = MainWindow.Object.GetPlotScale();
                        int TileScale = ClassData.TileScale;
                        MainWindow.Object.Show();
                        WndClassifierProgressLog.tbStatus.Background = Brushes.AliceBlue;
                        IsClassifierInitialized = true;
                        SetRateText("");
                        return true;
                    }
                    IsClassifierInitialized = false;
                    return false;
                }
                catch (Exception ex)
                {
                    // An inner exception is logged and reported, then falls through to the final
                    // false return.
                    status = "Could not initialize the image classifier.\r\n\r\n" + ex.Message;
                    Log.Write(true, "@E28.029", "Error: Image Classifier " + status);
                    SetProgress(status);
                }
            }
            catch (Exception e)
            {
                string status = "Could not initialize the image classifier.\r\n\r\n" + e.Message;
                Log.Write(true, "@E28.030", "Error: Image Classifier " + status);
                SetProgress(status);
                return false;
            }
            IsClassifierInitialized = false;
            return false;
        }
        public void DownloadShorelineTiles(bool notify = true)
        {
            // The Options submenu is closed first. The main window's download popup opens only
            // when at least one shoreline exists, and notify controls whether an empty list shows
            // a message.
            menuOptions.IsSubmenuOpen = false;
            if (ClassShorelineTrace.Shorelines.Count == 0)
            {
                if (notify)
                    MB.OK(this, "There are no shorelines defined.", "Could not download the tiles");
                return;
            }
            MainWindow.Object.popupDownloadShorelineMissingTiles.IsOpen = true;
        }
        public async Task UpdateProgress(bool fromStart)
        {
            // The progress drawing is updated only while its window is visible; fromStart is
            // passed straight through.
            if (WndDrawTracingProgress.IsVisible)
            {
                await WndDrawTracingProgress.Update(fromStart);
            }
        }
        public bool ClassifierInitialize(string zipfile = "")
        {
            // ShouldTerminate is cleared here, so loading a model re-enables predictions after an
            // earlier termination.
            ShouldTerminate = false;
            bool exceptionFound = false;
            try
            {
                SetProgress();
                SetProgress($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\n" +
                            $"Shorelines Image Classifier");

                short ScanWidth  = ClassData.ScanWidth;
                short ScanHeight = ClassData.ScanHeight;

                // A non-blank zip argument overrides the model's default zip file.
                if (string.IsNullOrWhiteSpace(zipfile))
                {
                    imageClassifierModelFilePath = ClassModels.GetModelZipFile();
                }
                else
                {
                    imageClassifierModelFilePath = zipfile;
                }
                if (string.IsNullOrWhiteSpace(imageClassifierModelFilePath))
                {
                    Cursor = Cursors.Arrow;
                    Log.Write(true, "@E28.031", $"Undefined 'Image Classifier Model' zip-file.");
                    return false;
                }
                if (!File.Exists(imageClassifierModelFilePath))
                {
                    Cursor = Cursors.Arrow;
                    Log.Write(true, "@E28.032", $"Could not find the 'Image Classifier Model'\r\n" +
                                                $"'{imageClassifierModelFilePath}'");
                    return false;
                }

                Cursor = Cursors.Wait;
                SetProgress("Initializing the image classifier . . .");
                mlContext.Log += FilterMLContextLog;
                // Any previous engine is disposed before loading, so a failed reload leaves
                // predictionEngine null rather than pointing at an old model.
                if (null != predictionEngine)
                {
                    predictionEngine.Dispose();
                    predictionEngine = null;
                }
                ITransformer trainedModel = null;
                try
                {
                    Cursor = Cursors.Wait;
                    SetProgress("Loading the image classifier model:\r\n'" + imageClassifierModelFilePath + "'.");
                    // The input schema output of Load is discarded; only the transformer is used
                    // to build the engine.
                    trainedModel = mlContext.Model.Load(imageClassifierModelFilePath, out _);
                }
                catch (Exception e)
                {
                    Log.Write(true, "@E28.033", $"An unexpected error occurred 'mlContext.Model.Load': '{imageClassifierModelFilePath}'\r\n" +
                                                $"{e.Message}\r\n" +
                                                $"{e.StackTrace}");
                    exceptionFound = true;
                }

                // If loading failed, the engine is never created. For example, a corrupt zip sets
                // exceptionFound, skips creation and returns false.
                if (!exceptionFound)
                {
                    try
                    {
                        Cursor = Cursors.Wait;
                        SetProgress("Creating the model prediction engine.");
                        predictionEngine = mlContext.Model.CreatePredictionEngine<ImageItem, ClassClassifiedImageData>(trainedModel);
                    }
                    catch (Exception e)
                    {
                        Log.Write(true, "@E28.034", $"An unexpected error occurred 'mlContext.Model.CreatePredictionEngine':\r\n" +
                                                    $"{e.Message}\r\n" +
                                                    $"{e.StackTrace}");
                        exceptionFound = true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(true, "@E28.035", $"Could not initialize the image classifier: {e.Message}\r\n" +
                                            $"{e.StackTrace}");
                exceptionFound = true;
            }
            if (!exceptionFound)
            {
                Cursor = Cursors.Arrow;
                return true;
            }

            // On any failure a partly built engine is disposed and cleared, and the cursor is
            // restored.
            if (null != predictionEngine)
            {
                predictionEngine.Dispose();
                predictionEngine = null;
            }
            Cursor = Cursors.Arrow;
            return false;
        }
        public void SaveSessionSettings()
        {
            // Settings are saved only when a session exists.
            if (ClassSession.Exists())
                DefaultSettings.Save();
        }
        public void SetShorelineTracingRate(string text)
        {
            // SetRateText then sets the background again, null for blank text and yellow
            // otherwise, so that call decides the final colour.
            if (text == "")
                WndClassifierProgressLog.tbStatus.Background = Brushes.AliceBlue;
            else
                WndClassifierProgressLog.tbStatus.Background = Brushes.Yellow;
            SetRateText(text);
        }
        public void IsManuallyTracing(bool tracing)
        {
            // The menu item and the toolbar button always get the same colour and caption, so both
            // show the manual tracing state.
            if (tracing)
            {
                menuEditTraceManually.Background = Brushes.Yellow;
                menuEditTraceManually.Content     = "Tracing";
                
                bnEditTrace.Background = Brushes.Yellow;
                bnEditTrace.Content   = "Tracing";
            }
            else
            {
                menuEditTraceManually.Background = Brushes.LightGreen;
                menuEditTraceManually.Content     = "Trace manually...";
                
                bnEditTrace.Background = Brushes.LightGreen;
                bnEditTrace.Content    = "Trace...";
            }
        }
        public void SetStepsPerSecond(string text)
        {
            tbStepsPerSecond.Text = text;
        }
        public void SetProgress(string text = "")
        {
            // Progress text is written only while classifying; at other times messages are
            // dropped, and null is written as "".
            if (ClassData.IsClassifying)
            {
                WndClassifierProgressLog.SetProgress(text?? "");
            }
        }
        public void SetRateText(string text = "")
        {
            // The progress log's status box turns yellow for any non-blank rate text. The text
            // also goes to this window's and the main window's status through SetStatus.
            if (string.IsNullOrWhiteSpace(text))
                WndClassifierProgressLog.tbStatus.Background = null;
            else
                WndClassifierProgressLog.tbStatus.Background = Brushes.Yellow;
            
            WndClassifierProgressLog.SetStatus(text);
            SetStatus(text);
        }
        public void SetStatus(string text = "")
        {
            // Only blank text clears the background; non-blank text keeps whatever colour a caller
            // set before.
            if (string.IsNullOrWhiteSpace(text))
            {
                tbStatus.Background = null;
            }
            tbStatus.Text = text;
            MainWindow.Object.SetStatus(text);
        }
        public async Task StopTracing(bool finished = false)
        {
            // This does nothing unless classifying or tracing. The closing message checks
            // ShouldTerminate before finished, so a terminated run reports "terminated" even when
            // finished is true.
            if (ClassData.IsClassifying || ClassData.IsTracing)
            {
                if (ShouldTerminate)
                {
                    SetProgress($"Shoreline tracing terminated.\r\n" +
                                $"{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\n");
                }
                else if (finished)
                {
                    SetProgress($"Shoreline tracing finished.\r\n" +
                                $"{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\n");
                }
                else
                {
                    SetProgress($"Shoreline tracing ended.\r\n" +
                                $"{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\n");
                }

                bnStopTracing.IsEnabled = false;
                ClassData.IsTracing = false;

                // Stopping the test scan clears IsClassifying only when a test scan was running.
                await StopTestScan();

                SetStatus("ready");
                SetRateText("");

                // Setting ShouldTerminate last makes later ClassifyImage calls skip prediction
                // until tracing or the classifier is started again.
                ShouldTerminate = true;
            }
        }
        public void TraceStarted()
        {
            try
            {
                // The previous log is deleted before a new trace. A failure only shows a message
                // box and tracing setup continues.
                Log.Delete();
            }
            catch (Exception e)
            {
                MB.OK(this, e.Message, "Could not delete the prior image classifier log-file");
            }
            // The classes listed follow the scan mode: WSL adds S to W and L.
            string classify = "W | L";
            if (ClassData.ScanMode == SCANMODE.WSL)
            {
                classify = "W | S | L";
            }
            byte ClassifierStepSize = ClassData.GetClassifierStepSize();
            SetProgress($"\r\n{DateTime.Now:yyyy/MM/dd HH:mm:ss}\r\nShoreline tracing started.");
            SetProgress($"Classifying {classify}, Tile-Cache Z={ClassData.TileScale:D2}, Scan-rectangle W={ClassData.ScanWidth}, H={ClassData.ScanHeight}, Step-size={ClassifierStepSize}");
            SetProgress($"Appending traced points to the shoreline file:\r\n" + ClassShorelineTrace.ShorelineFile);

            // Clearing ShouldTerminate lets ClassifyImage predict again for the new trace.
            ShouldTerminate = false;
        }
        public void TheModelClassChanged()
        {
            // This refreshes only while the window is visible, whereas UpdateModel refreshes even
            // when it is hidden.
            if (IsVisible)
            {
                string zip = ClassModels.MicroModelZipFile;
                if (File.Exists(zip))
                {
                    tbZipFile.Text = zip;
                    tbZipFile.Background = null;
                }
                else
                    ClearModel();
            }
        }
        public void UpdateModel()
        {
            // Shows the micro-model zip path when the file exists, and otherwise the pink
            // undefined message.
            string zip = ClassModels.MicroModelZipFile;
            if (File.Exists(zip))
            {
                tbZipFile.Background = null;
                tbZipFile.Text = ClassModels.MicroModelZipFile;
            }
            else
                ClearModel();
        }
        public void ClearModel()
        {
            tbZipFile.Text = "Undefined 'Micro-Model' image-classifier zip-file.";
            tbZipFile.Background = Brushes.Pink;
        }
    }
}
