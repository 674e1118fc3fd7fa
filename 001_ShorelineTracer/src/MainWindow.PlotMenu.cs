// @S02.100
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer.Windows;
using Shoreline_Tracer_Library;

using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Ellipse = System.Windows.Shapes.Ellipse;
using Label = System.Windows.Controls.Label;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Color = System.Windows.Media.Color;
using MessageBox = System.Windows.MessageBox;
using System.Runtime.ConstrainedExecution;
using System.Windows.Input;
using System.Windows;
using System.IO;

namespace Shoreline_Tracer
{
  public partial class MainWindow : Window
  {
    // =================================================

    #region IMAGE MOVE

    // @F02.100
    private async void Move_U(object c, RoutedEventArgs e)
    {
      // Move image up.
      await MoveImage('U', 0, 256);
    }

    // @F02.101
    private async void Move_D(object c, RoutedEventArgs e)
    {
      // Move image down.
      await MoveImage('D', 0, 256);
    }
    #endregion IMAGE MOVE

    #region PLOT MENU

    #region PLOT SETTINGS

    /// <summary>Place the WebView Windows where you want them on the next start up.</summary>
    /// <param name="c">Plot-Settings Clicked</param>
    /// <param name="e">The associated argument</param>
    // @F02.102
    private void Plot_InitializeMinorWindowLocations(object c, RoutedEventArgs e)
    {
      // The same menu command both opens and closes the window-placement window. If it is visible,
      // the click hides it and stops; otherwise the click shows it.
      if (wndPlaceWindows.IsVisible) { wndPlaceWindows.Hide(); return; }
      wndPlaceWindows.Show();
    }

    /// <summary>Turn on or off, the plotting of all the shoreline starting points.</summary>
    /// <param name="c">Plot-Settings Checked or Unchecked</param>
    /// <param name="e">The associated argument</param>
    // @F02.103
    private async void Plot_DrawShorelineStartPoints(object c, RoutedEventArgs e)
    {
      // The flag is flipped before the redraw, so the full redraw already uses the new setting and
      // the start-point markers appear or disappear in one pass.
      DrawShorelineStartPoints = !DrawShorelineStartPoints;
      await RedrawAllAsync();
    }

    /// <summary>Change the imagery level of detail.</summary>
    /// <param name="c">Plot-Settings - Change the level of detail</param>
    /// <param name="e">The associated argument</param>
    // @F02.104
    private async void Plot_LevelChanged(object c, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Window_Loaded clears the list before filling it with the levels; an empty list has no level.
      if (cbTZ.Items.Count == 0) { return; }
      // The combo box stays disabled while this handler waits and rescales, so the user cannot
      // pick another level in the middle of a change.
      cbTZ.IsEnabled = false;
      // Polls every 500 ms until the current drawing finishes, so the scale never changes in the
      // middle of a draw. There is no timeout: if IsDrawing never clears, the combo box stays
      // disabled.
      if (IsDrawing) { while (IsDrawing) { await ClassGlobal.Delay("@D01.386", 500); } }
      if (cbTZ.SelectedIndex < 0) { cbTZ.SelectedIndex = 0; }
      // The list index is used as the level itself, so the third entry (index 2) gives level 2.
      // The checked cast throws an OverflowException for an index above 255 instead of wrapping it
      // to a small level.
      byte level = checked((byte)cbTZ.SelectedIndex);
      await SetPlotScale(level, IsReady);
      cbTZ.IsEnabled = true;
    }

    #endregion PLOT SETTINGS

    #region PLOT HELP

    /// <summary>Show the data provider attributions in a separate web-browser window..</summary>
    /// <param name="c">Plot-Help Clicked</param>
    /// <param name="e">The associated argument</param>
    // @F02.105
    private void Plot_DataProviderAttributions(object c, RoutedEventArgs e)
    {
      string s = "";
      WndDataProviderAttributions W = new(s) { Owner = this };
      // ShowDialog blocks until the attribution window closes. The attributions are saved to the
      // document folder only when the dialog returns true; closing it any other way saves nothing.
      if ((bool)W.ShowDialog()!) { ClassDataProviderAttributions.Save(ClassGlobal.GetDocumentFolder()); }
    }
    #endregion PLOT HELP

    #region PLOT CONTEXT MENU SETTINGS

