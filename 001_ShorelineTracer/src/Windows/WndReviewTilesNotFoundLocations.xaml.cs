/*
 * Steps through the list of tile addresses that were not found, moving the main map to each one
 * and, if asked, downloading the missing tile image into the tile cache. Window_Loaded fills the
 * list box from ClassTiles.TilesNotFound and restores the saved options and geometry; until it
 * finishes, IsReady keeps the Repeat, Download, rate and selection handlers idle. Button_Start
 * feeds the selected items one at a time to ProcessItem, which parses "zoom\x\y", centres the map
 * and, once a downloaded file appears, removes the item from both the list box and
 * ClassTiles.TilesNotFound. The Stop and Pause buttons only set ShouldTerminate and IsPaused,
 * which the awaiting loops poll once per second. Closing is cancelled: the window hides and saves
 * its geometry.
 */
namespace Shoreline_Tracer.Windows
{
    using Microsoft.AppCenter.Crashes;
    using Shoreline_Tracer.Classes;
    using Shoreline_Tracer_Library;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using static Shoreline_Tracer_Library.MB;

    /// <summary>
    /// Interaction logic for WndReviewTilesNotFoundLocations.xaml
    /// </summary>
    public partial class WndReviewTilesNotFoundLocations : Window
    {
        /// <summary>
        /// Used only in ProcessItem, to record exceptions raised while downloading a tile.
        /// </summary>
        readonly ClassLog Log = new("WndReviewTilesNotFoundLocations");

        /// <summary>
        /// Set by Button_Stop and polled by the pause wait, the download wait and the repeat
        /// condition; Button_Start clears it at both its start and its end.
        /// </summary>
        bool ShouldTerminate;
        /// <summary>
        /// Flips on each Toggle click: true selects every item (only in multiple mode), false
        /// clears the selection.
        /// </summary>
        bool IsSelected;
        bool IsPaused;
        /// <summary>
        /// Stays false until Window_Loaded has set the check boxes and the rate text, so those
        /// assignments neither write settings back nor start processing a tile.
        /// </summary>
        bool IsReady;

        /// <summary>
        /// Keep the main window's rectangle and index menu states while this window is shown, so
        /// they can be restored when it hides.
        /// </summary>
        bool showR;
        bool showI;

        /// <summary>
        /// Delay in seconds after each valid tile. Window_Loaded sets tbRate while IsReady is still
        /// false, so this keeps 1 until the rate box is edited.
        /// </summary>
        float seconds = 1F;

        /// <summary>
        /// Changes are written to this object as they happen but saved to disk only in
        /// Windows_Closing.
        /// </summary>
        protected Settings DefaultSettings = new();

        public WndReviewTilesNotFoundLocations() { InitializeComponent(); }

        // ////////////////////////////////////////////////////
        //
        //                    HELP
        //
        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Marking the key as handled stops the Z press from going on to other handlers.
            if (e.Key == Key.Z)
            {
                ClassHelp.Show(nameof(WndReviewTilesNotFoundLocations));

                e.Handled = true;
                return;
            }
        }
        // ////////////////////////////////////////////////////
        //
        //                  CHECK BOX
        //
        private void CheckBox_Repeat(object c, RoutedEventArgs _1)
        {
            // Repeat and Download exclude each other: checking either one clears the other. Only
            // Repeat is stored in the settings.
            if (IsReady)
            {
                DefaultSettings.Repeat = (bool)xbRepeat.IsChecked;

                if ((bool)xbRepeat.IsChecked)
                {
                    xbDownload.IsChecked = false;
                }
            }
        }

