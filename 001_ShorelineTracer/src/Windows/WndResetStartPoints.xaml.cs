/*
 * Lists session names and starts a start-point reset for whichever one the user selects, by
 * calling MainWindow.Object.WndSchedules.ResetStartPoint with that name. A text box sets the plot
 * scale for resets: it applies a valid value to the main window through SetPlotScale and stores it
 * in ClassData.StartPointResetPlotScale. A user-scoped Settings object holds that scale, two check
 * box choices and the window's geometry. The object is reloaded into the controls on every show
 * and saved when the user closes the window, which only hides it.
 */
using static Shoreline_Tracer_Library.ClassGlobal;
using Shoreline_Tracer_Library;
using Shoreline_Tracer.Classes;
using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Configuration;

namespace Shoreline_Tracer.Windows
{
	/// <summary>
	/// Interaction logic for ResetStartPoints.xaml
	/// </summary>
	public partial class WndResetStartPoints : Window
	{
		private readonly ClassLog Log = new("WndResetStartPoints");
		/// <summary>
		/// Defaults are a reset scale of 11, auto-select off, go-to-start-point on, and a 640 x 692
		/// window centred on its owner.
		/// </summary>
		protected sealed class Settings : ApplicationSettingsBase
		{
			[UserScopedSetting]
			[DefaultSettingValue("11")]
			public byte ResetScale {
				get {
					return (byte)this["ResetScale"];
				}
				set {
					this["ResetScale"] = value;
				}
			}
			[UserScopedSetting]
			[DefaultSettingValue("False")]
			public bool AutoSelectNext {
				get {
					return (bool)this["AutoSelectNext"];
				}
				set {
					this["AutoSelectNext"] = value;
				}
			}
			[UserScopedSetting]
			[DefaultSettingValue("True")]
			public bool GotoStartPoint {
				get {
					return (bool)this["GotoStartPoint"];
				}
				set {
					this["GotoStartPoint"] = value;
				}
			}
			[UserScopedSetting]
			[DefaultSettingValue("Normal")]
			public WindowState WindowState
			{
				get {
					return (WindowState)this["WindowState"];
				}
				set {
					this["WindowState"] = value;
				}
			}

			[UserScopedSetting]
			[DefaultSettingValue("CenterOwner")]
			public WindowStartupLocation StartupLocation
			{
				get {
					return (WindowStartupLocation)this["StartupLocation"];
				}
				set {
					this["StartupLocation"] = value;
				}
			}

			[UserScopedSetting]
			[DefaultSettingValue("4")]
			public double Top
			{
				get {
					return (double)this["Top"];
				}
				set {
					this["Top"] = value;
				}
			}

			[UserScopedSetting]
			[DefaultSettingValue("4")]
			public double Left
			{
				get {
					return (double)this["Left"];
				}
				set {
					this["Left"] = value;
				}
			}

			[UserScopedSetting]
			[DefaultSettingValue("640")]
			public double Width
			{
				get {
					return (double)this["Width"];
				}
				set {
					this["Width"] = value;
				}
			}

			[UserScopedSetting]
			[DefaultSettingValue("692")]
			public double Height
			{
				get {
					return (double)this["Height"];
				}
				set {
					this["Height"] = value;
				}
			}
		}
		// The default values for the settings are saved in %LOCALAPPDATA%\YMS\Shoreline Tracer.exe_Url_<hash>\<shoreline version>\user.config, created at the first run.	Each time the app loads, the default values are copied from here. Delete it to return files and app settings to defaults.
		protected Settings DefaultSettings = new();

		/// <summary>
		/// Set in Window_Loaded, so text written into the scale box before the window has loaded
		/// does not call SetPlotScale.
		/// </summary>
		private bool IsReady;
		public WndResetStartPoints()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Replaces the whole list, one ListViewItem per name in the given order;
		/// ListView_SelectionChanged reads the name back from Content.
		/// </summary>
		public void AddListViewItems(List<string> sessionNames)
		{
			listView.Items.Clear();
			foreach(string tag in sessionNames)
			{
				ListViewItem item = new ListViewItem() { Content = tag };
				listView.Items.Add(item);
			}
		}
		/// <summary>
		/// Always selects the first item, which raises ListView_SelectionChanged and so resets that
		/// session. If index 0 is already selected, no selection change fires and nothing is reset.
		/// </summary>
		public void SelectNextReset()
		{
			if(listView.Items.Count > 0)
				listView.SelectedIndex = 0;
		}

