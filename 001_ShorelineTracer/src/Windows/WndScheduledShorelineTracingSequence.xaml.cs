using Microsoft.AppCenter.Analytics;
using Microsoft.Win32;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/* --------------------------------------------------------------------------------------------------------------------
'> Used during Shoreline Tracing, this is the <WIZARD> "Scheduled Shoreline Tracing Sequence" window.
*/

namespace Shoreline_Tracer.Windows
{
    public partial class WndScheduledShorelineTracingSequence : Window
    {
        private readonly ClassLog Log = new("WndScheduledShorelineTracingSequence");

        // Settings of the last window use
        protected Settings DefaultSettings = new();

        // --- Constructor ---
        public WndScheduledShorelineTracingSequence()
        {
            InitializeComponent();
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            //:Input
            //. Z = help
            if (e.Key == Key.Z)
            {
                ClassHelp.Show(nameof(WndScheduledShorelineTracingSequence));
                e.Handled = true;
            }
        }

        // --- Method ---
        private async Task StopAppendingToSequence()
        {
            // Disabling Stop first is the signal Button_Append checks after its wait loop; with
            // Stop still enabled it would go on to the next start point.
            bnStop.IsEnabled = false;

            // The main window ends the trace, so IsScheduledShorelineTracingSequenceStarted clears
            // and the wait loops in Button_Append and Button_AddStopPoint can exit.
            MainWindow.Object.ScheduledShorelineTracingSequenceStop();

            // Buttons
            bnStopPoint.IsEnabled = ClassSchedules.Shorelines.Count > 0;
            // Appending is only possible while a schedule file is open; a stop-point also needs at
            // least one shoreline to attach to.
            bnAppend.IsEnabled = ClassSchedules.IsOpen;

            // The next schedule start-point will be appended
            ClassSchedules.AddStopPoint = false;

            // Give the code a chance to end
            await ClassGlobal.Delay("@D58.001");
        }

        // --- Method ---
        public void SetStatus(string text = "")
        {
            // Notes:
            // * text = the schedule initialisation status

            tbStatus.Text = text;

            // Waiting for the render lets the status text appear before the long-running call that
            // follows SetStatus in the button handlers.
            MainWindow.Object.AwaitRenderUpdate();
        }

        // --- Method ---
        public async Task GotoNextShorelineStartPoint()
        {
            //'' Goto the next schedule start-point or stop-point

            ClassSchedules.SetSelectedShoreline(null);

            // If there are scheduled shorelines
            if (ClassSchedules.Shorelines.Count > 0)
            {
                // Find the last schedule
                string scheduleHash = "";
                // Shorelines has no index access here, so the last key seen in enumeration is
                // taken as the newest schedule; this relies on the collection enumerating in
                // insertion order.
                foreach (string key in ClassSchedules.Shorelines.Keys)
                {
                    // If Shorelines is empty the loop never runs and scheduleHash stays blank,
                    // which the check below treats as nothing to go to.
                    scheduleHash = key;
                }

                // If there is a schedule to work with
                if (!string.IsNullOrWhiteSpace(scheduleHash))
                {
                    // Get the schedule
                    ClassScheduleShoreline schedule = ClassSchedules.Shorelines[scheduleHash];

                    // Remember the schedule
                    ClassSchedules.SetSelectedShoreline(schedule);

                    // If the schedule is a stop-point, exit here
                    if (schedule.IsStopPoint) { return; }

                    // Goto the next schedule's shoreline start-point
                    var startPoint = ClassShorelineTracerData.StartPoint;
                    // The plot is centred on ClassShorelineTracerData.StartPoint rather than on
                    // the chosen schedule, so the session data must already be loaded when this
                    // runs.
                    if (startPoint is not null)
                    {
                        // A shoreline point holds latitude and longitude in degrees, passed on
                        // unchanged to SetPlotCenter.
                        double dlat = startPoint.Lat;
                        double dlon = startPoint.Lon;

                        // Center the plot
                        MainWindow.Object.SetPlotCenter(dlat, dlon);

                        // Redraw all
                        await MainWindow.Object.RedrawAllAsync();

                        // Buttons
                        bnStopPoint.IsEnabled = false;
                        // While the plot is centred on a start point, only Stop stays live, so a
                        // second append or stop-point cannot begin on top of this one.
                        bnAppend.IsEnabled = false;
                        bnStop.IsEnabled = true;
                        return;
                    }
                }
            }

            // Buttons
            bnStopPoint.IsEnabled = false;
            // Falling through to here means there is no schedule, an empty key or no start point,
            // so every sequence button is turned off.
            bnAppend.IsEnabled = false;
            bnStop.IsEnabled = false;
        }

