/*
 * Tests the static model helpers of the library. ClassModels.ParseZipFile reads a model zip path
 * into the tile scale, scan size and scan mode, and ClassModels keeps separate micro and macro zip
 * slots, with TypeModel choosing which one is in use. The tests also create and list class folders
 * and train an image classifier end to end. All of this state sits in static members of
 * ClassModels, ClassData and ClassGlobal, so the class shares the "Document folder" collection,
 * which keeps xUnit from running it alongside the other classes that touch that state.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

[Collection("Document folder")]
public class ModelsTests : IDisposable {
    /// <summary>
    /// xUnit creates a new instance for each test, so each Fact gets its own fresh temporary
    /// directory.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory("models").FullName;

    /// <summary>
    /// The recursive delete also removes the model folders, list file and zips the tests wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public void ZipFilePath_SelectsModelClassScaleSizeAndMode_AndTheModelSlot() {
        // Below the class folder "Bay" the path holds Z15 for the tile scale, W32H32 for the scan
        // size, WSL for the scan mode, then a models folder holding the zip.
        string micro = @"C:\Docs\Model-Classes\Bay\Z15\W32H32\WSL\Models 2024-05-01 10.00.00\Image Classifier Model #01 0.912 0.887 0.950.zip";
        // A macro-model zip sits directly under the Z# folder, with no W#H# or scan-mode folder.
        string macro = @"C:\Docs\Model-Classes\Bay\Z15\Image Classifier Model.zip";

        ClassModels.ParseZipFile(micro);
        // The selected class folder is the folder above Z15.
        Assert.Equal(@"C:\Docs\Model-Classes\Bay", ClassModels.SelectedMacroModelClassFolder);
        Assert.Equal((15, 32, 32, SCANMODE.WSL), (ClassData.TileScale, ClassData.ScanWidth, ClassData.ScanHeight, ClassData.ScanMode));
        // A different drive, class and file name parse the same way, so only the folder pattern
        // matters: Z12, W64H48 and WL give 12, 64, 48 and WL.
        ClassModels.ParseZipFile(@"D:\M\Model-Classes\Cape\Z12\W64H48\WL\x.zip");
        Assert.Equal((12, 64, 48, SCANMODE.WL), (ClassData.TileScale, ClassData.ScanWidth, ClassData.ScanHeight, ClassData.ScanMode));
        // Assert.Throws needs the exact type, so the macro path, which has no size or mode
        // folders, makes ParseZipFile throw a plain Exception.
        Assert.Throws<Exception>(() => ClassModels.ParseZipFile(macro));

        // A zip below a scan-mode folder is the micro model; the type picks the one in use.
        ClassModels.SetModelZipFile(micro);
        // Storing the macro zip leaves the micro slot set by the previous call as it was.
        ClassModels.SetModelZipFile(macro);
        Assert.Equal((micro, macro), (ClassModels.MicroModelZipFile, ClassModels.MacroModelZipFile));
        ClassModels.TypeModel = TypeModel.Macro;
        Assert.Equal(macro, ClassModels.GetModelZipFile());
        // With Macro selected, an empty path clears only the macro slot.
        ClassModels.SetModelZipFile("");
        Assert.Equal(("", micro), (ClassModels.MacroModelZipFile, ClassModels.MicroModelZipFile));
    }

    [Fact]
    public void ClassFolder_CountsWhileItExists_AndListsTheQualifiedMicroModelsBestFirst() {
        // The path is only combined here; the folder does not exist until the CreateDirectory call
        // further down.
        string classFolder = Path.Combine(root, "Bay");
        ClassModels.SelectedMacroModelClassFolder = classFolder;
        // While the selected folder is missing, the getter returns "" rather than the selected
        // path.
        Assert.Equal("", ClassModels.GetMacroModelClassFolder());
        // With no class folder there is nowhere to write the list, and the save throws.
        Assert.Throws<Exception>(ClassModels.SaveQualifiedMicroModels);

        Directory.CreateDirectory(classFolder);
        Assert.Equal(classFolder, ClassModels.GetMacroModelClassFolder());
        ClassModels.QualifiedMicroModels["a.zip"] = (0.7, 3);
        ClassModels.QualifiedMicroModels["b.zip"] = (0.9, 5);
        ClassModels.SaveQualifiedMicroModels();
        // Lines are ordered by the first value, highest first, written with three decimals, then
        // the second value, then the zip name: (0.9, 5) for b.zip gives "0.900 5 b.zip".
        Assert.Equal(new[] { "0.900 5 b.zip", "0.700 3 a.zip" }, File.ReadAllLines($"{classFolder}\\Qualified micro-models.list"));
    }

    [Fact]
    public void ModelFolders_AreCreatedWhereTheTrainerFindsThem_ForAScanSizeWithinItsLimits() {
        // Model folders are created under this root, in its Model-Classes folder.
        ClassGlobal.SetDocumentFolder(root);
        ClassData.SetTileScale(15);
        Assert.True(ClassData.SetScanSize(32, 24));
        // A width of 256 is refused and SetScanSize returns false, so the 32 x 24 size set just
        // before stays in effect.
        Assert.False(ClassData.SetScanSize(256, 24));
        ClassData.ScanMode = SCANMODE.WSL;
        string classFolder = $"{root}\\Model-Classes\\Bay", scanMode = $"{classFolder}\\Z15\\W32H24\\WSL";
        // The leading space in " Bay" is dropped from the folder name, and the call returns the
        // deepest folder it made, the scan-mode one.
        Assert.Equal(scanMode, ClassModels.CreateModelFolders(" Bay"));

        // The folders the trainer's rules test: the class (menuTrainer), 'Z#' (the macro-model), 'W#H#' and its scan mode (a micro-model).
        Assert.Equal(classFolder, ClassModels.GetMacroModelClassFolder());
        Assert.All(new[] { $"{classFolder}\\Z15", $"{classFolder}\\Z15\\W32H24", scanMode }, folder => Assert.True(Directory.Exists(folder)));
        // An empty class name throws instead of creating folders.
        Assert.Throws<Exception>(() => ClassModels.CreateModelFolders(""));
        // Resets the static document folder so no later test writes below a root that Dispose is
        // about to delete.
        ClassGlobal.SetDocumentFolder("");
    }

    [Fact]
    public void Training_SavesAModelThatLoadsAndPredictsImageItemsByClassFolder() {
        // Each label gets a distinct base colour in B, G, R order, matching the Bgra32 pixels
        // written by SavePng.
        var colors = new Dictionary<string, byte[]> { ["W"] = new byte[] { 200, 60, 20 }, ["S"] = new byte[] { 120, 200, 230 }, ["L"] = new byte[] { 30, 140, 60 } };
        string training = Path.Combine(root, "Training Images");
        foreach (var (label, bgr) in colors) {
            Directory.CreateDirectory(Path.Combine(training, label));
            // Four noisy training images per label go in a folder named after the label.
            for (int i = 0; i < 4; i++) SavePng(Path.Combine(training, label, $"Image A000 ({i},0).png"), bgr, i);
            // One more image per label, seeded with 9, is kept outside the training folder as the
            // image to predict.
            SavePng(Path.Combine(root, $"{label}.png"), bgr, 9);
        }

        // Seeding the context with 1 makes the training repeatable from run to run.
        var ml = new MLContext(1);
        var rows = ClassFileUtils.LoadImagesFromDirectory(training, true).Select(x => new ClassTrainingImageData(x.imagePath, x.label)).ToList();
        // The labels come from the folder names W, S and L.
        Assert.Equal(new[] { "L", "S", "W" }, rows.Select(r => r.Label).Distinct().Order());
        IDataView data = ml.Data.LoadFromEnumerable(rows);
        // The pipeline is built for the 8 x 8 images SavePng writes.
        ITransformer model = ClassModels.GetTrainingPipeline(ml, new ClassTrainingSettingsEvaluationData { Epochs = 50 }, 8, 8).Fit(data);
        string zip = Path.Combine(root, "Image Classifier Model #01.zip");
        ml.Model.Save(model, data.Schema, zip);

        // As the classifier window does: a new context, Model.Load and a prediction engine.
        var ml2 = new MLContext();
        // Loading into a new context and predicting from ImageItem checks that the saved zip works
        // on its own, away from the context that trained it.
        var engine = ml2.Model.CreatePredictionEngine<ImageItem, ClassClassifiedImageData>(ml2.Model.Load(zip, out _));
        foreach (string label in colors.Keys) {
            string png = Path.Combine(root, $"{label}.png");
            ClassClassifiedImageData result = engine.Predict(new ImageItem(File.ReadAllBytes(png), "", png));
            Assert.Equal(label, result.PredictedLabel);
            // Score holds one value per class, three here.
            Assert.Equal(3, result.Score.Length);
        }
    }

    /// <summary>
    /// Writes an 8 x 8 opaque PNG whose every channel is the base colour plus noise from -15 to 15,
    /// drawn from a generator seeded by seed.
    /// </summary>
    private static void SavePng(string path, byte[] bgr, int seed) {
        var random = new Random(seed);
        // Four bytes per pixel, B, G, R, A, gives 8 * 8 * 4 = 256 bytes.
        byte[] pixels = new byte[8 * 8 * 4];
        for (int i = 0; i < pixels.Length; i += 4) {
            // The cast cannot wrap: the lowest base, 20, gives 5 to 35, and the highest, 230,
            // gives 215 to 245.
            for (int c = 0; c < 3; c++) pixels[i + c] = (byte)(bgr[c] + random.Next(-15, 16));
            pixels[i + 3] = 255;
        }
        using MLImage image = MLImage.CreateFromPixels(8, 8, MLPixelFormat.Bgra32, pixels);
        image.Save(path);
    }
}
