/*
 * Tests ClassShorelineTrace, the static trace of shoreline paths, together with the session,
 * tracer-data and return-path stores around it. The trace holds paths as text points "lat,lon",
 * optionally with " Hide", split by END lines, and is saved to and loaded from a CSV. BuildTrace
 * feeds points through ShorelineTraceAdd to make a closed path, an ENDed open path and an
 * unfinished one. The other tests save and load that trace, undo steps of it, and round-trip the
 * tracer data to .stdf and the return paths to .rpd. As all of this state is static, each test
 * first sets or clears what it uses.
 */
using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

[Collection("Document folder")]
public class ShorelineTraceTests : IDisposable {
    /// <summary>
    /// A random folder name keeps each test instance's files apart.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary> A closed path A B C A END, an ENDed open path and a path still being traced. </summary>
    private string BuildTrace() {
        string csv = Path.Combine(folder, "(10.000000,20.000000).csv");
        // ShorelineTraceAdd accepts points in APPEND mode; in READONLY mode it refuses them, as
        // the undo test shows.
        ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.APPEND;
        ClassShorelineTrace.ShorelinesClear();
        // CreateFile gives the trace the file that a later Save(null!) writes to.
        ClassShorelineTrace.CreateFile(csv);
        ClassShorelineTrace.AddShoreline(new ClassShoreline { Points = { "10.000000,20.000000\r\n" } }, false);
        Assert.True(ClassShorelineTrace.ShorelineTraceAdd("10.001000,20.000000"));
        // Adding the same point as the last one is refused and returns false.
        Assert.False(ClassShorelineTrace.ShorelineTraceAdd("10.001000,20.000000"));
        Assert.True(ClassShorelineTrace.ShorelineTraceAdd("10.001000,20.001000 Hide"));
        // Adding the path's first point again closes the path.
        Assert.True(ClassShorelineTrace.ShorelineTraceAdd(ClassShorelineTrace.Shoreline.Points[0]));
        // After END the next point starts a new path.
        Assert.True(ClassShorelineTrace.ShorelineTraceAdd("END"));
        // The second path is ENDed after two points; the third gets two points and no END, so it
        // stays the one being traced.
        foreach (string p in new[] { "11.000000,21.000000", "11.001000,21.000000", "END", "12.000000,22.000000", "12.001000,22.000000" })
            Assert.True(ClassShorelineTrace.ShorelineTraceAdd(p));
        return csv;
    }

    [Fact]
    public void Trace_BuiltAsTheMainWindowDoes_IsSavedAndLoadedBackEqual() {
        string csv = BuildTrace();
        var before = ClassShorelineTrace.Shorelines.Select(s => s.Points.ToList()).ToList();
        Assert.True(ClassShorelineTrace.Shorelines[0].IsClosed() && ClassShorelineTrace.Shorelines[1].HasEND());
        // Of the 8 points, 4 are in the closed path (its first point counted twice) and 2 in each
        // open path; END lines are not counted, and the two open paths count as lines.
        Assert.Equal((1, 2, 8), (ClassShorelineTrace.TotalAreas(), ClassShorelineTrace.TotalLines(), ClassShorelineTrace.TotalPoints));
        Assert.True(ClassShorelineTrace.IsModified);

        ClassShorelineTrace.Save(null!);
        string text = File.ReadAllText(csv);
        // Each point, the " Hide" suffix and END are written on lines of their own, ending in
        // CRLF.
        Assert.StartsWith("10.000000,20.000000\r\n10.001000,20.000000\r\n10.001000,20.001000 Hide\r\n10.000000,20.000000\r\nEND\r\n", text);
        Assert.EndsWith("END\r\n12.000000,22.000000\r\n12.001000,22.000000\r\n", text);

        // A SCALE line and blank lines are skipped; the last path without END is the one traced.
        File.AppendAllText(csv, "SCALE 18\r\n\r\n");
        ClassShorelineTrace.ShorelinesClear();
        // Load returns true and rebuilds exactly the points held before the save.
        Assert.True(ClassShorelineTrace.Load(null!, csv));
        Assert.Equal(before, ClassShorelineTrace.Shorelines.Select(s => s.Points.ToList()).ToList());
        Assert.False(ClassShorelineTrace.IsModified);
        // The last loaded path has no END, so tracing can resume.
        Assert.True(ClassShorelineTrace.CanResume());
        Assert.Equal(2, ClassShorelineTrace.PriorSaveCount);
        Assert.True(ClassShorelineTrace.GetStartPointLatLon(out double lat, out double lon, out double angle));
        // The start comes back as the open path's first point, 12, 22, with angle 0, which agrees
        // with its due-north step to 12.001.
        Assert.Equal((12.0, 22.0, 0.0), (lat, lon, Math.Round(angle, 3)));
        Assert.InRange(ClassShorelineTrace.TotalShorelineKilometers, 0.59, 0.61);   // 0.377 + 0.111 + 0.111 km

        // The first save after loading keeps the loaded file as a backup; a bad line makes Load throw.
        ClassShorelineTrace.IsModified = true;
        ClassShorelineTrace.Save(null!);
        // The first save after loading leaves exactly one .bak file in the folder.
        Assert.Single(Directory.GetFiles(folder, "*.bak"));
        File.AppendAllText(csv, "12.5;22.5\r\n");
        // A point separated by ';' is a bad line, and Load throws a plain Exception.
        Assert.Throws<Exception>(() => ClassShorelineTrace.Load(null!, csv));
    }

