/*
 * Handles mouse moves over the plot in a WPF window. It first turns the pointer into four
 * readouts: the plot position, latitude/longitude, the tile index and the pixel inside that tile.
 * It then walks a fixed priority chain of interaction modes, and the first matching mode decides
 * what happens. Depending on that mode it shows a cursor hint, pins a marker to a shoreline point,
 * rotates the view about its center, captures the area under a scan rectangle into the magnifier
 * window, or records drag points spaced by a step distance into one of several lists. Mode flags,
 * the view center (centerX, centerY), the scan rectangle iScanR and the last recorded drag point
 * MousePoint are shared with the rest of the window, and because the handler awaits in several
 * branches, a newer mouse move can start before an older one has finished.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Runs on the UI thread for each move event. As an async void handler it hands control
        /// back to the dispatcher at its first await, so iScanR, MousePoint and the overlay
        /// children may be changed by a newer move before this call resumes. Any return taken
        /// inside a branch skips every mode that is checked after it.
        /// </summary>
        private async void Plot_MouseMove(object c, MouseEventArgs e)
        {
            // While ShouldTerminate is set, moves are ignored entirely, readouts included. The
            // test start-point branch below clears the flag again when its capture fails.
            if (ShouldTerminate)
            {
                return;
            }
            // Each move re-activates the window and resets the cursor to an arrow. The trace
            // branches below set it back to a cross on every move they handle, so the cross only
            // lasts while such a mode is active.
            Activate();
            Cursor = Cursors.Arrow;
            // Plot position used by every later step. It is either the mouse position on
            // canvasVertical or, with calibration locked, the view center.
            Point position;
            // With calibration mode active, the calibration settings window shown and the origin
            // locked, the reported position is pinned to the view center instead of following the
            // mouse. The tile and lat/lon readouts and every mode below then describe the center
            // point.
            if ((ClassMode.Current == MODE.Calibration & WndCalibrationSettings.IsVisible) && ClassCalibration.Is00Locked)
            {
                // Copying mousePoint only supplies a Point value. Point is a struct and both
                // coordinates are overwritten by the center, so its earlier contents have no
                // effect.
                position = mousePoint;
                position.X = centerX;
                position.Y = centerY;
                // The plot readout shows the center truncated to whole pixels, so it stays fixed
                // while the mouse moves.
                plotXY.Text = $"({((int)position.X)},{(int)position.Y})";
                Point notePoint = mousePointNote;
                // The note is placed 8 px right and 6 px below the center, so the
                // locked-calibration message sits beside the origin rather than on top of it.
                notePoint.X = centerX + 8.0;
                notePoint.Y = centerY + 6.0;
                ShowMouseCursorText(new Point?(notePoint), "Calibration: plot locked at (0,0)\r\nUse keyboard 'Ctrl+Arrows'", stylusOnly: false);
            }
            else
            {
                // Unlocked case: the mouse position relative to canvasVertical. It is truncated to
                // whole pixels only for the text.
                position = e.GetPosition(canvasVertical);
                plotXY.Text = $"({(int)position.X},{(int)position.Y})";
                // The argument-less form is the one used here and in later branches wherever no
                // hint of a mode should be shown.
                ShowMouseCursorText();
            }
            // When a temporary tile-select rectangle exists, it is taken off the overlay and
            // forgotten. Otherwise the persistent selected-tile rectangle is removed before
            // DrawSelectedTileRectangle runs further down. Removing an element that is not in a
            // WPF children collection does nothing, so neither removal needs a Contains check.
            if (mouseTileSelectRectangle != null)
            {
                canvasOverlay.Children.Remove(mouseTileSelectRectangle);
                mouseTileSelectRectangle = null;
            }
            else
            {
                canvasOverlay.Children.Remove(selectedTileRectangle);
            }
            // Converts the plot point to fractional world tile coordinates. Off the tile grid, the
            // selection is reset to the -1 sentinel, the three readouts show dashes, and the
            // handler stops before any mode runs.
            if (!(GetTileXYfromWorldPoint(position, out double worldTileX, out double worldTileY)))
            {
                ClassTiles.SelectedTileX = -1;
                ClassTiles.SelectedTileY = -1;
                tilexy.Text = "(-,-)";
                worldLL.Text = "(-,-)";
                tileXY.Text = "(-,-)";
                return;
            }
            // Round trip through latitude/longitude: the fractional tile position becomes a
            // coordinate at the current MP.Scale. WorldToTilePos, with the offset lock off, then
            // turns that coordinate back into the tile position used by the readouts.
            var dataCoordinate = ClassTiles.TileToWorldPos(worldTileX, worldTileY, MP.Scale);
            double lon = dataCoordinate.lon;
            double lat = dataCoordinate.lat;
            // Latitude comes first in the readout, each value with six decimals.
            worldLL.Text = $"({lat:F6},{lon:F6})";
            ClassTilePosition tilePosition = ClassTiles.WorldToTilePos(lat, lon, MP.Scale, IsTileOffsetLocked: false);
            // The integer part is the tile index, and the fraction scaled by 256 is the pixel
            // inside a 256-pixel tile. For a tile X of 1234.75 this gives tileX 1234 and pixelX
            // (int)(256 × 0.75) = 192.
            int tileX = (int)tilePosition.X;
            int tileY = (int)tilePosition.Y;
            int pixelX = (int)(256.0 * (tilePosition.X - tileX));
            int pixelY = (int)(256.0 * (tilePosition.Y - tileY));
            tileXY.Text = $"({tileX},{tileY})";
            // For a fraction in [0, 1) the scaled pixel lies in 0–255, which is the range the byte
            // readout holds.
            byte tilePixelX = (byte)(pixelX % 256);
            byte tilePixelY = (byte)(pixelY % 256);
            tilexy.Text = $"({tilePixelX},{tilePixelY})";
            // With tile rectangles enabled, the move that enters a different tile only records
            // that tile as selected and returns. The rectangle, the delete/download hints and all
            // mode handling run from the next move that stays inside that tile.
            if (menuSelectTileRectangles.IsChecked)
            {
                if (tileX != ClassTiles.SelectedTileX || tileY != ClassTiles.SelectedTileY)
                {
                    // These selected-tile values are compared on the following move, so the redraw
                    // happens once the pointer settles in the tile.
                    ClassTiles.SelectedTileX = tileX;
                    ClassTiles.SelectedTileY = tileY;
                    return;
                }
            }
            else
            {
                // With tile rectangles disabled, the selection is held at -1, the same sentinel
                // used when the pointer is off the grid.
                ClassTiles.SelectedTileX = -1;
                ClassTiles.SelectedTileY = -1;
            }
            // Reached only when rectangles are disabled, or when the pointer is still inside the
            // tile already selected.
            DrawSelectedTileRectangle();
            // Tile delete and download modes take precedence over every shoreline and trace mode
            // below. Both look for the cached file at the cache folder, then scale, tileX and
            // tileY.png, for example ...\15\1234\5678.png at scale 15. The hint wording depends on
            // whether that file exists.
            if (menuClickedDeleteTiles.IsChecked == true)
            {
                ShowMouseCursorText(new Point?(position), File.Exists($"{ClassData.GetTileCacheFolder()}\\{MP.Scale}\\{tileX}\\{tileY}.png") ? "Click to delete\r\nthe tile file.\r\nTo quit [Esc]." : "Cannot delete!\r\nFile not found.\r\nTo quit, [Esc].", stylusOnly: false);
            }
            else if (menuClickedDownloadTiles.IsChecked == true)
            {
                // Download is the inverse of delete: an existing cached file is what blocks the
                // action.
                ShowMouseCursorText(new Point?(position), File.Exists($"{ClassData.GetTileCacheFolder()}\\{MP.Scale}\\{tileX}\\{tileY}.png") ? "Cannot download!\r\nFile already exists.\r\nTo quit, [Esc]." : "Click to download\r\nthe tile file.\r\nTo quit [Esc].", stylusOnly: false);
            }
            else if (ShorelineEdit == SHORELINE_EDIT.Cut)
            {
                ShowMouseCursorText(new Point?(position), "Cut shoreline\r\nselect point.");
                Point? shorelinePoint = GetShorelinePoint(position);
                if (!shorelinePoint.HasValue)
                {
                    // Taking the marker off when no point is found keeps it from lingering at a
                    // point the pointer has left.
                    canvasOverlay.Children.Remove(SelectedShorelinePoint);
                }
                else
                {
                    // The second call replaces the select prompt shown a moment earlier, so only
                    // the right-click instruction is visible while a point is found.
                    ShowMouseCursorText(new Point?(position), "Click mouse right-button.");
                    // The Contains check stops the marker from being added twice. WPF throws when
                    // a child already held by this panel is added again.
                    if (!canvasOverlay.Children.Contains(SelectedShorelinePoint))
                    {
                        canvasOverlay.Children.Add(SelectedShorelinePoint);
                    }
                    // Centering subtracts half of the marker's rendered size from the shoreline
                    // point. A 10 px marker for a point at (200, 150) gets Top 145 and Left 195.
                    Canvas.SetTop(SelectedShorelinePoint, shorelinePoint.Value.Y - (SelectedShorelinePoint.ActualHeight / 2.0));
                    Canvas.SetLeft(SelectedShorelinePoint, shorelinePoint.Value.X - (SelectedShorelinePoint.ActualWidth / 2.0));
                }
            }
            else if (ShorelineEdit == SHORELINE_EDIT.Copy)
            {
                // Copy uses the same SelectedShorelinePoint marker as Cut and Delete, so at most
                // that one selection marker is on the overlay, whichever edit is active.
                ShowMouseCursorText(new Point?(position), "Copy shoreline\r\nselect point.");
                Point? shorelinePoint = GetShorelinePoint(position);
                if (!shorelinePoint.HasValue)
                {
                    canvasOverlay.Children.Remove(SelectedShorelinePoint);
                }
                else
                {
                    ShowMouseCursorText(new Point?(position), "Click mouse right-button.");
                    if (!canvasOverlay.Children.Contains(SelectedShorelinePoint))
                    {
                        canvasOverlay.Children.Add(SelectedShorelinePoint);
                    }
                    Canvas.SetTop(SelectedShorelinePoint, shorelinePoint.Value.Y - (SelectedShorelinePoint.ActualHeight / 2.0));
                    Canvas.SetLeft(SelectedShorelinePoint, shorelinePoint.Value.X - (SelectedShorelinePoint.ActualWidth / 2.0));
                }
            }
            else
            {
                // Retrace selection takes two steps, P1 for the section start and P2 for its end,
                // each with its own ellipse. Both branches return, so no later mode can add hints
                // or markers while a retrace point is being picked.
                if (retraceMode == RetraceMode.P1)
                {
                    SetStatus("Retrace: Select the shoreline section start-point . . .");
                    ShowMouseCursorText(new Point?(position), "Select retrace section\r\nstart-point.");
                    // When there is no shoreline point for the pointer, the start ellipse is
                    // removed and the handler stops, leaving the status bar asking for a start
                    // point.
                    Point? startPoint = GetShorelinePoint(position);
                    if (!startPoint.HasValue)
                    {
                        canvasOverlay.Children.Remove(RetraceEllipseStart);
                        return;
                    }
                    // Once a point is found, both the status bar and the cursor note switch to the
                    // right-click instruction.
                    SetStatus("Retrace: To select, click mouse right-button . . .");
                    ShowMouseCursorText(new Point?(position), "Click mouse right-button.");
                    if (!canvasOverlay.Children.Contains(RetraceEllipseStart))
                    {
                        canvasOverlay.Children.Add(RetraceEllipseStart);
                    }
                    Canvas.SetTop(RetraceEllipseStart, startPoint.Value.Y - (RetraceEllipseStart.ActualHeight / 2.0));
                    Canvas.SetLeft(RetraceEllipseStart, startPoint.Value.X - (RetraceEllipseStart.ActualWidth / 2.0));
                    return;
                }
                // Same steps as P1 but with RetraceEllipseEnd, so the start ellipse placed earlier
                // stays where it is.
                if (retraceMode == RetraceMode.P2)
                {
                    SetStatus("Retrace: Select the shoreline section end-point . . .");
                    ShowMouseCursorText(new Point?(position), "Select end-point.");
                    Point? endPoint = GetShorelinePoint(position);
                    if (!endPoint.HasValue)
                    {
                        // Only the end ellipse is removed here; the chosen start point keeps its
                        // marker.
                        canvasOverlay.Children.Remove(RetraceEllipseEnd);
                        return;
                    }
                    SetStatus("Retrace: To select, click mouse right-button . . .");
                    ShowMouseCursorText(new Point?(position), "Click mouse right-button.");
                    if (!canvasOverlay.Children.Contains(RetraceEllipseEnd))
                    {
                        canvasOverlay.Children.Add(RetraceEllipseEnd);
                    }
                    Canvas.SetTop(RetraceEllipseEnd, endPoint.Value.Y - (RetraceEllipseEnd.ActualHeight / 2.0));
                    Canvas.SetLeft(RetraceEllipseEnd, endPoint.Value.X - (RetraceEllipseEnd.ActualWidth / 2.0));
                    return;
                }
                // Delete is checked after the retrace steps, so an active retrace takes over from
                // a Delete edit. Cut and Copy are checked before retrace and take over from it.
                if (ShorelineEdit == SHORELINE_EDIT.Delete)
                {
                    ShowMouseCursorText(new Point?(position), "Delete shoreline\r\nselect point.");
                    Point? shorelinePoint = GetShorelinePoint(position);
                    if (!shorelinePoint.HasValue)
                    {
                        canvasOverlay.Children.Remove(SelectedShorelinePoint);
                    }
                    else
                    {
                        ShowMouseCursorText(new Point?(position), "Click mouse right-button.");
                        if (!canvasOverlay.Children.Contains(SelectedShorelinePoint))
                        {
                            canvasOverlay.Children.Add(SelectedShorelinePoint);
                        }
                        Canvas.SetTop(SelectedShorelinePoint, shorelinePoint.Value.Y - (SelectedShorelinePoint.ActualHeight / 2.0));
                        Canvas.SetLeft(SelectedShorelinePoint, shorelinePoint.Value.X - (SelectedShorelinePoint.ActualWidth / 2.0));
                    }
                }
                else if (ZR)
                {
                    // In ZR mode, a left-button drag hides the note and passes zoomP1 together
                    // with the current rotated canvasTiles position to ZoomDraw. With the button
                    // up, only the ZR note is shown.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        ShowMouseCursorText();
                        // The rotated position on canvasTiles is used here, not the canvasVertical
                        // position behind the readouts.
                        Point rotatedPosition = GetRotatedPosition(e, canvasTiles);
                        ZoomDraw(zoomP1, rotatedPosition);
                    }
                    else
                    {
                        ShowMouseCursorText(new Point?(position), "ZR");
                    }
                }
                else if (GetTestStartPoint)
                {
                    // Test start-point selection: the scan rectangle follows the pointer, and the
                    // area under it is captured on every move.
                    ShowMouseCursorText(new Point?(position), "Click the test scan point\r\non the shoreline edge.");
                    try
                    {
                        // SetScanR places the scan rectangle at the pointer. AwaitRenderUpdate and
                        // ShouldDelayScan run only when ShowScanR returns true, and the capture of
                        // the iScanR bounds follows them, so the area is read after that wait.
                        SetScanR(position.X, position.Y);
                        if (ShowScanR())
                        {
                            AwaitRenderUpdate();
                            await ShouldDelayScan();
                        }
                        // When the capture fails, the test is abandoned. No direction stays
                        // pending, the test flag and ShouldTerminate are cleared, and the note is
                        // removed, so the next move reaches the other modes.
                        if (!CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height))
                        {
                            DirectionType = DIRECTION_ANGLE.None;
                            GetTestStartPoint = false;
                            ShouldTerminate = false;
                            ShowMouseCursorText();
                        }
                    }
                    catch
                    {
                    }
                }
                else if (trainingImageMode == TrainingImageMode.Orient)
                {
                    // Orient mode has two variants. With OrientModelClassImage set, the
                    // model-class rectangle is shown and the magnifier displays its image.
                    // Otherwise the scan rectangle is centered on the view and its rendered area
                    // is shown instead.
                    ShowMouseCursorText(new Point?(position), "Orient the shoreline vertical\r\nDrag point around (0,0)\r\nWater | Land");
                    if (OrientModelClassImage)
                    {
                        try
                        {
                            // The scan overlay is cleared first, then ModelClassR is added to
                            // canvasVertical once and placed at the stored iModelClassR corner.
                            ScanClear();
                            if (!canvasVertical.Children.Contains(ModelClassR))
                            {
                                canvasVertical.Children.Add(ModelClassR);
                            }
                            Canvas.SetTop(ModelClassR, iModelClassR.Y);
                            Canvas.SetLeft(ModelClassR, iModelClassR.X);
                            // The short-duration activity notice repeats on each move while this
                            // mode is active.
                            SetActivityNotification("Orient shoreline vertically W|L", ActivityType.ShortDuration);
                            // Rotation follows a left-button drag only; moving with the button up
                            // leaves the current angle unchanged.
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                Point rotatedPosition2 = GetRotatedPosition(e, canvasTiles);
                                double deltaX = rotatedPosition2.X - centerX;
                                double deltaY = rotatedPosition2.Y - centerY;
                                // Angle from the view center to the pointer, in degrees, via
                                // Atan2(dy, dx). WPF's y axis points down, so a pointer 10 px
                                // right of and 10 px below the center gives Atan2(10, 10) = 45°,
                                // which RotateTransform applies clockwise about the center.
                                double angle = 180.0 * Math.Atan2(deltaY, deltaX) / Math.PI;
                                // The note follows the rotated pointer, so it stays under the
                                // cursor while the view turns.
                                ShowMouseCursorText(new Point?(rotatedPosition2), "Orient: Water left | Land right");
                                // The rotation center is set on each drag, so it tracks any change
                                // to centerX and centerY.
                                rotateTransform.CenterX = centerX;
                                rotateTransform.CenterY = centerY;
                                rotateTransform.Angle = angle;
                                // Awaited after the new angle is set and before the magnified
                                // image is requested.
                                await ClassGlobal.Delay("@D01.411", 0);
                                if (wndImageMagnifier.IsVisible)
                                {
                                    ShowModelClassMagnifiedImage(iModelClassR);
                                    // Polls up to nine times, awaiting a delay of 20 between
                                    // checks, and stops as soon as the magnifier reports its
                                    // content rendered.
                                    for (int i = 0; i < 9; i++)
                                    {
                                        if (wndImageMagnifier.IsContentRendered)
                                        {
                                            break;
                                        }
                                        await ClassGlobal.Delay("@D01.412", 20);
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Both this exception path and the normal path below end the handler,
                            // so the scan-rectangle variant runs only when OrientModelClassImage
                            // is off.
                            return;
                        }
                        return;
                    }
                    try
                    {
                        // ScanR is centered on the view only when it is first added. With centerX
                        // 400 and a width of 64, iScanR.X becomes 368, and this branch does not
                        // move the rectangle again on later moves.
                        if (!canvasScan.Children.Contains(ScanR))
                        {
                            iScanR.X = (int)(centerX - (iScanR.Width / 2));
                            iScanR.Y = (int)(centerY - (iScanR.Height / 2));
                            ScanAdd(ScanR);
                        }
                        // The notice is repeated on every move in this variant too, button down or
                        // not.
                        SetActivityNotification("Orient shoreline vertically W|L", ActivityType.ShortDuration);
                        if (e.LeftButton == MouseButtonState.Pressed)
                        {
                            Point rotatedPosition3 = GetRotatedPosition(e, canvasTiles);
                            double deltaX = rotatedPosition3.X - centerX;
                            double deltaY = rotatedPosition3.Y - centerY;
                            // Same center-to-pointer angle as the model-class variant, applied to
                            // the shared rotateTransform.
                            double angle2 = 180.0 * Math.Atan2(deltaY, deltaX) / Math.PI;
                            rotateTransform.CenterX = centerX;
                            rotateTransform.CenterY = centerY;
                            rotateTransform.Angle = angle2;
                            await ClassGlobal.Delay("@D01.413", 0);
                            // The magnifier caption depends on whether a shoreline image or a
                            // calibration image is being oriented.
                            if (OrientShorelineImage)
                            {
                                wndImageMagnifier.SetDescription("Rotate the calibration image", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                            }
                            else
                            {
                                wndImageMagnifier.SetDescription("Orient shoreline vertical W | L", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                            }
                            // The rendered scan area is shown only when RenderScannedImage returns
                            // an image; otherwise the magnifier keeps its previous image.
                            var imageCroppedBitmap = RenderScannedImage(iScanR);
                            if (imageCroppedBitmap != null)
                            {
                                wndImageMagnifier.ShowImage(imageCroppedBitmap);
                            }
                        }
                    }
                    catch 
                    {
                    }
                }
                else
                {
                    // The remaining modes are reached only when the coordinate view is off. With
                    // it on, the handler just shows a coordinate summary at the pointer.
                    if (!viewCoordinatesAtCursor.IsChecked)
                    {
                        // Live magnifier feed. It runs when the magnifier is visible and either
                        // the magnified view is enabled, a trace is running, or no training-image
                        // mode is active. It ends the handler only in the calibration case, so the
                        // mode hints below still appear otherwise.
                        if (wndImageMagnifier.IsVisible && (viewMagnifiedImage.IsChecked || ClassData.IsTracing || CreateTrainingImageMode == TRACESHORELINE.None))
                        {
                            // With no image trace type, the caption reads Macro-Model. Any type
                            // other than None and MicroTrace uses the Micro-Model caption further
                            // down, and MicroTrace gets no live feed here.
                            if (ImageTraceType != Shoreline_Tracer.ImageTraceType.None)
                            {
                                // In calibration with the scan rectangle requested, the
                                // calibration scan size is used, and nothing is captured while the
                                // calibration view is rotated. Either way the handler returns, so
                                // no mode hint follows.
                                if (ClassMode.Current == MODE.Calibration && WndCalibrationSettings.IsVisible && ClassCalibration.ShowScanR)
                                {
                                    if (!WndCalibrationSettings.IsRotated)
                                    {
                                        // The scan size is set before SetScanR, so the rectangle
                                        // is positioned with the calibration width and height.
                                        SetScanSizeR(ClassCalibration.ScanWidth, ClassCalibration.ScanHeight);
                                        SetScanR(position.X, position.Y);
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }
                                        try
                                        {
                                            // The caption carries the truncated plot position of
                                            // the capture, e.g. (312,208).
                                            wndImageMagnifier.SetDescription($"Macro-Model image at ({(int)position.X},{(int)position.Y})", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                                            CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);
                                        }
                                        catch 
                                        {
                                        }
                                    }
                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        // Outside calibration, the scan size comes from ClassData.
                                        // The rectangle is placed at the pointer and waited on
                                        // when ShowScanR asks for it, then its area is captured
                                        // for the magnifier.
                                        SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
                                        SetScanR(position.X, position.Y);
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }
                                        wndImageMagnifier.SetDescription($"Macro-Model image at ({(int)position.X},{(int)position.Y})", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                                        CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);
                                    }
                                    catch 
                                    {
                                    }
                                }
                            }
                            else if (ImageTraceType != Shoreline_Tracer.ImageTraceType.MicroTrace)
                            {
                                // Unlike the Macro-Model branch, this calibration check does not
                                // test ClassMode, only the calibration window and its ShowScanR
                                // flag.
                                if (WndCalibrationSettings.IsVisible && ClassCalibration.ShowScanR)
                                {
                                    if (!WndCalibrationSettings.IsRotated)
                                    {
                                        // Calibration scan size again, with no capture while the
                                        // calibration view is rotated.
                                        SetScanSizeR(ClassCalibration.ScanWidth, ClassCalibration.ScanHeight);
                                        SetScanR(position.X, position.Y);
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }
                                        try
                                        {
                                            wndImageMagnifier.SetDescription($"Micro-Model image at ({(int)position.X},{(int)position.Y})", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                                            CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);
                                        }
                                        catch 
                                        {
                                        }
                                    }
                                    // As in the Macro-Model branch, the calibration case ends the
                                    // handler here.
                                    return;
                                }
                                else
                                {
                                    try
                                    {
                                        // Same capture sequence as the Macro-Model branch; only
                                        // the caption differs.
                                        SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
                                        SetScanR(position.X, position.Y);
                                        if (ShowScanR())
                                        {
                                            AwaitRenderUpdate();
                                            await ShouldDelayScan();
                                        }
                                        wndImageMagnifier.SetDescription($"Micro-Model image at ({(int)position.X},{(int)position.Y})", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                                        CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);
                                    }
                                    catch 
                                    {
                                    }
                                }
                            }
                        }
                        // Hint and capture chain in which the first true condition wins. A pending
                        // model-class location or return path takes precedence over shape drawing,
                        // direction lines, tracing, and the start and stop points.
                        if (SelectModelClassImageLocation)
                        {
                            ShowMouseCursorText(new Point?(position), "Click the Model-Class\r\nimage's shoreline (lat,lon)");
                        }
                        else if (ClassReturnPaths.CreateReturnPath)
                        {
                            // Without a current return path item, no note is shown. With an empty
                            // point list, the click sets the start; afterwards each click adds a
                            // point until Esc.
                            ClassReturnPathItem returnPathItem = ClassReturnPaths.ReturnPathItem;
                            if (returnPathItem != null)
                            {
                                if (returnPathItem.ReturnPathPoints.Count == 0)
                                {
                                    ShowMouseCursorText(new Point?(position), "Click the return path start");
                                }
                                else
                                {
                                    ShowMouseCursorText(new Point?(position), "Add return path points\r\nor press [Esc]");
                                }
                            }
                        }
                        else if (ImageShape == IMAGESHAPE.Rectangle)
                        {
                            // The four shape modes differ only in their hint. Each passes the raw
                            // mouse event to DrawImageShapeSizeRectangle rather than the position
                            // computed above.
                            ShowMouseCursorText(new Point?(position), "Samples\\Shapes\r\nCreate rectangle.");
                            DrawImageShapeSizeRectangle(e);
                        }
                        else if (ImageShape == IMAGESHAPE.Triangle)
                        {
                            ShowMouseCursorText(new Point?(position), "Samples\\Shapes\r\nCreate triangle within rectangle.");
                            DrawImageShapeSizeRectangle(e);
                        }
                        else if (ImageShape == IMAGESHAPE.Diamond)
                        {
                            ShowMouseCursorText(new Point?(position), "Samples\\Shapes\r\nCreate diamond within rectangle.");
                            DrawImageShapeSizeRectangle(e);
                        }
                        else if (ImageShape == IMAGESHAPE.Ellipse)
                        {
                            ShowMouseCursorText(new Point?(position), "Samples\\Shapes\r\nCreate ellipse within rectangle.");
                            DrawImageShapeSizeRectangle(e);
                        }
                        else if (DirectionType == DIRECTION_ANGLE.StartPoint || DirectionType == DIRECTION_ANGLE.ResumePoint || DirectionType == DIRECTION_ANGLE.Test)
                        {
                            // Start, resume and test direction picking all draw a line from the
                            // view center to the pointer. The hint names which direction the click
                            // will set.
                            double varX = centerX;
                            double varY = centerY;
                            DrawStartDirectionLine(varX, varY, position.X, position.Y);
                            if (DirectionType == DIRECTION_ANGLE.StartPoint)
                            {
                                ShowMouseCursorText(new Point?(position), "Click the start direction");
                            }
                            else if (DirectionType == DIRECTION_ANGLE.ResumePoint)
                            {
                                ShowMouseCursorText(new Point?(position), "Click the resume direction");
                            }
                            else if (DirectionType == DIRECTION_ANGLE.Test)
                            {
                                ShowMouseCursorText(new Point?(position), "Click the TEST start direction");
                            }
                        }
                        else if (TraceShoreline == TRACESHORELINE.TraceShoreline)
                        {
                            // Freehand shoreline tracing records points only while the left button
                            // is down and Shift is the sole modifier. Keyboard.Modifiers must
                            // equal Shift exactly, so Ctrl+Shift does not trace.
                            ShowMouseCursorText(new Point?(position), "To trace shoreline\r\nPress Shift + left-mouse-button\r\ndrag along shoreline.");
                            if (e.LeftButton == MouseButtonState.Pressed && Keyboard.Modifiers == ModifierKeys.Shift)
                            {
                                // Minimum spacing, in pixels, between recorded freehand points.
                                double valueD = 8.0;
                                ShowMouseCursorText(new Point?(position), "Tracing shoreline");
                                // The position is re-read relative to canvasTiles for the distance
                                // test and the marker, replacing the canvasVertical position used
                                // for the readouts.
                                position = e.GetPosition(canvasTiles);
                                double deltaX = position.X - MousePoint.X;
                                double deltaY = position.Y - MousePoint.Y;
                                // The distance to the last recorded point is truncated to an int
                                // before the test. A move of (6, 7) is 9.22, truncated to 9, and
                                // records; (5, 6) is 7.81, truncated to 7, and is skipped.
                                // MousePoint moves only when a point is recorded, so spacing is
                                // measured from that point, not from the previous event.
                                int distance = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                                if (valueD < distance)
                                {
                                    MousePoint = position;
                                    // The tile conversion is redone for the new position. Off the
                                    // grid, nothing is recorded, but MousePoint has already moved
                                    // to this position.
                                    if (!GetTileXYfromWorldPoint(position, out worldTileX, out worldTileY))
                                    {
                                        return;
                                    }
                                    var pointCoordinate = ClassTiles.TileToWorldPos(worldTileX, worldTileY, MP.Scale);
                                    lon = pointCoordinate.lon;
                                    lat = pointCoordinate.lat;
                                    // In-tile pixel readout taken straight from the fractional
                                    // world tile position, without the latitude/longitude round
                                    // trip used at the top.
                                    pixelX = (int)(256.0 * (worldTileX - (int)worldTileX));
                                    pixelY = (int)(256.0 * (worldTileY - (int)worldTileY));
                                    tilePixelX = (byte)(pixelX % 256);
                                    tilePixelY = (byte)(pixelY % 256);
                                    tilexy.Text = $"({tilePixelX},{tilePixelY})";
                                    // The six-decimal latitude,longitude text is the dedupe key.
                                    // Two points that round to the same text count as one, and the
                                    // second gets no marker.
                                    string item = $"{lat:F6},{lon:F6}";
                                    if (!ClassTiles.DownloadTileList.Contains(item))
                                    {
                                        ClassTiles.DownloadTileList.Add(item);
                                        try
                                        {
                                            byte plotScale = MP.Scale;
                                            // A marker is drawn only when DrawingData.GetXY
                                            // accepts the coordinate at the current MP.Scale. Its
                                            // color and size come from ClassShorelineTracerData.
                                            if (DrawingData.GetXY(lat, lon, plotScale, out var xPlot, out var yPlot))
                                            {
                                                Color pointColor = ClassShorelineTracerData.PointColor;
                                                double pointSize = ClassShorelineTracerData.PointSize;
                                                Ellipse ellipse = new Ellipse
                                                {
                                                    Fill = new SolidColorBrush(pointColor),
                                                    Height = pointSize,
                                                    Width = pointSize
                                                };
                                                // Offsetting by half the point size centers the
                                                // ellipse on the pointer: a size-6 point at (100,
                                                // 40) gets Left 97 and Top 37.
                                                Canvas.SetLeft(ellipse, position.X - (pointSize / 2.0));
                                                Canvas.SetTop(ellipse, position.Y - (pointSize / 2.0));
                                                if (!canvasOverlay.Children.Contains(ellipse))
                                                {
                                                    canvasOverlay.Children.Add(ellipse);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A drawing failure is logged with the severity flag
                                            // set. The key has already been added to
                                            // DownloadTileList, so the point stays listed without
                                            // a marker.
                                            Log.Write(severity: true, "@E01.414", ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                        else if (ReturnLineState != ReturnLineState.None)
                        {
                            // Return-line editing. The note explains how to add a point, and the
                            // checks below only report in the activity notification which existing
                            // point is under the pointer; nothing is selected or changed on move.
                            ShowMouseCursorText(new Point?(position), "To add point, press Shift + left-click.");
                            string name;
                            // Stop points are looked up only in the GetStopPoint state.
                            if (ReturnLineState == ReturnLineState.GetStopPoint && IsShorelineStopPoint(position, out name))
                            {
                                SetActivityNotification("Selected stop-point '" + name + "'.", ActivityType.ShortDuration);
                            }
                            else if (ReturnLineState == ReturnLineState.GetStartPoint || ReturnLineState == ReturnLineState.GetReturnLinePoint || ReturnLineState == ReturnLineState.GetReturnLinePointOrStartPoint)
                            {
                                // In the start and return-line states, a shoreline start point is
                                // reported first. Failing that, a pointer on a return path has its
                                // matched point classified as a return line point, a return path
                                // point, or neither.
                                if (IsShorelineStartPoint(position, out name))
                                {
                                    SetActivityNotification("Selected start-point '" + name + "'.", ActivityType.ShortDuration);
                                }
                                else if (IsPointOnReturnPath(position, out _, out var point))
                                {
                                    if (IsReturnLinePoint(point, out name))
                                    {
                                        SetActivityNotification("Selected return line point '" + name + "'.", ActivityType.ShortDuration);
                                    }
                                    else if (IsReturnPathPoint(point, out name))
                                    {
                                        SetActivityNotification("Selected return path point '" + name + "'.", ActivityType.ShortDuration);
                                    }
                                    else
                                    {
                                        // The pointer is on a return path, but the matched point
                                        // is neither kind, so the user is asked to pick a return
                                        // path point.
                                        SetActivityNotification("Select return path point.", ActivityType.ShortDuration);
                                    }
                                }
                            }
                        }
                        else if (ClassShorelineTrace.Mode == Shoreline_Tracer_Library.ClassShorelineTrace.MODE.HIDDEN)
                        {
                            // Hidden-line mode only shows its hint; nothing is recorded on move.
                            ShowMouseCursorText(new Point?(position), "Append hidden line\r\nshoreline points.");
                        }
                        else if (ClassShorelineTrace.Mode == Shoreline_Tracer_Library.ClassShorelineTrace.MODE.OVERWRITE)
                        {
                            // Overwrite tracing records points while the button is down. Spacing
                            // uses the classifier step size and the same truncated distance as
                            // freehand tracing, measured from the canvasVertical position computed
                            // at the top.
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                double stepSize = ClassData.GetClassifierStepSize();
                                double deltaX = position.X - MousePoint.X;
                                double deltaY = position.Y - MousePoint.Y;
                                // The note is hidden and the cursor becomes a cross for the whole
                                // drag.
                                ShowMouseCursorText();
                                Cursor = Cursors.Cross;
                                int distance = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                                if (stepSize < distance)
                                {
                                    // As in freehand tracing, the anchor moves only once the step
                                    // is exceeded.
                                    MousePoint = position;
                                    if (!GetTileXYfromWorldPoint(position, out worldTileX, out worldTileY))
                                    {
                                        return;
                                    }
                                    var pointCoordinate = ClassTiles.TileToWorldPos(worldTileX, worldTileY, MP.Scale);
                                    lon = pointCoordinate.lon;
                                    lat = pointCoordinate.lat;
                                    // Pixel readout from the fractional tile position, e.g. a
                                    // world tile Y of 88.5 gives (int)(256 × 0.5) = 128.
                                    pixelX = (int)(256.0 * (worldTileX - (int)worldTileX));
                                    int pointPixelY = (int)(256.0 * (worldTileY - (int)worldTileY));
                                    tilePixelX = (byte)(pixelX % 256);
                                    tilePixelY = (byte)(pointPixelY % 256);
                                    tilexy.Text = $"({tilePixelX},{tilePixelY})";
                                    string sceneName = $"{lat:F6},{lon:F6}";
                                    // ShorelineTraceAdd decides whether the coordinate is
                                    // accepted, and a marker is drawn only when it is.
                                    if (ClassShorelineTrace.ShorelineTraceAdd(sceneName))
                                    {
                                        try
                                        {
                                            // This marker is placed at the plot coordinates that
                                            // GetXY returns for GetPlotScale(), not at the pointer
                                            // position.
                                            byte plotScale = GetPlotScale();
                                            if (DrawingData.GetXY(lat, lon, plotScale, out var xPlot, out var yPlot))
                                            {
                                                Color pointColor = ClassShorelineTracerData.PointColor;
                                                double pointSize = ClassShorelineTracerData.PointSize;
                                                Ellipse ellipse = new Ellipse
                                                {
                                                    Fill = new SolidColorBrush(pointColor),
                                                    Width = pointSize,
                                                    Height = pointSize
                                                };
                                                Canvas.SetLeft(ellipse, xPlot - (pointSize / 2.0));
                                                Canvas.SetTop(ellipse, yPlot - (pointSize / 2.0));
                                                // Added without a Contains check, since each call
                                                // creates a fresh ellipse.
                                                canvasOverlay.Children.Add(ellipse);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Drawing failures are logged; the coordinate has
                                            // already been accepted by ShorelineTraceAdd.
                                            Log.Write(severity: true, "@E01.415", ex.Message);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With the button up, the hint asks for a pen-down drag.
                                ShowMouseCursorText(new Point?(position), "Trace shoreline\r\nDrag pen down.");
                            }
                        }
                        else if (ClassShorelineTrace.Mode == Shoreline_Tracer_Library.ClassShorelineTrace.MODE.Samples)
                        {
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                double deltaX = position.X - MousePoint.X;
                                double deltaY = position.Y - MousePoint.Y;
                                // Sample spacing comes from the byte setting CustomSampleStepSize,
                                // defaulting to 0. At 0, any move whose truncated distance is at
                                // least 1 px records a point, and the widest spacing a byte allows
                                // is 255 px.
                                double stepSize = settings.GetByte("CustomSampleStepSize", 0);
                                Cursor = Cursors.Cross;
                                int distance = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                                if (stepSize < distance)
                                {
                                    // The anchor moves before the grid check, exactly as in the
                                    // overwrite branch.
                                    MousePoint = position;
                                    if (!GetTileXYfromWorldPoint(position, out worldTileX, out worldTileY))
                                    {
                                        return;
                                    }
                                    var pointCoordinate = ClassTiles.TileToWorldPos(worldTileX, worldTileY, MP.Scale);
                                    lon = pointCoordinate.lon;
                                    lat = pointCoordinate.lat;
                                    pixelX = (int)(256.0 * (worldTileX - (int)worldTileX));
                                    int pointPixelY = (int)(256.0 * (worldTileY - (int)worldTileY));
                                    tilePixelX = (byte)(pixelX % 256);
                                    tilePixelY = (byte)(pointPixelY % 256);
                                    tilexy.Text = $"({tilePixelX},{tilePixelY})";
                                    string sceneName = $"{lat:F6},{lon:F6}";
                                    // ClassSamples.AddCoordinate gates marker drawing the way
                                    // ShorelineTraceAdd does for overwrite tracing.
                                    if (ClassSamples.AddCoordinate(sceneName))
                                    {
                                        try
                                        {
                                            byte plotScale = GetPlotScale();
                                            if (DrawingData.GetXY(lat, lon, plotScale, out var xPlot, out var yPlot))
                                            {
                                                Color pointColor = ClassShorelineTracerData.PointColor;
                                                double pointSize = ClassShorelineTracerData.PointSize;
                                                Ellipse ellipse = new Ellipse
                                                {
                                                    Fill = new SolidColorBrush(pointColor),
                                                    Width = pointSize,
                                                    Height = pointSize
                                                };
                                                // Sample markers are centered on the GetXY plot
                                                // point, like overwrite markers.
                                                Canvas.SetLeft(ellipse, xPlot - (pointSize / 2.0));
                                                Canvas.SetTop(ellipse, yPlot - (pointSize / 2.0));
                                                canvasOverlay.Children.Add(ellipse);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logged under its own tag; the sample coordinate
                                            // stays added.
                                            Log.Write(severity: true, "@E01.416", ex.Message);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Button-up hint for sample tracing.
                                ShowMouseCursorText(new Point?(position), "Trace sample\r\nDrag pen down.");
                            }
                        }
                        else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.MacroTrace)
                        {
                            // Macro tracing shows a fixed 256 × 256 scan around the pointer in the
                            // magnifier on every move, button down or not. It waits for the render
                            // only when ShowScanR asks for it.
                            Cursor = Cursors.Cross;
                            SetScanSizeR(256, 256);
                            SetScanR(position.X, position.Y);
                            if (ShowScanR())
                            {
                                AwaitRenderUpdate();
                                await ShouldDelayScan();
                            }
                            // The magnifier is updated only when an image comes back; otherwise it
                            // keeps the last one.
                            var imageCroppedBitmap2 = RenderScannedImage(iScanR);
                            if (imageCroppedBitmap2 != null)
                            {
                                wndImageMagnifier.SetDescription("Macro-Model shoreline traced location", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                                wndImageMagnifier.ShowImage(imageCroppedBitmap2);
                            }
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                // The count shown is read before any point from this move is
                                // added, and it is mirrored in the status text of the macro-model
                                // window.
                                int count = MacroTrainingImageList.Count;
                                ShowMouseCursorText(new Point?(position), $"Traced points {count}");
                                WndFindMacroModels.tbStatus.Text = $"Traced points {count}";
                                // Spacing uses the trainer step size and the canvasTiles position
                                // re-read below.
                                double stepSize = ClassData.GetTrainerStepSize();
                                position = e.GetPosition(canvasTiles);
                                double deltaX = position.X - MousePoint.X;
                                double deltaY = position.Y - MousePoint.Y;
                                int distance = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                                if (stepSize < distance)
                                {
                                    // The anchor updates before the tile check, so an off-grid
                                    // point still resets the spacing.
                                    MousePoint = position;
                                    if (!GetTileXYfromWorldPoint(position, out worldTileX, out worldTileY))
                                    {
                                        return;
                                    }
                                    var pointCoordinate = ClassTiles.TileToWorldPos(worldTileX, worldTileY, MP.Scale);
                                    lon = pointCoordinate.lon;
                                    lat = pointCoordinate.lat;
                                    pixelX = (int)(256.0 * (worldTileX - (int)worldTileX));
                                    int pointPixelY = (int)(256.0 * (worldTileY - (int)worldTileY));
                                    tilePixelX = (byte)(pixelX % 256);
                                    tilePixelY = (byte)(pointPixelY % 256);
                                    tilexy.Text = $"({tilePixelX},{tilePixelY})";
                                    string item = $"{lat:F6},{lon:F6}";
                                    // Duplicates are checked case-insensitively against
                                    // MacroTrainingImageList before the key is added.
                                    if (!ClassContains.IgnoreCase(MacroTrainingImageList, item))
                                    {
                                        MacroTrainingImageList.Add(item);
                                        try
                                        {
                                            byte plotScale = GetPlotScale();
                                            if (DrawingData.GetXY(lat, lon, plotScale, out var xPlot, out var yPlot))
                                            {
                                                Color pointColor = ClassShorelineTracerData.PointColor;
                                                double pointSize = ClassShorelineTracerData.PointSize;
                                                Ellipse ellipse = new Ellipse
                                                {
                                                    Fill = new SolidColorBrush(pointColor),
                                                    Height = pointSize,
                                                    Width = pointSize
                                                };
                                                // The marker sits at the canvasTiles pointer
                                                // position, like the freehand trace, not at the
                                                // GetXY point.
                                                Canvas.SetLeft(ellipse, position.X - (pointSize / 2.0));
                                                Canvas.SetTop(ellipse, position.Y - (pointSize / 2.0));
                                                canvasOverlay.Children.Add(ellipse);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logged; the key remains in MacroTrainingImageList.
                                            Log.Write(severity: true, "@E01.417", ex.Message);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ShowMouseCursorText(new Point?(position), "Drag cursor along shoreline", stylusOnly: true);
                            }
                        }
                        else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.MicroTrace)
                        {
                            // Micro tracing uses the ClassData scan size and renders the scan area
                            // directly, without the ShowScanR wait that macro tracing uses.
                            Cursor = Cursors.Cross;
                            SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
                            SetScanR(position.X, position.Y);
                            var imageCroppedBitmap3 = RenderScannedImage(iScanR);
                            if (imageCroppedBitmap3 != null)
                            {
                                wndImageMagnifier.SetDescription("Micro-Model shoreline traced location", Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.None);
                                wndImageMagnifier.ShowImage(imageCroppedBitmap3);
                            }
                            if (e.LeftButton == MouseButtonState.Pressed)
                            {
                                // Count taken before this move's point, also mirrored in the
                                // micro-model window's status text.
                                int count2 = MicroTrainingImageList.Count;
                                ShowMouseCursorText(new Point?(position), $"Traced points {count2}");
                                WndFindMicroModels.tbStatus.Text = $"Traced points {count2}";
                                // Micro spacing comes from ClassModels.MicroModelStepSize.
                                // Recording otherwise follows macro tracing but fills
                                // MicroTrainingImageList.
                                double stepSize = ClassModels.MicroModelStepSize;
                                position = e.GetPosition(canvasTiles);
                                double deltaX = position.X - MousePoint.X;
                                double deltaY = position.Y - MousePoint.Y;
                                int distance = (int)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                                if (stepSize < distance)
                                {
                                    MousePoint = position;
                                    if (!GetTileXYfromWorldPoint(position, out worldTileX, out worldTileY))
                                    {
                                        return;
                                    }
                                    var pointCoordinate = ClassTiles.TileToWorldPos(worldTileX, worldTileY, MP.Scale);
                                    lon = pointCoordinate.lon;
                                    lat = pointCoordinate.lat;
                                    pixelX = (int)(256.0 * (worldTileX - (int)worldTileX));
                                    int pointPixelY = (int)(256.0 * (worldTileY - (int)worldTileY));
                                    tilePixelX = (byte)(pixelX % 256);
                                    tilePixelY = (byte)(pointPixelY % 256);
                                    tilexy.Text = $"({tilePixelX},{tilePixelY})";
                                    string item = $"{lat:F6},{lon:F6}";
                                    // The case-insensitive duplicate check keeps one entry per
                                    // six-decimal coordinate.
                                    if (!ClassContains.IgnoreCase(MicroTrainingImageList, item))
                                    {
                                        MicroTrainingImageList.Add(item);
                                        try
                                        {
                                            byte plotScale = GetPlotScale();
                                            if (DrawingData.GetXY(lat, lon, plotScale, out var xPlot, out var yPlot))
                                            {
                                                Color pointColor = ClassShorelineTracerData.PointColor;
                                                double pointSize = ClassShorelineTracerData.PointSize;
                                                Ellipse ellipse = new Ellipse
                                                {
                                                    Fill = new SolidColorBrush(pointColor),
                                                    Height = pointSize,
                                                    Width = pointSize
                                                };
                                                // Centered on the canvasTiles pointer position by
                                                // half the point size.
                                                Canvas.SetLeft(ellipse, position.X - (pointSize / 2.0));
                                                Canvas.SetTop(ellipse, position.Y - (pointSize / 2.0));
                                                canvasOverlay.Children.Add(ellipse);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logged; the key remains listed.
                                            Log.Write(severity: true, "@E01.418", ex.Message);
                                        }
                                    }
                                }
                            }
                            else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.W1)
                            {
                                ShowMouseCursorText(new Point?(position), "Click only water (W) images", stylusOnly: true);
                            }
                            else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.S1)
                            {
                                ShowMouseCursorText(new Point?(position), "Click only shoreline (S) images", stylusOnly: true);
                            }
                            else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.L1)
                            {
                                ShowMouseCursorText(new Point?(position), "Click only land (L) images", stylusOnly: true);
                            }
                            else
                            {
                                // With the button up and no W1, S1 or L1 type set, the note is
                                // cleared.
                                ShowMouseCursorText();
                            }
                        }
                        else if (SetStopPoint)
                        {
                            // A stop point that already exists ends the stop-point request: the
                            // notification is cleared, the flag is reset and the handler returns.
                            if (ClassShorelineTracerData.StopPoint != null)
                            {
                                SetActivityNotification("", ActivityType.ShortDuration);
                                SetStopPoint = false;
                                return;
                            }
                            // Without a stop point, the prompt repeats in both the cursor note and
                            // the activity notification.
                            ShowMouseCursorText(new Point?(position), "Add the stop-point\r\non the shoreline edge.");
                            SetActivityNotification("Click the shoreline stop-point", ActivityType.ShortDuration);
                        }
                        else if (SetStartPoint)
                        {
                            // A scheduled request for a start point keeps prompting even when a
                            // start point already exists. Otherwise, an existing start point
                            // clears the request, and without one the prompt stays.
                            if (ClassSchedules.GetShorelineStartPoint)
                            {
                                ShowMouseCursorText(new Point?(position), "Add the start-point\r\non the shoreline edge.");
                                SetActivityNotification("Click the shoreline start-point", ActivityType.ShortDuration);
                            }
                            else if (ClassShorelineTracerData.StartPoint != null)
                            {
                                SetActivityNotification("", ActivityType.ShortDuration);
                                SetStartPoint = false;
                            }
                            else
                            {
                                ShowMouseCursorText(new Point?(position), "Add the start-point\r\non the shoreline edge.");
                                SetActivityNotification("Click the shoreline start-point", ActivityType.ShortDuration);
                            }
                        }
                        else if (IsScheduledShorelineTracingSequenceStarted)
                        {
                            // Scheduled tracing setup. The hint asks for the first start point
                            // while no shorelines are listed, for the final stop point when
                            // AddStopPoint is set, and for the next start point otherwise.
                            if (ClassSchedules.Shorelines.Count == 0)
                            {
                                ShowMouseCursorText(new Point?(position), "Add 1st shoreline start-point\r\nPress [Shift]-key plus left-click.");
                            }
                            else if (ClassSchedules.AddStopPoint)
                            {
                                ShowMouseCursorText(new Point?(position), "Add last shoreline stop-point\r\nPress [Shift]-key plus left-click.");
                            }
                            else
                            {
                                ShowMouseCursorText(new Point?(position), "Add next shoreline start-point\r\nPress [Shift]-key plus left-click.");
                            }
                        }
                        else
                        {
                            // Manual training-image mode. When idle, pressing the left button
                            // switches to tracing locations, and because the check below re-reads
                            // the mode, the same move already captures and records a location.
                            if (CreateTrainingImageMode == TRACESHORELINE.None)
                            {
                                if (e.LeftButton == MouseButtonState.Pressed)
                                {
                                    CreateTrainingImageMode = TRACESHORELINE.TracingTrainingImageLocations;
                                }
                                else
                                {
                                    // With the button up, the scan rectangle follows the rotated
                                    // pointer on canvasTiles and shows a W, S or L preview with no
                                    // margin.
                                    Cursor = Cursors.Cross;
                                    Point rotatedPosition4 = GetRotatedPosition(e, canvasTiles);
                                    string typeText;
                                    try
                                    {
                                        SetScanR(rotatedPosition4.X, rotatedPosition4.Y);
                                        if (ImageTraceType == Shoreline_Tracer.ImageTraceType.W)
                                        {
                                            Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.W;
                                            wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                            await ShowScanWSL(isWater: true, isShoreline: false, isLand: false, 0);
                                        }
                                        else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.S)
                                        {
                                            Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.S;
                                            wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                            await ShowScanWSL(isWater: false, isShoreline: true, isLand: false, 0);
                                        }
                                        else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.L)
                                        {
                                            Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.L;
                                            wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                            await ShowScanWSL(isWater: false, isShoreline: false, isLand: true, 0);
                                        }
                                        else
                                        {
                                            Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.Unknown;
                                            wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                            // The margin is half the scan width plus TraceMargin,
                                            // with integer division: 64 / 2 + 8 = 40. It is passed
                                            // when previewing more than one class.
                                            int margin = ClassData.ScanWidth / 2 + ClassData.TraceMargin;
                                            if (ImageTraceType == Shoreline_Tracer.ImageTraceType.W)
                                            {
                                                await ShowScanWSL(isWater: true, isShoreline: false, isLand: false, 0);
                                            }
                                            else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.S)
                                            {
                                                await ShowScanWSL(isWater: false, isShoreline: true, isLand: false, 0);
                                            }
                                            else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.L)
                                            {
                                                await ShowScanWSL(isWater: false, isShoreline: false, isLand: true, 0);
                                            }
                                            else if (ClassData.ScanMode == SCANMODE.WSL)
                                            {
                                                // WSL scan mode previews all three classes; any
                                                // other scan mode previews water and land only.
                                                await ShowScanWSL(isWater: true, isShoreline: true, isLand: true, margin);
                                            }
                                            else
                                            {
                                                await ShowScanWSL(isWater: true, isShoreline: false, isLand: true, margin);
                                            }
                                        }
                                        // If the scanned area cannot be rendered, the handler
                                        // stops without updating the status text.
                                        if (!CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height))
                                        {
                                            return;
                                        }
                                    }
                                    catch 
                                    {
                                        return;
                                    }
                                    // The status reads "Trace shoreline" plus the one-letter type
                                    // when W, S or L is selected; the space after the letter is
                                    // trimmed away.
                                    typeText = "";
                                    if (ImageTraceType == Shoreline_Tracer.ImageTraceType.W)
                                    {
                                        typeText += "W ";
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.S)
                                    {
                                        typeText += "S ";
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.L)
                                    {
                                        typeText += "L ";
                                    }
                                    SetStatus("Trace shoreline " + typeText.Trim());
                                    // Returns so the idle preview does not fall into the recording
                                    // branch below.
                                    return;
                                }
                            }
                            // While tracing or clicking training locations, the area at the
                            // unrotated pointer position is captured before the preview is shown.
                            // A failed capture ends the handler.
                            if (CreateTrainingImageMode == TRACESHORELINE.TracingTrainingImageLocations || CreateTrainingImageMode == TRACESHORELINE.ClickTrainingImageLocations)
                            {
                                try
                                {
                                    SetScanR(position.X, position.Y);
                                    if (!CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height))
                                    {
                                        return;
                                    }
                                    if (ImageTraceType == Shoreline_Tracer.ImageTraceType.W)
                                    {
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.W;
                                        wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                        await ShowScanWSL(isWater: true, isShoreline: false, isLand: false, 0);
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.S)
                                    {
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.S;
                                        wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                        await ShowScanWSL(isWater: false, isShoreline: true, isLand: false, 0);
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.L)
                                    {
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.L;
                                        wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                        await ShowScanWSL(isWater: false, isShoreline: false, isLand: true, 0);
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.W1)
                                    {
                                        // The single-class click types W1, S1 and L1 show their
                                        // preview and return before the recording step, so moving
                                        // the mouse records no location for them.
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.W;
                                        ShowMouseCursorText(new Point?(position), "Click only water (W) images", stylusOnly: true);
                                        wndImageMagnifier.SetDescription("Clicked water", imageType);
                                        await ShowScanWSL(isWater: true, isShoreline: false, isLand: false, 0);
                                        return;
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.S1)
                                    {
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.S;
                                        ShowMouseCursorText(new Point?(position), "Click only shoreline (S) images", stylusOnly: true);
                                        wndImageMagnifier.SetDescription("Clicked shoreline", imageType);
                                        await ShowScanWSL(isWater: false, isShoreline: true, isLand: false, 0);
                                        return;
                                    }
                                    else if (ImageTraceType == Shoreline_Tracer.ImageTraceType.L1)
                                    {
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.L;
                                        ShowMouseCursorText(new Point?(position), "Click only land (L) images", stylusOnly: true);
                                        wndImageMagnifier.SetDescription("Clicked land", imageType);
                                        await ShowScanWSL(isWater: false, isShoreline: false, isLand: true, 0);
                                        return;
                                    }
                                    else if (ClassData.ScanMode == Shoreline_Tracer_Library.SCANMODE.WSL)
                                    {
                                        Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE imageType = Shoreline_Tracer.Windows.WndTrainer.IMAGETYPE.S;
                                        wndImageMagnifier.SetDescription("Manually traced image", imageType);
                                        // In WSL scan mode, the preview covers all three classes
                                        // and the caption is tagged as shoreline.
                                        int margin = ClassData.ScanWidth / 2 + ClassData.TraceMargin;
                                        await ShowScanWSL(isWater: true, isShoreline: true, isLand: true, margin);
                                    }
                                    else
                                    {
                                        // Other scan modes preview water and land with the same
                                        // margin and leave the caption as it was.
                                        int margin = ClassData.ScanWidth / 2 + ClassData.TraceMargin;
                                        await ShowScanWSL(isWater: true, isShoreline: false, isLand: true, margin);
                                    }
                                }
                                catch 
                                {
                                    return;
                                }
                                // A location is recorded on every move while the button is held,
                                // at the canvasVertical position. This handler applies no spacing
                                // test here, unlike the trace modes above.
                                if (e.LeftButton == MouseButtonState.Pressed)
                                {
                                    RecordTrainingImageLocation(position);
                                }
                            }
                            else
                            {
                                // Any other training-image mode shows no note.
                                ShowMouseCursorText();
                            }
                        }
                    }
                    else
                    {
                        // Coordinate view: a five-line note built from the readout texts set at
                        // the top, plus the view center truncated to whole pixels.
                        ShowMouseCursorText(new Point?(position), $"Lat,Lon {worldLL.Text}\r\nMouse {plotXY.Text}\r\nCXY ({(int)centerX},{(int)centerY})\r\nTile XY {tileXY.Text}\r\ntile xy {tilexy.Text}");
                    }
                }
            }
        }
    }
}
