using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using System.Windows.Input;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// The schedule's return-path form: creates the multi-shoreline shared return path and adds
    /// the shoreline closure lines on the plot. While it is shown the schedule's shorelines are
    /// drawn only when asked for.
    /// </summary>
    public partial class WndReturnPaths : Window
    {
        private readonly ClassLog Log = new("WndReturnPaths");

        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting()]
            [DefaultSettingValue("True")]
            public bool DrawScheduleShorelines { get { return (bool)this[nameof(DrawScheduleShorelines)]; } set { this[nameof(DrawScheduleShorelines)] = value; } }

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

        public WndReturnPaths()
        {
            InitializeComponent();
            xbDrawScheduleShorelines.IsChecked = DefaultSettings.DrawScheduleShorelines;
        }

        private async void CheckBox_DrawScheduleShorelines(object c, RoutedEventArgs _1)
        {
            DefaultSettings.DrawScheduleShorelines = xbDrawScheduleShorelines.IsChecked == true;
            await MainWindow.Object.RedrawAllAsync();
        }

        private async void Button_CreateSharedReturnPath(object c, RoutedEventArgs _1)
        {
            await MainWindow.Object.CreateSharedReturnPath();
        }

        private void Button_AddShorelineClosureLines(object c, RoutedEventArgs _1)
        {
            MainWindow.Object.AddShorelineClosureLines();
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndReturnPaths");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E53.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private async void Window_Closing(object c, CancelEventArgs e)
        {
            // The window is reused, so closing only hides it; the plot then draws the shorelines
            // again.
            e.Cancel = true;
            if (IsVisible)
            {
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
            Hide();
            await MainWindow.Object.RedrawAllAsync();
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
