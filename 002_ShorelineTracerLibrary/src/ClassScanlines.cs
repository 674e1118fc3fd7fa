using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The scan-line profile the classifier traces with, kept in a '*.profile' text file. Each
    /// scan-line is its water-side "x,y" offsets, "0,0", its land-side offsets and "END", e.g.
    /// "-16,0 -8,0 0,0 8,0 16,0 END"; the offsets are separated by spaces or line breaks.
    /// </summary>
    public static class ClassScanlines
    {
        public static List<ClassScanline> List { get; } = new();
        public static bool DrawScanline { get; set; } = false;
        public static bool DrawScanlineRectangle { get; set; } = false;
        public static bool IsModified { get; set; } = false;
        /// <summary>
        /// The profile file last loaded.
        /// </summary>
        public static string FilePath { get; private set; } = "";
        /// <summary>
        /// The profile's scan-lines as text, one "x,y … 0,0 … x,y END" line each.
        /// </summary>
        public static string ScanlineTextLines { get; private set; } = "";

        /// <summary>
        /// Gets the profile folder '{Doc}\Scan-line Profiles', creating it, or "" without a
        /// document folder.
        /// </summary>
        public static string GetScanlineFolder()
        {
            string documentFolder = ClassGlobal.GetDocumentFolder();
            if (string.IsNullOrWhiteSpace(documentFolder)) return "";
            string folder = $"{documentFolder}\\Scan-line Profiles";
            _ = Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Loads a profile file into List. "END" is matched in any case. Throws on an offset that
        /// is not "x,y" or a scan-line without its "0,0", leaving List as it was.
        /// </summary>
        public static void Load(string file)
        {
            List<ClassScanline> scanlines = new();
            foreach (string text in File.ReadAllText(file).ToUpper().Split("END", StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                ClassScanline scanline = new();
                List<Point> side = scanline.Left;
                foreach (string item in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] xy = item.Split(',');
                    if (xy.Length != 2 || !short.TryParse(xy[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out short x) || !short.TryParse(xy[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out short y))
                    {
                        throw new Exception($"ClassScanlines.Load: Invalid (dx,dy) '{item}'.\r\n'{file}'");
                    }
                    // The first 0,0 is the scan origin between the two sides.
                    if (x == 0 && y == 0 && side == scanline.Left) { side = scanline.Right; }
                    else { side.Add(new Point(x, y)); }
                }
                if (side == scanline.Left)
                {
                    throw new Exception($"ClassScanlines.Load: Missing the 0,0 of the scan-line '{text}'.\r\n'{file}'");
                }
                scanlines.Add(scanline);
            }
            List.Clear();
            List.AddRange(scanlines);
            FilePath = file;
            ScanlineTextLines = GetScanlineTextLines();
            IsModified = false;
        }

        /// <summary>
        /// Sets the plot positions of a scan-line: the profile offset (xOrigin, yOrigin) lands on
        /// the plot point (x0, y0), whose y points down. With origin 0,0 the offset (-8,2) lands
        /// on (x0 - 8, y0 - 2).
        /// </summary>
        public static void GetPolyPoints(ClassScanline scanline, double x0, double y0, double xOrigin, double yOrigin)
        {
            scanline.PolyPointsL.Clear();
            scanline.PolyPointsR.Clear();
            foreach (Point p in scanline.Left) { scanline.PolyPointsL.Add(new Point(x0 + p.X - xOrigin, y0 - p.Y + yOrigin)); }
            foreach (Point p in scanline.Right) { scanline.PolyPointsR.Add(new Point(x0 + p.X - xOrigin, y0 - p.Y + yOrigin)); }
        }

        /// <summary>
        /// Sets the scan angle of each offset: the direction, in degrees from North (up) towards
        /// East, from the traced point, one step below the scan origin, to the offset. With step
        /// size 16 the offset (16,0) gives 45 and (-16,0) gives -45, so the tracer can average the
        /// angles of the water (left) and land (right) sides.
        /// </summary>
        public static void GetScanlineAngles(ClassScanline scanline, byte stepSize)
        {
            scanline.AnglesL.Clear();
            scanline.AnglesR.Clear();
            foreach (Point p in scanline.Left) { scanline.AnglesL.Add(GetAngle(p, stepSize)); }
            foreach (Point p in scanline.Right) { scanline.AnglesR.Add(GetAngle(p, stepSize)); }
        }

        private static double GetAngle(Point p, byte stepSize)
        {
            return Math.Atan2(p.X, p.Y + stepSize) * 180 / Math.PI;
        }

        private static string GetScanlineTextLines()
        {
            return string.Concat(List.Select(scanline =>
                string.Join(" ", scanline.Left.Append(new Point(0, 0)).Concat(scanline.Right).Select(p => string.Create(CultureInfo.InvariantCulture, $"{(int)p.X},{(int)p.Y}"))) + " END\r\n"));
        }
    }
}
