using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The open shoreline package: a database spdb-file (SQLite) that indexes 'Shoreline-Cache'
    /// shoreline-files by the tiles that hold their points, so that only the shorelines of the
    /// tiles in view are drawn.
    /// </summary>
    public static class ClassPackages
    {
        private static readonly ClassLog Log = new("ClassPackages");
        private static SqliteConnection? Connection;

        private const string Schema =
            "CREATE TABLE Shorelines (Id INTEGER PRIMARY KEY, FileName TEXT NOT NULL UNIQUE, Folder TEXT NOT NULL, Name TEXT NOT NULL, " +
            "Z INTEGER NOT NULL, North INTEGER NOT NULL, West INTEGER NOT NULL, South INTEGER NOT NULL, East INTEGER NOT NULL);" +
            "CREATE TABLE Tiles (Z INTEGER NOT NULL, X INTEGER NOT NULL, Y INTEGER NOT NULL, ShorelineId INTEGER NOT NULL, " +
            "PRIMARY KEY (Z, X, Y, ShorelineId)) WITHOUT ROWID;";

        public static bool IsOpen { get; private set; }
        public static string ShorelinePackageDbFile { get; private set; } = "";
        /// <summary>
        /// The 'Shoreline-Cache' folder of the package's shoreline-files: that of the first one
        /// added, or the documents 'Shoreline-Cache' folder while the package is empty.
        /// </summary>
        public static string ShorelineCacheFolder { get; private set; } = "";
        /// <summary> The box around all of the package's shorelines; null when it has none. </summary>
        public static ClassLatLonRectangle? Boundary { get; private set; }
        /// <summary> AddShoreline replaces a shoreline that the package already has. </summary>
        public static bool Update { get; set; }
        // Progress of adding shorelines: the caller resets and sets these per batch.
        public static int TilesAdded { get; set; }
        public static int AlreadyExists { get; set; }
        public static int MaximumShorelines { get; set; }
        public static int ShorelineIndex { get; set; }
        // Progress through the points of the shoreline being added.
        public static int StrokePoints { get; private set; }
        public static int StrokePoint { get; private set; }

        public static bool FolderExists() => Directory.Exists($"{ClassGlobal.GetDocumentFolder()}\\Shoreline Packages");

        public static bool PackageExists() =>
            FolderExists() && Directory.EnumerateFiles(GetShorelinePackagesFolder(), "*.spdb", SearchOption.AllDirectories).Any();

        /// <summary>
        /// Gets the shoreline packages folder, creating it if missing; "" without a document folder.
        /// </summary>
        public static string GetShorelinePackagesFolder()
        {
            string docFolder = ClassGlobal.GetDocumentFolder();
            if (string.IsNullOrWhiteSpace(docFolder) || !Directory.Exists(docFolder)) return "";
            string path = $"{docFolder}\\Shoreline Packages";
            ClassGlobal.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Creates the empty package 'folder\folder-name.spdb' and opens it. Throws when it exists.
        /// </summary>
        public static void CreatePackage(string folder)
        {
            string file = Path.Combine(folder, Path.GetFileName(Path.TrimEndingDirectorySeparator(folder)) + ".spdb");
            using (SqliteConnection connection = new(GetConnectionString(file, SqliteOpenMode.ReadWriteCreate)))
            {
                connection.Open();
                using SqliteCommand command = connection.CreateCommand();
                command.CommandText = Schema;
                command.ExecuteNonQuery();
            }
            Open(file);
        }

        /// <summary>
        /// Opens the package in place of the open one; a missing file leaves no package open.
        /// </summary>
        public static void Open(string file)
        {
            Close();
            if (!File.Exists(file)) return;
            Connection = new SqliteConnection(GetConnectionString(file, SqliteOpenMode.ReadWrite));
            try
            {
                Connection.Open();
                ReadPackage();
                ShorelinePackageDbFile = file;
                IsOpen = true;
            }
            catch
            {
                Close();
                throw;
            }
        }

        public static void Close()
        {
            Connection?.Dispose();
            Connection = null;
            IsOpen = false;
            ShorelinePackageDbFile = "";
            ShorelineCacheFolder = "";
            Boundary = null;
        }

        private static string GetConnectionString(string file, SqliteOpenMode mode) =>
            new SqliteConnectionStringBuilder { DataSource = file, Mode = mode, Pooling = false }.ToString();

        private static SqliteCommand Command(string sql, params (string Name, object Value)[] parameters)
        {
            SqliteCommand command = Connection!.CreateCommand();
            command.CommandText = sql;
            foreach ((string name, object value) in parameters) command.Parameters.AddWithValue(name, value);
            return command;
        }

        /// <summary> Reads the cache folder and the boundary after a change. </summary>
        private static void ReadPackage()
        {
            using (SqliteCommand command = Command("SELECT Folder FROM Shorelines ORDER BY Id LIMIT 1"))
            {
                ShorelineCacheFolder = command.ExecuteScalar() as string ?? $"{ClassGlobal.GetDocumentFolder()}\\Shoreline-Cache";
            }
            using (SqliteCommand command = Command("SELECT MAX(North), MIN(West), MIN(South), MAX(East) FROM Shorelines"))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                reader.Read();
                Boundary = reader.IsDBNull(0) ? null : new ClassLatLonRectangle(
                    reader.GetInt32(0) / 1000000.0, reader.GetInt32(1) / 1000000.0, reader.GetInt32(2) / 1000000.0, reader.GetInt32(3) / 1000000.0, "");
            }
        }

        /// <summary> The file names of the package's shorelines; none while no package is open. </summary>
        public static List<string> GetListOfFileNames()
        {
            List<string> list = new();
            if (!IsOpen) return list;
            using SqliteCommand command = Command("SELECT FileName FROM Shorelines ORDER BY Id");
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read()) list.Add(reader.GetString(0));
            return list;
        }

        /// <summary> The name of the csv-file the shoreline-file was made from. </summary>
        public static string GetShorelineName(string fileName)
        {
            using SqliteCommand command = Command("SELECT Name FROM Shorelines WHERE FileName = $fileName", ("$fileName", fileName));
            return command.ExecuteScalar() as string ?? "";
        }

        /// <summary> The shoreline's file name without the extension. </summary>
        public static string GetShorelineFile(long id)
        {
            using SqliteCommand command = Command("SELECT FileName FROM Shorelines WHERE Id = $id", ("$id", id));
            return command.ExecuteScalar() as string ?? "";
        }

        public static List<ClassLatLonRectangle> GetShorelineBoundaries()
        {
            List<ClassLatLonRectangle> list = new();
            using SqliteCommand command = Command("SELECT North, West, South, East FROM Shorelines ORDER BY Id");
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read())
                list.Add(new ClassLatLonRectangle(reader.GetInt32(0) / 1000000.0, reader.GetInt32(1) / 1000000.0,
                    reader.GetInt32(2) / 1000000.0, reader.GetInt32(3) / 1000000.0, ""));
            return list;
        }

        /// <summary> The ids of the shorelines that have points in the tile. </summary>
        public static List<long> GetTileItems(int tz, int tx, int ty)
        {
            List<long> list = new();
            using SqliteCommand command = Command("SELECT ShorelineId FROM Tiles WHERE Z = $z AND X = $x AND Y = $y", ("$z", tz), ("$x", tx), ("$y", ty));
            using SqliteDataReader reader = command.ExecuteReader();
            while (reader.Read()) list.Add(reader.GetInt64(0));
            return list;
        }

        /// <summary> The count of tiles that hold shoreline points; -1 when it can't be counted. </summary>
        public static int GetTotalTileCount()
        {
            try
            {
                using SqliteCommand command = Command("SELECT COUNT(*) FROM (SELECT DISTINCT Z, X, Y FROM Tiles)");
                return Convert.ToInt32(command.ExecuteScalar());
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E76.001", $"ClassPackages.GetTotalTileCount: {ex.Message}");
                return -1;
            }
        }

        public static void RemoveShoreline(string fileName)
        {
            using (SqliteCommand command = Command(
                "DELETE FROM Tiles WHERE ShorelineId IN (SELECT Id FROM Shorelines WHERE FileName = $fileName);" +
                "DELETE FROM Shorelines WHERE FileName = $fileName;", ("$fileName", fileName)))
            {
                command.ExecuteNonQuery();
            }
            ReadPackage();
        }

        /// <summary>
        /// Adds the 'Shoreline-Cache' shoreline-file and the tiles of its points at its zoom
        /// level. A shoreline the package has is counted in AlreadyExists and only replaced with
        /// Update. Returns whether it was added; throws on a file it can't read.
        /// </summary>
        public static async Task<bool> AddShoreline(string shorelineFile)
        {
            string fileName = Path.GetFileNameWithoutExtension(shorelineFile);
            string folder = Path.GetDirectoryName(shorelineFile) ?? "";
            if (GetListOfFileNames().Contains(fileName))
            {
                AlreadyExists++;
                if (!Update) return false;
                RemoveShoreline(fileName);
            }
            if (GetListOfFileNames().Count > 0 && folder != ShorelineCacheFolder)
                throw new Exception($"The shoreline-file is not in the package's 'Shoreline-Cache' folder '{ShorelineCacheFolder}'.");

            ClassData.IsCreatingShorelinePackage = true;
            try
            {
                await Task.Run(() => InsertShoreline(shorelineFile, fileName, folder));
            }
            finally
            {
                ClassData.IsCreatingShorelinePackage = false;
            }
            ReadPackage();
            return true;
        }

        /// <summary>
        /// Reads the shoreline-file that ClassShorelineCache wrote: the header N, W, S, E
        /// (millionths of a degree), z, file name, source name and shoreline count, then per
        /// shoreline the closed flag, runs of (count, stroked, count (lat, lon)) up to a count of
        /// -1, and "EOD".
        /// </summary>
        private static void InsertShoreline(string shorelineFile, string fileName, string folder)
        {
            List<(int Lat, int Lon)> points = new();
            int north, west, south, east;
            byte z;
            string name;
            using (BinaryReader br = new(File.OpenRead(shorelineFile)))
            {
                north = br.ReadInt32();
                west = br.ReadInt32();
                south = br.ReadInt32();
                east = br.ReadInt32();
                z = br.ReadByte();
                _ = br.ReadString();
                name = br.ReadString();
                for (int n = br.ReadByte(); n > 0; --n)
                {
                    _ = br.ReadBoolean();
                    int count;
                    while ((count = br.ReadInt32()) > 0)
                    {
                        _ = br.ReadBoolean();
                        for (int i = 0; i < count; ++i) points.Add((br.ReadInt32(), br.ReadInt32()));
                    }
                    _ = br.ReadString();
                }
            }

            StrokePoints = points.Count;
            using SqliteTransaction transaction = Connection!.BeginTransaction();
            long id;
            using (SqliteCommand command = Command(
                "INSERT INTO Shorelines (FileName, Folder, Name, Z, North, West, South, East) VALUES ($fileName, $folder, $name, $z, $north, $west, $south, $east);" +
                "SELECT last_insert_rowid();",
                ("$fileName", fileName), ("$folder", folder), ("$name", name), ("$z", z), ("$north", north), ("$west", west), ("$south", south), ("$east", east)))
            {
                id = (long)command.ExecuteScalar()!;
            }
            using (SqliteCommand command = Command("INSERT OR IGNORE INTO Tiles (Z, X, Y, ShorelineId) VALUES ($z, $x, $y, $id)",
                ("$z", z), ("$x", 0), ("$y", 0), ("$id", id)))
            {
                for (int i = 0; i < points.Count; ++i)
                {
                    StrokePoint = i + 1;
                    ClassTilePosition p = ClassTiles.WorldToTilePos(points[i].Lat / 1000000.0, points[i].Lon / 1000000.0, z);
                    command.Parameters["$x"].Value = (int)p.X;
                    command.Parameters["$y"].Value = (int)p.Y;
                    TilesAdded += command.ExecuteNonQuery();
                }
            }
            transaction.Commit();
        }
    }
}
