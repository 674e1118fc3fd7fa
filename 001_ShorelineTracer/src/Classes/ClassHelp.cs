/*
 * Opens an HTML help topic from the Help\Topics folder next to the running assembly with the
 * shell's default handler. It logs rather than throws when the folder is unknown, the file is
 * missing or the launch fails, so a help request never interrupts the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Shoreline_Tracer_Library;


namespace Shoreline_Tracer.Classes
{
    public static class ClassHelp
    {
        /// <summary>
        /// Directory of the executing assembly; it can be null, which is why Show checks it before
        /// building a path.
        /// </summary>
        public static string? HelpFolder { get; private set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private static readonly ClassLog Log = new( nameof(ClassHelp) );



        public static void Show(string htmlFileName)
        {
            if (HelpFolder == null)
            {
                Log.Write(true, "@E06.001", $"ClassHelp.Show: The help file folder is undefined.\r\n" + Environment.StackTrace);
                return;
            }

            // The caller passes the topic name without extension: "Index" becomes
            // HelpFolder\Help\Topics\Index.html.
            string path = HelpFolder + @"\Help\Topics\" + htmlFileName + ".html";

            if (File.Exists(path))
            {
                try
                {
                    // UseShellExecute is set so the .html file opens in its associated program
                    // instead of being started as an executable.
                    Process p = new()
                    {
                        StartInfo = new ProcessStartInfo(path)
                        {
                            UseShellExecute = true
                        }
                    };

                    p.Start();
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E06.002", $"ClassHelp.Show '{path}' {ex.Message}\r\n{ex.StackTrace}");
                }
            }
            else
            {
                Log.Write(true, "@E06.003", $"Could not find the file:\r\n\r\n'" + path + "'");
            }
        }
    }
}
