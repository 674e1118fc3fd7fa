/*
 * Checks the tile and map geometry against values traced by hand. It covers degree–tile
 * conversions and their inverse, the plot's world pixels, bearings and distances, and click hits
 * on segments. It also tests canvas points in tile units and rectangle corners. Last come the two
 * tile list-files, which are written into temp folders that are deleted afterwards.
 */
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

// Shares the program-wide document folder with the other tests that set it, so they never run at once.
[Collection("Document folder")]
public class GeoTests {
    [Fact]
    public void LatLon_GoesToTileAndBack_AtSeveralZooms_AndKnownPlacesLandInTheirTiles() {
        var mp = new ClassMercatorProjection();
        // Zoom 0 is the single world tile and MaxScale the deepest zoom, so both ends are covered.
        foreach (int z in new[] { 0, 5, 12, 18, ClassMercatorProjection.MaxScale }) {
            foreach (var (lat, lon) in new[] { (51.5074, -0.1278), (-33.8568, 151.2153) }) {
                ClassTilePosition tp = ClassTiles.WorldToTilePos(lat, lon, z);
                ClassCoordinate back = ClassTiles.TileToWorldPos(tp.X, tp.Y, z);
                // Five decimals is about a metre on the ground.
                Assert.Equal(lat, back.lat, 5);
                Assert.Equal(lon, back.lon, 5);

                // The plot's world pixels are the tile units times 256, and invert back.
                mp.SetScale((byte)z);
                Assert.Equal(256 * tp.X, mp.LonToX(lon), 6);
                Assert.Equal(256 * tp.Y, mp.LatToY(lat), 6);
                Assert.Equal(lat, mp.YToLat(mp.LatToY(lat)), 9);
                Assert.Equal(lon, mp.XToLon(mp.LonToX(lon)), 9);
            }
        }
        // London is tile 10/511/340; (0,0) is the corner of the four zoom-1 tiles.
        var london = ClassTiles.WorldToTilePos(51.5074, -0.1278, 10);
        // At zoom 10, n = 1024: x = 179.8722 / 360 × 1024 ≈ 511.64 and y ≈ 0.3324 × 1024 ≈ 340.37,
        // truncated to 511 and 340.
        Assert.Equal((511, 340), ((int)london.X, (int)london.Y));
        var origin = ClassTiles.WorldToTilePos(0, 0, 1);
        Assert.Equal((1.0, 1.0), (origin.X, origin.Y));
        // Tile (0,0) is the world's north-west corner; atan(sinh π) ≈ 85.0511287, rounded to six
        // decimals, is the Mercator latitude limit.
        Assert.Equal(-180, ClassTiles.TileToWorldPos(0, 0, 3).lon);
        Assert.Equal(85.051129, ClassTiles.TileToWorldPos(0, 0, 3).lat);
        Assert.Null(ClassTiles.WorldToTilePos(double.NaN, 0, 3));

        // 255 lies beyond the deepest zoom, so the scale is clamped to MaxScale.
        mp.SetScale(255);
        Assert.Equal(ClassMercatorProjection.MaxScale, mp.Scale);
    }

    [Fact]
    public void Bearing_Distance_AndSegmentHits_OnKnownPairs() {
        // Arguments run as start lat, lon, then end lat, lon: a step north gives 0°, east 90°,
        // south 180°, west 270°.
        Assert.Equal(0, ClassMercatorProjection.GetBearing(0, 0, 1, 0), 6);
        Assert.Equal(90, ClassMercatorProjection.GetBearing(0, 0, 0, 1), 6);
        Assert.Equal(180, ClassMercatorProjection.GetBearing(0, 0, -1, 0), 6);
        Assert.Equal(270, ClassMercatorProjection.GetBearing(0, 0, 0, -1), 6);

        // One degree along the equator or a meridian is about 111.195 km.
        Assert.Equal(111195, ClassMercatorProjection.GetDistanceInMeters(0, 0, 0, 1), 0);
        // A degree of latitude along the meridian at longitude 5 gives the same length as a degree
        // of longitude on the equator.
        Assert.Equal(111195, ClassMercatorProjection.GetDistanceInMeters(10, 5, 11, 5), 0);

        // A click 2.8 px off a diagonal lands on its foot; 14 px off or past an end misses.
        double x = 50, y = 54;
        // The foot of (50,54) on y = x lies at t = (50 + 54) / 200 = 0.52, which is (52,52), √8 ≈
        // 2.8 px away; x and y carry the foot out.
        Assert.True(ClassMercatorProjection.PointToSegmentIntercept(50, 54, 0, 0, 100, 100, ref x, ref y));
        Assert.Equal((52.0, 52.0), (x, y));
        // (50,70) projects to (60,60), √200 ≈ 14.1 px away; (103,103) projects to t = 1.03, past
        // the end at (100,100).
        Assert.False(ClassMercatorProjection.PointToSegmentIntercept(50, 70, 0, 0, 100, 100, ref x, ref y));
        Assert.False(ClassMercatorProjection.PointToSegmentIntercept(103, 103, 0, 0, 100, 100, ref x, ref y));
    }

