/*
 * Loads a site map as a PNG plus a sidecar .hdr text file that gives the image size and the
 * latitude and longitude of its north-west and south-east reference points. It then rescales the
 * picture to the pixel span those corners cover at a chosen tile zoom. Load fills ImageSource,
 * Width, Height, LeftTop, RightBottom, NW and SE; on the first problem it logs a coded error and
 * returns false. ResizeImage needs all of those values and returns null until they are present.
 * ImageSource is assigned before the header is read, so it stays set if the header later fails.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Shoreline_Tracer_Library
{
    public class ClassGeoReferencedImage
    {
        private readonly ClassLog Log = new ClassLog("ClassGeoReferencedImage");
        /// <summary>
        /// Load site location map
        /// </summary>
        /// <param name="file">Site location map hdr file path</param>
        /// <returns></returns>
        public bool Load(string file)
        {
            // These 2 files are being loaded instead of the source img+hdr, 
            // because of unknown issues that only occur when the img+hdr are files
            // are loaded from the netwrok, our program cannot open them.

            string path = System.IO.Path.GetDirectoryName(file);
            // Only the directory and base name of file are used: "site.img" and "site.hdr" both
            // lead to site.hdr and site.png in the same folder.
            string filename = System.IO.Path.GetFileNameWithoutExtension(file);
            string fileHdr = path + "\\" + filename + ".hdr";
            string fileImg = path + "\\" + filename + ".png";

            // ArcGIS .hdr file
            if (!System.IO.File.Exists(fileHdr))
            {
                Log.Write(true, "@E10.001", "ClassGeoReferencedImage.Load: Could not find the hdr-file '" + fileHdr + "'");
                return false;
            }
            if (!System.IO.File.Exists(fileImg))
            {
                Log.Write(true, "@E10.002", "ClassGeoReferencedImage.Load: Could not find the png-file '" + fileImg + "'");
                return false;

            }
            try
            {
                System.Windows.Media.Imaging.BitmapImage src = new BitmapImage();
                src.BeginInit();
                // OnLoad decodes the whole file during EndInit, so the file is not held open
                // afterwards. IgnoreImageCache makes a repeated load of the same path read the
                // file again instead of reusing a cached image.
                src.CreateOptions = BitmapCreateOptions.IgnoreImageCache | BitmapCreateOptions.PreservePixelFormat;
                src.CacheOption = BitmapCacheOption.OnLoad;
                src.UriSource = new Uri(fileImg);
                src.EndInit();

                ImageSource = src;
            }
            catch (Exception exc)
            {
                Log.Write(true, "@E10.003", $"ClassGeoReferencedImage.Load png-file: {exc.Message} '{fileImg}'");
                return false;
            }

            // Load site location map hdr file
            try
            {
                string[] lines = System.IO.File.ReadAllLines(fileHdr);
                if (lines.Length == 0)
                {
                    Log.Write(true, "@E10.004", "ClassGeoReferencedImage.Load hdr-file: The file is empty. '" + fileHdr + "'");
                    return false;
                }

                // Each flag is set when its required line is accepted; once all three are true,
                // the remaining lines are not read.
                bool boRALine = false;
                bool boNWCoordinate = false;
                bool boSECoordinate = false;
                foreach (string line in lines)
                {
                    if (boRALine & boNWCoordinate & boSECoordinate) break;

                    // Upper-casing makes the keys case-insensitive in the file.
                    string ucline = line.ToUpper();
                    if (ucline.Contains("RA="))
                    {
                        // values[0] is the text before "RA=", so the width and height are at [1]
                        // and [2].
                        string[] values = ucline.Split(new string[] { "RA=", "," }, StringSplitOptions.TrimEntries);
                        // "RA=800,600" gives width 800 and height 600. A line with fewer parts
                        // fails the whole load. A line whose numbers don't parse, or fall outside
                        // 1..32766, is skipped, and a later RA line can still succeed.
                        if (values.Length > 2)
                        {
                            int w, h;
                            if (int.TryParse(values[1], out w))
                            {
                                if (w > 0 && w < Int16.MaxValue)
                                {
                                    if (int.TryParse(values[2], out h))
                                    {
                                        if (h > 0 && h < Int16.MaxValue)
                                        {
                                            // These casts cannot overflow, because both values
                                            // were checked against Int16.MaxValue.
                                            Height = (UInt16)h;
                                            Width = (UInt16)w;
                                            boRALine = true;
                                            continue;
                                        }
                                    }
                                }
                            }
                            continue;
                        }
                        else
                        {
                            Log.Write(true, "@E10.005", $"ClassGeoReferencedImage.Load hdr-file: Invalid RA=#,# '{ucline}'. '{fileHdr}'");
                            return false;
                        }

                    }

                    // REF pixel positions are checked against Width and Height, so the RA line
                    // must come before the REF lines; otherwise the 1024 defaults bound them.
                    if (ucline.Contains("REF/"))
                    {
                        string[] values = ucline.Split(new string[] { "REF/", "," }, StringSplitOptions.TrimEntries);
                        // "REF/1,10,20,52.5,4.25" splits into "", "1", "10", "20", "52.5", "4.25":
                        // corner index, pixel x, pixel y, latitude and longitude. Fewer than six
                        // parts fails the load.
                        if (values.Length > 5)
                        {
                            int x, y;
                            double lat, lon;
                            if (int.TryParse(values[2], out x))
                            {
                                // A value that doesn't parse or is out of range makes the line be
                                // skipped silently. The ranges are x in 0..Width-1, y in
                                // 0..Height-1, latitude from -90 up to but not including 90, and
                                // longitude from -180 up to but not including 180.
                                if (0 <= x && x < Width)
                                {
                                    if (int.TryParse(values[3], out y))
                                    {
                                        if (0 <= y && y < Height)
                                        {
                                            if (double.TryParse(values[4], out lat))
                                            {
                                                if (-90 <= lat && lat < 90)
                                                {
                                                    if (double.TryParse(values[5], out lon))
                                                    {
                                                        if (-180 <= lon && lon < 180)
                                                        {
                                                            // Only a fully valid line with a corner index other
                                                            // than 1 or 2 fails the load. A repeated index seen
                                                            // before all three flags are set overwrites the
                                                            // earlier point.
                                                            if (values[1] == "1")
                                                            {
                                                                LeftTop = new Point(x, y);
                                                                NW = new ClassCoordinate(lat, lon);
                                                                boNWCoordinate = true;
                                                                continue;
                                                            }
                                                            else if (values[1] == "2")
                                                            {
                                                                RightBottom = new Point(x, y);
                                                                SE = new ClassCoordinate(lat, lon);
                                                                boSECoordinate = true;
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                Log.Write(true, "@E10.006", $"ClassGeoReferencedImage.Load hdr-file: Invalid REF/# '{ucline}' Expected 1 (NW) or 2 (SE). '{fileHdr}'");
                                                                return false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Write(true, "@E10.007", $"ClassGeoReferencedImage.Load hdr-file: REF/#,#,#,#.#,#.# '{ucline}'. '{fileHdr}'");
                            return false;
                        }
                    }

                }


                // Reports only the first missing item, checked in the order RA, NW, SE.
                if (!boRALine)
                {
                    Log.Write(true, "@E10.008", "ClassGeoReferencedImage.Load hdr-file: RA=#,# not found. '" + fileHdr + "'"); return false;
                }
                else if (!boNWCoordinate)
                {
                    Log.Write(true, "@E10.009", "ClassGeoReferencedImage.Load hdr-file: REF/1 (NW) not found. '" + fileHdr + "'"); return false;
                }
                else if (!boSECoordinate)
                {
                    Log.Write(true, "@E10.010", "ClassGeoReferencedImage.Load hdr-file: REF/2 (SE) not found. '" + fileHdr + "'"); return false;
                }
            }
            catch (Exception exc)
            {
                // Any exception while reading or parsing the header, such as an unreadable file,
                // is logged and makes the load return false.
                Log.Write(true, "@E10.011", $"ClassGeoReferencedImage.Load hdr-file: {exc.Message} '{fileHdr}'"); return false;
            }

            // Image file path
            FilePath = fileHdr;

            return true;
        }

        /// <summary>
        /// Zoom/resizes image
        /// Causes the image to be displayed unclearly.
        /// </summary>
        public ImageSource ResizeImage(byte z)
        {
            // LeftTop and RightBottom are only checked for presence here; the scaling uses NW and
            // SE alone.
            if (ImageSource != null && NW != null && SE != null &&
                    LeftTop.HasValue && RightBottom.HasValue)
            {
                try
                {
                    // World
                    ClassTilePosition nw = ClassTiles.WorldToTilePos(NW.lat, NW.lon, z);
                    ClassTilePosition se = ClassTiles.WorldToTilePos(SE.lat, SE.lon, z);

                    // View
                    int vnwx = (int)(256 * nw.X);
                    int vnwy = (int)(256 * nw.Y);
                    int vsex = (int)(256 * se.X);
                    int vsey = (int)(256 * se.Y);

                    // The corners' world pixels at zoom z, truncated to whole pixels, give the
                    // target size: nw.X 10.0 and se.X 10.5 give 2560 and 2688, so mw is 128. Abs
                    // keeps the size positive whichever way round the corners lie.
                    int mw = Math.Abs(vsex - vnwx);
                    int mh = Math.Abs(vsey - vnwy);


                    // X and Y are the NW corner's world pixel, used to place the scaled image.
                    // They are updated before the bitmap is made, so they change even if rendering
                    // then fails.
                    X = vnwx;
                    Y = vnwy;

                    return CreateResizedImage(ImageSource, mw, mh, 0);
                }
                catch (Exception exc)
                {
                    // A failure is logged and falls through to return null.
                    Log.Write("@E10.012 ClassGeoReferencedImage.ResizeImage: " + exc.Message);
                }
            }
            return null;
        }

        #region Properties

        /// <summary>
        /// Stretches the whole source into a rectangle inset by margin on a width-by-height bitmap,
        /// so the aspect ratio follows width and height rather than the source. Rendering a
        /// DrawingVisual into a RenderTargetBitmap at 96 DPI makes one device-independent unit
        /// equal one pixel, so the result is exactly width by height pixels. Rect throws if twice
        /// the margin exceeds either size.
        /// </summary>
        private static BitmapSource CreateResizedImage(ImageSource source, int width, int height, int margin)
        {
            try
            {

                Rect rect = new Rect(margin, margin, width - margin * 2, height - margin * 2);

                DrawingGroup group = new DrawingGroup();
                // High-quality scaling applies to the image drawing inside the group, whether it
                // is enlarged or shrunk.
                RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
                group.Children.Add(new ImageDrawing(source, rect));

                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    drawingContext.DrawDrawing(group);

                RenderTargetBitmap resizedImage = new RenderTargetBitmap(
                    width, height,        // Resized dimensions
                    96, 96,               // Default DPI values
                    PixelFormats.Default);     // Default pixel format
                resizedImage.Render(drawingVisual);
                return resizedImage;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Contains the West North and East South coordinates of a map.
        /// </summary>
        public ClassCoordinate NW { get; set; }
        public ClassCoordinate SE { get; set; }

        /// <summary>
        /// Pixel positions of the REF/2 and REF/1 points inside the image; they stay null until a
        /// header supplies them.
        /// </summary>
        public Point? RightBottom { get; set; }
        public Point? LeftTop { get; set; }
        public ImageSource ImageSource { get; set; }
        /// <summary>
        /// Location of pixel on screen
        /// </summary>
        public int X { get; set; }
        /// <summary>
        /// Set by ResizeImage together with X.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// These defaults apply until an RA line is read, including when REF pixel positions are
        /// checked.
        /// </summary>
        public UInt16 Height { get; set; } = 1024;
        public UInt16 Width { get; set; } = 1024;
        public string FilePath { get; set; } = "";
        public Image Image { get; set; } = new Image();
        #endregion
    }
}
