using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;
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

using Path = System.IO.Path;

namespace Shoreline_Tracer
{
    /// <summary>
    /// The scan rectangles and scanned images, classifying, tracing and its drawing, training-image
    /// selection and the samples shape.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value that indicates that the next plot click picks the location of the
        /// model-class image.
        /// </summary>
        public bool SelectModelClassImageLocation { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates that the model-class image is being oriented.
        /// </summary>
        public bool OrientModelClassImage { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates that the calibration image is being rotated.
        /// </summary>
        public bool OrientShorelineImage { get; set; }

        #endregion

        // The samples shape is drawn on the tile canvas, which is cleared only on a full redraw, so
        // the one polyline is reused rather than added again.
        private readonly Polyline sampleLandShape = new();

        #region Scanning

        /// <summary>
        /// Places the red scan rectangle on iScanR and shows it. While the classifier runs it is
        /// shown only with the classifier's option to draw the scan-line rectangle. True when
        /// shown, so the caller waits for the render and ShouldDelayScan.
        /// </summary>
        public bool ShowScanR()
        {
            if (iScanR.Width <= 0 || iScanR.Height <= 0 || (ClassData.IsClassifying && !ClassScanlines.DrawScanlineRectangle))
            {
                ScanR.Visibility = Visibility.Hidden;
                return false;
            }

            ScanAdd(ScanR);
            ScanR.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Holds a shown scan rectangle on screen for the delay of the work in progress: the
        /// calibration's, the trainer's while training images are made, or the classifier's. With
        /// none, it only yields so the rectangle is drawn.
        /// </summary>
        private async Task ShouldDelayScan()
        {
            int delay = 0;
            if (ClassMode.Current == MODE.Calibration) { delay = ClassCalibration.DrawScanRectangleDelay; }
            else if (IsCreatingTrainingImages || WndTrainer.IsCreatingTrainingImages) { delay = WndTrainer.DrawScanRectangleDelay; }
            else if (ClassData.IsClassifying) { delay = WndClassifier.DrawScanRectangleDelay; }

            await ClassGlobal.Delay("@D01.501", delay);
        }

        /// <summary>
        /// Shows the W, S and L scan rectangles (yellow, magenta, lime) asked for, each with its
        /// rotation circle. With a margin, W is that far left and L that far right of the scan
        /// position (water left | land right) and S on it; without, each one asked for is on it.
        /// </summary>
        private async Task ShowScanWSL(bool isWater, bool isShoreline, bool isLand, int margin)
        {
            Rectangle[] rectangles = { ScanRW, ScanRS, ScanRL };
            Ellipse[] circles = { ScanEW, ScanES, ScanEL };
            bool[] show = { isWater, isShoreline, isLand };
            int[] offsets = { -margin, 0, margin };

            for (int i = 0; i < 3; i++)
            {
                Visibility visibility = show[i] ? Visibility.Visible : Visibility.Hidden;
                rectangles[i].Visibility = circles[i].Visibility = visibility;
                if (!show[i]) continue;

                double x = iScanR.X + offsets[i];
                Canvas.SetLeft(rectangles[i], x);
                Canvas.SetTop(rectangles[i], iScanR.Y);
                Canvas.SetLeft(circles[i], x + (iScanR.Width - circles[i].Width) / 2);
                Canvas.SetTop(circles[i], iScanR.Y + (iScanR.Height - circles[i].Height) / 2);
            }

            AwaitRenderUpdate();
            await ShouldDelayScan();
        }

        /// <summary>
        /// Hides the scan rectangles and their circles. They stay on the scan canvas.
        /// </summary>
        public void ScanClear()
        {
            foreach (UIElement scan in new UIElement[] { ScanR, ScanRW, ScanRS, ScanRL, ScanE, ScanEW, ScanES, ScanEL })
            {
                scan.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Renders the tile canvas, as drawn and rotated, and copies the rectangle out of it: the
        /// image a scan sees. The copy keeps its pixels when the canvas is rendered again. Null
        /// when the rectangle is empty or not wholly on the canvas.
        /// </summary>
        public CroppedBitmap? RenderScannedImage(Int32Rect rectangle)
        {
            int width = (int)canvasTiles.ActualWidth;
            int height = (int)canvasTiles.ActualHeight;

            if (rectangle.Width <= 0 || rectangle.Height <= 0 || rectangle.X < 0 || rectangle.Y < 0 ||
                rectangle.X + rectangle.Width > width || rectangle.Y + rectangle.Height > height)
                return null;

            // As in DrawClear, the render target is made again only when the canvas size changed.
            if (renderedCanvas == null || renderedCanvas.PixelWidth != width || renderedCanvas.PixelHeight != height)
            {
                renderedCanvas = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            }

            renderedCanvas.Clear();
            renderedCanvas.Render(canvasTiles);

            int stride = 4 * rectangle.Width;
            byte[] pixels = new byte[stride * rectangle.Height];
            renderedCanvas.CopyPixels(rectangle, pixels, stride, 0);

            BitmapSource image = BitmapSource.Create(rectangle.Width, rectangle.Height, 96, 96, renderedCanvas.Format, null, pixels, stride);
            return new CroppedBitmap(image, new Int32Rect(0, 0, rectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// Renders the image at the rectangle and shows it in the image magnifier, when that is
        /// open, under the description the caller has set.
        /// </summary>
        public CroppedBitmap? RenderScannedImage(int x, int y, int w, int h)
        {
            CroppedBitmap? image = RenderScannedImage(new Int32Rect(x, y, w, h));
            if (image != null) { wndImageMagnifier.ShowImage(image); }
            return image;
        }

        /// <summary>
        /// Writes the image to a png-file. With classify, the classifier's result for it is added
        /// to classifierResults; otherwise, while classifying or evaluating models, the file waits
        /// in unclassifiedImages for EvaluateClassifiedImages. The image is shown in the magnifier
        /// when the classifier's, or the trainer's, option to view just saved images is checked.
        /// False when the file could not be written or classified.
        /// </summary>
        public async Task<bool> SaveImage(CroppedBitmap croppedBitmap, string file, bool classify)
        {
            try
            {
                // The encoding holds the tile lock, as the classifier's image saves do.
                lock (ClassTile.Lock)
                {
                    PngBitmapEncoder png = new();
                    png.Frames.Add(BitmapFrame.Create(croppedBitmap));
                    using FileStream stream = File.Create(file);
                    png.Save(stream);
                }

                bool viewSaved = ClassData.IsClassifying ? WndClassifier.xbViewJustSavedImages.IsChecked == true : WndTrainer.xbViewJustSavedImages.IsChecked == true;
                if (viewSaved)
                {
                    wndImageMagnifier.SetDescription(Path.GetFileNameWithoutExtension(file), WndTrainer.IMAGETYPE.None);
                    wndImageMagnifier.ShowImage(croppedBitmap);
                    await ClassGlobal.Delay("@D01.502", 0);
                }

                if (classify)
                {
                    string result = WndClassifier.ClassifyImage(file);
                    if (!string.IsNullOrWhiteSpace(result)) { classifierResults.Add(result); }
                }
                else if (ClassData.IsClassifying || ClassData.EvaluateModels)
                {
                    unclassifiedImages.Add(file);
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.501", $"SaveImage: {ex.Message} '{file}'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Classifies the saved images that wait in unclassifiedImages, adds each result to the
        /// list and passes it to the classifier's evaluation, which counts it and reports it in
        /// the progress log. Calibration uses no classifier, so there the images are only dropped.
        /// Throws on a result the classifier cannot evaluate.
        /// </summary>
        private void EvaluateClassifiedImages(List<string> results)
        {
            List<string> images = new(unclassifiedImages);
            unclassifiedImages.Clear();

            if (ClassMode.Current == MODE.Calibration) return;

            foreach (string image in images)
            {
                if (ShouldTerminate) return;

                string result = WndClassifier.ClassifyImage(image);
                if (string.IsNullOrWhiteSpace(result)) continue;

                results.Add(result);
                WndClassifier.EvaluateClassifierResult(result, out _, ref nS, ref nL, ref nW, ref nM, ref nU);
            }
        }

        /// <summary>
        /// Draws the scan-line's left (water side) and right (land side) scan positions as
        /// polylines on the vertical canvas when drawing the scan-line is on, and keeps them in the
        /// scan-line so they can be removed. False when the scan-line has no position to scan.
        /// </summary>
        public bool DrawScanlinePoints(ClassScanline scanline)
        {
            if (scanline.PolyPointsL.Count == 0 && scanline.PolyPointsR.Count == 0) return false;

            canvasVertical.Children.Remove(scanline.PolyLineL);
            canvasVertical.Children.Remove(scanline.PolyLineR);

            if (!ClassScanlines.DrawScanline) return true;

            scanline.PolyLineL = new Polyline { Points = new PointCollection(scanline.PolyPointsL), Stroke = Brushes.Yellow, StrokeThickness = 1 };
            scanline.PolyLineR = new Polyline { Points = new PointCollection(scanline.PolyPointsR), Stroke = Brushes.Lime, StrokeThickness = 1 };

            canvasVertical.Children.Add(scanline.PolyLineL);
            canvasVertical.Children.Add(scanline.PolyLineR);
            return true;
        }

        /// <summary>
        /// Marks the scan point, the trace point being scanned from or stepped to, and lets it be
        /// drawn.
        /// </summary>
        private async Task DrawScanP(double x, double y)
        {
            ScanEP.Fill ??= new SolidColorBrush(ClassShorelineTracerData.PointColor);
            Canvas.SetLeft(ScanEP, x - ScanEP.Width / 2);
            Canvas.SetTop(ScanEP, y - ScanEP.Height / 2);

            if (!canvasVertical.Children.Contains(ScanEP)) { canvasVertical.Children.Add(ScanEP); }

            AwaitRenderUpdate();
            await ClassGlobal.Delay("@D01.503", 0);
        }

        #endregion

        #region Test scan, classifier and trainer

        /// <summary>
        /// The classifier's test scan: the next plot click is the test point, the one after it the
        /// scan direction (Plot_MouseLeftButtonUp), and then one step is traced from that point
        /// with no trace point recorded. Ends without scanning when a pick is stopped.
        /// </summary>
        public async Task StartTestScan()
        {
            ShouldTerminate = false;
            WaitDirection.Reset();
            GetTestStartPoint = true;
            DirectionType = DIRECTION_ANGLE.TestPoint;
            SetActivityNotification("Click the test scan point on the shoreline edge", ActivityType.ShortDuration);

            while (DirectionType != DIRECTION_ANGLE.None && !ShouldTerminate && !IsShuttingDown)
            {
                await ClassGlobal.Delay("@D01.504", 20);
            }

            SetActivityNotification("", ActivityType.ShortDuration);

            // Only the direction click sets WaitDirection, and it stores the angle as the resume
            // angle.
            double angle = ClassShorelineTracerData.ResumeTracingAngle;
            if (ShouldTerminate || !WaitDirection.WaitOne(0) || double.IsNaN(angle)) return;

            ShouldTestScan = true;
            await StartTracingShoreline(new ClassShorelineStartPoint(testPointLat, testPointLon) { Angle = angle }, null);
            ShouldTestScan = false;
        }

        /// <summary>
        /// Ends the test scan, or its point and direction picks, and hides the scan.
        /// </summary>
        public async Task StopTestScan()
        {
            ShouldTestScan = false;
            GetTestStartPoint = false;
            if (DirectionType == DIRECTION_ANGLE.TestPoint || DirectionType == DIRECTION_ANGLE.Test)
            {
                DirectionType = DIRECTION_ANGLE.None;
            }

            canvasOverlay.Children.Remove(startPointDirectionLine);
            ScanClear();
            await ClassGlobal.Delay("@D01.505", 0);
        }

        /// <summary>
        /// Ends the micro-model evaluation: its loop runs only while EvaluateModels is set, and the
        /// trace is drawn again in place of the evaluation track.
        /// </summary>
        public async Task EvaluateModelStop()
        {
            ClassData.EvaluateModels = false;
            ScanClear();
            await RedrawAsync();
        }

        /// <summary>
        /// The main window's part of stopping the classifier: a running classification or trace is
        /// terminated and stopped, and the scan is hidden.
        /// </summary>
        public async Task ClassifierStop()
        {
            if (ClassData.IsClassifying || ClassData.IsTracing)
            {
                ShouldTerminate = true;
                await StopTracingShoreline();
            }

            ScanClear();
        }

        /// <summary>
        /// Cancels the training in progress.
        /// </summary>
        public void TrainerStop()
        {
            WndTrainer.StopTrainer(true);
        }

        /// <summary>
        /// Shows the trainer in place of the classifier, as the Trainer menu does.
        /// </summary>
        public void SwitchToTrainer()
        {
            Trainer_Open(this, null);
        }

        /// <summary>
        /// Shows the classifier in place of the trainer, as the Classifier menu does.
        /// </summary>
        public void SwitchToClassifier()
        {
            Classifier_Open(this, null);
        }

        #endregion

        #region Tracing

        /// <summary>
        /// Draws a start point: its dot and, when its angle is known, its direction line. The
        /// shapes belong to the start point and are added once.
        /// </summary>
        private void DrawStartPoint(ClassShorelineStartPoint? startPoint)
        {
            if (startPoint is null || ShouldTerminate || IsCancelled()) return;
            if (!DrawingData.GetXY(startPoint.Lat, startPoint.Lon, MP.Scale, out double x, out double y)) return;

            Canvas.SetLeft(startPoint.Ellipse, x - startPoint.Ellipse.Width / 2);
            Canvas.SetTop(startPoint.Ellipse, y - startPoint.Ellipse.Height / 2);
            if (!canvasOverlay.Children.Contains(startPoint.Ellipse)) { canvasOverlay.Children.Add(startPoint.Ellipse); }

            if (double.IsNormal(startPoint.Angle))
            {
                // As DrawShorelineStartPoint: 0 degrees points up and 90 to the right.
                double lineLength = Math.Max(50.0, ClassShorelineTracerData.StartProximity);
                startPoint.Line.X1 = x;
                startPoint.Line.Y1 = y;
                startPoint.Line.X2 = x + lineLength * Math.Sin(startPoint.Angle * Math.PI / 180);
                startPoint.Line.Y2 = y - lineLength * Math.Cos(startPoint.Angle * Math.PI / 180);
                if (!canvasOverlay.Children.Contains(startPoint.Line)) { canvasOverlay.Children.Add(startPoint.Line); }
            }
        }

        /// <summary>
        /// Draws a stop point: the red circle of the stop proximity and, unless only that path is
        /// asked for, the red stop-point dot. A schedule's stop point is the next shoreline's start
        /// point, whose own dot is drawn there.
        /// </summary>
        private void DrawStopPoint(ClassShorelineStopPoint? stopPoint, bool drawPathOnly)
        {
            if (stopPoint is null || ShouldTerminate || IsCancelled()) return;
            if (!DrawingData.GetXY(stopPoint.Lat, stopPoint.Lon, MP.Scale, out double x, out double y)) return;

            double diameter = 2 * ClassShorelineTracerData.StopProximity;
            Ellipse proximity = new() { Width = diameter, Height = diameter, Stroke = Brushes.Red, StrokeThickness = 1 };
            Canvas.SetLeft(proximity, x - diameter / 2);
            Canvas.SetTop(proximity, y - diameter / 2);
            canvasOverlay.Children.Add(proximity);

            if (drawPathOnly) return;

            Ellipse dot = new() { Width = 10, Height = 10, Fill = Brushes.Red, Stroke = Brushes.Black, StrokeThickness = 1 };
            Canvas.SetLeft(dot, x - 5);
            Canvas.SetTop(dot, y - 5);
            canvasOverlay.Children.Add(dot);
        }

        /// <summary>
        /// Draws a small ring at each start point of the list that lies on the plot.
        /// </summary>
        private void DrawStartPoints(List<ClassCoordinate> startPoints)
        {
            foreach (ClassCoordinate startPoint in startPoints)
            {
                if (ShouldTerminate || IsCancelled()) return;
                if (!DrawingData.GetXY(startPoint.lat, startPoint.lon, MP.Scale, out double x, out double y)) continue;
                if (x < 0 || y < 0 || x > canvasTiles.ActualWidth || y > canvasTiles.ActualHeight) continue;

                Ellipse ring = new() { Width = 8, Height = 8, Stroke = Brushes.LimeGreen, StrokeThickness = 2 };
                Canvas.SetLeft(ring, x - 4);
                Canvas.SetTop(ring, y - 4);
                canvasOverlay.Children.Add(ring);
            }
        }

        /// <summary>
        /// Draws the line of the direction to be clicked, from (x0,y0) to (x1,y1).
        /// </summary>
        private void DrawStartDirectionLine(double x0, double y0, double x1, double y1)
        {
            startPointDirectionLine.Stroke ??= Brushes.LimeGreen;
            startPointDirectionLine.StrokeThickness = 3;
            startPointDirectionLine.X1 = x0;
            startPointDirectionLine.Y1 = y0;
            startPointDirectionLine.X2 = x1;
            startPointDirectionLine.Y2 = y1;

            if (!canvasOverlay.Children.Contains(startPointDirectionLine)) { canvasOverlay.Children.Add(startPointDirectionLine); }
        }

        /// <summary>
        /// Draws one shoreline path: its area when it is closed (its last point on its first), its
        /// line and its point dots. A hidden point is part of the area and the line, but gets no
        /// dot.
        /// </summary>
        private void DrawShoreline(List<ClassShorelineCoordinate> coordinates, bool drawPoints, double pointSize, Color pointColor,
            bool drawLines, double lineWidth, Color lineColor, bool drawAreas, Color areaColor)
        {
            if (coordinates.Count == 0 || ShouldTerminate || IsCancelled()) return;

            PointCollection points = new();
            List<(Point XY, Point LonLat)> dots = new();
            foreach (ClassShorelineCoordinate coordinate in coordinates)
            {
                if (!DrawingData.GetXY(coordinate.Lat, coordinate.Lon, MP.Scale, out double x, out double y)) continue;
                points.Add(new Point(x, y));
                if (coordinate.Stroke) { dots.Add((new Point(x, y), new Point(coordinate.Lon, coordinate.Lat))); }
            }
            points.Freeze();

            ClassShorelineCoordinate first = coordinates[0], last = coordinates[^1];
            if (drawAreas && coordinates.Count > 3 && first.Lat == last.Lat && first.Lon == last.Lon)
            {
                canvasOverlay.Children.Add(new Polygon { Points = points, Fill = new SolidColorBrush(areaColor), Opacity = ClassShorelineTracerData.AreaOpacity });
            }

            if (drawLines)
            {
                canvasOverlay.Children.Add(new Polyline { Points = points, Stroke = new SolidColorBrush(lineColor), StrokeThickness = lineWidth });
            }

            if (!drawPoints) return;

            Brush pointBrush = new SolidColorBrush(pointColor);
            foreach ((Point point, Point lonLat) in dots)
            {
                if (point.X < 0 || point.Y < 0 || point.X > canvasTiles.ActualWidth || point.Y > canvasTiles.ActualHeight) continue;

                // GetShorelineLatLon reads the picked dot's (longitude, latitude) from its Tag.
                Ellipse dot = new() { Fill = pointBrush, Width = pointSize, Height = pointSize, Tag = lonLat };
                Canvas.SetLeft(dot, point.X - pointSize / 2);
                Canvas.SetTop(dot, point.Y - pointSize / 2);
                canvasOverlay.Children.Add(dot);
            }
        }

        /// <summary>
        /// Draws the shorelines of the csv-files selected in the selected-csv-files window, with
        /// the trace's drawing options. A file that cannot be read is logged and skipped.
        /// </summary>
        private void DrawShorelineTraces()
        {
            bool drawAreas = xbDrawShoreAreas.IsChecked == true;
            bool drawLines = xbDrawShoreLines.IsChecked == true;
            bool drawPoints = xbDrawShorePoints.IsChecked == true;
            // As in DrawShorelineTrace, a transparent area colour is drawn as LANDA.
            Color areaColor = ClassShorelineTracerData.AreaColor.A == 0 ? ClassShorelineTracerData.LANDA : ClassShorelineTracerData.AreaColor;

            foreach (string file in wndDrawSelectedCsvFiles.SelectedCsvFiles)
            {
                if (ShouldTerminate || IsCancelled()) return;
                try
                {
                    foreach (List<ClassShorelineCoordinate> path in GetShorelinePaths(File.ReadAllLines(file)))
                    {
                        DrawShoreline(path, drawPoints, ClassShorelineTracerData.PointSize, ClassShorelineTracerData.PointColor, drawLines,
                            ClassShorelineTracerData.LineWidth, ClassShorelineTracerData.LineColor, drawAreas, areaColor);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E01.502", $"DrawShorelineTraces: {ex.Message} '{file}'");
                }
            }
        }

        /// <summary>
        /// Reads the paths of trace csv-file lines: "lat,lon", "lat,lon Hide" for a hidden point
        /// and END, or a blank line as in a reference outline, after each path; SCALE and other
        /// lines are left out.
        /// </summary>
        private static List<List<ClassShorelineCoordinate>> GetShorelinePaths(IEnumerable<string> lines)
        {
            List<List<ClassShorelineCoordinate>> paths = new() { new() };
            foreach (string line in lines)
            {
                string item = line.Trim().ToUpper();
                if (item == "END" || item.Length == 0) { paths.Add(new()); continue; }

                string[] fields = item.Replace("HIDE", "").Split(',');
                if (!item.Contains("SCALE") && fields.Length == 2 && ClassGlobal.GetLatLon(fields[0], fields[1], out double lat, out double lon))
                {
                    paths[^1].Add(new ClassShorelineCoordinate(lat, lon, !item.Contains("HIDE")));
                }
            }
            return paths;
        }

        /// <summary>
        /// Draws the return path and the closure lines of every shared return path.
        /// </summary>
        private void DrawSharedReturnPaths()
        {
            foreach (ClassReturnPathItem item in ClassReturnPaths.ReturnPathItems.Values)
            {
                foreach (List<ClassCoordinate> line in item.ClosureLines.Values.Prepend(item.ReturnPathPoints))
                {
                    for (int i = 1; i < line.Count; i++)
                    {
                        DrawReturnLine(line[i - 1].lat, line[i - 1].lon, line[i].lat, line[i].lon);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the reference outline opened in the documents window as cyan lines, one for each
        /// of its END-separated parts.
        /// </summary>
        private void DrawReferenceOutline()
        {
            foreach (List<ClassShorelineCoordinate> path in GetShorelinePaths(ReferenceOutline))
            {
                DrawShoreline(path, false, 0, Colors.Cyan, true, ClassShorelineTracerData.LineWidth, Colors.Cyan, false, Colors.Cyan);
            }
        }

        /// <summary>
        /// Asks for the direction of the start point, the resume point or the test scan; the next
        /// plot click gives it (Plot_MouseLeftButtonUp). The start and resume directions are waited
        /// for, with the plot taking clicks meanwhile, for a minute at most; false when none came.
        /// The test direction is left to the click.
        /// </summary>
        public bool GetShorelineTracingDirection(DIRECTION_ANGLE directionType)
        {
            DirectionType = directionType;
            WaitDirection.Reset();

            if (directionType == DIRECTION_ANGLE.ResumePoint) { SetActivityNotification("Click the resume direction", ActivityType.ShortDuration); }
            else if (directionType == DIRECTION_ANGLE.Test) { SetActivityNotification("Click the test scan direction", ActivityType.ShortDuration); }
            else { SetActivityNotification("Click the start direction", ActivityType.ShortDuration); }

            if (directionType != DIRECTION_ANGLE.StartPoint && directionType != DIRECTION_ANGLE.ResumePoint) return true;

            bool isGiven = ClassWaitForEvent.Wait(WaitDirection, ClassGlobal.WaitOneMinute) && !ShouldTerminate;
            if (!isGiven)
            {
                DirectionType = DIRECTION_ANGLE.None;
                canvasOverlay.Children.Remove(startPointDirectionLine);
            }

            SetActivityNotification("", ActivityType.ShortDuration);
            return isGiven;
        }

        /// <summary>
        /// Centres the plot on the start point of the trace; false when there is none.
        /// </summary>
        public async Task<bool> GotoTraceStartPoint()
        {
            double lat, lon;
            if (ClassShorelineTracerData.StartPoint is ClassShorelineStartPoint startPoint)
            {
                lat = startPoint.Lat;
                lon = startPoint.Lon;
            }
            else if (!ClassShorelineTrace.GetStartPointLatLon(out lat, out lon, out _))
            {
                return false;
            }

            await CenterRedrawAsync(lat, lon);
            return true;
        }

        /// <summary>
        /// Centres the plot on the last point of the current path, or on the start point when the
        /// path has none; false when there is neither.
        /// </summary>
        public async Task<bool> GotoTraceEndPoint()
        {
            List<string> points = ClassShorelineTrace.Shoreline.Points;
            for (int i = points.Count - 1; i >= 0; i--)
            {
                string[] fields = points[i].Replace("HIDE", "", StringComparison.InvariantCultureIgnoreCase).Split(',');
                if (fields.Length == 2 && ClassGlobal.GetLatLon(fields[0], fields[1], out double lat, out double lon))
                {
                    await CenterRedrawAsync(lat, lon);
                    return true;
                }
            }

            return await GotoTraceStartPoint();
        }

        /// <summary>
        /// Measures the plot distance, in pixels, from the traced point to the stop point and
        /// decides whether the trace is finished: the trace has once been farther than a step
        /// beyond the stop proximity (converged), and now it is inside the proximity, or it has
        /// passed the stop point within a step of the proximity and moves away (distance then the
        /// closest one, negative). A closed coastline starts inside its stop point's proximity and
        /// so is not finished at once. DTG gets the distance for the rate message.
        /// </summary>
        private bool IsFinishedTracing(ClassShorelineStartPoint startPoint, ClassShorelineStopPoint stopPoint, ClassTilePosition tpStopPoint,
            double pLat, double pLon, byte stopDistance, byte stepSize, ref int distance, ref int priorDistance, ref bool converged, ref string DTG)
        {
            ClassTilePosition tp = ClassTiles.WorldToTilePos(pLat, pLon, MP.Scale);
            double dx = 256 * (tp.X - tpStopPoint.X);
            double dy = 256 * (tp.Y - tpStopPoint.Y);
            distance = (int)Math.Round(Math.Sqrt(dx * dx + dy * dy));

            int near = stopDistance + stepSize;
            bool isFinished = false;
            if (converged && priorDistance >= 0)
            {
                if (distance <= stopDistance) { isFinished = true; }
                else if (priorDistance <= near && priorDistance < distance) { isFinished = true; distance = -priorDistance; }
            }

            if (distance > near) { converged = true; }
            priorDistance = Math.Abs(distance);

            DTG = $" Stop-point distance: {Math.Abs(distance)} pixels.";
            return isFinished;
        }

        /// <summary>
        /// Marks the finished schedule shoreline as one that can be closed, unless it is closed,
        /// and shows its state.
        /// </summary>
        private async Task SetShorelineCanClose()
        {
            ClassScheduleShoreline? scheduleShoreline = ClassSchedules.GetSelectedShoreline();
            if (scheduleShoreline is null || scheduleShoreline.State == SHORELINE_STATE.IsClosed) return;

            scheduleShoreline.State = SHORELINE_STATE.CanClose;
            ClassSchedules.IsModified = true;
            await WndSchedules.VerifyShorelineData();
        }

        #endregion

        #region Training images

        /// <summary>
        /// Moves the view a number of pixels left ('L'), right ('R'), up ('U') or down ('D'); one
        /// tile width unless told.
        /// </summary>
        private async Task MoveImage(char direction, int dx = 256, int dy = 256)
        {
            double x = centerX, y = centerY;
            switch (direction)
            {
                case 'L': x -= dx; break;
                case 'R': x += dx; break;
                case 'U': y -= dy; break;
                case 'D': y += dy; break;
                default: return;
            }

            SetPlotCenterXY(x, y);
            await RedrawAllAsync();
        }

        /// <summary>
        /// Draws the training-image locations chosen in the trainer (TrainingImageLocations).
        /// </summary>
        private void DrawTrainingImageLocations()
        {
            foreach (Point location in TrainingImageLocations)
            {
                DrawTrainingImageLocation(location.Y, location.X);
            }
        }

        /// <summary>
        /// Draws the traced training-image locations of a list, "lat,lon" each.
        /// </summary>
        private void DrawTrainingImageLocations(List<string> locations)
        {
            foreach (string location in locations)
            {
                if (ClassGlobal.GetLatLon(location, out double lat, out double lon)) { DrawTrainingImageLocation(lat, lon); }
            }
        }

        /// <summary>
        /// Draws one training-image location as a trace point dot.
        /// </summary>
        private void DrawTrainingImageLocation(double lat, double lon)
        {
            if (ShouldTerminate || !DrawingData.GetXY(lat, lon, MP.Scale, out double x, out double y)) return;

            double size = ClassShorelineTracerData.PointSize;
            Ellipse dot = new() { Fill = new SolidColorBrush(ClassShorelineTracerData.PointColor), Width = size, Height = size };
            Canvas.SetLeft(dot, x - size / 2);
            Canvas.SetTop(dot, y - size / 2);
            canvasOverlay.Children.Add(dot);
        }

        /// <summary>
        /// Collects traced training-image locations. The first press on the plot starts recording
        /// (Plot_MouseLeftButtonDown), the moves record and the release creates the images
        /// (CreateSelectedTrainingImages), which ends the mode; [Esc] ends it too.
        /// </summary>
        public async Task TraceTrainingImageLocations()
        {
            ShouldTerminate = false;
            CreateTrainingImageMode = TRACESHORELINE.CreateTrainingImage;

            while (CreateTrainingImageMode != TRACESHORELINE.None && !ShouldTerminate && !IsShuttingDown)
            {
                await ClassGlobal.Delay("@D01.506", 20);
            }

            if (CreateTrainingImageMode != TRACESHORELINE.CreatingShorelineImages) { CreateTrainingImageMode = TRACESHORELINE.None; }
        }

        /// <summary>
        /// Collects clicked training-image locations. Each click is recorded
        /// (Plot_MouseLeftButtonUp); [Enter] creates the images, which ends the mode, and [Esc]
        /// ends it too.
        /// </summary>
        public async Task ClickTrainingImageLocations()
        {
            ShouldTerminate = false;
            RecordTraceSelectedImageStart = true;
            CreateTrainingImageMode = TRACESHORELINE.ClickTrainingImageLocations;

            while (CreateTrainingImageMode == TRACESHORELINE.ClickTrainingImageLocations && !ShouldTerminate && !IsShuttingDown)
            {
                await ClassGlobal.Delay("@D01.507", 20);
            }

            if (CreateTrainingImageMode == TRACESHORELINE.ClickTrainingImageLocations) { CreateTrainingImageMode = TRACESHORELINE.None; }
        }

        /// <summary>
        /// Shows the magnified model-class image at the rectangle.
        /// </summary>
        private void ShowModelClassMagnifiedImage(Int32Rect rectangle)
        {
            CroppedBitmap? image = RenderScannedImage(rectangle);
            if (image is null) return;

            wndImageMagnifier.SetDescription("Model-Class image", WndTrainer.IMAGETYPE.None);
            wndImageMagnifier.ShowImage(image);
        }

        /// <summary>
        /// Makes the samples shape of the selected kind within the rectangle of the two corners:
        /// a rectangle, a triangle standing on its base, a diamond on the side midpoints, or an
        /// ellipse of 36 points. The shape replaces the samples shape and is closed.
        /// </summary>
        private void CreateImageShape(Point p1, Point p2)
        {
            double left = Math.Min(p1.X, p2.X), right = Math.Max(p1.X, p2.X);
            double top = Math.Min(p1.Y, p2.Y), bottom = Math.Max(p1.Y, p2.Y);
            double midX = (left + right) / 2, midY = (top + bottom) / 2;
            if (right - left < 1 || bottom - top < 1) return;

            List<Point> vertices = ImageShape switch
            {
                IMAGESHAPE.Rectangle => new() { new(left, top), new(right, top), new(right, bottom), new(left, bottom) },
                IMAGESHAPE.Triangle => new() { new(midX, top), new(right, bottom), new(left, bottom) },
                IMAGESHAPE.Diamond => new() { new(midX, top), new(right, midY), new(midX, bottom), new(left, midY) },
                IMAGESHAPE.Ellipse => Enumerable.Range(0, 36).Select(i => new Point(midX + (right - midX) * Math.Cos(i * Math.PI / 18), midY + (bottom - midY) * Math.Sin(i * Math.PI / 18))).ToList(),
                _ => new()
            };
            if (vertices.Count == 0) return;

            ClassSamples.Clear();
            foreach (Point vertex in vertices)
            {
                GetPlotLatLon(vertex.X, vertex.Y, out double lat, out double lon);
                ClassSamples.AddCoordinate($"{lat:F6},{lon:F6}");
            }
            ClassSamples.ClosePath();

            _ = RedrawAllAsync();
        }

        /// <summary>
        /// An image of the scan size in random colours: the unknown (U) image beside each
        /// macro-model class (M) image.
        /// </summary>
        private BitmapSource CreateUnknownImage()
        {
            int stride = 4 * iScanR.Width;
            byte[] pixels = new byte[stride * iScanR.Height];
            Random.Shared.NextBytes(pixels);
            return BitmapSource.Create(iScanR.Width, iScanR.Height, 96, 96, PixelFormats.Bgr32, null, pixels, stride);
        }

        /// <summary>
        /// While the button is held, stretches the rectangle from the first corner (zoomP1) to
        /// the pointer that the samples shape is made in.
        /// </summary>
        private void DrawImageShapeSizeRectangle(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;

            Point p = GetRotatedPosition(e, canvasVertical);
            zoomRectangle.Stroke = Brushes.Red;
            zoomRectangle.StrokeThickness = 1;
            zoomRectangle.Width = Math.Abs(p.X - zoomP1.X);
            zoomRectangle.Height = Math.Abs(p.Y - zoomP1.Y);
            Canvas.SetLeft(zoomRectangle, Math.Min(p.X, zoomP1.X));
            Canvas.SetTop(zoomRectangle, Math.Min(p.Y, zoomP1.Y));
            zoomRectangle.Visibility = Visibility.Visible;

            if (!canvasVertical.Children.Contains(zoomRectangle)) { canvasVertical.Children.Add(zoomRectangle); }
        }

        /// <summary>
        /// Creates the training images of the traced W, S and L locations in their class folders
        /// of the micro-model training images, "Image A### (lat,lon).png", at the plot's angle as
        /// traced, and then their augmentations chosen in the trainer: jittered and rotated
        /// images.
        /// </summary>
        private async Task CreateTrainingImages(List<string> pointsW, List<string> pointsS, List<string> pointsL)
        {
            string folder = ClassModels.GetMicroModelTrainingImagesFolder();
            if (string.IsNullOrWhiteSpace(folder)) throw new Exception("The micro-model training images folder is undefined.");

            int angle = (int)(((rotateTransform.Angle % 360) + 360) % 360);
            SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
            SetScanR(centerX, centerY);

            List<string> files = new();
            foreach ((List<string> points, string imageType) in new[] { (pointsW, "W"), (pointsS, "S"), (pointsL, "L") })
            {
                if (points.Count == 0) continue;

                string classFolder = $"{folder}\\{imageType}";
                ClassGlobal.CreateDirectory(classFolder);

                for (int i = 0; i < points.Count && !ShouldTerminate; i++)
                {
                    if (!ClassGlobal.GetLatLon(points[i], out double lat, out double lon)) continue;

                    SetActivityNotification($"Creating the {imageType} training image {i + 1} of {points.Count} . . .", ActivityType.ShortDuration);
                    string name = $"Image A{angle:D3} ({lat:F6},{lon:F6}).png";
                    await CopyImage(angle, lat, lon, classFolder, name);
                    files.Add($"{classFolder}\\{name}");
                }
            }

            if (ShouldTerminate) return;

            if (WndTrainer.xbJitter.IsChecked == true)
            {
                // The jitter runs only while augmenting, as it does from the trainer's Augment. The
                // trainer's Select commands stopped its adding of images, which set its ShouldTerminate.
                ClassData.IsAugmenting = true;
                WndTrainer.ShouldTerminate = false;
                await WndTrainer.CreateJitteredImages(pointsW.Count > 0, pointsS.Count > 0, pointsL.Count > 0);
                ClassData.IsAugmenting = false;
            }

            // The angles are those of the trainer's augmentation: its list, or every step of the
            // step size (1 to 179) round the circle.
            List<double> angles = new();
            if (WndTrainer.xbRotateAngles.IsChecked == true) { angles = WndTrainer.GetRotationAngles(); }
            else if (WndTrainer.xbRotate360.IsChecked == true && int.TryParse(WndTrainer.tbRotationStepSize.Text.Trim(), out int step) && 0 < step && step < 180)
            {
                for (int a = step; a < 360; a += step) { angles.Add(a); }
            }

            foreach (string file in files)
            {
                if (ShouldTerminate || angles.Count == 0) break;
                await CreateRotatedImages(file, angles);
            }
        }

        /// <summary>
        /// Deletes the traced W, S and L training-image locations.
        /// </summary>
        private async Task ClearTrainingImageLists()
        {
            await ClearSelectedTrainingImageList("WSL");
        }

        /// <summary>
        /// Deletes the traced training-image locations of the classes named, "WSL" or one of "W",
        /// "S" and "L".
        /// </summary>
        public async Task ClearSelectedTrainingImageList(string imageType)
        {
            if (imageType.Contains('W')) { TrainingImagePointsW.List.Clear(); }
            if (imageType.Contains('S')) { TrainingImagePointsS.List.Clear(); }
            if (imageType.Contains('L')) { TrainingImagePointsL.List.Clear(); }

            await RedrawAsync();
        }

        /// <summary>
        /// True when traced training-image locations wait to become images.
        /// </summary>
        public bool CanCreateTheTrainingImageSelection()
        {
            return CanClearTheTrainingImageSelectionList("WSL");
        }

        /// <summary>
        /// True when the classes named, "WSL" or one of "W", "S" and "L", have traced locations and
        /// no images are being made of them.
        /// </summary>
        public bool CanClearTheTrainingImageSelectionList(string imageType)
        {
            if (CreateTrainingImageMode == TRACESHORELINE.CreatingShorelineImages || IsCreatingTrainingImages) return false;

            return (imageType.Contains('W') && TrainingImagePointsW.Count > 0) ||
                   (imageType.Contains('S') && TrainingImagePointsS.Count > 0) ||
                   (imageType.Contains('L') && TrainingImagePointsL.Count > 0);
        }

        /// <summary>
        /// Shows the macro-model class in the tool bar, pink when its folder is missing.
        /// </summary>
        private void UpdateModelClass()
        {
            string folder = ClassModels.GetMacroModelClassFolder();
            if (Directory.Exists(folder))
            {
                tbModelClass.Text = Path.GetFileName(folder);
                tbModelClass.Background = null;
            }
            else
            {
                tbModelClass.Text = "Undefined 'Macro-Model' class.";
                tbModelClass.Background = Brushes.Pink;
            }
        }

        /// <summary>
        /// Writes the oriented example image under the model-class rectangle into the folder, named
        /// 'Shoreline Class (lat,lon).png', as the schedules' macro-model images view reads them.
        /// </summary>
        private async Task CreateMacroModelImage(string folder, double lat, double lon)
        {
            try
            {
                ClassGlobal.CreateDirectory(folder);
                CroppedBitmap? bitmap = RenderScannedImage(iModelClassR);
                if (bitmap is not null)
                {
                    _ = await SaveImage(bitmap, $@"{folder}\Shoreline Class ({lat:F6},{lon:F6}).png", false);
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.504", ex.Message);
                MB.OK(this, ex.Message, "Could not create the Model-Class image");
            }
        }

        #endregion

        #region Samples

        /// <summary>
        /// Opens a sample land area: an hdr-file's geo-referenced image, or a samples shape file.
        /// False, with the reason logged, when it cannot be read.
        /// </summary>
        private async Task<bool> LoadSampleLandArea(string file)
        {
            try
            {
                if (Path.GetExtension(file).Equals(".hdr", StringComparison.InvariantCultureIgnoreCase))
                {
                    ClassGeoReferencedImage image = new();
                    if (!image.Load(file)) return false;
                    ClassSamples.SampleGeoReferencedImage = image;
                }
                else
                {
                    ClassSamples.Load(file);
                    DefaultSettings.SampleShapeFile = file;
                }

                tbTestSampleImageFile.Text = file;
                await RedrawAllAsync();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.503", $"LoadSampleLandArea: {ex.Message} '{file}'");
                return false;
            }
        }

        /// <summary>
        /// Draws the samples shape on the tile canvas, so scans see it as they see tiles: filled
        /// with the water colour when drawing the water polygon and once closed, outlined in the
        /// land colour when drawing the land polyline. Its vertices are dotted on the overlay.
        /// </summary>
        private void DrawSampleLandShape()
        {
            canvasTiles.Children.Remove(sampleLandShape);
            if (ClassSamples.Coordinates.Count == 0 || ShouldTerminate || IsCancelled()) return;

            PointCollection points = new();
            foreach (ClassCoordinate vertex in ClassSamples.Coordinates)
            {
                if (DrawingData.GetXY(vertex.lat, vertex.lon, MP.Scale, out double x, out double y)) { points.Add(new Point(x, y)); }
            }
            if (points.Count == 0) return;

            bool isClosed = ClassSamples.IsClosedPath();
            if (isClosed) { points.Add(points[0]); }

            sampleLandShape.Points = points;
            sampleLandShape.Fill = isClosed && DefaultSettings.SamplesDrawPoints ? new SolidColorBrush(ClassSamples.WaterColor) : null;
            sampleLandShape.Stroke = DefaultSettings.SamplesDrawLines ? new SolidColorBrush(ClassSamples.LandColor) : null;
            sampleLandShape.StrokeThickness = DefaultSettings.SampleLineWidth;
            canvasTiles.Children.Add(sampleLandShape);

            double size = DefaultSettings.SamplePointSize;
            Brush pointBrush = new SolidColorBrush(DefaultSettings.SamplePointColor);
            foreach (Point point in points)
            {
                Ellipse dot = new() { Fill = pointBrush, Width = size, Height = size };
                Canvas.SetLeft(dot, point.X - size / 2);
                Canvas.SetTop(dot, point.Y - size / 2);
                canvasOverlay.Children.Add(dot);
            }
        }

        /// <summary>
        /// Offers to save the changed samples shape before it is closed or replaced.
        /// </summary>
        private void ShouldSaveTestSampleImage()
        {
            if (!ClassSamples.IsOpen || !ClassSamples.IsModified || ClassSamples.Coordinates.Count == 0) return;

            if (MB.Yes(this, "The 'Samples\\Shapes' shape has changed.\r\n\r\nDo you want to save the changes?", "Verify: Save the 'Samples\\Shapes' changes"))
            {
                Samples_Save(null, null);
            }
        }

        #endregion
    }
}
