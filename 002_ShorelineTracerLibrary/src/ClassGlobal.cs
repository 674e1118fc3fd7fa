using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Shoreline_Tracer_Library
{
    /// <summary> Program-wide values and helpers. </summary>
    public static class ClassGlobal
    {
        private static string documentFolder = "";

        /// <summary> The timeout in milliseconds of a wait for the user, for example a click on the plot. </summary>
        public const int WaitOneMinute = 60000;

        public static ClassLog Log { get; } = new("ClassGlobal");

        /// <summary> The start points of all session shorelines, drawn when DrawAllStartPoints is set. </summary>
        public static List<ClassCoordinate> StartPointList { get; } = new();

        public static bool DrawAllStartPoints { get; set; } = false;

        /// <summary> Window-corner calibration offsets in pixels, added where a window is placed over another. </summary>
        public static int LeftOffset { get; set; } = 0;
        public static int TopOffset { get; set; } = 0;

        /// <summary> Cleared while the web view window is moved or resized, so its core is not started then. </summary>
        public static bool CanInitializeWebViewCore { get; set; } = true;

        /// <summary> The program's own folder outside the document folder, for what is needed before the document folder is known. </summary>
        public static string GetAppDataFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Shoreline Tracer");
        }

        /// <summary> The document folder, root of Calibration, Samples, Sessions, Logs and the caches; "" until set. </summary>
        public static string GetDocumentFolder()
        {
            return documentFolder;
        }

        public static void SetDocumentFolder(string folder)
        {
            documentFolder = folder ?? "";
        }

        /// <summary> Creates a folder and its parents; throws on failure. </summary>
        public static void CreateDirectory(string path)
        {
            _ = Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Waits 'loop' milliseconds without blocking the UI thread; 0 yields once so the
        /// dispatcher can render and take input. 'filename' is the call site's '@D' id.
        /// </summary>
        public static async Task Delay(string filename, int loop = 0)
        {
            if (loop > 0) await Task.Delay(loop);
            else if (SynchronizationContext.Current is DispatcherSynchronizationContext) await Dispatcher.Yield(DispatcherPriority.Background);
            else await Task.Yield();
        }

        /// <summary> Yields to the UI thread 'loop' times, so a status text just set is drawn. </summary>
        public static async Task DelayFor(string filename, int loop)
        {
            for (int i = 0; i < loop; i++) await Delay(filename, 0);
        }

        /// <summary>
        /// Reads a coordinate from "lat,lon", "(lat,lon)" or a text that ends in "(lat,lon)",
        /// such as a session or an image file name. False if it is malformed or out of range.
        /// </summary>
        public static bool GetLatLon(string text, out double lat, out double lon)
        {
            lat = lon = double.NaN;
            if (string.IsNullOrWhiteSpace(text)) return false;
            int open = text.LastIndexOf('(');
            int close = open < 0 ? -1 : text.IndexOf(')', open);
            if (open >= 0 && close < 0) return false;
            string[] latLon = (open >= 0 ? text.Substring(open + 1, close - open - 1) : text).Split(',');
            return latLon.Length == 2 && GetLatLon(latLon[0], latLon[1], out lat, out lon);
        }

        /// <summary> Reads a latitude and a longitude given apart, as in the fields of a csv line. </summary>
        public static bool GetLatLon(string latText, string lonText, out double lat, out double lon)
        {
            lon = double.NaN;
            if (!double.TryParse(latText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)) return false;
            if (!double.TryParse(lonText?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon)) return false;
            return lat >= -90 && lat <= 90 && lon >= -180 && lon <= 180;
        }

        /// <summary> Reads the angle and coordinate 'A### (lat,lon)' of an image file name such as "012 0.953 A045 (12.500000,-3.250000)". </summary>
        public static bool GetALatLon(string text, out int angle, out double lat, out double lon)
        {
            angle = 0;
            lat = lon = double.NaN;
            Match match = Regex.Match(text ?? "", @"A(-?\d+)\s*(\([^()]*\))", RegexOptions.RightToLeft);
            return match.Success && int.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out angle) && GetLatLon(match.Groups[2].Value, out lat, out lon);
        }

        /// <summary>
        /// Moves a window position so a window of the given size lies on the present screens, for
        /// example after the monitor it was last placed on was removed. NaN (no saved position) is kept.
        /// </summary>
        public static (double Top, double Left) MoveInToDisplay(double top, double left, double width, double height)
        {
            if (double.IsNaN(top) || double.IsNaN(left)) return (top, left);
            if (double.IsNaN(width)) width = 0;
            if (double.IsNaN(height)) height = 0;
            double screenLeft = SystemParameters.VirtualScreenLeft;
            double screenTop = SystemParameters.VirtualScreenTop;
            left = Math.Max(screenLeft, Math.Min(left, screenLeft + SystemParameters.VirtualScreenWidth - width));
            top = Math.Max(screenTop, Math.Min(top, screenTop + SystemParameters.VirtualScreenHeight - height));
            return (top, left);
        }

        /// <summary> Opens a folder in the file explorer, with a file in it selected if one is given; throws if the folder is missing. </summary>
        public static async Task OpenFileExplorer(string folder, string select = "")
        {
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException($"Could not find the folder:\r\n'{folder}'");
            string arguments = string.IsNullOrWhiteSpace(select) ? $"\"{folder}\"" : $"/select,\"{Path.Combine(folder, select)}\"";
            await Task.Run(() => Process.Start("explorer.exe", arguments)?.Dispose());
        }

        /// <summary> The file of StartPointList: one 'lat,lon' a line in the Sessions folder. </summary>
        private static string GetStartPointListFile()
        {
            return string.IsNullOrWhiteSpace(documentFolder) ? "" : Path.Combine(documentFolder, "Sessions", "Start points.list");
        }

        public static void SaveShorelineStartPointList()
        {
            try
            {
                string file = GetStartPointListFile();
                if (string.IsNullOrWhiteSpace(file) || !Directory.Exists(documentFolder)) return;
                CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllLines(file, StartPointList.ConvertAll(point => string.Create(CultureInfo.InvariantCulture, $"{point.lat:F6},{point.lon:F6}")));
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E11.001", $"ClassGlobal.SaveShorelineStartPointList: {ex.Message}");
            }
        }

        public static void LoadShorelineStartPointList()
        {
            try
            {
                StartPointList.Clear();
                string file = GetStartPointListFile();
                if (!File.Exists(file)) return;
                foreach (string line in File.ReadAllLines(file))
                {
                    if (GetLatLon(line, out double lat, out double lon)) StartPointList.Add(new ClassCoordinate(lat, lon));
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E11.002", $"ClassGlobal.LoadShorelineStartPointList: {ex.Message}");
            }
        }

        /// <summary> True in a debug build or while a debugger is attached. </summary>
        public static bool IsDebugMode()
        {
#if DEBUG
            return true;
#else
            return Debugger.IsAttached;
#endif
        }

        /// <summary> Starts the WebView2 core of a web view control. </summary>
        public static async Task InitializeWebViewCore(Microsoft.Web.WebView2.Wpf.WebView2 webView)
        {
            await webView.EnsureCoreWebView2Async();
        }
    }
}