    [Fact]
    public async Task NewSessionTrace_GivenItsSessionCsv_IsSavedThere_AndTheSessionDataNamesItForTheNextStart() {
        const string session = "(10.000000,20.000000)";
        // The session is named after its coordinates, and its folder sits under Sessions.
        ClassSession.SetSession(session, Path.Combine(folder, "Sessions", session));
        string csv = Path.Combine(ClassSession.SessionFolder, session + ".csv");
        // Clears the trace's file path, so the trace begins with no file.
        ClassShorelineTrace.ClearShorelineFilePath();
        ClassShorelineTrace.ShorelinesClear();
        Assert.True(ClassShorelineTrace.ShorelineTraceAdd("10.000000,20.000000"));
        Assert.Throws<Exception>(() => ClassShorelineTrace.Save(null!));   // no file: the trace is lost

        // As StartTracingShoreline gives a trace begun with no file its file, and the shutdown saves.
        ClassShorelineTrace.CreateFile(csv);
        Assert.True(ClassShorelineTrace.ShorelineTraceAdd("10.001000,20.000000"));
        ClassShorelineTrace.Save(null!);
        // IsModified is forced so ClassData.Save writes the session data file.
        ClassData.IsModified = true;
        Assert.True(await ClassData.Save(ClassSession.GetSessionDataFile()));
        // Clears the session so no later test sees it.
        ClassSession.SetSession("", "");

        // The .data file in the session folder holds a "ShorelineFile = <csv>" line that names the
        // trace for the next start.
        Assert.Contains($"ShorelineFile = {csv}", File.ReadAllLines(Path.Combine(folder, "Sessions", session, session + ".data")));
        ClassShorelineTrace.ShorelinesClear();
        Assert.True(ClassShorelineTrace.Load(null!, csv));
        Assert.Equal(new[] { "10.000000,20.000000", "10.001000,20.000000" }, ClassShorelineTrace.Shoreline.Points);
    }

    [Fact]
    public void Undo_RemovesTheLastEntries_AndStepsBackIntoThePriorPath() {
        BuildTrace();
        // Two undos remove both points of the unfinished path, and the emptied path is dropped,
        // leaving two paths.
        Assert.True(ClassShorelineTrace.ShorelineTraceUndo() && ClassShorelineTrace.ShorelineTraceUndo());
        Assert.Equal(2, ClassShorelineTrace.Shorelines.Count);
        Assert.True(ClassShorelineTrace.ShorelineTraceUndo());   // the END of the open path
        Assert.True(ClassShorelineTrace.CanResume());
        // Tracing now resumes from the last point of the second path.
        Assert.Equal("11.001000,21.000000", ClassShorelineTrace.Shoreline.Points[^1]);

        ClassShorelineTrace.Shorelines.RemoveAt(1);
        Assert.False(ClassShorelineTrace.CanResume());           // closed and ENDed
        // Two undos remove the closed path's END and then its closing point, so the path is open
        // again and can resume.
        Assert.True(ClassShorelineTrace.ShorelineTraceUndo() && ClassShorelineTrace.ShorelineTraceUndo());
        Assert.False(ClassShorelineTrace.Shoreline.IsClosed());
        Assert.True(ClassShorelineTrace.CanResume());

        // READONLY refuses new points; APPEND is set again because the mode is static.
        ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.READONLY;
        Assert.False(ClassShorelineTrace.ShorelineTraceAdd("13.000000,23.000000"));
        ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.APPEND;
    }

