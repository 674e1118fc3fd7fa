/*
 * Manages the training-image side of the trainer window. It counts the PNG files in each class
 * subfolder of the training-image folder and colours the count boxes to show whether the classes
 * are balanced. It also starts trace or click selection of training images in the main window, and
 * it validates the settings text boxes. The selection handlers stop any image adding first, may
 * show a prompt, and then hand the work to MainWindow.Object. There they await TraceTrainingImages
 * before TraceTrainingImageLocations, then reset ImageTraceType to None. Each text box handler
 * parses and range-checks its text, stores accepted values in ClassData, DefaultSettings or
 * ClassShorelineTracerData, and turns the box pink on rejection while keeping the earlier setting.
 */
using Shoreline_Tracer_Library;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shoreline_Tracer.Windows
{
public partial class WndTrainer : Window
{

  //------------------------------------------------------

  // This method is called from all Trainer buttons or central changes that might
  // allow a task to start training or testing accuracy.
  public void TheModelClassChanged()
   { if (IsVisible)
      { ClearModel();
        // Nothing happens while the window is hidden. ClearModel has already marked the
        // micro-model zip file as undefined. The folder box then shows the macro-model class path,
        // or a pink warning when that folder does not exist on disk.
        if (Directory.Exists(ClassModels.GetMacroModelClassFolder()))
         { tbMacroModelClass.Text = ClassModels.GetMacroModelClassFolder();
           tbMacroModelClass.Background = null;
         }
        else
        { tbMacroModelClass.Text = "Undefined 'Macro-Model' class folder.";
          tbMacroModelClass.Background = System.Windows.Media.Brushes.Pink;
         }
      }
    }

  //------------------------------------------------------
  // This method provides an await STOP since the normal click event is asynchronous and prone
  // to race conditions

  public async Task StopAddRemove()
  { await StopAddingImages();
  }

  //------------------------------------------------------

  public void UpdateTrainingImageCount()
  { if (IsClosing) { return; }

    // This try block is required for when the user has
    // not yet created the training image file

    nS = 0;
    nL = 0;
    nW = 0;
    nM = 0;
    nU = 0;
    // The shared count fields are zeroed first. A missing training folder or missing class
    // subfolder therefore reads as zero instead of keeping a count from an earlier call.
    try
    { string folder = ClassData.GetTrainingImagesFolder();

      if (Directory.Exists(folder))
      {
        // M and U are counted only for macro models, and S only in WSL scan mode outside macro
        // models. L and W are counted in every case, though the macro display below never shows
        // them. Only .png files directly inside each folder are counted.
        if (ClassModels.TypeModel == TypeModel.Macro)
        { if (Directory.Exists(folder + @"\M")) { nM = Directory.GetFiles(folder + @"\M", "*.png", SearchOption.TopDirectoryOnly).Length; }
          if (Directory.Exists(folder + @"\U")) { nU = Directory.GetFiles(folder + @"\U", "*.png", SearchOption.TopDirectoryOnly).Length; }
        }
        else
        { if (ClassData.ScanMode == SCANMODE.WSL && Directory.Exists(folder + @"\S")) { nS = Directory.GetFiles(folder + @"\S", "*.png", SearchOption.TopDirectoryOnly).Length; }
        }
        if (Directory.Exists(folder + @"\L")) { nL = Directory.GetFiles(folder + @"\L", "*.png", SearchOption.TopDirectoryOnly).Length; }
        if (Directory.Exists(folder + @"\W")) { nW = Directory.GetFiles(folder + @"\W", "*.png", SearchOption.TopDirectoryOnly).Length; }
      }
    }
    catch (Exception e) { SetProgress("await UpdateTrainingImageCount: " + e.Message, true); return; }

    // An exception above has already returned, leaving the previous display untouched. Here every
    // count box is hidden, and each branch below shows again only the boxes for its own classes.
    tbExistingW.Visibility = Visibility.Collapsed;
    tbExistingS.Visibility = Visibility.Collapsed;
    tbExistingL.Visibility = Visibility.Collapsed;
    tbExistingM.Visibility = Visibility.Collapsed;
    tbExistingU.Visibility = Visibility.Collapsed;

    if (ClassModels.TypeModel == TypeModel.Macro)
    { wndTrainingImageMUCounts.UpdateCounts(nM, nU);
      tbExistingM.Visibility = Visibility.Visible;
      tbExistingM.Text = "M = " + nM.ToString();
      tbExistingU.Visibility = Visibility.Collapsed;
      tbExistingU.Text = "U = " + nU;

      tbExistingT.Text = "T = " + (nM + nU).ToString();

      // Balanced means equal counts with at least one image per class: the panel turns light gray,
      // the highlights are cleared and the method returns. Otherwise each short class is painted
      // yellow. For example, nM = 10 and nU = 7 marks only U, and nM = nU = 0 marks both.
      if (0 < nM && nM == nU)
      { trainingImageCounts.Background = System.Windows.Media.Brushes.LightGray;
        tbExistingM.Background = null;
        tbExistingU.Background = null;
        tbExistingT.Background = null;
        return;
       }
      if (nM == 0 || nM < nU) { tbExistingM.Background = System.Windows.Media.Brushes.Yellow; }

      if (nU == 0 || nU < nM) { tbExistingU.Background = System.Windows.Media.Brushes.Yellow; }
    }
    else
    { if (ClassData.ScanMode == SCANMODE.WSL)
      { wndTrainingImageWSLCounts.UpdateCounts(nW, nS, nL);
        tbExistingW.Visibility = Visibility.Visible;
        tbExistingS.Visibility = Visibility.Visible;
        tbExistingL.Visibility = Visibility.Visible;
        tbExistingW.Text = "W = " + nW.ToString();
        tbExistingS.Text = "S = " + nS.ToString();
        tbExistingL.Text = "L = " + nL.ToString();

        tbExistingT.Text = "T = " + (nW + nS + nL).ToString();

        // WSL counts are balanced only when all three are equal and nonzero. Otherwise a class
        // turns yellow when it is empty or below either other class; for example W = 5, S = 5, L =
        // 3 marks only L.
        if (0 < nS && nS == nL && nS == nW)
        { trainingImageCounts.Background = System.Windows.Media.Brushes.LightGray;
          tbExistingW.Background = null;
          tbExistingS.Background = null;
          tbExistingL.Background = null;
          tbExistingT.Background = null;
          return;
         }
        if (nW == 0 || nW < nL || nW < nS) { tbExistingW.Background = System.Windows.Media.Brushes.Yellow; }
        if (nS == 0 || nS < nW || nS < nL) { tbExistingS.Background = System.Windows.Media.Brushes.Yellow; }
        if (nL == 0 || nL < nW || nL < nS) { tbExistingL.Background = System.Windows.Media.Brushes.Yellow; }
       }
      else
      { wndTrainingImageWLCounts.UpdateCounts(nW, nL);
        tbExistingW.Visibility = Visibility.Visible;
        tbExistingL.Visibility = Visibility.Visible;
        tbExistingW.Text = "W = " + nW.ToString();
        tbExistingL.Text = "L = " + nL.ToString();

        // nS is still zero in this branch because the S folder is counted only in WSL mode, so the
        // total is W plus L.
        tbExistingT.Text = "T = " + (nW + nS + nL).ToString();
        if (0 < nL && nL == nW)
        { trainingImageCounts.Background = System.Windows.Media.Brushes.LightGray;
          tbExistingW.Visibility = Visibility.Visible;
          tbExistingL.Visibility = Visibility.Visible;
          tbExistingW.Background = null;
          tbExistingL.Background = null;
          tbExistingT.Background = null;
          return;
         }
        // Either class turns yellow when empty or smaller than the other; for example W = 0 and L
        // = 0 marks both, and W = 8, L = 6 marks only L.
        if (nW == 0 || nW < nL) { tbExistingW.Background = System.Windows.Media.Brushes.Yellow; }
        if (nL == 0 || nL < nW) { tbExistingL.Background = System.Windows.Media.Brushes.Yellow; }
      }
    }
  }

  //------------------------------------------------------

  private void Trainer_SetTrainingImageCountWindowLocation(object sender, RoutedEventArgs e)
  { ShowTrainingImageCounts(ShowCounts = !ShowCounts, false);
  }

  //------------------------------------------------------

  private async void Trainer_SelectWSLTrainingImageFromTrace(object sender, RoutedEventArgs e)
  { popupTrainerSelect.IsOpen = false;

    // The progress log is emptied and hidden before tracing begins in the main window.
    WndTrainerProgressLog.tbProgress.Text = "";
    WndTrainerProgressLog.Hide();

    // Only Button senders are handled; the button's Name chooses both the prompt text and the
    // trace type.
    Button? bn = sender as Button;

    // Image adding is stopped and awaited before any prompt or trace, so both never run at the
    // same time.
    if (bn != null)
    { await StopAddingImages();

      if (NotifyStartTracing)
      { string traceMessage;
        // An unrecognized button name returns here, but only while NotifyStartTracing is set;
        // otherwise it reaches the trace chain below.
        if      (bn.Name == "bnSelectWSL") { traceMessage = "In the main plot window with a vertically oriented shoreline (water left | land right), manually trace a section of the vertical shoreline.\r\n\r\n"; }
        else if (bn.Name == "bnSelectW" ) { traceMessage = "In the main plot window, manually trace a section of water (W).\r\n\r\n"; }
        else if (bn.Name == "bnClickW1" ) { traceMessage = "In the main plot window, click only water (W).\r\n\r\n"; }
        else if (bn.Name == "bnSelectS" ) { traceMessage = "In the main plot window, manually trace a section of shoreline (S).\r\n\r\n"; }
        else if (bn.Name == "bnClickS1" ) { traceMessage = "In the main plot window, click only shoreline (S).\r\n\r\n"; }
        else if (bn.Name == "bnSelectL" ) { traceMessage = "In the main plot window, manually trace a section of land (L).\r\n\r\n"; }
        else if (bn.Name == "bnClickL1" ) { traceMessage = "In the main plot window, click only land (L).\r\n\r\n"; }
        else { return; }

        MessageBoxResult r = MB.YesNoCancel(this,
           traceMessage +
           "On verificaton, the program will optionally create the training images.\r\n\r\n" +
           "Select:\r\n\r\n" +
           " - Yes, trace and do not show this message again.\r\n" +
           " - No, start tracing and repeat this message.\r\n" +
           " - Cancel to quit tracing.\r\n",
          "Trace the shoreline training images");

        // Cancel returns before any trace starts. Yes turns the prompt off for later clicks, and
        // No traces while keeping the prompt on.
        if (r == MessageBoxResult.Cancel) { return; }

        if (r == MessageBoxResult.Yes) { NotifyStartTracing = false; }
        else                           { NotifyStartTracing = true;  }
      }

      ShowTrainingImageCounts(false, true);

      // Only the four trace buttons start a trace. Any other name, including the click buttons
      // that have a prompt above, clears the trace label and returns without tracing locations.
      if      (bn.Name == "bnSelectWSL")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.WSL);
        MainWindow.Object.SetTraceShoreline("Trace shoreline WSL");
       }
      else if (bn.Name == "bnSelectW")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.W);
        MainWindow.Object.SetTraceShoreline("Trace water W");
       }
      else if (bn.Name == "bnSelectS")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.S);
        MainWindow.Object.SetTraceShoreline("Trace shoreline S");
       }
      else if (bn.Name == "bnSelectL")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.L);
        MainWindow.Object.SetTraceShoreline("Trace land L");
       }
      else
      { MainWindow.Object.SetTraceShoreline("");
        return;
      }

      // Locations are traced only after TraceTrainingImages completes. Resetting ImageTraceType to
      // None afterwards leaves the main window with no active trace type.
      await MainWindow.Object.TraceTrainingImageLocations();
      MainWindow.Object.ImageTraceType = ImageTraceType.None;
    }
  }

  //------------------------------------------------------


  private async void Trainer_SelectWLTrainingImageFromTrace(object sender, RoutedEventArgs e)
  { popupTrainerSelect.IsOpen = false;

    WndTrainerProgressLog.tbProgress.Text = "";
    WndTrainerProgressLog.Hide();

    Button? bn = sender as Button;

    if (bn != null)
    { await StopAddingImages();

      if (NotifyStartTracing)
      { string traceMessage;
        // Same flow as the WSL handler, for two-class scan mode. There is no S button, and
        // bnClickW1 and bnClickL1 start W1 and L1 traces here instead of falling to the clearing
        // branch.
        if      (bn.Name == "bnSelectWL") { traceMessage = "In the main plot window with a vertically oriented shoreline (water left | land right), manually trace a section of the vertical shoreline.\r\n\r\n"; }
        else if (bn.Name == "bnSelectW" ) { traceMessage = "In the main plot window, trace a section of water (W).\r\n\r\n"; }
        else if (bn.Name == "bnClickW1" ) { traceMessage = "In the main plot window, click only water (W).\r\n\r\n"; }
        else if (bn.Name == "bnSelectL" ) { traceMessage = "In the main plot window, trace a section of land (L).\r\n\r\n"; }
        else if (bn.Name == "bnClickL1" ) { traceMessage = "In the main plot window, click only land (L).\r\n\r\n"; }
        else { return; }

        MessageBoxResult r = MB.YesNoCancel(this,
           traceMessage +
           "On verificaton, the program will optionally create the training images.\r\n\r\n" +
           "Select:\r\n\r\n" +
           " - Yes, trace and do not show this message again.\r\n" +
           " - No, start tracing and repeat this message.\r\n" +
           " - Cancel to quit tracing.\r\n",
          "Trace the shoreline training images");

        if (r == MessageBoxResult.Cancel) { return; }

        if (r == MessageBoxResult.Yes) { NotifyStartTracing = false; }
        else                           { NotifyStartTracing = true;  }
      }

      ShowTrainingImageCounts(false, true);

      // Each button maps to one ImageTraceType and one label in the main window; an unknown name
      // clears the label and returns.
      if      (bn.Name == "bnSelectWL")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.WL);
        MainWindow.Object.SetTraceShoreline("Trace shoreline WL");
       }
      else if (bn.Name == "bnSelectW")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.W);
        MainWindow.Object.SetTraceShoreline("Trace shoreline W");
       }
      else if (bn.Name == "bnClickW1")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.W1);
        MainWindow.Object.SetTraceShoreline("Click only water W");
       }
      else if (bn.Name == "bnSelectL")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.L);
        MainWindow.Object.SetTraceShoreline("Trace only land L");
       }
      else if (bn.Name == "bnClickL1")
      { await MainWindow.Object.TraceTrainingImages(ImageTraceType.L1);
        MainWindow.Object.SetTraceShoreline("Click only land L");
       }
      else
      { MainWindow.Object.SetTraceShoreline("");
        return;
      }

      await MainWindow.Object.TraceTrainingImageLocations();
      MainWindow.Object.ImageTraceType = ImageTraceType.None;
    }
  }

  //------------------------------------------------------

  private async void Trainer_ClickWTrainingImages(object sender, RoutedEventArgs e)
  { popupTrainerSelect.IsOpen = false;

    WndTrainerProgressLog.tbProgress.Text = "";
    WndTrainerProgressLog.Hide();

    // Click selection has no stop-and-prompt steps. After ShowTrainingImageCounts, the W1 click
    // mode is awaited before click locations are collected.
    ShowTrainingImageCounts(false, true);
    await MainWindow.Object.ClickTrainingImages(ImageTraceType.W1);
    await MainWindow.Object.ClickTrainingImageLocations();
  }

  //------------------------------------------------------

  private async void Trainer_ClickSTrainingImages(object sender, RoutedEventArgs e)
  { popupTrainerSelect.IsOpen = false;

    WndTrainerProgressLog.tbProgress.Text = "";
    WndTrainerProgressLog.Hide();

    // Same sequence as the W click handler, using the S1 click type.
    ShowTrainingImageCounts(false, true);
    await MainWindow.Object.ClickTrainingImages(ImageTraceType.S1);
    await MainWindow.Object.ClickTrainingImageLocations();
  }

  //------------------------------------------------------

  private async void Trainer_ClickLTrainingImages(object sender, RoutedEventArgs e)
  { popupTrainerSelect.IsOpen = false;

    WndTrainerProgressLog.tbProgress.Text = "";
    WndTrainerProgressLog.Hide();

    // Same sequence as the W click handler, using the L1 click type.
    ShowTrainingImageCounts(false, true);
    await MainWindow.Object.ClickTrainingImages(ImageTraceType.L1);
    await MainWindow.Object.ClickTrainingImageLocations();
  }

  //------------------------------------------------------

  private async void Trainer_CreateSelectedTrainingImages(object sender, RoutedEventArgs e)
  { try
    { await MainWindow.Object.CreateSelectedTrainingImages();
    }
    catch { }
  }

  //------------------------------------------------------

  public void SaveSessionSettings()
   { if (ClassSession.Exists())
      { DefaultSettings.Save();
       }
    }

  //------------------------------------------------------

  public void SetZeroOrientation()
  { bnOrient.ToolTip = "Orient the plot image.";
    // Restores the orient button to its unoriented look; clearing Tag removes any value stored on
    // it.
    bnOrient.Background = System.Windows.Media.Brushes.LightGreen;
    bnOrient.BorderBrush = System.Windows.Media.Brushes.Black;
    bnOrient.Content = "Orient...";
    bnOrient.Tag = null;
   }

