using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shoreline_Tracer_Library;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassSchedules;
using WF = System.Windows.Forms;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for SchederWin.xaml
    /// </summary>
    public partial class WndSchedules : Window
    {

        private async void Button_GotoResume(object c, RoutedEventArgs _1)
        {
            if (bnGotoResumePoint.Tag == null)
            {
                bnGotoResumePoint.Content = "Stop the go to!";
                bnGotoResumePoint.Background = Brushes.Pink;
                bnGotoResumePoint.Tag = true;

                var minLat = -90D;
                var minLon = 180D - 0.000001D;
                var maxLat = 90D;
                var maxLon = -180D;

                foreach (var shorelineFile in ClassSchedules.Shorelines.Keys)
                {
                    if (GetLatLon(shorelineFile, out double lat, out double lon))
                    {
                        if (maxLat > lat)
                            maxLat = lat;
                        if (minLat < lat)
                            minLat = lat;
                        if (minLon > lon)
                            minLon = lon;
                        if (maxLon < lon)
                            maxLon = lon;
                    }
                }

                var r = new ClassLatLonRectangle(minLat, minLon, maxLat, maxLon, "");

                if (r.IsValid())
                {
                    await MainWindow.Object.FitToView(r); // Looking at all shorelines . . .
                }

                var finished = false;

                foreach (var shorelineFile in ClassSchedules.Shorelines.Keys)
                {
                    if (bnGotoResumePoint.Tag == null)
                        break;

                    var shoreline = ClassSchedules.Shorelines[shorelineFile];
                    await Delay("@D59.099", 100);

                    while (ShorelineChangeBusy)
                        await Delay("@D59.100", 100);

                    cbShorelineFiles.SelectedItem = shorelineFile; // Get the shoreline!

                    await Delay("@D59.101", 100);

                    while (ShorelineChangeBusy)
                        await Delay("@D59.102", 100);

                    shoreline.State = SHORELINE_STATE.None;

                    await Verify();

                    if (ClassSchedules.Shorelines[shorelineFile].State == SHORELINE_STATE.IsClosed) // This can occur if Verify() detects that the shoreline is closed.
                    {
                        shoreline.TracingStatus = TRACING_STATUS.IsClosed;
                    }
                    else
                    {
                        if (shoreline.TracingStatus == TRACING_STATUS.IsClosed)
                            shoreline.State = SHORELINE_STATE.IsClosed;
                        else if
                        (
                            shoreline.TracingStatus != TRACING_STATUS.Invalid &&
                            shoreline.TracingStatus != TRACING_STATUS.Stopped
                        )
                        {
                            if (shoreline.State == SHORELINE_STATE.None)
                                shoreline.TracingStatus = TRACING_STATUS.CanTrace;

                            if (shoreline.TracingStatus == TRACING_STATUS.CanTrace)
                            {
                                while (ShorelineChangeBusy)
                                    await Delay("@D59.103", 100);

                                cbShorelineFiles.SelectedItem = null;
                                cbShorelineFiles.SelectedItem = shorelineFile; // Re-select for the Verify() procedure!

                                while (ShorelineChangeBusy)
                                    await Delay("@D59.104", 100);

                                if ((string)cbShorelineFiles.SelectedItem != shorelineFile)
                                {
                                    _ = MB.OK(this, $"You should manually select the resume point: '{shorelineFile}'", "Could not go to the resume point");
                                    finished = true;
                                    break;
                                }

                                await Verify();

                                if (shoreline.TracingStatus == TRACING_STATUS.CanTrace && ClassData.ShorelineFile.Contains(shorelineFile, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    var n = ClassShorelineTrace.Shoreline.Points.Count;

                                    if (n > 1)
                                    {
                                        var latLon = ClassShorelineTrace.Shoreline.Points[n - 1].Split(',', StringSplitOptions.TrimEntries);

                                        if (latLon.Length != 2 || !GetLatLon(latLon[0], latLon[1], out double lat, out double lon))
                                            continue;

                                        MainWindow.Object.SetPlotCenter(lat, lon);
                                        await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
                                        _ = MB.OK(
                                            this, $"Found the plotted 'Can Trace' resume point:\r\n\r\n'({lat:F6},{lon:F6})'",
                                            "Go to resume point"
                                        );

                                        finished = true;
                                        break;
                                    }
                                    else if (ClassShorelineTracerData.StartPoint != null)
                                    {
                                        var p = ClassShorelineTracerData.StartPoint;

                                        MainWindow.Object.SetPlotCenter(p.Lat, p.Lon);
                                        await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
                                        _ = MB.OK(
                                            this, $"Found the 'Can Trace' resume point:\r\n\r\n'({p.Lat:F6},{p.Lon:F6})'",
                                            "Go to resume point"
                                        );

                                        updatingScheduleWait.Visibility = Visibility.Hidden;
                                        bnGotoResumePoint.Background = Brushes.LightGreen;
                                        bnGotoResumePoint.Content = "Go to resume point";
                                        gbShorelines.Visibility = Visibility.Visible;

                                        bnGotoResumePoint.Tag = null;
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                if (!finished)
                    _ = MB.OK(this, $"Could not find a 'Can Trace' resume point.", "Go to resume point");
            }

            updatingScheduleWait.Visibility = Visibility.Hidden;
            bnGotoResumePoint.Background = Brushes.LightGreen;
            bnGotoResumePoint.Content = "Go to resume point";
            gbShorelines.Visibility = Visibility.Visible;

            bnGotoResumePoint.Tag = null;
        }

        private async void Button_Orient0(object c, RoutedEventArgs _1) 
        {
            await MainWindow.Object.SetPlotOrientation0();
        }

        private void Button_SelectReturnPathFile(object c, RoutedEventArgs _1)
        {
            var ofd = new WF.OpenFileDialog()
            {
                Title = "Select and existing 'Shared Return Path Data' rpd-file . . .",
                Filter = $"Shorelines (*.rpd)|*.rpd|All Files(*.*)|*.*",
                InitialDirectory = ClassReturnPaths.GetFolder(),
                Multiselect = false,
                DefaultExt = "rpd"
            };

            if (ofd.ShowDialog() == WF.DialogResult.OK)
            {
#pragma warning disable CS8604 // Possible null reference argument.
                var fileName = ofd.FileName;
#pragma warning restore CS8604 // Possible null reference argument.

                ClassSchedules.SetReturnPathFile(fileName);
                ReturnPathDataFileName.Text = Path.GetFileNameWithoutExtension(fileName);
                bnReturnPathClear.IsEnabled = true;
            }
        }

        private void Button_ReturnPathClear(object c, RoutedEventArgs _1)
        {
            if (string.IsNullOrWhiteSpace(ClassSchedules.ReturnPathDataFile))
            {
                bnReturnPathClear.IsEnabled = false; // Should currently be disabled!
            }
            else if (MB.Yes(this, $"The schedule will not use a 'Shared Return Path'.\r\n\r\n{ClassSchedules.ReturnPathDataFile}\r\n\r\nDo you want to remove the selected return path now?", "Verify: The schedule does not use a 'Shared Return Path'"))
            {
                ClassSchedules.SetReturnPathFile("");
                bnReturnPathClear.IsEnabled = false;
                ReturnPathDataFileName.Text = "";
            }
        }

        private void Button_ReturnPathForm(object c, RoutedEventArgs _1)
        {
            if (MainWindow.Object.WndDocuments.WndReturnPaths.IsVisible)
            {
                MainWindow.Object.WndDocuments.WndReturnPaths.Hide();
            }
            else
            {
                MainWindow.Object.WndDocuments.Show(); // !!! This step is required to open the Return-Path Form !!! ???
                MainWindow.Object.WndDocuments.Hide();

                MainWindow.Object.WndDocuments.WndReturnPaths.Owner = this;

                MainWindow.Object.WndDocuments.WndReturnPaths.Show();
            }
        }

        private async void Button_Resets(object c, RoutedEventArgs _1)
        {
            if (ClassData.InvalidStartPoints.Count > 0)
            {
                await CheckForInvalidStartPoints();
            }

            await CheckForResets();
        }

        private async void Button_Reset(object c, RoutedEventArgs _1)
        {
            await ResetTracing();
        }

        private async void Button_UseShorelineStartPoint(object c, RoutedEventArgs _1)
        {
            string reason;

            if (ClassShorelineTrace.Shorelines.Count == 0)
            {
                reason = $"There are no shorelines loaded.";
            }
            else if (ClassShorelineTrace.Shoreline.Points.Count == 0)
            {
                reason = "The shoreline is empty.";
            }
            else if (ClassShorelineTrace.Shoreline.IsClosed())
            {
                reason = $"The shoreline path is closed.";
            }
            else if (ClassShorelineTrace.Shoreline.HasEND())
            {
                reason = $"The shoreline is marked with an 'END'.";
            }
            else
            {
                var latLon = ClassShorelineTrace.Shoreline.Points[0].Split(',', StringSplitOptions.TrimEntries);

                if (latLon.Length == 2 && ClassGlobal.GetLatLon(latLon[0], latLon[1], out double lat, out double lon))
                {
                    await SetStartPoint(lat, lon);
                    return;
                }

                reason = $"Invalid shoreline start-point '{ClassShorelineTrace.Shoreline.Points[0]}'.";
            }

            _ = MB.OK(this, reason, "Could not use an existing shoreline");

            bnUseShorelineStartPoint.IsEnabled = false;
        }

        private async void Button_SetStartingDirection(object c, RoutedEventArgs _1)
        {
            if (ClassShorelineTracerData.StartPoint != null)
            {
                var p = ClassShorelineTracerData.StartPoint;

                MainWindow.Object.SetPlotCenter(p.Lat, p.Lon);
                await MainWindow.Object.RedrawAllAsync();

                MainWindow.Object.DirectionType = MainWindow.DIRECTION_ANGLE.StartPoint;

                ClassSchedules.GetShorelineStartingAngle = true;

                bnSetStartingAngle.Background = Brushes.LightGreen;
                bnSetStartingAngle.IsEnabled = true;

                while (ClassSchedules.GetShorelineStartingAngle)
                {
                    await Delay("@D59.105", 1000);
                }

                await VerifyShorelineData();
                await MainWindow.Object.RedrawAllAsync();
                Activate();
                Show();
            }
            else
            {
                bnSetStartingAngle.Content = $"Angle...";
                bnSetStartingAngle.IsEnabled = false;
            }
        }

        private async void Button_SetResumeDirection(object c, RoutedEventArgs _1)
        {
            if (await MainWindow.Object.GotoTraceEndPoint())
            {
                MainWindow.Object.DirectionType = MainWindow.DIRECTION_ANGLE.ResumePoint;

                ClassSchedules.GetShorelineTracingAngle = true;
                ClassShorelineTracerData.ResumeTracingAngle = double.NaN;

                await MainWindow.Object.RedrawAllAsync();

                while (ClassSchedules.GetShorelineTracingAngle)
                {
                    await Delay("@D59.106", 1000);
                }

                await MainWindow.Object.RedrawAllAsync();
                await VerifyShorelineData();
                Activate();
                Show();
            }
        }

        private async void Button_SetStartPoint(object c, RoutedEventArgs _1)
        {
            ClassSchedules.GetShorelineTracingAngle = true;
            ClassSchedules.GetShorelineStartPoint = true;
            MainWindow.Object.SetStartPoint = true;

            while (MainWindow.Object.SetStartPoint)
            {
                await Delay("@D59.107", 1000);
            }

            await VerifyShorelineData();
        }

        private void Button_GetScanlineProfile(object c, RoutedEventArgs _1)
        {
            WndSelectScanlineProfile wsp = new()
            {
                Owner = this
            };

            if ((bool)wsp.ShowDialog())
            {
                MainWindow.Object.WndSchedules.tbProfilePath.Text = wsp.SelectedScanlineFile;

                ClassShorelineTracerData.ScanlineProfileFile = wsp.SelectedScanlineFile;

                if (File.Exists(ClassShorelineTracerData.ScanlineProfileFile))
                {
                    ClassShorelineTracerData.IsModified = true;
                    try { ClassShorelineTracerData.Save(""); }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E59.108", ex.Message);
                    }

                    tbProfilePath.Text = ClassShorelineTracerData.ScanlineProfileFile;
                    tbProfilePath.Background = null;
                }
                else
                {
                    tbProfilePath.Text = "Undefined 'Scan-line' profile-file.";
                    tbProfilePath.Background = Brushes.Pink;
                }
            }
        }

        private async void Button_GotoStopPoint(object c, RoutedEventArgs _1)
        {
            bool goto_next = false;
            menuOptions.IsSubmenuOpen = false; // Because the 'goto stop-point' checkbox is being checked on the menu.

            var shoreline = ClassSchedules.GetSelectedShoreline();

            if (shoreline != null)
            {
                foreach (var key in ClassSchedules.Shorelines.Keys)
                {
                    if (goto_next)
                    {
                        if (!GetLatLon(key, out double lat, out double lon))
                            break;

                        MainWindow.Object.SetPlotCenter(lat, lon);
                        await MainWindow.Object.RedrawAllAsync();
                        break;
                    }
                    else if (shoreline.FileName == key)
                        goto_next = true;
                }
            }
        }

        private async void Button_GetMicroModelZipFile(object c, RoutedEventArgs _1)
        {
            try
            {
                MainWindow.Object.WndModels.Owner = this;

                if (MainWindow.Object.WndModels.IsVisible)
                {
                    MainWindow.Object.WndModels.Hide();
                }
                else
                {
                    MainWindow.Object.WndModels.Owner = this;
                    MainWindow.Object.WndModels.Show();

                    while (MainWindow.Object.WndModels.IsVisible)
                    {
                        await Delay("@D59.109", 1000);
                    }

                    await VerifyShorelineData();
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E59.110", $"Trainer_Open: {ex.Message}");
            }
        }

        private void Button_SelectCsvFile(object sender, RoutedEventArgs _1)
        {
            var n = cbShorelineFiles.Items.Count;

            if (n > 0)
            {
                if (sender is Button button)
                {
                    if (n == 1)
                    {
                        EnableSessionButtons(0);
                        UpdateShorelineDataGroup();
                    }
                    else switch (button.Name)
                        {
                            case "bnFirst":
                                EnableSessionButtons(0);
                                UpdateShorelineDataGroup();
                                break;

                            case "bnNext":
                                EnableSessionButtons(idx + 1);
                                UpdateShorelineDataGroup();
                                break;

                            case "bnPrior":
                                EnableSessionButtons(idx - 1);
                                UpdateShorelineDataGroup();
                                break;

                            case "bnLast":
                                EnableSessionButtons(n - 1);
                                UpdateShorelineDataGroup();
                                break;
                        }

                    cbShorelineFiles.SelectedIndex = idx;

                    if (cbShorelineFiles.SelectedItem is TextBlock item) // !!! cbShorelineFiles.SelectedItem: (string) 'shoreline-file' !!!
                    {
                        cbShorelineFiles.Text = item.Text; // (string) 'shoreline-file'
                    }
                }
            }
        }

        private void Button_OpenSessionFolder(object c, RoutedEventArgs _1)
        {
            try
            {
                if (cbShorelineFiles.SelectedIndex > -1)
                {
                    var currentFile = (string)cbShorelineFiles.SelectedItem;
                    var shorelinePath = ClassSchedules.Shorelines[currentFile].FilePath;

                    if (File.Exists(shorelinePath))
                    {
                        var folder = Path.GetDirectoryName(shorelinePath);

#pragma warning disable CS8604 // Possible null reference argument.
                        System.Diagnostics.Process.Start("Explorer.exe", $"\"{folder}\"").WaitForExit();
#pragma warning restore CS8604 // Possible null reference argument.
                    }
                    else
                    {
                        _ = MB.OK(this, $"File: '{Path.GetDirectoryName(shorelinePath)}'", "Could not open the directory");
                    }
                }
            }
            catch (Exception ex)
            {
                _ = MB.OK(this, ex.Message ?? "", "Could not open the Windows NotePad editor");
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Hide();
        }

        private void Button_DownloadSelectedShorelineTiles(object c, RoutedEventArgs _1)
        {
            menuOptions.IsSubmenuOpen = false; // Because the 'Draw Scan line' checkbox is being checked on the menu.
            MainWindow.Object.WndClassifier.DownloadShorelineTiles(true);
        }

        private void Button_StopDownloadingTiles(object c, RoutedEventArgs _1)
        {
            menuOptions.IsSubmenuOpen = false;
            MainWindow.Object.ShouldTerminate = true;
        }

        private async void Button_RenameShorelines(object c, RoutedEventArgs _1)
        {
            const string header = "Could not rename the schedule's shorelines";

            if (string.IsNullOrWhiteSpace(ClassSchedules.GroupName))
            {
                _ = MB.OK(this, "The 'Group Name' is undefined.", header);
            }
            else if (MB.Yes(this,
                "Warning: Use this option to\r\n" +
                "rename non-scheduled shorelines\r\n" +
                "to the scheduled shoreline format.\r\n\r\n" +
                "Format: 'sessions-folder'\\'group-name'\\'session'\\'session'.*\r\n" +
                " wherein, session is the shoreline start-point (lat,lon).\r\n\r\n" +
                "The program will rename the schedule's shoreline files and session folders from their current name to that of the above format.\r\n\r\n" +
                "Do you want to rename the shoreline now?", "Verify: Rename the scheduled shorelines")
            )
            {
                var renameListPath = $"{GetDocumentFolder()}\\Shoreline file rename.list";

                // Save list to file.

                try
                {
                    ClassSchedules.MakeShorelineRenameList(this, renameListPath);
                }
                catch (Exception ex)
                {
                    _ = MB.OK(this, ex.Message, header);
                    return;
                }

                // Show the list in a text editor . . . NotePad ('cause the text form is so . . . ''LITE'' . . .).

                _ = MB.OK(this,
                    "The program will open the 'shoreline rename list' in the Windows NotePad editor.\r\n\r\n" +
                    "Each line contains: 'oldFile' | 'newFilePath'\r\n\r\n" +
                    "Review the list and close the edit.\r\n\r\n" +
                    "Please, do not edit the list.\r\n\r\n" +
                    "On closing the editor,  the program will ask if you want to rename the files."
                    , "Review the shoreline rename list"
                );

                try
                {
                    System.Diagnostics.Process.Start("NotePad.exe", $"\"{renameListPath}\"").WaitForExit();
                }
                catch (Exception ex)
                {
                    _ = MB.OK(this, ex.Message, "Could not open the NotePad editor");
                    return;
                }

                Show(); // !!! Restore the form !!!
                Activate();

                if (MB.Yes(this, "Do you want to rename the files now?", "Verify, rename the schedules's shoreline files"))
                {
                    try
                    {
                        await RenameScheduleShorelines(renameListPath);
                        _ = MB.OK(this, $"Completed", "Rename schedule shore files");
                    }
                    catch (Exception ex)
                    {
                        _ = MB.OK(this, ex.Message, header);
                    }
                }
            }
        }

        /// <summary>
        /// Renames the schedule's shorelines by the rename list, a line 'oldFile' | 'newFilePath' each:
        /// moves the old session's files (old-name.*) to the new session folder under the new name,
        /// points the schedule's shoreline at them, deletes the old folder once it is empty, then saves
        /// and re-opens the schedule so that its shorelines go by their new names.
        /// </summary>
        private async Task RenameScheduleShorelines(string renameListPath)
        {
            ClassSession.Close();

            foreach (var line in await File.ReadAllLinesAsync(renameListPath))
            {
                var files = line.Split('|', StringSplitOptions.TrimEntries);

                if (files.Length != 2)
                    continue;

                var oldFile = files[0].Trim('\'');
                var newFile = files[1].Trim('\'');
                var oldName = Path.GetFileNameWithoutExtension(oldFile);
                var newName = Path.GetFileNameWithoutExtension(newFile);
                var oldFolder = Path.GetDirectoryName(oldFile)!;
                var newFolder = Path.GetDirectoryName(newFile)!;

                Directory.CreateDirectory(newFolder);

                foreach (var file in Directory.GetFiles(oldFolder, oldName + ".*"))
                    File.Move(file, Path.Combine(newFolder, newName + Path.GetFileName(file)[oldName.Length..]));

                foreach (var shoreline in ClassSchedules.Shorelines.Values)
                {
                    if (string.Equals(shoreline.FilePath, oldFile, StringComparison.InvariantCultureIgnoreCase))
                    {
                        shoreline.FileName = newName;
                        shoreline.FilePath = newFile;
                    }
                }

                if (Directory.GetFileSystemEntries(oldFolder).Length == 0)
                    Directory.Delete(oldFolder);
            }

            ClassSchedules.IsModified = true;

            if (!await ClassSchedules.Save(""))
                throw new Exception("Could not save the revised schedule.");

            await ReopenSchedule();
        }

        private async void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
        {
            if (IsReady)
            {
                if (IsVisible)
                {
                    ClassMode.Current = MODE.Schedules;

                    MainWindow.Object.WndModels.Hide();
                    ClassData.TracingResetList.Clear();
                    ClassData.InvalidStartPoints.Clear();

                    bnReset.Visibility = Visibility.Hidden;
                    bnResets.Visibility = Visibility.Hidden;

                    if (string.IsNullOrWhiteSpace(DefaultSettings.ScheduleFile))
                    {
                        tbProgressShoreline.Text = "Status: The schedule is undefined.";
                    }
                    else // Open and verify the last-opened schedule!
                    {
                        try
                        {
                            await OpenSchedule(DefaultSettings.ScheduleFile);
                            undefinedScheduleWait.Visibility = Visibility.Hidden;
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.111", $"WndSchedules.ScheduleOpen: {ex.Message} '{DefaultSettings.ScheduleFile}'");
                        }
                    }

                    ClassReturnPaths.Clear(); // in case the last-opened schedule was not the current schedule.

                    // Highlight the last-selected-shoreline's file name.

                    cbShorelineFiles.SelectedIndex = -1;
                    cbShorelineFiles.SelectedItem = Path.GetFileNameWithoutExtension(DefaultSettings.SelectedShorelineFile); // Verify() automatically called here by the program.

                    if (File.Exists(ClassSchedules.ReturnPathDataFile))
                    {
                        ReturnPathDataFileName.Text = Path.GetFileNameWithoutExtension(ClassSchedules.ReturnPathDataFile);
                        bnReturnPathClear.IsEnabled = true;
                        try
                        {
                            ClassReturnPaths.Load(ClassSchedules.ReturnPathDataFile); // Load the selection into the 'ClassReturnPaths.Return' list.
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.112", $"WndSchedules ClassReturnPaths.Load: {ex.Message} '{ClassSchedules.ReturnPathDataFile}'");
                        }
                    }
                    else // path undefined OR the file does not exist!
                    {
                        SetReturnPathFile("");
                        bnReturnPathClear.IsEnabled = false;
                        ReturnPathDataFileName.Text = "";
                    }

                    // Initially: Select the first shoreline that is not tracing-completed!

                    for (var i = 0; i < cbShorelineFiles.Items.Count; i++)
                    {
                        var shoreline = (string)cbShorelineFiles.Items[i];

                        if (ClassSchedules.Shorelines[shoreline].TracingStatus != TRACING_STATUS.IsClosed)
                        {
                            cbShorelineFiles.SelectedIndex = i; // This SELECTION also triggers a call to Verify() !!!
                            break;
                        }
                    }

                    // Options

                    xbSaveShorelineByMinutes.IsChecked = false;
                    tbSaveShorelineInterval.Text = $"{DefaultSettings.SaveShorelineInterval}";
                    SaveShorelineInterval = DefaultSettings.SaveShorelineInterval;

                    xbDrawScanlineRectangle.IsChecked = DefaultSettings.DrawScanRectangle;
                    xbDrawStopPoint.IsChecked = DefaultSettings.DrawStopPoint;
                    xbDrawScanline.IsChecked = DefaultSettings.DrawScanline;

                    ClassScanlines.DrawScanlineRectangle = DefaultSettings.DrawScanRectangle;
                    ClassScanlines.DrawScanline = DefaultSettings.DrawScanline;

                    MaxPasses = DefaultSettings.MaxPasses;

                    tbMaxPasses.Text = $"{MaxPasses}"; // Note: MaxPasses is not a work-stopper.

                    MinShoreline = DefaultSettings.MinShoreline;
                    MaxShoreline = DefaultSettings.MaxShoreline;

                    if (MaxShoreline == 0)
                        MaxShoreline = (ushort)ClassSchedules.Shorelines.Count;

                    tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}.";
                    tbShorelinesToTrace.Text = $"{MinShoreline},{MaxShoreline}";

                    MainWindow.Object.UpdateTrainerClassifierMenus();

                    await MainWindow.Object.RedrawAllAsync();

                    timerUpdateControls.Start();
                }
                else
                {
                    MainWindow.Object.WndDocuments.WndReturnPaths.Hide();
                    await MainWindow.Object.RedrawAllAsync();
                    timerUpdateControls.Stop();
                }
            }
        }
    }
}
