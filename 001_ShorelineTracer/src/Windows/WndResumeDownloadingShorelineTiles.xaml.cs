/*
 * Lets the user choose where shoreline tile downloading resumes: the CSV session file, the
 * shoreline index, the point index and the tile scale. The caller fills the public fields before
 * showing the dialog. Windows_Loaded copies them into the controls and sets IsReady, and after OK
 * or Cancel the caller reads the same fields back. File, shoreline and tile-scale changes are
 * confirmed with a yes/no prompt, and refusals put back the previous values. IsReady is cleared
 * around programmatic text and selection changes so the handlers do not run again and prompt a
 * second time.
 */
using Microsoft.Win32;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Documents;

namespace Shoreline_Tracer.Windows
{
  public partial class WndResumeDownloadingShorelineTiles : Window
  {
    /// <summary>
    /// Each of the file, index and tile-scale handlers does nothing while this is false.
    /// </summary>
    private bool IsReady              = false;
    private readonly ClassLog Log     = new(nameof(WndResumeDownloadingShorelineTiles));
    /// <summary>
    /// Name without folder or extension, compared with the combo items' Content to find the item
    /// for SelectedFile.
    /// </summary>
    private string fileName           = "";
    /// <summary>
    /// Full paths; each becomes a combo item whose Content is the bare name and whose Tag is the
    /// path.
    /// </summary>
    public List<string> SessionFiles  = new();
    public string SelectedFile        = "";
    /// <summary>
    /// Valid indexes run from 0 to the count minus one; for example, MaxShorelines 3 allows
    /// shoreline indexes 0, 1 and 2.
    /// </summary>
    public int ShorelineIndex, MaxShorelines;
    public int PointIndex,     MaxPoints;
    public byte TileScale;
    /// <summary>
    /// MinZ is the tile scale that file and shoreline changes reset to; these four are otherwise
    /// only shown in their text boxes.
    /// </summary>
    public byte StepsX, StepsY, MinZ, MaxZ;


    public WndResumeDownloadingShorelineTiles()
    {
      InitializeComponent();
    }


    private void Keyboard_PreviewKeyDown(object _c, KeyEventArgs e)
    {
      try
      {
        switch (e.Key)
        {
          case Key.Z:
            ClassHelp.Show(GetType().Name);
            e.Handled = true;
            break;
        }
      }
      catch (Exception exc)
      {
        Log.Write(ClassLog.Severity.Error, "@E52.001", $"Keyboard_PreviewKeyDown: {exc.Message}");
      }
    }


    private void ComboBox_FileSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (IsReady && cbSessionFiles.SelectedIndex > -1)
      { // Changing shorelines resets the following values
        if (cbSessionFiles.SelectedItem is ComboBoxItem item && item.Tag is string path)
        {
          // The counts of the current file, put back when the change is not made.
          int priorMaxPoints = MaxPoints, priorMaxShorelines = MaxShorelines;
          try
          { // Verify the csv-file exists
            if (File.Exists(path))
            { // Verify it's a valid csv-file
              // Loading is the validity check: a file that fails to load throws into the catch
              // below. An empty shoreline list makes Shorelines[0] throw and takes the same path.
              _ = ClassShorelineTrace.Load(this, path);

              // Reset the shoreline and point lengths
              MainWindow.Object.GetShorelineLength();
              // This uses shoreline 0, the index that changing the file resets to.
              MaxPoints     = ClassShorelineTrace.Shorelines[0].Points.Count;
              MaxShorelines = ClassShorelineTrace.Shorelines.Count;
            }
            else
            {
              _ = MB.OK(this, $"Could not find the selected file:\r\n'{path}'", "Cannot resume from the selected csv-file");
              // The previous file is reselected by name.
              SelectPreviousFile();
              return;
            }
          }
          catch (Exception exc)
          {
            // SelectedFile still names the previous file here, because it changes only after the
            // user confirms.
            _ = MB.OK(this, $"{exc.Message}\r\n'{SelectedFile}'", "Cannot resume from the selected csv-file");
            // The selected file may have been loaded before the fault.
            ReloadPreviousFile();
            SelectPreviousFile();
            return;
          }

          // The prompt comes after the load so the new counts are ready; answering no undoes the
          // load in the else branch.
          if (MB.Yes(this, "Changing the shoreline file will reset:\r\n\r\n" +
                                    "  the shoreline index to 0,\r\n" +
                                    "  the point index to 0, and\r\n" +
                                    $"  the tile-scale to {MinZ}\r\n\r\n" +
                                    "Do you really want to change the shoreline?",
                          "Verify: Change the resume point data"))
          {
            try
            {
              // A failure here closes the dialog with a false result through the outer catch.
              ClassShorelineCache.Open(path);
              
              // Cleared so the text assignments below do not start the index and tile-scale
              // handlers, which would prompt again.
              IsReady = false;
              // Each save has its own try, so a failing save is logged and the later ones still
              // run.
              try   { MainWindow.Object.Resume.SaveCsvFile(path); }
              catch (Exception exc)
              { _ = Log.Write(ClassLog.Severity.Error, "@E52.002", exc.Message); }

              try   { MainWindow.Object.Resume.SaveShorelineIndex(0); }
              catch (Exception exc)
              { _ = Log.Write(ClassLog.Severity.Error, "@E52.003", exc.Message); }

              try   { MainWindow.Object.Resume.SavePointIndex(0); }
              catch (Exception exc)
              { _ = Log.Write(ClassLog.Severity.Error, "@E52.004", exc.Message); }

              tbShorelinePointIndexMax.Text
                    = $"{MaxShorelines}";
              tbPointIndexMax.Text
                    = $"{MaxPoints}";
              tbShorelineIndex.Text
                    = $"0";
              tbPointIndex.Text
                    = $"0";
              tbTileScale.Text
                    = $"{MinZ}";
             
              // The fields are updated last; the caller reads them after the dialog closes.
              SelectedFile      = path;
              ShorelineIndex    = 0;
              TileScale         = MinZ;
              PointIndex        = 0;
              IsReady           = true;
            }
            catch (Exception exc)
            {
              _ = MB.OK(this, $"{exc.Message}", "Could not change the resume data settings");
              _ = Log.Write(ClassLog.Severity.Error, "@E52.005", exc.Message);
              DialogResult = false;
              Close();
            }
          }
          else
          {
            // On refusal, the previous file is loaded again, its counts are put back and it is
            // reselected by name. IsReady is cleared so the reselection does not ask again.
            ReloadPreviousFile();
            MaxPoints     = priorMaxPoints;
            MaxShorelines = priorMaxShorelines;
            SelectPreviousFile();
          }
        }
      }
    }


