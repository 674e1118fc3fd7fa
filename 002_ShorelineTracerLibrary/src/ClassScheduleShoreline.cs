using System.IO;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One shoreline of a schedule: its session's csv-file, whether it is the schedule's
    /// stop-point, its path state and its tracing status.
    /// </summary>
    public class ClassScheduleShoreline
    {
        /// <summary>
        /// The file name of the csv-file, i.e. the session name '(lat,lon)', is the shoreline's
        /// key in the schedule.
        /// </summary>
        public ClassScheduleShoreline(string filePath, bool isStopPoint = false)
        {
            FilePath = filePath;
            FileName = Path.GetFileNameWithoutExtension(filePath);
            IsStopPoint = isStopPoint;
        }

        public string FileName { get; set; }
        public string FilePath { get; set; }
        public bool IsStopPoint { get; set; }
        // A new shoreline's path state is undefined and its tracing has not started.
        public SHORELINE_STATE State { get; set; } = SHORELINE_STATE.None;
        public TRACING_STATUS TracingStatus { get; set; } = TRACING_STATUS.Invalid;
    }
}
