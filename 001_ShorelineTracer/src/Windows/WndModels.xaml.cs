using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The Models menu's window: selects the tile scale, the scan size 'W#H#', the scan mode
    /// WL or WSL and the macro- or micro-model, that is the model folder
    /// '{model class}\Z{scale}\W{w}H{h}\{WL|WSL}' the trainer and the classifier work in.
    /// </summary>
    public partial class WndModels : Window
    {
        private readonly ClassLog Log = new("WndModels");

        // Set while the controls are filled from ClassData, so their handlers do not write back.
        private bool isUpdating;

        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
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

        public WndModels()
        {
            InitializeComponent();
            InitializeTileScales();
        }

        /// <summary>
        /// Lists the tile scales a model folder 'Z{scale}' can name, 0 to MaxScale as the main
        /// window's download zoom boxes list them, and selects the current one.
        /// </summary>
        public void InitializeTileScales()
        {
            isUpdating = true;
            cbTileScale.Items.Clear();
            for (byte scale = 0; scale <= ClassMercatorProjection.MaxScale; scale++) cbTileScale.Items.Add(scale);
            cbTileScale.SelectedItem = ClassData.TileScale;
            isUpdating = false;
        }

        /// <summary>
        /// Brings every model window up to date with the current model data.
        /// </summary>
        public void InitializeAllWindows()
        {
            MainWindow.Object.ModelSizeChanged();
            MainWindow.Object.ClassDataChanged();
            MainWindow.Object.ZipFileChanged();
        }

        /// <summary>
        /// The model classes are the folders of 'Model-Classes' and the scan sizes the 'W#H#'
        /// folders of the model class, so they are listed again.
        /// </summary>
        public void TheModelClassChanged()
        {
            isUpdating = true;
            cbModelClass.Items.Clear();
            string classesFolder = ClassModels.GetMacroModelClassesFolder();
            if (Directory.Exists(classesFolder))
            {
                foreach (string folder in Directory.GetDirectories(classesFolder)) { cbModelClass.Items.Add(Path.GetFileName(folder)); }
            }
            cbModelClass.SelectedItem = Path.GetFileName(ClassModels.GetMacroModelClassFolder());
            cbTileScale.SelectedItem = ClassData.TileScale;
            cbScanSize.Items.Clear();
            string tileScaleFolder = ClassData.GetTileScaleFolder();
            if (Directory.Exists(tileScaleFolder))
            {
                foreach (string folder in Directory.GetDirectories(tileScaleFolder, "W*H*"))
                {
                    cbScanSize.Items.Add(Path.GetFileName(folder));
                }
            }
            string scanSize = $"W{ClassData.ScanWidth}H{ClassData.ScanHeight}";
            cbScanSize.SelectedItem = cbScanSize.Items.Contains(scanSize) ? scanSize : null;
            // Without a listed size the box keeps the size typed for new model folders.
            if (cbScanSize.SelectedItem is not null) tbScanSize.Text = scanSize;
            isUpdating = false;

            UpdateTheModelRadioButtons();
        }

        public void ClearModel()
        {
            tbZipFile.Text = "The model zip-file is undefined.";
            tbZipFile.Background = Brushes.Pink;
        }

        public void UpdateModel()
        {
            string zip = ClassModels.GetModelZipFile();
            if (!File.Exists(zip)) { ClearModel(); return; }
            tbZipFile.Text = zip;
            tbZipFile.Background = null;
        }

        public void ClassDataChanged()
        {
            TheModelClassChanged();
            UpdateModel();
        }

        /// <summary>
        /// The trainer can train the selected model once the folder its training images go to
        /// exists: the tile-scale folder for the macro-model, the scan-mode folder for a micro-model.
        /// </summary>
        public bool CanTrainModel()
        {
            if (ClassModels.TypeModel == TypeModel.Macro) return Directory.Exists(ClassData.GetTileScaleFolder());
            return Directory.Exists(ClassData.GetScanModeFolder());
        }

        /// <summary>
        /// A micro-model can be chosen where the scan-size folder exists; a scan mode always, as
        /// Button_CreateModelFolders creates its folder. The checked buttons show the current scan
        /// mode and model type.
        /// </summary>
        public void UpdateTheModelRadioButtons()
        {
            isUpdating = true;
            string scanSizeFolder = ClassData.GetScanSizeFolder();
            bool scanSizeExists = Directory.Exists(scanSizeFolder);

            rbScanWL.IsChecked = ClassData.ScanMode == SCANMODE.WL;
            rbScanWSL.IsChecked = ClassData.ScanMode == SCANMODE.WSL;

            rbMicroModel.IsEnabled = scanSizeExists;
            rbMacroModel.IsChecked = ClassModels.TypeModel == TypeModel.Macro;
            rbMicroModel.IsChecked = ClassModels.TypeModel == TypeModel.Micro;
            isUpdating = false;
        }

        /// <summary>
        /// Selects the scan size 'W{w}H{h}', adding it to the list when its folder is new.
        /// </summary>
        public void ModelScanSizeChanged(string scanSize)
        {
            if (!cbScanSize.Items.Contains(scanSize)) cbScanSize.Items.Add(scanSize);
            cbScanSize.SelectedItem = scanSize;
        }

        /// <summary>
        /// Selects the model class '{Doc}\Model-Classes\{class}'; the zip-files of another class
        /// do not belong to it, so both are cleared.
        /// </summary>
        private void ComboBox_ModelClassChanged(object c, SelectionChangedEventArgs _1)
        {
            if (isUpdating || cbModelClass.SelectedItem is not string modelClass) return;

            ClassModels.SelectedMacroModelClassFolder = $"{ClassModels.GetMacroModelClassesFolder()}\\{modelClass}";
            ClassModels.MacroModelZipFile = ClassModels.MicroModelZipFile = "";
            MainWindow.Object.UpdateUndefinedModelZipFileChange();
            MainWindow.Object.TheModelClassChanged();
        }

        private void ComboBox_TileScaleChanged(object c, SelectionChangedEventArgs _1)
        {
            if (isUpdating || cbTileScale.SelectedItem is not byte scale) return;

            ClassData.SetTileScale(scale);
            MainWindow.Object.ClassDataChanged();
            MainWindow.Object.UpdateTrainerClassifierMenus();
        }

        private void ComboBox_ScanSizeChanged(object c, SelectionChangedEventArgs _1)
        {
            if (isUpdating || cbScanSize.SelectedItem is not string scanSize) return;

            if (SetScanSize(scanSize))
            {
                tbScanSize.Text = scanSize;
                MainWindow.Object.ClassDataChanged();
                MainWindow.Object.UpdateTrainerClassifierMenus();
            }
        }

        /// <summary>
        /// Sets the scan size a 'W#H#' folder name gives, "W32H24" width 32 and height 24; false
        /// when the text is no such name or the size is outside the limits SetScanSize keeps.
        /// </summary>
        private static bool SetScanSize(string scanSize)
        {
            int h = scanSize.IndexOf('H');
            return h > 1 && short.TryParse(scanSize[1..h], out short width) && short.TryParse(scanSize[(h + 1)..], out short height) && ClassData.SetScanSize(width, height);
        }

        /// <summary>
        /// Defines the model: the class named in the new model-class box, or else the selected one,
        /// and below it the folders of the selected tile scale, the scan size in the scan-size box
        /// and the scan mode, created where missing. The zip-files of another class do not belong
        /// to it, so they are cleared as when a class is selected.
        /// </summary>
        private void Button_CreateModelFolders(object c, RoutedEventArgs _1)
        {
            try
            {
                if (!SetScanSize(tbScanSize.Text.Trim()))
                {
                    MB.OK(this, $"Expected a scan size from 'W{ClassData.MinScanSize}H{ClassData.MinScanSize}' to 'W{ClassData.MaxScanSize}H{ClassData.MaxScanSize}': '{tbScanSize.Text}'", "Could not create the model folders");
                    return;
                }
                string classFolder = ClassModels.GetMacroModelClassFolder();
                _ = ClassModels.CreateModelFolders(string.IsNullOrWhiteSpace(tbNewModelClass.Text) ? cbModelClass.SelectedItem as string : tbNewModelClass.Text);
                if (ClassModels.GetMacroModelClassFolder() != classFolder) ClassModels.MacroModelZipFile = ClassModels.MicroModelZipFile = "";
                tbNewModelClass.Text = "";
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E45.003", ex.Message);
                MB.OK(this, ex.Message, "Could not create the model folders");
            }
            MainWindow.Object.TheModelClassChanged();
            MainWindow.Object.ClassDataChanged();
            MainWindow.Object.ZipFileChanged();
        }

        /// <summary>
        /// Makes the model class' example image: the shoreline clicked in the plot, centred and
        /// oriented, is written to the class' tile-scale folder for the macro-model images view.
        /// </summary>
        private async void Button_CreateMacroModelImage(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.CreateMacroModelImage();
        }

        private void RadioButton_ScanModeChanged(object c, RoutedEventArgs _1)
        {
            if (isUpdating) return;

            ClassData.ScanMode = rbScanWSL.IsChecked == true ? SCANMODE.WSL : SCANMODE.WL;
            ClassData.IsModified = true;
            MainWindow.Object.ClassDataChanged();
            MainWindow.Object.UpdateTrainerClassifierMenus();
        }

        private void RadioButton_ModelTypeChanged(object c, RoutedEventArgs _1)
        {
            if (isUpdating) return;

            ClassModels.TypeModel = rbMacroModel.IsChecked == true ? TypeModel.Macro : TypeModel.Micro;
            ClassData.IsModified = true;
            MainWindow.Object.ModelSizeChanged();
            MainWindow.Object.ZipFileChanged();
        }

        /// <summary>
        /// Lists the zip-files of the model type in use, macro-models in the tile-scale folder's
        /// 'Models' folders and micro-models below the scan-mode folder, for the user to pick one.
        /// </summary>
        private void Button_SelectModelZipFile(object c, RoutedEventArgs _1)
        {
            try
            {
                bool isMacro = ClassModels.TypeModel == TypeModel.Macro;
                string folder = isMacro ? ClassModels.GetMacroModelFolder() : ClassData.GetScanModeFolder();
                WndSelectModelZipFile wnd = new() { Owner = this, MacroModelClassFolder = ClassModels.GetMacroModelClassFolder() };
                if (Directory.Exists(folder))
                {
                    foreach (string modelsFolder in isMacro ? Directory.GetDirectories(folder, "Models *") : new[] { folder })
                    {
                        foreach (string zip in Directory.GetFiles(modelsFolder, "*.zip", isMacro ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories))
                        {
                            wnd.LBZipFiles.Items.Add(new ListBoxItem { Content = Path.GetFileName(zip), Tag = zip });
                        }
                    }
                }
                _ = wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E45.002", ex.Message);
                MB.OK(this, ex.Message, "Could not select the model zip-file");
            }
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndModels");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E45.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_FindMacroModels(object c, RoutedEventArgs _1)
        {
            MainWindow.Object.WndFindMacroModels.Show();
            MainWindow.Object.WndFindMacroModels.Activate();
        }

        private void Button_FindMicroModels(object c, RoutedEventArgs _1)
        {
            MainWindow.Object.WndFindMicroModels.Show();
            MainWindow.Object.WndFindMicroModels.Activate();
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            // The window is reused, so closing only hides it.
            e.Cancel = true;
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
            DefaultSettings.Reload();

            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;

            ClassDataChanged();
        }
    }
}
