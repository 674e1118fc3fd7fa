using System.IO;
using System.Text.RegularExpressions;
using Microsoft.ML;
using Microsoft.ML.Trainers;
using Microsoft.ML.Transforms;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The macro and micro image-classifier models: their folders, zip-files and settings.
    /// <para>
    /// '{Doc}\Model-Classes\{class}\Z{scale}' is the macro-model folder: macro zip-files,
    /// 'Training Images\M|U' and 'Reference Images'. Below it 'W{w}H{h}\WL|WSL' is the micro-model
    /// scan-mode folder: 'Training Images\W|S|L', 'Scanned Images' and the trainer's model folders.
    /// </para>
    /// </summary>
    public static class ClassModels
    {
        /// <summary>
        /// Matches the '\Z{scale}\W{width}H{height}\WL|WSL\' part of a micro-model zip-file path.
        /// </summary>
        private static readonly Regex MicroModelPath = new(@"\\Z(\d+)\\W(\d+)H(\d+)\\(WSL|WL)\\");

        public static TypeModel TypeModel { get; set; } = TypeModel.None;
        public static string SelectedMacroModelClassFolder { get; set; } = "";
        public static string MacroModelZipFile { get; set; } = "";
        public static string MicroModelZipFile { get; set; } = "";
        public static byte MacroModelStepSize { get; set; } = 16;
        public static byte MicroModelStepSize { get; set; } = 16;
        public static string MacroModelRotationList { get; set; } = "-45,-35,-25,-15,-5,5,15,25,35,45";
        public static double MinMacroModelMetricM { get; set; } = 0.6;
        public static double MinMacroModelMetricU { get; set; } = 0.6;
        /// <summary>
        /// The "lat,lon" points a micro-model evaluation has traced.
        /// </summary>
        public static List<string> ModelEvaluationTrack { get; } = new();
        /// <summary>
        /// The evaluation score and scan-line count of each evaluated micro-model zip-file, as the
        /// micro-model finder records them. SaveQualifiedMicroModels writes them out.
        /// </summary>
        public static Dictionary<string, (double Score, int Scanlines)> QualifiedMicroModels { get; } = new();

        /// <summary>
        /// Gets the folder holding every model class, '{Doc}\Model-Classes', or "" without a
        /// document folder.
        /// </summary>
        public static string GetMacroModelClassesFolder()
        {
            string documentFolder = ClassGlobal.GetDocumentFolder();
            if (string.IsNullOrWhiteSpace(documentFolder)) return "";
            return $"{documentFolder}\\Model-Classes";
        }

        /// <summary>
        /// Gets the selected model-class folder, or "" when none is selected or it no longer exists.
        /// </summary>
        public static string GetMacroModelClassFolder()
        {
            return Directory.Exists(SelectedMacroModelClassFolder) ? SelectedMacroModelClassFolder : "";
        }

        /// <summary>
        /// Selects the model class '{Doc}\Model-Classes\{modelClass}' and creates, where missing,
        /// its folder and below it the macro-model folder 'Z{scale}' and the micro-model folders
        /// 'W{w}H{h}\{WL|WSL}' of the current tile scale, scan size and scan mode, and returns that
        /// scan-mode folder. Throws without a document folder or a class name, or when a folder
        /// cannot be created.
        /// </summary>
        public static string CreateModelFolders(string modelClass)
        {
            string classesFolder = GetMacroModelClassesFolder();
            if (classesFolder == "" || string.IsNullOrWhiteSpace(modelClass)) throw new Exception("ClassModels.CreateModelFolders: The document folder or the model-class name is undefined.");
            string folder = SelectedMacroModelClassFolder = $"{classesFolder}\\{modelClass.Trim()}";
            // Each level is created by the path that its folder rule tests.
            foreach (string level in new[] { "", $"\\Z{ClassData.TileScale}", $"\\W{ClassData.ScanWidth}H{ClassData.ScanHeight}", ClassData.ScanMode == SCANMODE.WSL ? "\\WSL" : "\\WL" })
            {
                ClassGlobal.CreateDirectory(folder += level);
            }
            return folder;
        }

        /// <summary>
        /// Gets the macro-model folder, the class' tile-scale folder 'Z{scale}', or "".
        /// </summary>
        public static string GetMacroModelFolder()
        {
            return ClassData.GetTileScaleFolder();
        }

        /// <summary>
        /// Gets the macro-model training image folder, holding the M and U folders, or "".
        /// </summary>
        public static string GetMacroModelTrainingImageFolder()
        {
            string macroModelFolder = GetMacroModelFolder();
            if (macroModelFolder == "") return "";
            return $"{macroModelFolder}\\Training Images";
        }

        /// <summary>
        /// Gets the folder of the images a macro-model classifies, creating it, or "". Throws if it
        /// cannot be created.
        /// </summary>
        public static string GetMacroModelReferenceImageFolder()
        {
            string macroModelFolder = GetMacroModelFolder();
            if (macroModelFolder == "") return "";
            string folder = $"{macroModelFolder}\\Reference Images";
            _ = Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Gets the micro-model training image folder, holding the W, S and L folders, or "" when
        /// the scan-mode folder is undefined. ClassData.GetTrainingImagesFolder creates it.
        /// </summary>
        public static string GetMicroModelTrainingImagesFolder()
        {
            string scanModeFolder = ClassData.GetScanModeFolder();
            if (scanModeFolder == "") return "";
            return $"{scanModeFolder}\\Training Images";
        }

        /// <summary>
        /// Gets the folder of the images a micro-model classifies while tracing, creating it, or ""
        /// when the scan-mode folder is undefined. Throws if it cannot be created. In calibration
        /// the scan-mode folder is the calibration one, which is created when missing.
        /// </summary>
        public static string GetMicroModelScannedImagesFolder()
        {
            string scanModeFolder = ClassMode.Current == MODE.Calibration ? ClassCalibration.GetCalibrationScanModeFolder() : ClassData.GetScanModeFolder();
            if (scanModeFolder == "") return "";
            string folder = $"{scanModeFolder}\\Scanned Images";
            _ = Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Gets the zip-file of the current model type. None counts as micro.
        /// </summary>
        public static string GetModelZipFile()
        {
            return TypeModel == TypeModel.Macro ? MacroModelZipFile : MicroModelZipFile;
        }

        /// <summary>
        /// Stores a model zip-file by its path: below a 'Z#\W#H#\WL|WSL' folder it is the micro
        /// model, elsewhere the macro model. "" clears the zip-file of the current model type.
        /// </summary>
        public static void SetModelZipFile(string zip)
        {
            bool isMicro = string.IsNullOrWhiteSpace(zip) ? TypeModel != TypeModel.Macro : MicroModelPath.IsMatch(zip);
            if (isMicro)
            {
                MicroModelZipFile = zip ?? "";
            }
            else
            {
                MacroModelZipFile = zip ?? "";
            }
            ClassData.IsModified = true;
        }

        /// <summary>
        /// Applies the model class, tile scale, scan size and scan mode that a micro-model
        /// zip-file's path names, e.g. '..\Model-Classes\Bay\Z15\W32H32\WSL\..\x.zip' selects the
        /// class folder '..\Model-Classes\Bay', Z15, W32H32 and WSL. Throws on any other path.
        /// </summary>
        public static void ParseZipFile(string zip)
        {
            Match match = MicroModelPath.Match(zip ?? "");
            if (!match.Success)
            {
                throw new Exception($"ClassModels.ParseZipFile: Expected a '..\\Z#\\W#H#\\WL' or '..\\Z#\\W#H#\\WSL' folder in the model zip-file path:\r\n'{zip}'");
            }
            SelectedMacroModelClassFolder = zip.Substring(0, match.Index);
            ClassData.SetTileScale(byte.Parse(match.Groups[1].Value));
            ClassData.SetScanSize(short.Parse(match.Groups[2].Value), short.Parse(match.Groups[3].Value));
            ClassData.ScanMode = match.Groups[4].Value == "WSL" ? SCANMODE.WSL : SCANMODE.WL;
        }

        /// <summary>
        /// Writes the evaluated micro-models, best score first, as "score scan-lines zip-file"
        /// lines to 'Qualified micro-models.list' in the model-class folder.
        /// </summary>
        public static void SaveQualifiedMicroModels()
        {
            string classFolder = GetMacroModelClassFolder();
            if (classFolder == "") throw new Exception("ClassModels.SaveQualifiedMicroModels: The model-class folder is undefined.");
            File.WriteAllLines($"{classFolder}\\Qualified micro-models.list",
                QualifiedMicroModels.OrderByDescending(model => model.Value.Score)
                                    .Select(model => string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{model.Value.Score:F3} {model.Value.Scanlines} {model.Key}")));
        }

        /// <summary>
        /// Builds the image-classifier training pipeline. Each image is loaded from its ImagePath,
        /// resized to width x height and its pixels scaled to 0..1; a multiclass maximum-entropy
        /// trainer (L-BFGS), iterating the settings' Epochs, learns "LabelAsKey", the label text in
        /// key order, and the predicted key is mapped back to the label text. So a saved model loads
        /// and predicts an ImageItem into a ClassClassifiedImageData. L-BFGS takes no architecture,
        /// learning rate or batch size: those settings only name and list the evaluations.
        /// </summary>
        public static IEstimator<ITransformer> GetTrainingPipeline(MLContext mlContext, ClassTrainingSettingsEvaluationData settings, int width, int height)
        {
            LbfgsMaximumEntropyMulticlassTrainer.Options options = new()
            {
                LabelColumnName = "LabelAsKey",
                FeatureColumnName = "Features",
                MaximumNumberOfIterations = settings.Epochs
            };
            return mlContext.Transforms.Conversion.MapValueToKey("LabelAsKey", "Label", keyOrdinality: ValueToKeyMappingEstimator.KeyOrdinality.ByValue)
                .Append(mlContext.Transforms.LoadImages("ImageObject", "", "ImagePath"))
                .Append(mlContext.Transforms.ResizeImages("ImageObject", width, height, "ImageObject"))
                .Append(mlContext.Transforms.ExtractPixels("Features", "ImageObject", scaleImage: 1f / 255f))
                .Append(mlContext.MulticlassClassification.Trainers.LbfgsMaximumEntropy(options))
                .Append(mlContext.Transforms.Conversion.MapKeyToValue("PredictedLabel", "PredictedLabel"));
        }
    }
}
