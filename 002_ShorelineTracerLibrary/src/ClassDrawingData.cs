/*
 * Lays out the 256-pixel map tiles that cover a canvas centred on the projection's centre latitude
 * and longitude at its zoom scale, and stores each tile's indices and canvas offset in Tiles.
 * Update also records the centre in canvas and world pixels, the covered tile range and that
 * range's corner coordinates. GetXY and GetTileXY convert between map, world and canvas positions
 * using those stored values, so Update must run before them. Columns wrap east-west modulo
 * MaximumTiles, while rows stop at the top and bottom of the world.
 */
using System;
using System.Collections.Generic;

namespace Shoreline_Tracer_Library
{
    public class ClassDrawingData
    {
        #region Objects

        #endregion

        #region Properties

        /// <summary>
        /// Rebuilt by each Update that gets past its early returns; each entry is made from the
        /// scale, the wrapped column, the row and the tile's canvas offset.
        /// </summary>
        public List<ClassTile> Tiles { get; private set; } = new();

        #endregion

        #region Update

        /// <summary>
        /// Does nothing when either centre coordinate is NaN, so earlier Tiles and view values stay
        /// as they were.
        /// </summary>
        public void Update(ClassMercatorProjection MP, System.Windows.Controls.Canvas canvasTiles)
        {
            int tileZoom = MP.Scale;

            if (!double.IsNaN(MP.CenterLat) && !double.IsNaN(MP.CenterLon))
            {
                ViewCenterX = canvasTiles.ActualWidth / 2;
                ViewCenterY = canvasTiles.ActualHeight / 2;

                ClassTilePosition wxy = ClassTiles.WorldToTilePos(MP.CenterLat, MP.CenterLon, tileZoom);

                // World pixel of the map centre: tile coordinate 10.25 gives 2624.
                ViewedWorldX = 256 * wxy.X;
                ViewedWorldY = 256 * wxy.Y;

                // Number of tiles from the centre to the canvas edge, plus one, capped at
                // MaximumTiles: an 800-pixel-wide canvas gives 1 + 400/256 = 2.5625.
                double xOffset = Math.Min(MP.MaximumTiles, 1 + ViewCenterX / 256);
                double yOffset = Math.Min(MP.MaximumTiles, 1 + ViewCenterY / 256);

                MaxX = Math.Min(MP.MaximumTiles, wxy.X + xOffset);
                MaxY = Math.Min(MP.MaximumTiles, wxy.Y + yOffset);
                // MinX and MinY reach one tile further than MaxX and MaxY, and all four are
                // clamped to the range 0..MaximumTiles.
                MinX = Math.Max(0, wxy.X - xOffset - 1);
                MinY = Math.Max(0, wxy.Y - yOffset - 1);

                // Latitude and longitude at the MinX,MinY and MaxX,MaxY tile corners.
                ClassCoordinate cc = ClassTiles.TileToWorldPos(MinX, MinY, tileZoom);
                ClassCoordinate cd = ClassTiles.TileToWorldPos(MaxX, MaxY, tileZoom);
                LatN = cc.lat;
                LonW = cc.lon;
                LatS = cd.lat;
                LonE = cd.lon;

                // Pixel offset of the centre inside its own tile: X 10.25 gives 64.
                int xt = (int)(256 * (wxy.X - (int)wxy.X));
                int yt = (int)(256 * (wxy.Y - (int)wxy.Y));

                // Canvas position of the centre tile's top-left corner: with ViewCenterX 400 and
                // xt 64 it is 336, and neighbouring tiles step by 256 from there.
                int startTileX = (int)(ViewCenterX - xt);
                int startTileY = (int)(ViewCenterY - yt);

                int extent = MP.MaximumTiles;

                int xctr = (int)wxy.X;
                int yctr = (int)wxy.Y;

                // Returns before clearing, so a negative centre tile leaves the previous Tiles in
                // place.
                if (xctr < 0 || yctr < 0)
                {
                    return;
                }
                Tiles.Clear();

                int startX, row, col, ox, oy;
                string xy;
                // Keys already added. The key uses the unwrapped column, so when the canvas is
                // wider than the world, the same world tile is added again at each canvas position
                // where it repeats.
                List<string> xys = new();

                try
                {
                    // Walks west from the centre column while any part of the tile is still on the
                    // canvas (ox > -256). Column indices may go negative here.
                    for (col = xctr, ox = startTileX; ox > -256; col--, ox -= 256)
                    {
                        if (col < 0)
                        {
                            // With extent 4, col -1 gives (4 - 1) % 4 = 3, and col -6 is first
                            // raised to -2 and then gives 2.
                            int wrapCol = col;
                            // Brings columns below -extent back by whole world widths before the
                            // modulo, so startX lands in 0..extent-1.
                            while (wrapCol < -extent)
                            {
                                wrapCol += extent;
                            }
                            //makes it a positive value
                            startX = (extent + wrapCol) % extent;
                        }
                        else
                        {
                            startX = col;
                        }

                        // Tiles in a column
                        for (row = yctr, oy = startTileY; row > -1 && oy > -256; row--, oy -= 256)
                        {
                            // Upward pass: rows run from the centre row towards row 0 and stop
                            // once a tile lies wholly above the canvas. Each key is checked
                            // against xys before the tile is added.
                            xy = $"{MP.Scale} {col} {row}";
                            if (!ClassContains.IgnoreCase(xys, xy))
                            {
                                // The tile keeps the wrapped column, but it is placed at the
                                // unwrapped canvas offset ox, oy.
                                Tiles.Add(new ClassTile(MP.Scale, startX, row, ox, oy));
                                xys.Add(xy);
                            }
                        }
                        // Tiles in a column
                        for (row = yctr + 1, oy = startTileY + 256; row < extent && oy < canvasTiles.ActualHeight + 256; row++, oy += 256)
                        {
                            // Downward pass: rows run below the centre until the last world row,
                            // or until a tile starts below the canvas bottom.
                            xy = $"{MP.Scale} {col} {row}";
                            if (!ClassContains.IgnoreCase(xys, xy))
                            {
                                Tiles.Add(new ClassTile(MP.Scale, startX, row, ox, oy));
                                xys.Add(xy);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps any failure in a new exception whose message is prefixed with the
                    // method and a loop tag; only the message is carried over.
                    throw new Exception("ClassDrawingData.Update[1] " + ex.Message);
                }

                try
                {
                    // Walks east from the column right of the centre until a tile would start past
                    // the right edge. col advances at the end of each pass and wraps with col %
                    // extent; with extent 4, col 5 gives 1.
                    for (col = xctr + 1, ox = startTileX + 256; ox < canvasTiles.ActualWidth + 256; ox += 256)
                    {
                        if (col < extent)
                        {
                            startX = col;
                        }
                        else
                        {
                            startX = col % extent;
                        }

                        // Tiles in a column
                        for (row = yctr, oy = startTileY; row > -1 && oy > -256; row--, oy -= 256)
                        {
                            xy = $"{MP.Scale} {col} {row}";
                            if (!ClassContains.IgnoreCase(xys, xy))
                            {
                                Tiles.Add(new ClassTile(MP.Scale, startX, row, ox, oy));
                                xys.Add(xy);
                            }
                        }
                        // Tiles in a column
                        for (row = yctr + 1, oy = startTileY + 256; row < extent && oy < canvasTiles.ActualHeight + 256; row++, oy += 256)
                        {
                            xy = $"{MP.Scale} {col} {row}";
                            if (!ClassContains.IgnoreCase(xys, xy))
                            {
                                Tiles.Add(new ClassTile(MP.Scale, startX, row, ox, oy));
                                xys.Add(xy);
                            }
                        }
                        col++;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("ClassDrawingData.Update[2] " + ex.Message);
                }
            }
        }

        #endregion

        #region Properties

        public ClassLatLonRectangle WorldRectangle { get; private set; }
        public int MaximumViewableHorizontalTiles { get; set; }

        /// <summary>
        /// Canvas position of a latitude and longitude at zoom tz: its world pixel (256 times the
        /// tile coordinate) shifted by GetViewCenterX/Y. With the centre at world pixel 2624 drawn
        /// at canvas 400, tile X 10.5 (world pixel 2688) maps to 464. Returns false with NaN when
        /// WorldToTilePos returns null.
        /// </summary>
        public bool GetXY(double lat, double lon, int tz, out double x, out double y)
        {
            ClassTilePosition twp = ClassTiles.WorldToTilePos(lat, lon, tz);
            if (twp == null)
            {
                x = Double.NaN;
                y = Double.NaN;
                return false;
            }

            double vx = GetViewCenterX();
            double vy = GetViewCenterY();
            x = 256 * twp.X + vx;
            y = 256 * twp.Y + vy;
            return true;
        }

        /// <summary>
        /// The view arange on the World.
        /// </summary>
        public double ViewedWorldX { get; private set; }
        /// <summary>
        /// The view arange on the World.
        /// </summary>
        public double ViewedWorldY { get; private set; }

        /// <summary>
        /// ViewCenterX is the middle of the screen 
        /// </summary>
        public double ViewCenterX { get; private set; }
        /// <summary>
        /// ViewCenterY is the middle of the screen 
        /// </summary>
        public double ViewCenterY { get; private set; }

        public double LatN { get; private set; }
        public double LonW { get; private set; }
        public double LatS { get; private set; }
        public double LonE { get; private set; }

        public double MinX { get; private set; }
        public double MinY { get; private set; }
        public double MaxX { get; private set; }
        public double MaxY { get; private set; }

        #endregion

        #region 

        /// <summary>
        /// Canvas position of world pixel 0; adding a world pixel to it gives that pixel's canvas
        /// position.
        /// </summary>
        public double GetViewCenterX() { return ViewCenterX - ViewedWorldX; }
        public double GetViewCenterY() { return ViewCenterY - ViewedWorldY; }

        /// <summary>
        /// World pixel under canvas pixel 0, which is the negation of GetViewCenterX/Y.
        /// </summary>
        public double GetWorldCenterX() { return ViewedWorldX - ViewCenterX; }
        public double GetWorldCenterY() { return ViewedWorldY - ViewCenterY; }

        /// <summary>
        /// The canvas point in tile units at the projection's scale, wrapped east-west into the
        /// world; false with NaN off a canvas of the given size or off the world. Tiles are 256
        /// pixels square, so world pixel 600 gives tile coordinate 2.34375.
        /// </summary>
        public bool GetTileXY(ClassMercatorProjection MP, double width, double height, double x, double y, out double tileX, out double tileY)
        {
            tileX = tileY = double.NaN;

            if (x < 0 || width <= x || y < 0 || height <= y) { return false; }

            double px = GetWorldCenterX() + x;
            double py = GetWorldCenterY() + y;

            // Wraps east-west past either edge: with MaximumPixels 1024, -100 becomes 924 and 1100
            // becomes 76, while exactly 1024 is kept.
            if (px < 0.0) { px = MP.MaximumPixels + px % MP.MaximumPixels; }
            else if (px > MP.MaximumPixels) { px %= MP.MaximumPixels; }

            // There is no vertical wrap, so points above or below the world return false with NaN.
            if (py < 0 || py > MP.MaximumPixels) { return false; }

            tileX = px / 256.0;
            tileY = py / 256.0;
            return true;
        }

        #endregion
    }
}