		/// <summary>
		/// These handlers only change the in-memory setting; it reaches disk through the Save in
		/// Window_Closing. The cast expects IsChecked to be true or false, since null would throw.
		/// </summary>
		private void CheckBox_AutoSelectNext(object c, RoutedEventArgs _)
		{
			DefaultSettings.AutoSelectNext = (bool)xbAutoSelectNext.IsChecked;
		}

		private void CheckBox_GoToStartPoint(object c, RoutedEventArgs _)
		{
			DefaultSettings.GotoStartPoint = (bool)xbGotoStartPoint.IsChecked;
		}

		private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
		{
			try
			{
				if(e.Key == Key.Z)
				{
					ClassHelp.Show("WndResetStartPoints");
					e.Handled = true;
					return;
				}
			}
			catch(Exception exc)
			{
				Log.Write(true, "@E50.001", $"Keyboard_PreviewKeyDown: " + exc.Message);
			}
		}

		private void ListView_SelectionChanged(object c, SelectionChangedEventArgs _)
		{
			if(listView.SelectedIndex > -1)
			{
				// Items are always the ListViewItems built by AddListViewItems, so the casts hold;
				// blank or whitespace-only names start no reset.
				string sessionName = (string)((ListViewItem)listView.SelectedItem).Content;
				if(!string.IsNullOrWhiteSpace(sessionName))
					MainWindow.Object.WndSchedules.ResetStartPoint(sessionName);
			}
		}

		/// <summary>
		/// Runs only after load and once the main window exists; the pink background set for
		/// invalid input is cleared on every edit.
		/// </summary>
		private async void TextBox_ResetScale(object c, TextChangedEventArgs _)
		{
			if(IsReady)
				if(MainWindow.Object is not null)
				{
					tbResetScale.Background = null;
					// Parsing fails for text that is not a byte, such as "abc" or "300". For
					// example, " 12 " parses to 12, and it is accepted only if it does not exceed
					// ClassMercatorProjection.MaxScale.
					if(byte.TryParse(tbResetScale.Text.Trim(), out byte newZ) && 0 <= newZ && newZ <= ClassMercatorProjection.MaxScale)
					{
						// Set canvas Z value for next StartPointReset
						await MainWindow.Object.SetPlotScale(newZ, true);
						// Save it
						ClassData.StartPointResetPlotScale = newZ;
						DefaultSettings.ResetScale = newZ;
					}
					else
					{
						tbResetScale.Background = Brushes.Pink;
						return;
					}
				}
		}

		private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _)
		{
			if(IsVisible)
			{
				// Discards unsaved setting changes and copies the stored geometry, check states
				// and reset scale into the window. It also puts the scale into ClassData, so the
				// stored value applies even before the user edits the box.
				DefaultSettings.Reload();

				Height = DefaultSettings.Height;
				Width = DefaultSettings.Width;
				Left = DefaultSettings.Left;
				Top = DefaultSettings.Top;

				(Top, Left) = MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);

				WindowStartupLocation = DefaultSettings.StartupLocation;

				xbAutoSelectNext.IsChecked = DefaultSettings.AutoSelectNext;
				xbGotoStartPoint.IsChecked = DefaultSettings.GotoStartPoint;

				ClassData.StartPointResetPlotScale = DefaultSettings.ResetScale;
				tbResetScale.Text = $"{DefaultSettings.ResetScale}";
			}
		}
		private void Window_Closing(object c, CancelEventArgs e)
		{
			// The close is always cancelled and the window is hidden, keeping the instance and its
			// list for the next show.
			e.Cancel = true;

			// Save settings
			if(IsVisible)
			{
				DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

				// The current state is recorded before switching to Normal, so the size and
				// position saved after it come from the normal state rather than a maximised one.
				DefaultSettings.WindowState = WindowState;
				WindowState = WindowState.Normal;

				DefaultSettings.Height = ActualHeight;
				DefaultSettings.Width = ActualWidth;
				DefaultSettings.Left = Left;
				DefaultSettings.Top = Top;
				DefaultSettings.Save();
			}
			Hide();
		}
		private void Window_Loaded(object c, RoutedEventArgs _)
		{
			// IsReady is set before the hide and show, so scale edits are handled from here on.
			IsReady = true;

			// workaround for https://github.com/dotnet/wpf/issues/2509
			Hide();
			Show();
		}
	}
}