    /// <summary>
    /// Loads SelectedFile again, which is still the file chosen before the rejected change, and
    /// refreshes the shoreline length. A load failure is only reported.
    /// </summary>
    private void ReloadPreviousFile()
    {
      try
      {
        _ = ClassShorelineTrace.Load(this, SelectedFile);
        MainWindow.Object.GetShorelineLength();
      }
      catch (Exception exc)
      {
        _ = MB.OK(this, $"{exc.Message}\r\n'{SelectedFile}'", "Cannot resume from the selected csv-file");
      }
    }


    /// <summary>
    /// Takes the first combo item whose bare name matches SelectedFile. Setting SelectedItem raises
    /// ComboBox_FileSelectionChanged at once, which returns because IsReady is false.
    /// </summary>
    private void SelectPreviousFile()
    {
      IsReady = false;
      fileName = Path.GetFileNameWithoutExtension(SelectedFile);
      foreach (var item in cbSessionFiles.Items)
      {
        if (item is ComboBoxItem item2
              && item2.Content is string sh && sh == fileName)
        {
          cbSessionFiles.SelectedItem = item2;
          break;
        }
      }
      IsReady = true;
    }


    // Starting shoreline index
    private void TextBox_ShorelineIndexChanged(object _c, TextChangedEventArgs _e)
    {
      if (IsReady)
      {
        tbShorelineIndex.Background = System.Windows.Media.Brushes.White;
        // An empty box stays white and unchanged, so the user can clear it to type a new number.
        if (string.IsNullOrWhiteSpace(tbShorelineIndex.Text))
          return;
        // Every keystroke that forms a valid index prompts; with MaxShorelines 20, typing "12"
        // first prompts for 1.
        if (int.TryParse(tbShorelineIndex.Text.Trim(), out int si)
              &&  si >= 0 && si < MaxShorelines)
        {
          if (MB.Yes(this, "Changing the shoreline index will reset:\r\n\r\n" +
                                    "  the point index to 0 and\r\n" +
                                    $"  the tile-scale to {MinZ}.\r\n\r\n" +
                                    "Do you really want to change the shoreline?",
                "Verify: Change the resume point data"))
          {
            // With IsReady false, the point-index and tile-scale assignments below do not run
            // their own handlers or prompts.
            IsReady = false;
            try   { MainWindow.Object.Resume.SaveShorelineIndex(si); }
            catch (Exception exc)
            { _ = Log.Write(ClassLog.Severity.Error, "@E52.006", exc.Message); }

            try   { MainWindow.Object.Resume.SavePointIndex(0); }
            catch (Exception exc)
            { _ = Log.Write(ClassLog.Severity.Error, "@E52.007", exc.Message); }

            tbTileScale.Text    = $"{MinZ}";
            tbPointIndex.Text   = "0";
            MaxPoints           = ClassShorelineTrace.Shorelines[si].Points.Count;
            tbPointIndexMax.Text = $"{MaxPoints}";

            ShorelineIndex      = si;
            TileScale           = MinZ;
            PointIndex          = 0;
            IsReady             = true;
            return;
          }
          else
          {
            IsReady = false;
            // Refusal puts the text back to the current ShorelineIndex without running this
            // handler again.
            tbShorelineIndex.Text = $"{ShorelineIndex}";
            IsReady = true;
          }
        }
        else
          tbShorelineIndex.Background = System.Windows.Media.Brushes.Pink;
      }
    }


