/*
 * Deletes a file or directory by sending it to the Recycle Bin through the Visual Basic FileSystem
 * API, showing only error dialogs.
 */
using Microsoft.VisualBasic.FileIO;


namespace Shoreline_Tracer.Classes
{
    internal static class ClassRecycleBin
    {
        public static void DeleteFile ( string filePath      ) { FileSystem.DeleteFile     ( filePath     , UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin ); }
        public static void DeleteDirectory( string directoryPath ) { FileSystem.DeleteDirectory( directoryPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin ); }
    }
}
