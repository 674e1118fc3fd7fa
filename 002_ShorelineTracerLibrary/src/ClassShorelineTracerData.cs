using System.Globalization;
using System.IO;
using System.Windows.Media;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The tracing data of the current session, kept in its 'Shoreline Tracer Data File' (*.stdf)
    /// beside the trace csv-file: start and stop points, proximities, start and resume angles,
    /// colours and sizes, the scan-line profile file, auto-close and the training settings.
    /// <br/>The file is text: the header line, "Key = value" lines and "END".
    /// </summary>
    public static class ClassShorelineTracerData
    {
        private const string Header = "Shoreline Tracer Data File Version 1.0";

        // Colours are kept as ARGB numbers, so nothing of WPF is loaded before a colour is used.
        private static uint pointColor = 0xFFFF0000;
        private static uint lineColor = 0xFFA52A2A;
        private static uint areaColor = 0xFFF4A460;

        public static ClassShorelineStartPoint? StartPoint { get; private set; }
        public static ClassShorelineStopPoint? StopPoint { get; private set; }
        /// <summary> The start point's proximity radius, in pixels. </summary>
        public static byte StartProximity { get; private set; } = 32;
        /// <summary> The distance in pixels within which a trace has reached its stop point. </summary>
        public static byte StopProximity { get; set; } = 32;
        /// <summary> The direction to resume tracing in, in degrees; NaN when not set. </summary>
        public static double ResumeTracingAngle { get; set; } = double.NaN;
        public static bool IsModified { get; set; } = false;
        public static bool AutoCloseTrace { get; set; } = false;
        public static string ScanlineProfileFile { get; set; } = "";

        public static bool ShouldDrawStartPoint { get; set; } = true;
        public static bool ShouldDrawStopPoint { get; set; } = true;
        public static bool ShouldDrawShorelinePoints { get; set; } = true;
        public static bool ShouldDrawShorelineLines { get; set; } = true;
        public static bool ShouldDrawShorelineAreas { get; set; } = true;
        public static byte PointSize { get; set; } = 3;
        public static byte LineWidth { get; set; } = 2;
        public static double AreaOpacity { get; set; } = 0.5;

        public static string Architecture { get; set; } = "ResnetV2101";
        public static float LearningRate { get; set; } = 0.01f;
        public static int BatchSize { get; set; } = 10;
        public static int Epochs { get; set; } = 200;
        public static double MinMetricL { get; set; } = 0.51;
        public static double MinMetricS { get; set; } = 0.51;
        public static double MinMetricW { get; set; } = 0.51;

        /// <summary> The coastline colour. </summary>
        public static Color CSTLN => Colors.Brown;
        /// <summary> The land area colour. </summary>
        public static Color LANDA => Colors.SandyBrown;

        public static Color PointColor { get => ToColor(pointColor); set => pointColor = ToArgb(value); }
        public static Color LineColor { get => ToColor(lineColor); set => lineColor = ToArgb(value); }
        public static Color AreaColor { get => ToColor(areaColor); set => areaColor = ToArgb(value); }

        /// <summary>
        /// The session's data file, beside its ClassData file: "'session'.stdf". In Samples mode it
        /// is "Shoreline tracer data file.stdf" in the samples folder. "" without a session.
        /// </summary>
        public static string GetShorelineTracerDataFile()
        {
            if (ClassMode.Current == MODE.Samples)
            {
                return string.IsNullOrWhiteSpace(ClassSession.SessionFolder) ? "" : Path.Combine(ClassSession.SessionFolder, "Shoreline tracer data file.stdf");
            }
            string dataFile = ClassSession.GetSessionDataFile();
            return string.IsNullOrWhiteSpace(dataFile) ? "" : Path.ChangeExtension(dataFile, ".stdf");
        }

        /// <summary>
        /// A new start point, with no angle and not a stop point.
        /// </summary>
        public static void SetStartPoint(double lat, double lon)
        {
            StartPoint = new ClassShorelineStartPoint(lat, lon);
            IsModified = true;
        }

        /// <summary>
        /// Sets the start point to the first point of the current trace path, with the
        /// direction of its first step.
        /// </summary>
        /// <exception cref="Exception">The trace has no valid first point.</exception>
        public static void SetStartPoint()
        {
            if (!ClassShorelineTrace.GetStartPointLatLon(out double lat, out double lon, out double angle))
            {
                throw new Exception("ClassShorelineTracerData.SetStartPoint: Could not find a valid first point in the shoreline trace.");
            }
            StartPoint = new ClassShorelineStartPoint(lat, lon) { Angle = angle };
            IsModified = true;
        }

        public static void SetStartAngle(double angle)
        {
            if (StartPoint != null)
            {
                StartPoint.Angle = angle;
                IsModified = true;
            }
        }

        public static void SetStartPointProximity(byte proximity)
        {
            StartProximity = proximity;
            IsModified = true;
        }

        /// <summary>
        /// Removes the start point; with isModified the data is marked as changed.
        /// </summary>
        public static void RemoveStartPoint(bool isModified)
        {
            StartPoint = null;
            if (isModified) IsModified = true;
        }

        public static void SetStopPoint(double lat, double lon)
        {
            StopPoint = new ClassShorelineStopPoint(lat, lon);
            IsModified = true;
        }

        /// <summary>
        /// Clears the stop point.
        /// </summary>
        public static void SetStopPoint()
        {
            StopPoint = null;
            IsModified = true;
        }

        /// <summary>
        /// Clears what belongs to one session, for when no session is defined. Colours, sizes
        /// and drawing options stay.
        /// </summary>
        public static void ClearUndefinedSessionData()
        {
            StartPoint = null;
            StopPoint = null;
            ResumeTracingAngle = double.NaN;
            ScanlineProfileFile = "";
            AutoCloseTrace = false;
            IsModified = false;
        }

        /// <summary>
        /// Reads a data file. The session's points, angles, profile file and auto-close are
        /// replaced; any other key the file lacks keeps its value. Unknown keys are ignored.
        /// </summary>
        /// <exception cref="Exception">The file is undefined, missing, unreadable, has another
        /// header, or a value does not parse.</exception>
        public static void Load(string file)
        {
            if (string.IsNullOrWhiteSpace(file)) throw new Exception("ClassShorelineTracerData.Load: The 'Shoreline Tracer Data File' is undefined.");
            if (!File.Exists(file)) throw new Exception($"ClassShorelineTracerData.Load: Could not find the file:\r\n'{file}'");
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file);
            }
            catch (Exception ex) { throw new Exception($"ClassShorelineTracerData.Load: {ex.Message}\r\n'{file}'"); }
            if (lines.Length == 0 || lines[0].Trim() != Header) throw new Exception($"ClassShorelineTracerData.Load: Expected '{Header}'.\r\n'{file}'");

            ClearUndefinedSessionData();
            double startAngle = double.NaN;
            bool isStopPoint = false;
            foreach (string line in lines.Skip(1))
            {
                if (line.Trim().ToUpper() == "END") break;
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                string name = line[..equals].Trim();
                string value = line[(equals + 1)..].Trim();
                try
                {
                    switch (name)
                    {
                        case "StartPoint":
                            StartPoint = ClassShorelineTrace.GetLatLon(value, out double lat, out double lon) ? new ClassShorelineStartPoint(lat, lon) : throw new FormatException();
                            break;
                        case "StartAngle": startAngle = GetDouble(value); break;
                        case "StartIsStopPoint": isStopPoint = bool.Parse(value); break;
                        case "StopPoint":
                            StopPoint = ClassShorelineTrace.GetLatLon(value, out double stopLat, out double stopLon) ? new ClassShorelineStopPoint(stopLat, stopLon) : throw new FormatException();
                            break;
                        case "StartProximity": StartProximity = byte.Parse(value, CultureInfo.InvariantCulture); break;
                        case "StopProximity": StopProximity = byte.Parse(value, CultureInfo.InvariantCulture); break;
                        case "ResumeTracingAngle": ResumeTracingAngle = GetDouble(value); break;
                        case "AutoCloseTrace": AutoCloseTrace = bool.Parse(value); break;
                        case "ScanlineProfileFile": ScanlineProfileFile = value; break;
                        case "ShouldDrawStartPoint": ShouldDrawStartPoint = bool.Parse(value); break;
                        case "ShouldDrawStopPoint": ShouldDrawStopPoint = bool.Parse(value); break;
                        case "ShouldDrawShorelinePoints": ShouldDrawShorelinePoints = bool.Parse(value); break;
                        case "ShouldDrawShorelineLines": ShouldDrawShorelineLines = bool.Parse(value); break;
                        case "ShouldDrawShorelineAreas": ShouldDrawShorelineAreas = bool.Parse(value); break;
                        case "PointSize": PointSize = byte.Parse(value, CultureInfo.InvariantCulture); break;
                        case "LineWidth": LineWidth = byte.Parse(value, CultureInfo.InvariantCulture); break;
                        case "AreaOpacity": AreaOpacity = GetDouble(value); break;
                        case "PointColor": pointColor = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber); break;
                        case "LineColor": lineColor = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber); break;
                        case "AreaColor": areaColor = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber); break;
                        case "Architecture": Architecture = value; break;
                        case "LearningRate": LearningRate = (float)GetDouble(value); break;
                        case "BatchSize": BatchSize = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "Epochs": Epochs = int.Parse(value, CultureInfo.InvariantCulture); break;
                    }
                }
                catch (Exception)
                {
                    throw new Exception($"ClassShorelineTracerData.Load: Invalid value in line '{line}'.\r\n'{file}'");
                }
            }
            if (StartPoint != null)
            {
                StartPoint.Angle = startAngle;
                StartPoint.IsStopPoint = isStopPoint;
            }
            IsModified = false;
        }

        /// <summary>
        /// Writes the data when it is modified, to the given file or, when it is "", to the
        /// session's file. Returns true when the file was written.
        /// </summary>
        /// <exception cref="Exception">No file is defined or it cannot be written.</exception>
        public static bool Save(string file = "")
        {
            if (!IsModified) return false;
            if (string.IsNullOrWhiteSpace(file)) file = GetShorelineTracerDataFile();
            if (string.IsNullOrWhiteSpace(file)) throw new Exception("ClassShorelineTracerData.Save: The 'Shoreline Tracer Data File' is undefined.");

            CultureInfo ic = CultureInfo.InvariantCulture;
            List<string> lines = new() { Header };
            if (StartPoint != null)
            {
                lines.Add($"StartPoint = {StartPoint.Lat.ToString("F6", ic)},{StartPoint.Lon.ToString("F6", ic)}");
                lines.Add($"StartAngle = {StartPoint.Angle.ToString("R", ic)}");
                lines.Add($"StartIsStopPoint = {StartPoint.IsStopPoint}");
            }
            if (StopPoint != null)
            {
                lines.Add($"StopPoint = {StopPoint.Lat.ToString("F6", ic)},{StopPoint.Lon.ToString("F6", ic)}");
            }
            lines.Add($"StartProximity = {StartProximity}");
            lines.Add($"StopProximity = {StopProximity}");
            lines.Add($"ResumeTracingAngle = {ResumeTracingAngle.ToString("R", ic)}");
            lines.Add($"AutoCloseTrace = {AutoCloseTrace}");
            lines.Add($"ScanlineProfileFile = {ScanlineProfileFile}");
            lines.Add($"ShouldDrawStartPoint = {ShouldDrawStartPoint}");
            lines.Add($"ShouldDrawStopPoint = {ShouldDrawStopPoint}");
            lines.Add($"ShouldDrawShorelinePoints = {ShouldDrawShorelinePoints}");
            lines.Add($"ShouldDrawShorelineLines = {ShouldDrawShorelineLines}");
            lines.Add($"ShouldDrawShorelineAreas = {ShouldDrawShorelineAreas}");
            lines.Add($"PointSize = {PointSize}");
            lines.Add($"LineWidth = {LineWidth}");
            lines.Add($"AreaOpacity = {AreaOpacity.ToString("R", ic)}");
            lines.Add($"PointColor = #{pointColor:X8}");
            lines.Add($"LineColor = #{lineColor:X8}");
            lines.Add($"AreaColor = #{areaColor:X8}");
            lines.Add($"Architecture = {Architecture}");
            lines.Add($"LearningRate = {LearningRate.ToString("R", ic)}");
            lines.Add($"BatchSize = {BatchSize}");
            lines.Add($"Epochs = {Epochs}");
            lines.Add("END");
            try
            {
                string? folder = Path.GetDirectoryName(file);
                if (!string.IsNullOrWhiteSpace(folder)) Directory.CreateDirectory(folder);
                File.WriteAllText(file, string.Join("\r\n", lines));
            }
            catch (Exception ex) { throw new Exception($"ClassShorelineTracerData.Save: {ex.Message}\r\n'{file}'"); }
            IsModified = false;
            return true;
        }

        private static double GetDouble(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static Color ToColor(uint argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);

        private static uint ToArgb(Color color) => (uint)color.A << 24 | (uint)color.R << 16 | (uint)color.G << 8 | color.B;
    }
}
