using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

[Collection("Document folder")]
public class PackagesTests : IDisposable {
    readonly string folder = Directory.CreateTempSubdirectory("packages").FullName;

    public void Dispose() {
        ClassPackages.Close();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// A shoreline-file at zoom z, written the way ClassShorelineCache writes it: its own writer can't
    /// run here, as loading the class loads its WPF colours (PresentationCore). Two paths: a closed
    /// square whose south-east corner is hidden (a run before, at and after it), and the box's centre.
    /// </summary>
    string WriteShoreline(string cache, byte z, double north, double west, double south, double east, string source) {
        int n = (int)(north * 1e6), w = (int)(west * 1e6), s = (int)(south * 1e6), e = (int)(east * 1e6);
        string name = $"Z{z} {n} {w} {s} {e}";
        string path = Path.Combine(cache, name + ".shoreline");
        using var bw = new BinaryWriter(File.Create(path));
        void Run(bool stroked, params (int Lat, int Lon)[] points) {
            bw.Write(points.Length); bw.Write(stroked);
            foreach (var (lat, lon) in points) { bw.Write(lat); bw.Write(lon); }
        }
        bw.Write(n); bw.Write(w); bw.Write(s); bw.Write(e); bw.Write(z); bw.Write(name); bw.Write(source); bw.Write((byte)2);
        bw.Write(true); Run(true, (n, w), (n, e)); Run(false, (s, e)); Run(true, (s, w), (n, w)); bw.Write(-1); bw.Write("EOD");
        var c = ((n + s) / 2, (w + e) / 2);
        bw.Write(true); Run(true, c, c, c); bw.Write(-1); bw.Write("EOD");
        return path;
    }

    static (int X, int Y) Tile(double lat, double lon, int z) {
        var p = ClassTiles.WorldToTilePos(lat, lon, z);
        return ((int)p.X, (int)p.Y);
    }

    static double[] Box(ClassLatLonRectangle r) => new[] { r.North, r.West, r.South, r.East }.Select(v => Math.Round(v, 5)).ToArray();

    [Fact]
    public async Task Package_IndexesShorelineTiles_RemovesAndReopens_BoundaryFollows() {
        string cache = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
        string a = WriteShoreline(cache, 18, 10.01, 20.00, 10.00, 20.01, "Island A");
        string b = WriteShoreline(cache, 14, -5.00, -40.02, -5.02, -40.00, "Island B");

        string packageFolder = Directory.CreateDirectory(Path.Combine(folder, "Pack")).FullName;
        ClassPackages.CreatePackage(packageFolder);
        Assert.True(ClassPackages.IsOpen);
        Assert.Null(ClassPackages.Boundary);
        Assert.True(await ClassPackages.AddShoreline(a));
        Assert.True(await ClassPackages.AddShoreline(b));
        Assert.Equal(cache, ClassPackages.ShorelineCacheFolder);
        Assert.Equal("Island A", ClassPackages.GetShorelineName(Path.GetFileNameWithoutExtension(a)));

        // A tile holding a point of A finds A's id, also one of the run after its hidden point and one
        // of its second path; a tile of the open sea finds none.
        var (x, y) = Tile(10.01, 20.00, 18);
        var items = ClassPackages.GetTileItems(18, x, y);
        Assert.Equal(Path.GetFileNameWithoutExtension(a), ClassPackages.GetShorelineFile(Assert.Single(items)));
        foreach (var (lat, lon) in new[] { (10.00, 20.00), (10.005, 20.005) }) {
            (x, y) = Tile(lat, lon, 18);
            Assert.Single(ClassPackages.GetTileItems(18, x, y));
        }
        (x, y) = Tile(0, 0, 14);
        Assert.Empty(ClassPackages.GetTileItems(14, x, y));
        Assert.True(ClassPackages.GetTotalTileCount() > 0);
        Assert.Equal(new[] { 10.01, -40.02, -5.02, 20.01 }, Box(ClassPackages.Boundary));

        // Adding one again is counted and refused unless it is an update.
        ClassPackages.AlreadyExists = 0;
        Assert.False(await ClassPackages.AddShoreline(a));
        ClassPackages.Update = true;
        Assert.True(await ClassPackages.AddShoreline(a));
        ClassPackages.Update = false;
        Assert.Equal(2, ClassPackages.AlreadyExists);

        ClassPackages.RemoveShoreline(Path.GetFileNameWithoutExtension(b));
        string file = ClassPackages.ShorelinePackageDbFile;
        ClassPackages.Close();
        Assert.Empty(ClassPackages.GetListOfFileNames());
        ClassPackages.Open(file);
        Assert.Equal(new[] { Path.GetFileNameWithoutExtension(a) }, ClassPackages.GetListOfFileNames());
        (x, y) = Tile(-5.00, -40.02, 14);
        Assert.Empty(ClassPackages.GetTileItems(14, x, y));
        Assert.Equal(new[] { 10.01, 20.00, 10.00, 20.01 }, Box(ClassPackages.Boundary));
        Assert.Single(ClassPackages.GetShorelineBoundaries());
    }
}
