/*
 * Handles the classifier window's option boxes, its buttons and its scan-line profile menu. Most
 * text-box handlers clear the box's colour, parse and range-check the text, and then write a valid
 * value both to DefaultSettings and to a window field; a bad value paints the box pink and keeps
 * the earlier value. The scan boxes build on each other: Steps is checked against Min X and Max X,
 * Step size against Steps, and Min and Max steps against Step size. The New profile rows read
 * these fields when Create is clicked. A created or edited profile is shown in the scan-line text
 * box, checked by IsValidScanlineProfile, written to a file, recorded in the tracer data and
 * loaded for tracing.
 */
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;



namespace Shoreline_Tracer.Windows
{
    public partial class WndClassifier : Window
    {
        #region Events

        /// <summary>
        /// Reads the multi-scan-line offsets into offsetList, the same list that row 4 fills, and
        /// guards row 5's Create button. Words that are not numbers are skipped. The first word
        /// must be 1, no later value may fall below the one before it, and at most five values are
        /// kept. So "1 1.5 2" gives [1, 1.5, 2], while "2 3" or "1 0.5" turn the box pink. On
        /// failure, offsetList keeps the values read before the bad one.
        /// </summary>
        private void TextBox_MultiScanlineOffsetChanged(object c, TextChangedEventArgs _1)
        {
            offsetList.Clear();
            string[] words = tbMultiScanlineOffsets.Text.Trim().Split(' ', StringSplitOptions.TrimEntries);
            if (words.Length == 0)
            {
                tbMultiScanlineOffsets.Background = Brushes.Pink;
                bnProfileCreate5.IsEnabled = false;
                return;
            }

            float last = 1;
            for (int n = 0; n < words.Length; n++)
            {
                if (float.TryParse(words[n], out float s))
                {
                    // && binds before ||, so the must-be-1 test applies only to the first word.
                    // The count test rejects a sixth value once five are in the list.
                    if (n == 0 && s != last || s < last || offsetList.Count > 4)
                    {
                        tbMultiScanlineOffsets.Background = Brushes.Pink;
                        bnProfileCreate5.IsEnabled = false;
                        return;
                    }
                    offsetList.Add(s);
                    last = s;
                }
            }

            DefaultSettings.MultiScanlineOffsets = tbMultiScanlineOffsets.Text.Trim();
            // Row 5 needs at least one scan-line in the multi-scan-line list as well as valid
            // offsets.
            bnProfileCreate5.IsEnabled = cbMultiScanlineList.Items.Count > 0;
            tbMultiScanlineOffsets.Background = Brushes.White;

        }

        /// <summary>
        /// The delay is accepted from 0 to 2000. Anything else, including a blank box, turns pink
        /// and keeps the last delay.
        /// </summary>
        private void TextBox_DrawScanRectangleDelayChanged(object c, TextChangedEventArgs _1)
        {
            tbDrawScanRectangleDelay.Background = Brushes.White;
            if (ushort.TryParse(tbDrawScanRectangleDelay.Text, out ushort delay) && delay <= 2000)
            {
                DefaultSettings.DrawScanRectangleDelay = delay;
                DrawScanRectangleDelay = delay;
            }
            else
                tbDrawScanRectangleDelay.Background = Brushes.Pink;
        }


        private void TextBox_ScanlineOffsetListChanged(object c, TextChangedEventArgs _1)
        {

        }

        /// <summary>
        /// The same 0 to 2000 rule, here for the scan-line drawing delay.
        /// </summary>
        private void TextBox_DrawScanLineDelayChanged(object c, TextChangedEventArgs _1)
        {
            tbDrawScanlineDelay.Background = Brushes.White;
            if (ushort.TryParse(tbDrawScanlineDelay.Text, out ushort delay) && delay <= 2000)
            {
                DefaultSettings.DrawScanlineDelay = delay;
                DrawScanlineDelay = delay;
            }
            else
                tbDrawScanlineDelay.Background = Brushes.Pink;
        }

        /// <summary>
        /// Radius list for row 3, under the same rules as the offset lists: it starts at 1, never
        /// decreases and holds at most five values. For example, "1 2 3" gives three half circles
        /// of 1, 2 and 3 step sizes.
        /// </summary>
        private void TextBox_RadiusListChanged(object c, TextChangedEventArgs _1)
        {
            radiusList.Clear();
            string[] words = tbRadiusList.Text.Trim().Split(' ', StringSplitOptions.TrimEntries);
            if (words.Length == 0)
            {
                tbRadiusList.Background = Brushes.Pink;
                bnProfileCreate3.IsEnabled = false;
                return;
            }

            float last = 1;
            for (int n = 0; n < words.Length; n++)
            {
                if (float.TryParse(words[n], out float s))
                {
                    if (n == 0 && s != last || s < last || radiusList.Count > 4)
                    {
                        tbRadiusList.Background = Brushes.Pink;
                        bnProfileCreate3.IsEnabled = false;
                        return;
                    }
                    radiusList.Add(s);
                    last = s;
                }
            }

            DefaultSettings.RadiusList = tbRadiusList.Text.Trim();
            tbRadiusList.Background = Brushes.White;
            bnProfileCreate3.IsEnabled = true;

        }