    [Fact]
    public void TracerData_StartStopPointsAndProximities_RoundTripThroughStdf() {
        string stdf = Path.Combine(folder, "session.stdf");
        ClassShorelineTracerData.SetStartPoint(10.5, -20.25);
        ClassShorelineTracerData.SetStartAngle(45.5);
        // The start point itself is flagged as a stop point, and the flag is checked after the
        // reload.
        ClassShorelineTracerData.StartPoint!.IsStopPoint = true;
        ClassShorelineTracerData.SetStopPoint(11.5, -21.25);
        ClassShorelineTracerData.SetStartPointProximity(48);
        ClassShorelineTracerData.StopProximity = 20;
        ClassShorelineTracerData.ResumeTracingAngle = 90;
        // A path containing " = " checks that the value is read back whole.
        ClassShorelineTracerData.ScanlineProfileFile = @"C:\profiles\a = b.profile";
        Assert.True(ClassShorelineTracerData.Save(stdf));
        Assert.False(ClassShorelineTracerData.Save(stdf));       // unmodified: nothing written

        ClassShorelineTracerData.ClearUndefinedSessionData();
        // Setting the proximity to 1 before Load makes the 48 read back show that Load overwrites
        // the value.
        ClassShorelineTracerData.SetStartPointProximity(1);
        ClassShorelineTracerData.Load(stdf);
        var start = ClassShorelineTracerData.StartPoint!;
        Assert.Equal((10.5, -20.25, 45.5, true), (start.Lat, start.Lon, start.Angle, start.IsStopPoint));
        Assert.Equal((11.5, -21.25), (ClassShorelineTracerData.StopPoint!.Lat, ClassShorelineTracerData.StopPoint.Lon));
        Assert.Equal((48, 20), (ClassShorelineTracerData.StartProximity, ClassShorelineTracerData.StopProximity));
        Assert.Equal(90, ClassShorelineTracerData.ResumeTracingAngle);
        Assert.Equal(@"C:\profiles\a = b.profile", ClassShorelineTracerData.ScanlineProfileFile);

        // Removing both points is saved too: the reloaded data has neither.
        ClassShorelineTracerData.RemoveStartPoint(true);
        ClassShorelineTracerData.SetStopPoint();
        // Removing both points counts as a change, so Save writes again and returns true.
        Assert.True(ClassShorelineTracerData.Save(stdf));
        // A start point set just before the load must be cleared by it.
        ClassShorelineTracerData.SetStartPoint(1, 1);
        ClassShorelineTracerData.Load(stdf);
        Assert.Null(ClassShorelineTracerData.StartPoint);
        Assert.Null(ClassShorelineTracerData.StopPoint);
    }

    [Fact]
    public void ReturnPath_IsSavedAndReloaded() {
        string rpd = Path.Combine(folder, "shared.rpd");
        ClassReturnPaths.Clear();
        // CreateReturnPath is switched on before the points are added.
        ClassReturnPaths.CreateReturnPath = true;
        ClassReturnPaths.AddReturnPath(1.5, 2.5);
        ClassReturnPaths.AddReturnPath(1.6, 2.6);
        ClassReturnPaths.AddClosureLinePoint("(1.000000,2.000000)", 1.55, 2.55);
        // The closure-line point is not counted in ReturnPath, which holds only the two return
        // points.
        Assert.Equal(2, ClassReturnPaths.ReturnPath.Count);
        ClassReturnPaths.Save(rpd);

        ClassReturnPaths.Clear();
        ClassReturnPaths.Load(rpd);
        var item = Assert.Single(ClassReturnPaths.ReturnPathItems.Values);
        // The single loaded item also becomes the current ReturnPathItem.
        Assert.Same(item, ClassReturnPaths.ReturnPathItem);
        Assert.Equal(new[] { (1.5, 2.5), (1.6, 2.6) }, ClassReturnPaths.ReturnPath.Select(c => (c.lat, c.lon)));
        // Closure-line points are stored per shoreline name, here "(1.000000,2.000000)".
        Assert.Equal((1.55, 2.55), (item.ClosureLines["(1.000000,2.000000)"][0].lat, item.ClosureLines["(1.000000,2.000000)"][0].lon));
    }
}
