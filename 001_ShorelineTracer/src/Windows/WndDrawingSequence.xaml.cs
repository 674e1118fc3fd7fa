/*
 * Hosts the editor for the shared drawing sequence, an ordered list of data sources, each with a
 * file type, a folder path, Draw and TNF flags and an opacity. Edits go straight into the
 * sequence's ObservableCollection, and most changes run UpdateTable, which normalises TNF flags
 * and then calls UpdateSourceStatus to colour every row by whether it can be drawn. The STATE
 * value makes the grid and resize handlers do nothing while the window is being built or closed.
 * Closing is always cancelled and the window is hidden instead, so the same instance is shown
 * again later. Most edits ask the main window to redraw.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Path = System.IO.Path;
using STO = Shoreline_Tracer.Classes;
using STL = Shoreline_Tracer_Library;

#nullable disable

namespace Shoreline_Tracer.Windows
{
    public partial class WndDrawingSequence : Window
    {
        /// <summary>
        /// Lifecycle phase. It is 'opening' from the constructor until Loaded, 'opened' while
        /// visible, 'closing' during Window_Closing and 'none' while hidden.
        /// </summary>
        private enum STATE
        {
            opening,
            opened,
            closing,
            none,
        }
        private STATE State { get; set; } = STATE.none;
        private readonly STL.ClassLog Log = new("WndDrawingSequence");

        /// <summary>
        /// Same object as the main window's sequence; the constructor assigns it again, which a
        /// readonly field allows.
        /// </summary>
        private readonly STO.ClassDrawingSequence DrawingSequence = MainWindow.Object.DrawingSequence;
        /// <summary>
        /// Re-entry guard for UpdateSourceStatus. A call made while one is still awaiting returns
        /// at once and colours nothing.
        /// </summary>
        private bool busy = false;
        /// <summary>
        /// Index of the row where the last drag started, kept for DataGrid_Drop; -1 until a drag
        /// has begun on a row.
        /// </summary>
        private int rowIndex = -1;

        /// <summary>
        /// Window bounds, loaded in Window_Loaded under the key "WndDrawingSequence" and written to
        /// disk only by Save.
        /// </summary>
        protected STL.ClassSettings settings = new();

        /// <summary>
        /// Sets State to 'opening' first, so handlers raised by InitializeComponent and the setup
        /// below return early.
        /// </summary>
        public WndDrawingSequence()
        {
            State = STATE.opening;
            InitializeComponent();

            Owner = (Window)MainWindow.Object;

            // The window and the grid both bind to the sequence object; UpdateTable later rebinds
            // the grid to the collection itself.
            DrawingSequence = MainWindow.Object.DrawingSequence;
            DataContext = DrawingSequence;
            dataGrid.DataContext = DrawingSequence;

            dataGrid.Drop += DataGrid_Drop;

            // The combo box offers exactly two file types, None and ImageTileCache, with None
            // selected. DataGrid_CurrentCellChanged copies its value into a row when the File Type
            // cell becomes current.
            cbFileType.Items.Clear();

            cbFileType.Items.Add(STO.FILETYPE.None);
            cbFileType.Items.Add(STO.FILETYPE.ImageTileCache);
            cbFileType.SelectedIndex = 0;
        }

        #region Drag and drop 

        /// <summary>
        /// A drag starts only when a row is already selected, so the first click selects and a
        /// later press drags. DragDrop.DoDragDrop blocks until the drop ends, so DataGrid_Drop runs
        /// while this method waits; when the drop is not None, the dragged item is reselected.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonDown(object c, MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0)
                return;

            rowIndex = GetCurrentRowIndex(e.GetPosition);

            if (rowIndex < 0)
                return;

            object item = dataGrid.Items[rowIndex];
            if (item == null)
                return;

            dataGrid.SelectedIndex = rowIndex;

            if (DragDrop.DoDragDrop(dataGrid, item, DragDropEffects.Move) != DragDropEffects.None)
                dataGrid.SelectedItem = item;
        }

        /// <summary>
        /// Tests whether the mouse, measured relative to the row, lies inside the bounds of the
        /// row's visual content. A null target counts as a miss.
        /// </summary>
        private static bool GetMouseTargetRow(Visual theTarget, GetPosition position)
        {
            if (theTarget != null)
            {
                Rect rect = VisualTreeHelper.GetDescendantBounds(theTarget);
                Point point = position((IInputElement)theTarget);
                return rect.Contains(point);
            }
            return false;
        }

        /// <summary>
        /// Matches the GetPosition method of both MouseButtonEventArgs and DragEventArgs, so the
        /// same row search serves the mouse press and the drop.
        /// </summary>
        public delegate Point GetPosition(IInputElement element);

        /// <summary>
        /// Moves the dragged row by removing it and inserting it at the target index. With
        /// [A,B,C,D,E], dragging B (1) onto 3 gives [A,C,D,E] and then [A,C,D,B,E]. A drop on the
        /// start row, outside every row, or on the last index (4 of 5 here) does nothing.
        /// </summary>
        private async void DataGrid_Drop(object c, DragEventArgs e)
        {
            if (rowIndex < 0)
                return;
            int index = GetCurrentRowIndex(e.GetPosition);
            if (index < 0)
                return;
            if (index == rowIndex)
                return;
            if (index == dataGrid.Items.Count - 1)
                return;

            if (DrawingSequence != null)
            {
                STO.ClassDrawingSequenceItem row = DrawingSequence.ObservableCollection[rowIndex];

                DrawingSequence.ObservableCollection.RemoveAt(rowIndex);
                DrawingSequence.ObservableCollection.Insert(index, row);
                await UpdateSourceStatus();
                dataGrid.ScrollIntoView(row);
                dataGrid.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Scans rows in order and returns the first whose bounds contain the point, or -1. Rows
        /// without a generated container are skipped.
        /// </summary>
        private int GetCurrentRowIndex(GetPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < dataGrid.Items.Count; i++)
            {
                DataGridRow row = GetRowItem(i);
                if (row != null)
                {
                    if (GetMouseTargetRow(row, pos))
                    {
                        curIndex = i;
                        break;
                    }
                }
            }
            return curIndex;
        }

        /// <summary>
        /// Returns null until the generator reports its containers as generated, so a search made
        /// before layout finds no row.
        /// </summary>
        private DataGridRow GetRowItem(int index)
        {
            if (dataGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;
            return dataGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Counts rows with Draw set whose FilePath contains filePath, ignoring case. The row being
        /// checked matches itself once, so a second match means duplicate drawn paths. Every call
        /// also overwrites the status text.
        /// </summary>
        private bool IsAlreadyDefined(string filePath)
        {
            int count = 0;
            if (DrawingSequence != null)
            {
                foreach (STO.ClassDrawingSequenceItem item in DrawingSequence.ObservableCollection)
                {
                    if (item.Draw)
                    {
                        if (item.FilePath.Contains(filePath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (++count > 1)
                            {
                                tbStatus.Text = "Draw is true for duplicate 'File Path' files.";
                                return true;
                            }
                        }
                    }
                }
            }
            tbStatus.Text = "ready";
            return false;
        }

        /// <summary>
        /// Colours each row by a priority of checks. A name with no data provider attribution gives
        /// LightSalmon, a blank or absent folder gives Pink, and both of these clear Draw. A path
        /// shared with another drawn row gives Yellow. Any other row is LightGreen and is the only
        /// kind counted. Example: rows that are green, pink, green and yellow give the status
        /// "There are '2' sources available to display."
        /// </summary>
        private async Task UpdateSourceStatus()
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            if (busy)
                return;

            // Row containers exist only for a shown window, so the window is shown and the loop
            // below waits until the grid is visible.
            Show();

            busy = true;

            int count = 0;

            while (!dataGrid.IsVisible)
                await STL.ClassGlobal.DelayFor("@D36.001", 9);

            // The grid stays hidden while each row is selected in turn, and full-row selection
            // lets the loop select whole items.
            dataGrid.Visibility = Visibility.Hidden;
            Cursor = Cursors.Wait;
            dataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;

            for (int i = 0; i < dataGrid.Items.Count; i++)
            {
                dataGrid.SelectedItem = dataGrid.Items[i];

                DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                // A row scrolled out of view has no container, so it is scrolled into view and
                // looked up once more. If it is still missing, the row is skipped without colour
                // or count.
                if (row == null)
                {
                    dataGrid.ScrollIntoView(dataGrid.Items[i]);
                    row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                }

                if (row != null)
                {
                    STO.ClassDrawingSequenceItem item = dataGrid.Items[i] as STO.ClassDrawingSequenceItem;
                    if (item == null)
                        continue;

                    if (!STO.ClassDataProviderAttributions.Exists(item.Name))
                    {
                        Log.Write($"The Data Provider Attribution is undefined for:\r\n'{item.Name}', '{item.FileName}', '{item.FileType}', '{item.FilePath}'");
                        row.Background = Brushes.LightSalmon;
                        item.Draw = false;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(item.FilePath) || !Directory.Exists(item.FilePath))
                        {
                            Log.Write($"The FilePath is undefined for:\r\n'{item.Name}', '{item.FileName}', '{item.FileType}'");
                            row.Background = Brushes.Pink;
                            item.Draw = false;
                        }
                        else
                        {
                            if (IsAlreadyDefined(item.FilePath))
                            {
                                row.Background = Brushes.Yellow;
                            }
                            else
                            {
                                row.Background = Brushes.LightGreen;
                                ++count;
                            }
                        }
                    }

                }
            }

            if (count == 0)
                tbStatus.Text = "There are no sources available to display.";
            else
            if (count == 1)
                tbStatus.Text = "There is '1' source available to display.";
            else
                tbStatus.Text = $"There are '{count}' sources available to display.";

            // Restores cell and row-header selection and clears the selection left by the loop
            // before showing the grid again.
            dataGrid.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
            dataGrid.SelectedIndex = -1;
            Cursor = Cursors.Arrow;
            dataGrid.Visibility = Visibility.Visible;
            dataGrid.InvalidateVisual();

            await STL.ClassGlobal.DelayFor("@D36.002", 9);

            busy = false;
        }

        /// <summary>
        /// Binds the grid to the collection and clears TNF on every row whose file type is None, so
        /// TNF stays set only when a file type is chosen. It then recolours the rows. Any exception
        /// is shown in a message box and the final invalidate is skipped.
        /// </summary>
        private async Task UpdateTable()
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            try
            {
                if (DrawingSequence != null)
                {
                    dataGrid.DataContext = DrawingSequence.ObservableCollection;

                    foreach(STO.ClassDrawingSequenceItem item in DrawingSequence.ObservableCollection)
                    {
                        if (item.FileType == STO.FILETYPE.None)
                        {
                            if (item.TNF)
                            {
                                item.TNF = false;
                            }
                        }
                    }

                    await UpdateSourceStatus();
                }
            }
            catch (Exception Exc)
            {
                STL.MB.OK(this, "Update List View:\r\n\r\n" + Exc.Message + "\r\n" + Exc.StackTrace, "Could not update the 'Drawing Sequence' list");
                return;
            }

            dataGrid.InvalidateVisual();
        }
        #endregion

        #region Common routines

        /// <summary>
        /// Writes the window bounds only when a session exists. The window state is stored before
        /// it is forced to Normal, and only then are size and position read.
        /// </summary>
        private void Save()
        {
            if (STL.ClassSession.Exists())
            {
                settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
                settings.SetWindowState(WindowState);

                WindowState = WindowState.Normal;
                settings.SetDouble("Height", ActualHeight);
                settings.SetDouble("Width", ActualWidth);
                settings.SetDouble("Left", Left);
                settings.SetDouble("Top", Top);

                settings.Save();
            }
        }

        /// <summary>
        /// Modified is cleared before the question, so answering No drops the changes without
        /// asking again. A failed save is shown and not passed on.
        /// </summary>
        private void ShouldSave()
        {
            if (DrawingSequence != null)
            {
                if (DrawingSequence.Modified)
                {
                    DrawingSequence.Modified = false;

                    if (STL.MB.Yes(this, "Do you want to save the changes?", "The 'Drawing Sequence' has changed"))
                    {
                        try
                        {
                            DrawingSequence.FileSave();
                        }
                        catch (Exception Exc)
                        {
                            STL.MB.OK(this, Exc.Message, "Could not save the 'Drawing Sequence' changes");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the folder dialog until a folder is accepted. A folder holding tiles is accepted
        /// at once. For any other folder, Yes accepts it, No reopens the dialog and Cancel ends
        /// with false. Leaving the dialog without OK also returns false with an empty folder.
        /// </summary>
        private bool GetTheTileSourceFolder(out string folder)
        {
            folder = "";

            using (System.Windows.Forms.FolderBrowserDialog dlg = new())
            {
                dlg.Description = @"Select the existing 'Tile-Cache' folder . . .";
                dlg.InitialDirectory = @"C:\";

                while (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (IsTileSourceFolder(dlg.SelectedPath))
                    {
                        folder = dlg.SelectedPath;
                        return true;
                    }
                    else
                    {
                        MessageBoxResult ret = STL.MB.YesNoCancel(this, dlg.SelectedPath + "\r\n\r\nThe selected folder does not appear to contain any Tile-Cache '..\\Z\\X\\Y.png' files.\r\n\r\nDo you want to use the selected folder?", "Verify the 'Tile-Cache' folder path");
                        if (ret == MessageBoxResult.Cancel)
                            return false;
                        if (ret != MessageBoxResult.No)
                        {
                            folder = dlg.SelectedPath;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks exactly two levels below the folder for any .png file and stops at the first,
        /// which matches the Z\X\Y.png layout in the prompt. A missing or unreadable directory is
        /// logged and counts as false. The cursor is reset on every path.
        /// </summary>
        private bool IsTileSourceFolder(string folder)
        {
            try
            {
                Cursor = Cursors.Wait;
                foreach (string subfolder in Directory.EnumerateDirectories(folder, "*", SearchOption.TopDirectoryOnly))
                {
                    Cursor = Cursors.Wait;
                    foreach (string subsubfolder in Directory.EnumerateDirectories(subfolder, "*", SearchOption.TopDirectoryOnly))
                    {
                        Cursor = Cursors.Wait;
                        foreach (string file in Directory.EnumerateFiles(subsubfolder, "*.png", SearchOption.TopDirectoryOnly))
                        {
                            if (file != "")
                            {
                                Cursor = Cursors.Arrow;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                Log.Write(true, "@E36.003", "WndDrawingSequence.IsTileSourceFolder: " + Exc.Message);
            }

            Cursor = Cursors.Arrow;

            return false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Escape goes through Close, which Window_Closing turns into a hide, and F1 opens the help
        /// topic for this window.
        /// </summary>
        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
            else
            if (e.Key == Key.F1)
            {
                STO.ClassHelp.Show("WndDrawingSequence");
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles edits only in the column headed "O". The text is parsed with the invariant
        /// culture and clamped to 0.1–1.0, so "1.5" becomes 1.0 and "0" becomes 0.1. Text such as
        /// "0,5" fails to parse, because the Float style has no thousands separator, and turns the
        /// box pink without changing the item.
        /// </summary>
        private async void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            if (e.Column.Header.ToString() == "O")
            {
                if (e.EditingElement is TextBox textBox)
                {
                    if (float.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out float result))
                    {
                        if (result < 0.1f)
                            result = 0.1f;
                        else if (result > 1.0f)
                            result = 1.0f;

                        if (sender is DataGrid dataGrid)
                        {
                            if (dataGrid.CurrentItem is STO.ClassDrawingSequenceItem item)
                            {
                                item.Opacity = result;
                                textBox.Background = Brushes.White;

                                await MainWindow.Object.RedrawAllAsync();
                            }
                        }
                        return;
                    }
                    else
                    {
                        textBox.Background = Brushes.Pink;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts when a cell becomes current. On the File Type column it copies the combo box
        /// value into the row. On the File Path column it opens the tile folder picker, and only
        /// for ImageTileCache rows. Only a change here refreshes the grid and rebuilds the table.
        /// </summary>
        private async void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            bool update = false;

            if (sender is DataGrid grid)
            {
                if (grid.CurrentItem is STO.ClassDrawingSequenceItem item)
                {
                    bool found = false;

                    if (DrawingSequence != null)
                    {
                        foreach (STO.ClassDrawingSequenceItem thisItem in DrawingSequence.ObservableCollection)
                        {
                            // The current item is matched back to the collection by reference,
                            // so rows sharing a path resolve to the selected one.
                            if (ReferenceEquals(thisItem, item))
                            {
                                found = true;
                                item = thisItem;
                                break;
                            }
                        }
                    }

                    if (!found)
                        return;

                    if (grid.CurrentColumn != null)
                    {
                        if (grid.CurrentColumn.Header is string columnName)
                        {
                            if (columnName == "File Type")
                            {
                                if (cbFileType.SelectedItem != null)
                                {
                                    item.FileType = (STO.FILETYPE)cbFileType.SelectedItem;
                                    update = true;
                                }
                            }
                            else
                            if (columnName == "File Path")
                            {
                                // A chosen folder sets Draw, the path and the file name, then
                                // saves the sequence and redraws before the table is rebuilt.
                                if (item.FileType == STO.FILETYPE.ImageTileCache)
                                {
                                    if (GetTheTileSourceFolder(out string folder))
                                    {
                                        item.Draw = true;
                                        item.FilePath = folder;
                                        item.SetFileName();
                                        // Downloads go by the chosen folder at once.
                                        STL.ClassData.SetTileCacheFolder(folder);
                                        DrawingSequence?.FileSave();
                                        await MainWindow.Object.RedrawAllAsync();
                                        update = true;
                                    }
                                }
                                else
                                    STL.MB.OK(this, $"Could not select the tile data source for the file type '{item.FileType}'.", "Could not open the 'Source' selector");
                            }
                        }
                    }
                }
            }

            if (!update)
                return;

            // If the refresh throws, the error is shown and two silent refreshes are tried. The
            // method then returns without running UpdateTable.
            try
            {
                dataGrid.Items.Refresh();
            }
            catch (Exception Exc)
            {
                STL.MB.OK(this, Exc.Message + "\r\n\r\nPlease try again.", "Could not update the 'Drawing Sequence' table");
                try
                {
                    dataGrid.Items.Refresh();
                }
                catch (Exception)
                {
                }
                try
                {
                    dataGrid.Items.Refresh();
                }
                catch (Exception)
                {
                }
                return;
            }

            await UpdateTable();
        }

        private async void OnDrawChecked(object c, RoutedEventArgs e)
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            await MainWindow.Object.RedrawAllAsync();
        }

        /// <summary>
        /// For a row whose file type is None, the TNF cell is disabled and its flag cleared, the
        /// same rule that UpdateTable keeps. A redraw follows only when that row is drawn.
        /// </summary>
        private async void OnTNFChecked(object sender, RoutedEventArgs e)
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            if (sender is DataGridCell cell)
            {
                STO.ClassDrawingSequenceItem item = cell.DataContext as STO.ClassDrawingSequenceItem;

                if (item != null)
                {
                    if (item.FileType == STO.FILETYPE.None)
                    {
                        cell.IsEnabled = false;

                        if (item.TNF)
                        {
                            item.TNF = false;
                            dataGrid.InvalidateVisual();
                        }

                        if (item.Draw)
                            await MainWindow.Object.RedrawAllAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one new row for each attribution whose name no row uses yet. New rows set only
        /// Name, so they need a file type and path before they can be drawn. Items are collected
        /// first and added in one pass, so the table is rebuilt once.
        /// </summary>
        private async void Options_AppendNew(object c, RoutedEventArgs e)
        {
            List<STO.ClassDrawingSequenceItem> items = new();

            // Find data sources not currently in the list.
            foreach (string key in STO.ClassDataProviderAttributions.List.Keys)
            {
                bool found = false;
                STO.ClassDataProviderAttributionItem Attribution = STO.ClassDataProviderAttributions.List[key];

                if (DrawingSequence != null)
                {
                    foreach (STO.ClassDrawingSequenceItem sequenceItem in DrawingSequence.ObservableCollection)
                    {
                        if (Attribution.Name == sequenceItem.Name)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    // This data source needs to be appended to the list.
                    STO.ClassDrawingSequenceItem item = new()
                        {
                            Name = Attribution.Name
                        };
                    items.Add(item);

                }
            }

            if (items.Count > 0)
            {
                if (DrawingSequence != null)
                {
                    foreach (STO.ClassDrawingSequenceItem item in items)
                    {
                        DrawingSequence.ObservableCollection.Add(item);
                    }

                    await UpdateTable();
                }
            }
        }

        /// <summary>
        /// Appends a fresh row with only the selected row's name, so one source can appear more
        /// than once with different settings. Nothing is copied except the name.
        /// </summary>
        private async void Options_PasteCopy(object c, RoutedEventArgs e)
        {
            STO.ClassDrawingSequenceItem item = (STO.ClassDrawingSequenceItem)dataGrid.SelectedItem;
            if (item == null)
            {
                STL.MB.OK(this, "Please select the row header of the entry you want to copy.", "Could not add an attribution copy");
                return;
            }

            if (DrawingSequence != null)
            {
                foreach (STO.ClassDrawingSequenceItem sequenceItem in DrawingSequence.ObservableCollection)
                {
                    if (sequenceItem.Name == item.Name)
                    {
                        STO.ClassDrawingSequenceItem newItem = new()
                        {
                            Name = sequenceItem.Name
                        };
                        DrawingSequence.ObservableCollection.Add(newItem);
                        await UpdateTable();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the row's name, file type and path, or "Undefined." when the path is blank, and
        /// removes the row only if the user confirms.
        /// </summary>
        private async void Options_DeleteSelection(object c, RoutedEventArgs e)
        {
            STO.ClassDrawingSequenceItem item = (STO.ClassDrawingSequenceItem)dataGrid.SelectedItem;
            if (item == null)
            {
                STL.MB.OK(this, "Please select the row header of the entry you want to delete.", "Could not delete an attribution copy");
                return;
            }

            if (DrawingSequence != null)
            {
                foreach (STO.ClassDrawingSequenceItem sequenceItem in DrawingSequence.ObservableCollection)
                {
                    // The row to delete is found by reference, so with duplicate paths the
                    // selected row is the one removed.
                    if (ReferenceEquals(sequenceItem, item))
                    {
                        string source = string.IsNullOrWhiteSpace(sequenceItem.FilePath) ? "Undefined." : sequenceItem.FilePath;
                        if (!STL.MB.Yes(this, $"Selected: '{sequenceItem.Name}'\r\n\r\nFile Type: '{sequenceItem.FileType}'\r\nPath: '{source}'\r\n\r\n" +
                                                   "Do you want to delete this item?", "Verify delete 'Drawing Sequence' item"))
                            return;

                        DrawingSequence.ObservableCollection.Remove(sequenceItem);
                        await UpdateTable();
                        return;
                    }
                }
            }
        }

        private void Options_ReloadSelection(object c, RoutedEventArgs e)
        {
            STO.ClassDrawingSequenceItem item = (STO.ClassDrawingSequenceItem)dataGrid.SelectedItem;
            if (item == null)
            {
                STL.MB.OK(this, "Please select the row header of the entry you want to delete.", "Could not delete an attribution copy");
                return;
            }
        }

        private async void Options_RecheckFilePaths(object c, RoutedEventArgs e)
        {
            await UpdateSourceStatus();
        }

        private async void Button_Redraw(object c, RoutedEventArgs e)
        {
            await MainWindow.Object.RedrawAsync();
        }

        /// <summary>
        /// Tracks visibility so handlers run while shown. Hide in Window_Closing moves the state to
        /// 'none', and showing the window again moves it to 'opened'.
        /// </summary>
        private void Window_IsVisibleChanged(object c, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                State = STATE.opened;
            }
            else
            {
                State = STATE.none;
            }
        }

        private void Window_SizeChanged(object c, SizeChangedEventArgs e)
        {
            if (State == STATE.opening || State == STATE.closing)
                return;

            SetTableSize();
        }

        /// <summary>
        /// Missing settings fall back to NaN. The position is then passed with the actual size to
        /// MoveInToDisplay, and its result becomes the new position.
        /// </summary>
        private async void Window_Loaded(object c, RoutedEventArgs e)
        {
            // Get the saved settings.
            try
            {
                settings.Load(STL.ClassSession.Current, "WndDrawingSequence");
            }
            catch (Exception Exc)
            {
                Log.Write(true, "@E36.004", "WndDrawingSequence.Window_Loaded: " + Exc.Message);
            }

            Top = settings.GetDouble("Top", double.NaN);
            Left = settings.GetDouble("Left", double.NaN);
            Width = settings.GetDouble("Width", double.NaN);
            Height = settings.GetDouble("Height", double.NaN);
            (Top, Left) = STL.ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

            dataGrid.Height = ActualHeight - (menuBar.ActualHeight + brStatus.ActualHeight + 44);

            SetTableSize();

            // State must be 'opened' before UpdateTable, which returns at once while the state is
            // 'opening'.
            State = STATE.opened;

            await UpdateTable();

            // Modified is cleared after the first table update, so changes made by that update are
            // not left marked as edits.
            if (DrawingSequence != null)
                DrawingSequence.Modified = false;
        }

        /// <summary>
        /// Close is always cancelled and the window is hidden. While visible, the save prompt and
        /// the settings save run in separate try blocks, so a failure in one does not skip the
        /// other. The main view is redrawn before hiding.
        /// </summary>
        private async void Window_Closing(object c, CancelEventArgs e)
        {
            e.Cancel = true;

            if (IsVisible)
            {
                try
                {
                    State = STATE.closing;
                    ShouldSave();
                }
                catch (Exception Exc)
                {
                    Log.Write(true, "@E36.005", "WndDrawingSequence.Window_Closing: " + Exc.Message);
                }
                try
                {
                    Save();
                }
                catch (Exception Exc)
                {
                    Log.Write(true, "@E36.006", "WndDrawingSequence.Window_Closing: " + Exc.Message);
                }
            }

            try
            {
                await MainWindow.Object.RedrawAllAsync();
            }
            catch (Exception Exc)
            {
                Log.Write(true, "@E36.007", "WndDrawingSequence.Window_Closing: " + Exc.Message);
            }

            Hide();
        }

        /// <summary>
        /// Fits the grid between the menu and status bar, or grows the window if the grid would
        /// fall below its MinHeight. Example: with an ActualHeight of 600, a menu of 20, a status
        /// bar of 24 and a MinHeight of 100, the fixed part is 90 and the grid gets 510. At an
        /// ActualHeight of 180, 90 is not less than 80, so Height becomes 190.
        /// </summary>
        private void SetTableSize()
        {
            double nonTableHeight = menuBar.ActualHeight + brStatus.ActualHeight + 46.0;

            double minimumTableHeight = dataGrid.MinHeight;

            if ((nonTableHeight) < (ActualHeight - minimumTableHeight))
                dataGrid.Height = ActualHeight - (nonTableHeight);
            else
                Height = (nonTableHeight) + minimumTableHeight;
            dataGrid.Width = ActualWidth - 18;

            // Updates the in-memory settings only; they reach disk through Save.
            settings.SetDouble("Height", ActualHeight);
            settings.SetDouble("Width", ActualWidth);
        }
        #endregion

        #region Trigger border placement

        private void Mouse_Enter(object c, MouseEventArgs _1)
        {
        }

        private void Mouse_Leave(object c, MouseEventArgs _1)
        {
        }
        #endregion

        #region Menus

        private void Files_Opening(object c, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Offers to save pending changes before replacing the sequence with a new one.
        /// </summary>
        private async void Files_New(object c, RoutedEventArgs e)
        {
            ShouldSave();

            if (DrawingSequence != null)
            {
                MainWindow.Object.DrawingSequence.FileNew();
                await UpdateTable();
            }
        }

        /// <summary>
        /// Offers to save, opens a sequence file, rebuilds the table and redraws the main view.
        /// </summary>
        private async void Files_Open(object c, RoutedEventArgs _1)
        {
            ShouldSave();

            if (DrawingSequence != null)
            {
                MainWindow.Object.DrawingSequence.FileOpen(this);
                await UpdateTable();
                await MainWindow.Object.RedrawAsync();
            }
        }

        private void Files_Save(object c, RoutedEventArgs _1)
        {
            if (DrawingSequence != null)
                MainWindow.Object.DrawingSequence.FileSave();
        }

        private void Files_SaveAs(object c, RoutedEventArgs _1)
        {
            if (DrawingSequence != null)
                MainWindow.Object.DrawingSequence.FileSaveAs();
        }

        /// <summary>
        /// Sets the status text directly, because no table update runs after the close.
        /// </summary>
        private void Files_Close(object c, RoutedEventArgs _1)
        {
            if (DrawingSequence != null)
            {
                MainWindow.Object.DrawingSequence.FileClose();
                tbStatus.Text = "There are no sources available to display.";
            }
        }

        private void Files_Export(object c, RoutedEventArgs _1)
        {
            if (DrawingSequence != null)
                MainWindow.Object.DrawingSequence.FileExport();
        }

        /// <summary>
        /// Recolours the rows after the import finishes; TNF flags are not normalised here as in
        /// UpdateTable.
        /// </summary>
        private async void Files_Import(object c, RoutedEventArgs _1)
        {
            if (DrawingSequence != null)
            {
                await MainWindow.Object.DrawingSequence.FileImport(this);
                await UpdateSourceStatus();
            }
        }

        /// <summary>
        /// Writes the current window bounds without closing the window.
        /// </summary>
        private void Files_SaveSettings(object c, RoutedEventArgs e)
        {
            Save();
        }
        #endregion
    }
}
