using System.Collections.Generic;

namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// List of BadTransparent tiles: aerial images which are entirely transparent
    /// </summary>
    public class ClassBadTransparentTiles : ClassBadTilesBase
    {
        /// <summary>
        /// Only the log name differs; list handling comes from ClassBadTilesBase.
        /// </summary>
        public ClassBadTransparentTiles() : base()
        {
            Log.Name = "ClassBadTransparentTiles";
        }
    }
}
