namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The point where a shoreline trace stops. ClassShorelineTracerData saves it.
    /// </summary>
    public class ClassShorelineStopPoint
    {
        public ClassShorelineStopPoint(double lat, double lon)
        {
            Lat = lat;
            Lon = lon;
        }

        public double Lat { get; }
        public double Lon { get; }
    }
}