        /// <summary>
        /// Offset list for row 4, under the same rules. Each value stretches the straight scan-line
        /// of row 2, so "1 2" gives that line at normal and at double spacing.
        /// </summary>
        private void TextBox_OffsetListChanged(object c, TextChangedEventArgs _1)
        {
            offsetList.Clear();
            string[] words = tbOffsetList.Text.Trim().Split(' ', StringSplitOptions.TrimEntries);
            if (words.Length == 0)
            {
                tbOffsetList.Background = Brushes.Pink;
                bnProfileCreate4.IsEnabled = false;
                return;
            }

            float last = 1;
            for (int n = 0; n < words.Length; n++)
            {
                if (float.TryParse(words[n], out float s))
                {
                    if (n == 0 && s != last || s < last || offsetList.Count > 4)
                    {
                        tbOffsetList.Background = Brushes.Pink;
                        bnProfileCreate4.IsEnabled = false;
                        return;
                    }
                    offsetList.Add(s);
                    last = s;
                }
            }

            DefaultSettings.OffsetList = tbOffsetList.Text.Trim();
            tbOffsetList.Background = Brushes.White;
            bnProfileCreate4.IsEnabled = true;
        }

        /// <summary>
        /// A blank box leaves the undo count unchanged. Values 1 to 255 go to
        /// ClassData.SetUndoCount, while 0 or anything that is not a byte turns pink.
        /// </summary>
        private void TextBox_UndoCountChanged(object c, TextChangedEventArgs _1)
        {
            tbUndoCount.Background = null;
            string text = tbUndoCount.Text.Trim();
            if (string.IsNullOrWhiteSpace(text))
                return;

            if (byte.TryParse(text, out byte count))
            {
                if (0 < count)
                {
                    ClassData.SetUndoCount(count);
                    return;
                }
            }
            tbUndoCount.Background = Brushes.Pink;
        }

        /// <summary>
        /// Min X must lie at or left of minus half the scan width: with ScanWidth 32 the range is
        /// -256 to -16. Any edit disables the Create buttons of rows 1 and 2, and a bad value
        /// leaves scanMinX as it was.
        /// </summary>
        private void TextBox_ScanMinXChanged(object c, TextChangedEventArgs _1)
        {
            tbScanMinX.Background = null;
            bnProfileCreate1.IsEnabled = false;
            bnProfileCreate2.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(tbScanMinX.Text))
                return;

            int width = ClassData.ScanWidth;
            // -width / 2 uses integer division, so ScanWidth 33 also gives -16.
            if (int.TryParse(tbScanMinX.Text.Trim(), out int value) && -256 <= value && value <= -width / 2)
                DefaultSettings.MinX = scanMinX = value;

            else
                tbScanMinX.Background = Brushes.Pink;
        }

        /// <summary>
        /// Max X must lie strictly beyond half the scan width: ScanWidth 32 allows 17 to 256.
        /// </summary>
        private void TextBox_ScanMaxXChanged(object c, TextChangedEventArgs _1)
        {
            tbScanMaxX.Background = null;
            bnProfileCreate1.IsEnabled = false;
            bnProfileCreate2.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(tbScanMaxX.Text))
                return;

            int width = ClassData.ScanWidth;
            if (int.TryParse(tbScanMaxX.Text.Trim(), out int value) && width / 2 < value && value <= 256)
                DefaultSettings.MaxX = scanMaxX = value;

