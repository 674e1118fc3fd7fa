/*
 * Runs and controls shoreline tracing schedules from the schedule window's menu, buttons and check
 * boxes. Schedule_Start first pairs each shoreline with the next one, taking the next one's saved
 * start point as its stop point. It then runs up to MaxPasses passes over a range of shorelines:
 * for each shoreline it checks the status, session folder, model and scan-line profile, waits for
 * an Internet connection, traces and saves. The loops keep polling the shared flags IsStarted,
 * IsPaused and ClassSchedules.IsTracing, which the pause, skip and stop handlers change while a
 * run is in progress. The check-box handlers copy their state into static settings and redraw the
 * main window, and the combo-box handler waits on ShorelineChangeBusy so that shoreline changes do
 * not overlap.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Reflection.Metadata;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;
using static System.Net.Mime.MediaTypeNames;
using Image = System.Windows.Controls.Image;
using System.Windows.Forms;

#pragma warning disable IDE1006, IDE0051, IDE0059, IDE0060, CA1050, CA1707, CA1806, CA1861, CA2007, CA2211

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndSchedules.xaml
    /// </summary>
    public partial class WndSchedules : Window
    {
        /// <summary>
        /// The start button was pressed
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Start(object c, RoutedEventArgs _1)
        {
            // IsStarted is the flag that every wait and loop below polls, so it is set before the
            // first await; the next lines stop drawing schedule shorelines, clear the combo
            // selection and empty the current session before the run begins.
            IsStarted = true;
            updatingScheduleWait.Visibility = Visibility.Visible;
            MainWindow.Object.DrawScheduleShorelines = false;
            cbShorelineFiles.SelectedIndex = -1;
            MainWindow.Object.SetSession("", "");
            Show();
            MainWindow.Object.SetStatus("Starting the shoreline tracing schedule . . .");
            // While the run is in progress only Skip and Stop stay enabled, so the other buttons
            // cannot open, close or restart a schedule under the running loop.
            bnScheduleReopen.IsEnabled = false;
            bnScheduleStart.IsEnabled = false;
            bnScheduleClose.IsEnabled = false;
            bnScheduleOpen.IsEnabled = false;
            bnScheduleSkip.IsEnabled = true;
            bnScheduleStop.IsEnabled = true;
            menuNew.IsEnabled = false;
            // iPass is raised at the top of each pass, so pass numbers shown to the user start at
            // 1.
            int iPass = 0;
            // The outer pass loop requires ClassSchedules.IsTracing to stay true, and each
            // shoreline step checks it again; clearing it ends the run after the current step.
            Shoreline_Tracer_Library.ClassSchedules.IsTracing = true;
            ClassData.TracingResetList.Clear();
            ClassMode.Current = MODE.Schedules;
            ClassData.InvalidStartPoints.Clear();
            pbProgressShoreline.Value = 0;
            // The bar's range is the shoreline count, because its value is later set to the index
            // of the shoreline being traced.
            pbProgressShoreline.Maximum = ClassSchedules.Shorelines.Count;
            SetProgress($"\r\n{DateTime.Now}: Scheduled shoreline tracing started.");
            MainWindow.Object.SetStatus("Started the scheduled shoreline tracing . . .");

            #region Set the start and stop points

            //Get the tracing start and stop points . . .  
            int nShorelines = ClassSchedules.Shorelines.Count;
            // Holds a stop point for each shoreline name, made from the start point of the next
            // shoreline in the list. For shorelines A, B and C, A stops at B's start and B stops
            // at C's start; the last shoreline gets no entry.
            Dictionary<string, ClassShorelineStopPoint> StopPoints = new Dictionary<string, ClassShorelineStopPoint>();
            //Get the tracing sessions . . . 
            List<string> shorelines = ClassSchedules.Shorelines.Keys.ToList();
            string sessionsFolder = ClassData.GetSessionsFolder();
            try
            {
                // Session files are expected at sessions folder, group name, shoreline name, then
                // the shoreline name with the .stdf extension.
                string sessionFolder = $"{sessionsFolder}\\{ClassSchedules.GroupName}";
                if (!Directory.Exists(sessionFolder))
                {
                    MB.OK(this, "ClassShorelineTracerData.Load(file1): Could not find the folder:\r\n'" + sessionFolder + "'", "Could not get the shoreline tracing data");
                    SetShorelinesGroupVisibility();
                    await ScheduleStop();
                    return;
                }

                // The loop stops one short of the count so that every index has a successor; with
                // zero or one shoreline the body never runs and StopPoints stays empty. iShoreline
                // is a field, and the pass loop reuses it later.
                for (iShoreline = 0; iShoreline < nShorelines - 1; iShoreline++)
                {
                    string firstName = shorelines[(ushort)iShoreline];
                    string lastName = shorelines[(ushort)iShoreline + 1];
                    string file1 = $"{sessionFolder}\\{firstName}\\{firstName}.stdf";
                    string file2 = $"{sessionFolder}\\{lastName}\\{lastName}.stdf";
                    // Session data is cleared before each Load, here for file1 and again before
                    // file2, so each file is read into an empty state.
                    MainWindow.Object.WndSchedules.ClearSessionData();
                    // Both files must exist before either one is loaded. Each failure below
                    // follows the same path: a message, restoring the group visibility,
                    // ScheduleStop and return, so no pass runs on a partial stop-point table.
                    if (!File.Exists(file1))
                    {
                        MB.OK(this, "ClassShorelineTracerData.Load(file1): Could not find the file:\r\n'" + file1 + "'", "Could not get the shoreline tracing start-point");
                        SetShorelinesGroupVisibility();
                        await ScheduleStop();
                        return;
                    }
                    else if (!File.Exists(file2))
                    {
                        MB.OK(this, "ClassShorelineTracerData.Load(file2): Could not find the file:\r\n'" + file2 + "'", "Could not get the shoreline tracing stop-point");
                        SetShorelinesGroupVisibility();
                        await ScheduleStop();
                        return;
                    }

                    //Get the name and a sequence of latitudes and longitudes from the first file . . . 
                    try
                    {
                        // Load fills the static ClassShorelineTracerData, and its StartPoint is
                        // read back right after.
                        ClassShorelineTracerData.Load(file1);
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, $"ClassShorelineTracerData.Load(file1): {ex.Message}" + "\r\n'" + file1 + "'", "Could not get the shoreline tracing stop-points");
                        SetShorelinesGroupVisibility();
                        await ScheduleStop();
                        return;
                    }

                    // The first file's start point only has to exist; its value is not kept,
                    // because the stop point comes from the second file.
                    if (ClassShorelineTracerData.StartPoint == null)
                    {
                        MB.OK(this, "The start-point is undefined: '" + file1 + "'", "Could not get the shoreline tracing stop-points");
                        SetShorelinesGroupVisibility();
                        await ScheduleStop();
                        return;
                    }
                    MainWindow.Object.WndSchedules.ClearSessionData();

                    //Get the name and a sequence of latitudes and longitudes from the second file . . . 
                    try
                    {
                        ClassShorelineTracerData.Load(file2);
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, "ClassShorelineTracerData.Load(file2): " + ex.Message, "Could not get the shoreline tracing start-point");
                        SetShorelinesGroupVisibility();
                        await ScheduleStop();
                        return;
                    }


                    ClassShorelineStartPoint shorelineStartPoint = ClassShorelineTracerData.StartPoint;
                    if (shorelineStartPoint == null)
                    {
                        MB.OK(this, "The start-point is undefined: '" + file2 + "'", "Could not get the shoreline tracing start-point");
                        SetShorelinesGroupVisibility();
                        await ScheduleStop();
                        return;
                    }

                    // The second shoreline's start coordinates become the first shoreline's stop
                    // point, stored under the first shoreline's name.
                    ClassShorelineStopPoint stopPoint = new ClassShorelineStopPoint(shorelineStartPoint.Lat, shorelineStartPoint.Lon);
                    StopPoints.Add(firstName, stopPoint);
                }
            }
            catch (Exception ex)
            {
                // Catches any other exception thrown while pairing, such as one from the file or
                // directory calls, logs it and ends the run the same way as above.
                Log.Write(true, "@E59.002", ex.Message);
                MB.OK(this, ex.Message, "Could not get the shoreline tracing stop-points");
                SetShorelinesGroupVisibility();
                await ScheduleStop();
                return;
            }

            #endregion Set the start and stop points

            // Each pass traces the inclusive index range MinShoreline..MaxShoreline, up to the last
            // shoreline (a MaxShoreline of 0 stands for the shoreline count). The outer loop stops
            // after MaxPasses passes, or sooner when tracing is cleared or the schedule is no
            // longer started.
            tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}.";
            while (ClassSchedules.IsTracing && IsStarted && iPass < MaxPasses)
            {
                // The pass counter is raised before the pause wait, so a pass that is stopped
                // while paused is numbered but traces nothing.
                iPass++;
                // While paused the loop checks once a second; the wait ends when Schedule_Pause
                // clears IsPaused or the schedule is stopped.
                if (IsPaused && IsStarted)
                {
                    while (IsPaused && IsStarted)
                    {
                        await ClassGlobal.Delay("@D59.003", 1000);
                    }
                }
                // Stopping during the pause leaves the pass loop before any shoreline is touched.
                if (!IsStarted)
                {
                    break;
                }

                pbProgressShoreline.Value = 0;
                // During a pass the bar runs in indeterminate mode; its value is still set for
                // each shoreline below.
                pbProgressShoreline.IsIndeterminate = true;

                // Indexes are capped both by MaxShoreline and by the real count: with MinShoreline
                // 2, MaxShoreline 5 and four shorelines, only indexes 2 and 3 are traced.
                for (iShoreline = MinShoreline; iShoreline <= MaxShoreline && iShoreline < nShorelines; iShoreline++)
                {
                    await SetSchedulePassText(iPass, "");
                    // Clearing ClassSchedules.IsTracing ends this pass, and the outer while
                    // condition then ends the run.
                    if (!ClassSchedules.IsTracing)
                    {
                        break;
                    }

                    // Pausing is checked again for each shoreline, so a pause takes effect between
                    // shorelines as well as between passes.
                    if (IsPaused && IsStarted)
                    {
                        while (IsPaused && IsStarted)
                        {
                            await ClassGlobal.Delay("@D59.004", 1000);
                        }
                    }
                    if (!IsStarted) { break; }

                    pbProgressShoreline.Value = iShoreline;
                    tbProgressShoreline.Background = null;
                    // Clearing the selection first means that selecting the same shoreline again
                    // still counts as a change. The wait on ShorelineChangeBusy below lets any
                    // shoreline change started by that selection finish before this shoreline's
                    // data is used.
                    cbShorelineFiles.SelectedIndex = -1;
                    cbShorelineFiles.SelectedItem = shorelines[iShoreline];

                    while (ShorelineChangeBusy)
                    {
                        await ClassGlobal.Delay("@D59.005", 100);
                    }
                    string shorelineName = shorelines[iShoreline];
                    // A null value is only logged, and the shoreline is skipped.
                    scheduleShoreline = ClassSchedules.Shorelines[shorelineName];
                    if (scheduleShoreline == null)
                    {
                        Log.Write(true, "@E59.006", "WndSchedules.Schedule_Start: key='" + shorelineName + "' returned an empty schedule.");
                    }
                    else if (scheduleShoreline.TracingStatus == TRACING_STATUS.CanTrace)
                    {
                        // A shoreline whose state is already closed is not traced: its status
                        // becomes IsClosed, the auto-close controls are swapped for the closed
                        // marker, and the step only reports it.
                        if (scheduleShoreline.State == SHORELINE_STATE.IsClosed)
                        {
                            string message = $"Status: shoreline {iShoreline} of {nShorelines}, {shorelineName} << Tracing has ended. Close path.";
                            scheduleShoreline.TracingStatus = TRACING_STATUS.IsClosed;
                            ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                            bdAutoCloseTrace.Visibility = Visibility.Collapsed;
                            bdClosed.Visibility = Visibility.Visible;
                            xbAutoCloseTrace.IsChecked = false;
                            MainWindow.Object.SetStatus(message);
                            tbProgressShoreline.Text = message;
                            SetProgress(message);
                            await ClassGlobal.Delay("@D59.007", 100);
                        }
                        else if (!Directory.Exists(ClassSession.SessionFolder))
                        {
                            scheduleShoreline.TracingStatus = TRACING_STATUS.Stopped;
                            ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                            ShouldReset(scheduleShoreline);
                            string message = $"Status: shoreline {iShoreline} of {nShorelines}, {shorelineName} << Stopped tracing.\r\nCould not find the sesson folder: '{ClassSession.SessionFolder}'";
                            MainWindow.Object.SetStatus(message);
                            tbProgressShoreline.Text = message;
                            SetProgress(message);
                            await ClassGlobal.Delay("@D59.008", 100);
                        }
                        else
                        {
                            string model = ClassModels.MicroModelZipFile;
                            if (!File.Exists(model))
                            {
                                scheduleShoreline.TracingStatus = TRACING_STATUS.Stopped;
                                ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                                ShouldReset(scheduleShoreline);
                                string message = $"Status: shoreline {iShoreline} of {nShorelines}, {shorelineName} << Stopped tracing.\r\nCould not find the model: {model}";
                                MainWindow.Object.SetStatus(message);
                                tbProgressShoreline.Text = message;
                                SetProgress(message);
                                await ClassGlobal.Delay("@D59.009", 100);
                            }
                            else if (File.Exists(ClassShorelineTracerData.ScanlineProfileFile) && !MainWindow.Object.WndClassifier.LoadScanlineProfile(ClassShorelineTracerData.ScanlineProfileFile))
                            {
                                scheduleShoreline.TracingStatus = TRACING_STATUS.Stopped;
                                ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                                ShouldReset(scheduleShoreline);
                                Log.Write(true, "@E59.010", $"Shoreline {iShoreline} of {nShorelines}, {shorelineName}. Could not the scan-line profile '{ClassShorelineTracerData.ScanlineProfileFile}'");
                                string message = $"Status: shoreline {iShoreline} of {nShorelines}, {shorelineName} << Stopped tracing.\r\nCould not find: '{ClassShorelineTracerData.ScanlineProfileFile}'";
                                MainWindow.Object.SetStatus($"Status: shoreline {iShoreline} of {nShorelines}, {shorelineName} << Stopped tracing.");
                                tbProgressShoreline.Text = message;
                                SetProgress(message);
                                await ClassGlobal.Delay("@D59.011", 100);
                            }
                            else
                            {
                                EnableAutoClose(scheduleShoreline);
                                // The tile tag is built from the scan size, for example ScanWidth
                                // 64 and ScanHeight 64 give "W64H64". When the model path does not
                                // contain that tag in any letter case, the model zip is parsed
                                // before tracing.
                                string tile = $"W{ClassData.ScanWidth}H{ClassData.ScanHeight}";
                                if (!model.Contains(tile, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    try
                                    {
                                        ClassModels.ParseZipFile(model);
                                    }
                                    catch (Exception ex)
                                    {
                                        scheduleShoreline.TracingStatus = TRACING_STATUS.Stopped;
                                        ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                                        ShouldReset(scheduleShoreline);
                                        string message = $"Status: shoreline {iShoreline} of {nShorelines}, {shorelineName} << Stopped tracing.\r\n{ex.Message}";
                                        MainWindow.Object.SetStatus(message);
                                        tbProgressShoreline.Text = message;
                                        SetProgress(message);
                                        await ClassGlobal.Delay("@D59.012", 100);
                                        // A parse failure marks this shoreline Stopped and moves
                                        // straight on to the next shoreline.
                                        continue;
                                    }
                                }

                                // The point count drives the UI: setting a resume direction needs
                                // at least two points, the header wording changes for exactly one
                                // point, and with no points the length is forced to zero.
                                int nStartPoints = ClassShorelineTrace.Shoreline.Points.Count;
                                bnSetResumeDirection.IsEnabled = (nStartPoints > 1);
                                string plural = nStartPoints == 1 ? "" : "s";

                                if (nStartPoints == 0)
                                {
                                    ClassShorelineTrace.Shoreline.Kilometers = 0;
                                }

                                // Kilometres are converted to nautical miles by the factor
                                // 0.5399568, so 10 km is shown as 5.400 nms.
                                gbShorelineData.Header = $"The selected shoreline group. point{plural} {nStartPoints}, length {ClassShorelineTrace.Shoreline.Kilometers:F3} kms, {ClassShorelineTrace.Shoreline.Kilometers * 0.5399568:F3} nms.";
                                string message1 = $"Tracing shoreline {iShoreline} of {nShorelines}, {shorelineName}";
                                MainWindow.Object.SetStatus($"Schedule pass {iPass}, {message1}");
                                tbProgressShoreline.Text = message1;
                                SetProgress(message1);
                                await ClassGlobal.Delay("@D59.013", 100);
                                // When no stop point exists, as for the last shoreline,
                                // SetStopPoint is called without coordinates and stopPoint stays
                                // null when it is passed to StartTracingShoreline below.
                                if (StopPoints.TryGetValue(shorelineName, out ClassShorelineStopPoint stopPoint))
                                {
                                    ClassShorelineTracerData.SetStopPoint(stopPoint.Lat, stopPoint.Lon);
                                }
                                else
                                {
                                    ClassShorelineTracerData.SetStopPoint();
                                }

                                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
                                // ClassData.IsTracing is the per-shoreline flag that Schedule_Skip
                                // clears; it is separate from ClassSchedules.IsTracing, which
                                // controls the whole schedule.
                                ClassData.IsTracing = true;
                                // With no connection, the loop waits one second and then checks
                                // every five seconds. The progress box switches between yellow and
                                // pink on each check to show that it is still waiting, until a
                                // connection appears or the schedule is stopped.
                                if (!await ClassInternet.ConnectionExists())
                                {
                                    string message2 = "Tracing is waiting for an Internet connection . . .";
                                    MainWindow.Object.SetStatus($"Schedule pass {iPass}, {message2}");
                                    tbProgressShoreline.Background = Brushes.Yellow;
                                    tbProgressShoreline.Text = message2;
                                    SetProgress(message2);
                                    await ClassGlobal.Delay("@D59.014", 1000);
                                    while (IsStarted && ClassSchedules.IsTracing && !await ClassInternet.ConnectionExists())
                                    {
                                        await ClassGlobal.Delay("@D59.015", 5000);
                                        if (tbProgressShoreline.Background == Brushes.Yellow)
                                        {
                                            tbProgressShoreline.Background = Brushes.Pink;
                                        }
                                        else
                                        {
                                            tbProgressShoreline.Background = Brushes.Yellow;
                                        }
                                    }
                                    // The break needs both IsStarted and ClassSchedules.IsTracing
                                    // to be cleared; when either one is still set, the else branch
                                    // reports a resume and tracing goes on.
                                    if (!IsStarted && !ClassSchedules.IsTracing)
                                    {
                                        string message3 = "Tracing is stopped!";
                                        MainWindow.Object.SetStatus($"Schedule pass {iPass}, {message3}");
                                        tbProgressShoreline.Background = Brushes.Pink;
                                        tbProgressShoreline.Text = message3;
                                        SetProgress(message3);
                                        await ClassGlobal.Delay("@D59.016", 100);
                                        // This break leaves only the shoreline loop; the outer
                                        // while then checks the flags again.
                                        break;
                                    }
                                    else
                                    {
                                        string message4 = $"Resumed shoreline {iShoreline} of {nShorelines}:  {shorelineName}";
                                        MainWindow.Object.SetStatus($"Schedule pass {iPass}, {message4}");
                                        tbProgressShoreline.Text = message4;
                                        SetProgress(message4);
                                        await ClassGlobal.Delay("@D59.017", 100);
                                    }
                                }
                                // The start point is read from the static tracer data as it stands
                                // after this shoreline was selected.
                                ClassShorelineStartPoint shorelineStartPoint = ClassShorelineTracerData.StartPoint;
                                // On a false result the pass ends if schedule tracing was cleared.
                                // Otherwise the shoreline is marked Stopped and ShouldTerminate,
                                // which Schedule_Skip sets, is cleared before the next shoreline
                                // starts.
                                if (!await MainWindow.Object.StartTracingShoreline(shorelineStartPoint, stopPoint))
                                {
                                    if (!ClassSchedules.IsTracing)
                                    {
                                        break;
                                    }
                                    scheduleShoreline.TracingStatus = TRACING_STATUS.Stopped;
                                    ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                                    ShouldReset(scheduleShoreline);
                                    string message5 = $"Status: shoreline {iShoreline} of {nShorelines}:  {shorelineName} << Stopped tracing.";
                                    MainWindow.Object.ShouldTerminate = false;
                                    MainWindow.Object.SetStatus(message5);
                                    tbProgressShoreline.Text = message5;
                                    SetProgress(message5);
                                    await ClassGlobal.Delay("@D59.018", 100);
                                }
                                // The saves run whether tracing succeeded or not, in this order:
                                // schedule session data, tracer data, then shorelines. Each
                                // failure is only logged, so one failed save does not end the
                                // schedule.
                                try
                                {
                                    string scheduleSessionDataFile = ClassSchedules.GetSessionDataFile();
                                    await ClassData.Save(scheduleSessionDataFile);
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E59.019", "WndSchedules.Schedule_Start: " + ex.Message);
                                }
                                try
                                {
                                    ClassShorelineTracerData.Save("");
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E59.020", "WndSchedules.Schedule_Start: " + ex.Message);
                                }
                                MainWindow.Object.SaveShorelines();
                            }
                        }
                    }
                }
                // After each pass the text reads Finished while either flag is still set, and
                // Terminated only when both IsStarted and ClassSchedules.IsTracing are cleared.
                if (ClassSchedules.IsTracing || IsStarted)
                {
                    await SetSchedulePassText(0, "Finished.");
                }
                else
                {
                    await SetSchedulePassText(0, "Terminated.");
                }
                pbProgressShoreline.IsIndeterminate = false;
                pbProgressShoreline.Value = 0;
            }
            // The bar is reset again here because a break before the shoreline loop skips the
            // reset at the end of the pass.
            pbProgressShoreline.IsIndeterminate = false;
            pbProgressShoreline.Value = 0;
            // These final steps run on every exit from the pass loop, but the early returns during
            // pairing skip Verify.
            SetShorelinesGroupVisibility();
            await ScheduleStop();
            await Verify();
        }

        /// <summary>
        /// The skip button was pressed
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Skip(object c, RoutedEventArgs _1)
        {
            // Skipping needs a current shoreline name. It clears only the per-shoreline
            // ClassData.IsTracing and sets ShouldTerminate, so the schedule loop carries on with
            // the next shoreline.
            if (!string.IsNullOrWhiteSpace(ClassSchedules.ShorelineName))
            {
                Shoreline_Tracer_Library.ClassData.IsTracing = false;
                // Each of the three one-second delays gives the running trace time to see the
                // flags before the status is changed and the shorelines are saved.
                await ClassGlobal.Delay("@D59.021", 1000);
                MainWindow.Object.ShouldTerminate = true;
                await ClassGlobal.Delay("@D59.022", 1000);
                try
                {
                    // Marking the shoreline Stopped keeps later passes from tracing it again,
                    // since they process only CanTrace shorelines; any exception, such as one from
                    // a missing entry, is ignored.
                    ClassSchedules.Shorelines[ClassSchedules.ShorelineName].TracingStatus = TRACING_STATUS.Stopped;
                }
                catch
                {
                    ;
                }
                await ClassGlobal.Delay("@D59.023", 1000);
                SetProgress("Status: " + ClassSchedules.ShorelineName + " << Skipped this shoreline.");
                MainWindow.Object.SaveShorelines();
            }
        }

        /// <summary>
        /// The stop button was pressed
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Stop(object c, RoutedEventArgs _1)
        {
            // Ends a run by calling the same ScheduleStop that Schedule_Start calls on its error
            // and exit paths.
            await ScheduleStop();
        }

        /// <summary>
        /// The pause-button was toggled
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="e">The event args</param>
        void Schedule_Pause(object c, RoutedEventArgs e)
        {
            // The loops poll IsPaused once a second, so a pause or resume takes effect within
            // about a second; the button shows the action the next click will take.
            this.IsPaused = !this.IsPaused;
            if (IsPaused) { this.bnSchedulePause.Content = "Resume"; }
            else { this.bnSchedulePause.Content = "Pause"; }
        }

        /// <summary>
        /// Show the open sub-menu with statuses of opened schedules
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        void Schedule_SelectOpened(object c, RoutedEventArgs _1)
        {
            // Reopen is offered when a schedule is open or when either the current or the prior
            // schedule file exists; Save As needs at least one shoreline, and Save needs unsaved
            // changes.
            bnScheduleReopen.IsEnabled = (ClassSchedules.IsOpen || File.Exists(DefaultSettings.ScheduleFile) || File.Exists(DefaultSettings.PriorScheduleFile));
            bnScheduleSaveAs.IsEnabled = ClassSchedules.Shorelines.Count > 0;
            bnScheduleSave.IsEnabled = ClassSchedules.IsModified;
        }

        /// <summary>
        /// New request .
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_New(object c, RoutedEventArgs _1)
        {
            // Starts a new schedule through ScheduleNew.
            await ScheduleNew();
        }

        /// <summary>
        /// Open request.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Open(object c, RoutedEventArgs _1)
        {
            // The schedule submenu is closed before the awaited open begins; the save and close
            // handlers below follow the same order.
            menuSchedule.IsSubmenuOpen = false;
            await ScheduleOpen();
        }

        /// <summary>
        /// Re-open request.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Reopen(object c, RoutedEventArgs _1)
        {
            // Any exception from reopening, restoring the group visibility or resetting the pass
            // text is shown in a message box instead of leaving the async void handler.
            try
            {
                menuSchedule.IsSubmenuOpen = false;
                await ReopenSchedule();
                SetShorelinesGroupVisibility();
                // Pass 0 with empty text resets the pass display for the reopened schedule.
                await SetSchedulePassText(0, "");
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not re-open the schedule");
            }
        }

        /// <summary>
        /// Save as request.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_SaveAs(object c, RoutedEventArgs _1)
        {
            menuSchedule.IsSubmenuOpen = false;
            await ScheduleSaveAs();
        }

        /// <summary>
        /// Save request.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Save(object c, RoutedEventArgs _1)
        {
            menuSchedule.IsSubmenuOpen = false;
            await ScheduleSave("");
        }

        /// <summary>
        /// Close request.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        async void Schedule_Close(object c, RoutedEventArgs _1)
        {
            menuSchedule.IsSubmenuOpen = false;
            await ScheduleClose();
        }

        /// <summary>
        /// Edit current schedule request.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        void Schedule_Edit(object c, RoutedEventArgs _1)
        {
            menuSchedule.IsSubmenuOpen = false;
            // Uses the Windows Forms file dialog, starting in the schedules folder and filtering
            // for xml files by default.
            System.Windows.Forms.OpenFileDialog odShoreline = new System.Windows.Forms.OpenFileDialog
            {
                InitialDirectory = ClassSchedules.GetSchedulesFolder(),
                Title = "Open a schedule xml-file . . .",
                Filter = "Schedules (*.xml)|*.xml|All Files(*.*)|*.*",
                DefaultExt = "xml",
                FileName = ""
            };
            if (odShoreline.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // WaitForExit holds this handler, and the window's UI thread, until Notepad
                    // closes; an error starting Notepad is shown in a message box.
                    Process.Start("NotePad.exe", new[] { odShoreline.FileName }).WaitForExit();
                }
                catch (Exception ex)
                {
                    MB.OK(this, ex.Message, "Could not open the schedule in the editor");
                }
            }
        }

        /// <summary>
        /// Open-button was pressed.
        /// </summary>
        /// <param name="c">The call-back sender</param>
        /// <param name="_1">The event args</param>
        void Schedule_LogOpen(object c, RoutedEventArgs _1)
        {
            try
            {
                menuSchedule.IsSubmenuOpen = false;
                // The log is shown in Notepad, and deletion is offered only after Notepad has been
                // closed.
                string logFile = GetScheduleProgressLogFile();
                Process.Start("NotePad.exe", new[] { logFile }).WaitForExit();
                if (MB.Yes(this, $"If you have read the log-file and do not need it\r\nthen you can delete it.\r\n\r\n'{logFile}'\r\n\r\nDo you want to delete the log-file now?", "Option: Delete the schedule's log-file"))
                {
                    try
                    {
                        // File.Delete does not throw for a missing file. When deletion fails, the
                        // error is logged and the log button stays enabled.
                        File.Delete(GetScheduleProgressLogFile());
                        bnScheduleLogOpen.IsEnabled = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E59.024", "WndSchedules.Schedule_LogDelete: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures to open the log, such as Notepad not starting, are logged only and are
                // not shown to the user.
                Log.Write(true, "@E59.025", "WndSchedules.Schedule_LogOpen: " + ex.Message);
            }
        }

        /// <summary>
        /// Draw start points CheckBox Changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        async void CheckBox_DrawScheduleStartPoints(object c, RoutedEventArgs _1)
        {
            // The choice is stored on the main window and the map is redrawn at once so it takes
            // effect.
            MainWindow.Object.DrawScheduleStartPoints = xbDrawScheduleStartPoints.IsChecked.Value;
            await MainWindow.Object.RedrawAsync();
        }

        /// <summary>
        /// Draw similar shorelines CheckBox Changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        async void CheckBox_DrawScheduleShorelines(object c, RoutedEventArgs _1)
        {
            MainWindow.Object.DrawScheduleShorelines = xbDrawScheduleShorelines.IsChecked.Value;
            await MainWindow.Object.RedrawAsync();
        }

        /// <summary>
        /// Save shorelines at a scheduled interval CheckBox Changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        void CheckBox_SaveShorelineInterval(object c, RoutedEventArgs _1)
        {
            // Switches the interval mode to points and restores the default interval.
            // PriorSaveCount is set to the current point count, so the count for the next save
            // starts from the points traced so far.
            xbSaveShorelineByMinutes.Content = "Points";
            tbSaveShorelineInterval.Text = DefaultSettings.SaveShorelineInterval.ToString();
            SaveShorelineInterval = DefaultSettings.SaveShorelineInterval;
            ClassShorelineTrace.PriorSaveCount = ClassShorelineTrace.Shoreline.Points.Count;
        }

        /// <summary>
        /// Create a stop point CheckBox.
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        async void CheckBox_DrawStopPoint(object c, RoutedEventArgs _1)
        {
            // The go-to-stop-point button is usable only while the stop point is drawn.
            DefaultSettings.DrawStopPoint = xbDrawStopPoint.IsChecked.Value;
            bnGotoStopPoint.IsEnabled = DefaultSettings.DrawStopPoint;
            await MainWindow.Object.RedrawAsync();
        }

        /// <summary>
        /// Draw rectangles around icebergs with many connected components CheckBox Changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        async void CheckBox_DrawScanlineRectangle(object c, RoutedEventArgs _1)
        {
            // The setting goes both to the scan-line code that draws and to the saved defaults,
            // then the map is redrawn.
            Shoreline_Tracer_Library.ClassScanlines.DrawScanlineRectangle = xbDrawScanlineRectangle.IsChecked.Value;
            DefaultSettings.DrawScanRectangle = xbDrawScanlineRectangle.IsChecked.Value;
            await MainWindow.Object.RedrawAsync();
        }

        /// <summary>
        /// The iceberg island-sequencing CheckBox Changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        void CheckBox_IslandSequence(object c, RoutedEventArgs _1)
        {
            // Island sequencing allows only one of the two buttons: adding an existing shoreline
            // when it is on, creating and appending a stop point when it is off; its border is
            // shown only while it is on.
            ClassSchedules.IslandSequence = xbIslandSequence.IsChecked.Value;
            bnCreateAppendStop.IsEnabled = !ClassSchedules.IslandSequence;
            bnAddExisting.IsEnabled = ClassSchedules.IslandSequence;
            if (ClassSchedules.IslandSequence)
            {
                bdIslandSequence.Visibility = Visibility.Visible;
            }
            else
            {
                bdIslandSequence.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Auto-close trace CheckBox Changed event
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        void CheckBox_AutoCloseTrace(object c, RoutedEventArgs _1)
        {
            // The tracer data is flagged as modified so the auto-close choice is treated as an
            // unsaved change.
            ClassShorelineTracerData.AutoCloseTrace = xbAutoCloseTrace.IsChecked.Value;
            ClassShorelineTracerData.IsModified = true;
        }

        /// <summary>
        /// Draw scan-lines CheckBox Changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        async void CheckBox_DrawScanline(object c, RoutedEventArgs _1)
        {
            // Like the scan-line rectangle option, the value goes to both the defaults and the
            // scan-line drawing code before redrawing.
            DefaultSettings.DrawScanline = xbDrawScanline.IsChecked.Value;
            Shoreline_Tracer_Library.ClassScanlines.DrawScanline = xbDrawScanline.IsChecked.Value;
            await MainWindow.Object.RedrawAsync();
        }

        /// <summary>
        /// The opened-schedules combo-box was changed
        /// </summary>
        /// <param name="c">The call-back sender.</param>
        /// <param name="_1">The event args</param>
        async void ComboBox_ShorelinesChanged(object c, SelectionChangedEventArgs _1)
        {
            // Changes are handled only once the window is ready. The first wait lets a change
            // already in progress finish, and the second waits for the one started here.
            if (IsReady)
            {
                while (ShorelineChangeBusy)
                {
                    await ClassGlobal.Delay("@D59.026", 100);
                }
                // The selected index passed here can be -1, because Schedule_Start clears the
                // selection before selecting a shoreline by name.
                EnableSessionButtons(cbShorelineFiles.SelectedIndex);
                await ChangeShorelines();
                while (ShorelineChangeBusy)
                {
                    await ClassGlobal.Delay("@D59.027", 100);
                }
                // The full redraw is skipped while the verification border is visible.
                if (bdVerifying.IsVisible == false)
                {
                    await MainWindow.Object.RedrawAllAsync();
                }
            }
        }
    }
}
