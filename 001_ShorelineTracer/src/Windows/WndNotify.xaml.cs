/*
 * Shows a titled notification or error message, optionally with a button that opens the folder of
 * scanned-image samples in the file explorer. The constructor sets the text, the title and the
 * error flag. When the window becomes visible, its bounds come from one of two places: in the None
 * mode they come from per-session ClassSettings, and in other modes from user-scoped defaults. An
 * error also stops the trainer and the classifier on the main window and plays the exclamation
 * sound. Hiding or closing the window writes its size and position back to ClassSettings, but the
 * close path does so only in the None mode with no session.
 */
using Shoreline_Tracer.Classes;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Drawing.Point;
using ClassMode = Shoreline_Tracer_Library.ClassMode;
using MODE = Shoreline_Tracer_Library.MODE;
using ClassGlobal = Shoreline_Tracer_Library.ClassGlobal;
using ClassLog = Shoreline_Tracer_Library.ClassLog;
using ClassModels = Shoreline_Tracer_Library.ClassModels;
using ClassSession = Shoreline_Tracer_Library.ClassSession;
using ClassSettings = Shoreline_Tracer_Library.ClassSettings;
using ClassHelp = Shoreline_Tracer.Classes.ClassHelp;

namespace Shoreline_Tracer.Windows
{
    public partial class WndNotify : Window
    {
        /// <summary>
        /// Log named after this window; the key, visibility and load handlers write their caught
        /// exceptions here, each with its own code.
        /// </summary>
        private readonly ClassLog Log = new("WndNotify");
        /// <summary>
        /// Per-session store of this window's bounds, loaded under the key "WndNotify" and written
        /// back when the window hides or closes.
        /// </summary>
        protected ClassSettings settings = new();
        /// <summary>
        /// User-scoped defaults that are reloaded and applied when the mode is not the None mode.
        /// </summary>
        protected Settings DefaultSettings = new();

        #region Constructor

