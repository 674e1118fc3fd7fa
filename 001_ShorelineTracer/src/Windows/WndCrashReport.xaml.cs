/*
 * Code-behind for a dialog that asks whether crash and exception reports may be sent to Microsoft
 * App Center. The constructor fills the explanation text and ties the dialog to the main window.
 * The buttons and the Escape key set DialogResult, and that result closes the dialog. On load, the
 * saved position is restored, and each time the dialog becomes visible it is pulled back inside
 * the working area. Closing writes the window bounds to settings only when no session exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using global::Microsoft.AppCenter.Crashes;
using global::Shoreline_Tracer.Classes;
using global::Shoreline_Tracer_Library;
using Forms = global::System.Windows.Forms;

namespace Shoreline_Tracer.Windows
{
	/// <summary>
	/// Interaction logic for WndCrashReport.xaml
	/// </summary>
	public partial class WndCrashReport : Window
	{
		// Private objects
		private readonly ClassLog Log = new ClassLog("WndCrashReport");

		// Protected
		protected ClassSettings settings = new();

		public WndCrashReport()
		{ 
			InitializeComponent();
			report.Text =
				"Required for diagnostic purposes.\r\n" +
				"\r\n" +
				"The Shoreline Tracer application will send program crash\r\n" +
				"and exception reports to the \"Microsoft App Center\".\r\n" +
				"The reports to not send any personal information.\r\n" +
				"\r\n" +
				"Select:\r\n" +
				"\r\n" +
				" 'Help' for information about the Microsoft App Center.\r\n" +
				"\r\n" +
				" 'OK to send' to allow the application to send reports.\r\n" +
				"\r\n" +
				" 'Do not send', Close, or [X] to exit the application.";
		
			// This is necessary to debug when issued from
			// the Visual Studio debug window
			MainWindow.Object.Show();
			// WPF throws if Owner is set to a window that has never been shown, so the main window
			// is shown first.
			Owner = MainWindow.Object;
		}

		private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Escape:
					// Cancel program
					DialogResult = false;
					// Marking the key handled stops Escape or F1 from being processed any further.
					e.Handled = true;
					break;
				case Key.F1:
					ClassHelp.Show("SendCrashReport");
					e.Handled = true;
					break;
			}
		}
		
		private void Result_OkToSend(object c, RoutedEventArgs _1)
		{
			DialogResult = true;
			Close();
		}
		
		private void Report_DoNotSend(object c, RoutedEventArgs _1)
		{
			DialogResult = false;
			Close();
		}
		
		private void Report_Help(object c, RoutedEventArgs _1)
		{
			ClassHelp.Show("Microsoft App Center");
		}

		private void Window_Loaded(object c, RoutedEventArgs _1)
		{
			try
			{ settings.Load(ClassSession.Current, "WndCrashReport"); }
			catch (Exception e)
			{
				Log.Write(
					true,
					"@E31.001",
					"MainWindow.Window_Loaded: " + e.Message);
			}
			// NaN is the fallback when nothing was saved, which leaves placement to WPF.
			Left = settings.GetDouble("Left", double.NaN);
			Top = settings.GetDouble("Top", double.NaN);

			(Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
		}

		private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
		{
			if (IsVisible)
			{
				// Working area of the screen that contains the point (10, 10).
				var WorkingRect = Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));
				if (Left < 0) Left = 0;
				// For example, with Right 1920 and width 400, Left becomes 1820, leaving 100
				// pixels on screen.
				if (Left > WorkingRect.Right) Left = WorkingRect.Right - Math.Min(100, ActualWidth);
				if (Top < 0) Top = 0;
				if (Top > WorkingRect.Bottom) Top = WorkingRect.Bottom - Math.Min(100, ActualHeight);
			}
		}

		private void Window_Closing(object c, CancelEventArgs e)
		{
			// Bounds are stored only while the dialog is visible and no session exists.
			if (IsVisible && !ClassSession.Exists())
			{
				settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
				settings.SetWindowState(WindowState);
				// The window state is recorded before the window is reset to Normal and its bounds
				// are written.
				WindowState = WindowState.Normal;

				settings.SetDouble("Height", ActualHeight);
				settings.SetDouble("Width", ActualWidth);
				settings.SetDouble("Left", Left);
				settings.SetDouble("Top", Top);
				settings.Save();
			}
		}

		private void Window_Closed(object c, EventArgs _1)
		{
			Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);
		}
	}
}
