/*
 * Keeps per-user settings in a nested ApplicationSettingsBase subclass, replaces bad map tiles in
 * the tile cache, and shuts the window down. Each Settings property reads and writes the base
 * indexer under a key equal to its own name. When no saved value exists, the string in
 * DefaultSettingValue is converted to the property's type. ReplaceBadTiles walks a list of z\x\y
 * entries: it selects and centers each tile, deletes its cached png, downloads it again through
 * WndWebView, rechecks it with IsBadTile and asks the user what to do. ShouldTerminate can end
 * that walk between steps. OnWindowClosing stops the timers and the Internet watcher before
 * disposing the web view and saving settings.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace Shoreline_Tracer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //*****************************************************************************************************

        protected sealed partial class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// Every property here follows the same pattern: the string key must match the
            /// setting's name exactly, because the base indexer looks it up by text and an unknown
            /// key throws at run time rather than failing to compile. Setters store whatever they
            /// are given, with no range check. The default "None" must name a MODE member for it to
            /// convert.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("None")]
            public MODE CurrentMode
            {
                get
                {
                    // The indexer returns object, so each getter's cast has to match the
                    // property's declared type; a mismatched cast would throw when the setting is
                    // read.
                    return ((MODE)this["CurrentMode"]);
                }
                set
                {
                    this["CurrentMode"] = value;
                }
            }

            /// <summary>
            /// The default "WSL" is converted to a SCANMODE member by name, so renaming that enum
            /// member would stop the default from loading.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("WSL")]
            public SCANMODE ScanMode
            {
                get
                {
                    return ((SCANMODE)this["ScanMode"]);
                }
                set
                {
                    this["ScanMode"] = value;
                }
            }

            /// <summary>
            /// Held as a byte, so the stored plot scale can only be 0 to 255; the default is 1.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public Byte PlotScale
            {
                get
                {
                    return ((byte)this["PlotScale"]);
                }
                set
                {
                    this["PlotScale"] = value;
                }
            }

            /// <summary>
            /// Paired with CenterLon below; both default to 0 and are held as doubles.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double CenterLat
            {
                get
                {
                    return ((double)this["CenterLat"]);
                }
                set
                {
                    this["CenterLat"] = value;
                }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double CenterLon
            {
                get
                {
                    return ((double)this["CenterLon"]);
                }
                set
                {
                    this["CenterLon"] = value;
                }
            }

            /// <summary>
            /// The default "Normal" is converted by name into the WPF WindowState enum held by this
            /// setting.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("Normal")]
            public WindowState WindowState
            {
                get
                {
                    return ((WindowState)this["WindowState"]);
                }
                set
                {
                    this["WindowState"] = value;
                }
            }

            /// <summary>
            /// The default is the enum member CenterScreen, converted from its name like the other
            /// enum settings.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("CenterScreen")]
            public WindowStartupLocation StartupLocation
            {
                get
                {
                    return ((WindowStartupLocation)this["StartupLocation"]);
                }
                set
                {
                    this["StartupLocation"] = value;
                }
            }

            /// <summary>
            /// Top, Left, Width and Height together default to a 640 by 692 window placed 4 units
            /// from the top and left edges.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Top
            {
                get
                {
                    return ((double)this["Top"]);
                }
                set
                {
                    this["Top"] = value;
                }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Left
            {
                get
                {
                    return ((double)this["Left"]);
                }
                set
                {
                    this["Left"] = value;
                }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("640")]
            public double Width
            {
                get
                {
                    return ((double)this["Width"]);
                }
                set
                {
                    this["Width"] = value;
                }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("692")]
            public double Height
            {
                get
                {
                    return ((double)this["Height"]);
                }
                set
                {
                    this["Height"] = value;
                }
            }

            /// <summary>
            /// One of "Never", "Monthly", "Weekly" or "Daily"; Timer_UpdateControls checks for a newer
            /// tile version at that period.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("Never")]
            public string CheckForTileVersionChange
            {
                get { return ((string)this["CheckForTileVersionChange"]); }
                set { this["CheckForTileVersionChange"] = value; }
            }

            /// <summary>
            /// DownloadArraySizeX and DownloadArraySizeY both default to 5 and, as bytes, cannot
            /// exceed 255.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("5")]
            public byte DownloadArraySizeX
            {
                get { return ((byte)this["DownloadArraySizeX"]); }
                set { this["DownloadArraySizeX"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("5")]
            public byte DownloadArraySizeY
            {
                get { return ((byte)this["DownloadArraySizeY"]); }
                set { this["DownloadArraySizeY"] = value; }
            }

            /// <summary>
            /// DownloadMaxZ and DownloadMinZ both default to 8, so the two bounds start out equal.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("8")]
            public byte DownloadMaxZ
            {
                get { return ((byte)this["DownloadMaxZ"]); }
                set { this["DownloadMaxZ"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("8")]
            public byte DownloadMinZ
            {
                get { return ((byte)this["DownloadMinZ"]); }
                set { this["DownloadMinZ"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool DrawShorelineTileCentered
            {
                get { return ((bool)this["DrawShorelineTileCentered"]); }
                set { this["DrawShorelineTileCentered"] = value; }
            }

            /// <summary>
            /// LeftOffset and TopOffset are signed ints defaulting to 0, so unlike the byte
            /// settings they can hold negative values.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public int LeftOffset
            {
                get { return ((int)this["LeftOffset"]); }
                set { this["LeftOffset"] = value; }
            }

            /// <summary>
            /// At least 5; a byte caps it at 255.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("100")]
            public byte MaxDownloadErrors
            {
                get { return ((byte)this["MaxDownloadErrors"]); }
                set { this["MaxDownloadErrors"] = value; }
            }

            /// <summary>
            /// At least 5; the default is that of ClassData.MaxDownloadsNotFound.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("25")]
            public ushort MaxDownloadsNotFound
            {
                get { return ((ushort)this["MaxDownloadsNotFound"]); }
                set { this["MaxDownloadsNotFound"] = value; }
            }

            /// <summary>
            /// MaxZ defaults to 18 and MinZ to 10; both are bytes, and each setter stores its value
            /// independently of the other.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("18")]
            public byte MaxZ
            {
                get { return ((byte)this["MaxZ"]); }
                set { this["MaxZ"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("10")]
            public byte MinZ
            {
                get { return ((byte)this["MinZ"]); }
                set { this["MinZ"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool NoSleep
            {
                get { return ((bool)this["NoSleep"]); }
                set { this["NoSleep"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool PackageDraw
            {
                get { return ((bool)this["PackageDraw"]); }
                set { this["PackageDraw"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool PackageDrawRectangle
            {
                get { return ((bool)this["PackageDrawRectangle"]); }
                set { this["PackageDrawRectangle"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool PackageDrawShorelineRectangles
            {
                get { return ((bool)this["PackageDrawShorelineRectangles"]); }
                set { this["PackageDrawShorelineRectangles"] = value; }
            }

            /// <summary>
            /// Color defaults such as "Magenta", "Red", "Green" or "SandyBrown" are WPF named
            /// colors, converted from the name into a System.Windows.Media.Color.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("Magenta")]
            public System.Windows.Media.Color PackageRectangleColor
            {
                get { return ((System.Windows.Media.Color)this["PackageRectangleColor"]); }
                set { this["PackageRectangleColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public byte PackageRectangleLineWidth
            {
                get { return ((byte)this["PackageRectangleLineWidth"]); }
                set { this["PackageRectangleLineWidth"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Red")]
            public System.Windows.Media.Color PackageShorelineRectangleColor
            {
                get { return ((System.Windows.Media.Color)this["PackageShorelineRectangleColor"]); }
                set { this["PackageShorelineRectangleColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public byte PackageShorelineRectangleLineWidth
            {
                get { return ((byte)this["PackageShorelineRectangleLineWidth"]); }
                set { this["PackageShorelineRectangleLineWidth"] = value; }
            }

            /// <summary>
            /// SampleCenterLat and SampleCenterLon both default to 0, like CenterLat and CenterLon.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double SampleCenterLat
            {
                get { return ((double)this["SampleCenterLat"]); }
                set { this["SampleCenterLat"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double SampleCenterLon
            {
                get { return ((double)this["SampleCenterLon"]); }
                set { this["SampleCenterLon"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Green")]
            public System.Windows.Media.Color SampleLandColor
            {
                get { return ((System.Windows.Media.Color)this["SampleLandColor"]); }
                set { this["SampleLandColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("3")]
            public byte SampleLineWidth
            {
                get { return ((byte)this["SampleLineWidth"]); }
                set { this["SampleLineWidth"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public byte SamplePlotScale
            {
                get { return ((byte)this["SamplePlotScale"]); }
                set { this["SamplePlotScale"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Red")]
            public System.Windows.Media.Color SamplePointColor
            {
                get { return ((System.Windows.Media.Color)this["SamplePointColor"]); }
                set { this["SamplePointColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public byte SamplePointSize
            {
                get { return ((byte)this["SamplePointSize"]); }
                set { this["SamplePointSize"] = value; }
            }

            /// <summary>
            /// SampleScanHeight and SampleScanWidth are signed shorts defaulting to 32, unlike the
            /// byte-sized sample settings around them.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("32")]
            public short SampleScanHeight
            {
                get { return ((short)this["SampleScanHeight"]); }
                set { this["SampleScanHeight"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("32")]
            public short SampleScanWidth
            {
                get { return ((short)this["SampleScanWidth"]); }
                set { this["SampleScanWidth"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("")]
            public string SampleShapeFile
            {
                get { return ((string)this["SampleShapeFile"]); }
                set { this["SampleShapeFile"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("16")]
            public byte SampleStepSize
            {
                get { return ((byte)this["SampleStepSize"]); }
                set { this["SampleStepSize"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public byte SampleTileScale
            {
                get { return ((byte)this["SampleTileScale"]); }
                set { this["SampleTileScale"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Blue")]
            public System.Windows.Media.Color SampleWaterColor
            {
                get { return ((System.Windows.Media.Color)this["SampleWaterColor"]); }
                set { this["SampleWaterColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool SamplesDrawLines
            {
                get { return ((bool)this["SamplesDrawLines"]); }
                set { this["SamplesDrawLines"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool SamplesDrawPoints
            {
                get { return ((bool)this["SamplesDrawPoints"]); }
                set { this["SamplesDrawPoints"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool ShorelineCacheDraw
            {
                get { return ((bool)this["ShorelineCacheDraw"]); }
                set { this["ShorelineCacheDraw"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool ShorelineCacheDrawRectangle
            {
                get { return ((bool)this["ShorelineCacheDrawRectangle"]); }
                set { this["ShorelineCacheDrawRectangle"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool ShorelineCacheDrawShorelineRectangles
            {
                get { return ((bool)this["ShorelineCacheDrawShorelineRectangles"]); }
                set { this["ShorelineCacheDrawShorelineRectangles"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("")]
            public string ShorelineCacheFolder
            {
                get { return ((string)this["ShorelineCacheFolder"]); }
                set { this["ShorelineCacheFolder"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool ShorelineCacheOpen
            {
                get { return ((bool)this["ShorelineCacheOpen"]); }
                set { this["ShorelineCacheOpen"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Red")]
            public System.Windows.Media.Color ShorelineCacheRectangleColor
            {
                get { return ((System.Windows.Media.Color)this["ShorelineCacheRectangleColor"]); }
                set { this["ShorelineCacheRectangleColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public byte ShorelineCacheRectangleLineWidth
            {
                get { return ((byte)this["ShorelineCacheRectangleLineWidth"]); }
                set { this["ShorelineCacheRectangleLineWidth"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Brown")]
            public System.Windows.Media.Color ShorelineCacheShorelineColor
            {
                get { return ((System.Windows.Media.Color)this["ShorelineCacheShorelineColor"]); }
                set { this["ShorelineCacheShorelineColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("SandyBrown")]
            public System.Windows.Media.Color ShorelineCacheShorelineFill
            {
                get { return ((System.Windows.Media.Color)this["ShorelineCacheShorelineFill"]); }
                set { this["ShorelineCacheShorelineFill"] = value; }
            }

            /// <summary>
            /// The text "1.0" is converted to the double 1.0 when no saved value exists.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("1.0")]
            public double ShorelineCacheShorelineOpacity
            {
                get { return ((double)this["ShorelineCacheShorelineOpacity"]); }
                set { this["ShorelineCacheShorelineOpacity"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("Red")]
            public System.Windows.Media.Color ShorelineCacheShorelineRectangleColor
            {
                get { return ((System.Windows.Media.Color)this["ShorelineCacheShorelineRectangleColor"]); }
                set { this["ShorelineCacheShorelineRectangleColor"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public byte ShorelineCacheShorelineRectangleLineWidth
            {
                get { return ((byte)this["ShorelineCacheShorelineRectangleLineWidth"]); }
                set { this["ShorelineCacheShorelineRectangleLineWidth"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("1")]
            public byte ShorelineCacheShorelineWidth
            {
                get { return ((byte)this["ShorelineCacheShorelineWidth"]); }
                set { this["ShorelineCacheShorelineWidth"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("")]
            public string ShorelinePackageFile
            {
                get { return ((string)this["ShorelinePackageFile"]); }
                set { this["ShorelinePackageFile"] = value; }
            }

            /// <summary>
            /// True only once the user has asked for the version-1 to version-2 update: the next start
            /// then opens WndUpdateVersion1To2 first.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool ShouldUpdate1To2
            {
                get { return ((bool)this["ShouldUpdate1To2"]); }
                set { this["ShouldUpdate1To2"] = value; }
            }

            /// <summary>
            /// The default is that of ClassData.TileVersion, which Window_Loaded sets from here.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("945")]
            public string TileVersion
            {
                get { return ((string)this["TileVersion"]); }
                set { this["TileVersion"] = value; }
            }

            /// <summary>
            /// The default, DateTime.MinValue, means the tile version was never checked.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("0001-01-01")]
            public DateTime TileVersionDateTimeChecked
            {
                get { return ((DateTime)this["TileVersionDateTimeChecked"]); }
                set { this["TileVersionDateTimeChecked"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public int TopOffset
            {
                get { return ((int)this["TopOffset"]); }
                set { this["TopOffset"] = value; }
            }

            [UserScopedSetting()]
            [DefaultSettingValue("False")]
            public bool ViewImageMagnifier
            {
                get { return ((bool)this["ViewImageMagnifier"]); }
                set { this["ViewImageMagnifier"] = value; }
            }
        }

        //---------------------------------------------------------------------

        public async Task ReplaceBadTiles(List<string> list, string badType)
        {

            // Each valid entry turns the tile-rectangle menu on, so its earlier state is kept here
            // and restored at TheExit. That happens whether the loop ends, the user cancels or an
            // exception is caught.
            var FormerValue = menuSelectTileRectangles.IsChecked;

            try
            {
                // Both checks run before the menu or the activity text is touched, so returning
                // directly here, without passing TheExit, leaves nothing to restore.
                string? TileCacheFolder = ClassData.GetTileCacheFolder();
                if (string.IsNullOrWhiteSpace(TileCacheFolder))
                {
                    MB.OK(this, "The tile-cache folder is undefined.",
                        "Could not replace the bad tiles");
                    return;
                }

                if (!Directory.Exists(TileCacheFolder))
                {
                    MB.OK(this, $"Could not find the tile-cache folder: {TileCacheFolder}.",
                        "Could not replace the bad tiles");
                    return;
                }

                int index;
                string item;
                string path;
// restart1 is re-entered when the user chooses to retry; it rescans from index 0 over whatever
// entries are still in the list.
restart1:
                if (this.ShouldTerminate) goto TheExit;
                //--------------------------------------------------------------
                // Get current tile as a list of strings: {I\J}
                //               e.g., 8\80\91
                index = 0;
                // The index advances only when an entry stays in the list (skipped, failed or
                // malformed). When an entry is removed, either after replacement or because the
                // user judged it valid, the next entry slides into the same index. After the loop,
                // the list therefore holds exactly the entries that were not removed.
                while (index < list.Count && !this.ShouldTerminate)
                {
                    item = list[index];
                    // For entry 8\80\91 the path is the cache folder plus \8\80\91.png, so the
                    // cache is laid out by zoom folder, then x folder, then a y-named file.
                    path = $@"{TileCacheFolder}\{item}.png";

                    // Exactly three parts are required; an entry with any other count skips this
                    // block and is logged as an invalid line at the end of the loop body.
                    string[] arr = item.Split('\\', StringSplitOptions.TrimEntries);
                    if (arr.Length == 3)
                    {
                        // Valid line item format
                        byte z;
                        int scale;
                        int x, y;
                        if (!byte.TryParse(arr[0], out z)) goto InvalidZoomLevel;
                        // The zoom must parse as a byte and not exceed
                        // ClassMercatorProjection.MaxScale; otherwise InvalidZoomLevel logs the
                        // entry and moves past it.
                        if (z > ClassMercatorProjection.MaxScale) goto InvalidZoomLevel;

                        // At zoom z the grid is 2^z tiles on a side, so x and y must lie in 0 to
                        // scale-1. At z = 8, scale = 256, so 8\80\91 passes both range checks.
                        scale = 1 << z;

                        if (!int.TryParse(arr[1], out x)) goto InvalidLineItem;
                        if (0 > x || x >= scale) goto InvalidLineItem;

                        if (!int.TryParse(arr[2], out y)) goto InvalidLineItem;
                        if (0 > y || y >= scale) goto InvalidLineItem;

                        // Valid line item
                        // Mark the tile by selecting it
                        this.menuSelectTileRectangles.IsChecked = true;
                        // Selecting the tile and going to its center brings the tile under
                        // replacement into view with its rectangle marked, so the user can see it
                        // during the prompts that follow. For 8\80\91 the call is GoToTile(8,
                        // 80.5, 91.5).
                        ClassTiles.SelectedTileX = x;
                        ClassTiles.SelectedTileY = y;
                        await this.GoToTile(z, x + 0.5, y + 0.5);
                        if(this.ShouldTerminate) goto TheExit;

                        // Get the user's opinion about replacing this tile.
                        if (ShouldVerifyReplacedBadTiles)
                        {
                            // This prompt only appears while verification is on. Cancel ends all
                            // replacement; No treats the tile as valid and removes it from the
                            // list without touching its file; Yes falls through to the
                            // delete-and-download steps.
                            var result = MB.YesNoCancel(this,
                                $"Do you want to replace the tile '{z}z {x}x {y}y'\r\n\r\n" +
                                 "If the tile is valid, select 'No'.",
                                 $"Verify: Replace the existing '{badType}' tile");

                            if (result == MessageBoxResult.Cancel) goto TheExit; 

                            if (result == MessageBoxResult.No)
                            {
                                // Tile is valid - skip to next item in list
                                list.RemoveAt(index);
                                goto StampTheItemComplete;
                            }
                        }

                        //----------------------------------------------------------
                        // Currently has 6 tries to get a good tile
                        int tryCount = 0;
            // Retry target. tryCount counts extra attempts and runs from 0 to 5, so a tile is
            // downloaded at most six times before the code gives up on it.
            StampTheItemStart:

                        if (this.ShouldTerminate) goto TheExit;

                        // Step 1. Delete the existing tile
                        try
                        {
                            // If a plain delete fails, the file's read-only flag is cleared and
                            // the delete tried again. If that also fails, the user chooses between
                            // skipping this entry, which stays in the list, and quitting.
                            File.Delete(path);
                        }
                        catch
                        {
                            try
                            {
                                // Try again
                                var fi = new FileInfo(path)
                                {
                                    IsReadOnly = false
                                };
                                fi.Delete();
                            }
                            catch (Exception ex)
                            {
                                // Stop the method.
                                if (MB.Yes(this, $"Could not delete the bad tile:\r\n{ex.Message}\r\n\r\nDo you want to continue?",
                                    "Could not replace the tile [1]."))
                                {
                                    index++;
                                    goto StampTheItemComplete;
                                }

                                goto TheExit;
                            }
                        }

                        // Step 2. Download a replacement tile
                        if (this.ShouldTerminate) goto TheExit;

                        // index is the entry's zero-based position in the list as it stands now,
                        // and list.Count shrinks as tiles are removed, so the counter reflects the
                        // remaining entries rather than the original total.
                        this.SetActivityNotification($"Downloading tile {index} of {list.Count}: {z}z {x}x {y}y . . . please wait");

                        try
                        {
                            // The path, tile coordinates and attempt count go to DownloadTile. If
                            // it throws, the user gets the same skip-or-quit choice as after a
                            // failed delete.
                            await this.WndWebView.DownloadTile(path, z, x, y, tryCount);
                        }
                        catch (Exception ex)
                        {
                            // Stop the method.
                            if (MB.Yes(this, $"Could not delete the bad tile:\r\n{ex.Message}\r\n\r\nDo you want to continue?",
                                "Could not replace the tile [2]."))
                            {
                                index++;
                                goto StampTheItemComplete;
                            }

                            goto TheExit;
                        }

                        // The downloading is done -- verify there is a file
                        // and that it is good. Loop again (if user agrees) if it is bad.
                        if (File.Exists(path))
                        {
                            // This block runs only when the download left a file. If it did not,
                            // control drops to the redraw below, and the entry is later removed
                            // from the list just like a replaced one.
                            await ClassGlobal.Delay("@D01.111", 100);

                            await this.RedrawAllAsync();

                            await ClassGlobal.Delay("@D01.112", 100);

                            // IsBadTile rechecks the fresh file for this entry. In the prompt, Yes
                            // retries, No skips the entry but keeps it in the list, and Cancel
                            // quits.
                            if (IsBadTile(path, item))
                            {
                                var result = MB.YesNoCancel(this,
                                    $"The downloaded tile '{item}' is bad.\r\n\r\n" +
                                    "Select:\r\n\r\n" +
                                    " Yes: Try again to replace the tile.\r\n\r\n" +
                                    " No: Skip this tile and try another.\r\n\r\n" +
                                    " Cancel: Quit replacing tiles.",
                                    "The downloaded tile is bad");

                                if (result == MessageBoxResult.No)
                                {
                                    // Move to next tile (skip this one)
                                    index++;
                                    goto StampTheItemComplete;
                                }
                                else if (result == MessageBoxResult.Cancel)
                                    goto TheExit;

                                // Yes: Try again (at least once)
                                if (IsBadTileDeleted(item, path))
                                {
                                    // A retry happens only when IsBadTileDeleted returns true and
                                    // fewer than five retries have been used; otherwise the entry
                                    // is logged and left in the list.
                                    if (tryCount < 5)
                                    {
                                        tryCount++;
                                        goto StampTheItemStart;
                                    }
                                }

                                // Give up -- move on to the next tile
                                // -- notify the user
                                index++;
                                this.Log.Write(true, "@E01.113", $"Could not replace the bad tile at: '{item}'");
                                goto StampTheItemComplete;
                            }
                        }

                        //-------------------------------------------------------------------
                        // Redraw all (motion) and verify the replacement tile here

                        await this.RedrawAllAsync();

                        await ClassGlobal.Delay("@D01.114", 20);

                        if (this.ShouldTerminate) goto TheExit;


                        if (this.ShouldVerifyReplacedBadTiles)
                        {
                            // Yes keeps verifying each tile. No, once confirmed, sets
                            // ShouldVerifyReplacedBadTiles to false on the window, which also
                            // skips the earlier replace-this-tile prompt for later entries. If
                            // that confirmation is declined, verification stays on; either way
                            // this entry is removed.
                            var result = MB.YesNoCancel(this,
                                $"Verify tile '{z}z {x}x {y}y'\r\n\r\n" +
                                $"Select:\r\n\r\n" +
                                $" - Cancel: Exit the bad tile replacement method.\r\n" +
                                $" - Yes: Replace the tile and verify here.\r\n" +
                                $" - No: Replace all and do not verify.",
                                $"Verify: the newly downloaded tile");

                            if (result == MessageBoxResult.Cancel) goto TheExit;

                            if (result == MessageBoxResult.No)
                            {
                                if (MB.Yes(this,
                                    "Without stopping for verification, the program will replace all recorded bad tiles " +
                                    "with newly download tiles.\r\n\r\nDo you want to replace all without verification?",
                                    "Verify: Replace all non-stop"))
                                {
                                    this.ShouldVerifyReplacedBadTiles = false;
                                }
                            }
                        }
                        else
                        {
                            // Give the user a chance to see the result
                            this.AwaitRenderUpdate();

                            // And slow down the process as the replacement is processed
                            await ClassGlobal.Delay("@D01.115", 1000);
                        }

                        // When verification is off, each replacement is rendered and then held for
                        // about a second before this check, so every replaced tile stays on screen
                        // briefly before the next one.
                        if (this.ShouldTerminate) goto TheExit;

                        // Delete the item from our list -- regardless of whether we succceeded.
                        list.RemoveAt(index);
                        // index is not advanced after the removal, because the next entry now
                        // occupies the same position.
                        goto StampTheItemComplete;

// InvalidLineItem and InvalidZoomLevel both move past the entry and log it without removing it.
// Malformed entries therefore count toward the remaining-tiles prompt and are met again on a
// retry.
InvalidLineItem:
                        index++;
                        System.Diagnostics.Debug.WriteLine($"Bad line = {index}");
                        Log.Write(true, "@E01.116", $"ReplaceBadTiles: Invalid line item (z\\x\\y): '{item}'");
                        continue;

InvalidZoomLevel:
                        index++;
                        Log.Write(true, "@E01.117", $"ReplaceBadTiles: Invalid line item (z\\x\\y): '{item}'");
                        continue;
                    }   // Valid line item format

                    // Entries that do not split into exactly three parts are logged here, kept in
                    // the list, and then fall through to StampTheItemComplete.
                    index++;
                    System.Diagnostics.Debug.WriteLine($"Bad line in not our list line = {index}");
                    Log.Write(true, "@E01.118", $"ReplaceBadTiles: Invalid line item (z\\x\\y): '{item}'");

// Every handled entry ends up here, and the while test then compares index against the list's
// current Count.
StampTheItemComplete:
                    item = null;
                    path = null;
                }   // While there are more items to process
                //--------------------------------------------------------------

                if (this.ShouldTerminate) goto TheExit;

                // Skipped, failed and malformed entries left in the list lead to a retry offer;
                // Yes rescans from index 0 through restart1.
                if (list.Count > 0)
                {
                    if (MB.Yes(this,
                        $"Try again?\r\n\r\n" +
                        $"Do you want to replace the {list.Count} remaining tiles?",
                        "Not all bad tiles have been replaced"))
                    {
                        goto restart1;
                    }
                }
                TileCacheFolder = null;
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are only logged; control then falls through to TheExit,
                // which restores the menu check.
                this.Log.Write(true, "@E01.119", $"ReplaceBadTiles: {ex.Message}");
            }

TheExit:

            menuSelectTileRectangles.IsChecked = FormerValue;
            // Clearing the activity text also removes the last download-progress message set
            // inside the loop.
            this.SetActivityNotification("");
        }   // ReplaceBadTiles()

        //---------------------------------------------------------------------


        // When application terminates by having MainWindow close
        // (this is a client app with no other openable windows),
        // we need to stop the timer threads so we can exit cleanly.
        //-----------------------------------------------------------------------------
        private async Task OnWindowClosing()
        {
            // Stop the timer threads
            timerRedraw.Stop();
            // The timers are stopped first so none of them starts new work while the Internet
            // watcher is awaited and the web view is disposed; the update timer is switched off
            // through EnableUpdateTimer.
            timerLoadData.Stop();
            timerCheckLog.Stop();
            timerFlipFlop.Stop();
            EnableUpdateTimer(false);

            //---------------------------------------------------------------------
            // Now . . . wait to stop the thread watching the Internet connection.
            this.SetStatus("Waiting for the thread to stop watching the Internet connection . . .");
            // Awaiting this means the watcher has finished stopping before the web view is
            // disposed and the settings are saved.
            await ClassInternet.StopWatchingInternetConnection();

            //----------------------------------------------------------------------------------------

            try
            {
                // The null-conditional skips disposal when webView is null, and any exception from
                // Dispose is swallowed, so a failed dispose does not stop the settings from being
                // saved.
                this.WndWebView.webView?.Dispose();
            }
            catch { /* Do nothing */ }

            //-----------------------------------------------------------------------
            await ShouldSaveSettings();

        }
    }
}