        private void CheckBox_Download(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                if ((bool)xbDownload.IsChecked)
                {
                    xbRepeat.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Runs even before IsReady, so the value Window_Loaded assigns also sets the selection
        /// mode. The selection is cleared first, so a switch to Single mode cannot leave several
        /// items selected.
        /// </summary>
        private void CheckBox_Multiple(object c, RoutedEventArgs _1)
        {
            lbTileNotFound.UnselectAll();

            bnToggle.IsEnabled = (bool)xbMultiple.IsChecked;

            DefaultSettings.Multiple = (bool)xbMultiple.IsChecked;

            if ((bool)xbMultiple.IsChecked)
            {
                lbTileNotFound.SelectionMode = SelectionMode.Multiple;
            }
            else
            {
                lbTileNotFound.SelectionMode = SelectionMode.Single;
            }
        }
        // ////////////////////////////////////////////////////
        async Task<bool> ProcessItem(string tileCacheFolder, string item, int i, int N)
        {
            tbStatus.Background = Brushes.White;
            tbStatus.Text = $"Tile {i} of {N}: {item}";

            // An item without exactly three parts returns false with no pink status and no delay.
            string[] d = item.Split('\\', StringSplitOptions.TrimEntries);

            if (d.Length == 3)
            {
                // byte.TryParse already rejects negative values and values above 255; MaxScale
                // sets the upper zoom limit.
                if (byte.TryParse(d[0], out byte tz) && 0 <= tz && tz <= ClassMercatorProjection.MaxScale)
                {
                    // Number of tiles along each side at this zoom, e.g. tz 3 gives 8.
                    int h = 1 << tz;

                    if (int.TryParse(d[1], out int tx) && 0 <= tx && tx <= h && int.TryParse(d[2], out int ty) && 0 <= ty && ty <= h)
                    {
                        ClassTiles.SelectedTileX = tx;
                        ClassTiles.SelectedTileY = ty;

                        // Adding 0.5 passes the middle of the tile rather than its corner.
                        await MainWindow.Object.GoToTile(tz, tx + 0.5, ty + 0.5);

                        if ((bool)xbDownload.IsChecked)
                        {
                            try
                            {
                                // The item's backslashes become folders, e.g.
                                // cache\12\2048\1361.png.
                                string dstFile = tileCacheFolder + @"\" + item + ".png";

                                if (File.Exists(dstFile))                                               // No need to download the file that already exists.
                                {
                                    // Returning here also skips the delay below, so tiles already
                                    // cached move on immediately.
                                    return false;
                                }

                                tbStatus.Text = "Download: " + item;

                                await MainWindow.Object.WndWebView.DownloadTile(dstFile, tz, tx, ty, 0);

                                // DownloadTile can return while the download is still busy;
                                // polling once per second waits for it to finish or for Stop.
                                if (MainWindow.Object.WndWebView.IsDownloadBusy)
                                {
                                    while (MainWindow.Object.WndWebView.IsDownloadBusy && ShouldTerminate is false)
                                    {
                                        await ClassGlobal.Delay("@D54.002", 1000);
                                    }
                                }

                                // The file existing afterwards is the only test of success.
                                if (File.Exists(dstFile))
                                {
                                    foreach (ListBoxItem xx in lbTileNotFound.Items)
                                    {
                                        if (item == (string)xx.Content!)
                                        {
                                            _ = ClassTiles.TilesNotFound.Remove(item);
                                            lbTileNotFound.Items.Remove(xx);

                                            // Returning straight after Remove keeps the foreach
                                            // from going on over the changed Items collection;
                                            // this path also skips the delay.
                                            return true;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // The exception is swallowed, so the review goes on with the delay
                                // and a false result.
                                Log.Write($"WndReviewTilesNotFoundLocations: '{item}' {e.Message}");
                            }
                        }
                    }
                    else
                    {
                        // Out-of-range x or y still falls through to the delay below, so the pink
                        // status stays visible for the set time.
                        tbStatus.Text = $"Tile {i} of {N}: {item} << INVALID";
                        tbStatus.Background = Brushes.Pink;
                    }

                    // E.g. a rate of 1.5 waits 1500 ms.
                    await ClassGlobal.Delay("@D54.003", (int)(1000F * seconds));
                }
                else
                {
                    // An invalid zoom skips the delay.
                    tbStatus.Text = $"Tile: {item} << INVALID";
                    tbStatus.Background = Brushes.Pink;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns every button off, then turns some back on from the list state. n first holds the
        /// item count and is then reused for the selected count. Start and Pause need at least two
        /// selected items; Delete needs one; Stop is only enabled by Button_Start.
        /// </summary>
        private void EnableButtons()
        {
            bnStop.IsEnabled = false;
            bnStart.IsEnabled = false;
            bnPause.IsEnabled = false;
            bnDelete.IsEnabled = false;
            bnToggle.IsEnabled = false;

            int n = lbTileNotFound.Items.Count;

            if (n == 0)
            {
                tbStatus.Text = $"Status: The 'Tiles not found' list is empty.";
                return;
            }
            else if ((n = lbTileNotFound.SelectedItems.Count) > 0)
            {
                tbStatus.Text = $"Selected: 'Tiles not found' = {n}.";
            }
            else
            {
                tbStatus.Text = $"Selected: 'Tiles not found' = 0.";
                return;
            }

            bnDelete.IsEnabled = true;
            bnToggle.IsEnabled = (bool)xbMultiple.IsChecked;
            bnStart.IsEnabled = n > 1;
            bnPause.IsEnabled = n > 1;
            bnStop.IsEnabled = false;
        }

        /// <summary>
        /// Only in single mode does clicking an item process it at once; in multiple mode selection
        /// changes are left to Button_Start.
        /// </summary>
        private async void ListBox_SelectChanged(object c, SelectionChangedEventArgs _1)
        {
            if (IsReady)
            {
                if ((bool)xbMultiple.IsChecked is false)
                {
                    if (lbTileNotFound.SelectedIndex < 0)
                    {
                        return;
                    }

                    var lbItem = (ListBoxItem)lbTileNotFound.SelectedItem;

                    string tileCacheFolder = ClassData.GetTileCacheFolder();

                    if (Directory.Exists(tileCacheFolder))
                    {
                        string item = (string)lbItem.Content;

                        // Clears the web view's stop flag, which would otherwise end a download at
                        // once.
                        MainWindow.Object.WndWebView.ShouldTerminate = false;
                        await ProcessItem(tileCacheFolder, item, lbTileNotFound.SelectedIndex, lbTileNotFound.Items.Count);
                    }

                    EnableButtons();
                }
            }
        }

        private void TextBox_RateChanged(object c, TextChangedEventArgs _1)
        {
            if (IsReady)
            {
                // Accepts 0.1 to 9.9 only, parsed with the current culture; e.g. "0.05" turns the
                // box pink and keeps the previous delay.
                if (float.TryParse(tbRate.Text.Trim(), out float val) && 0.1F <= val && val <= 9.9F)
                {
                    DefaultSettings.Seconds = val;

                    tbRate.Background = Brushes.White;

                    seconds = val;
                }
                else
                {
                    tbRate.Background = Brushes.Pink;
                }
            }
        }

        private async void Button_Start(object c, RoutedEventArgs _1)
        {
            string tileCacheFolder = ClassData.GetTileCacheFolder();

            if (Directory.Exists(tileCacheFolder) is false)
            {
                _ = OK(this, $"Could not find the tile-chache folder: '{tileCacheFolder}'", $"Could not review the 'tiles not found' locations");
                return;
            }

            if (lbTileNotFound.SelectedItems.Count is 0)
            {
                _ = OK(this, $"Please select one or more items to review.", $"Could not review the 'tiles not found' locations");
                return;
            }

            // Pause stays as EnableButtons left it, so it can be used during the run.
            bnDelete.IsEnabled = false;
            bnToggle.IsEnabled = false;
            bnStart.IsEnabled = false;
            bnStop.IsEnabled = true;

            ShouldTerminate = false;
            MainWindow.Object.WndWebView.ShouldTerminate = false;

            // Each pass collects the selected indexes and deselects them, then visits them one by
            // one. Because checking Repeat clears Download, a repeating run only revisits
            // locations and goes on until Stop is pressed or Repeat is unchecked.
            do
            {
                List<int> itemIndexes = new();

                for (int i = 0; i < lbTileNotFound.Items.Count; i++)
                {
                    if (lbTileNotFound.Items[i] is not null)
                    {
                        ListBoxItem lbItem = (ListBoxItem)lbTileNotFound.Items[i];

                        if (lbItem.IsSelected)
                        {
                            // Deselecting everything first means only the item being visited shows
                            // as selected.
                            lbItem.IsSelected = false;

                            itemIndexes.Add(i);
                        }
                    }
                }

                // N shrinks as removed items are dropped, so the status counts what is left.
                int N = itemIndexes.Count;

                // i advances only when ProcessItem reports no removal. On a removal its index is
                // dropped and the later ones shift down, so each still names its own item.
                for (int i = 0; i < N;)
                {
                    if (lbTileNotFound.Items[itemIndexes[i]] is not null)
                    {
                        ListBoxItem lbItem = (ListBoxItem)lbTileNotFound.Items[itemIndexes[i]];
                        lbItem.IsSelected = true;

                        lbItem.BringIntoView();

                        string item = (string)lbItem.Content;

                        // The pause wait polls once per second and also ends on Stop.
                        if (IsPaused)
                        {
                            tbStatus.Text = $"Tile {i} of {N}: {item} << PAUSED";

                            while (IsPaused && ShouldTerminate is false)
                            {
                                await ClassGlobal.Delay("@D54.004", 1000);
                            }
                        }

                        if (ShouldTerminate)
                        {
                            // Leaves the inner loop; the do-while condition then sees
                            // ShouldTerminate and stops.
                            break;
                        }

                        if (await ProcessItem(tileCacheFolder, item, i, N) is false)
                        {
                            ++i;
                        }
                        else
                        {
                            // Example: indexes [2, 5, 9] with the item at 5 removed (i = 1) become
                            // [2, 8], because the list box item that was at 9 is now at 8.
                            itemIndexes.RemoveAt(i);

                            for (int j = i; j < itemIndexes.Count; j++)
                            {
                                --itemIndexes[j];
                            }

                            --N;
                        }

                        // If the item was removed, this only changes the detached ListBoxItem.
                        lbItem.IsSelected = false;
                    }
                }

                // The items still listed are selected again, so a repeat reviews them once more.
                foreach (int index in itemIndexes)
                {
                    ((ListBoxItem)lbTileNotFound.Items[index]).IsSelected = true;
                }
            }
            while (lbTileNotFound.SelectedItems.Count > 0 && DefaultSettings.Repeat && ShouldTerminate is false);

            EnableButtons();

            // -1 clears the selected tile that ProcessItem set, before the redraw.
            ClassTiles.SelectedTileX = -1;
            ClassTiles.SelectedTileY = -1;

            await MainWindow.Object.RedrawAllAsync();

            if (ShouldTerminate)
            {
                _ = OK(this, "The review did not complete.", $"Review: The 'tiles not found' locations");
            }
            else
            {
                _ = OK(this, "The review completed.", $"Review: The 'tiles not found' locations");
            }

            // Cleared again so a later single-item click or new run does not inherit the stop.
            ShouldTerminate = false;
        }

        private void Button_Pause(object c, RoutedEventArgs _1)
        {
            // Takes effect at the next item, or within a second of a wait that is already running.
            IsPaused = !IsPaused;

            if (IsPaused)
            {
                bnPause.Content = "Resume";
            }
            else
            {
                bnPause.Content = "Pause";
            }
        }

        private void Button_Stop(object c, RoutedEventArgs _1)
        {
            // Only sets the flag; the running loops notice it at their next check.
            ShouldTerminate = true;
        }

        private async void Button_Toggle(object c, RoutedEventArgs _1)
        {
            IsSelected = !IsSelected;

            if (IsSelected)
            {
                // Select-all works only in multiple mode; otherwise both branches clear the
                // selection.
                if ((bool)xbMultiple.IsChecked)
                {
                    lbTileNotFound.SelectAll();
                }
                else
                {
                    xbMultiple.IsChecked = false;
                    lbTileNotFound.UnselectAll();
                }
            }
            else
            {
                // Unchecking Multiple fires CheckBox_Multiple, which puts the list into Single
                // mode.
                xbMultiple.IsChecked = false;
                lbTileNotFound.UnselectAll();
            }

            EnableButtons();

            ClassTiles.SelectedTileX = -1;
            ClassTiles.SelectedTileY = -1;

            await MainWindow.Object.RedrawAllAsync();
        }

        private void Button_Delete(object c, RoutedEventArgs _1)
        {
            // File.Delete runs first, so if it throws, the message is shown and both lists are
            // left as they were.
            if (Yes(this, $"Do you really want to clear the list and delete the file?", $"Verify: Delete the 'tiles not found' list-file"))
            {
                try
                {
                    File.Delete(ClassTiles.GetTilesNotFoundFile());

                    ClassTiles.TilesNotFound.Clear();

                    lbTileNotFound.Items.Clear();
                }
                catch (Exception e)
                {
                    _ = OK(this, $"{e.Message}\r\n'{ClassTiles.GetTilesNotFoundFile()}'", $"Could not delete the 'Tiles not found' list-file");
                }
            }
        }

        // ////////////////////////////////////////////////////
        //
        //                     WINDOW
        //
        private async void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
        {
            // The map shows tile rectangles and indexes while this window is visible; the user's
            // earlier choices come back when it hides.
            if (IsVisible)
            {
                showR = MainWindow.Object.menuTileShowRectangles.IsChecked;
                showI = MainWindow.Object.menuTileShowIndexes.IsChecked;

                MainWindow.Object.menuTileShowRectangles.IsChecked = true;
                MainWindow.Object.menuTileShowIndexes.IsChecked = true;
            }
            else
            {
                MainWindow.Object.menuTileShowRectangles.IsChecked = showR;
                MainWindow.Object.menuTileShowIndexes.IsChecked = showI;
            }

            await MainWindow.Object.RedrawAllAsync();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs _1)
        {
            // Refreshes the list box and window layout after each size change.
            lbTileNotFound.UpdateLayout();

            UpdateLayout();
        }

        private void Windows_Closing(object c, CancelEventArgs e)
        {
            e.Cancel = true;  // NOTE: cancel "close," so we can hide.

            // Geometry is saved only if the window was visible, and this is the only place the
            // settings are persisted.
            if (IsVisible)
            {
                // Manual makes the next load use the saved Left and Top instead of centring.
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

                // Returns the window to the normal state before its size and position are read and
                // saved.
                WindowState = WindowState.Normal;
                DefaultSettings.Height = ActualHeight;
                DefaultSettings.Width = ActualWidth;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }

            Hide();
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            // The zero defaults mean no size was saved yet, so the window keeps its own size.
            if (DefaultSettings.Height > 0 && DefaultSettings.Width > 0)
            {
                Height = DefaultSettings.Height;
                Width = DefaultSettings.Width;
            }
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;

            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

            WindowStartupLocation = DefaultSettings.StartupLocation;

            Owner = MainWindow.Object;

            // F1 shows one decimal, e.g. 1.0, matching the 0.1 to 9.9 range.
            tbRate.Text = $"{DefaultSettings.Seconds:F1}";
            xbMultiple.IsChecked = DefaultSettings.Multiple;
            xbRepeat.IsChecked = DefaultSettings.Repeat;

            // The list is rebuilt from ClassTiles.TilesNotFound on each load, with every item
            // starting selected.
            lbTileNotFound.Items.Clear();

            foreach (string item in ClassTiles.TilesNotFound)
            {
                ListBoxItem lb = new()
                {
                    Content = item,
                    IsSelected = true
                };

                lbTileNotFound.Items.Add(lb);
            }

            EnableButtons();

            // Set last, so none of the assignments above are treated as user input.
            IsReady = true;
        }
        // ////////////////////////////////////////////////////
    }
}
