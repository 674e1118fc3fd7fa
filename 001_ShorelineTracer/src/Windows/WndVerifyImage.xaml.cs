/*
 * Hosts a review pause with Accept, Skip and Next buttons, and the caller reads the chosen outcome
 * from Status. SetMode opens a pause as Waiting with all three buttons enabled. Each button stores
 * its own status and calls Wait to disable them, and the Close button sets Closed. Closing only
 * hides the window and saves its position as user settings, which Window_Loaded restores and
 * passes to ClassGlobal.MoveInToDisplay. Pressing Z opens the help topic.
 */
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.Configuration;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;

namespace Shoreline_Tracer.Windows
{
    public partial class WndVerifyImage
    {
        private readonly ClassLog Log = new("WndVerifyImage");
        
        public VerifyImageStatus Status { get; private set; } = VerifyImageStatus.Closed;

        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting()]
            [DefaultSettingValue("CenterScreen")]
            public WindowStartupLocation StartupLocation { get { return (WindowStartupLocation)this[nameof(StartupLocation)]; } set { this[nameof(StartupLocation)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Top { get { return (double)this[nameof(Top)]; } set { this[nameof(Top)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("4")]
            public double Left { get { return (double)this[nameof(Left)]; } set { this[nameof(Left)] = value; } }
        }

        public WndVerifyImage()
        {
            InitializeComponent();
        }

        public void SetMode(bool Save)
        {
            // All three buttons are enabled together, and each handler calls Wait, so exactly one
            // choice ends the pause.
            Status = VerifyImageStatus.Waiting;
            bnAccept.IsEnabled = true;
            bnSkip.IsEnabled = true;
            bnNext.IsEnabled = true;
            if (Save)
                tbStatus.Text = "Pre-save pause - review image";
            else
                tbStatus.Text = "Post-save pause - review image";
        }

        public void Wait()
        {
            tbStatus.Text = "Ready and waiting . . .";
            bnAccept.IsEnabled = false;
            bnSkip.IsEnabled = false;
            bnNext.IsEnabled = false;
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Z)
                {
                    ClassHelp.Show("WndVerifyImage");
                    e.Handled = true;
                }
            }
            catch (Exception exc)
            {
                Log.Write("Keyboard_PreviewKeyDown: " + exc.Message);
            }
        }

        private void Button_Accept(object c, RoutedEventArgs _1)
        {
            Status = VerifyImageStatus.Accept;
            Wait();
        }

        private void Button_Skip(object c, RoutedEventArgs _1)
        {
            Status = VerifyImageStatus.Skip;
            Wait();
        }

        private void Button_Next(object c, RoutedEventArgs _1)
        {
            Status = VerifyImageStatus.Next;
            Wait();
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            // Close raises Window_Closing, which hides the window instead; Status is set first, so
            // it stays Closed.
            Status = VerifyImageStatus.Closed;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            // Only a pause with no choice becomes Closed; an Accept, Skip or Next already set
            // survives the hide.
            if (Status == VerifyImageStatus.Waiting)
                Status = VerifyImageStatus.Closed;

            // StartupLocation becomes Manual so the next load uses the saved position instead of
            // CenterScreen. The window is set back to Normal before Left and Top are read.
            DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
            WindowState = WindowState.Normal;
            DefaultSettings.Left = Left;
            DefaultSettings.Top = Top;

            DefaultSettings.Save();
            Hide();
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            // Reload reads the last saved values, or the defaults of 4, 4 and CenterScreen if none
            // were saved.
            DefaultSettings.Reload();

            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;

            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

            // Top and Left were already replaced by the pair ClassGlobal.MoveInToDisplay returns
            // for the current size, and the saved startup location is applied last.
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }
    }
}
