/*
 * Runs the classifier window's scanning work: it checks the typed scan-line offsets, picks and
 * loads a scan-line profile, stops evaluation, test and tracing runs, and classifies images with
 * the shared predictionEngine. ClassifySampleImages turns each scanned image into a "label | angle
 * | (lat,lon) | score" string, and EvaluateClassifierResult parses that same format back into
 * label counts. Both count W, S and L labels through ref counters and stop early once the counts
 * show a water-to-land change. ShouldTerminate is the shared stop flag: StopClassifier and
 * ClassifyTrainingImages(true) set it, and the classify loops check it. ClassifyTrainingImages
 * reruns the model over the labelled training folders and reports mismatches as errors and low
 * scores as warnings.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.ML;
using Microsoft.Web.WebView2.Core;
using Shoreline_Tracer_Library;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace Shoreline_Tracer.Windows
  {
  /// <summary>Shoreline Tracer Image Classifier window.</summary>
  public partial class WndClassifier : Window
    { 
    #region Evaluate
    /// <summary>
    /// Stops a running model evaluation and puts the trainer button and classifying flag back.
    /// StopTestScanModelBusy guards against reentry, so a second call made while the first is still
    /// awaiting returns at once.
    /// </summary>
    private async Task EvaluateModelStop()
      {
      if (StopTestScanModelBusy) return;
      StopTestScanModelBusy = true;

      // When no evaluation has started, only the busy flag is set and cleared.
      if (EvaluateModelStarted) 
        {
        await MainWindow.Object.EvaluateModelStop();
        
        bnSwitchToTrainer.IsEnabled = true;
        
        ClassData.IsClassifying = false;
        EvaluateModelStarted = false;
        }
      StopTestScanModelBusy = false;
      }
    #endregion

    #region Classify
    /// <summary>Validates the scanline.</summary>
    private bool IsValidScanlineProfile()
      {
      // Starts from "ready" and disables drawing and sampling, so the UI only allows them again
      // after a successful check.
      SetStatus("ready");

      bnProfileDraw.IsEnabled = false;
      xbProfileSample.IsEnabled = false;

      // Upper-casing lets "end" or "End" match the "END" separator, which splits the text into
      // profiles.
      string text = tbScanlinePoints.Text.ToUpper();
      if (string.IsNullOrWhiteSpace(text))
        {
        this.SetStatus($"Undefined scan-line (x,y)-offsets.");
        SetScanlinePointsText("");
        return false;
        }
      if (!text.Contains("END"))
        {
        this.SetStatus($"Scanline: Could not find a scan-line 'END'.");
        SetScanlinePointsText("");
        return false;
        }
      // Each END-terminated segment is one profile; blank segments, such as the text after the
      // last END, are skipped below.
      string[] lsTokens = text.Split("END", StringSplitOptions.TrimEntries);
      if (lsTokens.Length == 0)
        {
        this.SetStatus($"Scanline: Could not find a scan-line 'END'.");
        SetScanlinePointsText("");
        return false;
        }

      List<Point> points = new ();
      foreach (string lsToken in lsTokens)
        {
        if (string.IsNullOrWhiteSpace(lsToken)) continue;
        // Points and zero flags are reset per segment, so each profile is checked on its own.
        points.Clear();
        bool hasZeroX = false;
        bool hasZeroY = false;
        // Tokens are separated by spaces, and repeated spaces give empty entries that are skipped.
        // This length test counts those empties too, so the point count is checked again after
        // parsing.
        string[] token = lsToken.Split(' ', StringSplitOptions.TrimEntries);

        if (token.Length > 2)
          {
          foreach (string item in token)
            {
            if (string.IsNullOrWhiteSpace(item)) continue;
            string[] tok2 = item.Split(',', StringSplitOptions.TrimEntries);
            if (tok2.Length == 2)
              {
              // Each token must be "dx,dy" with dx in -256..256 and dy in -128..128. For example
              // "-300,0" or "5,200" rejects the whole text.
              if (!short.TryParse(tok2[0].Trim(), out short x) || x < -256 || 256 < x || !short.TryParse(tok2[1].Trim(), out short y) || y < -128 || 128 < y)
                {
                this.SetStatus($"Scanline: Invalid (dx,dy) '{item}' value.");
                SetScanlinePointsText("");
                return false;
                }
              if (x == 0) hasZeroX = true;
              if (y == 0) hasZeroY = true;
              points.Add(new Point(x, y));
              continue;
              }
            else
              {
              this.SetStatus($"Scanline: Invalid line item '{item}'. Expected a 'dx,dx' value.");
              SetScanlinePointsText("");
              return false;
              }
            }
          }
        else
          {
          this.SetStatus($"Scanline: Expected at least three (3) 'dx,dy' values: -dx,dy 0,0 +dx,dy");
          SetScanlinePointsText("");
          return false;
          }
        // At least three points are needed per profile, for example "-4,0 0,0 4,0".
        int count = points.Count;
        if (count < 3)
          {
          this.SetStatus($"Scanline: The (dx,dy) count is less than two (3) scan-steps. -dx,dy 0,0 +dx,dy");
          SetScanlinePointsText("");
          return false;
          }
        // Passes when at least one point has a zero X or a zero Y.
        if (!(hasZeroX || hasZeroY))
          {
          this.SetStatus("Scanline: The (dx,dy) must have at least one (0,0): -dx,dx . . . 0,0 . . . +dx,dy");
          SetScanlinePointsText("");
          return false;
          }
        // The first and last points may not be 0,0, so the centre always has at least one offset
        // on each side.
        if (points[0].X == 0 && points[0].Y == 0)
          {
          this.SetStatus("Scanline: Missing the 0,0 left half: -dx,dy . . . 0,0 . . . +dx,dy");
          SetScanlinePointsText("");
          return false;
          }
        if (points[^1].X == 0 && points[^1].Y == 0)
          {
          this.SetStatus("Scanline: Missing the 0,0 right half: -dx,dy . . . 0,0 . . . +dx,dy");
          SetScanlinePointsText("");
          return false;
          }
        // The first point's X must not be positive and the last point's X must not be negative.
        // "-4,1 0,0 4,-1" passes, while "4,1 0,0 -4,-1" fails.
        if (points[0].X > 0 || points[^1].X < 0)
          {
          this.SetStatus("Scanline: The min-X must be less than zero and the max-X must be greater then zero. -dx,dy . . . 0,0 . . . +dx,dy");
          SetScanlinePointsText("");
          return false;
          }
        }

      // A coloured background marks the text as valid. Both modified flags are set so the new
      // profile is treated as changed.
      tbScanlinePoints.Background = System.Windows.Media.Brushes.Aquamarine;

      ClassShorelineTracerData.IsModified = true;
      ClassScanlines.IsModified = true;
      xbProfileSample.IsEnabled = true;

      return true;
      }

    /// <summary>Shows the select scanline profile image dialog window.</summary>
    private void SelectScanlineProfile()
      {
      try
        {
        // The popup is closed, and ShouldSaveScanlineProfile is called before a new profile can
        // replace the loaded one.
        popupScanlineProfiles.IsOpen = false;
        ShouldSaveScanlineProfile();

        Show();
        WndSelectScanlineProfile wnd = new ()
          {
          Owner = this
          };
        // Nothing changes if the dialog is cancelled.
        if (wnd.ShowDialog().Value)
          {
          // Reload the selected profile.
          if (wnd.SelectedScanlineFile != ClassScanlines.FilePath && !LoadScanlineProfile(wnd.SelectedScanlineFile)) return;

          // Reset the 'TracerData.ScanlineProfileFile' to the selected file.
          MainWindow.Object.WndSchedules.tbProfilePath.Text = wnd.SelectedScanlineFile;
          // The tracer data records the chosen file and is saved right away. A failed save is only
          // logged, and the UI below is still updated.
          ClassShorelineTracerData.ScanlineProfileFile = wnd.SelectedScanlineFile;
          ClassShorelineTracerData.IsModified = true;
          try
            {
            ClassShorelineTracerData.Save("");
            }
          catch(Exception ex)
            {
            Log.Write(true, "@E28.009", ex.Message);
            }

          tbScanlineFile.Text = wnd.SelectedScanlineFile;
          tbScanlineFile.Background = null;
          bnProfileDraw.IsEnabled = true;
          }
        }
      catch (Exception ex)
        {
        // Any failure while selecting the profile is logged and not rethrown.
        Log.Write(true, "@E28.010", ex.Source + ": "  + ex.Message);
        }
      }
    #endregion // Classify

    #region Stop classify
    /// <summary>Stop tracing.</summary>
    private async Task StopClassifier()
      {
      // Shorelines are saved first, before anything is stopped.
      MainWindow.Object.SaveShorelines();

      // A running evaluation is stopped in preference to a test scan, and only one of the two is
      // stopped.
      if (EvaluateModelStarted)
        {
        // Stop evaluation scan.
        await EvaluateModelStop();
        } 
      else if (TestScanStarted)
        {
        // Stop test scan
        await StopTestScan();
        }

      // ClassifySampleImages and ClassifyTrainingImages check this flag on each image and leave
      // their loops.
      ShouldTerminate = true;// Prevent further classification.

      bnTestScan.IsEnabled = true;
      ClassData.IsTracing = false;
      ClassData.IsClassifying = false;

      bnStopTracing.IsEnabled = false;
      bnSwitchToTrainer.IsEnabled = true;

      ClassScanlines.DrawScanline = false;  // Stop display of the scanline.

      SetStatus("Stopping . . . please wait");
      // The pause comes after the stop flags are set and before ClassifierStop is awaited.
      await ClassGlobal.DelayFor("@D28.011", 9);

      await MainWindow.Object.ClassifierStop();

      // Stop Orientation.
      await MainWindow.Object.ShouldOrientImage(false);
      await MainWindow.Object.RedrawAllAsync();
      bnOrient.Background = System.Windows.Media.Brushes.LightGreen;
      bnOrient.Tag = null;
      }
    #endregion // Stop classify

    #region Classify
    /// <summary>Classified a set of sample images generated by the RunAsync process.</summary>
    /// <remarks>Called from WndClassifier.</remarks>
    public void ClassifySampleImages(List<string> unclassifiedImageList, List<string> classifierResults, ref int nS, ref int nL, ref int nW)
      {
      // The results list is cleared first, so the caller gets only this call's results. The nS, nL
      // and nW counters are not reset: they add to the caller's values, and the early-exit
      // thresholds below apply to those running totals.
      classifierResults.Clear();
      if (unclassifiedImageList.Count == 0)
        {
        throw new Exception("WndClassifier.ClassifySampleImages: Could not classify the sample images.\r\nThe unclassified image list is empty.");
        }

      if (TestScanStarted || EvaluateModelStarted)
        {
        // A prediction engine is only required up front while a test scan or evaluation runs.
        // Otherwise a missing engine is handled inside the loop.
        if (predictionEngine == null)
          {
          throw new Exception("WndClassifier.ClassifySampleImages: Could not classify the sample images.\r\nThe test scan model is undefined.");
          }
        }
      if (!IsClassifierInitialized)
        {
        throw new Exception("WndClassifier.ClassifySampleImages: The image classifier is not initialized.");
        }

      string folder = ClassGlobal.GetDocumentFolder();
      if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
        throw new Exception("Could not find the 'Shoreline Tracer' document folder.");
        }

      string savedScannedImagesPath;
      try
        {
        savedScannedImagesPath = ClassModels.GetMicroModelScannedImagesFolder();
        }
      catch (Exception ex)
        {
        throw new Exception("WndClassifier.ClassifySampleImages: " + ex.Message);
        }

      if (!Directory.Exists(savedScannedImagesPath))
        {
        throw new Exception($"Could not find the scanned Scanned Images folder:\r\n\r\n'{savedScannedImagesPath}'");
        }

      // Only files that exist are loaded; missing paths are skipped quietly. The item's title is
      // the name of the file's parent folder.
      List<ImageItem> unclassifiedImageList2 = new ();
      foreach (string unclassifiedImageFile in unclassifiedImageList)
        {
        if (File.Exists(unclassifiedImageFile))
          {
          try
            {
            string title = Path.GetFileName(Path.GetDirectoryName(unclassifiedImageFile));
            ImageItem imageItem = new (File.ReadAllBytes(unclassifiedImageFile), title, unclassifiedImageFile)
              {
              };
            unclassifiedImageList2.Add(imageItem);
            }
          catch (Exception ex)
            {
            throw new Exception($"WndClassifier.ClassifySampleImages: {ex.Message}\r\n'{unclassifiedImageFile}'");
            }
          }
        }

      // The fields totalImages and N get the loaded count, and fewer than three loaded images is
      // an error.
      totalImages = unclassifiedImageList2.Count;
      if ((N = totalImages) == 0)
        {
        throw new Exception($"Could not find any png-files in the scanned Scanned Images folder:\r\n\r\n'{savedScannedImagesPath}'.");
        }
      if (N < 3)
        {
        throw new Exception($"The number of scanned sample images is less than 3.");
        }

      string maxS = "";
      foreach (ImageItem imageItem in unclassifiedImageList2)
        {
        if (ShouldTerminate) break;

        // Only non-empty images whose path contains the scanned-images folder name are classified,
        // compared case-insensitively. All others are ignored.
        if (imageItem.Image != null && imageItem.Image.Length != 0 && imageItem.ImagePath.Contains(savedScannedImagesPath, StringComparison.InvariantCultureIgnoreCase)) 
          {
          if (predictionEngine != null)
            {
            ClassClassifiedImageData score;

            // Added try-catch to prevent spin (threading locking).
            try
              {
              // If prediction fails, the error is logged, the run is flagged to stop and the
              // method returns. classifierResults keeps what was added before the failure.
              score = predictionEngine.Predict(imageItem);
              }
            catch (Exception ex)
              {
              Log.Write(true, "@E28.012", $"WndClassifier: {ex.Message}\r\n'{imageItem.ImagePath}'");
              ShouldTerminate = true;
              return;
              }

            if (string.IsNullOrWhiteSpace(score.PredictedLabel))
              {
              score.PredictedLabel = "?";
              }
            // The confidence p is the largest value in the score array, which is the score of the
            // predicted label.
            float p = score.Score.Max();
            string label = score.PredictedLabel;

            string fileName = Path.GetFileNameWithoutExtension(imageItem.ImagePath);
            // The angle and lat/lon come from the file name. If they can't be read, the image is
            // skipped and neither counted nor reported.
            if (!ClassGlobal.GetALatLon(fileName, out int angle, out double lat, out double lon)) continue;

            if (ClassData.SaveClassifiedImages)
              {
              // On the first image, folder is still the document folder; after that it holds the
              // saved-classified-images folder assigned below. Only images whose p lies in
              // SaveImageMinP..SaveImageMaxP are listed.
              if (Directory.Exists(folder) && SaveImageMinP <= p && p <= SaveImageMaxP)
                {
                ScannedImagesList.Add($"{ScanlineIndex:D3} {p:F3} {label} {fileName}.png");
                }
              }

            // Builds the format that EvaluateClassifierResult parses. For example label W, angle
            // 45, p 0.9123 gives "W | 045 | (lat,lon) | 0.912", with lat and lon to six decimals.
            string classifierResult = $"{label} | {angle:D3} | ({lat:F6},{lon:F6}) | {p:F3}";

            classifierResults.Add(classifierResult);

            // maxS gathers every S hit with its score and angle, but only in WSL mode.
            if (ClassData.ScanMode == SCANMODE.WSL && label == "S")
              {
              maxS += $" {label}={p:F3} A={angle:D3} ";
              }
            if (label == "W")
              {
              nW++;
              }
            else if (label == "S")
              {
              nS++;
              }
            else if (label == "L")
              {
              nL++;
              }

            // The save location is looked up again for each image.
            folder = ClassData.GetSavedClassifiedImagesFolder();
            if (ClassData.SaveClassifiedImages && Directory.Exists(folder) && SaveImageMinP <= p && p <= SaveImageMaxP)
              {
              // Save the scanned image.
              try
                {
                string classFolder = folder + @"\" + label;
                // The saved name is the scan-line index, the angle, the position and the score.
                // For example index 7, angle 45 and p 0.912 give "007 A045 (lat,lon) 0.912.png"
                // inside the label's subfolder.
                string savedImagePath = $@"{classFolder}\{ScanlineIndex:D3} A{angle:D3} ({lat:F6},{lon:F6}) {p:F3}.png";
                bool isSaving = true;
                try
                  {
                  // If the class folder can't be created, the run is flagged to stop and this
                  // image is not saved.
                  ClassGlobal.CreateDirectory(classFolder);
                  }
                catch (Exception ex)
                  {
                  Log.Write(true, "@E28.013", $"WndClassifier.ClassifySampleImages: Could not create the sample image folder: {ex.Message}\r\n'{classFolder}'");
                  ShouldTerminate = true;
                  isSaving = false;
                  }

                // Don't replace an existing file.
                if (isSaving && !File.Exists(savedImagePath))
                  {
                  string dir = Path.GetDirectoryName(savedImagePath);

                  // Recreate the save folder to fix problem saving images taken at sunset/dark.
                  try
                    {
                    // The folder is created again just before saving, as the existing comment
                    // says.
                    ClassGlobal.CreateDirectory(dir);
                    }
                  catch (Exception ex)
                    {
                    Log.Write(true, "@E28.014", $"WndClassifier.ClassifySampleImages: {ex.Message}\r\nCould not create the saved scanned image folder");
                    ShouldTerminate = true;
                    isSaving = false;
                    }

                  if (isSaving)
                    {
                    BitmapImage bitmap = new ();

                    // The bitmap is built under ClassTile.Lock. OnLoad caching reads the whole
                    // file at EndInit, and IgnoreImageCache makes it read the file again rather
                    // than reuse a cached copy.
                    lock (ClassTile.Lock)
                      {
                      bitmap.BeginInit();
                      bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                      bitmap.UriSource = new Uri(imageItem.ImagePath);
                      bitmap.CacheOption = BitmapCacheOption.OnLoad;
                      bitmap.EndInit();
                      }

                    // The image goes to the magnifier when any of the three view boxes is ticked,
                    // and otherwise the magnifier is hidden. A failure while showing it stops the
                    // run and skips saving.
                    if (xbViewPresavedImages.IsChecked.Value || xbViewJustSavedImages.IsChecked.Value || xbViewJustClassifiedImage.IsChecked.Value)
                      {
                      try
                        {
                        string file = Path.GetFileNameWithoutExtension(imageItem.ImagePath);
                        MainWindow.Object.wndImageMagnifier.SetDescription(file, WndTrainer.IMAGETYPE.None);
                        MainWindow.Object.wndImageMagnifier.ShowImage(bitmap);
                        }
                      catch (Exception ex)
                        {
                        Focus();  // This is important!
                        Log.Write(true, "@E28.015", $"WndClassifier.ClassifySampleImages: {ex.Message} Could not save the scanned image");
                        ShouldTerminate = true;
                        isSaving = false;
                        }
                      }
                    else
                      {
                      MainWindow.Object.wndImageMagnifier.Hide();
                      }

                    if (isSaving)
                      {
                      // The PNG is written under the same lock used for loading, into a new file
                      // at savedImagePath.
                      lock (ClassTile.Lock)
                        {
                        PngBitmapEncoder encoder = new ();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        using (FileStream file = File.Create(savedImagePath))
                          {
                          encoder.Save(file);
                          }
                        }

                      if (ClassData.IsClassifying)
                        {
                        // Note string is not added to ProgressLog if ClassData.IsClassifying is false.
                        WndClassifierProgressLog.SetProgress("Saved: " + Path.GetFileName(savedImagePath));
                        }
                      }
                    }
                  }
                }
              catch (Exception ex)
                {
                Focus();  // This is important!

                Log.Write(true, "@E28.016", $"WndClassifier.ClassifySampleImages: {ex.Message} Could not save the scanned image");
                ShouldTerminate = true;
                }
              }

            // Three or more W, three or more L and no S end the scan early, and the rest of the
            // images are left unclassified. For example nW=3, nL=3, nS=0 returns here, with a
            // "W-to-L implied" note in WSL mode.
            if (nW > 2 && nL > 2 && nS == 0)
              {
              if (ClassData.ScanMode == SCANMODE.WSL)
                {
                SetProgress($"W={nW}, S={nS}, L={nL}, * W-to-L * implied");
                }
              return;
              }
            else if (!ClassData.SaveClassifiedImages)
              {
              // In WL mode, two or more W and two or more L are enough. Otherwise it needs at
              // least one W, at least one S and three or more L.
              if (ClassData.ScanMode == SCANMODE.WL && nW > 1 && nL > 1)
                {
                if (!string.IsNullOrWhiteSpace(maxS))
                  {
                  SetProgress($"W={nW}, L={nL}; {maxS}");
                  }
                return;
                }
              else if (nW > 0 && nS > 0 && nL > 2)
                {
                if (!string.IsNullOrWhiteSpace(maxS))
                  {
                  SetProgress($"W={nW}, S={nS}, L={nL}; {maxS}");
                  }
                return;
                }
              }
            }
          else
            {
            // With no engine, the shared classifiedImageList is cleared and the method returns.
            // classifierResults stays empty for this image.
            SetProgress("The prediction engine is undefined.");
            classifiedImageList.Clear();
            return;
            }
          }
        }
      // The summary below only runs when ScannedImagesList has entries, which happens only while
      // images are being saved.
      if (ScannedImagesList.Count > 0)
        {
        if (ShouldTerminate)
          {
          SetProgress("You stopped the shoreline tracer.");
          if (!string.IsNullOrWhiteSpace(maxS))
            {
            Log.Write(maxS);
            }
          classifiedImageList.Clear();
          // Any saved maxS text is logged when the run was stopped.
          ShouldTerminate = true;
          return;
          }
        else if (string.IsNullOrWhiteSpace(maxS)) 
          {
          // With no S hits but some W and some L, a W-to-L change is reported, and only in WSL
          // mode.
          if (nW > 0 && nL > 0 && nS == 0)
            {
            if (ClassData.ScanMode == SCANMODE.WSL)
              {
              SetProgress($"W={nW}, S={nS}, L={nL}, * W-to-L * implied");
              }
            }
          }
        else
          {
          if (ClassData.ScanMode == SCANMODE.WL)
            {
            SetProgress($"W={nW}, L={nL}, {maxS}");
            }
          else
            {
            SetProgress($"W={nW}, S={nS}, L={nL}, {maxS}");
            }
          }
        }
      }
    #endregion // Classify

    #region Classify result
    /// <summary>Evaluates the classifier score result.</summary>
    public void EvaluateClassifierResult(string scanResult, out string label, ref int nS, ref int nL, ref int nW, ref int nM, ref int nU)
      {
      try
        {
        // Parses one string made by ClassifySampleImages and adds its label to the ref counters.
        // Like ClassifySampleImages, it returns early once the counts show a change.
        label = "";
        string[] tokens = scanResult.Split('|', StringSplitOptions.TrimEntries);
        // A valid result has exactly four '|' fields: label, angle, (lat,lon) and score.
        if (tokens.Length == 4)
          {
          label = tokens[0];
          // The label is checked against the letters L, M, S, U and W.
          if (!"LMSUW".Contains(label))
            {
            throw new Exception($"Invalid label '{tokens[0]}' expected 'L, M, S, U, or W' in classifier result '{scanResult}'");
            }
          // The angle must be a number from -360 to 360, the position must parse as lat/lon, and
          // the score must lie in 0..1. Anything else throws.
          if (!float.TryParse(tokens[1], out float angle) || angle < -360 || 360 < angle)
            {
            throw new Exception($"Invalid angle '{tokens[1]}' in classifier result '{scanResult}'");
            }
          if (!ClassGlobal.GetLatLon(tokens[2], out double lat, out double lon))
            {
            throw new Exception($"Invalid '(lat,lon)' '{tokens[2]}' in classifier result '{scanResult}'");
            }
          if (!float.TryParse(tokens[3], out float score) || score < 0 || 1 < score)
            {
            throw new Exception($"Invalid score '{tokens[3]}' in classifier result '{scanResult}'");
            }
          if (label == "W")
            {
            nW++;
            }
          else if (label == "S")
            {
            nS++;
            }
          else if (label == "L")
            {
            nL++;
            }
          else if (label == "M")
            {
            nM++;
            }
          else if (label == "U")
            {
            nU++;
            }
          // The exit rules are checked in order: W-to-L with no S, then a Macro model with two or
          // more M and two or more U, then the WL rule, then the W/S/L rule. The first match
          // reports progress and returns.
          if (nW > 2 && nL > 2 && nS == 0)
            {
            if (ClassData.ScanMode == SCANMODE.WSL)
              {
              SetProgress($"W={nW}, S={nS}, L={nL}, * W-to-L * implied");
              }
            return;
            }
          else if (ClassModels.TypeModel == TypeModel.Macro && nM > 1 && nU > 1)
            {
            if (!string.IsNullOrWhiteSpace(scanResult))
              {
              SetProgress($"M={nM}, U={nU}; {scanResult}");
              }
            return;
            }
          else if (ClassData.ScanMode == SCANMODE.WL && nW > 1 && nL > 1)
            {
            if (!string.IsNullOrWhiteSpace(scanResult))
              {
              SetProgress($"W={nW}, L={nL}; {scanResult}");
              }
            return;
            }
          else if (nW > 0 && nS > 0 && nL > 2)
            {
            if (!string.IsNullOrWhiteSpace(scanResult))
              {
              SetProgress($"W={nW}, S={nS}, L={nL}; {scanResult}");
              }
            return;
            }
          }
        else
          {
          // A string with the wrong field count is shown in the progress log, and its message is
          // thrown.
          SetProgress(label = $"Expected 4-items 'label | angle | (lat,lon) | score' in {scanResult}.");
          throw new Exception(label);
          }

        // This point is reached only when no early-exit rule matched. It then either reports a
        // stop or writes a summary for the model type and scan mode.
        if (ShouldTerminate)
          {
          SetProgress("You stopped the shoreline tracer.");
          if (!string.IsNullOrWhiteSpace(scanResult))
            {
            Log.Write(scanResult);
            }
          classifiedImageList.Clear();
          return;
          }
        else if (string.IsNullOrWhiteSpace(scanResult))
          {
          if (ClassModels.TypeModel == TypeModel.Macro)
            {
            if (nM > 0 && nU > 0)
              {
              if (ClassData.ScanMode == SCANMODE.WSL)
                {
                SetProgress($"M={nM}, U={nU}, * M-to-U * implied");
                }
              return;
              }
            }
          else if (nW > 0 && nL > 0 && nS == 0)
            {
            if (ClassData.ScanMode == SCANMODE.WSL)
              {
              SetProgress($"W={nW}, S={nS}, L={nL}, * W-to-L * implied");
              }
            return;
            }
          }
        else
          {
          if (ClassModels.TypeModel == TypeModel.Macro)
            {
            SetProgress($"M={nM}, U={nU}, {scanResult}");
            }
          else if (ClassData.ScanMode == SCANMODE.WL)
            {
            SetProgress($"W={nW}, L={nL}, {scanResult}");
            }
          else
            {
            SetProgress($"W={nW}, S={nS}, L={nL}, {scanResult}");
            }
          }
        }
      catch (Exception ex)
        {
        // Every failure, including the format errors above, is rethrown with the method name in
        // front.
        throw new Exception("WndClassifier.EvaluateClassifierResult: " + ex.Message);
        }
      }
    #endregion // Classify

    #region Training Classify used for testing 'Training Images' validity.
    /// <summary>Classifies all training images in the 'Training Images' directory.</summary>
    public void ClassifyTrainingImages(bool terminate = false)
      {
      // The error and warning display is reset to 0,0 first. A call with terminate set only raises
      // the stop flag, so a running classification ends at its next image.
      WndClassifierProgressLog.ShowInvalid(0, 0);
      if (terminate)
        {
        ShouldTerminate = true;
        return;
        }
      ShouldTerminate = false;

      // An empty string is passed to InitializeClassifier. Nothing is classified unless that call
      // succeeds.
      if (!InitializeClassifier(""))  // Initialize the prediction engine.
        {
        MB.OK(this, $"The image classifier is not initialized.", $"Could not classify the 'Training Images'");
        return;
        }

      // Get the training 'images' folder.
      string folder = ClassData.GetTrainingImagesFolder();
      if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
        MB.OK(this, $"Could not find the 'Training Images' folder:\r\n\r\n'{folder}'", $"Could not classify the 'Training Images'");
        return;
        }

      // The images are loaded into memory before counting. This local totalImages is separate from
      // the field set in ClassifySampleImages.
      IEnumerable<ImageItem> trainingImages = ClassFileUtils.LoadInMemoryImagesFromDirectory(folder, false);
      int totalImages;
      if ((totalImages = trainingImages.Count()) == 0)
        {
        MB.OK(this, $"Could not find any png-files in the folder:\r\n\r\n'{folder}'.", $"Could not classify the 'Training Images'");
        return;
        }

      int nError = 0;
      int nWarning = 0;
      int n = totalImages;
      int nS = 0;
      int nL = 0;
      int nW = 0;
      string plural = (n == 1 ? "" : "s");
      string labels = "W | L"; if (ClassData.ScanMode == SCANMODE.WSL) labels = "W | S | L";
      WndClassifierProgressLog.Show();
      SetProgress("");
      SetProgress($"Classifying the '{labels} Training Images'");
      SetProgress($"Classifying {n:N0} image{plural} . . . please wait");
      SetStatus($"Classifying {n:N0} image{plural} . . . please wait");

      bool stopped = false;
      if (trainingImages != null && trainingImages.Any())
        {
        foreach (ImageItem imageItem in trainingImages)
          {
          if (ShouldTerminate) 
            {
            SetProgress($"You stopped the image classifer.");
            stopped = true;
            break;
            }
            // An image is only predicted if it is non-empty, lies under the training folder and
            // still exists on disk.
            if (imageItem.Image != null && imageItem.Image.Length != 0 && imageItem.ImagePath.Contains(folder, StringComparison.InvariantCultureIgnoreCase) && File.Exists(imageItem.ImagePath))
            {
            if (predictionEngine != null)
              {
              ClassClassifiedImageData score;
              try
                {
                // Unlike sample classification, a failed prediction here is logged and the loop
                // goes on to the next image.
                score = predictionEngine.Predict(imageItem);
                }
              catch (Exception ex)
                {
                Log.Write(true, "@E28.017", $"WndClassifier: {ex.Message}\r\n'{imageItem.ImagePath}'");
                continue;
                }
              if (string.IsNullOrWhiteSpace(score.PredictedLabel))
                {
                score.PredictedLabel = "?";
                }
              float p = score.Score.Max();
              string label = score.PredictedLabel;
              if (label == "W") nW++;
              else if (label == "S") nS++;
              else if (label == "L") nL++;

              string path = imageItem.ImagePath;
              string image;
              // The expected class comes from a \W\, \S\ or \L\ folder in the path. An image in
              // none of them is expected as "?", so every prediction for it counts as an error.
              if (path.ToUpper().Contains(@"\W\", StringComparison.InvariantCultureIgnoreCase)) image = "W";
              else if (path.ToUpper().Contains(@"\S\", StringComparison.InvariantCultureIgnoreCase)) image = "S";
              else if (path.ToUpper().Contains(@"\L\", StringComparison.InvariantCultureIgnoreCase)) image = "L";
              else image = "?";

              // A wrong label counts as an error. A correct label with a low score counts as one
              // warning, marked by the first threshold it falls under. For example p=0.65 gives "
              // score < 0.7", and p of 0.8 or more gives no mark.
              string pmark = "";
              if (image != label)
                {
                // The error count goes up inside the message, so the mark shows the new total
                // together with the current warning count.
                pmark = $" *** Errors '{++nError}', Warnings '{nWarning}'";
                }
              else if (p < 0.5)
                {
                pmark = " score < 0.5";
                nWarning++;
                }
              else if (p < 0.6)
                {
                pmark = " score < 0.6";
                nWarning++;
                }
              else if (p < 0.7)
                {
                pmark = " score < 0.7";
                nWarning++;
                }
              else if (p < 0.8)
                {
                pmark = " score < 0.8";
                nWarning++;
                }
              string file = Path.GetFileNameWithoutExtension(path);

              string thisResult = $" Classified {image} as {label} {p:F3} in {file}{pmark}";
              // The error and warning display is refreshed only when this image added an error or
              // a warning.
              if (!string.IsNullOrWhiteSpace(pmark))
                {
                WndClassifierProgressLog.ShowInvalid(nError, nWarning);
                }
              SetProgress(thisResult);
              Log.Write(thisResult);
              }
            else
              {
              // With no prediction engine, the loop stops and no W/S/L totals are printed.
              SetProgress("The prediction engine is undefined.");
              stopped = true;
              break;
              }
            }
          }
        if (!stopped)
          {
          if (ClassData.ScanMode == SCANMODE.WL)
            {
            SetProgress($"W={nW}, L={nL}");
            }
          else
            {
            SetProgress($"W={nW}, S={nS}, L={nL}");
            }
          }
        }
        
      // The final message says the run is incomplete if the stop flag was set, even by the user,
      // and complete otherwise. It is logged after the progress window closes.
      string error = $"Prediction errors {nError}, warnings {nWarning}\r\n\r\n";
      if (ShouldTerminate)
        {
        error += "The 'Training Images' classification did not complete.";
        }
      else
        {
        error += "The 'Training Images' classification completed.";
        }
      SetProgress(error);
      WndClassifierProgressLog.Close();
      Log.Write(error);
      }
    #endregion // Training Classify used for testing 'Training Images' validity.
    }
  }
