/*
 * Redraws the main window's layered canvases (tiles, overlay, shorelines, package, vertical, scan)
 * from the current map position and menu settings. Redraw clears the layers and checks the
 * document folder. On a full redraw it refreshes DrawingData.Tiles and repaints the background,
 * world square and cached tile images into canvasTiles. It then adds the overlay layers in a fixed
 * order. Its finally block restores the UI, renders the result and updates the magnifier.
 * IsDrawing serves as the re-entry lock, while textY and newTextLine carry the vertical stacking
 * of "not found" labels from one tile layer to the next.
 */
using Shoreline_Tracer.Classes;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Shoreline_Tracer
{
  public partial class MainWindow : Window
  {
    private async Task Redraw(bool RedrawAll)
    {
      // A call that arrives while a draw, resize, shutdown or cancel is in progress returns here
      // without touching any UI state, so overlapping redraws are dropped rather than queued.
      if (IsDrawing || IsResizing || ShouldTerminate || IsCancelled())
      {
        return;
      }

      // When IsReady is not true nothing is drawn and IsDrawing stays unchanged.
      if (IsReady == true)
      {
        try
        {
          // Set first inside the try, so every early return below still passes through the finally
          // block that clears it again.
          IsDrawing = true;

          bnR.IsEnabled = false;
          bnR.Background = Brushes.Pink;

          // All layers stay hidden while they are rebuilt; the finally block makes them visible
          // again on every exit path, including the early returns.
          canvasShorelines.Visibility = Visibility.Hidden;
          canvasVertical.Visibility = Visibility.Hidden;
          canvasPackage.Visibility = Visibility.Hidden;
          canvasOverlay.Visibility = Visibility.Hidden;
          canvasTiles.Visibility = Visibility.Hidden;
          canvasScan.Visibility = Visibility.Hidden;

          canvasShorelines.Children.Clear();
          canvasVertical.Children.Clear();
          canvasPackage.Children.Clear();
          canvasOverlay.Children.Clear();
          ScanClear();
          cbTZ.IsEnabled = false;

          try
          {
            // Returning here still runs the finally block, so the canvases reappear empty. An
            // exception thrown by the folder checks is only logged, and drawing continues.
            if (string.IsNullOrWhiteSpace(ClassGlobal.GetDocumentFolder()) == true)
            {
              SetStatus("The 'Shoreline Tracer' required document folder is undefined.");
              return;
            }

            if (Directory.Exists(ClassGlobal.GetDocumentFolder()) == false)
            {
              SetStatus("Could not find the 'Shoreline Tracer' document folder: " + ClassGlobal.GetDocumentFolder());
              return;
            }
          }
          catch (Exception e)
          {
            Log.Write(true, "@E01.016", e.Message);
          }

          // Re-read on every redraw so that a changed setting shows without restarting; the tile
          // labels below build their brushes from this colour.
          TileRectangleColor = settings.GetColor("TileRectangleColor", Colors.Red);

          if (ShouldTerminate == true)
          {
            return ;
          }

          // While ZR is set and the left button is held, only the mouse items are drawn. The other
          // layers were already cleared above, so they stay empty until the next redraw after the
          // button is released.
          if (ZR == true && Mouse.LeftButton == MouseButtonState.Pressed)
          {
            DrawMouseItems();
            return;
          }

          if (ShouldTerminate == true)
          {
            return;
          }

          if (WndCalibrationSettings.IsVisible == true && ClassCalibration.ShowScanR == true)
          {
            // With the origin locked, the scan rectangle is centred on centerX/centerY, truncated
            // to whole pixels: width 300, height 200 and centre (640, 360) give X = 490, Y = 260.
            if (ClassCalibration.Is00Locked == true)
            {
              iScanR.X = (int)(centerX - (iScanR.Width / 2));
              iScanR.Y = (int)(centerY - (iScanR.Height / 2));
            }

            ShowScanR();
          }

          // Tile images and the world background are rebuilt only on a full
          // redraw. Otherwise the canvasTiles children from the last full redraw are kept.
          if (RedrawAll == true)
          {
            // Resetting the parameter changes only this call's copy.
            RedrawAll = false;

            try
            {
              // If the tile list cannot be rebuilt, the whole redraw stops here; the finally block
              // still restores the UI.
              DrawingData.Update(MP, canvasTiles);
            }
            catch (Exception e)
            {
              Log.Write(true, "@E01.017", e.Message);
              return;
            }

            // canvasTiles stacks its children in the order they are added, so the view background
            // goes first, the world square on top of it, and the tile layers from DrawSequence
            // last.
            DrawClear();
            DrawWorld();
            DrawSequence();

            if (ShouldTerminate == true)
            {
              return;
            }
          }

          // Runs on every redraw, after the full-redraw block, so the image is placed above any
          // tiles added in this pass.
          DrawGeoReferencedImage();

          if (menuTileShowRectangles.IsChecked == true && DrawingData.Tiles.Count > 0)
          {
            try
            {
              // Bounding box of the tiles' top-left corners in canvas pixels.
              double MinX = double.MaxValue;
              double MinY = double.MaxValue;
              double MaxX = double.MinValue;
              double MaxY = double.MinValue;

              foreach (ClassTile tile in DrawingData.Tiles)
              {
                if (ShouldTerminate == true)
                {
                  return;
                }

                if (MinX > tile.X)
                {
                  MinX = tile.X;
                }

                if (MaxX < tile.X)
                {
                  MaxX = tile.X;
                }

                if (MinY > tile.Y)
                {
                  MinY = tile.Y;
                }

                if (MaxY < tile.Y)
                {
                  MaxY = tile.Y;
                }
              }

              // Tiles are 256 px tall, so this extends the grid to the bottom edge of the last
              // tile row.
              MaxY = MaxY + 256;

              // Steps back by whole tiles until MinX is at or left of zero, which keeps the grid
              // on tile boundaries while starting it at the canvas edge: 300 becomes 44 and then
              // -212.
              while (MinX > 0)
              {
                MinX = MinX - 256;
              }

              double x;

              // One vertical line every 256 px up to the canvas width; each spans from MinY to the
              // bottom of the last tile row.
              for (x = MinX; x < canvasTiles.ActualWidth; x = x + 256)
              {
                Line Line = new()
                {
                  X1 = 0,
                  X2 = 0,
                  Y1 = 0,
                  Y2 = MaxY - MinY,
                  StrokeThickness = 1,
                  Stroke = TileRectangleBrush
                };

                Canvas.SetLeft(Line, x);
                Canvas.SetTop(Line, MinY);
                canvasOverlay.Children.Add(Line);
              }

              // Horizontal lines start at MinX, which may lie up to a tile left of zero, so their
              // length is the canvas width plus 256 to still reach the right edge.
              for (double y = MinY; y <= MaxY; y = y + 256)
              {
                Line Line = new()
                {
                  X1 = 0,
                  X2 = canvasTiles.ActualWidth + 256,
                  Y1 = 0,
                  Y2 = 0,
                  StrokeThickness = 1,
                  Stroke = TileRectangleBrush
                };

                Canvas.SetLeft(Line, MinX);
                Canvas.SetTop(Line, y);
                canvasOverlay.Children.Add(Line);
              }
            }
            catch (Exception e)
            {
              Log.Write(true, "@E01.018", e.Message);
              return;
            }
          }

          if (menuTileShowIndexes.IsChecked == true)
          {
            try
            {
              byte Scale = MP.Scale;

              foreach (ClassTile tile in DrawingData.Tiles)
              {
                if (ShouldTerminate == true)
                {
                  return;
                }

                // Scale 12, TX 2048, TY 1360 give the label "12z 2048x 1360y".
                string Text = Scale + "z " + tile.TX + "x " + tile.TY + "y";

                TextBlock TextBlock = new()
                {
                  Text = Text,
                  Foreground = new SolidColorBrush(TileRectangleColor)
                };

                Canvas.SetLeft(TextBlock, tile.X + 4);
                Canvas.SetTop(TextBlock, tile.Y);
                canvasOverlay.Children.Add(TextBlock);
                newTextLine = true;
              }
            }
            catch (Exception e)
            {
              Log.Write(true, "@E01.019", e.Message);
              return;
            }
          }

          if (settings.GetBool("TileMarkCenter", false) == true)
          {
            try
            {
              foreach (ClassTile tile in DrawingData.Tiles)
              {
                if (ShouldTerminate == true)
                {
                  return;
                }

                // The centre of a 256 px tile is 128 px in; the two 12 px diagonals form an X
                // there. The line ends are given in canvas coordinates, so no
                // Canvas.SetLeft/SetTop is needed.
                float x = tile.X + 128;
                float y = tile.Y + 128;

                Line line = new()
                {
                  X1 = x - 6,
                  Y1 = y - 6,
                  X2 = x + 6,
                  Y2 = y + 6,
                  Stroke = TileRectangleBrush,
                  StrokeThickness = 1
                };

                canvasOverlay.Children.Add(line);

                line = new()
                {
                  X1 = x + 6,
                  Y1 = y - 6,
                  X2 = x - 6,
                   Y2 = y + 6,
                  Stroke = TileRectangleBrush,
                  StrokeThickness = 1
                };

                canvasOverlay.Children.Add(line);
              }
            }
            catch (Exception e)
            {
              Log.Write(true, "@E01.020", e.Message);
              return;
            }
          }

          if (ShouldTerminate == true)
          {
            return;
          }

          // Each of these adds to its own layer in this order, so within one canvas a later item
          // paints over earlier ones.
          DrawWorldCenter();
          DrawWorldRectangle();
          DrawViewCenter();
          DrawScaledTileLocations();
          DrawScannedTileLocations();
          DrawCalibrationRectangle();

          if (ClassScanlines.DrawScanline == true)
          {
            foreach (ClassScanline scanline in ClassScanlines.List)
            {
              DrawScanlinePoints(scanline);
            }
          }

          DrawScheduleStartPointSequence();
          DrawShorelineStartPointList();
          DrawShorelineStartPoint();
          DrawShorelineStopPoint();
          DrawAllScheduleShorelines();
          DrawReferenceOutline();
          DrawSharedReturnPaths();
          DrawTracedTrainingImageLocations();
          DrawTrainingImageLocations();
          DrawSampleLandShape();
          DrawShorelineCache();
          DrawPackage();

          if (menuDisplayTransparentTileLocations.IsChecked == true)
          {
            try
            {
              DrawScaledTileLocations(BadTransparentTiles.List);
            }
            catch
            {
            }
          }

          if (menuDisplaySolidColorTileLocations.IsChecked == true)
          {
            try
            {
              DrawScaledTileLocations(BadSolidColorTiles.List);
            }
            catch
            {
            }
          }

          if (menuDisplayBadTileLocations.IsChecked == true)
          {
            try
            {
              DrawScaledTileLocations(BadTiles.List);
            }
            catch
            {
            }
          }

          // When the CSV selection window is open with at least one file, those traces are drawn
          // instead of the single current trace.
          if (wndDrawSelectedCsvFiles.IsVisible == true && wndDrawSelectedCsvFiles.SelectedCsvFiles.Count > 0)
          {
            DrawShorelineTraces();
          }
          else
          {
            DrawShorelineTrace();
          }

          DrawModelEvaluationTrack();
          DrawDownloadTileLocation();
          DrawMouseItems();
        }
        catch (Exception e)
        {
          // Catches any failure in the drawing steps and logs it with the stack trace; exceptions
          // thrown inside the finally block are not covered here and reach the caller.
          Log.Write(true, "@E01.021", "Redraw: " + e.Message + "\r\n" + e.StackTrace);
        }
        finally
        {
          // Runs on every exit from the try, including the early returns, so the button, the
          // canvases and cbTZ are always re-enabled.
          bnR.Background = Brushes.LightGreen;
          bnR.IsEnabled = true;
          canvasScan.Visibility = Visibility.Visible;
          canvasTiles.Visibility = Visibility.Visible;
          canvasOverlay.Visibility = Visibility.Visible;
          canvasPackage.Visibility = Visibility.Visible;
          canvasVertical.Visibility = Visibility.Visible;
          canvasShorelines.Visibility = Visibility.Visible;
          cbTZ.IsEnabled = true;

          // IsDrawing is still true while this is awaited, so any Redraw started in the meantime
          // returns at the guard.
          if (WndClassifier.WndDrawTracingProgress.IsVisible == true)
          {
            await WndClassifier.WndDrawTracingProgress.Update(true);
          }

          DrawSelectedTileRectangle();
          ViewRenderedCanvas(RenderType.Tiles);

          if (WndCalibrationSettings.IsVisible == true && wndImageMagnifier.IsVisible == true)
          {
            // Crops the scanned region under the scan rectangle; when the result is null, the
            // magnifier is left as it was.
            CroppedBitmap ImageSource = RenderScannedImage(iScanR.X, iScanR.Y, iScanR.Width, iScanR.Height);

            if (ImageSource != null)
            {
              if (WndCalibrationSettings.IsRotated == true)
              {
                wndImageMagnifier.SetDescription("The rotated calibration image", WndTrainer.IMAGETYPE.None);
              }
              else
              {
                wndImageMagnifier.SetDescription("Calibration settings image", WndTrainer.IMAGETYPE.None);
              }

              wndImageMagnifier.ShowImage(ImageSource);
              // The pause happens before IsDrawing is cleared, so redraws stay blocked for the
              // whole delay.
              await ClassGlobal.Delay("@D01.022", (int)ClassCalibration.DrawScanRectangleDelay);
            }
          }

          // Last step, after every await in the finally block, so the lock covers the progress
          // update and the magnifier pause.
          IsDrawing = false;
        }
      }
    }

    /// <summary>
    /// Requests a full redraw. Redraw's own catch covers only its try body, so this catch picks up
    /// exceptions raised in Redraw's finally block, such as from the awaited progress update.
    /// </summary>
    private async Task RedrawAll()
    {
      try
      {
        await Redraw(true);
      }
      catch (Exception e)
      {
        Log.Write(true, "@E01.023", "RedrawAll: " + e.Message);
      }
    }

    /// <summary>
    /// Draws the tile-map layers checked to draw, in sequence order. A later item paints over
    /// earlier ones, so list order gives the stacking order.
    /// </summary>
    private void DrawSequence()
    {
      foreach (ClassDrawingSequenceItem i in DrawingSequence.ObservableCollection)
      {
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        // Only checked items of the ImageTileCache type are drawn; all other file types in the
        // sequence are skipped.
        if (i.Draw == true && i.FileType == Classes.FILETYPE.ImageTileCache)
        {
          DrawImageTile(i);
        }
      }
    }

    /// <summary>
    /// Resets the per-pass label offset, empties the tile, shoreline and package canvases, paints
    /// the view background and prepares renderedCanvas; any exception is logged and not rethrown.
    /// </summary>
    private void DrawClear()
    {
      try
      {
        // "Not found" labels of the first tile layer start 20 px below each tile's top, and
        // DrawImageTile moves later layers down in 20 px steps.
        textY = 20;

        canvasShorelines.Children.Clear();
        canvasPackage.Children.Clear();
        canvasTiles.Children.Clear();

        // Stopping here leaves the cleared canvases empty until the next full redraw.
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        try
        {
          Brush Brush = new SolidColorBrush(settings.GetColor("ViewBackgroundColor", Colors.LightGray));

          Rectangle Rectangle = new()
          {
            Height = canvasTiles.ActualHeight,
            Width = canvasTiles.ActualWidth,
            Fill = Brush
          };

          Canvas.SetTop(Rectangle, 0);
          Canvas.SetLeft(Rectangle, 0);
          canvasTiles.Children.Add(Rectangle);

          // The render target is made on the first full redraw and recreated only when the canvas
          // size in whole pixels has changed. Otherwise the existing bitmap is cleared and reused.
          if (renderedCanvas == null || renderedCanvas.Width != (int)canvasTiles.ActualWidth || renderedCanvas.Height != (int)canvasTiles.ActualHeight)
          {
            // At 96 dpi one bitmap pixel equals one device-independent unit, so the bitmap matches
            // the canvas size in whole pixels.
            renderedCanvas = new RenderTargetBitmap((int)canvasTiles.ActualWidth, (int)canvasTiles.ActualHeight, 96, 96, PixelFormats.Default);
          }

          renderedCanvas.Clear();
          // At this point canvasTiles holds only the background rectangle, so that is what the
          // bitmap captures.
          renderedCanvas.Render(canvasTiles);
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.024", e.Message);
        }
      }
      catch (Exception e)
      {
        Log.Write(true, "@E01.025", e.Message);
      }
    }

    /// <summary>
    /// Draws the whole world as one square of MP.MaximumPixels per side. The view-centre values
    /// serve as the canvas position of the world's top-left corner, the same offset
    /// DrawGeoReferencedImage adds to 256 × tile position.
    /// </summary>
    private void DrawWorld()
    {
      if (menuWorldShowBackground.IsChecked == true)
      {
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        try
        {
          double Size = MP.MaximumPixels;
          double X = DrawingData.GetViewCenterX();
          double Y = DrawingData.GetViewCenterY();

          Brush Brush = new SolidColorBrush(settings.GetColor("WorldBackgroundColor", Colors.LightGray));

          Rectangle Rectangle = new()
          {
            Width = Size,
            Height = Size,
            Fill = Brush
          };

          Canvas.SetLeft(Rectangle, X);
          Canvas.SetTop(Rectangle, Y);
          canvasTiles.Children.Add(Rectangle);
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.026", e.Message);
        }
      }
    }

    /// <summary>
    /// Adds one tile layer to canvasTiles by loading each visible tile's PNG from the cache folder
    /// at i.FilePath for the current scale. Tiles entirely outside the canvas are skipped, and a
    /// tile whose file is missing gets an optional "... not found" label on the overlay. When tiles
    /// are hidden from the menu, the attribution button is hidden and nothing is drawn. A layer
    /// whose folder is empty or missing is skipped silently.
    /// </summary>
    private void DrawImageTile(ClassDrawingSequenceItem i)
    {
      if (ShouldTerminate == true || IsCancelled() == true)
      {
        return;
      }

      if (menuTilesHide.IsChecked == true)
      {
        bnAttribution.Visibility = Visibility.Hidden;
        return;
      }

      string TextBlockText;
      byte Scale = MP.Scale;

      // Reset per layer so that textY moves down only after a layer that actually printed a label.
      newTextLine = false;

      if (string.IsNullOrWhiteSpace(i.FilePath) == true)
      {
        return;
      }

      if (Directory.Exists(i.FilePath) == false)
      {
        return;
      }

      if (ShouldTerminate == true || IsCancelled() == true)
      {
        return;
      }

      try
      {
        BitmapImage bi;

        foreach (ClassTile tile in DrawingData.Tiles)
        {
          if (ShouldTerminate == true || IsCancelled() == true)
          {
            return;
          }

          try
          {
            bi = null;

            if (i.FileType == Classes.FILETYPE.ImageTileCache)
            {
              string FilePath;

              if (ShouldTerminate == true || IsCancelled() == true)
              {
                return;
              }

              // A tile covers 256 px from its X and Y. It is culled when it ends left of or above
              // zero, or starts past the right or bottom edge: X = -300 gives -44 and is skipped,
              // while X = -200 gives 56 and is drawn.
              if (tile.X + 256 < 0)
              {
                continue;
              }

              if (tile.Y + 256 < 0)
              {
                continue;
              }

              if (tile.X > canvasTiles.ActualWidth)
              {
                continue;
              }

              if (tile.Y > canvasTiles.ActualHeight)
              {
                continue;
              }

              FilePath = ClassTile.GetFilePath(i.FilePath, Scale, tile.TX, tile.TY, "png");

              if (File.Exists(FilePath) == true)
              {
                if (ShouldTerminate == true || IsCancelled() == true)
                {
                  return;
                }

                try
                {
                  bi = new BitmapImage();
                  bi.BeginInit();
                  // IgnoreImageCache reads the file again instead of reusing WPF's image cache, so
                  // a replaced tile shows its new content; OnLoad decodes the whole image during
                  // EndInit and then releases the file.
                  bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                  bi.CacheOption = BitmapCacheOption.OnLoad;
                  bi.UriSource = new Uri(FilePath);
                  bi.EndInit();

                  try
                  {
                    if (ShouldTerminate == true || IsCancelled() == true)
                    {
                      return;
                    }

                    // The image is one pixel larger than the 256 px tile step, so neighbouring
                    // tiles overlap by one pixel.
                    Image Image = new()
                    {
                      Width = 257,
                      Height = 257,
                      Opacity = i.Opacity,
                      Source = bi
                    };

                    Canvas.SetLeft(Image, tile.X);
                    Canvas.SetTop(Image, tile.Y);
                    canvasTiles.Children.Add(Image);
                  }
                  catch (Exception e)
                  {
                    Log.Write(true, "@E01.027", e.Message);
                    return;
                  }
                }
                catch (Exception e)
                {
                  // bi already holds the new object when EndInit throws, so a file that exists but
                  // fails to load is logged and gets no "not found" label.
                  Log.Write(true, "@E01.028", $"DrawImageTile: {e.Message}\r\n'{FilePath}'" );
                }
              }
            }
            else
            {
              continue;
            }

            // bi stays null only when the tile's file does not exist, because tiles outside the
            // canvas left the loop earlier.
            if (bi == null)
            {
              try
              {
                if (i.TNF == true)
                {
                  // Longer names are cut to their first 25 characters and trimmed, so a
                  // 30-character name shows as 25 characters or fewer, followed by " ... not
                  // found".
                  if (i.Name.Length <= 25)
                  {
                    TextBlockText = i.Name + " ... not found";
                  }
                  else
                  {
                    TextBlockText = i.Name[..25].Trim() + " ... not found";
                  }

                  TextBlock TextBlock = new()
                  {
                    Text = TextBlockText,
                    Foreground = new SolidColorBrush(TileRectangleColor)
                  };

                  Canvas.SetLeft(TextBlock, tile.X + 4);
                  // Adding textY stacks the labels of successive layers 20 px apart within the
                  // same tile, so they do not overlap.
                  Canvas.SetTop(TextBlock, tile.Y + textY);
                  canvasOverlay.Children.Add(TextBlock);
                  newTextLine = true;
                }
              }
              catch (Exception e)
              {
                Log.Write(true, "@E01.029", e.Message);
                return;
              }
            }
          }
          catch (Exception e)
          {
            Log.Write(true, "@E01.030", $"MainWindow.DrawTiles[1]: '{i.FilePath}\\{Scale}\\{tile.TX}\\{tile.TY}\\.png' {e.Message}");
            return;
          }
        }
      }
      catch (Exception e)
      {
        Log.Write(true, "@E01.031", "MainWindow.DrawTiles[2]: '" + i.FilePath + "'\r\n" + e.Message);
        return;
      }

      // After a layer that printed labels, the next layer's labels move 20 px further down.
      if (newTextLine == true)
      {
        textY = textY + 20;
      }
    }

    /// <summary>
    /// Outlines the world square with a 4 px stroke on a rectangle 8 px larger and moved 4 px up
    /// and left, so the outline extends 4 px past the world square on every side.
    /// </summary>
    private void DrawWorldRectangle()
    {
      if (menuWorldShowRectangle.IsChecked == true)
      {
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        try
        {
          double Size = MP.MaximumPixels;
          double X = DrawingData.GetViewCenterX();
          double Y = DrawingData.GetViewCenterY();

          Rectangle Rectangle1 = new()
          {
            Width = Size + 8,
            Height = Size + 8,
            Stroke = new SolidColorBrush(settings.GetColor("WorldRectangleColor", Colors.Black)),
            StrokeThickness = 4
          };

          Canvas.SetTop(Rectangle1, Y - 4);
          Canvas.SetLeft(Rectangle1, X - 4);
          canvasOverlay.Children.Add(Rectangle1);
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.032", e.Message);
        }
      }
    }

    /// <summary>
    /// Resizes the sample image for the current scale and places it on canvasTiles. Its NW and SE
    /// coordinates become fractional tile positions, times 256 plus the view offset; a tile
    /// position of 10.5 with vx = -2000 gives ix = 688. A red frame spanning both corners is added
    /// to the overlay.
    /// </summary>
    private void DrawGeoReferencedImage()
    {
      if (ClassSamples.SampleGeoReferencedImage != null)
      {
        ClassSamples.SampleGeoReferencedImage.Image.Source = ClassSamples.SampleGeoReferencedImage.ResizeImage(MP.Scale);

        ClassCoordinate nw = ClassSamples.SampleGeoReferencedImage.NW;
        ClassCoordinate se = ClassSamples.SampleGeoReferencedImage.SE;

        if (nw != null && se != null)
        {
          byte Scale = MP.Scale;

          ClassTilePosition tilePosition = ClassTiles.WorldToTilePos(nw.lat, nw.lon, Scale, false);

          double vx = DrawingData.GetViewCenterX();
          double vy = DrawingData.GetViewCenterY();

          double ix = 256d * tilePosition.X + vx;
          double iy = 256d * tilePosition.Y + vy;

          tilePosition = ClassTiles.WorldToTilePos(se.lat, se.lon, Scale, false);
          double sx = 256d * tilePosition.X + vx;
          double sy = 256d * tilePosition.Y + vy;

          double h = Math.Abs(iy - sy);
          double w = Math.Abs(sx - ix);

          Canvas.SetLeft(ClassSamples.SampleGeoReferencedImage.Image, ix);
          Canvas.SetTop(ClassSamples.SampleGeoReferencedImage.Image, iy);

          // The image object is kept across redraws. A full redraw removes it from canvasTiles, so
          // it is added again here; the check avoids adding it twice, which WPF rejects for an
          // element that is already a child of the panel.
          if (canvasTiles.Children.Contains(ClassSamples.SampleGeoReferencedImage.Image) == false)
          {
            canvasTiles.Children.Add(ClassSamples.SampleGeoReferencedImage.Image);
          }

          Rectangle Rectangle = new()
          {
            Stroke = new SolidColorBrush(Colors.Red),
            StrokeThickness = 3,
            Height = h,
            Width = w
          };

          canvasOverlay.Children.Add(Rectangle);

          Canvas.SetTop(Rectangle, iy);
          Canvas.SetLeft(Rectangle, ix);
        }
      }
    }

    /// <summary>
    /// Draws each set of problem tiles only when its menu item is checked and the set is non-empty;
    /// a cancel before any set stops the rest, and a failure in one set is logged without stopping
    /// the others.
    /// </summary>
    private void DrawScaledTileLocations()
    {
      if (menuDisplayTransparentTileLocations.IsChecked == true && BadTransparentTiles.Count() > 0)
      {
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        try
        {
          DrawScaledTileLocations(BadTransparentTiles.List);
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.033", e.Message);
        }
      }

      if (menuDisplaySolidColorTileLocations.IsChecked == true && BadSolidColorTiles.Count() > 0)
      {
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        try
        {
          DrawScaledTileLocations(BadSolidColorTiles.List);
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.034", e.Message);
        }
      }

      if (menuDisplayBadTileLocations.IsChecked == true && BadTiles.Count() > 0)
      {
        if (ShouldTerminate == true || IsCancelled() == true)
        {
          return;
        }

        try
        {
          DrawScaledTileLocations(BadTiles.List);
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.035", e.Message);
        }
      }
    }

    /// <summary>
    /// Moves the single reusable selectedTileRectangle onto the tile matching
    /// ClassTiles.SelectedTileX/Y and stops at the first match. Redraw clears canvasOverlay on each
    /// pass and calls this from its finally block, so the rectangle is added again after every
    /// redraw. If the selected tile is not among the current tiles, the rectangle is not added.
    /// </summary>
    private void DrawSelectedTileRectangle()
    {
      if (menuSelectTileRectangles.IsChecked == true || WndReviewTilesNotFoundLocations.IsVisible == true)
      {
        try
        {
          foreach (ClassTile tile in DrawingData.Tiles)
          {
            if (ShouldTerminate == true || IsCancelled() == true)
            {
              return;
            }

            if (selectedTileRectangle != null && tile.TX == ClassTiles.SelectedTileX && tile.TY == ClassTiles.SelectedTileY)
            {
              selectedTileRectangle.Stroke = TileRectangleBrush;
              double Thickness = selectedTileRectangle.StrokeThickness;
              // The rectangle is moved up and left by its stroke thickness: with thickness 3 at
              // tile.X = 512 its left edge is 509.
              Canvas.SetLeft(selectedTileRectangle, tile.X - Thickness);
              Canvas.SetTop(selectedTileRectangle, tile.Y - Thickness);

              if (canvasOverlay.Children.Contains(selectedTileRectangle) == false)
              {
                canvasOverlay.Children.Add(selectedTileRectangle);
              }

              break;
            }
          }
        }
        catch (Exception e)
        {
          Log.Write(true, "@E01.036", e.Message);
        }
      }
    }
  }
}
