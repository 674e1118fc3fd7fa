/*
 * Builds, checks and saves the shoreline schedule held in the shared ClassSchedules state, and
 * drives verification of its shorelines from this window. CreateShorelinePointSequence walks
 * ClassSchedules.Shorelines and refills the shared start-point lists, reading each point from the
 * file name, the shoreline csv-file or its tracer-data file. AreScheduleFilesValid checks each
 * entry's companion .stdf and .data files, and VerifyAll and Verify run VerifyShorelineData on one
 * or all shorelines by selecting them in cbShorelineFiles. SetStartPoint creates a new session
 * folder with its .csv, .data and .stdf files and adds it to the schedule, and ScheduleSave writes
 * the schedule with the file watcher paused. Several methods change the combo selection and then
 * poll ShorelineChangeBusy, so the selection handler finishes loading the shoreline before they
 * read the shared trace state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndSchedule.xaml
    /// </summary>
    public partial class WndSchedules : Window
    {
        /// <summary>
        /// Goes through each shoreline of the schedule and builds the start-point sequence.
        /// 
        /// For a stop-point or a shoreline whose file name holds its '(lat,lon)', the start-point
        /// comes from the name. Otherwise it loads the shoreline's csv-file and takes the first
        /// point of its single shoreline path, or the start-point of its tracer-data file.
        /// </summary>
        /// <returns></returns>
        bool CreateShorelinePointSequence()
        {
            // OK stays true only when every entry yields a start-point. Each failure is logged,
            // clears OK and moves on to the next key, so one bad entry does not stop the others
            // from being processed.
            bool OK = true;
            // Clearing all three shared collections first makes each call rebuild them from the
            // current schedule instead of adding to an earlier result.
            Shoreline_Tracer_Library.ClassSchedules.StartPointCoordinates.Clear();
            Shoreline_Tracer_Library.ClassSchedules.ReturnPathCoordinates.Clear();
            Shoreline_Tracer_Library.ClassSchedules.ShorelineStartPointSequence.Clear();

            foreach (string key in Shoreline_Tracer_Library.ClassSchedules.Shorelines.Keys)
            {
                try
                {
                    // This inner try catches anything thrown while handling this one entry, so the
                    // loop goes on with the next key.
                    Shoreline_Tracer_Library.ClassScheduleShoreline scheduleShoreline = Shoreline_Tracer_Library.ClassSchedules.Shorelines[key];
                    string filename = scheduleShoreline.FileName;
                    string filepath = scheduleShoreline.FilePath;
                    // A file name already in the sequence is skipped, so two schedule entries with
                    // the same file name give a single start-point.
                    if (Shoreline_Tracer_Library.ClassSchedules.ShorelineStartPointSequence.Contains(filename))
                    {
                        continue;
                    }

                    double lat, lon;
                    Shoreline_Tracer_Library.ClassCoordinate point;
                    // A stop-point has no shoreline file to read, so its coordinates must come
                    // from the name. A name without a readable '(lat,lon)' is an error and adds
                    // nothing.
                    if (scheduleShoreline.IsStopPoint)
                    {
                        if (Shoreline_Tracer_Library.ClassGlobal.GetLatLon(filename, out lat, out lon))
                        {
                            point = new Shoreline_Tracer_Library.ClassCoordinate(lat, lon);
                            Shoreline_Tracer_Library.ClassSchedules.StartPointCoordinates.Add(filename, point);
                            Shoreline_Tracer_Library.ClassSchedules.ShorelineStartPointSequence.Add(filename);
                        }
                        else
                        {
                            Log.Write(true, "@E59.058", "CreateShorelinePointSequence: Invalid (lat,lon) in name '" + filename + "'");
                            OK = false;
                        }
                        continue;
                    }

                    // A missing shoreline file is an error even when its name holds coordinates,
                    // because this check runs before the name is parsed.
                    if (!File.Exists(filepath))
                    {
                        Log.Write(true, "@E59.059", "Could not find the file '" + filepath + "'");
                        OK = false;
                        continue;
                    }

                    // Get the start-point coordinates from the file name when it has them.
                    if (Shoreline_Tracer_Library.ClassGlobal.GetLatLon(filename, out lat, out lon))
                    {
                        point = new Shoreline_Tracer_Library.ClassCoordinate(lat, lon);
                        Shoreline_Tracer_Library.ClassSchedules.StartPointCoordinates.Add(filename, point);
                        Shoreline_Tracer_Library.ClassSchedules.ShorelineStartPointSequence.Add(filename);
                        continue;
                    }

                    // notifyOnce is a field, not a local, so this warning appears at most once per
                    // session. Cancel aborts the whole sequence with false, while OK falls through
                    // and tries to read the start-point from the file itself.
                    if (notifyOnce)
                    {
                        notifyOnce = false;
                        if (!Shoreline_Tracer_Library.MB.OkCancel(this, message: "Experimental:" + "\r\n\r\n" +
                            "Shoreline: '" + filename + "'" + "\r\n\r\n" +
                            "The schedule shoreline file names must have the start-point or stop-point '(lat,lon)' in the file name. " +
                            "To convert the file names, see Schedules form, 'Options', 'Rename shoreline'." + "\r\n\r\n" +
                            "If you continue, the program might not find the shoreline start-point." + "\r\n\r\nThis message will not repeat during this session.",
                            caption: "Warning: Unexpected schedule shoreline file name"))
                        { return false; }
                    }

                    int shorelineCount;
                    Shoreline_Tracer_Library.ClassShoreline shorelineTrace;
                    int shorelinesWithPointCount;
                    string startPoint;
                    try
                    {
                        // Load fills the shared ClassShorelineTrace state from the csv-file, and
                        // the checks below read that state. Any load or length failure is logged
                        // and the entry is skipped.
                        Shoreline_Tracer_Library.ClassShorelineTrace.Load(this, filepath);
                        MainWindow.Object.GetShorelineLength();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E59.060", ex.Message);
                        OK = false;
                        continue;
                    }
                    // Zero paths and more than one path are both errors, so past these two checks
                    // the file has exactly one shoreline path.
                    shorelineCount = Shoreline_Tracer_Library.ClassShorelineTrace.Shorelines.Count;
                    if (shorelineCount == 0)
                    {
                        Log.Write(true, "@E59.061", $"Could not find any shorelines in:\r\n" +
                            $"The '{filename}' csv-file.");
                        OK = false;
                        continue;
                    }
                    if (shorelineCount != 1)
                    {
                        Log.Write(true, "@E59.062", $"Expect 1-shoreline path. Found {shorelineCount} in:\r\n" +
                            $"The '{filename}' csv-file.");
                        OK = false;
                        continue;
                    }

                    // Pick the shoreline path that has some points.
                    shorelineTrace = null;
                    // Counts the paths that hold at least one point and keeps the last such path.
                    // With a single path the count here is 0 or 1.
                    shorelinesWithPointCount = 0;
                    foreach (var shoreline in Shoreline_Tracer_Library.ClassShorelineTrace.Shorelines)
                    {
                        if (shoreline.Points.Count > 0)
                        {
                            shorelineTrace = shoreline;
                            shorelinesWithPointCount += 1;
                        }
                    }
                    // When no path has points, index 0 is used. It has no points either, so the
                    // start-point is then read from the tracer-data file.
                    if (shorelineTrace == null)
                    { // Use the default path
                        shorelineTrace = Shoreline_Tracer_Library.ClassShorelineTrace.Shorelines[0];
                    }
                    else if (shorelinesWithPointCount != 1)
                    {
                        Log.Write(true, "@E59.063", $"The csv-file has '{shorelinesWithPointCount}' shoreline paths. The schedule shorelines can each have only one shoreline path in '{filename}'.");
                        OK = false;
                        continue;
                    }

                    // The start-point is the first point in the shoreline trace
                    if (Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count > 0)
                    {
                        // The first stored point is csv text such as "12.345678,-45.678901", which
                        // the parsing step below turns into numbers.
                        startPoint = shorelineTrace.Points[0]; 
                    }
                    else
                    { // Copy the start point from the tracer-data file.
                        // The tracer-data file sits beside the csv-file with the same name and the
                        // extension .stdf. Replace changes every ".csv" in the path, not only the
                        // extension.
                        string stdffile = filepath.Replace(".csv", ".stdf");
                        try
                        {
                            Shoreline_Tracer_Library.ClassShorelineTracerData.Load(stdffile);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.064", ex.Message);
                            OK = false;
                            continue;
                        }
                        if (Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint == null)
                        {
                            Log.Write(true, "@E59.065", $"Could not find the start-point data in the '{filename}' csv-file.");
                            OK = false;
                            continue;
                        }
                        lat = Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint.Lat;
                        lon = Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint.Lon;
                        // Writing the tracer-data point in the same "lat,lon" text form as a csv
                        // point lets one parsing step handle both sources. For example, 12.3456789
                        // becomes "12.345679" with F6.
                        startPoint = $"{lat:F6},{lon:F6}";
                    }

                    // Convert the startpoint csv text to values.
                    string[] items = startPoint.Split(',', StringSplitOptions.TrimEntries);
                    if (items.Length == 2)
                    {
                        if (Shoreline_Tracer_Library.ClassGlobal.GetLatLon(items[0], items[1], out lat, out lon))
                        {
                            point = new Shoreline_Tracer_Library.ClassCoordinate(lat, lon);
                            Shoreline_Tracer_Library.ClassSchedules.ShorelineStartPointSequence.Add(filename);
                            Shoreline_Tracer_Library.ClassSchedules.StartPointCoordinates.Add(filename, point);
                        }
                        else
                        {
                            Log.Write(true, "@E59.066", $"The '{filename}' invalid start-point '{startPoint}'.");
                            OK = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The outer catch logs the message with the stack trace and clears OK, and the
                    // loop continues with the next key.
                    Log.Write(true, "@E59.067", "CreateShorelinePointSequence: " + ex.Message + "\r\n" + ex.StackTrace);
                    OK = false;
                }
            }
            return OK;
        }

        /// <summary>
        /// Checks every schedule entry rather than stopping at the first problem, logs each problem
        /// and then shows one summary box. It returns true only when no error was counted.
        /// Stop-points are counted but their files are not checked.
        /// </summary>
        bool AreScheduleFilesValid()
        {
            int errorCount = 0;
            int stopPointCount = 0;

            // Every return path below resets the status to "ready".
            MainWindow.Object.SetStatus("Checking the schedules shorelines . . . please wait");

            foreach (var key in Shoreline_Tracer_Library.ClassSchedules.Shorelines.Keys)
            {
                var scheduleShoreline = Shoreline_Tracer_Library.ClassSchedules.Shorelines[key];
                if (scheduleShoreline.IsStopPoint) { stopPointCount += 1; continue; }

                string filepath;

                // When the csv-file is missing, a missing folder counts one error. Otherwise a
                // path containing ".csv" counts one error. In either case the companion-file
                // checks are skipped for this entry.
                if (!File.Exists(scheduleShoreline.FilePath))
                {
                    string file = scheduleShoreline.FilePath;
                    string folder = Path.GetDirectoryName(file);

                    if (!Directory.Exists(folder))
                    {
                        Log.Write($"@E59.068 Could not find the folder:\r\n'{folder}'\r\nSchedule shoreline '{key}'");
                        errorCount += 1;
                        continue;
                    }

                    if (file.Contains(".csv"))
                    {
                        if(!File.Exists(file))
                        {
                            Log.Write($"@E59.069 File check fails at:\r\n\r\n'{file}'");
                            errorCount += 1;
                            continue;
                        }
                    }
                    continue;
                }

                // Check that the tracer data (.stdf) file exists.
                filepath = scheduleShoreline.FilePath.Replace(".csv", ".stdf");
                if (!File.Exists(filepath))
                {
                    Log.Write("@E59.070 Could not find the file:\r\n" + 
                        "'" + filepath + "'\r\n");
                    errorCount += 1;
                    continue;
                }

                // Check that the data file exists.
                filepath = scheduleShoreline.FilePath.Replace(".csv", ".data");
                if (!File.Exists(filepath))
                {
                    Log.Write("@E59.071 Could not find the file:\r\n\r\n" +
                        "'" + filepath + "'");
                    errorCount += 1;
                    continue;
                }
            }
            // More than one stop-point in the schedule adds a single error, whatever the exact
            // count.
            if (stopPointCount > 1)
            {
                Log.Write($"The schedule '{Shoreline_Tracer_Library.ClassSchedules.GroupName}' has '{stopPointCount}'. Only one is allowed.");
                errorCount += 1;
            }
            if (errorCount != 0)
            {
                // Picks the plural suffix, so 1 gives "1 error" and 3 gives "3 errors".
                string show = errorCount == 1 ? "" : "s";
                Shoreline_Tracer_Library.MB.OK(this, message: $"The schedule has {errorCount} error{show}.\r\n\r\n" +
                    "To check the session log-file,\r\nin the program's window,\r\n" +
                    "click the [Lg] button.", caption: "The schedule is not valid");
                MainWindow.Object.SetStatus("ready");
                return false;
            }
            MainWindow.Object.SetStatus("ready");
            return true;
        }

        /// <summary>
        /// Selects and verifies each schedule shoreline in turn and totals the traced length.
        /// A second call while it runs cancels the operation.
        /// During this operation, the verify button is turned off.
        /// </summary>
        /// <returns></returns>
        async Task VerifyAll()
        {
            // The verify button stays off for the whole run and is turned back on only at the end
            // of the running call. A cancelling call returns without turning it back on.
            bnVerify.IsEnabled = false;
            // bnVerifyAll.Tag is a three-state flag: null means idle, true means running and false
            // means a cancel was asked for. A second call during a run sets false and returns, and
            // the running loop sees the change when it moves to its next item.
            if (bnVerifyAll.Tag != null)
            { // Cancel the operation
                updatingScheduleWait.Visibility = Visibility.Hidden;
                bdVerifying.Visibility = Visibility.Hidden;
                bnVerifyAll.Tag = false; // Cancelling: stays set until the running loop ends.
                return;
            }

            // Marks the run as started. The yellow background shows the button now cancels the
            // run.
            bnVerifyAll.Tag = true;
            bnVerifyAll.Background = System.Windows.Media.Brushes.Yellow;

            bdVerifying.Visibility = Visibility.Visible;
            gbShorelines.Visibility = Visibility.Hidden;
            updatingScheduleWait.Visibility = Visibility.Visible;

            // InvalidStartPoints is tested after the loop. Clearing both lists here keeps entries
            // from an earlier run out of the checks made at the end.
            Shoreline_Tracer_Library.ClassData.TracingResetList.Clear();
            Shoreline_Tracer_Library.ClassData.InvalidStartPoints.Clear();
            bnReset.Visibility = Visibility.Hidden;
            bnResets.Visibility = Visibility.Hidden;

            int ifile = 0;
            // The progress bar runs from 0 to the number of combo items. With 12 items, the third
            // shoreline shows a value of 3 and "Verifying 3 of 12".
            int nfiles = cbShorelineFiles.Items.Count;
            pbProgressShoreline.Value = 0;
            pbProgressShorelines.Value = 0;
            pbProgressShoreline.Maximum = nfiles;
            double totalKilometers = 0;
            Shoreline_Tracer_Library.ClassShorelineTrace.TotalShorelineKilometers = 0;
            tbTotalShorelineLength.Text = "Traced length: 0 kms, 0 nms.";


            foreach (var item in cbShorelineFiles.Items)
            {
                string filename = (string)item;
                // Any Tag value other than true, including the false set by a cancelling call,
                // stops the loop before the next shoreline.
                if (!(bnVerifyAll.Tag is true)) { break; } // canceled

                pbProgressShoreline.Value = ++ifile;
                // Clearing the selection first makes the selection change again even when this
                // item was already selected, so the shoreline is reloaded. The wait below lets
                // that loading finish.
                cbShorelineFiles.SelectedIndex = -1;
                cbShorelineFiles.SelectedItem = filename;
                tbProgressShoreline.Text =
                    $"Verifying {ifile} of {nfiles}:  {filename}";
                while (ShorelineChangeBusy) { await Shoreline_Tracer_Library.ClassGlobal.Delay(filename: "@D59.072", loop: 100); }
                // The shared total is read after the wait, so it belongs to the shoreline just
                // loaded. The running sum gives the traced length of all visited shorelines.
                totalKilometers += Shoreline_Tracer_Library.ClassShorelineTrace.TotalShorelineKilometers;
                // The plot is centred and redrawn only when the file name holds a '(lat,lon)'.
                if (Shoreline_Tracer_Library.ClassGlobal.GetLatLon(filename, out double lat, out double lon))
                {
                    MainWindow.Object.SetPlotCenter(lat, lon);
                    await MainWindow.Object.RedrawAllAsync();
                }
                await VerifyShorelineData();
            }
            // 0.5399568 converts kilometres to nautical miles, since one nautical mile is 1.852
            // km. For example, 100 km shows as "100.000 kms, 53.996 nms".
            tbTotalShorelineLength.Text = $"Traced length: {totalKilometers:F3} kms, " +
                $"{0.5399568 * totalKilometers:F3} nms.";
            // Setting Tag back to null returns the button to idle, after a full run or a cancelled
            // one, so the next call starts a new run.
            bnVerifyAll.Tag = null; // This is the cancel flag that we used to start the operation.
            bnVerifyAll.Background = System.Windows.Media.Brushes.LightGreen;
            bdVerifying.Visibility = Visibility.Hidden;
            updatingScheduleWait.Visibility = Visibility.Hidden;
            pbProgressShoreline.Value = 0;
            // After the loop, the first shoreline is selected again and the plot is reset to
            // centre (0,0) at scale 1.
            cbShorelineFiles.SelectedIndex = 0;
            MainWindow.Object.SetPlotCenter(0, 0);
            await MainWindow.Object.SetPlotScale(1, true);
            tbProgressShoreline.Text = "Tracing is not started";
            updatingScheduleWait.Visibility = Visibility.Hidden;
            bnVerify.IsEnabled = true;

            // Invalid start-points are handled before the tracing resets, and only when this run
            // recorded any.
            if (Shoreline_Tracer_Library.ClassData.InvalidStartPoints.Count > 0)
            {
                await CheckForInvalidStartPoints();
            }
            await CheckForResets();
        }

        public async Task LoadForm()
        {
            // The keys are gathered into a separate list first, and the combo box is then filled
            // from that list.
            List<string> keys = new List<string>();
            foreach (string key in Shoreline_Tracer_Library.ClassSchedules.Shorelines.Keys) { keys.Add(key); }

            cbShorelineFiles.Items.Clear();
            foreach (string key in keys)
            {
                var s = Shoreline_Tracer_Library.ClassSchedules.Shorelines[key];

                // Names already listed are skipped ignoring case, so "A.csv" and "a.csv" appear
                // only once.
                if (Shoreline_Tracer_Library.ClassContains.IgnoreCase(cbShorelineFiles.Items, s.FileName)) { continue; };
                cbShorelineFiles.Items.Add(s.FileName);
            }

            // Waits for any selection-change work to finish before reading the selection.
            while (ShorelineChangeBusy) { await Shoreline_Tracer_Library.ClassGlobal.Delay(filename: "@D59.073", loop: 100); }
            // When a shoreline is selected, the view moves to the trace end and the method returns
            // early, leaving the two buttons below unchanged.
            if (cbShorelineFiles.SelectedIndex > -1) 
            {
                await MainWindow.Object.GotoTraceEndPoint();
                SetShorelinesGroupVisibility();
                return; 
            }
            
            // Clearing and saving the schedule are possible only when it has at least one
            // shoreline.
            bnShorelinesClear.IsEnabled = Shoreline_Tracer_Library.ClassSchedules.Shorelines.Count > 0;
            bnScheduleSaveAs.IsEnabled = Shoreline_Tracer_Library.ClassSchedules.Shorelines.Count > 0;
        }

        void ClearTheForm()
        {
            // Resets the schedule, progress and status texts to the "nothing selected" state. The
            // pink background marks that no shoreline is selected.
            SetScheduleText("Undefined schedule file.", false);
            tbProgressShoreline.Text = "Tracing is not started.";
            tbShorelineStatus.Text = "Status: The shoreline is not selected.";
            tbShorelineStatus.Background = System.Windows.Media.Brushes.Pink;
        }

        async Task Verify()
        {
            // Both verify buttons are off while one shoreline is verified, so a single verify and
            // a full run cannot overlap.
            bnVerify.IsEnabled = false;
            bnVerifyAll.IsEnabled = false;
            gbShorelines.Visibility = Visibility.Hidden;

            await VerifyShorelineData();

            // The shoreline group is shown again only when the schedule wait indicator is not
            // visible.
            if (!updatingScheduleWait.IsVisible) { gbShorelines.Visibility = Visibility.Visible; }

            bnVerifyAll.IsEnabled = true;
            bnVerify.IsEnabled = true;
        }

        /// <summary>
        /// Creates and activates a shoreline session at the point's location in the schedule's
        /// group folder. The session is named by the point's '(lat,lon)'. It creates the session's
        /// csv-file with the start-point, its data file and its tracer-data file, asking before
        /// it replaces existing ones, then adds the session to the schedule and shows the point.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SetStartPoint(double lat, double lon)
        {
            // An empty group folder setting stops with an error. An existing folder goes on to
            // create the session. A folder that is set but does not exist falls through to the
            // error at the end.
            string groupfolderpath = Shoreline_Tracer_Library.ClassSchedules.SessionGroupFolder;
            if ( string.IsNullOrWhiteSpace(groupfolderpath))
            {
                Log.Write(true, "@E59.074", "The schedule's 'Group Name' folder is undefined.");
                Shoreline_Tracer_Library.MB.OK(this, "The schedule's 'Group Name' folder is undefined.", 
                    "Could not add the shoreline start-point.");
                return false;
            }
            else if (Directory.Exists(groupfolderpath))
            {
                // The session name is the point in brackets with six decimals. For example, lat
                // 12.3456789 and lon -45.6 give "(12.345679,-45.600000)". This name is used for
                // the folder and as the base name of all three files.
                string session = $"({lat:F6},{lon:F6})";
                string scheduleshorelinefolder;
                string shorelineTraceFile;
                string shorelineDataFile;
                string shorelineTracerDataFile;

                try
                {
                    // Activation comes first, so a failure here stops before any folder or file is
                    // created.
                    Shoreline_Tracer_Library.ClassSession.Activate(session);
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E59.075", ex.Message);
                    Shoreline_Tracer_Library.MB.OK(this, 
                        "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                        "Create a new shoreline session at start-point");
                    return false;
                }
                try
                {
                    // Create the session folder in the group folder
                    scheduleshorelinefolder = groupfolderpath + "\\" + session;
                    MainWindow.Object.SetSession(session, scheduleshorelinefolder);
                    Directory.CreateDirectory(scheduleshorelinefolder);

                    shorelineTraceFile = scheduleshorelinefolder + "\\" + session + ".csv";

                    // An existing csv-file is deleted only when MB.No returns false. The creation
                    // block below then runs because the file is gone. Otherwise the existing file
                    // is kept.
                    if (File.Exists(shorelineTraceFile))
                    {
                        if(!Shoreline_Tracer_Library.MB.No(this,
                            "The shoreline trace csv-file already exists:\r\n\r\n" +
                            $"'{shorelineTraceFile}'\r\n\r\nDo you want to replace the file?", 
                            "Verify: Replace the existing shoreline trace csv-file"))
                        {
                            try
                            {
                                File.Delete(shorelineTraceFile);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E59.076", ex.Message);
                                Shoreline_Tracer_Library.MB.OK(this,
                                    "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                    "Create a new shoreline session at start-point");
                                return false;
                            }
                        }
                    }

                    if (!File.Exists(shorelineTraceFile))
                    {
                        // Create a .csv file with a shoreline having one point to be the start-point.
                        try
                        {
                            Shoreline_Tracer_Library.ClassShorelineTrace.CreateFile(shorelineTraceFile);
                        }
                        catch(Exception ex)
                        {
                            Log.Write(true, "@E59.077", ex.Message);
                            Shoreline_Tracer_Library.MB.OK(this,
                                    "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                    "Create a new shoreline session at start-point");
                            return false;
                        }

                        Shoreline_Tracer_Library.ClassShoreline shoreline = new Shoreline_Tracer_Library.ClassShoreline();
                        // Clearing the shared paths first makes the saved trace hold one path with
                        // one point, the start-point, which CreateShorelinePointSequence later
                        // reads as the first point.
                        Shoreline_Tracer_Library.ClassShorelineTrace.Shorelines.Clear();      
                        shoreline.Points.Add($"{lat:F6},{lon:F6}\r\n");
                        Shoreline_Tracer_Library.ClassShorelineTrace.AddShoreline(shoreline, false);
                        // SaveShorelines writes the shared trace state just built.
                        if (!MainWindow.Object.SaveShorelines())
                        {
                            Shoreline_Tracer_Library.MB.OK(this,
                                "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                "Create a new shoreline session at start-point");
                        }
                    }

                    shorelineDataFile = scheduleshorelinefolder + "\\" + session + ".data";
                    if (File.Exists(shorelineDataFile))
                    {
                        if (!Shoreline_Tracer_Library.MB.No(this,
                            "The shoreline data file already exists:\r\n\r\n" +
                            $"'{shorelineDataFile}'\r\n\r\nDo you want to replace the file?",
                            "Verify: Replace the existing shoreline data-file"))
                        {
                            try
                            {
                                File.Delete(shorelineDataFile);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E59.078", ex.Message);
                                Shoreline_Tracer_Library.MB.OK(this,
                                    "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                    "Create a new shoreline session at start-point");
                                return false;
                            }
                        }
                    }

                    // The shared plot scale, progress point and plot point are set to the new
                    // start-point before saving, so the new data file starts there.
                    if(!File.Exists(shorelineDataFile))
                    { // Create it, even if its empty
                        Shoreline_Tracer_Library.ClassData.SetTileScale(MainWindow.Object.GetPlotScale());
                        Shoreline_Tracer_Library.ClassData.ProgressLat = lat;
                        Shoreline_Tracer_Library.ClassData.ProgressLon = lon;
                        Shoreline_Tracer_Library.ClassData.PlotLat = lat;
                        Shoreline_Tracer_Library.ClassData.PlotLon = lon;
                        try
                        {
                            await Shoreline_Tracer_Library.ClassData.Save(shorelineDataFile);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.079", ex.Message);
                            Shoreline_Tracer_Library.MB.OK(this,
                                    "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                    "Create a new shoreline session at start-point");
                            return false;
                        }
                    }
                    shorelineTracerDataFile = scheduleshorelinefolder + "\\" + session + ".stdf";
                    if (File.Exists(shorelineTracerDataFile))
                    {
                        if (!Shoreline_Tracer_Library.MB.No(this,
                            "The shoreline tracer data file already exists:\r\n\r\n" +
                            $"'{shorelineTracerDataFile}'\r\n\r\nDo you want to replace the file?",
                            "Verify: Replace the existing shoreline tracer data stdf-file"))
                        {

                            try
                            {
                                File.Delete(shorelineTracerDataFile);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E59.080", ex.Message);
                                Shoreline_Tracer_Library.MB.OK(this,
                                    "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                    "Create a new shoreline session at start-point");
                                return false;
                            }
                        }
                    }

                    if(!File.Exists(shorelineTracerDataFile))
                    {// Create it, even if its empty
                        // The tracer-data start-point is set from the same coordinates. When the
                        // schedule is adding a stop-point, it is flagged and IsModified is set
                        // before the save.
                        Shoreline_Tracer_Library.ClassShorelineTracerData.SetStartPoint(lat, lon);
                        if (Shoreline_Tracer_Library.ClassSchedules.AddStopPoint)
                        {// If this is a stop point, set its flag indicating the program should stop here.
                            Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint.IsStopPoint = true;
                            Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                        }
                        try
                        {
                            Shoreline_Tracer_Library.ClassShorelineTracerData.Save(shorelineTracerDataFile);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.081", ex.Message);
                            Shoreline_Tracer_Library.MB.OK(this,
                                "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                                "Create a new shoreline session at start-point");
                            return false;
                        }
                    }

                    try
                    {
                        // The schedule entry and combo item are added only for a session not yet
                        // in the schedule. Setting SelectedIndex to the index returned by Add
                        // selects the new item, and the wait lets that selection finish loading.
                        if (!Shoreline_Tracer_Library.ClassSchedules.Shorelines.ContainsKey(session))
                        {
                            scheduleShoreline = new Shoreline_Tracer_Library.ClassScheduleShoreline(shorelineTraceFile,false);
                            Shoreline_Tracer_Library.ClassSchedules.SetSelectedShoreline(scheduleShoreline);
                            Shoreline_Tracer_Library.ClassSchedules.ShorelineAdd(scheduleShoreline);
                            if (!Shoreline_Tracer_Library.ClassContains.IgnoreCase(cbShorelineFiles.Items, session))
                            {
                                cbShorelineFiles.SelectedIndex = cbShorelineFiles.Items.Add(session);
                            }
                            while (ShorelineChangeBusy) { await Shoreline_Tracer_Library.ClassGlobal.Delay(filename: "@D59.082", loop: 100); }
                        }

                        // The point is drawn and shown at the data tile scale, whether the session
                        // was new or already in the schedule.
                        DrawStartPoint = true;
                        MainWindow.Object.SetPlotCenter(lat, lon);
                        await MainWindow.Object.SetPlotScale(Shoreline_Tracer_Library.ClassData.TileScale, false);
                        await MainWindow.Object.RedrawAllAsync();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(true, "@E59.083", ex.Message);
                        Shoreline_Tracer_Library.MB.OK(this,
                            "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                            "Create a new shoreline session at start-point");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E59.084", ex.Message + " '" + session + "'");
                    Shoreline_Tracer_Library.MB.OK(this,
                            "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                            "Create a new shoreline session at start-point");
                    return false;
                }
            }
            // Reached only when the group folder is set but does not exist.
            Log.Write(true, "@E59.085", $"Could not find the schedule's 'group folder' folder: '{groupfolderpath}'.");
            Shoreline_Tracer_Library.MB.OK(this, 
                    "Could not create the shoreline session.\r\n\r\nCheck the log-file.",
                    "Create a new shoreline session at start-point");
            return false;
        }

        public async Task ScheduleSave(string filepath = "")
        {
            // The watcher is paused while the schedule is written, so the save itself raises no
            // file events. It is turned back on only when its path is an existing directory.
            FileWatcher.EnableRaisingEvents = false;
            try
            {
                await Shoreline_Tracer_Library.ClassSchedules.Save(filepath);

                // The watcher path changes only when Directory.Exists(filepath) is true. Otherwise
                // the watcher keeps its earlier path.
                if (Directory.Exists(filepath))
                {
                    FileWatcher.Path = Path.GetDirectoryName(filepath);
                }

            }
            catch (Exception ex)
            {
                // A save or path failure is logged, and the method still tries to turn the watcher
                // back on.
                Log.Write(true, "@E59.086", $"FileWatcher.Path {ex.Message}\r\n'{filepath}'");
            }
            if (Directory.Exists(FileWatcher.Path))
            {
                try
                {
                    FileWatcher.EnableRaisingEvents = true;
                }
                catch(Exception ex)
                {
                    Log.Write(true, "@E59.087", ex.Message + " '" + FileWatcher.Path + "'");
                }
            }
        }

        /// <summary>
        /// Activates the shoreline session and, when the "wndResetStartPoints" window is
        /// visible, resets the session's start-point.
        /// </summary>
        public async void ResetStartPoint(string session)
        {
            // The start-point is reset only when the session activates and the reset window is
            // open.
            if(await ActivateShorelineSession(session))
            {
                if (wndResetStartPoints.IsVisible)
                {
                    await ResetStartPoint();
                }
            }
        }

        public async void ResetTracing(string session)
        {
            // Clearing the selection first forces a reload even when this session was already
            // selected. The reset runs only when the session was found in the list after the wait.
            cbShorelineFiles.SelectedIndex = -1;
            cbShorelineFiles.SelectedItem = session;
            while (ShorelineChangeBusy) { await Shoreline_Tracer_Library.ClassGlobal.Delay(filename: "@D59.088", loop: 100); }
            if (cbShorelineFiles.SelectedIndex > -1) { await ResetTracing(); }
        }

        public void SetTracingDirection(double angle)
        {
            // The cast drops the fraction and D3 pads to three digits, so 7.9 shows as "007 deg."
            // and 245.6 as "245 deg.".
            tbTracingDirection.Text = $"{(int)angle:D3} deg.";
            tbTracingDirection.Background = null;
        }

        public void MarkAsCompletedAndEnded()
        {
            // Does nothing when no schedule shoreline is selected. Otherwise it sets the resume
            // angle to NaN, marks the shoreline closed, saves and reports completion.
            if (scheduleShoreline != null)
            {
                Shoreline_Tracer_Library.ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                scheduleShoreline.TracingStatus = Shoreline_Tracer_Library.TRACING_STATUS.IsClosed;
                MainWindow.Object.SaveShorelines();
                SetProgress($"Completed tracing..");
            }
        }

        public void ShouldSaveShorelines()
        {
            // An interval of zero or less turns periodic saving off. For example, with interval
            // 50, PriorSaveCount 100 and 150 points, 50 new points meet the interval, so
            // PriorSaveCount becomes 150 and the trace is saved if it is modified.
            if (SaveShorelineInterval > 0)
            {
                if (SaveShorelineInterval <= Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count - Shoreline_Tracer_Library.ClassShorelineTrace.PriorSaveCount)
                {
                    // PriorSaveCount moves forward even when nothing is saved, so the next check
                    // counts from this point.
                    Shoreline_Tracer_Library.ClassShorelineTrace.PriorSaveCount = Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count;
                    if (Shoreline_Tracer_Library.ClassShorelineTrace.IsModified)
                    {
                        MainWindow.Object.SaveShorelines();
                    }
                }
            }
        }
    }
}
