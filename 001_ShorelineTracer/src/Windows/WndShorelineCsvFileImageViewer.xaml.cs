/*
 * Lists shoreline csv-files, parses the chosen one into coordinate lists and draws them over
 * cached 256-pixel map tiles as filled areas, lines, dots and a boundary box. Window_Loaded fills
 * the controls from the saved settings and then calls Open, which runs GetShorelines, GetBoundary
 * and FitToView. FitToView picks a scale through cbZ, and every change ends in Redraw, which
 * updates DrawingData, clears both canvases and draws the tiles and then the shorelines. MP,
 * DrawingData, Shorelines and Boundary are shared by all these steps, and the flags IsReady,
 * IsDrawing, IsResizing and ShouldTerminate decide whether a redraw may run at all. A check of all
 * files reuses Open for each listed file with ShouldLogCheck set, so problems go to the log
 * instead of the status bar or dialogs, and Settings keeps draw options, colours and window
 * placement across runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;

using ClassLog = Shoreline_Tracer_Library.ClassLog;
using ClassGlobal = Shoreline_Tracer_Library.ClassGlobal;

namespace Shoreline_Tracer.Windows;

public partial class WndShorelineCsvFileImageViewer : Window
{
    /// <summary>
    /// Persisted user settings; the handlers write into it as the user changes controls, and
    /// Window_Closing saves it, so the choices survive a restart.
    /// </summary>
    protected Settings DefaultSettings;

    /// <summary>
    /// DrawMouseItems adds it to canvasOverlay only while its Visibility is Visible; it starts
    /// Hidden.
    /// </summary>
    private readonly Rectangle zoomRectangle;
    /// <summary>
    /// One-second timer started by each Window_SizeChanged; its tick refits the shorelines to the
    /// new canvas size.
    /// </summary>
    private readonly DispatcherTimer timerRedraw;
    private readonly ClassLog Log;
    /// <summary>
    /// Parsed shorelines of the open file, one coordinate list per shoreline; GetShorelines
    /// rebuilds it, and GetBoundary and DrawShorelines read it.
    /// </summary>
    private readonly List<List<Shoreline_Tracer_Library.ClassShorelineCoordinate>> Shorelines;
    private readonly Shoreline_Tracer_Library.ClassMercatorProjection MP;

    /// <summary>
    /// Null until GetBoundary finds a shoreline with points; GetShorelines clears it first, and
    /// both FitToView and Timer_Redraw test it before fitting.
    /// </summary>
    private Shoreline_Tracer_Library.ClassLatLonRectangle? Boundary;
    /// <summary>
    /// Holds the most recent tile bitmap built in DrawImageTiles; each drawn tile gets a fresh
    /// instance.
    /// </summary>
    private BitmapImage? bitmapImage;
    /// <summary>
    /// Full path of the open file, set by Open and read by GetShorelines.
    /// </summary>
    private string ShorelineFile;
    /// <summary>
    /// File name without extension, shown in the status bar and used to find the matching entry in
    /// cbFiles.
    /// </summary>
    private string ShorelineName;
    /// <summary>
    /// Built on demand by CreateMouseZR and placed on canvasOverlay only while visible.
    /// </summary>
    private Border? mouseZR;

    /// <summary>
    /// ShouldLogCheck moves error reporting to the log while all files are checked; IsDrawing and
    /// IsResizing make Redraw return early while set; IsReady stays false until Window_Loaded has
    /// filled the controls; the b flags are per-redraw copies of the draw settings.
    /// </summary>
    private bool ShouldLogCheck, IsResizing, IsDrawing, bBoundary, IsReady, bPoints, bAreas, bLines;

    private Color pointColor; // To improve performance while drawing

    private readonly bool ZR; //Dependent on button state, draw or zoom ractangle

    private byte lineWidth, pointSize; // To improve performance while drawing

    /// <summary>
    /// Per-file tallies filled by IsClosed and GetShorelines; Open resets all but pointCount, while
    /// errorCount and warnings are reset only when a check of all files starts.
    /// </summary>
    private int closedCount, pointCount, errorCount, emptyCount, totalCount, openCount, warnings;

    /// <summary>
    /// Tile layout and view centres for the current canvas and scale; Update in Redraw and
    /// Zoom_Changed refreshes it, and the drawing and hit-test code read it.
    /// </summary>
    public Shoreline_Tracer_Library.ClassDrawingData DrawingData { get; private set; }

    /// <summary>
    /// Stop flag polled by the parsing, bounding and drawing loops and by the check of all files;
    /// Button_Stop and a missing tile cache set it, Open and Plot_Refresh clear it.
    /// </summary>
    private bool ShouldTerminate { get; set; }

    /// <summary>
    /// The members come before InitializeComponent, because the handlers the XAML hooks use them.
    /// The zoom rectangle stays hidden until drawn; timerRedraw defers a resize to one redraw.
    /// </summary>
    public WndShorelineCsvFileImageViewer()
    {
        DefaultSettings = new ();

        zoomRectangle = new () { Visibility = Visibility.Hidden };
        timerRedraw = new () { Interval = new TimeSpan(0, 0, 1) };
        Log = new ("WndShorelineCsvFileImageViewer");
        Shorelines = new ();
        MP = new ();
        DrawingData = new ();

        // Timer_Redraw stops the timer on its tick, so each Start gives at most one refit.
        timerRedraw.Tick += Timer_Redraw;

        InitializeComponent();
    }

    /// <summary>
    /// Hands this window's centre and scale to the main window so tiles are fetched for the same
    /// view, then redraws only when the awaited download returns true.
    /// </summary>
    private async void Menu_DownloadTiles(object c, RoutedEventArgs _1)
    {
        MainWindow.Object.SetPlotCenter(MP.CenterLat, MP.CenterLon);
        await MainWindow.Object.SetPlotScale(MP.Scale, true);

        if (await MainWindow.Object.DownloadAndWait())                                  { Redraw(); }
    }

    // Shoreline -------------------------------------------------------------------
    private void Shoreline_MenuOpened(object c, RoutedEventArgs _1) { bnOpenLog.IsEnabled = Log.Exists(); }

    /// <summary>
    /// Stores the checkbox state and redraws; DrawShorelines copies the flag into bBoundary at the
    /// start of each draw.
    /// </summary>
    private void Boundary_Draw(object c, RoutedEventArgs _1)
    {
        DefaultSettings.DrawBoundary = (bool)xbDrawBoundary.IsChecked;

        Redraw();
    }

    private void Boundary_Color(object c, RoutedEventArgs _1)
    {
        try
        {
            Color color = DefaultSettings.BoundaryColor;
            
            // The dialog opens on the current colour and its result replaces the setting before
            // the redraw; if Show throws, the exception is logged and the setting keeps its old
            // value.
            DefaultSettings.BoundaryColor = Classes.ClassChooseColorDialog.Show(color);

            Redraw();
        }
        catch (Exception e)
            { Log.Write(true, "@E64.001", "WndShorelineCsvFileImageViewer.Boundary_Color: " + e.Message); } // {e_001}
    }

    private void Boundary_WidthChanged(object c, SelectionChangedEventArgs _1)
    {
        if (cbBoundaryWidth.SelectedIndex > -1)
        {
            byte width = (byte)cbBoundaryWidth.SelectedItem;

            // Only widths 1 to 9 are taken; any other value leaves the setting and the drawing as
            // they were. The cast above expects the combo box items to be bytes.
            if (0 < width && width < 10)
            {
                DefaultSettings.BoundaryWidth = width;

                Redraw();
            }
        }
    }

    private void Point_Draw(object c, RoutedEventArgs _1)
    {
        DefaultSettings.DrawPoints = (bool)xbDrawPoints.IsChecked;

        Redraw();
    }

    private void Point_Color(object c, RoutedEventArgs _1)
    {
        try
        {
            Color color = DefaultSettings.PointColor;
            
            DefaultSettings.PointColor = Classes.ClassChooseColorDialog.Show(color);

            Redraw();
        }
        catch (Exception e)
            { Log.Write(true, "@E64.002", "WndShorelineCsvFileImageViewer.Line_Color: " + e.Message); } // {e_002}
    }

    private void Point_SizeChanged(object c, SelectionChangedEventArgs _1)
    {
        if (cbPointSize.SelectedIndex > -1)
        {
            byte size = (byte)cbPointSize.SelectedItem;

            // Same 1 to 9 range as the widths; DrawShoreline halves the size with integer division
            // to centre each dot, so a size of 5 shifts a dot by 2 pixels.
            if (0 < size && size < 10)
            {
                DefaultSettings.PointSize = size;

                Redraw();
            }
        }
    }
    
    private void Line_Draw(object c, RoutedEventArgs _1)
    {
        DefaultSettings.DrawLines = (bool)xbDrawLines.IsChecked;

        Redraw();
    }

    private void Line_Color(object c, RoutedEventArgs _1)
    {
        try
        {
            // The line colour setting is overwritten with CSTLN before the dialog, so the dialog
            // always opens on CSTLN rather than the last choice. DrawShoreline strokes lines with
            // CSTLN itself and does not read LineColor.
            Color defaultColor = DefaultSettings.LineColor = Shoreline_Tracer_Library.ClassShorelineTracerData.CSTLN;
            
            DefaultSettings.LineColor = Classes.ClassChooseColorDialog.Show(defaultColor);

            Redraw();
        }
        catch (Exception e)
            { Log.Write(true, "@E64.003", "WndShorelineCsvFileImageViewer.Line_Color: " + e.Message); } // {e_003}
    }

    private void Line_WidthChanged(object c, SelectionChangedEventArgs _1)
    {
        if (cbLineWidth.SelectedIndex > -1)
        {
            byte width = (byte)cbLineWidth.SelectedItem;

            if (0 < width && width < 10)
            {
                DefaultSettings.LineWidth = width;

                Redraw();
            }
        }
    }
    
    private void Area_Draw(object c, RoutedEventArgs _1)
    {
        DefaultSettings.DrawAreas = (bool)xbDrawAreas.IsChecked;

        Redraw();
    }

    private void Area_Color(object c, RoutedEventArgs _1)
    {
        try
        {
            // AreaColor is stored and saved here, while DrawShoreline fills closed shorelines with
            // LANDA.
            Color color = DefaultSettings.AreaColor;
            
            DefaultSettings.AreaColor = Classes.ClassChooseColorDialog.Show(color);

            Redraw();
        }
        catch (Exception e)
            { Log.Write(true, "@E64.004", "WndShorelineCsvFileImageViewer.Line_Color: " + e.Message); } // {e_004}
    }

    private void Area_OpacityChanged(object c, SelectionChangedEventArgs _1)
    {
        if (cbAreaOpacity.SelectedIndex > -1)
        {
            // The opacity items are strings parsed in the current culture; Window_Loaded selects
            // them with the setting formatted as F1, so both sides must use the same text form.
            if (double.TryParse((string)cbAreaOpacity.SelectedItem, out double opacity))
            {
                // Both bounds are exclusive: 0.5 is taken, while 0.1 and 1.0 themselves are
                // ignored and leave the setting unchanged.
                if (0.1 < opacity && opacity < 1.0)
                {
                    DefaultSettings.AreaOpacity = opacity;

                    Redraw();
                }
            }
        }
    }

    private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
    {
        try
        {
            // F1 opens the help for this window; marking the event handled keeps the key from
            // reaching the focused control.
            if (e.Key == Key.F1) {
                Classes.ClassHelp.Show("WndShorelineCsvFileImageViewer");

                e.Handled = true;
            }
        }
        catch (Exception _e)
            { Log.Write(true, "@E64.005", "WndShorelineCsvFileImageViewer.Keyboard_PreviewKeyDown: " + _e.Message); } // {e_005}
    }

    private void ComboBox_FileChanged(object sender, SelectionChangedEventArgs e)
    {
        // IsReady blocks this while Window_Loaded fills the list; each TextBlock holds the name in
        // Text and the full path in Tag.
        if (IsReady) {
            if (cbFiles.SelectedIndex > -1) {
                if (cbFiles.SelectedItem is TextBlock item) {
                    Open((string)item.Tag); }}}
    }

    private bool GetTileXYfromWorldPoint(Point p, out double tpx, out double tpy)
    {
        // Passes the current canvas size so DrawingData can map a canvas point to tile
        // coordinates; false means the point could not be mapped and the caller gives up.
        return DrawingData.GetTileXY(MP, canvasTiles.ActualWidth, canvasTiles.ActualHeight, p.X, p.Y, out tpx, out tpy);
    }
    
    /// <summary>
    /// Classifies one finished shoreline, raising exactly one of emptyCount, openCount or
    /// closedCount and adding its size to pointCount; GetShorelines discards the result and uses
    /// only the counts.
    /// </summary>
    private bool IsClosed(List<Shoreline_Tracer_Library.ClassShorelineCoordinate> Coordinates)
    {
        pointCount += Coordinates.Count;

        int c = Coordinates.Count;

        if (c == 0) {
            emptyCount++;

            return false; }

        // Fewer than four points cannot be a closed ring with a repeated end, since a triangle
        // needs four, as A, B, C, A. Two or three points count as open even when the first and
        // last match.
        if (c < 4) {
            openCount++;

            return false; }

        c--;

        // Closed means the first and last coordinates are exactly equal; a four-point list
        // starting and ending at 10,20 returns true.
        if (Coordinates[0].Lat == Coordinates[c].Lat && Coordinates[0].Lon == Coordinates[c].Lon) {
            closedCount++;

            return true; }

        openCount++;

        return false;
    }

    /// <summary>
    /// Finds the closest scale at which the rectangle fits canvasOverlay. It centres MP on the
    /// midpoint of the rectangle's projected edges, then tries each scale from MaxScale downward,
    /// recentring at each, and stops at the first where both spans fit. Selecting that scale in cbZ
    /// runs Zoom_Changed, and a Redraw follows.
    /// </summary>
    private bool FitToView(Shoreline_Tracer_Library.ClassLatLonRectangle R)
    {
        try
        {
            double w = canvasOverlay.ActualWidth;
            double h = canvasOverlay.ActualHeight;

            double NorthLat = R.North;
            double SouthLat = R.South;
            double WestLon = R.West;
            double EastLon = R.East;

            double x0 = MP.LonToX(WestLon);
            double x1 = MP.LonToX(EastLon);
            double y2 = MP.LatToY(NorthLat);
            double y3 = MP.LatToY(SouthLat);

            // The midpoint is taken in projected coordinates and converted back, so the centre is
            // the projected middle rather than the average of the latitudes.
            double cx = (x0 + x1) / 2.0;
            double cy = (y2 + y3) / 2.0;

            double ClatR = MP.YToLat(cy);
            double ClonR = MP.XToLon(cx);

            MP.SetCenter(ClatR, ClonR);

            // Counting down makes the first fit the closest zoom; the edges are reprojected at
            // each scale because the projected spans depend on it.
            for (int Z = Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale; Z >= 0; Z--)
            {
                double dx, dy;

                MP.SetScale((byte)Z);
                x0 = MP.LonToX(WestLon);
                x1 = MP.LonToX(EastLon);
                y2 = MP.LatToY(NorthLat);
                y3 = MP.LatToY(SouthLat);

                cx = (x0 + x1) / 2.0;
                cy = (y2 + y3) / 2.0;

                dx = Math.Abs(x0 - x1);
                dy = Math.Abs(y2 - y3);

                ClatR = MP.YToLat(cy);
                ClonR = MP.XToLon(cx);

                MP.SetCenter(ClatR, ClonR);

                // Example: with an 800 by 600 canvas, a scale giving spans of 900 by 400 is
                // skipped because the width overflows, and the loop tries the next lower scale.
                if (dx <= w && dy <= h)
                {
                    cbZ.SelectedIndex = Z;

                    Redraw();

                    return true;
                }
            }
        }
        catch (Exception e)
        {
            // In check mode the error is counted and logged instead of shown, so a batch run is
            // not held up by dialogs.
            if (ShouldLogCheck) {
                Log.Write(" ERROR " + ++errorCount + " >> FitToView " + e.Message); }
            else {
                Shoreline_Tracer_Library.MB.OK(this, e.Message, "Could not fit the image in the plot window"); }
        }
        
        // Reached when no scale fits, down to scale 0, or after an exception: the view falls back
        // to index 0, centre 0,0 and scale 1.
        cbZ.SelectedIndex = 0;
        MP.SetCenter(0, 0);
        MP.SetScale(1);

        return false;
    }

    /// <summary>
    /// Offsets a value from the world centre kept by DrawingData; the Y version below works the
    /// same way.
    /// </summary>
    private double GetWorldPointX(double x) { return DrawingData.GetWorldCenterX() + x; }
    
    private double GetWorldPointY(double y) { return DrawingData.GetWorldCenterY() + y; }

    /// <summary>
    /// Wraps a pixel value into the span of MaximumPixels: with a maximum of 1000, -10 gives 990
    /// and 1500 gives 500, while values from 0 up to the maximum itself come back unchanged.
    /// </summary>
    private double GetMod(double v)
    {
        // https://en.wikipedia.org/wiki/Modulo
        if (v < 0.0) { return MP.MaximumPixels + v % MP.MaximumPixels; }
        if (v > MP.MaximumPixels) { return v % MP.MaximumPixels; }

        return v;
    }

    /// <summary>
    /// Loads one shoreline file and shows it: remembers it in the settings, resets the per-file
    /// counters and the stop flag, syncs the file list, then parses, bounds and fits.
    /// </summary>
    private void Open(string file)
    {
        ShorelineName = System.IO.Path.GetFileNameWithoutExtension(file);

        DefaultSettings.ShorelineFile = file;

        ShouldTerminate = false; ShorelineFile = file; closedCount = 0; emptyCount = 0; totalCount = 0; openCount = 0;

        // Selecting the matching entry keeps the combo box in step when the file comes from
        // settings or from a batch check; the match is on the name without extension.
        foreach (TextBlock tb in cbFiles.Items) {
            if (tb.Text == ShorelineName) {
                cbFiles.SelectedItem = tb;

                break; }}

        // GetBoundary runs only after a successful parse; on any failure both canvases are emptied
        // so the previous file's drawing does not stay on screen.
        if (GetShorelines() && GetBoundary()) { FitToView(); }
        else
        {
            // An error exists, or document is empty
            canvasTiles.Children.Clear();
            canvasOverlay.Children.Clear();
        }
    }
    // Shoreline -----------------------------------------------------------------
 
    // Window methods -----------------------------------------------------------
    private void CreateMouseZR()
    {
        // Builds the border only when it is not on canvasTiles; while mouseZR is still null,
        // Contains is false and a new hidden border is made.
        if (!canvasTiles.Children.Contains(mouseZR))
        {
            TextBlock tb = new () { Text = "ZR", Foreground = Brushes.Black, Padding = new Thickness(2, 0, 2, 0) };

            mouseZR = new () { Child = tb, Background = Brushes.Yellow, BorderBrush = Brushes.Black, BorderThickness = new Thickness(1), Visibility = Visibility.Hidden };
        }
    }

    private void OpenLogFile()
    {
        if (Log.Exists())
        {
            string path;

            try
            {
                // Log.Open returns the log path, which is then offered for deletion; a failed
                // delete is reported together with that path.
                path = Log.Open();

                if (Shoreline_Tracer_Library.MB.Yes(this, "Do you want to delete the log-file now?", "Option: delete the document update log-file"))
                {
                    try { File.Delete(path); }
                    catch (Exception _x) { Shoreline_Tracer_Library.MB.Yes(this, _x.Message + "\r\n'" + path + "'", "Could not delete the old update log-file"); }
                }
            }
            catch (Exception _e) { Shoreline_Tracer_Library.MB.OK(this, _e.Message + "\r\n'" + Log.GetLogFilePath() + "'", "Could not open the version-2 document update log-file"); }
        }
    }

    /// <summary>
    /// Guards the fit: a null or invalid Boundary is reported, to the log in check mode or in a
    /// dialog otherwise, and the view is left as it is.
    /// </summary>
    private void FitToView()
    {
        if (Boundary == null) {
            if (ShouldLogCheck) {
                Log.Write(" ERROR " + ++errorCount + " >> FitToView: The shorelines boundary is undefined."); }
            else {
                Shoreline_Tracer_Library.MB.OK(this, "The shorelines boundary is undefined.", "Could not fit the shoreline into the plot window"); }
            return; }

        if (!Boundary.IsValid())
        {
            string s = "The shorelines boundary is invalid.\r\n\r\n" + 
                       " North \t" + Boundary.North + "\r\n" +
                       " West \t"  + Boundary.West  + "\r\n" +
                       " South \t" + Boundary.South + "\r\n" +
                       " East \t"  + Boundary.East;

            if (ShouldLogCheck) {
                Log.Write(" ERROR " + ++errorCount + " >> FitToView: " + s); }
            else {
                Shoreline_Tracer_Library.MB.OK(this, s, "Could not fit the shoreline into the plot window"); }

            return;
        }

        try { FitToView(Boundary); }
        catch (Exception e) {
            if (ShouldLogCheck) {
                Log.Write(" ERROR " + ++errorCount + " >> FitToView: " + e.Message); }
            else {
                Shoreline_Tracer_Library.MB.OK(this, e.Message, "Could not fit the shoreline into the plot window"); }
        }
    }

    /// <summary>
    /// Repaints both canvases for the current view. It does nothing before IsReady and returns at
    /// once while a draw is running, a resize is in progress or a stop was requested, so calls
    /// arriving from handlers fired during a draw are dropped.
    /// </summary>
    private void Redraw()
    {
        if (IsReady) {
            if (IsDrawing || IsResizing || ShouldTerminate) { return; }
            
            try
            {
                // Controls are disabled and the canvases hidden for the whole draw; the finally
                // block restores them on every exit, including the early returns below.
                IsDrawing = true; 

                if (!ShouldLogCheck)
                    { tbStatus.Text = ShorelineName; }
                bnRefresh.IsEnabled = false;
                bnRefresh.Background = Brushes.Pink;
                canvasOverlay.Visibility = Visibility.Hidden;
                canvasTiles.Visibility = Visibility.Hidden;
                cbZ.IsEnabled = false;

                try {
                    // Without an existing document folder nothing is drawn, but the finally block
                    // still shows the canvases with their previous content.
                    if (string.IsNullOrWhiteSpace(ClassGlobal.GetDocumentFolder())) { return; }
                    if (!Directory.Exists(ClassGlobal.GetDocumentFolder())) { return; } }
                catch (Exception _e) { Log.Write(true, "@E64.007", _e.Message); } // {e_007}

                if (ShouldTerminate) { return; }

                // When ZR is set and the left button is held, only the mouse items are refreshed
                // and the tiles and shorelines stay as they are.
                if (!ZR || Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    if (ShouldTerminate) { return; }

                    // The tile layout must match the current scale and canvas size before anything
                    // is placed; if Update throws, the draw stops and the old content remains.
                    try { DrawingData.Update(MP, canvasTiles); }
                    catch (Exception e) { Log.Write(true, "@E64.008", e.Message); return; } // {e_008}

                    // Order matters: clearing first puts the background rectangle at the bottom of
                    // canvasTiles, the tiles stack above it, and the shorelines go on
                    // canvasOverlay.
                    DrawClear();
                    DrawImageTiles();
                    DrawShorelines();
                }

                DrawMouseItems();
            }
            catch (Exception _e)
                { Log.Write(true, "@E64.009", _e.Message); } // {e_009}
            finally
            {
                bnRefresh.Background = Brushes.LightGreen;
                bnRefresh.IsEnabled = true;
                canvasOverlay.Visibility = Visibility.Visible;
                canvasTiles.Visibility = Visibility.Visible;
                cbZ.IsEnabled = true;
                IsDrawing = false;
            }
        }
    }

    /// <summary>
    /// Empties both canvases and lays a rectangle in the background colour across canvasTiles, so
    /// places without a cached tile still show a plain plot.
    /// </summary>
    private void DrawClear()
    {
        try
        {
            canvasTiles.Children.Clear();
            canvasOverlay.Children.Clear();

            if (ShouldTerminate) { return; }

            // Add a background plot in the chosen colour, so we know there is something to see
            try
            {
                // Sized from the canvas at this moment; after a resize it keeps the old size until
                // the next redraw.
                Rectangle rectangle2 = new()
                {
                    Fill = new SolidColorBrush(DefaultSettings.PlotBackground),
                    Height = canvasTiles.ActualHeight,
                    Width = canvasTiles.ActualWidth,
                };

                Canvas.SetTop(rectangle2, 0);
                Canvas.SetLeft(rectangle2, 0);
                canvasTiles.Children.Add(rectangle2);
            }
            catch (Exception _e)
                { Log.Write(true, "@E64.010", _e.Message); } // {e_010}
        }
        catch (Exception _e)
            { Log.Write(true, "@E64.011", _e.Message); } // {e_011}
    }

    /// <summary>
    /// Parses ShorelineFile into Shorelines. The text is split into sections at each END, each
    /// section into lines, and each line of two comma-separated numbers becomes a coordinate. A
    /// shoreline ends when a point repeats the first point of the current list, or at the end of a
    /// section. Returns false when the file is missing, empty or unreadable, holds an out-of-range
    /// point, or a stop is requested.
    /// </summary>
    private bool GetShorelines()
    {
        Boundary = null;
        Shorelines.Clear();

        // NaN marks that the current shoreline has no first point yet.
        double Plat = double.NaN;
        double Plon = double.NaN;

        if (File.Exists(ShorelineFile))
        {
            try
            {
                string fileText = File.ReadAllText(ShorelineFile);

                if (fileText.Length == 0) {
                    if (ShouldLogCheck) {
                        Log.Write(" ERROR " + ++errorCount + " >> The shoreline csv-file is empty"); }
                    else {
                        tbStatus.Text = "The shoreline csv-file is empty."; }
                    return false; }

                // Normalises Windows line ends so splitting on a bare newline gives one entry per
                // line.
                fileText = fileText.Replace("\r\n","\n");

                // The split is case-sensitive and matches END anywhere in the text, not only on a
                // line of its own; the marker itself is dropped.
                string[] section = fileText.Split("END", StringSplitOptions.None);

                if (section.Length == 0) {
                    if (ShouldLogCheck) { 
                        Log.Write(" ERROR " + ++errorCount + " >> Could not find any shorelines in the csv-file."); }
                    else {
                        tbStatus.Text = "Could not find any shorelines in the csv-file."; }
                    return false; }

                if (!ShouldLogCheck)
                    { tbStatus.Text = ShorelineName + "."; }
                
                // Get the shorelines.

                List<Shoreline_Tracer_Library.ClassShorelineCoordinate> Coordinates = new ();

                for(int sectionNumber = 0; sectionNumber < section.Length; sectionNumber++)
                {
                    string[] latLonText = section[sectionNumber].Split('\n', StringSplitOptions.None);

                    if (latLonText.Length != 0)
                    {
                        try
                        {
                            for (int latLonNumber = 0; latLonNumber < latLonText.Length; latLonNumber++)
                            {
                                if (ShouldTerminate) { return false; }
                            
                                bool pointVisible = true;

                                string lltext = latLonText[latLonNumber].ToUpper();

                                // Any line mentioning SCALE is skipped entirely, whatever else it
                                // holds.
                                if (lltext.Contains("SCALE", StringComparison.InvariantCultureIgnoreCase)) { continue; }

                                // HIDE is removed wherever it appears and the point is kept but
                                // marked not visible; for example "10.5, 20.25 HIDE" becomes a
                                // hidden point at 10.5, 20.25.
                                if (lltext.Contains("HIDE", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    lltext = lltext.Replace("HIDE", "", StringComparison.InvariantCultureIgnoreCase).Trim();

                                    pointVisible = false;
                                }

                                string[] LatLon = lltext.Split(',', StringSplitOptions.None);

                                // Lines without exactly one comma, such as blanks or three-value
                                // lines, are skipped silently, as are values that do not parse as
                                // numbers in the current culture.
                                if (LatLon.Length == 2)
                                {
                                    string latText = LatLon[0].Trim();
                                    string lonText = LatLon[1].Trim();

                                    if (double.TryParse(latText, out double Clat) && double.TryParse(lonText, out double Clon))
                                    {
                                        // One out-of-range point rejects the whole file; longitude
                                        // 180 itself is refused, since the upper limit is
                                        // 179.999999.
                                        if (Clat < -90.0 || 90.0 < Clat || Clon < -180.0 || 179.999999 < Clon)
                                        {
                                            Exception e = new(
                                                    "MainWindow.GetShorelines: " +
                                                    "Invalid Lat=" + Clat.ToString("F6") + " Lon=" + Clon.ToString("F6") + ". " +
                                                    "Expected -90 <= lat <= 90 and -180 <= lon <= 179.999999 ."
                                                );

                                            if (ShouldLogCheck) {
                                                Log.Write(" ERROR " + ++errorCount + " >> " + e.Message); }
                                            else {
                                                Log.Write(true, "@E64.012", e.Message); } // {e_012}
                                            return false;
                                        }
                                    
                                        // The point is added before the closure test, so a closing
                                        // point ends the list with the same coordinate it started
                                        // with.
                                        Coordinates.Add(new (Clat, Clon, pointVisible));

                                        // The first point of each shoreline becomes the reference
                                        // that later points are compared with to detect closure.
                                        if (double.IsNaN(Plat) || double.IsNaN(Plon))
                                        {
                                            Plat = Clat;
                                            Plon = Clon;
                                        }
                                        else
                                        {
                                            if (Clat == Plat && Clon == Plon)
                                            {
                                                _ = IsClosed(Coordinates);

                                                Shorelines.Add(Coordinates);

                                                Coordinates = new ();

                                                Plat = Plon = double.NaN;

                                                totalCount++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }

                    // Points left over at an END, or after the last line, form one more shoreline
                    // even though they never returned to their start; IsClosed decides how it is
                    // counted.
                    if (Coordinates.Count > 0)
                    {
                        _ = IsClosed(Coordinates);

                        Shorelines.Add(Coordinates);
                        Coordinates = new ();
                        Plat = Plon = double.NaN;
                        totalCount++;
                    }
                }

                // In check mode one summary line per file goes to the log; a star marks a non-zero
                // open or empty count and turns the line into a numbered warning, which raises
                // warnings for the final report.
                if (ShouldLogCheck)
                {
                    string o = ""; string os= ""; string warning = "";
                    
                    if (openCount > 0 || emptyCount > 0)
                    {
                        if (openCount > 0) { o = "*"; }                        
                        if (emptyCount > 0) { os = "*"; }

                        warning = "WARNING " + ++warnings + " >> ";
                    }
                    
                    Log.Write(" " + warning + "Shorelines " + totalCount + ", Closed " + closedCount + ", Open" + o + " " + openCount + ", Empty" + os + " " + emptyCount + ", Point " + pointCount);
                }
    
                return true;
            }
            catch (Exception e) {
                // In check mode there is no return here, so control falls to the end of the
                // method, which logs a second error and returns false.
                if (ShouldLogCheck) {
                    Log.Write(" ERROR " + ++errorCount + " >> " + e.Message); }
                else {
                    Log.Write(true, "@E64.013", "WndShorelineCsvFileImageViewer.GetShorelines: " + e.Message); // {e_013}
                    tbStatus.Text = e.Message;
                    return false; }
            }
        }
            
        // Reached when the file does not exist, or after a logged exception in check mode.
        if (ShouldLogCheck) {
            Log.Write(" ERROR " + ++errorCount + " >> Could not find any shorelines in the csv-file."); }
        else {
            tbStatus.Text = "Could not find the shoreline file."; }

        return false;
    }

    /// <summary>
    /// Puts the ZR label and the zoom rectangle back on the overlay when they are visible and not
    /// already there, since DrawClear removed every child.
    /// </summary>
    private void DrawMouseItems()
    {
        if (mouseZR == null) { CreateMouseZR(); }

        if (mouseZR != null && mouseZR.Visibility == Visibility.Visible && !canvasOverlay.Children.Contains(mouseZR))         { canvasOverlay.Children.Add(mouseZR); }
        if (zoomRectangle.Visibility == Visibility.Visible && !canvasOverlay.Children.Contains(zoomRectangle)) { canvasOverlay.Children.Add(zoomRectangle); }
    }

    /// <summary>
    /// Places one 256-pixel image per cached tile that touches the canvas; tiles without a cached
    /// file are skipped, so those places show the background from DrawClear.
    /// </summary>
    private void DrawImageTiles()
    {        
        if (ShouldTerminate) { return; }

        string FilePath;
        string TCF = Shoreline_Tracer_Library.ClassData.GetTileCacheFolder();

        // A missing or undefined tile cache folder sets ShouldTerminate, which blocks every later
        // Redraw until Open or Plot_Refresh clears it.
        if (string.IsNullOrWhiteSpace(TCF))                 { Log.Write(true, "@E64.014", "WndShorelineCsvFileImageViewer.DrawImagetiles: The '" + "Tile-Cache Folder' is undefined."); ShouldTerminate = true; return; } // {e_014}
        if (!Directory.Exists(TCF))                         { Log.Write(true, "@E64.015", "WndShorelineCsvFileImageViewer.DrawImagetiles: Could not find the '" + "Tile-Cache Folder':\r\n" + "'{TileCacheFolder}'."); ShouldTerminate = true; return; } // {e_015}

        try
        {
            int z = MP.Scale;

            foreach (Shoreline_Tracer_Library.ClassTile tile in DrawingData.Tiles)
            {
                if (ShouldTerminate) { return; }

                try
                {
                    // A tile is skipped only when wholly off the canvas: at X -300 its right edge
                    // is -44, so it is left out; at X -200 its right edge is 56 and it is drawn in
                    // part.
                    if (tile.X + 256 < 0) { continue; }
                    if (tile.Y + 256 < 0) { continue; }
                    if (tile.X > canvasTiles.ActualWidth) { continue; }
                    if (tile.Y > canvasTiles.ActualHeight) { continue; }

                    FilePath = Shoreline_Tracer_Library.ClassTile.GetFilePath(TCF, z, tile.TX, tile.TY, "png");

                    if (File.Exists(FilePath))
                    {
                        try
                        {
                            bitmapImage = new();

                            bitmapImage.BeginInit();
                            // OnLoad caches the whole image in memory when it is loaded, so the
                            // tile file is not kept open by the bitmap afterwards.
                            bitmapImage.CreateOptions = BitmapCreateOptions.DelayCreation;
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.UriSource = new (FilePath);
                            bitmapImage.EndInit();
                                                
                            try
                            {
                                if (ShouldTerminate) { return; }

                                Image image = new () { Width = 256.0, Height = 256.0, Source = bitmapImage };

                                Canvas.SetLeft(image, tile.X);
                                Canvas.SetTop(image, tile.Y);
                                 
                                canvasTiles.Children.Add(image);
                            }
                            catch (Exception e) {
                                // A failure to place an image ends the whole tile pass, while a
                                // failure to load one file only skips that tile and the loop goes
                                // on.
                                Log.Write(true, "@E64.016", e.Message); // {e_016}
                                return; }
                        }
                        catch (Exception e) {
                            Log.Write(true, "@E64.017", e.Message); // {e_017}
                        }
                    }
                }
                catch (Exception e) {
                    // Errors outside the image steps also end the pass; the message names the tile
                    // by scale and tile indices.
                    Log.Write(true, "@E64.018", $"WndShorelineCsvFileImageViewer.DrawTiles[1]: '{TCF}\\{z}\\{tile.TX}\\{tile.TY}\\.png' {e.Message}"); // {e_018}
                    return;
                }
            }
        }
        catch (Exception e) { Log.Write(true, "@E64.019", "WndShorelineCsvFileImageViewer.DrawTiles[2]: '" + TCF + "'\r\n" + e.Message); } // {e_019}
    }

    /// <summary>
    /// Snapshots the draw settings into fields, then draws the boundary box and each shoreline onto
    /// canvasOverlay. The status text uses the singular for one shoreline, as in "Name; 1
    /// shoreline.".
    /// </summary>
    private void DrawShorelines()
    {
        try
        {
            if (!ShouldLogCheck)
            {
                string s = Shorelines.Count == 1 ? "" : "s";

                tbStatus.Text = $"{ShorelineName}; {Shorelines.Count} shoreline{s}.";
            }

            // Snapshot taken on each redraw; a setting changed while drawing shows only on the
            // next redraw.
            bBoundary = DefaultSettings.DrawBoundary;
            bPoints = DefaultSettings.DrawPoints;
            bLines  = DefaultSettings.DrawLines;
            bAreas  = DefaultSettings.DrawAreas;

            pointColor = DefaultSettings.PointColor;
            lineWidth  = DefaultSettings.LineWidth;
            pointSize  = DefaultSettings.PointSize;

            if (bBoundary)
            {
                if (Boundary != null)
                {
                    if (Boundary.IsValid())
                    {
                        int z = MP.Scale;

                        Shoreline_Tracer_Library.ClassTilePosition TP;

                        double CtrX = DrawingData.GetViewCenterX();
                        double CtrY = DrawingData.GetViewCenterY();
                        
                        // Corners go through tile positions at the current scale, scaled by 256
                        // pixels per tile and shifted by the view centre; a tile position of 0.5
                        // with a centre of 100 lands at 228 pixels.
                        TP = Shoreline_Tracer_Library.ClassTiles.WorldToTilePos(Boundary.North, Boundary.West, z); double TLx = 256.0 * TP.X + CtrX; double TLy = 256.0 * TP.Y + CtrY;
                        TP = Shoreline_Tracer_Library.ClassTiles.WorldToTilePos(Boundary.South, Boundary.East, z); double BRx = 256.0 * TP.X + CtrX; double BRy = 256.0 * TP.Y + CtrY;

                        // Absolute differences keep the size non-negative whichever way the
                        // corners project; the box is then placed at the north-west corner.
                        double h = Math.Abs(TLy - BRy);
                        double w = Math.Abs(BRx - TLx);

                        Rectangle RP = new ()
                        {
                            Stroke = new SolidColorBrush(DefaultSettings.BoundaryColor),
                            StrokeThickness = DefaultSettings.BoundaryWidth,
                            Height = h,
                            Width = w,
                        };

                        canvasOverlay.Children.Add(RP);
                        
                        Canvas.SetTop(RP, TLy);
                        Canvas.SetLeft(RP, TLx);
                    }
                }
            }

            foreach (List<Shoreline_Tracer_Library.ClassShorelineCoordinate> Coordinates in Shorelines)
                { DrawShoreline(Coordinates); }
        }
        catch (Exception e)
        {
            Log.Write(true, "@E64.020", "WndShorelineCsvFileImageViewer.DrawShorelines: " + e.Message); // {e_020}
        }
    }
    
    /// <summary>
    /// Grows Boundary to the lat/lon box around all shorelines. It is skipped when points, lines
    /// and areas are all off in the settings, which leaves Boundary null after GetShorelines.
    /// </summary>
    private bool GetBoundary()
    {
        // Extend the boundary to hold every shoreline in {Shorelines}

        try
        {
            foreach (List<Shoreline_Tracer_Library.ClassShorelineCoordinate> Coordinates in Shorelines)
            {
                if (DefaultSettings.DrawPoints || DefaultSettings.DrawLines || DefaultSettings.DrawAreas)
                {
                    if (Coordinates.Count > 0)
                    {
                        if (ShouldTerminate) { return false; }

                        try
                        {
                            // The MinValue and MaxValue seeds make the first coordinate replace
                            // all four extremes.
                            double LatMax = double.MinValue;
                            double LatMin = double.MaxValue;
                            double LonMax = double.MinValue;
                            double LonMin = double.MaxValue;

                            for (int i = 0; i < Coordinates.Count && !ShouldTerminate; i++)
                            {
                                try
                                {
                                    Shoreline_Tracer_Library.ClassShorelineCoordinate csrc = Coordinates[i];

                                    if (LatMax < csrc.Lat) { LatMax = csrc.Lat; }
                                    if (LatMin > csrc.Lat) { LatMin = csrc.Lat; }
                                    
                                    if (LonMax < csrc.Lon) { LonMax = csrc.Lon; }
                                    if (LonMin > csrc.Lon) { LonMin = csrc.Lon; }
                                }
                                catch (Exception e) { Log.Write(true, "@E64.021", e.Message); return false; } // {e_021}
                            }

                            try
                            {
                                // The first shoreline with points sets the box from its extremes,
                                // in the order max lat, min lon, min lat, max lon.
                                if (Boundary == null) { Boundary = new (LatMax, LonMin, LatMin, LonMax); }
                                else
                                {
                                    bool change = false;

                                    // Each side widens to the larger of the old box and this
                                    // shoreline's box, so the result only ever grows. The box is
                                    // rebuilt when this shoreline reaches past any side.
                                    if (LatMax < Boundary.North) { LatMax = Boundary.North; } else { change = true; }
                                    if (LatMin > Boundary.South) { LatMin = Boundary.South; } else { change = true; }

                                    if (LonMax < Boundary.East) { LonMax = Boundary.East; } else { change = true; }
                                    if (LonMin > Boundary.West) { LonMin = Boundary.West; } else { change = true; }

                                    // The else branches fire on equality too, so a shoreline that
                                    // only touches a side rebuilds an identical box.
                                    if (change) { Boundary = new (LatMax, LonMin, LatMin, LonMax); }
                                }
                            }
                            catch (Exception e) { Log.Write(true, "@E64.022", e.Message); return false; } // {e_022}
                        }
                        catch (Exception e) { Log.Write(true, "@E64.023", e.Message); return false; } // {e_023}
                    }
                }
            }

            // Empty shorelines are passed over; when every shoreline is empty Boundary stays null
            // and the FitToView in Open reports it as undefined.
            return true;
        }
        catch (Exception e)
            { Log.Write(true, "@E64.024", "WndShorelineCsvFileImageViewer.DrawShoreline: " + e.Message); return false; } // {e_024}
    }

    /// <summary>
    /// Draws one shoreline on canvasOverlay: converts each coordinate to canvas pixels, then adds a
    /// filled polygon for a closed shoreline when areas are on, a polyline when lines are on, and a
    /// dot per visible pixel when points are on.
    /// </summary>
    private void DrawShoreline(List<Shoreline_Tracer_Library.ClassShorelineCoordinate> Coordinates)
    {
        try
        {
            if (bPoints || bLines || bAreas)
            {
                if (Coordinates.Count > 0)
                {
                    if (ShouldTerminate) { return; }

                    double CtrX = DrawingData.GetViewCenterX();
                    double CtrY = DrawingData.GetViewCenterY();

                    Shoreline_Tracer_Library.ClassTilePosition TP;

                    int z = MP.Scale;

                    try
                    {
                        // Convert world lat, lon to screen coordinates.
                        // One collection for the polygon, one for the lines; the points use the polygon vertices.

                        double opacity = DefaultSettings.AreaOpacity;
                        // This default polygon has no fill or stroke, so an open shoreline drawn
                        // with areas on is added but shows nothing.
                        Polygon ShorelinePolygon = new () { FillRule = FillRule.Nonzero, Opacity = opacity };
               
                        PointCollection    ShorelinePolygonPoints = new ();
                        
                        int S = Coordinates.Count;
                        
                        if (DefaultSettings.DrawAreas)
                        {
                            // Only a shoreline whose first and last coordinates match is filled,
                            // with LANDA; unlike IsClosed there is no four-point minimum here.
                            if (S > 0 && Coordinates[0].Lat == Coordinates[S-1].Lat && Coordinates[0].Lon == Coordinates[S-1].Lon)
                            {
                                Color color = Shoreline_Tracer_Library.ClassShorelineTracerData.LANDA;

                                ShorelinePolygon = new () { Fill = new SolidColorBrush(color), Opacity = opacity };
                            }
                        }

                        Polyline linePolygonLine = new ();
                        PointCollection linePolygonLinePoints = new ();

                        if (DefaultSettings.DrawLines)
                        {
                            linePolygonLinePoints = new ();

                            Color color = Shoreline_Tracer_Library.ClassShorelineTracerData.CSTLN;

                            // Lines are stroked in CSTLN at lineWidth and stay fully opaque
                            // whatever the area opacity.
                            linePolygonLine = new () { Stroke = new SolidColorBrush(color), StrokeThickness = lineWidth, Opacity = 1.0 };
                        }

                        // int.MinValue as the previous pixel ensures the first point is never
                        // taken for a repeat.
                        int IX = int.MinValue;
                        int IY = int.MinValue;
                    
                        for (int i = 0; i < Coordinates.Count && !ShouldTerminate; i++)
                        {
                            try
                            {
                                Shoreline_Tracer_Library.ClassShorelineCoordinate csc = Coordinates[i];

                                TP = Shoreline_Tracer_Library.ClassTiles.WorldToTilePos(csc.Lat, csc.Lon, z);

                                double px = 256.0 * TP.X + CtrX;
                                double py = 256.0 * TP.Y + CtrY;
                            
                                // Consecutive points that truncate to the same pixel are dropped:
                                // 100.2,50.7 after 100.8,50.1 is skipped, which thins dense
                                // shorelines at low zoom. The int cast truncates toward zero, so
                                // -0.5 and 0.5 both give 0.
                                if (IX == (int)px && IY == (int)py)                                 { continue; }

                                Point p = new (px, py);

                                ShorelinePolygonPoints.Add(p);
                                linePolygonLinePoints?.Add(p);
                                
                                IX = (int)px;
                                IY = (int)py;
                            }
                            catch (Exception e)
                                { Log.Write(true, "@E64.025", e.Message); return; } // {e_025}
                        }

                        // Children stack in the order added, so the polygon sits below the line
                        // and the dots go on top of both.
                        if (DefaultSettings.DrawAreas && ShorelinePolygon != null && ShorelinePolygonPoints != null)
                        {
                            ShorelinePolygon.Points = ShorelinePolygonPoints;
                            canvasOverlay.Children.Add(ShorelinePolygon);
                        }

                        if (DefaultSettings.DrawLines && linePolygonLine != null && linePolygonLinePoints != null)
                        {
                            canvasOverlay.Children.Add(linePolygonLine);
                            linePolygonLine.Points = linePolygonLinePoints;
                        }

                        // Dots use the polygon vertices; points outside the canvas are skipped,
                        // and one on the same pixel as the last dot drawn is not drawn again.
                        if (DefaultSettings.DrawPoints && ShorelinePolygonPoints != null)
                        {
                            IX = int.MinValue;
                            IY = int.MinValue;

                            foreach (Point p in ShorelinePolygonPoints)
                            {
                                if (ShouldTerminate) { break; }

                                int px = (int)p.X;
                                int py = (int)p.Y;

                                if (px != IX || py != IY)
                                {
                                    if (px < 0) { continue; }
                                    if (py < 0) { continue; }

                                    if (px > canvasOverlay.ActualWidth) { continue; }
                                    if (py > canvasOverlay.ActualHeight) { continue; }

                                    Ellipse ellipse = new () { Fill = new SolidColorBrush(pointColor), Width = pointSize, Height = pointSize };

                                    // pointSize / 2 is integer division, so a 5-pixel dot is
                                    // shifted 2 pixels left and up to sit on its point.
                                    Canvas.SetLeft(ellipse, px - pointSize / 2);
                                    Canvas.SetTop (ellipse, py - pointSize / 2);

                                    canvasOverlay.Children.Add(ellipse);

                                    IX = px;
                                    IY = py;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                        { Log.Write(true, "@E64.026", e.Message); } // {e_026}
                }
            }
        }
        catch (Exception e)
            { Log.Write(true, "@E64.027", "WndShorelineCsvFileImageViewer.DrawShoreline: " + e.Message); } // {e_027}
    }

    /// <summary>
    /// Opens every listed file in turn with ShouldLogCheck set, so parse errors and open or empty
    /// shorelines go to a fresh log instead of dialogs, then reports the totals. The awaited
    /// one-second pause between files lets the window repaint and the Stop button be clicked.
    /// </summary>
    private async void Button_CheckAllShorelines(object c, RoutedEventArgs _1)
    {
        if (cbFiles.Items.Count == 0) { Shoreline_Tracer_Library.MB.OK(this, "The file list is empty.", "Could not check the shoreline files"); return; }

        bnCheckAllShorelines.IsEnabled = false;

        menuShoreline.IsSubmenuOpen = false; ShouldTerminate = false; ShouldLogCheck = true; errorCount = 0; warnings = 0;
        
        try
        {
            bnStop.Visibility = Visibility.Visible;
            
            // Each check starts from an empty log, so the report covers this run only.
            Log.Delete();

            Log.Write("Check all shoreline files started:");

            int n = 0; int N = cbFiles.Items.Count;

            foreach (var v in cbFiles.Items)
            {
                // The stop test comes before Open because Open clears ShouldTerminate for the next
                // file.
                if (ShouldTerminate) { break; }

                if (v is TextBlock tb)
                {
                    string s = (++n) + " of " + N + ": " + tb.Text.Trim();

                    tbStatus.Text = s;

                    Log.Write(s);

                    try
                    {
                        Open((string)tb.Tag);
                        
                        await ClassGlobal.Delay("@D64.028", 1000);
                    }
                    catch (Exception e) { Log.Write(e.Message + " '" + tb.Tag + "'"); }
                }
            }

            bnStop.Visibility = Visibility.Hidden;

            if (ShouldTerminate) { Log.Write($"The shoreline csv-file check did not complete.\r\n"); }
            else {  Log.Write($"Check all shoreline files completed."); }
            
            // Any logged error or warning makes the log open after this dialog, where the user is
            // also offered its deletion.
            if (ShouldTerminate)                              { Shoreline_Tracer_Library.MB.OK(this, "The shoreline csv-file check did not complete.", "The shoreline csv-file check end"); }
            else if (errorCount == 0 && warnings == 0)        { Shoreline_Tracer_Library.MB.OK(this, "The check did not log any errors or warnings.", "Completed the shoreline file check"); }
            else
            {
                Shoreline_Tracer_Library.MB.OK(this, "Errors " + errorCount + ", " + 
                                          "Warnings " + warnings + "\r\n\r\n" + 
                                          "When you click 'Okay', the log-file will open.", 
                                          "Completed the shoreline file check");

                OpenLogFile();
            }

            bnOpenLog.IsEnabled = Log.Exists();
        }
        catch (Exception _e)
            { Shoreline_Tracer_Library.MB.OK(this, _e.Message, "Could not check all shorelines"); }
        
        // Runs after the catch as well, so a failed run does not leave the window in check mode.
        bnCheckAllShorelines.IsEnabled = true; ShouldLogCheck = false;
    }

    private void Button_OpenLog(object c, RoutedEventArgs _1) { OpenLogFile(); }

    /// <summary>
    /// Only sets the flag; the parsing and drawing loops and the check of all files notice it at
    /// their next test.
    /// </summary>
    private void Button_Stop(object c, RoutedEventArgs _1) { bnStop.Visibility = Visibility.Hidden; ShouldTerminate = true; }

    /// <summary>
    /// Pulls the window back onto the screen when it becomes visible, using the working area of the
    /// screen holding the point 10,10. Example: with that area ending at 1920, a Left of 2500
    /// becomes 1820, leaving 100 pixels of the window in view.
    /// </summary>
    private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
    {
        if (IsVisible) {
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));

            if (Left < 0) { Left = 0; }
            if (Left > bounds.Right) { Left = bounds.Right - Math.Min(100, ActualWidth); }

            if (Top < 0) { Top = 0; } 
            if (Top > bounds.Bottom) { Top = bounds.Bottom - Math.Min(100, ActualHeight); }}
    }

    /// <summary>
    /// Saves size and position only while visible, and sets the startup location to Manual so the
    /// restored Left and Top take effect next time.
    /// </summary>
    private void Window_Closing(object c, System.ComponentModel.CancelEventArgs _1)
    {
        if (IsVisible) {
            DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

            DefaultSettings.Height = ActualHeight;
            DefaultSettings.Width = ActualWidth;
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;

            DefaultSettings.Save(); }
    }

    private void Window_SizeChanged(object c, SizeChangedEventArgs _1)
    {
        IsResizing = true;

        // The grid is the window height less the menu and 100 pixels, and 4 pixels narrower;
        // Max(0, h) keeps the height from going negative, which WPF rejects. A 320-pixel window
        // with a 20-pixel menu gives a 200-pixel grid.
        double h = ActualHeight - (menu.ActualHeight + 100);
        double w = ActualWidth - 4;

        grid.Height = Math.Max(0, h);
        grid.Width = w;

        IsResizing = false;

        // The refit itself waits for the timer tick.
        timerRedraw.Start();
    }

    /// <summary>
    /// Restores size and position, fills the zoom and file lists and the controls from the
    /// settings, then sets IsReady and opens the saved file, or else the first listed one.
    /// </summary>
    private void Window_Loaded(object c, RoutedEventArgs _1)
    {
        try
        {
            DefaultSettings.Reload();

            Height = DefaultSettings.Height;
            Width  = DefaultSettings.Width; 

            Left = DefaultSettings.Left;
            Top  = DefaultSettings.Top; 

            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

            WindowStartupLocation = DefaultSettings.StartupLocation;

            MP.SetCenter(0, 0);

            // Zoom
            cbZ.Items.Clear();

            // Items 0 to MaxScale make each index equal its scale, which Zoom_Changed and
            // FitToView rely on.
            for (byte i = 0; i <= Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale; i++)
                { cbZ.Items.Add(i); }

            cbZ.SelectedIndex = 0;

            // Init.--------------------
            cbFiles.Items.Clear();

            string[] csvs;

            // In Samples mode the files come from the models folder; in Sessions and Schedules
            // mode they come from the sessions folder. Any other mode leaves the window empty.
            if (Shoreline_Tracer_Library.ClassMode.Current == Shoreline_Tracer_Library.MODE.Samples)
            {
                // In Samples mode the list comes from the model classes folder; an empty result
                // closes the window.
                csvs = Directory.GetFiles(Shoreline_Tracer_Library.ClassModels.GetMacroModelClassesFolder(), "*.csv", SearchOption.AllDirectories);

                // Opacity is matched as an F1 string and widths and sizes as bytes, the same types
                // the change handlers cast to; a value with no matching item leaves no selection.
                cbAreaOpacity.SelectedItem = DefaultSettings.AreaOpacity.ToString("F1");
                cbLineWidth.SelectedItem = DefaultSettings.LineWidth;
                cbPointSize.SelectedItem = DefaultSettings.PointSize;

                xbDrawPoints.IsChecked = DefaultSettings.DrawPoints;
                xbDrawAreas.IsChecked = DefaultSettings.DrawAreas;
                xbDrawLines.IsChecked = DefaultSettings.DrawLines;

                // In Samples mode an empty list closes the window; in session mode it falls through to
                // the status message.
                if (csvs.Length == 0) {
                    Shoreline_Tracer_Library.MB.OK(this, "Could not find any 'Samples' csv-files.", "Could not open the shoreline csv-file viewer");

                    Close();
                    
                    return; }
            }
            else if (Shoreline_Tracer_Library.ClassMode.Current == Shoreline_Tracer_Library.MODE.Sessions || Shoreline_Tracer_Library.ClassMode.Current == Shoreline_Tracer_Library.MODE.Schedules)
            {
                // Sessions and Schedules modes read the sessions folder, including subfolders; an
                // empty result falls through to the status message.
                csvs = Directory.GetFiles(Shoreline_Tracer_Library.ClassData.GetSessionsFolder(), "*.csv", SearchOption.AllDirectories);

                cbAreaOpacity.SelectedItem = (DefaultSettings.AreaOpacity).ToString("F1");
                cbLineWidth.SelectedItem = DefaultSettings.LineWidth;
                cbPointSize.SelectedItem = DefaultSettings.PointSize;

                xbDrawPoints.IsChecked = DefaultSettings.DrawPoints;
                xbDrawAreas.IsChecked = DefaultSettings.DrawAreas;
                xbDrawLines.IsChecked = DefaultSettings.DrawLines;
            } else { return; }

            if (csvs.Length > 0)
            {
                // Each entry shows the name without extension and keeps the full path in Tag,
                // which Open and ComboBox_FileChanged read.
                foreach (var v in csvs) { cbFiles.Items.Add(new TextBlock { Text = System.IO.Path.GetFileNameWithoutExtension(v), Tag = v }); }
                    cbFiles.SelectedItem = DefaultSettings.ShorelineFile;
            }

            cbBoundaryWidth.SelectedItem = DefaultSettings.BoundaryWidth;
            xbDrawBoundary.IsChecked = DefaultSettings.DrawBoundary;

            // Set only now, so selection changes made while filling the controls neither open a
            // file nor redraw.
            IsReady = true;

            // One or more files exist?
            if (File.Exists(DefaultSettings.ShorelineFile))
            {
                // Open the default file
                Open(DefaultSettings.ShorelineFile);

                return;
            }

            // Open the first file
            if (cbFiles.Items.Count > 0)
            {
                cbFiles.SelectedIndex = 0;

                var context = (TextBlock)cbFiles.SelectedItem;

                Open((string)context.Tag);

                return;
            }

            bnOpenLog.IsEnabled = Log.Exists();

            // Reached when the mode gave no files; in Samples mode an empty list has already
            // closed the window.
            tbStatus.Text = "Could not find any csv-files in the 'Sessions' folder.";
        }
        catch (Exception e) {
          Log.Write(true, "@E64.029", "WndShorelineCsvFileViewer.Window_Loaded: " + e.Message); // {e_029}
        }
    }

    /// <summary>
    /// Recentres on the double-clicked point at the current scale: the canvas point becomes tile
    /// coordinates, then latitude and longitude.
    /// </summary>
    private void Mouse_DoubleClick(object c, MouseButtonEventArgs e)
    {
        // Get the point in the tile world coordinates
        Point p = e.GetPosition(canvasTiles);

        if (!GetTileXYfromWorldPoint(p, out double wx, out double wy)) { return; }

        Shoreline_Tracer_Library.ClassCoordinate coord = Shoreline_Tracer_Library.ClassTiles.TileToWorldPos(wx, wy, MP.Scale);

        // Set the new plot center coordinates
        MP.SetCenter(coord.lat, coord.lon);

        // Redraw the plots
        Redraw();
    }

    /// <summary>
    /// Each wheel event moves one scale step in its direction, clamped to 0 to MaxScale; the new
    /// scale is applied by selecting it in cbZ, whose handler sets it and redraws. At MaxScale a
    /// further scroll up changes nothing.
    /// </summary>
    private void Mouse_Wheel(object c, MouseWheelEventArgs e)
    {
        int z = MP.Scale;

        if (e.Delta > 0) { z++; }
        else if (e.Delta < 0) { z--; }
        else { return; }

        // Maintain scale within limits
        if (z < 0) { z = 0; }
        else if (z > Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale) { z = Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale; }

        // No change
        if (MP.Scale == z) { return; }

        cbZ.SelectedIndex = z;
    }

    /// <summary>
    /// Runs once after a resize; fitting again recentres and rescales for the new canvas size, and
    /// does nothing while no file has been bounded.
    /// </summary>
    private void Timer_Redraw(object sender, EventArgs _1)
    {
        timerRedraw.Stop();

        if (IsResizing) { return; }

        if (Boundary != null) { FitToView(); }
    }

    // Plot -------------------------------------------------------------------
    private void Plot_MenuOpened(object c, RoutedEventArgs _1) { }

    private void Plot_BackgroundColor(object c, RoutedEventArgs _1)
    {
        try
        {
            Color color = DefaultSettings.PlotBackground;
            
            DefaultSettings.PlotBackground = Classes.ClassChooseColorDialog.Show(color);

            Redraw();
        }
        catch (Exception e)
            { Log.Write(true, "@E64.030", "WndShorelineCsvFileImageViewer.PlotBackground: " + e.Message); } // {e_030}
    }

    /// <summary>
    /// Clears ShouldTerminate first, so a refresh recovers from a stop or a tile cache error that
    /// blocked drawing.
    /// </summary>
    private void Plot_Refresh(object c, RoutedEventArgs _1)
    {
        ShouldTerminate = false;
        
        bnRefresh.IsEnabled = false;
        
        Redraw();
        
        bnRefresh.IsEnabled = true;
    }

    private void Plot_FitToView(object c, RoutedEventArgs _1) { FitToView(); }
    
    /// <summary>
    /// Clearing the items in Window_Loaded sets the index to -1, which is clamped to 0; the tile
    /// layout is updated before Redraw so the draw works from the new scale.
    /// </summary>
    private void Zoom_Changed(object c, SelectionChangedEventArgs _1)
    {
        int z = cbZ.SelectedIndex;

        // Maintain scale within limits
        if (z < 0) { z = 0; }
        else if (z > Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale) { z = Shoreline_Tracer_Library.ClassMercatorProjection.MaxScale; }

        MP.SetScale((byte)z);

        try { DrawingData.Update(MP, canvasTiles); }
        catch (Exception _e) { Log.Write(true, "@E64.031", _e.Message); return; } // {e_031}
        
        Redraw();
    }
    // Plot -------------------------------------------------------------------
    protected sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Each property is user-scoped and falls back to the attribute's text when nothing has
        /// been saved; Window_Loaded reloads them and Window_Closing saves them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ShorelineFile
        {
            get { return (string)this["ShorelineFile"]; }
            set { this["ShorelineFile"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DrawBoundary
        {
            get { return (bool)this["DrawBoundary"]; }
            set { this["DrawBoundary"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DrawPoints
        {
            get { return (bool)this["DrawPoints"]; }
            set { this["DrawPoints"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DrawLines
        {
            get { return (bool)this["DrawLines"]; }
            set { this["DrawLines"] = value; }
        }
    
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DrawAreas
        {
            get { return (bool)this["DrawAreas"]; }
            set { this["DrawAreas"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0")]
        public double AreaOpacity
        {
            get { return (double)this["AreaOpacity"]; }
            set { this["AreaOpacity"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte BoundaryWidth
        {
            get { return (byte)this["BoundaryWidth"]; }
            set { this["BoundaryWidth"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte LineWidth
        {
            get { return (byte)this["LineWidth"]; }
            set { this["LineWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte PointSize
        {
            get { return (byte)this["PointSize"]; }
            set { this["PointSize"] = value; }
        }

        /// <summary>
        /// The colour defaults are named colours converted into Color values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public Color PlotBackground
        {
            get { return (Color)this["PlotBackground"]; }
            set { this["PlotBackground"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public Color BoundaryColor
        {
            get { return (Color)this["BoundaryColor"]; }
            set { this["BoundaryColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SandyBrown")]
        public Color AreaColor
        {
            get { return (Color)this["AreaColor"]; }
            set { this["AreaColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gray")]
        public Color LineColor
        {
            get { return (Color)this["LineColor"]; }
            set { this["LineColor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public Color PointColor
        {
            get { return (Color)this["PointColor"]; }
            set { this["PointColor"] = value; }
        }

        /// <summary>
        /// CenterOwner applies until a close while visible stores Manual.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CenterOwner")]
        public WindowStartupLocation StartupLocation
        {
            get { return (WindowStartupLocation)this["StartupLocation"]; }
            set { this["StartupLocation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Top
        {
            get { return (double)this["Top"]; }
            set { this["Top"] = value; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Left
        {
            get { return (double)this["Left"]; }
            set { this["Left"] = value; }
        }
        
        /// <summary>
        /// 380 by 320 is the size used until a size has been saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("380")]
        public double Width
        {
            get { return (double)this["Width"]; }
            set { this["Width"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("320")]
        public double Height
        {
            get { return (double)this["Height"]; }
            set { this["Height"] = value; }
        }
    }
}
