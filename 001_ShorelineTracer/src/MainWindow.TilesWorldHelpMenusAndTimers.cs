/*
 * Event handlers for the main window's Tiles, World, Help and Move menus, plus the handlers for
 * its timers. Most menu handlers flip a menu check, store it in `settings` under a key taken from
 * a member name, and then await `RedrawAsync` or `RedrawAllAsync` so the view shows the new state.
 * The tile-deletion handlers drain the bad-tile and solid-color-tile lists, removing the matching
 * png files from the tile cache folder. The update-controls timer refreshes button states and
 * colors on each tick, and on a schedule it checks for a newer tile version. The flip-flop timer
 * animates the activity notification while long operations run, and stops itself when none is
 * running.
 */
namespace Shoreline_Tracer {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Net.Http;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Diagnostics;
    using System.Collections.Generic;

    using Shoreline_Tracer.Classes;
    using Shoreline_Tracer.Windows;

    using Shoreline_Tracer_Library;

    /// <summary>
    /// Interaction logic for the MainWindow
    /// </summary>
    public partial class MainWindow:Window {
        // Event handlers:

        #region MenuTiles

        async private void Tiles_DeleteSolidColorTiles(object c, RoutedEventArgs _1) {
            // Solid-color tile entries count only when they hold no "|"; the entry, trimmed, is the
            // tile's "z\x\y" path under the cache folder without the ".png" extension.
            var deleted = 0;
            // The count is read before asking so the prompt can show it. The plural suffix is
            // empty only for exactly one: 1 gives "1 image", while 0 or 3 give "0 images" or "3
            // images".
            var count = BadSolidColorTiles.Count();
            var s = (count == 1 ? "" : "s");
            if(!MB.Yes(this, $"Do you want to delete the {count} image{s} now?", "Verify: Delete all solid color image tiles")) {
                return;
            }
            var folder = ClassData.GetTileCacheFolder();
            // Each pass takes the head of the list, and every path below calls Remove on that
            // entry, either after a delete or after giving up, so the list shrinks and the loop
            // ends. Working from index 0 avoids index shifts as entries are removed.
            while(BadSolidColorTiles.Count() > 0) {
                var next = BadSolidColorTiles.List[0];
                var words = next.Split('|');
                if(words.Length == 1) {
                    var name = words[0].Trim();
                    // For example, an entry " 5\10\12 " becomes "<cache folder>\5\10\12.png" once
                    // trimmed.
                    var path = $"{folder}\\{name}.png";
                    var error = 0;
                    // Retry loop: each failed delete increments error. Failures 1 to 4 retry at
                    // once with no pause; the fifth logs the error and drops the entry so the
                    // outer loop cannot spin on a file that will not go.
                    while(true) {
                        try {
                            File.Delete(path);
                            // The entry is removed only after File.Delete returns, so a throw
                            // leaves it in place for the next attempt.
                            BadSolidColorTiles.Remove(next);
                            ++deleted;
                        }
                        catch(Exception ex) {
                            if(++error < 5) {
                                continue;
                            }
                            Log.Write(true, "@E01.375", "Could not delete a solid color tile: " + ex.Message);
                            BadSolidColorTiles.Remove(next);
                        }
                        // Reached after a successful delete or after the fifth failure. The
                        // retries jump back with continue and skip this break.
                        break;
                    }
                } else {
                    // Entries containing "|" are dropped from the list and no file is touched.
                    BadSolidColorTiles.Remove(next);
                }
            }
            // The drawn locations no longer exist, so the display option is unchecked before the
            // full redraw.
            menuDisplaySolidColorTileLocations.IsChecked = false;
            await RedrawAllAsync();
            s = (deleted == 1 ? "" : "s");
            MB.OK(this, $"Deleted {deleted} solid color image tile{s}.", "Delete the solid color image tiles");
        }

        /// <summary>
        /// Flips the check itself and then draws from the new state. When checked, any exception
        /// from drawing the bad-tile list is swallowed, so the check stays on. When unchecked, the
        /// overload without arguments is called.
        /// </summary>
        private void Tiles_DisplayBadTileLocations(object c, RoutedEventArgs _1) {
            menuDisplayBadTileLocations.IsChecked = !menuDisplayBadTileLocations.IsChecked;
            if(menuDisplayBadTileLocations.IsChecked) {
                try {
                    DrawScaledTileLocations(BadTiles.List);
                }
                catch { }
            } else {
                DrawScaledTileLocations();
            }
        }

