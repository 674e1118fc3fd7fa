using System.Globalization;
using System.IO;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The multi-shoreline shared return paths of a schedule, kept in a 'Shared Return Path Data'
    /// file (*.rpd): each item is a return path and its closure lines, one for each stop point.
    /// <br/>The file is text: the header line, then per item "ReturnPathItem = name",
    /// "ReturnPathPoint = lat,lon" lines and "ClosureLinePoint = stop point | lat,lon" lines, and
    /// "END".
    /// </summary>
    public static class ClassReturnPaths
    {
        private const string Header = "Shoreline Tracer Return Path Data Version 1.0";
        private static bool createReturnPath = false;

        public static Dictionary<string, ClassReturnPathItem> ReturnPathItems { get; } = new();
        /// <summary> The item being created or selected; null when there is none. </summary>
        public static ClassReturnPathItem? ReturnPathItem { get; private set; }
        /// <summary> The points of the current item's return path, as drawn and hit-tested. </summary>
        public static List<ClassCoordinate> ReturnPath { get; } = new();
        /// <summary>
        /// True while the map clicks add return path points. Setting it true starts a new item,
        /// which becomes the current one.
        /// </summary>
        public static bool CreateReturnPath
        {
            get { return createReturnPath; }
            set
            {
                createReturnPath = value;
                if (value)
                {
                    ReturnPathItem = new ClassReturnPathItem();
                    ReturnPathItems[$"Return path {ReturnPathItems.Count + 1}"] = ReturnPathItem;
                    ReturnPath.Clear();
                }
            }
        }
        public static string SelectedStopPoint { get; set; } = "";
        public static string PriorReturnLinePoint { get; set; } = "";
        public static string LastReturnLinePoint { get; set; } = "";

        /// <summary>
        /// Gets the 'Return Paths' folder of the document folder, creating it if missing; "" if
        /// there is no document folder.
        /// </summary>
        public static string GetFolder()
        {
            string docFolder = ClassGlobal.GetDocumentFolder();
            if (string.IsNullOrWhiteSpace(docFolder) || !Directory.Exists(docFolder)) return "";
            string path = $"{docFolder}\\Return Paths";
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Removes every return path and the selections.
        /// </summary>
        public static void Clear()
        {
            createReturnPath = false;
            ReturnPathItems.Clear();
            ReturnPathItem = null;
            ReturnPath.Clear();
            SelectedStopPoint = "";
            PriorReturnLinePoint = "";
            LastReturnLinePoint = "";
        }

        /// <summary>
        /// Appends a point to the current item's return path and rebuilds ReturnPath from it.
        /// </summary>
        /// <exception cref="Exception">There is no current item.</exception>
        public static void AddReturnPath(double lat, double lon)
        {
            if (ReturnPathItem == null) throw new Exception("ClassReturnPaths.AddReturnPath: There is no return path.");
            ReturnPathItem.ReturnPathPoints.Add(new ClassCoordinate(lat, lon));
            ReturnPath.Clear();
            ReturnPath.AddRange(ReturnPathItem.ReturnPathPoints);
        }

        /// <summary>
        /// Appends a point to the current item's closure line of the stop point.
        /// </summary>
        /// <exception cref="Exception">There is no current item.</exception>
        public static void AddClosureLinePoint(string stopPoint, double lat, double lon)
        {
            if (ReturnPathItem == null) throw new Exception("ClassReturnPaths.AddClosureLinePoint: There is no return path.");
            if (!ReturnPathItem.ClosureLines.ContainsKey(stopPoint)) ReturnPathItem.ClosureLines.Add(stopPoint, new List<ClassCoordinate>());
            ReturnPathItem.ClosureLines[stopPoint].Add(new ClassCoordinate(lat, lon));
        }

        /// <summary>
        /// Reads an rpd-file in place of the return paths; its first item becomes the current one.
        /// </summary>
        /// <exception cref="Exception">The file is missing, unreadable or not valid.</exception>
        public static void Load(string file)
        {
            if (!File.Exists(file)) throw new Exception($"ClassReturnPaths.Load: Could not find the file:\r\n'{file}'");
            string[] lines = File.ReadAllLines(file);
            if (lines.Length == 0 || lines[0].Trim() != Header) throw new Exception($"ClassReturnPaths.Load: Expected '{Header}'.\r\n'{file}'");
            Clear();
            ClassReturnPathItem? item = null;
            foreach (string line in lines.Skip(1))
            {
                if (line.Trim().ToUpper() == "END") break;
                int equals = line.IndexOf('=');
                if (equals < 0) continue;
                string name = line[..equals].Trim();
                string value = line[(equals + 1)..].Trim();
                if (name == "ReturnPathItem")
                {
                    item = new ClassReturnPathItem();
                    ReturnPathItems[value] = item;
                    continue;
                }
                string[] parts = value.Split('|', StringSplitOptions.TrimEntries);
                if (item == null || (name != "ReturnPathPoint" && name != "ClosureLinePoint")) continue;
                if (!ClassGlobal.GetLatLon(parts[^1], out double lat, out double lon) ||
                    (name == "ReturnPathPoint" ? parts.Length != 1 : parts.Length != 2))
                {
                    throw new Exception($"ClassReturnPaths.Load: Invalid line '{line}'.\r\n'{file}'");
                }
                if (name == "ReturnPathPoint")
                {
                    item.ReturnPathPoints.Add(new ClassCoordinate(lat, lon));
                }
                else
                {
                    if (!item.ClosureLines.ContainsKey(parts[0])) item.ClosureLines.Add(parts[0], new List<ClassCoordinate>());
                    item.ClosureLines[parts[0]].Add(new ClassCoordinate(lat, lon));
                }
            }
            ReturnPathItem = ReturnPathItems.Values.FirstOrDefault();
            if (ReturnPathItem != null) ReturnPath.AddRange(ReturnPathItem.ReturnPathPoints);
        }

        /// <summary>
        /// Writes all return paths to an rpd-file.
        /// </summary>
        public static void Save(string file)
        {
            CultureInfo ic = CultureInfo.InvariantCulture;
            List<string> lines = new() { Header };
            foreach (string key in ReturnPathItems.Keys)
            {
                lines.Add($"ReturnPathItem = {key}");
                foreach (ClassCoordinate c in ReturnPathItems[key].ReturnPathPoints)
                {
                    lines.Add($"ReturnPathPoint = {c.lat.ToString("F6", ic)},{c.lon.ToString("F6", ic)}");
                }
                foreach (string stopPoint in ReturnPathItems[key].ClosureLines.Keys)
                {
                    foreach (ClassCoordinate c in ReturnPathItems[key].ClosureLines[stopPoint])
                    {
                        lines.Add($"ClosureLinePoint = {stopPoint} | {c.lat.ToString("F6", ic)},{c.lon.ToString("F6", ic)}");
                    }
                }
            }
            lines.Add("END");
            File.WriteAllText(file, string.Join("\r\n", lines));
        }
    }
}
