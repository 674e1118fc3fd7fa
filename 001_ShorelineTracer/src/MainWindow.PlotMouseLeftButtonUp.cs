/*
 * Handles the left-button release on the map plot of the WPF main window. It converts the click to
 * a canvas point, then to fractional tile coordinates and latitude/longitude. Pending interaction
 * modes are checked in a fixed order: zoom rectangle, re-centering, training-image capture, start
 * and stop points, direction picking, manual tracing, return lines, shapes, return paths, tile
 * download or delete, and image orientation. The first mode that matches consumes the click, and
 * in most cases the handler then returns. The modes are flags and enums on the window and on
 * static classes such as ClassShorelineTracerData and ClassSchedules, so one click often arms the
 * next step, for example a start point and then its direction. Waiters on WaitDirection,
 * WaitSelectModelClassImageLocation and WaitShouldOrientImage are released here through their Set
 * calls.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private async void Plot_MouseLeftButtonUp(object c, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point p = new Point();
            // The whole body sits inside one try block because this is an async void handler,
            // whose exceptions would otherwise go straight to the dispatcher. Any failure not
            // caught by an inner block, including ones raised after an await, is logged under
            // @E01.407.
            try
            {
                // Cursor text left by a previous mode is removed first; branches that need a new
                // prompt create it again with a point and a message.
                ShowMouseCursorText(); // Clear

                // While a re-center is pending, the raw canvasVertical position is used and the
                // rotation is undone explicitly in that branch; in every other case the point
                // comes from GetRotatedPosition.
                if (bCenter)
                {
                    p = e.GetPosition(canvasVertical);
                }
                else
                {
                    p = GetRotatedPosition(e, canvasVertical);
                }

                // A pending zoom rectangle outranks every other mode. The classifier is awaited to
                // stop before ZoomIn runs on the rectangle from the stored corner zoomP1 to this
                // point, and the rectangle is then hidden.
                if (ZR) // Zoom rectangle
                {
                    await ClassifierStop();
                    await ZoomIn(zoomP1, p);
                    HideZR(false);
                    return;
                }

                // tpx and tpy receive fractional tile coordinates: the integer part is the tile
                // index and the fraction is the position inside the 256-pixel tile, which the
                // pixel arithmetic below relies on.
                double tpx, tpy;

                if (bCenter)
                {
                    // The flag is cleared before any work, so a re-center request is used once
                    // even when the conversion below fails or the click lies outside every tile.
                    bCenter = false;
                    try
                    {
                        // Rotating p by the negative display angle about (centerX, centerY) undoes
                        // the plot rotation, so the tile lookup sees the unrotated map position.
                        Transform t = new RotateTransform(-rotateTransform.Angle, centerX, centerY);
                        Point rp = t.Transform(p);
                        if (!GetTileXYfromWorldPoint(rp, out tpx, out tpy)) return;
                        // TileToWorldPos turns the fractional tile position at zoom MP.Scale into
                        // latitude and longitude; the branches below use the same conversion.
                        ClassCoordinate rc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                        await CenterRedrawAsync(rc.lat, rc.lon);
                        return;     // <==========
                    }
                    catch (Exception E)
                    {
                        Log.Write(true, "@E01.394", "Plot_MouseLeftButtonDown.ManuallySelectShoreline " + E.Message);
                    }
                    // Set plot cetner
                    SetPlotCenterXY(p.X, p.Y);
                    // Reached only when the block above throws. After the error is logged, the
                    // plot center is set from the raw canvas point and everything is redrawn.
                    await RedrawAllAsync();
                    return; // <==========
                }

                // Every mode below needs a tile position, so a click that does not map to a tile
                // is ignored by all of them.
                if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;

                // For the W1, S1 and L1 trace types the location is read on canvasTiles instead of
                // canvasVertical and passed to RecordTrainingImageLocation.
                if (ImageTraceType == ImageTraceType.W1 || ImageTraceType == ImageTraceType.S1 || ImageTraceType == ImageTraceType.L1)
                {
                    Point tp = GetRotatedPosition(e, canvasTiles);
                    RecordTrainingImageLocation(tp);
                    return;
                }

                // This Shift-click branch consumes the click and returns, so the same click does
                // not reach the mode checks below.
                if (IsScheduledShorelineTracingSequenceStarted && Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;
                    ClassCoordinate src = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                    double slon = src.lon, slat = src.lat;
                    // The tile fraction times 256 gives the pixel inside the tile: tpx = 12.75
                    // gives 0.75 × 256 = 192. The % 256 keeps the value in byte range before the
                    // cast, and the pair is shown in tilexy.
                    double pixelX = 256 * (tpx - (int)tpx), pixelY = 256 * (tpy - (int)tpy);
                    byte tilePixelX = (byte)((int)pixelX % 256), tilePixelY = (byte)((int)pixelY % 256);
                    tilexy.Text = $"({tilePixelX},{tilePixelY})";

                    // The schedules window must accept the point. When it does and no stop point
                    // is being added, GetShorelineStartingAngle is raised, which routes the next
                    // direction click to the scheduled start-angle path in the StartPoint
                    // direction case.
                    if (await WndSchedules.SetStartPoint(slat, slon) && !ClassSchedules.AddStopPoint)
                    {
                        ClassSchedules.GetShorelineStartingAngle = true;
                        ShowMouseCursorText(p, $"Click the start direction"); // Create cursor
                        GetShorelineTracingDirection(DIRECTION_ANGLE.StartPoint);
                        ShouldTerminate = false;
                    }
                    return;
                }

                // The mode is reset to None before the await, so another click during image
                // creation does not start creation again. Exceptions from the creation are dropped
                // without logging.
                if (ImageTraceType == ImageTraceType.MacroTrace)
                {
                    ShowMouseCursorText(); // Clear
                    wndImageMagnifier.Hide();
                    ImageTraceType = ImageTraceType.None;
                    try
                    {
                        await CreateMacroModelTrainingImages();
                        return;
                    }
                    catch { return; }
                }

                // Same handling as the macro case, but the activity notification is also cleared
                // and the selected training images are created instead.
                if (ImageTraceType == ImageTraceType.MicroTrace)
                {
                    ShowMouseCursorText(); // Clear
                    wndImageMagnifier.Hide();
                    SetActivityNotification("", ActivityType.ShortDuration);
                    ImageTraceType = ImageTraceType.None;
                    try
                    {
                        await CreateSelectedTrainingImages();
                        return;
                    }
                    catch { return; }
                }

                // Start-point selection. Unless the schedules asked for a start point, an existing
                // StartPoint makes this click cancel the mode instead of replacing the point.
                if (SetStartPoint)
                {
                    if (!ClassSchedules.GetShorelineStartPoint)
                    {
                        if (ClassShorelineTracerData.StartPoint != null)
                        {
                            SetActivityNotification("", ActivityType.ShortDuration);
                            SetStartPoint = false;
                            ShowMouseCursorText(); // Clear
                            return;
                        }
                    }

                    if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;
                    ClassCoordinate rrc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                    double lon = rrc.lon, lat = rrc.lat;
                    // Same pixel readout as the scheduled branch: tpy = 5.5 gives 0.5 × 256 = 128.
                    double pixelX = 256 * (tpx - (int)tpx), pixelY = 256 * (tpy - (int)tpy);
                    byte tilePixelX = (byte)((int)pixelX % 256), tilePixelY = (byte)((int)pixelY % 256);
                    tilexy.Text = $"({tilePixelX},{tilePixelY})";

                    SetActivityNotification("", ActivityType.ShortDuration);

                    // While the calibration window is visible and asking for a start point, the
                    // click goes to calibration and enables its scan button. The tracer start
                    // point is left unchanged in that case.
                    if (WndCalibrationSettings.IsVisible && ClassCalibration.GetStartPoint)
                    {
                        WndCalibrationSettings.bnScan.IsEnabled = true;
                        ClassCalibration.SetStartPoint(lat, lon);
                        await CenterRedrawAsync(lat, lon);
                        SetStartPoint = false;
                        await RedrawAllAsync();
                        return;
                    }

                    SetStartPoint = false;
                    // The start point is stored and ResumeTracingAngle is set to NaN, meaning no
                    // resume direction yet. The view is then centered on the point and
                    // GetShorelineTracingDirection is given DIRECTION_ANGLE.StartPoint, the case
                    // handled in the direction block below.
                    ClassShorelineTracerData.SetStartPoint(lat, lon);
                    ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                    await CenterRedrawAsync(lat, lon);
                    ShowMouseCursorText(p, $"Click the start direction"); // Create cursor

                    GetShorelineTracingDirection(DIRECTION_ANGLE.StartPoint);
                    ShouldTerminate = false;
                    await RedrawAsync();
                    return;
                }

                // Stop-point selection works like the start point. An existing StopPoint makes the
                // click cancel the mode; otherwise the point is stored and the view is centered
                // and redrawn, with no direction prompt.
                if (SetStopPoint)
                {
                    if (ClassShorelineTracerData.StopPoint != null)
                    {
                        SetActivityNotification("", ActivityType.ShortDuration);
                        ShowMouseCursorText(); // Clear
                        SetStopPoint = false;
                        return;
                    }

                    if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;
                    ClassCoordinate rrc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                    double lon = rrc.lon, lat = rrc.lat;
                    double pixelX = 256 * (tpx - (int)tpx), pixelY = 256 * (tpy - (int)tpy);
                    byte tilePixelX = (byte)((int)pixelX % 256), tilePixelY = (byte)((int)pixelY % 256);
                    tilexy.Text = $"({tilePixelX},{tilePixelY})";

                    SetActivityNotification("", ActivityType.ShortDuration);

                    SetStopPoint = false;
                    ClassShorelineTracerData.SetStopPoint(lat, lon);
                    await CenterRedrawAsync(lat, lon);
                    ShouldTerminate = false;
                    await RedrawAsync();
                    return;
                }

                // Direction picking: this click is the second point (lat3, lon3) of a bearing, and
                // its first point depends on DirectionType. The StartPoint, ResumePoint and Test
                // cases clear DirectionType and call WaitDirection.Set before computing the
                // bearing, so the wait ends even when that computation fails.
                if (DirectionType != DIRECTION_ANGLE.None)
                {
                    ShowMouseCursorText(); // Clear

                    if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;
                    ClassCoordinate p3 = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);

                    double lon3 = p3.lon, lat3 = p3.lat;
                    double lon1, lat1, deg;

                    if (DirectionType == DIRECTION_ANGLE.StartPoint)
                    {
                        DirectionType = DIRECTION_ANGLE.None;
                        WaitDirection.Set(); // Wait for StartPoint to be set in Trace().

                        // Scheduled start angle: when the schedules are waiting for a starting
                        // angle and a shoreline is selected, the bearing from the stored start
                        // point becomes the start angle. The tracer data is then saved and the
                        // schedules window's go-to-start button is enabled.
                        if (ClassSchedules.GetShorelineStartingAngle && ClassSchedules.GetSelectedShoreline() != null)
                        {
                            ClassShorelineStartPoint sp = ClassShorelineTracerData.StartPoint;
                            if (sp != null)
                            {
                                try
                                {
                                    lat1 = sp.Lat;
                                    lon1 = sp.Lon;

                                    deg = ClassMercatorProjection.GetBearing(lat1, lon1, lat3, lon3); // start point at 1, second point at 3
                                    canvasOverlay.Children.Remove(startPointDirectionLine);
                                    WndSchedules.bnShorelineDataGotoStart.IsEnabled = true;
                                    ClassSchedules.GetShorelineStartingAngle = false;
                                    ClassShorelineTracerData.SetStartAngle(deg);
                                    ClassShorelineTracerData.IsModified = true;
                                    // A failed save is logged but does not stop the step; the
                                    // angle already set stays in memory and the plot is still
                                    // redrawn.
                                    try
                                    {
                                        ClassShorelineTracerData.Save("");
                                    }
                                    catch (Exception E)
                                    {
                                        Log.Write(true, "@E01.395", E.Message);
                                    }
                                    DirectionType = DIRECTION_ANGLE.None;
                                    await RedrawAllAsync();
                                    ClearResumeMessages();
                                    return;
                                }
                                catch (Exception E)
                                {
                                    Log.Write(true, "@E01.396", "MainWindow.Plot_MouseLeftButtonUp SelectShorelineTracerDirection: Get start-point direction failed.\r\n" + E.Message);
                                    return;
                                }
                            }
                            else
                            {
                                // Get tile value at (x,y).
                                try
                                {
                                    // With no start point, only ResumeTracingAngle is set. Its
                                    // origin is this click's position read from canvasVertical
                                    // without GetRotatedPosition.
                                    if (!GetTileXYfromWorldPoint(e.GetPosition(canvasVertical), out tpx, out tpy)) return;
                                    ClassCoordinate p1 = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                                    lon1 = p1.lon;
                                    lat1 = p1.lat;

                                    deg = ClassMercatorProjection.GetBearing(lat1, lon1, lat3, lon3); // start point at 1, second point at 3

                                    canvasOverlay.Children.Remove(startPointDirectionLine);

                                    ClassShorelineTracerData.ResumeTracingAngle = deg;
                                    ClassShorelineTracerData.IsModified = true;
                                    ClearResumeMessages();
                                }
                                catch (Exception E)
                                {
                                    Log.Write(true, "@E01.397", "MainWindow.Plot_MouseLeftButtonUp SelectShorelineTracerDirection: Get resume point direction failed.\r\n" + E.Message);
                                }
                            }
                        }

                        // Reached when the scheduled case did not return. The bearing from the
                        // stored start point to the click becomes both the resume angle and the
                        // start angle. When there is no start point, the click only ends direction
                        // picking.
                        if (ClassShorelineTracerData.StartPoint != null)
                        {
                            try
                            {
                                lat1 = ClassShorelineTracerData.StartPoint.Lat;
                                lon1 = ClassShorelineTracerData.StartPoint.Lon;

                                deg = ClassMercatorProjection.GetBearing(lat1, lon1, lat3, lon3); // start point at 1, second point at 3
                                canvasOverlay.Children.Remove(startPointDirectionLine);
                                ClassShorelineTracerData.ResumeTracingAngle = deg;
                                ClassShorelineTracerData.SetStartAngle(deg);
                                ClassShorelineTracerData.IsModified = true;
                                ClearResumeMessages();
                                return;
                            }
                            catch (Exception E)
                            {
                                Log.Write(true, "@E01.398", "MainWindow.Plot_MouseLeftButtonUp SelectShorelineTracerDirection: Get start-point direction failed.\r\n" + E.Message);
                                return;
                            }
                        }
                        return;
                    }

                    // Resume direction: the origin is the last stored shoreline point, kept as a
                    // "lat,lon" string. The bearing to the click becomes ResumeTracingAngle and,
                    // if the schedules asked for a tracing angle, it is also passed to the
                    // schedules window.
                    if (DirectionType == DIRECTION_ANGLE.ResumePoint)
                    {
                        DirectionType = DIRECTION_ANGLE.None;
                        WaitDirection.Set();  // Wait for ResumePoint to be set in Trace().

                        // Get the last point of the saved shoreline in the class
                        if (ClassShorelineTrace.Shoreline.Points.Count > 0)
                        {
                            var lastPoint = ClassShorelineTrace.Shoreline.Points[ClassShorelineTrace.Shoreline.Points.Count - 1];
                            var arr = lastPoint.Split(",");
                            // The string must split into exactly two parts that GetLatLon accepts;
                            // otherwise nothing is stored and nothing is logged, and only an empty
                            // point list is reported.
                            if (arr.Length == 2 && ClassGlobal.GetLatLon(arr[0], arr[1], out lat1, out lon1))
                            {
                                try
                                {
                                    deg = ClassMercatorProjection.GetBearing(lat1, lon1, lat3, lon3); // start point at 1, second point at 3

                                    canvasOverlay.Children.Remove(startPointDirectionLine);

                                    if (ClassSchedules.GetShorelineTracingAngle)
                                    {
                                        ClassSchedules.GetShorelineTracingAngle = false;
                                        WndSchedules.SetTracingDirection(deg);
                                    }
                                    ClassShorelineTracerData.ResumeTracingAngle = deg;
                                    ClassShorelineTracerData.IsModified = true;
                                    await RedrawAllAsync();
                                    ClearResumeMessages();
                                    return;
                                }
                                catch (Exception E)
                                {
                                    Log.Write(true, "@E01.399", $"MainWindow.Plot_MouseLeftButtonUp SelectShorelineTracerDirection: Invalid (lat,lon) in item '{lastPoint}'\r\n" + E.Message);
                                    return;
                                }
                            }
                        }
                        else Log.Write(true, "@E01.400", "MainWindow.Plot_MouseLeftButtonUp SelectShorelineTracerDirection: Could not find the resume point.");
                        return;
                    }

                    // Manual scan
                    if (DirectionType == DIRECTION_ANGLE.TestPoint)
                    {
                        // First click of a test scan: the point is kept in testPointLat and
                        // testPointLon, GetTestStartPoint is cleared, and the direction prompt
                        // uses DIRECTION_ANGLE.Test, which the next case handles. DirectionType is
                        // not cleared and WaitDirection is not set on this click.
                        if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;

                        ClassCoordinate rrc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                        testPointLon = rrc.lon;
                        testPointLat = rrc.lat;
                        double pixelX = 256 * (tpx - (int)tpx), pixelY = 256 * (tpy - (int)tpy);
                        byte tilePixelX = (byte)((int)pixelX % 256), tilePixelY = (byte)((int)pixelY % 256);
                        tilexy.Text = $"({tilePixelX},{tilePixelY})";

                        GetTestStartPoint = false;

                        await RedrawAsync();
                        ShowMouseCursorText(p, $"Click the test scan direction"); // Create cursor
                        canvasOverlay.Children.Remove(startPointDirectionLine);
                        GetShorelineTracingDirection(DIRECTION_ANGLE.Test);
                        ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                        ShouldTerminate = false;
                        return;
                    }

                    if (DirectionType == DIRECTION_ANGLE.Test)
                    {
                        // Second test click: the bearing from the stored test point to this click
                        // becomes ResumeTracingAngle. A failed bearing is logged, and control then
                        // continues to ClearResumeMessages and the mode checks below.
                        DirectionType = DIRECTION_ANGLE.None;
                        WaitDirection.Set();
                        // This position comes from plot coordinates, not from the tile conversion.
                        // The bearing runs from the stored test point (testPointLat, testPointLon) to this click.
                        GetPlotLatLon(p.X, p.Y, out lat1, out lon1);

                        try
                        {
                            deg = ClassMercatorProjection.GetBearing(testPointLat, testPointLon, lat1, lon1);

                            canvasOverlay.Children.Remove(startPointDirectionLine);
                            ClassShorelineTracerData.ResumeTracingAngle = deg;
                            ClassShorelineTracerData.IsModified = true;
                            ClearResumeMessages();
                            return;
                        }
                        catch (Exception E)
                        {
                            Log.Write(true, "@E01.401", $"MainWindow.Plot_MouseLeftButtonUp SelectShorelineTracerDirection: Could not get the angle from\r\n" + $" ({lat3.ToString("F6")}.{lon3.ToString("F6")}) ({lat1.ToString("F6")}.{lon1.ToString("F6")})\r\n" + E.Message);
                        }
                    }

                    // Reached when the direction case did not return, including a DirectionType
                    // that matches no case. The click then goes on through the remaining mode
                    // checks.
                    ClearResumeMessages(); // Back door remove
                }

                if (Shoreline_Tracer_Library.ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.HIDDEN)
                {
                    // Process manual shoreline path
                    if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return;
                    ClassCoordinate rc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                    double lon = rc.lon, lat = rc.lat;
                    // Same pixel readout as elsewhere: ht comes from tpx and wd from tpy, shown as
                    // (lx,ly).
                    double ht = 256 * (tpx - (int)tpx), wd = 256 * (tpy - (int)tpy);
                    byte lx = (byte)((int)ht % 256), ly = (byte)((int)wd % 256);
                    tilexy.Text = $"({lx},{ly})";
                    ShowMouseCursorText(); // Clear
                    // Points are stored as "lat,lon" with six decimals. In hidden mode " Hide"
                    // is appended to the stored line.
                    string sLine = $"{lat.ToString("F6")},{lon.ToString("F6")}";
                    if (Shoreline_Tracer_Library.ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.HIDDEN) sLine += " Hide";
                    // ShorelineTraceAdd must accept the line before a dot is drawn; a rejected
                    // point leaves the overlay unchanged.
                    if (ClassShorelineTrace.ShorelineTraceAdd(sLine))
                    {
                        // Draw each clicked point
                        try
                        {
                            // GetXY converts the point at the current plot scale. If it fails, the
                            // point stays stored but no dot appears.
                            byte plotScale = GetPlotScale();
                            if (DrawingData.GetXY(lat, lon, plotScale, out double x1, out double y1))
                            {
                                Color red = ClassShorelineTracerData.PointColor;
                                double d = ClassShorelineTracerData.PointSize;
                                Ellipse circle = new Ellipse
                                {
                                    Fill = new SolidColorBrush(red),
                                    Width = d,
                                    Height = d
                                };
                                // Set the Ellipse's position.
                                Canvas.SetLeft(circle, x1 - d / 2d);
                                // The dot is centered on the point by offsetting half its size:
                                // size 6 at (100, 40) gives left 97 and top 37.
                                Canvas.SetTop(circle, y1 - d / 2d);
                                canvasOverlay.Children.Add(circle);
                            }
                            return;
                        }
                        catch (Exception E)
                        {
                            Log.Write(true, "@E01.402", E.Message);
                            return;
                        }
                    }
                    return;
                }

                // In overwrite (manual) and samples tracing the button release ends the mode and returns
                // to browsing.
                if (Shoreline_Tracer_Library.ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.OVERWRITE)
                {
                    // Leaving overwrite mode also tells the classifier window that manual tracing
                    // has stopped and awaits a refresh of its progress.
                    Shoreline_Tracer_Library.ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.NONE;
                    WndClassifier.IsManuallyTracing(false);
                    await WndClassifier.UpdateProgress(true);
                    ShowMouseCursorText(); // Clear
                    return;
                }

                if (Shoreline_Tracer_Library.ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.Samples)
                {
                    // The sample-tracing button is put back to its enable look, green with the
                    // text "Enable tracing", and its Tag is cleared.
                    Shoreline_Tracer_Library.ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.NONE;
                    ((System.Windows.Controls.Button)bnSampleTracingEnable).Background = Brushes.LightGreen;
                    ((System.Windows.Controls.ContentControl)bnSampleTracingEnable).Content = "Enable tracing";
                    ((System.Windows.FrameworkElement)bnSampleTracingEnable).Tag = null;
                    ShowMouseCursorText(); // Clear
                    return;
                }

                // While training image locations are being clicked, the release does nothing.
                if (CreateTrainingImageMode == TRACESHORELINE.ClickTrainingImageLocations)
                {
                    return;
                }

                if (CreateTrainingImageMode == TRACESHORELINE.TracingTrainingImageLocations)
                {
                    // If no W, S or L training point has been recorded yet, this click becomes the
                    // first one before creation starts. Creation errors are dropped without
                    // logging, and the mode itself is not reset here.
                    if (TrainingImagePointsW.List.Count == 0 && TrainingImagePointsS.List.Count == 0 && TrainingImagePointsL.List.Count == 0)
                    {
                        RecordTrainingImageLocation(p); // Record first training point location
                    }

                    try // Now you have the file locations in the TrainingPath list.  Create the training images.
                    {
                        await CreateSelectedTrainingImages();
                        return;
                    }
                    catch { return; }
                }

                // Return-line state machine. GetStopPoint picks a shoreline stop point and then
                // asks for return-line points. A start point moves to GetStopPoint. A return-line
                // point asks for the start point. A return-path point, or any point on the path,
                // allows either a start point or another path point. Any other state resets.
                if (ReturnLineState != ReturnLineState.None)
                {
                    ShowMouseCursorText(); // Clear

                    // The click must hit a shoreline stop point, which becomes SelectedStopPoint.
                    // Once it is added, the saved PriorReturnLinePoint moves into
                    // LastReturnLinePoint and is then emptied. A miss keeps the state, so the user
                    // can click again.
                    if (ReturnLineState == ReturnLineState.GetStopPoint)
                    {
                        if (IsShorelineStopPoint(p, out string stopPoint))
                        {
                            ClassReturnPaths.SelectedStopPoint = stopPoint;
                            if (await AddReturnLinePoint(stopPoint))
                            {
                                SetActivityNotification("Select the return line points on the return path.", ActivityType.ShortDuration);
                                ClassReturnPaths.LastReturnLinePoint = ClassReturnPaths.PriorReturnLinePoint;
                                ReturnLineState = ReturnLineState.GetReturnLinePoint;
                                ClassReturnPaths.PriorReturnLinePoint = "";
                            }
                        }
                        return;
                    }

                    if (ReturnLineState == ReturnLineState.GetStartPoint || ReturnLineState == ReturnLineState.GetReturnLinePoint || ReturnLineState == ReturnLineState.GetReturnLinePointOrStartPoint)
                    {
                        // The start point is tested first; adding it moves the state back to
                        // GetStopPoint for the next return line.
                        if (IsShorelineStartPoint(p, out string startPoint))
                        {
                            if (await AddReturnLinePoint(startPoint))
                            {
                                ReturnLineState = ReturnLineState.GetStopPoint;
                                await RedrawAsync();
                                return;
                            }
                        }

                        // IsPointOnReturnPath gives the path point string and a plot point rp. rp
                        // is tested first as an existing return-line point, then as a return-path
                        // point, and finally the raw path point is tried. An AddReturnLinePoint
                        // that fails falls through to the next test, and a click that fits none
                        // keeps the state.
                        if (IsPointOnReturnPath(p, out string pathPoint, out Point rp))
                        {
                            if (IsReturnLinePoint(rp, out string returnLinePoint))
                            {
                                if (await AddReturnLinePoint(returnLinePoint))
                                {
                                    SetActivityNotification("Select the start-point.", ActivityType.ShortDuration);
                                    ReturnLineState = ReturnLineState.GetStartPoint;
                                    await RedrawAsync();
                                    return;
                                }
                            }

                            if (IsReturnPathPoint(rp, out returnLinePoint))
                            {
                                if (await AddReturnLinePoint(returnLinePoint))
                                {
                                    SetActivityNotification("Select the start-point or a point on the return path.", ActivityType.ShortDuration);
                                    ReturnLineState = ReturnLineState.GetReturnLinePointOrStartPoint;
                                    // Keeping this point as PriorReturnLinePoint lets the
                                    // GetStopPoint step carry it into LastReturnLinePoint.
                                    ClassReturnPaths.PriorReturnLinePoint = returnLinePoint;
                                    await RedrawAsync();
                                    return;
                                }
                            }

                            if (await AddReturnLinePoint(pathPoint))
                            {
                                SetActivityNotification("Select the start-point or a point on the return path.", ActivityType.ShortDuration);
                                ReturnLineState = ReturnLineState.GetReturnLinePointOrStartPoint;
                                await RedrawAsync();
                                return;
                            }
                        }
                        return;
                    }

                    // Any other ReturnLineState clears the selected stop point and leaves
                    // return-line editing.
                    ClassReturnPaths.SelectedStopPoint = "";
                    ReturnLineState = ReturnLineState.None;
                    SetActivityNotification("", ActivityType.ShortDuration);
                    ShowMouseCursorText(); // Clear
                    return;
                }

                if (TraceShoreline == TRACESHORELINE.TraceShoreline)
                {
                    // A release in TraceShoreline mode unchecks xbTraceShorelineAtMinZ and ends
                    // the mode.
                    xbTraceShorelineAtMinZ.IsChecked = false;
                    TraceShoreline = TRACESHORELINE.None;
                    ShowMouseCursorText(); // Clear
                    return;
                }

                // The four shape modes are handled alike: the preview rectangle is hidden and
                // CreateImageShape gets the corners zoomP1 and this point. ImageShape is reset
                // only after that call returns, so it still holds the chosen shape during the
                // call.
                if (ImageShape == IMAGESHAPE.Rectangle)
                {
                    zoomRectangle.Visibility = Visibility.Hidden;
                    CreateImageShape(zoomP1, p); // Create a rectangle
                    ImageShape = IMAGESHAPE.None;
                    ShowMouseCursorText(); // Clear
                    SetStatus("");
                    return;
                }

                if (ImageShape == IMAGESHAPE.Triangle)
                {
                    zoomRectangle.Visibility = Visibility.Hidden;
                    CreateImageShape(zoomP1, p);
                    ImageShape = IMAGESHAPE.None;
                    ShowMouseCursorText(); // Clear
                    SetStatus("");
                    return;
                }

                if (ImageShape == IMAGESHAPE.Diamond)
                {
                    zoomRectangle.Visibility = Visibility.Hidden;
                    CreateImageShape(zoomP1, p);
                    ImageShape = IMAGESHAPE.None;
                    ShowMouseCursorText(); // Clear
                    SetStatus("");
                    return;
                }

                if (ImageShape == IMAGESHAPE.Ellipse)
                {
                    zoomRectangle.Visibility = Visibility.Hidden;
                    CreateImageShape(zoomP1, p);
                    ImageShape = IMAGESHAPE.None;
                    ShowMouseCursorText(); // Clear
                    SetStatus("");
                    return;
                }

                if (ClassReturnPaths.CreateReturnPath)
                {
                    try
                    {
                        // The return path is cleared on each click; AddReturnPath rebuilds it
                        // from all the points of the current return path item.
                        ClassReturnPaths.ReturnPath.Clear();
                        if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return; // Get tile value at (x,y).
                        ClassCoordinate rrc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);
                        try
                        {
                            // An error while adding the point is logged, and the redraw is
                            // skipped.
                            ClassReturnPaths.AddReturnPath(rrc.lat, rrc.lon);
                        }
                        catch (Exception E)
                        {
                            Log.Write(true, "@E01.403", E.Message);
                            return;
                        }
                        await RedrawAsync();
                        return;
                    }
                    catch (Exception E)
                    {
                        Log.Write(true, "@E01.404", "Plot_MouseLeftButtonDown.ManuallySelectShoreline " + E.Message);
                        return;
                    }
                }

                if (SelectModelClassImageLocation)
                {
                    if (!GetTileXYfromWorldPoint(p, out tpx, out tpy)) return; // Get tile value at (x,y).
                    ClassCoordinate rrc = ClassTiles.TileToWorldPos(tpx, tpy, MP.Scale);

                    // The location is stored as Point(lon, lat), with X holding longitude.
                    // WaitSelectModelClassImageLocation is then released and orientation of the
                    // model class image is enabled.
                    SelectModelClassImageLocation = false;
                    SelectedModelClassImageLocation = new Point(rrc.lon, rrc.lat);
                    WaitSelectModelClassImageLocation.Set();
                    OrientModelClassImage = true;
                    ShowMouseCursorText(); // Clear
                    return;
                }

                // Tile download on click: the tile index comes from GetPlotLatLon and
                // WorldToTilePos at MP.Scale. Without a cache folder, nothing is downloaded and
                // only the Tag check below runs.
                if (menuClickedDownloadTiles.IsChecked == true)
                {
                    // You can download tiles without a built cache
                    var tileCacheFolder = ClassData.GetTileCacheFolder();

                    if (Directory.Exists(tileCacheFolder))
                    {
                        GetPlotLatLon(p.X, p.Y, out double lat2, out double lon2);
                        ClassTilePosition fnp = ClassTiles.WorldToTilePos(lat2, lon2, MP.Scale, false);

                        // Valid indices run from 0 to 2^Scale − 1; Scale 10 gives 0 to 1023. The
                        // checked casts throw on values outside the int range, and the outer catch
                        // logs that.
                        int rng = (1 << MP.Scale) - 1, x = checked((int)fnp.X), y = checked((int)fnp.Y);
                        if (x < 0 || x > rng || y < 0 || y > rng)
                        {
                            Log.Write(true, "@E01.405", $"Invalid tile location ({x},{y}). Range is 0 to {rng}");
                            return;
                        }
                        // Cached tiles sit at folder\scale\x\y.png. A tile that already exists
                        // ends the download mode without downloading.
                        var file = $"{ClassData.GetTileCacheFolder()}\\{MP.Scale}\\{x}\\{y}.png";
                        if (File.Exists(file))
                        {
                            menuClickedDownloadTiles.IsChecked = false;
                            menuSelectTileRectangles.IsChecked = false;
                            ((System.Windows.FrameworkElement)bnDownloadTile).Tag = null;
                            ShowMouseCursorText(); // Clear
                            return;
                        }
                        // The web view is cleared and its terminate flag reset before
                        // ShouldDownloadTile runs. ShouldTerminate is reset and the plot redrawn
                        // only when that call returns true.
                        await ClearWebView();
                        WndWebView.ShouldTerminate = false;
                        if (await ShouldDownloadTile(tileCacheFolder, MP.Scale, x, y))
                        {
                            ShouldTerminate = false;
                            await RedrawAllAsync();
                        }

                        SetActivityNotification("", ActivityType.ShortDuration);
                    }
                    // A non-null Tag on bnDownloadTile ends the mode after this one click; with a
                    // null Tag the menu mode stays on for further clicks.
                    if (((System.Windows.FrameworkElement)bnDownloadTile).Tag != null)
                    {
                        menuSelectTileRectangles.IsChecked = false;
                        menuClickedDownloadTiles.IsChecked = false;
                        ((System.Windows.FrameworkElement)bnDownloadTile).Tag = null;
                        ShowMouseCursorText(); // Clear
                    }
                    return;
                }

                if (menuClickedDeleteTiles.IsChecked == true)
                {
                    var scale = MP.Scale;
                    // Tile delete reuses tpx and tpy from the conversion at the top of the
                    // handler, truncated to the tile index.
                    var file = $"{scale}\\{checked((int)tpx)}\\{checked((int)tpy)}";
                    var file2 = $"{ClassData.GetTileCacheFolder()}\\" + file + ".png";

                    // An existing tile is deleted and the plot redrawn, with the mode left on; a
                    // failed delete is shown in a message box and the redraw still runs. Clicking
                    // where no cached tile exists turns delete mode off and selects
                    // menuClickedNone.
                    if (File.Exists(file2))
                    {
                        try
                        {
                            File.Delete(file2);
                        }
                        catch (Exception E)
                        {
                            MB.OK(this, E.Message, "Could not delete the select tile");
                        }
                        await RedrawAllAsync();
                    }
                    else
                    {
                        menuSelectTileRectangles.IsChecked = false;
                        menuClickedDeleteTiles.IsChecked = false;
                        menuClickedNone.IsChecked = true;
                        ShowMouseCursorText(); // Clear
                    }

                    // As with download, a non-null Tag on bnDeleteTile limits the mode to a single
                    // click.
                    if (((System.Windows.FrameworkElement)bnDeleteTile).Tag != null)
                    {
                        menuSelectTileRectangles.IsChecked = false;
                        menuClickedDeleteTiles.IsChecked = false;
                        menuClickedNone.IsChecked = true;
                        ((System.Windows.FrameworkElement)bnDeleteTile).Tag = null;
                        ShowMouseCursorText(); // Clear
                    }
                    return;
                }

                if (trainingImageMode == TrainingImageMode.Orient)
                {
                    ShowMouseCursorText(); // Clear
                    OrientShorelineImage = false;
                    OrientModelClassImage = false;

                    // The mode becomes Oriented before the calibration check. While calibration is
                    // rotating an image, the click does nothing more and WaitShouldOrientImage is
                    // not released.
                    trainingImageMode = TrainingImageMode.Oriented;
                    if (ClassCalibration.IsRotatingImage) return;
                    Point p2 = GetRotatedPosition(e, canvasTiles);

                    // The angle is that of the vector from (centerX, centerY) to the click, in
                    // degrees from Math.Atan2. A click 100 right of the center and 100 below it
                    // gives 45, since canvas Y grows downward.
                    double x = (p2.X - centerX), y = (p2.Y - centerY);

                    // Both offsets must exceed 8 pixels, so a click near either axis through the
                    // center leaves the rotation and ModelEvaluationAngle unchanged.
                    if (Math.Abs(x) > 8 && Math.Abs(y) > 8)
                    {
                        double degrees_2;
                        degrees_2 = 180.0 * Math.Atan2(y, x) / Math.PI;
                        rotateTransform.CenterX = centerX;
                        rotateTransform.CenterY = centerY;
                        rotateTransform.Angle = degrees_2;
                        ModelEvaluationAngle = degrees_2;
                        await ClassGlobal.Delay("@D01.406", 0);
                    }

                    // ModelClassR is removed and WaitShouldOrientImage released whether or not the
                    // rotation changed; the magnifier is then hidden and the scan cleared.
                    canvasVertical.Children.Remove(ModelClassR);
                    WaitShouldOrientImage.Set(); // await semaphore
                    SetActivityNotification("", ActivityType.ShortDuration);
                    wndImageMagnifier.Hide();
                    ScanClear();

                    return;
                }
            }
            catch (Exception E) { Log.Write(true, "@E01.407", "Plot_MouseLeftButtonUp: " + E.Message); }
        }
    }
}
