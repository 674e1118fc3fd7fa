using System;
using System.Configuration;
using System.Windows;

namespace Shoreline_Tracer.Windows
{
  /// <summary>
  /// Interaction logic for WndClassifier.xaml
  /// </summary>
  public partial class WndClassifier : Window
  {
    /// <summary>
    /// User-scoped settings persisted per user by ApplicationSettingsBase. Each property reads and
    /// writes the entry whose key equals its own name, so renaming a property without renaming the
    /// key string breaks lookup and loses the stored value.
    /// </summary>
    protected sealed class Settings : ApplicationSettingsBase
    {
      /// <summary>
      /// The default is a string converted to the property type when no stored value exists; it
      /// must parse as that type, so "True" and "false" both work for Boolean.
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("True")]
      public Boolean ShowScanlineProfileEditBox
      {
        // The cast is unboxing, so the stored object must be exactly this type; a mismatched
        // default type would throw on first read.
        get { return ((Boolean)this["ShowScanlineProfileEditBox"]); }
        set { this["ShowScanlineProfileEditBox"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("True")]
      public Boolean AutoOpenProgressTracing
      {
        get { return ((Boolean)this["AutoOpenProgressTracing"]); }
        set { this["AutoOpenProgressTracing"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("True")]
      public Boolean KeepOpenProgressTracing
      {
        get { return ((Boolean)this["KeepOpenProgressTracing"]); }
        set { this["KeepOpenProgressTracing"] = value; }
      }

      /// <summary>
      /// Saving resulting Shorelines if it did not improve after this number of images.
      /// 0: Save Shoreline and continue
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1")]
      public Int32 SaveShorelineInterval
      {
        // Zero means save the shoreline and continue rather than waiting for a number of images
        // without improvement.
        get { return ((Int32)this["SaveShorelineInterval"]); }
        set { this["SaveShorelineInterval"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("50")]
      public Int32 MaximumBackups
      {
        get { return ((Int32)this["MaximumBackups"]); }
        set { this["MaximumBackups"] = value; }
      }
      /// <summary>
      /// Stored as Byte, so values above 255 cannot be saved and a default outside 0 to 255 fails
      /// to convert.
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1")]
      public Byte WaterTiles
      {
        get { return ((Byte)this["WaterTiles"]); }
        set { this["WaterTiles"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("1")]
      public Byte LandTiles
      {
        get { return ((Byte)this["LandTiles"]); }
        set { this["LandTiles"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("false")]
      public bool DrawAllStartPoints
      {
        get { return ((Boolean)this["DrawAllStartPoints"]); }
        set { this["DrawAllStartPoints"] = value; }
      }
      /// <summary>
      /// Save accuracy model image if p greatern than this
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1.0")]
      public Double SaveImageMaxP
      {
        // The summary says an accuracy image is saved when p exceeds this; with the default of 1.0
        // and p at most 1, none is saved unless lowered.
        get { return ((Double)this["SaveImageMaxP"]); }
        set { this["SaveImageMaxP"] = value; }
      }
      /// <summary>
      /// Highlight accuracy model image if p less than this
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("0.5")]
      public Double SaveImageMinP
      {
        // Images with p below this are highlighted; the default of 0.5 sits below SaveImageMaxP,
        // so the two bounds leave a middle band.
        get { return ((Double)this["SaveImageMinP"]); }
        set { this["SaveImageMinP"] = value; }
      }
      /// <summary>
      /// Scanline step size in radius
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("4")]
      public Byte RadiusStepSize
      {
        get { return ((Byte)this["RadiusStepSize"]); }
        set { this["RadiusStepSize"] = value; }
      }
      /// <summary>
      /// Number of scanline semi-circles or -squares
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("3")]
      public Byte Circles
      {
        // Byte limits the count of semi-circles or squares to 255.
        get { return ((Byte)this["Circles"]); }
        set { this["Circles"] = value; }
      }
      /// <summary>
      /// If true use predicted WSL as WL
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean ScanWSLasWL
      {
        get { return ((Boolean)this["ScanWSLasWL"]); }
        set { this["ScanWSLasWL"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean AutoOpenProgressLog
      {
        get { return ((Boolean)this["AutoOpenProgressLog"]); }
        set { this["AutoOpenProgressLog"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean KeepOpenProgressLog
      {
        get { return ((Boolean)this["KeepOpenProgressLog"]); }
        set { this["KeepOpenProgressLog"] = value; }
      }
      /// <summary>
      /// Only classify tiles at interface WL-WSL
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean UseWaterToLandOnly
      {
        get { return ((Boolean)this["UseWaterToLandOnly"]); }
        set { this["UseWaterToLandOnly"] = value; }
      }
      /// <summary>
      /// Use tiles as classified and ignore all criteria
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean ImmediatelyClassifyWSL
      {
        get { return ((Boolean)this["ImmediatelyClassifyWSL"]); }
        set { this["ImmediatelyClassifyWSL"] = value; }
      }
      /// <summary>
      /// Preview scanned images: Negative X-offset
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("-64")]
      public Int32 MinX
      {
        // MinX and MaxX bound the preview horizontally; the defaults give a symmetric 128-pixel
        // span from -64 to 64.
        get { return ((Int32)this["MinX"]); }
        set { this["MinX"] = value; }
      }
      /// <summary>
      /// Preview scanned images: Positive X-offset
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("64")]
      public Int32 MaxX
      {
        get { return ((Int32)this["MaxX"]); }
        set { this["MaxX"] = value; }
      }
      /// <summary>
      /// Number of pixels to increment next scanline search location
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("16")]
      public Int32 ScanSteps
      {
        get { return ((Int32)this["ScanSteps"]); }
        set { this["ScanSteps"] = value; }
      }
      /// <summary>
      /// Make a scanline if none exists
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean AutoCreateScanline
      {
        get { return ((Boolean)this["AutoCreateScanline"]); }
        set { this["AutoCreateScanline"] = value; }
      }
      /// <summary>
      /// If the average |tile color|<NumberOfScanlines then standard deviation must be <mean.
      /// Otherwise: |tile color| + N*scanline.length= |tile color| + N*2*Radius
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("5")]
      public Byte NumberOfScanlines
      {
        // Per its summary, with the default of 5 and radius 4 the length term is 5 * 2 * 4 = 40
        // added to the tile colour.
        get { return ((Byte)this["NumberOfScanlines"]); }
        set { this["NumberOfScanlines"] = value; }
      }
      /// <summary>
      /// Protocol scan step size
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1")]
      public Int32 MinScanSteps
      {
        get { return ((Int32)this["MinScanSteps"]); }
        set { this["MinScanSteps"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("16")]
      public Int32 MaxScanSteps
      {
        get { return ((Int32)this["MaxScanSteps"]); }
        set { this["MaxScanSteps"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("16")]
      public Int32 ScanStepSize
      {
        get { return ((Int32)this["ScanStepSize"]); }
        set { this["ScanStepSize"] = value; }
      }
      /// <summary>
      /// Set of possible radii for current layer iteration
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1 2 4")]
      public String RadiusList
      {
        // Space-separated list kept as one string; whoever parses it must split on spaces, so "1 2
        // 4" yields radii 1, 2 and 4.
        get { return ((String)this["RadiusList"]); }
        set { this["RadiusList"] = value; }
      }
      /// <summary>
      /// Set of possible center offsets for current layer iteration
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1 3")]
      public String OffsetList
      {
        get { return ((String)this["OffsetList"]); }
        set { this["OffsetList"] = value; }
      }
      /// <summary>
      /// Set of all possible center offsets
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1 2 3")]
      public String MultiScanlineOffsets
      {
        get { return ((String)this["MultiScanlineOffsets"]); }
        set { this["MultiScanlineOffsets"] = value; }
      }
      /// <summary>
      /// Shows scanlines in zoomed view
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("True")]
      public Boolean DrawScanline
      {
        get { return ((Boolean)this["DrawScanline"]); }
        set { this["DrawScanline"] = value; }
      }
      /// <summary>
      /// Shows area rectangle in zoomed view
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("True")]
      public Boolean DrawScanRectangle
      {
        get { return ((Boolean)this["DrawScanRectangle"]); }
        set { this["DrawScanRectangle"] = value; }
      }
      /// <summary>
      /// shows targets of searchline rays
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("False")]
      public Boolean DrawScanMagnifier
      {
        get { return ((Boolean)this["DrawScanMagnifier"]); }
        set { this["DrawScanMagnifier"] = value; }
      }
      /// <summary>
      /// Scanline refresh delay in ms
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("20")]
      public UInt16 DrawScanlineDelay
      {
        // UInt16 caps the delay at 65535 ms and rules out negative values.
        get { return ((UInt16)this["DrawScanlineDelay"]); }
        set { this["DrawScanlineDelay"] = value; }
      }
      /// <summary>
      /// Area refresh delay in ms
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("20")]
      public UInt16 DrawScanRectangleDelay
      {
        get { return ((UInt16)this["DrawScanRectangleDelay"]); }
        set { this["DrawScanRectangleDelay"] = value; }
      }
      /// <summary>
      /// Refresh searchline ray targets in ms
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("20")]
      public UInt16 DrawScanMagnifierDelay
      {
        get { return ((UInt16)this["DrawScanMagnifierDelay"]); }
        set { this["DrawScanMagnifierDelay"] = value; }
      }
      /// <summary>
      /// Last window state
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("Normal")]
      public WindowState WindowState
      {
        // Enum defaults such as "Normal" and "CenterScreen" are converted from their member names,
        // so renaming an enum member invalidates stored values.
        get { return ((WindowState)this["WindowState"]); }
        set { this["WindowState"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("CenterScreen")]
      public WindowStartupLocation StartupLocation
      {
        get { return ((WindowStartupLocation)this["StartupLocation"]); }
        set { this["StartupLocation"] = value; }
      }
      /// <summary>
      /// Top and Left default to 4 so a first start sits just inside the screen corner.
      /// </summary>
      [UserScopedSetting(), DefaultSettingValue("4")]
      public Double Top
      {
        get { return ((Double)this["Top"]); }
        set { this["Top"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("4")]
      public Double Left
      {
        get { return ((Double)this["Left"]); }
        set { this["Left"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("640")]
      public Double Width
      {
        get { return ((Double)this["Width"]); }
        set { this["Width"] = value; }
      }
      [UserScopedSetting, DefaultSettingValue("692")]
      public Double Height
      {
        get { return ((Double)this["Height"]); }
        set { this["Height"] = value; }
      }
    }

    /// <summary>
    /// Phases a classifier run can be in; None is last, so it is not the default value of a
    /// zero-initialised field.
    /// </summary>
    enum STATE
    {
      Validation,
      Classify,
      None,
    }
  }
}
