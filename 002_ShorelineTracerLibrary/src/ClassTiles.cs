using System;
using System.Collections.Generic;
using System.IO;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// Converts between degrees and Web-Mercator tile units (the tile index with the position
    /// inside the tile as its fraction), and keeps the selected tile, the traced spots whose tiles
    /// are to be downloaded, and the tiles the server did not find.
    /// </summary>
    public static class ClassTiles
    {
        private static readonly ClassLog Log = new("ClassTiles");

        /// <summary>
        /// Traced spots as "lat,lon" with six decimals, whose tiles are downloaded at each zoom level.
        /// </summary>
        public static List<string> DownloadTileList { get; } = new();

        /// <summary>
        /// Keys "z\x\y" of the tiles the server answered with 404 (not found).
        /// </summary>
        public static List<string> TilesNotFound { get; } = new();

        /// <summary>
        /// The tile under the mouse, or -1 when no tile is selected.
        /// </summary>
        public static int SelectedTileX { get; set; } = -1;
        public static int SelectedTileY { get; set; } = -1;

        /// <summary>
        /// A new position in tile units at the zoom level, for example (0,0) at zoom 1 gives (1,1).
        /// Latitudes are clamped to ±85.0511; either coordinate NaN gives null. With
        /// IsTileOffsetLocked the offset inside the tile is dropped, giving the tile's top-left
        /// corner.
        /// </summary>
        public static ClassTilePosition WorldToTilePos(double lat, double lon, int zoom, bool IsTileOffsetLocked = false)
        {
            if (double.IsNaN(lat) || double.IsNaN(lon)) return null;

            double n = 1 << zoom;
            double phi = Math.Clamp(lat, -ClassMercatorProjection.MaxLatitude, ClassMercatorProjection.MaxLatitude) * Math.PI / 180.0;

            ClassTilePosition position = new()
            {
                X = (lon + 180.0) / 360.0 * n,
                Y = (1.0 - Math.Asinh(Math.Tan(phi)) / Math.PI) / 2.0 * n,
            };

            if (IsTileOffsetLocked)
            {
                position.X = Math.Floor(position.X);
                position.Y = Math.Floor(position.Y);
            }

            return position;
        }

        /// <summary>
        /// The coordinate of a position in tile units: whole numbers give the tile's north-west
        /// corner and adding 0.5 gives its centre.
        /// </summary>
        public static ClassCoordinate TileToWorldPos(double tileX, double tileY, int zoom)
        {
            double n = 1 << zoom;

            double lon = tileX / n * 360.0 - 180.0;
            double lat = Math.Atan(Math.Sinh(Math.PI * (1.0 - 2.0 * tileY / n))) * 180.0 / Math.PI;

            return new ClassCoordinate(lat, lon);
        }

        /// <summary>
        /// The list-file sits beside the bad tile lists; "" while the document folder is undefined.
        /// </summary>
        public static string GetTilesNotFoundFile()
        {
            string documentFolder = ClassGlobal.GetDocumentFolder();

            if (string.IsNullOrWhiteSpace(documentFolder)) return "";

            return documentFolder + @"\Bad tile lists\Tiles not found.list";
        }

        /// <summary>
        /// Replaces TilesNotFound with the keys in the list-file, once each. A file that cannot be
        /// read is logged and leaves the list empty.
        /// </summary>
        public static void LoadTilesNotFoundList()
        {
            TilesNotFound.Clear();

            string file = GetTilesNotFoundFile();

            try
            {
                if (!File.Exists(file)) return;

                foreach (string line in File.ReadAllLines(file))
                {
                    string tile = line.Trim();

                    if (tile.Length > 0 && !TilesNotFound.Contains(tile)) TilesNotFound.Add(tile);
                }
            }
            catch (Exception e)
            {
                Log.Write(true, "@E12.001", $"Could not load the 'Tiles not found' list-file. {e.Message} '{file}'");
            }
        }

        /// <summary>
        /// Adds a key "z\x\y" to TilesNotFound and appends it to the list-file when it is not yet
        /// listed. Returns true when it was added. A failed write is logged and the key stays in
        /// memory.
        /// </summary>
        public static bool ShouldAppendTileNotFound(string tile)
        {
            if (string.IsNullOrWhiteSpace(tile) || TilesNotFound.Contains(tile)) return false;

            TilesNotFound.Add(tile);

            string file = GetTilesNotFoundFile();

            if (file.Length > 0)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, tile + "\r\n");
                }
                catch (Exception e)
                {
                    Log.Write(true, "@E12.002", $"Could not append '{tile}' to the 'Tiles not found' list-file. {e.Message} '{file}'");
                }
            }

            return true;
        }
    }
}