    // After changing the index to the next or previous point, save the value
    private void TextBox_PointIndexChanged(object _c, TextChangedEventArgs _e)
    {
      if (IsReady)
      {
        int pi;
        // There is no prompt, so each valid value is saved at once. Empty text fails the parse and
        // turns the box pink; with MaxPoints 0, no value is valid.
        if (int.TryParse(tbPointIndex.Text, out pi)
              && pi >= 0 && pi < MaxPoints)
        {
          try       { MainWindow.Object.Resume.SavePointIndex(pi); }
          catch (Exception exc)
          { _ = Log.Write(ClassLog.Severity.Error, "@E52.008", exc.Message); }
   
          tbPointIndex.Background = System.Windows.Media.Brushes.White;
          PointIndex = pi;
        }
        else
          tbPointIndex.Background = System.Windows.Media.Brushes.Pink;
      }
    }


    private void TextBox_TileScaleChanged(object _c, TextChangedEventArgs _e)
    {
      if (IsReady)
      {
        string str = tbTileScale.Text.Trim();
        tbTileScale.Background = System.Windows.Media.Brushes.White;
        // byte.TryParse limits input to 0–255, so the real range is 0 to
        // ClassMercatorProjection.MaxScale.
        if (byte.TryParse(str, out byte z)
                && (z >= 0 && z <= ClassMercatorProjection.MaxScale))
        { // If the tile-scale is changed the shoreline and point indexes are reset
          if (MB.Yes(this, "Changing the tile-scale will reset:\r\n\r\n" +
                                    "  the shoreline index to 0 and\r\n" +
                                    "  the point index to 0.\r\n" +
                                    "Do you really want to change the tile-scale?",
                "Verify: Change the resume point data"))
          {
            // The index boxes are reset while IsReady is false, so their handlers neither save nor
            // prompt.
            IsReady = false;
            tbShorelineIndex.Text   = "0";
            tbPointIndex.Text       = "0";
            // The guard avoids indexing an empty shoreline list; MaxPoints then keeps its old
            // value.
            if (MaxShorelines > 0)
            {
              MaxPoints             = ClassShorelineTrace.Shorelines[0].Points.Count;
              tbPointIndexMax.Text  = $"{MaxPoints}";
            }

            ShorelineIndex          = 0;
            PointIndex              = 0;
            TileScale               = z;
            IsReady                 = true;
            return;
          }
          else
          {
            IsReady = false;
            tbTileScale.Text = $"{TileScale}";
            IsReady = true;
          }
        }
        else
          tbTileScale.Background = System.Windows.Media.Brushes.Pink;
      }
    }


    private void TextBox_StepsXChanged(object _c, TextChangedEventArgs _e)
    {
    }


    private void TextBox_StepsYChanged(object _c, TextChangedEventArgs _e)
    {
    }


    private void TextBox_MinZChanged(object _c, TextChangedEventArgs _e)
    {
    }


    private void TextBox_MaxZChanged(object _c, TextChangedEventArgs _e)
    {
    }


    private void Button_Cancel(object _c, RoutedEventArgs _e)
    {
      // The result tells the caller whether to use the fields, which already hold any confirmed
      // changes.
      DialogResult = false;
      Close();
    }


    private void Button_Okay(object _c, RoutedEventArgs _e)
    {
      DialogResult = true;
      Close();
    }


    private void Window_VisibleChanged(object _c, DependencyPropertyChangedEventArgs _e)
    {
      tbPointIndexMax.IsEnabled = MaxPoints > 1;
      tbShorelinePointIndexMax.IsEnabled = MaxShorelines > 1;
    }

    private void Windows_Closing(object _c, CancelEventArgs _e)
    { }


    /// <summary>
    /// All controls are filled and SelectedFile is selected while IsReady is still false, so none
    /// of this reaches the change handlers; IsReady is set only at the end.
    /// </summary>
    private void Windows_Loaded(object _c, RoutedEventArgs _e)
    {
      cbSessionFiles.Items.Clear();

      foreach (string file in SessionFiles)
      {
        ComboBoxItem item = new()
        {
          Content = Path.GetFileNameWithoutExtension(file),
          Tag     = file
        };
        cbSessionFiles.Items.Add(item);
      }

      tbShorelinePointIndexMax.IsEnabled  = MaxShorelines > 1;
      tbShorelinePointIndexMax.Text       = $"{MaxShorelines}";
      tbShorelineIndex.Text               = $"{ShorelineIndex}";

      tbPointIndexMax.IsEnabled           = MaxPoints > 1;
      tbPointIndexMax.Text                = $"{MaxPoints}";
      tbPointIndex.Text                   = $"{PointIndex}";

      tbTileScale.Text = $"{TileScale}";

      tbStepsX.Text     = $"{StepsX}";
      tbStepsY.Text     = $"{StepsY}";
      tbMinZ.Text       = $"{MinZ}";
      tbMaxZ.Text       = $"{MaxZ}";

      fileName = Path.GetFileNameWithoutExtension(SelectedFile);
      foreach (var item in cbSessionFiles.Items)
      {
        if (item is ComboBoxItem item2
              && item2.Content is string sh && sh == fileName)
        {
          cbSessionFiles.SelectedItem = item2;
          break;
        }
      }
      IsReady = true;
    }
  }
}
