/*
 * Tests ClassSchedules, a static schedule of shorelines keyed by file name and kept in the order
 * they were added, which is saved to and opened from a schedule file. The Shoreline helper names
 * each shoreline's CSV after its coordinates. One test round-trips order, state, tracing status,
 * stop point, IslandSequence and the return-path file. The other checks the rules for adding,
 * replacing, removing and selecting shorelines. Dispose closes the schedule before deleting the
 * folder.
 */
using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

[Collection("Document folder")]
public class SchedulesTests : IDisposable {
    readonly string folder = Directory.CreateTempSubdirectory("schedules").FullName;

    public void Dispose() {
        ClassSchedules.Close();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// (3, 4) gives folder\(3.000000,4.000000)\(3.000000,4.000000).csv; the name without extension
    /// is the one ShorelineName reports.
    /// </summary>
    ClassScheduleShoreline Shoreline(double lat, double lon) =>
        new(Path.Combine(folder, $"({lat:F6},{lon:F6})", $"({lat:F6},{lon:F6}).csv"));

    [Fact]
    public async Task Schedule_SavedAndOpenedBack_KeepsOrderStatesStatusesAndStopPoint() {
        // The (i + 1) % Length index gives each shoreline a different state and status, wrapping
        // round if an enum has fewer than four members.
        var states = Enum.GetValues<SHORELINE_STATE>();
        var statuses = Enum.GetValues<TRACING_STATUS>();
        // The schedule is static, so the test starts from a closed, empty one.
        ClassSchedules.Close();
        var names = new List<string>();
        for (int i = 0; i < 4; i++) {
            var s = Shoreline(10 - i, 20 + i);
            s.State = states[(i + 1) % states.Length];
            s.TracingStatus = statuses[(i + 1) % statuses.Length];
            // ShorelineAdd reads this flag, so only the fourth shoreline, i == 3, is added as a
            // stop point.
            ClassSchedules.AddStopPoint = i == 3;
            ClassSchedules.ShorelineAdd(s);
            names.Add(s.FileName);
        }
        // Switched off so later adds do not become stop points.
        ClassSchedules.AddStopPoint = false;
        ClassSchedules.IslandSequence = true;
        ClassSchedules.SetReturnPathFile(Path.Combine(folder, "paths.rpd"));
        string file = Path.Combine(folder, "Group.xml");
        // A successful save returns true and clears IsModified.
        Assert.True(await ClassSchedules.Save(file));
        Assert.False(ClassSchedules.IsModified);

        // Close empties the shorelines but keeps ScheduleFile and IslandSequence, which is why the
        // file can be reopened by its stored name.
        ClassSchedules.Close();
        Assert.Empty(ClassSchedules.Shorelines);
        Assert.True(ClassSchedules.IslandSequence); // as the check box, which a New island then saves
        Assert.Equal(file, ClassSchedules.ScheduleFile);
        Assert.True(await ClassSchedules.Open(ClassSchedules.ScheduleFile));
        Assert.True(ClassSchedules.IsOpen);
        // The keys come back in the order the shorelines were added.
        Assert.Equal(names, ClassSchedules.Shorelines.Keys);
        for (int i = 0; i < 4; i++) {
            var s = ClassSchedules.Shorelines[names[i]];
            Assert.Equal(states[(i + 1) % states.Length], s.State);
            Assert.Equal(statuses[(i + 1) % statuses.Length], s.TracingStatus);
            Assert.Equal(i == 3, s.IsStopPoint);
            Assert.Equal(Shoreline(10 - i, 20 + i).FilePath, s.FilePath);
        }
        Assert.True(ClassSchedules.IslandSequence);
        Assert.Equal(Path.Combine(folder, "paths.rpd"), ClassSchedules.ReturnPathDataFile);

        // A file that is no schedule leaves the open schedule as it was.
        File.WriteAllText(Path.Combine(folder, "bad.xml"), "<Schedule>");
        // "<Schedule>" is not a complete schedule: Open returns false and keeps the schedule
        // already open.
        Assert.False(await ClassSchedules.Open(Path.Combine(folder, "bad.xml")));
        Assert.Equal(file, ClassSchedules.ScheduleFile);
        Assert.Equal(4, ClassSchedules.Shorelines.Count);
    }

    [Fact]
    public void Shorelines_AddRemoveAndSelect() {
        ClassSchedules.Close();
        ClassScheduleShoreline a = Shoreline(1, 2), b = Shoreline(3, 4), c = Shoreline(5, 6);
        foreach (var s in new[] { a, b, c }) ClassSchedules.ShorelineAdd(s);
        // Adding shorelines marks the schedule as modified.
        Assert.True(ClassSchedules.IsModified);

        ClassSchedules.SetSelectedShoreline(b);
        Assert.Equal("(3.000000,4.000000)", ClassSchedules.ShorelineName);
        // The session data and tracer data files are the selected shoreline's CSV path with .data
        // and .stdf extensions.
        Assert.Equal(Path.ChangeExtension(b.FilePath, ".data"), ClassSchedules.GetSessionDataFile());
        Assert.Equal(Path.ChangeExtension(b.FilePath, ".stdf"), ClassSchedules.GetShorelineTracerDataFile());

        // The same name replaces in place; a removed one leaves the order of the rest.
        var a2 = Shoreline(1, 2);
        ClassSchedules.ShorelineAdd(a2);
        // A shoreline with an existing name replaces the stored object under the same key.
        Assert.Same(a2, ClassSchedules.Shorelines[a.FileName]);
        ClassSchedules.ShorelineRemove(b.FileName);
        // Removing the selected shoreline clears the selection, so the derived file name becomes
        // "".
        Assert.Null(ClassSchedules.GetSelectedShoreline());
        Assert.Equal("", ClassSchedules.GetSessionDataFile());
        ClassSchedules.ShorelineAdd(b);
        // b, added again, goes to the end, after a and c.
        Assert.Equal(new[] { a.FileName, c.FileName, b.FileName }, ClassSchedules.Shorelines.Keys);
        Assert.False(b.IsStopPoint);
    }
}
