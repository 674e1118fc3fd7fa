using System.Windows.Media;
using System.Windows.Shapes;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One shoreline path of a trace csv-file. Points holds the file lines verbatim: "lat,lon",
    /// "lat,lon Hide" for a hidden point, and a trailing "END" once the path is finished.
    /// </summary>
    public class ClassShoreline
    {
        private double kilometers = 0;
        private Line? resumeLine;

        public List<string> Points { get; } = new();

        /// <summary>
        /// The path length in kilometres. Zero means not yet computed, so setting 0 forces the
        /// length to be computed again from the points on the next read.
        /// </summary>
        public double Kilometers
        {
            get
            {
                if (kilometers == 0)
                {
                    double pLat = double.NaN, pLon = double.NaN;
                    foreach (string point in Points)
                    {
                        if (ClassShorelineTrace.GetLatLon(point, out double lat, out double lon))
                        {
                            if (!double.IsNaN(pLat))
                            {
                                kilometers += ClassMercatorProjection.GetDistanceInMeters(pLat, pLon, lat, lon) / 1000.0;
                            }
                            pLat = lat;
                            pLon = lon;
                        }
                    }
                }
                return kilometers;
            }
            set { kilometers = value; }
        }

        /// <summary>
        /// The resume-direction arrow of this path, made on first use and reused on the overlay.
        /// </summary>
        public Line ResumeLine => resumeLine ??= new Line { Stroke = Brushes.Orange, StrokeThickness = 3 };

        /// <summary>
        /// True when the last point repeats the first, not counting a trailing END, and the path
        /// has at least four points: the smallest closed path is a triangle, A, B, C, A.
        /// </summary>
        public bool IsClosed()
        {
            int count = HasEND() ? Points.Count - 1 : Points.Count;
            return count >= 4 && Points[0].Trim() == Points[count - 1].Trim();
        }

        /// <summary>
        /// True when the path ends with "END", in any case.
        /// </summary>
        public bool HasEND()
        {
            return Points.Count > 0 && Points[^1].Trim().ToUpper() == "END";
        }
    }
}