        /// <summary>
        /// Follows the same drain-and-retry pattern as the solid-color deletion, but works on
        /// BadTiles and logs under its own code. The prompt also explains what counts as a bad
        /// tile.
        /// </summary>
        async private void Tiles_DeleteBadTiles(object c, RoutedEventArgs _1) {
            var deleted = 0;
            var count = BadTiles.Count();
            var s = (count == 1 ? "" : "s");
            if(!MB.Yes(this, "Bad tiles are tile png-files that are invalid, corrupted, and that the app cannot use.\r\n\r\n" + $"Do you want to delete the {count} image{s} now?", "Verify: Delete all bad image tiles")) {
                return;
            }
            var folder = ClassData.GetTileCacheFolder();
            while(BadTiles.Count() > 0) {
                var next = BadTiles.List[0];
                var words = next.Split('|');
                if(words.Length == 1) {
                    var name = words[0].Trim();
                    var path = $"{folder}\\{name}.png";
                    var error = 0;
                    while(true) {
                        try {
                            File.Delete(path);
                            BadTiles.Remove(next);
                            ++deleted;
                        }
                        catch(Exception ex) {
                            if(++error < 5) {
                                continue;
                            }
                            Log.Write(true, "@E01.376", "Could not delete a bad tile: " + ex.Message);
                            BadTiles.Remove(next);
                        }
                        break;
                    }
                } else {
                    BadTiles.Remove(next);
                }
            }
            // Display option is unchecked because the listed files were just removed, then
            // everything is redrawn.
            menuDisplayBadTileLocations.IsChecked = false;
            await RedrawAllAsync();
            s = deleted == 1 ? "" : "s";
            MB.OK(this, $"Deleted {deleted} bad image tile{s}.", "Delete the bad image tiles");
        }

        /// <summary>
        /// Runs on demand the same tile-version check that Timer_UpdateControls runs on its Daily,
        /// Weekly or Monthly schedule.
        /// </summary>
        async private void Tiles_UpdateTileVersion(object c, RoutedEventArgs _1) {
            await TryUpdateTileVersion();
        }

