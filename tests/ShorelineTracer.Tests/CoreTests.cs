/*
 * Drives the core library classes against a folder under the temp path and checks what they write
 * to disk or report back. The constructor and Dispose set and reset the program-wide document
 * folder around each test. Tests that change other static state, such as the tile URL or the
 * active session, restore it before they end, even when an assert fails. The start-up hand-off
 * goes through a separate AppData folder that is fixed for the whole class.
 */
using Shoreline_Tracer_Library;
using Xunit;

namespace ShorelineTracer.Tests;

/// <summary> Logs, coordinates, settings, sessions and the start-up hand-off, each in a temp document folder. </summary>
[Collection("Document folder")]
public class CoreTests : IDisposable {
    /// <summary>
    /// A new GUID per instance, and xUnit builds one instance per test, so no two tests share a
    /// folder.
    /// </summary>
    private readonly string documentFolder = Path.Combine(Path.GetTempPath(), "ShorelineTracer.CoreTests." + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Fixed name shared by every test; only the start-up test deletes it.
    /// </summary>
    private static readonly string AppData = Path.Combine(Path.GetTempPath(), "ShorelineTracer.CoreTests.AppData");

    static CoreTests() {
        // Files kept outside the document folder (the start-up hand-off, the log fallback) go to a temp folder too.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppData);
    }

    public CoreTests() {
        Directory.CreateDirectory(documentFolder);
        ClassGlobal.SetDocumentFolder(documentFolder);
    }

    public void Dispose() {
        // Reset before the delete so later tests are never pointed at a folder that no longer
        // exists.
        ClassGlobal.SetDocumentFolder("");
        Directory.Delete(documentFolder, true);
    }

    [Fact]
    public void A_Log_Is_Listed_In_The_Logs_Folder_With_Each_Entry_And_Its_Severity() {
        var log = new ClassLog("CoreTests");
        // true marks an error, so its line carries "Error" and the code; a message alone is
        // written as Info.
        Assert.True(log.Write(true, "@E99.001", "The tile could not be read."));
        Assert.True(log.Write(ClassLog.Severity.Warning, "@E99.002", "Slow download."));
        Assert.True(log.Write("Started."));

        // As the main window lists them: every *.log under {Doc}\Logs.
        string file = Assert.Single(Directory.GetFiles(Path.Combine(documentFolder, "Logs"), "*.log", SearchOption.AllDirectories));
        Assert.Equal(log.GetLogFilePath(), file);
        string[] lines = File.ReadAllLines(file);
        Assert.Equal(3, lines.Length);
        Assert.EndsWith(" Error @E99.001 The tile could not be read.", lines[0]);
        Assert.EndsWith(" Warning @E99.002 Slow download.", lines[1]);
        Assert.EndsWith(" Info Started.", lines[2]);

        // Constructing the log registers it in ClassLog.Logs; Delete removes its file, which
        // Exists then reports.
        Assert.Contains(log, ClassLog.Logs);
        log.Delete();
        Assert.False(log.Exists());
    }

    [Fact]
    public void GetLatLon_Reads_The_Forms_Its_Callers_Pass_And_Refuses_Malformed_Ones() {
        // A shoreline point, a session name, an image file name and split csv fields.
        Assert.True(ClassGlobal.GetLatLon("12.500000,-3.250000", out double lat, out double lon));
        Assert.Equal((12.5, -3.25), (lat, lon));
        Assert.True(ClassGlobal.GetLatLon("(-45.123456,179.5)", out lat, out lon));
        Assert.Equal((-45.123456, 179.5), (lat, lon));
        // Only the parenthesised pair is read from the longer name; the leading fields are passed
        // over.
        Assert.True(ClassGlobal.GetLatLon("012 0.953 A045 (12.5,-3.2)", out lat, out lon));
        Assert.Equal((12.5, -3.2), (lat, lon));
        Assert.True(ClassGlobal.GetLatLon(" 1.5", "2.5 ", out lat, out lon));
        Assert.Equal((1.5, 2.5), (lat, lon));

        // The "A045" field gives angle 45 besides the pair.
        Assert.True(ClassGlobal.GetALatLon("012 0.953 A045 (12.5,-3.2)", out int angle, out lat, out lon));
        Assert.Equal((45, 12.5, -3.2), (angle, lat, lon));

        // The cursor text before a position is known, a lone number, out of range, not a number.
        foreach (string malformed in new[] { "(-,-)", "12.5", "91,0", "0,181", "(12.5,x)", "(12.5,1", "" })
            Assert.False(ClassGlobal.GetLatLon(malformed, out _, out _), malformed);
        // With no A field there is no angle, so this fails although the pair itself is valid.
        Assert.False(ClassGlobal.GetALatLon("(12.5,-3.2)", out _, out _, out _));
    }

    [Fact]
    public void Settings_Saved_For_A_Window_Read_Back_In_A_New_Instance() {
        var settings = new ClassSettings();
        settings.Save(); // No file chosen yet: nothing is written, nothing throws.
        // The session and the window name select the settings that are read and written.
        settings.Load("(1.000000,2.000000)", "WndTest");
        settings.SetDouble("Left", 12.25);
        // NaN is stored and read back as NaN, not replaced by the default 1.
        settings.SetDouble("Height", double.NaN);
        settings.SetBool("NoSleep", true);
        settings.SetByte("TZ", 7);
        settings.SetString("Angles", "-10 0 10");
        // The second path holds " = ", which must come back whole in one entry.
        settings.SetStringList("ShapeFilePaths", new List<string> { @"C:\a.shp", @"C:\b = c.shp" });
        settings.Save();

        var again = new ClassSettings();
        again.Load("(1.000000,2.000000)", "WndTest");
        Assert.Equal(12.25, again.GetDouble("Left", 0));
        Assert.True(double.IsNaN(again.GetDouble("Height", 1)));
        Assert.True(again.GetBool("NoSleep"));
        // A value set as a byte reads back both as an int and as a double.
        Assert.Equal(7, again.GetInt("TZ"));
        Assert.Equal(7.0, again.GetDouble("TZ", double.NaN));
        Assert.Equal("-10 0 10", again.GetString("Angles"));
        Assert.Equal(new[] { @"C:\a.shp", @"C:\b = c.shp" }, again.GetStringList("ShapeFilePaths"));
        // A missing key gives the default without being added to Items, as the next line proves.
        Assert.Equal(20, again.GetInt("RedrawUpdateWait", 20));
        Assert.Throws<KeyNotFoundException>(() => again.Items["RedrawUpdateWait"]);

        // Another session keeps its own settings.
        again.Load("", "WndTest");
        Assert.Empty(again.Items);
    }

    [Fact]
    public async Task Session_Data_Reloads_An_Edited_Tile_URL_Format_Whose_Value_Holds_Equals_Signs() {
        // The current URL is kept and put back at the end, so no other test sees the edited one.
        string prior = ClassData.GetTileURL(), file = Path.Combine(documentFolder, "Session.data");
        // The '=' signs in the query must survive the session file's key and value lines.
        const string url = "https://tiles{S}.example.com/t?v={V}&x={X}&y={Y}&z={Z}";
        ClassData.SetTileURL(url);
        Assert.True(await ClassData.Save(file));

        ClassData.SetTileURL(prior);
        await ClassData.Load(file);
        Assert.Equal(url, ClassData.GetTileURL());

        ClassData.SetTileURL(prior);
        // CopySession reads the file's lines directly, a second route to the same value.
        ClassData.CopySession(File.ReadAllLines(file));
        Assert.Equal(url, ClassData.GetTileURL());
        ClassData.SetTileURL(prior);
    }

    [Fact]
    public void A_Session_Locked_By_One_Holder_Refuses_A_Second() {
        const string session = "(12.500000,-3.250000)";
        string reason = "";
        Assert.True(ClassSession.CanStart(session, ref reason));
        try {
            // Activate holds the lock until Close, and the finally runs Close even when an assert
            // fails, so the session never stays locked.
            ClassSession.Activate(session);
            Assert.True(ClassSession.IsActivated(session));
            Assert.False(ClassSession.CanStart(session, ref reason));
            Assert.Contains(session, reason);
        }
        finally {
            ClassSession.Close();
        }
        Assert.False(ClassSession.IsActivated(session));
        Assert.True(ClassSession.CanStart(session, ref reason));
        // After Close no session is defined.
        Assert.True(ClassSession.IsUndefined());
    }

    [Fact]
    public void The_Startup_Hand_Off_Survives_A_Round_Trip() {
        // The hand-off lands under XDG_DATA_HOME from the static constructor, not in the document
        // folder.
        ClassSession.WriteStartupData(documentFolder, "(1.500000,2.500000)");
        string folder = "", session = "";
        ClassSession.ReadStartupData(ref folder, ref session);
        Assert.Equal((documentFolder, "(1.500000,2.500000)"), (folder, session));
        Assert.True(File.Exists(Path.Combine(AppData, "Shoreline Tracer", "Startup.data")));
        // Removing the shared folder means the next run starts with no hand-off.
        Directory.Delete(AppData, true);
    }
}
