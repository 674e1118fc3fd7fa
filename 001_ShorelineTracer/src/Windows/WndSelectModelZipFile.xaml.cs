/*
 * A WPF dialog that lets the user pick one model zip file from a list that the caller builds
 * before showing it. The caller fills LBZipFiles with ListBoxItems whose Tag holds a file path,
 * and sets MacroModelClassFolder; on load these items are moved into the visible list and the
 * prompt wording follows the current model type. Confirming an item whose path exists registers it
 * as the model zip, tells the main window, marks the session data as modified and saves it, then
 * closes with DialogResult true. F1 opens help and Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Configuration;
using System.ComponentModel;

using System.IO;

namespace Shoreline_Tracer.Windows
{
    public partial class WndSelectModelZipFile : Window
    {
        private readonly Shoreline_Tracer_Library.ClassLog Log = new("WndSelectModelZipFile");
        public string MacroModelClassFolder { get; set; } = "Undefine Model-Class folder";

        /// <summary>
        /// Holding list filled by the caller before the window loads; each item's Tag must be a
        /// path string, and the list is left empty once Window_Loaded has run.
        /// </summary>
        public ListBox LBZipFiles { get; set; } = new ListBox();

        protected Settings DefaultSettings = new();

        public WndSelectModelZipFile()
        { 
            this.InitializeComponent();
        }
        // =======    Keyboard_PreviewKeyDown   ==========
        private void Keyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)                    // Help
                {
                    Classes.ClassHelp.Show("WndSelectModelZipFile");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E61.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }
        // =======    ListBox SelectionChanged   ==========
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             // SelectedIndex is -1 when nothing is selected, so Select can only be pressed once
             // there is a selection.
             bnSelect.IsEnabled = this.lbZipFiles.SelectedIndex > -1;
        }
        // =======    Button Select   ==========
        private async void Button_Select(object sender, RoutedEventArgs e)
        {
            if(this.lbZipFiles.SelectedItem != null)
            {
                ListBoxItem? selectedItem = this.lbZipFiles.SelectedItem as ListBoxItem;
                if (selectedItem != null)
                {
                    // The Tag is cast to string, so it must hold a path; if the file no longer
                    // exists nothing happens and the dialog stays open.
                    if(selectedItem != null && selectedItem.Tag != null && File.Exists((string)selectedItem.Tag))
                    {
                        string selectedFile = (string)selectedItem.Tag;
                        if (File.Exists(selectedFile))
                        {   Shoreline_Tracer_Library.ClassModels.SetModelZipFile(selectedFile);
                            MainWindow.Object.ZipFileChanged();
                            MainWindow.Object.ClassDataChanged();
                            // The data is flagged as modified before the save call; a failed save
                            // is only logged, and the dialog still closes with a true result.
                            Shoreline_Tracer_Library.ClassData.IsModified = true;
                            try
                            {   await Shoreline_Tracer_Library.ClassData.Save(Shoreline_Tracer_Library.ClassSchedules.GetSessionDataFile());
                            }
                            catch (Exception err)
                            {   Log.Write(true, "@E61.002", err.Message);
                            }
                            this.DialogResult = true;
                            this.Close();
                        }
                    }
                }
            }
        }
        // =======    Button Cancel   ==========
        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        // =======    VISIBILITY CHANGED   =======
        private void Window_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        // =======   WINDOW CLOSING   =======
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
        // =======    WINDOW LOADED   =======
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {   // Display Macro-Model-Class folder
            this.tbMacroModelClass.Text = this.MacroModelClassFolder;
            if (Shoreline_Tracer_Library.ClassModels.TypeModel == Shoreline_Tracer_Library.TypeModel.Macro)
                this.tbSelectText.Text = "Select the 'Macro-Model' zip-file:";
            else
                this.tbSelectText.Text = "Select the 'Micro-Model' zip-file:";
            // move list of zip files to display
            this.lbZipFiles.Items.Clear();
            // Each item is removed from the holding list before it is added to the visible one,
            // because a WPF element can have only one logical parent, and adding it while it still
            // belongs to LBZipFiles would throw.
            while (this.LBZipFiles.Items.Count > 0)
            {   ListBoxItem item = (ListBoxItem)this.LBZipFiles.Items[0];
                this.LBZipFiles.Items.RemoveAt(0);
                this.lbZipFiles.Items.Add(item);
            }
        }
        // =============   SETTINGS   ==============
        protected sealed class Settings : ApplicationSettingsBase
        {
            /// <summary>
            /// The default is given as the enum name text, which is turned into a
            /// WindowStartupLocation value when the setting is first read.
            /// </summary>
            [UserScopedSetting, DefaultSettingValue(nameof(WindowStartupLocation.CenterOwner))]
            public WindowStartupLocation StartupLocation
            {
                get => (WindowStartupLocation)this[nameof(this.StartupLocation)];
                set => this[nameof(this.StartupLocation)] = value;
            }

            /// <summary>
            /// Top and Left start at 0 when nothing has been stored yet.
            /// </summary>
            [UserScopedSetting, DefaultSettingValue("0")]
            public Double Top { get => (double)this[nameof(this.Top)]; set => this[nameof(this.Top)] = value; }

            [UserScopedSetting, DefaultSettingValue("0")]
            public Double Left { get => (double)this[nameof(this.Left)]; set => this[nameof(this.Left)] = value;  }
        }
    }
}
