/*
 * Offers buttons that ask the main window to place windows, each button passing its caption to
 * MainWindow.PlaceWindows. The integer each call returns drives a close flag: 0 clears it, 1 sets
 * it, and any other value closes the window only if the flag is already set. Closing is turned
 * into hiding, so the same instance can be shown again. Its position is kept per session through
 * ClassSettings.
 */
using Shoreline_Tracer.Classes;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Point = System.Drawing.Point;
using ClassGlobal = Shoreline_Tracer_Library.ClassGlobal;
using ClassLog = Shoreline_Tracer_Library.ClassLog;
using ClassHelp = Shoreline_Tracer.Classes.ClassHelp;
using ClassSession = Shoreline_Tracer_Library.ClassSession;
using ClassSettings = Shoreline_Tracer_Library.ClassSettings;

namespace Shoreline_Tracer.Windows
{
    public partial class WndPlaceWindows : Window
    {
        private readonly ClassLog Log = new("WndPlaceWindows");
        /// <summary>
        /// Holds only Left and Top under the key "WndPlaceWindows"; the size is not stored.
        /// </summary>
        protected ClassSettings settings = new();
        /// <summary>
        /// Set when PlaceWindows returns 1 and cleared when it returns 0; read for any other return
        /// value.
        /// </summary>
        private bool CanCloseWindow = false;

        #region Constructor

        public WndPlaceWindows()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Events

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Note that this is called before any other KeyDown event handler.
            try
            {
                switch (e.Key)
                {
                    case Key.F1:
                        ClassHelp.Show("WndPlaceWindows");
                        e.Handled = true;
                        break;
                }
            }
            catch (Exception x)
            {
                Log.Write(true, "@E48.001", $"Keyboard_PreviewKeyDown: {x.Message}");
            }
        }

        private async void Button_PlaceWindow(object sender, RoutedEventArgs _)
        {
            if (sender is Button button)
            {
                try
                {
                    // The button's caption is the key of the layout or magnifier to place.
                    int place = await MainWindow.Object.PlaceWindows((string) button.Content);
                    // Example: a click returning 1 followed by one returning 2 closes the window,
                    // while 0 followed by 2 leaves it open.
                    if (place == 0)
                    {
                        CanCloseWindow = false;
                    }
                    else if (place == 1)
                    {
                        CanCloseWindow = true;
                    }
                    else
                    {
                        // Close runs Window_Closing, which cancels the close and hides the window
                        // instead.
                        if (CanCloseWindow) Close();
                    }
                }
                catch (Exception x)
                {
                    Log.Write(true, "@E48.002", $"WndPlaceWindows {x.Message}");
                }
            }
        }

        private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
        {
            if (IsVisible)
            {
                Rectangle rest = System.Windows.Forms.Screen.GetWorkingArea(new Point(10, 10));
                if (Left < 0) { Left = 0; }
                if (Left > rest.Right) { Left = rest.Right - Math.Min(100, ActualWidth); }
                if (Top < 0) { Top = 0; }
                if (Top > rest.Bottom) { Top = rest.Bottom - Math.Min(100, ActualHeight); }
            }
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            // Every close is cancelled and the window is hidden, so the instance and its
            // CanCloseWindow flag survive until it is shown again.
            e.Cancel = true;
            // The position is saved only while the window is visible and no session exists.
            if (IsVisible && !ClassSession.Exists())
            {
                settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
                settings.SetDouble("Left", Left);
                settings.SetDouble("Top", Top);
                settings.Save();
            }

            Hide();
        }

        private void Windows_Loaded(object c, RoutedEventArgs _)
        {
            try
            {
                // A load failure is only logged; the fallbacks below then apply.
                settings.Load(ClassSession.Current, "WndPlaceWindows");
            }
            catch (Exception x)
            {
                Log.Write(true, "@E48.003", $"MainWindow.Window_Loaded: {x.Message}");
            }

            // Load the previously saved window position or center on the owner.

            WindowStartupLocation = settings.GetWindowStartupLocation(WindowStartupLocation.CenterOwner);
            // NaN is the fallback for a position that was never saved.
            Left = settings.GetDouble("Left", Double.NaN);
            Top = settings.GetDouble("Top", Double.NaN);

            // Make sure the window is on the display and is not too big.
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
        }
        #endregion Events
    }
}
