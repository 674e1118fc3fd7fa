// A stand-in for the unserved Microsoft.AppCenter.Crashes crash reporting package: it sends nothing anywhere, keeps a crash in a file under LocalApplicationData and answers the next start from it.
using System.Text.Json;

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The user's answer to the offer to send the last session's crash report.
    /// </summary>
    public enum UserConfirmation { DontSend, Send, AlwaysSend }

    /// <summary>
    /// What is kept of a crash: the exception text, the session's start and the device.
    /// </summary>
    public class ErrorReport
    {
        public string Id { get; init; } = "";
        public DateTimeOffset AppStartTime { get; init; }
        public DateTimeOffset AppErrorTime { get; init; }
        public Device Device { get; init; } = new();
        public string StackTrace { get; init; } = "";
    }

    /// <summary>
    /// The crash reporting service. An unhandled exception is kept in 'Crash report.json'; the
    /// next session takes it from there as the last session's crash.
    /// </summary>
    public static class Crashes
    {
        private static bool isStarted;
        private static ErrorReport? lastSessionCrashReport;
        private static bool isConfirmed;

        private static string CrashReportFile => Path.Combine(AppCenter.Folder, "Crash report.json");

        /// <summary>
        /// Takes the crash kept by the last session, if any, and keeps a crash of this session.
        /// </summary>
        internal static void Start()
        {
            isStarted = true;
            if (File.Exists(CrashReportFile))
            {
                lastSessionCrashReport = JsonSerializer.Deserialize<ErrorReport>(File.ReadAllText(CrashReportFile));
                File.Delete(CrashReportFile);
            }

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                ErrorReport report = new()
                {
                    Id = Guid.NewGuid().ToString(),
                    AppStartTime = AppCenter.AppStartTime,
                    AppErrorTime = DateTimeOffset.Now,
                    Device = Device.Current(),
                    StackTrace = e.ExceptionObject.ToString() ?? "",
                };
                File.WriteAllText(CrashReportFile, JsonSerializer.Serialize(report));
            };
        }

        /// <summary>
        /// Keeps a handled error in 'Errors.log'; nothing is kept before Start.
        /// </summary>
        public static void TrackError(Exception exception)
        {
            if (!isStarted) return;
            File.AppendAllText(Path.Combine(AppCenter.Folder, "Errors.log"), $"{DateTimeOffset.Now:O} {exception}\r\n");
        }

        /// <summary>
        /// True when the last session ended in a crash that Start found kept.
        /// </summary>
        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(lastSessionCrashReport != null);

        /// <summary>
        /// The last session's crash report, or null when it did not crash.
        /// </summary>
        public static Task<ErrorReport?> GetLastSessionCrashReportAsync() => Task.FromResult(lastSessionCrashReport);

        /// <summary>
        /// Only the first answer counts. Send and AlwaysSend keep the last session's report in
        /// 'Crash reports.log' (in place of sending it); DontSend drops it.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            if (lastSessionCrashReport == null || isConfirmed) return;
            isConfirmed = true;
            if (userConfirmation != UserConfirmation.DontSend)
            {
                File.AppendAllText(Path.Combine(AppCenter.Folder, "Crash reports.log"),
                    JsonSerializer.Serialize(lastSessionCrashReport) + "\r\n");
            }
        }
    }
}
