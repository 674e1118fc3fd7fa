/*
 * Defines three outcomes of an update: not required, completed, or not completed.
 */
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System.Windows;
using System.Windows.Controls;
using static Shoreline_Tracer_Library.ClassGlobal;
namespace Shoreline_Tracer.Windows
{
   public enum UPDATESTATUS
   {
      UpdateNotRequired = 0,
      UpdateCompleted,
      NotCompleted
   }
}