    // @F02.106
    private void Plot_CanvasContextMenuOpened(object c, RoutedEventArgs e)
    {
      // Each time the canvas context menu opens, its check marks are copied from the matching
      // main-menu items, so both menus show the same state.
      HideZR(true);
      canvasShowMouseCoordinateWnd.IsChecked = viewCoordinatesAtCursor.IsChecked;
      canvasSelectTileRectangle.IsChecked = menuSelectTileRectangles.IsChecked;
      UpdateZoomControls();
    }
    #endregion PLOT CONTEXT MENU SETTINGS

    #region PLOT3 CONTROLS

    /// <summary>Show or hide the Drawing-Sequence Window (Non-modal).</summary>
    /// <param name="c">Plot-Drawing-Sequence Clicked</param>
    /// <param name="e">The associated argument</param>
    // @F02.107
    private void Plot_DrawingSequence(object c, RoutedEventArgs e)
    {
      // The drawing-sequence window is created on first use and then reused. Owner ties it to the
      // main window.
      if (wndDrawingSequence == null) { wndDrawingSequence = new WndDrawingSequence() { Owner = this }; }
      // The window is collapsed rather than closed, so the same instance can be shown again on the
      // next click.
      if (wndDrawingSequence.IsVisible) { wndDrawingSequence.Visibility = Visibility.Collapsed; return; }
      // Show throws on a WPF window that has already been closed. If it does, the reference is
      // cleared so that the next click creates a fresh window, and the error is logged.
      try { wndDrawingSequence.Show(); }
      catch (Exception ex)
      {
        wndDrawingSequence = null;
        Log.Write(true, "@E01.387", ex.Message); return;
      }
    }

    /// <summary>Get a list of the shoreline starting-points.</summary>
    /// <param name="c">Plot-Get-Start-Point-List Clicked</param>
    /// <param name="e">The associated argument</param>
    // @F02.108
    private void Plot_GetStartPointList(object c, RoutedEventArgs e)
    {
      // The checkbox is unchecked and disabled, and the button is disabled, so nothing can start
      // drawing or start a second scan while the list is being rebuilt.
      Cursor = Cursors.Wait;
      xbDrawStartPoints.IsEnabled = false;
      xbDrawStartPoints.IsChecked = false;
      bnGetStartPointList.IsEnabled = false;

      // Scanning loads every csv into the same shared ClassShorelineTrace, which replaces its
      // shorelines. The current file name is kept here so that file can be reloaded at the end.
      string LoadedTempFile = ClassShorelineTrace.ShorelineFile;
      ClassShorelineTrace.ShorelineStartPointList.Clear();

      SetActivityNotification($"Getting a list of all shoreline starting-points . . . please wait", ActivityType.ShortDuration);

      // The three checks below run in order: folder name empty, folder missing, no subfolders. The
      // first check that fails shows its message, and the method then falls through to the shared
      // cleanup at the end.
      string MODEL_CLASSES_PATH = ClassData.GetSessionsFolder();
      if (string.IsNullOrWhiteSpace(MODEL_CLASSES_PATH)) { Cursor = Cursors.Arrow; MB.OK(this, $"The 'Model-Classes' folder is undefined.", "Could not list the shoreline starting-points"); }
      else if (!Directory.Exists(MODEL_CLASSES_PATH)) { Cursor = Cursors.Arrow; MB.OK(this, $"Could not find the 'Model-Classes' folder: '{MODEL_CLASSES_PATH}'", "Could not list the shoreline starting-points"); }
      else if (Directory.GetDirectories(MODEL_CLASSES_PATH).Length == 0) { Cursor = Cursors.Arrow; MB.OK(this, $"Could not find any 'Model-Classes' in the folder: '{MODEL_CLASSES_PATH}'", "Could not list the shoreline starting-points"); }
      else
      {
        // Searches every subfolder, so csv files at any depth count as shoreline files.
        string[] filenames = Directory.GetFiles(MODEL_CLASSES_PATH, "*.csv", SearchOption.AllDirectories);

        if (filenames.Length == 0) { Cursor = Cursors.Arrow; MB.OK(this, $"Could not find any shoreline 'csv-files' in the folder: '{MODEL_CLASSES_PATH}'", "Could not list the shoreline starting-points"); }
        else
        {
          // Holds the raw "lat,lon" text of each accepted start point, used only to skip
          // duplicates. The comparison is exact text, so "45.1,-66.2" and "45.10,-66.20" both
          // count.
          List<string> coordinateList = new List<string>();
          foreach (string shorelineFile in filenames)
          {
            try
            {
              // Each file replaces the shared shorelines. The shoreline length is recomputed from
              // that file before its shorelines are read.
              ClassShorelineTrace.Load(this, shorelineFile);
              GetShorelineLength();
              foreach (ClassShoreline S in ClassShorelineTrace.Shorelines)
              {
                if (S.Points.Count > 0)
                {
                  // Only the first point of each shoreline is treated as its starting point.
                  string P0 = S.Points[0];
                  if (!coordinateList.Contains(P0))
                  {
                    // For example, "45.123456, -66.500000" splits into two trimmed parts. Text
                    // without exactly one comma, or text that GetLatLon cannot parse, is skipped
                    // without a message.
                    string[] SA = P0.Split(',', StringSplitOptions.TrimEntries);
                    if (SA.Length == 2 && ClassGlobal.GetLatLon(SA[0], SA[1], out double Lat, out double Lon))
                    {
                      ClassShorelineTrace.ShorelineStartPointList.Add(new ClassCoordinate(Lat, Lon));
                      // The text is recorded only after a successful parse, so unparseable points
                      // never block a later, valid duplicate.
                      coordinateList.Add(P0);
                    }
                  }
                }
              }
            }
            catch (Exception e1) { Log.Write(true, "@E01.388", $"Documents_GetStartPointList: {e1.Message} '{shorelineFile}'"); }
          }
          // The checkbox is re-enabled only if at least one start point was found. It stays
          // unchecked either way, so the user must choose to draw the points.
          if (ClassShorelineTrace.ShorelineStartPointList.Count > 0)
          {
            xbDrawStartPoints.IsEnabled = true;
          }
          else
          {
            MB.OK(this, $"Could not find any shoreline 'csv-files' starting-points in the folder: '{MODEL_CLASSES_PATH}'", "Could not list the shoreline starting-points");
          }
        }
      }
      // Now, reload the LoadedTempFile
      if (File.Exists(LoadedTempFile))
      {
        // Reloading restores the working set the user had before the scan. If the reload fails,
        // the error is only logged; no message is shown.
        try { ClassShorelineTrace.Load(this, LoadedTempFile); GetShorelineLength(); }
        catch (Exception e1) { Log.Write(true, "@E01.389", $"Could not reload the csv-file: '{LoadedTempFile}'. {e1.Message}"); }
      }
      // Without a file to reload, the shorelines of the last scanned file are cleared, so the
      // working set is left empty and only the start-point list remains.
      else { ClassShorelineTrace.Shorelines.Clear(); }

      // None of the branches above returns early, so this cleanup runs after every outcome,
      // including each error message.
      bnGetStartPointList.IsEnabled = true;
      SetActivityNotification($"", ActivityType.ShortDuration);
      SetStatus("");
      Cursor = Cursors.Arrow;
    }

