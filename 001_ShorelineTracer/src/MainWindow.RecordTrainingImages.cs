#define USE_MODEL_EVALUATION_TO_FILTER_ONLY_CERTAIN_IMAGE_SCALE

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Windows.Shapes;
using Shoreline_Tracer_Library;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Microsoft.ML;
using Microsoft.AppCenter.Analytics;
using Microsoft.Web.WebView2.Core;
using MessageBox = System.Windows.MessageBox;
using Environment = System.Environment;
using File = System.IO.File;
using DateTime = System.DateTime;
using System.Windows.Threading;
using Task = System.Threading.Tasks.Task;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Application = System.Windows.Application;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {
#pragma warning disable IDE1006, CA1051, CA1822, IDE1006, CA1052

        void RecordTrainingImageLocation(Point p)
        {
            var interval = ClassData.GetClassifierStepSize();

            var dx = p.X - this.MousePoint.X;
            var dy = p.Y - this.MousePoint.Y;

            var distanceToLastPoint = (int)Math.Sqrt(dx * dx + dy * dy);

            if (interval < distanceToLastPoint || RecordTraceSelectedImageStart)
            {
                RecordTraceSelectedImageStart = false;

                this.MousePoint = p;

                Point rp;

                double ptX, ptY;

                double pointSize = ClassShorelineTracerData.PointSize;
                var pointColor = ClassShorelineTracerData.PointColor;

                if (ImageTraceType == ImageTraceType.WSL)
                {
                    var halfWidth = ClassData.ScanWidth / 2 + ClassData.TraceMargin;

                    var point = new Point(p.X - halfWidth, p.Y);

                    string myString;

                    double lat, lon;

                    try
                    {
                        rp = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(point);

                        if (!GetTileXYfromWorldPoint(rp, out ptX, out ptY)) return;

                        var latlon = ClassTiles.TileToWorldPos(ptX, ptY, MP.Scale);
                        lon = latlon.lon;
                        lat = latlon.lat;

                        myString = $"{lat:F6},{lon:F6}";

                        if (!ClassContains.IgnoreCase(TrainingImagePointsW.List, myString))
                        {
                            TrainingImagePointsW.Add(myString);

                            try
                            {
                                Ellipse el = new()
                                {
                                    Fill = new SolidColorBrush(pointColor),
                                    Width = pointSize,
                                    Height = pointSize
                                };

                                Canvas.SetTop(el, point.Y - pointSize / 2);
                                Canvas.SetLeft(el, point.X - pointSize / 2);

                                canvasVertical.Children.Add(el);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E01.155", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log.Write("Plot_MouseMove @RecordTrainingImageLocation: " + ex.Message);
                        return;
                    }

                    var ps = new Point(p.X, p.Y);

                    try
                    {
                        rp = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(ps);

                        if (!GetTileXYfromWorldPoint(rp, out ptX, out ptY)) return;

                        var latlon = ClassTiles.TileToWorldPos(ptX, ptY, MP.Scale);
                        lon = latlon.lon;
                        lat = latlon.lat;

                        myString = $"{lat:F6},{lon:F6}";

                        if (!ClassContains.IgnoreCase(TrainingImagePointsS.List, myString))
                        {
                            TrainingImagePointsS.Add(myString);

                            try
                            {
                                Ellipse el = new()
                                {
                                    Fill = new SolidColorBrush(pointColor),
                                    Width = pointSize,
                                    Height = pointSize
                                };

                                Canvas.SetTop(el, ps.Y - pointSize / 2);
                                Canvas.SetLeft(el, ps.X - pointSize / 2);

                                canvasVertical.Children.Add(el);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E01.156", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("Plot_MouseMove @RecordTrainingImageLocation: " + ex.Message);
                        return;
                    }

                    point = new Point(p.X + halfWidth, p.Y);

                    try
                    {
                        rp = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(point);

                        if (!GetTileXYfromWorldPoint(rp, out ptX, out ptY)) return;

                        var latlon = ClassTiles.TileToWorldPos(ptX, ptY, MP.Scale);
                        lon = latlon.lon;
                        lat = latlon.lat;

                        myString = $"{lat:F6},{lon:F6}";

                        if (!ClassContains.IgnoreCase(TrainingImagePointsL.List, myString))
                        {
                            TrainingImagePointsL.Add(myString);

                            try
                            {
                                Ellipse el = new()
                                {
                                    Fill = new SolidColorBrush(pointColor),
                                    Width = pointSize,
                                    Height = pointSize
                                };

                                Canvas.SetTop(el, point.Y - pointSize / 2);
                                Canvas.SetLeft(el, point.X - pointSize / 2);

                                canvasVertical.Children.Add(el);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E01.157", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log.Write("Plot_MouseMove @RecordTrainingImageLocation: " + ex.Message);
                    }
                }
                else if (ImageTraceType == ImageTraceType.WL)
                {
                    var halfWidth = ClassData.ScanWidth / 2 + ClassData.TraceMargin;

                    var point = new Point(p.X - halfWidth, p.Y);

                    double lat, lon;

                    try
                    {
                        rp = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(point);

                        if (!GetTileXYfromWorldPoint(rp, out ptX, out ptY)) return;

                        var latlon = ClassTiles.TileToWorldPos(ptX, ptY, MP.Scale);
                        lon = latlon.lon;
                        lat = latlon.lat;

                        string myString = $"{lat:F6},{lon:F6}";

                        if (!ClassContains.IgnoreCase(TrainingImagePointsW.List, myString))
                        {
                            TrainingImagePointsW.Add(myString);

                            try
                            {
                                Ellipse el = new()
                                {
                                    Fill = new SolidColorBrush(pointColor),
                                    Width = pointSize,
                                    Height = pointSize
                                };

                                Canvas.SetTop(el, point.Y - pointSize / 2);
                                Canvas.SetLeft(el, point.X - pointSize / 2);

                                canvasVertical.Children.Add(el);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E01.158", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log.Write("Plot_MouseMove @RecordTrainingImageLocation: " + ex.Message);
                        return;
                    }

                    point = new Point(p.X + halfWidth, p.Y);

                    try
                    {
                        rp = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(point);

                        if (!GetTileXYfromWorldPoint(rp, out ptX, out ptY)) return;

                        var latlon = ClassTiles.TileToWorldPos(ptX, ptY, MP.Scale);
                        lon = latlon.lon;
                        lat = latlon.lat;

                        string myString = $"{lat:F6},{lon:F6}";

                        if (!ClassContains.IgnoreCase(TrainingImagePointsL.List, myString))
                        {
                            TrainingImagePointsL.Add(myString);

                            try
                            {
                                Ellipse el = new()
                                {
                                    Fill = new SolidColorBrush(pointColor),
                                    Width = pointSize,
                                    Height = pointSize
                                };

                                Canvas.SetTop(el, point.Y - pointSize / 2);
                                Canvas.SetLeft(el, point.X - pointSize / 2);

                                canvasVertical.Children.Add(el);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(true, "@E01.159", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log.Write("Plot_MouseMove @RecordTrainingImageLocation: " + ex.Message);
                    }
                }
                else
                {
                    var point = new Point(p.X, p.Y);

                    try
                    {
                        rp = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(point);

                        if (!GetTileXYfromWorldPoint(rp, out ptX, out ptY)) return;

                        var latlon = ClassTiles.TileToWorldPos(ptX, ptY, MP.Scale);

                        var lon = latlon.lon;
                        var lat = latlon.lat;

                        var myString = $"{lat:F6},{lon:F6}";

                        if (ImageTraceType == ImageTraceType.W ||
                            ImageTraceType == ImageTraceType.W1)
                        {
                            if (TrainingImagePointsW.List.Contains(myString)) return;

                            TrainingImagePointsW.Add(myString);
                        }
                        else if (ImageTraceType == ImageTraceType.S ||
                            ImageTraceType == ImageTraceType.S1)
                        {
                            if (TrainingImagePointsS.List.Contains(myString)) return;

                            TrainingImagePointsS.Add(myString);
                        }
                        else if (ImageTraceType == ImageTraceType.L ||
                            ImageTraceType == ImageTraceType.L1)
                        {
                            if (TrainingImagePointsL.List.Contains(myString)) return;

                            TrainingImagePointsL.Add(myString);
                        }

                        try
                        {
                            Ellipse el = new()
                            {
                                Fill = new SolidColorBrush(pointColor),
                                Width = pointSize,
                                Height = pointSize
                            };

                            Canvas.SetTop(el, point.Y - pointSize / 2);
                            Canvas.SetLeft(el, point.X - pointSize / 2);

                            canvasVertical.Children.Add(el);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(true, "@E01.160", ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Log.Write("Plot_MouseMove @RecordTrainingImageLocation: " + ex.Message);
                    }
                }
            }
        }

        async Task<bool> AddReturnLinePoint(string latlon)
        {
            if (string.IsNullOrWhiteSpace(latlon)) return false;

            var selectedStopPoint = ClassReturnPaths.SelectedStopPoint;

            if (string.IsNullOrWhiteSpace(selectedStopPoint)) return false;

            try
            {
                if (ClassReturnPaths.ReturnPathItem != null)
                {
                    if (ClassGlobal.GetLatLon(latlon, out var lat, out var lon))
                    {
                        if (!ClassReturnPaths.ReturnPathItem.ClosureLines.ContainsKey(selectedStopPoint))
                        {
                            ClassReturnPaths.ReturnPathItem.ClosureLines.Add(
                                selectedStopPoint,
                                new List<ClassCoordinate>());
                        }

                        if (Keyboard.Modifiers != ModifierKeys.Control) return false;

                        try
                        {
                            ClassReturnPaths.AddClosureLinePoint(selectedStopPoint, lat, lon);

                            await RedrawAsync();

                            return true;
                        }
                        catch
                        {
                            return false;
                        }

                    }
                    else
                    {
                        Log.Write(true, "@E01.161", "AddReturnLinePoint.GetLatLon from '" + latlon + "' failed.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.162", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Compute each unclassifiedModel's probability score based on current prediction engine.
        /// </summary>
        public double GetMacroModelEvaluationScore(
            string unclassifiedImage,
            ref int nS, ref int nL, ref int nW, ref int nM, ref int nU)
        {
            double v = 0;

            if (!File.Exists(unclassifiedImage)) return v;

            try
            {
                EscapeMouseMode();

                Cursor = Cursors.Wait;

                ShouldTerminate = false;

                EnablePlotControls(false);

                ResizeMode = ResizeMode.NoResize;

                SetStatus("Initializing the parameters . . .");

                var timeStart = DateTime.Now;
                var timeEnd = DateTime.Now;

                ScanEP.Width = ClassShorelineTracerData.PointSize;
                ScanEP.Height = ClassShorelineTracerData.PointSize;

                #region Evaluate Unclassified Image

                string? response = null;

                try
                {
                    response = WndClassifier.ClassifyImage(unclassifiedImage);
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E01.163", ex.Message);
                    goto label_exit;
                }

                if (ShouldTerminate) goto label_exit;

                try
                {
                    WndClassifier.EvaluateClassifierResult(response, out _, ref nS, ref nL, ref nW, ref nM, ref nU);
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E01.164", ex.Message);
                    goto label_exit;
                }

                if (string.IsNullOrWhiteSpace(response))
                {
                    Log.Write(true, "@E01.165", "Undefined 'classifierResult'");
                    goto label_exit;
                }

                if (ShouldTerminate) goto label_exit;

                var s = response;

#if USE_MODEL_EVALUATION_TO_FILTER_ONLY_CERTAIN_IMAGE_SCALE
                if (string.IsNullOrWhiteSpace(s))
                {
                    goto label_exit;
                }
#endif

                var columns = s.Split('|', StringSplitOptions.TrimEntries);

#if USE_MODEL_EVALUATION_TO_FILTER_ONLY_CERTAIN_IMAGE_SCALE
                if (columns.Length == 4)
                {
                    if (!double.TryParse(columns[3], out v))
                    {
                        Log.Write(true, "@E01.166", "Invalid classified image line: '" + s + "'");
                        goto label_exit;
                    }
                }
                else
                {
                    Log.Write(true, "@E01.167",
                        "Invalid scan-line result '" + s + "', expected 4-fields: name | angle | (la,lon) | probability");
                }
#endif

                if (ShouldTerminate) goto label_exit;

                if (!ClassData.IsClassifying) goto label_exit;
                #endregion

            }
            catch (Exception ex)
            {
                Log.Write(true, "@E01.168", "StartTracingShoreline: " + ex.Message + "\r\n" + ex.StackTrace);
                ShouldTerminate = true;
            }
        label_exit:

            var result = !ShouldTerminate;

            EnablePlotControls(true);

            Cursor = Cursors.Arrow;

            IsEnabled = true;

            if (result) return v;
            return 0;
        }
    }
}
