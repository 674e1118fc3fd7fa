/*
 * Holds one data provider's name, note and home URL, and keeps its URL list in step with a
 * URL.list file kept under that provider's Downloads folder in the document folder. Load replaces
 * the list with the file's non-blank lines, and Save writes the non-blank entries back, one per
 * line. Both act only when the file already exists, so a missing file leaves the list or the disk
 * unchanged. Failures come back as exceptions naming the provider.
 */
using Shoreline_Tracer_Library;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// Manage data provider and attribution items loaded into the DrawingSequence collection
    /// </summary>
    public class ClassDataProviderAttributionItem
    {
        /// <summary>
        /// The cache name
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// Notes to add to the banner strip
        /// </summary>
        public string Note { get; set; } = "";

        /// <summary>
        /// The attribution home page
        /// </summary>
        public string URL { get; set; } = "";

        /// <summary>
        /// A observable collection of URLs
        /// </summary>
        public ObservableCollection<string> UrlList { get; private set; } = new();

        /// <summary>
        /// Constructor
        /// </summary>
        public ClassDataProviderAttributionItem(string name, string url, string note = "")
        {
            Name = name;
            Note = note;
            URL = url;
        }

        /// <summary>
        /// Load the URL file list
        /// </summary>
        public void Load()
        {
            try
            {
                string filepath = ClassGlobal.GetDocumentFolder() + @$"\{Name}\Downloads\URL.list";
                if (File.Exists(filepath) == true)
                {
                    try
                    {
                        // The list is cleared before the file is read, so a second Load replaces
                        // the entries rather than appending. A read that fails after this point
                        // leaves the list empty.
                        UrlList.Clear();

                        foreach (string line in File.ReadAllLines(filepath))
                        {
                            // Blank and whitespace-only lines are skipped.
                            if (string.IsNullOrWhiteSpace(line) == false)
                                UrlList.Add(line);
                        }
                    }
                    catch (Exception exc)
                    {
                        throw new Exception("Could not load[2] the '" + Name + "' URL.list.\r\n" + exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                // An inner failure also passes through here, so its message carries both the [2]
                // and [1] texts.
                throw new Exception("Could not load[1] the '" + Name + "' URL.list.\r\n" + exc.Message);
            }
        }

        /// <summary>
        /// Save the URL file list
        /// </summary>
        public void Save()
        {
            try
            {
                string filepath = ClassGlobal.GetDocumentFolder() + @$"\{Name}\Downloads\URL.list";
                // Save only overwrites an existing file and never creates one.
                if (File.Exists(filepath) == true)
                {
                    try
                    {
                        string data = "";

                        foreach (string line in UrlList)
                        {
                            // Blank entries are dropped, and each kept one ends in CRLF; for
                            // example, the entries "a", "", "b" are written as "a\r\nb\r\n".
                            if (string.IsNullOrWhiteSpace(line) == false)
                                data += line + "\r\n";
                        }

                        File.WriteAllText(filepath, data);
                    }
                    catch (Exception exc)
                    {
                        throw new Exception($"Could not load[2] the '{Name}' URL.list.\r\n" + exc.Message);
                    }
                }
            }
            catch (Exception exc)
            {
                throw new Exception($"Could not load[1] the '{Name}' URL.list.\r\n" + exc.Message);
            }
        }
    }
}
