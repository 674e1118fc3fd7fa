/*
 * Handles left clicks and wheel turns on the map plot. The left-button handler tests the window's
 * modes in a fixed priority order and stops at the first match: training-image placement,
 * double-click recentering, the start of a zoom rectangle or shape, macro or micro trace status,
 * and the start of training-image tracing. If none of these match, the click becomes a
 * shoreline-trace or sample coordinate and is drawn as a dot on the overlay canvas. The wheel
 * handler moves the map scale one level per notch, kept within 0 to MaxScale.
 */
using Microsoft.ML.Data;
using Microsoft.Web.WebView2.Core;
using Shoreline_Tracer_Library;
using System;
using System.Media;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Shoreline_Tracer
{
	/// <summary>
	/// Display a Homemade Microsoft Bing Map using the Mercator Projection
	/// Tile coordinates are 256x256 
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Gets the (x:0-255,y:0-255) of the model mouse click
		/// Changed the mouse down to a mouse left button down!
		/// </summary>
		/// <param name="c"></param>
		/// <param name="e"></param>
		private void Plot_MouseLeftButtonDown(object c, MouseButtonEventArgs e)
		{
			try
			{
				// Reset before any branch runs, so every early return below still leaves
				// ShouldTerminate false.
				ShouldTerminate = false;

				// While a model class image location is being chosen, plot clicks are ignored
				// completely.
				if (SelectModelClassImageLocation)
					return;

				if (CreateTrainingImageMode == TRACESHORELINE.ClickTrainingImageLocations)
				{
					Point p = e.GetPosition(canvasVertical);
					plotXY.Text = $"({((int)p.X)},{((int)p.Y)})";

					_ = ShowMouseCursorText(null, null, false);

					try
					{
						// SetScanR must run first because CreateRenderedImage reads the iScanR
						// rectangle that it sets. Any exception here just ends the click.
						SetScanR(p.X, p.Y);

						if (!CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height))
							return;

						if (ImageTraceType == ImageTraceType.W1 || ImageTraceType == ImageTraceType.S1 || ImageTraceType == ImageTraceType.L1)
						{
							return;
						}
					}
					catch
					{
						return;
					}

					return;
				}

				// WPF raises the first press of a double click with ClickCount 1, so that press
				// has already gone through the branches below before this one hides ZR and sets
				// bCenter.
				if (e.ClickCount == 2)
				{
					HideZR(true);
					bCenter = true;
					ShouldTerminate = false;
					return;
				}

				if (ZR || ImageShape == IMAGESHAPE.Rectangle || ImageShape == IMAGESHAPE.Triangle || ImageShape == IMAGESHAPE.Diamond || ImageShape == IMAGESHAPE.Ellipse)
				{
					// The start corner is stored as a rotated position, so a zoom rectangle or
					// shape starts where the user sees the click on the rotated view.
					zoomP1 = GetRotatedPosition(e, canvasVertical);
					return;
				}

				if (ImageTraceType == ImageTraceType.MacroTrace)
				{
					// Unlike the OVERWRITE and Samples branches, the point here is read from
					// canvasTiles without rotation correction.
					if (e.LeftButton == MouseButtonState.Pressed)
						MousePoint = e.GetPosition(canvasTiles);

					WndFindMacroModels.tbStatus.Text = $"Traced points {MacroTrainingImageList.Count}";
					return;
				}

				if (ImageTraceType == ImageTraceType.MicroTrace)
				{
					if (e.LeftButton == MouseButtonState.Pressed)
						MousePoint = e.GetPosition(canvasTiles);

					WndFindMicroModels.tbStatus.Text = $"Traced points {MicroTrainingImageList.Count}";
					return;
				}

				// The first press in CreateTrainingImage mode only switches to tracing and flags
				// the recording start. No point is added.
				if (CreateTrainingImageMode == TRACESHORELINE.CreateTrainingImage && e.LeftButton == MouseButtonState.Pressed)
				{
					CreateTrainingImageMode = TRACESHORELINE.TracingTrainingImageLocations;
					RecordTraceSelectedImageStart = true;
					return;
				}

				if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.OVERWRITE)
				{
					MousePoint = GetRotatedPosition(e, canvasTiles);

					if (CreateTrainingImageMode == TRACESHORELINE.CreateTrainingImage)
					{
						CreateTrainingImageMode = TRACESHORELINE.TracingTrainingImageLocations;
						RecordTraceSelectedImageStart = true;
						return;
					}

					// Stops when the rotated click does not resolve to a tile position.
					if (!GetTileXYfromWorldPoint(MousePoint, out double tilex, out double tiley))
						return;

					// The fractional tile position is converted to longitude and latitude at the
					// current map scale.
					ClassCoordinate c1 = ClassTiles.TileToWorldPos(tilex, tiley, MP.Scale);

					double px = c1.lon;
					double py = c1.lat;

					// The fractional part of the tile coordinate gives the pixel inside a
					// 256-pixel tile. For example, tilex 12.375 gives 0.375 * 256 = 96. The % 256
					// keeps the value inside a byte.
					int x1 = (int)(256 * (tilex - (int)tilex));
					int y1 = (int)(256 * (tiley - (int)tiley));

					byte bx = (byte)(x1 % 256);
					byte by = (byte)(y1 % 256);

					tilexy.Text = $"({bx},{by})";

					//  Get the lat/lon of the click
					if (ClassShorelineTrace.ShorelineTraceAdd($"{py:F6},{px:F6}"))
					{
						try
						{
							//  Convert it to X, Y using the MD scale used in the display
							byte Scale = GetPlotScale();

							// Converts the stored latitude and longitude back to plot pixels at
							// the display scale. The dot is drawn only when that succeeds and the
							// coordinate was accepted.
							if (DrawingData.GetXY(py, px, Scale, out double Px, out double Py))
							{ 
								{
									Color color = ClassShorelineTracerData.PointColor;
									double Size = ClassShorelineTracerData.PointSize;

									Ellipse ellipse = new()
									{
										Fill = new SolidColorBrush(color),
										Width = Size,
										Height = Size
									};
									// Offsetting by half the size centres the dot on the point.
									// With Size 6 and Px 100, Left becomes 97.
									Canvas.SetLeft(ellipse, Px - (Size / 2));
									Canvas.SetTop(ellipse, Py - (Size / 2));
									canvasOverlay.Children.Add(ellipse);
								}
							}
						}
						catch (Exception ex)
						{
							// If drawing fails, the error is logged, but the coordinate stays
							// added to the trace.
							Log.Write(true, "@E01.408", ex.Message);
						}
					}
				}
				else if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.Samples)
				{
					// Samples mode follows the same steps as OVERWRITE, except that the coordinate
					// goes to ClassSamples and failures use a different log code.
					MousePoint = GetRotatedPosition(e, canvasTiles);

					if (CreateTrainingImageMode == TRACESHORELINE.CreateTrainingImage)
					{
						CreateTrainingImageMode = TRACESHORELINE.TracingTrainingImageLocations;
						RecordTraceSelectedImageStart = true;
						return;
					}

					if (!GetTileXYfromWorldPoint(MousePoint, out double tilex, out double tiley))
						return;

					ClassCoordinate c1 = ClassTiles.TileToWorldPos(tilex, tiley, MP.Scale);

					double px = c1.lon;
					double py = c1.lat;

					int x1 = (int)(256 * (tilex - (int)tilex));
					int y1 = (int)(256 * (tiley - (int)tiley));

					byte bx = (byte)(x1 % 256);
					byte by = (byte)(y1 % 256);

					tilexy.Text = $"({bx},{by})";

					//  Get the lat/lon of the click
					if (ClassSamples.AddCoordinate($"{py:F6},{px:F6}"))
					{
						try
						{
							//  Convert it to X, Y using the MD scale used in the display
							byte Scale = GetPlotScale();

							if (DrawingData.GetXY(py, px, Scale, out double Px, out double Py))
							{
								{
									Color color = ClassShorelineTracerData.PointColor;
									double Size = ClassShorelineTracerData.PointSize;

									Ellipse ellipse = new()
									{
										Fill = new SolidColorBrush(color),
										Width = Size,
										Height = Size
									};
									Canvas.SetLeft(ellipse, Px - (Size / 2));
									Canvas.SetTop(ellipse, Py - (Size / 2));
									canvasOverlay.Children.Add(ellipse);
								}
							}
						}
						catch (Exception ex)
						{
							Log.Write(true, "@E01.409", ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(true, "@E01.410", "Plot_MouseLeftButtonDown: " + ex.Message);
			}
		}

		/// <summary>
		/// Change the Map zoom but don't allow it to go out of range
		/// </summary>
		/// <param name="c"></param>
		/// <param name="e"></param>
		private async void Plot_MouseWheel(object c, MouseWheelEventArgs e)
		{
			// Turning the wheel past either scale limit is ignored.
			if (e.Delta < 0 && MP.Scale == 0)
				return;
			if (e.Delta > 0 && MP.Scale == ClassMercatorProjection.MaxScale)
				return;

			// One wheel notch reports 120. Integer division turns smaller partial deltas into 0,
			// so nothing happens. For example, Delta 240 at scale 5 asks for scale 7.
			int delta = e.Delta / 120;

			if (delta != 0)
			{
				int zoom = MP.Scale + delta;

				// Clamping handles multi-notch deltas that would overshoot a limit.
				if (zoom < 0)
					zoom = 0;
				else if (zoom > ClassMercatorProjection.MaxScale)
					zoom = ClassMercatorProjection.MaxScale;

				await SetPlotScale((byte)zoom, true);
			}
		}
	}
}
