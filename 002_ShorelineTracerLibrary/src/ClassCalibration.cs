using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;



namespace Shoreline_Tracer_Library
{
    public static class ClassCalibration
    {
        private static readonly ClassLog Log = new("ClassCalibration");

        /// <summary>
        /// One shared overlay instance; a WPF element can have only one visual parent at a time, so
        /// it cannot be shown in two containers at once.
        /// </summary>
        private static readonly Rectangle rectangle =
            new()
            {
                Stroke = Brushes.Red,
                Opacity = 0.75,
                StrokeThickness = 2,
                Fill = Brushes.Transparent,
            };

        public static ClassShorelineStartPoint StartPoint { get; private set; }

        public static void SetStartPoint(double lat, double lon)
        {
            StartPoint = new ClassShorelineStartPoint(lat, lon);
            // Setting a point ends any pending request to pick one.
            GetStartPoint = false;
        }

        public static void ClearStartPoint()
        {
            GetStartPoint = false;
            StartPoint = null;
        }

        public static string GetCalibrationScannedImagesFolder()
        {
            string calibrationFolder = GetCalibrationFolder();

            if (Directory.Exists(calibrationFolder))
            {
                string scannedImagesFolder = calibrationFolder + "\\Scanned Images";
                // Unlike the deeper getters, a failure here is swallowed and an empty string is
                // returned instead of the path.
                try
                {
                    Directory.CreateDirectory(scannedImagesFolder);

                    return scannedImagesFolder;
                }
                catch
                {
                    // ignored
                }
            }

            return "";
        }

        public static string GetCalibrationTileScaleFolder()
        {
            string calibrationFolder = GetCalibrationFolder();

            if (Directory.Exists(calibrationFolder))
            {
                // TileScale is read at call time, so changing it sends later calls to another Z
                // folder.
                string ZFolder = $"{calibrationFolder}\\Z{TileScale}";

                if (!Directory.Exists(ZFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(ZFolder);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the path is still returned, so callers may get a
                        // folder that does not exist.
                        Log.Write(
                            true,
                            "@E08.001",
                            "ClassCalibration.GetCalibrationFolder: " + ex.Message
                        );
                    }
                }

                return ZFolder;
            }

            return "";
        }

        public static string GetCalibrationScanSizeFolder()
        {
            string calibrationTileScaleFolder = GetCalibrationTileScaleFolder();

            if (Directory.Exists(calibrationTileScaleFolder))
            {
                // For ScanWidth 5 and ScanHeight 3 the name is W5H3.
                string calibrationScanSizeFolder =
                    $"{calibrationTileScaleFolder}\\W{ScanWidth}H{ScanHeight}";

                if (!Directory.Exists(calibrationScanSizeFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(calibrationScanSizeFolder);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(
                            true,
                            "@E08.002",
                            "ClassCalibration.GetCalibrationScanSizeFolder: " + ex.Message
                        );
                    }
                }

                return calibrationScanSizeFolder;
            }

            return "";
        }

        public static string GetCalibrationScanModeFolder()
        {
            string calibrationScanSizeFolder = GetCalibrationScanSizeFolder();

            if (Directory.Exists(calibrationScanSizeFolder))
            {
                // Directory.CreateDirectory does nothing when the folder already exists, so no
                // existence check is needed before it.
                string calibrationScanModeFolder = calibrationScanSizeFolder + "\\WSL";
                try
                {
                    Directory.CreateDirectory(calibrationScanModeFolder);
                }
                catch (Exception ex)
                {
                    Log.Write(
                        true,
                        "@E08.003",
                        "ClassCalibration.GetCalibrationScanModeFolder: " + ex.Message
                    );
                }

                return calibrationScanModeFolder;
            }

            return "";
        }

        public static string GetCalibrationDataFile()
        {
            string calibrationFolder = GetCalibrationFolder();

            if (Directory.Exists(calibrationFolder))
            {
                return calibrationFolder + "\\Calibration.data";
            }

            // Only the missing-folder case is logged; the file itself is not checked, so the
            // returned path may not exist yet.
            Log.Write(
                true,
                "@E08.004",
                "LoadSessionData: Could not find the 'Calibration' folder: '"
                    + calibrationFolder
                    + "'"
            );

            return "";
        }

        public static bool CalibrationFolderExists()
        {
            // GetCalibrationFolder creates the folder as a side effect, so this is true whenever
            // the document folder exists and creation succeeds.
            return Directory.Exists(GetCalibrationFolder());
        }

