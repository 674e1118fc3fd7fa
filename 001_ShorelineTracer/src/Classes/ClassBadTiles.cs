namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// List of Bad tiles: aerial images which are missing or corrupt
    /// </summary>
    public class ClassBadTiles : ClassBadTilesBase
    {
        /// <summary>
        /// Only the log name differs; list handling comes from ClassBadTilesBase.
        /// </summary>
        public ClassBadTiles() : base()
        {
            Log.Name = "ClassBadTiles";
        }
    }
}