        // --- Event handler ---
        private async void Button_Append(dynamic c, RoutedEventArgs _1)
        {
            // Button_Stop turns bnStop off, and that flag is read after the wait loop below to
            // tell whether the user aborted.
            bnStop.IsEnabled = true;     //. The user may abort appending
            bnAppend.IsEnabled = false;  //. Ignore clicking this button after appending has started
            bnStopPoint.IsEnabled = false; //. Ignore clicking this button after appending has started

            // The number of the schedule being added
            int shorelineNumber = ClassSchedules.Shorelines.Count + 1;

            // Status
            SetStatus($"Append shoreline start-point #{shorelineNumber} . . .");

            /// --- Append to the scheduled shoreline sequence ---
            ///
            MainWindow.Object.ScheduledShorelineTracingSequenceAppend(); //. When the shoreline is complete, the next shoreline's start-point will be appended

            // Await shoreline tracing
            while (MainWindow.Object.IsScheduledShorelineTracingSequenceStarted)
            {
                // Give the code a chance to end
                await ClassGlobal.Delay("@D58.002", 1000);
            }

            // If we are still appending
            if (bnStop.IsEnabled)
            {
                // Goto the next shoreline start-point or stop-point
                await GotoNextShorelineStartPoint();

                // If the window is still open
                if (IsVisible)
                {
                    // Continue appending the sequence
                    MainWindow.Object.ScheduledShorelineTracingSequenceAppend();
                }
            }
        }

        // --- Event handler ---
        private async void Button_AddStopPoint(dynamic c, RoutedEventArgs _1)
        {
            // Stop is switched on so the user can abort, and so StopAppendingToSequence has a
            // state to reset once the wait loop below finishes.
            bnStop.IsEnabled = true;        //. The user may abort appending
            bnAppend.IsEnabled = false;     //. Ignore clicking this button if a schedule's append is active
            bnStopPoint.IsEnabled = false;  //. Ignore clicking this button if a schedule's append is active

            // The stop point will be appended
            int shorelineNumber = ClassSchedules.Shorelines.Count;

            // Status
            SetStatus($"Append shoreline {shorelineNumber} stop-point . . .");

            /// --- Append a stop-point ---
            ///
            MainWindow.Object.ScheduledShorelineTracingSequenceAddStopPoint();

            // Await shoreline tracing
            while (MainWindow.Object.IsScheduledShorelineTracingSequenceStarted)
            {
                // Give the code a chance to end
                await ClassGlobal.Delay("@D58.003", 1000);
            }

            // Stop
            await StopAppendingToSequence();
        }

        // --- Event handler ---
        private void Button_Close(dynamic c, RoutedEventArgs _1)
        {
            // Close does not actually close the window: Window_Closing cancels it and hides the
            // window instead, so one instance can be shown again.
            Close();
        }

        // --- Event handler ---
        private async void Button_Stop(dynamic c, RoutedEventArgs _1)
        {
            //:Input
            // Stop appending to the sequence and wait for the work process to end
            await StopAppendingToSequence();
        }

        // --- Event handler ---
        private async void Button_OpenSessionsFolder(dynamic c, RoutedEventArgs _1)
        {
            // Open the sessions/ folder
            string folder = ClassData.GetSessionsFolder();
            // Explorer may fail to start or the folder may be missing; the message box tells the
            // user and the log keeps the details.
            try
            {
                await ClassGlobal.OpenFileExplorer(folder);
            }
            catch (Exception ex)
            {
                // Tell the user
                MB.OK(this, ex.Message, "Could not open the Windows File Explorer");

                // Assure the log gets the error information
                Log.Write(true, "@E58.004", $"Button_OpenSessionsFolder: " + ex.Message);
            }
        }

