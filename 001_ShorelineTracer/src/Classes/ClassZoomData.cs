/*
 * Holds a latitude, a longitude and a byte Z as settable properties.
 */
namespace Shoreline_Tracer.Classes
{
   public class ClassZoomData
   {
      public double Lat { get; set; }
      public double Lon { get; set; }
      public byte Z { get; set; }
   }
}
