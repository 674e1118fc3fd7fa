/*
 * Manages a folder of binary .shoreline files and draws them on a WPF canvas. Each file holds one
 * bounding box and one or more path records for a single Z level. New or Open point CacheFolder at
 * an existing folder, and GetBoundry, ConvertCsvShorelines and the folder-based Draw all work from
 * that folder. ConvertCsvShorelines reads a CSV of lat,lon lines split into paths by END lines.
 * For each Z from maxZ down to minZ it writes a header and then one path record per path through
 * ConvertShoreline, which thins the points to that level's grid. The two Draw methods read the
 * same layout back in the same order, so the writer and the readers must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using Shoreline_Tracer_Library;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassTiles;
using static Shoreline_Tracer_Library.ClassMercatorProjection;
using Path = System.IO.Path;

namespace Shoreline_Tracer.Classes
{
   public static class ClassShorelineCache
   {
      /// <summary>
      /// Set true only by New or Open when the given folder exists, and cleared by Close.
      /// </summary>
      public static bool IsOpen { get; private set; } = false;
      /// <summary>
      /// Folder scanned by GetBoundry and Draw and written to by ConvertCsvShorelines. Close leaves
      /// it unchanged, so it keeps the last folder opened.
      /// </summary>
      public static string CacheFolder { get; private set; } = "";
      /// <summary>
      /// Opacity of the filled polygon drawn for each path; the stroked polyline is always drawn at
      /// opacity 1.0.
      /// </summary>
      public static double ShorelineAreaOpacity { get; set; } = 1.0;
      /// <summary>
      /// Stroke colour of the polyline that joins a path's stroked points in both Draw methods.
      /// </summary>
      public static Color ShorelineColor { get; set; } = Colors.Brown;
      /// <summary>
      /// Fill colour of a path polygon, used only when the path was written as closed and the
      /// area-fill check box is checked.
      /// </summary>
      public static Color LandFillColor { get; set; } = Colors.SandyBrown;

      /// <summary>
      /// Stroke thickness of the shoreline polyline; the rectangle widths come from Draw's own
      /// arguments instead.
      /// </summary>
      public static byte ShorelineWidth { get; set; } = 1;

      /// <summary>
      /// Default level range runs from 0 up to MaxScale.
      /// </summary>
      public static byte MinZ { get; set; } = 0;
      public static byte MaxZ { get; set; } = MaxScale;

      /// <summary>
      /// Closes any open cache, then opens the folder only if it exists. A missing folder leaves
      /// the cache closed with CacheFolder unchanged. Its steps match Open's.
      /// </summary>
      public static void New(string folder)
      {
         // The folder chosen by the user is simply an initial folder
         // that defines the first Z-level of the shoreline-cache.
         Close(); // Close an old one.

         if(Directory.Exists(folder))
         {
            IsOpen = true;
            CacheFolder = folder;
         }
      }

      /// <summary>
      /// As in New, it closes first, and a missing folder leaves IsOpen false.
      /// </summary>
      public static void Open(string folder)
      {
         // The folder chosen by the user is simply an initial folder
         // that defines the first Z-level of the shoreline-cache.
         Close();  // close the old one.

         if(Directory.Exists(folder))
         {
            IsOpen = true;
            CacheFolder = folder;
         }
      }

      /// <summary>
      /// Only clears IsOpen. No file handle is kept between calls, since every reader and writer
      /// here is opened and disposed within one method.
      /// </summary>
      public static void Close()
      {
         IsOpen = false;
      }

      /// <summary>
      /// Looks under the document folder, not CacheFolder. Returns true only when a
      /// 'Shoreline-Cache' folder exists there and contains at least one subfolder; files directly
      /// inside it don't count.
      /// </summary>
      public static bool FolderExists()
      {
         string cacheFolder = GetDocumentFolder() + @"\Shoreline-Cache";

         if(!Directory.Exists(cacheFolder))
         {
            return false;
         }

         // The loop returns on the first subfolder found, so the rest are never listed.
         foreach(string folder in Directory.EnumerateDirectories(cacheFolder))
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Merges the bounding boxes in the headers of every Z*.shoreline file under CacheFolder, of
      /// any level and in any subfolder, into one rectangle in degrees. Throws when the folder or
      /// the files are missing, and returns null when the merged rectangle fails IsValid.
      /// </summary>
      public static ClassLatLonRectangle GetBoundry()
      {
         if(Directory.Exists(CacheFolder))
         {
            // Each start value is the opposite extreme, so the first header read replaces all
            // four.
            int maxLat = Int32.MinValue;
            int minLat = Int32.MaxValue;

            int maxLon = Int32.MinValue;
            int minLon = Int32.MaxValue;

            // SearchOption.AllDirectories also picks up files in subfolders of CacheFolder.
            string[] files = Directory.GetFiles(CacheFolder, "Z*.shoreline", SearchOption.AllDirectories);

            if(files.Length == 0)
            {
               throw new Exception("Could not find any shoreline-files in:\r\n'" + CacheFolder + "'");
            }

            foreach(string filePath in files)
            {
               try
               {
                  // Only the first 16 bytes are read: the header's four Int32 values north, west,
                  // south and east, in millionths of a degree.
                  using(var br = new BinaryReader(File.OpenRead(filePath)))
                  {
                     int north = br.ReadInt32();
                     int west = br.ReadInt32();
                     int south = br.ReadInt32();
                     int east = br.ReadInt32();

                     if(maxLat < north) maxLat = north;
                     if(minLat > south) minLat = south;
                     if(maxLon < east) maxLon = east;
                     if(minLon > west) minLon = west;
                  }
               }
               catch(Exception e)
               {
                  // A file that can't be opened or is shorter than the header is logged and
                  // skipped, and the other files still set the boundary.
                  Log.Write(true, "@E07.001", e.Message + " '" + filePath + "'");
               }
            }

            // Example: a merged north of 45500000 gives 45.5 degrees. If every file failed, the
            // extremes stay at Int32.MinValue and Int32.MaxValue, and IsValid decides whether the
            // rectangle built from them is returned.
            double lat = maxLat / 1000000.0;
            double lon = minLon / 1000000.0;
            double lat1 = minLat / 1000000.0;
            double lon1 = maxLon / 1000000.0;

            // Corners are passed as NW (lat, lon) then SE (lat1, lon1).
            var boundary = new ClassLatLonRectangle(lat, lon, lat1, lon1, "");

            if(boundary.IsValid()) return boundary;

            return null;
         }

         throw new Exception("ClassShorelineCache.Draw: Could not find the 'Shoreline-Cache' folder.");
      }

      /// <summary>
      /// Converts one CSV file into one .shoreline file per Z level, from maxZ down to minZ.
      /// Returns how many path records with points were written over all levels; for example, 3
      /// paths kept at levels 12, 11 and 10 return 9. Needs CacheFolder set to an existing folder
      /// and srcFile set. A missing srcFile returns 0 without writing, and with replace false an
      /// existing level file is kept and that level skipped.
      /// </summary>
      public static async Task<int> ConvertCsvShorelines(string srcFile, byte minZ, byte maxZ, bool replace)
      {
         int nConverted = 0;

         try
         {
            if(String.IsNullOrWhiteSpace(CacheFolder))
            {
               throw new Exception(
                 "ClassShorelineCache.ConvertCsvShorelines: The tile-cache " +
                 "folder is undefined.");
            }
            if(!Directory.Exists(CacheFolder))
            {
               throw new Exception(
                 "ClassShorelineCache.ConvertCsvShorelines: Could not find the " +
                 "tile-cache folder: '" + CacheFolder + "'");
            }

            if(String.IsNullOrWhiteSpace(srcFile))
            {
               throw new Exception(
                 "ClassShorelineCache.ConvertCsvShorelines: The shoreline " +
                 "csv-file path is undefined.");
            }

            if(File.Exists(srcFile))
            {
               // maxScale is the top level written; the level loop counts down from it.
               byte maxScale = maxZ;

               // The lines are read once; the first pass below blanks some of them in place, and
               // the second pass depends on that.
               var fileLines = await File.ReadAllLinesAsync(srcFile);

               List<ClassShorelineCoordinate> coordinates = new List<ClassShorelineCoordinate>();

               string srcFileName = Path.GetFileNameWithoutExtension(srcFile);

               Log.Write("");
               Log.Write("Source: '" + srcFileName + "'");

               // A file with no lines at all skips this block and goes to the log and throw after
               // it.
               if(fileLines.Length > 0)
               {
                  // We won't know the 'shoreline count' until we first
                  // process the src-file.

                  int nShorelines = 0;  // The number of paths ('end's) found in the src file.
                  string[] xx;
                  // Because it starts at 0, an END on the first line is compared with itself and
                  // blanked.
                  int i1 = 0;  // Prior line index: of the last point or counted END

                  int c = 0;  // Coordinate count

                  double maxLat = double.MinValue;
                  double minLon = double.MaxValue;
                  double minLat = double.MaxValue;
                  double maxLon = double.MinValue;

                  // First pass: validates each point, measures the boundary and counts the paths
                  // without writing anything, so an unparsable point throws before any file is
                  // created. For example, the lines '45.1,-63.2', 'END', 'END', '45.2,-63.1' count
                  // two paths: the second END is blanked, and the trailing point forms the second
                  // path.
                  for(int i = 0; i < fileLines.Length; ++i)
                  {
                     //--------- Scan file to find boundary and shoreline count -----------

                     if(!String.IsNullOrWhiteSpace(fileLines[i]))
                     {
                        // END is matched in any case after trimming.
                        if(fileLines[i].Trim().ToUpper()=="END")
                        {
                           // An END with no point since the last END (or the start) is a path
                           // with no points. Such an END is blanked so the write loop skips it
                           // too.
                           if(fileLines[i1].Trim().ToUpper() is "END" or "")
                           {
                              fileLines[i]=""; // ignore a path that doesn't have any coordinates
                           }
                           else { ++nShorelines; i1 = i; }
                        }
                        else
                        {
                           // Lines that don't split into exactly two fields are passed over here,
                           // but they make the write pass throw.
                           xx=fileLines[i].Split(',');

                           if(xx.Length == 2)
                           {
                              // A HIDE marker in the second field, in any case, is removed before
                              // parsing. Here it only needs stripping; the write pass also uses it
                              // to mark the point as not stroked.
                              if(xx[1].ToUpper().Contains("HIDE",
                                                         StringComparison.InvariantCultureIgnoreCase))
                              {
                                 xx[1]=xx[1].Replace("HIDE", "",
                                                     StringComparison.InvariantCultureIgnoreCase).Trim();
                              }

                              // GetLatLon parses the two text fields; a failure throws and aborts
                              // the whole conversion.
                              if(GetLatLon(xx[0], xx[1], out double lat, out double lon))
                              {
                                 if(maxLat < lat) maxLat = lat;
                                 if(minLat > lat) minLat = lat;
                                 if(minLon > lon) minLon = lon;
                                 if(maxLon < lon) maxLon = lon;

                                 // Counts the point and moves i1 to this line, so the next END is
                                 // counted.
                                 ++c;
                                 i1 = i;
                              }
                              else
                              {
                                 throw new Exception(
                                    $"ClassShorelineCache.ConvertCsvShorelines: Invalid (lat,lon) in line " +
                                    $"'{fileLines[i]}' in file:\r\n\r\n'{srcFile}'");
                              }
                           }
                        }
                     }
                  }

                  // At least one parsable point is required.
                  if(c == 0)
                  {
                     throw new Exception(
                        "ClassShorelineCache.ConvertCsvShorelines: Could not find any shoreline " +
                        "coordinates in file:\r\n\r\n'" + srcFile + "'");
                  }

                  // At least one END is required, so a file of points with no END throws here even
                  // though trailing points are otherwise counted as a path below.
                  if(nShorelines == 0)
                  {
                     throw new Exception(
                        "ClassShorelineCache.ConvertCsvShorelines: Could not find a shoreline 'END' in " +
                        "file:\r\n\r\n'" + srcFile + "'");
                  }

                  // Points after the last END are written as a path too.
                  if(fileLines[i1].Trim().ToUpper() != "END") ++nShorelines;

                  // A boundary with zero height or zero width is rejected, as from a single point
                  // or from points that all share one latitude or one longitude.
                  if(maxLat == minLat || minLon == maxLon)
                  {
                     throw new Exception(
                        $"ClassShorelineCache.ConvertCsvShorelines: Invalid shoreline boundary NW ({maxLat:F6},{minLon:F6}) " +
                        $"SE ({minLat:F6},{maxLon:F6}) in file:\r\n\r\n'{srcFile}'");
                  }

                  Log.Write($"Boundary = NW ({maxLat:F6},{minLon:F6}) SE ({minLat:F6},{maxLon:F6})");

                  // Degrees become millionths of a degree by truncating toward zero, so 45.1234567
                  // gives 45123456.
                  int rN = (int)(maxLat * 1000000.0);
                  int rW = (int)(minLon * 1000000.0);
                  int rS = (int)(minLat * 1000000.0);
                  int rE = (int)(maxLon * 1000000.0);

                  //----------------- We now know we can save the files ---------------

                  MainWindow.Object.tbStatus.Text += ", Z=";
                  await DelayFor("@D07.002", 9);

                  // Levels run from the highest down to minZ. Because z is an int, the loop also
                  // ends when minZ is 0.
                  for(int z = maxScale; z >= minZ; --z)
                  {
                     // The name carries the level and the four boundary values, e.g. 'Z12 45123456
                     // -63999999 44000000 -62000000'. Each level gets its own file, and another
                     // CSV with the same boundary and level maps to the same path.
                     string filename = $"Z{z} {rN} {rW} {rS} {rE}";
                     string zPath = CacheFolder+ @"\"+filename + ".shoreline";

                     // Each level number is appended to the status text, e.g. ', Z=12,11,10,' for
                     // levels 12 down to 10.
                     MainWindow.Object.tbStatus.Text += $"{z},";
                     await DelayFor("@D07.003", 9);

                     // We can't try / catch this because the 'finally' must occur
                     // before the next iteration of the loop.
                     // Use try/catch for each 'operation' instead of grouping
                     // several together.

                     if(File.Exists(zPath))
                     {
                        // With replace, a file that can't be deleted is logged and only that level
                        // is skipped. Without replace, an existing file is kept and its level
                        // skipped.
                        if(replace)
                        {
                           try
                           {
                              File.Delete(zPath);
                           }
                           catch(Exception e)
                           {
                              Log.Write("ClassShorelineCache.ConvertShoreline: Could not replace the file:\r\n\r\n'" +
                                        zPath + "'\r\n\r\n" + e.Message);
                              continue;
                           }
                        }
                        else continue;
                     }

                     // Keeps the running total so the check after the using block can tell whether
                     // this level wrote any path with points.
                     int nSaved = nConverted; // paths saved before this level

                     // File.Create truncates any file left in place. The header below must match
                     // what GetBoundry and Draw read: four Int32 bounds, a level byte, two
                     // length-prefixed strings and a path-count byte.
                     using(var bw = new BinaryWriter(File.Create(zPath)))
                     {
                        bw.Write(rN);
                        bw.Write(rW);
                        bw.Write(rS);
                        bw.Write(rE);
                        bw.Write((byte)z);
                        bw.Write(filename);
                        bw.Write(srcFileName);

                        // The count is written as one byte, matching Draw's ReadByte. It counts
                        // every path record, including those ConvertShoreline writes empty.
                        bw.Write((byte)nShorelines);

                        // Second pass, repeated for each level: points are gathered until an END,
                        // and each END writes one path record. Lines blanked by the first pass are
                        // skipped here as whitespace.
                        for(int s = 0; s < fileLines.Length; ++s)
                        {
                           string a = fileLines[s];

                           if(!String.IsNullOrWhiteSpace(a))
                           {
                              // This normalized copy is used only for the END test; points are
                              // parsed from the original line below.
                              a = a.Trim().ToUpper().Trim();

                              if(a == "END")
                              {
                                 //--------------------------------
                                 int nCoordinates = 0;
                                 // A write failure is rethrown with the source path added, which
                                 // ends the whole conversion.
                                 try
                                 {
                                    // On an END, the points gathered so far are written as one
                                    // path, and the scan goes on to the next path.
                                    nCoordinates = ConvertShoreline(srcFile, bw, (byte)z, coordinates);

                                    // ConvertShoreline returns 0 when the path is too short, and
                                    // ends it as an empty path, so it is left out of this level.
                                    if(nCoordinates > 0)
                                    {
                                       Log.Write($"Saved: '{filename}' points {nCoordinates}");
                                       ++nConverted;
                                    }
                                 }
                                 catch(Exception e)
                                 {
                                    throw new Exception(e.Message + "\r\n\r\n'" + srcFile + "'");
                                 }

                                 // Cleared so that the next path, or the next z level, starts
                                 // gathering points from an empty list.
                                 coordinates.Clear();
                                 continue;
                              }

                              xx=fileLines[s].Split(',');

                              if(xx.Length == 2)
                              {
                                 // Points are stroked unless the line carries HIDE. A hidden point
                                 // still goes into the filled polygon but is left out of the
                                 // outline drawn by Draw.
                                 bool isStroked = true; // default

                                 if(xx[1].ToUpper().Contains("HIDE",
                                                             StringComparison.InvariantCultureIgnoreCase))
                                 {
                                    xx[1] = xx[1].Replace("HIDE", "",
                                                          StringComparison.InvariantCultureIgnoreCase).Trim();
                                    isStroked = false;
                                 }

                                 if(GetLatLon(xx[0], xx[1], out double lat, out double lon))
                                 {
                                    coordinates.Add(new ClassShorelineCoordinate(lat, lon, isStroked));
                                 }
                                 else
                                 {
                                    throw new Exception(
                                       $"ClassShorelineCache.ConvertCsvShorelines: Invalid line " +
                                       $"'{fileLines[s]}' in file:\r\n\r\n'{srcFile}'");
                                 }
                              }
                              else
                              {
                                 // Any non-blank line that isn't END and doesn't split into
                                 // exactly two fields stops the conversion.
                                 throw new Exception(
                                    $"ClassShorelineCache.ConvertCsvShorelines: Invalid line " +
                                       $"'{fileLines[s]}' in file:\r\n\r\n'{srcFile}'");
                              }
                           } // end if there is a line to process
                        } // for all the lines in the src file.

                        // Points after the last END form a final path, matching the extra count
                        // added in the first pass.
                        if(coordinates.Count > 0)
                        {
                           try
                           {
                              int nCoordinates = ConvertShoreline(srcFile, bw, (byte)z, coordinates);

                              if(nCoordinates > 0)
                              {
                                 Log.Write($"Saved: '{filename}' points {nCoordinates}");
                                 ++nConverted;
                              }
                           }
                           catch(Exception e)
                           {
                              throw new Exception(e.Message + "\r\n\r\n'" + srcFile + "'");
                           }

                           // Cleared as on an END, so the next z level starts from an empty list.
                           coordinates.Clear();
                        }
                     } // using filestream foreach maxScale

                     // A level where every path was too short holds no path, so it gets no file.
                     if(nConverted == nSaved)
                     {
                        // If the delete fails, the file without paths stays on disk and the
                        // failure is only logged.
                        try
                        {
                           File.Delete(zPath);
                        }
                        catch(Exception ex)
                        {
                           Log.Write($"ClassShorelineCache.ConvertShoreline: {ex.Message}\r\n'{zPath}'");
                        }
                     }
                  } // Next z

                  // Reached after all levels; errors inside the loop have already thrown.
                  return nConverted;

               } // Src file has content.

               // Reached only when the file has no lines at all.
               Log.Write("The file is empty: '" + srcFileName + "'");

               throw new Exception(
                  "ClassShorelineCache.ConvertCsvShorelines: Could not find " +
                  "any coordinates in file: '" + srcFile + "'");
            }
         }
         catch
         {
            throw;
         }

         // Reached only when srcFile doesn't exist, so the result is 0.
         return nConverted;
      }

      /// <summary>
      /// Writes one path: a closed flag, then runs of points with the same stroke state (Int32
      /// count, bool stroked, count pairs of Int32 lat and lon), and ends with -1 and "EOD".
      /// Returns 0 when fewer than 3 points are given, or fewer than 2 remain after filtering;
      /// the path is then written empty (a flag, -1 and "EOD"), so the header's count still holds.
      /// </summary>
      public static int ConvertShoreline(string srcfile, BinaryWriter bw, byte tz, List<ClassShorelineCoordinate> coordinates)
      {
         //-------------------------------------------------------

         if(coordinates.Count < 3)
         {
            // The empty record still starts with a closed flag, so a reader takes its usual steps:
            // the flag, a -1 count that ends its run loop, then the EOD string.
            bw.Write(false);
            bw.Write(-1);
            bw.Write("EOD");
            return 0;
         }

         List<ClassShorelineCoordinate> filtered = new List<ClassShorelineCoordinate>();

         // i indexes the input. The filter keeps the first point and then each point whose scaled
         // position differs from the last point kept.
         int i = 0;
         int nCoordinates = coordinates.Count;

         try
         {
            // 1) Process the first (defines 'closed')

            bool isClosed = (coordinates[0].Lat == coordinates[coordinates.Count - 1].Lat &&
                             coordinates[0].Lon == coordinates[coordinates.Count - 1].Lon);

            // Closed means the first and last points are exactly equal, so a ring whose ends
            // differ slightly is written open and Draw won't fill it.
            if(!isClosed)
            {
               Log.Write("A shoreline path is not closed in: " + srcfile);
            }

            // The flag comes from the unfiltered input points.
            bw.Write(isClosed);

            filtered.Clear();

            //-------- Remove multiple points for a single tile (add the first one in time)

            if(i < nCoordinates)
            {
               var pp = coordinates[i++];
               filtered.Add(pp);

               // The position WorldToTilePos returns for level tz is scaled by 256 and truncated,
               // which puts each point on a grid of 256 steps per unit of that position.
               ClassTilePosition p = WorldToTilePos(pp.Lat, pp.Lon, tz);

               int tx = (int)(256 * p.X);
               int ty = (int)(256 * p.Y);

               for(; i < nCoordinates; ++i)
               {
                  pp = coordinates[i];

                  p = WorldToTilePos(pp.Lat, pp.Lon, tz);

                  int ttx = (int)(256 * p.X);
                  int tty = (int)(256 * p.Y);

                  // Only consecutive repeats are dropped. X values 3.501 and 3.503 both scale to
                  // 896, so with equal Y the second point is skipped, while a later point that
                  // comes back to an earlier cell is kept.
                  if(tx != ttx || ty != tty)
                  {
                     filtered.Add(pp);

                     tx = ttx;
                     ty = tty;
                  }
               } // Filter the coordinates for a z level

               // Check for an unviable path.

               if(filtered.Count < 2)
               {
                  // The closed flag is already written, so only the -1 and EOD are added to finish
                  // an empty record.
                  bw.Write(-1);
                  bw.Write("EOD");
                  return 0;
               }
            }
         }
         catch(Exception e)
         {
            // Errors are rewrapped with this method's name, and ConvertCsvShorelines adds the
            // source path.
            throw new Exception("ClassShorelineCache.ConvertShoreline: " + e.Message);
         }

         // -------------------------------------

         try
         {
            if(filtered.Count < 2)
            {
               bw.Write(-1);
               bw.Write("EOD");
               return 0;
            }

            // Runs start with the first point's stroke state.
            bool currentStroke = filtered[0].Stroke;

            List<ClassShorelineCoordinate> events = new List<ClassShorelineCoordinate>();

            // Save the stroked state with a collection of points

            for(int s = 0; s < filtered.Count; ++s)
            {
               var cc = filtered[s];

               // The point that changes the stroke state starts the next run.
               if(currentStroke == cc.Stroke)
               {
                  events.Add(cc);
               }
               else
               {
                  // A change of state flushes the run gathered so far as a count, the state, and
                  // Int32 lat/lon pairs in millionths of a degree, truncated as for the boundary.
                  // Example: states T, T, F, T give the runs (2, T), (1, F), (1, T).
                  bw.Write(events.Count);
                  bw.Write(currentStroke);

                  foreach(var evnt in events)
                  {
                     int lat = (int)(evnt.Lat * 1000000.0);
                     bw.Write(lat);

                     int lon = (int)(evnt.Lon * 1000000.0);
                     bw.Write(lon);
                  }

                  events.Clear();
                  events.Add(cc);

                  currentStroke = cc.Stroke;
               }
            } //---------

            // Save the remaining events.

            if(events.Count > 0)
            {
               // The last run is never empty here, since each flush starts the next run with the
               // point that changed the state.
               bw.Write(events.Count);
               bw.Write(currentStroke);

               foreach(var evnt in events)
               {
                  int lat = (int)(evnt.Lat * 1000000.0);
                  bw.Write(lat);

                  int lon = (int)(evnt.Lon * 1000000.0);
                  bw.Write(lon);
               }
            }

            // The -1 count ends Draw's run loop, which reads counts while they are above 0; EOD
            // follows as a check string.
            bw.Write(-1);
            bw.Write("EOD");

            // Returns the number of points kept after filtering, not the input count.
            return filtered.Count;
         }
         catch(Exception e)
         {
            throw new Exception("ClassShorelineCache.ConvertShoreline: " + e.Message);
         }
      } // Convert shoreline

      /// <summary>
      /// For every cache file whose name starts with Z and the current plot scale, draws its
      /// bounding rectangle when sWidth &gt; 0 and its paths when drawShorelines is set, skipping
      /// files outside the current view. When cWidth &gt; 0 it then draws one rectangle around the
      /// merged bounds of all those files. Throws when CacheFolder is missing, while an error in
      /// one file is logged and the next file is tried.
      /// </summary>
      public static void Draw(Canvas canvas, bool drawShorelines, byte sWidth, Color sColor, byte cWidth, Color cColor)
      {
         // Draw the 'Shoreline-Cache' rectangles and/or the shorelines
         // when their Z-level matches the current zoom-level.

         // The files are arranged per Z-level in this context.

         if(Directory.Exists(CacheFolder))
         {
            try
            {
               Brush sBrush = new SolidColorBrush(sColor);
               Brush cBrush = new SolidColorBrush(cColor);
               Brush lfBrush = new SolidColorBrush(LandFillColor);

               double opacity = ShorelineAreaOpacity;

               byte plotScale = MainWindow.Object.GetPlotScale();

               ClassDrawingData d = MainWindow.Object.DrawingData;

               Brush shorelineBrush = new SolidColorBrush(ShorelineColor);

               int maxLat = Int32.MinValue;
               int minLat = Int32.MaxValue;

               int maxLon = Int32.MinValue;
               int minLon = Int32.MaxValue;

               // The pattern Z{plotScale}* also matches longer level numbers, so Z1* picks up Z12
               // files; for shorelines, the level byte in the header is compared below.
               foreach(string filePath in Directory.EnumerateFiles(CacheFolder, $"Z{plotScale}*.shoreline", SearchOption.AllDirectories))
               {
                  try
                  {
                     using(var br = new BinaryReader(File.OpenRead(filePath)))
                     {
                        int north = br.ReadInt32();
                        int west = br.ReadInt32();
                        int south = br.ReadInt32();
                        int east = br.ReadInt32();

                        // The merged bounds are updated before the view test, so the cache
                        // rectangle drawn at the end covers files outside the view too.
                        if(maxLat < north) maxLat = north;
                        if(minLat > south) minLat = south;
                        if(maxLon < east) maxLon = east;
                        if(minLon > west) minLon = west;

                        double bigN = north / 1000000.0;
                        double bigW = west / 1000000.0;
                        double bigS = south / 1000000.0;
                        double bigE = east / 1000000.0;

                        // A file is skipped when its box lies wholly north, south, east or west of
                        // the view in DrawingData, and touching edges count as outside.
                        if(bigN <= d.LatS) continue;
                        if(bigS >= d.LatN) continue;
                        if(bigE <= d.LonW) continue;
                        if(bigW >= d.LonE) continue;

                        // Draw a rectangle

                        if(sWidth > 0)
                        {
                           try
                           {
                              // Both corners must map to the canvas. The rectangle is placed at
                              // the NW corner, with its width and height taken from the distance
                              // to the SE corner.
                              if(MainWindow.Object.GetCanvasXY(bigN, bigW, 0, 0, out double x1, out double y1) &&
                                 MainWindow.Object.GetCanvasXY(bigS, bigE, 0, 0, out double x2, out double y2))
                              {
                                 var r = new Rectangle
                                 {
                                    Stroke = sBrush,
                                    StrokeThickness = (double)sWidth,
                                    Width = Math.Abs(x2 - x1),
                                    Height = Math.Abs(y1 - y2)
                                 };

                                 _ = canvas.Children.Add(r);

                                 Canvas.SetLeft(r, x1);
                                 Canvas.SetTop(r, y1);
                              }
                           }
                           catch(Exception e)
                           {
                              Log.Write(true, "@E07.004", $"Could not draw the shoreline rectangle. {e.Message} '{Path.GetFileName(filePath)}'");
                           }
                        }

                        // Get and Draw the Shoreline 

                        if(drawShorelines)
                        {
                           // Reading goes on from the header in the order ConvertCsvShorelines
                           // wrote it; skipping a field would misalign every later read.
                           var filez = br.ReadByte(); // 'filez' just to show so it has been read

                           // A file of another level, matched only through the name pattern, is
                           // left after its rectangle is drawn.
                           if(filez != plotScale) continue;

                           string filename = br.ReadString(); // filename
                           string srcFile = br.ReadString();

                           byte nShorelines = br.ReadByte();

                           for(int n = 0; n < nShorelines; ++n)
                           {
                              // A path is filled only when it was written as closed and the
                              // area-fill check box is checked. The flag is read first either way,
                              // because it begins the path record.
                              bool closed = br.ReadBoolean() &&
                                            MainWindow.Object.xbShorelineAreaFill.IsChecked.Value;

                              // The polygon gets every point of the path, while the polyline joins
                              // only the stroked points and passes over hidden ones.
                              PointCollection shorelinePointCollection = new PointCollection();
                              PointCollection openPointCollection = new PointCollection();

                              Polygon shorelinePolygon = new Polygon
                              {
                                 FillRule = FillRule.Nonzero,
                                 Opacity = opacity,
                              };

                              Polyline polyline = new Polyline
                              {
                                 StrokeThickness = (double)ShorelineWidth,
                                 Stroke = shorelineBrush,
                                 Opacity = 1.0,
                              };

                              int nCoordinates;

                              // Runs are read until a count of 0 or less; ConvertShoreline ends
                              // each path with -1.
                              while((nCoordinates = br.ReadInt32()) > 0)
                              {
                                 bool isStroked = br.ReadBoolean();

                                 for(int i = 0; i < nCoordinates; ++i)
                                 {
                                    int lat = br.ReadInt32();
                                    int lon = br.ReadInt32();

                                    double llat = lat / 1000000.0;
                                    double llon = lon / 1000000.0;

                                    // Points that GetCanvasXY can't map are left out of both
                                    // collections.
                                    if(MainWindow.Object.GetCanvasXY(llat, llon, 0, 0,
                                                                     out double x,
                                                                     out double y))
                                    {
                                       Point p = new Point(x, y);

                                       shorelinePointCollection.Add(p);

                                       if(isStroked) openPointCollection.Add(p);
                                    }
                                 } //--------------
                              } // 'nShorelines' per z-level in the output file

                              if(closed)
                              {
                                 shorelinePolygon.Fill = lfBrush;
                              }
                              else
                              {
                                 shorelinePolygon.Fill = (Brush)null;
                              }

                              shorelinePolygon.Points = shorelinePointCollection;
                              _ = canvas.Children.Add(shorelinePolygon);

                              // Draw the stroked shoreline points as a polyline.

                              polyline.Points = openPointCollection;
                              _ = canvas.Children.Add(polyline);

                              // A string other than EOD means the reads have lost step with the
                              // file. It is only logged, and the next path is read from that
                              // position.
                              string EOD = br.ReadString(); // EOD

                              if(EOD != "EOD") Log.Write($"Expected EOD and not '{EOD}'");

                           } // next shoreline
                        }
                     }
                  }
                  catch(Exception e)
                  {
                     Log.Write(true, "@E07.005", e.Message + " '" + Path.GetFileName(filePath)+ "'");
                  }
               } // next file in the folder

               //----------------

               if(cWidth > 0)
               {
                  try
                  {
                     // With no matching file, the extremes stay at Int32.MinValue and
                     // Int32.MaxValue, giving bigN about -2147.48 and bigS about 2147.48 before
                     // the view tests.
                     double bigN = maxLat / 1000000.0;
                     double bigW = minLon / 1000000.0;
                     double bigS = minLat / 1000000.0;
                     double bigE = maxLon / 1000000.0;

                     // These return rather than skip, because the cache rectangle is the last
                     // thing drawn.
                     if(bigN <= d.LatS) return;
                     if(bigS >= d.LatN) return;
                     if(bigE <= d.LonW) return;
                     if(bigW >= d.LonE) return;

                     // Draw a rectangle

                     if(MainWindow.Object.GetCanvasXY(bigN, bigW, 0, 0, out double x1, out double y1) &&
                        MainWindow.Object.GetCanvasXY(bigS, bigE, 0, 0, out double x2, out double y2))
                     {
                        var r = new Rectangle
                        {
                           Stroke = cBrush,
                           StrokeThickness = (double)cWidth,
                           Width = Math.Abs(x2 - x1),
                           Height = Math.Abs(y1 - y2)
                        };

                        _ = canvas.Children.Add(r);

                        Canvas.SetLeft(r, x1);
                        Canvas.SetTop(r, y1);
                     }
                  }
                  catch(Exception e)
                  {
                     Log.Write(true, "@E07.006", $"Could not draw the 'Shoreline-Cache' boundary rectangle. {e.Message}\r\n'{CacheFolder}'");
                  }
               }
            }
            catch(Exception e)
            {
               // Errors outside the per-file handlers are rethrown with this method's name added.
               throw new Exception("ClassShorelineCache.Draw: " + e.Message);
            }
         }
         else
         {
            throw new Exception("ClassShorelineCache.Draw: Could not find the 'Shoreline-Cache' folder.");
         }
      }

      /// <summary>
      /// Draws the paths of one .shoreline file, without a rectangle and without comparing its
      /// level byte to the plot scale. Returns early when its box lies outside the view, and logs
      /// read errors rather than throwing them.
      /// </summary>
      public static void Draw(string shorelineFile, Canvas canvas)
      {
         try
         {
            Brush lfBrush = new SolidColorBrush(LandFillColor);

            double opacity = ShorelineAreaOpacity;

            byte plotScale = MainWindow.Object.GetPlotScale();

            ClassDrawingData d = MainWindow.Object.DrawingData;

            Brush shorelineBrush = new SolidColorBrush(ShorelineColor);

            int maxLat = Int32.MinValue;
            int minLat = Int32.MaxValue;

            int maxLon = Int32.MinValue;
            int minLon = Int32.MaxValue;

            try
            {
               using(var br = new BinaryReader(File.OpenRead(shorelineFile)))
               {
                  int north = br.ReadInt32();
                  int west = br.ReadInt32();
                  int south = br.ReadInt32();
                  int east = br.ReadInt32();

                  if(maxLat < north) maxLat = north;
                  if(minLat > south) minLat = south;
                  if(maxLon < east) maxLon = east;
                  if(minLon > west) minLon = west;

                  double bigN = north / 1000000.0;
                  double bigW = west / 1000000.0;
                  double bigS = south / 1000000.0;
                  double bigE = east / 1000000.0;

                  // Same view test as the folder Draw, but it returns, since only one file is
                  // drawn.
                  if(bigN <= d.LatS) return;
                  if(bigS >= d.LatN) return;
                  if(bigE <= d.LonW) return;
                  if(bigW >= d.LonE) return;

                  // Get and Draw the Shoreline 

                  var filez = br.ReadByte(); // 'filez' just to show so it has been read

                  string filename = br.ReadString(); // filename
                  string srcFile = br.ReadString();

                  byte nShorelines = br.ReadByte();

                  // Path records are read exactly as in the folder Draw, from the closed flag
                  // through the runs to EOD.
                  for(int n = 0; n < nShorelines; ++n)
                  {
                     bool closed = br.ReadBoolean() &&
                                   MainWindow.Object.xbShorelineAreaFill.IsChecked.Value;

                     PointCollection shorelinePointCollection = new PointCollection();
                     PointCollection openPointCollection = new PointCollection();

                     Polygon shorelinePolygon = new Polygon
                     {
                        FillRule = FillRule.Nonzero,
                        Opacity = opacity,
                     };

                     Polyline polyline = new Polyline
                     {
                        StrokeThickness = (double)ShorelineWidth,
                        Stroke = shorelineBrush,
                        Opacity = 1.0,
                     };

                     int nCoordinates;

                     // Reads runs until the -1 that ConvertShoreline writes after each path.
                     while((nCoordinates = br.ReadInt32()) > 0)
                     {
                        bool isStroked = br.ReadBoolean();

                        for(int i = 0; i < nCoordinates; ++i)
                        {
                           int lat = br.ReadInt32();
                           int lon = br.ReadInt32();

                           double llat = lat / 1000000.0;
                           double llon = lon / 1000000.0;

                           if(MainWindow.Object.GetCanvasXY(llat, llon, 0, 0,
                                                            out double x,
                                                            out double y))
                           {
                              Point p = new Point(x, y);

                              shorelinePointCollection.Add(p);

                              if(isStroked) openPointCollection.Add(p);
                           }
                        } //--------------
                     } // 'nShorelines' per z-level in the output file

                     if(closed)
                     {
                        shorelinePolygon.Fill = lfBrush;
                     }
                     else
                     {
                        shorelinePolygon.Fill = (Brush)null;
                     }

                     shorelinePolygon.Points = shorelinePointCollection;
                     _ = canvas.Children.Add(shorelinePolygon);

                     // Draw the stroked shoreline points as a polyline.

                     polyline.Points = openPointCollection;
                     _ = canvas.Children.Add(polyline);

                     string EOD = br.ReadString(); // EOD

                     if(EOD != "EOD") Log.Write($"Expected EOD and not '{EOD}'");

                  } // next shoreline
               }
            }
            catch(Exception e)
            {
               Log.Write(true, "@E07.007", e.Message + " '" + Path.GetFileName(shorelineFile) + "'");
            }
         }
         catch(Exception e)
         {
            throw new Exception("ClassShorelineCache.Draw: " +e.Message);
         }
      }

      /// <summary>
      /// Returns the document folder's 'Shoreline-Cache' subfolder, creating it when needed.
      /// Returns an empty string when the document folder doesn't exist or the subfolder can't be
      /// created. Unlike FolderExists, it doesn't look at the folder's contents.
      /// </summary>
      public static string? GetShorelineCacheFolder()
      {
         // A null document folder becomes an empty string, which Directory.Exists reports as
         // missing.
         string? folder = GetDocumentFolder() ?? "";

         if(!Directory.Exists(folder))
         {
            return "";
         }

         folder += @"\Shoreline-Cache";

         try
         {
            CreateDirectory(folder);
         }
         catch(Exception e)
         {
            Log.Write($"Could not create the '..\\Shoreline-Cache' folder: {e.Message}\r\n'{folder}'");
            return "";
         }

         return folder;
      }

      /// <summary>
      /// Shared log named after this class; it records conversion progress and the per-file errors
      /// in the readers.
      /// </summary>
      private static readonly ClassLog Log = new ClassLog(nameof(ClassShorelineCache));
   }
}