//------------------------------------------------------

public void SetStatus(int value)
{ this.WndTrainerProgressLog.progressBar.Value = value;
}

public void StopTestClassify()
{ bnTestClassifyNow.Content = "Test classify the training images";
  bnTestClassifyNow.Background = System.Windows.Media.Brushes.LightGreen;
}

//------------------------------------------------------

public void ClassDataChanged()
{ ShouldEnableTrainerControls();
}

//------------------------------------------------------

  private void Trainer_RotationAnglesChanged(object sender, TextChangedEventArgs e)
  { if (IsLoaded)
      { List<double> angles = new List<double>();
        // Each comma-separated entry must be an integer from -80 to 80. Any bad entry, including
        // an empty one from a trailing comma, turns the box pink and returns without saving or
        // changing the fill button.
        string[] sa = tbRotateAngleList.Text.Split(',');
        foreach (string s in sa)
        { if (int.TryParse(s.Trim(), out int value) && -80 <= value && value <= 80)
            { if (!angles.Contains(value)) { angles.Add(value); } }
          else { tbRotateAngleList.Background = System.Windows.Media.Brushes.Pink;
                 EnableAugmentationButton();
                 return;
               }
        }

        // Repeated angles count once. The text is saved only with at least two distinct angles,
        // while one angle is enough to enable filling. For example "0, 15, 15" gives two angles
        // and is saved; "10" enables filling but is not saved.
        if (1 < angles.Count)
        { DefaultSettings.RotateAngleList = tbRotateAngleList.Text.Trim();
          tbRotateAngleList.Background = System.Windows.Media.Brushes.Aquamarine;
         }

        bnRotateImagesFill.IsEnabled = (0 < angles.Count);
        EnableAugmentationButton();
      }
  }

