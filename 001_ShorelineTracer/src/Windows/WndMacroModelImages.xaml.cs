/*
 * Lists a macro-model's images in a window whose height and position are kept between runs. The
 * caller sets MacroModelName and ImageFilePaths before the window loads. Loaded then restores the
 * stored geometry and fills the list box with one Image for each readable file. Resizing keeps the
 * list box filling the space below the header. Closing stores the height and position and marks
 * the shared data as modified.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// WndMacroModelImages.xaml
    /// </summary>
    public partial class WndMacroModelImages : Window
    {
        private readonly ClassLog Log = new("WndMacroModelImages");
        /// <summary>
        /// Read only in Loaded, so changing it after the window has loaded does not update the
        /// display.
        /// </summary>
        public string MacroModelName = "Undefined Macro-Model.";
        /// <summary>
        /// When this is null or empty, Loaded leaves the list, count and name text untouched.
        /// </summary>
        public string[]? ImageFilePaths { get; set; }

        protected Settings DefaultSettings = new();
        protected sealed class Settings : System.Configuration.ApplicationSettingsBase
        {
            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation
            {
                get { return (WindowStartupLocation)this["StartupLocation"]; }
                set { this["StartupLocation"] = value; }
            }

            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("0")]
            public double Top
            {
                get { return (double)this["Top"]; }
                set { this["Top"] = value; }
            }

            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("0")]
            public double Left
            {
                get { return (double)this["Left"]; }
                set { this["Left"] = value; }
            }

            /// <summary>
            /// Height is the only size value stored; the width is not kept.
            /// </summary>
            [System.Configuration.UserScopedSetting]
            [System.Configuration.DefaultSettingValue("364")]
            public double Height
            {
                get { return (double)this["Height"]; }
                set { this["Height"] = value; }
            }
        }

        public WndMacroModelImages()
        {
            InitializeComponent();
            // Collapsed from the start; Loaded switches it to Hidden when there are images, and no
            // path in this code makes it visible.
            tbImageNotFound.Visibility = Visibility.Collapsed;
        }

        private void Keyboard_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Z)
                {
                    ClassHelp.Show("WndMacroModelImages");
                    e.Handled = true;
                }
            }
            catch (Exception err)
            {
                this.Log.Write(severity: true, "@E44.001", $"Keyboard_PreviewKeyDown: {err.Message}");
            }
        }

        private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
        {
        }

        private void Window_SizeChanged(object c, SizeChangedEventArgs _)
        {
            if (double.IsNaN(ActualHeight)) return;
            // The list box gets the window height minus the header height minus 60: a 400-high
            // window with a 40-high header gives 300. A negative result, as in a very short
            // window, is skipped and the old height is kept.
            var expression = ActualHeight - (header.ActualHeight + 60);
            if (expression < 0) return;
            lbImages.Height = expression;
            // UpdateLayout applies the new height at once rather than on the next layout pass.
            UpdateLayout();
        }

        private void Window_Closing(object c, System.ComponentModel.CancelEventArgs e)
        {
            if (IsVisible)
            {
                // The shared data is marked modified whenever the window was visible at close,
                // even if nothing in it changed.
                ClassData.IsModified = true;
                // Manual startup with the stored Height, Left and Top makes the next load place
                // the window where it was closed.
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                WindowState = WindowState.Normal;
                DefaultSettings.Height = ActualHeight;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
        }

        private void Window_Loaded(object c, RoutedEventArgs _)
        {
            // The wait cursor stays up while all files are decoded. If restoring the geometry
            // fails, the error is logged and the images still load.
            Cursor = Cursors.Wait;
            try
            {
                DefaultSettings.Reload();
                Height = DefaultSettings.Height;
                Left = DefaultSettings.Left;
                Top = DefaultSettings.Top;
                (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
                WindowStartupLocation = DefaultSettings.StartupLocation;
            }
            catch (Exception err)
            {
                Log.Write(severity: true, "@E44.002", $"MainWindow.Window_Loaded: {err.Message}");
            }

            if (ImageFilePaths != null && ImageFilePaths.Length > 0)
            {
                // The count is the number of paths, not of decoded images: three paths give
                // "Images 3" even if one of them fails to load.
                tbImages.Text = $"Images {ImageFilePaths.Length}";
                tbImageNotFound.Visibility = Visibility.Hidden;
                // An empty or whitespace-only name is replaced with a fixed placeholder text.
                if (string.IsNullOrWhiteSpace(MacroModelName))
                {
                    tbMacroModelName.Text = "Undefined macro-model.";
                }
                else
                {
                    tbMacroModelName.Text = MacroModelName;
                }
                // Clearing first keeps a repeated load from adding duplicate entries.
                lbImages.Items.Clear(); // clean'n'reset ListBox

                // Each file is decoded in full at load with the image cache ignored. The file is
                // then not held open, and edits to it on disk are picked up. A file that cannot be
                // read, or a path that is not an absolute URI, is logged and left out of the list.
                foreach (string path in ImageFilePaths)
                {
                    try
                    {
                    System.Windows.Media.Imaging.BitmapImage bitmapImage = new();
                    bitmapImage.BeginInit();
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = new Uri(path);
                    bitmapImage.EndInit();

                    // Each list entry is its own Image control wrapping the decoded bitmap.
                    Image image = new()
                    {
                        Source = bitmapImage,
                    };
                    lbImages.Items.Add(image);
                    }
                    catch (Exception err)
                    {
                        Log.Write(severity: true, "@E44.003", $"MainWindow.Window_Loaded: {path}: {err.Message}");
                    }
                }
            }
            Cursor = Cursors.Arrow;
        }
    }
}
