using System.Windows.Media;
using System.Windows.Shapes;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The start point of a shoreline trace and its marker shapes. ClassShorelineTracerData saves
    /// the point, its angle and its stop-point flag; the shapes are made on first use and reused
    /// on the map overlay.
    /// </summary>
    public class ClassShorelineStartPoint
    {
        private Ellipse? ellipse;
        private Ellipse? proximity;
        private Line? line;

        public ClassShorelineStartPoint(double lat, double lon)
        {
            Lat = lat;
            Lon = lon;
        }

        public double Lat { get; set; }
        public double Lon { get; set; }
        /// <summary> The start direction in degrees clockwise from north; NaN when not chosen. </summary>
        public double Angle { get; set; } = double.NaN;
        /// <summary> Set when this start point is also the schedule's stop point. </summary>
        public bool IsStopPoint { get; set; } = false;

        /// <summary> The marker dot. </summary>
        public Ellipse Ellipse => ellipse ??= new Ellipse { Width = 10, Height = 10, Fill = Brushes.LimeGreen, Stroke = Brushes.Black, StrokeThickness = 1 };
        /// <summary> The proximity circle; the caller sizes it to twice the start proximity. </summary>
        public Ellipse Proximity => proximity ??= new Ellipse { Stroke = Brushes.LimeGreen, StrokeThickness = 1 };
        /// <summary> The start-direction arrow; the caller sets its ends. </summary>
        public Line Line => line ??= new Line { Stroke = Brushes.LimeGreen, StrokeThickness = 3 };
    }
}