//------------------------------------------------------

  private async void Trainer_ClearSelections(object sender, RoutedEventArgs e)
  { popupTrainerSelect.IsOpen = false;
    // The button name picks which selected list to clear, "WSL", "W", "S" or "L"; any other name
    // clears nothing.
    Button? bn = sender as Button;

    if (bn != null)
    { if     (bn.Name == "bnClearWSL") { await MainWindow.Object.ClearSelectedTrainingImageList("WSL"); }
      else if (bn.Name == "bnClearW")  { await MainWindow.Object.ClearSelectedTrainingImageList("W");   }
      else if (bn.Name == "bnClearS")  { await MainWindow.Object.ClearSelectedTrainingImageList("S");   }
      else if (bn.Name == "bnClearL")  { await MainWindow.Object.ClearSelectedTrainingImageList("L");   }
      // The trainer window is activated again after the awaited clear, for every button name.
      this.Activate();
    }
   }

  //------------------------------------------------------

  public bool IsSinceTime(string file)
  { try
      { if (xbAugmentSince.IsChecked.Value)
          { FileInfo f = new FileInfo(file);
            // With the since box checked, a file last written more than sinceHoursAgo hours ago is
            // rejected; for example with 24 hours, a file written 30 hours ago returns false. An
            // unchecked box accepts every file. A null IsChecked makes Value throw, which returns
            // false.
            if (f.LastWriteTime < DateTime.Now.AddHours(-sinceHoursAgo))
            { return false; }
         }
      }
      catch { return false; }
      return true;
    }

  //------------------------------------------------------

  public void ClearModel()
  { tbModelZipFile.Text = "The micro-model zip-file is undefined.";
    // Marks the micro-model zip file as undefined with a pink box; UpdateModel replaces this with
    // the current zip path.
    tbModelZipFile.Background = System.Windows.Media.Brushes.Pink;
  }

  //------------------------------------------------------

  public void UpdateModel()
  { tbModelZipFile.Text = ClassModels.GetModelZipFile();
    tbModelZipFile.Background = null;
   }

  //------------------------------------------------------

  private void TextBox_JitterDelayChanged(object sender, TextChangedEventArgs e)
  { tbJitterDelay.Background = System.Windows.Media.Brushes.White;
    // Blank text keeps the previous delay and a white box. Values from 0 to 2000 are stored as a
    // short in the defaults and as an int in ClassData.
    if (string.IsNullOrWhiteSpace(tbJitterDelay.Text)) { return; }

    if (int.TryParse(tbJitterDelay.Text, out int value) && -1 < value && value <= 2000)
      { DefaultSettings.JitterDelay = (short)value;
        ClassData.JitterDelay = value;
      }
    else tbJitterDelay.Background = System.Windows.Media.Brushes.Pink;
  }

  //------------------------------------------------------

  private void TextBox_NewScanHeightChanged(object sender, TextChangedEventArgs e)
  {
    string s = tbNewScanHeight.Text.Trim();
    // The new height must run from 4 up to the current ClassData.ScanHeight. For example, with a
    // scan height of 64, "100" turns pink and NewScanHeight keeps its earlier value.
    if (string.IsNullOrWhiteSpace(s)) { tbNewScanHeight.Background = System.Windows.Media.Brushes.Pink; return; }

    if (short.TryParse(s, out short value) && 4 <= value && value <= ClassData.ScanHeight)
      { tbNewScanHeight.Background = System.Windows.Media.Brushes.White;
        NewScanHeight = value;
      }
    else { tbNewScanHeight.Background = System.Windows.Media.Brushes.Pink; }
  }

  //------------------------------------------------------

  private void TextBox_NewScanWidthChanged(object sender, TextChangedEventArgs e)
  {
    string s = tbNewScanWidth.Text.Trim();
    // Same rule as the height box: from 4 up to ClassData.ScanWidth, with blank or out-of-range
    // text marked pink.
    if (string.IsNullOrWhiteSpace(s)) { tbNewScanWidth.Background = System.Windows.Media.Brushes.Pink; return; }

    if (short.TryParse(s, out short value) && 4 <= value && value <= ClassData.ScanWidth)
      { tbNewScanWidth.Background = System.Windows.Media.Brushes.White;
        NewScanWidth = value;
      }
    else { tbNewScanWidth.Background = System.Windows.Media.Brushes.Pink; }
  }

  //------------------------------------------------------

  private void Trainer_TraceMarginChanged(object sender, TextChangedEventArgs e)
  { tbTraceMargin.Background = null;
    string sv = tbTraceMargin.Text.Trim();
    // Blank text clears the background and keeps the old margin. Values from 1 to 255 fit a byte
    // and go to both ClassData and the defaults.
    if (string.IsNullOrWhiteSpace(sv)) { return; }

    if (int.TryParse(sv, out int v) && 0 < v && v < 256)
      { ClassData.TraceMargin = (byte)v;
        DefaultSettings.TraceMargin = (byte)v;
        return;
      }

    tbTraceMargin.Background = System.Windows.Media.Brushes.Pink;
  }


  //------------------------------------------------------

  private void TextBox_NewScanModeChanged(object sender, TextChangedEventArgs e)
  { string sv = tbNewScanMode.Text.ToUpper().Trim();
    // Input is upper-cased and trimmed, so "wsl " counts as WSL; only WL and WSL are accepted.
    if (string.IsNullOrWhiteSpace(sv)) { tbNewScanMode.Background = System.Windows.Media.Brushes.Pink; return; }

    if (sv == "WL" || sv == "WSL")
      { tbNewScanMode.Background = System.Windows.Media.Brushes.White;
        // Writing the normalized text back raises this handler again, and that pass finds the same
        // valid value.
        tbNewScanMode.Text = sv;
        NewScanMode = sv;
      }
    else
    tbNewScanMode.Background = System.Windows.Media.Brushes.Pink;
  }

  //------------------------------------------------------

  private void Trainer_Architecture(object sender, SelectionChangedEventArgs e)
  {
    // With nothing selected, ResnetV250 is selected before reading. The selected item is read as a
    // string, and the tracer data is flagged as modified.
    if (cbTrainingArchitecture.SelectedIndex < 0) { cbTrainingArchitecture.SelectedItem = "ResnetV250"; }
    ClassShorelineTracerData.Architecture = (string)cbTrainingArchitecture.SelectedItem;
    ClassShorelineTracerData.IsModified = true;
  }

  //------------------------------------------------------

  private void TextBox_RotationStepSize(object sender, TextChangedEventArgs e)
  { tbRotationStepSize.Background = null;
    // Blank text keeps the previous step. Steps from 1 to 90 are saved to the defaults; anything
    // else turns the box pink.
    if (string.IsNullOrWhiteSpace(tbRotationStepSize.Text)) { return; }

    string sv = tbRotationStepSize.Text.Trim();
    if (int.TryParse(sv, out int v) && 0 < v && v <= 90)
      { DefaultSettings.RotateStepSize = v;
        return;
      }
    else tbRotationStepSize.Background = System.Windows.Media.Brushes.Pink;
  }

  //------------------------------------------------------

  private void TextBox_StepSizeChanged(object sender, TextChangedEventArgs e)
  { if (IsReady)
      { tbStepSize.Background = null;
        // Ignored until IsReady. A step from 4 to 32 is copied into the macro-model trainer
        // window's step box and applied through ClassData.SetTrainerStepSize; anything else turns
        // the box pink.
        string sv = tbStepSize.Text.Trim();
        if ((!string.IsNullOrWhiteSpace(sv))
         && byte.TryParse(sv, out byte v) && 4 <= v && v <= 32)
          { MainWindow.Object.WndTrainMacroModel.tbStepSize.Text = v.ToString();
            ClassData.SetTrainerStepSize(v);
            return;
          }
        else tbStepSize.Background = System.Windows.Media.Brushes.Pink;
      }
    }

  //-------------------------------------------------------------------------------------

  private void TextBox_JitterChanged(object sender, TextChangedEventArgs e)
  { string sv = tbJitterList.Text.Trim();
    // A blank box empties the jitter list at once and returns before the saved default text is
    // updated.
    if (string.IsNullOrWhiteSpace(sv)) { ClassData.JitterList.Clear(); return; }

    // The split trims entries and drops empty ones, so "2,,4" reads as 2 and 4.
    string[] values = sv.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    List<byte> jitters = new List<byte>();
    foreach (string s in values)
    {// allow empty strings
     if (string.IsNullOrWhiteSpace(s)) { continue; }

      // Each value must lie within MinJitter and MaxJitter. The list is replaced by the values in
      // the box, and a value already present is not added twice.
      if (byte.TryParse(s.Trim(), out byte v) && ClassData.MinJitter <= v && v <= ClassData.MaxJitter)
      { if (!jitters.Contains(v)) { jitters.Add(v); }
       }
      else { tbJitterList.Background = System.Windows.Media.Brushes.Pink;
             return;
           }
    }

    // Reached only when every entry parsed within MinJitter to MaxJitter, so one bad entry such as
    // "300" leaves the earlier list in place. The new list keeps first-seen order; for example "2,
    // 4, 2" becomes [2, 4].
    ClassData.JitterList = jitters;

    DefaultSettings.JitterList = tbJitterList.Text.Trim();
    tbJitterList.Background = null;
    return;
  }

  //------------------------------------------------------

  private void TextBox_MinMetricW(object sender, TextChangedEventArgs e)
  { if (double.TryParse(minMetricW.Text, out double value) && 0.50 <= value && value <= 1.00)
     { ClassShorelineTracerData.MinMetricW = value;
       // Thresholds from 0.50 to 1.00 inclusive are accepted, parsed with the current culture's
       // number format, and written to both the tracer data and the defaults.
       DefaultSettings.MinMetricW = value;
       minMetricW.Background = null;
      }
    else minMetricW.Background = System.Windows.Media.Brushes.Pink;
  }

  //------------------------------------------------------

  private void TextBox_MinMetricS(object sender, TextChangedEventArgs e)
  { if (double.TryParse(minMetricS.Text, out double value) && 0.50 <= value && value <= 1.00)
     { ClassShorelineTracerData.MinMetricS = value;
       // Same range and storage as the W threshold, for the S class.
       DefaultSettings.MinMetricS = value;
       minMetricS.Background = null;
      }
     else minMetricS.Background = System.Windows.Media.Brushes.Pink;
   }

  //------------------------------------------------------

  private void TextBox_MinMetricL(object sender, TextChangedEventArgs e)
  { if (double.TryParse(minMetricL.Text, out double value) && 0.50 <= value && value <= 1.00)
     { ClassShorelineTracerData.MinMetricL = value;
       // Same range and storage as the W threshold, for the L class.
       DefaultSettings.MinMetricL = value;
       minMetricL.Background = null;
      }
    else minMetricL.Background = System.Windows.Media.Brushes.Pink;
  }
}
}