    /// <summary>Ask the user for a single point of interest in Lat/Lon and float to it.</summary>
    /// <param name="c">Plot-Get-Single-Panorama Clicked</param>
    /// <param name="e">The associated argument</param>
    // @F02.109
    private async void Plot_GotoLatLon(object c, RoutedEventArgs e)
    {
      await GotoLatLon();
    }

    #endregion PLOT1 CONTROLS

    #region MENU OPENED

    // @F02.110
    private void Plot_MenuOpened(object c, RoutedEventArgs e)
    {
      // Keeps the menu check mark in step with the real visibility of the drawing-sequence window.
      // If the window was never created, the check mark is left unchanged.
      if (wndDrawingSequence != null) { menuPlotDrawingSequence.IsChecked = wndDrawingSequence.IsVisible; }
    }

    #endregion MENU OPENED

    #region MOUSE 

    // @F02.111
    /// <summary>Right Mouse Button</summary>
    /// <param name="sender">The object sender</param>
    /// <param name="e">The passed event argument</param>
    private async void Plot_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      try
      {
        // Stores the coordinate text that worldLL shows at the moment of the right-click.
        rightClickLatLon = worldLL.Text;
        // The click position is taken in canvasOverlay coordinates, the space that
        // GetShorelineLatLon and GetShorelinePoint work in.
        Point XY = e.GetPosition(canvasOverlay);
        // Delete, Copy and Cut are one-shot modes. The mode is reset to None before anything else,
        // so each request uses exactly one right-click. Marking the event handled keeps later
        // handlers on the route from acting on it.
        if (ShorelineEdit == SHORELINE_EDIT.Delete)
        {
          e.Handled = true;
          ShorelineEdit = SHORELINE_EDIT.None;
          Point? shorelinePointLL = GetShorelineLatLon(XY);
          // A click that finds no shoreline point ends the request and removes any selection
          // marker.
          if (!shorelinePointLL.HasValue) { canvasOverlay.Children.Remove(SelectedShorelinePoint); return; }
          ShowMouseCursorText(null, null, false);
          if (!canvasOverlay.Children.Contains(SelectedShorelinePoint)) { canvasOverlay.Children.Add(SelectedShorelinePoint); }
          // Relies on GetShorelinePoint returning a value whenever GetShorelineLatLon did; the !
          // operator does not check this.
          Point dotXY = GetShorelinePoint(XY)!.Value;
          // Centers the marker on the point. For a 10-pixel dot at (200,150), Top is 145 and Left
          // is 195. ActualWidth and ActualHeight are 0 until the marker has been laid out once.
          System.Windows.Controls.Canvas.SetTop(SelectedShorelinePoint, dotXY.Y - (SelectedShorelinePoint.ActualHeight / 2.0));
          System.Windows.Controls.Canvas.SetLeft(SelectedShorelinePoint, dotXY.X - (SelectedShorelinePoint.ActualWidth / 2.0));
          foreach (ClassShoreline SS in ClassShorelineTrace.Shorelines)
          {
            foreach (string p in SS.Points)
            {
              string[] pa = p.Split(',');
              if (pa.Length == 2 && ClassGlobal.GetLatLon(pa[0], pa[1], out double latP, out double lonP))
              {
                // Y holds latitude and X holds longitude. Both are matched with exact double
                // equality against the parsed stored text.
                if (latP == shorelinePointLL.Value.Y)
                {
                  if (lonP == shorelinePointLL.Value.X)
                  {
                    // If the user declines, the loop keeps going, so the same point in another
                    // shoreline can prompt again.
                    bool ok = MB.Yes(this, $"The program will delete the shoreline containing the selected shoreline point.\r\n\r\nDo you really want to delete this shoreline?", "Verify: Delete the selected shoreline");
                    if (ok)
                    {
                      // The shoreline is removed and the view redrawn before the save. A failed
                      // save is reported together with the file name, but the shoreline stays
                      // removed in memory.
                      ClassShorelineTrace.RemoveShoreline(SS);
                      await RedrawAsync();
                      await ClassGlobal.Delay("@D01.390", 100);
                      try { SaveShorelines(); }
                      catch (Exception ex) { MB.OK(this, $"{ex.Message}\r\n'{ClassShorelineTrace.ShorelineFile}'", "Could not save the shorelines to the csv-file"); }
                      canvasOverlay.Children.Remove(SelectedShorelinePoint);
                      return;
                    }
                  }
                }
              }
            }
          }
          // Reached when no shoreline matched or the user declined. The marker is removed either
          // way.
          canvasOverlay.Children.Remove(SelectedShorelinePoint);
          return;
        }
        else if (ShorelineEdit == SHORELINE_EDIT.Copy)
        {
          e.Handled = true;
          ShorelineEdit = SHORELINE_EDIT.None;
          Point? shorelinePointLL = GetShorelineLatLon(XY);
          if (!shorelinePointLL.HasValue) { canvasOverlay.Children.Remove(SelectedShorelinePoint); return; }
          ShowMouseCursorText(null, null, false);
          if (!canvasOverlay.Children.Contains(SelectedShorelinePoint)) { canvasOverlay.Children.Add(SelectedShorelinePoint); }
          Point dotXY = GetShorelinePoint(XY)!.Value;
          System.Windows.Controls.Canvas.SetTop(SelectedShorelinePoint, dotXY.Y - (SelectedShorelinePoint.ActualHeight / 2.0));
          System.Windows.Controls.Canvas.SetLeft(SelectedShorelinePoint, dotXY.X - (SelectedShorelinePoint.ActualWidth / 2.0));
          foreach (ClassShoreline SS in ClassShorelineTrace.Shorelines)
          {
            foreach (string p in SS.Points)
            {
              string[] pa = p.Split(',');
              if (pa.Length == 2 && ClassGlobal.GetLatLon(pa[0], pa[1], out double latP, out double lonP))
              {
                if (latP == shorelinePointLL.Value.Y)
                {
                  if (lonP == shorelinePointLL.Value.X)
                  {
                    // Only closed shorelines, or shorelines with an END, can be copied. For an
                    // open shoreline a message is shown and the search continues.
                    if (SS.IsClosed() || SS.HasEND())
                    {
                      System.Windows.Clipboard.Clear();
                      if (SS.Points.Count > 0)
                      {
                        // Builds the clipboard text. Points "1,2" and "3,4" give "SHORELINE
                        // POINTS: 1,2 | 3,4".
                        string SSP = $"SHORELINE POINTS: {SS.Points[0]}";
                        for (int j = 1; j < SS.Points.Count; j++) { SSP = $"{SSP} | {SS.Points[j]}"; }
                        System.Windows.Clipboard.SetText(SSP);
                        canvasOverlay.Children.Remove(SelectedShorelinePoint);
                        return;
                      }
                    }
                    else { MB.OK(this, "Cannot copy an open shoreline. The selected shoreline is not 'closed' or does not have an 'END'.", "Could not copy the shoreline"); }
                  }
                }
              }
            }
          }
          canvasOverlay.Children.Remove(SelectedShorelinePoint);
          return;
        }
        else if (ShorelineEdit == SHORELINE_EDIT.Cut)
        {
          e.Handled = true;
          ShorelineEdit = SHORELINE_EDIT.None;
          Point? shorelinePointLL = GetShorelineLatLon(XY);
          if (!shorelinePointLL.HasValue) { canvasOverlay.Children.Remove(SelectedShorelinePoint); return; }
          ShowMouseCursorText(null, null, false);
          if (!canvasOverlay.Children.Contains(SelectedShorelinePoint)) { canvasOverlay.Children.Add(SelectedShorelinePoint); }
          Point dotXY = GetShorelinePoint(XY)!.Value;
          System.Windows.Controls.Canvas.SetTop(SelectedShorelinePoint, dotXY.Y - (SelectedShorelinePoint.ActualHeight / 2.0));
          System.Windows.Controls.Canvas.SetLeft(SelectedShorelinePoint, dotXY.X - (SelectedShorelinePoint.ActualWidth / 2.0));
          foreach (ClassShoreline SS in ClassShorelineTrace.Shorelines)
          {
            foreach (string p in SS.Points)
            {
              string[] pa = p.Split(',');
              if (pa.Length == 2 && ClassGlobal.GetLatLon(pa[0], pa[1], out double latP, out double lonP))
              {
                if (latP == shorelinePointLL.Value.Y)
                {
                  if (lonP == shorelinePointLL.Value.X)
                  {
                    // In Cut, the clipboard is cleared before the closed/END check, so a refused
                    // cut still leaves the clipboard empty.
                    System.Windows.Clipboard.Clear();
                    if (SS.IsClosed() || SS.HasEND())
                    {
                      if (SS.Points.Count > 0)
                      {
                        string SSP = $"SHORELINE POINTS: {SS.Points[0]}";
                        for (int j = 1; j < SS.Points.Count; j++) { SSP = $"{SSP} | {SS.Points[j]}"; }
                        System.Windows.Clipboard.SetText(SSP);
                        // The shoreline is removed only after its text is on the clipboard, then
                        // the view is redrawn and the shorelines saved, in the same order as
                        // Delete.
                        ClassShorelineTrace.RemoveShoreline(SS);
                        await RedrawAsync();
                        await ClassGlobal.Delay("@D01.391", 100);
                        try { SaveShorelines(); }
                        catch (Exception ex) { MB.OK(this, $"{ex.Message}\r\n'{ClassShorelineTrace.ShorelineFile}'", "Could not save the shorelines to the csv-file"); }
                        canvasOverlay.Children.Remove(SelectedShorelinePoint);
                        return;
                      }
                    }
                    else { MB.OK(this, "Cannot copy and delete an open shoreline. The selected shoreline is not 'closed' or does not have an 'END'.", "Could not cut the shoreline"); }
                  }
                }
              }
            }
          }
          canvasOverlay.Children.Remove(SelectedShorelinePoint);
          return;
        }

        // When no retrace is in progress, any half-made selection is dropped. This return, like
        // every return inside the try block, skips the final redraw and cursor reset.
        if (retraceMode == RetraceMode.None)
        {
          RetraceP1 = null;
          RetraceP2 = null;
          return;
        }
        else if (retraceMode == RetraceMode.P1)
        {
          e.Handled = true;
          // First step of a retrace: the shoreline point is stored as the start, the mode moves to
          // P2, and the cursor text asks for the end point. A click off the shoreline changes
          // nothing.
          Point? retraceP = GetShorelineLatLon(XY);
          if (!retraceP.HasValue) { return; }
          ShowMouseCursorText(XY, $"Select retrace section end-point", false);
          retraceMode = RetraceMode.P2;
          RetraceP1 = retraceP;
          return;
        }
        else if (retraceMode == RetraceMode.P2)
        {
          e.Handled = true;
          // If P2 is active without a start point, the selection restarts at P1.
          if (!RetraceP1.HasValue)
          {
            retraceMode = RetraceMode.P1;
            RetraceP2 = null;
            return;
          }
          Point? retraceP = GetShorelineLatLon(XY);
          if (!retraceP.HasValue) { return; }
          RetraceShorelineData(false);
          ShowMouseCursorText(null, null, false);
          RetraceP2 = retraceP;
          await RedrawAsync();
          await ClassGlobal.Delay("@D01.392", 100);
          Point p1 = RetraceP1.Value;
          Point p2 = RetraceP2.Value;
          // Both points are formatted as "lat,lon" with six decimals to match the stored point
          // text. For example, Y=45.1234567 and X=-66.5 give "45.123457,-66.500000". Stored points
          // in any other format are never matched.
          string rp1 = $"{p1.Y:F6},{p1.X:F6}";
          string rp2 = $"{p2.Y:F6},{p2.X:F6}";
          if (rp1 == rp2)
          {
            MB.OK(this, $"The selected shoreline section points are the same: '{rp1}'.", "Could not retrace the shoreline section");
          }
          else
          {
            // Looks for a shoreline in which rp1 comes before rp2. If the two points are chosen in
            // reverse order along the shoreline, no match is found.
            for (int i = 0; i < ClassShorelineTrace.Shorelines.Count; i++)
            {
              ClassShoreline sh = ClassShorelineTrace.Shorelines[i];
              for (int j = 0; j < sh.Points.Count; j++)
              {
                if (rp1 == sh.Points[j])
                {
                  for (int k = j + 1; k < sh.Points.Count; k++)
                  {
                    if (rp2 == sh.Points[k])
                    {
                      bool ok = MB.Yes(this, $"The program will delete the shoreline points between the two selected points.\r\n\r\nDo you want to retrace the shoreline section now?", "Verify: Retrace shoreline section");
                      if (ok)
                      {
                        // The new shoreline keeps the points after k, then the points before j,
                        // and drops j through k. For points A B C D E F with j=1 (B) and k=3 (D),
                        // it becomes E F A. The Contains checks skip repeated points.
                        ClassShoreline ShorelineSection = new ClassShoreline();
                        for (int l = k + 1; l < sh.Points.Count; l++)
                        {
                          Cursor = Cursors.Wait;
                          if (!ShorelineSection.Points.Contains(sh.Points[l]))
                          {
                            ShorelineSection.Points.Add(sh.Points[l]);
                          }
                        }
                        for (int l = 0; l < j; l++)
                        {
                          Cursor = Cursors.Wait;
                          if (!ShorelineSection.Points.Contains(sh.Points[l]))
                          {
                            ShorelineSection.Points.Add(sh.Points[l]);
                          }
                        }
                        // The old shoreline is replaced with the shortened one. The start point is
                        // set at the section end (p2), and the plot is centered on the section
                        // start (p1).
                        ClassShorelineTrace.Shorelines.Remove(sh);
                        ClassShorelineTrace.AddShoreline(ShorelineSection, false);
                        ClassShorelineTracerData.SetStartPoint(p2.Y, p2.X);
                        SetPlotCenter(p1.Y, p1.X);
                        await RedrawAllAsync();
                        Cursor = Cursors.Arrow;
                        MB.OK(this, $"The program is ready to receive new shoreline point.", "Retrace shoreline section");
                        // Jumping to the label skips the "not found" message, both when the user
                        // accepts and when the user declines.
                        goto ExitRetraceShoreline;
                      }
                      else { goto ExitRetraceShoreline; }
                    }
                  }
                }
              }
            }
            // Reached only when no shoreline has rp1 followed later by rp2.
            MB.OK(this, $"Could not find the start or end point in the shorelines.", "Could not retrace the shoreline section");
          }
        ExitRetraceShoreline:
          RetraceP1 = null;
          // Both retrace points are cleared on every outcome of the P2 step.
          RetraceP2 = null;
        }
      }
      catch (Exception ex) { Log.Write(true, $"@E01.393", $"{ex.Message}\r\n{ex.StackTrace}"); }
      // Reached after the P2 step or after any exception was logged. The view is fully redrawn and
      // the cursor restored.
      await RedrawAllAsync();
      Cursor = Cursors.Arrow;
    }
    #endregion MOUSE
    #endregion IMAGE
  }
}
