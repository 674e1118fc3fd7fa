/*
 * Public entry points that the classifier, trainer, schedules, models, web-view and other windows
 * call to drive the main plot window. They set activity notifications, fit or move the plot
 * centre, save the shoreline trace, pass data and step-size changes to the other windows, download
 * map tiles for the visible area, walk the scan rectangle along a scan-line, capture macro-model
 * images and restart the program. The long-running methods share the ShouldTerminate flag: they
 * poll it between steps, and several clear it on entry or exit so that the next call starts fresh.
 */
using Microsoft.Web.WebView2.Core;
using Shoreline_Tracer_Library;
using Shoreline_Tracer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using static Shoreline_Tracer.ReturnLineState;
using Shoreline_Tracer.Windows;
using System.IO;
using static Shoreline_Tracer.MainWindow;
using System.Windows.Media.Effects;
using Microsoft.ML.Data;
using System.Windows.Forms;
using Microsoft.ML.Trainers;
using System.Buffers.Binary;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.AppCenter;
using System.Windows.Threading;
using static System.Formats.Asn1.AsnWriter;
using System.Security.Cryptography;
using Microsoft.ML.Vision;
using static Microsoft.ML.DataOperationsCatalog;
using static Shoreline_Tracer_Library.ClassSchedules;
using System.Linq;
using Microsoft.Win32;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;
using Microsoft.VisualBasic;
using System.Xml.Linq;
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks.Sources;

