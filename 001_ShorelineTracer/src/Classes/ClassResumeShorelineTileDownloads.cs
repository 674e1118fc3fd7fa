/*
 * Saves the progress of a shoreline tile download session as small text files under a "Resume
 * Files" folder in the document folder, so an interrupted session can pick up where it stopped.
 * SetDocumentFolder must run first to fill in the paths. Each Save method then overwrites one
 * file, and the matching Get method reads it back, skipping lines that no longer parse or that
 * name missing files. Activate creates and holds open a lock file that Close releases and deletes.
 * DeleteResumeData clears the progress files but leaves the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassMercatorProjection;


#nullable enable


namespace Shoreline_Tracer.Classes
{
    public class ClassResumeShorelineTileDownloads
    {
        /// <summary>
        /// Stream held open from Activate until Close; null while inactive.
        /// </summary>
        private FileStream? lockFile = null;

        /// <summary>
        /// These paths stay empty until SetDocumentFolder assigns them, so any Save or Get called
        /// before then fails on the empty path.
        /// </summary>
        private string PathCsvFileList { get; set; } = "";
        private string PathCsvFile { get; set; } = "";
        private string PathShorelineIndex { get; set; } = "";
        private string PathTileScale { get; set; } = "";
        private string PathPointIndex { get; set; } = "";
        /// <summary>
        /// Unlike the other paths, this one is assigned by Activate, not by SetDocumentFolder.
        /// </summary>
        private string PathLock { get; set; } = "";



        /// <summary>
        /// Requires an existing document folder and creates the Resume Files subfolder inside it.
        /// CreateDirectory does nothing if the subfolder already exists, so repeated calls are
        /// harmless.
        /// </summary>
        public void SetDocumentFolder()
        {
            string? path = GetDocumentFolder();

            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("ClassResumeShorelineTileDownloads: The session folder is undefined.");
            }

            if (!Directory.Exists(path))
            {
                throw new Exception("ClassResumeShorelineTileDownloads: Could not find the session folder: '" + path + "'");
            }

            // For a document folder C:\Docs\Session, the resume files go in C:\Docs\Session\Resume
            // Files.
            string pathResumeFiles = path + @"\Resume Files";

            try
            {
                _ = Directory.CreateDirectory(pathResumeFiles);
            }
            catch (Exception ex)
            {
                throw new Exception($"ClassResumeShorelineTileDownloads: {ex.Message} '{pathResumeFiles}'");
            }

            PathCsvFileList = pathResumeFiles + @"\CsvFiles.resume";
            PathCsvFile = pathResumeFiles + @"\CsvFile.resume";
            PathShorelineIndex = pathResumeFiles + @"\ShorelineIndex.resume";
            PathTileScale = pathResumeFiles + @"\TileScale.resume";
            PathPointIndex = pathResumeFiles + @"\PointIndex.resume";
        }

        /// <summary>
        /// File.Create creates or truncates the lock file and opens it with no sharing. While
        /// lockFile stays open, a second Create on the same path fails and is rethrown here. The
        /// Resume Files folder must already exist, which SetDocumentFolder ensures.
        /// </summary>
        public void Activate()
        {
            string? path = GetDocumentFolder();

            PathLock = path + @"\Resume Files\Lock.resume";

            try
            {
                lockFile = File.Create(PathLock);
            }
            catch (Exception ex)
            {
                throw new Exception("ClassResumeShorelineTileDownloads: " + ex.Message);
            }
        }

        /// <summary>
        /// The stream is closed before the delete because an unshared open file cannot be deleted.
        /// Errors are ignored, so Close can be called more than once or without a prior Activate.
        /// </summary>
        public void Close()
        {
            if (lockFile != null)
            {
                lockFile.Close();
                lockFile = null;
            }

            try
            {
                File.Delete(PathLock);
            }
            catch {}
        }


        /// <summary>
        /// Each delete has its own try so one failure does not stop the rest; File.Delete does not
        /// throw for a file that is already gone.
        /// </summary>
        public void DeleteResumeData()
        {
            try
            {
                File.Delete(PathCsvFileList);
            }
            catch {}

            try
            {
                File.Delete(PathCsvFile);
            }
            catch {}

            try
            {
                File.Delete(PathShorelineIndex);
            }
            catch {}

            try
            {
                File.Delete(PathTileScale);
            }
            catch {}
            
            try
            {
                File.Delete(PathPointIndex);
            }
            catch {}
        }


        /// <summary>
        /// Writes only paths that still exist, one per CRLF-terminated line, replacing any earlier
        /// list; an empty list writes an empty file.
        /// </summary>
        public void SaveCsvFileList(List<string> list)
        {
            try
            {
                string data = "";

                foreach (string i in list)
                {
                    if (File.Exists(i))
                    {
                        data += i + "\r\n";
                    }
                }

                File.WriteAllText(PathCsvFileList, data);
            }
            catch
            {
                throw;
            }
        }

        public void SaveCsvFile( string csvFile )
        {
            try
            {
                File.WriteAllText(PathCsvFile, csvFile + "\r\n");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Index 42 is stored as "42\r\n"; ReadAllLines later returns it as the single line "42".
        /// </summary>
        public void SaveShorelineIndex( int index )
        {
            try
            {
                File.WriteAllText( PathShorelineIndex, $"{index}\r\n" );
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stored as text; GetTileScale reads it back as a byte.
        /// </summary>
        public void SaveTileScale( int tileScale )
        {
            try
            {
                File.WriteAllText( PathTileScale, $"{tileScale}\r\n" );
            }
            catch
            {
                throw;
            }
        }

        public void SavePointIndex( int pointIndex )
        {
            try
            {
                File.WriteAllText( PathPointIndex, $"{pointIndex}\r\n" );
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty list when no list file exists. Lines naming missing files and repeated
        /// lines are dropped, and the first-seen order is kept. Any error is rewrapped with the
        /// method name.
        /// </summary>
        public List<string> GetCsvFileList()
        {
            try
            {
                List<string> list = new();

                if (File.Exists(PathCsvFileList))
                {
                    foreach (string line in File.ReadAllLines(PathCsvFileList))
                    {
                        if (File.Exists(line) && !list.Contains( line ))
                        {
                            list.Add( line );
                        }
                    }

                    return list;
                }

                return list;
            }
            catch (Exception ex)
            {
                throw new Exception("ClassResumeShorelineTileDownloads.GetCsvFileList: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first line that names an existing file. It throws if the resume file is
        /// absent or no such line is left.
        /// </summary>
        public string GetCsvFile()
        {
            try
            {
                foreach (string line in File.ReadAllLines(PathCsvFile))
                {
                    if (File.Exists(line))
                    {
                        return line;
                    }
                }

                throw new Exception("ClassResumeShorelineTileDownloads.GetCsvFile: Could not find the CsvFile.");
            }
            catch (Exception ex)
            {
                throw new Exception("ClassResumeShorelineTileDownloads.GetCsvFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first line that parses as an int, such as "42". It throws when none does.
        /// </summary>
        public int GetShorelineIndex()
        {
            try
            {
                foreach (string data in File.ReadAllLines(PathShorelineIndex))
                {
                    if (int.TryParse(data, out int index))
                    {
                        return index;
                    }
                }

                throw new Exception("ClassResumeShorelineTileDownloads.GetShorelineIndex: Could not find the index.");
            }
            catch (Exception ex)
            {
                throw new Exception("ClassResumeShorelineTileDownloads.GetShorelineIndex: " + ex.Message);
            }
        }

        /// <summary>
        /// A line such as "300" fails byte.TryParse, and a value above MaxScale is skipped. If no
        /// line passes both tests, the method throws.
        /// </summary>
        public byte GetTileScale()
        {
            try
            {
                foreach (string data in File.ReadAllLines(PathTileScale))
                {
                    if (byte.TryParse(data, out byte index) && 0 <= index && index <= MaxScale)
                    {
                        return index;
                    }
                }

                throw new Exception("ClassResumeShorelineTileDownloads.GetTileScale: Could not find the tile-scale.");
            }
            catch (Exception ex)
            {
                throw new Exception("ClassResumeShorelineTileDownloads.GetTileScale: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the point index the same way GetShorelineIndex reads its index: the first
        /// int-parsable line wins.
        /// </summary>
        public int GetPointIndex()
        {
            try
            {
                foreach (string data in File.ReadAllLines( PathPointIndex ) )
                {
                    if (int.TryParse(data, out int index))
                    {
                        return index;
                    }
                }

                throw new Exception("ClassResumeShorelineTileDownloads.GetPointIndex: Could not find the point-index.");
            }
            catch (Exception ex)
            {
                throw new Exception("ClassResumeShorelineTileDownloads.GetPointIndex: " + ex.Message);
            }
        }
    }
}
