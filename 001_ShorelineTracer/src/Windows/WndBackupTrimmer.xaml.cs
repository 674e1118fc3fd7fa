/*
 * Lists the backups of the shoreline csv-file that sit in its folder, newest first, with those
 * beyond the kept maximum already selected, and deletes the selected ones on request.
 * Window_Loaded fills the list box once and keeps each backup's full path in the item's Tag. The
 * selection handler keeps the delete button's state and count in step with the selection.
 * Button_Delete deletes files and removes their items one by one, stopping at the first failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndBackupTrimmer.xaml: deletes the backups of the shoreline csv-file
    /// beyond the maximum number kept.
    /// </summary>
    public partial class WndBackupTrimmer : Window
    {
        private readonly ClassLog Log = new("WndBackupTrimmer");

        public WndBackupTrimmer()
        {
            InitializeComponent();
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Escape closes the window and F1 opens this window's help; both mark the key handled
            // so it goes no further.
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                ClassHelp.Show(nameof(WndBackupTrimmer));
                e.Handled = true;
            }
        }

        /// <summary>
        /// The backups sit beside the csv-file as "name yyyy-MM-dd HH-mm-ss.bak", so their names
        /// sort by age. They are listed newest first, and those beyond ClassData.MaximumBackups
        /// come selected for deletion.
        /// </summary>
        private void Window_Loaded(object c, RoutedEventArgs _)
        {
            string file = ClassShorelineTrace.ShorelineFile;
            string? folder = Path.GetDirectoryName(file);
            if (!Directory.Exists(folder))
            {
                tbStatus.Text = "Could not find the shoreline csv-file folder.";
                return;
            }
            // The pattern matches only "name *.bak" files in the csv-file's folder, and a
            // descending ordinal, case-insensitive sort puts the newest name first.
            string[] backups = Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(file) + " *.bak").OrderDescending(StringComparer.OrdinalIgnoreCase).ToArray();
            for (int i = 0; i < backups.Length; i++)
            {
                // Example: with MaximumBackups 3 and five backups, indexes 3 and 4, the two
                // oldest, start selected. Content shows only the file name, while Tag keeps the
                // full path for deletion.
                lbBackups.Items.Add(new ListBoxItem { Content = Path.GetFileName(backups[i]), Tag = backups[i], IsSelected = i >= ClassData.MaximumBackups });
            }
            tbStatus.Text = $"'{file}'\r\nBackups: {backups.Length}, maximum kept: {ClassData.MaximumBackups}.";
        }

        private void ListBox_SelectionChanged(object c, SelectionChangedEventArgs _)
        {
            bnDelete.IsEnabled = lbBackups.SelectedItems.Count > 0;
            bnDelete.Content = $"Delete {lbBackups.SelectedItems.Count}";
        }

        private void Button_Delete(object c, RoutedEventArgs _)
        {
            // The selection is copied with ToList because removing items changes SelectedItems
            // during the loop. Items deleted before a failure stay removed, and the failing item
            // stays listed.
            foreach (ListBoxItem item in lbBackups.SelectedItems.Cast<ListBoxItem>().ToList())
            {
                try
                {
                    File.Delete((string)item.Tag);
                    lbBackups.Items.Remove(item);
                }
                catch (Exception ex)
                {
                    Log.Write(true, "@E26.001", $"Button_Delete: {ex.Message}\r\n'{item.Tag}'");
                    MB.OK(this, ex.Message + $"\r\n'{item.Tag}'", "Could not delete the backup");
                    return;
                }
            }
        }

        private void Button_Close(object c, RoutedEventArgs _)
        {
            Close();
        }
    }
}
