using System.IO;
using System.Text;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The shoreline trace of the current session: all paths of its trace csv-file, the last of
    /// which is the one being traced.
    /// <br/>The csv-file has no header and one entry a line (CRLF): "lat,lon" with six decimals,
    /// "lat,lon Hide" for a hidden point, or "END", which ends a path. A closed path repeats its
    /// first point before its END. Lines holding SCALE and blank lines are skipped on loading.
    /// </summary>
    public static class ClassShorelineTrace
    {
        /// <summary>
        /// How points reach the trace. APPEND is the default; OVERWRITE is the manual pen trace;
        /// HIDDEN appends hidden points by clicks; Samples traces sample coordinates; READONLY
        /// refuses points.
        /// </summary>
        public enum MODE { APPEND, OVERWRITE, HIDDEN, NONE, Edit, READONLY, ScanMicroModel, Samples, Disabled };

        /// <summary> Set once the file as loaded is kept as a backup. </summary>
        private static bool IsBackedUp = false;
        /// <summary> The last distances given to GetRunningAverage, at most 10. </summary>
        private static readonly Queue<double> RunningMeters = new();

        public static MODE Mode { get; set; } = MODE.APPEND;
        public static List<ClassShoreline> Shorelines { get; } = new();
        public static string ShorelineFile { get; private set; } = "";
        public static bool IsModified { get; set; } = false;
        /// <summary> The current path's point count at the last periodic save. </summary>
        public static int PriorSaveCount { get; set; } = 0;
        /// <summary> The length of the loaded file, added to while tracing. </summary>
        public static double TotalShorelineKilometers { get; set; } = 0;
        /// <summary> Start points gathered from all session csv-files. </summary>
        public static List<ClassCoordinate> ShorelineStartPointList { get; } = new();

        /// <summary>
        /// The current path, the last in Shorelines. It is never null: an empty trace gets an
        /// empty path, so points can be added to it at once.
        /// </summary>
        public static ClassShoreline Shoreline
        {
            get
            {
                if (Shorelines.Count == 0) Shorelines.Add(new ClassShoreline());
                return Shorelines[^1];
            }
        }

        /// <summary> The coordinate entries of all paths, END lines not counted. </summary>
        public static int TotalPoints => Shorelines.Sum(s => s.Points.Count(p => p.Trim().ToUpper() != "END"));

        /// <summary> The number of closed paths. </summary>
        public static int TotalAreas() => Shorelines.Count(s => s.IsClosed());

        /// <summary> The number of paths with points that are not closed: open or ENDed. </summary>
        public static int TotalLines() => Shorelines.Count(s => s.Points.Count > 0 && !s.IsClosed());

        /// <summary>
        /// Reads a trace csv-file into Shorelines, replacing the trace. END lines are kept at the
        /// end of their path. The owner is the calling window; faults are thrown for it to report.
        /// </summary>
        /// <exception cref="Exception">The file is undefined, missing, unreadable or holds a line
        /// that is not a point, END or SCALE.</exception>
        public static bool Load(object owner, string file)
        {
            if (string.IsNullOrWhiteSpace(file)) throw new Exception("ClassShorelineTrace.Load: The shoreline csv-file is undefined.");
            if (!File.Exists(file)) throw new Exception($"ClassShorelineTrace.Load: Could not find the shoreline csv-file:\r\n'{file}'");
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file);
            }
            catch (Exception ex) { throw new Exception($"ClassShorelineTrace.Load: {ex.Message}\r\n'{file}'"); }

            List<ClassShoreline> shorelines = new();
            ClassShoreline shoreline = new();
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.Contains("SCALE", StringComparison.InvariantCultureIgnoreCase)) continue;
                if (line.ToUpper() == "END")
                {
                    // An END with no points before it ends nothing and is dropped.
                    if (shoreline.Points.Count > 0)
                    {
                        shoreline.Points.Add("END");
                        shorelines.Add(shoreline);
                        shoreline = new();
                    }
                    continue;
                }
                if (!GetLatLon(line, out _, out _))
                {
                    throw new Exception($"ClassShorelineTrace.Load: Invalid (lat,lon) '{line}' in line {i + 1} of the file:\r\n'{file}'");
                }
                shoreline.Points.Add(line);
            }
            // The last path may have no END: it is the trace still in progress.
            if (shoreline.Points.Count > 0) shorelines.Add(shoreline);

            Shorelines.Clear();
            Shorelines.AddRange(shorelines);
            ShorelineFile = file;
            IsBackedUp = false;
            RunningMeters.Clear();
            TotalShorelineKilometers = Shorelines.Sum(s => s.Kilometers);
            PriorSaveCount = Shoreline.Points.Count;
            IsModified = false;
            return true;
        }

        /// <summary>
        /// Writes all paths to ShorelineFile. The first save after a load keeps the file as it was
        /// loaded as a backup beside it, "name yyyy-MM-dd HH-mm-ss.bak"; the backup trimmer deletes
        /// those beyond ClassData.MaximumBackups. The owner is the calling window; faults are
        /// thrown for it to report.
        /// </summary>
        /// <exception cref="Exception">The file is undefined or cannot be written.</exception>
        public static void Save(object owner)
        {
            if (string.IsNullOrWhiteSpace(ShorelineFile)) throw new Exception("ClassShorelineTrace.Save: The shoreline csv-file is undefined.");
            StringBuilder text = new();
            foreach (ClassShoreline shoreline in Shorelines)
            {
                foreach (string point in shoreline.Points)
                {
                    if (!string.IsNullOrWhiteSpace(point)) text.Append(point.Trim()).Append("\r\n");
                }
            }
            try
            {
                string folder = Path.GetDirectoryName(ShorelineFile) ?? "";
                if (folder.Length > 0) Directory.CreateDirectory(folder);
                if (!IsBackedUp && File.Exists(ShorelineFile))
                {
                    File.Copy(ShorelineFile, Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(ShorelineFile)} {DateTime.Now:yyyy-MM-dd HH-mm-ss}.bak"), true);
                }
                IsBackedUp = true;
                File.WriteAllText(ShorelineFile, text.ToString());
            }
            catch (Exception ex) { throw new Exception($"ClassShorelineTrace.Save: {ex.Message}\r\n'{ShorelineFile}'"); }
            IsModified = false;
        }

        /// <summary>
        /// Creates an empty csv-file, and its folder, and makes it the ShorelineFile.
        /// </summary>
        public static void CreateFile(string file)
        {
            string? folder = Path.GetDirectoryName(file);
            if (!string.IsNullOrWhiteSpace(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(file, "");
            ShorelineFile = file;
            IsBackedUp = true;
        }

        public static bool ShorelineFileExists() => File.Exists(ShorelineFile);

        public static void ClearShorelineFilePath() => ShorelineFile = "";

        /// <summary>
        /// Removes all paths and resets the counters. The file is left as it is.
        /// </summary>
        public static void ShorelinesClear()
        {
            Shorelines.Clear();
            RunningMeters.Clear();
            PriorSaveCount = 0;
            TotalShorelineKilometers = 0;
        }

        /// <summary>
        /// Appends "lat,lon", "lat,lon Hide" or "END" to the current path; after an END a new path
        /// is started. A point equal to the one before it, an END on an empty path and any point
        /// in READONLY mode are refused. Returns true when the point was added.
        /// </summary>
        public static bool ShorelineTraceAdd(string point)
        {
            if (Mode == MODE.READONLY || string.IsNullOrWhiteSpace(point)) return false;
            point = point.Trim();
            bool isEnd = point.ToUpper() == "END";
            ClassShoreline shoreline = Shoreline;
            if (shoreline.HasEND())
            {
                if (isEnd) return false;
                shoreline = new ClassShoreline();
                Shorelines.Add(shoreline);
            }
            if (isEnd ? shoreline.Points.Count == 0 : shoreline.Points.Count > 0 && shoreline.Points[^1] == point) return false;
            shoreline.Points.Add(isEnd ? "END" : point);
            shoreline.Kilometers = 0;
            IsModified = true;
            return true;
        }

        /// <summary>
        /// Removes the last entry of the current path, an END included. A path left empty is
        /// removed, unless it is the only one, so the next undo goes on into the path before it.
        /// Returns true when an entry was removed.
        /// </summary>
        public static bool ShorelineTraceUndo()
        {
            ClassShoreline shoreline = Shoreline;
            if (shoreline.Points.Count == 0) return false;
            shoreline.Points.RemoveAt(shoreline.Points.Count - 1);
            shoreline.Kilometers = 0;
            if (shoreline.Points.Count == 0 && Shorelines.Count > 1) Shorelines.Remove(shoreline);
            IsModified = true;
            return true;
        }

        /// <summary>
        /// Adds a path, its entries trimmed. Appended, it becomes the current path, replacing an
        /// empty current path; with insertFirst it goes before all the others.
        /// </summary>
        public static void AddShoreline(ClassShoreline shoreline, bool insertFirst)
        {
            for (int i = 0; i < shoreline.Points.Count; i++) shoreline.Points[i] = shoreline.Points[i].Trim();
            if (insertFirst)
            {
                Shorelines.Insert(0, shoreline);
            }
            else
            {
                if (Shorelines.Count > 0 && Shorelines[^1].Points.Count == 0) Shorelines.RemoveAt(Shorelines.Count - 1);
                Shorelines.Add(shoreline);
            }
            IsModified = true;
        }

        public static void RemoveShoreline(ClassShoreline shoreline)
        {
            if (Shorelines.Remove(shoreline)) IsModified = true;
        }

        /// <summary>
        /// True when the current path has points and is neither closed nor ENDed, so tracing can
        /// go on from its last point.
        /// </summary>
        public static bool CanResume()
        {
            ClassShoreline shoreline = Shoreline;
            return shoreline.Points.Count > 0 && !shoreline.IsClosed() && !shoreline.HasEND();
        }

        /// <summary>
        /// The first point of the current path; the angle is the bearing from it to the second
        /// point, or NaN when there is none. False when the path has no valid first point.
        /// </summary>
        public static bool GetStartPointLatLon(out double lat, out double lon, out double angle)
        {
            angle = double.NaN;
            List<string> points = Shoreline.Points;
            if (points.Count == 0 || !GetLatLon(points[0], out lat, out lon))
            {
                lat = lon = double.NaN;
                return false;
            }
            if (points.Count > 1 && GetLatLon(points[1], out double lat1, out double lon1))
            {
                angle = ClassMercatorProjection.GetBearing(lat, lon, lat1, lon1);
            }
            return true;
        }

        /// <summary>
        /// Adds a step distance and returns the average of the last 10, in metres.
        /// </summary>
        public static double GetRunningAverage(double meters)
        {
            RunningMeters.Enqueue(meters);
            if (RunningMeters.Count > 10) RunningMeters.Dequeue();
            return RunningMeters.Average();
        }

        /// <summary>
        /// Reads a trace entry "lat,lon" or "lat,lon Hide". False for END and anything else.
        /// </summary>
        internal static bool GetLatLon(string point, out double lat, out double lon)
        {
            return ClassGlobal.GetLatLon(point.Replace("HIDE", "", StringComparison.InvariantCultureIgnoreCase), out lat, out lon);
        }
    }
}
