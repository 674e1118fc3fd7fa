using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One scan-line of a scan-line profile. Left holds the water-side (x &lt; 0) and Right the
    /// land-side (x &gt; 0) pixel offsets from the scan origin, y pointing up.
    /// </summary>
    public class ClassScanline
    {
        public List<Point> Left { get; } = new();
        public List<Point> Right { get; } = new();
        /// <summary>
        /// The plot positions of Left and Right, set by ClassScanlines.GetPolyPoints.
        /// </summary>
        public List<Point> PolyPointsL { get; } = new();
        public List<Point> PolyPointsR { get; } = new();
        /// <summary>
        /// The scan angle of each position, in degrees (0 = North, 90 = East), set by
        /// ClassScanlines.GetScanlineAngles.
        /// </summary>
        public List<double> AnglesL { get; } = new();
        public List<double> AnglesR { get; } = new();
        /// <summary>
        /// The drawn scan-line, kept so it can be removed from the plot.
        /// </summary>
        public Polyline PolyLineL { get; set; }
        public Polyline PolyLineR { get; set; }
    }
}
