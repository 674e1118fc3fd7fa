using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The open schedule: a group of shoreline sessions traced one after the other. The schedule
    /// xml-file 'Schedules\group\group.xml' holds the group name, the sequence type, the shared
    /// return-path file and the shorelines in their tracing order.
    /// </summary>
    public static class ClassSchedules
    {
        private static readonly ClassLog Log = new("ClassSchedules");
        private static ClassScheduleShoreline? selectedShoreline;
        private static bool islandSequence;

        /// <summary> The schedule's shorelines by file name, in tracing order. </summary>
        public static OrderedDictionary<string, ClassScheduleShoreline> Shorelines { get; } = new();
        public static Dictionary<string, ClassCoordinate> StartPointCoordinates { get; } = new();
        public static Dictionary<string, ClassCoordinate> ReturnPathCoordinates { get; } = new();
        public static List<string> ShorelineStartPointSequence { get; } = new();

        public static bool IsOpen { get; private set; }
        public static bool IsModified { get; set; }
        // The runtime state of a scheduled tracing.
        public static bool IsTracing { get; set; }
        // Hand-shakes between the schedule window and the clicks in the plot.
        public static bool GetShorelineStartPoint { get; set; }
        public static bool GetShorelineStartingAngle { get; set; }
        public static bool GetShorelineTracingAngle { get; set; }
        public static bool AddStopPoint { get; set; }

        /// <summary> Close leaves the file set, so the schedule can be reopened. </summary>
        public static string ScheduleFile { get; private set; } = "";
        public static string GroupName { get; private set; } = "";
        /// <summary> 'Sessions\group': the folder of the schedule's shoreline sessions. </summary>
        public static string SessionGroupFolder { get; private set; } = "";
        public static string ReturnPathDataFile { get; private set; } = "";
        /// <summary> The selected shoreline's file name, which is also its session name. </summary>
        public static string ShorelineName => selectedShoreline?.FileName ?? "";

        /// <summary> False: a linear sequence of shoreline sections; true: a sequence of islands. </summary>
        public static bool IslandSequence
        {
            get => islandSequence;
            set
            {
                if (islandSequence != value)
                {
                    islandSequence = value;
                    IsModified = true;
                }
            }
        }

        public static ClassScheduleShoreline? GetSelectedShoreline() => selectedShoreline;

        public static void SetSelectedShoreline(ClassScheduleShoreline? shoreline) => selectedShoreline = shoreline;

        /// <summary> The selected shoreline's session data-file, or "" with none selected. </summary>
        public static string GetSessionDataFile() => GetSelectedShorelineFile(".data");

        public static string GetShorelineTracerDataFile() => GetSelectedShorelineFile(".stdf");

        public static string GetCsvFile() => GetSelectedShorelineFile(".csv");

        private static string GetSelectedShorelineFile(string extension) =>
            selectedShoreline is null ? "" : Path.ChangeExtension(selectedShoreline.FilePath, extension);

        /// <summary>
        /// Gets the schedules folder, creating it if missing; "" without a document folder.
        /// </summary>
        public static string GetSchedulesFolder()
        {
            string docFolder = ClassGlobal.GetDocumentFolder();
            if (string.IsNullOrWhiteSpace(docFolder) || !Directory.Exists(docFolder)) return "";
            string path = $"{docFolder}\\Schedules";
            ClassGlobal.CreateDirectory(path);
            return path;
        }

        private static string GetSessionGroupFolder(string groupName)
        {
            string sessionsFolder = ClassData.GetSessionsFolder();
            return string.IsNullOrWhiteSpace(sessionsFolder) ? "" : $"{sessionsFolder}\\{groupName}";
        }

        /// <summary>
        /// Sets the group name of a new schedule and creates its sessions folder.
        /// </summary>
        public static bool SetSessionGroupFolder(string groupName)
        {
            try
            {
                string folder = GetSessionGroupFolder(groupName);
                if (string.IsNullOrWhiteSpace(folder)) throw new Exception("The 'Sessions' folder is undefined.");
                ClassGlobal.CreateDirectory(folder);
                GroupName = groupName;
                SessionGroupFolder = folder;
                IsModified = true;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E75.001", $"ClassSchedules.SetSessionGroupFolder: {ex.Message} '{groupName}'");
                return false;
            }
        }

        /// <summary> Sets the 'Shared Return Path Data' rpd-file; "" clears it. </summary>
        public static void SetReturnPathFile(string file)
        {
            if (ReturnPathDataFile == file) return;
            ReturnPathDataFile = file;
            IsModified = true;
        }

        /// <summary>
        /// Appends the shoreline, or replaces the one of the same name in its place. While the
        /// tracing sequence adds its stop-point, the shoreline is that stop-point.
        /// </summary>
        public static void ShorelineAdd(ClassScheduleShoreline shoreline)
        {
            if (AddStopPoint) shoreline.IsStopPoint = true;
            Shorelines[shoreline.FileName] = shoreline;
            IsModified = true;
        }

        public static void ShorelineRemove(string id)
        {
            if (Shorelines.Remove(id, out ClassScheduleShoreline? shoreline) && shoreline == selectedShoreline)
                selectedShoreline = null;
            IsModified = true;
        }

        /// <summary>
        /// Saves the schedule to the file, or with "" to the schedule file. Returns false on error.
        /// </summary>
        public static async Task<bool> Save(string file = "")
        {
            if (string.IsNullOrWhiteSpace(file)) file = ScheduleFile;
            try
            {
                XElement schedule = new("Schedule",
                    new XAttribute("GroupName", GroupName),
                    new XAttribute("IslandSequence", IslandSequence),
                    new XAttribute("ReturnPathDataFile", ReturnPathDataFile),
                    Shorelines.Values.Select(s => new XElement("Shoreline",
                        new XAttribute("FileName", s.FileName),
                        new XAttribute("FilePath", s.FilePath),
                        new XAttribute("IsStopPoint", s.IsStopPoint),
                        new XAttribute("State", s.State),
                        new XAttribute("TracingStatus", s.TracingStatus))));
                await using (FileStream stream = File.Create(file))
                {
                    await schedule.SaveAsync(stream, SaveOptions.None, default);
                }
                ScheduleFile = file;
                IsModified = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E75.002", $"ClassSchedules.Save: {ex.Message} '{file}'");
                return false;
            }
        }

        /// <summary>
        /// Opens the schedule file in place of the open schedule. Returns false, leaving the open
        /// schedule as it was, when the file can't be read.
        /// </summary>
        public static async Task<bool> Open(string file)
        {
            try
            {
                XElement schedule;
                await using (FileStream stream = File.OpenRead(file))
                {
                    schedule = await XElement.LoadAsync(stream, LoadOptions.None, default);
                }
                List<ClassScheduleShoreline> shorelines = schedule.Elements("Shoreline").Select(s =>
                    new ClassScheduleShoreline((string)s.Attribute("FilePath"), (bool)s.Attribute("IsStopPoint"))
                    {
                        FileName = (string)s.Attribute("FileName"),
                        State = Enum.Parse<SHORELINE_STATE>((string)s.Attribute("State")),
                        TracingStatus = Enum.Parse<TRACING_STATUS>((string)s.Attribute("TracingStatus"))
                    }).ToList();
                bool isIslandSequence = (bool)schedule.Attribute("IslandSequence");

                Close();
                foreach (ClassScheduleShoreline shoreline in shorelines) Shorelines[shoreline.FileName] = shoreline;
                GroupName = (string)schedule.Attribute("GroupName");
                SessionGroupFolder = GetSessionGroupFolder(GroupName);
                islandSequence = isIslandSequence;
                ReturnPathDataFile = (string)schedule.Attribute("ReturnPathDataFile");
                ScheduleFile = file;
                IsOpen = true;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E75.003", $"ClassSchedules.Open: {ex.Message} '{file}'");
                return false;
            }
        }

        public static void Close()
        {
            Shorelines.Clear();
            StartPointCoordinates.Clear();
            ReturnPathCoordinates.Clear();
            ShorelineStartPointSequence.Clear();
            selectedShoreline = null;
            GroupName = "";
            SessionGroupFolder = "";
            ReturnPathDataFile = "";
            // The island flag stays, as the schedule window's check box keeps its tick; Open sets it from the file.
            IsOpen = false;
            IsModified = false;
        }

        /// <summary>
        /// Writes the list of the schedule's shoreline files to rename, a line
        /// 'oldFile' | 'newFilePath' each, wherein the new path is
        /// 'sessions-folder\group-name\session\session.csv' and session is the shoreline's
        /// start-point '(lat,lon)', the first point of its csv-file. Shows the shorelines
        /// without a start-point, which the list leaves out.
        /// </summary>
        public static void MakeShorelineRenameList(Window owner, string listPath)
        {
            List<string> lines = new();
            List<string> skipped = new();
            foreach (ClassScheduleShoreline shoreline in Shorelines.Values)
            {
                string[] latLon = File.Exists(shoreline.FilePath)
                    ? (File.ReadLines(shoreline.FilePath).FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? "").Split(',', StringSplitOptions.TrimEntries)
                    : [];
                if (latLon.Length == 2 && ClassGlobal.GetLatLon(latLon[0], latLon[1], out double lat, out double lon))
                {
                    string session = string.Create(System.Globalization.CultureInfo.InvariantCulture, $"({lat:F6},{lon:F6})");
                    string newFilePath = $"{SessionGroupFolder}\\{session}\\{session}.csv";
                    if (newFilePath != shoreline.FilePath) lines.Add($"'{shoreline.FilePath}' | '{newFilePath}'");
                }
                else skipped.Add(shoreline.FileName);
            }
            File.WriteAllLines(listPath, lines);
            if (skipped.Count > 0)
                MB.OK(owner, "The list leaves out the shorelines without a start-point (lat,lon) in their csv-file:\r\n\r\n" + string.Join("\r\n", skipped), "Could not rename every schedule shoreline");
        }
    }
}
