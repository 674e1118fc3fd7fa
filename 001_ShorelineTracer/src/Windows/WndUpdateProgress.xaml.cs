/*
 * A WPF window that shows a running progress log for an update and lets the user pause, resume or
 * end it. SetStatus sends each line to the log given through SetLog and also appends it to the
 * text box, which is trimmed to its last 100 lines once it holds more than 150. Pausing and
 * termination are exposed through the public IsPaused and ShouldTerminateUpdate properties, and
 * IsPaused is reset to true each time the window is shown. Closing is always cancelled. The size
 * and position are saved to user settings and reloaded on the next show, and the window hides
 * itself only after the user confirms ending an update the owner has started.
 */
namespace Shoreline_Tracer.Windows;

/// <summary>
/// Interaction logic for WndUpdateProgress.xaml
/// </summary>
public partial class WndUpdateProgress : System.Windows.Window
{
    /// <summary>
    /// Starts true and is set back to true each time the window becomes visible, so every showing
    /// begins paused until the user clicks the button.
    /// </summary>
    public bool IsPaused { get; private set; } = true;

    #region Class variables

    /// <summary>
    /// Stays null until SetLog is called, so the owner should call SetLog before showing the window
    /// or sending status lines.
    /// </summary>
    private Shoreline_Tracer_Library.ClassLog Log;

    #endregion Class variables

    #region Data settings

    // ReSharper disable once MemberCanBePrivate.Global
    protected Settings DefaultSettings = new();

    // This string prevents exceed the maximum number of character of the TextBox.
    private string progressText = "";

    /// <summary>
    /// Apply user setting.
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    protected sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Each setting is stored under its own property name through the base indexer, and the
        /// default string is parsed into a double on first use.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("10")]
        // ReSharper disable once UnusedMember.Global
        public double Top
        {
            get => (double)this[nameof(Top)];
            set => this[nameof(Top)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("10")]
        // ReSharper disable once UnusedMember.Global
        public double Left
        {
            get => (double)this[nameof(Left)];
            set => this[nameof(Left)] = value;
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("500")]
        // ReSharper disable once UnusedMember.Global
        public double Width
        {
            get => (double)this[nameof(Width)];
            set => this[nameof(Width)] = value;
        }

        /// <summary>
        /// The default height matches the XAML height of 400.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("400")]
        // ReSharper disable once UnusedMember.Global
        public double Height
        {
            get => (double)this[nameof(Height)];
            set => this[nameof(Height)] = value;
        }
    }

    #endregion Data settings


    #region Window

    public WndUpdateProgress() => this.InitializeComponent();

    /// <summary>
    /// This sets the log of the parent window.
    /// </summary>
    /// <param name="log"></param>
    public void       SetLog(Shoreline_Tracer_Library.ClassLog log) =>             this.Log = log;

    /// <summary>
    /// This is help when the ❔〖Z〗key is pressed.
    /// </summary>
    private void      Keyboard_PreviewKeyDown(object c, System.Windows.Input.KeyEventArgs e)
    {
        try
        {
                 // Marking the key as handled stops the Z key from also reaching the focused
                 // control.
                 if (e.Key == System.Windows.Input.Key.Z) { Shoreline_Tracer.Classes.ClassHelp.Show("WndUpdateProgress"); e.Handled = true; }
        }
        catch (System.Exception exception)
        {
            Log.Write(true, "E50.001", $"Keyboard_PreviewKeyDown: {exception.Message}");
        }
    }

    /// <summary>
    /// A boolean indicating whether the update process should be terminated.
    /// </summary>
    // ReSharper disable once MemberCanBePrivate.Global
    public bool       ShouldTerminateUpdate { get; set; }

    #endregion ClassPublicProperties
    #region ClassPublicSubroutinesAndFunctions

