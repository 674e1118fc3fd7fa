using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Shoreline_Tracer_Library
{
    /// <summary>
    /// The saved settings of one window in one session, kept as 'key = value' lines in
    /// {Doc}\Settings\{session}\{window}.settings (a fallback folder before the document folder
    /// is known). Values are written in the invariant culture; Set changes memory until Save.
    /// </summary>
    public class ClassSettings
    {
        private const string Header = "Shoreline Tracer Settings Version 1.0";

        /// <summary> Separates the items of a string list; no path or name holds it. </summary>
        private const char ListSeparator = '|';

        /// <summary> The file chosen by Load, written by Save. </summary>
        private string file = "";

        public Dictionary<string, string> Items { get; } = new();

        /// <summary> Reads the settings of a window in a session; a missing file gives no items. </summary>
        public void Load(string session, string name)
        {
            string docFolder = ClassGlobal.GetDocumentFolder();
            string folder = !string.IsNullOrWhiteSpace(docFolder) && Directory.Exists(docFolder) ? Path.Combine(docFolder, "Settings")
                : Path.Combine(ClassGlobal.GetAppDataFolder(), "Settings");
            file = Path.Combine(folder, string.IsNullOrWhiteSpace(session) ? "Undefined session" : session, name + ".settings");
            Items.Clear();
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().ToUpper() == "END") break;
                int i = line.IndexOf('=');
                if (i > 0) Items[line[..i].Trim()] = line[(i + 1)..].Trim();
            }
        }

        /// <summary> Writes the items to the file chosen by Load; does nothing before a Load; throws on failure. </summary>
        public void Save()
        {
            if (file == "") return;
            List<string> lines = new() { Header };
            foreach (KeyValuePair<string, string> item in Items) lines.Add($"{item.Key} = {item.Value}");
            lines.Add("END");
            ClassGlobal.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
        }

        private void Set(string key, IFormattable value) => Items[key] = value.ToString(null, CultureInfo.InvariantCulture);

        public bool GetBool(string key, bool def = false) => Items.TryGetValue(key, out string v) && bool.TryParse(v, out bool r) ? r : def;

        public byte GetByte(string key, byte def = 0) => Items.TryGetValue(key, out string v) && byte.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte r) ? r : def;

        public int GetInt(string key, int def = 0) => Items.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : def;

        public double GetDouble(string key, double def = 0) => Items.TryGetValue(key, out string v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : def;

        public string GetString(string key, string def = "") => Items.TryGetValue(key, out string v) ? v : def;

        public List<string> GetStringList(string key) => new(GetString(key).Split(ListSeparator, StringSplitOptions.RemoveEmptyEntries));

        /// <summary> Reads a colour stored as #AARRGGBB. </summary>
        public Color GetColor(string key, Color def)
        {
            if (!Items.TryGetValue(key, out string v) || v.Length != 9 || !uint.TryParse(v[1..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb)) return def;
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        public WindowStartupLocation GetWindowStartupLocation(WindowStartupLocation def) => Enum.TryParse(GetString("WindowStartupLocation"), out WindowStartupLocation r) ? r : def;

        public void SetBool(string key, bool value) => Items[key] = value.ToString();

        public void SetByte(string key, byte value) => Set(key, value);

        public void SetInt(string key, int value) => Set(key, value);

        public void SetDouble(string key, double value) => Set(key, value);

        public void SetString(string key, string value) => Items[key] = value ?? "";

        public void SetStringList(string key, List<string> value) => Items[key] = string.Join(ListSeparator, value);

        public void SetColor(string key, Color value) => Items[key] = $"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}";

        public void SetWindowStartupLocation(WindowStartupLocation value) => Items["WindowStartupLocation"] = value.ToString();

        public void SetWindowState(WindowState value) => Items["WindowState"] = value.ToString();
    }
}
