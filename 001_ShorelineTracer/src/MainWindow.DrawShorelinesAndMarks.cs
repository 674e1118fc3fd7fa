/*
 * Renders the map's overlay layers onto the window's WPF canvases: shoreline traces,
 * shoreline-cache and package outlines, pending download tiles, the model evaluation track, world
 * and view center marks, and the zoom rectangle. Shoreline points are stored as "lat,lon" strings,
 * parsed into ClassShorelineCoordinate lists and handed to DrawShoreline together with sizes and
 * colors from ClassShorelineTracerData. State is shared through static classes: ClassData mode
 * flags (classifying, tracing, augmenting and others) switch layers off or trim them, and
 * DefaultSettings flags choose what is drawn. The long loops check ShouldTerminate and IsCancelled
 * so a redraw can be abandoned partway.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer;

public partial class MainWindow : Window
{
    /// <summary>
    /// Draws the current shoreline trace, or the model evaluation track when
    /// ClassData.EvaluateModels is set. Any exception, including a null IsChecked on a checkbox, is
    /// caught below and logged rather than rethrown.
    /// </summary>
    private void DrawShorelineTrace()
    {
        try
        {
            // The trace is drawn when a goto point is being drawn, when the return-paths window is
            // hidden, or when that window asks for schedule shorelines to be drawn. In any other
            // case nothing happens and nothing is logged.
            if (DrawGotoPoint || !WndDocuments.WndReturnPaths.IsVisible ||
                WndDocuments.WndReturnPaths.xbDrawScheduleShorelines.IsChecked!.Value)
            {
                var DrawAreas = xbDrawShoreAreas.IsChecked!.Value;
                var DrawLines = xbDrawShoreLines.IsChecked!.Value;
                var DrawPoints = xbDrawShorePoints.IsChecked!.Value;
                if (DrawLines || DrawAreas || DrawPoints)
                {
                    var PointColor = ClassShorelineTracerData.PointColor;
                    var LineColor = ClassShorelineTracerData.LineColor;
                    var AreaColor = ClassShorelineTracerData.AreaColor;
                    // Both fully transparent black (0,0,0,0) and Colors.Transparent, which is
                    // fully transparent white, count as "no area color" and fall back to LANDA, so
                    // filled areas never become invisible.
                    if (AreaColor == Color.FromArgb(0, 0, 0, 0) || // Transparent
                        AreaColor == Colors.Transparent)
                        AreaColor = ClassShorelineTracerData.LANDA;
                    var LineWidth = ClassShorelineTracerData.LineWidth;
                    var PointSize = ClassShorelineTracerData.PointSize;
                    double Lat;
                    double Lon;
                    var Coordinates = new List<ClassShorelineCoordinate>();
                    // In evaluation mode the track strings are parsed with ClassGlobal.GetLatLon,
                    // entries it cannot read are dropped, and every kept point is visible (Draw =
                    // true). The shoreline list is not used at all in this mode.
                    if (ClassData.EvaluateModels)
                    {
                        if (ClassModels.ModelEvaluationTrack.Count > 0)
                        {
                            foreach (var Item in ClassModels.ModelEvaluationTrack)
                                if (ClassGlobal.GetLatLon(Item, out Lat, out Lon))
                                    Coordinates.Add(new ClassShorelineCoordinate(Lat, Lon, true));

                            DrawShoreline(Coordinates, DrawPoints, PointSize, PointColor, DrawLines, LineWidth,
                                LineColor, DrawAreas, AreaColor);
                        }
                    }
                    else
                    {
                        if (ClassShorelineTrace.Shorelines.Count > 0)
                        {
                            // ShorelineStart picks the first shoreline to draw and PointStart the
                            // first point within it. Both start at 0, so normally every point of
                            // every shoreline is drawn.
                            var ShorelineStart = 0;
                            var PointStart = 0;
                            // If during processe of classifying shorelines, change what is displayed to optimize performance
                            if (ClassData.IsClassifying)
                            {
                                // While classifying, only the last shoreline is drawn, and only
                                // its last 50 points. For example, with 120 points PointStart
                                // becomes 70, so points 70 through 119 are drawn.
                                ShorelineStart = ClassShorelineTrace.Shorelines.Count - 1;
                                var Shoreline = ClassShorelineTrace.Shorelines[^1];
                                if (Shoreline.Points.Count > 50)
                                    PointStart = Shoreline.Points.Count - 50;
                            }

                            for (;
                                 ShorelineStart <
                                 ClassShorelineTrace.Shorelines.Count;
                                 ShorelineStart++)
                            {
                                var Shoreline = ClassShorelineTrace.Shorelines[ShorelineStart];
                                // An empty shoreline is seeded with one point taken from the
                                // shoreline file's name without extension, written with six
                                // decimals. The trace is then flagged as modified and saved
                                // straight away. If GetLatLon cannot read a position from the
                                // name, the shoreline stays empty.
                                if (Shoreline.Points.Count == 0)
                                    if (ClassGlobal.GetLatLon(System.IO.Path.GetFileNameWithoutExtension(
                                            ClassShorelineTrace.ShorelineFile), out Lat, out Lon))
                                    {
                                        Shoreline.Points.Add($"{Lat:F6},{Lon:F6}");
                                        ClassShorelineTrace.IsModified = true;
                                        SaveShorelines();
                                    }

                                // The coordinate list is reused for each shoreline, so it has to
                                // be cleared here or earlier shorelines' points would be drawn
                                // again as part of this one.
                                Coordinates.Clear();
                                try
                                {
                                    for (; PointStart < Shoreline.Points.Count; PointStart++)
                                    {
                                        // Returns from the whole method in the middle of a
                                        // shoreline. Shorelines that were only partly parsed are
                                        // then not drawn.
                                        if (ShouldTerminate || IsCancelled())
                                            return;
                                        var Draw = true;
                                        // Each point is upper-cased first. Lines containing SCALE
                                        // are skipped entirely, and a HIDE marker is removed but
                                        // makes the point invisible. For example, "12.5,-3.25
                                        // hide" becomes "12.5,-3.25" with Draw = false.
                                        var Item = Shoreline.Points[PointStart].ToUpper();
                                        if (!Item.Contains("SCALE", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (Item.Contains("HIDE", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                Item = Item.Replace("HIDE", "", StringComparison.InvariantCultureIgnoreCase)
                                                    .Trim();
                                                Draw = false;
                                            }

                                            var Array = Item.Split(',');
                                            // Only entries with exactly two comma-separated parts
                                            // that both parse as doubles become coordinates. Any
                                            // other entry is skipped without a message.
                                            if (Array.Length == 2)
                                            {
                                                var S1 = Array[0].Trim();
                                                var S2 = Array[1].Trim();
                                                if (double.TryParse(S1, out Lat) &&
                                                    double.TryParse(S2, out Lon))
                                                {
                                                    // A coordinate outside latitude -90..90 or longitude
                                                    // -180..179.999999 is logged together with the
                                                    // shoreline file path. It is still added to the list
                                                    // and drawn.
                                                    if (Lat < -90 ||
                                                        Lat > 90 ||
                                                        Lon < -180 || Lon > 179.999999)
                                                    {
                                                        var E1 = new Exception(
                                                            $"MainWindow.DrawShoreline: Invalid Lat={Lat:F6} Lon={Lon:F6}. Expected -90 <= lat <= 90 and -180 <= lon <= 179.999999 .");
                                                        Log.Write(true, "@E01.078",
                                                            E1.Message + "\r\n'" +
                                                            ClassShorelineTrace.ShorelineFile + "'");
                                                    }

                                                    Coordinates.Add(new ClassShorelineCoordinate(Lat, Lon, Draw));
                                                }
                                            }
                                        }
                                    }

                                    // Resetting PointStart means the shorelines after the first
                                    // one drawn always start from their first point. Only the
                                    // first shoreline in a classifying pass uses the trimmed
                                    // start.
                                    PointStart = 0;
                                }
                                catch
                                {
                                    throw;
                                }

                                // Each shoreline is drawn as its own call, so lines are not joined
                                // across shorelines.
                                DrawShoreline(Coordinates, DrawPoints, PointSize, PointColor, DrawLines, LineWidth,
                                    LineColor, DrawAreas, AreaColor);
                                // The resume-direction marker is drawn after each shoreline unless
                                // schedule shorelines are being drawn.
                                if (!DrawScheduleShorelines)
                                    DrawShorelineResumeDirection();
                            }
                        }
                    }
                }
                else
                {
                    // When none of Points, Lines or Areas is checked the user is told the trace
                    // cannot be drawn, except during augmentation.
                    if (!ClassData.IsAugmenting)
                        Log.Write(true, "@E01.079",
                            "Could not draw the shoreline trace: The Points, Lines, and Areas are unchecked.");
                }
            }
        }
        catch (Exception E1)
        {
            Log.Write(true, "@E01.080", $"MainWindow.DrawShorelineTrace: {E1.Message}");
        }
    }

    /// <summary>
    /// Draws the open shoreline cache unless classification is running. At least one of the three
    /// cache drawing options has to be on.
    /// </summary>
    private void DrawShorelineCache()
    {
        if (ClassShorelineCache.IsOpen)
            if (!ClassData.IsClassifying)
                if (DefaultSettings.ShorelineCacheDrawShorelineRectangles ||
                    DefaultSettings.ShorelineCacheDrawRectangle ||
                    DefaultSettings.ShorelineCacheDraw)
                {
                    // A width of 0 with the default red is passed for any rectangle kind whose
                    // option is off. ClassShorelineCache.Draw receives all four values either way,
                    // alongside the flag for drawing the shorelines themselves.
                    byte RectsLineWidth = 0;
                    byte RectLineWidth = 0;
                    var RectsLineColor = Colors.Red;
                    var RectLineColor = Colors.Red;
                    if (DefaultSettings.ShorelineCacheDrawShorelineRectangles)
                    {
                        RectsLineWidth = DefaultSettings.ShorelineCacheShorelineRectangleLineWidth;
                        RectsLineColor = DefaultSettings.ShorelineCacheShorelineRectangleColor;
                    }

                    if (DefaultSettings.ShorelineCacheDrawRectangle)
                    {
                        RectLineWidth = DefaultSettings.ShorelineCacheRectangleLineWidth;
                        RectLineColor = DefaultSettings.ShorelineCacheRectangleColor;
                    }

                    try
                    { ClassShorelineCache.Draw(canvasShorelines, DefaultSettings.ShorelineCacheDraw,
                        RectsLineWidth, RectsLineColor, RectLineWidth, RectLineColor); }
                    catch (Exception E1)
                    {
                        // On failure, cache shoreline drawing is switched off in the settings
                        // before the error is shown. The rectangle options are left as they are.
                        DefaultSettings.ShorelineCacheDraw = false;
                        MB.OK(this, E1.Message, "Could not draw the 'Shoreline-Cache' shorelines");
                    }
                }
    }

    /// <summary>
    /// Marks every tile waiting in the download list with a dot in the point color on the overlay
    /// canvas. Nothing is drawn while tracing, training, jittering, augmenting or classifying.
    /// </summary>
    private void DrawDownloadTileLocation()
    {
        if (ClassTiles.DownloadTileList.Count > 0)
        {
            if (ClassData.IsTracing ||
                ClassData.IsTraining ||
                ClassData.IsJittering ||
                ClassData.IsAugmenting ||
                ClassData.IsClassifying)
                return;
            var Scale = MP.Scale;
            var PointSize = ClassShorelineTracerData.PointSize;
            var PointColor = ClassShorelineTracerData.PointColor;
            foreach (var Item in ClassTiles.DownloadTileList)
                try
                {
                    double Lat;
                    double Lon;
                    double ID;
                    double IY;
                    // Each list entry is read as a position and projected to canvas pixels at the
                    // current map scale. Entries that cannot be read or projected are skipped.
                    if (ClassGlobal.GetLatLon(Item, out Lat, out Lon))
                        if (DrawingData.GetXY(Lat, Lon, Scale, out ID, out IY))
                        {
                            var Ellipse = new Ellipse
                            {
                                Fill = new SolidColorBrush(PointColor),
                                Height = PointSize,
                                Width = PointSize
                            };
                            // The dot is centered on the projected point by moving it back half
                            // its size. For example, a point size of 8 at x = 100 gives a left
                            // edge of 96.
                            Canvas.SetLeft(Ellipse, ID - PointSize / 2d);
                            Canvas.SetTop(Ellipse, IY - PointSize / 2d);
                            canvasOverlay.Children.Add(Ellipse);
                        }
                }
                catch
                {
                    /* Ignored */
                }
        }
    }

    /// <summary>
    /// Draws the model evaluation track as points and lines with no area fill. SandyBrown is passed
    /// only as the unused area color.
    /// </summary>
    private void DrawModelEvaluationTrack()
    {
        if (ClassModels.ModelEvaluationTrack.Count > 0)
        {
            var Coordinates = new List<ClassShorelineCoordinate>();
            foreach (var Item in ClassModels.ModelEvaluationTrack)
            {
                try
                {
                    double Lat;
                    double Lon;
                    // Entries that GetLatLon cannot parse are left out of the track.
                    if (ClassGlobal.GetLatLon(Item, out Lat, out Lon))
                        Coordinates.Add(new ClassShorelineCoordinate(Lat, Lon, true));
                }
                catch
                {
                    throw;
                }

                var LineWidth = ClassShorelineTracerData.LineWidth;
                var PointSize = ClassShorelineTracerData.PointSize;
                var LineColor = ClassShorelineTracerData.LineColor;
                var PointColor = ClassShorelineTracerData.PointColor;
                // This call sits inside the loop, so DrawShoreline runs once per track entry. Each
                // call receives the list accumulated so far.
                DrawShoreline(Coordinates, true, PointSize, PointColor, true, LineWidth, LineColor, false,
                    Colors.SandyBrown);
                if (!DrawScheduleShorelines)
                    DrawShorelineResumeDirection();
            }
        }
    }

    /// <summary>
    /// Draws the open package unless classification is running and provided package drawing is
    /// enabled. The first block outlines boundaries and the second draws the package's cached
    /// shoreline files for the visible tiles.
    /// </summary>
    private void DrawPackage()
    {
        if (ClassPackages.IsOpen)
            if (DefaultSettings.PackageDraw)
                if (!ClassData.IsClassifying)
                {
                    try
                    {
                        // W and H are used as the pixel width and height of one tile. They turn
                        // the tile positions returned by WorldToTilePos into canvas offsets from
                        // the view center.
                        double W = 256;
                        double H = 256;

                        var cx = DrawingData.GetViewCenterX();
                        double px;
                        var cy = DrawingData.GetViewCenterY();
                        double py;
                        ClassTilePosition TP;
                        byte LineWidth = 0;
                        byte RectLineWidth = 0;
                        var Scale = MP.Scale;
                        var LineColor = Colors.Red;
                        var RectColor = Colors.Magenta;
                        // Each shoreline boundary becomes a rectangle. Its top-left corner comes
                        // from North/West and its bottom-right corner from South/East, both
                        // converted at the current map scale.
                        if (DefaultSettings.PackageDrawShorelineRectangles)
                        {
                            var ShorelineBoundaries = ClassPackages.GetShorelineBoundaries();
                            if (ShorelineBoundaries.Count > 0)
                            {
                                LineWidth = DefaultSettings.PackageShorelineRectangleLineWidth;
                                LineColor = DefaultSettings.PackageShorelineRectangleColor;
                                foreach (var Query in ShorelineBoundaries)
                                {
                                    TP = ClassTiles.WorldToTilePos(Query.North, Query.West, Scale);
                                    var MinX = W * TP.X + cx;
                                    px = W * TP.Y;
                                    var MinY = px + cy;
                                    TP = ClassTiles.WorldToTilePos(Query.South, Query.East, Scale);
                                    var MaxX = W * TP.X + cx;
                                    py = H * TP.Y;
                                    var MaxY = py + cy;
                                    // Abs keeps the width and height positive even if the corner
                                    // order flips.
                                    var Height = Math.Abs(MinY - MaxY);
                                    var Width = Math.Abs(MaxX - MinX);
                                    // A rectangle is added only if it overlaps the canvas. For
                                    // example, MinX = -50 and MaxX = 30 still pass because 0 < 30
                                    // and -50 is less than the canvas width.
                                    if (0 < MaxX && MinX < canvasPackage.ActualWidth &&
                                        0 < MaxY && MinY < canvasPackage.ActualHeight)
                                    {
                                        var R1 = new Rectangle
                                        {
                                            Stroke = new SolidColorBrush(LineColor),
                                            StrokeThickness = LineWidth,
                                            Width = Width,
                                            Height = Height
                                        };
                                        canvasPackage.Children.Add(R1);
                                        Canvas.SetLeft(R1, MinX);
                                        Canvas.SetTop(R1, MinY);
                                    }
                                }
                            }
                        }

                        // The overall package boundary is outlined the same way, but with its own
                        // line width and color setting.
                        if (DefaultSettings.PackageDrawRectangle)
                            if (ClassPackages.Boundary != null)
                            {
                                var Query = ClassPackages.Boundary;
                                RectLineWidth = DefaultSettings.PackageRectangleLineWidth;
                                RectColor = DefaultSettings.PackageRectangleColor;
                                TP = ClassTiles.WorldToTilePos(Query.North, Query.West, Scale);
                                var MinX = W * TP.X + cx;
                                px = H * TP.Y;
                                var MinY = px + cy;
                                TP = ClassTiles.WorldToTilePos(Query.South, Query.East, Scale);
                                var MaxX = W * TP.X + cx;
                                py = H * TP.Y;
                                var MaxY = py + cy;
                                var Height = Math.Abs(MinY - MaxY);
                                var Width = Math.Abs(MaxX - MinX);
                                if (0 < MaxX && MinX < canvasPackage.ActualWidth &&
                                    0 < MaxY && MinY < canvasPackage.ActualHeight)
                                {
                                    var R1 = new Rectangle
                                    {
                                        Stroke = new SolidColorBrush(RectColor),
                                        StrokeThickness = RectLineWidth,
                                        Width = Width,
                                        Height = Height
                                    };
                                    canvasPackage.Children.Add(R1);
                                    Canvas.SetLeft(R1, MinX);
                                    Canvas.SetTop(R1, MinY);
                                }
                            }
                    }
                    catch (Exception E1)
                    {
                        // A failure while drawing rectangles turns package drawing off in the
                        // settings. Execution still continues to the shoreline files below.
                        DefaultSettings.PackageDraw = false;
                        MB.OK(this, E1.Message, "Could not draw the 'Package' shorelines");
                    }

                    try
                    {
                        // Holds the shoreline ids already drawn, so a shoreline listed under
                        // several visible tiles is drawn only once per call.
                        var ShorelineList = new List<long>();
                        var PackageShorelineFolder = ClassPackages.ShorelineCacheFolder;
                        // A missing or blank cache folder, or a folder that does not exist, stops
                        // package shoreline drawing with a message to the user.
                        if (string.IsNullOrWhiteSpace(PackageShorelineFolder))
                        {
                            MB.OK(this, "The 'Shoreline-Cache' folder is undefined.",
                                "Could not draw the package shorelines");
                            return;
                        }

                        if (!Directory.Exists(PackageShorelineFolder))
                        {
                            MB.OK(this, $"Could not find the 'Shoreline-Cache' folder:\r\n'" +
                                        PackageShorelineFolder + "'.", "Could not draw the package shorelines");
                            return;
                        }

                        // Walks every tile of the current view, using its zoom and tile indices to
                        // look up the shoreline ids stored in the package for that tile.
                        foreach (var TileItem in DrawingData.Tiles)
                        {
                            if (ShouldTerminate || IsCancelled())
                                return;
                            try
                            {
                                var Items = ClassPackages.GetTileItems(TileItem.TZ, TileItem.TX, TileItem.TY);

                                if (ShouldTerminate || IsCancelled())
                                    return;
                                foreach (var Item in Items)
                                    if (!ShorelineList.Contains(Item))
                                    {
                                        ShorelineList.Add(Item);
                                        // GET SHORELINE FILE FORMAT
                                        var ShorelineFile =
                                            PackageShorelineFolder + @"\" +
                                            ClassPackages.GetShorelineFile(Item) + ".shoreline";
                                        // The first missing file shows a message and ends the
                                        // whole method. Tiles not yet visited are not drawn.
                                        if (!File.Exists(ShorelineFile))
                                        {
                                            MB.OK(this,
                                                $"Could not find the 'Shoreline-Cache' shoreline file:\r\n'" +
                                                ShorelineFile + "'", "Could not draw the package shorelines");
                                            return;
                                        }

                                        try
                                        {
                                            ClassShorelineCache.Draw(ShorelineFile, canvasShorelines);
                                        }
                                        catch (Exception E1)
                                        {
                                            // A drawing error is logged with the tile's zoom and
                                            // indices, and package drawing stops for this call.
                                            Log.Write(true, "@E01.081",
                                                $"MainWindow.DrawTiles in Package: '{TileItem.TZ}Z,{TileItem.TX}X,{TileItem.TY}Y' {E1.Message}");
                                            return;
                                        }
                                    }
                            }
                            catch (Exception E1)
                            {
                                Log.Write(true, "@E01.082",
                                    $"MainWindow.DrawTiles in Package: '{TileItem.TZ}Z,{TileItem.TX}X,{TileItem.TY}Y' {E1.Message}");
                                return;
                            }
                        }
                    }
                    catch (Exception E1)
                    {
                        Log.Write(true, "@E01.083", "MainWindow.DrawTiles in Package: " + E1.Message);
                    }
                }
    }

    /// <summary>
    /// When the menu option is checked, marks the center of the whole map with an X and a ring on
    /// the overlay canvas.
    /// </summary>
    private void DrawWorldCenter()
    {
        if (menuWorldMarkCenter.IsChecked)
            try
            {
                if (ShouldTerminate || IsCancelled())
                    return;
                var cx = DrawingData.GetViewCenterX();
                var cy = DrawingData.GetViewCenterY();

                // The world center is the view-center offset plus half of MP.MaximumPixels, the
                // map's full pixel size at the current scale.
                cx += MP.MaximumPixels / 2;
                cy += MP.MaximumPixels / 2;

                // Draws two 12-pixel diagonals crossing at the center in the world rectangle
                // color, with red as the default.
                Line Line1 = new()
                {
                    X1 = cx - 6,
                    Y1 = cy - 6,
                    X2 = cx + 6,
                    Y2 = cy + 6,
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(settings.GetColor("WorldRectangleColor", Colors.Red))
                };
                canvasOverlay.Children.Add(Line1);
                Line1 = new Line
                {
                    X1 = cx + 6,
                    Y1 = cy - 6,
                    X2 = cx - 6,
                    Y2 = cy + 6,
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(settings.GetColor("WorldRectangleColor", Colors.Red))
                };
                canvasOverlay.Children.Add(Line1);
                Ellipse Ellipse1 = new()
                {
                    Width = 26,
                    Height = 26,
                    StrokeThickness = 2,
                    Stroke = new SolidColorBrush(settings.GetColor("WorldRectangleColor", Colors.Red))
                };
                // The ring is 26 pixels across. Half its size is subtracted so it is centered on
                // the same point as the X.
                Canvas.SetTop(Ellipse1, cy - Ellipse1.Width / 2);
                Canvas.SetLeft(Ellipse1, cx - Ellipse1.Height / 2);
                canvasOverlay.Children.Add(Ellipse1);
            }
            catch (Exception E1)
            {
                Log.Write(true, "@E01.084", E1.Message);
            }
    }

    /// <summary>
    /// Draws crosshairs on the vertical canvas in the view mark color, with white as the default.
    /// Axial lines pass through the canvas center and diagonal lines run corner to corner.
    /// </summary>
    private void DrawViewCenter()
    {
        if (ShouldTerminate || IsCancelled())
            return;
        Line Line1;
        // X and Y are the canvas's own left and top margins, used as the starting edges of the
        // lines.
        var X = canvasVertical.Margin.Left;
        var Y = canvasVertical.Margin.Top;
        var CenterX = canvasVertical.ActualWidth / 2;
        var CenterY = canvasVertical.ActualHeight / 2;
        Brush ColorStroke = new SolidColorBrush(settings.GetColor("ViewMarkColor", Colors.White));
        if (viewAxialCenterMark.IsChecked)
        {
            try
            {
                // Vertical line through the horizontal center, from the top margin down one canvas
                // height.
                Line1 = new Line
                {
                    Stroke = ColorStroke,
                    StrokeThickness = 1,
                    X1 = CenterX,
                    Y1 = Y,
                    X2 = CenterX,
                    Y2 = Y + canvasVertical.ActualHeight
                };
                canvasVertical.Children.Add(Line1);
                // Horizontal line through the vertical center, spanning one canvas width from the
                // left margin.
                Line1 = new Line
                {
                    Stroke = ColorStroke,
                    StrokeThickness = 1,
                    X1 = X + canvasVertical.ActualWidth,
                    Y1 = CenterY,
                    X2 = X,
                    Y2 = CenterY
                };
                canvasVertical.Children.Add(Line1);
            }
            catch (Exception E1)
            {
                Log.Write(true, "@E01.085", E1.Message);
            }
        }

        if (viewDiagonalCenterMark.IsChecked)
            try
            {
                // The first diagonal runs from the margin-offset top-left to the bottom-right. The
                // second runs from the top-right back to the bottom-left in plain canvas
                // coordinates.
                Line1 = new Line
                {
                    Stroke = ColorStroke,
                    StrokeThickness = 1,
                    X1 = X,
                    Y1 = Y,
                    X2 = X + canvasVertical.ActualWidth,
                    Y2 = Y + canvasVertical.ActualHeight
                };
                canvasVertical.Children.Add(Line1);
                Line1 = new Line
                {
                    Stroke = ColorStroke,
                    StrokeThickness = 1,
                    X1 = canvasVertical.ActualWidth,
                    Y1 = 0,
                    X2 = 0,
                    Y2 = canvasVertical.ActualHeight
                };
                canvasVertical.Children.Add(Line1);
            }
            catch (Exception E1)
            {
                Log.Write(true, "@E01.086", E1.Message);
            }
    }

    /// <summary>
    /// Puts the zoom rectangle back onto the vertical canvas when it is visible or when ZR is set.
    /// The Contains checks matter because WPF throws if an element that is already a child is added
    /// again.
    /// </summary>
    private void DrawMouseItems()
    {
        // Draw the ZoomRectangle
        if (zoomRectangle.Visibility == Visibility.Visible)
            if (!canvasVertical.Children.Contains(zoomRectangle))
                canvasVertical.Children.Add(zoomRectangle);
        if (ZR)
            if (!canvasVertical.Children.Contains(zoomRectangle))
                canvasVertical.Children.Add(zoomRectangle);
    }
}
