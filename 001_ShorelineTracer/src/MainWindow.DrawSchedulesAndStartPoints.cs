/*
 * Draws map overlays on canvasOverlay for the current view. These are the calibration land
 * rectangle with corner dots, schedule shoreline traces with their start and stop points, red
 * links between schedule start points, the current start point with its proximity circle and
 * direction line, the resume-tracing direction, and training image locations. Positions come from
 * DrawingData.GetXY or ClassTiles.WorldToTilePos at MP.Scale. Most draw steps catch exceptions and
 * log them with an error code. Shapes held by other objects are added only when not already
 * children. Each ClassShorelineTrace or ClassShorelineTracerData Load replaces shared state that
 * later draw calls read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

using Shoreline_Tracer;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;

using Point = System.Windows.Point;

namespace Shoreline_Tracer
{
	// *==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==** 
	// *==**            class MainWindow     
	// *==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==**==** 
	public partial class MainWindow : Window
	{
		#region Private Methods

		/// <summary>
		/// Runs only while the calibration settings window is visible. It positions the
		/// ClassCalibration rectangle, then builds a fresh Path from GetRectangleShape and marks
		/// its vertices with red dots.
		/// </summary>
		private void DrawCalibrationRectangle()
		{
			if (WndCalibrationSettings.IsVisible)
			{
				// recalculate the rectangle points
				Rectangle rectangle = ClassCalibration.GetRectangle();
				rectangle.Fill = ClassCalibration.GetLandColor();
				rectangle.Opacity = ClassCalibration.LandOpacity;
				// WPF throws when an element that already has a parent is added again, so the same
				// rectangle instance is added only on the first redraw.
				if (!canvasOverlay.Children.Contains(rectangle))
				{
					canvasOverlay.Children.Add(rectangle);
				}

				double x;
				double y;
				// The rectangle is anchored at lat 0, lon 0. Its left edge is at x and its bottom
				// edge at y, because the top is y minus the height. For example, GetXY giving
				// (400, 300) with Height 120 puts the top at 180. If GetXY fails, the rectangle
				// keeps its previous position.
				if (DrawingData.GetXY(0,0, MP.Scale, out x, out y))
				{
					Canvas.SetTop(rectangle, y - rectangle.Height);
					Canvas.SetLeft(rectangle, x);
				}

				// the whole calibration rectangle could not be drawn on the background tile image, so best if it is
				// drawn here, in the canvasOverlay.

				try
				{
					// Cancellation is checked before any work and again per point, so a stopped
					// redraw adds no partial outline.
					if (ShouldTerminate || IsCancelled()) return;

					bool first = true;
					byte scale = MP.Scale;
					ClassTilePosition tilePos;

					// The view centre offsets turn tile coordinates into canvas pixels, so every
					// point in the loop uses the same offset.
					double viewCenterX = DrawingData.GetViewCenterX();
					double viewCenterY = DrawingData.GetViewCenterY();

					var pathFigure = new System.Windows.Media.PathFigure();
					var pathFigureCollection = new System.Windows.Media.PathFigureCollection();
					var pathSegmentCollection = new System.Windows.Media.PathSegmentCollection();

					Brush brush = ClassCalibration.GetLandColor();
					// Shoreline CALIBRATION RECTANGLE
					// must create this every time - can't be reused

					foreach (Point p in ClassCalibration.GetRectangleShape())
					{
						if (ShouldTerminate || IsCancelled()) return;

						try
						{
							double lat = p.Y;
							double lon = p.X;

							tilePos = ClassTiles.WorldToTilePos(lat, lon, scale, false);

							// Each tile is 256 pixels wide. For example, tilePos.X 3 with
							// viewCenterX -500 gives mapX 268.
							double mapX = 256 * tilePos.X + viewCenterX;
							double mapY = 256 * tilePos.Y + viewCenterY;

							Point point = new Point(mapX, mapY);

							// The first shape point becomes the figure's StartPoint and each later
							// one becomes a stroked LineSegment, so the outline follows the order
							// GetRectangleShape yields.
							if (first)
							{
								pathFigure.StartPoint = point;
								first = false;
							}
							else
							{
								pathFigure.Segments.Add(new LineSegment { Point = point, IsStroked = true });
							}
						}
						catch (Exception ex)
						{
							// A conversion failure on any point logs the error and abandons the
							// whole outline before anything is added to the canvas.
							Log.Write(true, "@E01.037", ex.Message);
							return;
						}
					}

					// The figure is kept only when it has at least one segment, meaning two or
					// more points. Freezing makes it unmodifiable.
					if (pathFigure.Segments.Count > 0)
					{
						pathFigureCollection.Add(pathFigure);

						if (pathFigure.CanFreeze)
						{
							pathFigure.Freeze();
						}
					}

					var pathGeometry = new System.Windows.Media.PathGeometry
					{
						Figures = pathFigureCollection
					};

					// The Path is filled with the land colour at full opacity. It is created on
					// every call, as the comment above requires.
					var pathCalibrationRectangle = new System.Windows.Shapes.Path
					{
						Stroke = System.Windows.Media.Brushes.LightGray,
						Data = pathGeometry,
						Fill = brush,
						Opacity = 1
					};

					canvasOverlay.Children.Add(pathCalibrationRectangle);

					// Now display dots at the start of each segment
					var redBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
					// Dots are 3 pixels across, and half the diameter is subtracted so each dot is
					// centred on its vertex.
					double diameter = 3;

					foreach (var pf in pathFigureCollection)
					{
						if (ShouldTerminate || IsCancelled()) break;

						double tX = pf.StartPoint.X;
						double tY = pf.StartPoint.Y;

						var ellipse = new Ellipse
						{
							Height = diameter,
							Width = diameter,
							Fill = redBrush
						};

						Canvas.SetLeft(ellipse, tX - diameter / 2);
						Canvas.SetTop(ellipse, tY - diameter / 2);

						canvasOverlay.Children.Add(ellipse);

						// For each segment in figure create dot
						foreach (var ps in pf.Segments)
						{
							if (ShouldTerminate || IsCancelled()) break;

							// The cast holds because the figure receives only LineSegments.
							Point pxy = ((LineSegment)ps).Point;
							double ex = pxy.X;
							double ey = pxy.Y;

							// Segment end dots are skipped when they are off the tiles canvas or
							// repeat the last drawn dot. tX and tY advance only when a dot is
							// drawn, so duplicates are compared against the previous visible dot.
							if (ex < 0) continue;
							if (ey < 0) continue;

							if (ex == tX && ey == tY) continue;
							if (ex > this.canvasTiles.ActualWidth) continue;
							if (ey > this.canvasTiles.ActualHeight) continue;

							tX = ex;
							tY = ey;

							ellipse = new Ellipse
							{
								Height = diameter,
								Width = diameter,
								Fill = redBrush
							};

							Canvas.SetLeft(ellipse, ex - diameter / 2);
							Canvas.SetTop(ellipse, ey - diameter / 2);

							canvasOverlay.Children.Add(ellipse);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Write(true, "@E01.038", ex.Message);
				}

				// The status text is cleared after drawing, including after a logged failure, but
				// not after the early cancellation returns.
				SetStatus("");
			}
		}

		/// <summary>
		/// Works in three phases while the schedules window is visible. It first draws the selected
		/// shoreline and its start point. If DrawScheduleShorelines or DrawScheduleStartPoints is
		/// set, it then draws every schedule entry, and finally draws the selected entry again so
		/// it ends as the loaded trace.
		/// </summary>
		private void DrawAllScheduleShorelines()
		{
			if (ShouldTerminate || IsCancelled()) return;
			
			if (WndSchedules.IsVisible)
			{
				// totalKilometers is reset before any trace in this pass is drawn.
				totalKilometers = 0;
					
				ClassScheduleShoreline? cs = ClassSchedules.GetSelectedShoreline();
				string filePath;

                // The first phase is skipped while tracing, when nothing is selected, or while the
                // return paths window is open.
                if (!ClassData.IsTracing && cs is not null && !WndDocuments.WndReturnPaths.IsVisible)
				{
					if (File.Exists(filePath = cs.FilePath))
					{
						// The trace is reloaded only when another file is loaded, so repeated
						// redraws of the same selection do not re-read it.
						if (ClassShorelineTrace.ShorelineFile != filePath)
						{
							try
							{
								ClassShorelineTrace.Load(this, filePath);
							}
							catch (Exception ex)
							{
								Log.Write(true, "@E01.039", "DrawAllScheduleShorelines: Could not load the shoreline trace. " + ex.Message);
							}
						}

						// The start point is looked up in three places: the loaded trace, then the
						// companion file, then coordinates parsed from the entry's FileName. The
						// companion path replaces every ".csv" in the path with ".stdf", so
						// "C:\t\a.csv" becomes "C:\t\a.stdf".
						if (ClassShorelineTrace.GetStartPointLatLon(out double lat, out double lon, out double angle))
						{
							try
							{
								DrawStartPoint(new ClassShorelineStartPoint(lat, lon));
							}
							catch (Exception ex)
							{
								Log.Write(true, "@E01.040", $"DrawAllScheduleShorelines: Could not draw the start-point '({lat:F6},{lon:F6})'. {ex.Message}");
							}
						}
						else
						{
							string fileSTDF = filePath.Replace(".csv", ".stdf");
							if (File.Exists(fileSTDF))
							{
								try
								{
									ClassShorelineTracerData.Load(fileSTDF);
									DrawStartPoint(ClassShorelineTracerData.StartPoint);
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.041", "DrawAllScheduleShorelines: " + ex.Message);
								}
							}
							else 
							{ 
								// This third source parses coordinates from the selected entry's
								// FileName instead of reading any file.
								if (ClassGlobal.GetLatLon(ClassSchedules.GetSelectedShoreline().FileName, out lat, out lon))
								{
									try
									{
										DrawStartPoint(new ClassShorelineStartPoint(lat, lon));
									}
									catch (Exception ex)
									{
										Log.Write(true, "@E01.042", $"DrawAllScheduleShorelines: Could not draw the start-point '({lat:F6},{lon:F6})'. {ex.Message}");
									}
								}
								else
								{ 
									Log.Write(true, "@E01.043", "DrawAllScheduleShorelines: Could not draw the start-point: '" + filePath + "'");
								}
							}
						}

						try
						{
							// DrawShorelineTrace draws whatever trace ClassShorelineTrace
							// currently holds.
							DrawShorelineTrace();
						}
						catch (Exception ex)
						{
							Log.Write(true, "@E01.044", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
						}
					}
				}

				// The second phase visits entries in the key order of ClassSchedules.Shorelines.
				// Each Load replaces the shared trace, so every DrawShorelineTrace call draws the
				// entry just loaded.
				if (DrawScheduleShorelines || DrawScheduleStartPoints)
				{
					ClassScheduleShoreline? csCurrentShoreline = ClassSchedules.GetSelectedShoreline();

					foreach (string key in ClassSchedules.Shorelines.Keys)
					{
						if (File.Exists(filePath = ClassSchedules.Shorelines[key].FilePath))
						{
							try
							{
								ClassShorelineTrace.Load(this, filePath);
							}
							catch (Exception ex)
							{
								Log.Write(true, "@E01.045", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
								// When a load fails, the entry's trace and start point are both
								// skipped.
								continue;
							}

							if (DrawScheduleShorelines)
							{
								try
								{
									DrawShorelineTrace();
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.046", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
									continue;
								}
							}

							if (DrawScheduleStartPoints)
							{
								try
								{
									string fileStartPoint = filePath.Replace(".csv", ".stdf");

									this.WndWebView.ClearDownloadCounts();

									// A failed .stdf load is swallowed, so the outer catch reports
									// only errors from DrawStartPoint. Those errors are both
									// logged and shown in a message box.
									try
									{
										ClassShorelineTracerData.Load(fileStartPoint);
									}
									catch (Exception) {;}

									DrawStartPoint(ClassShorelineTracerData.StartPoint);
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.047", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
									MB.OK(this, $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'", "E01.038");
								}
							}
						}
						else if (ClassSchedules.Shorelines[key].IsStopPoint)
						{
							if (ClassGlobal.GetLatLon(key, out double lat, out double lon))
							{
								ClassShorelineStopPoint stop = new(lat, lon);
								try
								{
									DrawStopPoint(stop, DrawScheduleStartPoints);
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.048", ex.Message);
								}
							}
							else
							{
								Log.Write(true, "@E01.049", "DrawAllScheduleShorelines: Could not find the start-point (lat,lon) in file: '" + filePath + "'");
							}
						}
					}

					// The selected entry is loaded and drawn last, so its shapes are added after
					// all others and it remains the loaded trace afterwards. A load or trace
					// failure here ends the method.
					if (csCurrentShoreline is not null)
					{
						if (File.Exists(filePath = csCurrentShoreline.FilePath))
						{
							try
							{
								ClassShorelineTrace.Load(this, filePath);
							}
							catch (Exception ex)
							{
								Log.Write(true, "@E01.050", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
								return;
							}

							if (DrawScheduleShorelines)
							{
								try
								{
									DrawShorelineTrace();
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.051", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
									return;
								}
							}

							if (DrawScheduleStartPoints)
							{
								try
								{
									string fileStartPoint = filePath.Replace(".csv", ".stdf");

									this.WndWebView.ClearDownloadCounts();

									try
									{
										ClassShorelineTracerData.Load(fileStartPoint);
									}
									catch (Exception) {;}

									DrawStartPoint(ClassShorelineTracerData.StartPoint);
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.052", $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'");
									MB.OK(this, $"DrawAllScheduleShorelines: {ex.Message} '{filePath}'", "E01.038");
								}
							}
						}
						else if (csCurrentShoreline.IsStopPoint)
						{
							// Here the coordinates come from the selected entry's FileName, as in
							// the key-based stop point branch above.
							if (ClassGlobal.GetLatLon(csCurrentShoreline.FileName, out double lat, out double lon))
							{
								ClassShorelineStopPoint stop = new(lat, lon);
								try
								{
									DrawStopPoint(stop, DrawScheduleStartPoints);
								}
								catch (Exception ex)
								{
									Log.Write(true, "@E01.053", ex.Message);
								}
							}
							else
							{
								Log.Write(true, "@E01.054", "DrawAllScheduleShorelines: Could not find the start-point (lat,lon) in file: '" + filePath + "'");
							}
						}
					}
				}
			}
		}
        /// <summary>
        /// Draws a red 12-pixel ring at each schedule start point and a red 3-pixel line from each
        /// point to the next, in key order. fromX and fromY carry the previous point. For example,
        /// A at (100,100) then B at (200,150) draws rings at A and B, a line from A to B, and B
        /// becomes the next line's start.
        /// </summary>
        private void DrawScheduleStartPointSequence()
		{
			if (ShouldTerminate || IsCancelled()) return;

			if (WndSchedules.IsVisible && DrawSchedulePointSequence && ClassSchedules.StartPointCoordinates.Count > 0)
			{
				bool first = true;
				double fromX = 0;
				double fromY = 0;

				foreach (string key in ClassSchedules.StartPointCoordinates.Keys)
				{
					try
					{
						ClassCoordinate? c = ClassSchedules.StartPointCoordinates[key];
						// A null coordinate is skipped without changing first or the previous
						// point, so the chain joins the points on either side of it.
						if (c is null) continue;

						int scale = this.MP.Scale;
						double lat = c.lat;
						double lon = c.lon;

						if (first)
						{
							Ellipse ellipse;

							if (DrawingData.GetXY(lat, lon, scale, out fromX, out fromY))
							{
								// draw the ellipse
								ellipse = new()
								{
									Stroke = System.Windows.Media.Brushes.Red,
									StrokeThickness = 5,
									Width = 12,
									Height = 12
								};

								// Subtracting half the 12-pixel width centres the ring on the
								// point.
								Canvas.SetTop(ellipse, fromY - ellipse.Width / 2);
								Canvas.SetLeft(ellipse, fromX - ellipse.Width / 2);

								if (!canvasOverlay.Children.Contains(ellipse))
								{
									canvasOverlay.Children.Add(ellipse);
								}
							}

							first = false;
						}
						else
						{
							// draw ellipse
							double X;
							double Y;

							if (DrawingData.GetXY(lat, lon, scale, out X, out Y))
							{
								// draw the ellipse
								Ellipse ellipse = new()
								{
									Stroke = System.Windows.Media.Brushes.Red,
									StrokeThickness = 5,
									Width = 12,
									Height = 12
								};

								Canvas.SetTop(ellipse, Y - 6); 
								Canvas.SetLeft(ellipse, X - 6);
								
								if(!canvasOverlay.Children.Contains(ellipse))
								{
									canvasOverlay.Children.Add(ellipse);
								}
							}

							// draw line
							Line line = new()
							{
								X1 = fromX,
								Y1 = fromY,
								X2 = X,
								Y2 = Y,
								Stroke = System.Windows.Media.Brushes.Red,
								StrokeThickness = 3
							};

							// The previous point advances so the next line starts where this one
							// ended.
							fromX = X;
							fromY = Y;

							canvasOverlay.Children.Add(line);
						}
					}
					catch (Exception ex)
					{
						Log.Write(true, "@E01.055", ex.Message);
					}
				}
			}
		}
        /// <summary>
        /// Returns at once when schedule shorelines are being drawn. With the draw-stop-point box
        /// checked, it draws the entry after the selected one as a path-only stop point. For keys
        /// [a, b, c], selecting b uses c, and selecting c draws nothing.
        /// </summary>
        private void DrawShorelineStartPointList() 
		{
			if (ShouldTerminate || IsCancelled() || DrawScheduleShorelines) return;

			if (WndSchedules.IsVisible)
			{
				if (WndSchedules.xbDrawStopPoint.IsChecked.Value)
				{
					ClassScheduleShoreline? cs = ClassSchedules.GetSelectedShoreline();

					if (cs is not null)
					{
						List<string> keys = ClassSchedules.Shorelines.Keys.ToList<string>();

						for (int i = 0; i < keys.Count; i++)
						{
							if (keys[i] == cs.FileName && (i + 1) < keys.Count)
							{
								// The search stops without drawing when the next key cannot be
								// parsed into coordinates.
								if (!ClassGlobal.GetLatLon(keys[i+1], out double lat, out double lon)) break;

								DrawStopPoint(new ClassShorelineStopPoint(lat, lon), drawPathOnly: true);
								break;
							}
						}
					}
				}
			}

			// These two start point lists are drawn whether or not the schedules window is
			// visible.
			if (DrawShorelineStartPoints)
			{ 
				DrawStartPoints(ClassShorelineTrace.ShorelineStartPointList);
			}

			if (ClassGlobal.DrawAllStartPoints)
			{
				DrawStartPoints(ClassGlobal.StartPointList);
			}

			return;
		}
		/// <summary>
		/// In calibration mode, draws the ClassCalibration start point with angle 0, which points
		/// straight up. Otherwise it draws ClassShorelineTracerData.StartPoint. The marker,
		/// proximity circle and direction line are shapes owned by that start point object.
		/// </summary>
		private void DrawShorelineStartPoint() 
		{
			if (ShouldTerminate || IsCancelled() || DrawScheduleShorelines) return;
			if (WndDocuments.WndReturnPaths.IsVisible) return;

			if (ClassShorelineTracerData.ShouldDrawStartPoint || ClassMode.Current == MODE.Calibration)
			{ 
				try
				{
					double lat;
					double lon;
					ClassShorelineStartPoint? csp;

					if (ClassMode.Current == MODE.Calibration)
					{
						if (ClassCalibration.StartPoint is null) return;

						lat = ClassCalibration.StartPoint.Lat;
						lon = ClassCalibration.StartPoint.Lon;
						csp = new ClassShorelineStartPoint(lat, lon) { Angle = 0 };
					}
					else
					{
						if (ClassShorelineTracerData.StartPoint is null) return;

						csp = ClassShorelineTracerData.StartPoint;
					}

					lat = csp.Lat;
					lon = csp.Lon;

					int scale = MP.Scale;

					if (DrawingData.GetXY(lat, lon, scale, out double x, out double y))
					{
						// A point off the tiles canvas ends the method and leaves any earlier
						// shapes where they were.
						if (x < 0) return;
						if (y < 0) return;
						if (x > this.canvasTiles.ActualWidth) return;
						if (y > this.canvasTiles.ActualHeight) return;

						Canvas.SetTop(csp.Ellipse, y - csp.Ellipse.Width / 2);
						Canvas.SetLeft(csp.Ellipse, x - csp.Ellipse.Height / 2);

						if (!canvasOverlay.Children.Contains(csp.Ellipse))
						{
							canvasOverlay.Children.Add(csp.Ellipse);
						}

						// The proximity circle is drawn outside calibration mode, and only when
						// StartProximity exceeds the marker width. Its diameter is twice
						// StartProximity. For example, 30 gives a 60-pixel circle whose top-left
						// corner is at (x-30, y-30).
						if (ClassMode.Current != MODE.Calibration && ClassShorelineTracerData.StartProximity > csp.Ellipse.Width)
						{
							int twice = 2 * ClassShorelineTracerData.StartProximity;
							// The circle is resized only when the proximity has changed.
							if (twice != csp.Proximity.Width)
							{
								csp.Proximity.Height = twice;
								csp.Proximity.Width = twice;
							}

							Canvas.SetTop(csp.Proximity, y - twice / 2);
							Canvas.SetLeft(csp.Proximity, x - twice / 2);

							if (!canvasOverlay.Children.Contains(csp.Proximity))
							{
								canvasOverlay.Children.Add(csp.Proximity);
							}

							// The stop point label sits 40 pixels above and 20 pixels left of the
							// point. For an ordinary start point, the label is removed.
							if (csp.IsStopPoint)
							{
								Canvas.SetTop(this.tbTracingStopPoint, y - 40);
								Canvas.SetLeft(this.tbTracingStopPoint, x - 20);

								if (!canvasOverlay.Children.Contains(this.tbTracingStopPoint))
								{
									canvasOverlay.Children.Add(this.tbTracingStopPoint);
								}
							}
							else 
							{ 
								canvasOverlay.Children.Remove(this.tbTracingStopPoint); 
							}
						}

						// The direction line is shown in calibration mode, or while fewer than two
						// points are traced and the angle is a normal number. NaN, infinity, zero
						// and subnormal angles hide it.
						if (ClassMode.Current == MODE.Calibration ||
							(ClassShorelineTrace.Shoreline.Points.Count < 2 && double.IsNormal(csp.Angle))
							)
						{
							// The line is at least 50 pixels long. The angle is in degrees
							// clockwise from straight up, and cos is subtracted because canvas y
							// grows downwards. For example, 90 degrees with length 50 gives an end
							// at (x+50, y), and 0 degrees gives (x, y-50).
							double lineLength = Math.Max(50.0, ClassShorelineTracerData.StartProximity);
							double D2R = Math.PI / 180;

							double sinAngle = Math.Sin(D2R * csp.Angle); // dLon
							double cosAngle = Math.Cos(D2R * csp.Angle); // dLat

							csp.Line.X1 = x;
							csp.Line.Y1 = y;
							csp.Line.X2 = x + lineLength * sinAngle;
							csp.Line.Y2 = y - lineLength * cosAngle;

							if (!canvasOverlay.Children.Contains(csp.Line))
							{
								canvasOverlay.Children.Add(csp.Line);
							}
						}
						else
						{
							// Removing the line hides it once two or more points are traced or the
							// angle is not a normal number.
							canvasOverlay.Children.Remove(csp.Line);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Write(true, "@E01.056", ex.Message);
				}
			}
		}
		/// <summary>
		/// Never draws in calibration mode. While the schedules window is visible, only the
		/// selected stop point entry is drawn, with coordinates parsed from its FileName. The
		/// method then returns without using the tracer data stop point.
		/// </summary>
		private void DrawShorelineStopPoint()
		{
			if (ClassMode.Current == MODE.Calibration) return;

			if (WndSchedules.IsVisible)
			{
				ClassScheduleShoreline? cs = ClassSchedules.GetSelectedShoreline();

				if (cs is not null && cs.IsStopPoint && ClassGlobal.GetLatLon(cs.FileName, out double lat, out double lon))
				{
					ClassShorelineStopPoint? stop = new(lat, lon);
					try
					{
						DrawStopPoint(stop, drawPathOnly: false);
					}
					catch (Exception ex)
					{
						Log.Write(true, "@E01.057", ex.Message);
					}
				}

				return;
			}

			// Outside the schedules window, the tracer data stop point is drawn when its flag is
			// set.
			if (ClassShorelineTracerData.ShouldDrawStopPoint)
			{ 
				try
				{
					DrawStopPoint(ClassShorelineTracerData.StopPoint, drawPathOnly: false);
				}
				catch (Exception ex)
				{
					Log.Write(true, "@E01.058", ex.Message);
				}
			}
		}
		/// <summary>
		/// Nothing is drawn for a closed shoreline, in calibration mode, while classifying or while
		/// a schedule runs. A NaN ResumeTracingAngle also means no direction is shown.
		/// </summary>
		private void DrawShorelineResumeDirection()
		{
			if (ShouldTerminate || IsCancelled()) return;
			if (ClassShorelineTrace.Shoreline.IsClosed()) return;
			if (ClassMode.Current == MODE.Calibration) return;
			if (ClassData.IsClassifying) return;
			if (WndSchedules.IsStarted) return;

			try
			{ 
				double angle = ClassShorelineTracerData.ResumeTracingAngle;
			
				if (!double.IsNaN(angle))
				{ 
					int count = ClassShorelineTrace.Shoreline.Points.Count;

					if (count > 1)
					{
						int scale = MP.Scale;
						// Points are stored as "lat, lon" text, so the last one is split and
						// trimmed and must give exactly two parts. For example, "51.5, -0.12"
						// gives lat 51.5 and lon -0.12.
						string[] tmp = ClassShorelineTrace.Shoreline.Points[count - 1].Split(',', StringSplitOptions.TrimEntries);

						if (tmp.Length == 2 && ClassGlobal.GetLatLon(tmp[0], tmp[1], out double lat, out double lon) && 
							DrawingData.GetXY(lat, lon, scale, out double x, out double y))
						{
							if (x < 0) return;
							if (y < 0) return;
							if (x > this.canvasTiles.ActualWidth) return;
							if (y > this.canvasTiles.ActualHeight) return;

							// The line geometry matches the start point direction line: at least
							// 50 pixels, with the angle measured clockwise from up.
							double lineLength = Math.Max(50.0, ClassShorelineTracerData.StartProximity);
							double D2R = Math.PI / 180;
							double sinAngle = Math.Sin(D2R * angle); // dLon
							double cosAngle = Math.Cos(D2R * angle); // dLat

							// The shoreline's single ResumeLine is reused, so each call moves that
							// line rather than adding another.
							Line line = ClassShorelineTrace.Shoreline.ResumeLine;
							line.StrokeThickness = 3;
							line.X1 = x;
							line.Y1 = y;
							line.X2 = x + lineLength * sinAngle;
							line.Y2 = y - lineLength * cosAngle;

							if (!canvasOverlay.Children.Contains(line))
							{
								canvasOverlay.Children.Add(line);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(true, "@E01.059", ex.Message);
			}
		}
		/// <summary>
		/// Draws nothing while shoreline images are being created or when all three point lists are
		/// empty. The option is taken from the selected-locations box first and falls back to the
		/// other box.
		/// </summary>
		private void DrawTracedTrainingImageLocations()
		{
			if (this.CreateTrainingImageMode != TRACESHORELINE.CreatingShorelineImages)
			{
				if (this.TrainingImagePointsW.List.Count > 0 || this.TrainingImagePointsS.List.Count > 0 || this.TrainingImagePointsL.List.Count > 0)
				{
					// first try to find a locations-selection in this window
					string? option;
					// A null selection casts to null, which differs from "none". The option then
					// becomes null and matches no branch below, so nothing is drawn.
					if ((string)WndTrainer.cbSelectedTrainingImageLocations.SelectedItem != "none")
					{
						option = (string)WndTrainer.cbSelectedTrainingImageLocations.SelectedItem;
					}
					else if ((string)WndTrainer.cbTrainingImageLocations.SelectedItem != "none")
					{
						option = (string)WndTrainer.cbTrainingImageLocations.SelectedItem;
					}
					else
					{
						return; // neither of these selectors are used
					}

					// "all" draws the W, S and L lists in that order. Any value other than these
					// four draws nothing.
					if (option == "all")
					{
						DrawTrainingImageLocations(this.TrainingImagePointsW.List);
						DrawTrainingImageLocations(this.TrainingImagePointsS.List);
						DrawTrainingImageLocations(this.TrainingImagePointsL.List);
					}
					else if (option == "W")
					{
						DrawTrainingImageLocations(this.TrainingImagePointsW.List);
					}
					else if (option == "S")
					{
						DrawTrainingImageLocations(this.TrainingImagePointsS.List);
					}
					else if (option == "L")
					{ 
						DrawTrainingImageLocations(this.TrainingImagePointsL.List);
					}
				}
			}
		}
		#endregion
	}
}
