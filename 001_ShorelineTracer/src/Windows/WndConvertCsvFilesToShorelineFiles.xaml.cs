/*
 * Lists caller-supplied CSV shoreline files as checkboxes, lets the user validate their contents
 * or delete cached .shoreline files, and hands back the checked paths when Convert closes the
 * dialog. The caller fills CsvFiles and ShouldValidate before showing the window, because
 * Window_Loaded reads them to build the list and to set which buttons are enabled. Validation
 * walks the checked list items, calls Validate once per file, and adds up failure counters that
 * Validate increments just before it throws. The window's size and position are stored in one of
 * two settings stores, chosen by ClassSession.Exists().
 */
using Microsoft.Win32;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static Shoreline_Tracer_Library.ClassGlobal;
using MessageBox = System.Windows.MessageBox;
namespace Shoreline_Tracer.Windows
{
	public partial class WndConvertCsvFilesToShorelineFiles : Window
	{
		/// <summary>
		/// Validation messages and delete failures are written to this log, which the summary text
		/// tells the user to open with the '[Lg]' button.
		/// </summary>
		private readonly ClassLog Log = new("WndConvertCsvFilesToShorelineFiles");
		/// <summary>
		/// Set by a second click on the Validate button while a run is active; the loop checks it
		/// after each file, so the file in progress always finishes first.
		/// </summary>
		private bool ShouldTerminate;
		/// <summary>
		/// True while Button_Validate's loop runs; it lets the same button act as both start and
		/// stop.
		/// </summary>
		private bool IsValidating;
		/// <summary>
		/// Failure counters, reset at the start of each run. Validate stops at its first failure,
		/// so a file adds at most one to one of these.
		/// </summary>
		private int invalidCoordinate;
		private int singlePoint;
		private int notClosed;
		private int notFound;
		private int noPoints;
		private int empty;
		private int noEND;
		/// <summary>
		/// Holds only the checkboxes actually shown, so calibration files never reach Convert,
		/// Validate or the X toggle.
		/// </summary>
		private readonly List<CheckBox> XBoxes = [];
		private List<string> CheckedFiles = [];
		/// <summary>
		/// Starts true to match the initially checked boxes, so the first X click unchecks them
		/// all.
		/// </summary>
		private bool xToggle = true;
		/// <summary>
		/// Full paths supplied by the caller; each checkbox keeps its path in Tag.
		/// </summary>
		public string[] CsvFiles = [];
		/// <summary>
		/// When true, the window is used for checking only: Convert, Replace and Delete stay
		/// disabled.
		/// </summary>
		public bool ShouldValidate;
		public WndConvertCsvFilesToShorelineFiles()
		{
			InitializeComponent();
		} // WndConvertCsvFilesToShorelineFiles

		public List<string> SelectedFiles()
			=> CheckedFiles;

		//  Show the help on F1 

		private void Keyboard_PreviewKeyDown(object c, System.Windows.Input.KeyEventArgs e)
		{
			// Marking the key handled keeps F1 from reaching other handlers once help is shown.
			if (e.Key == Key.F1)
			{
				// F1 = Help
				ClassHelp.Show("WndConvertCsvFilesToShorelineFiles");
				e.Handled = true;
				return;
			} // if
		} // Keyboard_PreviewKeyDown

		#region Validate

		//  Throw an error if the file is invalid 