        async private void Tiles_DownloadAllNow(object c, RoutedEventArgs _1) {
            // Clears any stop request left from an earlier run before DownloadAllNow starts.
            // Exceptions from the download are logged, not shown.
            ShouldTerminate = false;
            try {
                await DownloadAllNow();
            } catch(Exception ex) {
                Log.Write(true, "@E01.377", "Tiles_DownloadAllNow: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs when the submenu opens. Both items are enabled only when the list has entries, and
        /// an empty list also clears the display check so it cannot stay on with nothing to draw.
        /// </summary>
        private void Tiles_TransparentTilesOpened(object c, RoutedEventArgs _1) {
            var count = BadTransparentTiles.Count();
            menuDisplayTransparentTileLocations.IsEnabled = count > 0;
            menuDeleteTransparentTiles.IsEnabled = count > 0;
            if(count == 0) {
                menuDisplayTransparentTileLocations.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as the transparent-tile submenu, applied to the solid-color list.
        /// </summary>
        private void Tiles_SolidColorTilesOpened(object c, RoutedEventArgs _1) {
            var count = BadSolidColorTiles.Count();
            menuDisplaySolidColorTileLocations.IsEnabled = BadSolidColorTiles.Count() > 0;
            menuDeleteSolidColorTiles.IsEnabled = BadSolidColorTiles.Count() > 0;
            if(count == 0) {
                menuDisplaySolidColorTileLocations.IsChecked = false;
            }
        }

        /// <summary>
        /// The menu item's current check decides whether tile-rectangle selection turns on or off.
        /// The cursor text and the canvas menu are cleared first.
        /// </summary>
        private void Tiles_ClickedDownloadTiles(object c, RoutedEventArgs _1) {
            ShowMouseCursorText(null);
            canvasMenu.IsOpen = false;
            SelectTileRectangle((bool)menuClickedDownloadTiles.IsChecked);
        }

        private void Tiles_ClickedDeleteTiles(object c, RoutedEventArgs _1) {
            ShowMouseCursorText(null);
            canvasMenu.IsOpen = false;
            SelectTileRectangle((bool)menuClickedDeleteTiles.IsChecked);
        }

        /// <summary>
        /// Marks bnDownloadTile through its Tag and forces the download check on, so this path
        /// always switches selection on.
        /// </summary>
        private void Tiles_DownloadTile(object c, RoutedEventArgs _1) {
            ShowMouseCursorText(null);
            canvasMenu.IsOpen = false;
            bnDownloadTile.Tag = true;
            menuClickedDownloadTiles.IsChecked = true;
            SelectTileRectangle((bool)menuClickedDownloadTiles.IsChecked);
        }

        /// <summary>
        /// Turns selection off and leaves the cursor text as it is.
        /// </summary>
        private void Tiles_ClickedNone(object c, RoutedEventArgs _1) {
            canvasMenu.IsOpen = false;
            SelectTileRectangle(false);
        }

        /// <summary>
        /// Mirrors Tiles_DownloadTile for deletion: it tags bnDeleteTile and forces the delete
        /// check on before selecting.
        /// </summary>
        private void Tiles_DeleteTile(object c, RoutedEventArgs _1) {
            ShowMouseCursorText(null);
            bnDeleteTile.Tag = true;
            canvasMenu.IsOpen = false;
            menuClickedDeleteTiles.IsChecked = true;
            SelectTileRectangle((bool)menuClickedDeleteTiles.IsChecked);
        }

        /// <summary>
        /// The toggled check is what RedrawAsync reads to decide whether scanned locations are
        /// drawn.
        /// </summary>
        async private void Tiles_DrawScannedTilePositions(object c, RoutedEventArgs _1) {
            menuDrawScannedTileLocations.IsChecked = !menuDrawScannedTileLocations.IsChecked;
            await RedrawAsync();
        }

        /// <summary>
        /// Acts as a show/hide toggle for one shared window. Hide keeps the instance, so the next
        /// click shows the same window again with its Owner set.
        /// </summary>
        private void Tiles_ReviewTilesNotFoundList(object sender, RoutedEventArgs e) {
            if(WndReviewTilesNotFoundLocations.IsVisible) {
                WndReviewTilesNotFoundLocations.Hide();
                return;
            }
            WndReviewTilesNotFoundLocations.Owner = this;
            WndReviewTilesNotFoundLocations.Show();
        }

        /// <summary>
        /// Clears only the in-memory list; the file on disk stays. The status message shows for two
        /// seconds, then goes back to "ready".
        /// </summary>
        async private void Tiles_ClearTilesNotFoundList(object c, RoutedEventArgs _1) {
            ClassTiles.TilesNotFound.Clear();
            SetStatus("Cleared the 'Tile Not Found' list.");
            await ClassGlobal.Delay("@D01.378", 2000);
            SetStatus("ready");
        }

        /// <summary>
        /// Deletes the file only if it exists and holds at least one line. An empty file is left in
        /// place and nothing is shown. A successful delete also clears the in-memory list; a
        /// failure to read or delete is reported in a message box.
        /// </summary>
        async private void Tiles_ClearTilesNotFoundFile(object c, RoutedEventArgs _1) {
            var path = ClassTiles.GetTilesNotFoundFile();
            if(File.Exists(path)) {
                try {
                    var lines = File.ReadAllLines(path);
                    if(lines.Length > 0) {
                        try {
                            File.Delete(path);
                            ClassTiles.TilesNotFound.Clear();
                            SetStatus("Cleared the 'Tiles Not Found' file.");
                            await ClassGlobal.Delay("@D01.379", 2000);
                            SetStatus("ready");
                            return;
                        } catch(Exception ex) {
                            MB.OK(this, ex.Message, "Could not clear the 'Tiles Not Found' file");
                        }
                    }
                } catch(Exception ex) {
                    MB.OK(this, ex.Message, "Could not read the 'Tiles Not Found' file");
                }
            }
        }

        private void Tiles_CopyLatLonCoordinate(object c, RoutedEventArgs _1) {
            // rightClickLatLon holds the lat/lon text under the cursor; nothing is copied when it is blank or
            // does not parse.
            if(string.IsNullOrWhiteSpace(rightClickLatLon)) {
                return;
            }
            if(ClassGlobal.GetLatLon(rightClickLatLon, out var lat, out var lon)) {
                // Six decimals with a comma between them: for example, lat 1.5 and lon -2.25 give
                // "1.500000,-2.250000" under a culture that uses "." for decimals.
                var text = $"{lat:F6},{lon:F6}";
                Clipboard.SetText(text);
            }
        }

        private void Tiles_SelectTileRectangle(object c, RoutedEventArgs _1) {
            if(IsReady) {
                // The new state is the inverse of the current check. It is saved first, and then
                // SelectTileRectangle sets the menu checks to match.
                var flag = !(bool)menuSelectTileRectangles.IsChecked;
                settings.SetBool(nameof(SelectTileRectangle), flag);
                SelectTileRectangle(flag);
            }
        }

        async private void Tiles_ShowRectangles(object c, RoutedEventArgs _1) {
            if(IsReady) {
                menuTileShowRectangles.IsChecked = !menuTileShowRectangles.IsChecked;
                // The settings key comes from nameof, so renaming the TileShowRectangle member
                // changes the key and leaves the stored value behind.
                settings.SetBool(nameof(TileShowRectangle), (bool)menuTileShowRectangles.IsChecked);
                await RedrawAsync();
            }
        }

        async private void Tiles_OpenScanner(object c, RoutedEventArgs _1) {
            // Only one scanner window at a time: a second click returns while the field is set,
            // and the menu item stays disabled until the scanner closes.
            if(wndScanTileLocations != null) {
                return;
            }
            // The scanner is not opened when no provider attributions are loaded.
            if(ClassDataProviderAttributions.List.Count == 0) {
                MB.OK(this, "Could not find any attributions.", "Could not open the tile location scanner");
                return;
            }
            menuOpenTileScanner.IsEnabled = false;
            wndScanTileLocations = new WndScanTileLocations() {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this
            };
            wndScanTileLocations.Show();
            wndScanTileLocations.Focus();
            // Show is modeless, so the handler waits in 500 ms steps until the window is no longer
            // visible. The main window keeps responding meanwhile.
            while(wndScanTileLocations.IsVisible) {
                await ClassGlobal.Delay("@D01.380", 500);
            }
            try {
                ShouldTerminate = false;
                TileLocationList.Clear();
                // The scanner's results replace the main list, and drawing is switched on only
                // when at least one location came back.
                foreach(var next in wndScanTileLocations.TileLocationList) {
                    TileLocationList.Add(next);
                }
                menuDrawScannedTileLocations.IsChecked = TileLocationList.Count > 0;
                // Clearing the field allows the scanner to be opened again.
                wndScanTileLocations = null;
                await RedrawAsync();
            } catch(Exception ex) {
                Log.Write(true, "@E01.381", ex.Message);
            }
            menuOpenTileScanner.IsEnabled = true;
        }

        async private void Tiles_ChooseColor(object c, RoutedEventArgs _1) {
            if(IsReady) {
                // Falls back to opaque red when no color has been stored yet.
                var color = settings.GetColor("TileRectangleColor", Color.FromArgb(255, 255, 0, 0));
                color = ClassChooseColorDialog.Show(color);
                settings.SetColor("TileRectangleColor", color);
                TileRectangleBrush = new SolidColorBrush(color);
                // A frozen brush is read-only and can be shared across threads and redraws without
                // change tracking.
                TileRectangleBrush.Freeze();
                await RedrawAsync();
            }
        }

        async private void Tiles_ShowIndexes(object c, RoutedEventArgs _1) {
            if(IsReady) {
                menuTileShowIndexes.IsChecked = !menuTileShowIndexes.IsChecked;
                settings.SetBool(nameof(TileShowIndexes), (bool)menuTileShowIndexes.IsChecked);
                await RedrawAsync();
            }
        }

        async private void Tiles_MarkCenter(object c, RoutedEventArgs _1) {
            if(IsReady) {
                menuTileMarkCenter.IsChecked = !menuTileMarkCenter.IsChecked;
                settings.SetBool(nameof(TileMarkCenter), (bool)menuTileMarkCenter.IsChecked);
                await RedrawAsync();
            }
        }

        private void Tiles_GotoTileLocation(object c, RoutedEventArgs _1) {
            var folder = ClassData.GetTileCacheFolder();
            if(Directory.Exists(folder)) {
                // rightClickLatLon holds the lat/lon under the right-click that opened the canvas menu.
                ClassGlobal.GetLatLon(rightClickLatLon, out var lat, out var lon);
                // The cache is laid out as scale\x folders. With MP.Scale 3 and a tile X of 5.7,
                // the cast truncates to 5 and Explorer opens "<cache>\3\5".
                var xy = ClassTiles.WorldToTilePos(lat, lon, MP.Scale);
                var path = $"{folder}\\{MP.Scale}\\{(int)xy.X}";
                if(Directory.Exists(path)) {
                    try {
                        Process.Start("explorer.exe", "\"" + path + "\"");
                    } catch(Exception ex) {
                        MB.OK(this, ex.Message + "\r\n\r\n'" + path + "'", "Could not go to the tile folder location");
                    }
                } else {
                    MB.OK(this, "Could not find the tile folder:\r\n\r\n'" + path + "'", "Could not go to the tile folder location");
                }
            }
        }

        async private void Tiles_Hide(object c, RoutedEventArgs _1) {
            if(IsReady) {
                // Toggles tile hiding, then redraws everything so tiles are removed or restored.
                menuTilesHide.IsChecked = !(bool)menuTilesHide.IsChecked;
                await RedrawAllAsync();
            }
        }

        private void Tiles_GotoTile(object c, RoutedEventArgs _1) {
            // The dialog is created lazily once and reused. A visible dialog only gets focus, so
            // repeated clicks never open a second one.
            if(GoToTileLocationDialog == null) {
                GoToTileLocationDialog = new WndGoToTileLocation() {
                    Owner = this
                };
            }
            if(GoToTileLocationDialog.IsVisible) {
                GoToTileLocationDialog.Focus();
            } else {
                GoToTileLocationDialog.Show();
            }
        }
        #endregion

        // Private methods:
        #region Private

        private void SelectTileRectangle(bool show) {
            // The checked radio button calls this while the window is still loading, before the
            // canvas menu item exists; the canvas menu takes its check from the main menu when it opens.
            if(canvasSelectTileRectangle != null) {
                // The canvas menu check is kept in step with the main menu check below.
                canvasSelectTileRectangle.IsChecked = show;
            }
            menuSelectTileRectangles.IsChecked = show;
            // SelectTiles receives the same flag once both menu checks show it.
            SelectTiles(show);
        }

        #endregion

        #region Timers

        async private void Timer_UpdateControls(object c, EventArgs _1) {
            // The timer is disabled for the whole handler and re-enabled at the end. Because of
            // this, the awaited tile-version check and document validation cannot overlap with a
            // second tick.
            EnableUpdateTimer(false);
            UpdateModelClass();
            // Downloading traced tiles is possible only when the download list has entries.
            bnDownloadTracedTiles.IsEnabled = ClassTiles.DownloadTileList.Count > 0;
            // Sleep is prevented or allowed on every tick according to the no-sleep checkbox.
            if(xbNoSleep.IsChecked.Value) {
                NativeMethods.PreventSleep();
            } else {
                NativeMethods.AllowSleep();
            }
            // The assignment sets bnT.IsEnabled to ShouldTerminate, and the branch follows that
            // same value. While a stop is pending, the stack trace is cleared and bnT alternates
            // red and yellow on each tick through blinkT.
            if(bnT.IsEnabled = ShouldTerminate) {
                if(!string.IsNullOrWhiteSpace(stackTrace)) {
                    stackTrace = "";
                }
                blinkT = !blinkT;
                if(blinkT) {
                    bnT.Background = Brushes.Red;
                } else {
                    bnT.Background = Brushes.Yellow;
                }
            } else {
                bnT.Background = null;
            }
            // Nothing below runs while bad tiles are being found or training is running.
            if(!FindingBadTiles && !ClassData.IsTraining) {
                UpdateTrainerClassifierMenus();
                // Resizing is locked during oriented training-image mode, while a training image
                // is being created, or while classifying; otherwise it is allowed.
                if(trainingImageMode == TrainingImageMode.Oriented) {
                    ResizeMode = ResizeMode.NoResize;
                } else if(CreateTrainingImageMode != TRACESHORELINE.None) {
                    ResizeMode = ResizeMode.NoResize;
                } else if(ClassData.IsClassifying) {
                    ResizeMode = ResizeMode.NoResize;
                } else {
                    ResizeMode = ResizeMode.CanResize;
                }
                // The tile-version check and the document validation run only when the window is
                // ready, idle (not drawing, resizing or building the tile cache) and no stop is
                // pending.
                if(IsReady) {
                    if(!IsDrawing) {
                        if(!IsResizing) {
                            if(!IsCreatingTileCache) {
                                if(!ShouldTerminate) {
                                    if(ClassInternet.IsConnected) {
                                        bnI.Background = Brushes.LightGreen;
                                        var cache = ClassData.GetTileCacheFolder();
                                        if(Directory.Exists(cache)) {
                                            // The combo box is set from the saved default on each
                                            // tick and then read back. Index -1 means the saved
                                            // value is not one of its items, so the check is
                                            // skipped.
                                            cbCheckForTileVersionChange.SelectedItem = DefaultSettings.CheckForTileVersionChange;
                                            if(cbCheckForTileVersionChange.SelectedIndex > -1) {
                                                var option = (string)cbCheckForTileVersionChange.SelectedItem;
                                                if(option != "Never") {
                                                    var timespan = DateTime.Now - DefaultSettings.TileVersionDateTimeChecked;
                                                    // Thresholds are strict: Monthly needs more than 30
                                                    // days, Weekly more than 6 days, Daily more than 24
                                                    // hours. For example, a Weekly option last checked 7
                                                    // days ago gives TotalDays 7 > 6, so the check runs;
                                                    // 5 days does not.
                                                    var flag = (timespan.TotalDays > 30 && option == "Monthly")
                                                     || (timespan.TotalDays > 6 && option == "Weekly")
                                                     || (timespan.TotalHours > 24 && option == "Daily");
                                                    if(flag) {
                                                        SetStatus("Checking for a newer tile version . . . please wait");
                                                        await TryUpdateTileVersion();
                                                        // The check time is shown and stored after the
                                                        // attempt, so the next check is measured from now.
                                                        tbMostRecentCheck.Text = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                                                        DefaultSettings.TileVersionDateTimeChecked = DateTime.Now;
                                                        DefaultSettings.Save();
                                                    }
                                                }
                                            }
                                        }
                                    } else {
                                        // Offline: bnI takes red or yellow from blinkT's current
                                        // value.
                                        if(blinkT) {
                                            bnI.Background = Brushes.Red;
                                        } else {
                                            bnI.Background = Brushes.Yellow;
                                        }
                                    }
                                    // When documents fail validation, the classifier and trainer
                                    // are stopped. Otherwise, while classifying, the status bar
                                    // alternates yellow and light yellow on each tick, and when
                                    // idle it is set back to plain yellow.
                                    if(!await WndDocuments.AreDocumentsValid()) {
                                        await ClassifierStop();
                                        WndTrainer.StopTrainer(false);
                                    } else {
                                        // Set classifier status bar color:
                                        if(ClassData.IsClassifying) {
                                            if(tbStatus.Background == Brushes.Yellow) {
                                                tbStatus.Background = Brushes.LightYellow;
                                            } else {
                                                tbStatus.Background = Brushes.Yellow;
                                            }
                                        } else {
                                            if(tbStatus.Background != Brushes.Yellow) {
                                                tbStatus.Background = Brushes.Yellow;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Re-enabled here so the next tick starts only after this one has finished.
            EnableUpdateTimer(true);
        }

        async private void Timer_LoadData(object c, EventArgs _1) {
            // One-shot: the timer stops on its first tick, so the shape-file prompt appears once.
            timerLoadData.Stop();
            var shapefiles = settings.GetStringList("ShapeFilePaths");
            // Asks only when shape-file viewing is on and paths are stored. Cancel leaves the
            // stored list, Yes redraws under a wait cursor, and No clears the stored paths.
            if(settings.GetBool("ViewShapeFiles") && (shapefiles.Count > 0)) {
                Cursor = Cursors.Arrow;
                var v = MB.YesNoCancel(this,
                    $"Previously opened shape files = {shapefiles.Count}.\r\n\r\n" +
                    $"Reloading several shape files might take several minutes.\r\n\r\n" +
                    $"Select...\r\n Cancel: Do not load the shape files.\r\n Yes: Open the shape files.\r\n No: Clear the selection.", "Verify reopen the selected shape files");
                if(v == MessageBoxResult.Cancel) {
                    return;
                } else if(v == MessageBoxResult.Yes) {
                    try {
                        Cursor = Cursors.Wait;
                        Cursor = Cursors.Wait;
                        await RedrawAsync();
                    } catch(Exception ex) {
                        Log.Write(true, "@E01.382", ex.Message);
                    }
                    Cursor = Cursors.Arrow;
                } else if(v == MessageBoxResult.No) {
                    settings.SetStringList("ShapeFilePaths", new List<string>());
                }
            }
        }

        async private void Timer_Redraw(object c, EventArgs _1) {
            // Stops itself, so each start of this timer gives a single full redraw.
            timerRedraw.Stop();
            await RedrawAllAsync();
        }

        private void Timer_FlipFlop(object c, EventArgs _1) {
            flip = !flip;
            // The interval is set to one second on every tick, whatever it was started with.
            timerFlipFlop.Interval = new TimeSpan(0, 0, 0, 1);
            // While jittering or building the shoreline cache, the notification flips between
            // yellow and orange on each tick.
            if(ClassData.IsJittering) {
                if(flip) {
                    SetActivityNotification(Brushes.Yellow);
                } else {
                    SetActivityNotification(Brushes.Orange);
                }
                return;
            }
            if(ClassData.IsCreatingShorelineCache) {
                if(flip) {
                    SetActivityNotification(Brushes.Yellow);
                } else {
                    SetActivityNotification(Brushes.Orange);
                }
                return;
            }
            if(ClassData.IsCreatingShorelinePackage) {
                // ShorelineIndex is shown one lower. Percentages use integer division: index 3 of
                // maximum 8 gives 300/8 = 37%, and point 50 of 200 gives 25%. The guard skips the
                // text when either total is zero, which would divide by zero.
                var index = ClassPackages.ShorelineIndex - 1;
                var maximum = ClassPackages.MaximumShorelines;
                var spoints = ClassPackages.StrokePoints;
                var spoint = ClassPackages.StrokePoint;
                var tadded = ClassPackages.TilesAdded;
                if((maximum > 0) && (spoints > 0)) {
                    var percent = (100 * index) / maximum;
                    var spercent = (100 * spoint) / spoints;
                    SetActivityNotification($"Packaging shoreline S {index} of {maximum}, {percent}%, P {spoint} of {spoints}, {spercent}%, T {tadded}", ActivityType.ShortDuration);
                }
                SetStatus(packagingProgress);
                return;
            }
            // The timer stops itself once none of the three operations is active, and does nothing
            // more until it is started again.
            timerFlipFlop.Stop();
        }

        private void Timer_CheckLog(object c, EventArgs _1) {
            // Stopping before CheckForLogFiles and restarting afterward means a slow check is
            // never re-entered, and the interval is counted from when the check ends.
            timerCheckLog.Stop();
            CheckForLogFiles();
            timerCheckLog.Start();
        }
        #endregion

        #region MenuWorld

        async private void World_ShowBackground(object c, RoutedEventArgs _1) {
            menuWorldShowBackground.IsChecked = !menuWorldShowBackground.IsChecked;
            // World toggles follow the tile pattern: flip the check, store it under the member's
            // name, then redraw everything.
            settings.SetBool(nameof(WorldShowBackground), (bool)menuWorldShowBackground.IsChecked);
            await RedrawAllAsync();
        }

        async private void World_ChooseBackground(object c, RoutedEventArgs _1) {
            // Light gray is the default; the chosen color is stored and a full redraw picks it up.
            var color = ClassChooseColorDialog.Show(settings.GetColor("WorldBackgroundColor", Colors.LightGray));
            settings.SetColor("WorldBackgroundColor", color);
            await RedrawAllAsync();
        }

        async private void World_ChooseRectangleColor(object c, RoutedEventArgs _1) {
            var color = ClassChooseColorDialog.Show(settings.GetColor("WorldRectangleColor", Colors.Black));
            settings.SetColor("WorldRectangleColor", color);
            await RedrawAllAsync();
        }

        /// <summary>
        /// Resets the view to lat/lon 0,0 at scale 1. If DrawingData.Update throws, the error is
        /// logged and SetPlotScale is never reached.
        /// </summary>
        async private void World_View00(object c, RoutedEventArgs _1) {
            await ZoomClear();
            bnVW.IsEnabled = false;
            SetPlotCenter(0.0, 0.0);
            MP.SetScale(1);
            try {
                DrawingData.Update(MP, canvasTiles);
            } catch(Exception ex) {
                Log.Write(true, "@E01.383", ex.Message);
                return;
            }
            await SetPlotScale(0, true);
        }

        async private void World_ShowRectangle(object c, RoutedEventArgs _1) {
            menuWorldShowRectangle.IsChecked = !menuWorldShowRectangle.IsChecked;
            settings.SetBool(nameof(WorldShowRectangle), (bool)menuWorldShowRectangle.IsChecked);
            await RedrawAllAsync();
        }

        async private void World_MarkCenter(object c, RoutedEventArgs _1) {
            menuWorldMarkCenter.IsChecked = !menuWorldMarkCenter.IsChecked;
            settings.SetBool(nameof(WorldMarkCenter), (bool)menuWorldMarkCenter.IsChecked);
            // Marking the center needs only RedrawAsync, not a full redraw.
            await RedrawAsync();
        }

        /// <summary>
        /// Re-centers on 0,0 and keeps the current scale. A failed DrawingData.Update is logged and
        /// stops the redraw.
        /// </summary>
        async private void World_Center(object c, RoutedEventArgs _1) {
            bnCW.IsEnabled = false;
            SetPlotCenter(0.0, 0.0);
            try {
                DrawingData.Update(MP, canvasTiles);
            } catch(Exception ex) {
                Log.Write(true, "@E01.384", ex.Message);
                return;
            }
            await RedrawAllAsync();
        }

        #endregion

        #region MenuHelp

        async private void Help_UpdateShorelineTracer2(object c, RoutedEventArgs _1) {
            // Nothing happens unless the user confirms the restart into update mode.
            if(MB.Yes(this, "Do you want to restart the program in\r\nthe version-1 to version-2 'Update' mode'?", "Verify: Update version-2 document from version-1 files ")) {
                await ShouldUpdateVersion2();
            }
        }

        private void Help_MenuOpened(object c, RoutedEventArgs _1) {
        }

        /// <summary>
        /// Each help handler passes a fixed topic name to ClassHelp.Show and shows any exception in
        /// a message box instead of letting it propagate.
        /// </summary>
        private void Help_Classifier(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Classifier");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Shorelines(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Shorelines menu");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_TileCache(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Tile-Cache Folder");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Document(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Document Folders");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Packages(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Packages menu");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Trainer(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Trainer");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Samples(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Samples menu");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_World(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("World");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Plot(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Plot");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Tiles(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Tiles");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_View(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("View");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Content(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Content");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Contact(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("Contact");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Help_Search(object c, RoutedEventArgs _2) {
            try {
                // A new modal search window is created on every click and owned by the main
                // window.
                var wnd = new WndSearch() {
                    Owner = this
                };
                wnd.ShowDialog();
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not search the help");
            }
        }

        private void Help_About(object c, RoutedEventArgs _1) {
            try {
                ClassHelp.Show("About");
            } catch(Exception ex) {
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }
        private void Help_GotoWebsite(object sender, RoutedEventArgs e) {
            try {
                // Opens the project page through the shell, so the default browser handles it. A
                // failure is only logged.
                Process.Start(new ProcessStartInfo {
                    FileName = "https://tracer-site.example/Shoreline Tracer/Shoreline Tracer.html",
                    UseShellExecute = true
                });
            } catch(Exception ex) {
                Log.Write(true, "@E01.385", "MainWindow.Help_GotoWebsite: " + ex.Message);
            }
        }

        #endregion

        #region MenuMove

        async private void Move_L(object c, RoutedEventArgs _1) {
            // The direction letter 'L' or 'R' tells MoveImage which way to move.
            await MoveImage('L');
        }

        async private void Move_R(object c, RoutedEventArgs _1) {
            await MoveImage('R');
        }
        #endregion
    }
}
