/*
 * A reusable tool window that collects progress lines, shows counts of prediction errors and
 * warnings and a status line, and keeps its own size and position in user-scoped settings.
 * Window_Loaded hides the window, reloads the saved geometry, starts a one-second timer and sets
 * IsReady before showing it again. Closing is always cancelled and turned into a hide that saves
 * the geometry, so the same instance lives on between uses. The Stop button hides the window and
 * stops the job of its owner, and the timer keeps Stop enabled only while a classifier owner is
 * classifying.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows;

using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

using static Shoreline_Tracer_Library.ClassData;

namespace Shoreline_Tracer.Windows
{
  /// <summary>
  /// Interaction logic for WndClassifierProgressLog.xaml
  /// </summary>
  public partial class WndClassifierProgressLog : Window
  {
    /// <summary>
    /// Set true only at the end of Window_Loaded, so the final Show there is the first visibility
    /// change that writes the waiting status.
    /// </summary>
    bool IsReady;
    /// <summary>
    /// Ticks once a second; Window_Loaded subscribes Timer_UpdateControls and starts it, so nothing
    /// updates before the window has loaded.
    /// </summary>
    readonly System.Windows.Threading.DispatcherTimer timerUpdate = new() { Interval = new TimeSpan(0, 0, 1) };

    private readonly ClassLog Log = new("WndClassifierProgressLog");

    protected sealed class Settings : ApplicationSettingsBase
    {
      [UserScopedSetting, DefaultSettingValue("True")]
      public Boolean WndDrawTracingProgress
      {
        get { return ((Boolean)this["WndDrawTracingProgress"]); }
        set { this["WndDrawTracingProgress"] = value; }
      }

      /// <summary>
      /// Saving resulting Shorelines if it did not improve after this number of images.
      /// 0: Save Shoreline and continue
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("50")]
      public Int32 SaveShorelineInterval
      {
        get { return ((Int32)this["SaveShorelineInterval"]); }
        set { this["SaveShorelineInterval"] = value; }
      }

      /// <summary>
      /// Save Shoreline only after tiles change
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1")]
      public Byte WaterTiles
      {
        get { return ((Byte)this["WaterTiles"]); }
        set { this["WaterTiles"] = value; }
      }

      /// <summary>
      /// Save Shoreline only after tiles change
      /// </summary>
      [UserScopedSetting, DefaultSettingValue("1")]
      public Byte LandTiles
      {
        get { return ((Byte)this["LandTiles"]); }
        set { this["LandTiles"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("Normal")]
      public WindowState WindowState
      {
        get { return ((WindowState)this["WindowState"]); }
        set { this["WindowState"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("CenterOwner")]
      public WindowStartupLocation StartupLocation
      {
        get { return ((WindowStartupLocation)this["StartupLocation"]); }
        set { this["StartupLocation"] = value; }
      }

      [UserScopedSetting(), DefaultSettingValue("4")]
      public Double Top
      {
        get { return ((Double)this["Top"]); }
        set { this["Top"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("4")]
      public Double Left
      {
        get { return ((Double)this["Left"]); }
        set { this["Left"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("450")]
      public Double Width
      {
        get { return ((Double)this["Width"]); }
        set { this["Width"] = value; }
      }

      [UserScopedSetting, DefaultSettingValue("140")]
      public Double Height
      {
        get { return ((Double)this["Height"]); }
        set { this["Height"] = value; }
      }
    }

    /// <summary>
    /// Reloaded in Window_Loaded and saved in Window_Closing; the other settings properties are not
    /// read in this window.
    /// </summary>
    protected Settings DefaultSettings = new();

    #region -- Kernel --

    public WndClassifierProgressLog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Appends the text plus CRLF, so a call with no argument adds an empty line; the caret and
    /// scroll position are moved to the end so the newest line stays in view.
    /// </summary>
    public void SetProgress(string text = "")
    {
      tbProgress.Text += text + "\r\n";
      tbProgress.SelectionStart = tbProgress.Text.Length;
      tbProgress.ScrollToEnd();

      if (IsVisible) MainWindow.Object.AwaitRenderUpdate();
    }
    /// <summary>
    /// Errors take precedence over warnings: (2, 5) gives pink, (0, 3) gives orange, and (0, 0)
    /// gives white.
    /// </summary>
    public void ShowInvalid(int errors, int warnings)
    {
      tbInvalid.Text = $"Prediction: errors {errors}, warnings {warnings}";
      if (errors > 0) tbInvalid.Background = System.Windows.Media.Brushes.Pink;
      else if (warnings > 0) tbInvalid.Background = System.Windows.Media.Brushes.Orange;
      else tbInvalid.Background = System.Windows.Media.Brushes.White;
    }

    /// <summary>
    /// Text sent while the window is hidden is dropped, not queued; null is shown as an empty
    /// status.
    /// </summary>
    public void SetStatus(string text)
    {
      if (IsVisible)
      {
        tbStatus.Text = text ?? "";

        MainWindow.Object.AwaitRenderUpdate();
      }
    }

    /// <summary>
    /// Only the progress log is emptied; the status line and the prediction counts keep their
    /// values.
    /// </summary>
    public void Clear()
    {
      tbProgress.Text = "";
    }

    #endregion

    #region == EVENTS ==

    private void Keyboard_PreviewKeyDown(object c, System.Windows.Input.KeyEventArgs e)
    {
      try
      {
        if (e.Key == System.Windows.Input.Key.Z)
        {
          ClassHelp.Show(nameof(WndClassifierProgressLog));
          e.Handled = true;
        }
      }
      catch (Exception ex)
      {
        Log.Write(true, "@E29.001", "Keyboard_PreviewKeyDown: " + ex.Message);
      }
    }

    private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
    {
      if (IsVisible && IsReady) SetStatus("Awaiting classifications . . .");
    }

    /// <summary>
    /// Progress box height is the window height minus the control panel and its vertical margins,
    /// less 50: with 140, 30, 4 and 4 it is 52. In a small window the result can go negative, and
    /// WPF then throws when it is assigned; the empty catch ignores that.
    /// </summary>
    private void Window_SizeChanged(object c, SizeChangedEventArgs _)
    {
      try
      {
        var height = ActualHeight - controls.ActualHeight - controls.Margin.Top - controls.Margin.Bottom;
        var width = ActualWidth - bnStop.ActualWidth;
        tbProgress.Height = height - 50;
        tbStatus.Width = width - 16 - 18;
      }
      catch { }
    }

    /// <summary>
    /// StartupLocation becomes Manual so the next load places the window at the saved Left and Top.
    /// The window state is stored before it is reset to Normal.
    /// </summary>
    private void Window_Closing(object c, System.ComponentModel.CancelEventArgs e)
    {
      e.Cancel = true;

      if (IsVisible)
      {
        DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
        DefaultSettings.WindowState = WindowState;
        WindowState = WindowState.Normal;
        DefaultSettings.Height = Math.Max(Height, ActualHeight);
        DefaultSettings.Width = Math.Max(Width, ActualWidth);
        DefaultSettings.Left = Left;
        DefaultSettings.Top = Top;
        DefaultSettings.Save();
        Hide();
      }
    }

    /// <summary>
    /// The window stays hidden while its saved geometry is applied, then reappears at the restored
    /// size and position.
    /// </summary>
    private void Window_Loaded(object c, RoutedEventArgs _)
    {
      Hide();
      DefaultSettings.Reload();

      Height = DefaultSettings.Height; Width = DefaultSettings.Width;
      Left = DefaultSettings.Left; Top = DefaultSettings.Top;
      (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

      WindowStartupLocation = DefaultSettings.StartupLocation;
      timerUpdate.Tick += Timer_UpdateControls;
      timerUpdate.Start();
      IsReady = true;
      Show();
    }

    private async void Button_Stop(object c, RoutedEventArgs _)
    {
      // Close only hides the window. The owner's job is stopped: the classifier's, or the
      // trainer's training, as the trainer's Stop does.
      Close();
      if (Owner is WndClassifier) await MainWindow.Object.ClassifierStop();
      else if (Owner is WndTrainer) MainWindow.Object.TrainerStop();
    }

    /// <summary>
    /// For any owner other than a classifier, the timer leaves the Stop button's enabled state as
    /// it is; while Stop is enabled, the log is scrolled to its end every second.
    /// </summary>
    private void Timer_UpdateControls(object c, EventArgs _)
    {
      // control status updates
      if (Owner is WndClassifier) bnStop.IsEnabled = IsClassifying;

      if (bnStop.IsEnabled) tbProgress.ScrollToEnd();
    }

    #endregion
  }
}
