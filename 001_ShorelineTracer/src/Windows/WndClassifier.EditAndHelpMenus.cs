/*
 * Handles the classifier window's Edit and Help menu actions and the view-options popup. The Edit
 * handlers work on the shared static shoreline state in ClassShorelineTrace. Closing or ending a
 * path appends points or an "END" marker, then asks MainWindow.Object to remove the start point
 * and save the shorelines. Cut, copy and delete only set MainWindow.Object.ShorelineEdit and focus
 * its overlay canvas, while paste awaits MainWindow.Object.ShorelinePaste. Help handlers pass a
 * topic name to ClassHelp.Show and show any exception in a message box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;


namespace Shoreline_Tracer.Windows
{
  public partial class WndClassifier : Window
  {
    #region Edit menu

    // Shoreline menu: Close the current path...
    private async void Edit_Close( object c, RoutedEventArgs _1 )
    {
      // Tracing is switched off, the popup closed and the mode reset to NONE before any check, so
      // even a rejected close leaves tracing stopped.
      IsManuallyTracing( false );

      popupEditOpened.IsOpen = false;
      menuEditAppendHidden.Content = "Append hidden...";

      ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.NONE;

      int points = ClassShorelineTrace.Shoreline.Points.Count;
      // At least three points are needed to enclose an area. For example, with points A,B,C the
      // path becomes A,B,C,A,END after the two appends below.
      if ( points > 2 )
      {
        string start = ClassShorelineTrace.Shoreline.Points[ 0 ];

        if ( string.IsNullOrWhiteSpace( start ) )
        {
          MB.OK( this, "Could not find the last shoreline's start-point.", "Could not close the shoreline path" );
          return;
        }

        // The start point is stored as a "lat,lon" string, so "12.5,-3.2" splits into two parts;
        // any other part count is rejected.
        string[] corr = start.Split( ',' );
        if ( corr.Length != 2 )
        {
          MB.OK( this, $"The last shoreline's start point '{start}' is not valid.", "Could not close the shoreline path" );
          return;
        }

        // GetLatLon is used only as a validity check; the parsed values are discarded.
        if ( ClassGlobal.GetLatLon( corr[ 0 ], corr[ 1 ], out _, out _ ) )
        {
          // The copy of the start point goes in before "END" so the path returns to its first
          // vertex and is then terminated.
          ClassShorelineTrace.ShorelineTraceAdd( start );
          ClassShorelineTrace.ShorelineTraceAdd( "END" );

          // The start point is removed and the file saved only after both appends succeed; every
          // invalid case returns earlier without touching the data.
          await MainWindow.Object.RemoveStartPoint();
          MainWindow.Object.SaveShorelines();
        }
        else
        {
          MB.OK( this, $"The last shoreline's start point '{start}' (lat,lon) is not valid.", "Could not close the shoreline path" );
          return;
        }
      }
      else
      {
        MB.OK( this,
        $"The path length is '{points}' and is less than the minimum path length " +
        "of '3' vertices to create a trianglular area.", "Could not close the shoreline path" );
      }
    }


    // Shoreline menu: END the current path
    private async void Edit_End( object c, RoutedEventArgs _1 )
    {
      // Must be done first. Accommodate for MB() message box.
      popupEditOpened.IsOpen = false;

      // The current path is the last entry in Shorelines; an empty list or an empty path is
      // reported instead of indexing past the end.
      if ( ClassShorelineTrace.Shorelines.Count == 0 )
      {
        MB.OK( this, "Could not find any shorelines.", "Could not END the shoreline path" );
        return;
      }

      var current = ClassShorelineTrace.Shorelines[ ClassShorelineTrace.Shorelines.Count - 1 ];

      int count = current.Points.Count;
      if ( count == 0 )
      {
        MB.OK( this, "The current shoreline path is empty.", "Could not END the shoreline path" );
        return;
      }

      // Check if the last point already contains END
      var points = current.Points;
      // The comparison is on the upper-cased point, so "end" or "End" also count as an existing
      // marker.
      if ( points[ points.Count - 1 ].ToUpper() == "END" )
      {
        MB.OK( this, "The current shoreline path already contains an END.", "Could not END the shoreline path" );
        return;
      }

      // Pluralizes the message, e.g. 1 gives "coordinate" and 5 gives "coordinates".
      string em = "";
      if ( count != 1 )
        em = "s";

      // Ending leaves the shoreline open, drawn as a line, so the user must confirm; declining
      // returns with no change.
      if ( !MB.Yes( this,
        $"The current shoreline has {count} coordinate{em}.\r\n\r\n" +
        $"If you END a shoreline, the shoreline will not form a closed land area and will simple draw as a line." +
        "\r\n\r\n" +
        "The recommended procedure is to trace from the path end, over land, back to near the path start, and then close the path." +
        "\r\n\r\n" +
        "Do you really want the END the shoreline path?", "Verify: END the current shoreline path" ) ) return;

      ClassShorelineTrace.ShorelineTraceAdd( "END" );

      await MainWindow.Object.RemoveStartPoint();
      MainWindow.Object.SaveShorelines();

      // The tracing-progress window is refreshed after the save.
      await WndDrawTracingProgress.Update( true );
    }


    /// <summary>
    /// The menu item's LightGreen background selects the branch: when green, the user confirms
    /// before RetraceShorelineData(true); otherwise RetraceShorelineData(false) runs with no
    /// prompt.
    /// </summary>
    private void Edit_RetraceShorelineData( object sender, RoutedEventArgs e )
    {
      if ( menuEditRetraceShorelineData.Background == Brushes.LightGreen )
      {
        if ( MB.Yes( this,
          "Warning: The shoreline must be 'closed'.\r\n\r\n" +
          "Make certain that you have a backup copy of the shoreline's csv-file.\r\n\r\n" +
          "For additional information, refer to the help topic \"Retrace section\". For help, press the keyboard's F1 key." +
          "\r\n\r\nDo you want to retrace the shoreline section now?",
          "Verify: Retrace a section of a closed shoreline" ) )
        {
          MainWindow.Object.RetraceShorelineData( true );
        }
      }
      else
      {
        MainWindow.Object.RetraceShorelineData( false );
      }
    }


    /// <summary>
    /// Only the edit mode is changed here; MainWindow is activated and its overlay canvas focused.
    /// Copy and delete below follow the same pattern.
    /// </summary>
    private void Edit_ShorelineCut( object c, RoutedEventArgs _1 )
    {
      MainWindow.Object.Activate();
      MainWindow.Object.ShorelineEdit = MainWindow.SHORELINE_EDIT.Cut;

      MainWindow.Object.canvasOverlay.Focus();
    }


    private void Edit_ShorelineCopy( object c, RoutedEventArgs _1 )
    {
      MainWindow.Object.Activate();
      MainWindow.Object.ShorelineEdit = MainWindow.SHORELINE_EDIT.Copy;

      MainWindow.Object.canvasOverlay.Focus();
    }


    /// <summary>
    /// Unlike cut, copy and delete, paste is carried out immediately by awaiting MainWindow's
    /// ShorelinePaste before focus returns to the overlay canvas.
    /// </summary>
    private async void Edit_ShorelinePaste( object c, RoutedEventArgs _1 )
    {
      MainWindow.Object.Activate();

      await MainWindow.Object.ShorelinePaste();

      MainWindow.Object.canvasOverlay.Focus();
    }


    private void Edit_ShorelineDelete( object sender, RoutedEventArgs e )
    {
      MainWindow.Object.Activate();
      MainWindow.Object.ShorelineEdit = MainWindow.SHORELINE_EDIT.Delete;
      MainWindow.Object.canvasOverlay.Focus();
    }


    // Shoreline tracer editor
    private void Edit_OpenEditor( object c, RoutedEventArgs _1 )
    {
      popupEditOpened.IsOpen = false;

      // The shoreline editor
      try
      {
        // With unsaved changes, declining the save cancels opening the editor, so Notepad only
        // opens the file after the in-memory data has been written.
        if ( ClassShorelineTrace.IsModified )
        {
          if ( !MB.Yes( this,
          "Do you want to save the shoreline now?", "The Shoreline data has changed" ) ) return;

          MainWindow.Object.SaveShorelines();
        }

        string fname = ClassShorelineTrace.ShorelineFile;
        _ = Path.GetDirectoryName( fname );
        // If the file does not exist, nothing happens and no message is shown.
        if ( File.Exists( fname ) )
        {
          // Start Notepad
          System.Diagnostics.Process process = System.Diagnostics.Process.Start( "NotePad.exe", fname );
          // WaitForExit blocks this handler, and so the UI thread, until Notepad is closed.
          process.WaitForExit();
        }
      }
      catch ( Exception ex )
      {
        // Failures from the save or from starting Notepad are reported here.
        MB.OK( this, ex.Message, "Could to open Windows NotePad" );
      }
    }

    private async void Edit_Reload( object sender, RoutedEventArgs e )
    {
      if ( !MB.Yes( this,
        "Warning: Any unsaved changes will be lost.\r\n\r\n"+
        "If you want to keep you changes, select 'No' and save the changes.\r\n\r\n" +
        "Do you want to reload the shoreline csv-file now?", 
        "Verify: Clear the shoreline data and reload the shorelines csv-file" ) ) return;

      try
      {
        // Reloading replaces the in-memory shorelines from ClassData.ShorelineFile; the user was
        // warned that unsaved changes are lost.
        ClassShorelineTrace.Load( this, ClassData.ShorelineFile );

        // The length is recomputed before the redraw so both reflect the newly loaded data.
        MainWindow.Object.GetShorelineLength();

        await MainWindow.Object.RedrawAllAsync();

        // The goto buttons are enabled only when at least one shoreline exists and the current one
        // has points; the count of Shorelines is tested first.
        if ( ClassShorelineTrace.Shorelines.Count > 0 && ClassShorelineTrace.Shoreline.Points.Count > 0 )
        {
          bnGotoStartPoint.IsEnabled = true;
          bnGotoEndPoint.IsEnabled = true;
        }
        else
        {
          bnGotoStartPoint.IsEnabled = false;
          bnGotoEndPoint.IsEnabled = false;
        }
      }
      catch ( Exception ex )
      {
        // Load errors are written to the log with the file name rather than shown in a message
        // box.
        Log.Write( true, $"@E28.044", ex.Message + " '" + ClassShorelineTrace.ShorelineFile + "'" );
      }
    }

    #endregion // Edit menu


    #region Help menu
    private void Help_MenuOpened( object c, RoutedEventArgs _1 )
    {
    }


    /// <summary>
    /// Each help handler differs only in the topic name passed to ClassHelp.Show; an exception is
    /// shown to the user instead of propagating out of the event handler.
    /// </summary>
    private void Help_Classifier( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Classifier" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_Document( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Document Folders" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_TileCache( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Tile-Cache Folder" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_Trainer( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Trainer" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_World( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "World" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_Plot( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Plot" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_Tiles( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Tiles" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_View( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "View" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_Content( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "Content" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }


    private void Help_About( object c, RoutedEventArgs _1 )
    {
      try
      {
        ClassHelp.Show( "About" );
      }
      catch ( Exception ex )
      {
        MB.OK( this, ex.Message, "Could not show the Help topic" );
      }
    }
    #endregion


    /// <summary>
    /// Opening the popup raises its Opened event, handled below.
    /// </summary>
    private void View_PopupOpen( object c, RoutedEventArgs _1 )
    {
      popupViewOptions.IsOpen = true;
    }


    // This must be after the UI elements are loaded
    private void View_ViewOptionsOpened( object c, EventArgs _1 )
    {
      // The scanned-images button is enabled only if at least one PNG exists in the scanned-images
      // folder or any subfolder.
      bool any = false;
      string filesFolder = ClassModels.GetMicroModelScannedImagesFolder();
      if ( Directory.Exists( filesFolder ) )
      {
        // The loop stops at the first match, so a large folder is not enumerated in full; a
        // missing folder leaves the button disabled.
        foreach ( var item in Directory.EnumerateFiles( filesFolder, "*.png", SearchOption.AllDirectories ) )
        {
          any = true;
          break;
        }
      }

      bnViewScannedImages.IsEnabled = any;
    }
  }
}
