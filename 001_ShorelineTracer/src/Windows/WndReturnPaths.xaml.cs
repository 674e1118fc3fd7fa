/*
 * Gives the plot's return-path commands a window of their own: the create and add buttons hand the
 * work to the main window, and Save writes the result through a save-file dialog. The shorelines
 * check box is stored in the user settings and redraws the plot at once. Closing never destroys
 * the window; it hides it, stores its position and redraws. On the next load that stored position
 * is restored and kept on a display.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The schedule's return-path form: creates the multi-shoreline shared return path and adds
    /// the shoreline closure lines on the plot, and saves them to an rpd-file. While it is shown
    /// the schedule's shorelines are drawn only when asked for.
    /// </summary>
    public partial class WndReturnPaths : Window
    {
        /// <summary>
        /// Errors are written here with a code of their own for each handler.
        /// </summary>
        private readonly ClassLog Log = new("WndReturnPaths");

        /// <summary>
        /// These settings persist between runs only once Save is called, and only Window_Closing
        /// calls it, so a changed check box is written when the window closes while shown.
        /// </summary>
        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// With the default of True, the box is checked on a first run.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("True")]
            public bool DrawScheduleShorelines { get { return (bool)this[nameof(DrawScheduleShorelines)]; } set { this[nameof(DrawScheduleShorelines)] = value; } }

            /// <summary>
            /// This stays CenterOwner until a close while shown records Manual.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation { get { return (WindowStartupLocation)this[nameof(StartupLocation)]; } set { this[nameof(StartupLocation)] = value; } }

            /// <summary>
            /// Top and Left are read back only once StartupLocation is Manual, so their defaults of
            /// 0 are never applied.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Top { get { return (double)this[nameof(Top)]; } set { this[nameof(Top)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Left { get { return (double)this[nameof(Left)]; } set { this[nameof(Left)] = value; } }
        }

        public WndReturnPaths()
        {
            InitializeComponent();
            // The box is set from the stored setting, so it matches the last choice.
            xbDrawScheduleShorelines.IsChecked = DefaultSettings.DrawScheduleShorelines;
        }

        private async void CheckBox_DrawScheduleShorelines(object c, RoutedEventArgs _1)
        {
            // IsChecked is a nullable bool, so an indeterminate state counts as false.
            DefaultSettings.DrawScheduleShorelines = xbDrawScheduleShorelines.IsChecked == true;
            // The plot is redrawn so the change shows at once.
            await MainWindow.Object.RedrawAllAsync();
        }

        private async void Button_CreateSharedReturnPath(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.CreateSharedReturnPath();
        }

        private void Button_AddShorelineClosureLines(object c, RoutedEventArgs _1)
        {
            MainWindow.Object.AddShorelineClosureLines();
        }

        /// <summary>
        /// Writes the return paths and their closure lines to an rpd-file of the 'Return Paths'
        /// folder, which the schedule can then select.
        /// </summary>
        private void Button_Save(object c, RoutedEventArgs _1)
        {
            // The dialog opens in the return-path folder and proposes the file name of the
            // schedule's current rpd file.
            System.Windows.Forms.SaveFileDialog sfd = new()
            {
                Title = "Save the 'Shared Return Path Data' rpd-file . . .",
                Filter = "Return paths (*.rpd)|*.rpd|All Files(*.*)|*.*",
                InitialDirectory = ClassReturnPaths.GetFolder(),
                DefaultExt = "rpd",
                FileName = Path.GetFileName(ClassSchedules.ReturnPathDataFile)
            };

            // A cancelled dialog writes nothing.
            if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            try
            {
                ClassReturnPaths.Save(sfd.FileName);
            }
            catch (Exception ex)
            {
                // The window stays open after a failed save, so the user can try another file.
                Log.Write(true, "@E53.002", "Button_Save: " + ex.Message);
                MB.OK(this, ex.Message, "Could not save the return paths");
            }
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                // F1 opens this window's help topic, and Handled keeps the key from going further.
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndReturnPaths");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // A help failure is only logged.
                Log.Write(true, "@E53.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            // This goes through Window_Closing, which cancels the close and hides the window.
            Close();
        }

        private async void Window_Closing(object c, CancelEventArgs e)
        {
            // The window is reused, so closing only hides it; the plot then draws the shorelines
            // again.
            e.Cancel = true;
            // A hidden window's Left and Top are not written over the stored position.
            if (IsVisible)
            {
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                // This one Save also writes the check box setting stored earlier.
                DefaultSettings.Save();
            }
            Hide();
            // The redraw comes after Hide, so the plot is drawn with the window no longer shown.
            await MainWindow.Object.RedrawAllAsync();
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            // Until a close saves its position, the window keeps the CenterOwner placement.
            if (DefaultSettings.StartupLocation != WindowStartupLocation.Manual) return;
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }
    }
}
