namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One point of a shoreline path; Stroke is false for a point marked "HIDE", which is part of
    /// the area but not of the drawn line.
    /// </summary>
    public class ClassShorelineCoordinate
    {
        public ClassShorelineCoordinate(double lat, double lon, bool stroke)
        {
            Lat = lat;
            Lon = lon;
            Stroke = stroke;
        }

        public double Lat { get; }
        public double Lon { get; }
        public bool Stroke { get; }
    }
}
