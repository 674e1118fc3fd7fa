// A stand-in for the unserved Microsoft.AppCenter.Analytics usage reporting package: it sends nothing anywhere and keeps each session start in Usage.log under LocalApplicationData.
namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// The usage reporting service, named in AppCenter.Start.
    /// </summary>
    public static class Analytics
    {
        /// <summary>
        /// Keeps the start of this session, the one usage record the application gives.
        /// </summary>
        internal static void Start()
        {
            Device device = Device.Current();
            File.AppendAllText(Path.Combine(AppCenter.Folder, "Usage.log"),
                $"{AppCenter.AppStartTime:O} session started: {device.AppNamespace} {device.AppVersion}, {device.OsName}\r\n");
        }
    }
}
