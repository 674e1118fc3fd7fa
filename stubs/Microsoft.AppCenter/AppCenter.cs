// A stand-in for the unserved Microsoft.AppCenter crash and usage reporting package: it sends nothing anywhere and keeps what it is given in a small folder under LocalApplicationData.
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Starts the reporting services of this application once per process.
    /// </summary>
    public static class AppCenter
    {
        /// <summary>
        /// True once Start has run; a second Start is ignored.
        /// </summary>
        public static bool Configured { get; private set; }

        /// <summary>
        /// The start time of this session, handed to a crash report of this session.
        /// </summary>
        internal static DateTimeOffset AppStartTime { get; private set; }

        /// <summary>
        /// The folder that holds what the services were given: %LOCALAPPDATA%\Microsoft.AppCenter\{application}.
        /// </summary>
        internal static string Folder { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Microsoft.AppCenter", Assembly.GetEntryAssembly()?.GetName().Name ?? "Application");

        /// <summary>
        /// Starts the given services (typeof(Analytics), typeof(Crashes)). The app secret is not
        /// used, since nothing is sent.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            if (Configured) return;
            Configured = true;
            AppStartTime = DateTimeOffset.Now;
            Directory.CreateDirectory(Folder);

            foreach (Type service in services)
            {
                if (service == typeof(Analytics.Analytics)) Analytics.Analytics.Start();
                else if (service == typeof(Crashes.Crashes)) Crashes.Crashes.Start();
            }
        }
    }

    /// <summary>
    /// The device and application a crash report was made on.
    /// </summary>
    public class Device
    {
        public string AppNamespace { get; init; } = "";
        public string AppVersion { get; init; } = "";
        public string OemName { get; init; } = "";
        public string Model { get; init; } = "";
        public string ScreenSize { get; init; } = "";
        public string OsName { get; init; } = "";
        public string OsBuild { get; init; } = "";
        public string Locale { get; init; } = "";

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>
        /// Describes this device and application now.
        /// </summary>
        internal static Device Current()
        {
            AssemblyName? application = Assembly.GetEntryAssembly()?.GetName();
            string oemName = "", model = "", screenSize = "";
            if (OperatingSystem.IsWindows())
            {
                // The BIOS key holds the maker and model; SM_CXSCREEN (0) and SM_CYSCREEN (1)
                // give the primary screen size.
                using Microsoft.Win32.RegistryKey? bios = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
                oemName = bios?.GetValue("SystemManufacturer") as string ?? "";
                model = bios?.GetValue("SystemProductName") as string ?? "";
                screenSize = $"{GetSystemMetrics(0)}x{GetSystemMetrics(1)}";
            }
            return new Device
            {
                AppNamespace = application?.Name ?? "",
                AppVersion = application?.Version?.ToString() ?? "",
                OemName = oemName,
                Model = model,
                ScreenSize = screenSize,
                OsName = RuntimeInformation.OSDescription,
                OsBuild = Environment.OSVersion.Version.ToString(),
                Locale = CultureInfo.InstalledUICulture.Name,
            };
        }
    }
}
