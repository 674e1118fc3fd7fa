/*
 * Handles the schedules window's lifecycle events and a timer that refreshes its controls. Closing
 * is always cancelled: it is refused while a schedule, classification or tracing runs; otherwise
 * modified data is saved, placement is stored, displayed shorelines are cleared and the window is
 * hidden. Loading restores the stored placement, keeps it on a display and sets the model type.
 * The timer disables the window during training, offers to reload an externally changed schedule,
 * and sets controls from the busy state, the selected schedule shoreline and the current
 * shoreline's point count.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.ML.Data;
using Shoreline_Tracer_Library;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static Shoreline_Tracer_Library.TypeModel;
using static Shoreline_Tracer_Library.SHORELINE_STATE;
using static Shoreline_Tracer_Library.TRACING_STATUS;

namespace Shoreline_Tracer.Windows
{
  /// <summary>
  /// Interaction logic for WndSchedules.xaml
  /// </summary>
  public partial class WndSchedules : Window
  {
    private async void Windows_Closing(object c, System.ComponentModel.CancelEventArgs e)
    {
      // Cancelling first means the early returns leave the window open, and the normal path only
      // hides it, so the same instance can be shown again.
      e.Cancel = true;

      if (IsStarted)
      {
        MB.OK(this, "To close the window, first stop the shoreline tracing schedule.", "Could not close the schedule form.");
        return;
      }

      if (ClassData.IsClassifying || ClassData.IsTracing)
      {
        MB.OK(this, "To close the window, in the Classifier, stop the shoreline tracing.",
          "Could not close the schedule form.");
        return;
      }


      // Saving and storing placement happen only while the window is visible.
      if (IsVisible)
      {
        if (ClassData.IsModified)
        {
          // Save
          string path = ClassSchedules.GetSessionDataFile();

          // An empty session path skips saving session data without any message.
          if (!string.IsNullOrEmpty(path))
          {
            try
            {
              await ClassData.Save(path);
            }
            catch (Exception ex)
            {
              // Save failures are only logged, so closing goes on.
              Log.Write(true, "@E59.113", "WndSchedules.Windows_Closing data: " + ex.Message);
            }
          }
        }

        // Data file for the shoreline tracer
        if (ClassShorelineTracerData.IsModified)
        {
          try
          {
            ClassShorelineTracerData.Save("");
          }
          catch (Exception ex)
          {
            Log.Write(true, "@E59.114", "WndSchedules.Windows_Closing shoreline tracer data: " + ex.Message);
          }
        }

        // Saved output files from the shoreline tracer
        if (ClassShorelineTrace.IsModified)
        {
          MainWindow.Object.SaveShorelines();
        }

        // A manual startup location lets Window_Loaded reapply these coordinates, and the window
        // is set to Normal before its size and position are read.
        DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
        WindowState = WindowState.Normal;
        DefaultSettings.Height = ActualHeight;
        DefaultSettings.Width = ActualWidth;
        DefaultSettings.Left = Left;
        DefaultSettings.Top = Top;
        DefaultSettings.Save();
      }

      DrawStartPoint = false;
      MainWindow.Object.WndDocuments.WndReturnPaths.Hide();

      // The start point and shorelines are cleared and redrawn only when the main window is
      // neither shutting down nor closing.
      if (!MainWindow.Object.IsShuttingDown && !MainWindow.Object.IsClosing)
      {
        // The modified flag is restored after clearing, so removing the start point and shorelines
        // does not change whether tracer data counts as needing a save.
        bool isModified = ClassShorelineTracerData.IsModified;
        ClassShorelineTracerData.RemoveStartPoint(true);
        ClassShorelineTrace.ShorelinesClear();
        ClassShorelineTracerData.IsModified = isModified;
        await MainWindow.Object.RedrawAllAsync();
      }

      Hide();
    }

    private void Window_Loaded(object c, RoutedEventArgs _1)
    {
      DefaultSettings.Reload();
      Height = DefaultSettings.Height;
      Width = DefaultSettings.Width;
      Left = DefaultSettings.Left;
      Top = DefaultSettings.Top;
      (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
      WindowStartupLocation = DefaultSettings.StartupLocation;

      // Ensure we're in the schedules window
      ClassModels.TypeModel = Micro;

      IsReady = true;
      Hide();
      Show();
    }

    private async void Timer_UpdateControls(object c, EventArgs _1)
    {
      // The assignment disables the whole window while training and returns before any other
      // control is updated.
      if (!(IsEnabled = !ClassData.IsTraining))
      {
        return;
      }

      // A non-empty change type marks an external schedule change; it is cleared whether or not
      // the user reloads, so each change prompts once.
      if (!string.IsNullOrEmpty(ScheduleChangeType))
      {
        if (MB.Yes(this, $"'{ScheduleChangePath}'\r\n\r\nDo you want to reload the schedule now?", 
          "The schedule '" + ScheduleChangeType + "' externally"))
        {
          try
          {
            await ReopenSchedule();
          }
          catch (Exception ex)
          {
            MB.OK(this, ex.Message, "Could not re-open the schedule");
          }
        }

        ScheduleChangeType = null;
      }

      if (MainWindow.Object.IsRotated())
      {
        bnOrient0.Visibility = Visibility.Visible;
      }
      else
      {
        bnOrient0.Visibility = Visibility.Collapsed;
      }

      // Waiting panels, verification, training-image creation and a running schedule all count as
      // busy.
      IsBusy = IsStarted || ClassData.IsTraining || ClassData.IsClassifying || bdVerifying.IsVisible || 
               updatingScheduleWait.IsVisible || undefinedScheduleWait.IsVisible || MainWindow.Object.IsCreatingTrainingImages;

      bnScheduleStart.IsEnabled = !IsBusy && ClassSchedules.IsOpen;
 
      bnSchedulePause.IsEnabled = !IsBusy && ClassSchedules.IsOpen;

      if (IsBusy)
      {
        gbShorelines.Visibility = Visibility.Collapsed;
      }
      else if (!gbShorelines.IsVisible && bnGotoResumePoint.Tag == null && ClassSchedules.IsOpen)
      {
        gbShorelines.Visibility = Visibility.Visible;
      }

      // While a schedule runs, pause is re-enabled even though busy disabled it above.
      if (IsStarted)
      {
        bnSchedulePause.IsEnabled = true;
      }
      else if (scheduleShoreline != null)
      {
        // For a stop point the handler returns here, skipping the point-count updates below.
        if (scheduleShoreline.IsStopPoint)
        {
          bdClosed.Visibility = Visibility.Collapsed;
          return;
        }

        MainWindow.Object.UpdateTrainerClassifierMenus();

        // A closed shoreline hides its data and returns early, also skipping the point-count
        // updates.
        if (scheduleShoreline.State == SHORELINE_STATE.IsClosed)
        {
          bdAutoCloseTrace.Visibility = Visibility.Collapsed;
          gbShorelineData.Visibility = Visibility.Collapsed;
          bdClosed.Visibility = Visibility.Visible;
          xbAutoCloseTrace.IsChecked = false;
          return;
        }

        bdClosed.Visibility = Visibility.Collapsed;
        bdStopPoint.Visibility = Visibility.Collapsed;
        UpdateShorelineDataGroup();

        // Reset is hidden for closed tracing. With more than one point it is only shown when the
        // resume angle is invalid and is otherwise left as it was. Without points it is shown when
        // the file name is in the reset list, ignoring case.
        if (scheduleShoreline.TracingStatus == TRACING_STATUS.IsClosed)
        {
          bnReset.Visibility = Visibility.Collapsed;
        }
        else if (ClassShorelineTrace.Shoreline.Points.Count > 1)
        {
          if (!IsValidResumeAngle())
          {
            bnReset.Visibility = Visibility.Visible;
          }

          bnSetResumeDirection.IsEnabled = true;
        }
        else if (ClassContains.IgnoreCase(ClassData.TracingResetList, scheduleShoreline.FileName))
        {
          bnReset.Visibility = Visibility.Visible;
        }
        else
        {
          bnReset.Visibility = Visibility.Collapsed;
        }
      }

      var count = ClassShorelineTrace.Shoreline.Points.Count;
      var s = count == 1 ? "" : "s";

      // No points forces the length to zero so the header never shows a stale length.
      if (count == 0)
      {
        ClassShorelineTrace.Shoreline.Kilometers = 0;
      }

      // Kilometres times 0.5399568 give nautical miles, e.g. 10 km shows as 5.400 nms; one point
      // reads "point", any other count "points".
      gbShorelineData.Header = $"The selected shoreline group. point{s} {count}, length {ClassShorelineTrace.Shoreline.Kilometers:F3} kms, {ClassShorelineTrace.Shoreline.Kilometers * 0.5399568:F3} nms.";

      // Change stays enabled only while the data group is disabled.
      bnShorelineDataChange.IsEnabled = !gbShorelineData.IsEnabled;

      if (IsStarted)
      {
        bnShorelineDataGotoStart.IsEnabled = false;
        bnShorelineDataGotoEnd.IsEnabled = false;
        bnSetResumeDirection.IsEnabled = false;
      }
      else if (count == 0)
      {
        xbDrawScheduleStartPoints.IsChecked = false;
        xbDrawScheduleStartPoints.IsEnabled = false;
        xbDrawScheduleShorelines.IsChecked = false;
        xbDrawScheduleShorelines.IsEnabled = false;
        bnShorelineDataGotoStart.IsEnabled = false;
        bnShorelineDataGotoEnd.IsEnabled = false;
        bnSetResumeDirection.IsEnabled = false;
        bnOpenSessionFolder.IsEnabled = false;
        bnFitView2.IsEnabled = false;
        bnFitView.IsEnabled = false;

        // With no points but a start point, the start point is added as "lat,lon" with six
        // decimals, e.g. "-33.500000,151.200000", so the next tick sees one point and takes the
        // enabling branch.
        if (ClassShorelineTracerData.StartPoint != null)
        {
          double lat = ClassShorelineTracerData.StartPoint.Lat;
          double lon = ClassShorelineTracerData.StartPoint.Lon;
          ClassShorelineTrace.Shoreline.Points.Add($"{lat:F6},{lon:F6}");

          bnShorelineDataGotoStart.IsEnabled = false;
        }
      }
      else
      {
        bnSetResumeDirection.IsEnabled = true;
        xbDrawScheduleStartPoints.IsChecked = MainWindow.Object.DrawScheduleStartPoints;
        xbDrawScheduleShorelines.IsChecked = MainWindow.Object.DrawScheduleShorelines;
        xbDrawScheduleStartPoints.IsEnabled = true;
        xbDrawScheduleShorelines.IsEnabled = true;
        bnShorelineDataGotoStart.IsEnabled = true;
        bnShorelineDataGotoEnd.IsEnabled = true;
        bnOpenSessionFolder.IsEnabled = true;
        bnFitView2.IsEnabled = true;
        bnFitView.IsEnabled = true;
      }
    }
  }
}
