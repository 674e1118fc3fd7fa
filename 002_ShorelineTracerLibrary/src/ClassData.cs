using System;
using System.IO;
using System.Threading.Tasks;
namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// Class which is used during dataflow.
    /// </summary>
    public static class ClassData
    {
        #region private
        private static string TileCacheFolder { get; set; } = "";
        private static string TileDownloadURL { get; set; } = "https://khms{S}.googleapis.com/kh?v={V}&x={X}&y={Y}&z={Z}";
        /// <summary>
        /// Ten-slot windows behind the running averages. Their length is the divisor of every
        /// average.
        /// </summary>
        private static readonly double[] ClassificationsPerSecond = new double[10];
        private static readonly double[] TrainingImagesPerSecond = new double[10];
        private static string TileDownloadServers { get; set; } = "0 1 2 3";
        private static string DrawingSequenceFile { get; set; } = "";
        private static readonly ClassLog Log = new("ClassData");
        private static double AvgClassificationsPerSecond = 0;
        private static double AvgTrainingImagesPerSecond = 0;
        #endregion

        #region public
        public static System.Collections.Generic.List<string> InvalidStartPoints { get; private set; } = new();
        public static System.Collections.Generic.List<string> TracingResetList { get; private set; } = new();
        // The scan algorithm to use during analyses.
        public static SCANMODE ScanMode { get; set; } = SCANMODE.WL;
        public static bool IsCreatingShorelinePackage { get; set; } = false;
        public static bool IsCreatingShorelineCache { get; set; } = false;
        // The runtime state of the classifier.
        public static bool IsClassifying { get; set; } = false;
        // The runtime state of the augmentation controller.
        public static bool IsAugmenting { get; set; } = false;
        // The runtime state of the jitter controller.
        public static bool IsJittering { get; set; } = false;
        // The runtime state of the classifier-trainer.
        public static bool IsTraining { get; set; } = false;
        // If the class-data was modified.
        public static bool IsModified { get; set; } = false;
        // The runtime state of tracing shorelines.
        public static bool IsTracing { get; set; } = false;
        public static bool SelectFromQualifiedModels { get; set; } = false;
        // If true, then map tiles are downloaded if required.
        public static bool DownloadTiles { get; private set; } = true;
        public static bool DownloadTilesNow { get; set; } = false;
        // If true, the classification component of the system is evaluated.
        public static bool EvaluateModels { get; set; } = false;
        public static bool TileVersionChanged { get; private set; } = false;
        public static string TileVersion { get; private set; } = "945";
        // If true, will save the classified image(s) to the training
        // image folder under 'Saved classification images'.
        public static bool SaveClassifiedImages { get; set; } = false;
        public static bool CanRotateJittered { get; set; } = false;
        public static byte StartPointResetPlotScale { get; set; } = 11;
        public static byte EndPointResetPlotScale { get; set; } = 11;
        public static byte TrainerMacroModelStepSize { get; set; } = 16;
        public static byte TrainerMicroModelStepSize { get; set; } = 16;
        public static byte EvaluationStepSize { get; set; } = 16;
        public static bool ScanLeftToRight { get; set; } = true;
        public static System.Collections.Generic.List<short> Angles { get; private set; } = new System.Collections.Generic.List<short>();
        // The file name of a ZIP file that contains images and csv data.
        public static string SamplesSelectedZipFile { get; set; } = "";
        public static string ShorelineFile { get; private set; } = "";
        public static short ShorelineTracingMargin { get; set; } = 0;
        // The scan area height in pixels.
        public static short ScanHeight { get; private set; } = 32;
        // The scan area width in pixels.
        public static short ScanWidth { get; private set; } = 32;
        // The minimum traversal distance in any direction.
        public static byte MinScanSteps { get; private set; } = 3;
        // The maximum traversal distance in any direction.
        public static byte MaxScanSteps { get; private set; } = 64;
        public static bool IsDownloadingShorelineMissingTiles { get; set; } = false;
        // If true, will notify the user when the threshold is reached.
        public static bool NotifyMaximumTilesNotFound { get; set; } = false;
        // Maximum consecutive 404 errors before either notifying the user or
        // terminating all downloads.
        public static ushort MaxDownloadsNotFound { get; set; } = 25;
        /// <summary>
        /// These limits are shared by SetScanSize, GetScanSizeFolder and the loaders.
        /// </summary>
        public static short MinScanSize { get; private set; } = 1;
        public static short MaxScanSize { get; private set; } = 255;
        public static short MinScanX { get; private set; } = -255;
        public static short MaxScanX { get; private set; } = 255;
        /// <summary>
        /// The range applied to the step sizes read from a settings file.
        /// </summary>
        public static byte MinStepSize { get; private set; } = 1;
        public static byte MaxStepSize { get; private set; } = 32;
        /// <summary>
        /// Angles outside this range are dropped by AddAngles.
        /// </summary>
        public static short MinAngle { get; private set; } = -60;
        public static short MaxAngle { get; private set; } = +60;
        // The number of times to back-undo shoreline tracings.
        public static byte UndoCount { get; private set; } = 10;
        public static byte TileScale { get; private set; } = 0;
        public static byte TraceMargin { get; set; } = 48;
        public static byte MinJitter { get; set; } = 1;
        public static byte MaxJitter { get; set; } = 9;
        public static byte MaxMargin { get; set; } = 8;
        public static System.Collections.Generic.List<byte> JitterList { get; set; } = new();
        public static int MaximumBackups { get; set; } = 10;
        // The delay in milliseconds before closing the modal window after jittering is completed
        // or cancelled.
        public static int JitterDelay { get; set; } = 0;
        public static double StepsPerSecond { get; set; } = 0;
        // The latitude of the tile at the cursor position. It is the tile
        // render when the mouse button is last released during dragging.
        public static double ProgressLat { get; set; } = 0; // in degrees
        // The longitude of the tile at the cursor position. It is the tile
        // render when the mouse button is last released during dragging.
        public static double ProgressLon { get; set; } = 0; // in degrees
        public static byte ProgressScale { get; set; } = 1;
        // The current tile scale.
        public static byte PlotScale { get; set; } = 0;
        // The current latitude of the tile in the middle of the scan area.
        // It is the last tile rendered during tracing.
        public static double PlotLat { get; set; } = 0; // in degrees
        // The current longitude of the tile in the middle of the scan area.
        // It is the last tile rendered during tracing.
        public static double PlotLon { get; set; } = 0; // in degrees
        #endregion

        /// <summary>
        /// Sets the current document folder and clears the shoreline folder.
        /// </summary>
        /// <param name="documentFolder"></param>
        public static void SetDocumentFolder(string? documentFolder)
        {
            // The document folder is set before the shoreline path is cleared, so derived paths
            // refer to the new folder.
            ClassGlobal.SetDocumentFolder(documentFolder);
            ClassShorelineTrace.ClearShorelineFilePath();
        }

        /// <summary>
        /// Gets the folder for calibration or model data at the current tile scale.
        /// The returned path is the tile scale where tile-data is stored during calibration.
        /// This is also the same folder for samples, selected from during classification and
        /// training.
        /// </summary>
        /// <returns></returns>
        public static string GetTileScaleFolder()
        {
            // In calibration the Z<scale> folder is created under an existing calibration folder.
            // Outside calibration it is only returned if it already exists.
            if (ClassMode.Current == MODE.Calibration)
            {
                string calibration = ClassCalibration.GetCalibrationFolder();
                if (Directory.Exists(calibration))
                {
                    // The path uses the calibration tile scale, not ClassData.TileScale.
                    string r = $"{calibration}\\Z{ClassCalibration.TileScale}"; try
                    {
                        _= Directory.CreateDirectory(r);
                        return r;
                    }
                    catch(Exception ex)
                    {
                        // A failure to create the folder is logged, and the caller gets an empty
                        // string instead.
                        Log.Write(true, "@E09.001", ex.Message);
                    }
                }
                return "";
            }
            string modelClasses = ClassModels.GetMacroModelClassFolder();
            if (Directory.Exists(modelClasses))
            {
                string classTileScale = $"{modelClasses}\\Z{ClassData.TileScale}";
                if (Directory.Exists(classTileScale)) return classTileScale;
            }
            string trainingImage = $"{modelClasses}\\Z{ClassData.TileScale}";
            if (Directory.Exists(trainingImage)) return trainingImage;
            return "";
        }

        /// <summary>
        /// Gets the training image folder. Macro gets it from the model. Micro creates it and
        /// throws an exception if it cannot be created.
        /// </summary>
        /// <returns></returns>
        public static string GetTrainingImagesFolder()
        {
            // The macro folder is taken as given, with no creation. Micro is created, and a
            // creation failure throws with the path attached.
            if (ClassModels.TypeModel == TypeModel.Macro)
            {
                return ClassModels.GetMacroModelTrainingImageFolder();
            }
            // Throws if cannot create.
            string microTrainingImageFolder = ClassModels.GetMicroModelTrainingImagesFolder();
            if (string.IsNullOrWhiteSpace(microTrainingImageFolder)) return "";
            try
            {
                _ = Directory.CreateDirectory(microTrainingImageFolder);
                return microTrainingImageFolder;
            }
            catch (Exception ex)
            {
                throw new Exception($"CreateTrainingImageFolder: {ex.Message}\r\n'{microTrainingImageFolder}'");
            }
        }

        public static void CreateTrainingImageFolder(string trainingImageFolder)
        {
            try
            {
                ClassGlobal.CreateDirectory(trainingImageFolder);
            }
            catch (Exception ex)
            {
                throw new Exception($"CreateTrainingImageFolder: {ex.Message}\r\n'{trainingImageFolder}'");
            }
        }

        /// <summary>
        /// Gets the sessions folder, creating it if missing.
        /// </summary>
        /// <returns></returns>
        public static string GetSessionsFolder()
        {
            // A missing document folder yields "" instead of creating anything. Only the Sessions
            // folder itself is created.
            string docFolder = ClassGlobal.GetDocumentFolder();
            if (string.IsNullOrWhiteSpace(docFolder)) return "";
            if (!Directory.Exists(docFolder)) return "";
            string path = $"{docFolder}\\Sessions";
            try
            {
                ClassGlobal.CreateDirectory(path);
                return path;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the session's folder for where the files of interest are located.
        /// </summary>
        /// <returns>String</returns>
        public static string GetSessionShorelinesFolder()
        {
            // The per-session folder is only named here. Callers must create it before use.
            string sessionFolder = GetSessionsFolder();
            if (string.IsNullOrWhiteSpace(sessionFolder) || !Directory.Exists(sessionFolder)) return "";
            return $"{sessionFolder}\\{ClassSession.Current}";
        }

        /// <summary>
        /// Gets the folder for saved classified images.
        /// </summary>
        /// <returns></returns>
        public static string GetSavedClassifiedImagesFolder()
        {
            // Saved images go under the scan-mode folder, so this is empty whenever that folder is
            // missing.
            string scanFolder = GetScanModeFolder();
            if (Directory.Exists(scanFolder))
            {
                string path = $"{scanFolder}\\Saved classified images";
                try
                {
                    ClassGlobal.CreateDirectory(path);
                    return path;
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E09.002", $"ClassData.GetSavedClassifiedImagesFolder: {ex.Message}\r\n'{path}'");
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the tile cache folder containing downloaded map tiles.
        /// </summary>
        /// <param name="folder"></param>
        public static void SetTileCacheFolder(string? folder)
        {
            // Marks the data modified even when the folder is unchanged.
            TileCacheFolder = folder;
            IsModified = true;
        }

        /// <summary>
        /// Gets the map tile cache folder.
        /// </summary>
        /// <returns></returns>
        public static string GetTileCacheFolder()
        {
            // Outside Windows no cache folder is reported, whatever was set.
            if (!OperatingSystem.IsWindows()) return "";
            return TileCacheFolder;
        }

        /// <summary>
        /// Sets the file containing the sequence of next plot kinds when the classifier plots its
        /// scanned/tiled regions.
        /// </summary>
        /// <param name="file"></param>
        public static void SetDrawingSequenceFile(string? file)
        {
            DrawingSequenceFile = file;
            IsModified = true;
        }

        /// <summary>
        /// Gets the file containing the sequence of next plot kinds when the classifier plots its
        /// scanned/tiled regions.
        /// </summary>
        /// <returns></returns>
        public static string GetDrawingSequenceFile()
        {
            return DrawingSequenceFile;
        }

        /// <summary>
        /// Rate is items over elapsed seconds, and the remaining items are divided by it. Example:
        /// 30 of 130 items in 60 s gives 0.5/s and 100 / 0.5 = 200 s, shown as " ETR: 3.3 minutes".
        /// The thresholds are strict, so exactly 3600 s shows as 60.0 minutes.
        /// </summary>
        public static string GetEstimatedTimeRemaining(int items, int totalItems, double totalSeconds)
        {
            double itemsPerSeconds = items / totalSeconds;
            // No progress gives a rate of 0, and 0 items in 0 s gives NaN. Both end with an empty
            // string, since NaN fails every comparison below.
            if (itemsPerSeconds <= 0) return "";
            double secondsLeft = (totalItems - items) / itemsPerSeconds;
            if (secondsLeft > 86400)
            {
                return $" ETR: {(secondsLeft / 86400):F1} days";
            }
            else if (secondsLeft > 3600)
            {
                return $" ETR: {(secondsLeft / 3600):F1} hours";
            }
            else if (secondsLeft > 60)
            {
                return $" ETR: {(secondsLeft / 60):F1} minutes";
            }
            else if (secondsLeft > 0)
            {
                // Under a minute, the seconds are cut to a whole number rather than rounded. 59.9
                // s shows as 59.
                return $" ETR: {(int)secondsLeft} seconds";
            }
            return "";
        }

        /// <summary>
        /// Same estimate as GetEstimatedTimeRemaining, except the result is capped by
        /// AvgClassificationsPerSecond times the total items whenever that product is positive.
        /// </summary>
        public static string GetEstimatedClassificationTimeRemaining(int items, int totalItems, double totalSeconds)
        {
            double itemsPerSeconds = items / totalSeconds;
            if (itemsPerSeconds <= 0) return "";
            double secondsLeft = (totalItems - items) / itemsPerSeconds;
            double estimatedSecondsLeft = AvgClassificationsPerSecond * totalItems;
            // The cap applies only when the stored average is above 0. A zero average leaves the
            // measured estimate unchanged.
            if (secondsLeft > estimatedSecondsLeft && estimatedSecondsLeft > 0) secondsLeft = estimatedSecondsLeft;
            if (secondsLeft > 86400)
            {
                return $" ETR: {(secondsLeft / 86400):F1} days";
            }
            else if (secondsLeft > 3600)
            {
                return $" ETR: {(secondsLeft / 3600):F1} hours";
            }
            else if (secondsLeft > 60)
            {
                return $" ETR: {(secondsLeft / 60):F1} minutes";
            }
            else if (secondsLeft > 0)
            {
                return $" ETR: {(int)secondsLeft} seconds";
            }
            return "";
        }

        /// <summary>
        /// Given a sample, computes a running statistical average number of classifications
        /// per second and sets this as the new average.
        /// </summary>
        /// <param name="samples"></param>
        public static double RunningAverageClassificationsPerSecond(double samples = 0)
        {
            double total = 0;
            if (samples > 0)
            {
                int maxIndex = ClassificationsPerSecond.Length - 1;
                // The shift and the summing share one pass. The loop stops one short so that slot
                // maxIndex is free for the new sample.
                for (int i = 0; i < maxIndex; i++)
                {
                    ClassificationsPerSecond[i] = ClassificationsPerSecond[i + 1];
                    total += ClassificationsPerSecond[i];
                }
                ClassificationsPerSecond[maxIndex] = samples;
                total += samples;
            }
            else
            {
                for (int i = 0; i < ClassificationsPerSecond.Length; i++)
                {
                    total += ClassificationsPerSecond[i];
                }
            }
            // Slots that have never been filled count as 0, so early averages are pulled low.
            // Three samples of 10 give 30 / 10 = 3.
            return total / ClassificationsPerSecond.Length;
        }

        /// <summary>
        /// Each session is recorded at most once.
        /// </summary>
        public static void InvalidStartPointAdd(string? session)
        {
            if (!InvalidStartPoints.Contains(session)) InvalidStartPoints.Add(session);
        }

        /// <summary>
        /// Sets the stepping speed of the cursor over the map.
        /// </summary>
        /// <param name="rate">Double in steps per second</param>
        public static void SetStepsPerSecond(double rate)
        {
            StepsPerSecond = rate;
            IsModified = true;
        }

        /// <summary>
        /// Sets the state. Map downloading is performed, if required.
        /// </summary>
        /// <param name="value"></param>
        public static void SetDownloadTiles(bool value)
        {
            // Only a real change marks the data as modified.
            if (value != DownloadTiles)
            {
                DownloadTiles = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Sets the number of tracings to save for undo.
        /// </summary>
        /// <param name="undoCount"></param>
        public static void SetUndoCount(byte undoCount)
        {
            if (undoCount != UndoCount)
            {
                UndoCount = undoCount;
                IsModified = true;
            }
        }

        /// <summary>
        /// Sets the scan area width and height. This indicates the
        /// land-boundary considered during shoreline tracing.
        /// The best size is determined by accuracy tests.
        /// </summary>
        /// <param name="W"></param>
        /// <param name="H"></param>
        /// <returns>False, leaving the size as it was, when W or H is outside the limits.</returns>
        public static bool SetScanSize(short W, short H)
        {
            // Width and height are the only way to change the scan size outside Load, because
            // their setters are private.
            if (W < MinScanSize || W > MaxScanSize || H < MinScanSize || H > MaxScanSize)
            {
                Log.Write(true, "@E09.003", $"Cannot set the scan-size 'W#H#'. Invalid 'W{W}H{H}'.\r\n{Environment.StackTrace}");
                return false;
            }
            ScanHeight = H;
            ScanWidth = W;
            IsModified = true;
            return true;
        }

        /// <summary>
        /// Gets the scan-size folder, W#H# according to calibration or model data settings.
        /// </summary>
        /// <returns></returns>
        public static string GetScanSizeFolder()
        {
            // '..\Model - Google Images\z<scale>\W#H#', or
            // '..\Calibration - Measure Control Surface\z<scale>\W#H#'
            string scaleFolder = GetTileScaleFolder();
            // An empty result from GetTileScaleFolder fails this test, so every folder below the
            // scale is then empty too.
            if (Directory.Exists(scaleFolder))
            {
                short useWidth, useHeight;
                if (ClassMode.Current == MODE.Calibration)
                {
                    useWidth = ClassCalibration.ScanWidth;
                    useHeight = ClassCalibration.ScanHeight;
                }
                else
                {
                    useWidth = ScanWidth;
                    useHeight = ScanHeight;
                }
                // Sizes outside 1..255 never form a folder name. This also covers a scan size of 0
                // loaded from a bad file.
                if (useWidth < MinScanSize || useWidth > MaxScanSize || useHeight < MinScanSize || useHeight > MaxScanSize) return "";
                string thisScanFolder = $"{scaleFolder}\\W{useWidth}H{useHeight}";
                if (Directory.Exists(thisScanFolder)) return thisScanFolder;
                // Only calibration creates a missing W#H# folder. Model mode requires it to exist
                // already.
                if (ClassMode.Current == MODE.Calibration)
                {
                    try
                    {
                        _ = Directory.CreateDirectory(thisScanFolder);
                        return thisScanFolder;
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E09.004", ex.Message);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Sets the maximum pixels away from the initial scan pixel and the
        /// point where boundary metrics are obtained.
        /// </summary>
        /// <param name="stepSize"></param>
        public static void SetClassifierStepSize(byte stepSize)
        {
            if (ClassModels.TypeModel == TypeModel.Macro)
            {
                ClassModels.MacroModelStepSize = stepSize;
            }
            else
            {
                ClassModels.MicroModelStepSize = stepSize;
            }
            IsModified = true;
        }

        /// <summary>
        /// Gets the maximum pixels away from the initial scan pixel and the
        /// point where boundary metrics are obtained.
        /// </summary>
        public static byte GetClassifierStepSize()
        {
            if (ClassModels.TypeModel == TypeModel.Macro)
            {
                return ClassModels.MacroModelStepSize;
            }
            return ClassModels.MicroModelStepSize;
        }

        /// <summary>
        /// Sets the trainer step size for the current model type.
        /// </summary>
        /// <param name="stepSize"></param>
        public static void SetTrainerStepSize(byte stepSize)
        {
            if (ClassModels.TypeModel == TypeModel.Macro)
            {
                TrainerMacroModelStepSize = stepSize;
            }
            else
            {
                TrainerMicroModelStepSize = stepSize;
            }
            IsModified = true;
        }

        /// <summary>
        /// Gets the maximum pixels away from the initial scan pixel and the
        /// point where boundary metrics are obtained.
        /// </summary>
        /// <returns>A byte value</returns>
        public static byte GetTrainerStepSize()
        {
            if (ClassModels.TypeModel == TypeModel.Macro)
            {
                return TrainerMacroModelStepSize;
            }
            return TrainerMicroModelStepSize;
        }

        /// <summary>
        /// Gets the scan-size mode, WSL or WL, in the current folder, namely the folder that is
        /// associated with the classes, if any.
        /// </summary>
        /// <returns></returns>
        public static string GetScanModeFolder()
        {
            // Returns the WSL or WL folder only if it already exists. It is never created here.
            string folderW_H = GetScanSizeFolder();
            if (Directory.Exists(folderW_H))
            {
                string modeFolder;
                if (ScanMode == SCANMODE.WSL)
                {
                    modeFolder = $"{folderW_H}\\WSL";
                }
                else if (ScanMode == SCANMODE.WL)
                {
                    modeFolder = $"{folderW_H}\\WL";
                }
                else
                {
                    return "";
                }
                if (Directory.Exists(modeFolder)) return modeFolder;
            }
            return "";
        }

        /// <summary>
        /// Sets the tile-scale used. This is the "Z-value" when tile data is managed.
        /// </summary>
        /// <param name="scale"></param>
        public static void SetTileScale(byte scale)
        {
            if (scale != TileScale)
            {
                TileScale = scale;
                IsModified = true;
            }
        }

        /// <summary>
        /// Sets the URL string used to download tiles.
        /// </summary>
        /// <param name="url"></param>
        public static void SetTileURL(string url)
        {
            // The URL is compared and stored trimmed, so whitespace alone never marks the data
            // modified.
            if (TileDownloadURL != url.Trim())
            {
                TileDownloadURL = url.Trim();
                IsModified = true;
            }
        }

        /// <summary>
        /// Gets the URL string used to download tiles.
        /// </summary>
        public static string GetTileURL()
        {
            return TileDownloadURL;
        }

        /// <summary>
        /// Sets the valid servers used when downloading tiles.
        /// </summary>
        /// <param name="servers"></param>
        public static void SetTileServers(string? servers)
        {
            if (TileDownloadServers != servers.Trim())
            {
                TileDownloadServers = servers.Trim();
                IsModified = true;
            }
        }

        /// <summary>
        /// Gets the servers used when downloading tiles.
        /// </summary>
        public static string GetTileServers()
        {
            return TileDownloadServers;
        }

        /// <summary>
        /// The changed flag is raised on any difference after trimming and is never cleared in this
        /// class.
        /// </summary>
        public static void SetTileVersion(string? version)
        {
            if (TileVersion != version.Trim())
            {
                TileVersion = version.Trim();
                TileVersionChanged = true;
                IsModified = true;
            }
        }

        /// <summary>
        /// Applies the settings of a session's data lines.
        /// </summary>
        /// <param name="lines"></param>
        public static void CopySession(string[] lines)
        {
            try
            {
                // The header must match exactly, or nothing is applied and no error is given. An
                // empty array throws at lines[0], and that is wrapped by the outer catch.
                if (lines[0] != "Shoreline Tracer Data Version 1.0") return;
                string docFolder = ClassGlobal.GetDocumentFolder();
                foreach (string line in lines)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // As in Load, "END" ends the session data. Only the listed keys are
                        // copied, so other settings keep their current values.
                        if (line.Trim().ToUpper() == "END") return;
                        string[] values = line.Split('=', 2);
                        if (values.Length == 2)
                        {
                            string name = values[0].Trim();
                            string value = values[1].Trim();
                            // A failure on one key is logged and the remaining lines are still
                            // applied.
                            try
                            {
                                switch (name)
                                {
                                    case "PlotScale":
                                        PlotScale = GetPlotScale(value);
                                        break;
                                    case "TileScale":
                                        // The tile scale is limited to 0..MaxScale of the Mercator
                                        // projection, with 0 for bad input.
                                        TileScale = GetByte(value, 0, ClassMercatorProjection.MaxScale);
                                        break;
                                    case "ScanWidth":
                                        ScanWidth = GetShort(value, MinScanSize, MaxScanSize);
                                        break;
                                    case "ScanHeight":
                                        ScanHeight = GetShort(value, MinScanSize, MaxScanSize);
                                        break;
                                    case "DrawingSequenceFile":
                                        DrawingSequenceFile = value;
                                        break;
                                    case "DownloadTiles":
                                        DownloadTiles = value.ToLower() == "true";
                                        break;
                                    case "TileDownloadServers":
                                        TileDownloadServers = value;
                                        break;
                                    case "TileDownloadURL":
                                        TileDownloadURL = value;
                                        break;
                                    case "TileVersion":
                                        TileVersion = value;
                                        break;
                                    case "MacroModelClassFolder":
                                        ClassModels.SelectedMacroModelClassFolder = value;
                                        break;
                                    case "AverageClassificationsPerSecond":
                                        // Seeds all 10 slots of the classification window with the
                                        // stored value. The average field itself is left as it is.
                                        if (double.TryParse(value, out double value4))
                                        {
                                            for (int i = 0; i < ClassificationsPerSecond.Length; i++)
                                            {
                                                ClassificationsPerSecond[i] = value4;
                                            }
                                        }
                                        break;
                                    case "AverageTrainingImagesPerSecond":
                                        if (double.TryParse(value, out double value5))
                                        {
                                            for (int i = 0; i < TrainingImagesPerSecond.Length; i++)
                                            {
                                                TrainingImagesPerSecond[i] = value5;
                                            }
                                        }
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E09.005", $"Key '{name}', line '{line}'\r\n\r\n{ex.Message}.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ClassData.CopySession: " + ex.Message);
            }
        }

        /// <summary>
        /// Same as the classification estimate, but capped with AvgTrainingImagesPerSecond times
        /// the total items.
        /// </summary>
        public static string GetEstimatedTrainingTimeRemaining(int items, int totalItems, double totalSeconds)
        {
            double itemsPerSeconds = items / totalSeconds;
            if (itemsPerSeconds <= 0) return "";
            double secondsLeft = (totalItems - items) / itemsPerSeconds;
            double estimatedSecondsLeft = AvgTrainingImagesPerSecond * totalItems;
            if (secondsLeft > estimatedSecondsLeft && estimatedSecondsLeft > 0) secondsLeft = estimatedSecondsLeft;
            if (secondsLeft > 86400)
            {
                return $" ETR: {(secondsLeft / 86400):F1} days";
            }
            else if (secondsLeft > 3600)
            {
                return $" ETR: {(secondsLeft / 3600):F1} hours";
            }
            else if (secondsLeft > 60)
            {
                return $" ETR: {(secondsLeft / 60):F1} minutes";
            }
            else if (secondsLeft > 0)
            {
                return $" ETR: {(int)secondsLeft} seconds";
            }
            return "";
        }

        /// <summary>
        /// Given a sample, computes a running statistical average number of training images
        /// per second and sets this as the new average.
        /// </summary>
        /// <param name="samples"></param>
        public static double RunningAverageTrainingImagesPerSecond(double samples = 0)
        {
            double total = 0;
            if (samples > 0)
            {
                int maxIndex = TrainingImagesPerSecond.Length - 1;
                for (int i = 0; i < maxIndex; i++)
                {
                    TrainingImagesPerSecond[i] = TrainingImagesPerSecond[i + 1];
                    total += TrainingImagesPerSecond[i];
                }
                TrainingImagesPerSecond[maxIndex] = samples;
                total += samples;
            }
            else
            {
                for (int i = 0; i < TrainingImagesPerSecond.Length; i++)
                {
                    total += TrainingImagesPerSecond[i];
                }
            }
            return total / TrainingImagesPerSecond.Length;
        }

        /// <summary>
        /// Gets the warning list file for evaluation using boundary power sweeping.
        /// </summary>
        /// <param name="iSettings"></param>
        /// <returns></returns>
        public static string GetEvaluationPredictionWarningListFile(int iSettings)
        {
            try
            {
                return $"{ClassModels.GetMacroModelClassFolder()}\\Trainer prediction warning P#{iSettings:D4}.list";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the error list file for evaluation using boundary power sweeping.
        /// </summary>
        /// <param name="iSettings"></param>
        /// <returns></returns>
        public static string GetEvaluationPredictionErrorListFile(int iSettings)
        {
            try
            {
                return $"{ClassModels.GetMacroModelClassFolder()}\\Trainer prediction error P#{iSettings:D4}.list";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Gets elapsed time in days, hours, minutes, seconds.
        /// </summary>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public static string GetElapsedTime(DateTime startTime)
        {
            TimeSpan elapsedTime = DateTime.Now - startTime;
            if (elapsedTime.Days > 0)
            {
                return $"{elapsedTime.Days} days, {elapsedTime.Hours} hours, {elapsedTime.Minutes} minutes";
            }
            else if (elapsedTime.Hours > 0)
            {
                return $"{elapsedTime.Hours} hours, {elapsedTime.Minutes} minutes";
            }
            else if (elapsedTime.Minutes > 0)
            {
                return $"{elapsedTime.Minutes} minutes, {elapsedTime.Seconds} seconds";
            }
            return $"{elapsedTime.Seconds} seconds";
        }

        /// <summary>
        /// Gets the prediction warning list file.
        /// </summary>
        /// <returns></returns>
        public static string GetPredictionWarningListFile()
        {
            try
            {
                return $"{ClassModels.GetMacroModelClassFolder()}\\Trainer prediction warning.list";
            }
            catch(Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the prediction error list file.
        /// </summary>
        /// <returns></returns>
        public static string GetPredictionErrorListFile()
        {
            try
            {
                return $"{ClassModels.GetMacroModelClassFolder()}\\Trainer prediction error.list";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// A string of angles separated with whitespace, with zero excluded.
        /// </summary>
        /// <param name="angles"></param>
        public static void AddAngles(string[] angles)
        {
            Angles.Clear();
            foreach (string a in angles)
            {
                if (short.TryParse(a.Trim(), out short angle))
                {
                    if (angle >= ClassData.MinAngle && angle <= ClassData.MaxAngle && angle != 0)
                    {
                        Angles.Add(angle);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the prediction warning list file.
        /// </summary>
        public static void DeleteWarningListFile()
        {
            // A missing file is not an error for File.Delete. An empty path throws, and that is
            // logged.
            try
            {
                File.Delete(GetPredictionWarningListFile());
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E09.006", $"ClassData.DeleteWarningListFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the prediction error list file.
        /// </summary>
        public static void DeleteErrorListFile()
        {
            try
            {
                File.Delete(GetPredictionErrorListFile());
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E09.007", $"ClassData.DeleteErrorListFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads data for the tracing process from a specified file. 
        /// </summary>
        /// <param name="file">The shoreline trace data file to load.</param>
        /// <exception cref="Exception">Thrown if the file is undefined, doesn't exist, or can't be read.</exception>
        public static async Task Load(string? file)
        {
            if (string.IsNullOrWhiteSpace(file)) throw new Exception("ClassData.Load: The 'Shoreline Trace' data file is undefined.");
            if (!File.Exists(file)) throw new Exception($"ClassData.Load: Could not find the 'Shoreline Trace' data file:\r\n'{file}'");
            string[] lines;
            try
            {
                lines = await File.ReadAllLinesAsync(file);
            }
            catch (Exception ex) { throw new Exception($"ClassData.Load: {ex.Message}\r\n'{file}'"); }
            if (lines.Length == 0) return;
            // A wrong header is only logged. Unlike CopySession, loading still goes on and applies
            // whatever keys match.
            if (lines[0] != "Shoreline Tracer Data Version 1.0")
            {
                Log.Write(true, "@E09.008", $"ClassData.Load: Expected 'Shoreline Tracer Data Version 1.0'.\r\n'{file}'");
            }
            foreach (string line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // "END" in any case and with surrounding spaces stops reading. Lines after it
                    // are never applied.
                    if (line.Trim().ToUpper() == "END") break;
                    // A line is split at its first '=' only, so a value such as a URL may itself
                    // contain '='. A line with no '=' is skipped.
                    string[] values = line.Split('=', 2);
                    if (values.Length == 2)
                    {
                        string name = values[0].Trim();
                        string value = values[1].Trim();
                        try
                        {
                            // Keys are matched exactly and case-sensitively. Unknown keys are
                            // ignored, so a file may carry extra lines without harm.
                            switch (name)
                            {
                                case "MicroModelZipFile":
                                    ClassModels.MicroModelZipFile = value;
                                    break;
                                case "TileDownloadURL":
                                    TileDownloadURL = value;
                                    break;
                                case "PlotLat":
                                    PlotLat = GetPlotLat(value);
                                    break;
                                case "PlotScale":
                                    PlotScale = GetPlotScale(value);
                                    break;
                                case "AverageTrainingImagesPerSecond":
                                    // The parsed value fills the training window, but the average
                                    // field is only set, to 5, when it is still 0. It is never set
                                    // to the parsed value here.
                                    if (double.TryParse(value, out double v))
                                    {
                                        if (AvgTrainingImagesPerSecond == 0) AvgTrainingImagesPerSecond = 5;
                                        for (int i = 0; i < TrainingImagesPerSecond.Length; i++)
                                        {
                                            TrainingImagesPerSecond[i] = v;
                                        }
                                    }
                                    break;
                                case "PlotLon":
                                    PlotLon = GetPlotLon(value);
                                    break;
                                case "TileScale":
                                    TileScale = GetByte(value, 0, ClassMercatorProjection.MaxScale);
                                    break;
                                case "ScanWidth":
                                    ScanWidth = GetShort(value, MinScanSize, MaxScanSize);
                                    break;
                                case "MacroModelZipFile":
                                    ClassModels.MacroModelZipFile = value;
                                    break;
                                // Any text other than exactly "WSL" selects WL, including a
                                // missing or misspelled value.
                                case "ScanMode":
                                    ScanMode = value == "WSL" ? SCANMODE.WSL : SCANMODE.WL;
                                    break;
                                case "TileDownloadServers":
                                    TileDownloadServers = value;
                                    break;
                                case "ScanHeight":
                                    ScanHeight = GetShort(value, MinScanSize, MaxScanSize);
                                    break;
                                case "MacroModelStepSize":
                                    ClassModels.MacroModelStepSize = GetByte(value, MinStepSize, MaxStepSize);
                                    break;
                                case "TrainerMicroModelStepSize":
                                    TrainerMicroModelStepSize = GetByte(value, MinStepSize, MaxStepSize);
                                    break;
                                case "DownloadTiles":
                                    DownloadTiles = value.ToLower() == "true";
                                    break;
                                case "TrainerMacroModelStepSize":
                                    TrainerMacroModelStepSize = GetByte(value, MinStepSize, MaxStepSize);
                                    break;
                                case "AverageClassificationsPerSecond":
                                    // The parse writes straight into the average field. A stored 0
                                    // is replaced by 5, and the whole 10-slot window is then
                                    // filled with that value, so the next running average starts
                                    // from it.
                                    if (double.TryParse(value, out AvgClassificationsPerSecond))
                                    {
                                        if (AvgClassificationsPerSecond == 0) AvgClassificationsPerSecond = 5;
                                        for (int i = 0; i < ClassificationsPerSecond.Length; i++)
                                        {
                                            ClassificationsPerSecond[i] = AvgClassificationsPerSecond;
                                        }
                                    }
                                    break;
                                case "MacroModelRotationList":
                                    ClassModels.MacroModelRotationList = value;
                                    break;
                                case "ShorelineFile":
                                    ShorelineFile = value;
                                    break;
                                case "ProgressScale":
                                    ProgressScale = GetPlotScale(value);
                                    break;
                                case "MacroModelClassFolder":
                                    ClassModels.SelectedMacroModelClassFolder = value;
                                    break;
                                case "DrawingSequenceFile":
                                    DrawingSequenceFile = value;
                                    break;
                                case "ProgressLon":
                                    ProgressLon = GetPlotLon(value);
                                    break;
                                // Only "Macro" and "Micro" are recognised. Any other text sets
                                // None, which the step-size getters and setters then treat like
                                // Micro.
                                case "TypeModel":
                                    if (value == "Macro")
                                    {
                                        ClassModels.TypeModel = TypeModel.Macro;
                                    }
                                    else if (value == "Micro")
                                    {
                                        ClassModels.TypeModel = TypeModel.Micro;
                                    }
                                    else
                                    {
                                        ClassModels.TypeModel = TypeModel.None;
                                    }
                                    break;
                                case "ProgressLat":
                                    ProgressLat = GetPlotLat(value);
                                    break;
                                case "MicroModelStepSize":
                                    ClassModels.MicroModelStepSize = GetByte(value, MinStepSize, MaxStepSize);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E09.009", $"Key '{name}', line '{line}'\r\n\r\n{ex.Message}.");
                        }
                    }
                }
            }
            // Always verify each model-data file is tied to a valid class folder.
            if (Directory.Exists(ClassModels.SelectedMacroModelClassFolder))
            {
                // The macro zip is kept only if it exists and its path contains the class folder,
                // compared ignoring case. Otherwise it is cleared, and the micro zip is left
                // untouched in that branch.
                if (!File.Exists(ClassModels.MacroModelZipFile) || !ClassModels.MacroModelZipFile.Contains(ClassModels.SelectedMacroModelClassFolder, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The macro model data file is not valid for the class folder, so it is cleared.
                    ClassModels.MacroModelZipFile = "";
                }
                else if (ClassModels.MicroModelZipFile.Contains(ClassModels.SelectedMacroModelClassFolder, StringComparison.InvariantCultureIgnoreCase) && File.Exists(ClassModels.MicroModelZipFile))
                {
                    try
                    {
                        // Macro class data was loaded, so load the Micro model data.
                        ClassModels.TypeModel = TypeModel.Micro;
                        ClassModels.ParseZipFile(ClassModels.MicroModelZipFile);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E09.010", ex.Message);
                    }
                }
                else
                {
                    // A micro zip outside the selected class folder, or one that is missing, is
                    // dropped.
                    ClassModels.MicroModelZipFile = "";
                }
            }
            else
            {
                ClassModels.SelectedMacroModelClassFolder = "";
                ClassModels.MacroModelZipFile = "";
                ClassModels.MicroModelZipFile = "";
            }
            // The settings now count as matching the file, even though the checks above may have
            // cleared values that were in it.
            IsModified = false;
        }

        /// <summary>
        /// Saves the data to a specified file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns>True if the data was modified and written.</returns>
        /// <exception cref="Exception"></exception>
        public static async Task<bool> Save(string? file)
        {
            // Nothing is written unless some setter or loader marked the data as modified. An
            // unchanged session therefore leaves the file's timestamp alone.
            if (IsModified)
            {
                if (string.IsNullOrWhiteSpace(file)) throw new Exception("ClassData.Save: The 'Shoreline Trace' data file is undefined.");
                // This header and the closing "END" must stay identical to what Load and
                // CopySession test for, or the file is rejected or read past its end.
                string data = "Shoreline Tracer Data Version 1.0\r\n";
                // Only "WSL" and "WL" are written, matching the loader, which maps everything
                // except "WSL" to WL.
                string scanMode = ScanMode == SCANMODE.WSL ? "WSL" : "WL";
                data += $"TypeModel = {ClassModels.TypeModel}\r\n";
                data += $"DrawingSequenceFile = {DrawingSequenceFile}\r\n";
                data += $"TileDownloadServers = {TileDownloadServers}\r\n";
                data += $"TileDownloadURL = {TileDownloadURL}\r\n";
                data += $"DownloadTiles = {DownloadTiles}\r\n";
                // The shoreline file is taken from ClassShorelineTrace, not from this class's
                // ShorelineFile, which Load fills.
                data += $"ShorelineFile = {ClassShorelineTrace.ShorelineFile}\r\n";
                data += $"TileScale = {TileScale}\r\n";
                data += $"ScanWidth = {ScanWidth}\r\n";
                data += $"ScanHeight = {ScanHeight}\r\n";
                data += $"ScanMode = {scanMode}\r\n";
                // D2 pads scales to two digits, for example 7 becomes "07". GetPlotScale parses
                // that back to 7.
                data += $"ProgressScale = {ProgressScale:D2}\r\n";
                // F6 keeps six decimals, about 0.1 m of latitude. It is the same precision the
                // longitude clamp 179.999999 uses.
                data += $"ProgressLat = {ProgressLat:F6}\r\n";
                data += $"ProgressLon = {ProgressLon:F6}\r\n";
                data += $"PlotScale = {PlotScale:D2}\r\n";
                data += $"PlotLat = {PlotLat:F6}\r\n";
                data += $"PlotLon = {PlotLon:F6}\r\n";
                data += $"MacroModelClassFolder = {ClassModels.SelectedMacroModelClassFolder}\r\n";
                data += $"MacroModelRotationList = {ClassModels.MacroModelRotationList}\r\n";
                data += $"MacroModelStepSize = {ClassModels.MacroModelStepSize}\r\n";
                data += $"MicroModelStepSize = {ClassModels.MicroModelStepSize}\r\n";
                data += $"MacroModelZipFile = {ClassModels.MacroModelZipFile}\r\n";
                data += $"MicroModelZipFile = {ClassModels.MicroModelZipFile}\r\n";
                data += $"TrainerMacroModelStepSize = {TrainerMacroModelStepSize}\r\n";
                data += $"TrainerMicroModelStepSize = {TrainerMicroModelStepSize}\r\n";
                // Passing 0 only averages the current window and does not push a sample. Saving
                // therefore never alters the running averages.
                data += $"AverageClassificationsPerSecond = {RunningAverageClassificationsPerSecond(0)}\r\n";
                data += $"AverageTrainingImagesPerSecond = {RunningAverageTrainingImagesPerSecond(0)}\r\n";
                data += "END";
                // The parent folder is created first, because WriteAllTextAsync does not create
                // missing folders.
                string? folder = Path.GetDirectoryName(file);
                if (!Directory.Exists(folder))
                {
                    try
                    {
                        _ = Directory.CreateDirectory(folder);
                    }
                    catch (Exception ex)
                    { throw new Exception("ClassData.Save: " + ex.Message); }
                }
                try
                {
                    await File.WriteAllTextAsync(file, data);
                    // The flag is cleared only after a successful write. A failed write keeps the
                    // data marked for the next save.
                    IsModified = false;
                }
                catch (Exception ex) { throw new Exception("ClassData.Save: " + ex.Message); }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the latitude and longitude during tracing display.
        /// </summary>
        public static void SetPlotLatLon(double lat, double lon)
        {
            // The data is marked modified only when a coordinate actually changes.
            if (PlotLat != lat || PlotLon != lon)
            {
                IsModified = true;
                PlotLat = lat;
                PlotLon = lon;
            }
        }
        #region private
        /// <summary>
        /// Unparseable, blank or out-of-range text yields 0, not min. With min 1 and max 32, "40"
        /// and "x" both give 0, so a caller can receive a value below its own lower bound.
        /// </summary>
        private static byte GetByte(string? value, byte min, byte max)
        {
            if (string.IsNullOrWhiteSpace(value)) return 0;
            if (int.TryParse(value.Trim(), out int number) && number >= min && number <= max)
            {
                return (byte)number;
            }
            return 0;
        }
        /// <summary>
        /// Same rule as GetByte: anything unparseable or outside [min, max] gives 0. For example,
        /// ScanWidth "300" against the 1..255 limits loads as 0.
        /// </summary>
        private static short GetShort(string? value, short min, short max)
        {
            if (string.IsNullOrWhiteSpace(value)) return 0;
            if (int.TryParse(value.Trim(), out int number) && number >= min && number <= max)
            {
                return (short)number;
            }
            return 0;
        }
        /// <summary>
        /// Accepts 0..MaxScale; negative, too large or unparseable text gives scale 0.
        /// </summary>
        private static byte GetPlotScale(string? value)
        {
            if (int.TryParse(value, out int scale) && scale > -1 && scale <= ClassMercatorProjection.MaxScale)
            {
                return (byte)scale;
            }
            return 0;
        }
        /// <summary>
        /// Latitudes outside -90..90, or text that does not parse, fall back to 0 (the equator).
        /// </summary>
        private static double GetPlotLat(string? value)
        {
            if (double.TryParse(value, out double lat) && lat <= 90 && lat >= -90)
            {
                return lat;
            }
            return 0;
        }
        /// <summary>
        /// Accepts -180..180 inclusive and returns 0 for anything else. The clamp below only
        /// touches the upper end, so -180 is kept as is.
        /// </summary>
        private static double GetPlotLon(string? value)
        {
            if (double.TryParse(value, out double lon) && lon <= 180 && lon >= -180)
            {
                // A longitude of 180 is moved just inside the range.
                if (lon >= 180) lon = 179.999999;
                return lon;
            }
            return 0;
        }
        #endregion
    }
}