namespace Shoreline_Tracer
{
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Colours the notification only while it is visible; while hidden it is reset to yellow, so it
    /// shows yellow when it next appears unless another call recolours it.
    /// </summary>
    public void SetActivityNotification(System.Windows.Media.Brush brush)
    {
      if (tbActivityNotification.IsVisible)
      {
        tbActivityNotification.Background = brush;
      }
      else
      {
        tbActivityNotification.Background = System.Windows.Media.Brushes.Yellow;
      }
    }
    /// <summary>
    /// The classifier is awaited before the trainer, and the model-class and zip-file refreshes run
    /// only after both have finished.
    /// </summary>
    public async Task ScheduledShorelineChanged()
    {
      await WndClassifier.ScheduledShorelineChanged();
      await WndTrainer.ScheduledShorelineChanged();
      TheModelClassChanged();
      ZipFileChanged();
    }
    /// <summary>
    /// Raises ClassReturnPaths.CreateReturnPath and then waits, checking once a second, until other
    /// code clears that flag or ShouldTerminate is set. Only after that does it redraw and clear
    /// the notification.
    /// </summary>
    public async Task CreateSharedReturnPath()
    {
      ShouldTerminate = false;
      ClassReturnPaths.CreateReturnPath = true;
      SetActivityNotification("Create multi-shoreline shared return path", ActivityType.ShortDuration);
      while (ClassReturnPaths.CreateReturnPath && !ShouldTerminate)
      {
        await ClassGlobal.Delay("@D01.225",1000);
      }
      await RedrawAllAsync();

      SetActivityNotification("",ActivityType.ShortDuration);
    }
    /// <summary>
    /// The Contains check stops ModelClassR being added to the canvas a second time, which WPF
    /// would reject. The 128-pixel offset puts the element's top-left up and to the left of (x, y),
    /// so a 256-pixel square element ends up centred on that point.
    /// </summary>
    public void ShowModelClassR(int x, int y)
    {
      if (!canvasVertical.Children.Contains(ModelClassR))
      {
        canvasVertical.Children.Add(ModelClassR);
      }
      Canvas.SetLeft(ModelClassR, x - 128);
      Canvas.SetTop(ModelClassR, y - 128);
    }
    /// <summary>
    /// Fits the plot to the sample area. It uses the geo-referenced sample image's corners when an
    /// image exists and falls back to ClassSamples.GetRectangle otherwise. An invalid rectangle is
    /// reported with its corners to six decimals, and any exception is shown in a message box
    /// rather than thrown.
    /// </summary>
    public async Task FitSampleToView()
    {
      try
      {
        ClassLatLonRectangle LLR;
        //  Use the rectangle from a real sample if it is available.

        if (ClassSamples.SampleGeoReferencedImage != null)
        {
          ClassCoordinate? NW = ClassSamples.SampleGeoReferencedImage.NW;
          ClassCoordinate? SE = ClassSamples.SampleGeoReferencedImage.SE;
          // With an image present but a corner missing, the method returns without fitting or
          // messaging, and it does not fall back to GetRectangle.
          if (NW == null || SE == null)
          {
            return;
          }
          // The NW corner supplies the first latitude/longitude pair and SE the second.
          LLR = new ClassLatLonRectangle(NW.lat, NW.lon, SE.lat, SE.lon, "");
        }
        else
        {
          LLR = ClassSamples.GetRectangle();
        }
        if (LLR.IsValid())
        {
          await FitToView(LLR);
        }
        else
        {
          MB.OK(this, "Invalid rectangle:\r\n\r\n"
            + $" NW ({LLR.North:F6},{LLR.West:F6})\r\n"
            + $" SE ({LLR.South:F6},{LLR.East:F6})", "Could not fit-to-view the 'Samples\\Shapes'");
        }
      }
      catch (Exception ex)
      {
        MB.OK(this, ex.Message, "Could not fit the object in the plot window");
      }
    }
    /// <summary>
    /// Returns true when nothing was modified or the save succeeded, and false only when Save
    /// throws, after logging the error. Both save buttons are disabled before saving and stay
    /// disabled on both the success and the failure path.
    /// </summary>
    public bool SaveShorelines()
    {
      if (ClassShorelineTrace.IsModified)
      {
        SetActivityNotification("Saving the shoreline trace ... please wait", ActivityType.ShortDuration);

        WndClassifier.bnSaveShorelineNow.IsEnabled = false;
        WndClassifier.bnSaveShoreline.IsEnabled = false;
        try
        {
          ClassShorelineTrace.Save(this);
        }
        catch (Exception ex)
        {
          Log.Write(true,"@E01.226", "SaveShoreline: " + ex.Message);
          WndClassifier.bnSaveShorelineNow.IsEnabled = false;
          WndClassifier.bnSaveShoreline.IsEnabled = false;
          SetActivityNotification("",ActivityType.ShortDuration);
          return false;
        }
        WndClassifier.bnSaveShorelineNow.IsEnabled = false;
        WndClassifier.bnSaveShoreline.IsEnabled = false;
        SetActivityNotification("",ActivityType.ShortDuration);
      }
      return true;
    }
    public void GetShorelineLength()
    {
      totalKilometers = ClassShorelineTrace.Shoreline.Kilometers;
      // 0.5399568 nautical miles per kilometre; for example, 10 km gives 5.399568, shown as "5.400
      // nms".
      totalNauticalMiles = 0.5399568 * totalKilometers;
      // A zero length is printed as plain "0" rather than "0.000".
      if (totalKilometers == 0)
      {
        WndClassifier.SetShorelineTracingRate($"Shoreline length: 0 kms, 0 nms.");
      }
      else
      {
        WndClassifier.SetShorelineTracingRate($"Shoreline length: {totalKilometers:F3} kms, {totalNauticalMiles:F3} nms.");
      }
      // When the rate is zero or negative, the previous steps-per-second text is left as it was.
      if (ClassData.StepsPerSecond > 0)
      {
        WndClassifier.SetStepsPerSecond($"{ClassData.StepsPerSecond:F3} s/s");
      }
    }
    /// <summary>
    /// Both trainer windows show the trainer step size, and the classifier and schedules windows
    /// show the classifier step size.
    /// </summary>
    public void ModelSizeChanged()
    {
      WndTrainMacroModel.tbStepSize.Text = ClassData.GetTrainerStepSize().ToString();
      WndClassifier.tbStepSize.Text = ClassData.GetClassifierStepSize().ToString();
      WndSchedules.tbStepSize.Text = ClassData.GetClassifierStepSize().ToString();
      WndTrainer.tbStepSize.Text = ClassData.GetTrainerStepSize().ToString();
    }
    public void ClassDataChanged()
    {
      WndModels.ClassDataChanged();
      WndTrainer.ClassDataChanged();
      WndSchedules.ClassDataChanged();
      WndClassifier.ClassDataChanged();
    }
    public void HideModelClassR()
    {
      canvasVertical.Children.Remove(ModelClassR);
    }
    /// <summary>
    /// Returns the stored centre fields as they are; nothing is recomputed from the current canvas
    /// size.
    /// </summary>
    public Point GetCenterPoint()
    {
      return new Point(centerX, centerY);
    }
    /// <summary>
    /// Puts the return-line state machine into waiting for the stop point. It then brings this
    /// window forward and focuses the canvas so the next click or key goes to the plot.
    /// </summary>
    public void AddShorelineClosureLines()
    {
      ReturnLineState = ReturnLineState.GetStopPoint;
      SetActivityNotification("Select the shoreline stop-point.", ActivityType.ShortDuration);
      Focus();
      Activate();
      canvasVertical.Focus();
    }
    /// <summary>
    /// Downloads every tile that covers the visible canvas at the current scale. It clears the
    /// terminate flags first and sets DownloadTilesNow for the duration. Both catches absorb
    /// exceptions, so the reset, count clearing, grid hiding and redraw at the end run on every
    /// path.
    /// </summary>
    public async Task DownloadAllNow()
    {
      ShouldTerminate = false;
      WndWebView.ShouldTerminate = false;
      canvasMenu.IsOpen = false;
      ClassData.DownloadTilesNow = true;

      try
      {
        // Tile indices at scale z run from 0 to 2^z − 1; for example, scale 3 gives a maximum
        // index of 7.
        int xyMax = (1 << MP.Scale) - 1;

        if (WndWebView.CanDownloadNow())
        {
          SetStatus("Downloading tiles . . . please wait");
          System.Windows.Size viewSize = GetCanvasSize();

          //* Process rows
          int nx = 1 + (int)Math.Ceiling(viewSize.Width / 256);
          int ny = 1 + (int)Math.Ceiling(viewSize.Height / 256);

          //* Translate the tile xyMin to (0,0).
          double pxMin = GetWorldPointX(0);
          double pyMin = GetWorldPointY(0);
          pxMin = GetMod(pxMin);
          double txMin = pxMin / 256;
          double tyMin = pyMin / 256;
          if (txMin < 0)
          {
            txMin = 0;
          }
          if (tyMin < 0)
          {
            tyMin = 0;
          }
          // Confirm an Internet connection before downloading
          if (!await ClassInternet.ConnectionExists())
          {
            SetActivityNotification("Download tiles . . . waiting for Internet. Press escape [Esc] key.", ActivityType.ShortDuration);
            await WaitForInternet();
          }
          if (!ShouldTerminate)
          {
            try
            {
              int retries = 0;
              // clear the WebView out of the way.
              await ClearWebView();
              string folder = ClassData.GetTileCacheFolder();
              for (int iX = 0; iX < nx && !ShouldTerminate; iX++)
              {
                // Columns and rows past xyMax are skipped, so a view larger than the world at low
                // scales requests no out-of-range tiles. The (int) cast truncates the fractional
                // tile origin.
                if (txMin + iX <= xyMax)
                {
                  for (int iY = 0; iY < ny && !ShouldTerminate; iY++)
                  {
                    if (tyMin + iY <= xyMax)
                    {
                      // The loop repeats a tile only while ShouldDownloadTile is true, the
                      // connection-stopped flag is set and the terminate flag is clear; the retry counter is
                      // shared across all tiles, so after five retries in total no tile is retried
                      // again.
                      while
                      (
                        await ShouldDownloadTile
                        (
                          folder,
                          MP.Scale,
                          (int)(txMin + iX),
                          (int)(tyMin + iY)
                        )
                        && WndWebView.ConnectionStopped
                        && !ShouldTerminate
                      )
                      {
                        // The counter is pre-incremented: stops 1 to 4 clear ConnectionStopped and
                        // retry, and the fifth stop reaches 5 and breaks. From then on, every
                        // later stopped tile breaks at once.
                        if (++retries < 5)
                        {
                          // retry
                          WndWebView.ConnectionStopped = false;
                          ShouldTerminate = false;
                        }
                        else
                        {
                          break;
                        }
                      }
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
              Log.Write(true,"@E01.227", "DownloadAllNow: " + ex.Message + "\r\n" + ex.StackTrace);
            }
          }
        }
      }
      catch (Exception exc)
      {
        Log.Write(true,"@E01.228", "DownloadAllNow: " + exc.Message + "\r\n" + exc.StackTrace);
      }

      // This runs after both catches, so the flag, counts, count grid and redraw are reset even
      // when the loop failed.
      ClassData.DownloadTilesNow = false;

      WndWebView.ClearDownloadCounts();
      SetActivityNotification("",ActivityType.ShortDuration);
      DownloadCountClose();

      await RedrawAllAsync();

    }
    public void SetDownloadBadCounts()
    {
      gridDownloadCounts.Visibility = System.Windows.Visibility.Visible;

      // N0 adds thousands separators; for example, 1234 bad tiles out of 5678 shows "Bads
      // 1,234/5,678".
      tbDownloadBads.Text = $"Bads {WndWebView.CurrentTileBads:N0}/{WndWebView.TotalTileBads:N0}";
    }
    public void DownloadCountClose()
    {
      gridDownloadCounts.Visibility = System.Windows.Visibility.Hidden;
    }
    /// <summary>
    /// Refreshes the download counters and returns false only when the user declines to continue
    /// after total errors pass the limit. The not-found, error and bad texts change only while
    /// their current counts are positive, so otherwise they keep earlier values.
    /// </summary>
    public bool DownloadCountShow()
    {
      gridDownloadCounts.Visibility = System.Windows.Visibility.Visible;

      tbDownloadRequests.Text = $"R {WndWebView.CurrentTileRequests:N0}/{WndWebView.TotalTileRequests:N0}";
      tbDownloadCounts.Text = $"D {WndWebView.CurrentTileDownloads:N0}/{WndWebView.TotalTileDownloads:N0}";
      if (WndWebView.CurrentTilesNotFound > 0)
      {
        tbTilesNotFound.Text = $"NF {WndWebView.CurrentTilesNotFound:N0}/{WndWebView.TotalTilesNotFound:N0}";
      }
      if (WndWebView.CurrentTileErrors > 0)
      {
        tbDownloadErrors.Text = $"E {WndWebView.CurrentTileErrors:N0}/{WndWebView.TotalTileErrors:N0}";
      }
      if (WndWebView.CurrentTileBads > 0)
      {
        tbDownloadBads.Text = $"B {WndWebView.CurrentTileBads:N0}/{WndWebView.TotalTileBads:N0}";
      }
      if (WndWebView.RecentTileRequests > 0)
      {
        // The rate covers the interval since the previous call. Resetting RecentTileRequests and
        // the timestamp below starts a new interval; for example, 50 requests in 10 s shows "Rate
        // 5.0 t/s.".
        double rate = WndWebView.RecentTileRequests / (DateTime.Now - tdDownloadStarted).TotalSeconds;

        tbDownloadRate.Text = $"Rate {rate:F1} t/s.";
        WndWebView.RecentTileRequests = 0;
        tdDownloadStarted = DateTime.Now;
      }

      if (WndWebView.TotalTileErrors > maxDownloadErrors)
      {
        string s = WndWebView.TotalTileErrors == 1 ? "" : "s";

        if (MB.No(this, $"The missing tile download error{s} {WndWebView.TotalTileErrors} exceed the error limit {maxDownloadErrors}.\r\n\r\n"
          + $"Do you want to continue downloading missing tiles?", "Verify: Continue downloading missing tiles"))
        {
          return false;
        }
        // Continuing raises the working limit so the prompt waits for more errors. A tenth of the
        // configured maximum is added, or 10 when that tenth is under 5: a maximum of 200 adds 20,
        // while 30 or 100 add 10.
        int tenth = DefaultSettings.MaxDownloadErrors / 10;
        maxDownloadErrors += tenth < 5 ? 10 : tenth;
      }
      return true;
    }
    /// <summary>
    /// Starts the scheduled sequence and arms ClassSchedules.AddStopPoint, then hides the schedules
    /// window so it is out of the way of the plot.
    /// </summary>
    public void ScheduledShorelineTracingSequenceAddStopPoint()
    {
      SetActivityNotification("Add the Scheduled Shoreline Tracing Stop-Point", ActivityType.ShortDuration);
      IsScheduledShorelineTracingSequenceStarted = true;
      ClassSchedules.AddStopPoint = true;

      WndSchedules.Hide();
    }
    /// <summary>
    /// Because it is async void, the caller gets control back at the first await and cannot await
    /// it or catch its exceptions. It polls once a second until
    /// IsScheduledShorelineTracingSequenceStarted is cleared, for example by
    /// ScheduledShorelineTracingSequenceStop.
    /// </summary>
    public async void ScheduledShorelineTracingSequenceAppend()
    {
      SetActivityNotification("Scheduled Shoreline Tracing Sequence Started", ActivityType.ShortDuration);
      IsScheduledShorelineTracingSequenceStarted = true;
      while (IsScheduledShorelineTracingSequenceStarted)
      {
        await ClassGlobal.Delay("@D01.229",1000);
      }
      SetActivityNotification("", ActivityType.ShortDuration);
    }
    /// <summary>
    /// Clearing the flag lets the Append loop exit within about a second; that loop then clears the
    /// notification as well.
    /// </summary>
    public void ScheduledShorelineTracingSequenceStop()
    {
      IsScheduledShorelineTracingSequenceStarted = false;
      SetActivityNotification("", ActivityType.ShortDuration);
    }
    /// <summary>
    /// Draws a scan-line profile on the vertical canvas, then, if rectangle drawing is on, moves
    /// the scan rectangle over each left and then each right polygon point so each area is
    /// rendered. Errors inside the walk are rethrown to the outer catch, which stops the classifier
    /// and reports the failure.
    /// </summary>
    public async Task DrawScanlineProfile(ClassScanline scanline)
    {
      canvasVertical.Children.Clear();
      // A null scanline returns after the canvas is cleared, which skips the final reset of
      // ShouldTerminate and ScanClear.
      if (scanline == null) return;

      DrawViewCenter();

      byte stepSize = ClassData.GetClassifierStepSize();
      short xScanlineOrigin = WndCalibrationSettings.PlotXO;
      short yScanlineOrigin = WndCalibrationSettings.PlotYO;
      double scanXO = WndCalibrationSettings.ScanXO;
      // The origin sits one step above the centre: with centerY 400, step size 8 and PlotYO 0, y0
      // is 392. x0 adds ScanXO and PlotXO to centerX.
      double scanYO = -1 * stepSize;

      double x0 = centerX + scanXO + xScanlineOrigin;
      double y0 = centerY + scanYO + yScanlineOrigin;
      try
      {
        ClassScanlines.GetPolyPoints(scanline, x0, y0, xScanlineOrigin, yScanlineOrigin);
      }
      catch (Exception ex)
      {
        Log.Write(true, "@E01.230", ex.Message);
        // A failure to build the polygon points sets ShouldTerminate, so drawing is skipped and
        // only the cleanup at the end runs.
        ShouldTerminate = true;
      }

      if (!ShouldTerminate)
      {
        if (DrawScanlinePoints(scanline))
        {
          if (ClassScanlines.DrawScanlineRectangle)
          {
            try
            {
              ViewRenderedCanvas(RenderType.Overlay);
              SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);

              // Collect the pixels and create a sample image. 
              for (int i = 0; i < scanline.PolyPointsL.Count; ++i)
              {
                // The flag is checked before each point, so a terminate request stops the walk
                // between rectangles.
                if (ShouldTerminate) break;
                try
                {
                  Point pt = scanline.PolyPointsL[i];
                  SetScanR(pt.X, pt.Y);
                  ScanAdd(ScanR);
                  AwaitRenderUpdate();
                  await ShouldDelayScan();
                }
                catch (Exception ex)
                {
                  wndRenderCanvas.Hide();
                  // Hides the render window and rethrows with context, so the outer catch stops
                  // the classifier and reports the failure once.
                  throw new Exception("CreateSampleImage: " + ex.Message + ".");
                }
              }
              for (int i = 0; i < scanline.PolyPointsR.Count; ++i)
              {
                if (ShouldTerminate) break;
                try
                {
                  Point pt = scanline.PolyPointsR[i];
                  SetScanR(pt.X, pt.Y);
                  ScanAdd(ScanR);
                  AwaitRenderUpdate();
                  await ShouldDelayScan();
                }
                catch (Exception ex)
                {
                  wndRenderCanvas.Hide();
                  throw new Exception("CreateSampleImage: " + ex.Message + ".");
                }
              }
              ScanClear();
              AwaitRenderUpdate();
            }

            catch (Exception ex)
            {
              await ClassifierStop();
              string s = "Could not create the scan-line sample image. " + ex.Message;
              if (ClassData.IsClassifying)
              {
                WndClassifier.SetProgress(s);
              }
              wndRenderCanvas.Hide();
              await ClassGlobal.Delay("@D01.231",100);
              Focus();
              // The modal dialog is skipped during scheduled tracing, because ShowDialog would
              // block until a person closed it.
              if (!ClassSchedules.IsTracing)
              {
                new WndNotify("Error: Image Classifier", s, true, true) { Owner = this }.ShowDialog();
              }
              ShouldTerminate = true;
            }
          }
        }
      }
      // This cleanup clears the terminate flag, so a request to stop affects only the current
      // profile and the next call starts fresh.
      canvasVertical.Children.Clear();
      ShouldTerminate = false;
      ScanClear();
    }
    /// <summary>
    /// Returns true only when the user answers Yes for UpdateNotRequired or UpdateCompleted. Those
    /// paths clear and save ShouldUpdate1To2 and restart into the "Calibration" session. Every
    /// other answer or status sets the flag to true without saving and returns false.
    /// </summary>
    public async Task<bool> RecordUpdateCompleted(UPDATESTATUS updateStatus)
    {
      // UpdateNotRequired means the selected folder was judged not to need updating; only a
      // 'Yes' clears the update flag, saves it and restarts.
      if (updateStatus == UPDATESTATUS.UpdateNotRequired)
      {
        // A version-2 document folder already exists
        if (MB.Yes(this, $"You selected the version-2 document folder.\r\n\r\n"
          + $"You determined that an update is not required.\r\n\r\n"
          + $"Select 'Yes': Use the selected folder.\r\n\r\nSelect 'No': Reselect the folder."
          , "Verify: The Shoreline Tracer 2 document folder"))
        {
          DefaultSettings.ShouldUpdate1To2 = false;
          DefaultSettings.Save();
          await RestartShorelineTracer(session: "Calibration");
          return true;
        }
        else
        {
          DefaultSettings.ShouldUpdate1To2 = true;
          return false;
        }
      }
      else if (updateStatus == UPDATESTATUS.UpdateCompleted)
      {
        if (MB.Yes(this, "Select 'Yes': You do not need to update or, you have successfully updated from the version-1."
          + "\r\n\r\nSelect 'No': You want to redo the update.\r\n\r\nTo redo the update, refer to the help topics."
          , "Verify: The Shoreline Tracer document folder is ready"))
        {
          DefaultSettings.ShouldUpdate1To2 = false;
          DefaultSettings.Save();
          await RestartShorelineTracer(session: "Calibration");
          return true;
        }
        else
        {
          DefaultSettings.ShouldUpdate1To2 = true;
          return false;
        }
      }
      // Any other status is treated as still needing the update.
      DefaultSettings.ShouldUpdate1To2 = true;
      return false;
    }
    public async Task RestartShorelineTracer(string session)
    {
      // The executable is looked for in the folder of the running program, taken from the first
      // command-line argument.
      string appName = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) + "\\Shoreline Tracer.exe";
      if (File.Exists(appName))
      {
        // A failure while saving or writing the startup data aborts before launch, leaving this
        // instance running. A launch failure, by contrast, re-shows the window and reports the
        // error but still proceeds to Shutdown.
        try
        {
          try
          {
            // The session's data, trace and settings are saved as a close saves them, once the window
            // is ready; the start-up's update and folder prompts come before its bounds are set.
            if (IsReady) await ShouldSaveSettings();

            // The settings go first, as the shutdown below saves none: the new start reads the mode
            // the documents window set from them.
            DefaultSettings.Save();

            // The session name is written to the document folder so the new process starts in that
            // session.
            ClassSession.WriteStartupData(ClassGlobal.GetDocumentFolder(), session);
          }
          catch (Exception ex)
          {
            MB.OK(this, $"Session '{session}'\r\n" + ex.Message, "Could not restart the Shoreline Tracer session");
            return;
          }
          try
          {
            Process.Start(appName); // start "Shoreline Tracer.exe
          }
          catch (Exception ex)
          {
            Show();
            Activate();
            MB.OK(this, ex.Message, "Could not start the Shoreline Tracer");
          }
          // This is reached whether or not Process.Start succeeded.
          await Shutdown();
        }
        catch (Exception ex)
        {
          MB.OK(this, ex.Message, "Could not restart the Shoreline Tracer");
        }
      }
      else
      {
        MB.OK(this, $"Could not find the file:\r\n\r\n'{appName}'", "Could not restart the Shoreline Tracer");
      }
    }
    /// <summary>
    /// Centres the plot on a canvas point. The point is converted to a world pixel, and positions
    /// outside 0..MaximumPixels are ignored. The tile and the pixel within that tile are derived
    /// from it, and that pixel position is shown in tilexy.
    /// </summary>
    public void SetPlotCenterXY(double X, double Y)
    {
      double px = GetWorldPointX(X);
      double py = GetWorldPointY(Y);
      px = GetMod(px);
      if (px < 0 || px > MP.MaximumPixels || py < 0 || py > MP.MaximumPixels)
      {
        return;
      }

      double tilex = px / 256;
      double tiley = py / 256;

      ClassCoordinate ctr = ClassTiles.TileToWorldPos(tilex, tiley, MP.Scale);
      double lon = ctr.lon;
      double lat = ctr.lat;

      // The fractional part of the tile coordinate gives the pixel inside the tile; for example, a
      // world x of 1000 gives tile 3.90625 and pixel (int)(256 × 0.90625) = 232.
      int x = (int)(256 * (tilex - (int)tilex));
      int y = (int)(256 * (tiley - (int)tiley));

      // Both values already lie in 0..255, so the modulo and the byte casts keep them unchanged.
      byte XX = (byte)(x % 256);
      byte YY = (byte)(y % 256);

      tilexy.Text = $"({XX},{YY})";

      ShouldTerminate = false;
      SetPlotCenter(lat, lon);
    }
    public void SetTraceShoreline(string text = "")
    {
      // Null, empty or whitespace-only text all clear the notification.
      if (string.IsNullOrWhiteSpace(text))
      {
        SetActivityNotification("", ActivityType.ShortDuration);
      }
      else
      {
        SetActivityNotification(text, ActivityType.ShortDuration);
      }
    }
    /// <summary>
    /// Sets and saves the update flag before restarting, so the new process starts with the 1-to-2
    /// update step, with an empty session name.
    /// </summary>
    public async Task ShouldUpdateVersion2()
    {
      DefaultSettings.ShouldUpdate1To2 = true;
      DefaultSettings.Save();
      await RestartShorelineTracer(session: "");
    }
    public void RenderCanvas(string canvas)
    {
      // The match is case-sensitive, and a name not listed here does nothing, as there is no
      // default case.
      switch (canvas)
      {
        case "Tiles":
          ViewRenderedCanvas(RenderType.Tiles);
          break;
        case "Shorelines":
          ViewRenderedCanvas(RenderType.Shorelines);
          break;
        case "Package":
          ViewRenderedCanvas(RenderType.Package);
          break;
        case "Overlay":
          ViewRenderedCanvas(RenderType.Overlay);
          break;
        case "Vertical":
          ViewRenderedCanvas(RenderType.Vertical);
          break;
        case "Scan":
          ViewRenderedCanvas(RenderType.Scan);
          break;
        case "None":
          ViewRenderedCanvas(RenderType.None);
          break;
      }
    }
    /// <summary>
    /// Any exception is swallowed, and a null bitmap leaves the magnifier showing its previous
    /// image.
    /// </summary>
    public void UpdateImageMagnifier()
    {
      try
      {
        CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);
        if (croppedBitmap != null)
        {
          wndImageMagnifier.ShowImage(croppedBitmap);
        }
      }
      catch
      {
        // ignore
      }
    }
    /// <summary>
    /// The classifier window is always hidden, and the macro-model window is toggled between shown
    /// and hidden.
    /// </summary>
    public void TrainMacroModel()
    {
      WndClassifier.Hide();
      if (WndTrainMacroModel.IsVisible)
      {
        WndTrainMacroModel.Hide();
      }
      else
      {
        WndTrainMacroModel.Show();
        WndTrainMacroModel.Activate();
      }
    }
    /// <summary>
    /// Captures a single reference image at the current centre and returns a map from its file path
    /// to the canvas centre. A null bitmap or a failed save sets ShouldTerminate and returns what
    /// has been collected so far. Other errors stop the classifier and are rethrown with context.
    /// </summary>
    public async Task<Dictionary<string, Point>> GetMacroModelReferenceImage(string macroModelImageFolder)
    {
      Dictionary<string, Point> macroModelImageFiles = new Dictionary<string, Point>();
      double CenterY = centerY;
      bool failed = false;
      try
      {
        nL = 0; nW = 0;

        SetStatus("Creating the reference shoreline images . . .");
        {
          try
          {
            SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
            SetScanR(centerX, centerY);
            // The render wait and scan delay happen only when ShowScanR reports true.
            if (ShowScanR())
            {
              AwaitRenderUpdate();
              await ShouldDelayScan();
            }
            double lat, lon;
            GetPlotCenter(out lat, out lon);
            // Negative angles are moved into 0..359 once; for example, −30 becomes 330, and D3
            // formats it as "A330".
            int angle = (int)rotateTransform.Angle;
            if (angle < 0)
            {
              angle += 360;
            }
            string s = $"Macro-Image A{angle:D3} ({lat:F6},{lon:F6})";
            string macroModelImage = macroModelImageFolder + "\\" + s + ".png";
            CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);
            wndImageMagnifier.SetDescription(s, WndTrainer.IMAGETYPE.None);
            if (croppedBitmap == null)
            {
              Log.Write(true,"@E01.232", "GetMacroModelImages: The croppedBitmap is empty.");
              ShouldTerminate = true;
              return macroModelImageFiles;
            }
            if (!await SaveImage(croppedBitmap, macroModelImage, false))
            {
              Log.Write(true,"@E01.233", "GetMacroModelImages: Could not save the croppedBitmap.");
              ShouldTerminate = true;
              return macroModelImageFiles;
            }
            else
            {
              macroModelImageFiles.Add(macroModelImage, new Point(centerX, centerY));
            }
            return macroModelImageFiles;
          }
          catch (Exception ex)
          {
            throw new Exception("CreateSampleImage: " + ex.Message);  
          }
        }
      }
      catch (Exception ex)
      {
        failed = true;
        Focus();
        await ClassifierStop();
        string s = "Could not create the reference shoreline macro-image.\r\n" + ex.Message;
        if (ClassData.IsClassifying)
        {
          WndClassifier.SetProgress(s);
        }
        throw new Exception(s);
      }
      finally
      {
        // centerY is restored from the copy taken at entry on every non-throwing exit, early
        // returns included.
        if (!failed)
        {
          centerY = CenterY;
        }
      }
    }
    /// <summary>
    /// Captures MINSTEPS + 1 images: the first at the current centre, then one after each move of
    /// STEPSIZE pixels along the view's vertical axis. Step sizes outside 4..32 and minimum steps
    /// outside 10..32 throw. The original centre is restored and redrawn on every non-throwing
    /// exit.
    /// </summary>
    public async Task<Dictionary<string, Point>> GetMacroModelImages(string macroModelImageFolder)
    {
      Dictionary<string, Point> macroModelImageFiles = new Dictionary<string, Point>();
      GetPlotCenter(out double cLat, out double cLon);
      bool failed = false;
      try
      {
        nL = 0; nW = 0;
        SetStatus("Creating the reference shoreline images . . .");
        {
          try
          {
            SetScanR(centerX, centerY);
            SetScanSizeR(ClassData.ScanWidth, ClassData.ScanHeight);
            ShowScanR();
            await ShouldDelayScan();

            string minSteps = WndFindMacroModels.tbMinSteps.Text.Trim();
            string stepSize = WndFindMacroModels.tbStepSize.Text.Trim();
            double angle = rotateTransform.Angle;
            int Angle = (int)angle;
            if (Angle < 0)
            {
              Angle += 360;
            }

            byte STEPSIZE;
            if (byte.TryParse(stepSize, out STEPSIZE) && 4 <= STEPSIZE && STEPSIZE <= 32)
            {
              byte MINSTEPS;
              if (byte.TryParse(minSteps, out MINSTEPS) && 10 <= MINSTEPS && MINSTEPS <= 32)
              {
                // The bound is inclusive, so a minimum of 10 steps yields 11 images.
                for (int nSteps = 0; nSteps <= MINSTEPS; ++nSteps)
                {
                  if(ShouldTerminate)
                  {
                    return macroModelImageFiles;
                  }
                  if (nSteps > 0)
                  {// move the vertical view
                    try
                    {
                      // The point STEPSIZE pixels above the centre is rotated by the negative view
                      // angle about the centre, so the move follows the rotated view's up
                      // direction. At angle 0 it is simply (centerX, centerY − STEPSIZE).
                      Point pt = new RotateTransform(-rotateTransform.Angle, centerX, centerY).Transform(new Point(centerX, centerY - STEPSIZE));
                      if (!GetTileXYfromWorldPoint(pt, out double x, out double y))
                      {
                        return macroModelImageFiles;// error
                      }
                      ClassCoordinate coord = ClassTiles.TileToWorldPos(x, y, MP.Scale);
                      await CenterRedrawAsync(coord.lat, coord.lon);
                    }
                    catch (Exception ex)
                    {
                      // A failed move is only logged, and the image is then taken at the unchanged
                      // centre. That repeats the previous file name, so Dictionary.Add throws and
                      // the outer catch reports the error.
                      Log.Write(true,"@E01.234", "Plot_MouseLeftButtonDown.ManuallySelectShoreline " + ex.Message);
                    }
                  }
                  GetPlotCenter(out double lat, out double lon);
                  string s = $"Macro-Image A{Angle:D3} ({lat:F6},{lon:F6})";
                  string macroModelImage = macroModelImageFolder + "\\" + s + ".png";
                  CroppedBitmap croppedBitmap = RenderScannedImage(iScanR);
                  if (croppedBitmap == null)
                  {
                    Log.Write(true,"@E01.235", "GetMacroModelImages: The croppedBitmap is empty.");
                    ShouldTerminate = true;
                    return macroModelImageFiles;
                  }
                  wndImageMagnifier.Show();
                  // The cast selects the CroppedBitmap overload; the magnifier is blanked before
                  // the new description and image are set.
                  wndImageMagnifier.ShowImage((CroppedBitmap)null);
                  wndImageMagnifier.SetDescription(s, WndTrainer.IMAGETYPE.None);
                  wndImageMagnifier.ShowImage(croppedBitmap);
                  AwaitRenderUpdate();
                  if (!await SaveImage(croppedBitmap, macroModelImage,false))
                  {
                    Log.Write(true,"@E01.236", "GetMacroModelImages: Could not save the croppedBitmap.");
                    ShouldTerminate = true;
                    return macroModelImageFiles;
                  }
                  macroModelImageFiles.Add(macroModelImage, new Point(centerX, centerY));
                }
                return macroModelImageFiles;
              }
              throw new Exception("Invalid min-steps: '" + minSteps + "'");
            }
            throw new Exception("Invalid step-size: '" + stepSize + "'");
          }
          catch (Exception ex)
          {
            throw new Exception("CreateSampleImage: " + ex.Message);
          }
        }
      }
      catch (Exception ex)
      {
        failed = true;
        Focus();
        await ClassifierStop();
        string s = "Could not create the reference shoreline macro-image.\r\n" + ex.Message;
        if (ClassData.IsClassifying)
        {
          WndClassifier.SetProgress(s);
        }
        throw new Exception(s);
      }
      finally
      {
        // Early returns also count as success here, so the scan and magnifier are cleared and the
        // centre saved at entry is restored and redrawn.
        if (!failed)
        {
          ScanClear();
          wndImageMagnifier.Hide();
          SetPlotCenter(cLat,cLon);
          await RedrawAllAsync();
        }
      }
    }
  }
}
