using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer.Windows;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer
{
    /// <summary>
    /// The plot, view, world, zoom, tile and log members.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Plot and view

        /// <summary>
        /// The hint beside the mouse; it lets clicks through to the plot.
        /// </summary>
        private readonly TextBlock mouseCursorText = new() { Background = Brushes.LightYellow, Foreground = Brushes.Black, Padding = new Thickness(4, 2, 4, 2), IsHitTestVisible = false };

        /// <summary>
        /// Shows the text beside the plot point p; without a point or a text the hint is hidden. With
        /// stylusOnly the hint shows only while a pen is in use. Returns whether the hint is shown.
        /// </summary>
        public bool ShowMouseCursorText(Point? p = null, string? text = null, bool stylusOnly = false)
        {
            if (p is null || string.IsNullOrEmpty(text) || (stylusOnly && Stylus.CurrentStylusDevice is null))
            {
                canvasVertical.Children.Remove(mouseCursorText);
                return false;
            }

            mouseCursorText.Text = text;

            // Below and right of the point, so the pointer does not cover the text.
            Canvas.SetLeft(mouseCursorText, p.Value.X + 16);
            Canvas.SetTop(mouseCursorText, p.Value.Y + 16);

            // A redraw clears canvasVertical, so the hint is added again when it is missing.
            if (!canvasVertical.Children.Contains(mouseCursorText))
            {
                canvasVertical.Children.Add(mouseCursorText);
            }

            return true;
        }

        /// <summary>
        /// Holds the caller until the dispatcher has run the pending render work, so what was just
        /// drawn is on the screen (and in a rendered canvas) before the caller goes on. A call made
        /// while one is running returns at once.
        /// </summary>
        public void AwaitRenderUpdate()
        {
            if (busyAwaitRenderUpdate)
            {
                return;
            }

            busyAwaitRenderUpdate = true;
            try
            {
                Dispatcher.Invoke(() => { }, DispatcherPriority.Render);
            }
            catch (Exception ex) { Log.Write(true, "@E01.425", "AwaitRenderUpdate: " + ex.Message); }
            busyAwaitRenderUpdate = false;
        }

        /// <summary>
        /// Moves the plot centre. It is kept in the session data and the settings, as SetPlotScale
        /// keeps the scale; the caller redraws.
        /// </summary>
        public void SetPlotCenter(double lat, double lon)
        {
            MP.SetCenter(lat, lon);
            ClassData.SetPlotLatLon(lat, lon);

            settings.SetDouble("CenterLat", lat);
            settings.SetDouble("CenterLon", lon);

            UpdateWorldView();
        }

        /// <summary>
        /// NaN for both until a centre is set.
        /// </summary>
        public void GetPlotCenter(out double lat, out double lon)
        {
            lat = MP.CenterLat;
            lon = MP.CenterLon;
        }

        public async Task CenterRedrawAsync(double lat, double lon)
        {
            SetPlotCenter(lat, lon);
            await RedrawAllAsync();
        }

        /// <summary>
        /// Turns the plot about its centre to the angle in degrees and redraws it.
        /// </summary>
        public async Task OrientRedrawAsync(double angle)
        {
            await OrientTileImages(angle);
            await RedrawAllAsync();
        }

        public async Task CenterOrientRedrawAsync(double lat, double lon, double angle)
        {
            SetPlotCenter(lat, lon);
            await OrientTileImages(angle);
            await RedrawAllAsync();
        }

        /// <summary>
        /// The rendered-canvas window draws only while it is shown.
        /// </summary>
        public void ViewRenderedCanvas(RenderType renderType)
        {
            wndRenderCanvas.Render(renderType);
        }

        /// <summary>
        /// While a trace or an evaluation moves the plot, the toolbar buttons that move or zoom it
        /// are off; refresh (R), logs (Lg) and terminate (T) stay on. On enabling, ZO, ZC, VW and
        /// CW follow their own rules again.
        /// </summary>
        private void EnablePlotControls(bool enable)
        {
            foreach (object item in buttonToolBar.Items)
            {
                if (item is Button button && button != bnR && button != bnLg && button != bnT)
                {
                    button.IsEnabled = enable;
                }
            }

            if (enable)
            {
                UpdateZoomControls();
                UpdateWorldView();
            }
        }

        /// <summary>
        /// ZO and ZC have a view to return to only while the zoom stack holds one. The context menu
        /// shows the scale and the number of stacked views, e.g. "Zoom: 12 n2".
        /// </summary>
        private void UpdateZoomControls()
        {
            bool zoomed = zoomStack.Count > 0;

            bnZO.IsEnabled = zoomed;
            bnZC.IsEnabled = zoomed;
            canvasZO.IsEnabled = zoomed;
            canvasZC.IsEnabled = zoomed;

            tbZoomCount.Text = $"Zoom: {MP.Scale} n{zoomStack.Count}";
        }

        /// <summary>
        /// Fits the region between the two plot points into the plot. The view before it goes on
        /// the zoom stack, which ZO and ZC return to; a corner off the map changes nothing.
        /// </summary>
        private async Task ZoomIn(Point p1, Point p2)
        {
            if (!GetTileXYfromWorldPoint(p1, out double x1, out double y1) || !GetTileXYfromWorldPoint(p2, out double x2, out double y2))
            {
                return;
            }

            ClassCoordinate c1 = ClassTiles.TileToWorldPos(x1, y1, MP.Scale);
            ClassCoordinate c2 = ClassTiles.TileToWorldPos(x2, y2, MP.Scale);

            zoomStack.Push(new ClassZoomData { Lat = MP.CenterLat, Lon = MP.CenterLon, Z = MP.Scale });

            // FitToView redraws, with the fitted view or with the one it restores.
            if (!await FitToView(new ClassLatLonRectangle(c1.lat, c1.lon, c2.lat, c2.lon, "")))
            {
                _ = zoomStack.Pop();
            }

            UpdateZoomControls();
        }

        /// <summary>
        /// Draws the zoom rectangle from the press point to the mouse while it is dragged, in the
        /// cyan of the ZR button.
        /// </summary>
        private void ZoomDraw(Point p1, Point p2)
        {
            zoomRectangle.Stroke = Brushes.Cyan;
            zoomRectangle.StrokeThickness = 1;
            zoomRectangle.Width = Math.Abs(p2.X - p1.X);
            zoomRectangle.Height = Math.Abs(p2.Y - p1.Y);

            Canvas.SetLeft(zoomRectangle, Math.Min(p1.X, p2.X));
            Canvas.SetTop(zoomRectangle, Math.Min(p1.Y, p2.Y));

            zoomRectangle.Visibility = Visibility.Visible;
            if (!canvasVertical.Children.Contains(zoomRectangle))
            {
                canvasVertical.Children.Add(zoomRectangle);
            }
        }

        /// <summary>
        /// The world pixel under a plot x, through the canvas shift of the last drawing update.
        /// </summary>
        public double GetWorldPointX(double x) { return DrawingData.GetWorldCenterX() + x; }

        public double GetWorldPointY(double y) { return DrawingData.GetWorldCenterY() + y; }

        /// <summary>
        /// Hides the magnified image and turns its menu check and settings off, the reverse of
        /// opening it from the View menu.
        /// </summary>
        private void WndImageMagnifierViewClose()
        {
            settings.SetBool("MagnifyCursorPosition", false);
            DefaultSettings.ViewImageMagnifier = false;
            viewMagnifiedImage.IsChecked = false;
            wndImageMagnifier.Hide();
        }

        /// <summary>
        /// The plot point in tile units at the plot scale; false with NaN off the plot or off the
        /// world.
        /// </summary>
        public bool GetTileXYfromWorldPoint(Point p, out double tileX, out double tileY)
        {
            return DrawingData.GetTileXY(MP, canvasTiles.ActualWidth, canvasTiles.ActualHeight, p.X, p.Y, out tileX, out tileY);
        }

        /// <summary>
        /// The ground distance in metres of a step of the given plot pixels north from the plot
        /// centre at the plot scale; false while no centre is set.
        /// </summary>
        public bool GetMetersFromCenter(int pixels, out double meters)
        {
            meters = double.NaN;

            if (double.IsNaN(MP.CenterLat) || double.IsNaN(MP.CenterLon))
            {
                return false;
            }

            double lat = MP.YToLat(MP.LatToY(MP.CenterLat) - pixels);
            meters = ClassMercatorProjection.GetDistanceInMeters(MP.CenterLat, MP.CenterLon, lat, MP.CenterLon);

            return true;
        }

        /// <summary>
        /// Shows the 'Go To Lat/Lon' window until it is closed; it moves the plot itself. Returns
        /// the coordinate it holds and whether it moved the plot there.
        /// </summary>
        public Task<(double Lat, double Lon, bool IsValid)> GotoLatLon()
        {
            wndGoToLatLon ??= new WndGoToLatLon { Owner = this };

            // Its Closing handler hides it, which ends ShowDialog; 'Okay' closes it only after the
            // move.
            _ = wndGoToLatLon.ShowDialog();

            return Task.FromResult((wndGoToLatLon.Lat, wndGoToLatLon.Lon, wndGoToLatLon.IsOkay));
        }

        /// <summary>
        /// Leaves every mode that makes the mouse do something on the plot, and sets ShouldTerminate
        /// so that a loop waiting in such a mode ends; the caller clears it.
        /// </summary>
        private void EscapeMouseMode()
        {
            ShouldTerminate = true;

            HideZR();
            bCenter = false;
            ImageShape = IMAGESHAPE.None;
            ShorelineEdit = SHORELINE_EDIT.None;
            TraceShoreline = TRACESHORELINE.None;
            ImageTraceType = ImageTraceType.None;
            ReturnLineState = ReturnLineState.None;
            ClassReturnPaths.CreateReturnPath = false;
            SetStartPoint = false;
            SetStopPoint = false;

            // Its Checked handler turns the tile selection off with the click-to-download and
            // click-to-delete modes.
            menuClickedNone.IsChecked = true;

            ShowMouseCursorText();
            SetActivityNotification("", ActivityType.ShortDuration);
        }

        /// <summary>
        /// Takes the scan end-point mark that tracing and evaluating put on the plot off it.
        /// </summary>
        private void RemoveChildVisual()
        {
            (ScanEP.Parent as Panel)?.Children.Remove(ScanEP);
        }

        /// <summary>
        /// Without a session, and in calibration, the menus that work on a session's shorelines,
        /// packages or samples are off; the mode that starts next enables its own.
        /// </summary>
        private void DisableMenus()
        {
            menuShorelines.IsEnabled = false;
            menuPackages.IsEnabled = false;
            menuSamples.IsEnabled = false;
        }

        #endregion

        #region World

        /// <summary>
        /// The World and Tiles menu options; each name is also the option's key in the settings.
        /// </summary>
        private bool WorldShowBackground => menuWorldShowBackground.IsChecked;
        private bool WorldShowRectangle => menuWorldShowRectangle.IsChecked;
        private bool WorldMarkCenter => menuWorldMarkCenter.IsChecked;
        private bool TileShowRectangle => menuTileShowRectangles.IsChecked;
        private bool TileShowIndexes => menuTileShowIndexes.IsChecked;
        private bool TileMarkCenter => menuTileMarkCenter.IsChecked;

        /// <summary>
        /// World_View00 and World_Center turn their buttons off; they are on again once the view
        /// has left what they show: CW the centre (0,0), VW the whole world at scale 0 there.
        /// </summary>
        private void UpdateWorldView()
        {
            bool centered = MP.CenterLat == 0 && MP.CenterLon == 0;

            bnCW.IsEnabled = !centered;
            bnVW.IsEnabled = !centered || MP.Scale != 0;
        }

        #endregion

        #region Tiles

        /// <summary>
        /// Downloads the missing tiles at the plot scale around the tile of (lat, lon), xSteps
        /// columns and ySteps rows to each side; columns wrap around the world. Without the Internet
        /// it waits when 'Wait for Internet' is on and otherwise leaves the tiles to the cache.
        /// Returns false when there is no tile-cache folder or the download was stopped.
        /// </summary>
        public async Task<bool> DownloadTiles(double lat, double lon, int xSteps, int ySteps)
        {
            string folder = ClassData.GetTileCacheFolder();

            if (!Directory.Exists(folder))
            {
                Log.Write(true, "@E01.426", $"DownloadTiles: Could not find the tile-cache folder '{folder}'.");
                return false;
            }

            if (!ClassInternet.IsConnected)
            {
                if (!ShouldWaitForInternet)
                {
                    return true;
                }

                await WaitForInternet();
            }

            byte z = MP.Scale;
            ClassTilePosition center = ClassTiles.WorldToTilePos(lat, lon, z);

            if (center is null)
            {
                return false;
            }

            int extent = 1 << z;
            int cx = (int)center.X;
            int cy = (int)center.Y;

            for (int y = cy - ySteps; y <= cy + ySteps && !ShouldTerminate; y++)
            {
                if (y < 0 || y >= extent)
                {
                    continue;
                }

                for (int x = cx - xSteps; x <= cx + xSteps && !ShouldTerminate; x++)
                {
                    _ = await ShouldDownloadTile(folder, z, ((x % extent) + extent) % extent, y);
                }
            }

            return !ShouldTerminate;
        }

        /// <summary>
        /// Downloads the missing tiles of the plot view and waits until they are in; false when
        /// the download was stopped. The view is drawn first, as DownloadAllNow reads its tiles
        /// from the last drawing and the caller has just moved the centre.
        /// </summary>
        public async Task<bool> DownloadAndWait()
        {
            await RedrawAllAsync();
            await DownloadAllNow();

            return !ShouldTerminate;
        }

        /// <summary>
        /// Downloads the tile z\x\y into the tile-cache folder unless it is there already or the
        /// server did not find it before. True when a download ran to its end.
        /// </summary>
        public async Task<bool> ShouldDownloadTile(string folder, byte z, int x, int y)
        {
            string file = ClassTile.GetFilePath(folder, z, x, y, "png");

            if (File.Exists(file) || ClassTiles.TilesNotFound.Contains($"{z}\\{x}\\{y}"))
            {
                return false;
            }

            return await WndWebView.DownloadTile(file, z, x, y, 0);
        }

        /// <summary>
        /// Looks for a newer tile version at the tile under the plot centre; WndWebView.FormLoad
        /// tries the versions above the current one and registers the newest it finds, which the
        /// Tiles menu then shows.
        /// </summary>
        private async Task TryUpdateTileVersion()
        {
            ClassTilePosition tile = ClassTiles.WorldToTilePos(MP.CenterLat, MP.CenterLon, MP.Scale);

            if (tile is null)
            {
                return;
            }

            if (await WndWebView.FormLoad(MP.Scale, tile.X, tile.Y))
            {
                // Its TextChanged handler stores the version in the settings and on the button.
                tbTileVersion.Text = ClassData.TileVersion;
            }
        }

        /// <summary>
        /// A tile png is bad when it cannot be read, when every pixel is transparent or when every
        /// pixel has one colour; its key ("z\x\y") then goes on the matching bad tile list.
        /// </summary>
        public static bool IsBadTile(string file, string key)
        {
            int[] pixels;

            try
            {
                // OnLoad reads the whole file and closes it, so a bad tile can be deleted at once.
                using FileStream stream = File.OpenRead(file);
                BitmapSource image = new FormatConvertedBitmap(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), PixelFormats.Bgra32, null, 0);

                pixels = new int[image.PixelWidth * image.PixelHeight];
                image.CopyPixels(pixels, image.PixelWidth * 4, 0);
            }
            catch
            {
                Object.BadTiles.Add(key);
                return true;
            }

            // A Bgra32 pixel read as an int has its alpha in the top byte.
            if (pixels.All(pixel => (uint)pixel >> 24 == 0))
            {
                Object.BadTransparentTiles.Add(key);
                return true;
            }

            if (pixels.All(pixel => pixel == pixels[0]))
            {
                Object.BadSolidColorTiles.Add(key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes a bad tile's file so that it can be downloaded again; false when it is still
        /// there.
        /// </summary>
        public static bool IsBadTileDeleted(string key, string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                Object.Log.Write(true, "@E01.427", $"Could not delete the bad tile '{key}'. {ex.Message} '{file}'");
            }

            return !File.Exists(file);
        }

        /// <summary>
        /// Centres the plot on the position (x, y) in tile units at zoom z, shown at that zoom; x +
        /// 0.5, y + 0.5 is the middle of tile x, y.
        /// </summary>
        public async Task GoToTile(byte z, double x, double y)
        {
            ClassCoordinate coordinate = ClassTiles.TileToWorldPos(x, y, z);

            SetPlotCenter(coordinate.lat, coordinate.lon);
            await SetPlotScale(z, false);
            await RedrawAllAsync();
        }

        /// <summary>
        /// Checks every '{z}\{x}\{y}.png' of the tile-cache folder with IsBadTile, which lists the
        /// bad ones. The Stop button ends the scan.
        /// </summary>
        private async Task ScanTileCache()
        {
            string folder = ClassData.GetTileCacheFolder();

            if (!Directory.Exists(folder))
            {
                MB.OK(this, $"Could not find the tile-cache folder:\r\n\r\n'{folder}'", "Could not scan the 'Tile-Cache'");
                return;
            }

            bnStop.Visibility = Visibility.Visible;

            int count = 0;
            foreach (string file in Directory.EnumerateFiles(folder, "*.png", SearchOption.AllDirectories))
            {
                if (ShouldTerminate)
                {
                    break;
                }

                // The key is the path in the cache folder without ".png", e.g. "8\80\91".
                _ = IsBadTile(file, System.IO.Path.ChangeExtension(System.IO.Path.GetRelativePath(folder, file), null));

                // Every 100 tiles the count is shown and the dispatcher gets a turn for the Stop
                // button.
                if (++count % 100 == 0)
                {
                    SetStatus($"Scanned {count:N0} tiles . . . please wait");
                    await ClassGlobal.Delay("@D01.428", 0);
                }
            }

            bnStop.Visibility = Visibility.Collapsed;

            MB.OK(this, $"Scanned {count:N0} tiles:\r\n\r\n" +
                $" - transparent: {BadTransparentTiles.Count():N0}\r\n" +
                $" - solid color: {BadSolidColorTiles.Count():N0}\r\n" +
                $" - unreadable: {BadTiles.Count():N0}", "Scan the 'Tile-Cache' for bad tiles");
        }

        /// <summary>
        /// Marks each tile the tile scanner found (the "lat,lon" of its centre) with a 12-pixel
        /// cross in the tile colour, while 'Draw Scanned Tile Positions' is checked.
        /// </summary>
        private void DrawScannedTileLocations()
        {
            if (!menuDrawScannedTileLocations.IsChecked || ShouldTerminate || IsCancelled())
            {
                return;
            }

            try
            {
                foreach (string location in TileLocationList)
                {
                    if (!ClassGlobal.GetLatLon(location, out double lat, out double lon) || !GetCanvasXY(lat, lon, 0, 0, out double x, out double y))
                    {
                        continue;
                    }

                    if (x < 0 || y < 0 || x > canvasTiles.ActualWidth || y > canvasTiles.ActualHeight)
                    {
                        continue;
                    }

                    canvasOverlay.Children.Add(new Line { X1 = x - 6, Y1 = y - 6, X2 = x + 6, Y2 = y + 6, Stroke = TileRectangleBrush, StrokeThickness = 1 });
                    canvasOverlay.Children.Add(new Line { X1 = x + 6, Y1 = y - 6, X2 = x - 6, Y2 = y + 6, Stroke = TileRectangleBrush, StrokeThickness = 1 });
                }
            }
            catch (Exception e)
            {
                Log.Write(true, "@E01.429", e.Message);
            }
        }

        /// <summary>
        /// Outlines each listed tile, a "z\x\y" key of a bad-tile list, at its size in the plot's
        /// scale; keys that don't read as a tile are passed over.
        /// </summary>
        private void DrawScaledTileLocations(List<string> list)
        {
            foreach (string key in list.ToArray())
            {
                string[] zxy = key.Split('\\', StringSplitOptions.TrimEntries);
                if (zxy.Length != 3 || !byte.TryParse(zxy[0], out byte z) || !int.TryParse(zxy[1], out int tx) || !int.TryParse(zxy[2], out int ty))
                {
                    continue;
                }

                ClassCoordinate nw = ClassTiles.TileToWorldPos(tx, ty, z);
                ClassCoordinate se = ClassTiles.TileToWorldPos(tx + 1, ty + 1, z);
                if (GetCanvasXY(nw.lat, nw.lon, 0, 0, out double x1, out double y1) && GetCanvasXY(se.lat, se.lon, 0, 0, out double x2, out double y2))
                {
                    Rectangle r = new() { Width = Math.Max(2, x2 - x1), Height = Math.Max(2, y2 - y1), Stroke = Brushes.Red, StrokeThickness = 1 };
                    Canvas.SetLeft(r, x1);
                    Canvas.SetTop(r, y1);
                    canvasOverlay.Children.Add(r);
                }
            }
        }

        /// <summary>
        /// With the selection on, the tile under the mouse is outlined; turning it off forgets the
        /// selected tile and takes its outline off the plot.
        /// </summary>
        private void SelectTiles(bool show)
        {
            if (show)
            {
                DrawSelectedTileRectangle();
                return;
            }

            ClassTiles.SelectedTileX = -1;
            ClassTiles.SelectedTileY = -1;
            canvasOverlay.Children.Remove(selectedTileRectangle);
        }

        /// <summary>
        /// Polls every 3 seconds until the Internet is back; [Esc] ends the wait.
        /// </summary>
        public async Task WaitForInternet()
        {
            IsWaitingForInternet = true;

            while (!ClassInternet.IsConnected && !ShouldTerminate)
            {
                SetActivityNotification("Waiting for the Internet. To exit, press the escape [Esc] key.", ActivityType.ShortDuration);
                await ClassGlobal.Delay("@D01.430", 3000);
            }

            IsWaitingForInternet = false;
            SetActivityNotification("", ActivityType.ShortDuration);
        }

        #endregion

        #region Logs and session

        /// <summary>
        /// The Lg button is on, and pink, while log files wait in the Logs folder; the open popup
        /// lists them again when their number has changed. A check running still is not repeated.
        /// </summary>
        private void CheckForLogFiles()
        {
            if (IsCheckingLogs)
            {
                return;
            }

            IsCheckingLogs = true;
            try
            {
                string folder = ClassGlobal.GetDocumentFolder() + "\\Logs";
                int count = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Length : 0;

                bnLg.IsEnabled = count > 0;
                bnLg.Background = count > 0 ? Brushes.Pink : null;

                if (popupLogFiles.IsOpen && count != logListView.Items.Count)
                {
                    _ = OpenLogFileListing();
                }
            }
            catch (Exception ex) { Log.Write(true, "@E01.431", "CheckForLogFiles: " + ex.Message); }
            IsCheckingLogs = false;
        }

        /// <summary>
        /// Lists the log files, newest first, one button each; Popup_LogButtonClick opens the
        /// clicked one. The buttons replace the list's columns, which cannot show them.
        /// </summary>
        private async Task OpenLogFileListing()
        {
            string folder = ClassGlobal.GetDocumentFolder() + "\\Logs";

            // The folder is read off the UI thread, as the logs of many sessions can be there.
            List<string> files = Directory.Exists(folder) ? await Task.Run(() => Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTime).ToList()) : new();

            logListView.View = null;
            logListView.Items.Clear();

            foreach (string file in files)
            {
                Button button = new()
                {
                    Content = $"{File.GetLastWriteTime(file):yyyy/MM/dd HH:mm:ss}   {System.IO.Path.GetRelativePath(folder, file)}",
                    Tag = file,
                    HorizontalContentAlignment = HorizontalAlignment.Left
                };
                button.Click += Popup_LogButtonClick;

                logListView.Items.Add(button);
            }
        }

        /// <summary>
        /// How long an activity notification lasts, as the number of lines it is shown with.
        /// </summary>
        public static class ActivityType
        {
            public const int ShortDuration = 1;
        }

        /// <summary>
        /// Loads the current session's data file, with the plot centre and scale it keeps, its
        /// shoreline tracer data file and its shoreline, and redraws. A missing file is skipped; one
        /// that cannot be read throws to the caller, which logs it.
        /// </summary>
        public async Task LoadSessionData()
        {
            string dataFile = ClassSession.GetSessionDataFile();

            // Without a data file the plot stays where the settings put it.
            if (File.Exists(dataFile))
            {
                await ClassData.Load(dataFile);

                SetPlotCenter(ClassData.PlotLat, ClassData.PlotLon);
                await SetPlotScale(ClassData.PlotScale, false);
            }

            string tracerDataFile = ClassShorelineTracerData.GetShorelineTracerDataFile();

            if (File.Exists(tracerDataFile))
            {
                ClassShorelineTracerData.Load(tracerDataFile);
            }

            if (File.Exists(ClassData.ShorelineFile))
            {
                ClassShorelineTrace.Load(this, ClassData.ShorelineFile);
                GetShorelineLength();
            }

            ClassDataChanged();
            ZipFileChanged();

            await RedrawAllAsync();
        }

        /// <summary>
        /// Takes the prompt for the resume direction off the plot and the activity notification.
        /// </summary>
        private void ClearResumeMessages()
        {
            ShowMouseCursorText();
            SetActivityNotification("", ActivityType.ShortDuration);
        }

        #endregion
    }
}
