/*
 * Lists the states an image check can be in: accepted, skipped, moved on to the next, waiting, or
 * closed.
 */
using System.CodeDom.Compiler;
using System.Windows;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Point = System.Windows.Point;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassTiles;

namespace Shoreline_Tracer.Windows
{
   public enum VerifyImageStatus { Accept, Skip, Next, Waiting, Closed }
}
