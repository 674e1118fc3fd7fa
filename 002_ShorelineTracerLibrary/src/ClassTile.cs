namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// One tile shown on the canvas: its zoom level, column (wrapped into the world), row, and the
    /// canvas position of its top-left corner.
    /// </summary>
    public class ClassTile
    {
        /// <summary>
        /// Held while a tile or scanned image file is loaded or encoded.
        /// </summary>
        public static readonly object Lock = new();

        public ClassTile(byte tz, int tx, int ty, int x, int y)
        {
            TZ = tz;
            TX = tx;
            TY = ty;
            X = x;
            Y = y;
        }

        public byte TZ { get; }
        public int TX { get; }
        public int TY { get; }
        public int X { get; }
        public int Y { get; }

        /// <summary>
        /// The tile cache path of a tile, for example "{folder}\12\2047\1362.png".
        /// </summary>
        public static string GetFilePath(string folder, int z, int tx, int ty, string ext)
        {
            return $"{folder}\\{z}\\{tx}\\{ty}.{ext}";
        }
    }
}
