/*
 * Runs the start-up update of a version-1 document folder. Selecting a folder disables this window
 * while the main window's documents dialog asks for a version-2 folder. A chosen folder becomes
 * the main window's document folder and enables the two record buttons. Each of these passes its
 * status to the main window and ends the dialog with true only when the record succeeds, while
 * Shut down ends it with false. The window position is stored on closing and restored, after a
 * reload of the settings, on loading.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The start-up's update of a version-1 document folder: the user creates or selects the
    /// version-2 document folder and records whether the update is completed or not required,
    /// which restarts the program; 'Shut down' ends the dialog with false.
    /// </summary>
    public partial class WndUpdateVersion1To2 : Window
    {
        private readonly ClassLog Log = new("WndUpdateVersion1To2");

        /// <summary>
        /// A version-2 document folder is selected and the update is not yet recorded.
        /// </summary>
        public bool IsUpdateStarted { get; private set; }

        /// <summary>
        /// Only the window position is stored, and only when the window closes while shown.
        /// </summary>
        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// This stays CenterScreen until a close while shown records Manual.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("CenterScreen")]
            public WindowStartupLocation StartupLocation { get { return (WindowStartupLocation)this[nameof(StartupLocation)]; } set { this[nameof(StartupLocation)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Top { get { return (double)this[nameof(Top)]; } set { this[nameof(Top)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Left { get { return (double)this[nameof(Left)]; } set { this[nameof(Left)] = value; } }
        }

        public WndUpdateVersion1To2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the status and yields once, so it is drawn before the work that follows.
        /// </summary>
        public async Task SetStatus(string text)
        {
            tbStatus.Text = text;
            await ClassGlobal.Delay("@D73.001", 0);
        }

        private async void Button_SelectDocumentFolder(object c, RoutedEventArgs _1)
        {
            // The window is disabled while the folder dialog is awaited, so none of its buttons
            // can be used then; Activate brings it back to the front.
            IsEnabled = false;
            string documentFolder = await MainWindow.Object.WndDocuments.SelectTheDocumentFolder(2, true);
            IsEnabled = true;
            Activate();
            // An empty or blank result means no folder was chosen, so nothing changes.
            if (string.IsNullOrWhiteSpace(documentFolder)) { return; }

            MainWindow.Object.SetDocumentFolder(documentFolder);
            tbDocumentFolder.Text = documentFolder;
            tbDocumentFolder.Background = Brushes.PaleTurquoise;

            // This stays true until a record succeeds.
            IsUpdateStarted = true;
            bnUpdateNotRequired.IsEnabled = true;
            bnUpdateCompleted.IsEnabled = true;
        }

        private async void Button_UpdateNotRequired(object c, RoutedEventArgs _1)
        {
            // The two record buttons differ only in the status they pass.
            await RecordUpdate(UPDATESTATUS.UpdateNotRequired);
        }

        private async void Button_UpdateCompleted(object c, RoutedEventArgs _1)
        {
            await RecordUpdate(UPDATESTATUS.UpdateCompleted);
        }

        /// <summary>
        /// A confirmed record restarts the program in the new document folder; otherwise the user
        /// reselects.
        /// </summary>
        private async Task RecordUpdate(UPDATESTATUS updateStatus)
        {
            // A false result leaves IsUpdateStarted true and the dialog open, so the user can
            // select again.
            if (await MainWindow.Object.RecordUpdateCompleted(updateStatus))
            {
                IsUpdateStarted = false;
                // DialogResult is set only while the window is shown, since setting it ends the
                // dialog.
                if (IsVisible) { DialogResult = true; }
            }
        }

        private void Button_Help(object c, RoutedEventArgs _1)
        {
            try
            {
                ClassHelp.Show("Update version-1 to version-2");
            }
            catch (Exception ex)
            {
                // Unlike F1, a failure here is shown to the user, not logged.
                MB.OK(this, ex.Message, "Could not show the Help topic");
            }
        }

        private void Button_Shutdown(object c, RoutedEventArgs _1)
        {
            // A false result tells the caller to shut down.
            DialogResult = false;
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("Update version-1 to version-2");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E73.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            if (IsVisible)
            {
                // Manual is recorded so the stored position is used from now on.
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            // Reload reads the stored values again, dropping any unsaved ones held in memory.
            DefaultSettings.Reload();

            // The position is applied whatever StartupLocation holds, so on a first run the
            // defaults of 0 are used before the move onto a display.
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }
    }
}
