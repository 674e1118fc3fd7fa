using System;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// A box of latitudes and longitudes. Callers give two opposite corners in either order, (N,W,S,E)
    /// or (S,W,N,E), so the edges are sorted here.
    /// </summary>
    public class ClassLatLonRectangle
    {
        public ClassLatLonRectangle(double lat1, double lon1, double lat2, double lon2, string name = "")
        {
            North = Math.Max(lat1, lat2);
            South = Math.Min(lat1, lat2);
            West = Math.Min(lon1, lon2);
            East = Math.Max(lon1, lon2);
        }

        public double North { get; }
        public double South { get; }
        public double West { get; }
        public double East { get; }

        /// <summary>
        /// False when any edge is NaN or out of range; a box built from corners that were never set
        /// (int or double extremes) is therefore not valid.
        /// </summary>
        public bool IsValid()
        {
            return ClassCoordinate.IsValidLat(North) && ClassCoordinate.IsValidLat(South) &&
                   ClassCoordinate.IsValidLon(West) && ClassCoordinate.IsValidLon(East);
        }
    }
}