            else
                tbScanMaxX.Background = Brushes.Pink;

        }


        /// <summary>
        /// scanSteps is reset to 0 first, so a blank or rejected entry leaves no step count. It is
        /// checked against the Min X and Max X already stored, so later edits to those boxes do not
        /// check it again.
        /// </summary>
        private void TextBox_ScanStepsChanged(object c, TextChangedEventArgs _1)
        {
            scanSteps = 0;
            tbScanSteps.Background = null;
            bnProfileCreate1.IsEnabled = false;
            bnProfileCreate2.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(tbScanSteps.Text))
                return;


            // Min X and Max X must both be set, each on its own side of the origin, before steps
            // can be counted.
            if (scanMinX > -1 || scanMaxX <= 1 || scanMaxX < scanMinX)
            {
                tbScanSteps.Background = Brushes.Pink;
                return;
            }

            int width = scanMaxX - scanMinX;

            if (int.TryParse(tbScanSteps.Text.Trim(), out int value) && 3 <= value && value <= 32)
            {
                // Each step must be at least one pixel wide. Min X -16 and Max X 17 give a width
                // of 33, so 8 steps of 4 pixels pass. With Min X -10 and Max X 10 the width is 20,
                // and 32 steps give 0 and turn pink.
                if (0 < (width / value))
                    DefaultSettings.ScanSteps = scanSteps = value;
                else
                    tbScanSteps.Background = Brushes.Pink;
            }
            else
                tbScanSteps.Background = Brushes.Pink;

        }

        /// <summary>
        /// Step size runs from 1 to 64, and Steps × size may be at most 512, so 16 steps allow a
        /// size up to 32. With scanSteps at 0 the product test always holds.
        /// </summary>
        private void TextBox_ScanStepSizeChanged(object c, TextChangedEventArgs _1)
        {
            scanStepSize = 0;
            tbScanStepSize.Background = null;
            bnProfileCreate1.IsEnabled = false;
            bnProfileCreate2.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(tbScanStepSize.Text))
                return;

            if (int.TryParse(tbScanStepSize.Text.Trim(), out int value) && 1 <= value && value <= 64 && scanSteps * value <= 512)
                DefaultSettings.ScanStepSize = scanStepSize = value;

            else
                tbScanStepSize.Background = Brushes.Pink;

        }

        /// <summary>
        /// Min steps runs from -15 to -1, and the span Step size × steps may be at most 512 pixels,
        /// so a size of 64 allows down to -8. The check uses scanStepSize as it is stored now.
        /// </summary>
        private void TextBox_MinScanStepsChanged(object c, TextChangedEventArgs _1)
        {
            minScanSteps = 0;
            tbMinScanSteps.Background = null;
            bnProfileCreate1.IsEnabled = false;
            bnProfileCreate2.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(tbMinScanSteps.Text))
                return;

            if (int.TryParse(tbMinScanSteps.Text.Trim(), out int value) && -16 < value && value < 0 && Math.Abs(scanStepSize * value) <= 512)
                DefaultSettings.MinScanSteps = minScanSteps = value;

            else
                tbMinScanSteps.Background = Brushes.Pink;

        }

        /// <summary>
        /// Max steps runs from 1 to 15, under the same 512-pixel span rule as Min steps. A value
        /// whose span is too long leaves maxScanSteps at 0.
        /// </summary>
        private void TextBox_MaxScanStepsChanged(object c, TextChangedEventArgs _1)
        {
            maxScanSteps = 0;
            tbMaxScanSteps.Background = null;
            bnProfileCreate1.IsEnabled = false;
            bnProfileCreate2.IsEnabled = false;

            if (string.IsNullOrWhiteSpace(tbMaxScanSteps.Text))
                return;

            if (int.TryParse(tbMaxScanSteps.Text.Trim(), out int value) && 0 < value && value < 16)
            {
                if (Math.Abs(scanStepSize * value) <= 512)
                    DefaultSettings.MaxScanSteps = maxScanSteps = value;
            }
            else
                tbMaxScanSteps.Background = Brushes.Pink;
        }


        /// <summary>
        /// The minimum probability runs from 0 to 1. If it rises above the maximum, the max box is
        /// rewritten first. That box's handler then stores the same value as the max, because
        /// SaveImageMinP still holds the old minimum. So a min of 0.8 with a max of 0.5 leaves both
        /// at 0.8.
        /// </summary>
        private void TextBox_SaveImageMinPChanged(object c, TextChangedEventArgs _1)
        {
            tbSaveImageMinP.Background = null;

            if (string.IsNullOrWhiteSpace(tbSaveImageMinP.Text))
                return;

            if (double.TryParse(tbSaveImageMinP.Text.Trim(), out double value) && 0 <= value && value <= 1)
            {
                if (value > SaveImageMaxP)
                    tbSaveImageMaxP.Text = value.ToString();

                DefaultSettings.SaveImageMinP = value;
                SaveImageMinP = value;
            }
            else
                tbSaveImageMinP.Background = Brushes.Pink;
        }


        /// <summary>
        /// This mirrors the min handler: a max below the current min pulls the min down to it
        /// through the min box's handler.
        /// </summary>
        private void TextBox_SaveImageMaxPChanged(object c, TextChangedEventArgs _1)
        {
            tbSaveImageMaxP.Background = null;

            if (string.IsNullOrWhiteSpace(tbSaveImageMaxP.Text))
                return;

            if (double.TryParse(tbSaveImageMaxP.Text.Trim(), out double value) && 0 <= value && value <= 1)
            {
                if (value < SaveImageMinP)
                    tbSaveImageMinP.Text = value.ToString();

                DefaultSettings.SaveImageMaxP = value;
                SaveImageMaxP = value;
            }
            else
                tbSaveImageMaxP.Background = Brushes.Pink;
        }


        /// <summary>
        /// A blank box, a non-integer, or any value of 100 or more turns pink. A valid value goes
        /// to both the saved defaults and ClassData.
        /// </summary>
        private void TextBox_MaximumBackups(object c, TextChangedEventArgs _1)
        {
            tbMaximumBackups.Background = Brushes.White;
            if (!string.IsNullOrWhiteSpace(tbMaximumBackups.Text) && int.TryParse(tbMaximumBackups.Text.Trim(), out int value) && value < 100)
            {
                DefaultSettings.MaximumBackups = value;
                ClassData.MaximumBackups = value;
            }
            else
                tbMaximumBackups.Background = Brushes.Pink;
        }


        /// <summary>
        /// Acts only when IsReady holds.
        /// </summary>
        private async void TextBox_StartPointProximityChanged(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
                await StartPointProximityChanged();

        }

        private async void TextBox_StopPointProximityChanged(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
                await StopPointProximityChanged();

        }

        /// <summary>
        /// A blank, zero or out-of-range delay unticks the magnifier box. Zero is still stored as
        /// the delay, while a bad value keeps the old one.
        /// </summary>
        private void TextBox_DrawScanMagnifierDelayChanged(object c, TextChangedEventArgs _1)
        {
            tbDrawScanMagnifierDelay.Background = Brushes.White;
            if (string.IsNullOrWhiteSpace(tbDrawScanMagnifierDelay.Text))
            {
                xbDrawScanMagnifier.IsChecked = false;
                return;
            }

            if (ushort.TryParse(tbDrawScanMagnifierDelay.Text, out ushort delay) && delay <= 2000)
            {
                if (delay == 0)
                    xbDrawScanMagnifier.IsChecked = false;

                DefaultSettings.DrawScanMagnifierDelay = delay;
                DrawScanMagnifierDelay = delay;
            }
            else
            {
                tbDrawScanMagnifierDelay.Background = Brushes.Pink;
                xbDrawScanMagnifier.IsChecked = false;
            }
        }

        #endregion Events


        /// <summary>
        /// The error message includes the folder path, so the failing location is shown.
        /// </summary>
        private async void Button_OpenSavedClassifiedImagesFolder(object c, RoutedEventArgs _1)
        {
            string folder = ClassData.GetSavedClassifiedImagesFolder();
            try
            {
                await ClassGlobal.OpenFileExplorer(folder, "");
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message + "\r\n" + "'" + folder + "'", "Could not open the Windows File Explorer");
            }
        }

        /// <summary>
        /// Counts .png files in the folder and its subfolders. If there are any and the user
        /// agrees, the whole folder is removed with everything in it.
        /// </summary>
        private void Button_DeleteSavedClassifiedScannedImages(object c, RoutedEventArgs _1)
        {
            string folder = ClassData.GetSavedClassifiedImagesFolder();
            if (Directory.Exists(folder))
            {
                string[] files = Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories);
                if (files.Length > 0)
                {
                    string s = files.Length == 1 ? "" : "s";

                    if (MB.Yes(this, $"Found: {files.Length} classified scanned image{s}.\r\n\r\n" + "Do you want to delete the images now?", "Verify: Delete the saved classified scanned images"))
                    {
                        try
                        {
                            Directory.Delete(folder, true);
                        }
                        catch (Exception ex)
                        {
                            MB.OK(this, ex.Message, "Could not delete the saved classified scanned images.");
                        }
                    }
                }
            }
            // Both buttons are disabled whether the images were deleted, kept or not found.
            bnDeleteSavedClassifiedScannedImages.IsEnabled = false;
            bnOpenClassifiedImagesFolder.IsEnabled = false;
        }


        /// <summary>
        /// Rebuilds ClassGlobal.StartPointList from every csv file under the Sessions folder. A
        /// shoreline's start is the first non-blank line of a file, or the first one after an END
        /// line, provided it has exactly two fields that GetLatLon reads as a coordinate; otherwise
        /// that shoreline adds nothing. Answering No skips the scan but still reports the current
        /// count of the list.
        /// </summary>
        private async void Button_CreateAllStartPointList(object c, RoutedEventArgs _1)
        {
            string msg;

            if (MB.Yes(this, "The program will open all session csv-files and record the first (lat,lon) of each shoreline in the csv-file." +
                "\r\n\r\nDo you want to create the start-point list now?", "Verify: Create a new list of all shoreline starting-points"))
            {
                Cursor = Cursors.Wait;

                // A missing Sessions folder is treated as a folder without csv-files.
                string sessionsFolder = ClassData.GetSessionsFolder();
                string[] sessionFiles = Directory.Exists(sessionsFolder) ? Directory.GetFiles(sessionsFolder, "*.csv", SearchOption.AllDirectories) : Array.Empty<string>();
                if (sessionFiles.Length == 0)
                {
                    Cursor = Cursors.Arrow;
                    MB.OK(this, "Could not find any csv-files in the 'Sessions' folder.", "Could not create the start-point list");
                    return;
                }

                List<string> strings = new();
                // The list is cleared before reading, so a terminated run leaves only the points
                // found so far.
                ClassGlobal.StartPointList.Clear();

                foreach (string file in sessionFiles)
                {
                    try
                    {
                        if (ShouldTerminate)
                            break;

                        // ok marks that the next non-blank line opens a shoreline; it starts out
                        // true for every file.
                        bool ok = true;
                        msg = "Reading " + Path.GetFileName(file) + " . . . please wait";
                        MainWindow.Object.SetStatus(msg);
                        SetStatus(msg);

                        foreach (string line in File.ReadAllLines(file))
                        {
                            if (ShouldTerminate)
                                break;

                            if (string.IsNullOrWhiteSpace(line))
                                continue;

                            // END is matched in any letter case and sets ok again for the
                            // following shoreline.
                            if (line.ToUpper() == "END")
                            {
                                ok = true;
                                continue;
                            }

                            if (ok)
                            {
                                ok = false;
                                string[] words = line.Split(',', StringSplitOptions.TrimEntries);
                                if (words.Length == 2 && ClassGlobal.GetLatLon(words[0], words[1], out double lat, out double lon))
                                {
                                    // Duplicates are found by text rounded to six decimals. So
                                    // 52.1234567 and 52.1234571 both give 52.123457 and count
                                    // once.
                                    string t = $"{lat:F6},{lon:F6}";
                                    if (!ClassContains.IgnoreCase(strings, t))
                                    {
                                        ClassGlobal.StartPointList.Add(new ClassCoordinate(lat, lon));
                                        strings.Add(t);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that fails to read is logged and skipped, and the remaining files
                        // are still read.
                        Log.Write(true, "@E28.036", "Button_CreateAllStartPointList: " + ex.Message);
                    }
                    Cursor = Cursors.Wait;
                }
            }
            Cursor = Cursors.Arrow;

            int count = ClassGlobal.StartPointList.Count;
            string s = count == 1 ? "" : "s";

            msg = $"The list contains {count} start-point{s}";

            // A terminated run reports the partial count and skips the redraw.
            if (ShouldTerminate)
                MB.OK(this, msg, "Create the start-point list: Terminated");
            else
            {
                MB.OK(this, msg, "Create the start-point list: Completed");
                if (xbDrawAllStartPoints.IsChecked!.Value)
                    await MainWindow.Object.RedrawAllAsync();
            }
        }


        /// <summary>
        /// Toggles the tracing progress window between shown and hidden.
        /// </summary>
        private void Button_OpenTracingProgressWindow(object c, RoutedEventArgs _1)
        {
            if (WndDrawTracingProgress.IsVisible)
                WndDrawTracingProgress.Hide();
            else
                WndDrawTracingProgress.Show();
        }


        private async void Button_ViewScannedImages(object c, RoutedEventArgs _1)
        {
            string folder = ClassModels.GetMicroModelScannedImagesFolder();
            try
            {
                await ClassGlobal.OpenFileExplorer(folder, "");
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message + "\r\n\r\n" + "'" + folder + "'", "Could not open the folder");
            }
        }


        /// <summary>
        /// Saving first waits for a running tile download, polling once a second. A termination
        /// request ends the wait, but the shoreline is still saved.
        /// </summary>
        private async void Button_SaveShorelineNow(object c, RoutedEventArgs _1)
        {
            menuOptions.IsSubmenuOpen = false;
            if (MainWindow.Object.WndWebView.IsDownloadBusy)
            {
                SetStatus("Waiting for tile download to finish.");
                while (MainWindow.Object.WndWebView.IsDownloadBusy && !ShouldTerminate)
                    await ClassGlobal.Delay("@D28.037", 1000);
            }
            SaveShorelineNow();
            SetStatus("");

        }

        /// <summary>
        /// After the move to the start point, the plot scale is raised to the tile scale if it is
        /// below it; a larger plot scale is kept.
        /// </summary>
        private async void Button_GotoStartPoint(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.GotoTraceStartPoint();

            if (ClassData.TileScale > MainWindow.Object.GetPlotScale())
                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
        }

        /// <summary>
        /// Opens the folder of the current shoreline csv file. A missing file or folder is reported
        /// with its path.
        /// </summary>
        private async void Button_ViewCsvFiles(object c, RoutedEventArgs _1)
        {
            string file = ClassShorelineTrace.ShorelineFile;
            if (File.Exists(file))
            {
                string? folder = Path.GetDirectoryName(file);
                if (Directory.Exists(folder))
                {
                    try
                    {
                        await ClassGlobal.OpenFileExplorer(folder, "");
                    }
                    catch (Exception ex)
                    {
                        MB.OK(this, ex.Message, "Could not open the csv-files folder");
                    }
                    return;
                }
                MB.OK(this, folder, "Could not find the csv-file folder");
                return;
            }
            MB.OK(this, file, "Could not find the csv-file");
        }

        /// <summary>
        /// Same as the start-point button, for the trace end point.
        /// </summary>
        private async void Button_GotoEndPoint(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.GotoTraceEndPoint();

            if (ClassData.TileScale > MainWindow.Object.GetPlotScale())
                await MainWindow.Object.SetPlotScale(ClassData.TileScale, true);
        }


        /// <summary>
        /// Closes this window before switching to the trainer.
        /// </summary>
        private void Button_SwitchToTrainer(object c, RoutedEventArgs _1)
        {
            Close();
            MainWindow.Object.SwitchToTrainer();
        }

        /// <summary>
        /// Opens the backup trimmer as a modal dialog owned by this window.
        /// </summary>
        private void Button_DeleteBackups(object c, RoutedEventArgs _1)
        {
            new WndBackupTrimmer() { Owner = this }.ShowDialog();
        }

        #region Scan-line profiles

        /// <summary>
        /// Draws each scan-line of the profile at the view centre; with Sample checked the scan
        /// rectangle is also stepped along it to sample the image.
        /// </summary>
        private async void Profile_Draw(object c, RoutedEventArgs _1)
        {
            // The button stays disabled while drawing, so a second click cannot start another pass
            // during the awaits.
            bnProfileDraw.IsEnabled = false;
            // The global rectangle flag is saved, set from Sample for this pass and then restored,
            // also after a logged error.
            bool drawScanlineRectangle = ClassScanlines.DrawScanlineRectangle;
            ClassScanlines.DrawScanlineRectangle = xbProfileSample.IsChecked.Value;
            try
            {
                foreach (ClassScanline scanline in ClassScanlines.List)
                {
                    await MainWindow.Object.DrawScanlineProfile(scanline);
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E28.046", "Profile_Draw: " + ex.Message);
            }
            ClassScanlines.DrawScanlineRectangle = drawScanlineRectangle;
            bnProfileDraw.IsEnabled = true;
        }

        private void Popup_ProfilesOpen(object c, RoutedEventArgs _1)
        {
            popupScanlineProfiles.IsOpen = true;
        }

        private void Popup_ProfilesOpened(object c, EventArgs _1)
        {
            // Shows the profile path, or a placeholder when the file does not exist. Save is
            // offered only when there are unsaved changes.
            string file = ClassShorelineTracerData.ScanlineProfileFile;
            tbScanlineProfilePath.Text = File.Exists(file) ? file : "Undefined scan-line file.";
            menuScanlineProfileSave.IsEnabled = ClassScanlines.IsModified;
        }

        private void Profile_NewOpened(object c, RoutedEventArgs _1)
        {
            // Only the scan-lines shown can be added to the multi-scan-line list.
            bnMultiScanlineAdd.IsEnabled = !string.IsNullOrWhiteSpace(tbScanlinePoints.Text);
            bnMultiScanlineRemove.IsEnabled = cbMultiScanlineList.SelectedIndex > -1;
        }

        /// <summary>
        /// Opens the scan-line profile designer, which draws a profile on a grid.
        /// </summary>
        private void Profile_CreateFromGrid(object c, RoutedEventArgs _1)
        {
            // The menu and popup are closed before the designer opens, and the designer window is
            // not modal.
            menuNewProfile.IsSubmenuOpen = false;
            popupScanlineProfiles.IsOpen = false;
            new WndScanlineProfileDesigner() { Owner = this }.Show();
        }

        /// <summary>
        /// Makes a profile from the New profile row whose Create was clicked, shows it and, once it
        /// passes the checks, asks for the file to save it in. Offsets are in pixels:
        /// row 1, one straight scan-line from Min X to Max X in Steps steps;
        /// row 2, one straight scan-line of Step size steps, from Min steps to Max steps;
        /// row 3, for each radius a half circle ahead of the origin, the radius in step sizes and
        /// its points about a step size apart;
        /// row 4, the scan-line of row 2 for each offset, its steps stretched by the offset;
        /// row 5, each scan-line of the multi-scan-line list for each offset, stretched by it.
        /// </summary>
        private void Profile_Create(object c, RoutedEventArgs _1)
        {
            menuNewProfile.IsSubmenuOpen = false;
            popupScanlineProfiles.IsOpen = false;
            // Straight gives one point per step from minScanSteps to maxScanSteps inclusive, at x
            // = step × offset × scanStepSize. With -2 and 2, size 8 and offset 1 that is -16, -8,
            // 0, 8, 16; offset 1.5 gives -24, -12, 0, 12, 24.
            IEnumerable<Point> Straight(float offset) => Enumerable.Range(minScanSteps, maxScanSteps - minScanSteps + 1).Select(i => new Point(i * offset * scanStepSize, 0));
            string text = "";
            if (c == bnProfileCreate1)
            {
                // The step uses integer division. Min X -16, Max X 17 and 8 steps give a step of 4
                // and points from -16 to 16, so the last point can fall short of Max X.
                int step = (scanMaxX - scanMinX) / scanSteps;
                text = ScanlineText(Enumerable.Range(0, scanSteps + 1).Select(i => new Point(scanMinX + i * step, 0)));
            }
            else if (c == bnProfileCreate2)
            {
                text = ScanlineText(Straight(1));
            }
            else if (c == bnProfileCreate3)
            {
                foreach (float radius in radiusList)
                {
                    // n segments over the arc length π × r keep the points about a step size
                    // apart. Radius 2 and size 8 give n = 6 and r = 16, with points every 30° from
                    // (-16,0) through (0,16) to (16,0). The top point rounds to X 0, so
                    // ScanlineText drops it.
                    int n = Math.Max(2, (int)Math.Round(Math.PI * radius));
                    double r = radius * scanStepSize;
                    text += ScanlineText(Enumerable.Range(0, n + 1).Select(i => new Point(-r * Math.Cos(Math.PI * i / n), r * Math.Sin(Math.PI * i / n))));
                }
            }
            else if (c == bnProfileCreate4)
            {
                // The two offset boxes share offsetList, so it is read again from this row's box.
                TextBox_OffsetListChanged(c, null);
                foreach (float offset in offsetList)
                {
                    text += ScanlineText(Straight(offset));
                }
            }
            else
            {
                // As for row 4, offsetList is read again, here from the multi-scan-line offset
                // box.
                TextBox_MultiScanlineOffsetChanged(c, null);
                foreach (string scanline in cbMultiScanlineList.Items)
                {
                    foreach (float offset in offsetList)
                    {
                        // Each stored scan-line is a list of "x,y" pairs, and both coordinates are
                        // multiplied by the offset. So "-8,0 0,0 8,0" with offset 2 gives -16,0
                        // and 16,0 around the 0,0 that ScanlineText adds.
                        text += ScanlineText(scanline.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(item => item.Split(','))
                                                     .Select(xy => new Point(offset * int.Parse(xy[0]), offset * int.Parse(xy[1]))));
                    }
                }
            }
            // The text is shown even if the checks fail; only a profile that passes opens the Save
            // As dialog.
            SetScanlinePointsText(text);
            if (IsValidScanlineProfile())
            {
                Profile_SaveAs(c, _1);
            }
        }

        /// <summary>
        /// One scan-line as profile text: the offsets left of the origin, "0,0", those right of it
        /// and "END", e.g. "-16,0 -8,0 0,0 8,0 16,0 END". Offsets are rounded to whole pixels and
        /// those on the centre line are left out.
        /// </summary>
        private static string ScanlineText(IEnumerable<Point> points)
        {
            // Rounding comes before the side test, so a point within half a pixel of the centre
            // line, such as x = -0.3, is dropped. The points on each side keep their input order.
            List<(int X, int Y)> offsets = points.Select(p => ((int)Math.Round(p.X), (int)Math.Round(p.Y))).ToList();
            return string.Join(" ", offsets.Where(p => p.X < 0).Select(p => $"{p.X},{p.Y}").Append("0,0")
                                           .Concat(offsets.Where(p => p.X > 0).Select(p => $"{p.X},{p.Y}"))) + " END\r\n";
        }

        /// <summary>
        /// Adds each scan-line shown, as its "x,y" offsets, to the multi-scan-line list once.
        /// </summary>
        private void Profile_MultiScanlineAdd(object c, RoutedEventArgs _1)
        {
            // Case is ignored when splitting on END, and each piece is trimmed. Pieces already in
            // the list, compared as exact text, are skipped.
            foreach (string scanline in tbScanlinePoints.Text.ToUpper().Split("END", StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                if (!cbMultiScanlineList.Items.Contains(scanline))
                {
                    cbMultiScanlineList.Items.Add(scanline);
                }
            }
            cbMultiScanlineList.SelectedIndex = cbMultiScanlineList.Items.Count - 1;
            // Running the offset check again updates row 5's Create button, which needs a
            // non-empty list.
            TextBox_MultiScanlineOffsetChanged(c, null);
        }

        private void Profile_MultiScanlineRemove(object c, RoutedEventArgs _1)
        {
            cbMultiScanlineList.Items.Remove(cbMultiScanlineList.SelectedItem);
            // The same check runs after removal, so emptying the list disables row 5.
            TextBox_MultiScanlineOffsetChanged(c, null);
        }

        public void Profile_Select(object c, RoutedEventArgs _1)
        {
            SelectScanlineProfile();
        }

        /// <summary>
        /// Opens the profile file in Notepad and loads it again once Notepad is closed.
        /// </summary>
        private void Profile_Edit(object c, RoutedEventArgs _1)
        {
            popupScanlineProfiles.IsOpen = false;
            string file = ClassShorelineTracerData.ScanlineProfileFile;
            if (!File.Exists(file))
            {
                SetStatus("The Scan-line Profile is undefined.");
                return;
            }
            try
            {
                // WaitForExit blocks this window until Notepad closes, and then the file is loaded
                // again with any edits. If Notepad cannot start, the profile is not reloaded.
                System.Diagnostics.Process.Start("NotePad.exe", $@"""{file}""").WaitForExit();
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not open Windows NotePad");
                return;
            }
            LoadScanlineProfile(file);
        }

        /// <summary>
        /// Saves the scan-lines shown to the session's profile file, or asks for a file when the
        /// session has none.
        /// </summary>
        public void Profile_Save(object c, RoutedEventArgs _1)
        {
            popupScanlineProfiles.IsOpen = false;
            if (string.IsNullOrWhiteSpace(ClassShorelineTracerData.ScanlineProfileFile))
            {
                Profile_SaveAs(c, _1);
                return;
            }
            SaveScanlineProfile(ClassShorelineTracerData.ScanlineProfileFile);
        }

        public void Profile_SaveAs(object c, RoutedEventArgs _1)
        {
            popupScanlineProfiles.IsOpen = false;
            // The dialog opens in the scan-line folder with the current profile's file name, and
            // Cancel changes nothing.
            SaveScanlineProfileDialog.InitialDirectory = ClassScanlines.GetScanlineFolder();
            SaveScanlineProfileDialog.FileName = Path.GetFileName(ClassShorelineTracerData.ScanlineProfileFile);
            if (SaveScanlineProfileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveScanlineProfile(SaveScanlineProfileDialog.FileName);
            }
        }

        /// <summary>
        /// Writes the scan-lines shown, once they pass the checks, to the file, makes it the
        /// session's profile and loads it for tracing.
        /// </summary>
        private bool SaveScanlineProfile(string file)
        {
            // The check is repeated here because Profile_Save reaches this method without going
            // through Profile_Create.
            if (!IsValidScanlineProfile())
            {
                return false;
            }
            try
            {
                File.WriteAllText(file, tbScanlinePoints.Text);
            }
            catch (Exception ex)
            {
                // A write failure returns before the session's profile file is changed.
                MB.OK(this, ex.Message + $"\r\n'{file}'", "Could not save the scan-line profile");
                return false;
            }
            // IsValidScanlineProfile marked the tracer data modified, so it is written.
            ClassShorelineTracerData.ScanlineProfileFile = file;
            try
            {
                // A failure to save the tracer data is only logged, and the profile is still
                // loaded.
                ClassShorelineTracerData.Save("");
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E28.047", ex.Message);
            }
            return LoadScanlineProfile(file);
        }

        /// <summary>
        /// Offers to save a changed profile before it is replaced or the window closes; No drops
        /// the changes.
        /// </summary>
        private void ShouldSaveScanlineProfile()
        {
            if (ClassScanlines.IsModified)
            {
                if (MB.Yes(this, $"Scan-line profile file:\r\n\r\n'{ClassShorelineTracerData.ScanlineProfileFile}'\r\n\r\nDo you want to save the changes?", "The scan-line profile data has changed"))
                {
                    // Profile_Save may in turn open Save As when the session has no profile file.
                    Profile_Save(null, null);
                }
                else
                {
                    ClassScanlines.IsModified = false;
                }
            }
        }

        private void Profile_Close(object c, RoutedEventArgs _1)
        {
            popupScanlineProfiles.IsOpen = false;
            ScanlineProfileClose();
        }

        /// <summary>
        /// Offers to save a changed profile, then leaves the session without one.
        /// </summary>
        public void ScanlineProfileClose()
        {
            // The offer comes before the list and the flag are cleared, since afterwards nothing
            // would count as changed.
            ShouldSaveScanlineProfile();
            ClassScanlines.List.Clear();
            ClassScanlines.IsModified = false;
            ClassShorelineTracerData.ScanlineProfileFile = "";
            // Marks the tracer data modified, so the cleared profile name counts as a change to
            // it.
            ClassShorelineTracerData.IsModified = true;
            LoadScanlineProfile("");
        }

        #endregion Scan-line profiles
    }

}
