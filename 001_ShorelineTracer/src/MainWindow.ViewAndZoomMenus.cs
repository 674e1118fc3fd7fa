using System;
using System.CodeDom;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shoreline_Tracer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Variables - class level 

        #region Background

        private Point GetRotatedPosition(MouseEventArgs e, IInputElement ie)
        {
            var p = e.GetPosition(ie);

            // A whole number of turns leaves the point unchanged, so the transform is skipped;
            // 360, 720 and 0 degrees all return the raw position.
            if (rotateTransform.Angle % 360 == 0) return p;                     // no rotation - exit early

            return rotateTransform.Transform(p);
        }
        #endregion

        #endregion
        #region Menu

        #region View Menu  

        private void View_MenuOpened(object c, RoutedEventArgs _1)
        {
            canvasShowMouseCoordinateWnd.IsChecked = viewCoordinatesAtCursor.IsChecked;
            menuViewRenderedCanvas.IsChecked = wndRenderCanvas.IsVisible;
        }

        /// <summary>
        /// Sets the time to wait between redraw updates (0 - 1000)
        /// </summary> 
        private void View_RedrawUpdateWaitChanged(object c, RoutedEventArgs _1)
        {
            // The colour is reset first so a value made valid again clears an earlier pink mark.
            tbRedrawUpdateWait.Background = Brushes.White;

            var redrawUpdateWait = tbRedrawUpdateWait.Text;

            if (!string.IsNullOrWhiteSpace(redrawUpdateWait))
            {
                if (int.TryParse(redrawUpdateWait, out int result))
                {
                    // Accepts 0 through 1000 inclusive; -1 < result is the same as result >= 0.
                    if (-1 < result && result <= 1000)
                    {
                        settings.SetInt("RedrawUpdateWait", result);
                        return;
                    }
                }
                // Pink marks text that is not a number or is out of range, and nothing is saved;
                // blank text resets to white without saving.
                tbRedrawUpdateWait.Background = Brushes.Pink;
            }
        }

        /// <summary>
        /// Gets the background color for plot area (letterbox color)   
        /// </summary>
        private async void View_ChooseBackground(object c, RoutedEventArgs _1)
        {
            Color color = settings.GetColor("ViewBackgroundColor", Colors.LightGray);

            color = Classes.ClassChooseColorDialog.Show(color);  // get the new color

            settings.SetColor("ViewBackgroundColor", color);     // save the new color

            // A full redraw, because the background colour affects the whole plot area.
            await RedrawAllAsync();
        }

        /// <summary>
        /// Sets the drawing the diagonla center mark. 
        /// </summary>
        private async void View_ShowDiagonalCenterMark(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // The menu item's check state is flipped in code here, and the new state is what
                // gets stored.
                viewDiagonalCenterMark.IsChecked = !viewDiagonalCenterMark.IsChecked;

                settings.SetBool("MarkDiagonalCenter", viewDiagonalCenterMark.IsChecked);
                await RedrawAsync();
            }
        }

        /// <summary>
        /// Sets the draw the center mark for a more accurate view of the center 
        /// by drawing vertical and horizontal lines
        /// when setting coordinate values to very small floating numbers.
        /// </summary>
        private async void View_ShowCenterMark(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                viewAxialCenterMark.IsChecked = !viewAxialCenterMark.IsChecked;

                settings.SetBool("ViewMarkCenter", viewAxialCenterMark.IsChecked);
                await RedrawAsync();
            }
        }
        private async void View_ShowBothCenterMarks(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                // Each mark flips on its own, so if only one was on, the two swap states instead
                // of both turning on or off.
                viewDiagonalCenterMark.IsChecked = !viewDiagonalCenterMark.IsChecked;

                settings.SetBool("MarkDiagonalCenter", viewDiagonalCenterMark.IsChecked);

                viewAxialCenterMark.IsChecked = !viewAxialCenterMark.IsChecked;

                settings.SetBool("ViewMarkCenter", viewAxialCenterMark.IsChecked);
                await RedrawAsync();
            }
        }

        /// <summary>
        /// Sets a new color for the center mark 
        /// </summary>
        private async void View_ChooseMarkColor(object c, RoutedEventArgs _1)
        {
            var color = settings.GetColor("ViewMarkColor", Colors.White);

            settings.SetColor("ViewMarkColor", Classes.ClassChooseColorDialog.Show(color)); // update ClassSettings
            // A full redraw is used, so every image picks up the new mark colour.
            await RedrawAllAsync();  // update mage colors
        }

        /// <summary>
        /// Handles the selected view "Render <?>"  
        /// </summary>
        private void View_Render(object sender, RoutedEventArgs _1)
        {
            try
            {
                var renderType = RenderType.None;

                // If the sender is not a menu item, the type stays None and the render window is
                // still shown.
                if (sender is MenuItem senderMenuItem)
                {
                    switch (senderMenuItem.Name)
                    {
                        #region render options

                        case "renderTiles":
                            {
                                renderType = RenderType.Tiles;
                                break;
                            }
                        case "renderShorelines":       // save shoreline data
                            {
                                renderType = RenderType.Shorelines;
                                break;
                            }
                        case "renderPackage":          // save shoreline data + images
                            {
                                renderType = RenderType.Package;
                                break;
                            }
                        case "renderOverlay":          // save overlay image
                            {
                                renderType = RenderType.Overlay;
                                break;
                            }
                        case "renderVertical":        // save vertical image
                            {
                                renderType = RenderType.Vertical;
                                break;
                            }
                        case "renderScan":            // save scan line image 
                            {
                                renderType = RenderType.Scan;
                                break;
                            }
                        case "renderNone":
                            {
                                renderType = RenderType.None;
                                break;
                            }
                        #endregion

                        // An unknown item name is logged and returns before the render window
                        // opens.
                        default:
                            {
                                Log.Write(true, "@E01.419",
                                    "View_Render: Unknown render type '" + senderMenuItem.Name + "'.");
                                return;
                            }
                    }
                }

                wndRenderCanvas.Show();     // show the rendered canvas window
                ViewRenderedCanvas(renderType);   // render with the selected type
            }
            catch { }

        }

        /// <summary>
        /// Toggle the "Image Magnification" window on or off
        /// </summary>
        private async void View_ImageMagnifier(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                if (wndImageMagnifier.IsVisible)
                {
                    WndImageMagnifierViewClose();
                }
                else
                {
                    // Opening the magnifier turns on the cursor magnify setting, the default, and
                    // the menu check together so they stay in agreement.
                    settings.SetBool("MagnifyCursorPosition", true);

                    DefaultSettings.ViewImageMagnifier = true;
                    viewMagnifiedImage.IsChecked = true;

                    wndImageMagnifier.Show();
                }
                await RedrawAsync();
            }
        }

        /// <summary>
        /// Resize the window to a minimum square so that pan and zoom will not edge off 
        /// </summary>
        private void View_SetMinimumSquarePlot(object c, RoutedEventArgs _1)
        {
            // The larger minimum size is used for both sides, making the window square before the
            // canvas sizes are compared.
            var width = Math.Max(MinWidth, MinHeight);

            Height = width;
            Width = width;

            // dw and dh are the space the window frame takes beyond the canvas; the larger one is
            // added back so the canvas itself stays near square. For example, a 500 square window
            // with a 480 by 440 canvas gives dw 20 and dh 60, so Height becomes 560.
            var dw = Math.Abs(Width - canvasTiles.ActualWidth);
            var dh = Math.Abs(Height - canvasTiles.ActualHeight);

            if (dw < dh)
            {
                Height = width + dh;
            }
            else if (dw > dh)
            {
                Width = width + dw;
            }
        }

        /// <summary>
        /// Shows the coordinates at cursor
        /// </summary>
        private void View_CoordinatesAtCursor(object c, RoutedEventArgs _1)
        {
            viewCoordinatesAtCursor.IsChecked = !viewCoordinatesAtCursor.IsChecked;   // toggle visibility

            settings.SetBool("ViewCoordinatesAtCursor", viewCoordinatesAtCursor.IsChecked);

            // When coordinates are turned on, the text only shows once the window is ready; before
            // that it stays hidden.
            if (viewCoordinatesAtCursor.IsChecked) // just turned on, not visibility
            {
                if (IsReady)
                {
                    tbMouseMessage.Visibility = Visibility.Visible;
                }
                else
                {
                    tbMouseMessage.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Passing nulls with false hides the cursor text.
                ShowMouseCursorText(null, null, false);  // hide
            }
        }

        /// <summary>
        /// Shows the WebView2 after a message has been sent to it.   
        /// </summary>
        private void View_WebViewWindow(object c, RoutedEventArgs _1)
        {
            WndWebView.ShowWindow();
        }

        /// <summary>
        /// Turns on windows Presentation Software (WPF) setting to prevent system sleep while this software is active.
        /// Source: https://stackoverflow.com/questions/36035807/keep-pc-awake-in-a-wpf-application
        /// </summary>
        private void View_NoSleep(object c, RoutedEventArgs _1)
        {
            // IsChecked.Value throws if the check box is three-state and set to indeterminate.
            DefaultSettings.NoSleep = xbNoSleep.IsChecked.Value;

            if (xbNoSleep.IsChecked.Value)
            {
                xbNoSleep.Background = Brushes.LightGreen;
                xbNoSleep.Content = "No sleep";
            }
            else
            {
                xbNoSleep.Background = Brushes.Pink;
                xbNoSleep.Content = "Can sleep";
            }
        }
        #endregion

        #region Shorline Options

        /// <summary>
        /// Check boxes determing if lines, points and areas will be drawn by Redraw(); 
        /// </summary>
        private async void CheckBox_DrawShoreline(object c, RoutedEventArgs _1)
        {
            if (IsReady)
            {
                Shoreline_Tracer_Library.ClassShorelineTracerData.ShouldDrawShorelinePoints = xbDrawShorePoints.IsChecked.Value;
                Shoreline_Tracer_Library.ClassShorelineTracerData.ShouldDrawShorelineAreas = xbDrawShoreAreas.IsChecked.Value;
                Shoreline_Tracer_Library.ClassShorelineTracerData.ShouldDrawShorelineLines = xbDrawShoreLines.IsChecked.Value;

                // Set so the change to drawing options is seen as a modification of the shoreline
                // data.
                Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;

                await RedrawAsync();
            }
        }

        /// <summary>
        /// Sets the point size from the selected combo box value
        /// </summary>
        private async void Point_SizeChanged(object c, SelectionChangedEventArgs _1)
        {
            if (IsReady)
            {
                if (cbPointSize.SelectedIndex > -1)
                {
                    // The combo items must be boxed bytes; any other item type makes this unboxing
                    // cast throw.
                    var number = (byte)cbPointSize.SelectedItem;

                    // Only 1 to 9 are applied; other values leave the point size unchanged and
                    // skip the redraw.
                    if (number > 0 && number < 10)  // supports 1-9
                    {
                        Shoreline_Tracer_Library.ClassShorelineTracerData.PointSize = number;

                        Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                        await RedrawAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the color of the shoreline points
        /// </summary>
        private async void Point_Color(object c, RoutedEventArgs _1)
        {
            try
            {
                Shoreline_Tracer_Library.ClassShorelineTracerData.PointColor = Classes.ClassChooseColorDialog.Show(Shoreline_Tracer_Library.ClassShorelineTracerData.PointColor);

                Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                await RedrawAsync();
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.420", "WndClassifier.Line_Color: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the line width from the selected combo box value
        /// </summary>
        private async void Line_WidthChanged(object c, SelectionChangedEventArgs _1)
        {
            if (IsReady)
            {
                if (cbLineWidth.SelectedIndex > -1)
                {
                    var number = (byte)cbLineWidth.SelectedItem;

                    // Only 1 to 9 are applied; other values leave the line width unchanged and
                    // skip the redraw.
                    if (number > 0 && number < 10)  // supports 1-9
                    {
                        Shoreline_Tracer_Library.ClassShorelineTracerData.LineWidth = number;

                        Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                        await RedrawAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Sets line color drawn between points
        /// </summary>
        private async void Line_Color(object c, RoutedEventArgs _1)
        {
            try
            {
                Shoreline_Tracer_Library.ClassShorelineTracerData.LineColor = Classes.ClassChooseColorDialog.Show(Shoreline_Tracer_Library.ClassShorelineTracerData.LineColor);

                Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                await RedrawAsync();
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.421", "WndClassifier.Line_Color: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the area opacity from the selected combo box value
        /// </summary>
        private async void Area_OpacityChanged(object c, SelectionChangedEventArgs _1)
        {
            if (IsReady)
            {
                if (cbAreaOpacity.SelectedIndex > -1)
                {
                    // The items are read as strings and parsed; text that does not parse, or a
                    // value outside 0.1 to 1, is ignored.
                    if (double.TryParse((string)cbAreaOpacity.SelectedItem, out var number))
                    {
                        if (0.1 <= number && number <= 1)
                        {
                            Shoreline_Tracer_Library.ClassShorelineTracerData.AreaOpacity = number;

                            Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                            await RedrawAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the area color; a transparent choice resets it to the default area color
        /// </summary>
        private async void Area_Color(object c, RoutedEventArgs _1)
        {
            try
            {
                var color = Shoreline_Tracer_Library.ClassShorelineTracerData.AreaColor;

                color = Shoreline_Tracer.Classes.ClassChooseColorDialog.Show(color);

                // A fully transparent pick, whether all-zero ARGB or the named Transparent, is
                // read as reset and replaced by LANDA.
                if (color == Color.FromArgb(0, 0, 0, 0) || color == Colors.Transparent)
                {
                    Shoreline_Tracer_Library.ClassShorelineTracerData.AreaColor = Shoreline_Tracer_Library.ClassShorelineTracerData.LANDA;
                }
                else
                {
                    Shoreline_Tracer_Library.ClassShorelineTracerData.AreaColor = color;
                }

                Shoreline_Tracer_Library.ClassShorelineTracerData.IsModified = true;
                await RedrawAsync();
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.422", "WndClassifier.Area_Color: " + ex.Message);
            }
        }
        #endregion

        #region Zoom options (apply to all views)

        /// <summary>
        /// Zoom in and center plot on canvas coordinates.  Icon:  magnifying glass (+) plus sign. 
        /// </summary> 
        private async void Zoom_Zi(object c, RoutedEventArgs _0)
        {
            // Scale may step to MaxScale + 1 here because the check allows equality; the checked
            // cast throws rather than wrapping if the sum passes 255.
            if (MP.Scale <= Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale)
                await SetPlotScale(checked((byte)(MP.Scale + 1)), true);
        }
        /// <summary>
        /// Zoom out and center plot on canvas coordinates.  Icon:  magnifying glass (-) minus sign. 
        /// </summary>
        private async void Zoom_Zo(object c, RoutedEventArgs _0)
        {
            // The zero guard keeps the byte from going below 0; without it the checked cast would
            // throw on Scale - 1.
            if (0 < MP.Scale)
                await SetPlotScale(checked((byte)(MP.Scale - 1)), true);
        }

        /// <summary>
        /// Zoom to rectangle -- click and drag to zoom in on a region.  Icon:  magnifying glass with a left mouse button style selection rectangle.
        /// </summary>
        private void Zoom_ZR(object c, RoutedEventArgs _1)
        {
            // ZR toggles region zoom mode; the rectangle itself is made by the mouse handlers
            // while ZR is true.
            ZR = !ZR;

            if (ZR)
            {
                bnZR.Background = Brushes.Cyan;
                canvasZR.Background = Brushes.Cyan;
                SetStatus("Create the region zoom-in rectangle . . .");
                UpdateZoomControls();
            }
            else
            {
                HideZR();
            }
        }

        /// <summary>
        /// With reset false, the rectangle and cursor text are hidden but region zoom mode and its
        /// cyan button stay on.
        /// </summary>
        private void HideZR(bool reset = true)
        {
            UpdateZoomControls();
            ShowMouseCursorText(null, null, false);

            zoomRectangle.Visibility = Visibility.Hidden;
            // The rectangle is removed from the canvas as well as hidden, so it can be added again
            // on the next region zoom.
            canvasVertical.Children.Remove(zoomRectangle);

            if (reset)
            {
                bnZR.Background = Brushes.LightGreen;
                canvasZR.Background = null;
                ZR = false;
            }
            SetStatus("ready");
        }


        /// <summary>
        /// Zoom to previous region
        /// </summary>
        private async void Zoom_ZO(object c, RoutedEventArgs _1)
        {
            // An empty stack only refreshes the controls and redraws.
            if (zoomStack.Count > 0)
            {
                var d = zoomStack.Pop();

                // The center is set before the scale, so the scale is applied at the restored
                // center; false passed to SetPlotScale differs from true in the zoom buttons.
                SetPlotCenter(d.Lat, d.Lon);
                await SetPlotScale(d.Z, false);
            }
            UpdateZoomControls();

            // A short delay before the full redraw, which runs after the zoom controls are
            // updated.
            await Shoreline_Tracer_Library.ClassGlobal.DelayFor("@D01.423", 9);

            await RedrawAllAsync();
        }

        /// <summary>
        /// Zoom clear the stack and reset to orginal center and zoom value stored in the stack
        /// </summary>
        private async void Zoom_ZC(object c, RoutedEventArgs _1)
        {
            await ZoomClear();
        }
        /// <summary>
        /// Pops every saved view in turn, so the plot ends on the oldest entry, the view before the
        /// first zoom; an empty stack does nothing, not even a redraw.
        /// </summary>
        private async Task ZoomClear()
        {
            if (zoomStack.Count > 0)
            {
                while (zoomStack.Count > 0)
                {
                    var d = zoomStack.Pop();

                    SetPlotCenter(d.Lat, d.Lon);
                    await SetPlotScale(d.Z, false);
                    UpdateZoomControls();
                }
                UpdateZoomControls();

                await Shoreline_Tracer_Library.ClassGlobal.DelayFor("@D01.424", 9);

                await RedrawAllAsync();
            }
        }

        #endregion

        #endregion
    }
}
