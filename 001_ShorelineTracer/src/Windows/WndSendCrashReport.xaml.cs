/*
 * Shows a crash report text in a dialog owned by the main window and passes the user's choice
 * (Send, AlwaysSend or DontSend) to App Center Crashes before closing. Its size and position are
 * loaded from and saved to ClassSettings under "WndSendCrashReport", pulled back onto the screen
 * when shown, and the report viewer is resized to fill the height left over.
 */
using Microsoft.AppCenter.Crashes;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Math = System.Math;

namespace Shoreline_Tracer.Windows
{
	public partial class WndSendCrashReport : Window
	{
		private readonly ClassLog Log           = new("WndSendCrashReport");
		protected ClassSettings   settings      = new();

		public WndSendCrashReport(string reportText)
		{
			InitializeComponent();

			report.Text = reportText;

			// WPF refuses an Owner that has never been shown, so the main window is shown first.
			MainWindow.Object.Show();
			Owner = MainWindow.Object;
		}

		#region Window handlers
		private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
		{
			if (e.Key is Key.Escape)       // Cancels window
			{
				DialogResult = false;
				e.Handled    = true;
			}
			else if (e.Key is Key.F1)      // Shows help information
			{
				ClassHelp.Show("SendCrashReport");
				e.Handled = true;
			}
		}

		private void Result_SendItNow     (object c, RoutedEventArgs _1) { Crashes.NotifyUserConfirmation(UserConfirmation.Send);   Close(); }
		private void Report_AlwaysSend    (object c, RoutedEventArgs _1) { Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);   Close(); }
		private void Report_DoNotSend     (object c, RoutedEventArgs _1) { Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);   Close(); }
		private void Report_Help          (object c, RoutedEventArgs _1) { ClassHelp.Show("Microsoft App Center"); }
		#endregion

		#region Preserve window layout
		private void Window_Loaded        (object c, RoutedEventArgs _1)
		{
			try
			{
				settings.Load(ClassSession.Current, "WndSendCrashReport");
			}
			catch (Exception e)
			{ Log.Write(true, "@E63.001", "MainWindow.Window_Loaded: " + e.Message); }

			// NaN defaults leave size and position unset when nothing was saved, and
			// MoveInToDisplay then adjusts the result to the display.
			WindowStartupLocation = settings.GetWindowStartupLocation(WindowStartupLocation.CenterOwner);
			Height                = settings.GetDouble("Height", double.NaN);
			Width                 = settings.GetDouble("Width", double.NaN);
			Left                  = settings.GetDouble("Left", double.NaN);
			Top                   = settings.GetDouble("Top", double.NaN);
			(Top, Left)           = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
		}

		private void Window_Closing       (object c, CancelEventArgs e)
		{
			// Layout is saved only while the window is visible and ClassSession.Exists() is false.
			if(IsVisible && !ClassSession.Exists())
			{
				settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
				settings.SetWindowState(WindowState);

				// The state goes back to Normal so the bounds saved below are not those of a
				// maximized or minimized window.
				WindowState = WindowState.Normal;

				settings.SetDouble("Height", ActualHeight);
				settings.SetDouble("Width", ActualWidth);
				settings.SetDouble("Left", Left);
				settings.SetDouble("Top", Top);
				settings.Save();
			}
		}

		private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
		{
			if (IsVisible)
			{
				// Example: with Left at 5000, a working-area right edge of 1920 and a width of
				// 600, Left becomes 1920 - 100 = 1820, leaving 100 pixels visible.
				System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));

				if (Left < 0)
				{ Left = 0; }
				if (Left > workingArea.Right)
				{ Left = workingArea.Right - Math.Min(100, ActualWidth); }
				if (Top < 0)
				{ Top = 0; }
				if (Top > workingArea.Bottom)
				{ Top = workingArea.Bottom - Math.Min(100, ActualHeight); }
			}
		}

		/// <summary>
		/// Example: 600 - (120 + 40 + 71) gives 369; the result is clamped at 0.
		/// </summary>
		private void Window_SizeChanged   (object c, SizeChangedEventArgs _1)
		{  Viewer.Height = Math.Max(0, ActualHeight - (preface.ActualHeight + buttons.ActualHeight + 71)); }
		#endregion

		/// <summary>
		/// This runs on every close, including after a button handler has already sent its choice.
		/// </summary>
		private void Window_Closed(object? _1, EventArgs _2) { Crashes.NotifyUserConfirmation(UserConfirmation.DontSend); }
	}
}
