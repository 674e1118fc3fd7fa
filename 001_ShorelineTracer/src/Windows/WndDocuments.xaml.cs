using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Animation;

using System.Configuration;

using System.IO;
using Shoreline_Tracer.Classes;
using System.Diagnostics;
using System.Windows.Forms;
using System.Configuration.Internal;

using static Shoreline_Tracer_Library.ClassGlobal;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /* --------------------------------------------------------------------------------------/
    /
    /   File:      WndDocuments                             
    /   
    /   Version: 2.x                                        
    /
    /   Description:
    /   The Window to set up the document folder, the mode, 
    /   and the reference outline
    /                                                           
    /-------------------------------------------------------------------------------------*/

    /// <summary>
    /// The Window to set up the document folder, the mode, and 
    /// the reference outline.
    /// </summary>
    public partial class WndDocuments : Window
    {
        // Updating the form's controls
        private bool UpdatingForm;

        // The File Explorer showing the selected document folder
        private Process p;

        // References
        public WndReturnPaths WndReturnPaths { get; private set; } = new WndReturnPaths();

        private readonly WndDocumentShorelineSessions wndDocumentShorelineSessions = new();

        // The form's logger
        private readonly ClassLog Log = new("WndDocuments");

        // Folder browser forms
        private readonly FolderBrowserDialog ShorelineTracerFolderBrowser = new()
        {
            Description = "Create / Select the Shoreline Tracer document folder . . .",
            ShowNewFolderButton = true,
            SelectedPath = "",
        };

        // The settings wrapper
        protected ClassSettings settings = new();

        // The default settings
        protected Settings DefaultSettings = new Settings();

        // Initializing the form
        public WndDocuments()
        {
            // Initialize
            InitializeComponent();
        }

        /// <summary>
        /// Change the Shoreline Tracer document folder. Restarts the program.
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private async void Documents_ChangeShorelineTracerFolder(object c , RoutedEventArgs _1 )
        {
            // While UpdateForm or SetDocumentFolder is setting controls, handlers must not react.
            if ( UpdatingForm ) return;

            // Get the document folder
            string documentFolder = ClassGlobal.GetDocumentFolder();

            // An existing folder leads to a confirmation and restart; a missing one leaves nothing
            // to work with and the program shuts down.
            if ( Directory.Exists( documentFolder ) )
            {
                // The window may be hidden, so it is shown and brought forward before the message
                // box uses it as owner.
                Show();
                Activate();

                if ( MB.Yes(this , "The 'Shoreline Tracer' document folder is:\r\n\r\n'" +
                    documentFolder + "'\r\n\r\nThe program will clear all settings and will restart.\r\n\r\n"+
                    "Do you want to change the folder now?" , "Change the Shoreline Tracer document folder" ) ) 
                {
                    // Clear the startup data
                    try
                    {
                        // Clearing the startup data makes the next launch treat the document
                        // folder as unset; if that fails, nothing is restarted.
                        ClassSession.WriteStartupData( "" , "" );
                    }
                    catch ( Exception _ )
                    {
                        Show();
                        Activate();

                        MB.OK( this , _.Message , "Could not start the Shoreline Tracer session" );
                        return;
                    }
 
                    // Path to the Shoreline Tracer program
                    string programPath = Path.GetDirectoryName( Environment.GetCommandLineArgs()[ 0 ] ) + "\\Shoreline Tracer.exe";

                    // Start the application
                    try
                    {
                        // The new process is started before this one shuts down; a start failure
                        // is reported but the shutdown still proceeds.
                        Process.Start( programPath );
                    }
                    catch ( Exception _ )
                    {
                        Show();
                        Activate();

                        MB.OK( this , _.Message , "Could not start the Shoreline Tracer" );
                    }

                    // Restart
                    await MainWindow.Object.Shutdown();
                }
            }
            else
            {
                Show();
                Activate();

                MB.OK( this , "The Shoreline Tracer document folder is undefined." ,
                    "The Shoreline Tracer will now shut down." );

                await MainWindow.Object.Shutdown();
            }
        }

        /// <summary>
        /// Open the documents folder with the File Explorer
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private void Documents_OpenTheDocumentFolder( object c , RoutedEventArgs _1 )
        {
            try
            {
                // Open the folder with the Windows File Explorer
                Process.Start( "Explorer.exe" , "\"" + 
                    ClassGlobal.GetDocumentFolder() + "\"" );
            }
            catch ( Exception _ )
            {
                MB.OK( this , _.Message , "Could not open the Windows File Explorer" );
            }
        }

        /// <summary>
        /// Close the reference outline
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private async void Documents_ReferenceOutlineClose( object c , RoutedEventArgs _1 )
        {
            // Clear the reference outline
            MainWindow.Object.ReferenceOutline.Clear();

            // Update the map
            await MainWindow.Object.RedrawAllAsync();

            // Allow only opening of a trace
            bnReferenceOutlineClose.IsEnabled = false;
            bnReferenceOutlineFit.IsEnabled = false;
            bnReferenceOutlineOpen.IsEnabled = true;
        }

        /// <summary>
        /// Open the reference outline
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private async void Documents_ReferenceOutlineOpen( object c , RoutedEventArgs _1 )
        {
            // Get the document folder
            string documentFolder = ClassGlobal.GetDocumentFolder();

            if ( Directory.Exists( documentFolder ) )
            {
                string referencesFolder = documentFolder + "\\Reference traces";

                // Create the reference traces folder
                try
                {
                    // CreateDirectory does nothing when the folder exists, so this also guarantees
                    // the folder before it is searched.
                    Directory.CreateDirectory( referencesFolder );
                }
                catch ( Exception _ )
                {
                    MB.OK( this , _.Message , "Could not create the reference traces folder" );
                    return;
                }

                // Get the folder files
                string[] referenceFiles = Directory.GetFiles( referencesFolder , "*.csv" , SearchOption.AllDirectories );

                // Files in sub-folders count too, because the search is recursive.
                if ( referenceFiles.Length == 0 )
                {
                    MB.OK( this , "Folder:\r\n\r\n'" + referencesFolder + "'" ,
                        "Could not find any reference trace csv-files" );

                    return;
                }

                // Open the file explorere
                OpenFileDialog ofd = new()
                {
                    Title = "Select a reference csv-files (*.csv) . . .",
                    Filter = "References (*.csv)|*.csv|All Files(*.*)|*.*" ,
                    InitialDirectory = referencesFolder,
                    Multiselect = true ,
                    DefaultExt = "csv"
                };

                // Select a file
                if ( ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    // Only ofd.FileName is read, so with Multiselect on, only the first selected
                    // file is loaded.
                    try
                    {
                        // Read the reference trace
                        List< string > coords = File.ReadAllText( ofd.FileName ).ToUpper().Trim().
                            Replace( "\r\n\r\n" , "\r\n" ).
                            Replace( "\r\n\r\n" , "\r\n" ).
                            Replace( "END\r\nEND" , "END\r\n" ).
                            Split( new string[] { "\r\n" } , StringSplitOptions.TrimEntries ).ToList();

                        // Split always returns at least one element, so this test never fires on
                        // an empty file; an empty file yields one blank row instead.
                        if ( coords.Count == 0 )
                        {
                            MB.OK( this , "'" + ofd.FileName + "'" , "Could not find any coordinates in the reference trace" );
                            return;
                        }

                        // Clear the current reference outline
                        MainWindow.Object.ReferenceOutline.Clear();

                        // Find the first valid coordinate
                        bool isLatLon = false;

                        foreach ( string coordinate in coords )
                        {
                            if ( string.IsNullOrWhiteSpace( coordinate ) || coordinate.ToUpper() == "END" ) continue;

                            // A row without a comma makes the index 1 below throw, which the outer
                            // catch reports and then clears the outline.
                            string s1 = coordinate.Split( new char[] { ',' } , StringSplitOptions.TrimEntries )[ 0 ];
                            string s2 = coordinate.Split( new char[] { ',' } , StringSplitOptions.TrimEntries )[ 1 ];

                            // Each non-END row is tested as latitude first; a row like "45,120"
                            // passes as Lat, Lon, while "120,45" fails that test and passes as
                            // Lon, Lat.
                            if ( double.TryParse( s1 , out double lat2 ) &&
                                double.TryParse( s2 , out double lon2 ) )
                            {
                                // Is it Lat, Lon
                                if ( -90.0 <= lat2 && lat2 <= 90.0 &&
                                    -180.0 <= lon2 && lon2 < 180.0 )
                                {
                                    // A row that already reads as Lat, Lon does not settle the
                                    // order, since values such as "10,20" fit both; the scan moves
                                    // on to look for a row that only fits Lon, Lat.
                                    continue;  // Yes
                                }
                                // Is it Lon, Lat
                                else if ( -90.0 <= lon2 && lon2 <= 90.0 &&
                                    -180.0 <= lat2 && lat2 < 180.0 )
                                {
                                    // One row that fits only Lon, Lat is enough to swap every row
                                    // of the file.
                                    isLatLon = true;
                                    break;  // Yes
                                }
                            }
                        }

                        // When no row forces the swap, the file is copied as read, so a file whose
                        // rows all fit both orders is taken as Lat, Lon.
                        if ( isLatLon )
                        {
                            // Write the reference trace
                            foreach ( string s in coords )
                            {
                                // Blank and END rows are kept as they are so the outline keeps its
                                // segment breaks.
                                if ( string.IsNullOrWhiteSpace( s ) || s.ToUpper() == "END" )
                                {
                                    MainWindow.Object.ReferenceOutline.Add( s );
                                }
                                else
                                {
                                    string[] parts = s.Split( new char[] { ',' } , StringSplitOptions.TrimEntries );

                                    // Only the first two fields are kept and swapped; any further
                                    // columns are dropped.
                                    MainWindow.Object.ReferenceOutline.Add( parts[ 1 ] + "," + parts[ 0 ] );
                                }
                            }
                        }
                        // Copy the reference trace
                        else
                        {
                            foreach ( string s in coords )
                            {
                                MainWindow.Object.ReferenceOutline.Add( s );
                            }
                        }

                        // Update the map
                        await MainWindow.Object.RedrawAllAsync();

                        // Update the reference outline
                        bnReferenceOutlineOpen.IsEnabled = false;
                        bnReferenceOutlineClose.IsEnabled = true;
                        bnReferenceOutlineFit.IsEnabled = true;
                    }
                    catch ( Exception _ )
                    {
                        MB.OK( this , _.Message + 
                            " '" + ofd.FileName +
                            "'" , "Could not read the reference trace csv-files" );

                        // Clear the current reference outline
                        MainWindow.Object.ReferenceOutline.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Fit the reference outline to view
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private async void Documents_ReferenceOutlineFit( object c , RoutedEventArgs _1 )
        {
            // The extent starts inverted so the first parsed point replaces every bound; if no
            // point parses, the rectangle keeps these values and IsValid decides whether to fit.
            double LatBottom = -90.0;
            // LonLeft starts just under 180 so any longitude in the accepted range [-180, 180)
            // lowers it.
            double LonLeft = 179.999999;
            double LatTop = 90;
            double LonRight = -180.0;

            // Find the extention of the reference outline
            foreach( string str in MainWindow.Object.ReferenceOutline )
            {
                if ( ClassGlobal.GetLatLon( str , out double lat , out double lon ) )
                {
                    // LatTop keeps the smallest latitude and LatBottom the largest, so the names
                    // are swapped relative to the values they hold; the constructor receives them
                    // in this order.
                    if ( LatTop > lat ) LatTop = lat;
                    if ( LatBottom < lat ) LatBottom = lat;

                    if ( LonLeft > lon ) LonLeft = lon;
                    if ( LonRight < lon ) LonRight = lon;
                }
            }

            // Define the rectangle that covers the reference outline.
            var rect = new ClassLatLonRectangle( LatBottom , LonLeft ,
                LatTop , LonRight , "");

            // Fit the rectangle to view
            if ( rect.IsValid() )
            {
                await MainWindow.Object.FitToView( rect );
            }
        }

        /// <summary>
        /// Opens the session folders with the File Explorer
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private void Documents_OpenSessionFolders( object c , RoutedEventArgs _1 )
        {
            // Open the folder with the Windows File Explorer
            try
            {
                Process.Start( "Explorer.exe" , "\"" +
                    ClassData.GetSessionsFolder() + "\"" );
            }
            catch ( Exception _ )
            {
                MB.OK( this , _.Message , "Could not open the Windows File Explorer" );
            }
        }

        /// <summary>
        /// Restart the Shoreline Tracer session
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="_1">Ignored</param>
        private async void Documents_Restart( object c , RoutedEventArgs _1 )
        {
            if ( MB.Yes(this , "The program will save the current settings and\r\n" +
                "will restart the Shoreline Tracer application.\r\n\r\n" +
                "Do you want to restart now?" , "Verify: Save, close, and restart" ) )
            {
                await RestartShorelineTracer( ClassSession.Current );
            }
        }

        /// <summary>
        /// Keyboard command shortcuts
        /// </summary>
        /// <param name="c">Sender</param>
        /// <param name="e">Key</param>
        private void Keyboard_PreviewKeyDown( object c , System.Windows.Input.KeyEventArgs e )
        {
            try
            {
                // Show help ?
                if ( e.Key== Key.F1)
                {
                    ClassHelp.Show( "WndDocuments" );
                    e.Handled = true;
                }
            }
            catch ( Exception ex )
            {
                Log.Write( true , "@E34.001" ,
                    "Keyboard_PreviewKeyDown: " + ex.Message) ;
            }
        }

        /// <summary>
        /// Start a new Shoreline Tracer session
        /// </summary>
        /// <param name="session">The new session</param>
        /// <returns>Success</returns>
        internal async Task<bool> StartSession( string session )
        {
            try
            {
                // The current session
                string currentSession = string.IsNullOrWhiteSpace( ClassSession.Current ) ?
                    "undefined" : "\r\n\r\n" + ClassSession.Current;

                // Check that the new session can start
                string reason = null;

                if ( !ClassSession.CanStart( session , ref reason ) )
                {
                    MB.OK( this , reason , "Could not start the Shoreline Tracer session" );
                    return false;
                }

                // Verify
                MessageBoxResult result = MB.YesNoCancel( this , "The current session is: '" + currentSession +
                    "'.\r\n\r\nThe new session will be:\r\n\r\n '" + session + "'.\r\n\r\n" +
                    "Select:\r\n Cancel: Do not start the new session.\r\n" +
                    " Yes: Start a new session and close the current session.\r\n" +
                    " No: Start a new session and keep the current session." ,
                    "Verify: Start a new Shoreline Tracer Session" );

                if ( result == MessageBoxResult.Cancel ) return false;

                // Close the current session
                if ( result == MessageBoxResult.Yes )
                {
                    // The main window may cancel closing, such as when the user keeps unsaved
                    // work; then the new session is not started.
                    CancelEventArgs closeArgs = new();

                    await MainWindow.Object.MainWindowClose( closeArgs );

                    if ( closeArgs.Cancel ) return false;
                }

                // Reset the plot
                ClassData.PlotLat = 0.0;
                ClassData.PlotLon = 0.0;
                ClassData.PlotScale = 1;

                // Close is cancelled in Window_Closing, so this only saves the position and hides
                // the window.
                Close();

                // Restart with the new session, also when Yes closed this one: a start alone leaves it running
                if ( result == MessageBoxResult.Yes || ClassSession.Exists() || ClassSession.Current.ToLower() == "undefined" )
                {
                    await MainWindow.Object.RestartShorelineTracer( session );
                    return true;
                }

                // Start the new session
                string documentFolder = ClassGlobal.GetDocumentFolder();
                MainWindow.Object.StartShorelineTracer( documentFolder , session );

                return true;
            }
            catch ( Exception err )
            {
                MB.OK( this , err.Message , "Could not find the session folder" );
                return false;
            }
        }

        /// <summary>
        /// Closes this Wnd and restarts the Shoreline Tracer with the session
        /// </summary>
        private async Task RestartShorelineTracer( string session )
        {
            // Window_Closing cancels the close, so this hides the window and stores its position
            // rather than destroying it.
            Close();  // Call overide in this Wnd

            // Restart
            await MainWindow.Object.RestartShorelineTracer( session );
        }

        /// <summary>
        /// To select a new document folder
        /// </summary>
        /// <param name="folder">The current document folder</param>
        private bool ChangeDocumentFolder( string folder )
        {
            // A missing folder needs no confirmation, so the caller goes on to select one.
            if ( Directory.Exists( folder ) )
            {
                Show();
                Activate();

                if ( !MB.Yes( this , "The 'Shoreline Tracer' document folder is:\r\n\r\n'" +
                    folder + "'\r\n\r\nIf you change the folder, the program will\r\n" +
                    "restart as a new 'undefined' session.\r\n\r\n" +
                    "Do you want to change the folder now?" , "Shoreline Tracer Document Folder" ) )
                {
                    return false;
                }
            }

            // True means a new folder should be selected.
            return true;
        }

        /// <summary>
        /// Clears all controls except for the document folder
        /// </summary>
        private void ClearTheFormData()
        {
            // Reset controls
            wndDocumentShorelineSessions.cbExistingSessions.Items.Clear();
            wndDocumentShorelineSessions.cbExistingSessions.IsEnabled = false;
            wndDocumentShorelineSessions.cbExistingSessions.SelectedIndex = -1;
            wndDocumentShorelineSessions.cbExistingShorelinesFiles.Items.Clear();
            wndDocumentShorelineSessions.cbExistingShorelinesFiles.SelectedIndex = -1;
            wndDocumentShorelineSessions.tbCsvFile.Text = "Undefined shoreline csv-file.";
            wndDocumentShorelineSessions.tbSessionFolder.Text = "The session folder is undefined.";
            wndDocumentShorelineSessions.tbSessionFolder.Background = Brushes.Pink;
            wndDocumentShorelineSessions.tbCsvFile.Background = Brushes.Pink;

            // Enable the buttons
            wndDocumentShorelineSessions.bnCreateSessionFolder.IsEnabled = false;
            wndDocumentShorelineSessions.bnSessionCsvFiles.IsEnabled = false;
            wndDocumentShorelineSessions.bnSessionFolder.IsEnabled = false;
            wndDocumentShorelineSessions.bnFitToView.IsEnabled = false;
            wndDocumentShorelineSessions.bnFitToStop.IsEnabled = false;
            wndDocumentShorelineSessions.tbFitToView.Text = "";
        }

        /// <summary>
        /// Close a Windows explorer session (Not the current session) if the 
        /// session's main window title equals the path.
        /// </summary>
        /// <param name="documentFolder"></param>
        private static void TryCloseExplorer( string documentFolder )
        {
            // Only an Explorer process whose main window title equals the path is closed; others
            // are left alone.
            foreach ( var proc in Process.GetProcessesByName( "explorer" ) )
            {
                try
                {
                    if ( proc == null || proc.MainWindowHandle == IntPtr.Zero )
                        continue;

                    if ( proc.MainWindowTitle == documentFolder )
                    {
                        MainWindow.Object.WndUpdateVersion1To2.tbStatus.Text = "Closing the file explorer . . . please wait";

                        // CloseMainWindow returning false means the message was not sent; the
                        // process then gets up to 50 waits of 100 ms, about 5 seconds, before it
                        // is killed with its child processes.
                        if ( !proc.CloseMainWindow() )
                        {
                            for ( int i = 0; i < 50 && !proc.HasExited; i++ )
                                proc.WaitForExit( 100 );

                            if ( !proc.HasExited )
                                proc.Kill( true );
                        }

                        // Each process object is released even if it was not the one closed.
                        try { proc.Dispose(); } catch { }

                        MainWindow.Object.WndUpdateVersion1To2.tbStatus.Text = "ready";
                    }
                }
                catch
                {
                }
            }
        }

        // --------------------------------------
        // Methods
        // --------------------------------------

        /// <summary>
        /// Updates the form
        /// </summary>
        private void UpdateForm()
        {
            // The flag blocks control handlers while ClearTheFormData changes their values.
            UpdatingForm = true;

            // Sets the various controlls
            ClearTheFormData();

            UpdatingForm = false;
        }

        /// <summary>
        /// Lets the user select the shoreline tracer document folder.
        /// </summary>
        /// <returns>The path</returns>
        public async Task<string> SelectTheDocumentFolder( int v , bool create = true)
        {
            // The loop repeats until an existing folder is confirmed; cancelling the browser is
            // the only other way out, returning an empty string.
            while ( true )
            {
                // Settings for the Shoreline Tracer folder browser
                ShorelineTracerFolderBrowser.InitialDirectory = 
                    Directory.Exists( "C:\\Users" ) ? "C:\\Users" : "";

                ShorelineTracerFolderBrowser.ShowNewFolderButton = true;
                // SelectedPath is cleared on every pass so the browser never offers the folder
                // rejected on the previous pass.
                ShorelineTracerFolderBrowser.SelectedPath = "";

                if ( create )
                {
                    ShorelineTracerFolderBrowser.Description =
                            $"Create / Select the 'Shoreline Tracer {v}' document folder . . .";

                    MainWindow.Object.SetStatus( $"Create / Select the 'Shoreline Tracer {v}' document folder . . ." );
                }
                else
                {
                    ShorelineTracerFolderBrowser.Description =
                        $"Select the 'Shoreline Tracer {v}' document folder . . .";

                    MainWindow.Object.SetStatus( $"Select the 'Shoreline Tracer {v}' document folder . . ." );
                }
 
                // Open the folder browser
                if ( ShorelineTracerFolderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    string documentFolder = ShorelineTracerFolderBrowser.SelectedPath;

                    // Open the selected folder in the Windows Explorer
                    p = null;

                    try
                    {
                        // The chosen folder is shown in Explorer so the user can see its contents
                        // while confirming; failure to open it is ignored.
                        p = Process.Start( "explorer.exe" , "\"" + documentFolder + "\"" );
                    }
                    catch ( Exception ) { }

                    bool isFolderEvaluated = true;
                    string[] files = Array.Empty<string>();
                    string[] folders = Array.Empty<string>();

                    // Check for both empty and non empty folders. This is to handle slow responding Windows
                    // systems or large external sources (eg. slow network or a large hard disk).
                    try
                    {
                        IsEnabled = false;

                        MainWindow.Object.WndUpdateVersion1To2.tbCreateSelect2.Visibility = Visibility.Hidden;
                        MainWindow.Object.WndUpdateVersion1To2.tbCheckingFolder.Visibility = Visibility.Visible;

                        MainWindow.Object.SetStatus( "Checking the selected document folder ... please wait" );
                        await MainWindow.Object.WndUpdateVersion1To2.SetStatus( "Checking the selected document folder ... please wait" ); ;
                        // The pause lets the status text and the swapped labels render before the
                        // possibly long recursive scan blocks the thread.
                        await ClassGlobal.DelayFor( "@D34.002" , 9 );

                        Cursor = System.Windows.Input.Cursors.Wait;
                        // Both scans are recursive, so a large or slow folder can take a long time
                        // or throw on an unreadable sub-folder, which leads to the catch below.
                        folders = Directory.GetDirectories( documentFolder , "*" ,
                            SearchOption.AllDirectories );

                        Cursor = System.Windows.Input.Cursors.Wait;
                        files = Directory.GetFiles( documentFolder , "*.*" ,
                            SearchOption.AllDirectories );

                        Cursor = System.Windows.Input.Cursors.Arrow;

                        MainWindow.Object.WndUpdateVersion1To2.tbCheckingFolder.Visibility = Visibility.Hidden;
                        MainWindow.Object.WndUpdateVersion1To2.tbCreateSelect2.Visibility = Visibility.Visible;
                        await ClassGlobal.DelayFor( "@D34.003" , 9 );

                        IsEnabled = true;
                    }
                    // Could not find files - try later
                    catch ( Exception err )
                    {
                        Cursor = System.Windows.Input.Cursors.Arrow;
                        Log.Write( true , "@E34.004" , err.Message );

                        IsEnabled = true;
                        MainWindow.Object.SetStatus( "" );

                        MainWindow.Object.WndUpdateVersion1To2.IsEnabled = true;
                        await MainWindow.Object.WndUpdateVersion1To2.SetStatus( "" ); ;

                        // When the update window is showing, this window steps aside so the
                        // message box does not cover it.
                        if ( MainWindow.Object.WndUpdateVersion1To2.IsVisible )
                        {
                            Hide();
                        }
                        else
                        {
                            Activate();
                        }

                        // A folder that could not be evaluated
                        if ( !MB.Yes( this , "The program could not evaluate the contents of the folder.\r\n\r\n" +
                            $"The 'Shoreline Tracer {v}' App will store data in the folder:\r\n\r\n" +
                            "  '" + documentFolder + "'\r\n\r\n" +
                            $"Is this the correct 'Shoreline Tracer {v}' document folder?" ,
                            $"Verify the 'Shoreline Tracer {v}' document folder path" ) )
                        {
                            try
                            {
                                p?.Dispose();
                                TryCloseExplorer( documentFolder );
                            }
                            catch { }

                            continue;
                        }

                        // A folder the user accepts without evaluation is still marked as a
                        // version 2 document folder.
                        MainWindow.Object.IsDocumentVersion2 = true;

                        try
                        {
                            p?.Dispose();
                            TryCloseExplorer( documentFolder );
                        }
                        catch { }

                        // Skips the empty or non-empty confirmation, since the counts are not
                        // known.
                        isFolderEvaluated = false;
                    }

                    if ( isFolderEvaluated )
                    {
                        // Plural suffixes, so 1 gives "file" and 3 gives "files".
                        string contentSuffix1 = files.Length == 1 ? "" : "s";
                        string contentSuffix2 = folders.Length == 1 ? "" : "s";

                        // A non empty folder 
                        MainWindow.Object.SetStatus( "" );
                        await MainWindow.Object.WndUpdateVersion1To2.SetStatus( "" );

                        // A supposedly empty folder
                        if ( folders.Length == 0 && files.Length == 0 )
                        {
                            if ( MainWindow.Object.WndUpdateVersion1To2.IsVisible )
                            {
                                Hide();
                            }
                            else
                            {
                                Activate();
                            }

                            if ( MB.Yes( this , $"The 'Shoreline Tracer {v}' folder is empty:\r\n\r\n" +
                                $"'{documentFolder}'\r\n\r\n" +
                                $"Is this the correct 'Shoreline Tracer {v}' document folder?" ,
                                $"Verify the 'Shoreline Tracer {v}' document folder path" ) )
                            {
                                MainWindow.Object.IsDocumentVersion2 = true;

                                try
                                {
                                    p?.Dispose();
                                    TryCloseExplorer( documentFolder );
                                }
                                catch { }
                            }
                            else
                            {
                                try
                                {
                                    p?.Dispose();
                                    TryCloseExplorer( documentFolder );
                                }
                                catch { }

                                continue;
                            }
                        }
                        else
                        {
                            // Show the sub-folders and file in a message box for the user to 
                            // confirm that this is the Shorelines folder.
                            if ( MainWindow.Object.WndUpdateVersion1To2.IsVisible )
                            {
                                Hide();
                            }
                            else
                            {
                                Activate();
                            }

                            if ( !MB.Yes( this , $"The 'Shoreline Tracer {v}' folder is not empty:\r\n\r\n" +
                                $"'{documentFolder}'\r\n\r\nThe folder contains " +
                                $"{folders.Length} sub-folder{contentSuffix2} with {files.Length} file{contentSuffix1}." +
                                $"\r\n\r\n" +
                                $"Is this the correct 'Shoreline Tracer {v}' document folder?" ,
                                $"Verify the 'Shoreline Tracer {v}' document folder path" ) )
                            {
                                try
                                {
                                    p?.Dispose();
                                    TryCloseExplorer( documentFolder );
                                }
                                catch { }

                                continue;
                            }
                        }
                    }

                    // Quit the folder browser
                    try
                    {
                        p?.Dispose();
                        TryCloseExplorer( documentFolder );
                    }
                    catch {}

                    // Check the document folder
                    if ( string.IsNullOrWhiteSpace( documentFolder ) )
                    {
                        Log.Write( true , "@E34.005" , "The 'Shoreline Tracer' document folder is undefined." );
                    }
                    else if ( Directory.Exists( documentFolder ) )
                    {
                        break;
                    }
                    else
                    {
                        Log.Write( true , "@E34.006" , "Could not find the 'Shoreline Tracer' " +
                            "document folder:'" + documentFolder + "'" );
                    }
                }

                // Cancel - no selection
                else
                {
                    // Change the Control
                    tbDocumentFolder.Background = Brushes.Pink;
                    tbDocumentFolder.Text = "The Shoreline Tracer document folder is undefined!";

                    return "";
                }
            }

            // Change the Control
            tbDocumentFolder.Text = ShorelineTracerFolderBrowser.SelectedPath;
            tbDocumentFolder.Background = System.Windows.Media.Brushes.PaleTurquoise;

            return ShorelineTracerFolderBrowser.SelectedPath;
        }

        /// <summary>
        /// Open the calibration session
        /// </summary>
        /// <param name="create">Create the calibration session folder</param>
        /// <returns>Success</returns>
        public async Task<bool> CalibrationSession( bool create )
        {
            // The calibration mode cannot be started again while it is already the current mode.
            if ( UpdatingForm ) return false;

            // Valid mode
            if ( ClassMode.Current == MODE.Calibration ) return false;

            // The path to the calibration session
            string calibrationFolder = ClassCalibration.GetCalibrationFolder();

            if ( create )
            {
                // Make sure
                if( !MB.Yes( this , "The program will create a 'Calibration' session.\r\n\r\n" +
                    "Do you want to continue?" , "Create a 'Calibration' session" ) )
                {
                    return false;
                }

                // Create the folder if it does not exist
                try
                {
                    // CreateDirectory is the statically imported helper; the folder is made before
                    // the session start checks it.
                    CreateDirectory( calibrationFolder );
                }
                catch ( Exception err )
                {
                    MB.OK( this , err.Message , "Could not create the 'Calibration' session folder" );
                    return false;
                }
            }
            else
            {
                // Make sure
                if( !MB.Yes( this , "The program will open a 'Calibration' session.\r\n\r\n" +
                    "Do you want to continue?" , "Create a 'Calibration' session" ) )
                {
                    return false;
                }

                // Make sure that the folder exists
                if ( !Directory.Exists( calibrationFolder ) )
                {
                    MB.OK( this , "Could not find the 'Calibration' session folder" ,
                        "Could not open the 'Calibration' session folder" );
                    return false;
                }
            }

            // Start a new Shoreline Tracer 'Calibration' session
            if ( await StartSession( "Calibration" ) )
            {
                // A second Close only repeats the hide done inside StartSession.
                Close();

                return true;
            }

            // Could not start the session. Reopen the reference session
            try
            {
                // A failed start may have left state changed, so the current session's data is
                // loaded again.
                await ClassData.Load( ClassSession.GetSessionDataFile() );
                UpdateForm();
            }
            catch ( Exception err )
            {
                MB.OK( this , "CalibrationSession: " +  err.Message , "Could not reload the session data" );
            }

            return false;
        }

        /// <summary>
        /// Get the ShorelineTracer document folder. Show a form explaining the ShorelineTracer. 
        /// If the user presses 'Cancel', the app will shut down. 
        /// If the selected folder is not the ShorelineTracer document folder,
        /// the folder browser will open.
        /// </summary>
        /// <returns>Success</returns>
        public async Task<string> GetTheDocumentFolder()
        {
            string documentFolder;

            try
            {
                // A failure reading the stored folder falls through to the explanation window and
                // the browser.
                documentFolder = GetDocumentFolder();
                // If the stored folder exists and the user declines a change, it is returned
                // unchanged.
                if ( !ChangeDocumentFolder( documentFolder ) ) return documentFolder;
            }
            catch { }

            if ( (new WndDocumentFolder()).ShowDialog() == true )
            {
                return await SelectTheDocumentFolder( 2 , true );
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Validity tests
        /// </summary>
        /// <returns></returns>
        public async Task<bool> AreDocumentsValid()
        {
            // Check the document folder
            if ( !Directory.Exists( GetDocumentFolder() ) )
            {
                base.Activate();
                // Cancel shuts the program down, while OK restarts it; the new start asks for the
                // folder.
                if ( !MB.OkCancel( this , "The Shoreline Tracer's document folder ?\r\n" +
                    "The folder has been deleted or renamed.\r\n\r\n" +
                    "'" + ClassGlobal.GetDocumentFolder() + "'\r\n\r\n" +
                    "Select:\r\n OK to restart the application.\r\n Cancel to shut down." ,
                    "Could not find the 'Shoreline Tracer' document folder" ) )
                {
                    await MainWindow.Object.Shutdown();
                    return false;
                }
                else
                {
                    await RestartShorelineTracer( ClassSession.Current );
                    return false;
                }
            }

            // Check the tile cache
            string sd = ClassData.GetTileCacheFolder();

            if ( string.IsNullOrWhiteSpace( sd ) )
            {
                MainWindow.Object.SetStatus( "Plot->Drawing Sequence: The 'Tile-Cache' folder is " +
                    "undefined." );

                return false;
            }
            if ( !Directory.Exists( sd ) )
            {
                MainWindow.Object.SetStatus( "Plot->Drawing Sequence: Could not find the " +
                    "'Tile-Cache' folder" );

                return false;
            }

            // If a session exists, chech the session
            if ( ClassMode.Current != MODE.Samples &&
                ClassMode.Current == MODE.Sessions &&
                ClassData.IsCreatingShorelinePackage )
            {
                // Check if the session folder exists
                if ( !ClassSession.SessionFolderExists() )
                {
                    MainWindow.Object.SetStatus( "Documents: Could not find the 'Session' " +
                        "folder" );
                    return false;
                }

                // Check that the shoreline file exists
                if ( string.IsNullOrWhiteSpace( ClassShorelineTrace.ShorelineFile ) )
                {
                    MainWindow.Object.SetStatus( "Documents: The 'Shorelines' csv-file is " +
                        "undefined." );
                    return false;
                }

                // The shoreline file is invalid
                if ( !File.Exists( ClassShorelineTrace.ShorelineFile ) )
                {
                    MainWindow.Object.SetStatus( "Documents: Could not find the 'Shorelines' " +
                        "csv-file." );

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Start the shoreline file watcher
        /// </summary>
        public void StartShorelineFileWatcher()
        {
            wndDocumentShorelineSessions.StartShorelineFileWatcher();
        }

        /// <summary>
        /// Stop the shoreline file watcher
        /// </summary>
        public void StopShorelineFileWatcher()
        {
            wndDocumentShorelineSessions.StopShorelineFileWatcher();
        }

        /// <summary>
        /// Updates the document folder
        /// </summary>
        /// <returns>Valid</returns>
        public bool SetDocumentFolder()
        {
            // Set for the duration of the control updates; it is cleared on both return paths.
            UpdatingForm = true;

            // Check the shorelien tracer document folder
            if ( ( string.IsNullOrWhiteSpace( GetDocumentFolder() ) ) ||
                ( !Directory.Exists( GetDocumentFolder() ) ) )
            {
                tbDocumentFolder.Background = System.Windows.Media.Brushes.Pink;
                tbDocumentFolder.Text = "The shoreline tracer's document folder is " +
                    "undefined!";

                bnOpenDocumentFolder.IsEnabled = false;

                UpdatingForm = false;

                return false;
            }

            tbDocumentFolder.Text = GetDocumentFolder();
            tbDocumentFolder.Background = System.Windows.Media.Brushes.PaleTurquoise;

            bnOpenDocumentFolder.IsEnabled = true;

            UpdatingForm = false;

            return true;
        }

        // -------------------------------------------
        // Event handling for the form's different controls
        // -------------------------------------------

        /// <summary>
        /// When the form is showned. 
        /// </summary>
        /// <param name="c">Sender - ignored</param>
        /// <param name="_1">Ignored</param>
        private void Window_VisibleChanged( object c , DependencyPropertyChangedEventArgs _1 )
        {
            // Show the document folder
            if ( IsVisible )
            {
                // Get the document folder
                string documentFolder = ClassGlobal.GetDocumentFolder();

                // Check if folder exists
                if ( Directory.Exists( documentFolder ) )
                {
                    // Change the Control
                    tbDocumentFolder.Background = System.Windows.Media.Brushes.PaleTurquoise;
                    // The mode and save buttons stay disabled until the window is shown with an
                    // existing document folder; they are never disabled again here.
                    tbDocumentFolder.Text = documentFolder;

                    // Allow to open the folder in the Windows Explorer
                    bnOpenDocumentFolder.IsEnabled = true;

                    // Enable the mode buttons
                    bnModeCalibration.IsEnabled = true;
                    bnModeSchedules.IsEnabled = true;
                    bnModeSessions.IsEnabled = true;

                    // Enable the save and restart
                    bnSaveSettings.IsEnabled = true;

                    bnModeSamples.IsEnabled = true;
               }
            }
            // Otherwise, hide the session selection Wnd
            else
            {
                // The session selector is owned by this window in sessions mode and is hidden
                // along with it.
                wndDocumentShorelineSessions.Hide();
            }
        }

        /// <summary>
        /// When the user presses close, hide the Window
        /// </summary>
        /// <param name="c">Sender- ignored</param>
        /// <param name="e">Contents - ignored</param>
        private void Window_Closing( object c , System.ComponentModel.CancelEventArgs e )
        {
            // The window is kept alive and reused, so closing is always cancelled and turned into
            // a hide.
            e.Cancel = true;  // Does not close - just hides the Window until 'Exit' 

            // Save this Window's position
            if ( IsVisible )
            {
                // Save the window's position
                DefaultSettings.WindowStartupLocation = WindowStartupLocation.Manual;

                // The state is saved first, then the window is set to Normal so ActualHeight and
                // ActualWidth below are the restored size rather than the maximised one.
                DefaultSettings.WindowState = WindowState;
                WindowState = WindowState.Normal;

                DefaultSettings.Height = ActualHeight;
                DefaultSettings.Width = ActualWidth;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();

                // Hide the session selection Wnd
                wndDocumentShorelineSessions.Hide();
            }

            Hide();
        }

        /// <summary>
        /// Update when the form ir loaded first time
        /// </summary>
        /// <param name="c">Sender - ignored</param>
        /// <param name="_1">Ignored</param>
        private void Window_Loaded( object c , RoutedEventArgs _1)
        {
            // Reload picks up values stored by an earlier Save before they are applied.
            DefaultSettings.Reload();

            // Retrieving previously saved user values
            WindowStartupLocation = DefaultSettings.WindowStartupLocation;

            // The saved size and position apply only when the saved startup location is Manual;
            // the default CenterOwner is set before the window exists only on first use.
            Height = DefaultSettings.Height;
            Width = DefaultSettings.Width;
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;

            // Move into the display area    
            (Top , Left) = ClassGlobal.MoveInToDisplay( Top, Left , ActualWidth , ActualHeight );

            // Check files
            if ( ClassShorelineTrace.ShorelineFileExists() )
            {
                // The watcher is started only when the shoreline file exists.
                StartShorelineFileWatcher();
            }

            // Enable close
            wndDocumentShorelineSessions.bnClose.IsEnabled = !ClassSession.Exists();
        }

        /// <summary>
        /// The 'Calibration' mode selected
        /// </summary>
        /// <param name="c">Sender- ignored</param>
        /// <param name="_1">Ignored</param>
        private async void Mode_Calibration(object c, RoutedEventArgs _1)
        {
            // Every mode handler first hides this window and resets to MODE.None before setting
            // its own mode, so no two modes are active together.
            Hide();

            // Clear
            ModeClear();

            // Hide the schedule Wnd
            await MainWindow.Object.WndSchedules.ScheduleClose();
       
            // The current mode is the calibration mode
            ClassMode.Current = MODE.Calibration;

            // Set the session mode
            await MainWindow.Object.SetModeCalibration();

            // Hide the session selection Wnd
            wndDocumentShorelineSessions.Hide();
        }

        /// <summary>
        /// The 'Samples' mode selected
        /// </summary>
        /// <param name="c">Sender- ignored</param>
        /// <param name="_1">Ignored</param>
        private async void Mode_Samples( object c , RoutedEventArgs _1 )
        {
            Hide();

            // Clear
            ModeClear();

            // Hide the schedule Wnd
            await MainWindow.Object.WndSchedules.ScheduleClose();

            // The current mode is the samples mode
            ClassMode.Current = MODE.Samples;

            // Set the session mode
            await MainWindow.Object.SetModeSamples();

            // Hide the session selection Wnd
            wndDocumentShorelineSessions.Hide();
        }

        /// <summary>
        /// The 'Sessions' mode selected
        /// </summary>
        /// <param name="c">Sender- ignored</param>
        /// <param name="_1">Ignored</param>
        private async void Mode_Sessions( object c , RoutedEventArgs _1 )
        {
            Hide();

            // Clear
            ModeClear();

            // Hide the schedule Wnd
            await MainWindow.Object.WndSchedules.ScheduleClose();

            // The current mode is the sessions mode
            ClassMode.Current = MODE.Sessions;

            // Set up the session selector Wnd
            wndDocumentShorelineSessions.Owner = this;
            // The selector is shown before the main window switches to sessions mode.
            wndDocumentShorelineSessions.Activate();
            wndDocumentShorelineSessions.Show();

            // Set the session mode
            await MainWindow.Object.SetModeSessions();
        }

        /// <summary>
        /// The 'Shoreline Transects' mode selected
        /// </summary>
        /// <param name="c">Sender- ignored</param>
        /// <param name="_1">Ignored</param>
        private async void Mode_Schedules( object c , RoutedEventArgs _1 )
        {
            try
            {
                Hide();

                // Clear
                ModeClear();

                // The current mode is the schedules mode
                ClassMode.Current = MODE.Schedules;

                // Close the session selector. Set the mode 'none'
                await wndDocumentShorelineSessions.CloseSession( true );

                // Set the session mode
                await MainWindow.Object.SetModeSchedules();

                // Hide the session selection Wnd
                wndDocumentShorelineSessions.Hide();
            }
            catch ( Exception err )
            {
                Log.Write( true , "@E34.007" , "WndDocuments.Mode_Schedules: " + err.Message );
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        private static void ModeClear()
        {
            // The mode is set to none before the other windows are cleared, so their handlers see
            // no active mode.
            ClassMode.Current = MODE.None;

            // Hide the calibration settings Wnd
            MainWindow.Object.WndCalibrationSettings.Hide();

            // Clear the session mode
            MainWindow.Object.SetModeNone();
        }

        // The settings
        protected sealed class Settings : ApplicationSettingsBase
        {
            // WindowState
            [UserScopedSetting, DefaultSettingValue( "Normal" )]
            public System.Windows.WindowState WindowState
            {
                // The casts assume the stored values have these types; the defaults are parsed
                // from the strings in the attributes.
                get { return (System.Windows.WindowState) this[ "WindowState" ]; }
                set { this[ "WindowState" ] = value; }
            }

            // WindowStartupLocation
            [UserScopedSetting, DefaultSettingValue( "CenterOwner" )]
            public System.Windows.WindowStartupLocation WindowStartupLocation
            {
                get { return ( WindowStartupLocation ) this[ "WindowStartupLocation" ]; }
                set { this[ "WindowStartupLocation" ] = value; }
            }

            // Top
            [UserScopedSetting, DefaultSettingValue( "4" )]
            public double Top {
                get { return ( double ) this[ "Top" ]; }
                set { this[ "Top" ] = value; }
            }

            // Left
            [UserScopedSetting, DefaultSettingValue( "4" )]
            public double Left {
                get { return ( double ) this[ "Left" ]; }
                set { this[ "Left" ] = value; }
            }

            // Width
            [UserScopedSetting, DefaultSettingValue( "450" )]
            public double Width {
                // The defaults of 450 by 310 match the size declared in the window's XAML.
                get { return ( double ) this[ "Width" ]; }
                set { this[ "Width" ] = value; }
            }

            // Height
            [UserScopedSetting, DefaultSettingValue( "310" )]
            public double Height {
                get { return ( double ) this[ "Height" ]; }
                set { this[ "Height" ] = value; }
            }
        }
    }
}
