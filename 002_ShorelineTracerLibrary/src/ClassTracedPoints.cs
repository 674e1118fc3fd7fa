namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// Traced training-image locations, "lat,lon" with six decimals, kept in memory only.
    /// </summary>
    public class ClassTracedPoints
    {
        public List<string> List { get; } = new();

        public int Count => List.Count;

        public void Add(string latLon)
        {
            List.Add(latLon);
        }
    }
}