		private void Validate(string file)
		{
			// A missing path skips this whole block and counts under notFound at the bottom.
			if (File.Exists(file))
			{
				try
				{
					// Reading the lines first gives a separate error message for read failures
					// before the text itself is read.
					File.ReadAllLines(file);
				}
				catch (Exception error)
				{
					throw new Exception($"Could not read the file lines: {error.Message} '{file}'\r\n");
				} // try

				string text;
				try
				{
					// All spaces are removed, so "10, 20" parses the same as "10,20".
					text = File.ReadAllText(file).Replace(" ", "");
				}
				catch (Exception error)
				{
					throw new Exception($"Could not read the file text: {error.Message} '{file}'\r\n");
				} // try

				// For "a\r\nEND\r\n" this gives ["a\r\n", "\r\n"]; a file with no END gives one
				// piece, which counts under noEND.
				string[] shorelines = text.Split("END", StringSplitOptions.None);
				if (shorelines.Length < 2)
				{
					++noEND;
					throw new Exception($"Could not find the shoreline 'END' in: '{file}'");
				} // if

				//  Get the [To-Land & To-Sea shorelines] of image 
				List<string> shorelinesX = [];
				foreach (string shorelineX in shorelines)
				{
					// Drops the whitespace left after the last END and between consecutive ENDs.
					if (!string.IsNullOrWhiteSpace(shorelineX)) shorelinesX.Add(shorelineX);
				} // foreach

				// All pieces were blank, for example a file holding only "END"; this case throws
				// without raising any counter.
				if (shorelinesX.Count == 0) // No shorelines found
				{
					throw new Exception($"The file has no shorelines: '{file}'\r\n");
				} // if

				// s indexes shorelinesX and S is the 1-based number shown in messages.
				for (int s = 0, S = 1; s < shorelinesX.Count; ++S, ++s)
				{
					// Remove all empty point-lines 
					shorelines = shorelinesX[s].Split("\r\n", StringSplitOptions.None);
					List<string> points = [];
					for (int p = 0; p < shorelines.Length; ++p)
					{
						string item = shorelines[p];
						// HIDE is removed case-insensitively before the blank check, so a line
						// holding only "HIDE" is dropped as empty.
						if (item.Contains("HIDE", StringComparison.InvariantCultureIgnoreCase)) item = item.Replace("HIDE", "", StringComparison.InvariantCultureIgnoreCase);
						if (!string.IsNullOrWhiteSpace(item)) points.Add(item);
					} // for

					// Points are split only on "\r\n"; a block that uses bare "\n" endings stays a
					// single line and then fails the two-field check.
					int P = points.Count;
					if (P == 0) // Is an empty shoreline 
					{
						++empty;
						throw new Exception($"The shoreline is empty: '{file}'\r\n");
					} // if

					// Is #0 [Lat & Lng] valid? 
					string[] longLats = points[0].Split(',', StringSplitOptions.None);
					if (longLats.Length != 2)
					{
						++invalidCoordinate;
						throw new Exception($"The shoreline #{S} point #0 '{points[0]}' is invalid in: '{file}'");
					} // if
					// Latitude must lie in [-90, 90] and longitude in [-180, 180), so a longitude
					// of exactly 180 is rejected.
					if (!double.TryParse(longLats[0], out double Lat0) || Lat0 is < -90 or > 90 || !double.TryParse(longLats[1], out double Lng0) || Lng0 is < -180 or >= 180)
					{
						++invalidCoordinate;
						throw new Exception($"The shoreline #{S} point #0 '{points[0]}' is invalid in: '{file}'\r\n");
					} // if

					// p1 is the index of the last point. Checks run in a fixed order: first point,
					// last point, single point, closure, then interior points.
					int p1 = P - 1;
					if (p1 < 0) // No points 
					{
						++noPoints;
						throw new Exception($"The shoreline #{S} has no points in: '{file}'\r\n");
					} // if

					// Is #(p-1) [Lat & Lng] valid? 
					longLats = points[p1].Split(',', StringSplitOptions.None);
					if (longLats.Length != 2)
					{
						++invalidCoordinate;
						throw new Exception($"The shoreline #{S} point #{p1} '{points[p1]}' is invalid in: '{file}'");
					} // if
					if (!double.TryParse(longLats[0], out double Lat1) || Lat1 is < -90 or > 90 || !double.TryParse(longLats[1], out double Lng1) || Lng1 is < -180 or >= 180)
					{
						++invalidCoordinate;
						throw new Exception($"The shoreline #{S} point #{p1} '{points[p1]}' is invalid in: '{file}'\r\n");
					} // if
					// With one point, the first and last points are the same line. It passed both
					// coordinate checks above and is only rejected here.
					if (p1 == 0)// Only a single point? 
					{
						++singlePoint;
						throw new Exception($"The shoreline #{S} 'END'ed with 1-point in: '{file}'\r\n");
					} // if

					// Closure needs the parsed first and last values to be exactly equal. For
					// example, "10,20 / 11,21 / 10,20" is closed, and point #1 is checked below.
					if (Lat0 != Lat1 || Lng0 != Lng1)
					{
						++notClosed;
						throw new Exception($"The shoreline #{S} is not closed in: '{file}'\r\n");
					} // if

					// Check [Lat & Lng] values in [1..P-2] 
					for (int p = 1; p < p1; ++p)
					{
						longLats = points[p].Split(',', StringSplitOptions.None);
						if (longLats.Length != 2 || !double.TryParse(longLats[0], out double Lat) || Lat is < -90 or > 90 || !double.TryParse(longLats[1], out double Lng) || Lng is < -180 or >= 180)
						{
							++invalidCoordinate;
							throw new Exception($"The shoreline #{S} point #{p} '{points[p]}' is invalid in: '{file}'\r\n");
						} // if
					} // for
				} // for
				// Reached only when every shoreline in the file passed.
				return;
			} // if

			// Missing file 
			++notFound;
			throw new Exception($"File not found: {file}\r\n");
		} // Validate

