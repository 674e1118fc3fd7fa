namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One shared return path and its closure lines, keyed by the stop point each one leaves.
    /// </summary>
    public class ClassReturnPathItem
    {
        public List<ClassCoordinate> ReturnPathPoints { get; } = new();
        public Dictionary<string, List<ClassCoordinate>> ClosureLines { get; } = new();
    }
}
