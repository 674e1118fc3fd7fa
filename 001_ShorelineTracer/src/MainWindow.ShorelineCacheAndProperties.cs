using Microsoft.Win32;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace Shoreline_Tracer
{
  public partial class MainWindow : Window
  {
    // === Asynchronous methods ============================

    /// <summary>
    /// Validates the Shoreline-Cache .csv-files by 
    /// comparing each .csv-file shoreline 
    /// to its corresponding shoreline-file in the 
    /// Shoreline-Cache.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_ValidateShorelines(object sender, RoutedEventArgs e)
    {
      // Check if there are csv-files to convert
      if (!MB.Yes(this, "The program will open the shoreline csv-file selection list. In the list, put a check mark in the boxes of the files to validate. Do you want to select the shoreline csv-files now?", "Validate shoreline csv-files"))
      {
        return;
      }

      string folder = ClassData.GetSessionsFolder();

      string[] csvFiles = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.csv", SearchOption.AllDirectories) : Array.Empty<string>();

      if (csvFiles.Count() == 0)
      {
        MB.OK(this, "Could not find any csv-files in the selected folder:\r\n\r\n'" + folder + "'", "Could not convert the csv-files to shoreline-files");
        return;
      }

      var wnd = new Windows.WndConvertCsvFilesToShorelineFiles()
      {
        Owner = this,
        CsvFiles = csvFiles,
        ShouldValidate = true
      };

      _ = wnd.ShowDialog();

      IsCreatingTileCache = false;
      Cursor = Cursors.Arrow;
      await RedrawAsync();
    }

    /// <summary>
    /// Converts selected Shoreline-Cache .csv-files to 
    /// scaled binary shoreline-files.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_ConvertShorelines(object sender, RoutedEventArgs e)
    {
      // Check if the conversion activity is ongoing
      if ((string)bnShorelineCacheConvertShorelines.Content == "Stop converting to shoreline-files...")
      {
        // Sets the flag that the running conversion loop polls before each file. The button text
        // below is used as the signal that the conversion has finished.
        ShouldTerminate = true;

        // Wait until the operation terminates
        while ((string)bnShorelineCacheConvertShorelines.Content == "Stop converting to shoreline-files...")
        {
          await ClassGlobal.Delay("@D01.002", 100);
        }

        // Puts the button and its sibling controls back into the idle state, because this click
        // was a stop request and not a new conversion.
        EnableCsvToShorelineConverter(true);
        return;
      }

      byte maxZ = ClassShorelineCache.MaxZ;
      byte minZ = ClassShorelineCache.MinZ;

      // Open the .csv-selection selection list by which .csv-files 
      // will be converted to shorelines.

      // Verify that the user wants to continue.
      if (!MB.Yes(this, "The program will open the shoreline csv-file selection list. In the list, put a check mark in the boxes of the files to convert. " +
        "Uncheck the boxes such as \"Calibration . . .\" that you should not convert.\r\n\r\n" +
        $"On verification and from the selected files, the program will create scaled binary shoreline-files from tile levels {maxZ}-to-{minZ} " +
        $"or to the minimum level with scaled shoreline data.\r\n\r\n" +
        "Do you want to select the shoreline csv-files now?",
        "Convert shoreline csv-files to Z-level shoreline-files"))
      {
        return;
      }

      string folder = ClassData.GetSessionsFolder();

      string[] csvFiles = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.csv", SearchOption.AllDirectories) : Array.Empty<string>();

      if (csvFiles.Count() == 0)
      {
        MB.OK(this, "Could not find any csv-files in the selected folder:\r\n\r\n'" + folder + "'", "Could not convert the csv-files to shoreline-files");

        return;
      }

      // Allow the user to select the .csv file
      var wndConvert = new Windows.WndConvertCsvFilesToShorelineFiles()
      {
        Owner = this,
        CsvFiles = csvFiles
      };

      if (wndConvert.ShowDialog().Value == false)
      {
        EnableCsvToShorelineConverter(true);
        IsCreatingTileCache = false;

        SetActivityNotification("", ActivityType.ShortDuration);

        Cursor = Cursors.Arrow;
        await RedrawAsync();

        return;
      }
      List<string> selectedFiles = wndConvert.SelectedFiles();
      int nSelectedFiles = selectedFiles.Count;
      if (nSelectedFiles == 0)
      {
        EnableCsvToShorelineConverter(true);
        IsCreatingTileCache = false;

        SetActivityNotification("", ActivityType.ShortDuration);

        Cursor = Cursors.Arrow;
        await RedrawAsync();

        return;
      }

      IsCreatingTileCache = true;

      int nConverted = 0;
      int notConverted = 0;

      var title = "";
      string s = nSelectedFiles == 1 ? "" : "s";


      if (!MB.Yes(this,
        $"You selected {nSelectedFiles} csv-file{s} for conversion.\r\n\r\n" +
        "Do you want to convert the files now?", 
        "Verify: Convert the selected csv-files to shoreline-files"))
      {
        EnableCsvToShorelineConverter(true);
        IsCreatingTileCache = false;

        SetActivityNotification("", ActivityType.ShortDuration);

        Cursor = Cursors.Arrow;
        await RedrawAsync();

        return;
      }

      EnableCsvToShorelineConverter(false);
      
      // The replace setting is read here, before the loop starts, so that every selected file is
      // converted with the same choice.
      bool replace = wndConvert.xbReplaceFiles.IsChecked.Value;

      SetActivityNotification("Creating 'Shoreline-Cache' ... please wait", ActivityType.ShortDuration);

      // Starts the flip-flop timer for the duration of the conversion. Nothing in the loop below
      // ever stops it.
      timerFlipFlop.Start();
      ShouldTerminate = false;

      for (int i = 0; i < nSelectedFiles; i++)
      {
        // A click on the stop button ends the conversion before the next file.
        if (ShouldTerminate) break;

        // Sets the wait cursor again on every pass, because the error prompt further down switches
        // it back to the arrow.
        Cursor = Cursors.Wait;

        var file = selectedFiles[i];
        var filename = System.IO.Path.GetFileNameWithoutExtension(file);

        string txt = $"Updating {i + 1} of {nSelectedFiles}: '{filename}'";

        SetStatus(txt);
        Log.Write("");
        Log.Write(txt);

        try
        {
          // Convert .csv files into binary scaled shoreline-files
          nConverted += await ClassShorelineCache.ConvertCsvShorelines(file, minZ, maxZ, replace);
        }
        catch (Exception exc)
        {
          notConverted++;

          Log.Write("Could not convert: '" + filename + "' " + exc.Message);

          // Ask the user what to do (continue or cancel)
          if (i < nSelectedFiles - 1)
          {
            Cursor = Cursors.Arrow;

            if (!MB.Yes(this,
              exc.Message + "\r\n\r\n" +
              $"Remaining selected shorelines: {nSelectedFiles - i}\r\n\r\n" +
              "Do you want to continue?",
              "Could not convert the shoreline"))
            {
              EnableCsvToShorelineConverter(true);
              IsCreatingTileCache = false;

              SetActivityNotification("", ActivityType.ShortDuration);

              Cursor = Cursors.Arrow;
              await RedrawAsync();

              return;
            }
          }
          else
          {
            Log.Write(true, "@E01.003",
              "ShorelineCache_ConvertShorelines Could not convert the shoreline. " + exc.Message + "\r\n'" + file + "'");
          }
        }
      }

      Cursor = Cursors.Arrow;

      // === End the conversion ===============================

      SetActivityNotification("", ActivityType.ShortDuration);

      // Reports the selection total, the failure count and the number of created files in one
      // message. The created count may exceed the number of selected files, because one csv-file
      // can yield several files.
      string completed = $"Selected shoreline files: {nSelectedFiles}." +
        $"\r\n\r\nCould not convert {notConverted} selected files. See the log-file." +
        $"\r\n\r\nCreated {nConverted} 'Shoreline{(nConverted == 1 ? "" : "s")}' in the 'Shoreline-Cache':\r\n\r\n" +
        $"'{ClassShorelineCache.CacheFolder}'";

      title = $"Created {nConverted} shoreline{(nConverted == 1 ? "" : "s")} to the Shoreline-Cache";

      MB.OK(this, completed, title);

      EnableCsvToShorelineConverter(true);
      IsCreatingTileCache = false;

      SetActivityNotification("", ActivityType.ShortDuration);

      Cursor = Cursors.Arrow;
      await RedrawAsync();
    }

    /// <summary>
    /// Switches the convert button between its start and stop states. The Content strings set here
    /// are the same ones ShorelineCache_ConvertShorelines compares against, so any change must be
    /// made in both places at once.
    /// </summary>
    private void EnableCsvToShorelineConverter(bool enabled)
    {
      if (enabled)
      {
        bnShorelineCacheConvertShorelines.Content = "Convert csv-files to shoreline-files...";
        bnShorelineCacheConvertShorelines.Background = Brushes.LightGreen;
      }
      else
      {
        bnShorelineCacheConvertShorelines.Content = "Stop converting to shoreline-files...";
        bnShorelineCacheConvertShorelines.Background = Brushes.Pink;
      }

      // While a conversion runs, the other Shoreline-Cache controls and the Z-level boxes are
      // disabled so that none of them can be changed mid-conversion.
      bnShorelineCacheDeleteShorelines.IsEnabled = enabled;
      bnShorelineCacheReviewCsvFiles.IsEnabled = enabled;
      bnShorelineCacheFitToViews.IsEnabled = enabled;
      bnShorelineCacheCreate.IsEnabled = enabled;
      bnShorelineCacheClose.IsEnabled = enabled;
      bnShorelineCacheOpen.IsEnabled = enabled;
      xbShorelineCacheDraw.IsEnabled = enabled;
      tbMaxZ.IsEnabled = enabled;
      tbMinZ.IsEnabled = enabled;
    }

    /// <summary>
    /// Opens the Shoreline-Cache shoreline-files folder in 
    /// Windows File Explorer.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_DeleteShorelines(object sender, RoutedEventArgs e)
    {
      try
      {
        // Open the shoreline-cache shoreline-files
        // folder in Windows File Explorer.
        Process.Start("Explorer.exe", "\"" + ClassShorelineCache.CacheFolder + "\"");

        await RedrawAllAsync();
      }
      catch (Exception exc)
      {
        MB.OK(this, exc.Message, "Could not delete shoreline-cache shoreline-files");
      }
    }

    /// <summary>
    /// Chooses the outline denoting color.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_ShorelineColor(object sender, RoutedEventArgs e)
    {
      try
      {
        // Seeds the dialog with the CSTLN value instead of the current colour, so the dialog
        // always opens on that starting colour.
        ClassShorelineCache.ShorelineColor = ClassShorelineTracerData.CSTLN;
        ClassShorelineCache.ShorelineColor =
        Classes.ClassChooseColorDialog.Show(ClassShorelineCache.ShorelineColor);
        DefaultSettings.ShorelineCacheShorelineColor = ClassShorelineCache.ShorelineColor;

        await RedrawAllAsync();
      }
      catch (Exception exc)
      {
        Log.Write(true, "@E01.004", "WndClassifier.ShorelineCache_ShorelineColor: " + exc.Message);
      }
    }

    /// <summary>
    /// Changes the select cached shoreline outline width.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_ShorelineWidthChanged(object sender, SelectionChangedEventArgs e)
    {
      if (IsReady && cbShorelineWidth.SelectedIndex > -1)
      {
        byte width = (byte)cbShorelineWidth.SelectedItem;
        // Accepts only widths from 1 to 9. Any other selection is ignored and the saved width is
        // left unchanged.
        if (width > 0 && width < 10)
        {
          DefaultSettings.ShorelineCacheShorelineWidth = width;
          ClassShorelineCache.ShorelineWidth = width;
          await RedrawAllAsync();
        }
      }
    }

    private async void ShorelineCache_AreaFill(object sender, RoutedEventArgs e)
    {
      try
      {
        // Seeds the dialog with the LANDA value before it is shown, in the same way as the
        // shoreline colour.
        ClassShorelineCache.LandFillColor = ClassShorelineTracerData.LANDA;
        ClassShorelineCache.LandFillColor =
        Classes.ClassChooseColorDialog.Show(ClassShorelineCache.LandFillColor);
        DefaultSettings.ShorelineCacheShorelineFill = ClassShorelineCache.LandFillColor;

        await RedrawAllAsync().ConfigureAwait(true);
      }
      catch (Exception exc)
      {
        Log.Write(true, "@E01.005", "WndClassifier.ShorelineCache_ShorelineColor: " + exc.Message);
      }
    }

    private async void CheckBox_AreaFileCheckChanged(object sender, RoutedEventArgs e)
    {
      await RedrawAllAsync();
    }

    private async void ShorelineCache_OpacityChanged(object sender, SelectionChangedEventArgs e)
    {
      // Requires an item that parses as a number from 0.1 to 1. Anything outside that range, or
      // unparsable, leaves the stored opacity as it was.
      if (IsReady
        && cbShorelineAreaOpacity.SelectedIndex > -1
        && Double.TryParse((string)cbShorelineAreaOpacity.SelectedItem, out Double opacity)
        && opacity >= 0.1 && opacity <= 1)
      {
        ClassShorelineCache.ShorelineAreaOpacity = opacity;
        DefaultSettings.ShorelineCacheShorelineOpacity = opacity;

        await RedrawAllAsync();
      }
    }

    /// <summary>
    /// Fits-to-view the shoreline-cache shoreline tiles
    /// on initial load.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_FitToView(object sender, RoutedEventArgs e)
    {
      try
      {
        var boundry = ClassShorelineCache.GetBoundry();

        // A null boundary means there is nothing to fit to, so the user is told and no view change
        // is made.
        if (boundry == null)
        {
          MB.OK(this, "The 'Shoreline-Cache' boundary rectangle is undefined.",
            "Could not fit-to-view the shoreline-cache shorelines");
          return;
        }

        // An invalid boundary is shown with six decimals for each edge, so the user can see which
        // edge is out of range.
        if (boundry.IsValid())
        {
          await FitToView(boundry);
          await RedrawAllAsync();
        }
        else
        {
          MB.OK(this,
            $"The Z='{MP.Scale}' boundary rectangle is invalid.\r\n" +
            $" N={boundry.North:F6}, W={boundry.West:F6},\r\n" +
            $" S={boundry.South:F6}, E={boundry.East:F6}",
            "Could not fit-to-view the shoreline-cache shorelines");
        }
      }
      catch (Exception exc)
      {
        MB.OK(this, exc.Message, "Could not fit-to-view the shoreline-cache shorelines");
      }
    }

    /// <summary>
    /// Changes the shoreline-cache rectangle drawing state.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_DrawShorelineRectangles(object sender, RoutedEventArgs e)
    {
      if (IsReady)
      {
        DefaultSettings.ShorelineCacheDrawShorelineRectangles = xbShorelineCacheDrawShorelineRectangles.IsChecked.Value;
        await RedrawAllAsync();
      }
    }

    /// <summary>
    /// Changes the shoreline-cache rectangle line width.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_ShorelineRectangleWidthChanged(object sender, TextChangedEventArgs e)
    {
      if (IsReady)
      {
        tbShorelineCacheShorelineRectangleWidth.Background = null;

        // Accepts 0 to 9 after trimming. Any other text turns the box pink and keeps the previous
        // setting. Because the background is cleared first, a correct entry removes the pink
        // again.
        if (Byte.TryParse(
          tbShorelineCacheShorelineRectangleWidth.Text.Trim(),
          out byte lineWidth) && lineWidth < 10)
        {
          DefaultSettings.ShorelineCacheShorelineRectangleLineWidth = lineWidth;
          await RedrawAllAsync();
        }
        else
        {
          tbShorelineCacheShorelineRectangleWidth.Background = Brushes.Pink;
        }
      }
    }

    /// <summary>
    /// Changes the shoreline-cache rectangle line color.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_ShorelineRectangleColor(object sender, RoutedEventArgs e)
    {
      if (IsReady)
      {
        try
        {
          Color color = DefaultSettings.ShorelineCacheShorelineRectangleColor;
          DefaultSettings.ShorelineCacheShorelineRectangleColor = Classes.ClassChooseColorDialog.Show(color);
          await RedrawAllAsync();
        }
        catch (Exception exc)
        {
          Log.Write(true, "@E01.006", "Shorelines_RectangleColor: " + exc.Message);
        }
      }
    }


    /// <summary>
    /// Changes the shoreline-cache rectangle drawing state.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_DrawRectangle(object sender, RoutedEventArgs e)
    {
      if (IsReady)
      {
        DefaultSettings.ShorelineCacheDrawRectangle = xbShorelineCacheDrawRectangle.IsChecked.Value;
        await RedrawAllAsync();
      }
    }

    /// <summary>
    /// Changes the shoreline-cache rectangle line width.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_RectangleWidthChanged(object sender, TextChangedEventArgs e)
    {
      if (IsReady)
      {
        tbShorelineCacheRectangleWidth.Background = null;

        // Uses the same 0 to 9 rule, with the pink error marker, as the shoreline rectangle width.
        if (Byte.TryParse(
          tbShorelineCacheRectangleWidth.Text.Trim(),
          out byte lineWidth) && lineWidth < 10)
        {
          DefaultSettings.ShorelineCacheRectangleLineWidth = lineWidth;
          await RedrawAllAsync();
        }
        else
        {
          tbShorelineCacheRectangleWidth.Background = Brushes.Pink;
        }
      }
    }

    /// <summary>
    /// Changes the shoreline-cache rectangle line color.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ShorelineCache_RectangleColor(object sender, RoutedEventArgs e)
    {
      if (IsReady)
      {
        try
        {
          Color color = DefaultSettings.ShorelineCacheRectangleColor;
          DefaultSettings.ShorelineCacheRectangleColor = Classes.ClassChooseColorDialog.Show(color);
          await RedrawAllAsync();
        }
        catch (Exception exc)
        {
          Log.Write(true, "@E01.007", "Shorelines_RectangleColor: " + exc.Message);
        }
      }
    }

    #region Events

    // === DISK ZIP FILE MONITORING ======================================

    /// <summary>
    /// Handles the zip file created event.
    /// </summary>
    /// <param name="sender">The FileSystemWatcher object</param>
    /// <param name="e">Event arguments</param>
    private void ZipFileWatcher_Created(object sender, FileSystemEventArgs e)
    {
      // Each of the four watcher events is routed to the single ZipFileChanged handler, so
      // creates, changes, deletes and renames are all treated alike.
      ZipFileChanged();
    }

    /// <summary>
    /// Handles the zip file changed event.
    /// </summary>
    /// <param name="sender">The FileSystemWatcher object</param>
    /// <param name="e">Event arguments</param>
    private void ZipFileWatcher_Changed(object sender, FileSystemEventArgs e)
    {
      ZipFileChanged();
    }

    /// <summary>
    /// Handles the zip file deleted event.
    /// </summary>
    /// <param name="sender">The FileSystemWatcher object</param>
    /// <param name="e">Event arguments</param>
    private void ZipFileWatcher_Deleted(object sender, FileSystemEventArgs e)
    {
      ZipFileChanged();
    }

    /// <summary>
    /// Handles the zip file renamed event.
    /// </summary>
    /// <param name="sender">The FileSystemWatcher object</param>
    /// <param name="e">Event arguments</param>
    private void ZipFileWatcher_Renamed(object sender, FileSystemEventArgs e)
    {
      ZipFileChanged();
    }

    /// <summary>
    /// Handles the zip file watcher error event.
    /// </summary>
    /// <param name="sender">The FileSystemWatcher object</param>
    /// <param name="e">Event arguments</param>
    private void ZipFileWatcher_Error(object sender, ErrorEventArgs e)
    {
      // Watcher errors are only logged. Nothing here restarts the watcher.
      Exception ex = e.GetException();
      Log.Write(true, "@E01.008", "ZipFileWatcher_Error: " + ex.Message);
    }

    /// <summary>
    /// Handles the plot mouse-move event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Plot_MoveScanRectangle(object sender, System.Windows.Input.MouseEventArgs e)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the list of pins creating a reference outline 
    /// that is parallel to and contains the selected shoreline.
    /// </summary>
    public List<string> ReferenceOutline { get; private set; }
    /// <summary>
    /// Gets the WndShorelineTraceFinished on close event method.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void WndShorelineTraceFinished_Closed(object sender, EventArgs e)
    {
      if (wndFinishedShorelineTrace != null)
      {
        // Closes the window and clears the field, so that a later trace can create a new window.
        wndFinishedShorelineTrace.Close();
        wndFinishedShorelineTrace = null;
      }
    }

    /// <summary>
    /// Gets a value to resume a tile-download.
    /// </summary>
    public Shoreline_Tracer.Classes.ClassResumeShorelineTileDownloads Resume { get; private set; }

    /// <summary>
    /// Gets the list of full path location of folders of macro model training images.
    /// </summary>
    public List<string> MacroTrainingImageList { get; private set; }

    /// <summary>
    /// Gets the list of full path location of folders of micro model training images.
    /// </summary>
    public List<string> MicroTrainingImageList { get; private set; }

    /// <summary>
    /// Gets the drawing data.
    /// </summary>
    public ClassDrawingData DrawingData { get; private set; }

    /// <summary>
    /// Gets the WndCalibrationSettings.
    /// </summary>
    public Shoreline_Tracer.Windows.WndCalibrationSettings WndCalibrationSettings { get; private set; }

    /// <summary>
    /// Gets the WndUpdateVersion1To2.
    /// </summary>
    public Shoreline_Tracer.Windows.WndUpdateVersion1To2 WndUpdateVersion1To2 { get; private set; }

    /// <summary>
    /// Gets the WndTrainMacroModel.
    /// </summary>
    public Shoreline_Tracer.Windows.WndTrainMacroModel WndTrainMacroModel { get; private set; }

    /// <summary>
    /// Gets the WndFindMacroModals.
    /// </summary>
    public Shoreline_Tracer.Windows.WndFindMacroModels WndFindMacroModels { get; private set; }

    /// <summary>
    /// Gets the WndFindMicroModals.
    /// </summary>
    public Shoreline_Tracer.Windows.WndFindMicroModels WndFindMicroModels { get; private set; }

    /// <summary>
    /// Gets the WndClassifier.
    /// </summary>
    public Shoreline_Tracer.Windows.WndClassifier WndClassifier { get; private set; }

    /// <summary>
    /// Gets the WndSchedules.
    /// </summary>
    public Shoreline_Tracer.Windows.WndSchedules WndSchedules { get; private set; }

    /// <summary>
    /// Gets the WndTrainer.
    /// </summary>
    public Shoreline_Tracer.Windows.WndTrainer WndTrainer { get; private set; }

    /// <summary>
    /// Gets or sets the direction-to-trace ImageTraceType.
    /// </summary>
    public ImageTraceType ImageTraceType { get; set; }

    /// <summary>
    /// Gets or sets the location of the model's class image on the source image.
    /// </summary>
    public Point? SelectedModelClassImageLocation { get; set; }

    /// <summary>
    /// Gets a value that indicates that a schedule shoreline tracing sequence 
    /// is being performed.
    /// </summary>
    public bool IsScheduledShorelineTracingSequenceStarted { get; private set; }

    /// <summary>
    /// Gets a value that indicates that the program is waiting for the internet to return.
    /// </summary>
    public bool IsWaitingForInternet { get; private set; }

    /// <summary>
    /// Gets or sets a value whether to draw the shoreline start and stop points.
    /// </summary>
    public bool DrawShorelineStartPoints { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates that the program is creating traing images.
    /// </summary>
    public bool IsCreatingTrainingImages { get; set; }

    /// <summary>
    /// Gets a value that indicates that the program is closing.
    /// </summary>
    public bool IsShuttingDown { get; private set; }

    /// <summary>
    /// Gets or sets a value whether to draw the schedule start, stop and tool-break points.
    /// </summary>
    public bool DrawScheduleStartPoints { get; set; }

    /// <summary>
    /// Gets or sets a value whether to draw the schedule shorelines.
    /// </summary>
    public bool DrawScheduleShorelines { get; set; }

    /// <summary>
    /// Gets or sets a vaule whether to draw the schedule point sequence.
    /// </summary>
    public bool DrawSchedulePointSequence { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates to evaluate the tool-break distance.
    /// </summary>
    public bool EvaluationSkipThisOne { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates that the shoreline-data is from 
    /// Shoreline Tracer version 2.0.
    /// </summary>
    public bool IsDocumentVersion2 { get; set; }

    /// <summary>
    /// Gets a value that indicates that the program is resizing
    /// the window.
    /// </summary>
    public bool IsResizing { get; private set; }

    /// <summary>
    /// Gets a value that indicates that the program is
    /// closing.
    /// </summary>
    public bool IsClosing { get; private set; }

    /// <summary>
    /// Gets a value that indicates that the program is
    /// drawing.
    /// </summary>
    public bool IsDrawing { get; private set; }

    /// <summary>
    /// Gets or sets a value to trace a check test start point.
    /// </summary>
    public bool GetTestStartPoint { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates to restart the tracing.
    /// </summary>
    public bool ShouldRestart { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates to set the start point
    /// for shoreline tracing.
    /// </summary>
    public bool SetStartPoint { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates to set the stop point
    /// for shoreline tracing.
    /// </summary>
    public bool SetStopPoint { get; set; }

    /// <summary>
    /// Gets or sets a value that indicates to proceed
    /// with canceling tile downloads.
    /// </summary>
    public bool ShouldTerminate
    {
      get { return DoTerminate; }
      set
      {
        DoTerminate = value;
        if (DoTerminate)
        {
          // Records the call stack whenever termination is requested, so the log can show where
          // the stop came from. Clearing the flag also clears this record.
          stackTrace = "Terminate " + Environment.StackTrace;
        }
        else
        {
          stackTrace = "";
        }
      }
    }

    /// <summary>
    /// Gets or sets the line break state that precedes a magically 
    /// started shoreline trace,
    /// </summary>
    public ReturnLineState ReturnLineState { get; set; }



    // === Event handlers ============================

    /// <summary>
    /// Handles the classifier open event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Classifier_Open(object sender, RoutedEventArgs e)
    {
      // Acts as a toggle: a second click hides the classifier instead of reopening it.
      if (WndClassifier.IsVisible)
      {
        WndClassifier.Hide();
        return;
      }

      // The trainer is hidden first so the trainer and classifier are never visible at the same
      // time.
      if (WndTrainer.IsVisible)
      {
        WndTrainer.Hide();
      }

      try
      {
        WndClassifier.Show();
        WndClassifier.Activate();
      }
      catch (ObjectDisposedException exc)
      {
        Log.Write(true, "@E01.009", "Classifier_Open: " + exc.Message + "\r\n" + exc.StackTrace);
      }
      catch (Exception exc)
      {
        Log.Write(true, "@E01.010", "Classifier_Open: " + exc.Message + "\r\n" + exc.StackTrace);
      }
    }

    /// <summary>
    /// Opens the Documents window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Documents_OpenDocumentsWindow(object sender, RoutedEventArgs e)
    {
      // Toggles the window. When it is already visible, it is closed rather than hidden.
      if (!WndDocuments.IsVisible)
      {
        WndDocuments.Show();
        WndDocuments.Focus();
      }
      else
      {
        WndDocuments.Close();
      }
    }



    /// <summary>
    /// Handles preview key down input.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void Keyboard_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.Key == Key.Enter)
        {
          // Enter is always marked as handled, even when no training points exist, so no other
          // control receives it.
          e.Handled = true;

          // Only builds training images when at least one of the W, S or L point lists has points.
          if (TrainingImagePointsW.Count > 0
            || TrainingImagePointsS.Count > 0
            || TrainingImagePointsL.Count > 0)
          {
            try
            {
              await CreateSelectedTrainingImages();
            }
            catch
            { }
          }

          return;
        }

        // When an escape is pressed, stop the scan and stop
        // the download.
        if (e.Key == Key.Escape)
        {
          e.Handled = true;

          // While waiting for the internet, Escape only requests termination and skips the rest of
          // the stop sequence.
          if (IsWaitingForInternet)
          {
            ShouldTerminate = true;
            return;
          }

          // Leaves the mouse mode first, then stops the scan, the image adding and the retrace,
          // and only after that clears ShouldTerminate. This order lets the stop calls see the
          // flag before it is reset.
          EscapeMouseMode();
          await StopTestScan();
          await StopAddingImages();

          RetraceShorelineData(false);
          await WndTrainer.StopAddRemove();

          ShouldTerminate = false;
          await RedrawAllAsync();

          SetStatus("");
          return;
        }

        if (e.Key == Key.F1)
        {
          /// === $@D00.041
          /// Invokes F1:ShowHelpContent()
          Classes.ClassHelp.Show("Content");
          e.Handled = true;

          SetStatus("");
          return;
        }
      }
      catch (Exception exc)
      {
        Log.Write(true, "@E01.011", "Keyboard_PreviewKeyDown: " + exc.Message);
      }
    }

    /// <summary>
    /// Handles preview key up input.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void Keyboard_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      try
      {
        // === AVERT KEYBOARD & MOUSE ===============================
        // First check if the zoom in/out or reset keys 
        // are pressed, then move the image.

        if (e.Key == Key.Escape)
        {
          // Escape is also handled on key-up, which redraws after the key-down handler has stopped
          // the activities.
          await RedrawAllAsync();
          e.Handled = true;

          return;
        }

        // First handle positioning the mouse at the center of the screen
        if (Mouse.LeftButton == MouseButtonState.Pressed)
        {
          // When the left button is held, the view is re-centred on the mouse position instead of
          // moving with the arrow keys.
          Point point = Mouse.GetPosition(canvasTiles);
          SetPlotCenterXY(point.X, point.Y);
          e.Handled = true;

          centerX = point.X;
          centerY = point.Y;

          return;
        }

        int dX, dY;

        // Step sizes: Shift moves 256 pixels, Ctrl moves 10 and Shift+Ctrl moves 1. Any other
        // modifier set, or none, returns without moving.
        if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
        {
          dX = dY = 256;
        }
        else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
        {
          dX = dY = 10;
        }
        else if (e.KeyboardDevice.Modifiers == (ModifierKeys.Shift | ModifierKeys.Control))
        {
          dX = dY = 1;
        }
        else return;

        // Now handle Ctrl+arrow-key image movement
        if (e.Key == Key.Left)
        {
          await MoveImage('L', dX, 0);
        }
        else if (e.Key == Key.Right)
        {
          await MoveImage('R', dX, 0);
        }
        else if (e.Key == Key.Down)
        {
          await MoveImage('D', 0, dY);
        }
        else if (e.Key == Key.Up)
        {
          await MoveImage('U', 0, dY);
        }
      }
      catch (Exception exc)
      {
        Log.Write(true, "@E01.012", "Keyboard_PreviewKeyUp: " + exc.Message);
        return;
      }

      // === TEST SCAN SCREEN DUMP ===========================================

      try
      {
        // This step runs after any key that got past the returns above, including a modifier
        // combination with a non-arrow key.
        e.Handled = true;

        // Reposition the scan rectangle
        SetScanR(centerX, centerY);

        // Re-render the scene at the scan rectangle
        if (CreateRenderedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height) == false)
        {
          // When the rendered crop lies outside the canvas, the test-start state is reset and the
          // cursor text is hidden.
          DirectionType = DIRECTION_ANGLE.None;
          GetTestStartPoint = false;

          ShouldTerminate = false;
          ShowMouseCursorText(null, null, false);
        }

        // Show the scan rectangle
        if (ShowScanR())
        {
          // Hold until rendering completes
          AwaitRenderUpdate();
          await ShouldDelayScan();
        }
      }
      catch
      { }
    }

    /// <summary>
    /// Creates a rendered image given the left, top, width and height.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="w"></param>
    /// <param name="h"></param>
    /// <returns></returns>
    private bool CreateRenderedImage(int x, int y, int w, int h)
    {
      // No magnifier window is required
      wndImageMagnifier.ShowImage(null);

      try
      {
        // The rectangle must lie entirely within canvasTiles. For example, x = 900 with w = 200
        // fails on a canvas 1000 pixels wide.
        if (x < 0) return false;
        if (y < 0) return false;
        if (x + w > canvasTiles.ActualWidth) return false;
        if (y + h > canvasTiles.ActualHeight) return false;

        /// Creates a cropped bit map
        if (null == RenderScannedImage(x, y, w, h)) { /* it's ok, no image */}
      }
      catch (Exception exc)
      {
        Log.Write(true, "@E01.013", "CreateRenderedImage: " + exc.Message + "\r\n" + exc.StackTrace);
        return false;
      }

      // Returns true once the bounds pass, even when RenderScannedImage produces no image.
      return true;
    }

    /// <summary>
    /// Handles the image hi-res shoreline checkbox event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CheckBox_DrawShorelineTileCentered(object sender, RoutedEventArgs e)
    {
      DefaultSettings.DrawShorelineTileCentered = xbDrawShorelineTileCentered.IsChecked.Value;
    }

    /// <summary>
    /// Handles the shoreline at minimum tile-zoom-level checkbox event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void CheckBox_TraceShorelineAtMinZ(object sender, RoutedEventArgs e)
    {
      // Get existing download list count
      int N = ClassTiles.DownloadTileList.Count;
      string s = N == 1 ? "" : "s";
      string existing = "";
      if (N > 0)
      {
        // The note about existing entries is only added when the download list is not empty.
        existing = $"The download list contains {N} existing tile location{s}." + "\r\n\r\n";
      }

      // A short pause before the check box state is read.
      await ClassGlobal.Delay("@D01.014", 20);
      if (xbTraceShorelineAtMinZ.IsChecked.Value == true)
      {
        if (MB.Yes(this, existing +
          "In the main plot window, at min-Z, trace the shoreline.\r\n\r\n " +
          "To stop tracing, press the keyboard [Esc] escape key.\r\n\r\n" +
          "To start downloading the tiles, click the button:\r\n" +
          " 'Download the missing traced shoreline tiles'.\r\n\r\n" +
          "Do you want to trace the shoreline now?", "Verify: Create a shoreline tile download list"))
        {
          // Clear the download list
          ClassTiles.DownloadTileList.Clear();
          bnDownloadTracedTiles.IsEnabled = false;
          TraceShoreline = TRACESHORELINE.TraceShoreline;

          // Wait for tracing to complete
          while (TraceShoreline == TRACESHORELINE.TraceShoreline)
          {
            await ClassGlobal.Delay("@D01.015", 1000);
          }

          // Enable the download button when a list is available
          bnDownloadTracedTiles.IsEnabled = ClassTiles.DownloadTileList.Count > 0;
          bnDownloadListClear.IsEnabled = ClassTiles.DownloadTileList.Count > 0;

          // The check box is always cleared after the prompt, whatever the answer, so the next
          // check triggers a new trace.
          xbTraceShorelineAtMinZ.IsChecked = false;
        }
        else
        {
          xbTraceShorelineAtMinZ.IsChecked = false;
        }
      }
    }

    /// <summary>
    /// Get's the minZ tile download zoom level.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBox_MinZChanged(object sender, SelectionChangedEventArgs e)
    {
      if (IsReady)
      {
        // === Check that the selection is valid ================
        if (cbMinZ.SelectedIndex < 0) cbMinZ.SelectedIndex = 0;

        // Keeps max ≥ min by raising max to match. For example, setting min to 12 while max is 10
        // moves max to 12.
        if (cbMaxZ.SelectedIndex < cbMinZ.SelectedIndex)
        {
          cbMaxZ.SelectedIndex = cbMinZ.SelectedIndex;
        }

        // The selected index is stored as the zoom level, which assumes each list's items begin at
        // level 0 and go up in steps of one.
        DefaultSettings.DownloadMinZ = (byte)cbMinZ.SelectedIndex;
        DefaultSettings.DownloadMaxZ = (byte)cbMaxZ.SelectedIndex;
      }
    }

    /// <summary>
    /// Gets the maxZ tile download zoom level.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ComboBox_MaxZChanged(object sender, SelectionChangedEventArgs e)
    {
      if (IsReady)
      {
        // === Check that the selection is valid ================
        if (cbMinZ.SelectedIndex < 0) cbMinZ.SelectedIndex = 0;
        if (cbMaxZ.SelectedIndex < 0) cbMaxZ.SelectedIndex = 0;

        // The mirror of the min handler: lowering max below min pulls min down to match. For
        // example, max 8 with min 10 sets min to 8.
        if (cbMinZ.SelectedIndex > cbMaxZ.SelectedIndex)
        {
          cbMinZ.SelectedIndex = cbMaxZ.SelectedIndex;
        }

        DefaultSettings.DownloadMinZ = (byte)cbMinZ.SelectedIndex;
        DefaultSettings.DownloadMaxZ = (byte)cbMaxZ.SelectedIndex;
      }
    }

    #endregion
  }
}