		#endregion

		//  User toggled a [Validate...] checkbox 

		private void CheckBox_Checked(object c, RoutedEventArgs _1)
		{
			// Set [Convert...] to the default state 
			bnConvert.IsEnabled = false;
			// Both buttons start disabled and are turned on again as soon as one checked box is
			// found.
			bnValidate.IsEnabled = false;
			foreach (var xBox in XBoxes)
			{
				if (xBox.IsChecked!.Value)
				{
					// In checking-only mode Convert stays off even with files selected.
					bnConvert.IsEnabled = !ShouldValidate;
					bnValidate.IsEnabled = true;
					break;
				} // if
			} // foreach
		} // CheckBox_Checked

		// Validate all edges in the selected csv-files

		private async void Button_Validate(object c, RoutedEventArgs _1)
		{
			string s;
			if (IsValidating)
			{
				// The running loop sees this after its current file. This click then polls every
				// 100 ms until that loop clears IsValidating, and then continues to the shared
				// summary below.
				ShouldTerminate = true;
				bnValidate.Content = "Stopping";
				while (IsValidating) await ClassGlobal.Delay("@D30.001", 100);
			} // if
			else
			{
				// M counts the checked items in listView; it is used in the prompt and in the "of
				// M" progress text.
				int M = 0;
				ShouldTerminate = false;
				empty = 0;
				noEND = 0;
				notFound = 0;
				noPoints = 0;
				notClosed = 0;
				singlePoint = 0;
				invalidCoordinate = 0;
				foreach (var item in listView.Items)
				{
					if (item is CheckBox xCheckBox && xCheckBox.IsChecked!.Value)
					{
						++M;
					} // if
				} // foreach
				if (M == 0)
				{
					MB.OK(this, "No listed csv-files are selected.", "Could not validate the csv-files");
					return;
				} // if

				// Suffix for plurals: "" when M is 1, otherwise "s". The same pattern is used in
				// the summary and delete messages.
				s = M == 1 ? "" : "s";
				if (MB.Yes(this, $"The program will examine the {M} selected csv-file{s} and " +
					"will record in the 'WndShorelineCsvFileImageViewer' log-file any shoreline not found, is 'empty', " +
					"has less than 2-points, has an invalid coordinate, is not closed, and does not have an 'END'.\r\n\r\n" +
					"The validation does not check for self-intersecting shoreline edges.\r\n\r\n" +
					$"Do you want to validate the shoreline{s} now?",
					$"Verify: Validate all shorelines"))
				{
					// Configure validation state and UI 
					bnValidate.Content = "Stop Validating";
					bnValidate.Background = Brushes.Pink;
					IsValidating = true;

					int m = 0;
					foreach (var item in listView.Items)
					{
						if (item is CheckBox xCheckBox && xCheckBox.IsChecked!.Value)
						{
							// Update progress display 
							string file = (string)xCheckBox.Tag;
							// m is raised before it is shown, so the first file reads "Validating
							// 1 of M".
							tbStatus.Text = $"Validating {++m} of {M}: {Path.GetFileNameWithoutExtension(file)}";

							// Yield to UI thread 
							await ClassGlobal.DelayFor("@D30.002", 9);

							// Validate with error log 
							try
							{
								// A thrown exception only carries the message to the log; the
								// counter was already raised inside Validate.
								Validate(file);
							}
							catch (Exception error)
							{
								Log.Write(error.Message);
							} // try

							// Terminate if needed 
							if (ShouldTerminate)
							{
								MB.OK(this, "Validation is terminated.", "Could not complete the validation");
								break;
							} // if
						} // if
					} // foreach
				} // if
			} // if

			// Total of logged failures; for example, two unclosed files and one missing file give
			// m1 = 3 and the plural "errors". If the prompt was declined, every counter is still
			// zero here.
			int m1 = empty + noEND + notFound + noPoints + notClosed + singlePoint + invalidCoordinate;
			s = m1 == 1 ? "" : "s";
			string m2 = "Shorelines that " + System.Environment.NewLine +
				$" - are empty = {empty}" + System.Environment.NewLine +
				$" - have no 'END' = {noEND}" + System.Environment.NewLine +
				$" - have no points = {noPoints}" + System.Environment.NewLine +
				$" - are not closed = {notClosed}" + System.Environment.NewLine +
				$" - the file is missing = {notFound}" + System.Environment.NewLine +
				$" - have only a single point = {singlePoint}" + System.Environment.NewLine +
				$" - have an invalid coordinate = {invalidCoordinate}";
			if (ShouldTerminate)
			{
				if (m1 > 0) MB.OK(this, $"Validation terminated with {m1} logged error{s}.\r\n\r\n{m2}\r\n\r\nTo check the log-file, in the main window, click the '[Lg]' button.", "Validation did not complete");
				else MB.OK(this, "Validation terminated with no logged errors.", "Validation did not complete");
			} // if
			else
			{
				if (m1 > 0) MB.OK(this, $"Validation completed with {m1} logged error{s}.\r\n\r\n{m2}\r\n\r\nTo check the log-file, in the main window, click the '[Lg]' button.", "Validation completed");
				else MB.OK(this, "Validation completed with no logged errors.", "Validation completed");
			} // if
			// After any run the Validate button is disabled until a checkbox change or the X
			// button enables it again.
			bnValidate.Background = Brushes.LightGreen;
			bnValidate.Content = "Validate...";
			bnValidate.IsEnabled = false;
			IsValidating = false;
		} // Button_Validate

