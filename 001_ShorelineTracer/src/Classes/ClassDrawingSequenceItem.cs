using Microsoft.Win32;
using Shoreline_Tracer_Library;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;

namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// Class of drawing sequence objects
    /// </summary>
    public class ClassDrawingSequenceItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public enum STATE { Loading, Loaded, None }
        public STATE State = STATE.None;

        public float Opacity
        {
            get => opacity;
            set
            {
                // The equality check uses the raw value, so setting 0.57 twice still runs the
                // rounding both times.
                if (value == opacity) return;

                // The value is truncated to one decimal place and then clamped to 0.1–1.0; for
                // example, 0.57 becomes 0.5 and 0.05 becomes 0.1.
                opacity = (int)(10 * value) / 10.0f;

                if (value < 0.10f)
                    opacity = 0.10f;
                else if (value > 1.00f)
                    opacity = 1.00f;

                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The file type
        /// </summary>
        public FILETYPE FileType
        {
            get => filetype;
            set
            {
                if (filetype == value) return;

                filetype = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The file or folder only name
        /// </summary>
        public string FileName
        {
            get => filename;
            set
            {
                if (filename == value) return;

                filename = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The folder path
        /// </summary>
        public string FilePath
        {
            get => filepath;
            set
            {
                if (filepath == value) return;

                filepath = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The collection item name, not the cache folder name
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                if (name == value) return;

                name = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Show the image picture
        /// </summary>
        public bool Draw
        {
            get => draw;
            set
            {
                if (draw == value) return;

                draw = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Draw the tile not found image
        /// </summary>
        public bool TNF
        {
            get => tnf;
            set
            {
                if (tnf == value) return;

                tnf = value;
                NotifyPropertyChanged();
            }
        }

        private bool draw;
        private bool tnf;
        private FILETYPE filetype = FILETYPE.None;        
        private float opacity = 1.0f;
        private string filename = "";
        private string filepath = "";
        private string name = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public ClassDrawingSequenceItem(bool draw, string name, FILETYPE fileType, string filePath, float opacity, bool showTNF)
        {
            // The ClassItem values are set in the collection file without checking if the
            // files are valid. The values are not validated until the sequence item is drawn.

            Name = name;
            Draw = draw;
            Opacity = opacity;
            FileType = fileType;
            FilePath = filePath;
            TNF = showTNF;

            // Each tile-cache item overwrites the stored tile-cache folder, so the last one loaded
            // wins.
            if (fileType == FILETYPE.ImageTileCache)
            {
                // Save the last Google Map Cache entry with the data object
                ClassData.SetTileCacheFolder(filePath);
            }

            // Create the file path

            SetFileName();
        }

        public ClassDrawingSequenceItem() { }

        public void SetFileName() 
        {
            if (string.IsNullOrWhiteSpace(FilePath))
            {
                FileName = "{undefined file path}";
                return;
            }

            // For a path ending in a separator, GetFileName returns an empty string.
            FileName = Path.GetFileName(FilePath);
        }
                
        /// <summary>
        /// Sets the viewport modified flag
        /// </summary>
        private void NotifyPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                // Any property change marks the main window's drawing sequence as modified, but
                // only when a listener is attached.
                MainWindow.Object.DrawingSequence.Modified = true;
            }
        }
    }
}
