using Microsoft.Win32;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using CF = System.Windows.Forms;
using CM = System.ComponentModel;
using CS = System.Collections.Specialized;

/// <summary>
/// ClassDrawingSequence contains a Objservable Collection of ClassDrawingSequenceItem.
/// The order of the collection items determines the shoreline image drawing sequence.
/// 
/// The Drawing Sequence can be saved to a file an loaded to duplicate drawing sequences
/// 
/// </summary>
/// 
namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// Holds the ordered drawing sequence and the two reusable file dialogs; the collection order
    /// is the drawing order and is written to the dds-file in that order.
    /// </summary>
    public class ClassDrawingSequence : CM.INotifyPropertyChanged, IDisposable
    {
        private bool isDisposed;

        /// <summary>
        /// Standard dispose pattern; only the managed file dialogs are released, and a second call
        /// does nothing because isDisposed is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (openFileDialog != null) openFileDialog.Dispose();
                    if (saveFileDialog != null) saveFileDialog.Dispose();
                }
                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The setter is private so the CollectionChanged handler attached in Initialize stays on
        /// the same collection instance.
        /// </summary>
        public ObservableCollection<ClassDrawingSequenceItem> ObservableCollection { get; private set; } = new();
        public bool Modified { get; set; } = false;

        private CF.OpenFileDialog openFileDialog = new CF.OpenFileDialog();
        private CF.SaveFileDialog saveFileDialog = new CF.SaveFileDialog();

        /// <summary>
        /// Both FileSave and FileOpen use this title, so changing it makes every earlier dds-file
        /// fail the version check on open.
        /// </summary>
        private readonly string Version = "Drawing Sequence 1.0";
        private readonly ClassLog Log = new("ClassDrawingSequence");

        /// <summary>
        /// Constructor
        /// </summary>
        public ClassDrawingSequence( ) { }


        /// <summary>
        /// 
        /// The drawing sequence file path is saved in the user settings.
        ///         
        /// A default drawing sequence file name is:
        /// 
        ///     My Documents/Shoreline Tracer/Drawing sequences/Data Drawing Sequence.dds
        ///     
        /// If this file does not exist, the installation drawing sequence
        /// and data provider attribution files are loaded.
        /// </summary>
        public async Task Initialize(Window wnd)
        {
            // Initialize builds the folder from GetDocumentFolder; if that value is empty, the
            // folder becomes a relative path.
            string folder = ClassGlobal.GetDocumentFolder() + "\\Drawing sequences";
            string filepath;

            // Create the drawing sequences document folder - if required

            try
            {
                ClassGlobal.CreateDirectory(folder);
            }
            catch (Exception exc)
            {
                // A failure to create the folder is only logged, and the folder is still used for
                // the dialogs and the default file path.
                Log.Write(true, "@E03.001", exc.Message);
            }

            // Get the default drawing sequence file path 

            filepath = ClassData.GetDrawingSequenceFile();
            // With no saved path in the user settings, the default file under the document folder
            // is used instead.
            if (string.IsNullOrWhiteSpace(filepath))
            {
                filepath = folder + "\\Data Drawing Sequence.dds";
            }

            // Collection changed event

            ObservableCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(ObservableCollection_CollectionChanged);

            // Create the open file dialog box

            openFileDialog = new CF.OpenFileDialog()
            {
                FileName = filepath,
                Filter = "Drawing Sequence (*.dds)|*.dds|All files (*.*)|*,*",
                FilterIndex = 1,
                InitialDirectory = folder,
                Title = "Select the desired 'Drawing Sequence' file . . .",
                DefaultExt = "sequence",
            };

            // Create the save file dialog box

            saveFileDialog = new CF.SaveFileDialog()
            {
                FileName = filepath,
                Filter = "Drawing Sequence (*.dds)|*.dds|All files (*.*)|*,*",
                Title = "Save the 'Drawing Sequence' file as . . .",
                FilterIndex = 1,
                InitialDirectory = folder,
                DefaultExt = "sequence",
            };

            // Load the drawing sequence file - if the file exists

            if (File.Exists(filepath))
            {
                // Attempt to load this file

                try
                {
                    // FileOpen shows its own message box for validation errors and returns false,
                    // so this catch only sees exceptions thrown past it.
                    FileOpen(wnd, filepath);
                }
                catch (Exception exc)
                {
                    Log.Write(true, "@E03.002", exc.Message);
                }

                // Initialize returns even when the open fails, so the installation defaults are
                // never loaded over an existing but unreadable file.
                return;
            }

            // The file does not exist - create and load a new file from the installation files

            if (string.IsNullOrWhiteSpace(filepath) || File.Exists(filepath) == false )
            {
               // Copy the installation drawing sequnece and attribution files
               // Saves the a new file as: 'My Documents\Shoreline Tracer\Drawing Sequences\Data Drawing Sequence.dds'
               // with a file path saved in the 'User Settings' 'DrawingSequence.dds' file ClassData.SetDrawingSequenceFile

                try
                {
                    // LoadDefaultFiles imports the installation csv, loads the attribution list,
                    // and then saves the result as 'Data Drawing Sequence.dds', which also stores
                    // that path in the user settings.
                    await LoadDefaultFiles(wnd);
                }
                catch (Exception exc)
                {
                    Log.Write(true, "@E03.003", "ClassDrawingSequence.Initialize.LoadDefaultFiles\r\n" + exc.Message);
                }

                return;
            }
        }

        /// <summary>
        /// Notify property collection changed
        /// </summary>
        private void ObservableCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add, remove, clear or move on the collection goes through here, so bulk loads
            // also set Modified while they run.
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Add a data source to the collection
        /// </summary>
        public void AddSource(string name)
        {

            // Add from the default data provider list

            if (ClassDataProviderAttributions.List.TryGetValue(name, out var attribution))
            {
                // The path is a visible placeholder that the user is expected to replace;
                // SetFileName turns it into the displayed file name.
                string filepath = "'{add the '" + name + "' folder or file directory path}";

                // AddSource does nothing when the name is not in the attribution list.
                ClassDrawingSequenceItem item = new(true, attribution.Name, FILETYPE.None, filepath, 1.0f, false);
                ObservableCollection.Add(item);
                Modified = true;
            }
        }

        /// <summary>
        /// Remove a collection item. Data sources must be removed 
        /// using ClassDataProviderAttributions.Remove
        /// </summary>
        public void Remove(string filePath)
        {
            // Only the first item with a matching FilePath is removed; returning at once also
            // stops the foreach before the modified collection is enumerated again.
            foreach (ClassDrawingSequenceItem item in ObservableCollection)
            {
                if (filePath == item.FilePath)
                {
                    ObservableCollection.Remove(item);
                    Modified = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Clear the drawing sequence observable collection
        /// </summary>
        public void FileNew()
        {
            // FileClose also clears the saved sequence path, so a later FileSave falls through to
            // FileSaveAs.
            FileClose();

            // Create a new file

            try
            {           
                // Get the data provider list

                foreach (string name in ClassDataProviderAttributions.List.Keys)
                {
                    // Placeholder data provider file path

                    var attribution = ClassDataProviderAttributions.List[name];

                    // Every provider gets this same placeholder path, including the providers that
                    // are not tile caches.
                    string filepath = "{add the 'GoogleMaps' tile-cache folder directory path}";
                    ClassDrawingSequenceItem item;

                    // Only the provider named "GoogleMaps" is typed as a tile cache; its
                    // constructor call also stores the placeholder as the tile-cache folder.
                    if (attribution.Name == "GoogleMaps")
                    {
                        // Google Maps tile-cache

                        item = new ClassDrawingSequenceItem(true, attribution.Name, FILETYPE.ImageTileCache, filepath, 1.0f, true);
                    }
                    else
                    {
                        // All other data sources

                        item = new ClassDrawingSequenceItem(true, attribution.Name, FILETYPE.None, filepath, 1.0f, true);
                    }

                    ObservableCollection.Add(item); // .Add calls NotifyPropertyChanged                  
                }
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E03.005", $"ClassDrawingSequence.FileNew: {exc.Message}\r\n'{openFileDialog.FileName}'");
            }

            // Modified

            Modified = true;
        }

        /// <summary>
        /// Open an existing a drawing sequence dds-file
        /// </summary>
        public void FileOpen(Window wnd)
        {
            // This is the dialog created in Initialize, so it opens at the last chosen file name
            // and folder.
            if (openFileDialog.ShowDialog() == CF.DialogResult.OK)
            {
                try
                {
                    // The overload returns false on a validation error after it has shown its
                    // message, so only unexpected exceptions reach the log.
                    FileOpen(wnd, openFileDialog.FileName);
                }
                catch (Exception exc)
                {
                    Log.Write(true, "@E03.006", $"Could not open the 'Graphic Layer' file: {exc.Message}\r\n'{openFileDialog.FileName}'");
                }
            }
        }

        /// <summary>
        /// Save current drawing sequence file
        /// </summary>
        public void FileSave()
        {
            // The saved path is the one written by the last successful open or save; FileClose
            // resets it to empty.
            string filepath = ClassData.GetDrawingSequenceFile();
            if (string.IsNullOrWhiteSpace(filepath))
            {
                FileSaveAs();
                return;
            }

            try
            {
                FileSave(filepath);
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E03.007", $"ClassDrawingSequence.FileSave: {exc.Message}\r\n'{openFileDialog.FileName}'");
            }
        }

        /// <summary>
        /// Save current data as a new drawing sequence dds-file
        /// </summary>
        public void FileSaveAs()
        {
            // SaveFileDialog.ShowDialog returns OK only when the user confirms a file name.
            if (saveFileDialog.ShowDialog() == CF.DialogResult.OK)
            {
                try
                {
                    // Save as a dds-file
                    FileSave(saveFileDialog.FileName);
                }
                catch (Exception exc)
                {
                    Log.Write(true, "@E03.008", "ClassDrawingSequence.FileSaveAs: " + exc.Message);
                }
            }
        }

        /// <summary>
        /// Close the drawing secquence file
        /// </summary>
        public void FileClose()
        {
            // Clearing the collection raises CollectionChanged, which may set Modified as a side
            // effect.
            ObservableCollection.Clear();
            ClassData.SetDrawingSequenceFile("");
        }

        /// <summary>
        /// Export the drawing sequence to a csv file
        /// </summary>
        public void FileExport()
        {
            // Get the drawing sequence folder and file save-as path

            string folderPath = ClassGlobal.GetDocumentFolder();
            // FileExport throws instead of logging, so the caller has to handle a missing document
            // folder.
            if (string.IsNullOrWhiteSpace(folderPath))
                throw new Exception("The 'Shoreline Tracer' required document folder is undefined.");

            folderPath += @"\Drawing sequences";
            if (Directory.Exists(folderPath) == false) throw new Exception("Could not find the folder: " + folderPath);

            // This local WPF dialog hides the Windows Forms saveFileDialog field inside this
            // method.
            var saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = folderPath.Trim(),
                Title = "Export the 'Drawing Sequence' to a csv-file . . .",
                Filter = "csv-files (*.csv)|*.csv|All files (*.*)|*.*",
                FilterIndex = 1,
            };

            // The WPF dialog returns a nullable bool; both cancel and null count as not confirmed.
            if (saveFileDialog.ShowDialog() == true)
            {
                string data;

                // Build the csv-file data string

                try
                {
                    data = "*Drawing Sequence 1.0\r\n";
                    // The second header line names the column order that ImportFile reads back:
                    // Draw, TNF, Opacity, Name, FileType, FilePath.
                    data += "*Format: (bool) Draw | (bool) Tile not found " +
                        "| (float) Opacity | (string)Name | (FILETYPE) File Type | (string) File Path\r\n\r\n";
                    foreach (ClassDrawingSequenceItem item in ObservableCollection)
                    {
                        // Opacity is written with the current culture, and float.TryParse in
                        // ImportFile also uses the current culture, so both sides follow the same
                        // setting.
                        data += $"{item.Draw} | {item.TNF} | {item.Opacity} | {item.Name} | {item.FileType} | {item.FilePath}\r\n";
                    }
                    data += "\r\n*End\r\n";

                    File.WriteAllText(saveFileDialog.FileName, data);
                }
                catch
                {
                    // Write errors pass up to the caller unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Import csv data to the current drawing sequence
        /// </summary>
        public async Task FileImport(Window wnd)
        {
            // Get the drawing sequence folder and file save-as path

            string folderPath = ClassGlobal.GetDocumentFolder();
            // FileImport performs the same folder checks as FileExport and throws in the same
            // cases.
            if (string.IsNullOrWhiteSpace(folderPath))
                throw new Exception("The 'Shoreline Tracer' required document folder is undefined.");

            folderPath += @"\Drawing sequences";
            if (Directory.Exists(folderPath) == false) throw new Exception("Could not find the folder: " + folderPath);

            // Allow the user to select the path

            var openFileDialog = new OpenFileDialog()
            {
                InitialDirectory = folderPath.Trim(),
                Title = "Import the 'Drawing Sequence' from a csv-file . . .",
                Filter = "csv-files (*.csv)|*.csv|All files (*.*)|*.*",
                FilterIndex = 1,
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // ImportFile clears the current sequence before reading, so an import replaces
                    // the list instead of adding to it.
                    await ImportFile(wnd, openFileDialog.FileName);
                }
                catch
                {
                    throw;
                }
            }
        }

        // Private

        /// <summary>
        /// Sets the viewport modified flag
        /// </summary>
        private void NotifyPropertyChanged()
        {
            // Modified is set only while something is subscribed to PropertyChanged; with no
            // subscribers, collection changes leave the flag alone.
            if (PropertyChanged != null)
            {
                Modified = true;
            }
        }

        /// <summary>
        /// Open a file
        /// </summary>
        private bool FileOpen(Window wnd, string filepath)
        {
            // An empty error string means success; any validation or read failure fills it in and
            // leads to the message box at the end.
            string error = "";

            // Validation

            if (string.IsNullOrWhiteSpace(filepath))
            {
                error = "Undefined 'Drawing Sequence' file.\r\n\r\n";
            }
            else if (File.Exists(filepath) == false)
            {
                error = "Could not find the 'Drawing Sequence' file '" + filepath + "'.\r\n\r\n";
            }
            else if (Path.GetExtension(filepath).ToLower() != ".dds")
            {
                // The extension check ignores case, so ".DDS" is accepted.
                error = "Invalid 'Drawing Sequence' dds-file '" + filepath + "'.\r\n\r\n";
            }
            else
            {
                // The items are read into a list first, so a failed read keeps the current sequence
                // and its saved path.
                List<ClassDrawingSequenceItem> items = new();

                try
                {
                    // Open the binary file

                    using (BinaryReader file = new BinaryReader(File.OpenRead(filepath)))
                    {
                        // Check the version

                        if (file.ReadString().Trim() != Version)
                        {
                            // FileSave writes the title followed by a line break, and Trim removes
                            // it so the comparison still matches.
                            error = "The selected file:\r\n\r\n" + filepath + "\r\n\r\n" +
                                "does not contain the expected the internal title '" + Version + "'.\r\n\r\n";
                        }
                        else
                        {
                            // Get the file items

                            while (file != null)
                            {
                                string value;

                                try
                                {
                                    // Running past the end of the stream throws
                                    // EndOfStreamException, so a file without "@end" ends here
                                    // with an error.
                                    value = file.ReadString();
                                }
                                catch (Exception exc)
                                {
                                    error = exc.Message + "\r\n\r\nExpected a non-empty line of text in '" + filepath + "'\r\n\r\n";
                                    break;
                                }

                                // Validation

                                if (string.IsNullOrWhiteSpace(value))
                                {
                                    // An empty string where a marker should be counts as
                                    // corruption and ends the read.
                                    error = filepath + "\r\n\r\nExpected a non-empty line of text.'\r\n\r\n";
                                    break;
                                }

                                // Is there another collection item

                                if (value == "@end") break;

                                // The next item must be an item designator

                                if (value != "@item")
                                {
                                    // Any token other than "@item" or "@end" stops the read, but
                                    // the items read before it stay in the collection.
                                    error = "Expected an \"@item\" value in '" + filepath + "'\r\n\r\n";
                                    break;
                                }

                                // Get the file item values

                                bool draw = file.ReadBoolean();
                                bool tnf = file.ReadBoolean();
                                float opacity = file.ReadSingle();  
                                // The int is cast without range checking, so an unknown value
                                // becomes an undefined FILETYPE.
                                FILETYPE fileType = (FILETYPE)file.ReadInt32();
                                string name = file.ReadString().Trim();
                                string path = file.ReadString().Trim();

                                ClassDrawingSequenceItem item;

                                try
                                {
                                    // A tile-cache item also stores its path as the tile-cache
                                    // folder while it is being constructed.
                                    item = new ClassDrawingSequenceItem(draw, name, fileType, path, opacity, tnf);
                                }
                                catch (Exception exc)
                                {
                                    Log.Write(true, "@E03.009", exc.Message);
                                    // This path returns false without showing the message box,
                                    // and the current sequence stays.
                                    return false;
                                }

                                items.Add(item);
                            }
                        }
                    }

                    if (error.Length == 0)
                    {
                        // Clear the viewport

                        FileClose();

                        // Adding raises CollectionChanged, which can set Modified; it is reset to
                        // false only after the whole file has loaded.
                        foreach (ClassDrawingSequenceItem item in items) ObservableCollection.Add(item); // Notify property changed

                        // Save the drawing sequence file path, not the data

                        ClassData.SetDrawingSequenceFile(filepath);

                        // Modifed

                        Modified = false;


                        // Return success

                        return true;
                    }
                }

                catch (Exception exc)
                {
                    error = exc.Message + "\r\n\r\n'" + filepath + "'\r\n\r\n";
                }
            }

            // Every failure path except a constructor exception reaches this message box.
            MB.OK(wnd, error + "Please create, save, and select a new 'Drawing Sequence' file.\r\n" +
                "Reference: 'Plot' menu 'Drawing Sequence' command.", "Could not load the 'Drawing Sequence' file");

            return false;
        }

        /// <summary>
        /// Save a dds-file
        /// </summary>
        private void FileSave(string filepath)
        {
            try
            {
                // File.Create truncates an existing file, so a failure partway through leaves a
                // partial dds-file.
                using (BinaryWriter file = new BinaryWriter(File.Create(filepath)))
                {
                    // Write the version

                    file.Write(Version + "\r\n");

                    // Write each collection item
                    // The collection order determines the drawing order

                    foreach (ClassDrawingSequenceItem item in ObservableCollection)
                    {
                        // Start a collection item

                        file.Write("@item");

                        // Collection item values

                        file.Write(item.Draw);
                        // The write order here is the binary format: Draw, TNF, Opacity, FileType
                        // as an int, Name, then FilePath.
                        file.Write(item.TNF);
                        file.Write(item.Opacity);
                        file.Write((int)item.FileType);
                        file.Write(item.Name);
                        file.Write(item.FilePath);
                    }

                    // End of file

                    file.Write("@end");
                }

                // Save the drawing sequence file path, not the data

                ClassData.SetDrawingSequenceFile(filepath);

                // Mo longer modiifed
                Modified = false;
            }
            catch
            {
                // Errors pass up to FileSave or FileSaveAs, which log them.
                throw;
            }
        }


        /// <summary>
        /// Load the default drawing sequsence and attribution files
        /// </summary>
        private async Task<string> LoadDefaultFiles(Window wnd)
        {
            // Get the drawing sequence installation path 

            string folder = AppDomain.CurrentDomain.BaseDirectory;

            // Check for the drawing sequence .csv installation file

            string installation_path = (folder + @"\Data\Default Drawing Sequence.csv").Replace(@"\\", @"\");
            if (File.Exists(installation_path) == false)
                throw new Exception("Could not find the installation files:\r\n'" +
                    installation_path + "'");

            // Import the installation drawing sequence

            try
            {
                await ImportFile(wnd, installation_path);
            }
            catch
            {
                throw;
            }

            // Check for the data provider attribution .list file 

            installation_path = folder + @"\Data\Data Provider Attribution.list";
            if (File.Exists(installation_path) == false)
                throw new Exception("Could not find the installation files:\r\n'" +
                    installation_path + "'");

            // Load the installation data provider attribution list

            try
            {
                // LoadFile clears the attribution list first and only logs read errors, so a
                // partly read file still counts as loaded. Without a list in the document folder
                // it is saved there, as the start-up's later Load reads (and first clears) it.
                if (ClassDataProviderAttributions.Load(ClassGlobal.GetDocumentFolder()) == false)
                {
                    ClassDataProviderAttributions.LoadFile(installation_path);
                    ClassDataProviderAttributions.Save(ClassGlobal.GetDocumentFolder());
                }
            }
            catch
            {
                throw;
            }

            try
            {
                // The imported defaults are saved as the default file that Initialize looks for;
                // SetDrawingSequenceFile records this path.
                installation_path = ClassGlobal.GetDocumentFolder() + @"\Drawing sequences\Data Drawing Sequence.dds";

                // Save the drawing sequence to the folder  

                FileSave(installation_path);

                // Return the drawing sequence 

                return installation_path;
            }
            catch (Exception exc)
            {
                // The target path is added to the message so the log shows which save failed.
                throw new Exception(exc.Message + "\r\n'" + installation_path + "'");
            }
        }

        /// <summary>
        /// Import a drawing sequence .csv file
        /// </summary>
        private async Task ImportFile(Window wnd, string filepath)
        {
            try
            {
                string version = "";

                // Use the custom format "Data Drawing Sequence.csv"

                bool foundVersion = false;

                char[] separators = { '|' };

                string[] lines = await System.IO.File.ReadAllLinesAsync(filepath);

                foreach (var line in lines)
                {
                    if (line.Contains("*Drawing Sequence", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A header such as "*Drawing Sequence 1.0" splits on spaces into exactly
                        // three parts, and the third part is the version.
                        var list = line.Split(' ');
                        if (list.Length == 3)
                        {
                            switch (version = list[2].Trim())
                            {
                                case "1.0":
                                    foundVersion = true;
                                    break;
                            }
                            // The search stops at the first three-part header, whatever version it
                            // holds.
                            break;
                        }
                    }
                }

                if (foundVersion == false || version != "1.0")
                {
                    if (MB.Yes(wnd,
                    "Could not find the drawing sequence or the version '" + version +
                    "' is invalid.\r\n\r\nExpected '*Drawing Sequence 1.0' as the first line in the drawing sequence file." +
                    "\r\n\r\nDo you still want to use the file data?",
                    "The Drawing Sequence Version is invalid") == false)
                    {
                        return;
                    }
                }

                // The collection is cleared only after the version prompt, so declining the
                // prompt keeps the current sequence.
                ObservableCollection.Clear();

                // Read the file

                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    // These prefixes skip the header lines of both the sequence export and the
                    // attribution file format.
                    if (line.Contains("*Drawing ", StringComparison.InvariantCultureIgnoreCase) == true) continue;
                    if (line.Contains("*Format: ", StringComparison.InvariantCultureIgnoreCase) == true) continue;
                    if (line.Contains("*Data ", StringComparison.InvariantCultureIgnoreCase) == true) continue;

                    if (line == "*End") break;

                    try
                    {
                        var items = line.Split(separators);

                        // Only rows with at least five fields are read; a row with exactly five
                        // fields throws on items[5], and the exception is rethrown with the line
                        // text.
                        if (items.Length > 4)
                        {
                            bool draw = items[0].Trim().ToLower() == "true";
                            bool tnf = items[1].Trim().ToLower() == "true";
                            // An opacity that cannot be parsed falls back to 1, which keeps the
                            // image fully opaque.
                            if (!float.TryParse(items[2].Trim(), out float opacity)) opacity = 1;

                            string name = items[3].Trim();

                            FILETYPE fileType;

                            // Every type name other than "ImageTileCache" maps to None.
                            switch(items[4].Trim())
                            { 
                                case "ImageTileCache":
                                    fileType = FILETYPE.ImageTileCache;
                                    break;

                                default:
                                    fileType = FILETYPE.None;
                                    break;
                            }
                            
                            string filePath = items[5].Trim();

                            ClassDrawingSequenceItem item = new(draw, name, fileType, filePath, opacity, tnf);
                            ObservableCollection.Add(item);
                        }
                    }
                    catch (Exception exc)
                    {
                        throw new Exception($"{exc.Message} at line: '{line}' in: '{filepath}'");
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