		// Delete all cached shoreline-files 

		private void Button_DeleteAllFiles(object c, RoutedEventArgs _1)
		{
			string Folder = ClassShorelineCache.CacheFolder;
			if (string.IsNullOrWhiteSpace(Folder))
			{
				MB.OK(this, "The 'Shoreline-Cache' folder is undefined.\r\n\r\n'" + Folder + "'", "Could not delete the shoreline-files");
				return;
			} // if

			if (!Directory.Exists(Folder))
			{
				MB.OK(this, "Could not find the 'Shoreline-Cache' folder.\r\n\r\n'" + Folder + "'", "Could not delete the shoreline-files");
				return;
			} // if

			// Searches subfolders too, so nested .shoreline files are included.
			string[] files = Directory.GetFiles(Folder, "*.shoreline", SearchOption.AllDirectories);
			if (files.Length == 0)
			{
				MB.OK(this, "Could not find any files to delete.", "Could not delete the shoreline-files");
				return;
			} // if

			string s = files.Length == 1 ? "" : "s";
			if (MB.Yes(this, $"Found {files.Length} file{s} in the folder:\r\n\r\n'{Folder}'\r\n\r\n" +
				$"Do you really want to delete the file{s}?", "Verify: Delete all 'Shore Cache' shoreline-files"))
			{
				int total = 0;
				// Makes sure the method name is logged only once, before the first failure
				// message.
				bool title = true;
				foreach (string file in files)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception error)
					{
						if (title)
						{
							Log.Write("WndConvertCsvFilesToShorelineFiles.Button_DeleteAllFiles");
							title = false;
						} // if
						Log.Write(error.Message ?? "");
						++total;
					} // try
				} // foreach

				if (total > 0)
				{
					Log.Write($"Files not deletes '{total}'.");
					s = total == 1 ? "" : "s";
					MB.OK(this, $"Could not delete {total} file{s}. Check the log-file.", "Delete the 'Shoreline-Cache' files");
				} // if