        // --- Event handler ---
        private async void Button_Create(dynamic c, RoutedEventArgs _1)
        {
            // Nothing is created unless the user answers yes to the instructions.
            if (!MB.Yes(this,
                $"To create a schedule shoreline:\r\n\r\n" +
                $"Method-1:\r\n" +
                $"Edit the prior shoreline csv-file and\r\n" +
                $"copy the (lat,lon) of the shoreline end-point\r\n" +
                $"as the start-point of the new shoreline.\r\n\r\n" +
                $"Method-2:\r\n" +
                $"In the plot, at the shoreline (lat,lon), scale and center plot.\r\n\r\n" +
                $"At the shoreline (lat,lon) point, click the mouse RIGHT button.\r\n\r\n" +
                $"In the popup menu, copy the (lat,lon) coordinate.\r\n\r\n" +
                $"Enter the copied coordinate:\r\n" +
                $"In the 'Go to Lat Lon' window, clear any prior coordinate.\r\n\r\n" +
                $"In the 'Lat' edit box, paste the coordinate.\r\n\r\n" +
                $"To accept, click the 'Okay' button.\r\n\r\n" +
                $"Do you want to create the shoreline now?"
                , "Verify: Create a schedule shoreline")) { return; }

            /// ---- Get the schedule folder ---
            /// The folder will be created if it does not exist
            /// 
            string folder = ClassSchedules.SessionGroupFolder;
            // A missing schedule folder ends the action silently, with no message.
            if (!Directory.Exists(folder)) { return; }

            // Loop until success or close
            while (true)
            {
                // Any unexpected error is logged, shown and ends the loop, so one failure cannot
                // make the loop repeat forever.
                try
                {
                    /// --- Get the (lat,lon) ---
                    /// 
                    var (dlat, dlon, goto_ok) = await MainWindow.Object.GotoLatLon();
                    // goto_ok false means the Go to Lat Lon window was dismissed; the message
                    // shown then names the folder.
                    if (goto_ok)
                    {
                        ClassCoordinate coordinate = new(dlat, dlon);
                        // double.IsNormal rejects 0, NaN, infinities and subnormals, so a
                        // coordinate with latitude or longitude exactly 0 counts as invalid.
                        if (double.IsNormal(coordinate.lat) && double.IsNormal(coordinate.lon))
                        {
                            // Folder
                            string group = ClassSchedules.GroupName;     // '20-Jan-2023-TangalooiGiwarBeach'
                            // The folder name and the file name share the six-decimal coordinate
                            // text, so (12.5, -3.25) gives a path like
                            // folder\(12.500000,-3.250000)\(12.500000,-3.250000).csv.
                            string file = $"({coordinate.lat:F6},{coordinate.lon:F6})";
                            string session = $"({coordinate.lat:F6},{coordinate.lon:F6})";
                            _ = ClassSchedules.SessionGroupFolder;

                            // File name
                            string csvfile = $@"{folder}\{file}\{session}.csv";

                            // If the file already exists
                            if (File.Exists(csvfile))
                            {
                                // Ask the user what to do
                                if (!MB.Yes(this,
                                        $"The shoreline already exists.\r\n\r\n" +
                                        $"'{csvfile}'\r\n\r\n" +
                                        $"To create a new shoreline:\r\n" +
                                        $"  at the shoreline (lat,lon),\r\n" +
                                        $"  scale and center plot window,\r\n" +
                                        $"  at the shoreline (lat,lon) point,\r\n" +
                                        $"  click the mouse RIGHT button,\r\n" +
                                        $"  in the menu, copy the coordinate,\r\n" +
                                        $"  in the 'GoTo' window, paste the coordinate.\r\n\r\n" +
                                        $"Do you want to try again?"
                                        , "Could not create the shoreline"))
                                {
                                    // Answering no to retry ends the whole create loop.
                                    break; // End
                                }
                                else
                                {
                                    // Retrying opens the Go to Lat Lon window again for a fresh
                                    // coordinate.
                                    continue; // Try again
                                }
                            }
                            else
                            {
                                // Ask the user what to do
                                if (!MB.Yes(this, $"Shoreline:\r\n\r\n'{csvfile}'\r\n\r\nDo you want to create the shoreline now?"
                                        , "Verify: Create the schedule shoreline"))
                                {
                                    break; // End
                                }
                            }

                            /// --- Create the shoreline ---
                            /// 
                            try
                            {
                                // Create session data
                                ClassSession.Close();
                                // The session must be switched before the trace file is made, so
                                // the new data does not land in the previous session. In the
                                // schedule's group folder its data files lie beside the csv-file.
                                MainWindow.Object.SetSession(session, folder);
                                ClassShorelineTrace.ShorelinesClear();
                                // The new file starts empty; the single start point below is
                                // written by SaveShorelines.
                                ClassShorelineTrace.CreateFile(csvfile);
                                // A single shoreline has exactly one point, its start point, in
                                // "lat,lon" form at six decimals.
                                ClassShoreline Shoreline = new ClassShoreline()
                                {
                                    Points = { $"{coordinate.lat:F6},{coordinate.lon:F6}" }
                                };
                                // The false argument is passed through to AddShoreline unchanged.
                                ClassShorelineTrace.AddShoreline(Shoreline, false);
                                MainWindow.Object.SaveShorelines();
                                // The new start point, with no angle yet, marks the data modified
                                // so that Save below writes it.
                                ClassShorelineTracerData.SetStartPoint(coordinate.lat, coordinate.lon);
                                try
                                {
                                    // If saving the tracer or session data fails it is logged
                                    // only, so the csv still gets added to the schedule.
                                    ClassShorelineTracerData.Save();
                                    ClassData.IsModified = true;
                                    await ClassData.Save(ClassSession.GetSessionDataFile());
                                }
                                catch (Exception ex)
                                {
                                    // Errors here are logged but not shown to the user.
                                    Log.Write(true, "@E58.005", ex.Message);
                                }

                                /// --- Add the schedule to ...schedule.json ---
                                ///
                                ClassSchedules.ShorelineAdd(new ClassScheduleShoreline(csvfile));
                                // Saving writes the schedule list, including the new csv, to the
                                // schedule's json file.
                                await ClassSchedules.Save();
                                await MainWindow.Object.WndSchedules.LoadForm();
                            }
                            catch (Exception ex)
                            {
                                // On failure the shoreline may be only partly created; the session
                                // is still closed below.
                                MB.OK(this, ex.Message, "An error occurred creating the shoreline data");
                            }

                            // Close
                            ClassSession.Close();
                            // The title is refreshed to show that no session is open any more.
                            MainWindow.Object.SetTitle();

                            // A yes answer goes round again and asks for a new coordinate.
                            if (!MB.Yes(this, "Do you want to create another shoreline now?", "Verify: Create another schedule shoreline at (lat,lon)"))
                            {
                                break; // End
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // The coordinate entered was rejected by the IsNormal check.
                            if (!MB.Yes(this, $"The shoreline location '({coordinate.lat:F6},{coordinate.lon:F6}) is not valid.\r\n\r\n"
                                                    + $"Do you want to try again?"
                                        , "Could not create the shoreline"))
                            {
                                break; // End
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    else
                    {
                        // This branch runs whenever the Go to Lat Lon dialog is not accepted.
                        MB.OK(this, folder, $"Could not find the folder: '{folder}'");
                    }

                    // Every path that did not continue leaves the loop here.
                    break;
                }
                catch (Exception ex)
                {
                    // The error is logged before the message box, which blocks until the user
                    // dismisses it.
                    Log.Write(true, "@E58.006", ex.Message);
                    MB.OK(this, ex.Message, "An un-expected error occurred. Try again.");
                    break;
                }
            }
        }

        // --- Event handler ---
        private async void Button_Add(dynamic c, RoutedEventArgs _1)
        {
            ////'' Add one or more schedule Single Shorelines
            ////
            ////Note: A single shoreline by definition has one start point. 

            // The schedule folder
            string folder = Path.Combine(ClassSchedules.SessionGroupFolder);

            //:Now Add shoreline schedules

            // Define the FIRE dialog
            System.Windows.Forms.OpenFileDialog fileDialog = new()
            {
                Title = "Select one or more schedule single shoreline csv-files . . .",
                Filter = "Shoreline (*.csv)|*.csv|All Files(*.*)|*.*",
                InitialDirectory = folder,
                Multiselect = true,
                DefaultExt = "csv",
                FileName = ""
            };

            // Fire the dialog
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Each selected csv becomes its own schedule entry.
                foreach (var fileName in fileDialog.FileNames)
                {
                    // A file that ClassScheduleShoreline rejects is skipped quietly, so the other
                    // files are still added.
                    try
                    {
                        ClassSchedules.ShorelineAdd(new ClassScheduleShoreline(fileName));
                    }
                    catch { }
                }

                // The schedule is saved once, after all the files, through the schedules window.
                await MainWindow.Object.WndSchedules.ScheduleSave();
                await MainWindow.Object.WndSchedules.LoadForm();
            }
        }

        // --- Event handler ---
        private void Button_Help(dynamic c, RoutedEventArgs _1)
        {
            ClassHelp.Show(nameof(WndScheduledShorelineTracingSequence));
        }

        // --- Event handler ---
        private void Window_VisibleChanged(dynamic c, DependencyPropertyChangedEventArgs _1)
        {
            // Each time the window is shown, the buttons are reset to match the current schedule,
            // since a hidden window keeps whatever state it had.
            if (IsVisible)
            {
                // Show the schedule window status
                SetStatus($"Scheduled shoreline starting-points = {ClassSchedules.Shorelines.Count}");

                // Buttons
                bnStopPoint.IsEnabled = ClassSchedules.Shorelines.Count > 0;
                bnAppend.IsEnabled = ClassSchedules.IsOpen;
                bnStop.IsEnabled = false;
            }
        }

        // --- Event handler ---
        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancel the Windows Close command
            e.Cancel = true;

            /// --- Save settings ---
            /// 
            if (IsVisible)
            {
                // Window -> Settings
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                // Normal state is set first so that a maximised or minimised window does not save
                // its maximised size or position.
                WindowState = WindowState.Normal;
                DefaultSettings.Height = ActualHeight;
                DefaultSettings.Width = ActualWidth;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }

            // The window is hidden rather than closed because Cancel was set, so it can be
            // reopened and its controls are still there for StopAppendingToSequence.
            Hide();

            /// --- Stop the sequence ---
            await StopAppendingToSequence();

            // Show Main window
            Owner?.Show();
        }

        // --- Event handler ---
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings -> Window
            DefaultSettings.Reload();
            // The default height and width are the XAML's, for the first use.
            Height = DefaultSettings.Height;
            Width = DefaultSettings.Width;
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            // Setting this after Loaded has no effect on placement; only the stored value is read
            // back.
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }

        // --- Settings ---
        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// Separation is stored and loaded but nothing else here uses it.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("1.0")]
            public double Separation
            {
                get { return (double)this["Separation"]; }
                set { this["Separation"] = value; }
            }

            /// <summary>
            /// StartupLocation defaults to CenterOwner and is saved as Manual after the first
            /// close.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation
            {
                get { return (WindowStartupLocation)this["StartupLocation"]; }
                set { this["StartupLocation"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("300")]
            public double Height
            {
                get { return (double)this["Height"]; }
                set { this["Height"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("420")]
            public double Width
            {
                get { return (double)this["Width"]; }
                set { this["Width"] = value; }
            }

            /// <summary>
            /// Top and Left default to 400 so that a first start lands on the screen.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("400")]
            public double Top
            {
                get { return (double)this["Top"]; }
                set { this["Top"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("400")]
            public double Left
            {
                get { return (double)this["Left"]; }
                set { this["Left"] = value; }
            }
        }
    }
}
