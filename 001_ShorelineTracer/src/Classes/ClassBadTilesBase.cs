/*
 * Keeps a set of tile keys both in memory (List) and in a text file at ListFile, with one key per
 * CRLF-terminated line. Create starts an empty file, Open loads the file into List, Add writes to
 * the file and List together, and Save rewrites the whole file from List. Remove and Clear change
 * only List, so the file differs from List until Save runs. Every failure except a folder that
 * cannot be created is rethrown with an @E02 code in front of the original message.
 */
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;

namespace Shoreline_Tracer.Classes
{
    public class ClassBadTilesBase
    {
        public readonly List<string> List = new();

        public string ListFile { get; set; } = "";

        /// <summary>
        /// Protected so each derived list can rename it, which tags that list's log entries.
        /// </summary>
        protected ClassLog Log = new("ClassBadTilesBase");

        public void Add(string key)
        {
            try
            {
                // Duplicate keys are ignored, so calling Add("x") twice writes one line. The file
                // is written before List, so a failed append leaves List unchanged.
                if (!List.Contains(key))
                {
                    File.AppendAllText(ListFile, key + "\r\n");
                    List.Add(key);
                }
            }
            catch (Exception e)
            {
                throw new Exception("@E02.001 " + e.Message);
            }
        }

        public void Remove(string key)
        {
            try
            {
                List.Remove(key);
            }
            catch (Exception e)
            {
                throw new Exception("@E02.002 " + e.Message);
            }
        }

        public void Clear()
        {
            try
            {
                List.Clear();
            }
            catch (Exception e)
            {
                throw new Exception("@E02.003 " + e.Message);
            }
        }

        public int Count()
        {
            return List.Count;
        }

        public bool FileExists()
        {
            return File.Exists(ListFile);
        }

        public void Create()
        {
            // List is emptied before the ListFile check, so a throw on a blank ListFile still
            // leaves the list empty.
            Clear();

            if (string.IsNullOrWhiteSpace(ListFile))
                throw new Exception("@E02.004 Undefined log-file.");

            if (File.Exists(ListFile))
            {
                try
                {
                    File.Delete(ListFile);
                }
                catch (Exception e)
                {
                    throw new Exception("@E02.005 " + e.Message);
                }
            }

            var xFolder = Path.GetDirectoryName(ListFile);
            try
            {
                Directory.CreateDirectory(xFolder);
            }
            catch (Exception e)
            {
                // A folder failure is only logged, and Create returns without making the file, so
                // a later Open finds no file and leaves List empty.
                Log.Write(true, "@E02.006", "Could not create the folder: '" + xFolder + "' " + e.Message);
                return;
            }

            try
            {
                File.CreateText(ListFile).Close();
            }
            catch (Exception e)
            {
                throw new Exception("@E02.007 " + e.Message);
            }
        }

        public void Open()
        {
            try
            {
                Clear();

                if (File.Exists(ListFile))
                {
                    // Lines are added as read, without the duplicate check that Add applies, so
                    // repeated or blank lines in the file become entries.
                    foreach (var s in File.ReadAllLines(ListFile))
                        List.Add(s);
                }
            }
            catch (Exception e)
            {
                throw new Exception("@E02.008 " + e.Message);
            }
        }

        /// <summary>
        /// Rewrites the whole file from the list; an emptied list leaves an empty file. Nothing is
        /// written while ListFile is blank.
        /// </summary>
        public void Save()
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ListFile))
                {
                    var xFolder = Path.GetDirectoryName(ListFile);
                    try
                    {
                        Directory.CreateDirectory(xFolder);
                    }
                    catch (Exception e)
                    {
                        Log.Write(true, "@E02.009", "Could not create the folder: '" + xFolder + "' " + e.Message);
                        return;
                    }

                    // Each entry ends in CRLF, the same format Add uses; for example, the entries
                    // "a" and "b" become "a\r\nb\r\n".
                    string Contents = "";
                    foreach (string s in List)
                        Contents += s + "\r\n";

                    File.WriteAllText(ListFile, Contents);
                }
            }
            catch (Exception e)
            {
                throw new Exception("@E02.010 " + e.Message);
            }
        }
    }
}