				else
				{
					s = files.Length == 1 ? "" : "s";
					MB.OK(this, $"Delete all of {files.Length} file{s}.", "Delete the 'Shoreline-Cache' files");
				} // if
				// Both action buttons are disabled after deleting, whatever the result.
				bnValidate.IsEnabled = false;
				bnConvert.IsEnabled = false;
			} // if
		} // Button_DeleteAllFiles

		//  User finished selection and wants to start processing user-selected files 

		private void Button_Convert(object c, RoutedEventArgs e)
		{
			// Built again from scratch on each click, so SelectedFiles reflects the boxes at the
			// moment Convert was pressed.
			CheckedFiles = [];
			foreach (var xBox in XBoxes)
			{
				if (xBox.IsChecked!.Value)
				{
					string file = (string)xBox.Tag;
					// A path that ClassContains.IgnoreCase reports as already present is not added
					// again.
					if (!ClassContains.IgnoreCase(CheckedFiles, file)) CheckedFiles.Add(file);
				} // if
			} // foreach

			// Setting DialogResult tells the ShowDialog caller that the selection was accepted;
			// Cancel sets false instead.
			DialogResult = true;
			e.Handled = true;
			Close();
		} // Button_Convert

		//  Close this window without saving any changes 

		private void Button_Cancel(object c, RoutedEventArgs e)
		{
			DialogResult = false;
			e.Handled = true;
			Close();
		} // Button_Cancel

		// Toggle the x-button state 

		private void Button_X(object c, RoutedEventArgs _1)
		{
			// Toggle the state 
			xToggle = !xToggle;
			foreach (var xBox in XBoxes)
			{
				// Each assignment raises Checked or Unchecked, so CheckBox_Checked runs per box
				// before the button states below are set directly.
				xBox.IsChecked = xToggle;
			} // foreach
			bnValidate.IsEnabled = xToggle;
			if (!ShouldValidate) bnConvert.IsEnabled = xToggle;
		} // Button_X

		// Save user-modified settings 

		private void Windows_Closing(object c, System.ComponentModel.CancelEventArgs e)
		{
			// Geometry is saved only when the window is visible.
			if (IsVisible)
			{
				// DefaultSettings is saved on every visible close; the session settings are saved
				// as well only when a session exists.
				DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
				DefaultSettings.Height = ActualHeight;
				DefaultSettings.Width = ActualWidth;
				DefaultSettings.Left = Left;
				DefaultSettings.Top = Top;
				DefaultSettings.Save();

				if (ClassSession.Exists())// Main-window is running 
				{
					settings.SetWindowStartupLocation(WindowStartupLocation.Manual);
					settings.SetWindowState(WindowState);
					// The state is recorded first and then reset to Normal, so the size and
					// position saved next are the normal-window values.
					WindowState = WindowState.Normal;// Do not save state = 'Collapsed' 

					settings.SetDouble("Height", ActualHeight);
					settings.SetDouble("Width", ActualWidth);
					settings.SetDouble("Left", Left);
					settings.SetDouble("Top", Top);
					settings.Save();
				} // if
			} // if
		} // Windows_Closing

		// Move window if covers task-bar 

		private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
		{
			if (IsVisible)
			{
				// Uses the working area of the screen that contains point (10,10). For example,
				// Left = 2000 with Right = 1920 and a width of 300 moves Left to 1820.
				System.Drawing.Rectangle working = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point(10, 10));
				if (Left < 0) Left = 0;
				if (Left > working.Right) Left = working.Right - Math.Min(100, ActualWidth);
				if (Top < 0) Top = 0;
				if (Top > working.Bottom) Top = working.Bottom - Math.Min(100, ActualHeight);
			} // if
		} // Window_VisibleChanged

		// Adjust when .SizeToContent = 'Manual' resize by User 

		private void Window_SizeChanged(object c, SizeChangedEventArgs _1)
		{
			// The list fills the window height minus the button bar and a fixed 50-pixel margin.
			double height = ActualHeight - buttonBar.ActualHeight;
			listView.Height = height - 50;
		} // Window_SizeChanged

		// Restore the window layout and list the csv-files 

		private void Window_Loaded(object c, RoutedEventArgs _1)
		{
			// With a session, geometry comes from DefaultSettings; without one, it comes from the
			// named ClassSettings entry, using fallbacks when the load fails.
			if (ClassSession.Exists())
			{
				DefaultSettings.Reload();
				Height = DefaultSettings.Height;
				Width = DefaultSettings.Width;
				Left = DefaultSettings.Left;
				Top = DefaultSettings.Top;
				(Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
				WindowStartupLocation = DefaultSettings.StartupLocation;
			} // if
			else
			{
				try
				{
					settings.Load(ClassSession.Current, "WndConvertCsvFilesToShorelineFiles");
				}
				catch (Exception error)
				{
					Log.Write(true, "@E30.003", "MainWindow.Window_Loaded: " + error.Message);
				} // try
				// Missing values fall back to CenterOwner, position 0,0 and the minimum size.
				WindowStartupLocation = settings.GetWindowStartupLocation(WindowStartupLocation.CenterOwner);
				Top = settings.GetDouble("Top", 0);
				Left = settings.GetDouble("Left", 0);
				Width = settings.GetDouble("Width", MinWidth);
				Height = settings.GetDouble("Height", MinHeight);
				(Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
			} // if

			// List a checkbox for each csv-file 
			XBoxes.Clear();
			listView.Items.Clear();
			foreach (string file in CsvFiles)
			{
				string name = Path.GetFileNameWithoutExtension(file);
				CheckBox xBox = new()
				{
					IsChecked = true,
					Content = name,
					Tag = file,
					MinHeight = 20,
					Margin = new Thickness(0, 0, 2, 0),
					ToolTip = name,
				};
				// Both events share one handler, which rechecks every shown box to set the button
				// states.
				xBox.Unchecked += CheckBox_Checked;
				xBox.Checked += CheckBox_Checked;
				// Files whose name contains "Calibration" are left out of the list and of XBoxes,
				// though their checkbox is still created.
				if (!name.Contains("Calibration", StringComparison.InvariantCultureIgnoreCase))
				{
					listView.Items.Add(xBox);
					XBoxes.Add(xBox);
				} // if
			} // foreach

			xbReplaceFiles.IsEnabled = !ShouldValidate;
			bnDeleteFiles.IsEnabled = !ShouldValidate;
			bnConvert.IsEnabled = !ShouldValidate;
			// Validate starts enabled because every listed box starts checked.
			bnValidate.IsEnabled = true;
		} // Window_Loaded

		//	Global variables 

		protected sealed class Settings : ApplicationSettingsBase
		{
			// Window appearance 

			[
			   UserScopedSetting(),
			   DefaultSettingValueAttribute("CenterOwner"),
			]
			public WindowStartupLocation StartupLocation
			{
				// User-scoped value kept by ApplicationSettingsBase. It defaults to CenterOwner
				// until Windows_Closing saves Manual.
				get { return ((WindowStartupLocation)this["StartupLocation"]); }
				set { this["StartupLocation"] = (WindowStartupLocation)value; }
			} // StartupLocation

			/// <summary>
			/// Top, Left, Width and Height default to 0, 0, 290 and 500 and are read by
			/// Window_Loaded when a session exists.
			/// </summary>
			[
			   UserScopedSetting(),
			   DefaultSettingValue("0"),
			]
			public double Top
			{
				get { return ((double)this["Top"]); }
				set { this["Top"] = value; }
			} // Top

			[
			   UserScopedSetting(),
			   DefaultSettingValue("0"),
			]
			public double Left
			{
				get { return ((double)this["Left"]); }
				set { this["Left"] = value; }
			} // Left

			[
			   UserScopedSetting(),
			   DefaultSettingValue("290"),
			]
			public double Width
			{
				get { return ((double)this["Width"]); }
				set { this["Width"] = value; }
			} // Width

			[
			   UserScopedSetting(),
			   DefaultSettingValue("500"),
			]
			public double Height
			{
				get { return ((double)this["Height"]); }
				set { this["Height"] = value; }
			} // Height
		} // Settings

		/// <summary>
		/// Per-session store, loaded in Window_Loaded under the name
		/// "WndConvertCsvFilesToShorelineFiles".
		/// </summary>
		protected ClassSettings settings = new();
		/// <summary>
		/// Application user-settings store that keeps the geometry across runs.
		/// </summary>
		protected Settings DefaultSettings = new();
	} // WndConvertCsvFilesToShorelineFiles
} // Shoreline_Tracer
