/*
 * Manages the schedule window for automated shoreline tracing. It holds file dialogs for shoreline
 * CSV files and schedule XML files, a one-second dispatcher timer, a FileSystemWatcher limited to
 * XML writes, and a nested class of per-user settings. The constructor hides the status controls,
 * clears any selected shoreline and routes the four watcher file events into UpdateFileChange.
 * That method records only the first pending change type and path. ReopenSchedule closes the
 * current schedule, then opens the first of three stored schedule paths that exists on disk.
 */
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Wpf = System.Windows.Controls;

namespace Shoreline_Tracer.Windows
{
    ///-----------------------------------------------------------------------------------------------
    /// <summary>
    ///   Interaction logic for WndSchedules.xaml. A schedule contains a list of ClassScheduleShorelines
    ///   and the schedule runs each shoreline tracing program through tracing for the automated
    ///   tracing of the shorelines - the string represented by schedule contains references to the
    ///   shoreline file names and in the array to the actual shorelines as ClassScheduleShorelines.
    /// </summary>
    ///-----------------------------------------------------------------------------------------------
    public partial class WndSchedules : Window
    {
        /// <summary>
        /// Fires every second once running; the constructor subscribes Timer_UpdateControls to
        /// Tick, but this initializer does not start the timer.
        /// </summary>
        private readonly DispatcherTimer timerUpdateControls   = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 1) };


        /// <summary>
        /// Multiselect lets several shoreline CSV files be picked in one dialog; the CSV filter is
        /// listed first, so it is the filter shown by default.
        /// </summary>
        private readonly System.Windows.Forms.OpenFileDialog OpenShorelineFileDialog = new()
        {
            Filter            = "Group Name (*.csv)|*.csv|All Files(*.*)|*.*",
            Title             = "Open a shoreline csv-file . . .",
            Multiselect       = true,
            DefaultExt        = "csv",
            FileName          = ""
        };

        /// <summary>
        /// Opens one schedule XML file at a time; this dialog has no Multiselect setting, unlike
        /// the shoreline dialog.
        /// </summary>
        private readonly System.Windows.Forms.OpenFileDialog OpenScheduleFileDialog = new()
        {
            Filter          = "Schedule (*.xml)|*.xml|All Files(*.*)|*.*",
            Title           = "Open a shoreline tracing schedule . . .",
            DefaultExt      = "xml",
            FileName        = ""
        };

        private readonly System.Windows.Forms.SaveFileDialog SaveScheduleFileDialog = new()
        {
            Filter            = "Schedule (*.xml)|*.xml|All Files(*.*)|*.*",
            Title             = "Save the shoreline tracing schedule . . .",
            DefaultExt        = "xml",
            FileName          = ""
        };


        /// <summary>
        /// DrawStartPoint can be set from outside, while IsStarted, IsPaused and IsBusy below can
        /// only be changed inside this class.
        /// </summary>
        public bool DrawStartPoint { get; set; }
        private readonly WndResetStartPoints    wndResetStartPoints = new();
        private readonly WndResetTracings wndTracingResets  = new();
        readonly   ClassLog Log               = new("WndSchedules");

        public bool IsStarted { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Reports only last-write changes to XML files anywhere below its root folder, including
        /// subfolders; this initializer sets no Path.
        /// </summary>
        readonly FileSystemWatcher FileWatcher         = new()
        {
            NotifyFilter             = NotifyFilters.LastWrite,
            IncludeSubdirectories    = true,
            Filter                   = "*.xml"
        };

        private ClassScheduleShoreline? scheduleShoreline = null;

        /// <summary>
        /// Together with ScheduleChangePath, holds one pending watcher event as text; an empty or
        /// whitespace value means nothing is pending.
        /// </summary>
        private string ScheduleChangeType               = "";
        private string ScheduleChangePath               = "" ;
        private bool ShorelineChangeBusy                = false;
        private bool notifyOnce                         = true;
        private bool IsReady                            = false;
        /// <summary>
        /// The initial values of MinShoreline, MaxShoreline, MaxPasses and SaveShorelineInterval
        /// match the defaults declared in Settings: 0, 0, 2 and 50.
        /// </summary>
        private ushort MinShoreline                     = 0;
        private ushort MaxShoreline                     = 0;
        private ushort iShoreline                       = 0;
        private byte MaxPasses                          = 2;
        private int SaveShorelineInterval               = 50;
        private int idx                                 = -1;

        public readonly WndScheduledShorelineTracingSequence wndScheduledShorelineTracingSequence = new();


        //-----------------------------------------------------------------------
        protected ClassSettings settings = new ();
        /// <summary>
        /// ReopenSchedule uses the user-scoped ScheduleFile and PriorScheduleFile values from this
        /// instance as fallback paths.
        /// </summary>
        protected Settings DefaultSettings = new();

        //-----------------------------------------------------------------------------
        public WndSchedules()
        {
            // This call must come first, because the statements after it use controls named in the
            // XAML.
            InitializeComponent();
            timerUpdateControls.Tick    += Timer_UpdateControls;
            // Every wait indicator, status border, mode and reset button, and the shorelines group
            // starts hidden.
            undefinedScheduleWait.Visibility    = Visibility.Hidden;
            updatingScheduleWait.Visibility     = Visibility.Hidden;
            bdIslandSequence.Visibility         = Visibility.Hidden;
            bnMacroModelMode.Visibility         = Visibility.Hidden;
            gbShorelines.Visibility             = Visibility.Hidden;
            bdVerifying.Visibility              = Visibility.Hidden;
            bdStopPoint.Visibility              = Visibility.Hidden;
            bnOrient0.Visibility                = Visibility.Hidden;
            bdClosed.Visibility                 = Visibility.Hidden;
            bnResets.Visibility                 = Visibility.Hidden;
            bnReset.Visibility                  = Visibility.Hidden;

            // Clears the selection both in ClassSchedules and in the local field, so the window
            // opens with no shoreline selected.
            ClassSchedules.SetSelectedShoreline(null);
            scheduleShoreline = null;

            // Created, Changed, Deleted and Renamed all go through UpdateFileChange, so all four
            // are handled alike; Error is only logged.
            FileWatcher.Created          += FileWatcher_Created;
            FileWatcher.Changed          += FileWatcher_Changed;
            FileWatcher.Deleted          += FileWatcher_Deleted;
            FileWatcher.Renamed          += FileWatcher_Renamed;
            FileWatcher.Error            += FileWatcher_Error;

        }


        private void FileWatcher_Created(object c, FileSystemEventArgs e)
        {
            UpdateFileChange(e);
        }

        private void FileWatcher_Changed(object c, FileSystemEventArgs e)
        {
            UpdateFileChange(e);
        }

        private void FileWatcher_Deleted(object c, FileSystemEventArgs e)
        {
            UpdateFileChange(e);
        }

        /// <summary>
        /// Renamed passes RenamedEventArgs, which derives from FileSystemEventArgs, so this
        /// signature accepts it; e.Name is the new name.
        /// </summary>
        private void FileWatcher_Renamed(object c, FileSystemEventArgs e)
        {
            UpdateFileChange(e);
        }

        private void FileWatcher_Error(object c, ErrorEventArgs e)
        {
            // The result is dereferenced with the null-forgiving operator when the message is
            // logged.
            Exception ?error = e.GetException();
            Log.Write(true, "@E59.001", $"WndSchedules.FileWatcher_Error: {error!.Message}");
        }

        /// <summary>
        /// Keeps only the first event. For example, a Changed event for "a.xml" followed by a
        /// Deleted event for "b.xml" leaves "Changed" and "a.xml". The next event is recorded only
        /// once ScheduleChangeType is empty or whitespace again. The watcher calls this on its own
        /// thread, so it only writes fields and never touches controls.
        /// </summary>
        public void UpdateFileChange(FileSystemEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ScheduleChangeType))
            {
                ScheduleChangeType    = e.ChangeType.ToString();
                ScheduleChangePath    = e.Name;
            }
        }

        /// <summary>
        /// The current schedule is closed before any open. Paths are tried in order:
        /// ClassSchedules.ScheduleFile, then the saved ScheduleFile, then PriorScheduleFile. If
        /// none exists, the window is left with no schedule open.
        /// </summary>
        private async Task ReopenSchedule()
        {
            try
            {
                await ScheduleClose();
                if (File.Exists(ClassSchedules.ScheduleFile))
                {
                    await OpenSchedule(ClassSchedules.ScheduleFile);
                }
                else if (File.Exists(DefaultSettings.ScheduleFile))
                {
                    await OpenSchedule(DefaultSettings.ScheduleFile);
                }
                else if(File.Exists(DefaultSettings.PriorScheduleFile))
                {
                    await OpenSchedule(DefaultSettings.PriorScheduleFile);
                }
            }
            catch { throw; }
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Only F1 is handled; any other key continues its normal routing.
            switch (e.Key)
            {
                case Key.F1:
                    ClassHelp.Show("WndSchedules");
                    // Marking the event handled stops F1 from reaching other handlers once help is
                    // shown.
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// ApplicationSettingsBase stores each property under its own name per user. Each
        /// DefaultSettingValue string is converted to the property's type, and each getter casts
        /// the indexer's object result back to that type.
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting]
            [DefaultSettingValue("")]
            public string ScheduleFile
            {
                get { return (string)this[nameof(ScheduleFile)]; }
                set { this[nameof(ScheduleFile)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("")]
            public string PriorScheduleFile
            {
                get { return (string)this[nameof(PriorScheduleFile)]; }
                set { this[nameof(PriorScheduleFile)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("")]
            public string SelectedSession
            {
                get { return (string)this[nameof(SelectedSession)]; }
                set { this[nameof(SelectedSession)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("")]
            public string SelectedShorelineFile
            {
                get { return (string)this[nameof(SelectedShorelineFile)]; }
                set { this[nameof(SelectedShorelineFile)] = value; }
            }

            /// <summary>
            /// RestoreSelected defaults to false; SelectedSession and SelectedShorelineFile above
            /// default to empty strings.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool RestoreSelected
            {
                get { return (bool)this[nameof(RestoreSelected)]; }
                set { this[nameof(RestoreSelected)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool DrawScanRectangle
            {
                get { return (bool)this[nameof(DrawScanRectangle)]; }
                set { this[nameof(DrawScanRectangle)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool DrawScanline
            {
                get { return (bool)this[nameof(DrawScanline)]; }
                set { this[nameof(DrawScanline)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool DrawStopPoint
            {
                get { return (bool)this[nameof(DrawStopPoint)]; }
                set { this[nameof(DrawStopPoint)] = value; }
            }

            /// <summary>
            /// Stored as a byte, so the value can range from 0 to 255; it defaults to 2, like the
            /// window field of the same name.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("2")]
            public byte MaxPasses
            {
                get { return (byte)this[nameof(MaxPasses)]; }
                set { this[nameof(MaxPasses)] = value; }
            }

            /// <summary>
            /// MinShoreline and MaxShoreline are ushort values that both default to 0, giving a
            /// range of 0 to 65535.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("0")]
            public ushort MinShoreline
            {
                get { return (ushort)this[nameof(MinShoreline)]; }
                set { this[nameof(MinShoreline)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("0")]
            public ushort MaxShoreline
            {
                get { return (ushort)this[nameof(MaxShoreline)]; }
                set { this[nameof(MaxShoreline)] = value; }
            }

            /// <summary>
            /// SaveShorelineInterval defaults to 50 and SaveShorelineMinutes to 5; both are plain
            /// ints.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("50")]
            public int SaveShorelineInterval
            {
                get { return (int)this[nameof(SaveShorelineInterval)]; }
                set { this[nameof(SaveShorelineInterval)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("5")]
            public int SaveShorelineMinutes
            {
                get { return (int)this[nameof(SaveShorelineMinutes)]; }
                set { this[nameof(SaveShorelineMinutes)] = value; }
            }

            /// <summary>
            /// The string "CenterOwner" is converted into the WindowStartupLocation enum value of
            /// that name.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation
            {
                get { return (WindowStartupLocation)this[nameof(StartupLocation)]; }
                set { this[nameof(StartupLocation)] = value; }
            }

            /// <summary>
            /// Window geometry defaults to a position of 4 by 4 and a size of 700 wide by 760 high.
            /// </summary>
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
            [DefaultSettingValue("700")]
            public double Width
            {
                get { return (double)this[nameof(Width)]; }
                set { this[nameof(Width)] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("760")]
            public double Height
            {
                get { return (double)this[nameof(Height)]; }
                set { this[nameof(Height)] = value; }
            }
        }

    }// Class - WndSchedules
}
