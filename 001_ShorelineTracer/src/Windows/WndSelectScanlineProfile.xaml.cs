/*
 * Lets the user pick a scan-line profile. On load it lists the profile files of the scan-line
 * folder, shows each by name and keeps its full path in the item's Tag, and preselects the profile
 * now in use. Select is enabled only while an item is selected. It returns that path in
 * SelectedScanlineFile with a true result, and Escape or Cancel ends with false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Shoreline_Tracer.Classes;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndSelectScanlineProfile.xaml: lists the '*.profile' files of the
    /// scan-line profile folder for the user to pick one.
    /// </summary>
    public partial class WndSelectScanlineProfile : Window
    {
        private readonly ClassLog Log = new("WndSelectScanlineProfile");

        /// <summary>
        /// The chosen profile file; set when the dialog closes with true.
        /// </summary>
        public string SelectedScanlineFile { get; private set; } = "";

        public WndSelectScanlineProfile()
        {
            InitializeComponent();
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            // Setting DialogResult ends the dialog, so Escape works like Cancel.
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                ClassHelp.Show(nameof(WndSelectScanlineProfile));
                e.Handled = true;
            }
        }

        /// <summary>
        /// The profile in use, if it is in the folder, comes selected.
        /// </summary>
        private void Window_Loaded(object c, RoutedEventArgs _)
        {
            string folder = ClassScanlines.GetScanlineFolder();
            tbFolder.Text = folder;
            // A missing folder replaces the shown path with a message and lists nothing.
            if (!Directory.Exists(folder))
            {
                tbFolder.Text = "Could not find the scan-line profile folder.";
                return;
            }
            try
            {
                foreach (string file in Directory.GetFiles(folder, "*.profile"))
                {
                    ListBoxItem item = new() { Content = Path.GetFileNameWithoutExtension(file), Tag = file };
                    lbProfiles.Items.Add(item);
                    // Full paths are compared without regard to case, and the selection this sets
                    // also enables Select through SelectionChanged.
                    if (string.Equals(file, ClassShorelineTracerData.ScanlineProfileFile, StringComparison.InvariantCultureIgnoreCase))
                    {
                        lbProfiles.SelectedItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while listing is only logged; items added before it stay in the list.
                Log.Write(true, "@E62.001", $"Window_Loaded: {ex.Message}\r\n'{folder}'");
            }
        }

        private void ListBox_SelectionChanged(object c, SelectionChangedEventArgs _)
        {
            bnSelect.IsEnabled = lbProfiles.SelectedItem is ListBoxItem;
        }

        private void Button_Select(object c, RoutedEventArgs _)
        {
            // The file is checked again because it may have gone since the list was filled; if it
            // has, nothing happens and the dialog stays open.
            if (lbProfiles.SelectedItem is ListBoxItem item && File.Exists((string)item.Tag))
            {
                SelectedScanlineFile = (string)item.Tag;
                DialogResult = true;
            }
        }

        private void Button_Cancel(object c, RoutedEventArgs _)
        {
            DialogResult = false;
        }
    }
}
