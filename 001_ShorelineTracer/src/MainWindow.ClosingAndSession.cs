/*
 * Handles the main window's shutdown, restores and saves per-session settings, and drives the
 * log-file popup and the tile download menu. A close request goes through Window_Closing, then
 * MainWindowClose, then OnWindowClosing, then Shutdown. MainWindowClose asks the user to stop
 * training, classifying, tracing or a running schedule; declining any prompt leaves e.Cancel true
 * and the window open. Shutdown calls Close again. IsShuttingDown and IsClosing are the shared
 * flags read by IsCancelled, so that second Closing event returns at once and lets the window go.
 * Settings come from the session through LoadCurrentSessionSettings and are written back through
 * ShouldSaveSettings and DefaultSettings.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using Microsoft.Win32;
using System.Linq;
using System.ComponentModel.Design;

namespace Shoreline_Tracer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Because this handler is async void, WPF reads e.Cancel when the first await fails to
        /// finish at once. MainWindowClose sets e.Cancel to true before any await, so the window
        /// stays open while the awaited shutdown steps run.
        /// </summary>
        private async void Window_Closing(object c, CancelEventArgs e)
        {
            // The Closing event raised again by Close inside Shutdown arrives with IsShuttingDown
            // set. Returning here leaves e.Cancel false, so that second close goes through. The
            // visibility test likewise ignores a close that comes while the window is hidden.
            if (IsCancelled() || !IsVisible) { return; }

            if (!CanClose)
            {
                // When CanClose is false, nothing is saved and no prompt is shown. The whole
                // process is killed at once.
                SetActivityNotification("Shutting down now!");
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                SetActivityNotification("Shutdown requested . . . please wait");
            }

            if (IsCancelled() || !IsVisible) { return; }

            await MainWindowClose(e);

            // e.Cancel is still true only when the user answered No to one of the stop prompts.
            // Both flags are cleared so that a later close request is handled in full again.
            if (e.Cancel)
            {
                IsShuttingDown = false;
                IsClosing = false;
                return;
            }

            // Stops the timers and saves the settings, the startup data and the session data.
            await OnWindowClosing();

            // Shutdown runs only after the session state has been saved by OnWindowClosing.
            await Shutdown();
        }

        private void Window_Unloaded(object c, RoutedEventArgs _1) { }

        private void Window_LocationChanged(object c, EventArgs _1) { }

        private void Window_Initialized(object c, EventArgs _1) { }

        private void Window_Activated(object c, EventArgs _1) { }

        private void Window_ContentRendered(object c, EventArgs _1) { }

        private void Window_Deactivated(object c, EventArgs _1) { }

        private void Window_Closed(object c, EventArgs _1) { }

        private void Window_VisibilityChanged(object c, DependencyPropertyChangedEventArgs _1) { }

        /// <summary>
        /// Returns true when the process used less than msThreshold milliseconds of CPU time across
        /// about one second. With the default of 20, a measured 15 ms gives true and 35 ms gives
        /// false.
        /// </summary>
        private static async Task<bool> IsApplicationIdle(double msThreshold = 20)
        {
            Process p = Process.GetCurrentProcess();
            TimeSpan begin_cpu_time = p.TotalProcessorTime;

            await ClassGlobal.Delay("@D01.340", 1000);

            // Refresh is needed because Process caches its values. Without it, TotalProcessorTime
            // would return the figure from the first read, and the difference would come out as
            // zero.
            p.Refresh();
            TimeSpan end_cpu_time = p.TotalProcessorTime;
            TimeSpan cpu_time = end_cpu_time - begin_cpu_time;

            return cpu_time.TotalMilliseconds < msThreshold;
        }

        public async Task MainWindowClose(CancelEventArgs e)
        {
            // Setting e.Cancel first keeps the window open while the prompts and the awaited steps
            // run. It is cleared only at the very end, after every check has passed.
            e.Cancel = true;
            // Input is turned off while shutting down. Each decline path below turns it back on.
            IsEnabled = false;

            SetActivityNotification("Shutdown requested . . .");

            // The checks run in a fixed order: trainer, then classifier or tracer, then schedules.
            // Each one brings its window forward so the user can see what would be interrupted.
            if (ClassData.IsTraining) //Trainer is running
            {
                WndTrainer.Show();

                if (MB.No(this, "The Trainer is creating an Image Classifier Model." + "\r\n\r\n" + "To close the program, stop training the model.\r\n\r\nDo you want to stop training now?", "Could not close the Shoreline Tracer"))
                {
                    SetActivityNotification("");
                    IsEnabled = true;
                    return;
                }

                // Training is stopped only after a Yes answer. The trainer window is then closed
                // whether or not training was running.
                WndTrainer.StopTrainer(false);
            }

            WndTrainer.Close();

            if (ClassData.IsClassifying || ClassData.IsTracing)
            {
                WndTrainer.Hide();
                WndClassifier.Show();
                WndClassifier.Activate();

                if (MB.No(this, "The Classifier is tracing the shoreline." + "\r\n\r\n" + "To close the program, stop tracing the shoreline.\r\n\r\nDo you want to stop tracing now?", "Could not close the Shoreline Tracer"))
                {
                    SetActivityNotification("");
                    IsEnabled = true;
                    return;
                }

                // The classifier, the tracing and the test scan are each stopped and awaited in
                // turn before the classifier window closes.
                await ClassifierStop();
                await WndClassifier.StopTracing(false);
                await WndClassifier.StopTestScan();
            }

            WndClassifier.Close();

            // The shoreline start points are saved before the schedule check. They are therefore
            // written even when the user declines to stop the schedule.
            ClassGlobal.SaveShorelineStartPointList();

            if (ClassSchedules.IsTracing)
            {
                WndSchedules.Show();

                // A Yes answer only lets the close continue. No call here stops the schedule.
                if (MB.No(
                    this,
                    "The Schedule is busy tracing a shoreline." +
                    "\r\n\r\n" +
                    "To close the program, stop the schedule.\r\n\r\nDo you want to stop tracing now?",
                    "Could not close the Shoreline Tracer"))
                {
                    SetActivityNotification("");
                    IsEnabled = true;
                    return;
                }
            }

            
            // IsClosing makes IsCancelled return true from this point on.
            IsClosing = true;

            SetStatus("Shutting down . . .");
            SetActivityNotification(" The Shoreline Tracer is shutting down . . . ");

            // A short pause comes before the tile lists are saved.
            await ClassGlobal.DelayFor("@D01.341", 9);

            // Each of the three bad-tile lists is saved in its own try block. A failure in one
            // does not stop the other two from being saved.
            try { BadTiles.Save(); } catch {  }
            try { BadSolidColorTiles.Save(); } catch { }
            try { BadTransparentTiles.Save(); } catch { }

            await ClassInternet.StopWatchingInternetConnection();
            
            
            
            try { WndSchedules.Close(); } catch { }
            // Any exception from WindowClosing is logged, so it cannot prevent e.Cancel from being
            // cleared below.
            try { await WindowClosing(); } catch (Exception ex) { _ = Log.Write(true, "@E01.342", "Shutdown.WindowClosing: " + ex.Message); }

            SetActivityNotification("");
            // Clearing e.Cancel here is the only path through this method that permits the close.
            // The caller tests this value next.
            e.Cancel = false;
            SetStatus("");
        }


        /// <summary>
        /// Restores the main window's checkboxes, brushes and plot scale from the current session's
        /// "MainWindow" settings, then loads the session data. Nothing happens when no session
        /// exists.
        /// </summary>
        public async Task LoadCurrentSessionSettings()
        {
            _ = ClassMode.Current;

            if (ClassSession.Exists())
            {
                try
                {
                    // Limit the Congif menu based on mode since the Samples folder might not be there.
                    menuModels.IsEnabled = ClassMode.Current == MODE.Samples || ClassMode.Current == MODE.Calibration || ClassMode.Current == MODE.Sessions;
                    // Only Samples mode enables the Samples menu, and it is highlighted in cyan as
                    // a marker of that mode.
                    menuSamples.IsEnabled = ClassMode.Current == MODE.Samples;
                    if (menuSamples.IsEnabled)
                        { menuSamples.Background = Brushes.Cyan; }

                    settings.Load(ClassSession.Current, "MainWindow");

                    // The keys are copied into a list first. The loop below then walks a fixed
                    // snapshot by index, and that index is what gets logged when an item fails.
                    List<string>   windowItemNameList = new(); 
                    
                    foreach (string windowItemName in settings.Items.Keys)
                    {
                        windowItemNameList.Add(windowItemName);
                    }

                    // RedrawUpdateWait is read here with a default of 20. When the key is present,
                    // the loop below sets the same text again from the stored value.
                    tbRedrawUpdateWait.Text = settings.GetInt("RedrawUpdateWait", 20).ToString();

                    // Locations
                    Color        colorTile           = settings.GetColor("TileRectangleColor", Colors.Red);
                                 // The brush is frozen once, which makes it read-only. A frozen
                                 // WPF brush can be shared across threads and drawn without change
                                 // tracking.
                                 TileRectangleBrush  = new SolidColorBrush(colorTile);
                                 TileRectangleBrush.Freeze();

                    viewCoordinatesAtCursor.IsChecked   = settings.GetBool("ViewCoordinatesAtCursor",  false);

                    viewDiagonalCenterMark.IsChecked    = settings.GetBool("MarkDiagonalCenter",        false);
                    viewAxialCenterMark.IsChecked       = settings.GetBool("ViewMarkCenter",            true);

                    menuWorldShowBackground.IsChecked   = settings.GetBool("WorldShowBackground",       false);
                    menuWorldShowRectangle.IsChecked    = settings.GetBool("WorldShowRectangle",        false);
                    menuWorldMarkCenter.IsChecked       = settings.GetBool("WorldMarkCenter",           false);
                    viewMagnifiedImage.IsChecked        = settings.GetBool("MagnifyCursorPosition",     false);


                    // Tiles:
                    menuTileShowRectangles.IsChecked    = settings.GetBool("TileShowRectangle",         false);
                    menuTileShowIndexes.IsChecked       = settings.GetBool("TileShowIndexes",           false);
                    menuTileMarkCenter.IsChecked        = settings.GetBool("TileMarkCenter",            false);
                    ShouldWaitForInternet               = settings.GetBool("WaitForInternet",           false);

                    // Shoreline
                    xbDrawShoreAreas.IsChecked                                  = ClassShorelineTracerData.ShouldDrawShorelineAreas;
                    xbDrawShoreLines.IsChecked                                  = ClassShorelineTracerData.ShouldDrawShorelineLines;
                    xbDrawShorePoints.IsChecked                                 = ClassShorelineTracerData.ShouldDrawShorelinePoints;


                    // The switch acts only on keys that are present in the settings. CenterLat and
                    // CenterLon are read but their values are discarded. Keys the switch does not
                    // name are ignored.
                    for (int i = 0; i < windowItemNameList.Count; i = checked(i + 1))
                    {
                        // Each key has its own try block. A bad value is logged with its index,
                        // and the loop carries on with the remaining keys.
                        try
                        {
                            string key = windowItemNameList[i];
                            _ = settings.Items[key];
                            switch (key)
                            {
                                case "CenterLat":
                                    {
                                        _ = settings.GetDouble(key, 0.0);
                                        break;
                                    }
                                case "CenterLon":
                                    {
                                        _ = settings.GetDouble(key, 0.0);
                                        break;
                                    }
                                case "NoSleep":
                                    {
                                        xbNoSleep.IsChecked = settings.GetBool(key, false);
                                        break;
                                    }
                                case "PlotScale":
                                    {
                                        // PlotScale is read as a byte, with 0 as the default.
                                        ClassData.PlotScale = settings.GetByte(key, 0);
                                        break;
                                    }
                                case "RedrawUpdateWait":
                                    {
                                        tbRedrawUpdateWait.Text = settings.GetInt(key, 100).ToString();
                                        break;
                                    }
                                case "MagnifyCursorPosition":
                                    {
                                        viewMagnifiedImage.IsChecked = settings.GetBool(key, false);
                                        break;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            _ = Log.Write(true, "@E01.343", $"Load settings 'Items[{i}]' {ex.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _ = Log.Write(true, "@E01.344", "MainWindow.Window_Loaded: " + ex.Message);
                }

                try
                {
                    // Session data is loaded in its own try block. A failure in the settings block
                    // above still lets the data load.
                    await LoadSessionData();
                }
                catch (Exception ex)
                {
                    _ = Log.Write(true, "@E01.345", "MainWindow.Window_Loaded @ LoadSessionData: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves settings, startup data, shorelines and sample data, then the window placement and
        /// the defaults in DefaultSettings.
        /// </summary>
        private async Task ShouldSaveSettings()
        {
            // If ShouldTerminate is already set when this runs, the test scan, the trainer and the
            // classifier are stopped first.
            if (ShouldTerminate)
            {
                await WndClassifier.StopTestScan();
                WndTrainer.StopTrainer(false);
                await ClassifierStop();
            }

            ShouldTerminate = true;
            
            // The three waits are signalled so that any loop blocked on them wakes up and can see
            // ShouldTerminate.
            WaitDirection.Set();
            WaitShouldOrientImage.Set();
            WaitSelectModelClassImageLocation.Set();
            
            SetActivityNotification("");
            SetStatus("Shutting down . . .");

            // Files are written only when the document folder exists. DefaultSettings further down
            // is saved in every case.
            if (Directory.Exists(ClassGlobal.GetDocumentFolder()))
            {
                try { WndDocuments.Close(); } catch (Exception ex) { _ = Log.Write(true, "@E01.346", ex.Message); }

                try
                {
                    ClassSession.WriteStartupData(ClassGlobal.GetDocumentFolder(), ClassSession.Current);
                }
                catch (Exception ex) { _ = Log.Write(true, "@E01.347", ex.Message ?? ""); }

                ClassDataProviderAttributions.Save(ClassGlobal.GetDocumentFolder());

                SaveShorelines();

                if (ClassMode.Current == MODE.Samples)
                {
                    string samplesPath = ClassSamples.GetSamplesFolder();

                    if (Directory.Exists(samplesPath))
                    {
                        // In Samples mode, the tracer data file and the sample preferences go into
                        // the Samples folder. Both are written only when that folder exists.
                        string tileDatafilePath = samplesPath + @"\Shoreline tracer data file.stdf";

                        try
                        {
                            _ = ClassShorelineTracerData.Save(tileDatafilePath);
                        }
                        catch (Exception ex) { _ = Log.Write(true, "@E01.348", ex.Message); }

                        string samplesDatafilePath = samplesPath + @"\Samples preferences.data";

                        try
                        {
                            _ = await ClassData.Save(samplesDatafilePath);
                        }
                        catch (Exception ex) { _ = Log.Write(true, "@E01.349", ex.Message); }
                    }

                    try
                    {
                        ShouldSaveTestSampleImage();
                    }
                    catch (Exception ex) { _ = Log.Write(true, "@E01.350", ex.Message); }

                    // SaveShorelines is called again here inside a try block. The earlier call at
                    // the top of this block has no try around it.
                    try
                    {
                        SaveShorelines();
                    }
                    catch (Exception ex) { _ = Log.Write(true, "@E01.351", ex.Message); }
                }

                if (!string.IsNullOrWhiteSpace(ClassSession.Current))
                {
                    try
                    {
                        // For a session, the tracer data is saved with an empty path.
                        _ = ClassShorelineTracerData.Save("");
                    }
                    catch (Exception ex) { _ = Log.Write(true, "@E01.352", ex.Message); }

                    if (!string.IsNullOrWhiteSpace(ClassShorelineTrace.ShorelineFile))
                    {
                        SaveShorelines();
                    }

                    string datafilePath = ClassSession.GetSessionDataFile();

                    if (!string.IsNullOrWhiteSpace(datafilePath))
                    {
                        try
                        {
                            _ = await ClassData.Save(datafilePath);
                        }
                        catch (Exception ex) { _ = Log.Write(true, "@E01.353", ex.Message); }
                    }
                    else
                    {
                        // When the session has no data file, the plot centre and scale are stored
                        // in DefaultSettings. The same fields are assigned again from MP further
                        // down, and those later values are the ones DefaultSettings.Save writes.
                        GetPlotCenter(out double lat, out double lon);

                        DefaultSettings.PlotScale = MP.Scale;
                        DefaultSettings.CenterLat = lat;
                        DefaultSettings.CenterLon = lon;
                    }
                }

                try
                {
                    settings.SetWindowStartupLocation(WindowStartupLocation.Manual);

                    // The current state is recorded first. The window is then set to Normal before
                    // its size and position are read.
                    settings.SetWindowState(WindowState);
                    WindowState = WindowState.Normal;

                    settings.SetDouble("Height", ActualHeight);
                    settings.SetDouble("Width", ActualWidth);
                    settings.SetDouble("Left", Left);
                    settings.SetDouble("Top", Top);

                    settings.Save();
                }
                catch (Exception ex) { _ = Log.Write(true, "@E01.354", ex.Message); }
            }

            // DefaultSettings keeps the current mode only when no session is open.
            if (string.IsNullOrWhiteSpace(ClassSession.Current))
            {
                DefaultSettings.CurrentMode = ClassMode.Current;
            }

            // A minimized window keeps that state here, so the placement recorded below reflects
            // it.
            if (WindowState != WindowState.Minimized)
                { WindowState = WindowState.Normal; }


            // These sample and plot values are copied into DefaultSettings whatever the mode or
            // session.
            DefaultSettings.SampleWaterColor = ClassSamples.WaterColor;
            DefaultSettings.SampleLandColor = ClassSamples.LandColor;
            DefaultSettings.SampleScanHeight = ClassData.ScanHeight;
            DefaultSettings.SampleStepSize = ClassSamples.StepSize;
            DefaultSettings.SampleScanWidth = ClassData.ScanWidth;
            DefaultSettings.SampleTileScale = ClassData.TileScale;
            DefaultSettings.SampleCenterLat = MP.CenterLat;
            DefaultSettings.SampleCenterLon = MP.CenterLon;
            DefaultSettings.SamplePlotScale = MP.Scale;
            DefaultSettings.CenterLat = MP.CenterLat;
            DefaultSettings.CenterLon = MP.CenterLon;
            DefaultSettings.PlotScale = MP.Scale;


            DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

            DefaultSettings.WindowState = WindowState;
            WindowState = WindowState.Normal;

            DefaultSettings.Height = ActualHeight;
            DefaultSettings.Width = ActualWidth;
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;

            DefaultSettings.Save();
        }

        /// <summary>
        /// Stops watching the internet connection, then polls every 100 ms until
        /// ClassInternet.IsConnected turns false. There is no time limit on the wait.
        /// </summary>
        private async Task WindowClosing()
        {
            SetActivityNotification("Please Wait! Shutting down logs and other features . . .");

            await ClassInternet.StopWatchingInternetConnection();

            while (ClassInternet.IsConnected)
            {
                SetStatus("Waiting for the internet background process to exit task");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Recomputes the layout that depends on the canvas size while the redraw timer is held
        /// off. IsResizing is set for the duration.
        /// </summary>
        private void WindowSizeChanged()
        {
            IsResizing = true;

            timerRedraw.Stop();

            // The drop-down height is capped at 500. On a smaller canvas it is the canvas height
            // plus 7, so a 400-high canvas gives 407.
            if (canvasTiles.ActualHeight > 500.0)
            {
                cbTZ.MaxDropDownHeight = 500.0;
            }
            else
            {
                cbTZ.MaxDropDownHeight = canvasTiles.ActualHeight + 7.0;
            }

            centerY = canvasTiles.ActualHeight / 2.0;
            centerX = canvasTiles.ActualWidth / 2.0;

            // The 256 x 256 orient box is centred on the plot again, as Window_Loaded first placed it.
            iModelClassR.X = (int)(centerX - 128);
            iModelClassR.Y = (int)(centerY - 128);

            // The rotation pivot follows the new centre, and the angle is reset to 0.
            rotateTransform.CenterX = centerX;
            rotateTransform.CenterY = centerY;

            rotateTransform.Angle = 0.0;

            ShouldTerminate = false;

            // Redrawing resumes only once IsReady is true. Before then the timer stays stopped.
            if (IsReady)
            {
                timerRedraw.Start();
            }

            IsResizing = false;
        }

        /// <summary>
        /// Stops the internet process and ends the mainWindow dispatcher which then invokes Application.Run to close the application.
        /// </summary>
        public async Task Shutdown()
        {
            // The flag stops this method from running twice. It also makes IsCancelled true for
            // the Closing event raised by Close below.
            if (IsShuttingDown) { return; }
            IsShuttingDown = true;

            await ClassInternet.StopWatchingInternetConnection();

            while (ClassInternet.IsConnected)
            {
                SetStatus("Waiting for the Internet process to exit . . .");
                await ClassGlobal.Delay("@D01.355", 100);
            }

            // Close, then Application.Current.Shutdown, then CloseMainWindow. If the process is
            // still running one second later, Kill(true) ends it together with its child
            // processes.
            try { Close(); } catch {}

            Application.Current.Shutdown();

            Process? p = Process.GetCurrentProcess();

            if (p != null)
            {
                _ = p.CloseMainWindow();

                await ClassGlobal.Delay("@D01.356", 1000);

                if (!p.HasExited)
                {
                    try { p.Kill(true); } catch { }
                }

                p.Dispose();
            }
        }

        /// <summary>
        /// True once shutdown has started or MainWindowClose has passed all its prompts. The close
        /// handlers test this to ignore repeated close requests.
        /// </summary>
        public bool IsCancelled()
        {
            return IsShuttingDown || IsClosing;
        }

        /// <summary>
        /// Handle the Log file button click
        /// Open a popup list of files in the logs directory
        /// Lets you select a file to open in Notepad
        /// </summary>
        private async void Popup_LogButtonClick(System.Object sender, System.Windows.RoutedEventArgs _1)
        {
            // The log button is disabled while a click is being handled. The block at the end sets
            // its state again from the list count.
            bnLg.IsEnabled = false;
            bnLg.Background = null;

            Button? button = sender as Button;
            if (button != null)
            {
                // The button's Tag holds the full path of the log file.
                string? logFile = button.Tag as string;
                if (logFile != null)
                {
                    if (File.Exists(logFile))
                    {
                        // WaitForExit blocks this handler on the UI thread until Notepad is
                        // closed. Only then is the delete prompt shown.
                        Process process = Process.Start("NotePad.exe", "\"" + logFile + "\"");

                        popupLogFiles.IsOpen = false;
                        process.WaitForExit();
                        if (MB.Yes(this, "If you have read the log-file and do not need it" + "\r\n" + "then you can delete it." + "\r\n\r\n'" + logFile + "'" + "\r\n\r\nDo you want to delete the log-file now?", "Option: Delete the log-file"))
                        {
                            try
                            {
                                File.Delete(logFile);

                                // Besides the log file, any folder beside it whose name is the
                                // log's file name without its extension is deleted, along with
                                // everything in it.
                                string sessionFolder = Path.GetDirectoryName(logFile) + "//" + Path.GetFileNameWithoutExtension(logFile);
                                if (Directory.Exists(sessionFolder))
                                {
                                    Directory.Delete(sessionFolder, true);
                                }

                                await OpenLogFileListing();
                            }
                            catch (Exception ex)
                            {
                                _ = MB.OK(this, ex.Message, "Could not delete the log-file");
                            }
                        }
                    }
                    else
                        { await OpenLogFileListing(); }
                }
            }

            // The popup stays open, with the button pink and enabled, only while there are logs
            // left to list.
            if (logListView.Items.Count > 0)
            {
                popupLogFiles.IsOpen = true;
                bnLg.Background = Brushes.Pink;
                bnLg.IsEnabled = true;
            }
            else
            {
                popupLogFiles.IsOpen = false;
                bnLg.IsEnabled = false;
                bnLg.Background = null;
            }
        }

        /// <summary>
        /// Delete all logs button
        /// Delete all log files in the directory
        /// </summary>

        private void Popup_ErrorLogsDeleteAll(object c, RoutedEventArgs _1)
        {
            bnLg.Background = null;
            bnLg.IsEnabled = false;

            string docFolder = ClassGlobal.GetDocumentFolder();
            
            if (Directory.Exists(docFolder))
            {
                try
                {
                    string logsFolder = docFolder + @"\Logs";

                    // The whole Logs folder is deleted and then recreated empty, so later logging
                    // still has a folder to write to. If the delete throws, the error is logged
                    // and the listing is not cleared.
                    Directory.Delete(logsFolder, true);
                    logListView.Items.Clear();

                    _ = Directory.CreateDirectory(logsFolder);
                }
                catch (Exception ex) { _ = Log.Write(true, "@E01.357", ex.Message); }
            }

            popupLogFiles.IsOpen = false;
        }

        /// <summary>
        /// Close button
        /// Simply close the popup
        /// </summary>

        private void Popup_ErrorLogsClose(object c, RoutedEventArgs _1) { popupLogFiles.IsOpen = false; }

        private void Popup_LogFiles(object c, EventArgs _1)
        {
            // The log check timer is paused around this manual check and started again afterwards.
            timerCheckLog.Stop();
            CheckForLogFiles();
            timerCheckLog.Start();
        }
        #region Tiles download menu subs

        private void Tiles_MenuOpened(object c, RoutedEventArgs _1)
        {
            // Drawing scanned tile locations is offered only when there is at least one location.
            // It is also unchecked when not offered.
            menuDrawScannedTileLocations.IsEnabled = TileLocationList != null && TileLocationList.Count > 0;
            if (!menuDrawScannedTileLocations.IsEnabled)
            {
                menuDrawScannedTileLocations.IsChecked = false;
            }

            canvasSelectTileRectangle.IsChecked = menuSelectTileRectangles.IsChecked;

            // One scan of the tile cache for bad tiles runs at a time.
            menuFindAllBadTiles.IsEnabled = !FindingBadTiles;

            // Replacement downloads start disabled and are enabled when any of the three bad-tile
            // lists is non-empty. Each header shows its count, for example "Solid color tile
            // images 3".
            menuDownloadReplacementTiles.IsEnabled = false;
            
            menuTransparentTiles.IsEnabled = false;
            int temp;
            if ((temp = BadTransparentTiles.Count()) > 0)
            {
                menuTransparentTiles.Header = $"Transparent tile images {temp}";
                menuDownloadReplacementTiles.IsEnabled = true;
                menuTransparentTiles.IsEnabled = true;
            }
            else { menuTransparentTiles.Header = $"Transparent tile images"; }

            menuSolidColorTiles.IsEnabled = false;
            if ((temp = BadSolidColorTiles.Count()) > 0)
            {
                menuSolidColorTiles.Header = $"Solid color tile images {temp}";
                menuDownloadReplacementTiles.IsEnabled = true;
                menuSolidColorTiles.IsEnabled = true;
            }
            else { menuSolidColorTiles.Header = $"Solid color tile images"; }

            // The replacement item sits in this submenu, so the submenu is enabled with it.
            menuBadTiles.IsEnabled = menuDownloadReplacementTiles.IsEnabled;
            if ((temp = BadTiles.Count()) > 0)
            {
                menuDownloadReplacementTiles.IsEnabled = true;
                menuBadTiles.Header = $"Bad tile images {temp}";
                menuBadTiles.IsEnabled = true;
            }
            else { menuBadTiles.Header = $"Bad tile images"; }
        }

        /// <summary>
        /// StaysOpenOnClick keeps the Tiles menu open while the user types into the box.
        /// </summary>
        private void Tiles_TileVersionChanged(object c, TextChangedEventArgs _1)
        {
            menuTiles.StaysOpenOnClick = true;
            
            string tileVersion = tbTileVersion.Text.Trim();

            // A blank version turns both controls pink. It is not stored.
            if (string.IsNullOrWhiteSpace(tileVersion))
            {
                bnTileVersion.Background                    = Brushes.Pink;
                tbTileVersion.Background                    = Brushes.Pink;

                return;
            }

            // Orange marks a number of 900 or below, or above 9000. For example, "850" and "9500"
            // turn orange, while "1200" turns green. Text that is not a number leaves r at 0, so
            // it also turns green.
            if ((int.TryParse(tileVersion, out int r) && r <= 900) || r > 9000)
            {
                tbTileVersion.Background    = Brushes.Orange;
                bnTileVersion.Background    = Brushes.Orange;
            }
            else
            {
                bnTileVersion.Background    = Brushes.LightGreen;
                tbTileVersion.Background    = Brushes.LightGreen;
            }

            // The version is stored and shown whatever colour was chosen above.
            DefaultSettings.TileVersion       = tileVersion;
            ClassData.SetTileVersion(tileVersion);
            bnTileVersion.Content             = tileVersion;
        }

        private async void Tiles_DownloadOpened(object c, RoutedEventArgs _1)
        {
            // Updating the tile version now is offered only when an internet connection is found.
            if (await ClassInternet.ConnectionExists())
            {
                bnTileVersionUpdateNow.IsEnabled = true;
            }
            else
            {
                bnTileVersionUpdateNow.IsEnabled = false;
            }

            tbDownloadUrlFormat.Text = ClassData.GetTileURL();
            tbServerIdList.Text = ClassData.GetTileServers();

            // Download all is enabled only when the URL format, the server list and the tile
            // version are all non-blank.
            if (string.IsNullOrWhiteSpace(ClassData.GetTileURL()) || string.IsNullOrWhiteSpace(ClassData.GetTileServers()) || string.IsNullOrWhiteSpace(ClassData.TileVersion))
            {
                menuDownloadAllNow.IsEnabled = false;
            }
            else
            {
                menuDownloadAllNow.IsEnabled = true;
            }
        }

        private void Tiles_ServerIdList(object c, TextChangedEventArgs _1)
        {
            menuTiles.StaysOpenOnClick = true;
            ClassData.SetTileServers(tbServerIdList.Text.Trim());
        }

        private void Tiles_DownloadURL(object c, TextChangedEventArgs _1)
        {
            menuTiles.StaysOpenOnClick = true;
            ClassData.SetTileURL(tbDownloadUrlFormat.Text.Trim());
        }    
        
        private void ComboBox_CheckToForTileVersionChange(object c,  SelectionChangedEventArgs _1)
        {
            // Handle combonbox changes
            if (cbCheckForTileVersionChange.SelectedIndex < 0)
            {
                cbCheckForTileVersionChange.SelectedItem = "Never";
            }

            DefaultSettings.CheckForTileVersionChange = (string)cbCheckForTileVersionChange.SelectedItem;
        }

        private void Tiles_OpenDownloadShorelineMissingTiles(object sender, RoutedEventArgs _1)
        {
            // The Tiles submenu is closed before the missing-tiles popup is opened.
            menuTiles.IsSubmenuOpen = false;
            popupDownloadShorelineMissingTiles.IsOpen = true;
        }
        #endregion
    }
}
