using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The Samples session: its folder under the document folder, the custom sample shape the
    /// user clicks on the plot (a path of lat,lon vertices that can be closed), the
    /// geo-referenced sample image and the sample colours.
    /// </summary>
    public static class ClassSamples
    {
        public static Color WaterColor { get; set; } = Colors.Blue;
        public static Color LandColor { get; set; } = Colors.Green;

        /// <summary> The tracing step size of a custom sample shape, 2 to 32. </summary>
        public static byte StepSize { get; set; } = 16;

        /// <summary> The vertices of the custom sample shape. </summary>
        public static List<ClassCoordinate> Coordinates { get; } = new();

        /// <summary> The shape file last saved. </summary>
        public static string ShapeFile { get; private set; } = "";

        /// <summary> True once a shape is begun, until Close. </summary>
        public static bool IsOpen { get; private set; } = false;

        public static bool IsModified { get; private set; } = false;

        private static bool isClosedPath = false;

        /// <summary> The geo-referenced image of a sample land area, or null. </summary>
        public static ClassGeoReferencedImage SampleGeoReferencedImage { get; set; } = null;

        /// <summary> {Doc}\Samples, the folder of the "Samples" session. </summary>
        public static string GetSamplesFolder()
        {
            return Path.Combine(ClassGlobal.GetDocumentFolder(), "Samples");
        }

        /// <summary> {Doc}\Samples\Shapes, the folder of the shape files; it may not exist yet. </summary>
        public static string GetShapesFolder()
        {
            return Path.Combine(GetSamplesFolder(), "Shapes");
        }

        /// <summary> The traced sample shoreline, named after the "Samples" session in its folder as a session's trace is. </summary>
        public static string GetTracedSampleFile()
        {
            return Path.Combine(GetSamplesFolder(), "Samples.csv");
        }

        /// <summary> Adds a "lat,lon" vertex to an open path; false if the text is not a coordinate or the path is closed. </summary>
        public static bool AddCoordinate(string latLon)
        {
            if (isClosedPath || !ClassGlobal.GetLatLon(latLon, out double lat, out double lon)) return false;
            Coordinates.Add(new ClassCoordinate(lat, lon));
            IsOpen = IsModified = true;
            return true;
        }

        public static bool IsClosedPath()
        {
            return isClosedPath;
        }

        /// <summary> Joins the last vertex to the first; no vertex can be added after. </summary>
        public static void ClosePath()
        {
            isClosedPath = IsModified = true;
        }

        /// <summary> Removes the last vertex of an open path. </summary>
        public static void Undo()
        {
            if (isClosedPath || Coordinates.Count == 0) return;
            Coordinates.RemoveAt(Coordinates.Count - 1);
            IsModified = true;
        }

        /// <summary> Removes all vertices; the shape stays open for new ones. </summary>
        public static void Clear()
        {
            Coordinates.Clear();
            isClosedPath = false;
            IsModified = true;
        }

        /// <summary> Ends the shape without saving it. </summary>
        public static void Close()
        {
            Coordinates.Clear();
            isClosedPath = IsOpen = IsModified = false;
            ShapeFile = "";
        }

        /// <summary> Writes the vertices, one "lat,lon" (F6) a line; a closed path repeats its first vertex at the end. </summary>
        public static void Save(string file)
        {
            List<string> lines = Coordinates.ConvertAll(c => string.Create(CultureInfo.InvariantCulture, $"{c.lat:F6},{c.lon:F6}"));
            if (isClosedPath && lines.Count > 0) lines.Add(lines[0]);
            File.WriteAllLines(file, lines);
            ShapeFile = file;
            IsModified = false;
        }

        /// <summary>
        /// Reads a shape file as Save writes it, in place of the shape: a last vertex repeating
        /// the first closes the path. Throws when the file cannot be read or a line is not a
        /// coordinate.
        /// </summary>
        public static void Load(string file)
        {
            List<ClassCoordinate> coordinates = new();
            foreach (string line in File.ReadAllLines(file))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                if (!ClassGlobal.GetLatLon(line, out double lat, out double lon)) throw new Exception($"ClassSamples.Load: Invalid (lat,lon) '{line}' in '{file}'");
                coordinates.Add(new ClassCoordinate(lat, lon));
            }
            isClosedPath = coordinates.Count > 3 && coordinates[0].lat == coordinates[^1].lat && coordinates[0].lon == coordinates[^1].lon;
            if (isClosedPath) coordinates.RemoveAt(coordinates.Count - 1);
            Coordinates.Clear();
            Coordinates.AddRange(coordinates);
            ShapeFile = file;
            IsOpen = true;
            IsModified = false;
        }

        /// <summary> The bounds of the shape's vertices; not valid without vertices. </summary>
        public static ClassLatLonRectangle GetRectangle()
        {
            double north = double.NaN, south = double.NaN, west = double.NaN, east = double.NaN;
            foreach (ClassCoordinate c in Coordinates)
            {
                north = double.IsNaN(north) ? c.lat : Math.Max(north, c.lat);
                south = double.IsNaN(south) ? c.lat : Math.Min(south, c.lat);
                west = double.IsNaN(west) ? c.lon : Math.Min(west, c.lon);
                east = double.IsNaN(east) ? c.lon : Math.Max(east, c.lon);
            }
            return new ClassLatLonRectangle(north, west, south, east, "");
        }

        public static void SampleGeoReferencedImageClose()
        {
            SampleGeoReferencedImage = null;
        }
    }
}
