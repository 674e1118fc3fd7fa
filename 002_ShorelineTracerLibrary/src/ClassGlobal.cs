using System;
using System.IO;

namespace Shoreline_Tracer_Library
{
    /// <summary> Program-wide values and helpers. </summary>
    public static class ClassGlobal
    {
        private static string documentFolder = "";

        /// <summary> The document folder, root of Calibration, Samples, Sessions, Logs and the caches; "" until set. </summary>
        public static string GetDocumentFolder()
        {
            return documentFolder;
        }

        public static void SetDocumentFolder(string folder)
        {
            documentFolder = folder ?? "";
        }
    }
}
