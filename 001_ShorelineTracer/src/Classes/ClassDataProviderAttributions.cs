using Microsoft.Web.WebView2.Wpf;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// Manages the data provider list.
    /// 
    /// A data provider contains shoreline png images
    /// 
    /// User accessible properties are:
    /// 
    ///     Name
    ///     Note
    ///     URL
    ///     A list of URL files to be downloaded
    /// </summary>
    internal static class ClassDataProviderAttributions
    {
        private static readonly ClassLog Log = new("ClassDataProviderAttributions");

        /// <summary>
        /// A SortedDictionary keeps providers in name order, so Save and FileNew list them
        /// alphabetically.
        /// </summary>
        public static SortedDictionary<string, ClassDataProviderAttributionItem> List { get; } = new();

        /// <summary>
        /// Load the data provider and attribution list
        /// </summary>
        public static bool LoadFile(string filePath)
        {
            // The list is cleared before the existence check, so a missing file leaves it empty
            // and returns false.
            List.Clear();

            if (File.Exists(filePath) == false) return false;
 
            try
            {
                foreach (string line in File.ReadAllLines(filePath))
                {
                    // Skip comments

                    if (line.Length == 0 || line[0] == '*') continue;

                    // Add the item to the list

                    Add(line);
                }
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E04.001", exc.Message);
            }

            // True means the file existed; read errors are only logged and may leave a partial
            // list.
            return true;
        }

        /// <summary>
        /// Load the data provider and attribution list
        /// </summary>
        public static bool Load(string documentFolder)
        {
            if (string.IsNullOrWhiteSpace(documentFolder)) return false;
            if (Directory.Exists(documentFolder) == false) return false;
            
            // Clear the list

            List.Clear();

            // Ensure the file is present

            string filepath = FilePath(documentFolder);
            if (File.Exists(filepath) == false) return false;

            // Add data providers

            try
            {
                foreach (string line in File.ReadAllLines(filepath))
                {
                    // Skip comments

                    if (line.Length == 0 || line[0] == '*') continue;

                    // Add the item to the list

                    Add(line);
                }
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E04.002", exc.Message);
            }

            return true;
        }


        /// <summary>
        /// Save the data provider and attribution list
        /// </summary>
        public static void Save(string documentFolder)
        {
            if (string.IsNullOrWhiteSpace(documentFolder)) return;
            if (Directory.Exists(documentFolder) == false) return;
           
            try
            {
                string data = "*Data Provider Attributions\r\n\r\n";
                data += "*Format: (string)Name | (string)URL | (string)Note\r\n\r\n";

                foreach (string name in List.Keys)
                {
                    var item = List[name];
                    if (item != null)
                    {
                        // The separator written here is '|' with spaces around it; Add(string)
                        // trims those spaces back off.
                        data += $"{item.Name} | {item.URL} | {item.Note}\r\n";

                        try
                        {
                            // If saving one provider's URL list fails, the method returns before
                            // the list file is written.
                            item.Save();
                        }
                        catch (Exception exc)
                        {
                            Log.Write(true, "@E04.003", exc.Message);
                            return;
                        }
                    }
                }

                // Write the file

                data += "\r\n*End\r\n";

                File.WriteAllText(FilePath(documentFolder), data);
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E04.004", exc.Message);
            }
        }

        /// <summary>
        /// Add a data provider and URL list
        /// </summary>
        public static bool Add(string name, string url, string note = "")
        {
            if (string.IsNullOrWhiteSpace(url)) return false;
            if (string.IsNullOrWhiteSpace(name)) return false;
           

            ClassDataProviderAttributionItem item = new(name, url, note);

            // A duplicate name is ignored but still returns true, so the first entry wins.
            if (List.ContainsKey(name) == false)
            {
                List.Add(name, item);

                // Now load the cached URL list

                try
                {
                    item.Load();

                }
                catch (Exception exc)
                {
                    Log.Write(true, "@E04.005", exc.Message);
                    // On a load failure the item stays in the list even though false is returned.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Add a data provider and URL attribution file format:
        /// 
        ///     Name|URL|Note
        ///  
        /// </summary>
        public static bool Add(string attribution)
        {
            try
            {
                // Split the line and remove embedded spaces

                string name, url, notes;
                int pos;

                string data = attribution;

                // Name

                if (string.IsNullOrWhiteSpace(data)) return false;
                // At least two '|' separators are required; everything after the second one,
                // including more '|', becomes the note.
                if ((pos = data.IndexOf('|')) < 0) return false;
                name = data.Substring(0, pos).Trim();
                data = data.Substring(pos + 1, data.Length - (pos + 1)).Trim();

                // URL

                if ((pos = data.IndexOf('|')) < 0) return false;
                url = data.Substring(0, pos).Trim();
                data = data.Substring(pos + 1, data.Length - (pos + 1)).Trim();

                // Notes

                notes = data;

                return Add(name, url, notes);        
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E04.006", exc.Message);
            }

            return false;
        }

        /// <summary>
        /// Remove a data provider
        /// </summary>
        public static void Remove(string name)
        {
            if(List.ContainsKey(name))
            {
                // Remove on the drawing sequence matches by FilePath, so this only removes an item
                // whose path equals the provider name.
                MainWindow.Object.DrawingSequence.Remove(name);
                List.Remove(name);
            }
        }

        /// <summary>
        /// Data exists in the list
        /// </summary>
        public static bool Exists(string name) => List.ContainsKey(name);

        /// <summary>
        /// Return the data for this name
        /// </summary>
        public static ClassDataProviderAttributionItem? GetData(string name)
        {
            if (List.TryGetValue(name, out var value)) return value;
            return null;
        }

        /// <summary>
        /// Return the folder file path
        /// </summary>
        private static string FilePath(string documentFolder)
        {
            // Calling this creates the Providers folder as a side effect, even when only a read is
            // intended.
            if (Directory.Exists(documentFolder))
            {
                string folder = documentFolder + @"\Providers";
                try
                {
                    ClassGlobal.CreateDirectory(folder);
                }
                catch (Exception exc)
                {
                    throw new Exception($"ClassDataProviderAttribution.FilePath: Could not create the app 'Providers' folder. {exc.Message}");
                }

                return documentFolder + @"\Providers\Data Provider Attribution.list";
            }

            throw new Exception("ClassDataProviderAttribution.FilePath: Could not find the app document folder.");
        }
    }
}
