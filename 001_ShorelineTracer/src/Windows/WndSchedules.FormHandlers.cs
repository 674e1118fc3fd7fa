/*
 * Serves the schedules window's text boxes and buttons. Each numeric text handler trims and parses
 * its box. An accepted value goes to the window's fields and to DefaultSettings, or to the
 * classifier through ClassData, and the box turns pink when the value is rejected; these handlers
 * act only once IsReady is true. The button handlers add, remove, delete or relocate shorelines in
 * ClassSchedules, keep the cbShorelineFiles combo in step with the Shorelines dictionary, and then
 * re-run VerifyShorelineData and often a main-window redraw. Plot and window actions go through
 * MainWindow.Object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    public partial class WndSchedules : Window
    {
        /// <summary>
        /// Checks the save-interval box against one of two ranges, chosen by the
        /// xbSaveShorelineByMinutes check box. A valid number is stored both in DefaultSettings and
        /// in the window's SaveShorelineInterval field; anything else leaves the box pink.
        /// </summary>
        private void TextBox_SaveShorelineInterval(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
            {
                // The box is reset to white first, so a value that becomes valid loses its earlier
                // pink. A blank box returns right after this and stays white without changing any
                // stored value.
                tbSaveShorelineInterval.Background = System.Windows.Media.Brushes.White;
                string Put = tbSaveShorelineInterval.Text.Trim();

                if (string.IsNullOrWhiteSpace(Put))
                    return;

                // Reading Value through the null-forgiving operator requires the check box to hold
                // true or false rather than null.
                if (xbSaveShorelineByMinutes.IsChecked!.Value)
                {
                    int I;
                    // Minutes mode accepts 0 through 30 inclusive. For example, "15" is stored as
                    // 15, while "31" or "-1" falls through to the pink background.
                    if (int.TryParse(Put, out I) && 0 <= I && I <= 30)
                    {
                        DefaultSettings.SaveShorelineMinutes = I;
                        SaveShorelineInterval = I;
                        return;
                    }
                }
                else
                {
                    int I;
                    // The other mode accepts 0, or 10 through 200. So "0" and "120" are kept, but
                    // "5" and "201" are rejected; zero is tested apart from the 10 to 200 band.
                    if (int.TryParse(Put, out I) && (I == 0 || (10 <= I && I <= 200)))
                    {
                        DefaultSettings.SaveShorelineInterval = I;
                        SaveShorelineInterval = I;
                        return;
                    }
                }
                // This line is reached only when parsing or a range test failed, because every
                // accepted path returns first.
                tbSaveShorelineInterval.Background = System.Windows.Media.Brushes.Pink;
            }
        }

        /// <summary>
        /// On every edit, checks that the named return-path file exists in
        /// ClassReturnPaths.GetFolder() with the ".rpd" extension; for example, "Harbor" is looked
        /// up as folder\Harbor.rpd. Unlike the numeric boxes, it runs even before IsReady is set.
        /// </summary>
        private void TextBox_ReturnPathChanged(object c, TextChangedEventArgs _1)
        {
            // The clear button starts disabled and is enabled only when the file is found, so a
            // blank or unknown name can never be cleared.
            bnReturnPathClear.IsEnabled = false;
            ReturnPathDataFileName.Background = System.Windows.Media.Brushes.AliceBlue;
            // Blank text keeps the neutral AliceBlue background instead of turning pink.
            if (string.IsNullOrWhiteSpace(ReturnPathDataFileName.Text))
                return;
            string FileName = ReturnPathDataFileName.Text.Trim();
            if (File.Exists(ClassReturnPaths.GetFolder() + @"\" + FileName + ".rpd"))
            {
                bnReturnPathClear.IsEnabled = true;
                return;
            }
            ReturnPathDataFileName.Background = System.Windows.Media.Brushes.Pink;
        }

        /// <summary>
        /// Accepts a classifier step size of 4 to 32. byte.TryParse already rejects negatives and
        /// anything above 255, so "300" fails at the parse and "2" fails at the range test; both
        /// end pink.
        /// </summary>
        private void TextBox_StepSizeChanged(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
            {
                // Setting the background to null drops the local pink, so the box returns to the
                // control's default look.
                tbStepSize.Background = null;
                if (byte.TryParse(tbStepSize.Text.Trim(), out byte Value))
                {
                    if (4 <= Value && Value <= 32)
                    {
                        // The value is copied into the classifier window's own step-size box
                        // before ClassData stores it, so both windows show the same number.
                        MainWindow.Object.WndClassifier.tbStepSize.Text = Value.ToString();
                        ClassData.SetClassifierStepSize(Value);
                        return;
                    }
                }
                tbStepSize.Background = System.Windows.Media.Brushes.Pink;
            }
        }

        /// <summary>
        /// Reads the shoreline range as "Min,Max", stores both bounds in the window fields and in
        /// DefaultSettings, and refreshes the pass and shoreline status line.
        /// </summary>
        private void TextBox_MaxShorelines(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
            {
                string Put = tbShorelinesToTrace.Text.Trim();
                // A blank box selects every scheduled shoreline. With 12 shorelines it becomes 0
                // and 12, and "0,12" is written back into the box.
                if (string.IsNullOrWhiteSpace(Put))
                {
                    MinShoreline = 0;
                    // The checked cast throws OverflowException when the schedule holds more than
                    // 65535 shorelines, instead of wrapping the count.
                    MaxShoreline = checked((System.UInt16)ClassSchedules.Shorelines.Count);
                    tbShorelinesToTrace.Text = $"{MinShoreline},{MaxShoreline}";
                    DefaultSettings.MinShoreline = MinShoreline;
                    DefaultSettings.MaxShoreline = MaxShoreline;
                    tbShorelinesToTrace.Background = null;
                    tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}.";
                    return;
                }

                // TrimEntries lets " 3 , 9 " parse the same as "3,9". Any field count other than
                // two, or a value outside 0 to 65535, leaves the box pink.
                string[] Fields = Put.Split(',', StringSplitOptions.TrimEntries);
                if (Fields.Length == 2 && ushort.TryParse(Fields[0], out ushort Min) && ushort.TryParse(Fields[1], out ushort Max))
                {
                    // A Max of zero stands for the whole schedule, so "2,0" with 12 shorelines
                    // becomes 2 and 12.
                    if (Max == 0)
                        Max = checked((System.UInt16)ClassSchedules.Shorelines.Count);
                    // Equal bounds pass, as in "4,4". A reversed pair such as "9,3" is rejected,
                    // and neither the fields nor the settings change.
                    if (Min <= Max)
                    {
                        MinShoreline = Min;
                        MaxShoreline = Max;
                        DefaultSettings.MinShoreline = Min;
                        DefaultSettings.MaxShoreline = Max;
                        tbShorelinesToTrace.Background = null;
                        // The text is rewritten in the same "Min,Max" form that this handler
                        // accepts.
                        tbShorelinesToTrace.Text = $"{MinShoreline},{MaxShoreline}";
                        tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}.";
                        return;
                    }
                }
                tbShorelinesToTrace.Background = System.Windows.Media.Brushes.Pink;
            }
        }

        /// <summary>
        /// Parses the maximum pass count as a byte. A blank box or a zero falls back to one more
        /// than the number of scheduled shorelines.
        /// </summary>
        private void TextBox_MaxPasses(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
            {
                byte Value;
                string Put = tbMaxPasses.Text.Trim();
                if (string.IsNullOrWhiteSpace(Put))
                {
                    // With 12 shorelines the default is 13. With 255 or more shorelines, the
                    // checked cast throws OverflowException instead of wrapping to a small count.
                    Value = checked((byte)(ClassSchedules.Shorelines.Count + 1));
                    tbMaxPasses.Text = Value.ToString();
                    tbMaxPasses.Background = null;
                    DefaultSettings.MaxPasses = Value;
                    tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}.";
                    return;
                }

                // byte.TryParse limits the box to 0 through 255, so "300" or "-1" turns it pink.
                if (byte.TryParse(Put, out Value))
                {
                    // Zero here means "use the default" and receives the same
                    // shoreline-count-plus-one value as a blank box; for example, 12 shorelines
                    // give 13.
                    if (Value == 0d)
                        Value = checked((byte)(ClassSchedules.Shorelines.Count + 1));
                    tbMaxPasses.Text = Value.ToString();
                    tbMaxPasses.Background = null;
                    DefaultSettings.MaxPasses = Value;
                    MaxPasses = Value;
                    tbSchedulePasses.Text = $"Pass 0 of {MaxPasses}.  Shoreline {MinShoreline} of {MaxShoreline}.";
                    return;
                }
                tbMaxPasses.Background = System.Windows.Media.Brushes.Pink;
            }
        }

        private void TextBox_GroupName(object c, TextChangedEventArgs _1)
        {
        }

        /// <summary>
        /// Shows the tracing-sequence window, owned by the main window. It then polls the window's
        /// visibility every 333 ms without blocking the UI thread, and verifies the shoreline data
        /// again once the user has closed or hidden it.
        /// </summary>
        private async void Button_ShorelineFilesCreate(object c, RoutedEventArgs _1)
        {
            wndScheduledShorelineTracingSequence.Owner = MainWindow.Object;
            wndScheduledShorelineTracingSequence.Show();

            while (wndScheduledShorelineTracingSequence.IsVisible)
                await ClassGlobal.Delay("@D59.094", 333);

            await VerifyShorelineData();
        }

        private void Button_ShorelineDataChange(object c, RoutedEventArgs _1)
        {
            // While a schedule is started, its shoreline data stays locked. Otherwise the data
            // group box is unlocked and Start is disabled, so the schedule cannot begin while the
            // data is being edited.
            if (IsStarted)
                MB.OK(this, "To change the selected shoreline data, first 'Stop' the schedule and then try again.",
                    "Could not change the selected shoreline data");
            else
            {
                bnScheduleStart.IsEnabled = false;
                gbShorelineData.IsEnabled = true;
            }
        }

        private async void Button_VerifyAll(object c, RoutedEventArgs _1)
        {
            await VerifyAll();
        }

        /// <summary>
        /// Computes a lat/lon box around the loaded shoreline trace and fits the main plot to it;
        /// when the box collapses to one point, it uses a fixed zoom instead.
        /// </summary>
        private async void Button_FitView(object c, RoutedEventArgs _1)
        {
            try
            {
                // These starting values pair with the comparisons below. MinLat and MaxLon grow up
                // from MinValue, while MaxLat and MinLon shrink down from MaxValue, so MinLat ends
                // as the largest latitude and MaxLat as the smallest.
                double MinLat = double.MinValue;
                double MaxLat = double.MaxValue;
                double MaxLon = double.MinValue;
                double MinLon = double.MaxValue;

                if (ClassShorelineTrace.Shorelines.Count == 0)
                {
                    MB.OK(this, "Could not find the shoreline.", "Could not fit the selected 'Shoreline Trace'");
                    return;
                }

                // When there are shorelines but no points, a box reaching 0.001 degrees each way
                // around the start point is used instead. For example, start (45.0,-63.0) gives
                // MinLat 45.001, MaxLat 44.999, MinLon -63.001 and MaxLon -62.999.
                if (ClassShorelineTrace.TotalPoints == 0)
                {
                    if (ClassShorelineTracerData.StartPoint != null)
                    {
                        double SP = ClassShorelineTracerData.StartPoint.Lat;
                        double SL = ClassShorelineTracerData.StartPoint.Lon;
                        MinLat = SP + 0.001;
                        MinLon = SL - 0.001;
                        MaxLat = SP - 0.001;
                        MaxLon = SL + 0.001;
                    }
                    else
                    {
                        MB.OK(this, "Could not find any shoreline coordinates.", "Could not fit the selected 'Shoreline Trace'");
                        return;
                    }
                }
                else
                {
                    foreach (ClassShoreline Shoreline in ClassShorelineTrace.Shorelines)
                    {
                        // Each point is a "lat,lon" string. Blank strings, strings without exactly
                        // two comma fields, and pairs that GetLatLon rejects are skipped. For
                        // example, points (10,20) and (11,21) leave MinLat 11, MaxLat 10, MinLon
                        // 20 and MaxLon 21.
                        foreach (string Point in Shoreline.Points)
                        {
                            if (!string.IsNullOrWhiteSpace(Point))
                            {
                                string[] Fields = Point.Split(',');
                                if (Fields.Length == 2 && ClassGlobal.GetLatLon(Fields[0], Fields[1], out double Lat, out double Lon))
                                {
                                    if (MinLat < Lat)
                                        MinLat = Lat;
                                    if (MaxLat > Lat)
                                        MaxLat = Lat;
                                    if (MinLon > Lon)
                                        MinLon = Lon;
                                    if (MaxLon < Lon)
                                        MaxLon = Lon;
                                }
                            }
                        }
                    }
                }

                ClassLatLonRectangle LLR =  new(MinLat, MinLon, MaxLat, MaxLon, "");

                // After fitting and redrawing, the plot's actual center and scale are read back
                // into ClassData, so the stored view matches what is shown.
                if (LLR.IsValid())
                {
                    await MainWindow.Object.FitToView(LLR);
                    await MainWindow.Object.RedrawAllAsync();

                    MainWindow.Object.GetPlotCenter(out double Lat, out double Lon);
                    ClassData.PlotScale = MainWindow.Object.GetPlotScale();
                    ClassData.SetPlotLatLon(Lat, Lon);
                }
                else if (MinLat == MaxLat && MinLon == MaxLon)
                {
                    // Reached when the box fails IsValid but collapses to a single location, as
                    // when all parsed points are identical. The plot is then centered there at
                    // scale 19.
                    MainWindow.Object.SetPlotCenter(MinLat, MinLon);
                    await MainWindow.Object.SetPlotScale(19, true);
                }
                else
                    MB.OK(this, "Invalid rectangle:\r\n\r\n"
                        + $" NW ({LLR.North:F6},{LLR.West:F6})\r\n"
                        + $" SE ({LLR.South:F6},{LLR.East:F6})", "Could not fit-to-view the 'Shoreline Trace' csv-file data");
            }
            catch (Exception Fault)
            {
                // Any exception from parsing, fitting or redrawing ends in a message box and does
                // not leave this async void handler.
                MB.OK(this, Fault.Message, "Could not fit the selected 'Shoreline Trace'");
            }
        }

        private void Button_OpenModels(object c, RoutedEventArgs _1)
        {
            if (MainWindow.Object.WndModels.IsVisible)
                MainWindow.Object.WndModels.Hide();
            else
                MainWindow.Object.WndModels.Show();
        }

        private async void Button_Verify(object c, RoutedEventArgs _1)
        {
            await Verify();
        }

        /// <summary>
        /// A false return is turned into an exception, so both kinds of failure share one message
        /// box. The loaded trace is cleared afterwards whether creation succeeded or not.
        /// </summary>
        private void Button_CreateShorelinePointSequence(object c, RoutedEventArgs _1)
        {
            try
            {
                if (!CreateShorelinePointSequence())
                    throw new Exception("Check to log-file for the error messages.");
            }
            catch (Exception Fault)
            {
                MB.OK(this, Fault.Message, "Could not create the schedule's point sequence");
            }
            ClassShorelineTrace.ShorelinesClear();
        }

        /// <summary>
        /// Relocates a shoreline's start point chosen by the user. It copies the shoreline folder's
        /// top-level files to a folder named with the new coordinates, points the schedule at the
        /// new names, rewrites the start-point csv and then deletes the old folder.
        /// </summary>
        private async void Button_MoveShorelineStartPoint(object c, RoutedEventArgs _1)
        {
            if (cbShorelineFiles.SelectedIndex < 0)
            {
                MB.OK(this, "The shoreline is not selected.", "Could not move the shoreline (lat,lon)");
                return;
            }

            ClassScheduleShoreline? Shoreline = ClassSchedules.GetSelectedShoreline();
            if (Shoreline == null)
            {
                MB.OK(this, "The selected shoreline is undefined.", "Could not move the shoreline (lat,lon)");
                return;
            }

            // The next two checks allow a move only when the loaded trace holds at most one
            // shoreline, and that shoreline holds at most one point.
            if (ClassShorelineTrace.Shorelines.Count > 1)
            {
                MB.OK(this, "The selected shoreline has more than 1-shoreline: '" + ClassShorelineTrace.Shorelines.Count + "'.", "Could not move the shoreline (lat,lon)");
                return;
            }

            if (ClassShorelineTrace.Shoreline.Points.Count > 1)
            {
                MB.OK(this, "The selected shoreline:\r\n\r\n'" + Shoreline.FileName + $"'\r\n\r\nhas '{ClassShorelineTrace.Shoreline.Points.Count}' points. The program can rename the shoreline if it can contains just the start-point.", "Could not move the shoreline (lat,lon)");
                return;
            }

            // The old coordinates are parsed from the file name. They must parse, because their
            // formatted text is what gets replaced in every path.
            if (!ClassGlobal.GetLatLon(Shoreline.FileName, out double oLat, out double oLon))
            {
                MB.OK(this, "The selected shoreline's (lat,lon) is invalid in:\r\n\r\n'" + Shoreline.FileName + "'\r\n\r\nThe program cannot rename the shoreline if the file name does not contain a valid '(lat,lon)' location.", "Could not move the shoreline (lat,lon)");
                return;
            }

            if (!MB.Yes(this, "In the main plot window,\r\n\r\n"
                + "The program will display the 'Go to (lat,lon)' form. If necessary, move the form.\r\n\r\n"
                + " 1 - In the plot, center and scale the new start-point.\r\n\r\n"
                + " 2 - Move the mouse cursor to the start-point (lat,lon).\r\n\r\n"
                + " 3 - Click the mouse right-button and in the menu,\r\n"
                + "     select the 'Copy coordinate' command.\r\n\r\n"
                + " 4 - In the 'Lat' box of the 'Go to (lat,lon)' form,\r\n"
                + "     paste the copied coordinate.\r\n\r\n"
                + " 5 - To accept, click the 'Okay' button.\r\n\r\n"
                + "Do you want to get the new start-point now?",
                "Get the shoreline's new start-point location"))
            {
                return;
            }

            try
            {
                // GotoLatLon is repeated until the user accepts a location or declines to try
                // again. An invalid pick and a rejected confirmation both lead to the retry
                // question.
                do
                {
                    (double nLat, double nLon, bool IsValid) = await MainWindow.Object.GotoLatLon();
                    if (IsValid)
                    {
                        if (MB.Yes(this, $"Old location: ({oLat:F6},{oLon:F6})\r\n\r\n"
                            + $"New location: ({nLat:F6},{nLon:F6})\r\n\r\n"
                            + "From the old location to the new location,\r\n"
                            + " the program will rename the shoreline files,\r\n"
                            + " will change the schedule data, and\r\n"
                            + " will reset the start-point.\r\n\r\nDo you want to move the start-point now?",
                            "Verify: Move the shoreline start-point"))
                        {
                            // Both locations are formatted to six decimals in parentheses; for
                            // example, 44.5 and -63.25 become "(44.500000,-63.250000)". Replace
                            // swaps only text that matches this exact form.
                            string Old = $"({oLat:F6},{oLon:F6})";
                            string New = $"({nLat:F6},{nLon:F6})";

                            string oldFolder = Path.GetDirectoryName(Shoreline.FilePath)!;
                            string newFolder = oldFolder.Replace(Old, New);

                            string Message;
                            try
                            {
                                // CreateDirectory does nothing when the folder already exists. A
                                // failure here stops the move before any file is copied or any
                                // schedule data changes.
                                Directory.CreateDirectory(newFolder);
                            }
                            catch (Exception Fault)
                            {
                                MB.OK(this, Message = Fault.Message + "\r\n'" + newFolder + "'", "Could not create the new shoreline folder");
                                Log.Write(true, "@E59.095", Message);
                                return;
                            }

                            // Directory.GetFiles without a search option lists only top-level
                            // files. An empty folder is reported, but the move still continues.
                            string[] Files = Directory.GetFiles(oldFolder, "*");
                            if (Files.Length == 0)
                                MB.OK(this, oldFolder, "Could not find any files in the old-folder");

                            foreach (string oldFile in Files)
                            {
                                string newFile = oldFile.Replace(Old, New);
                                try
                                {
                                    // Overwrite replaces any file already at the new path. The
                                    // first copy failure stops the move, leaving the schedule and
                                    // the old folder unchanged and the new folder partly filled.
                                    File.Copy(oldFile, newFile, overwrite: true);
                                }
                                catch (Exception Fault)
                                {
                                    MB.OK(this, Message = Fault.Message + "\r\n"
                                        + $"Old file: '{oldFile}'\r\n"
                                        + $"New file: '{newFile}'", "Could not create the new shoreline folder");
                                    Log.Write(true, "@E59.096", Message);
                                    return;
                                }
                            }

                            // Order is important.  Can't delete "oldFolder" until the schedule
                            // points to the "newFolder".

                            Shoreline.FileName = Shoreline.FileName.Replace(Old, New);
                            Shoreline.FilePath = Shoreline.FilePath.Replace(Old, New);

                            // The schedule is flagged modified and saved. A failed save is only
                            // reported, and the csv rewrite and the folder delete below still run.
                            ClassSchedules.IsModified = true;
                            if (!await ClassSchedules.Save(""))
                                MB.OK(this, "Could not save the revised schedule.", "An un-expected error occurred");

                            string newCsvFile = ClassSchedules.GetCsvFile();
                            // When the schedule's csv file exists, it is deleted and then
                            // rewritten as one "lat,lon" line holding the new start point, such as
                            // "44.500000,-63.250000". A failed delete skips the write.
                            if (File.Exists(newCsvFile))
                            {
                                Message = $"{nLat:F6},{nLon:F6}\r\n";
                                try
                                {
                                    File.Delete(newCsvFile);
                                    try
                                    {
                                        File.WriteAllText(newCsvFile, Message);
                                    }
                                    catch (Exception Fault2)
                                    {
                                        MB.OK(this, Fault2.Message + "\r\n'" + newCsvFile + "'", "Could not save the new start-point in the csv-file");
                                    }
                                }
                                catch (Exception Fault1)
                                {
                                    MB.OK(this, Fault1.Message + "\r\n'" + newCsvFile + "'", "Could not delete the old start-point csv-file");
                                }
                            }

                            try
                            {
                                // The recursive delete runs only after the copies and the schedule
                                // update. If it fails, both folders remain and the user is told to
                                // delete the old one by hand.
                                Directory.Delete(oldFolder, recursive: true);
                            }
                            catch (Exception Fault)
                            {
                                MB.OK(this, Message = Fault.Message + "\r\n'" + oldFolder + "'\r\n\r\nYou need to manually delete the folder and files.", "Could not delete the old shoreline folder and files");
                                Log.Write(true, "@E59.097", Message);
                            }

                            MB.OK(this, "WARNING:\r\n\r\nIf the shoreline's new start-point has changed the schedule's sequence, then you will need to manually edit the schedule and move the shoreline to the correct position in the sequence.", "The shoreline start-point location has changed");

                            // Reopened, so that the schedule's key and combo item go by the new name.
                            await ReopenSchedule();

                            // After the move, break leaves the retry loop, even when some later
                            // steps only reported errors.
                            break;
                        }
                    }
                    // nLat and nLon show whatever GotoLatLon returned, even when IsValid was
                    // false.
                    if (!MB.Yes(this, $"The value is invalid: '({nLat:F6},{nLon:F6})'\r\n"
                        + "or you rejected the new (lat,lon) value.\r\n\r\nDo you want to try again?",
                        "Could not change the shoreline start-point location"))
                            break;
                }
                while (true);
            }
            catch (Exception Fault)
            {
                Log.Write(true, "@E59.098", Fault.Message);
                MB.OK(this, Fault.Message, "Could not change the shoreline start-point location");
            }
        }

        /// <summary>
        /// Takes the selected shoreline out of the schedule and the combo box but keeps its session
        /// folder on disk, then verifies again and redraws.
        /// </summary>
        private async void Button_ShorelineFileRemove(object c, RoutedEventArgs _1)
        {
            if (cbShorelineFiles.SelectedIndex > -1)
            {
                string id = (string)cbShorelineFiles.SelectedItem;
                // A selected name that is missing from the Shorelines dictionary makes the click
                // do nothing.
                if (!ClassSchedules.Shorelines.ContainsKey(id))
                    return;
                if (MB.Yes(this, "Selected shoreline 'Session': '" + id + 
                    "'\r\n\r\nThe program will remove the '" + id + "' shoreline from the schedule.\r\n\r\nThe program will not delete the related 'Session' folders and files."
                    + "\r\n\r\nDo you really want to remove the shoreline?", "Verify: Remove the selected shoreline 'Session'"))
                {
                        tbShorelinePath.Text = "The shoreline file is undefined.";
                        ClassSchedules.ShorelineRemove(id);
                        cbShorelineFiles.Items.Remove(id);
                        // Clearing the selection and disabling both buttons keeps a removed id
                        // from being acted on again.
                        cbShorelineFiles.SelectedIndex = -1;
                        bnShorelineDelete.IsEnabled = false;
                        bnShorelineRemove.IsEnabled = false;
                        ClassData.IsModified = false;

                    await VerifyShorelineData();
                    await MainWindow.Object.RedrawAllAsync();
                }
            }
        }

        /// <summary>
        /// Deletes the selected shoreline's whole session folder and then removes it from the
        /// schedule. If the folder is already gone, only the schedule entry is removed.
        /// </summary>
        private async void Button_ShorelineFileDelete(object c, RoutedEventArgs _1)
        {
            if (cbShorelineFiles.SelectedIndex > -1)
            {
                string id = (string)cbShorelineFiles.SelectedItem;
                if (!ClassSchedules.Shorelines.ContainsKey(id))
                    return;
                if (MB.Yes(this, "Selected shoreline 'Session': '" + id
                        + "'\r\n\r\nWARNING: The program will delete the '" + ClassSchedules.ShorelineName
                        + "' folders and files.\r\n\r\nYou should only use this option to replace a misplaced scheduled shoreline start-point.\r\n\r\nDo you really want to delete the 'Session'?",
                    "Verify: Delete the selected shoreline 'Session'"))
                {
                    // The folder is the directory part of the shoreline's FilePath, so every file
                    // under it, subfolders included, is deleted.
                    string p = Path.GetDirectoryName(ClassSchedules.Shorelines[id].FilePath)!;
                    if (Directory.Exists(p))
                    {
                        // Files are deleted one at a time first. The first failure ends the
                        // handler, leaving the files deleted so far gone and the schedule entry in
                        // place.
                        foreach (string fp in Directory.GetFiles(p, "*.*", SearchOption.AllDirectories))
                        {
                            try
                            {
                                File.Delete(fp);
                            }
                            catch (Exception Fault)
                            {
                                MB.OK(this, Fault.Message + " '" + fp + "'", "Could not delete the 'Session' files");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // With no folder there is nothing to delete, so the entry is dropped at
                        // once with the same combo, button and verification updates as a full
                        // delete.
                        tbShorelinePath.Text = "The shoreline file is undefined.";
                        ClassSchedules.ShorelineRemove(id);
                        cbShorelineFiles.Items.Remove(id);
                        cbShorelineFiles.SelectedIndex = -1;
                        bnShorelineDelete.IsEnabled = false;
                        bnShorelineRemove.IsEnabled = false;
                        ClassData.IsModified = false;

                        await VerifyShorelineData();
                        await MainWindow.Object.RedrawAllAsync();

                        return;
                    }

                    try
                    {
                        // With the files gone, the recursive delete removes the remaining
                        // subfolders and the folder itself. A failure here keeps the schedule
                        // entry.
                        Directory.Delete(p, recursive: true);
                    }
                    catch (Exception Fault)
                    {
                        MB.OK(this, Fault.Message + " '" + p + "'", "Could not delete the 'Session' folders");
                        return;
                    }

                    tbShorelinePath.Text = "The shoreline file is undefined.";
                    ClassSchedules.ShorelineRemove(id);
                    cbShorelineFiles.Items.Remove(id);
                    cbShorelineFiles.SelectedIndex = -1;
                    bnShorelineDelete.IsEnabled = false;
                    bnShorelineRemove.IsEnabled = false;
                    ClassData.IsModified = false;

                    await VerifyShorelineData();
                    await MainWindow.Object.RedrawAllAsync();
                }
            }
        }

        private void Button_ShowMacroModelImages(object c, RoutedEventArgs _1)
        {
            // The options menu is closed first. Nothing else happens when either the class folder
            // or the model folder is missing.
            menuOptions.IsSubmenuOpen = false;

            string macroPath = ClassModels.GetMacroModelClassFolder();
            if (Directory.Exists(macroPath))
            {
                // The class folder's last path segment names the viewer, while the images
                // themselves come from GetMacroModelFolder.
                string name = Path.GetFileName(macroPath);
                string path = ClassModels.GetMacroModelFolder();

                if (Directory.Exists(path))
                {
                    // Shoreline Class[0]=Seaward-0,1.png
                    string[] fps = Directory.GetFiles(path, "Shoreline Class*.png", SearchOption.TopDirectoryOnly);

                    // Only top-level matches are listed. When none is found, a message is shown
                    // instead of an empty viewer.
                    if (fps.Length == 0)
                        MB.OK(this, $"Could not find any images in the folder: '{path}'", 
                            "Could not show the macro-model image");
                    else
                        new WndMacroModelImages()
                        {
                            // The viewer is owned by this window and shown modelessly, so the
                            // schedules window stays usable while it is open.
                            Owner = this,
                            MacroModelName = name,
                            ImageFilePaths = fps
                        }
                        .Show();
                }
            }
        }

        private async void Button_ShorelineFileAdd(object c, RoutedEventArgs _1)
        {
            string sf = ClassData.GetSessionsFolder();

            // The file dialog opens in the sessions folder that ClassData reports.
            OpenShorelineFileDialog.InitialDirectory = sf;
            if (OpenShorelineFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen files join the list box, which holds the schedule's shorelines, then
                // the schedule, which keeps its earlier entries and gains the new ones, refills it.
                foreach (string fp in OpenShorelineFileDialog.FileNames)
                {
                    // Blank paths are skipped. Each listed name is the file name without its
                    // extension, so "Bay.csv" appears as "Bay".
                    if (!string.IsNullOrWhiteSpace(fp))
                    {
                        string Name = Path.GetFileNameWithoutExtension(fp);
                        // Names are compared ignoring case, so a file already scheduled or picked
                        // twice, even with different casing, is added once.
                        if (!ClassContains.IgnoreCase(cbShorelineFiles.Items, Name))
                        {
                            cbShorelineFiles.Items.Add(Name);
                            ClassSchedules.ShorelineAdd(new ClassScheduleShoreline(fp, false));
                        }
                    }
                }
                // LoadForm runs once, after every chosen file has been added. The clear and
                // save-as buttons are then enabled only if the schedule holds at least one
                // shoreline.
                await LoadForm();

                bnShorelinesClear.IsEnabled = ClassSchedules.Shorelines.Count > 0;
                bnScheduleSaveAs.IsEnabled = ClassSchedules.Shorelines.Count > 0;

                await VerifyShorelineData();
            }
        }

        /// <summary>
        /// After confirmation, empties both the schedule's Shorelines dictionary and the combo box
        /// in one step and verifies again; no files are touched.
        /// </summary>
        private async void Button_ShorelinesClear(object c, RoutedEventArgs _1)
        {
            if (MB.Yes(this, "The program will not delete any shoreline 'Session' folders or files.\r\n\r\nDo you really want to remove all shorelines from the schedule?",
                    "Verify: Remove all shorelines from the schedule"))
            {
                bnShorelinesClear.IsEnabled = false;
                ClassSchedules.Shorelines.Clear();
                cbShorelineFiles.Items.Clear();
                ClassData.IsModified = false;

                await VerifyShorelineData();
            }
        }

        /// <summary>
        /// The classifier and trainer windows are shown one at a time: showing either one hides the
        /// other, and clicking while it is visible just hides it.
        /// </summary>
        private void Button_OpenClassifier(object c, RoutedEventArgs _1)
        {
            if (MainWindow.Object.WndClassifier.IsVisible)
                MainWindow.Object.WndClassifier.Hide();
            else
            {
                MainWindow.Object.WndTrainer.Hide();
                MainWindow.Object.WndClassifier.Show();
                MainWindow.Object.WndClassifier.Activate();
            }
        }

        private void Button_OpenTrainer(object c, RoutedEventArgs _1)
        {
            if (MainWindow.Object.WndTrainer.IsVisible)
                MainWindow.Object.WndTrainer.Hide();
            else
            {
                MainWindow.Object.WndTrainer.Show();
                MainWindow.Object.WndClassifier.Hide();
                MainWindow.Object.WndTrainer.Activate();
            }
        }

        /// <summary>
        /// Moves the plot to the trace's start point, then zooms in to ClassData.TileScale only
        /// when the plot scale is lower, so it never zooms out. For example, plot scale 15 with
        /// tile scale 17 becomes 17, while plot scale 18 stays 18.
        /// </summary>
        private async void Button_ShorelineDataGotoStart(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.GotoTraceStartPoint();
            if (ClassData.TileScale > MainWindow.Object.GetPlotScale())
                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
        }

        /// <summary>
        /// Works like the start-point handler, but moves the plot to the trace's end point before
        /// applying the same zoom-in rule.
        /// </summary>
        private async void Button_ShorelineDataGotoEnd(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.GotoTraceEndPoint();
            if (ClassData.TileScale > MainWindow.Object.GetPlotScale())
                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
        }
    }
}