        public static string GetCalibrationFolder()
        {
            try
            {
                // Exceptions from the document folder lookup and from directory creation land in
                // the catch below, which logs them and yields an empty string.
                string documentFolder = GetDocumentFolder();

                if (Directory.Exists(documentFolder))
                {
                    string calibrationFolder = documentFolder + "\\Calibration";

                    if (!Directory.Exists(calibrationFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(calibrationFolder);
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    return calibrationFolder;
                }
            }
            catch (Exception ex)
            {
                Log.Write(
                    true,
                    "@E08.005",
                    "ClassCalibration.GetCalibrationFolder: " + ex.Message
                );
            }

            return "";
        }
        public static string GetCalibrationFilePath()
        {
            string calibrationFolder = GetCalibrationFolder();

            if(Directory.Exists(calibrationFolder))
            {
                // As with the data file, this path is built without checking that the file exists.
                return $"{calibrationFolder}\\Calibration rectangle.csv";
            }

            return "";
        }



        /// <summary>
        /// Returns a fresh closed outline of 37 points around a square of side 0.00009. It steps
        /// 0.00001 per point along each edge, starting at (0,0) and ending back at (0,0). A new
        /// list is built on every call, so callers may change it.
        /// </summary>
        public static List<Point> GetRectangleShape()
        {
            return new List<Point>()
            {
                new(0, 0),
                new(0, .00001),
                new(0, .00002),
                new(0, .00003),
                new(0, .00004),
                new(0, .00005),
                new(0, .00006),
                new(0, .00007),
                new(0, .00008),
                new(0, .00009),

                new(.00001, .00009),
                new(.00002, .00009),
                new(.00003, .00009),
                new(.00004, .00009),
                new(.00005, .00009),
                new(.00006, .00009),
                new(.00007, .00009),
                new(.00008, .00009),
                new(.00009, .00009),

                new(.00009, .00008),
                new(.00009, .00007),
                new(.00009, .00006),
                new(.00009, .00005),
                new(.00009, .00004),
                new(.00009, .00003),
                new(.00009, .00002),
                new(.00009, .00001),
                new(.00009, 0),

                new(.00008, 0),
                new(.00007, 0),
                new(.00006, 0),
                new(.00005, 0),
                new(.00004, 0),
                new(.00003, 0),
                new(.00002, 0),
                new(.00001, 0),
                new(0, 0),
            };
        }

        /// <summary>
        /// Every call returns the same shared instance, so changes to its stroke, size or placement
        /// show wherever it is used.
        /// </summary>
        public static Rectangle GetRectangle()
        {
            return rectangle;
        }

        public static Brush GetWaterColor()
        {
            // A new brush is built when there is no cached brush or the colour differs from it, so
            // the cached brush is not changed.
            if (WaterColorBrush is not SolidColorBrush cachedWater || WaterColor != cachedWater.Color)
                return new SolidColorBrush(WaterColor);

            return WaterColorBrush;
        }

        public static Brush GetLandColor()
        {
            // As with the water brush, a cached brush is returned only when its colour equals
            // LandColor; otherwise a new brush is built on each call.
            if (LandColorBrush is not SolidColorBrush cachedLand || LandColor != cachedLand.Color)
                return new SolidColorBrush(LandColor);

            return LandColorBrush;
        }

        public static bool IsRotatingImage { get; set; }
        public static bool DrawStartPoint { get; set; }
        public static bool GetStartPoint { get; set; }
        public static bool OpenHelp { get; set; }

        public static bool VerifyScannedImages { get; set; }
        public static bool VerifySavedImage { get; set; }

        public static bool ShowMagnifier { get; set; }
        public static bool ShowScanR { get; set; }

        public static bool Is00Locked { get; set; }

        private static Brush WaterColorBrush { get; set; }
        private static Brush LandColorBrush { get; set; }

        public static Color WaterColor { get; set; }
        public static Color LandColor { get; set; }
        public static double WaterOpacity { get; set; }
        public static double LandOpacity { get; set; }

        public static ushort DrawScanRectangleDelay { get; set; }

        public static byte PlotScale { get; set; }

        /// <summary>
        /// ScanHeight, ScanWidth and TileScale are bytes, so each number in the folder names they
        /// produce lies between 0 and 255.
        /// </summary>
        public static byte ScanHeight { get; set; }
        public static byte ScanWidth { get; set; }

        public static byte TileScale { get; set; }

        public static string GetDocumentFolder()
        {
            try
            {
                // Any exception is rethrown unchanged; GetCalibrationFolder is the caller that
                // catches and logs it.
                return ClassGlobal.GetDocumentFolder();
            }
            catch
            {
                throw;
            }
        }
    }
}
