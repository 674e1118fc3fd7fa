using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    public partial class WndSchedules
    {
        /// <summary>
        /// Check the shoreline's stored start-point with the start-point of the Shorelines:
        /// (a) the items available in the 'ClassShorelineTrace.Shorelines' or the
        /// (b) the ShorelineTracerData.StopTrace point of the last trace session.
        /// </summary>
        /// <param name="scheduleShoreline"> 
        /// The shoreline from the schedule to be traced.
        /// </param>
        private void CheckStartPoint(ClassScheduleShoreline scheduleShoreline)
        {
            // Disable the button by default.
            bnSetStartPoint.IsEnabled = false;
            bnSetStartingAngle.IsEnabled = false;

            string shorelineStartPoint;
            string[] startPoints;
            double lat, lon;

            string STDF = ClassShorelineTracerData.GetShorelineTracerDataFile();
            // The schedule entry must name the same shoreline as the loaded tracer data file,
            // compared without extension; otherwise nothing here is touched and all start-point
            // buttons stay disabled.
            if (scheduleShoreline.FileName != Path.GetFileNameWithoutExtension(STDF)) // This shoreline file name is invalid.
            {
                return;
            }

            // A null StartPoint means no start point has been stored for this shoreline yet, so
            // one is derived from the file name or the csv points below.
            if (ClassShorelineTracerData.StartPoint == null) // This is the first trace.
            {
                // A start point encoded in the file name takes priority over any point in the csv.
                if (ClassGlobal.GetLatLon(scheduleShoreline.FileName, out lat, out lon))
                {
                    // The latitude and longitude of the center of the scheduled shoreline's nearest
                    //   12 arc-second tile was found.  This will be the shoreline's start-point.
                    shorelineStartPoint = $"{lat:F6},{lon:F6}";
                    // An empty trace is seeded with the derived point so the shoreline's first
                    // point and the stored start point agree.
                    if (ClassShorelineTrace.Shoreline.Points.Count == 0)
                    {
                        ClassShorelineTrace.Shoreline.Points.Add(shorelineStartPoint);
                    }
                    else if (shorelineStartPoint != ClassShorelineTrace.Shoreline.Points[0])
                    {
                        string firstPoint = ClassShorelineTrace.Shoreline.Points[0];
                        Log.Write(true, "@E59.028",
                            $"{nameof(WndSchedules)}.{nameof(CheckStartPoint)}: " +
                            $"Invalid start-point. The shoreline start-point '{firstPoint}' does not match "+
                            $"'{shorelineStartPoint}' in the scheduled shoreline: '{scheduleShoreline.FileName}'");
                        scheduleShoreline.TracingStatus = TRACING_STATUS.Invalid;
                        return;
                    }

                    // NaN angle: no direction has been chosen yet, so the angle button is offered
                    // in green.
                    SetStartPointData(lat, lon, double.NaN);
                    // Store the trace start-point in the ShorelineTracerData.StartPoint.
                    ClassShorelineTracerData.SetStartPoint(lat, lon);
                    bnUseShorelineStartPoint.IsEnabled = false;
                    bnSetStartPoint.IsEnabled = false;
                    return;
                }

                // Other start-points from the csv-file is defined in the Shorelines list.
                int count = ClassShorelineTrace.Shorelines.Count;
                // A stored start point is needed whenever the csv does not hold exactly one
                // shoreline, because the first point of a single shoreline cannot be used.
                if (count != 1)
                {
                    // StartPoint was null on entry to this branch, so this test only passes if the
                    // GetLatLon call above set it as a side effect.
                    if (ClassShorelineTracerData.StartPoint != null && 
                            double.IsNormal(ClassShorelineTracerData.StartPoint.Lat) &&
                            double.IsNormal(ClassShorelineTracerData.StartPoint.Lon))
                    {
                        var shoreline = new ClassShoreline();
                        lat = ClassShorelineTracerData.StartPoint.Lat;
                        lon = ClassShorelineTracerData.StartPoint.Lon;
                        shoreline.Points.Add($"{lat:F6},{lon:F6}");
                        ClassShorelineTracerData.SetStartPoint(lat, lon);
                        // The start point is added as a one-point shoreline so a trace list with
                        // zero or several shorelines still gets a start.
                        ClassShorelineTrace.AddShoreline(shoreline, false);
                        SetStartPointData(lat, lon, double.NaN);
                        bnUseShorelineStartPoint.IsEnabled = false;
                        bnSetStartPoint.IsEnabled = false;
                        return;
                    }

                    Log.Write(true, "@E59.029", $"{nameof(WndSchedules)}.{nameof(CheckStartPoint)}: " +
                            $"The ClassShorelineTrace.Shorelines.Count {count} is not 1.");
                    // Recording the shoreline as having an invalid start point keeps it NotStarted
                    // and lets the user pick a point by hand with the buttons re-enabled.
                    ClassData.InvalidStartPointAdd(scheduleShoreline.FileName);
                    scheduleShoreline.TracingStatus = TRACING_STATUS.Invalid;
                    bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
                    bnSetStartPoint.IsEnabled = CanSetStartPoint();
                    return;
                }

                if (ClassShorelineTrace.Shoreline.Points.Count > 0)
                {
                    // A point is stored as "lat,lon"; TrimEntries allows spaces after the comma.
                    // Fewer than two parts counts as invalid.
                    startPoints = ClassShorelineTrace.Shoreline.Points[0].Split(',', StringSplitOptions.TrimEntries);
                    if (startPoints.Length > 1 && ClassGlobal.GetLatLon(startPoints[0], startPoints[1], out lat, out lon))
                    {
                        // Store the trace start-point in the ShorelineTracerData.StartPoint.
                        ClassShorelineTracerData.SetStartPoint(lat, lon);
                        SetStartPointData(lat, lon, double.NaN);
                        bnUseShorelineStartPoint.IsEnabled = false;
                        bnSetStartPoint.IsEnabled = false;
                        return;
                    }
                    
                    ClassData.InvalidStartPointAdd(scheduleShoreline.FileName);
                    scheduleShoreline.TracingStatus = TRACING_STATUS.Invalid;
                    bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
                    bnSetStartPoint.IsEnabled = CanSetStartPoint();
                    return;
                }

                // A single shoreline with no points gives no start point; the choice is left to
                // the user.
                bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
                bnSetStartPoint.IsEnabled = CanSetStartPoint();
                return;
            }

            // From here on the tracer data already holds a start point, so it is validated and
            // compared rather than derived from the file name.
            var startPoint = ClassShorelineTracerData.StartPoint;
            lat = startPoint.Lat;
            lon = startPoint.Lon;
            // Latitude must lie in [-90, 90] and longitude in [-180, 180); 180 itself is rejected.
            // IsNormal also rejects NaN, infinities and exactly zero, so a point on the equator or
            // the prime meridian falls to the invalid branch.
            if (double.IsNormal(lat) && -90 <= lat && lat <= 90 &&
                double.IsNormal(lon) && -180 <= lon && lon < 180)
            {
                // A stop-point entry shows its location without an angle, since the angle only
                // matters for starting a trace.
                if (scheduleShoreline.IsStopPoint)
                {
                    SetStartPointData(lat, lon, double.NaN);
                    return;
                }

                SetStartPointData(lat, lon, startPoint.Angle);
                // A valid stored angle needs no further check; yellow marks the angle as set.
                if (IsValidStartAngle(startPoint.Angle))
                {
                    bnSetStartingAngle.Background = Brushes.Yellow;
                    return;
                }

                // The .csv file may be 1) empty, should have one point, or may be 2) bad.
                // The angle is NaN when there is one point in the shoreline.
                if (ClassShorelineTrace.Shoreline.Points.Count == 0)
                {
                    // An empty csv is seeded with the stored start point so the trace begins
                    // there.
                    ClassShorelineTrace.Shoreline.Points.Add($"{lat:F6},{lon:F6}");
                    bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
                    bnSetStartPoint.IsEnabled = CanSetStartPoint();
                    return;
                }

                // The csv file start-point.
                string point = ClassShorelineTrace.Shoreline.Points[0].Trim();
                if (!ClassGlobal.GetLatLon(point, out double Lat, out double Lon))
                {
                    Log.Write(true, "@E59.030",
                        $"{nameof(WndSchedules)}.{nameof(CheckStartPoint)}: " +
                        $"The shoreline start-point '{point}' is invalid in the 'Shoreline Tracer Data File' (*.stdf)");
                    scheduleShoreline.TracingStatus = TRACING_STATUS.Invalid;
                    return;
                }
                // Both sides are formatted with F6 before comparing, so points that differ only
                // past the sixth decimal (about 0.1 m) count as equal. For example 12.3456781 and
                // 12.3456784 both give "12.345678".
                string pointsLatLon = $"{Lat:F6},{Lon:F6}";

                // The scheduled shoreline's start-point.
                string scheduleLatLon = $"{lat:F6},{lon:F6}";
                // The file's first point and the stored start point must agree; a mismatch leaves
                // the shoreline NotStarted so it cannot be traced from a wrong origin.
                if (pointsLatLon != scheduleLatLon)
                {
                    Log.Write(true, "@E59.031",
                        $"{nameof(WndSchedules)}.{nameof(CheckStartPoint)}: " +
                        $"The shoreline start-point coordinates do not match:\r\n'" +
                        pointsLatLon + "' << the 1st point in the file.\r\n'" +
                        scheduleLatLon + $"' << the point in the file name.\r\n" +
                        "in the 'Shoreline Tracer Data File' (*.stdf)\r\n'" +
                        scheduleShoreline.FilePath + "'");
                    scheduleShoreline.TracingStatus = TRACING_STATUS.Invalid;
                    return;
                }
            }
            else
            {
                // Out of range or zero coordinates are treated like a missing start point.
                ClassData.InvalidStartPointAdd(scheduleShoreline.FileName);
                scheduleShoreline.TracingStatus = TRACING_STATUS.Invalid;
                bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
                bnSetStartPoint.IsEnabled = CanSetStartPoint();
            }
        }

        /// <summary>
        /// Automatically close the shoreline trace at the start-point when
        /// the shoreline nearly circles around the trace's start-point.
        /// <br/>Don't show the option when the scheduled shoreline is closed.
        /// </summary>
        /// <param name="scheduleShoreline"></param>
        private void EnableAutoClose(ClassScheduleShoreline scheduleShoreline)
        {
            // A closed shoreline cannot be traced further, so the option is hidden and also
            // unchecked so a stale check cannot take effect.
            if (scheduleShoreline.TracingStatus == TRACING_STATUS.IsClosed)
            {
                bdAutoCloseTrace.Visibility = Visibility.Hidden;
                xbAutoCloseTrace.IsEnabled = false;
                xbAutoCloseTrace.IsChecked = false;
                return;
            }

            // The stored setting is restored each time a shoreline is activated, so the checkbox
            // follows the session and not the last shoreline viewed.
            xbAutoCloseTrace.IsChecked = ClassShorelineTracerData.AutoCloseTrace;
            bdAutoCloseTrace.Visibility = Visibility.Visible;
            xbAutoCloseTrace.IsEnabled = true;
        }

        /// <summary>
        /// Every time the scheduled shoreline changes and when the Second-Pass starts
        /// this method sets the start-point and angle data in the text box.
        /// It also sets the current Shoreline Tracer Start Point in the ClassShorelineTracerData.
        /// </summary>
        private void SetStartPointData(double lat, double lon, double angle)
        {
            // Update the form from the default values: lat lon and angle.
            tbStartPoint.Text = $"({lat:F6},{lon:F6})";
            tbStartPoint.Background = null;  // enabled
            bnUseShorelineStartPoint.IsEnabled = false;
            bnSetStartPoint.IsEnabled = false;

            // Set startup ocean direction.
            if (ClassShorelineTrace.Shoreline.Points.Count > 1)
            {
                // This is (usually) a closed shoreline file so the starting angle is not required.
                bnSetStartingAngle.Background = Brushes.LightGray;
                bnSetStartingAngle.Content = "(NR)";
                bnSetStartingAngle.IsEnabled = false;
            }
            else if (double.IsNaN(angle))
            {
                bnSetStartingAngle.Background = Brushes.LightGreen;
                bnSetStartingAngle.Content = $"Angle...";
                bnSetStartingAngle.IsEnabled = true;
            }
            else if (IsValidStartAngle(angle))
            {
                // The angle is cut to whole degrees and padded to three digits, e.g. 45.8 shows as
                // "A 045...".
                bnSetStartingAngle.Content = $"A {(int)angle:D3}...";
                bnSetStartingAngle.Background = Brushes.Yellow;
                bnSetStartingAngle.IsEnabled = true;
            }
            else
            {
                // An invalid angle is still shown but its button is disabled and coloured pink.
                bnSetStartingAngle.Content = $"A {(int)angle:D3}...";
                bnSetStartingAngle.Background = Brushes.Pink;
                bnSetStartingAngle.IsEnabled = false;
            }

            // Store the starting angle with the tracer data start-point.
            if (ClassShorelineTracerData.StartPoint != null)
            {
                // This mirrors the button rule above: an angle is kept only while the trace has
                // fewer than two points.
                if (ClassShorelineTrace.Shoreline.Points.Count < 2)
                {
                    ClassShorelineTracerData.SetStartAngle(angle);
                }
                else
                {
                    ClassShorelineTracerData.SetStartAngle(double.NaN);
                }

                // Flagged even when nothing changed, so the tracer data is written on the next
                // save.
                ClassShorelineTracerData.IsModified = true;
            }

            DrawStartPoint = MainWindow.Object.DrawScheduleStartPoints;
        }

        /// <summary>
        /// Set the progress message in the 'tbSchedulePasses' (the text under the
        /// shoreline's progress meter). Also set the status in the Zoom window.
        /// This indicates one pass for one shoreline has been completed.  
        /// </summary>
        /// <param name="iPass"> 0 for the 'Scheduler Batch Job'; the pass number, otherwise. </param>
        /// <param name="text"> The message text. </param>
        private async Task SetSchedulePassText(int iPass, string text = "")
        {
            // Pass 0 is the batch job, which reports the lowest shoreline number rather than the
            // current index.
            if (iPass == 0)
            {
                tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}. {text}";
            }
            else
            {
                tbSchedulePasses.Text = $"Pass {iPass} of {MaxPasses}. Shoreline {iShoreline} of {MaxShoreline}. {text}";
            }

            MainWindow.Object.SetStatus(tbSchedulePasses.Text);
            SetProgress(tbSchedulePasses.Text);
            // The short delay yields to the dispatcher so the new text is drawn before further
            // work continues.
            await ClassGlobal.Delay("@D59.032", 50);
        }

        /// <summary>
        /// Set the message text in the border at top left.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="IsNew"></param>
        private void SetScheduleText(string text = "", bool IsNew = false)
        {
            // Empty or blank text marks the schedule as undefined in pink, whatever IsNew says.
            if (string.IsNullOrWhiteSpace(text))
            {
                tbSchedule.Text = "The schedule is undefined.";
                bdSchedule.Background = Brushes.Pink;
                return;
            }

            if (IsNew)
            {
                bdSchedule.Background = Brushes.Yellow;
                tbSchedule.Text = text;
            }
            else
            {
                bdSchedule.Background = null;
                tbSchedule.Text = text;
            }
        }

        /// <summary>
        /// Indicate the shoreline to be traced has already been traced when 
        ///   the 'Save Statistics' button was clicked.
        /// <br/>
        /// These two coditions indicate the shoreline has been traced:
        /// <br/> 
        ///   (a) the csv-file exists; and
        /// <br/> 
        ///   (b) the '.stdf' file exists.
        /// <para/> 
        /// Only reset the shoreline if the start point is the same, no exception
        /// was thrown in the shoreline process, the scheduled shoreline is a session.
        /// </summary>
        /// <param name="shoreline"></param>
        private static bool ShouldReset(ClassScheduleShoreline shoreline)
        {
            // Stop-point entries are never reset.
            if (shoreline.IsStopPoint)
            {
                return false;
            }

            // A case-insensitive check keeps the reset list free of duplicates that differ only in
            // letter case.
            if (!ClassContains.IgnoreCase(ClassData.TracingResetList, shoreline.FileName))
            {
                ClassData.TracingResetList.Add(shoreline.FileName);
            }

            return true;
        }

        /// <summary>
        /// Make the scheduled shoreline session current.
        /// </summary>
        /// <param name="session"></param>
        private async Task<bool> ActivateShorelineSession(string session)
        {
            // With no item selected the session is cleared and false returned.
            if (cbShorelineFiles.SelectedIndex > -1)
            {
                // Nothing is reloaded when the requested session is already both the scheduled
                // shoreline and the current session.
                if (!string.IsNullOrWhiteSpace(session) && 
                     session == ClassSchedules.ShorelineName && session == ClassSession.Current)
                {
                    return true;
                }

                // The wait indicator stays up through the load; it is hidden below only when no
                // verification or resume point still needs it.
                updatingScheduleWait.Visibility = Visibility.Visible;

                // Changing between run-time states turns off and on blocks

                bdStopPoint.Visibility = Visibility.Hidden;
                bdClosed.Visibility = Visibility.Hidden;

                // Tell the scheduler to load the session.
                if (await ShorelineSessionChanged(session))
                {
                    // Keep the wait indicator while verifying or while a resume point is pending.
                    if (!bdVerifying.IsVisible && bnGotoResumePoint.Tag == null)
                    {
                        updatingScheduleWait.Visibility = Visibility.Hidden;
                    }

                    EnableSessionButtons(cbShorelineFiles.SelectedIndex);
                    UpdateShorelineDataGroup();

                    bnOpenSessionFolder.IsEnabled = true;
                    bnFitView2.IsEnabled = true;
                    bnFitView.IsEnabled = true;
                    cbShorelineFiles.Focus();
                    return true;
                }
            }

            // Reached both when nothing is selected and when loading fails, so the main window
            // never keeps a half-activated session.
            MainWindow.Object.SetSession("", "");
            return false;
        }

        /// <summary>
        /// When the scheduled shoreline changes, this method executes.
        /// </summary>
        /// <param name="session"></param>
        private async Task<bool> ShorelineSessionChanged(string session)
        {
            // Until the window is ready no session is opened and the call counts as a failure.
            if (IsReady)
            {
                gbShorelines.Visibility = Visibility.Hidden;
                updatingScheduleWait.Visibility = Visibility.Visible;
                if (string.IsNullOrWhiteSpace(session))
                {
                    ClassSession.Close();
                    MainWindow.Object.SetTitle();
                }
                else
                {
                    double lat, lon;
                    if (ClassSession.Exists())
                    {
                        // No change.
                        if (ClassSchedules.ShorelineName == session)
                        {
                            return true;
                        }

                        // Save the current session's ".stdb", and, if changed, the ".stsf' and shorelines.

                        MainWindow.Object.WndTrainer.SaveSessionSettings();
                        MainWindow.Object.WndClassifier.SaveSessionSettings();
                        try
                        {
                            await ClassData.Save(ClassSchedules.GetSessionDataFile());
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.033", ex.Message);
                        }
                        try
                        {
                            ClassShorelineTracerData.Save("");
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E59.034", $"{nameof(WndSchedules)}." +
                                $"{nameof(ShorelineSessionChanged)}: " + ex.Message);
                        }

                        MainWindow.Object.SaveShorelines();
                    }

                    // The old session is closed before the new one is chosen, so a failure below
                    // leaves no session open.
                    ClassSession.Close();
                    MainWindow.Object.SetTitle();

                    // Make the scheduled shoreline the current session:
                    if (ClassSchedules.Shorelines.ContainsKey(session))
                    {
                        scheduleShoreline = ClassSchedules.Shorelines[session];
                        ClassSchedules.SetSelectedShoreline(scheduleShoreline);
                        if (scheduleShoreline.IsStopPoint)
                        {
                            tbShorelineStatus.Visibility = Visibility.Hidden;
                            tbShorelinePath.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            tbShorelinePath.Text = scheduleShoreline.FilePath;
                            tbShorelineStatus.Visibility = Visibility.Visible;
                            tbShorelinePath.Visibility = Visibility.Visible;
                        }

                        string sessionFolder = ClassSchedules.SessionGroupFolder;
                        if (Directory.Exists(sessionFolder))
                        {
                            // Only one session may be active at a time; a different active session
                            // blocks this change instead of being replaced.
                            if (ClassSession.IsActivated(ClassSchedules.ShorelineName))
                            {
                                if (ClassSchedules.ShorelineName != session)
                                {
                                    Log.Write($"{nameof(ClassSchedules)}.{nameof(ShorelineSessionChanged)}: " +
                                        $"Could not trace the '{session}' shoreline because the " +
                                        $"current session is '{ClassSchedules.ShorelineName}'.");
                                    return SessionChangeFailed();
                                }
                            }
                            else if (!ClassSession.IsActivated(session))
                            {
                                try
                                {
                                    ClassSession.Activate(session);
                                }
                                catch (Exception ex)
                                {
                                    Log.Write(true, "@E59.035", ex.Message + $" '{session}'");
                                    return SessionChangeFailed();
                                }
                            }
                        }
                        else
                        {
                            Log.Write(true, "@E59.036", "Could not activate the session. Could not find the folder:\r\n'"
                                + sessionFolder + "'");
                            return SessionChangeFailed();
                        }

                        // The scheduled shoreline is set as the current session.
                        // Load only the scheduled (current) shoreline settings.

                        MainWindow.Object.SetSession(session, sessionFolder);
                        DefaultSettings.SelectedSession = session;
                        // Old session data is cleared before any new file is read, so nothing from
                        // the previous shoreline survives a partial load.
                        ClearSessionData();
                        if (scheduleShoreline.IsStopPoint)
                        {
                            // A stop point has no trace of its own, so the shoreline lists are
                            // emptied and marked unmodified to avoid saving empty data over a real
                            // file.
                            ClassData.IsModified = false;
                            ClassShorelineTrace.Shorelines.Clear();
                            ClassShorelineTrace.IsModified = false;
                            ClassShorelineTracerData.IsModified = false;

                            // Disable shoreline path and status labels.
                            tbShorelineStatus.Visibility = Visibility.Hidden;
                            tbShorelinePath.Visibility = Visibility.Hidden;
                            gbShorelineData.Visibility = Visibility.Hidden;

                            // Show stop point text box.
                            bdStopPoint.Visibility = Visibility.Visible;
                            bnNext.IsEnabled = false;
                            bnLast.IsEnabled = false;

                            await VerifyShorelineData();
                            if (ClassGlobal.GetLatLon(scheduleShoreline.FileName, out lat, out lon))
                            {
                                MainWindow.Object.SetPlotCenter(lat, lon);
                            }

                            return true;
                        }
                        else
                        {
                            bdStopPoint.Visibility = Visibility.Hidden;
                            if (!File.Exists(scheduleShoreline.FilePath))
                            {
                                tbShorelinePath.Text = "Could not find the shoreline csv-file.";
                                tbShorelineStatus.Text = "Status: The shoreline data is not available.";
                                Log.Write($"Could not find the '{session}' csv-file: '{scheduleShoreline.FilePath}'");
                                tbShorelineStatus.Background = Brushes.Pink;
                                gbShorelineData.IsEnabled = false;
                            }
                            else
                            {
                                // Read associated shoreline tracer data file.
                                ClassSchedules.SetSelectedShoreline(scheduleShoreline);
                                // Settings are loaded before the tracer data file so its path
                                // refers to this session.
                                await MainWindow.Object.LoadCurrentSessionSettings();
                                string STDF = ClassSchedules.GetShorelineTracerDataFile();
                                if (string.IsNullOrWhiteSpace(STDF))
                                {
                                    Log.Write(true, "@E59.037", "The shoreline tracer data file is undefined.");
                                }
                                else if (!File.Exists(STDF))
                                {
                                    Log.Write(true, "@E59.038", "Could not find the shoreline tracer data file: '" + STDF + "'");
                                }
                                else
                                {
                                    try
                                    {
                                        // The tracer data must load before the auto-close option
                                        // and the start point are set, because both read it.
                                        ClassShorelineTracerData.Load(STDF);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Write(true, "@E59.039", ex.Message + $" '{STDF}'");
                                        return SessionChangeFailed();
                                    }

                                    // Show or hide the auto-close option for this shoreline.
                                    EnableAutoClose(scheduleShoreline);

                                    string SDF = ClassSchedules.GetSessionDataFile();
                                    if (!File.Exists(SDF))
                                    {
                                        Log.Write(true, "@E59.040", "Could not find the shoreline tracer data file: '" + SDF + "'");
                                    }
                                    else
                                    {
                                        // Read ".stdb" shoreline tracer window data file to create the Shorelines list:
                                        try
                                        {
                                            await ClassData.Load(SDF);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Write(true, "@E59.041", ex.Message + $" '{SDF}'");
                                            return SessionChangeFailed();
                                        }

                                        // Indicate the Model Windows are synchronized with the "Recent-Trace-Model-List.mtf"
                                        // and the "Recent-Land-Nomodel-List.mtf".
                                        if (File.Exists(ClassModels.MacroModelZipFile))
                                        {
                                            try
                                            {
                                                MainWindow.Object.ZipFileChanged(ClassModels.MacroModelZipFile);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(true, "@E59.042", ex.Message);
                                            }
                                        }
                                        else
                                        {
                                            MainWindow.Object.ZipFileMissing();
                                        }

                                        if (File.Exists(ClassModels.MicroModelZipFile))
                                        {
                                            try
                                            {
                                                MainWindow.Object.ZipFileChanged(ClassModels.MicroModelZipFile);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(true, "@E59.043", ex.Message);
                                            }
                                        }
                                        else
                                        {
                                            MainWindow.Object.ZipFileMissing();
                                        }

                                        // Check for a valid start-point returned by ClassSchedules.IsValid()
                                        // from a list of shorelines in the schedule or in a loaded shoreline csv-file.
                                        //  We don't know if (a) the shoreline csv-file has a start-point
                                        // or (b) the shoreline csv-file checked by IsValid() is the same shoreline
                                        //  file and, possiby, there was no call to SetSelectedSession() 
                                        //  called at session start.
                                        if (ClassGlobal.GetLatLon(ClassSchedules.ShorelineName, out lat, out lon))
                                        {
                                            // No start-point from 'StopTracePole' in the 'MainWindow.ShorelineTracerData';
                                            // there is no '.stmf' file for this scheduled shoreline.
                                            // Set and use the trace start-point from shoreline's coordinates.
                                            if (ClassShorelineTracerData.StartPoint == null)
                                            {
                                                ClassShorelineTracerData.SetStartPoint(lat, lon);
                                            }
                                            else
                                            {
                                                // Be sure the latitude and longitude match the shoreline's.
                                                ClassShorelineStartPoint currentStartPoint = ClassShorelineTracerData.StartPoint;
                                                // An exact double comparison; any difference,
                                                // however small, replaces the stored point and marks
                                                // it for saving.
                                                if (lat != currentStartPoint.Lat || lon != currentStartPoint.Lon)
                                                {
                                                    if (scheduleShoreline.IsStopPoint)
                                                    {
                                                        ClassShorelineTracerData.StartPoint.IsStopPoint = true;
                                                    }

                                                    // Use the latitude and longitude from the shoreline's file name
                                                    // and not the latitude and longitude from the '.stmf' file.
                                                    // It is assumed that a nearby tile is not a candidate.                         
                                                    ClassShorelineTracerData.StartPoint.Lat = lat;
                                                    ClassShorelineTracerData.StartPoint.Lon = lon;
                                                    ClassShorelineTracerData.IsModified = true;
                                                }
                                            }
                                        }

                                        // This shoreline track stop point was saved in one of two methods:
                                        // 1) The PLACE TRACE STOP LOCATION button.
                                        // 2) The CHANGE TRACE STOP LOCATION button.
                                        if (ClassShorelineTracerData.StartPoint != null && scheduleShoreline.IsStopPoint)
                                        {
                                            ClassShorelineTracerData.StartPoint.IsStopPoint = true;
                                        }

                                        // Selected again after loading, since the loads above may
                                        // have changed the selection.
                                        ClassSchedules.SetSelectedShoreline(scheduleShoreline);
                                        // Monitor the 12 arc-second tile button.
                                        // Showing the nearby stop-point tile may be required.
                                        if (scheduleShoreline.IsStopPoint)
                                        {
                                            if (ClassShorelineTracerData.StartPoint != null)
                                            {
                                                var startPoint = ClassShorelineTracerData.StartPoint;
                                                MainWindow.Object.SetPlotCenter(startPoint.Lat, startPoint.Lon);
                                            }
                                        }
                                        else
                                        {
                                            // Read the shoreline found in the 'Shoreline Tracer Data File'.
                                            DefaultSettings.SelectedShorelineFile = scheduleShoreline.FilePath;
                                            tbShorelinePath.Text = scheduleShoreline.FilePath;
                                            try
                                            {
                                                ClassShorelineTrace.Load(this, scheduleShoreline.FilePath);
                                                MainWindow.Object.GetShorelineLength();
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Write(true, "@E59.044", $"Could not load the shoreline csv-file: {ex.Message} '{scheduleShoreline.FilePath}'");
                                                return SessionChangeFailed();
                                            }

                                            // A scheduled csv must hold exactly one shoreline;
                                            // none or several fail the switch.
                                            if (ClassShorelineTrace.Shorelines.Count != 1)
                                            {
                                                Log.Write(true, "@E59.045", "The schedule's shoreline file does not contain a shoreline:\r\n'" +
                                                    scheduleShoreline.FilePath + "'");
                                                return SessionChangeFailed();
                                            }

                                            // With fewer than two points there is no trace end to
                                            // go to, so the view centres on the start point
                                            // instead.
                                            if (ClassShorelineTrace.Shoreline.Points.Count < 2)
                                            {
                                                if (ClassShorelineTracerData.StartPoint != null)
                                                {
                                                    var startPoint = ClassShorelineTracerData.StartPoint;
                                                    MainWindow.Object.SetPlotCenter(startPoint.Lat, startPoint.Lon);
                                                }
                                            }
                                            else if (ClassShorelineTrace.Shoreline.IsClosed())
                                            {
                                                // See if the shoreline has already been closed by the
                                                //  ClassShorelineTracerData.StartPoint.
                                                await MainWindow.Object.GotoTraceEndPoint();
                                                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
                                                int last = ClassShorelineTrace.Shoreline.Points.Count - 1;
                                                // With more than six points, the view centres five
                                                // points before the end so the closing join stays in
                                                // sight.
                                                if (last > 6)
                                                {
                                                    var lastPoint = ClassShorelineTrace.Shoreline.Points[last - 5];
                                                    if (ClassGlobal.GetLatLon(lastPoint, out lat, out lon))
                                                    {
                                                        MainWindow.Object.SetPlotCenter(lat, lon);
                                                        await MainWindow.Object.RedrawAllAsync();
                                                    }
                                                }

                                                // Block the now closed shoreline's tracing.
                                                tbProgressShoreline.Text = "The shoreline is closed and cannot be traced.";
                                                // Setting the state to Closed blocks further tracing
                                                // of this shoreline.
                                                scheduleShoreline.State = SHORELINE_STATE.IsClosed;
                                                bdAutoCloseTrace.Visibility = Visibility.Hidden;
                                                gbShorelineData.Visibility = Visibility.Hidden;
                                                tbProgressShoreline.Background = Brushes.Yellow;
                                                bdClosed.Visibility = Visibility.Visible;
                                                xbAutoCloseTrace.IsChecked = false;
                                                await ClassGlobal.Delay("@D59.046", 50);
                                            }
                                            else if (!bdVerifying.IsVisible)
                                            {
                                                await MainWindow.Object.GotoTraceEndPoint();
                                                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
                                            }
                                        }

                                        // Read reference files for this session.
                                        if (File.Exists(ClassShorelineTracerData.ScanlineProfileFile))
                                        {
                                            MainWindow.Object.WndClassifier.LoadScanlineProfile(ClassShorelineTracerData.ScanlineProfileFile);
                                        }

                                        // Shown again because loading above may have hidden it;
                                        // ActivateShorelineSession decides when to hide it.
                                        updatingScheduleWait.Visibility = Visibility.Visible;
                                        await MainWindow.Object.ScheduledShorelineChanged();
                                        MainWindow.Object.WndModels.InitializeAllWindows();

                                        // Verification runs last so it sees the fully loaded
                                        // session and models.
                                        await Verify();
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return SessionChangeFailed();

            // Hides the wait indicator and refreshes the model buttons so the window is usable
            // after a failed switch.
            bool SessionChangeFailed()
            {
                updatingScheduleWait.Visibility = Visibility.Hidden;
                MainWindow.Object.WndModels.UpdateTheModelRadioButtons();
                return false;
            }
        }
    }
}
