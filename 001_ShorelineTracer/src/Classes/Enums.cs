/*
 * Declares small enumerations: token kinds for a line, a point and an end; a file type that is
 * either an image tile cache or none; and image trace types. Going by their comments, the trace
 * types name water, shoreline and land classes, a second variant of each, and two overlapped
 * combinations, with None last at 10.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.AppCenter.Crashes;
using Shoreline_Tracer.Windows;
using Color = System.Drawing.Color;
using Colors = System.Windows.Media.Colors;
using GifBitmapDecoder = System.Windows.Media.Imaging.GifBitmapDecoder;
using Size = System.Drawing.Size;

using PointF = System.Drawing.PointF;
using Shoreline_Tracer_Library;
using System.Net.NetworkInformation;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassMercatorProjection;
using static Shoreline_Tracer_Library.ClassTiles;
using Shoreline_Tracer.Classes;

namespace Shoreline_Tracer.Classes
{
   public enum TOKEN { Line, Point, End };

   public enum FILETYPE { ImageTileCache, None };
}

namespace Shoreline_Tracer
{
   public enum ImageTraceType
   {
      MacroTrace = 0,
      MicroTrace = 1,
      W = 2,  // Water
      S = 3,  // Shoreline
      L = 4,  // Land
      W1 = 5, // Water-1
      S1 = 6, // Shoreline-1
      L1 = 7,  // Land-1
      WSL = 8, // Overlapped WSL
      WL = 9,  // Overlapped WL
      None = 10
   }
}
