namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// A position in tile units: the whole part is the tile index and the fraction the position
    /// inside the 256-pixel tile, so 256 * X is the world pixel.
    /// </summary>
    public class ClassTilePosition
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
