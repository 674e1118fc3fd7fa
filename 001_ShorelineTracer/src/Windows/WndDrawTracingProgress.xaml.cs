using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndDrawTracingProgress.xaml: draws the traced shorelines of the
    /// current or scheduled shoreline file while the classifier traces.
    /// </summary>
    public partial class WndDrawTracingProgress : Window
    {
        private readonly ClassLog Log = new("WndDrawTracingProgress");

        public WndDrawTracingProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Redraws the trace once the window has its layout; fromStart draws every shoreline from
        /// the first, otherwise only the shoreline being traced.
        /// </summary>
        public async Task Update(bool fromStart)
        {
            await Dispatcher.InvokeAsync(() => Draw(fromStart), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// The selected scheduled shoreline's trace replaces the drawing, titled with its schedule.
        /// </summary>
        public async Task ScheduledShorelineChanged()
        {
            Title = $"Tracing progress: {ClassSchedules.GroupName} {ClassSchedules.ShorelineName}";
            await Update(true);
        }

        /// <summary>
        /// Redraws every shoreline, for example after another shoreline csv-file was set.
        /// </summary>
        public void Refresh()
        {
            Draw(true);
        }

        public void Clear()
        {
            canvas.Children.Clear();
            tbStatus.Text = "Undefined shoreline csv-file.";
        }

        /// <summary>
        /// Fits the "lat,lon" points into the canvas, north up, with longitudes shortened by the
        /// cosine of the middle latitude so the shape keeps its proportions. Each shoreline is a
        /// line; the trace start is green, its last point blue and the stop-point, when set, red.
        /// END and unreadable entries are skipped. Nothing is drawn while the canvas has no size.
        /// </summary>
        private void Draw(bool fromStart)
        {
            try
            {
                Clear();
                if (!ClassShorelineTrace.ShorelineFileExists() || canvas.ActualWidth < 1 || canvas.ActualHeight < 1)
                {
                    return;
                }
                tbStatus.Text = $"{System.IO.Path.GetFileName(ClassShorelineTrace.ShorelineFile)}: shorelines {ClassShorelineTrace.Shorelines.Count}, points {ClassShorelineTrace.TotalPoints}";

                List<List<Point>> lines = new();
                foreach (ClassShoreline shoreline in fromStart ? ClassShorelineTrace.Shorelines : new List<ClassShoreline> { ClassShorelineTrace.Shoreline })
                {
                    List<Point> line = new();
                    foreach (string point in shoreline.Points)
                    {
                        // A hidden point is "lat,lon Hide"; its coordinate is drawn like any other.
                        if (ClassGlobal.GetLatLon(point.Trim().Split(' ')[0], out double lat, out double lon))
                        {
                            line.Add(new Point(lon, lat));
                        }
                    }
                    if (line.Count > 0) lines.Add(line);
                }
                List<Point> all = lines.SelectMany(line => line).ToList();
                if (ClassShorelineTracerData.StopPoint is not null)
                {
                    all.Add(new Point(ClassShorelineTracerData.StopPoint.Lon, ClassShorelineTracerData.StopPoint.Lat));
                }
                if (all.Count == 0) return;

                double minLon = all.Min(p => p.X), maxLon = all.Max(p => p.X);
                double minLat = all.Min(p => p.Y), maxLat = all.Max(p => p.Y);
                double cos = Math.Cos((minLat + maxLat) / 2 * Math.PI / 180);
                const double margin = 8;
                // A single point or a straight north-south or east-west trace has no extent in one
                // direction; the smallest extent keeps the scale finite.
                double scale = Math.Min((canvas.ActualWidth - 2 * margin) / Math.Max((maxLon - minLon) * cos, 1e-9),
                                        (canvas.ActualHeight - 2 * margin) / Math.Max(maxLat - minLat, 1e-9));
                Point ToCanvas(Point p) => new(margin + (p.X - minLon) * cos * scale, margin + (maxLat - p.Y) * scale);

                foreach (List<Point> line in lines)
                {
                    canvas.Children.Add(new Polyline
                    {
                        Points = new PointCollection(line.Select(ToCanvas)),
                        Stroke = Brushes.Brown,
                        StrokeThickness = 1
                    });
                }
                void Mark(Point p, Brush brush)
                {
                    Ellipse mark = new() { Width = 7, Height = 7, Fill = brush };
                    Point c = ToCanvas(p);
                    Canvas.SetLeft(mark, c.X - 3.5);
                    Canvas.SetTop(mark, c.Y - 3.5);
                    canvas.Children.Add(mark);
                }
                if (lines.Count > 0)
                {
                    Mark(lines[0][0], Brushes.LimeGreen);
                    Mark(lines[^1][^1], Brushes.Blue);
                }
                if (ClassShorelineTracerData.StopPoint is not null)
                {
                    Mark(all[^1], Brushes.Red);
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E38.001", "Draw: " + ex.Message);
            }
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                ClassHelp.Show(nameof(WndDrawTracingProgress));
                e.Handled = true;
            }
        }

        /// <summary>
        /// The classifier only updates a visible window, so the drawing is brought up to date when
        /// it is shown and whenever its size changes.
        /// </summary>
        private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
        {
            if (IsVisible) _ = Update(true);
        }

        private void Window_SizeChanged(object c, SizeChangedEventArgs _)
        {
            if (IsVisible) Draw(true);
        }

        /// <summary>
        /// Closing only hides the window, so the classifier can show it again.
        /// </summary>
        private void Window_Closing(object c, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
