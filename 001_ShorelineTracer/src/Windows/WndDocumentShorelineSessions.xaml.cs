/*
 * Lets the user pick or create a session folder under the Sessions folder, start it through the
 * owning documents window, load one of its csv-files into the current session, and fit the view to
 * that file's points. Changing the session selection or typing a name runs ShowSelectedSession,
 * which sets the folder buttons and rebuilds the csv list. The csv selection handler then sets the
 * load and fit buttons. A FileSystemWatcher on the loaded shoreline file's folder rebuilds the csv
 * list when csv-files are created, deleted or renamed. The window is reused: closing hides it and
 * saves its position, and each time it is shown the session list is rebuilt.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The session picker of the 'Sessions' mode: selects or creates a session folder under the
    /// document's Sessions folder and starts it, loads one of the current session's shoreline
    /// csv-files, and fits it to the view.
    /// </summary>
    public partial class WndDocumentShorelineSessions : Window
    {
        private readonly ClassLog Log = new("WndDocumentShorelineSessions");

        // Keeps the csv-file list current while files of the watched folder come and go.
        private readonly FileSystemWatcher ShorelineFileWatcher = new() { Filter = "*.csv" };

        /// <summary>
        /// Holds the window position between runs; Window_Closing writes it and Window_Loaded reads
        /// it back.
        /// </summary>
        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// The default is CenterOwner until the first close saves Manual, so that the saved
            /// Left and Top then apply.
            /// </summary>
            [UserScopedSetting()]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation { get { return (WindowStartupLocation)this[nameof(StartupLocation)]; } set { this[nameof(StartupLocation)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Top { get { return (double)this[nameof(Top)]; } set { this[nameof(Top)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Left { get { return (double)this[nameof(Left)]; } set { this[nameof(Left)] = value; } }
        }

        public WndDocumentShorelineSessions()
        {
            InitializeComponent();

            // Watcher events are raised off the UI thread, so the list is rebuilt through
            // Dispatcher.Invoke. Changed is not subscribed, so editing a file's content does not
            // relist. Renamed needs its own lambda because its handler type differs.
            FileSystemEventHandler changed = (s, e) => Dispatcher.Invoke(ListShorelineFiles);
            ShorelineFileWatcher.Created += changed;
            ShorelineFileWatcher.Deleted += changed;
            ShorelineFileWatcher.Renamed += (s, e) => Dispatcher.Invoke(ListShorelineFiles);
        }

        /// <summary>
        /// Watches the folder of the shoreline csv-file.
        /// </summary>
        public void StartShorelineFileWatcher()
        {
            try
            {
                // The watcher follows the folder of ClassShorelineTrace.ShorelineFile, not the
                // folder selected in the picker. A path the watcher rejects is logged, and the
                // watcher then raises no events.
                ShorelineFileWatcher.Path = Path.GetDirectoryName(ClassShorelineTrace.ShorelineFile)!;
                ShorelineFileWatcher.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E35.001", $"StartShorelineFileWatcher: {ex.Message} '{ClassShorelineTrace.ShorelineFile}'");
            }
        }

        public void StopShorelineFileWatcher()
        {
            ShorelineFileWatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Closes the current session, if any, and clears the picker; closeSelector also hides it.
        /// </summary>
        public async Task CloseSession(bool closeSelector)
        {
            // The watcher stops first so that no relist runs while the session closes.
            StopShorelineFileWatcher();
            // DocumentClosed runs only when a session exists; otherwise only the picker is reset.
            if (ClassSession.Exists()) { await MainWindow.Object.DocumentClosed(); }

            cbExistingShorelinesFiles.Items.Clear();
            tbCsvFile.Text = "Undefined shoreline csv-file.";
            tbCsvFile.Background = Brushes.Pink;
            bnSessionCsvFiles.IsEnabled = bnFitToView.IsEnabled = bnFitToStop.IsEnabled = false;
            tbFitToView.Text = "";
            if (closeSelector) { Hide(); }
        }

        /// <summary>
        /// With empty session text this gives the Sessions folder itself, so callers check the text
        /// before relying on it.
        /// </summary>
        private string GetSelectedSessionFolder() => $"{ClassData.GetSessionsFolder()}\\{cbExistingSessions.Text.Trim()}";

        private void ListSessions()
        {
            cbExistingSessions.Items.Clear();
            string sessionsFolder = ClassData.GetSessionsFolder();
            if (Directory.Exists(sessionsFolder))
            {
                // Only the folder names are listed. Session folders are not watched, so the list
                // changes only when the window is shown or after a folder is created here.
                foreach (string folder in Directory.GetDirectories(sessionsFolder)) { cbExistingSessions.Items.Add(Path.GetFileName(folder)); }
            }
            cbExistingSessions.IsEnabled = Directory.Exists(sessionsFolder);
            // The current session is preselected by name, and nothing is selected when no session
            // exists.
            cbExistingSessions.SelectedItem = ClassSession.Exists() ? ClassSession.Current : null;
        }

        private void ListShorelineFiles()
        {
            cbExistingShorelinesFiles.Items.Clear();
            string folder = GetSelectedSessionFolder();
            // The text check keeps an empty selection from listing the csv-files of the Sessions
            // folder itself.
            if (!string.IsNullOrWhiteSpace(cbExistingSessions.Text) && Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*.csv")) { cbExistingShorelinesFiles.Items.Add(Path.GetFileName(file)); }
            }
            // When the loaded file's name is not among the listed ones, no item ends up selected.
            cbExistingShorelinesFiles.SelectedItem = Path.GetFileName(ClassShorelineTrace.ShorelineFile);
        }

        /// <summary>
        /// An existing session can be opened, a new name created; csv-files load into the current
        /// session only.
        /// </summary>
        private void ShowSelectedSession()
        {
            string session = cbExistingSessions.Text.Trim();
            // Example: typing a new name "North" gives a pink "undefined" folder, a disabled open
            // button and an enabled create button. Picking the current session finds the folder
            // but leaves the open button disabled, since that session is already running.
            bool exists = session.Length > 0 && Directory.Exists(GetSelectedSessionFolder());

            tbSessionFolder.Text = exists ? GetSelectedSessionFolder() : "The session folder is undefined.";
            tbSessionFolder.Background = exists ? Brushes.PaleTurquoise : Brushes.Pink;
            bnSessionFolder.IsEnabled = exists && session != ClassSession.Current;
            bnCreateSessionFolder.IsEnabled = session.Length > 0 && !exists;
            ListShorelineFiles();
        }

        private void ComboBox_SessionChanged(object c, SelectionChangedEventArgs _1)
        {
            // The selection reaches Text only after this event.
            Dispatcher.BeginInvoke(ShowSelectedSession);
        }

        /// <summary>
        /// Each key event rechecks the typed name, so the buttons follow the text as it is typed.
        /// </summary>
        private void ComboBox_SessionTyped(object c, KeyEventArgs _1)
        {
            ShowSelectedSession();
        }

        private void ComboBox_ShorelineFileChanged(object c, SelectionChangedEventArgs _1)
        {
            // SelectedItem is a string only when an item is selected; it is null after the list is
            // cleared.
            bool selected = cbExistingShorelinesFiles.SelectedItem is string;
            tbCsvFile.Text = selected ? $"{GetSelectedSessionFolder()}\\{cbExistingShorelinesFiles.SelectedItem}" : "Undefined shoreline csv-file.";
            tbCsvFile.Background = selected ? Brushes.PaleTurquoise : Brushes.Pink;
            // Loading is enabled only when the selected session is the current one.
            bnSessionCsvFiles.IsEnabled = selected && ClassSession.Exists() && cbExistingSessions.Text.Trim() == ClassSession.Current;
            bnFitToView.IsEnabled = selected;
            // Fitting to the stop point also needs loading to be allowed and a stop point to be
            // set.
            bnFitToStop.IsEnabled = selected && bnSessionCsvFiles.IsEnabled && ClassShorelineTracerData.StopPoint is not null;
        }

        private void Button_CreateSessionFolder(object c, RoutedEventArgs _1)
        {
            try
            {
                ClassGlobal.CreateDirectory(GetSelectedSessionFolder());
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not create the session folder");
                return;
            }
            // The name is read after creating the folder, before ListSessions clears and refills
            // the list and resets the selection, and is then selected again.
            string session = cbExistingSessions.Text.Trim();
            ListSessions();
            cbExistingSessions.SelectedItem = session;
        }

        /// <summary>
        /// Starts the selected session the way the documents window starts a session.
        /// </summary>
        private async void Button_SessionFolder(object c, RoutedEventArgs _1)
        {
            // Owner must be the WndDocuments window; any other owner makes this cast throw.
            await ((WndDocuments)Owner).StartSession(cbExistingSessions.Text.Trim());
        }

        private async void Button_SessionCsvFile(object c, RoutedEventArgs _1)
        {
            try
            {
                // Loads the path shown in tbCsvFile. Restarting the watcher afterwards points it
                // at the newly loaded file's folder. Any failure in loading, watching or redrawing
                // is shown in a message box.
                ClassShorelineTrace.Load(MainWindow.Object, tbCsvFile.Text);
                StartShorelineFileWatcher();
                await MainWindow.Object.RedrawAllAsync();
            }
            catch (Exception ex)
            {
                MB.OK(this, $"{ex.Message}\r\n\r\n'{tbCsvFile.Text}'", "Could not load the shoreline csv-file");
            }
        }

        private async void Button_FitToView(object c, RoutedEventArgs _1)
        {
            await FitToView(false);
        }

        private async void Button_FitToStop(object c, RoutedEventArgs _1)
        {
            await FitToView(true);
        }

        /// <summary>
        /// Fits the points "lat,lon" and "lat,lon Hide" of the selected csv-file, and with toStop
        /// the session's stop point too, to the view.
        /// </summary>
        private async Task FitToView(bool toStop)
        {
            // The bounds start inverted, so the first point sets all four. Example: points (52.1,
            // 4.3) and (52.4, 4.9) give north 52.4, south 52.1, west 4.3 and east 4.9.
            double north = -90, south = 90, west = 180, east = -180;
            int count = 0;
            try
            {
                foreach (string line in File.ReadAllLines(tbCsvFile.Text))
                {
                    // "HIDE" is removed in any case so that "lat,lon Hide" lines parse. Lines that
                    // GetLatLon rejects, such as headers, are skipped and not counted.
                    if (!ClassGlobal.GetLatLon(line.Replace("HIDE", "", StringComparison.InvariantCultureIgnoreCase), out double lat, out double lon)) continue;
                    north = Math.Max(north, lat); south = Math.Min(south, lat);
                    west = Math.Min(west, lon); east = Math.Max(east, lon);
                    ++count;
                }
            }
            catch (Exception ex)
            {
                MB.OK(this, $"{ex.Message}\r\n\r\n'{tbCsvFile.Text}'", "Could not read the shoreline csv-file");
                return;
            }
            tbFitToView.Text = $"{count} points";
            // With no points the bounds are still inverted, so no rectangle is built.
            if (count == 0) { return; }
            // The stop point can only widen the bounds, never shrink them.
            if (toStop && ClassShorelineTracerData.StopPoint is not null)
            {
                north = Math.Max(north, ClassShorelineTracerData.StopPoint.Lat); south = Math.Min(south, ClassShorelineTracerData.StopPoint.Lat);
                west = Math.Min(west, ClassShorelineTracerData.StopPoint.Lon); east = Math.Max(east, ClassShorelineTracerData.StopPoint.Lon);
            }

            ClassLatLonRectangle rectangle = new(north, west, south, east, "");
            // Only a rectangle that passes IsValid is fitted; otherwise the view stays as it is,
            // while the point count is still shown.
            if (rectangle.IsValid()) { await MainWindow.Object.FitToView(rectangle); }
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndDocumentShorelineSessions");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E35.002", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
        {
            // Each time the window becomes visible, the session list is rebuilt from the folders
            // on disk.
            if (IsVisible) { ListSessions(); }
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            // The picker is reused, so closing only hides it.
            e.Cancel = true;
            // The position is saved only while the window is shown, so a hidden window keeps its
            // last saved position.
            if (IsVisible)
            {
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
            Hide();
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            // The saved position is restored and then passed through ClassGlobal.MoveInToDisplay
            // to keep the window within the display.
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }
    }
}