        /// <summary>
        /// error selects the pink background now and, once shown, the exclamation sound and the
        /// stop of training; reviewSamples either shows the review button or collapses it so that
        /// it takes no layout space.
        /// </summary>
        public WndNotify(string title, string message, bool error = false, bool reviewSamples = false)
        {
            InitializeComponent();
            if (reviewSamples) bnReviewSamples.Visibility = Visibility.Visible;
            else bnReviewSamples.Visibility = Visibility.Collapsed;

            // CRLF pairs are converted before lone CRs, so "a\r\nb" becomes "a\nb" rather than
            // "a\n\nb".
            message = message.Replace("\r\n", "\n");
            message = message.Replace('\r', '\n');

            tbMessage.Text = message;
            Title = title;
            // Kept for Window_VisibleChanged, which repeats the background choice and also picks
            // the sound.
            Error = error;

            if (error == true)
            {
                tbMessage.Background = Brushes.Pink;
            }
            else
            {
                tbMessage.Background = Brushes.Azure;
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Set only by the constructor; read each time the window becomes visible.
        /// </summary>
        private bool Error { get; set; }

        #endregion Properties

        #region Events

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Note that this is called before any other KeyDown event handler.
            try
            {
                switch (e.Key)
                {
                    case Key.F1:
                        ClassHelp.Show("WndNotify");
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception x)
            {
                Log.Write(true, "@E46.001", $"Keyboard_PreviewKeyDown: {x.Message}");
            }
        }

        /// <summary>
        /// Resolves the samples folder first; if that throws, the reason is appended to the message
        /// and the window stays open. Otherwise the window closes before the explorer is asked to
        /// open the folder.
        /// </summary>
        private async void Button_ReviewSamples(object c, RoutedEventArgs _)
        {
            string folder;
            try
            {
                folder = ClassModels.GetMicroModelScannedImagesFolder();
            }
            catch (Exception x)
            {
                tbMessage.Text += $"\r\n\r\nCould not review the 'Scanned Image' samples.\r\n{x.Message}";
                return;
            }

            Close();

            try
            {
                await ClassGlobal.OpenFileExplorer(folder, "");
            }
            catch (Exception x)
            {
                tbMessage.Text += $"\r\n\r\nCould not review the 'Scanned Image' samples.\r\n{x.Message}\r\n'{folder}'";
            }
        }

        private void Button_Close(object c, RoutedEventArgs _)
        {
            Close();
        }

        private async void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
        {
            if (IsVisible)
            {
                // Only the None mode, with no session, restores the saved bounds; other modes
                // use the user-scoped Settings defaults.
                if (ClassMode.Current == MODE.None)
                {
                    // Load the previously saved window position or center on the owner.
                    try
                    {
                        settings.Load(ClassSession.Current, "WndNotify");
                    }
                    catch (Exception x)
                    {
                        Log.Write(true, "@E46.002", $"MainWindow.Window_Loaded: {x.Message}");
                    }

                    // NaN is the fallback for each bound that was never saved; the window falls
                    // back to CenterOwner when no startup location is stored.
                    WindowStartupLocation = settings.GetWindowStartupLocation(WindowStartupLocation.CenterOwner);
                    Height = settings.GetDouble("Height", Double.NaN);
                    Width = settings.GetDouble("Width", Double.NaN);
                    Left = settings.GetDouble("Left", Double.NaN);
                    Top = settings.GetDouble("Top", Double.NaN);

                    // Make sure the window is on the display and is not too big.
                    (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
                }
                else
                {
                    // Reload rereads the persisted user values, so any unsaved change to
                    // DefaultSettings is dropped before the bounds are applied.
                    DefaultSettings.Reload();
                    Height = DefaultSettings.Height;
                    Width = DefaultSettings.Width;
                    Left = DefaultSettings.Left;
                    Top = DefaultSettings.Top;
                    (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
                    WindowStartupLocation = DefaultSettings.StartupLocation;
                }

                // The classifier stop is awaited before the background and sound change, so the
                // exclamation plays only after both stops have returned.
                if (Error)
                {
                    MainWindow.Object.TrainerStop();
                    await MainWindow.Object.ClassifierStop();
                    tbMessage.Background = Brushes.Pink;
                    SystemSounds.Exclamation.Play();
                }
                else
                {
                    tbMessage.Background = Brushes.Azure;
                    SystemSounds.Beep.Play();
                }

                // Clamping uses the working area of the screen that contains point (10, 10).
                // Example: with Right at 1920, a Left of 2500 and an ActualWidth of 640, Left
                // becomes 1820, leaving 100 units on screen; a window narrower than 100 ends flush
                // with the edge.
                Rectangle rest = System.Windows.Forms.Screen.GetWorkingArea(new Point(10, 10));
                if (Left < 0) { Left = 0; }
                if (Left > rest.Right) { Left = rest.Right - Math.Min(100, ActualWidth); }
                if (Top < 0) { Top = 0; }
                if (Top > rest.Bottom) { Top = rest.Bottom - Math.Min(100, ActualHeight); }
            }
            else
            {
                // Save the current window size and position.
                settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
                // This branch saves on every hide in any mode or session, unlike Window_Closing,
                // which checks both.
                settings.SetDouble("Height", ActualHeight);
                settings.SetDouble("Width", ActualWidth);
                settings.SetDouble("Left", Left);
                settings.SetDouble("Top", Top);
                settings.Save();
            }
        }

        private void Window_SizeChanged(object c, SizeChangedEventArgs _)
        {
            // The message area gets the window height less the button row and a fixed 66; for
            // example, 692 - 40 - 66 gives 586, and Math.Max keeps it at 0 for very small windows.
            double height = ActualHeight - buttons.ActualHeight;
            tbMessage.Height = Math.Max(0, height - 66);
        }

        private void Window_Closing(object c, CancelEventArgs _)
        {
            // Saves only while still visible, in the None mode, and when no session is
            // current, so one session's bounds do not overwrite another's.
            if ((IsVisible == true) && (ClassMode.Current == MODE.None) && !ClassSession.Exists())
            {
                // Save the current window size and position.
                settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
                // The state is recorded before the window is forced back to Normal.
                settings.SetWindowState(WindowState);
                WindowState = WindowState.Normal;
                settings.SetDouble("Height", ActualHeight);
                settings.SetDouble("Width", ActualWidth);
                settings.SetDouble("Left", Left);
                settings.SetDouble("Top", Top);
                settings.Save();
            }
        }

        private void Window_Loaded(object c, RoutedEventArgs _)
        {
            try
            {
                // A load failure is only logged, leaving the settings object as it was.
                settings.Load(ClassSession.Current, "WndNotify");
            }
            catch (Exception x)
            {
                Log.Write(true, "@E46.003", $"MainWindow.Window_Loaded: {x.Message}");
            }
        }

        #endregion Events

        #region Classes

        /// <summary>
        /// User-scoped defaults for this window, persisted by the .NET settings provider; they
        /// apply when the mode is not the None mode.
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// The normal state size or the window or "maximized" to show the window maximized
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("Normal")]
            public WindowState WindowState
            {
                // Settings values are stored as objects keyed by property name, so each getter
                // casts back to the declared type.
                get => (WindowState) this[nameof(WindowState)];
                set => this[nameof(WindowState)] = value;
            }

            /// <summary>
            /// Where the window should open
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("CenterScreen")]
            public WindowStartupLocation StartupLocation
            {
                get => (WindowStartupLocation) this[nameof(StartupLocation)];
                set => this[nameof(StartupLocation)] = value;
            }

            /// <summary>
            /// The top of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Top
            {
                get => (double) this[nameof(Top)];
                set => this[nameof(Top)] = value;
            }

            /// <summary>
            /// The left side of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Left
            {
                get => (double) this[nameof(Left)];
                set => this[nameof(Left)] = value;
            }

            /// <summary>
            /// The width of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("640")]
            public double Width
            {
                get => (double) this[nameof(Width)];
                set => this[nameof(Width)] = value;
            }

            /// <summary>
            /// The height of the window
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("692")]
            public double Height
            {
                get => (double) this[nameof(Height)];
                set => this[nameof(Height)] = value;
            }
        }
        #endregion Classes
    }
}
