/*
 * Shows a window that, once loaded, looks for a chime file and plays it once through a shared
 * MediaPlayer. The player is closed when playback ends or fails. Escape closes the window and F1
 * opens help. Each time the window becomes visible, it is pulled back onto the working area of a
 * screen if it lies outside.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Shoreline_Tracer.Classes;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndFinishedShorelineTrace.xaml
    /// </summary>
    public partial class WndFinishedShorelineTrace
    {

        /// <summary>
        /// Kept as a field so the handlers for the end of playback and for failed playback can
        /// close the same player that Window_Loaded opened.
        /// </summary>
        private readonly MediaPlayer player = new();

        #region Constructor/Loaded/Closing/Startup/Popup/Visible Actions

        public WndFinishedShorelineTrace()
        {
            InitializeComponent();
        }

        private void Keyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape /* ESC */)
            {
                // The window is shown modeless, so it is closed rather than given a DialogResult.
                Close();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.F1 /* F1 */)
            {
                ClassHelp.Show(nameof(WndFinishedShorelineTrace));
                e.Handled = true;
                return;
            }
        }

        private void Player_MediaFailed(object sender, ExceptionEventArgs args)
        {
            player?.Close();
        }
        /// <summary>
        /// Show comes before the short delay so the window is already on screen when the sound
        /// starts.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs args)
        {
            Show();

            await Shoreline_Tracer_Library.ClassGlobal.Delay("@D40.001", 100);

            try
            {
                // Search order: a fixed system path, then a recursive search of every folder under
                // C:\Windows, then "Ta Da.mp3" beside the executable; the first existing file
                // wins.
                string soundPath = "C:\\Windows\\Media\\tada.wav";
                if (!File.Exists(soundPath))
                {
                    try
                    {
                        foreach (string folder in Directory.EnumerateDirectories(@"C:\Windows", "*", SearchOption.AllDirectories ))
                        {
                            // An unreadable folder throws here and is skipped. An exception from
                            // the outer enumeration ends the whole search.
                            try
                            {
                                string[] files = Directory.GetFiles( folder, "tada.wav", SearchOption.AllDirectories);
                                if (0 < files.Length)
                                {
                                    soundPath = files[0];
                                    break;
                                }
                            } catch {}
                        }
                    } catch {}

                    if (!File.Exists(soundPath))
                    {
                        // The first command-line argument is the executable's path, so the
                        // fallback file is looked up in the program's own folder.
                        soundPath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]) + "\\Ta Da.mp3";
                    }
                }



                // If no candidate exists, the window stays silent and no handlers are attached.
                if (File.Exists(soundPath))
                {
                    player.Open(new Uri(soundPath, UriKind.RelativeOrAbsolute));
                    player.MediaFailed += Player_MediaFailed;
                    player.MediaEnded += Player_MediaEnded;
                    player.Volume = 1.0;
                    player.Play();
                }
            } catch { }
        }

        private void Player_MediaEnded(object sender, EventArgs e)
        {
            player?.Close();
        }
        private void Window_VisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The clamp runs only when the window becomes visible, not when it is hidden.
            if (IsVisible == false)
                return;

            // Uses the working area of the screen containing point (10,10). Example: Left 5000
            // with Right 1920 and ActualWidth 300 gives Left 1820, so 100 pixels stay on screen.
            // Negative values are reset to 0.
            System.Drawing.Rectangle rect = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));
            if (Left < 0) Left = 0;
            if (Left > rect.Right) Left = rect.Right - Math.Min(100, ActualWidth);
            if (Top < 0) Top = 0;
            if (Top > rect.Bottom) Top = rect.Bottom - Math.Min(100, ActualHeight);
        }

        #endregion
    }
}
