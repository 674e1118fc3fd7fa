namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// List of BadSolidColorTiles tiles: aerial images with solid colour backgrounds
    /// </summary>
    public class ClassBadSolidColorTiles : ClassBadTilesBase
    {
        /// <summary>
        /// Only the log name differs; list handling comes from ClassBadTilesBase.
        /// </summary>
        public ClassBadSolidColorTiles() : base()
        {
            Log.Name = "ClassBadSolidColorTiles";
        }
    }
}
