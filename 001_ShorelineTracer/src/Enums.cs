/*
 * Declares enumerations for what is rendered, for the step reached when seeking a stop,
 * return-line or start point, and for which kind of work a tile download rate applies to.
 */
using System.Text.Json;

namespace Shoreline_Tracer
{
   public enum RenderType
   {
      Tiles = 0,
      Shorelines = 1,
      Package = 2,
      Overlay = 3,
      Vertical = 4,
      Scan = 5,
      None = 6,
   }

   public enum ReturnLineState
   {
      GetStopPoint = 0,
      GetReturnLinePoint = 1,
      GetReturnLinePointOrStartPoint = 2,
      GetStartPoint = 3,
      None = 4
   }

   public enum TileDownloadRateControl
   {
      ShorelineMissingTiles = 0,
      ScheduledShorelineTracing = 1,
      GeneralShorelineTracing = 2,
      ManualTileDownloads = 3,
      None = 4
   }
}
