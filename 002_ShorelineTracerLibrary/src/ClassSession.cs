using System;
using System.IO;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The current work session: its name ("" when undefined, "Calibration", "Samples" or a
    /// shoreline session such as "(12.500000,-3.250000)") and folder, the process lock that keeps
    /// other Shoreline Tracers out of it (through ClassActiveSession), and the start-up data.
    /// </summary>
    public static class ClassSession
    {
        /// <summary> The session whose lock this process holds. </summary>
        private static string activeSession = "";

        /// <summary> Read at start-up before the document folder is known, so it lives outside it. </summary>
        private static string StartupDataFile => Path.Combine(ClassGlobal.GetAppDataFolder(), "Startup.data");

        public static string Current { get; private set; } = "";

        public static string SessionFolder { get; private set; } = "";

        /// <summary>
        /// Sets the current session. Without a folder, the session's folder in the document's
        /// Sessions folder is taken if it exists. Takes no lock and releases none.
        /// </summary>
        public static void SetSession(string session, string folder)
        {
            Current = session ?? "";
            string sessionFolder = Path.Combine(ClassGlobal.GetDocumentFolder(), "Sessions", Current);
            SessionFolder = !string.IsNullOrWhiteSpace(folder) ? folder
                : !string.IsNullOrWhiteSpace(Current) && !string.IsNullOrWhiteSpace(ClassGlobal.GetDocumentFolder()) && Directory.Exists(sessionFolder) ? sessionFolder : "";
        }

        public static bool Exists()
        {
            return !IsUndefined();
        }

        public static bool IsUndefined()
        {
            return string.IsNullOrWhiteSpace(Current);
        }

        public static bool SessionFolderExists()
        {
            return Directory.Exists(SessionFolder);
        }

        /// <summary> The lock file of a session, in the document's Sessions folder (or the fallback folder without one), so it can be taken before the session's own folder is made. </summary>
        public static string GetLockFile(string session)
        {
            string docFolder = ClassGlobal.GetDocumentFolder();
            string folder = string.IsNullOrWhiteSpace(docFolder) ? Path.GetDirectoryName(StartupDataFile) : Path.Combine(docFolder, "Sessions");
            return Path.Combine(folder, session + ".lock");
        }

        /// <summary> The session's ClassData file, named after the session in the session's own folder; "" when undefined. </summary>
        public static string GetSessionDataFile()
        {
            if (IsUndefined() || string.IsNullOrWhiteSpace(SessionFolder)) return "";
            string folder = Path.GetFileName(SessionFolder.TrimEnd('\\', '/')) == Current ? SessionFolder : Path.Combine(SessionFolder, Current);
            return Path.Combine(folder, Current + ".data");
        }

        /// <summary> True while this process holds the session's lock. </summary>
        public static bool IsActivated(string session)
        {
            return ClassActiveSession.Exists() && string.Equals(activeSession, session, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary> Checks that a session is named and that no other Shoreline Tracer holds its lock; the reason tells why not. </summary>
        public static bool CanStart(string session, ref string reason)
        {
            if (string.IsNullOrWhiteSpace(session))
            {
                reason = "The session is undefined.";
                return false;
            }
            string file = GetLockFile(session);
            if (!File.Exists(file)) return true;
            try
            {
                using FileStream stream = new(file, FileMode.Open, FileAccess.Read, FileShare.None);
                return true;
            }
            catch (Exception ex)
            {
                reason = $"The session '{session}' is in use by another Shoreline Tracer.\r\n{ex.Message}";
                return false;
            }
        }

        /// <summary> Takes the session's lock, releasing a lock held for another session first; throws if another process holds it. </summary>
        public static void Activate(string session)
        {
            if (IsActivated(session)) return;
            if (ClassActiveSession.Exists()) Close();
            string file = GetLockFile(session);
            ClassGlobal.CreateDirectory(Path.GetDirectoryName(file));
            ClassActiveSession.Open(file);
            activeSession = session;
        }

        /// <summary> Releases the lock and clears the current session. </summary>
        public static void Close()
        {
            activeSession = "";
            ClassActiveSession.Close();
        }

        /// <summary> Reads the document folder and session that the last Shoreline Tracer handed over; leaves both as they are without a file. </summary>
        public static void ReadStartupData(ref string documentFolder, ref string session)
        {
            if (!File.Exists(StartupDataFile)) return;
            foreach (string line in File.ReadAllLines(StartupDataFile))
            {
                if (line.Trim().ToUpper() == "END") break;
                int i = line.IndexOf('=');
                if (i < 0) continue;
                string value = line[(i + 1)..].Trim();
                switch (line[..i].Trim())
                {
                    case "DocumentFolder": documentFolder = value; break;
                    case "Session": session = value; break;
                }
            }
        }

        /// <summary> Hands the document folder and session to the next start; throws on failure. </summary>
        public static void WriteStartupData(string documentFolder, string session)
        {
            ClassGlobal.CreateDirectory(Path.GetDirectoryName(StartupDataFile));
            File.WriteAllText(StartupDataFile, $"Shoreline Tracer Startup Data Version 1.0\r\nDocumentFolder = {documentFolder}\r\nSession = {session}\r\nEND");
        }
    }
}
