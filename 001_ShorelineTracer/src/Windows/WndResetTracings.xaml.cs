/*
 * Shows a list of session names and resets the tracing of the selected one by passing its name to
 * MainWindow.Object.WndSchedules.ResetTracing. The window is reused rather than destroyed: closing
 * only hides it after recording its size and position. Each time it becomes visible, the persisted
 * Settings are reloaded into its geometry, check boxes and reset-scale box. Edits to the check
 * boxes and reset scale change only the in-memory Settings until that closing step calls Save.
 */
using Microsoft.Win32;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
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
  public partial class WndResetTracings : Window
  {
    /// <summary>
    /// Set by Window_Loaded; TextBox_ResetScale and Window_VisibleChanged do nothing while it is
    /// false.
    /// </summary>
    private bool IsReady        = false;
    private readonly ClassLog Log            = new(nameof(WndResetTracings));
    protected Settings DefaultSettings = new();

    public WndResetTracings()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Replaces every item with one per name, in the given order. When the list is not empty,
    /// selecting index 0 raises ListView_SelectionChanged, which resets the first session's tracing
    /// straight away.
    /// </summary>
    public void AddListViewItems(List<string> sessionNames)
    {
      listView.Items.Clear();
      foreach (string fn in sessionNames)
      {
        ListViewItem li = new() { Content = fn };
        listView.Items.Add(li);
      }
      listView.SelectedIndex = 0;
    }


    public void SelectNextReset()
    {
      if (listView.Items.Count > 0)
        listView.SelectedIndex = 0;
    }


    private void CheckBox_AutoSelectNext(object _c, RoutedEventArgs _e)
    {
      // The null-forgiving cast assumes a two-state check box; the value is written to disk only
      // by Window_Closing.
      DefaultSettings.AutoSelectNext = (bool)xbAutoSelectNext.IsChecked!;
    }


    private void CheckBox_GoToEndPoint(object _c, RoutedEventArgs _e)
    {
      DefaultSettings.GotoEndPoint = (bool)xbGotoEndPoint.IsChecked!;
    }


    /// <summary>
    /// Z opens the help for this window, keyed by the class name; other keys pass through
    /// unhandled, and any failure is logged instead of thrown.
    /// </summary>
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
        Log.Write(ClassLog.Severity.Error, "@E51.001", $"Keyboard_PreviewKeyDown: {exc.Message}");
      }
    }


    private void ListView_SelectionChanged(object _c, SelectionChangedEventArgs _e)
    {
      if (listView.SelectedIndex > -1)
      {
        // Content is the name string set in AddListViewItems; blank names are ignored.
        string sessionName = (string)((ListViewItem)listView.SelectedItem).Content;
        if (!string.IsNullOrWhiteSpace(sessionName))
          MainWindow.Object.WndSchedules.ResetTracing(sessionName);
      }
    }


    // Scale to use when moving to an endpoint.
    private async void TextBox_ResetScale(object _c, TextChangedEventArgs _e)
    {
      if (IsReady)
      {
        tbResetScale.Background = null;
        // byte.TryParse already rejects negatives and values above 255, so the effective range is
        // 0 to ClassMercatorProjection.MaxScale; for example "12" is accepted when MaxScale is at
        // least 12, while "-1" or "300" turn the box pink.
        if (byte.TryParse(tbResetScale.Text.Trim(), out byte rz)
              && (rz >= 0 && rz <= ClassMercatorProjection.MaxScale))
        {
          // The plot is rescaled before the value is stored.
          await MainWindow.Object.SetPlotScale(rz, true);
          ClassData.EndPointResetPlotScale = rz;

          DefaultSettings.ResetScale = rz;
        }
        else
          tbResetScale.Background = System.Windows.Media.Brushes.Pink;
      }
    }


    private void Window_VisibleChanged(object _c, DependencyPropertyChangedEventArgs _e)
    {
      if (IsReady && IsVisible)
      {
        // Reload rereads the last saved values, so in-memory changes that were never saved are
        // replaced here.
        DefaultSettings.Reload();
        Height          = DefaultSettings.Height;
        Width           = DefaultSettings.Width;
        Left            = DefaultSettings.Left;
        Top             = DefaultSettings.Top;
        (Top, Left)     = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
        WindowStartupLocation = DefaultSettings.StartupLocation;

        xbAutoSelectNext.IsChecked          = DefaultSettings.AutoSelectNext;
        xbGotoEndPoint.IsChecked            = DefaultSettings.GotoEndPoint;
        ClassData.EndPointResetPlotScale    = DefaultSettings.ResetScale;
        // When this differs from the current text, TextBox_ResetScale runs because IsReady is
        // already true, and that also rescales the plot.
        tbResetScale.Text                   = $"{DefaultSettings.ResetScale}";
      }
    }

    // Hide the window
    private void Window_Closing(object _c, CancelEventArgs e)
    {
      // Cancelling keeps the instance alive so it can be shown again; Hide does the visible part
      // of closing.
      e.Cancel = true;
      if (IsVisible)
      {
        // Manual makes later showings use the saved Left and Top instead of centring on the owner.
        DefaultSettings.StartupLocation   = WindowStartupLocation.Manual;
        DefaultSettings.WindowState       = WindowState;
        // The state is recorded first, then set back to Normal before the size and position are
        // read.
        WindowState                       = WindowState.Normal;

        DefaultSettings.Height            = ActualHeight;
        DefaultSettings.Width             = ActualWidth;
        DefaultSettings.Left              = Left;
        DefaultSettings.Top               = Top;
        DefaultSettings.Save();
      }
      Hide();
    }


    private void Window_Loaded(object _c, RoutedEventArgs _e)
    {
      // Set a flag that this window is ready to start responding
      IsReady = true;
    }


    /// <summary>
    /// Per-user values stored by ApplicationSettingsBase under each property's own name. The
    /// defaults (scale 11, 640 by 692 at 4,4, centred on the owner) apply until Save stores others.
    /// </summary>
    protected sealed class Settings : ApplicationSettingsBase
    {
      [UserScopedSetting]
      [DefaultSettingValue("11")]
      public byte ResetScale
      {
        get { return (byte)this[nameof(ResetScale)]; }
        set { this[nameof(ResetScale)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("False")]
      public bool AutoSelectNext
      {
        get { return (bool)this[nameof(AutoSelectNext)]; }
        set { this[nameof(AutoSelectNext)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("True")]
      public bool GotoEndPoint
      {
        get { return (bool)this[nameof(GotoEndPoint)]; }
        set { this[nameof(GotoEndPoint)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("Normal")]
      public System.Windows.WindowState WindowState
      {
        get { return (System.Windows.WindowState)this[nameof(WindowState)]; }
        set { this[nameof(WindowState)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("CenterOwner")]
      public System.Windows.WindowStartupLocation StartupLocation
      {
        get { return (System.Windows.WindowStartupLocation)this[nameof(StartupLocation)]; }
        set { this[nameof(StartupLocation)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("4")]
      public double Top
      {
        get { return (double)this[nameof(Top)]; }
        set { this[nameof(Top)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("4")]
      public double Left
      {
        get { return (double)this[nameof(Left)]; }
        set { this[nameof(Left)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("640")]
      public double Width
      {
        get { return (double)this[nameof(Width)]; }
        set { this[nameof(Width)] = value; }
      }

      [UserScopedSetting]
      [DefaultSettingValue("692")]
      public double Height
      {
        get { return (double)this[nameof(Height)]; }
        set { this[nameof(Height)] = value; }
      }
    }
  }
}
