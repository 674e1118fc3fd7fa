/*
 * Turns a data provider's tile folder into a list of tile centres. A scan takes the provider and
 * tile scale the user chose and finds the provider's folder through the main window's drawing
 * sequence. It then walks the numeric x folders and numeric-named png tiles on a background
 * thread. Each tile's centre becomes a "lat,lon" string in TileLocationList, which is replaced
 * only when a scan succeeds. The chosen provider is stored when the window closes while shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The tile scanner: lists where a data provider's tile folder '{folder}\{z}\{x}\{y}.png'
    /// holds tiles at a tile scale, as the "lat,lon" centres of the tiles.
    /// </summary>
    public partial class WndScanTileLocations : Window
    {
        private readonly ClassLog Log = new("WndScanTileLocations");

        /// <summary>
        /// The tile centres "lat,lon" (F6) found by the last scan.
        /// </summary>
        public List<string> TileLocationList { get; private set; } = new();

        /// <summary>
        /// Only the provider is stored, and only in Window_Closing.
        /// </summary>
        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting()]
            [DefaultSettingValue("")]
            public string Provider { get { return (string)this[nameof(Provider)]; } set { this[nameof(Provider)] = value; } }
        }

        public WndScanTileLocations()
        {
            InitializeComponent();

            // The choices are the keys of the attribution list; a stored name that is not among
            // them leaves no provider selected.
            foreach (string name in ClassDataProviderAttributions.List.Keys) cbProvider.Items.Add(name);
            cbProvider.SelectedItem = DefaultSettings.Provider;
            tbTileScale.Text = ClassData.TileScale.ToString();
        }

        private async void Button_Scan(object c, RoutedEventArgs _1)
        {
            // The status is set to pink first, so every early-return message below shows as an
            // error; it is cleared once all checks pass.
            tbStatus.Background = Brushes.Pink;
            if (cbProvider.SelectedItem is not string provider) { tbStatus.Text = "Select a data provider."; return; }
            // A byte accepts a tile scale from 0 to 255, so a negative, fractional or larger entry
            // is rejected.
            if (!byte.TryParse(tbTileScale.Text.Trim(), out byte z)) { tbStatus.Text = "The tile scale is invalid."; return; }

            // The provider's folder is the path of its drawing-sequence item.
            string folder = "";
            // The first item whose Name equals the provider gives the folder: for FilePath
            // "Tiles\Prov" and z 12 it is "Tiles\Prov\12". With no match, folder stays empty, so
            // Directory.Exists fails and the message reports it.
            foreach (ClassDrawingSequenceItem item in MainWindow.Object.DrawingSequence.ObservableCollection)
            {
                if (item.Name == provider) { folder = $"{item.FilePath}\\{z}"; break; }
            }
            if (!Directory.Exists(folder)) { tbStatus.Text = $"Could not find the '{provider}' tile folder: '{folder}'"; return; }

            // The button is off during the scan, so a second scan cannot start. It is turned on
            // again after either outcome.
            bnScan.IsEnabled = false;
            tbStatus.Background = null;
            tbStatus.Text = "Scanning the tiles . . . please wait";
            try
            {
                // Task.Run keeps the window responsive, and the await returns to the window's
                // thread before the status is set.
                TileLocationList = await Task.Run(() =>
                {
                    List<string> locations = new();
                    foreach (string xFolder in Directory.GetDirectories(folder))
                    {
                        // Folders whose names are not integers are skipped, as are png files
                        // below.
                        if (!int.TryParse(Path.GetFileName(xFolder), out int x)) continue;
                        foreach (string file in Directory.GetFiles(xFolder, "*.png"))
                        {
                            if (!int.TryParse(Path.GetFileNameWithoutExtension(file), out int y)) continue;
                            // Adding 0.5 takes the middle of the tile rather than its corner: tile
                            // x 3, y 5 gives the position at 3.5, 5.5.
                            ClassCoordinate center = ClassTiles.TileToWorldPos(x + 0.5, y + 0.5, z);
                            locations.Add($"{center.lat:F6},{center.lon:F6}");
                        }
                    }
                    return locations;
                });
                // Because the list is assigned only here, a failed scan keeps the previous result.
                tbStatus.Text = $"Found {TileLocationList.Count} tiles.";
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E57.001", "Button_Scan: " + ex.Message);
                tbStatus.Background = Brushes.Pink;
                tbStatus.Text = ex.Message;
            }
            bnScan.IsEnabled = true;
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndScanTileLocations");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E57.002", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            if (IsVisible)
            {
                // With no provider selected, an empty name is stored.
                DefaultSettings.Provider = cbProvider.SelectedItem as string ?? "";
                DefaultSettings.Save();
            }
        }
    }
}
