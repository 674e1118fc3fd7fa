/*
 * Runs the main window's startup once it has loaded, turning stored settings into window geometry,
 * control values and the static state of the Class* helpers. It first may offer a version upgrade
 * dialog, reports a crash from the last run through App Center, and checks for the WebView2
 * runtime. It then insists on an existing document folder, because the bad-tile lists, the
 * Sessions folder, the attributions and the session search all build paths from it. Next it
 * restores the mode, the prior session and the drawing options. Last it wires the timers and
 * file-watcher events, waits for the dispatcher to go idle and only then allows the window to
 * close.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Windows;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.ML.Vision;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Trainers;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;

using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

using Shoreline_Tracer.Windows;

using Microsoft.VisualBasic;

using System.Windows.Media;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Diagnostics.Metrics;
using System.Net.Http.Headers;
using System.Windows.Shapes;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;
using Application = System.Windows.Application;
using SD = System.Drawing;
using Path = System.IO.Path;
using Size = System.Windows.Size;

#pragma warning disable IDE1006  // disable naming style warning
#pragma warning disable CS8619   // disable the possible null warning:  CS8619: Nullability of reference
                                 // types in value of type 'List<Models>' doesn't match target type 'List<Models>?'.

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Handler for the window's Loaded event. Being async void, it returns to WPF at its first
        /// await, and the remaining steps run later on the dispatcher. Any exception it throws
        /// surfaces there instead of in a caller.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Kept only so the window's current position and size can be passed to MoveInToDisplay
            // further down.
            MainWindow window = this;

            // The notification stays up for the whole load and is cleared only at the end, once
            // the application has gone idle.
            SetActivityNotification("Shoreline Tracer is loading . . . please wait");

            // Every DefaultSettings value read below comes from this reload, so the call must stay
            // ahead of all of them.
            DefaultSettings.Reload();

            // When the stored settings ask for the 1-to-2 update, the update dialog is shown
            // modally, owned by this window, before anything else is restored.
            if (DefaultSettings.ShouldUpdate1To2)
            {
                try
                {
                    WndUpdateVersion1To2.Owner = this;

                    bool? result = WndUpdateVersion1To2.ShowDialog();

                    // A false result, meaning the dialog was declined, shuts the application down
                    // and ends the load here.
                    if (!result.Value)
                    {
                        await Shutdown();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // If IsCancelled reports true, the handler simply returns: it neither logs nor
                    // shuts down.
                    if (IsCancelled())
                    {
                        return;
                    }

                    // Any other failure of the update dialog is logged with its stack trace and
                    // ends the application, so startup never continues with a half-done update.
                    Log.Write(true, "@E01.326", ex.Message + "\r\n" + ex.StackTrace);
                    await Shutdown();
                    return;
                }

                // After the dialog has been accepted, the main window is made visible before its
                // size and position are restored.
                Show();
            }

            // Size and position come straight from the saved settings; MoveInToDisplay below then
            // pulls Top and Left back onto a display.
            Height = DefaultSettings.Height;
            Width = DefaultSettings.Width;

            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;

            // The saved top and left offsets are shown to the user and also copied into
            // ClassGlobal for other code to use.
            int top = DefaultSettings.TopOffset;
            int left = DefaultSettings.LeftOffset;

            // Each offset is expected to lie within -10..10. For example, left 3 and top 12 still
            // load, but the box turns pink to flag that top is out of range.
            if (top < -10 || top > 10 || left < -10 || left > 10)
                tbTopLeftOffsets.Background = System.Windows.Media.Brushes.Pink;

            // The box shows the pair as "left,top", for example "3,-2".
            tbTopLeftOffsets.Text = $"{left},{top}";

            ClassGlobal.LeftOffset = left;
            ClassGlobal.TopOffset = top;

            (Top, Left) = ClassGlobal.MoveInToDisplay(window.Top, window.Left, window.ActualWidth, window.ActualHeight);

            // The startup location and window state are applied after the explicit position, and
            // both also come from the settings.
            WindowStartupLocation = DefaultSettings.StartupLocation;
            WindowState = DefaultSettings.WindowState;

            // The renumber prompt can appear only in debug mode, and only when the command line
            // contains "RENUMBER=T" in any letter case.
            if (ClassGlobal.IsDebugMode())
            {
                bool renumber = false;

                if (Environment.CommandLine.Contains("RENUMBER=T", StringComparison.InvariantCultureIgnoreCase))
                    renumber = true;

                if (renumber)
                {
                    Show();
                    Activate();

                    // If MB.No returns true, renumbering is dropped and loading goes on. Otherwise
                    // the window is disabled and the status is set, and the application shuts down
                    // on both the normal path and the error path.
                    if (MB.No(this, "Warning:" + "\r\n\r\n" +
                           "The program will renumber all \"##.###\" messages." + "\r\n\r\n" +
                           "Do you want to renumber all messages now?",
                           "Software development pre-release option"))
                        renumber = false;
                    else
                    {
                        IsEnabled = false;

                        renumber = false;

                        SetActivityNotification("Renumbering ##.### codes ... please wait");

                        SetStatus("Renumbering the ##.### messages . . . please wait");

                        try
                        {
                            renumber = false;

                            SetActivityNotification("");

                            await Shutdown();
                            return;
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E01.327", "RenumberErrorCodes: " + ex.Message);
                            renumber = false;

                            SetActivityNotification("");

                            await Shutdown();
                            return;
                        }
                    }
                }

                // Re-enables the window. Only the renumber branch disabled it, and that branch
                // always shuts down and returns.
                IsEnabled = true;

                if (IsCancelled())
                {
                    return;
                }

                SetStatus("The application is loading . . . please wait");
            }

            // App Center's Crashes API reports whether the previous run ended in a crash. Only
            // then is that run's report fetched and offered to the user.
            if (await Crashes.HasCrashedInLastSessionAsync())
            {
                try
                {
                    SetStatus("Report a prior crash . . .");

                    // The report's stack trace, id, start and crash times, and device details are
                    // joined into one CRLF-separated text ending in "End.". That text is logged
                    // and then shown in the send dialog.
                    ErrorReport lastCrashInfo = await Crashes.GetLastSessionCrashReportAsync();

                    string text = "The crash diagnostics report follows as:\r\n";

                    text += "Exception: " + lastCrashInfo.StackTrace + "\r\n" + "\r\n";

                    text += "ID: " + lastCrashInfo.Id + "\r\n";
                    text += $"Started: {lastCrashInfo.AppStartTime}" + "\r\n";
                    text += $"Crashed: {lastCrashInfo.AppErrorTime}" + "\r\n";

                    text += "App name: " + lastCrashInfo.Device.AppNamespace + "\r\n";
                    text += "Version: " + lastCrashInfo.Device.AppVersion + "\r\n";
                    text += "OEM: " + lastCrashInfo.Device.OemName + "\r\n";
                    text += "Model: " + lastCrashInfo.Device.Model + "\r\n";
                    text += "Screen size: " + lastCrashInfo.Device.ScreenSize + "\r\n";
                    text += "OS name: " + lastCrashInfo.Device.OsName + "\r\n";
                    text += "OS build: " + lastCrashInfo.Device.OsBuild + "\r\n";
                    text += "Locale: " + lastCrashInfo.Device.Locale + "\r\n";
                    text += "End.";

                    Log.Write("Report a prior crash . . .\r\n'" + text + "'");

                    WndSendCrashReport sendcrashreport = new WndSendCrashReport(text)
                    {
                        Owner = this,
                    };

                    sendcrashreport.ShowDialog();
                }
                catch (Exception ex)
                {
                    // A failure while building or showing the report is shown to the user and does
                    // not stop the load.
                    MB.OK(this, ex.Message, "Could not report a prior 'Shoreline Tracer' crash");
                }
            }

            try
            {
                // The version string is not used. The call is made only because it throws
                // WebView2RuntimeNotFoundException when the runtime is missing, and the runtime is
                // needed to download aerial tiles.
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (WebView2RuntimeNotFoundException ex)
            {
                if (MB.Yes(this, ex.Message + "\r\n" + "\r\n" + "The runtime is required to download aerial image tiles from the Internet." + "\r\n" + "\r\n" + "Do you want to download and install the runtime now?",
                    "WebView2 Runtime Not Found"))
                {
                    // The setup program is looked for in the folder of the running executable,
                    // taken from the first command-line argument.
                    string path = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0])!;

                    if (Directory.Exists(path))
                    {
                        string filePath = path + @"\MicrosoftEdgeWebview2Setup.exe";

                        if (File.Exists(filePath))
                        {
                            try
                            {
                                // The installer is launched as a separate process, and the load
                                // continues without waiting for it. Each failure case is reported
                                // in a message box with its own text.
                                Process.Start(filePath);
                            }
                            catch (Exception ex1)
                            {
                                MB.OK(this, ex1.Message, "Could not run the MicrosoftEdgeWebview2Setup.exe");
                            }

                        }
                        else
                            MB.OK(this, "Could not find the file: '" + filePath + "'", "Could not run the MicrosoftEdgeWebview2Setup.exe");
                    }
                    else
                        MB.OK(this, "Could not find the app folder: '" + path + "'", "Could not run the MicrosoftEdgeWebview2Setup.exe");
                }
            }

            // The web view window is owned by this window and shown at -500,-500, which places it
            // above and to the left of the screen origin.
            WndWebView.Owner = this;
            WndWebView.Left = -500;
            WndWebView.Top = -500;
            WndWebView.Show();

            bnAttribution.Visibility = System.Windows.Visibility.Hidden;
            bnStop.Visibility = System.Windows.Visibility.Collapsed;

            // Both values stay empty if ReadStartupData throws. The folder loop below then asks
            // the user for a document folder.
            string documentFolderPath = "";
            string priorSession = "";

            try
            {
                ClassSession.ReadStartupData(ref documentFolderPath, ref priorSession);
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could read the application startup data");
            }

            // Repeats until the document folder exists. Each pass, a missing folder makes
            // WndDocuments ask for one, and any exception from that exchange is swallowed. If the
            // folder still does not exist and the user answers No, the window closes and the load
            // stops.
            while (true)
            {
                try
                {
                    if (!Directory.Exists(documentFolderPath))
                    {
                        SetStatus("Could not find the 'Shoreline Tracer' required document folder.");

                        string selectedFolder = await WndDocuments.GetTheDocumentFolder();

                        documentFolderPath = selectedFolder;

                        SetDocumentFolder(documentFolderPath);

                        WndDocuments.Close();
                    }
                }
                catch
                {
                }

                // The exit test runs after the selection attempt, so a folder that already existed
                // on entry leaves the loop on the first pass with no prompt.
                if (Directory.Exists(documentFolderPath))
                    break;

                if (!MB.Yes(this, "Could not find the required" + "\r\n" +
                    "'Shoreline Tracer' document folder." + "\r\n" + "\r\n" +
                    "Select 'Yes'  to define the required folder." + "\r\n" + "\r\n" +
                    "Select  'No'  to close the application." + "\r\n" + "\r\n",
                    "Warning: Shutting down the 'Shoreline Tracer'"))
                {
                    Close();
                    return;
                }

                // Clears the stored document folder before the next prompt.
                ClassData.SetDocumentFolder("");
            }

            try
            {
                // Applied again even though the loop may already have set it, because a folder
                // that existed on entry never went through the loop's SetDocumentFolder call.
                SetDocumentFolder(documentFolderPath);
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message + "\r\n" + "\r\n" + "'" + documentFolderPath + "'", "SetDocumentFolder failed");
            }

            // The empty folder argument sets the prior session name for now; its folder is
            // resolved and applied much later, once the mode is known.
            SetSession(priorSession, "");

            // Every entry in ClassLog.Logs is asked to delete itself, and a failure on one entry
            // does not stop the others.
            for (int i = 0; i < ClassLog.Logs.Count; i++)
                try { ClassLog.Logs[i].Delete(); }
                catch { }

            // The three bad-tile lists always live under the document folder's "Bad tile lists"
            // subfolder, made here so that a new document folder's first bad tile can be added.
            // Failing to open any one of them is ignored.
            BadTransparentTiles.ListFile = documentFolderPath + @"\Bad tile lists\Bad transparent tiles.list";
            // Each list is opened in its own try, so one bad list file does not keep the other two
            // from opening.
            BadSolidColorTiles.ListFile = documentFolderPath + @"\Bad tile lists\Bad solid color tiles.list";
            BadTiles.ListFile = documentFolderPath + @"\Bad tile lists\Bad tiles.list";
            try { ClassGlobal.CreateDirectory(documentFolderPath + @"\Bad tile lists"); } catch { }

            try { BadTransparentTiles.Open(); } catch { }

            try { BadSolidColorTiles.Open(); } catch { }

            try { BadTiles.Open(); } catch { }

            try
            {
                await DrawingSequence.Initialize(this);

                // The Plot menu's Drawing Sequence command, which the XAML starts disabled, opens
                // the drawing sequence once it is initialized.
                menuPlotDrawingSequence.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // A failed drawing-sequence initialization is only logged, and the Drawing
                // Sequence menu command then stays disabled.
                Log.Write(true, "@E01.328", ex.Message);
            }

            // The tile scales and the trainer and classifier menus are set up only when the
            // tile-cache folder exists. If it is missing, this is logged here, and the user is
            // warned further down.
            string tilecachefolder = ClassData.GetTileCacheFolder();

            if (Directory.Exists(tilecachefolder))
            {
                WndModels.InitializeTileScales();
                UpdateTrainerClassifierMenus();
            }
            else
                Log.Write(true, "@E01.329", "Could not find the tile-cache folder: '" + tilecachefolder + "'");

            // These checks back up the folder loop. Because this handler is async void, the
            // exception is raised on the dispatcher.
            if (string.IsNullOrWhiteSpace(documentFolderPath))
                throw new Exception("@E01.330 The 'Shoreline Tracer' document folder is undefined.");

            if (!Directory.Exists(documentFolderPath))
                throw new Exception("@E01.331 Could not find the 'Shoreline Tracer' document folder: " + documentFolderPath + ".");

            // Session folders live under the document folder's "Sessions" subfolder, which is
            // created if needed. A failure to create it is shown but does not stop the load.
            string sessionFolderPath = documentFolderPath + @"\Sessions";

            try
            {
                ClassGlobal.CreateDirectory(sessionFolderPath);
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not create the 'Sessions' data folder");
            }

            bnStop.Visibility = System.Windows.Visibility.Collapsed;
            bnAttribution.Visibility = System.Windows.Visibility.Hidden;

            // The saved centre and scale are applied before the canvas centre is read, so the
            // first layout uses the stored view.
            SetPlotCenter(DefaultSettings.CenterLat, DefaultSettings.CenterLon);

            await SetPlotScale(DefaultSettings.PlotScale);

            // The canvas centre places the 256 by 256 model-class box. For example, a 1000 by 800
            // canvas gives a centre of 500,400 and a box at X 372, Y 272.
            centerX = canvasTiles.ActualWidth / 2;
            centerY = canvasTiles.ActualHeight / 2;

            iModelClassR.X = (int)(centerX - 128);
            iModelClassR.Y = (int)(centerY - 128);

            iModelClassR.Height = 256;
            iModelClassR.Width = 256;

            xbDrawShorelineTileCentered.IsChecked = DefaultSettings.DrawShorelineTileCentered;

            xbShorelineCacheDraw.IsChecked = DefaultSettings.ShorelineCacheDraw;
            xbShorelineCacheDrawShorelineRectangles.IsChecked = DefaultSettings.ShorelineCacheDrawShorelineRectangles;
            xbShorelineCacheDrawRectangle.IsChecked = DefaultSettings.ShorelineCacheDrawRectangle;

            tbShorelineCacheShorelineRectangleWidth.Text = DefaultSettings.ShorelineCacheShorelineRectangleLineWidth.ToString();
            tbShorelineCacheRectangleWidth.Text = DefaultSettings.ShorelineCacheRectangleLineWidth.ToString();

            // Both are read before either box is set: each box's TextChanged saves the pair.
            (tbMaxZ.Text, tbMinZ.Text) = (DefaultSettings.MaxZ.ToString(), DefaultSettings.MinZ.ToString());
            // Set here too: a box whose text is already the setting raises no TextChanged.
            (ClassShorelineCache.MaxZ, ClassShorelineCache.MinZ) = (DefaultSettings.MaxZ, DefaultSettings.MinZ);

            tbMaxDownloadsNotFound.Text = DefaultSettings.MaxDownloadsNotFound.ToString();
            tbDownloadArraySizeX.Text = DefaultSettings.DownloadArraySizeX.ToString();
            tbDownloadArraySizeY.Text = DefaultSettings.DownloadArraySizeY.ToString();
            tbMaxDownloadErrors.Text = DefaultSettings.MaxDownloadErrors.ToString();

            xbPackageDraw.IsChecked = DefaultSettings.PackageDraw;
            xbPackageDrawShorelineRectangles.IsChecked = DefaultSettings.PackageDrawShorelineRectangles;
            xbPackageDrawRectangle.IsChecked = DefaultSettings.PackageDrawRectangle;

            tbPackageShorelineRectangleWidth.Text = DefaultSettings.PackageShorelineRectangleLineWidth.ToString();
            tbPackageRectangleWidth.Text = DefaultSettings.PackageRectangleLineWidth.ToString();

            cbCheckForTileVersionChange.SelectedItem = DefaultSettings.CheckForTileVersionChange;

            // The zoom combo boxes take the saved values as item indexes, so these settings must
            // be valid positions in each box's item list.
            cbMinZ.SelectedIndex = DefaultSettings.DownloadMinZ;
            cbMaxZ.SelectedIndex = DefaultSettings.DownloadMaxZ;

            string tmpDir = ClassShorelineCache.GetShorelineCacheFolder();

            try
            {
                // The attribution button is shown only when Load reports success. If Load throws,
                // the button keeps the Hidden state set earlier.
                bool result = ClassDataProviderAttributions.Load(documentFolderPath);

                if (result)
                    bnAttribution.Visibility = System.Windows.Visibility.Visible;
                else
                    bnAttribution.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.332", ex.Message);
            }

            // The saved mode decides which session survives. Calibration, Schedules and any
            // unlisted mode close the current session and drop the prior session name. Samples and
            // Sessions keep it for the restore step below.
            ClassMode.Current = DefaultSettings.CurrentMode;

            switch (ClassMode.Current)
            {
                case MODE.Calibration:
                    priorSession = "";

                    ClassSession.Close();

                    await SetModeCalibration();
                    break;

                case MODE.Samples:
                    await SetModeSamples();
                    break;

                case MODE.Sessions:
                    await SetModeSessions();
                    break;

                case MODE.Schedules:
                    priorSession = "";

                    ClassSession.Close();

                    await SetModeSchedules();
                    break;

                default:
                    ClassSession.Close();

                    priorSession = "";

                    break;
            }

            SetStatus("Restoring settings . . .");

            // With a 3-pixel stroke on each side, the selection rectangle is 3 + 256 + 3 = 262
            // pixels square, so its border sits just outside a 256-pixel tile.
            int w = 3;

            int numgrid = w + (256) + w;

            // The tile version from the settings goes into ClassData first, then is shown on both
            // the button and the text box.
            ClassData.SetTileVersion(DefaultSettings.TileVersion);

            bnTileVersion.Content = DefaultSettings.TileVersion;
            tbTileVersion.Text = DefaultSettings.TileVersion;

            selectedTileRectangle = new Rectangle
            {
                Width = numgrid,
                Height = numgrid,
                Opacity = 1.0,
                Stroke = TileRectangleBrush,
                StrokeThickness = w
            };

            cbTZ.Items.Clear();

            // Lists every zoom level from 0 to MaxScale inclusive as two digits, for example "00",
            // "01" and so on up to MaxScale.
            for (byte i = 0; i <= ClassMercatorProjection.MaxScale; i++)
                cbTZ.Items.Add($"{i:D2}");

            // Awaited so that the document check finishes before the sample and shoreline state
            // below is set.
            await WndDocuments.AreDocumentsValid();

            ClassSamples.StepSize = DefaultSettings.SampleStepSize;

            tbSampleTracingStepSize.Text = ClassSamples.StepSize.ToString();

            ClassShorelineCache.ShorelineAreaOpacity = DefaultSettings.ShorelineCacheShorelineOpacity;
            ClassShorelineCache.ShorelineWidth = DefaultSettings.ShorelineCacheShorelineWidth;
            ClassShorelineCache.ShorelineColor = DefaultSettings.ShorelineCacheShorelineColor;

            // The three menus start disabled. Sessions and Schedules then enable Shorelines and
            // Packages, Samples enables only Samples, and Calibration enables none of them.
            menuSamples.IsEnabled = false;
            menuPackages.IsEnabled = false;
            menuShorelines.IsEnabled = false;

            if (ClassMode.Current == MODE.Sessions || ClassMode.Current == MODE.Schedules)
            {
                menuShorelines.IsEnabled = true;
                menuPackages.IsEnabled = true;
                menuSamples.IsEnabled = false;
            }
            else
                xbNoSleep.IsChecked = DefaultSettings.NoSleep;

            if (ClassMode.Current == MODE.Samples)
            {
                menuSamples.IsEnabled = true;
            }

            if (viewMagnifiedImage.IsChecked)
                wndImageMagnifier.Show();

            // When tiles are not being downloaded, the load does not need to wait for the
            // Internet.
            if (!ClassData.DownloadTiles)
                ShouldWaitForInternet = false;

            try
            {
                // The package is opened only if the saved file exists. The text box shows its path
                // only when ClassPackages reports it as open.
                if (File.Exists(DefaultSettings.ShorelinePackageFile))
                    ClassPackages.Open(DefaultSettings.ShorelinePackageFile);

                if (ClassPackages.IsOpen)
                    tbPackage.Text = DefaultSettings.ShorelinePackageFile;
                else
                    tbPackage.Text = "The package is undefined.";

                // The scan parameters start from ClassData and then depend on the mode.
                // Calibration takes its scan size from ClassCalibration, while Samples takes step
                // size, plot scale and scan size from the sample settings.
                byte stepSize = ClassData.GetClassifierStepSize();
                byte plotScale = ClassData.PlotScale;

                short scanWidth = ClassData.ScanWidth;
                short scanHeight = ClassData.ScanHeight;

                if (ClassMode.Current == MODE.Calibration)
                {
                    scanWidth = ClassCalibration.ScanWidth;
                    scanHeight = ClassCalibration.ScanHeight;
                }
                else if (ClassMode.Current == MODE.Samples)
                {
                    stepSize = DefaultSettings.SampleStepSize;
                    plotScale = DefaultSettings.SamplePlotScale;
                    scanWidth = DefaultSettings.SampleScanWidth;
                    scanHeight = DefaultSettings.SampleScanHeight;
                }

                // Each value is clamped into its allowed range before use. For example, a scan
                // width below MinScanSize becomes MinScanSize, and a plot scale above MaxScale
                // becomes MaxScale.
                if (scanWidth < ClassData.MinScanSize)
                    scanWidth = ClassData.MinScanSize;
                else if (scanWidth > ClassData.MaxScanSize)
                    scanWidth = ClassData.MaxScanSize;

                if (scanHeight < ClassData.MinScanSize)
                    scanHeight = ClassData.MinScanSize;
                else if (scanHeight > ClassData.MaxScanSize)
                    scanHeight = ClassData.MaxScanSize;

                if (plotScale < 0)
                    plotScale = 0;
                else if (plotScale > ClassMercatorProjection.MaxScale)
                    plotScale = ClassMercatorProjection.MaxScale;

                byte tscale = ClassData.TileScale;

                if (tscale < 0)
                    tscale = 0;
                else if (tscale > ClassMercatorProjection.MaxScale)
                    tscale = ClassMercatorProjection.MaxScale;

                if (stepSize < ClassData.MinStepSize)
                    stepSize = ClassData.MinStepSize;
                else if (stepSize > ClassData.MaxStepSize)
                    stepSize = ClassData.MaxStepSize;

                xbNoSleep.IsChecked = DefaultSettings.NoSleep;

                menuSamplesDrawPoints.IsChecked = DefaultSettings.SamplesDrawPoints;
                menuSamplesDrawLines.IsChecked = DefaultSettings.SamplesDrawLines;

                // The clamped scan size, step size and plot scale are written back to their owners
                // before the redraw, so the first drawing uses them.
                ClassData.SetScanSize(scanWidth, scanHeight);

                ClassSamples.LandColor = DefaultSettings.SampleLandColor;
                ClassSamples.WaterColor = DefaultSettings.SampleWaterColor;

                ClassSamples.StepSize = stepSize;

                ClassData.PlotScale = plotScale;

                await RedrawAllAsync();
            }
            catch (Exception ex)
            {
                // An exception anywhere in this block, including the redraw, is logged with the
                // package path and does not stop the load.
                Log.Write("MainWindow.Loaded @ ClassPackage.Open: " + ex.Message + $"\r\n'{DefaultSettings.ShorelinePackageFile}'");
            }

            try
            {
                cbAreaOpacity.Items.Clear();

                // Lists opacities downward from 1.0 in steps of 0.1, formatted "F1". Selection
                // works by matching AreaOpacity formatted the same way, so a value that formats to
                // an unlisted string selects nothing.
                for (float i = 1.0f; i > 0.0f; i -= 0.1f)
                    cbAreaOpacity.Items.Add($"{i:F1}");

                cbAreaOpacity.SelectedItem = ClassShorelineTracerData.AreaOpacity.ToString("F1");

                cbLineWidth.Items.Clear();

                // The line-width and point-size boxes hold byte values 1 to 9. Selection matches
                // by value, so each saved setting must be a byte in that range to show as
                // selected.
                for (byte i = 1; i < 10; i++)
                    cbLineWidth.Items.Add(i);

                cbLineWidth.SelectedItem = ClassShorelineTracerData.LineWidth;

                cbPointSize.Items.Clear();

                for (byte i = 1; i < 10; i++)
                    cbPointSize.Items.Add(i);

                cbPointSize.SelectedItem = ClassShorelineTracerData.PointSize;

                cbSamplePointSize.Items.Clear();

                for (byte i = 1; i < 10; i++)
                    cbSamplePointSize.Items.Add(i);

                cbSamplePointSize.SelectedItem = DefaultSettings.SamplePointSize;

                cbSampleLineWidth.Items.Clear();

                for (byte i = 1; i < 10; i++)
                    cbSampleLineWidth.Items.Add(i);

                cbSampleLineWidth.SelectedItem = DefaultSettings.SampleLineWidth;

                xbDrawShorePoints.IsChecked = ClassShorelineTracerData.ShouldDrawShorelinePoints;
                xbDrawShoreAreas.IsChecked = ClassShorelineTracerData.ShouldDrawShorelineAreas;
                xbDrawShoreLines.IsChecked = ClassShorelineTracerData.ShouldDrawShorelineLines;

                ClassGlobal.LoadShorelineStartPointList();

                // The log timer is stopped while the log check runs directly here, and started
                // again afterward.
                timerCheckLog.Stop();
                CheckForLogFiles();
                timerCheckLog.Start();
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.333", ex.Message);
            }

            tbDownloadUrlFormat.Text = ClassData.GetTileURL();
            tbTileVersion.Text = ClassData.TileVersion;

            // These values repeat the assignments made earlier and add the land fill colour.
            // Together they fix the shoreline-cache drawing style before its combo boxes are
            // filled.
            ClassShorelineCache.ShorelineAreaOpacity = DefaultSettings.ShorelineCacheShorelineOpacity;
            ClassShorelineCache.ShorelineWidth = DefaultSettings.ShorelineCacheShorelineWidth;
            ClassShorelineCache.ShorelineColor = DefaultSettings.ShorelineCacheShorelineColor;
            ClassShorelineCache.LandFillColor = DefaultSettings.ShorelineCacheShorelineFill;

            cbShorelineWidth.Items.Clear();

            // Shoreline widths go from 1 to 8 only, one fewer than the other width boxes.
            for (byte i = 1; i < 9; i++)
                cbShorelineWidth.Items.Add(i);

            cbShorelineWidth.SelectedItem = ClassShorelineCache.ShorelineWidth;

            cbShorelineAreaOpacity.Items.Clear();
            cbShorelineAreaOpacity.Items.Add("0.1");
            cbShorelineAreaOpacity.Items.Add("0.2");
            cbShorelineAreaOpacity.Items.Add("0.3");
            cbShorelineAreaOpacity.Items.Add("0.4");
            cbShorelineAreaOpacity.Items.Add("0.5");
            cbShorelineAreaOpacity.Items.Add("0.6");
            cbShorelineAreaOpacity.Items.Add("0.7");
            cbShorelineAreaOpacity.Items.Add("0.8");
            cbShorelineAreaOpacity.Items.Add("0.9");
            cbShorelineAreaOpacity.Items.Add("1.0");

            // The selection is the current opacity formatted "F1", so only values from 0.1 to 1.0
            // in steps of 0.1 find a match.
            cbShorelineAreaOpacity.SelectedItem = ClassShorelineCache.ShorelineAreaOpacity.ToString("F1");

            string folder = ClassData.GetTileCacheFolder();

            // A missing tile cache opens the Drawing Sequence form so the user can set it. The
            // load first polls every 100 ms until the form exists, then until it is hidden, and
            // stops waiting early if ShouldTerminate is set.
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                MB.OkWarning(this,
                    "The Tile-Cache is required in order for the program to display at various levels of magnification the world's water, shoreline, and land images. If you do not have a 'Tile-Cache' folder, you need to create one. The folder path format is:" + "\r\n" + "\r\n" +
                    " \"Tile-Cache/GoogleMaps/Satellite\" ." + "\r\n" + "\r\n" +
                    "For example," + "\r\n" + "\r\n" +
                    " \"D:/Charts/Tile-Cache/GoogleMaps/Satellite\" ." + "\r\n" + "\r\n" +
                    "The program will open the 'Drawing Sequence' form. In the form, set the location of your 'Tile-Cache' folder. To set the 'ImageTileCache' location in the table, click the 'File Path' cell." + "\r\n" + "\r\n" +
                    "For help and when the form has keyboard input focus, press the keyboard's F1 key." + "\r\n" + "\r\n" +
                    "Reference: The 'Plot' menu 'Drawing Sequence' command.",
                    "Warning: Could not find the 'Tile-Cache' folder");

                Plot_DrawingSequence(null, null);

                while (wndDrawingSequence == null && !ShouldTerminate)
                    await ClassGlobal.Delay("@D01.334", 100);

                if (wndDrawingSequence != null)
                {
                    while (wndDrawingSequence.IsVisible && !ShouldTerminate)
                        await ClassGlobal.Delay("@D01.335", 100);

                    folder = ClassData.GetTileCacheFolder();
                }
            }

            xbShorelineCacheDraw.IsChecked = DefaultSettings.ShorelineCacheDraw;

            tbShorelineCache.Text = DefaultSettings.ShorelineCacheFolder;

            // The shoreline cache is reopened only when the settings say it was open and its
            // folder still exists. The setting is then updated to whether the open actually
            // succeeded.
            if (DefaultSettings.ShorelineCacheOpen)
                if (Directory.Exists(DefaultSettings.ShorelineCacheFolder))
                {
                    try
                    {
                        ClassShorelineCache.Open(DefaultSettings.ShorelineCacheFolder);

                        DefaultSettings.ShorelineCacheOpen = ClassShorelineCache.IsOpen;
                    }
                    catch (Exception ex)
                    {
                        tbTestSampleImageFile.Text = "The shoreline-cache folder is undefined.";

                        MB.OK(this, ex.Message, "Could not open the 'Shoreline-Cache' folder");
                    }
                }

            ShowMouseCursorText(null);

            // Internet watching starts only after the tile and cache setup above.
            await ClassInternet.StartWatchingInternetConnection();

            // The zip watcher's handlers are attached here, once the document folder and sessions
            // are ready for them to act on.
            ZipFileWatcher.Created += ZipFileWatcher_Created;
            ZipFileWatcher.Changed += ZipFileWatcher_Changed;
            ZipFileWatcher.Deleted += ZipFileWatcher_Deleted;
            ZipFileWatcher.Renamed += ZipFileWatcher_Renamed;
            ZipFileWatcher.Error += ZipFileWatcher_Error;

            TheModelClassChanged();

            if (ClassSession.Exists())
                SetStatus($"Session: '{ClassSession.Current}'");
            else
                SetStatus("Session: undefined", true);

            try
            {
                // Each helper window is given this window as its WPF Owner, so it minimizes and
                // closes along with the main window and stays above it.
                WndCalibrationSettings.Owner = this;
                WndUpdateVersion1To2.Owner = this;

                WndTrainMacroModel.Owner = this;

                wndImageMagnifier.Owner = this;
                wndRenderCanvas.Owner = this;
                wndPlaceWindows.Owner = this;
                wndVerifyImage.Owner = this;

                WndClassifier.Owner = this;
                WndDocuments.Owner = this;
                WndSchedules.Owner = this;
                WndTrainer.Owner = this;
                WndModels.Owner = this;

                await ClassGlobal.Delay("@D01.336", 100);
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.337", ex.Message + "\r\n" + ex.StackTrace);
            }

            // A prior session named "Calibration" is treated as no session at all.
            if (priorSession == "Calibration")
                priorSession = "";

            string priorSessionFolder;

            // With no prior session, the data of the undefined session and the shoreline trace are
            // cleared and marked unmodified.
            if (string.IsNullOrWhiteSpace(priorSession))
            {
                ClassShorelineTracerData.ClearUndefinedSessionData();

                ClassShorelineTrace.ClearShorelineFilePath();

                ClassShorelineTrace.Shorelines.Clear();

                ClassShorelineTrace.IsModified = false;

                priorSessionFolder = "";
            }
            else
            {
                // A prior session is resumed only if its folder exists and CanStart allows it. In
                // every failing case the user is told why, and the load falls back to no session
                // by clearing both the name and the folder.
                priorSessionFolder = ClassSession.SessionFolder;

                if (!string.IsNullOrWhiteSpace(priorSessionFolder))
                {
                    if (Directory.Exists(priorSessionFolder))
                    {
                        string? reason = null;

                        if (ClassSession.CanStart(priorSession, ref reason))
                        {
                            try
                            {
                                ClassSession.Activate(priorSession);
                            }
                            catch (Exception ex)
                            {
                                MB.OK(this, $"Prior priorSession: '{priorSession}'\r\n\r\n" + reason + " " + ex.Message + "\r\n\r\nStarting the default: 'undefined prior Session'.", "Could not activate the prior Session");

                                priorSession = "";
                                priorSessionFolder = "";
                            }
                        }
                        else
                        {
                            MB.OK(this, $"Prior priorSession: '{priorSession}'\r\n\r\n" + reason + "\r\n\r\nStarting the default: 'undefined prior Session'.", "Could not start the prior Session");

                            priorSession = "";
                            priorSessionFolder = "";
                        }
                    }
                    else
                    {
                        MB.OK(this, $"Prior priorSession: '{priorSession}'\r\n\r\nCould not find the prior priorSession's folder:\r\n\r\n'{priorSessionFolder}'\r\n\r\nStarting the default: 'undefined prior Session'.", "Could not start the prior Session");

                        priorSession = "";
                        priorSessionFolder = "";
                    }
                }
            }

            // If the session's folder is still unknown, Sessions is searched recursively for
            // folders with the same name, ignoring case. The last match found becomes the folder.
            if (!string.IsNullOrWhiteSpace(priorSession))
            {
                if (string.IsNullOrWhiteSpace(priorSessionFolder) || !Directory.Exists(priorSessionFolder))
                {
                    string filename = priorSession.ToLower();

                    List<string> folders = new List<string>();

                    foreach (string folder1 in Directory.EnumerateDirectories(sessionFolderPath, "*", SearchOption.AllDirectories))
                    {
                        if (Path.GetFileName(folder1).ToLower() == filename)
                        {
                            folders.Add(folder1);
                            priorSessionFolder = folder1;
                        }
                    }

                    // A name that matches several folders is not guessed at. Up to five are listed
                    // relative to Sessions, for example seven matches give five lines plus "plus 2
                    // more . . ", and the session is dropped.
                    if (folders.Count > 1)
                    {
                        string list = "";

                        for (int i = 0; i < Math.Min(5, folders.Count); i++)
                            list += folders[i].Replace(sessionFolderPath, @"..\") + "\r\n";

                        if (folders.Count > 5)
                            list += $"plus {folders.Count - 5} more . . ";

                        Log.Write("Found multiple same name prior Session folders: '" + filename + "'" + "\r\n" + list.Trim());

                        MB.OK(this,
                            $"Found multiple '{filename}' folders:\r\n\r\n" + list + "\r\n\r\n" +
                            "Starting the default: 'undefined prior Session'.",
                            "Could not start the prior Session");

                        priorSession = "";
                        priorSessionFolder = "";
                    }
                }
            }

            // The session is applied only when its folder is known to exist. The web view's
            // download counts are then reset for it.
            if (!string.IsNullOrWhiteSpace(priorSession))
                if (Directory.Exists(priorSessionFolder))
                {
                    SetSession(priorSession, priorSessionFolder);

                    WndWebView.ClearDownloadCounts();
                }

            SetTitle();

            // Collects every running process named "Shoreline Tracer" that has a window title,
            // keyed by "PID id, title". A fixed fragment of the title is replaced by a colon to
            // shorten the key.
            Dictionary<string, System.Diagnostics.Process> SessionList = new Dictionary<string, System.Diagnostics.Process>();

            try
            {
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

                foreach (Process process in processes)
                {
                    if (process.ProcessName == "Shoreline Tracer" && !string.IsNullOrWhiteSpace(process.MainWindowTitle))
                    {
                        string title = process.MainWindowTitle.Replace(" 2.0.0.0 - 'Shorelines',", ":", StringComparison.InvariantCultureIgnoreCase);

                        if (title.Trim() == "Shoreline Tracer:")
                            title = "Shoreline Tracer: 'undefined priorSession'";

                        string item = $"PID {process.Id}, {title}";

                        if (!SessionList.ContainsKey(item))
                            SessionList.Add(item, process);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.338", "Get existing sessions list. " + ex.Message);
            }

            // Per-session settings are loaded only after SetSession has applied the session.
            if (ClassSession.Exists())
                await LoadCurrentSessionSettings();

            // Each timer's Tick handler is attached before that timer is started. Only the update,
            // load-data, log and redraw timers start here; the flip-flop timer gets its handler
            // but is not started.
            timerUpdateControls.Tick += Timer_UpdateControls;

            EnableUpdateTimer(true);

            timerLoadData.Tick += Timer_LoadData;
            timerLoadData.Start();

            timerFlipFlop.Tick += Timer_FlipFlop;
            timerCheckLog.Tick += Timer_CheckLog;
            timerCheckLog.Start();
            timerRedraw.Tick += Timer_Redraw;
            timerRedraw.Start();

            // Waits one second before initializing all the model windows.
            await ClassGlobal.Delay("@D01.339", 1000);

            WndModels.InitializeAllWindows();

            // The modified flags are reset after all the restoring above, so the values loaded
            // during startup do not count as unsaved changes.
            ClassShorelineTracerData.IsModified = false;
            ClassShorelineTrace.IsModified = false;
            ClassData.IsModified = false;

            // Outside Calibration and Samples, having no current session resets the view to centre
            // 0,0 at scale 1.
            if (ClassMode.Current != MODE.Calibration && ClassMode.Current != MODE.Samples &&  string.IsNullOrWhiteSpace(ClassSession.Current))
            {
                SetPlotCenter(0, 0);
                await SetPlotScale(1);
            }

            // IsReady is set only now, just before the full redraw that follows the whole restore.
            IsReady = true;

            await RedrawAllAsync();

            // Polls until the application reports being idle for the 20 passed to
            // IsApplicationIdle, or until a shutdown or termination is requested.
            while (!await IsApplicationIdle(20) && !IsShuttingDown && !ShouldTerminate)
                ;

            SetActivityNotification("");
            
            // Closing the window is allowed only from here on, after loading has completed.
            CanClose = true;

            // The title is set again because the session and mode may have changed since the
            // earlier SetTitle call.
            SetTitle();
        }
    }
}
#pragma warning restore IDE1006  // restore the naming style warning
