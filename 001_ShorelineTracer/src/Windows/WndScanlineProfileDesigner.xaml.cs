/*
 * Hosts an editor in which the user clicks cells of a square grid to build two scan-lines: points
 * with negative x, labelled W in status texts, and points with positive x, labelled L. The origin
 * column and row are shaded. Each side is held twice: an insertion-ordered list used for drawing
 * and export, and a string-keyed dictionary used for membership tests, so every add, remove,
 * mirror or clear touches both. Profiles come in as "x,y" text from a file or from the owning
 * WndClassifier, and go out through that owner's save methods after being rendered back to text.
 * Grid bounds, cell spacing and window placement are kept in user-scoped settings, and the IsReady
 * flag keeps the text-box handlers idle until Window_Loaded has filled them.
 */
#pragma warning disable CS8618

namespace Shoreline_Tracer.Windows
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Controls;

    using Shoreline_Tracer_Library;

    using Forms = System.Windows.Forms;
    using Configuration = System.Configuration;
    using Classes;

    /// <summary>Interaction logic for wndScanlineProfileDesigner.xaml</summary>
    public partial class WndScanlineProfileDesigner : Window
    {
        /// <summary>
        /// Half-transparent dark gray (alpha 128) used to fill the cells of the y = 0 row in
        /// CreateScanlineGrid.
        /// </summary>
        private readonly Brush BrushGray64 = new SolidColorBrush(Color.FromArgb(128, 64, 64, 64));
        /// <summary>
        /// Initialized here, then reassigned by CreateScanlineGrid to each new cell, so after a
        /// build it refers to the last cell created.
        /// </summary>
        private Rectangle R = new()
        {
            Stroke = Brushes.LightGray,
            StrokeThickness = 1,
        };
        private readonly ClassLog Log = new("WndScanlineProfileDesigner");
        /// <summary>
        /// Keys have the form "W x y" and map to the same Point stored in scanlinePointsL; the
        /// dictionary keeps duplicates out and finds the stored point when one is removed.
        /// </summary>
        private readonly Dictionary<string, Point> scanlinePointKeysW;
        /// <summary>
        /// Keys of the form "L x y", paired with scanlinePointsR in the same way.
        /// </summary>
        private readonly Dictionary<string, Point> scanlinePointKeysL;
        /// <summary>
        /// Negative-x points in the order they were added; drawing and text export both follow this
        /// order, not a sorted one.
        /// </summary>
        private readonly List<Point> scanlinePointsL;
        /// <summary>
        /// Positive-x points, kept in insertion order like scanlinePointsL.
        /// </summary>
        private readonly List<Point> scanlinePointsR;
        /// <summary>
        /// Set by edits in this window; together with ClassScanlines.IsModified it decides whether
        /// closing prompts to save and whether the Save menu entry is enabled.
        /// </summary>
        private bool IsModified;
        /// <summary>
        /// False until the end of Window_Loaded, so the TextChanged handlers ignore the values
        /// written while the window is being populated.
        /// </summary>
        private bool IsReady;
        /// <summary>
        /// Grid bounds in scan-line units and cell size in pixels; these initial values are
        /// replaced from settings in Window_Loaded. rw and rh hold half a cell and are added to
        /// line endpoints to reach a cell's center.
        /// </summary>
        private short MinX = -256, MaxX = 256, MinY = -64, MaxY = 64, Spacing = 8, rw, rh;
        /// <summary>
        /// Per-user persisted values; see the nested Settings class.
        /// </summary>
        protected Settings DefaultSettings = new();

        public WndScanlineProfileDesigner() {
            scanlinePointKeysW = new();
            scanlinePointKeysL = new();
            scanlinePointsL = new();
            scanlinePointsR = new();
            InitializeComponent();
        }

        /// <summary>
        /// F1 opens help for this window; marking the event handled stops the key from being routed
        /// on to the focused control.
        /// </summary>
        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1: Classes.ClassHelp.Show(nameof(WndScanlineProfileDesigner)); e.Handled = true; break;
            }
        }

        /// <summary>
        /// Shows only the file name of the shared profile path, or a placeholder when that file
        /// does not exist.
        /// </summary>
        private void SetScanlineProfileStatus() {
            string file = Shoreline_Tracer_Library.ClassShorelineTracerData.ScanlineProfileFile;
            if (File.Exists(file)) { tbProfile.Text = System.IO.Path.GetFileName(file); }
            else {tbProfile.Text = "Undefined scan-line profile."; }
        }

        /// <summary>
        /// Renders both scan-lines as one line of text for the owning classifier, and replaces the
        /// contents of ClassScanlines.List with a single ClassScanline holding the same left and
        /// right points. The origin is inserted between the two sides, so left [(-2,1)] and right
        /// [(3,0)] give "-2,1 0,0 3,0 END\r\n". Nothing happens unless the owner is a
        /// WndClassifier.
        /// </summary>
        private void SetScanlineProfileText() {
            if (Owner is WndClassifier wndClassifier) {
                string text = "";
                ClassScanlines.List.Clear();
                ClassScanline scanlines = new();
                List<Point> points = new();
                foreach (Point p in scanlinePointsL) { scanlines.Left.Add(p); points.Add(p); }
                points.Add(new(0, 0));
                foreach (Point p in scanlinePointsR) { scanlines.Right.Add(p); points.Add(p); }
                foreach (Point p in points) {
                    // Coordinates are truncated to integers before formatting.
                    int x = (int)p.X, y = (int)p.Y;
                    string X = $"{x},{y}";
                    text += $"{X} ";
                }
                text += "END\r\n";
                wndClassifier.SetScanlinePointsText(text);
                ClassScanlines.List.Add(scanlines);
            }
        }

        /// <summary>
        /// Parses "x,y" entries into the two scan-lines and resets the bound and spacing boxes from
        /// them. Reading stops at an END entry; entries that are not two short integers are
        /// skipped. Points are appended to the current lists, and entries whose key already exists
        /// are dropped. The locals shadow the fields of the same names: MinX tracks the smallest x,
        /// MinY the largest x, MaxX the smallest y and MaxY the largest y.
        /// </summary>
        private void GetScanlinesFromText(string[] lines) {
            int i = 0;
            // pY holds the previous entry's x, with 999 marking that no entry has been read yet;
            // Spacing starts at 16.
            short MinX = 64, MinY = -64, MaxX = 256, MaxY = -256, Spacing = 16, Y, pY = 999;
            List<Point> points = new();
            foreach (string line in lines) {
                if (!string.IsNullOrWhiteSpace(line)) {
                    if (line.ToUpper() == "END") { break; }
                    string[] words = line.Split(',', StringSplitOptions.TrimEntries);
                    if (words.Length == 2) {
                        if (short.TryParse(words[0], out short x) && short.TryParse(words[1], out short y)) {
                            points.Add(new(x, y));
                            if (MinX > x) { MinX = x; }
                            if (MinY < x) { MinY = x; }
                            if (MaxX > y) { MaxX = y; }
                            if (MaxY < y) { MaxY = y; }
                            // Spacing becomes the smallest absolute x step between consecutive
                            // entries, never below 4. For x values -3, -1, 2 the steps are 2 and
                            // 3, both under 4, so Spacing ends at 4; for -24, -12 it becomes 12;
                            // for -16, 0 it stays 16.
                            if (pY != 999) {
                                if (Spacing > (Y = (short)Math.Abs(pY - x))) {
                                    if (Y < 4) { Spacing = 4; }
                                    else { Spacing = Y; }
                                }
                            }
                            pY = x;
                        }
                    }
                }
            }
            // Each bound is pushed at least 5 units past the origin, so the grid covers at least
            // -5..5 on both axes. For points (-3,2) and (4,3) the boxes become "-5,-5" and "5,5".
            if (MinX > -5) { MinX = -5; }
            if (MinY < 5) { MinY = 5; }
            if (MaxX > -5) {MaxX = -5; }
            if (MaxY < 5) { MaxY = 5; }
            // Setting these boxes raises their TextChanged handlers; once IsReady is true, values
            // inside the handlers' ranges are copied into the fields that CreateScanlineGrid reads
            // next.
            tbMinXY.Text = $"{MinX},{MaxX}";
            tbMaxXY.Text = $"{MinY},{MaxY}";
            tbSpacing.Text = $"{Spacing}";
            CreateScanlineGrid();
            // Collects the leading negative-x points. The first point with x >= 0 ends the scan,
            // and i is moved one past it, which in text written by SetScanlineProfileText is the
            // 0,0 origin.
            List<Point> A = new();
            for (; i < points.Count; i++) {
                Point p = points[i];
                int x = (int)p.X, y = (int)p.Y;
                if (x < 0) { A.Add(new(x, y)); }
                else if (0 <= x) { i++; break; }
            }

            // Registers the collected points under "W x y" keys; repeats of a key are dropped.
            foreach (Point p in A) {
                int x = (int)p.X, y = (int)p.Y;
                string key = $"W {x} {y}";
                if (!scanlinePointKeysW.ContainsKey(key)) {
                    scanlinePointKeysW.Add(key, p);
                    scanlinePointsL.Add(p);
                }
            }
            // Resumes at index i but now reads the raw entry array. It takes positive-x entries
            // for the other side until an entry with x <= 0 appears, and skips entries that are
            // not two integers, such as END.
            for (; i < lines.Length; i++) {
                string line = lines[i];
                string[] xy = line.Split(',', StringSplitOptions.TrimEntries);
                if (xy.Length == 2 && int.TryParse(xy[0], out int x) && int.TryParse(xy[1], out int y)) {
                    if (x <= 0) { break; }
                    string key = $"L {x} {y}";
                    if (!scanlinePointKeysL.ContainsKey(key)) {
                        Point p = new(x, y);
                        scanlinePointKeysL.Add(key, p);
                        scanlinePointsR.Add(p);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces both scan-lines with the contents of a file. They are cleared first, so a
        /// missing or unreadable file leaves both empty. Read errors are logged, drawing still
        /// runs, and IsModified is reset in every case.
        /// </summary>
        private void LoadScanlineProfile(string ScanlineFilePath) {
            ClearScanlines();
            if (File.Exists(ScanlineFilePath)) {
                try {
                    // A profile file holds its "x,y" entries separated by spaces or line breaks.
                    string[] lines = File.ReadAllText(ScanlineFilePath).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    GetScanlinesFromText(lines);
                }
                catch (Exception e) { Log.Write(true, "@E56.001", "LoadScanlineProfile: " + e.Message); }
            }
            DrawBothScanlines();
            IsModified = false;
        }

        /// <summary>
        /// Rebuilds the clickable grid from MinX..MaxX and MinY..MaxY as one Spacing-sized
        /// Rectangle per unit, each tagged with its grid Point. Tag x runs from MinX at the left,
        /// and tag y runs from -MaxY at the top downward, so a tag's y is the negated scan-line y.
        /// With MinX = -5, MaxX = 5 and Spacing = 8, the width is 80 pixels and there are 11
        /// columns, X = -5..5.
        /// </summary>
        private void CreateScanlineGrid() {
            Cursor = Cursors.Wait;
            try {
                canvasGrid.Children.Clear();
                int W = Spacing * Math.Abs(MaxX - MinX);
                int H = Spacing * Math.Abs(MaxY - MinY);
                int xOffset = Spacing * MinX, yOffset = Spacing * MaxY;
                // The plot and its border get a margin of two cells on each side of the grid.
                int rW = 2 * Spacing;
                plot.Width = W + (2 * rW);
                plot.Height = H + (2 * rW);
                plotBoarder.Width = W + (2 * rW);
                plotBoarder.Height = H + (2 * rW);
                for (int y = 0; y <= H; y += Spacing) {
                    int Y = (y / Spacing) - MaxY;
                    for (int x = 0; x <= W; x += Spacing) {
                        int X = (x / Spacing) + MinX;
                        R = new()
                        {
                            Stroke = Brushes.LightGray,
                            StrokeThickness = 1,
                            Width = Spacing,
                            Height = Spacing,
                        };
                        // The top-left cell gets no click handler, so it cannot add or remove a
                        // point; every other cell toggles through R_MouseLeftButtonUp.
                        if (x == 0 && y == 0) { R.MouseLeftButtonUp -= R_MouseLeftButtonUp; }
                        else { R.MouseLeftButtonUp += R_MouseLeftButtonUp; }
                        R.MouseLeave += R_MouseLeave;
                        R.MouseEnter += R_MouseEnter;
                        R.Tag = new Point(X, Y);
                        canvasGrid.Children.Add(R);
                        // The column whose X is 0 is filled light gray and the row whose Y is 0 is
                        // filled with BrushGray64; the column test comes first, so the cell they
                        // share is light gray.
                        if (x == 0 - xOffset) { R.Fill = Brushes.LightGray; }
                        else if (y == yOffset) { R.Fill = BrushGray64; }
                        else { R.Fill = null; }
                        Canvas.SetLeft(R, x);
                        Canvas.SetTop(R, y);
                    }
                }
                // The create button is switched off again because the grid now matches the entered
                // bounds and spacing.
                bnC.IsEnabled = false;
                bnC.Background = null;
            }
            catch (Exception e) {Log.Write(true, "@E56.002", $"CreateScanlineGrid: {e.Message}\r\n{e.StackTrace}"); }
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Redraws only the line canvases; the grid is left as it is.
        /// </summary>
        private void DrawBothScanlines() { DrawScanlineL(); DrawScanlineR(); }

        /// <summary>
        /// Draws the negative-x scan-line as gray segments between consecutive list entries, plus
        /// one black circle per point, using the same MinX, MaxY and Spacing as the grid.
        /// </summary>
        private void DrawScanlineL()
        {
            canvasLineL.Children.Clear();
            if (scanlinePointsL.Count > 0)
            {
                // Canvas pixels come from x' = (x - MinX) * Spacing + rw and y' = (MaxY - y) *
                // Spacing + rh. With MinX = -5, MaxY = 5, Spacing = 8 and rw = rh = 4, point
                // (-3,2) lands at (20,28), the center of its cell.
                double x1 = scanlinePointsL[0].X;
                double y1 = -scanlinePointsL[0].Y;
                x1 -= MinX;
                y1 += MaxY;
                x1 *= Spacing;
                y1 *= Spacing;
                x1 += rw;
                y1 += rh;
                // With a single point this loop does not run and only the circles below are drawn.
                for (int i = 1; i < scanlinePointsL.Count; i++)
                {
                    double x2 = scanlinePointsL[i].X;
                    double y2 = -scanlinePointsL[i].Y;
                    x2 -= MinX;
                    y2 += MaxY;
                    x2 *= Spacing;
                    y2 *= Spacing;
                    x2 += rw;
                    y2 += rh;
                    Line line = new()
                    {
                        X1 = x1,
                        Y1 = y1,
                        X2 = x2,
                        Y2 = y2,
                        Stroke = Brushes.Gray,
                        StrokeThickness = 3,
                    };
                    canvasLineL.Children.Add(line);
                    x1 = x2; y1 = y2;
                }
                // Circles use the same transform without the rw/rh offset, then shift left and up
                // by half their Spacing-sized width and height.
                double xl = scanlinePointsL[0].X;
                double yl = -scanlinePointsL[0].Y;
                xl -= MinX;
                yl += MaxY;
                xl *= Spacing;
                yl *= Spacing;
                Ellipse el = new()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 3,
                    Width = Spacing,
                    Height = Spacing,
                };
                canvasLineL.Children.Add(el);
                Canvas.SetLeft(el, xl - (el.Width / 2));
                Canvas.SetTop(el, yl - (el.Height / 2));
                for (int i = 1; i < scanlinePointsL.Count; i++)
                {
                    xl = scanlinePointsL[i].X;
                    yl = -scanlinePointsL[i].Y;
                    xl -= MinX;
                    yl += MaxY;
                    xl *= Spacing;
                    yl *= Spacing;
                    el = new()
                    {
                        Stroke = Brushes.Black,
                        StrokeThickness = 3,
                        Width = Spacing,
                        Height = Spacing,
                    };
                    canvasLineL.Children.Add(el);
                    Canvas.SetLeft(el, xl - (el.Width / 2));
                    Canvas.SetTop(el, yl - (el.Height / 2));
                }
            }
        }

        /// <summary>
        /// Same drawing as DrawScanlineL for the positive-x list, on its own canvas and with the
        /// same transform.
        /// </summary>
        private void DrawScanlineR()
        {
            canvasLineR.Children.Clear();
            if (scanlinePointsR.Count > 0)
            {
                double x1 = scanlinePointsR[0].X;
                double y1 = -scanlinePointsR[0].Y;
                x1 -= MinX;
                y1 += MaxY;
                x1 *= Spacing;
                y1 *= Spacing;
                x1 += rw;
                y1 += rh;
                for (int i = 1; i < scanlinePointsR.Count; i++)
                {
                    double x2 = scanlinePointsR[i].X;
                    double y2 = -scanlinePointsR[i].Y;
                    x2 -= MinX;
                    y2 += MaxY;
                    x2 *= Spacing;
                    y2 *= Spacing;
                    x2 += rw;
                    y2 += rh;
                    Line line = new()
                    {
                        X1 = x1,
                        Y1 = y1,
                        X2 = x2,
                        Y2 = y2,
                        Stroke = Brushes.Gray,
                        StrokeThickness = 3,
                    };
                    canvasLineR.Children.Add(line);
                    x1 = x2; y1 = y2;
                }
                double xr = scanlinePointsR[0].X;
                double yr = -scanlinePointsR[0].Y;
                xr -= MinX;
                yr += MaxY;
                xr *= Spacing;
                yr *= Spacing;
                Ellipse er = new()
                {
                    Stroke = Brushes.Black,
                    StrokeThickness = 3,
                    Width = Spacing,
                    Height = Spacing,
                };
                canvasLineR.Children.Add(er);
                Canvas.SetLeft(er, xr - (er.Width / 2));
                Canvas.SetTop(er, yr - (er.Height / 2));
                for (int i = 1; i < scanlinePointsR.Count; i++)
                {
                    xr = scanlinePointsR[i].X;
                    yr = -scanlinePointsR[i].Y;
                    xr -= MinX;
                    yr += MaxY;
                    xr *= Spacing;
                    yr *= Spacing;
                    er = new()
                    {
                        Stroke = Brushes.Black,
                        StrokeThickness = 3,
                        Width = Spacing,
                        Height = Spacing,
                    };
                    canvasLineR.Children.Add(er);
                    Canvas.SetLeft(er, xr - (er.Width / 2));
                    Canvas.SetTop(er, yr - (er.Height / 2));
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid and redraws both scan-lines on it, showing the wait cursor meanwhile.
        /// </summary>
        private void CreateScanline() {
            bnC.Background = null;
            bnC.IsEnabled = false;
            Cursor = Cursors.Wait;
            CreateScanlineGrid();
            DrawBothScanlines();
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Unlike ClearScanlines, this also marks the designer as modified.
        /// </summary>
        private void CloseScanlines() { ClearScanlineL(); ClearScanlineR(); IsModified = true; }

        /// <summary>
        /// Empties the negative-x list, its key dictionary and its canvas together so the three
        /// stay in step.
        /// </summary>
        private void ClearScanlineL() {
            canvasLineL.Children.Clear();
            scanlinePointKeysW.Clear();
            scanlinePointsL.Clear();
            tbStatus.Text = "Cleared scan-line W.";
        }

        /// <summary>
        /// Same for the positive-x list, its dictionary and canvas.
        /// </summary>
        private void ClearScanlineR() {
            canvasLineR.Children.Clear();
            scanlinePointKeysL.Clear();
            scanlinePointsR.Clear();
            tbStatus.Text = "Cleared scan-line L.";
        }

        private void ClearScanlines() { ClearScanlineL(); ClearScanlineR(); }

        /// <summary>
        /// Accepts "x,y" with both values from -256 to -5. It stores them as MinX and MinY in the
        /// fields and the settings, and lights the create button; the grid is not rebuilt here.
        /// Blank text clears the error color and is otherwise ignored; any other invalid input
        /// turns the box pink.
        /// </summary>
        private void TextBox_ChangedMinXY(object c, TextChangedEventArgs _1) {
            if (IsReady)
            {
                tbMinXY.Background = null;
                string line = tbMinXY.Text.Trim();
                if (string.IsNullOrWhiteSpace(line)) { return; }
                string[] words = line.Split(',', StringSplitOptions.TrimEntries);
                if (words.Length != 2) { tbMinXY.Background = Brushes.Pink; }
                else {
                    if (short.TryParse(words[0], out short x) && (-256 <= x && x <= -5) && short.TryParse(words[1], out short y) && (-256 <= y && y <= -5)) {
                        DefaultSettings.MinX = MinX = x;
                        DefaultSettings.MinY = MinY = y;
                        if (MaxX < MinX) { tbMaxXY.Text = $"{MaxX = MinX},{MinY}"; }
                        if (MaxY < MinY) { tbMaxXY.Text = $"{MaxX},{MaxY = MinY}"; }
                        bnC.Background = Brushes.LightGreen;
                        bnC.IsEnabled = true;
                    }
                    else {tbMinXY.Background = Brushes.Pink; }
                }
            }
        }

        /// <summary>
        /// Same pattern for the maximum box: X must be 5 to 256 and Y 5 to 64.
        /// </summary>
        private void TextBox_ChangedMaxXY(object sender, TextChangedEventArgs e) {
            if (IsReady)
            {
                tbMaxXY.Background = null;
                string line = tbMaxXY.Text.Trim();
                if (string.IsNullOrWhiteSpace(line)) { return; }
                string[] words = line.Split(',', StringSplitOptions.TrimEntries);
                if (words.Length != 2) { tbMaxXY.Background = Brushes.Pink; }
                else {
                    if (short.TryParse(words[0], out short X) && (5 <= X && X <= 256) && short.TryParse(words[1], out short Y) && (5 <= Y && Y <= 64))
                    {
                        DefaultSettings.MaxX = MaxX = X;
                        DefaultSettings.MaxY = MaxY = Y;
                        if (MaxX < MinX) { tbMaxXY.Text = $"{MinX = MaxX},{MinY}"; }
                        if (MaxY < MinY) { tbMaxXY.Text = $"{MaxX},{MinY = MaxY}"; }
                        bnC.Background = Brushes.LightGreen;
                        bnC.IsEnabled = true;
                    }
                    else { tbMaxXY.Background = Brushes.Pink; }
                }
            }
        }

        /// <summary>
        /// Accepts whole numbers from 4 to 16. rw and rh become half the spacing by integer
        /// division, so a spacing of 9 gives 4.
        /// </summary>
        private void TextBox_ChangedSpacing(object c, TextChangedEventArgs _1) {
            if (IsReady)
            {
                tbSpacing.Background = null;
                if (string.IsNullOrWhiteSpace(tbSpacing.Text)) { return; }
                if (short.TryParse(tbSpacing.Text.Trim(), out short S) && (4 <= S && S <= 16))
                {
                    DefaultSettings.Spacing = Spacing = S;
                    bnC.Background = Brushes.LightGreen;
                    rh = rw = (short)(Spacing / 2);
                    bnC.IsEnabled = true;
                    // R is the last cell built by CreateScanlineGrid, so only that rectangle is
                    // resized here.
                    R.Height = Spacing;
                    R.Width = Spacing;
                }
                else { tbSpacing.Background = Brushes.Pink; }
            }
        }

        /// <summary>
        /// Enables each menu entry only when there is something for it to act on, and shows point
        /// counts in the clear entries.
        /// </summary>
        private void Options_MenuOpened(object c, RoutedEventArgs _1) {
            menuMirrorWtoL.IsEnabled = scanlinePointsL.Count > 0;
            if (scanlinePointsL.Count > 0) {
                menuClearScanlineW.Header = $"Clear scan-line W, points = {scanlinePointsL.Count}";
                menuClearScanlineW.IsEnabled = true;
            } else { menuClearScanlineW.Header = $"Clear scan-line W"; menuClearScanlineW.IsEnabled = false; }
            if (scanlinePointsR.Count > 0) {
                menuClearScanlineL.Header = $"Clear scan-line L, points = {scanlinePointsR.Count}";
                menuClearScanlineL.IsEnabled = true;
            } else { menuClearScanlineL.Header = $"Clear scan-line L"; menuClearScanlineL.IsEnabled = false; }
            menuClearScanlines.IsEnabled = scanlinePointsL.Count > 0 || scanlinePointsR.Count > 0;
        }

        private void Options_CreateGrid(object sender, RoutedEventArgs e) { CreateScanline(); tbStatus.Text = "ready"; }

        /// <summary>
        /// Copies the negative-x scan-line to the positive side with x negated, so (-3,2) becomes
        /// (3,2). The positive side is cleared first, so the result replaces it rather than
        /// merging; points whose mirrored key already exists are skipped.
        /// </summary>
        private void Options_MirrorScanlineLtoR(object sender, RoutedEventArgs e)
        {
            if (scanlinePointsL.Count > 0)
            {
                ClearScanlineR();
                tbStatus.Text = "Mirrored scan-line W into scan-line L.";
                foreach (Point p in scanlinePointsL)
                {
                    int x = (int)p.X * -1, y = (int)p.Y;
                    string key = "L " + x + " " + y;
                    if (!scanlinePointKeysL.ContainsKey(key))
                    {
                        Point wp = new(x, y);
                        scanlinePointKeysL.Add(key, wp);
                        scanlinePointsR.Add(wp);
                        IsModified = true;
                    }
                    // The redraw and the status text run once per source point, inside the loop.
                    DrawScanlineR();
                    tbStatus.Text = "Mirrored W to L.";
                }
            }
        }

        private void Options_ClearScanlineL(object c, RoutedEventArgs _1) { ClearScanlineL(); }

        private void Options_ClearScanlineR(object c, RoutedEventArgs _1) { ClearScanlineR(); }

        private void Options_ClearScanlines(object c, RoutedEventArgs _1)
        {
            ClearScanlines();
            tbStatus.Text = "Cleared scan-line W and scan-line L.";
        }

        /// <summary>
        /// Redraws from the current lists without rebuilding the grid.
        /// </summary>
        private void Options_Refresh(object sender, RoutedEventArgs e) { DrawBothScanlines();  tbStatus.Text = "Refreshed."; }

        private void Window_IsVisibleChanged(object c, DependencyPropertyChangedEventArgs _1) { }

        /// <summary>
        /// Sizes the scroll viewer to the height left after the header and status bar, minus 60
        /// pixels, but only when more than 10 pixels would remain. If the window is taller or wider
        /// than the primary screen's working area, it is moved near that edge and shrunk to fit.
        /// The local Height shadows the window property, hence this.Height when assigning it.
        /// </summary>
        private void Window_SizeChanged(object c, SizeChangedEventArgs _1) {
            double Height = ActualHeight;
            Height -= statusGrid.ActualHeight;
            Height -= header.ActualHeight;
            if (Height - 60 > 10) { svCanvas.Height = Height - 60; }
            if (Forms.Screen.PrimaryScreen.WorkingArea.Height < ActualHeight)
            {
                Top = 2;
                Height = Forms.Screen.PrimaryScreen.WorkingArea.Height;
                Height -= statusGrid.ActualHeight;
                Height -= header.ActualHeight;
                this.Height = Height;
                svCanvas.Height = Height - 60;
            }
            if (Forms.Screen.PrimaryScreen.WorkingArea.Width < ActualWidth)
            {
                Left = 2;
                Width = Forms.Screen.PrimaryScreen.WorkingArea.Width - 10;
            }
        }

        /// <summary>
        /// When the window is visible, it offers to save through the owner if anything changed,
        /// then stores placement, bounds and spacing in the settings. The points are pushed to the
        /// owner as text before Profile_Save is called.
        /// </summary>
        private void Window_Closing(object c, CancelEventArgs _1) {
            if (IsVisible)
            {
                if (Owner is WndClassifier wndClassifier)
                {
                    if (IsModified || ClassScanlines.IsModified)
                    {
                        string filePath = Shoreline_Tracer_Library.ClassShorelineTracerData.ScanlineProfileFile;
                        if (MB.Yes(this, $"Scan-line Profile Designer file:\r\n\r\n'{filePath}'\r\n\r\nDo you want to save the changes?", "The scan-line profile data has changed")) {
                            SetScanlineProfileText();
                            wndClassifier.Profile_Save(null, null);
                        }
                    }
                }
                // The window state is recorded before the window is set back to Normal.
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.WindowState = WindowState;
                WindowState = WindowState.Normal;
                DefaultSettings.Height = ActualHeight;
                DefaultSettings.Width = ActualWidth;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Spacing = Spacing;
                DefaultSettings.MinX = MinX;
                DefaultSettings.MinY = MinY;
                DefaultSettings.MaxX = MaxX;
                DefaultSettings.MaxY = MaxY;
                DefaultSettings.Save();
            }
        }

        /// <summary>
        /// Restores placement, bounds and spacing from settings and builds the empty grid. It then
        /// loads points from the first available source: the path in the ScanlineProfile setting,
        /// the shared profile file, or the owner's scan-line text box. The text boxes are filled
        /// while IsReady is false, so their handlers skip validation, and the fields are assigned
        /// inside the interpolations.
        /// </summary>
        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            DefaultSettings.Reload();
            Height = DefaultSettings.Height;
            Width = DefaultSettings.Width;
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
            WindowState = DefaultSettings.WindowState;
            tbMinXY.Text = $"{MinX = DefaultSettings.MinX},{MinY = DefaultSettings.MinY}";
            tbMaxXY.Text = $"{MaxX = DefaultSettings.MaxX},{MaxY = DefaultSettings.MaxY}";
            tbSpacing.Text = $"{Spacing = DefaultSettings.Spacing}";
            // Half a cell, so line endpoints fall on cell centers.
            rw = (short)(Spacing / 2);
            rh = (short)(Spacing / 2);
            R.Height = Spacing;
            R.Width = Spacing;
            CreateScanline();
            Show();
            if (File.Exists(DefaultSettings.ScanlineProfile)) { LoadScanlineProfile(DefaultSettings.ScanlineProfile); }
            else {
                if (Owner is WndClassifier wndClassifier) {
                    SetScanlineProfileStatus();
                    if (File.Exists(Shoreline_Tracer_Library.ClassShorelineTracerData.ScanlineProfileFile))
                    {
                        LoadScanlineProfile(Shoreline_Tracer_Library.ClassShorelineTracerData.ScanlineProfileFile);
                    }
                    else if (!string.IsNullOrWhiteSpace(wndClassifier.tbScanlinePoints.Text))
                    {
                        // The owner's text is split on single spaces, matching the layout written
                        // by SetScanlineProfileText.
                        string[] lines = wndClassifier.tbScanlinePoints.Text.Split(' ', StringSplitOptions.None);
                        GetScanlinesFromText(lines);
                        DrawBothScanlines();
                    }
                }
            }
            // Only from here on do edits to the bound and spacing boxes take effect.
            IsReady = true;
        }

        /// <summary>
        /// Toggles the point under a clicked cell: an existing key is removed, otherwise the point
        /// is appended to its list. The tag's y is negated back to scan-line y, so the cell tagged
        /// (-3,-2) adds (-3,2) under key "W -3 2". Cells with x = 0, including the origin, change
        /// nothing.
        /// </summary>
        private void R_MouseLeftButtonUp(object sender, MouseButtonEventArgs _1)
        {
            if (sender is Rectangle rectangle)
            {
                string key;
                object obj = rectangle.Tag;
                if (obj is Point)
                {
                    Point p = (Point)obj;
                    if (p.X == 0 && p.Y == 0) { return; }
                    p.Y = -p.Y;
                    int x = (int)p.X, y = (int)p.Y;
                    if (x < 0)
                    {
                        key = $"W {x} {y}";
                        if (scanlinePointKeysW.Count > 0 && scanlinePointKeysW.ContainsKey(key))
                        {
                            tbStatus.Text = "Removed a point from the water scan-line W.";
                            // The stored Point is looked up by key before both collections drop
                            // it.
                            p = scanlinePointKeysW[key];
                            scanlinePointKeysW.Remove(key);
                            scanlinePointsL.Remove(p);
                            IsModified = true;
                            DrawScanlineL();
                        }
                        else
                        {
                            tbStatus.Text = "Add a point to the water scan-line W.";
                            scanlinePointKeysW.Add(key, p);
                            scanlinePointsL.Add(p);
                            IsModified = true;
                            DrawScanlineL();
                        }
                    }
                    else if (x > 0)
                    {
                        key = $"L {x} {y}";
                        if (scanlinePointKeysL.Count > 0 && scanlinePointKeysL.ContainsKey(key))
                        {
                            tbStatus.Text = "Removed a point from the land scan-line L.";
                            p = scanlinePointKeysL[key];
                            scanlinePointKeysL.Remove(key);
                            scanlinePointsR.Remove(p);
                            IsModified = true;
                            DrawScanlineR();
                        }
                        else
                        {
                            tbStatus.Text = "Added a point to the land scan-line L.";
                            scanlinePointKeysL.Add(key, p);
                            scanlinePointsR.Add(p);
                            IsModified = true;
                            DrawScanlineR();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the thin light gray border that R_MouseEnter replaced.
        /// </summary>
        private void R_MouseLeave(object sender, MouseEventArgs _1)
        {
            if (sender is Rectangle rectangle) {
                rectangle.Stroke = Brushes.LightGray;
                rectangle.StrokeThickness = 1;
            }
        }

        /// <summary>
        /// Highlights the cell under the pointer: black when the point exists and a click would
        /// remove it, red when a click would add it. The key is built with the negated tag y, as in
        /// R_MouseLeftButtonUp.
        /// </summary>
        private void R_MouseEnter(object sender, MouseEventArgs _1)
        {
            if (sender is Rectangle rectangle)
            {
                object obj = rectangle.Tag;
                if (obj is Point)
                {
                    Point p = (Point)obj;
                    if (p.X == 0) { rectangle.Stroke = Brushes.LightGray; rectangle.StrokeThickness = 1; }
                    if (p.X < 0)
                    {
                        if (scanlinePointKeysW.ContainsKey($"W {(int)p.X} {(int)(-p.Y)}"))
                        {
                            tbStatus.Text = "Can remove the water point W."; rectangle.Stroke = Brushes.Black; rectangle.StrokeThickness = 3;
                        }
                        else { tbStatus.Text = "Can add the water point W."; rectangle.Stroke = Brushes.Red; rectangle.StrokeThickness = 3; }
                    }
                    else if (p.X > 0)
                    {
                        if (scanlinePointKeysL.ContainsKey($"L {(int)p.X} {(int)(-p.Y)}"))
                        {
                            tbStatus.Text = "Can remove the land point L."; rectangle.Stroke = Brushes.Black; rectangle.StrokeThickness = 3;
                        }
                        else { tbStatus.Text = "Can add the land point L."; rectangle.Stroke = Brushes.Red; rectangle.StrokeThickness = 3; }
                    }
                }
            }
        }

        private void Files_MenuOpened(object c, RoutedEventArgs _1) {
            // Save is enabled when this window or ClassScanlines reports changes.
            fileSave.IsEnabled = IsModified || ClassScanlines.IsModified;
        }

        /// <summary>
        /// Asks the owner to close its profile and empties both scan-lines. CloseScanlines marks
        /// the designer modified, so the flag is cleared afterwards.
        /// </summary>
        private void File_New(object c, RoutedEventArgs _1) {
            filesMenu.IsSubmenuOpen = false;
            if (Owner is WndClassifier wndClassifier) {
                wndClassifier.ScanlineProfileClose();
                SetScanlineProfileStatus();
                CloseScanlines();
                IsModified = false;
            }
        }

        /// <summary>
        /// Clears both sides and lets the owner's Profile_Select run, then rebuilds the points from
        /// the owner's scan-line text box, split on single spaces.
        /// </summary>
        private void File_Open(object c, RoutedEventArgs _1) {
            filesMenu.IsSubmenuOpen = false;
            if (base.Owner is WndClassifier wndClassifier) {
                ClearScanlines();
                wndClassifier.Profile_Select(c, _1);
                SetScanlineProfileStatus();
                string[] lines = wndClassifier.tbScanlinePoints.Text.Split(' ', StringSplitOptions.None);
                GetScanlinesFromText(lines);
                DrawBothScanlines();
                IsModified = false;
            }
        }

        /// <summary>
        /// The current points are pushed to the owner as text before its Profile_Save is called;
        /// the status line then shows the profile file name.
        /// </summary>
        private void File_Save(object c, RoutedEventArgs _1) {
            filesMenu.IsSubmenuOpen = false;
            if (Owner is WndClassifier wndClassifier) {
                SetScanlineProfileText();
                wndClassifier.Profile_Save(c, _1);
                SetScanlineProfileStatus();
                IsModified = false;
            }
        }

        /// <summary>
        /// Same order as File_Save, through the owner's Profile_SaveAs.
        /// </summary>
        private void File_SaveAs(object c, RoutedEventArgs _1) {
            filesMenu.IsSubmenuOpen = false;
            if (Owner is WndClassifier wndClassifier) {
                SetScanlineProfileText();
                wndClassifier.Profile_SaveAs(c, _1);
                SetScanlineProfileStatus();
                IsModified = false;
            }
        }

        /// <summary>
        /// A file dialog is offered only when the current profile file is missing and the scan-line
        /// folder exists. The call blocks until Notepad exits, then reloads the points from the
        /// edited file.
        /// </summary>
        private void File_Edit(object sender, RoutedEventArgs e) {
            if (Owner is WndClassifier) {
                string scanlineFolder = $@"{ClassScanlines.GetScanlineFolder()}";
                string filePath = Shoreline_Tracer_Library.ClassShorelineTracerData.ScanlineProfileFile;
                if (!File.Exists(filePath) && Directory.Exists(scanlineFolder))
                {
                    Forms.OpenFileDialog openFileDialog = new() { Filter = "Scanlines (*.profile)|*.profile|All Files(*.*)|*.*", Title = "Open a scan-line profile file . . .", InitialDirectory = scanlineFolder, DefaultExt = "profile", Multiselect = false, FileName = "" };
                    if (openFileDialog.ShowDialog() == Forms.DialogResult.OK) { filePath = openFileDialog.FileName; }
                }
                if (File.Exists(filePath))
                {
                    try {
                        // The path is wrapped in quotes so a path containing spaces reaches
                        // Notepad as one argument.
                        System.Diagnostics.Process p = System.Diagnostics.Process.Start("NotePad.exe", $@"""{filePath}""");
                        p.WaitForExit();
                        LoadScanlineProfile(filePath);
                    }
                    catch (Exception ex) { MB.OK(this, ex.Message, "Could not edit the scan-line"); }
                }
            }
        }

        /// <summary>
        /// A right click on the plot opens the options menu.
        /// </summary>
        private void Plot_MouseRightButtonDown(object c, MouseButtonEventArgs _1) { menuOptions.IsSubmenuOpen = true; }

        /// <summary>
        /// Shows the grid coordinate under the pointer in scan-line units, x = MinX + px / Spacing
        /// and y = MaxY - py / Spacing, truncated. With MinX = -5, MaxY = 5 and Spacing = 8, pixel
        /// (20,28) reads "-3, 2", matching the cell DrawScanlineL uses for that point.
        /// </summary>
        private void Plot_MouseMove(object c, MouseEventArgs e) {
            Point p = e.GetPosition(canvasGrid);
            this.Cursor = Cursors.Arrow;
            short x = MinX, y = MaxY;
            x += (short)(p.X / Spacing);
            y -= (short)(p.Y / Spacing);
            tbXY.Text = $"{x}, {y}";
        }

        /// <summary>
        /// Stores the designer's state per user through ApplicationSettingsBase; Reload and Save
        /// are called from Window_Loaded and Window_Closing. Each property reads and writes its own
        /// named entry. The attributes supply the value used before anything has been saved, such
        /// as x from -32 to 32, y from -32 to 5, and spacing 8.
        /// </summary>
        protected sealed class Settings : Configuration.ApplicationSettingsBase
        {
            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("-32")]
            public short MinX
            {
                get { return (short)this["MinX"]; }
                set { this["MinX"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("-32")]
            public short MinY
            {
                get { return (short)this["MinY"]; }
                set { this["MinY"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("32")]
            public short MaxX
            {
                get { return (short)this["MaxX"]; }
                set { this["MaxX"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("5")]
            public short MaxY
            {
                get { return (short)this["MaxY"]; }
                set { this["MaxY"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("8")]
            public short Spacing
            {
                get { return (short)this["Spacing"]; }
                set { this["Spacing"] = value; }
            }

            /// <summary>
            /// Path tried first in Window_Loaded, used only when the file it names exists.
            /// </summary>
            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("")]
            public string ScanlineProfile
            {
                get { return (string)this["ScanlineProfile"]; }
                set { this["ScanlineProfile"] = value; }
            }

            /// <summary>
            /// Restored in Window_Loaded and recorded in Window_Closing.
            /// </summary>
            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("Normal")]
            public WindowState WindowState
            {
                get { return (WindowState)this["WindowState"]; }
                set { this["WindowState"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("CenterScreen")]
            public WindowStartupLocation StartupLocation
            {
                get { return (WindowStartupLocation)this["StartupLocation"]; }
                set { this["StartupLocation"] = value; }
            }

            /// <summary>
            /// Window placement and size, applied in Window_Loaded before the position is passed
            /// through ClassGlobal.MoveInToDisplay.
            /// </summary>
            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("4")]
            public double Top
            {
                get { return (double)this["Top"]; }
                set { this["Top"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("4")]
            public double Left
            {
                get { return (double)this["Left"]; }
                set { this["Left"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("537")]
            public double Width
            {
                get { return (double)this["Width"]; }
                set { this["Width"] = value; }
            }

            [Configuration.UserScopedSetting]
            [Configuration.DefaultSettingValue("458")]
            public double Height
            {
                get { return (double)this["Height"]; }
                set { this["Height"] = value; }
            }
        }
    }
}