    [Fact]
    public void CanvasPoint_InTileUnits_WrapsEastWest_AndMissesOffTheWorldOrCanvas() {
        // Before any drawing the canvas origin is world pixel (0,0); at scale 1 the world is 512 pixels.
        var mp = new ClassMercatorProjection();
        mp.SetScale(1);
        var drawing = new ClassDrawingData();
        // Tile units are world pixels divided by 256: 384 / 256 = 1.5 and 128 / 256 = 0.5.
        Assert.True(drawing.GetTileXY(mp, 600, 600, 384, 128, out double tx, out double ty));
        Assert.Equal((1.5, 0.5), (tx, ty));
        ClassCoordinate c = ClassTiles.TileToWorldPos(tx, ty, mp.Scale);
        // With n = 2, lon = 1.5 / 2 × 360 − 180 = 90 and lat = atan(sinh(π / 2)) ≈ 66.51326.
        Assert.Equal((66.513260, 90.0), (c.lat, c.lon));
        // x 520 is 8 pixels past the 512-pixel world, so it wraps to 8 / 256 tile units.
        Assert.True(drawing.GetTileXY(mp, 600, 600, 520, 0, out tx, out _));
        Assert.Equal(8 / 256.0, tx);
        // y 520 lies below the world, which does not wrap north to south, and both outputs become
        // NaN.
        Assert.False(drawing.GetTileXY(mp, 600, 600, 10, 520, out tx, out ty));
        Assert.True(double.IsNaN(tx) && double.IsNaN(ty));
        // x 600 lies on the edge of the 600-pixel canvas, so the point misses.
        Assert.False(drawing.GetTileXY(mp, 600, 600, 600, 10, out _, out _));
    }

    [Fact]
    public void Rectangle_TakesCornersEitherWayRound_AndRejectsUnsetCorners() {
        // Corners are passed as lat, lon pairs, and either diagonal gives North 40, South 30, West
        // -10, East 5.
        var nwse = new ClassLatLonRectangle(40, -10, 30, 5, "");
        var swne = new ClassLatLonRectangle(30, -10, 40, 5, "");
        foreach (var r in new[] { nwse, swne }) {
            Assert.Equal((40.0, 30.0, -10.0, 5.0), (r.North, r.South, r.West, r.East));
            Assert.True(r.IsValid());
        }
        // ClassShorelineCache builds its box from int extremes when no file could be read.
        Assert.False(new ClassLatLonRectangle(int.MinValue / 1e6, int.MaxValue / 1e6, int.MaxValue / 1e6, int.MinValue / 1e6, "").IsValid());
        Assert.False(new ClassLatLonRectangle(double.NaN, 0, 1, 1).IsValid());
    }

    [Fact]
    public void BadTileList_IsSavedAndLoadedBack() {
        string folder = Path.Combine(Path.GetTempPath(), "geo-" + Guid.NewGuid());
        try {
            var tiles = new ClassBadTiles { ListFile = Path.Combine(folder, "Bad tile lists", "Bad tiles.list") };
            tiles.Create();
            tiles.Add(@"12\5\7");
            // The repeated key is kept once, as the saved text shows.
            tiles.Add(@"12\5\7");
            tiles.Add(@"13\10\14");
            tiles.Add(@"14\20\28");
            tiles.Remove(@"13\10\14");
            tiles.Save();
            // Save writes each key on its own CRLF-ended line, in the order added, without the
            // removed key.
            Assert.Equal("12\\5\\7\r\n14\\20\\28\r\n", File.ReadAllText(tiles.ListFile));

            var loaded = new ClassBadTiles { ListFile = tiles.ListFile };
            loaded.Open();
            Assert.Equal(new[] { @"12\5\7", @"14\20\28" }, loaded.List);
            // A list emptied by Delete or Replace is saved empty, not left whole on disk.
            loaded.Clear();
            loaded.Save();
            Assert.Equal("", File.ReadAllText(tiles.ListFile));
        } finally {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void TilesNotFound_AreAppendedOnceAndReloaded() {
        string root = Path.Combine(Path.GetTempPath(), "geo-" + Guid.NewGuid());
        string documentFolder = Path.Combine(root, "Documents");
        Directory.CreateDirectory(documentFolder);
        try {
            // GetTilesNotFoundFile builds its path from this folder, so the list-file goes under
            // Documents\Bad tile lists.
            ClassGlobal.SetDocumentFolder(documentFolder);
            // TilesNotFound is static and may hold keys from earlier tests, so it is emptied
            // first.
            ClassTiles.TilesNotFound.Clear();
            Assert.True(ClassTiles.ShouldAppendTileNotFound(@"18\1000\2000"));
            // A repeat returns false and the key is neither listed nor appended again.
            Assert.False(ClassTiles.ShouldAppendTileNotFound(@"18\1000\2000"));
            Assert.True(ClassTiles.ShouldAppendTileNotFound(@"18\1001\2000"));

            // With memory emptied, the reload proves that both keys reached the file once each and
            // in order.
            ClassTiles.TilesNotFound.Clear();
            ClassTiles.LoadTilesNotFoundList();
            Assert.Equal(new[] { @"18\1000\2000", @"18\1001\2000" }, ClassTiles.TilesNotFound);
        } finally {
            // Reset to "" so later tests get no list-file path.
            ClassGlobal.SetDocumentFolder("");
            Directory.Delete(root, true);
        }
    }
}
