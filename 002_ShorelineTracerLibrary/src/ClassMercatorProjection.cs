using System;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The plot's Web-Mercator view: its zoom level (Scale) and centre, the world size in tiles
    /// and pixels at that zoom, and the conversions between degrees and world pixels. Tiles are
    /// 256 pixels square, x grows east from longitude -180 and y grows south from the top edge.
    /// </summary>
    public class ClassMercatorProjection
    {
        /// <summary>
        /// The highest zoom level of the plot and of the tile cache.
        /// </summary>
        public const byte MaxScale = 22;

        /// <summary>
        /// Latitudes beyond this make the square Web-Mercator world, so they are clamped to it.
        /// </summary>
        internal const double MaxLatitude = 85.05112878;

        private const double D2R = Math.PI / 180.0;

        /// <summary>
        /// The Earth's mean radius in metres.
        /// </summary>
        private const double EarthRadius = 6371008.8;

        /// <summary>
        /// A click farther than this many pixels from a segment is not on it.
        /// </summary>
        private const double SegmentTolerance = 5.0;

        public byte Scale { get; private set; }

        /// <summary>
        /// NaN until SetCenter is called, and ClassDrawingData does nothing while either is NaN.
        /// </summary>
        public double CenterLat { get; private set; } = double.NaN;
        public double CenterLon { get; private set; } = double.NaN;

        /// <summary>
        /// Tiles across the world at Scale, for example 4 at Scale 2.
        /// </summary>
        public int MaximumTiles { get { return 1 << Scale; } }

        /// <summary>
        /// Pixels across the world at Scale, for example 1024 at Scale 2.
        /// </summary>
        public double MaximumPixels { get { return 256.0 * MaximumTiles; } }

        /// <summary>
        /// A level above MaxScale is set to MaxScale.
        /// </summary>
        public void SetScale(byte z)
        {
            Scale = Math.Min(z, MaxScale);
        }

        public void SetCenter(double lat, double lon)
        {
            CenterLat = lat;
            CenterLon = lon;
        }

        /// <summary>
        /// World pixel x of a longitude at Scale, for example 512 for longitude 0 at Scale 2.
        /// </summary>
        public double LonToX(double lon)
        {
            return (lon + 180.0) / 360.0 * MaximumPixels;
        }

        /// <summary>
        /// World pixel y of a latitude at Scale, with the latitude clamped to ±MaxLatitude.
        /// </summary>
        public double LatToY(double lat)
        {
            double phi = Math.Clamp(lat, -MaxLatitude, MaxLatitude) * D2R;

            return (1.0 - Math.Asinh(Math.Tan(phi)) / Math.PI) / 2.0 * MaximumPixels;
        }

        public double XToLon(double x)
        {
            return x / MaximumPixels * 360.0 - 180.0;
        }

        public double YToLat(double y)
        {
            return Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * y / MaximumPixels))) / D2R;
        }

        /// <summary>
        /// The initial great-circle bearing from point 1 to point 2, in degrees clockwise from
        /// north, 0 up to 360. For example, due east gives 90.
        /// </summary>
        public static double GetBearing(double lat1, double lon1, double lat2, double lon2)
        {
            double phi1 = lat1 * D2R;
            double phi2 = lat2 * D2R;
            double dLon = (lon2 - lon1) * D2R;

            double y = Math.Sin(dLon) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLon);

            return (Math.Atan2(y, x) / D2R + 360.0) % 360.0;
        }

        /// <summary>
        /// The great-circle (haversine) distance between two points in metres.
        /// </summary>
        public static double GetDistanceInMeters(double lat1, double lon1, double lat2, double lon2)
        {
            double dLat = (lat2 - lat1) * D2R;
            double dLon = (lon2 - lon1) * D2R;

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(lat1 * D2R) * Math.Cos(lat2 * D2R) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);

            return 2.0 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        /// <summary>
        /// Projects the point (px,py) onto the segment (x1,y1)-(x2,y2), all in canvas pixels. Returns
        /// true with the foot of the perpendicular in x and y when the foot lies on the segment and
        /// the point is within SegmentTolerance of it; otherwise x and y are left as they were.
        /// </summary>
        public static bool PointToSegmentIntercept(double px, double py, double x1, double y1, double x2, double y2, ref double x, ref double y)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double length2 = dx * dx + dy * dy;

            if (length2 == 0) return false;

            // t is the position of the foot along the segment, 0 at (x1,y1) and 1 at (x2,y2).
            double t = ((px - x1) * dx + (py - y1) * dy) / length2;

            if (t < 0 || t > 1) return false;

            double fx = x1 + t * dx;
            double fy = y1 + t * dy;

            if ((fx - px) * (fx - px) + (fy - py) * (fy - py) > SegmentTolerance * SegmentTolerance) return false;

            x = fx;
            y = fy;

            return true;
        }
    }
}
