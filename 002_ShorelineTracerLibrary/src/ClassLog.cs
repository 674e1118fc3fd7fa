using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// A named log. Each instance appends to '{Doc}\Logs\{Name}.log' once the document folder is
    /// known, and to a fallback folder before that. Every line carries its severity.
    /// </summary>
    public class ClassLog
    {
        /// <summary> How serious a log entry is; written in each line. </summary>
        public enum Severity { Info, Warning, Error }

        /// <summary> Every log created in this process, so they can be deleted together. </summary>
        public static List<ClassLog> Logs { get; } = new();

        /// <summary> Used before the document folder is known. </summary>
        private static string FallbackFolder => Path.Combine(ClassGlobal.GetAppDataFolder(), "Logs");

        /// <summary> Plain text, one ignored text a line; kept outside the Logs folder so deleting the logs keeps it. </summary>
        private static string IgnoreFile => Path.Combine(ClassGlobal.GetAppDataFolder(), "Ignored messages.list");

        private static List<string> ignored = null;

        /// <summary> One lock for every log file, so lines from other threads never interleave. </summary>
        private static readonly object fileLock = new();

        /// <summary> The log file name, without extension. </summary>
        public string Name { get; set; }

        public ClassLog(string name = "Shoreline Tracer")
        {
            Name = name;
            lock (fileLock) Logs.Add(this);
        }

        /// <summary> Gets the log file of this log: in the document folder's Logs folder, or the fallback folder. </summary>
        public string GetLogFilePath()
        {
            string docFolder = ClassGlobal.GetDocumentFolder();
            string folder = !string.IsNullOrWhiteSpace(docFolder) && Directory.Exists(docFolder) ? Path.Combine(docFolder, "Logs") : FallbackFolder;
            return Path.Combine(folder, Name + ".log");
        }

        /// <summary> Writes a plain information line. </summary>
        public bool Write(string message)
        {
            return Write(Severity.Info, "", message);
        }

        /// <summary> Writes an entry: 'true' is an error, 'false' information. </summary>
        public bool Write(bool severity, string reference, string message)
        {
            return Write(severity ? Severity.Error : Severity.Info, reference, message);
        }

        /// <summary> Writes an entry with its severity and reference id, unless its text is ignored. Never throws. </summary>
        public bool Write(Severity severity, string reference, string message)
        {
            try
            {
                foreach (string text in GetIgnored().ToArray())
                {
                    if (reference.Contains(text, StringComparison.InvariantCultureIgnoreCase) || message.Contains(text, StringComparison.InvariantCultureIgnoreCase)) return false;
                }
                Append($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {severity} {(string.IsNullOrEmpty(reference) ? "" : reference + " ")}{message}");
                return true;
            }
            catch (Exception)
            {
                // A log that cannot be written must not raise another error in the code that logs.
                return false;
            }
        }

        /// <summary> Appends raw progress text as it is. </summary>
        public void Record(string text)
        {
            Append(text);
        }

        private void Append(string line)
        {
            string file = GetLogFilePath();
            lock (fileLock)
            {
                _ = Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }

        /// <summary> Deletes this log's file; throws if it cannot be deleted. </summary>
        public void Delete()
        {
            lock (fileLock) File.Delete(GetLogFilePath());
        }

        public bool Exists()
        {
            return File.Exists(GetLogFilePath());
        }

        /// <summary> Shows the log file in Notepad, waits until it is closed and returns its path. </summary>
        public string Open()
        {
            string file = GetLogFilePath();
            Process.Start("NotePad.exe", "\"" + file + "\"").WaitForExit();
            return file;
        }

        /// <summary> Adds a text to the ignore list; entries whose reference or message contain it are no longer written. </summary>
        public static void Ignore(string text)
        {
            lock (fileLock)
            {
                if (IsIgnored(text)) return;
                GetIgnored().Add(text);
                _ = Directory.CreateDirectory(Path.GetDirectoryName(IgnoreFile));
                File.WriteAllLines(IgnoreFile, ignored);
            }
        }

        public static bool IsIgnored(string text)
        {
            return ClassContains.IgnoreCase(GetIgnored(), text);
        }

        private static List<string> GetIgnored()
        {
            lock (fileLock)
            {
                ignored ??= File.Exists(IgnoreFile) ? new List<string>(File.ReadAllLines(IgnoreFile)).FindAll(line => !string.IsNullOrWhiteSpace(line)) : new List<string>();
                return ignored;
            }
        }
    }
}
