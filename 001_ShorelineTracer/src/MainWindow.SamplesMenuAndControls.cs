/*
 * Event handlers on the main window for the Samples menu (custom traced shapes), for several
 * settings text boxes, for tile downloading, log and model windows, and for window resizing. Most
 * handlers read or write shared static state in the Shoreline_Tracer_Library classes and in
 * DefaultSettings, then call RedrawAllAsync or RedrawAsync so the plot shows the change. The
 * Samples menu recomputes every item's enabled state from the current sample state each time it
 * opens. The tracing and download buttons use their Tag as an on/off flag, where null means off,
 * and other code sets it back to null to stop them. The settings text boxes parse and range-check
 * their text, colour bad input pink, and store only values that pass.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace Shoreline_Tracer;

public partial class MainWindow : Window
{
  private  void Samples_MenuOpened(object c, RoutedEventArgs _)
  {  
    sampleSave.IsEnabled = Shoreline_Tracer_Library.ClassSamples.IsModified;

    bool isOpen = Shoreline_Tracer_Library.ClassSamples.IsOpen;
    bool isClosed = Shoreline_Tracer_Library.ClassSamples.IsClosedPath();
    int points = Shoreline_Tracer_Library.ClassSamples.Coordinates.Count;
    byte step = Shoreline_Tracer_Library.ClassSamples.StepSize;

    tbSampleTracingStepSize.Text = $"{step}";
    // Step sizes from 2 to 32 are valid, the same range that Samples_TracingStepSizeChanged
    // accepts when the user types one.
    bool validStep = (2 <= step) && (step <= 32);

    // The status box and the tracing button are usable only while the sample outline is still
    // open.
    tbSampleStatus.IsEnabled = !isClosed;
    bnSampleTracingEnable.IsEnabled = validStep && !isClosed;
    // Example: a step of 8 on an open outline with 2 points enables the button, and the status
    // asks for three or more points. A step of 1 disables it, and the Tag is reset so the next
    // click starts tracing from the off state.
    if (!bnSampleTracingEnable.IsEnabled)
    {
      tbSampleStatus.Text = "To create a custom shape, enter a valid step-size.";
      bnSampleTracingEnable.Tag = null;
    }
    else
      if (points < 3) tbSampleStatus.Text = "To close, add three of more non-line crossing vertex points.";
      else 
      if (isClosed) tbSampleStatus.Text = "The custom shape outline is closed.";
      else tbSampleStatus.Text = "You can close the sample shape.";

    bool isShoreline = null != Shoreline_Tracer_Library.ClassSamples.SampleGeoReferencedImage;

    sampleClose.IsEnabled = isOpen || (null != Shoreline_Tracer_Library.ClassSamples.SampleGeoReferencedImage);
    sampleSave.IsEnabled = isOpen && Shoreline_Tracer_Library.ClassSamples.IsModified;

    // Undo needs an open sample, at least one point, and an outline that is not yet closed.
    shapeUndoLast.IsEnabled = isOpen && (points > 0) && !isClosed;
    // Fit-to-view works on traced points or on a loaded geo-referenced sample image, so either one
    // is enough.
    sampleFitToView.IsEnabled = (points > 0) | isShoreline;
    // More than three points are needed, so the outline can first be closed at four points.
    shapeClose.IsEnabled = !isClosed && (points > 3);
    sampleSaveAs.IsEnabled = points > 0;
    shapeClear.IsEnabled = points > 0;
  }

  /// <summary>
  /// Shows the colour dialog seeded with the current point colour, stores the choice in
  /// DefaultSettings and redraws everything. Failures are logged with their code and do not reach
  /// the UI. Nothing happens until IsReady is true.
  /// </summary>
  private async void Samples_SetPointColor(object c, RoutedEventArgs _)
  {
    if (IsReady)
    {
      try
      {
        Color was = DefaultSettings.SamplePointColor;
        DefaultSettings.SamplePointColor = Shoreline_Tracer.Classes.ClassChooseColorDialog.Show(was);
        await RedrawAllAsync();
      }
      catch (Exception ex) { Log.Write(true, "@E01.318", "Samples_SetPointColor: " + ex.Message); }
    }
  }

  private async void Samples_SetLandColor(object c, RoutedEventArgs _)
  {
    if (IsReady)
    {
      try
      {
        Color was = DefaultSettings.SampleLandColor;
        // The chained assignment stores the chosen colour both in the library's sample state,
        // which uses it for drawing, and in DefaultSettings, which keeps it.
        Shoreline_Tracer_Library.ClassSamples.LandColor = DefaultSettings.SampleLandColor = Shoreline_Tracer.Classes.ClassChooseColorDialog.Show(was);
        await RedrawAllAsync();
      }
      catch (Exception ex) { Log.Write(true, "@E01.319", "Samples_SetLandColor: " + ex.Message); }
    }
  }
  private async void Samples_SetWaterColor(object c, RoutedEventArgs _)
  {
    if (IsReady)
    {
      try
      {
        Color was = DefaultSettings.SampleWaterColor;
        // Same pattern as the land colour: library state and saved setting get the same value
        // before the redraw.
        Shoreline_Tracer_Library.ClassSamples.WaterColor = DefaultSettings.SampleWaterColor = Shoreline_Tracer.Classes.ClassChooseColorDialog.Show(was);
         await RedrawAllAsync();
      }
      catch (Exception ex) { Log.Write(true, "@E01.320", "Samples_SampleWaterColor: " + ex.Message); }
    }
  }

  private async void Samples_PointSizeChanged(object c, System.Windows.Controls.SelectionChangedEventArgs _)
  {
    if (IsReady)
    {
      if (cbSamplePointSize.SelectedIndex > -1)
      {
        // The cast needs the combo box items to be boxed byte values. Only sizes 1 to 9 are
        // applied, and they trigger the lighter RedrawAsync rather than a full redraw.
        byte p = (byte)cbSamplePointSize.SelectedItem;
        if ((0 < p) && (p < 10))
        {
          DefaultSettings.SamplePointSize = p;
          await RedrawAsync();
        }
      }
    }
  }

  private async void Samples_LineWidthChanged(object c, System.Windows.Controls.SelectionChangedEventArgs _)
  {
    if (IsReady)
    {
      if (cbSampleLineWidth.SelectedIndex > -1)
      {
        // Same rule as the point size: byte items, widths 1 to 9, then RedrawAsync.
        byte l = (byte)cbSampleLineWidth.SelectedItem;
        if ((0 < l) && (l < 10))
        {
          DefaultSettings.SampleLineWidth = l;
          await RedrawAsync();
        }
      }
    }
  }

  private async void Samples_DrawPoints(object c, RoutedEventArgs _)
  {
    // The checked state is flipped in code, then saved to DefaultSettings, so the setting always
    // matches the menu check mark.
    menuSamplesDrawPoints.IsChecked = !menuSamplesDrawPoints.IsChecked;
    DefaultSettings.SamplesDrawPoints = menuSamplesDrawPoints.IsChecked;
    await RedrawAllAsync();
  }

  private async void Samples_DrawLines(object c, RoutedEventArgs _)
  {
    // Same toggle-then-save pattern as drawing points.
    menuSamplesDrawLines.IsChecked = !menuSamplesDrawLines.IsChecked;
    DefaultSettings.SamplesDrawLines = menuSamplesDrawLines.IsChecked;
    await RedrawAllAsync();
  }
  
  private async void Samples_FileOpen(object c, RoutedEventArgs _)
  {
    // A failure while offering to save the current test sample is only logged, so opening a new
    // file still goes ahead.
    try { ShouldSaveTestSampleImage(); } 
    catch (Exception ex) { Log.Write(true, "@E01.321", ex.Message); }
    try 
    {
      string folder = Shoreline_Tracer_Library.ClassSamples.GetShapesFolder();
      // Starts the dialog in the shapes folder when it exists, otherwise on the common desktop. If
      // looking up the folder throws, the initial directory is cleared instead.
      if (Directory.Exists(folder)) OpenSampleImageFileDialog.InitialDirectory = folder;
      else OpenSampleImageFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
    }
    catch (Exception ex)
    {
      Log.Write("Samples_FileOpen: " + ex.Message);
      OpenSampleImageFileDialog.InitialDirectory = "";
    }
    // Any loaded geo-referenced sample image is closed before the dialog appears, so it stays
    // closed even if the user cancels.
    Shoreline_Tracer_Library.ClassSamples.SampleGeoReferencedImageClose();
    if (OpenSampleImageFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
    {
      try
      {
        Shoreline_Tracer_Library.ClassShorelineTracerData.RemoveStartPoint(true);
        string file = OpenSampleImageFileDialog.FileName;
        // Short-circuit order matters here: the land area loads only for an existing file, and the
        // shoreline file is checked only after a successful load. The trace, its length and the
        // redraw follow only when all three tests pass.
        if (File.Exists(file) && await LoadSampleLandArea(file) && File.Exists(Shoreline_Tracer_Library.ClassData.ShorelineFile))
        {
          try
          {
            Shoreline_Tracer_Library.ClassShorelineTrace.Load(this, Shoreline_Tracer_Library.ClassData.ShorelineFile);
            GetShorelineLength();
            await RedrawAllAsync();
          }
          catch (Exception ex) { Log.Write(true, "@E01.322", ex.Message + " '" + Shoreline_Tracer_Library.ClassShorelineTrace.ShorelineFile + "'"); }
        }
      }
      catch (Exception ex)
      {
        // Any failure in the outer block marks the file box as undefined and reports the error in
        // a message box. Failures inside the shoreline load are only logged.
        tbTestSampleImageFile.Text = "The file is undefined.";
        Shoreline_Tracer_Library.MB.OK((Window)this, ex.Message, "Could not create the shoreline tracer shoreline");
      }
    }
  }

  private void Samples_CreateRectangle(object c,  RoutedEventArgs _) 
  { 
    // Each of these four handlers only records which shape to create. None of them redraws or
    // builds the shape here.
    ImageShape = IMAGESHAPE.Rectangle;
  }
  private void Samples_CreateTriangle(object c,  RoutedEventArgs _) 
  { 
    ImageShape = IMAGESHAPE.Triangle;
  }
  private void Samples_CreateDiamond(object c,  RoutedEventArgs _) 
  { 
    ImageShape = IMAGESHAPE.Diamond;
  }
  private void Samples_CreateEllipse(object c,  RoutedEventArgs _) 
  { 
    ImageShape = IMAGESHAPE.Ellipse;
  }

  private void Samples_TracingEnable(object c, RoutedEventArgs _)
  {
    // The Samples submenu is closed first, so the button's new colour and label are visible
    // straight away.
    menuSamples.IsSubmenuOpen = false;
    // A null Tag means tracing is off. This click then switches the trace mode to Samples, turns
    // the button yellow, and sets Tag to true as the on flag.
    if (bnSampleTracingEnable.Tag == null)
    {
      Shoreline_Tracer_Library.ClassShorelineTrace.Mode = Shoreline_Tracer_Library.ClassShorelineTrace.MODE.Samples;
      bnSampleTracingEnable.Background = Brushes.Yellow;
      bnSampleTracingEnable.Content = "Disable tracing";
      bnSampleTracingEnable.Tag = true;
    }
    else
    {
      Shoreline_Tracer_Library.ClassShorelineTrace.Mode = Shoreline_Tracer_Library.ClassShorelineTrace.MODE.Disabled;
      bnSampleTracingEnable.Background = Brushes.LightGreen;
      bnSampleTracingEnable.Content = "Enable tracing";
      bnSampleTracingEnable.Tag = null;
      // When tracing is turned off, the mouse cursor text is hidden too, because no trace point is
      // being placed.
      ShowMouseCursorText(null, null, false);
    }
   }  

  private void Samples_TracingClear(object c, RoutedEventArgs _)
  {
    // The traced shoreline points are cleared only after the user confirms. This handler does not
    // redraw.
    if (Shoreline_Tracer_Library.MB.Yes((Window)this, "Do you want to clear the traced points now?", "Verify: Remove the current traced sample shoreline points"))
    {
      Shoreline_Tracer_Library.ClassShorelineTrace.ShorelinesClear();
    }
  }

  private void Samples_TracingStepSizeChanged(object c, TextChangedEventArgs _)
  {
    // The handler fires while the window is still loading, before the tracing button exists.
    if (bnSampleTracingEnable == null) return;
    // Every edit first disables the tracing button and resets its on flag. Only a valid step size
    // re-enables it, and tracing then restarts from the off state.
    bnSampleTracingEnable.IsEnabled = false;
    bnSampleTracingEnable.Tag = null;
    string text = tbSampleTracingStepSize.Text.Trim();
    // Blank text leaves the button disabled without marking the box as an error.
    if (string.IsNullOrWhiteSpace(text)) return;
    tbSampleTracingStepSize.Background = null;
    // The switch on a bool works as an if. Example: "1", "40", "300" or "abc" turn the box pink
    // and stop here. "16" is saved as CustomSampleStepSize, enables the button and becomes the
    // library step size.
    switch (byte.TryParse(text, out byte step) && (2 <= step) && (step <= 32))
    {
      case false: tbSampleTracingStepSize.Background = Brushes.Pink; return;
    }
    settings.SetByte("CustomSampleStepSize", step);
    bnSampleTracingEnable.IsEnabled = true;
    Shoreline_Tracer_Library.ClassSamples.StepSize = step;
  }

  private async void Samples_FileClose(object c, RoutedEventArgs _)
  {
    // SamplesClose runs first, then the full redraw clears the closed sample from the plot.
    SamplesClose();
    await RedrawAllAsync();
  }  
  
  private async void Samples_FitToView(object c, RoutedEventArgs _)
  {
    await FitSampleToView();
  }

  private async void Samples_ShapeClear(object c, RoutedEventArgs _)
  {
    // Removes all custom sample points only after the user confirms, then redraws.
    if (Shoreline_Tracer_Library.MB.Yes((Window)this, "Do you really want to remove the custom points?", "Verify: Remove all custom sample points"))
    {
      Shoreline_Tracer_Library.ClassSamples.Clear();
      await RedrawAllAsync();
    }
  }

  private async void Samples_ShapeClose(object c, RoutedEventArgs _)
  {
    // The tracing button is disabled before the path is closed, so no more points can be added to
    // the outline while it is being closed.
    bnSampleTracingEnable.IsEnabled = false;
    Shoreline_Tracer_Library.ClassSamples.ClosePath();
    await RedrawAllAsync();
  }

  private void Samples_SaveAs(object c, RoutedEventArgs _)
  {
    try
    {
      string folder = Shoreline_Tracer_Library.ClassSamples.GetShapesFolder();
      // If looking up the shapes folder throws, the error is logged and the dialog starts with no
      // initial directory.
      SaveSampleImageFileDialog.InitialDirectory = folder;
    }
    catch (Exception ex)
    {
      Log.Write("Samples_SaveAs: " + ex.Message);
      SaveSampleImageFileDialog.InitialDirectory = "";
    }
    if (SaveSampleImageFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
    {
      try
      {
        string file = SaveSampleImageFileDialog.FileName;
        // The chosen path is stored and shown before saving, so Samples_Save later writes to it
        // directly. It is stored even if Save then throws.
        DefaultSettings.SampleShapeFile = file;
        tbTestSampleImageFile.Text = file;
        Shoreline_Tracer_Library.ClassSamples.Save(file);
      }
      catch (Exception ex) { Shoreline_Tracer_Library.MB.OK(this, ex.Message, "Could not save the 'Samples\\Shapes'"); }
    }
  }

  private async void Samples_UndoLast(object c, RoutedEventArgs _)
  {
    // Removes the most recent sample point, then redraws so the outline reflects the removal.
    Shoreline_Tracer_Library.ClassSamples.Undo();
    await RedrawAllAsync();
  }

  private void Samples_Save(object c, RoutedEventArgs _)
  {
    string file = DefaultSettings.SampleShapeFile;
    tbTestSampleImageFile.Text = file;
    // An existing remembered file is overwritten in place. Otherwise the handler falls back to
    // Save As, which ignores its sender and event arguments.
    if (File.Exists(file))
    {
      try { Shoreline_Tracer_Library.ClassSamples.Save(file); }
      catch (Exception ex) { Shoreline_Tracer_Library.MB.OK(this, ex.Message + " '" + file + "'", "Could not save the 'Samples\\Shapes' changes"); }
    }
    else Samples_SaveAs(null, null);
  }

  private void TextBox_IgnoreChanged(object c, TextChangedEventArgs _)
  {
    // The add button stays disabled unless the text is non-blank and not already ignored. Yellow
    // marks text that is already ignored, and pink marks a failed check.
    bnAddIgnore.IsEnabled = false;   
    tbIgnore.Background = Brushes.White; 
    if (string.IsNullOrWhiteSpace(tbIgnore.Text)) return;
    try 
    { 
      if (Shoreline_Tracer_Library.ClassLog.IsIgnored(tbIgnore.Text) == true) { tbIgnore.Background = Brushes.Yellow; return; } 
    }
    catch (Exception ex) 
    { 
      tbIgnore.Background = Brushes.Pink;
      Shoreline_Tracer_Library.MB.OK((Window)this, ex.Message, "Could not add the message");
      return;  
    }
    bnAddIgnore.IsEnabled = true; 
  }

  private void TextBox_TopLeftOffsets(object c, TextChangedEventArgs _)
  {
    if (IsReady)
    {
      tbTopLeftOffsets.Background = null; 
      string text = tbTopLeftOffsets.Text.Trim();
      // Input must be "left,top". Text with no comma, with more or fewer than two parts, or with a
      // blank part turns pink.
      if (!text.Contains(',')) { tbTopLeftOffsets.Background = Brushes.Pink; return; }
      string[] parts = text.Split(',');
      if (parts.Length == 2)
      {
        if (string.IsNullOrWhiteSpace(parts[0]) || string.IsNullOrWhiteSpace(parts[1])) { tbTopLeftOffsets.Background = Brushes.Pink; return; }
        // Both values must parse and lie within -10 to 10. A part that fails to parse or falls
        // outside that range changes nothing.
        if (int.TryParse(parts[0].Trim(), out int left) && (-10 <= left) && (left <= 10) &&
            int.TryParse(parts[1].Trim(), out int top) && (-10 <= top) && (top <= 10))
        {
          // Example: "3,-2" moves the window at once to Left=3, Top=-2. The user is asked whether
          // to save only when this pair differs from the stored offsets.
          Top = top;
          Left = left;
          if ((DefaultSettings.TopOffset != top) || (DefaultSettings.LeftOffset != left))
          {
            if (Shoreline_Tracer_Library.MB.Yes((Window)this, $"The program has moved the window to the upper-left corner at ({left},{top}) Left='{left}' and Top='{top}'. " +
                                                             "The window's top-left corner should appear at the top-left (0,0) corner of the screen. If necessary, adjust the offsets so the window appears correctly at the top-left.\r\n\r\n"
                                                             + "Once the window corner calibration is correct, you can move the window to any desired location.\r\n\r\nDo you want to save this Top,Left offset pair?", "Verify: Top Left Offsets"))
            { 
              // A confirmed pair goes both to the library globals and to DefaultSettings, and the
              // settings are saved straight away.
              Shoreline_Tracer_Library.ClassGlobal.TopOffset = top;
              Shoreline_Tracer_Library.ClassGlobal.LeftOffset = left;
              DefaultSettings.TopOffset = top;
              DefaultSettings.LeftOffset = left;
              DefaultSettings.Save();
            }
          }
        }
      }
      else tbTopLeftOffsets.Background = Brushes.Pink;
    }
  }

  private void TextBox_MinMaxZChanged(object c, TextChangedEventArgs _)
  {

    // Either box can still be null while the window loads, so nothing is checked until both exist.
    if ((tbMinZ != null) && (tbMaxZ != null))
    {
      tbMinZ.Background = null; 
      tbMaxZ.Background = null; 
      string minText = tbMinZ.Text.Trim();
      string maxText = tbMaxZ.Text.Trim();
      if (string.IsNullOrWhiteSpace(minText)) return;
      // The minimum must be a byte no larger than the projection's MaxScale. A blank maximum then
      // returns without storing anything.
      if (!byte.TryParse(minText, out byte minz) || minz > Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale) { tbMinZ.Background = Brushes.Pink; return; }
      if (string.IsNullOrWhiteSpace(maxText)) return;
      // Example: min 10 with max 8 turns the max box pink and keeps the previous values. Min 10
      // with max 14 updates both the shoreline cache and the saved settings.
      if (!byte.TryParse(maxText, out byte maxz) || maxz < minz) { tbMaxZ.Background = Brushes.Pink; return; }
      Classes.ClassShorelineCache.MinZ = minz;
      Classes.ClassShorelineCache.MaxZ = maxz;
      DefaultSettings.MinZ = minz;
      DefaultSettings.MaxZ = maxz;
    }
  }
  
  private void TextBox_DownloadArraySizeXChanged(object c, TextChangedEventArgs _)
  {
    tbDownloadArraySizeX.Background = Brushes.White; 
    string text = tbDownloadArraySizeX.Text.Trim();
    if (string.IsNullOrWhiteSpace(text)) return;
    // Only array sizes 1 to 5 are stored. Blank text clears the error colour without storing a
    // value.
    if (byte.TryParse(text, out byte uploadSize) && (1 <= uploadSize) && (uploadSize <= 5)) DefaultSettings.DownloadArraySizeX = uploadSize;
    else tbDownloadArraySizeX.Background = Brushes.Pink;
  }

  private void TextBox_DownloadArraySizeYChanged(object c, TextChangedEventArgs _)
  {
    tbDownloadArraySizeY.Background = Brushes.White; 
    string text = tbDownloadArraySizeY.Text.Trim();
    if (string.IsNullOrWhiteSpace(text)) return;
    // Same 1 to 5 rule as the X size, applied to the Y array size.
    if (byte.TryParse(text, out byte uploadSize) && (1 <= uploadSize) && (uploadSize <= 5)) DefaultSettings.DownloadArraySizeY = uploadSize;
    else tbDownloadArraySizeY.Background = Brushes.Pink;
  }

  private void TextBox_MaxDownloadErrorsChanged(object c, RoutedEventArgs _)
  {
    // The box starts pink and turns white only after a value of at least 5 is stored. Blank text
    // therefore stays pink, and byte parsing caps the value at 255.
    tbMaxDownloadErrors.Background = Brushes.Pink;
    if (string.IsNullOrWhiteSpace(tbMaxDownloadErrors.Text)) return;
    if (byte.TryParse(tbMaxDownloadErrors.Text.Trim(), out byte mde) && (5 <= mde))
    {
      // The value goes both to the window's field and to the saved settings.
      maxDownloadErrors = DefaultSettings.MaxDownloadErrors = mde;
      tbMaxDownloadErrors.Background = Brushes.White;
    }
  }

    private void TextBox_MaxDownloadsNotFoundChanged(object c, RoutedEventArgs _)
  {
    tbMaxDownloadsNotFound.Background = Brushes.Pink;
    if (string.IsNullOrWhiteSpace(tbMaxDownloadsNotFound.Text)) return;
    // Same rule as the download error limit, but parsed as ushort so that values up to 65535 are
    // accepted.
    if (ushort.TryParse(tbMaxDownloadsNotFound.Text.Trim(), out ushort mdnf) && (5 <= mdnf))
    {
      // The not-found limit goes both to the library data class and to the saved settings.
      Shoreline_Tracer_Library.ClassData.MaxDownloadsNotFound = DefaultSettings.MaxDownloadsNotFound = mdnf;
      tbMaxDownloadsNotFound.Background = Brushes.White;
    }
  }

  private void Trainer_Open(object c, RoutedEventArgs _)
  {
    try
    {
      if (WndTrainer.IsVisible) { WndTrainer.Close(); WndTrainer.Hide(); return; }
      // The classifier window is hidden before the trainer is shown, so only one of the two
      // windows is open at a time.
      WndClassifier.Hide();
      WndTrainer.Show();
    }
    catch (Exception ex) { Log.Write(true, "@E01.323", "Trainer_Open: " +  ex.Message); }   
  }

  private async void Tiles_DownloadMissingTracedTiles(object c, RoutedEventArgs _)
  {
    // A null Tag means no download is running. A click during a download skips this block and
    // reaches the reset at the end, which clears the Tag. The loops below then stop at their next
    // check.
    if (bnDownloadTracedTiles.Tag == null)
    {
      int tilesTotal = Shoreline_Tracer_Library.ClassTiles.DownloadTileList.Count;
      if (tilesTotal > 0)
      {
        byte zMin = DefaultSettings.DownloadMinZ;
        byte zMax = DefaultSettings.DownloadMaxZ;
        byte xSteps = DefaultSettings.DownloadArraySizeX;
        byte ySteps = DefaultSettings.DownloadArraySizeY;
        // Example: z 12 to 14, a 3x2 array and 5 listed locations call DownloadTiles 15 times,
        // each covering a 3 by 2 block of tiles.
        if (Shoreline_Tracer_Library.MB.Yes(this, $"From min-Z {zMin} to max-Z {zMax}, " + "\r\n" +
                                                  $"for tile array size {xSteps}x by {ySteps}y, and" + "\r\n" +
                                                  $"for each of the {tilesTotal} traced shoreline locations," + "\r\n" +
                                                   "the program will download the missing tiles." + "\r\n" +
                                                   "\r\n" + "Use this option to pre-download shoreline tiles needed to trace a shoreline. To download while tracing the shoreline, start in a separate process." + "\r\n" +
                                                   "\r\n" + "Do you want to download the tile now?", "Verify: Download traced shoreline tiles"))
        {
          bnDownloadTracedTiles.Tag = true;
          WndWebView.ShouldTerminate = false;
          bnDownloadListClear.IsEnabled = false;
          bnDownloadTracedTiles.Background = Brushes.Pink;
          bnDownloadTracedTiles.Content = "Stop downloading tiles";
          SetActivityNotification("Downloading missing tiles . . . please wait.", ActivityType.ShortDuration);
          // The current scale and centre are saved so the view can be restored after the loops
          // have moved it.
          byte plotScale = MP.Scale;
          GetPlotCenter(out double clat, out double clon);         
          // The increment is checked, so stepping past 255 throws instead of wrapping to 0, which
          // would keep z <= zMax true forever.
          for (byte z = zMin; z <= zMax; z = checked((byte)(z + 1)))
          {
            if (bnDownloadTracedTiles.Tag == null) break;
            foreach (string path in Shoreline_Tracer_Library.ClassTiles.DownloadTileList)
            {
              if (bnDownloadTracedTiles.Tag == null) break;
              // Each list entry is a "lat,lon" string. Entries that do not split into two parsable
              // coordinates are skipped.
              string[] latlon = path.Split(',', StringSplitOptions.TrimEntries);
              if ((latlon.Length == 2) && Shoreline_Tracer_Library.ClassGlobal.GetLatLon(latlon[0], latlon[1], out double lat, out double lon))
              {
                SetPlotCenter(lat, lon);
                // The plot is centred and scaled to each location and zoom level before
                // DownloadTiles fetches the tile array around it.
                await SetPlotScale(z, true); 
                SetActivityNotification($"Downloading z='{z}' at: '({lat:F6},{lon:F6})'.", ActivityType.ShortDuration);
                await DownloadTiles(lat, lon, xSteps, ySteps);
              }
            }
          }
          SetPlotCenter(clat, clon);
          SetActivityNotification("", ActivityType.ShortDuration);
          await SetPlotScale(plotScale, true);

          // The Tag is still set only if no second click cleared it, which tells a completed run
          // from a cancelled one.
          if (bnDownloadTracedTiles.Tag == null) Shoreline_Tracer_Library.MB.OK(this, "The download was cancelled.", "Download traced tiles");
          else Shoreline_Tracer_Library.MB.OK(this, "The download was completed.", "Download traced tiles");
          gridDownloadCounts.Visibility = Visibility.Collapsed;
        }
      }
    }
    // This reset runs on every click, including a declined prompt and the click that cancels a
    // run, so the button always returns to its idle state. Clearing the list is offered only while
    // it still holds entries.
    bnDownloadTracedTiles.Tag = null;
    bnDownloadTracedTiles.Background = Brushes.LightGreen;
    bnDownloadTracedTiles.Content = "Download traced tiles";
    bnDownloadListClear.IsEnabled = Shoreline_Tracer_Library.ClassTiles.DownloadTileList.Count > 0;
  }
  
  private void Button_StopScanningTheTileCache(object c, RoutedEventArgs _)
  {
    bnStop.Visibility = Visibility.Collapsed;
    // Sets the shared ShouldTerminate flag, which loops such as the log-file poll in
    // Button_ShowLogs check.
    ShouldTerminate = true;
  }

  private  async void Tiles_DownloadListClear(object c, RoutedEventArgs _)
  {
    // Emptying the download list also disables both download buttons and unchecks tracing at
    // min-Z, since there is nothing left to download.
    Shoreline_Tracer_Library.ClassTiles.DownloadTileList.Clear();
    bnDownloadListClear.IsEnabled = false;
    bnDownloadTracedTiles.IsEnabled = false;
    xbTraceShorelineAtMinZ.IsChecked = false;
    await RedrawAllAsync();
  }

  private void Button_InternetToolTip(object c, MouseEventArgs _)
  {
    // The tooltip text is chosen in priority order: model evaluation first, then Samples mode,
    // then Calibration, and otherwise the general status colours.
    if (Shoreline_Tracer_Library.ClassData.EvaluateModels) bnI.ToolTip = "Internet status. When evaluating models, the program will not use the Internet. Pink=Not available.";
    else
      if (Shoreline_Tracer_Library.ClassMode.Current == Shoreline_Tracer_Library.MODE.Samples) bnI.ToolTip = "Internet status. When using 'Samples', the program will not use the Internet. Pink=Not available.";
      else 
      if (Shoreline_Tracer_Library.ClassMode.Current == Shoreline_Tracer_Library.MODE.Calibration) bnI.ToolTip = "Internet status. During 'Calibration', the program will not use the Internet. Pink=Not available.";
      else bnI.ToolTip = "Internet status. Green=Okay, Pink=Not available. Downloads: Orange=DoNotWait, Yellow=Waiting.";
   }

  private void Button_IgnoreMessage(object c, RoutedEventArgs _)
  {
    if (!string.IsNullOrWhiteSpace(tbIgnore.Text))
    {
      try
      {
        // The box is cleared on success and on failure alike, which also fires
        // TextBox_IgnoreChanged and keeps the add button disabled.
        Shoreline_Tracer_Library.ClassLog.Ignore(tbIgnore.Text.Trim());
        bnAddIgnore.IsEnabled = false; 
        tbIgnore.Text = "";
      }
      catch (Exception ex) 
      { 
        Shoreline_Tracer_Library.MB.OK((Window)this, ex.Message, "Could not ignore the message"); 
        bnAddIgnore.IsEnabled = false; 
        tbIgnore.Text = "";
     }
    }
  }
  
  private void Button_Terminate(object c, RoutedEventArgs _)
  {
    ShouldTerminate = false;
    bnT.IsEnabled = false;
  }

  private void Button_Internet(object c, RoutedEventArgs _)
  {
    // The wait flag mirrors whether tile downloading is on and is saved under "WaitForInternet".
    ShouldWaitForInternet = Shoreline_Tracer_Library.ClassData.DownloadTiles;
    settings.SetBool("WaitForInternet", ShouldWaitForInternet);
  }

  private async void Button_ShowLogs(object c, RoutedEventArgs _)
  {
    try
    {
      // Each click toggles the popup. While it stays open, the folder is polled once a second, and
      // the popup closes itself once no .log files remain anywhere under Logs.
      popupLogFiles.IsOpen = !popupLogFiles.IsOpen;
      if (popupLogFiles.IsOpen)
      {
        string folder = Shoreline_Tracer_Library.ClassGlobal.GetDocumentFolder() + "\\Logs";
        if (Directory.Exists(folder))
        {
          while (popupLogFiles.IsOpen && !ShouldTerminate)
          {
            if (Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).Length == 0) popupLogFiles.IsOpen = false;
            await Shoreline_Tracer_Library.ClassGlobal.Delay("@D01.324",1000);
          }
        }
        // These lines run once polling ends, or at once if the Logs folder does not exist. Any
        // exception is silently dropped.
        bnLg.IsEnabled = false;
        bnLg.Background = null;
      }
    }
    catch { }
  }

  private async void Button_Refresh(object c, RoutedEventArgs _)
  {
    // The shared ShouldTerminate flag is cleared first, then everything is redrawn.
    ShouldTerminate = false;
    await RedrawAllAsync();
  }

  private void Models_Open(object c, RoutedEventArgs _)
  {
    try
    {
      // Each click toggles the models window between hidden and shown.
      if (WndModels.IsVisible) { WndModels.Hide(); return; }
      WndModels.Show();
    }
    catch (Exception ex) { Log.Write(true, "@E01.325", "Trainer_Open: " + ex.Message); }  
  }

  private void Window_SizeChanged(object c, SizeChangedEventArgs _)
  {
    // While a trace is running, minimizing is undone by restoring the normal state and showing a
    // warning. Any other size change goes to WindowSizeChanged.
    if ((WindowState == WindowState.Minimized) && (Shoreline_Tracer_Library.ClassData.IsTracing))
    {
      WindowState = WindowState.Normal;
      Shoreline_Tracer_Library.MB.OK((Window)this, "", "Warning: Do not minimize the main p");
    }
    else WindowSizeChanged();
  }
}