    /// <summary>
    /// This sets status to the log window.
    /// </summary>
    /// <param name="text"></param>
    public void SetStatus(string text = "")
    {
        try
        {
            // The empty catch keeps a failure in the log from stopping the on-screen update.
            Log.Record(text);
        }
        catch
        {
        }

        // While minimized, the box is emptied and the line is not shown, so lines that arrive then
        // are visible only in the log.
        if (WindowState == System.Windows.WindowState.Minimized)
        {
            tbProgress.Clear(); return;
        }

        if (!tbProgress.IsVisible) return;
        tbProgress.Text += $"{text}" + "\r\n";

        // Empty and blank lines are dropped, so they do not count toward the limit. With 151
        // lines, n is 151 and istart is 51, and the 100 lines from index 51 to 150 are kept. The
        // split limit of 200 puts everything past the 199th line into the last element.
        var results = tbProgress.Text.Split("\r\n", 200, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        var n = results.Length;
        if (n > 150)
        {
            tbProgress.Text = "\r\n"; var istart = System.Math.Max(0, n - 100);
            try
            {
                tbProgress.Text = string.Join("\r\n", results, istart, 100);
            }
            catch (System.Exception exception)
            {
                Log.Record($"Join istart = {istart}, n = {n}. {exception.Message}");
            }
            // The trailing line break makes the next appended status start on a new line.
            tbProgress.Text += "\r\n";
        }

        tbProgress.ScrollToEnd();
    }

    #region Pause the update

    /// <summary>
    /// Pauses or resumes the update.
    /// </summary>
    private async void Button_Pause(object c, System.Windows.RoutedEventArgs _1)
    {
        // Each click flips the state, and the button colour, letter and status text then show what
        // the next click will do.
        IsPaused = !IsPaused;
        if (IsPaused)
        {
            tbStatus.Text = "To resume, click the [R] button. To pause, click the [P] button.";
            bnPause.Background = System.Windows.Media.Brushes.Pink; bnPause.Content = "R";

            for (var i = 0; i < 9; i++) await Shoreline_Tracer_Library.ClassGlobal.Delay("@D72.001", 20 + i);
        }
        else
        {
            tbStatus.Text = "Updating the 'Shoreline Tracer' version-2 documents . . .";
            bnPause.Background = System.Windows.Media.Brushes.LightGreen; bnPause.Content = "P";
            // Text saved in progressText is put back into the box on resume and then cleared, so
            // it is restored only once.
            if (!string.IsNullOrWhiteSpace(progressText)) { tbProgress.Text = progressText; progressText = ""; }

            for (var i = 0; i < 9; i++) await Shoreline_Tracer_Library.ClassGlobal.Delay("@D72.002", 20 + i);
        }
    }

    #endregion Pause the update


    #region Window events

    // Window Events
    private async void Window_VisibleChanged(object c, System.Windows.DependencyPropertyChangedEventArgs _1)
    {
        // Settings are applied only when the window becomes visible, not when it is hidden.
        if (!IsVisible) return;

        DefaultSettings.Reload();
        WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
        Height = DefaultSettings.Height;
        Width = DefaultSettings.Width;
        Left = DefaultSettings.Left;
        // The saved bounds are passed to MoveInToDisplay, which returns a corrected Top and Left
        // for the window.
        Top = DefaultSettings.Top;

        (Top, Left) = Shoreline_Tracer_Library.ClassGlobal.MoveInToDisplay(Top, Left, Width, Height);

        Topmost = true; Activate();  Topmost = false;
        // Force the program to show up at the up surface. Workaround = True -> Activate -> False

        bnPause.Background = System.Windows.Media.Brushes.Pink;  bnPause.Content = "R"; IsPaused = true;

        for (var i = 0; i < 9; i++) await Shoreline_Tracer_Library.ClassGlobal.Delay("@D72.003", 20 + i);
    }

    private void Window_SizeChanged(object c, System.Windows.SizeChangedEventArgs _1)
    {
        if (WindowState == System.Windows.WindowState.Minimized) return;
    }

    /// <summary>
    /// The window is never destroyed, so the owner can show the same instance again.
    /// </summary>
    private void Window_Closing(object c, System.ComponentModel.CancelEventArgs e)
    {
        // Cancel the closing event.
        e.Cancel = true;

        // Remember user settings.
        if (IsVisible)
        {
            // The state is set to Normal before the bounds are saved, and Window_VisibleChanged
            // reloads them on the next show.
            WindowState = System.Windows.WindowState.Normal;
            DefaultSettings.Height = ActualHeight;
            DefaultSettings.Width = ActualWidth;
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;
            DefaultSettings.Save();
        }

        // The user is not asked when termination is already requested, when there is no owner, or
        // when the owner's update has not started. The owner must be a WndUpdateVersion1To2 for
        // the cast to succeed.
        if (ShouldTerminateUpdate || Owner == null || !((WndUpdateVersion1To2)Owner).IsUpdateStarted) return;
        Activate();
        if (!Shoreline_Tracer_Library.MB.Yes(this, "Do you want to terminate the update?", "Verify: Terminate the Shoreline Tracer Update")) return;
        Log.Write($"{System.DateTime.Now:yyyy/MM/dd HH:mm/ss} <= The user terminated the update method.");
        // The flag stays set, so any later close skips the confirmation.
        ShouldTerminateUpdate = true; Hide();
    }
    
    private void Window_Loaded(object c, System.Windows.RoutedEventArgs _1)
    {
    }

    #endregion Window events

    #endregion ClassPublicSubroutinesAndFunctions

}
