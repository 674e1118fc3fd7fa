/*
 * Creates the macro-model reference images and keeps the two values typed for them, MinSteps and
 * StepSize, in user-scoped settings together with the window position. The constructor copies the
 * stored values into the text boxes. Each text-change handler writes a value back to the settings
 * object only when it parses within its range. The settings reach disk only when Window_Closing
 * hides a visible window. The create button hands the folder to the main window's
 * GetMacroModelImages and stays disabled until that call returns or fails, and Window_Loaded
 * restores the saved position.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Shows the status of the macro-model tracing and image creation, and creates the macro-model
    /// reference images: from the plot centre up the oriented shoreline, the minimum steps apart
    /// by the step-size.
    /// </summary>
    public partial class WndFindMacroModels : Window
    {
        private readonly ClassLog Log = new("WndFindMacroModels");

        protected Settings DefaultSettings = new();

        /// <summary>
        /// Each property is read and written under its own name, and until a value is saved the
        /// default strings apply: MinSteps reads 10, StepSize 16, Top and Left 0, and the startup
        /// location CenterOwner.
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting()]
            [DefaultSettingValue("10")]
            public byte MinSteps { get { return (byte)this[nameof(MinSteps)]; } set { this[nameof(MinSteps)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("16")]
            public byte StepSize { get { return (byte)this[nameof(StepSize)]; } set { this[nameof(StepSize)] = value; } }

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

        public WndFindMacroModels()
        {
            InitializeComponent();
            // Assigning Text raises the TextChanged handlers, which store the same value back in
            // the settings.
            tbMinSteps.Text = DefaultSettings.MinSteps.ToString();
            tbStepSize.Text = DefaultSettings.StepSize.ToString();
        }

        private async void Models_CreateReferenceImages(object c, RoutedEventArgs _1)
        {
            string folder = ClassModels.GetMacroModelReferenceImageFolder();
            // An empty or white-space folder ends here before the button is disabled, so no
            // directory is created.
            if (string.IsNullOrWhiteSpace(folder))
            {
                MB.OK(this, "The macro-model reference image folder is undefined.", "Could not create the macro-model reference images");
                return;
            }

            bnCreate.IsEnabled = false;
            try
            {
                ClassGlobal.CreateDirectory(folder);
                // The status reports the count of the collection the main window returned, for
                // example 'Created 12 reference images.'
                tbStatus.Text = $"Created {(await MainWindow.Object.GetMacroModelImages(folder)).Count} reference images.";
            }
            catch (Exception ex)
            {
                MB.OK(this, ex.Message, "Could not create the macro-model reference images");
            }
            // This line is reached after success and after a caught failure alike, so the button
            // is usable again either way.
            bnCreate.IsEnabled = true;
        }

        // The ranges are those the reference images are created with.
        private void TextBox_MinStepsChanged(object c, TextChangedEventArgs _1)
        {
            // The text is trimmed first. '8' parses but is below 10, and '300' does not fit a
            // byte, so both turn the box pink and leave the stored MinSteps at its last valid
            // value.
            bool valid = byte.TryParse(tbMinSteps.Text.Trim(), out byte value) && 10 <= value && value <= 32;
            if (valid) { DefaultSettings.MinSteps = value; }
            tbMinSteps.Background = valid ? null : Brushes.Pink;
        }

        private void TextBox_StepSizeChanged(object c, TextChangedEventArgs _1)
        {
            // The same rule applies with the range 4 to 32: '4' is stored, while '3' only turns
            // the box pink.
            bool valid = byte.TryParse(tbStepSize.Text.Trim(), out byte value) && 4 <= value && value <= 32;
            if (valid) { DefaultSettings.StepSize = value; }
            tbStepSize.Background = valid ? null : Brushes.Pink;
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndFindMacroModels");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E39.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            // The window is reused, so closing only hides it.
            e.Cancel = true;
            // Only a window that is visible when closing stores its position, and the pending
            // MinSteps and StepSize, with Save.
            if (IsVisible)
            {
                // Manual records that a saved position exists, replacing the CenterOwner default.
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
            Hide();
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }
    }
}
