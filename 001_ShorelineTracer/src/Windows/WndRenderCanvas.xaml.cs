/*
 * Shows a bitmap snapshot of one of the main window's canvases, picked by name in a combo box,
 * inside a separate window that is hidden rather than destroyed when closed. A combo selection
 * hands the name to MainWindow.Object.RenderCanvas, and Render copies the requested canvas into a
 * reused RenderTargetBitmap, then crops it to the canvas size for the image control. The window's
 * size and position live in a user-scoped Settings object. Settings are reloaded each time the
 * window becomes visible, saved on every move once loaded, and saved in full when the user closes
 * it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Configuration;
using System.ComponentModel;
using static Shoreline_Tracer_Library.ClassGlobal;
using Shoreline_Tracer_Library;
using Shoreline_Tracer.Classes;

namespace Shoreline_Tracer.Windows
{
	public partial class WndRenderCanvas : Window
	{
		/// <summary>
		/// Set only in Window_Loaded, so Window_LocationChanged does not save positions while the
		/// window is first being placed.
		/// </summary>
		private bool IsReady;

		/// <summary>
		/// A 64x64 placeholder that Render replaces when the canvas size differs, so renders of an
		/// unchanged size reuse one bitmap; 96 DPI makes one pixel per device-independent unit.
		/// </summary>
		private RenderTargetBitmap renderedCanvas = new RenderTargetBitmap(64, 64, 96, 96, PixelFormats.Default);
		private readonly ClassLog Log = new ClassLog("wndRenderCanvas");
		public WndRenderCanvas()
		{
			InitializeComponent();

			// These strings are the tags passed to MainWindow.Object.RenderCanvas, and
			// Window_Loaded selects "Tiles" by value, so that entry must stay.
			cbCanvas.Items.Clear();
			cbCanvas.Items.Add("Tiles");
			cbCanvas.Items.Add("Overlay");
			cbCanvas.Items.Add("Vertical");
			cbCanvas.Items.Add("Scan");
			cbCanvas.Items.Add("Shorelines");
			cbCanvas.Items.Add("Package");
			cbCanvas.Items.Add("None");
		}

		/// <summary>
		/// Does nothing while the window is hidden, and every failure is logged and swallowed.
		/// RenderType.None returns after the image has already been cleared, so it leaves the
		/// display blank.
		/// </summary>
		public void Render(RenderType renderType)
		{
			if(IsVisible)
			{
				string tag;
				Canvas canvas;
				try
				{
					// Without this the display is stuck.
					image.Source = null;

					switch(renderType)
					{
						case RenderType.Tiles:
							canvas = MainWindow.Object.canvasTiles;
							tag = "Tiles";
							break;
						case RenderType.Shorelines:
							canvas = MainWindow.Object.canvasShorelines;
							tag = "Shorelines";
							break;
						case RenderType.Package:
							canvas = MainWindow.Object.canvasPackage;
							tag = "Package";
							break;
						case RenderType.Overlay:
							canvas = MainWindow.Object.canvasOverlay;
							tag = "Overlay";
							break;
						case RenderType.Vertical:
							canvas = MainWindow.Object.canvasVertical;
							tag = "Vertical";
							break;
						case RenderType.Scan:
							canvas = MainWindow.Object.canvasScan;
							tag = "Scan";
							break;
						case RenderType.None:
							return;
						default:
							throw new Exception($"Unknown renderType '{renderType}'");
					}
					// A canvas of zero width or height makes the bitmap constructor throw, which
					// ends here in the @E49.001 log entry.
					if(renderedCanvas.Width != canvas.ActualWidth || renderedCanvas.Height != canvas.ActualHeight)
						renderedCanvas = new RenderTargetBitmap((int)canvas.ActualWidth, (int)canvas.ActualHeight, 96, 96, PixelFormats.Default);

					// Clearing first keeps pixels from the previous render from showing through
					// transparent parts of the canvas.
					renderedCanvas.Clear();
					renderedCanvas.Render(canvas);
				}
				catch(Exception exc)
				{
					Log.Write(true, "@E49.001", exc.Message);
					return;
				}
				// This section crops exactly what was defined and displays it.
				try
				{
					// The crop uses the same truncated canvas size as the bitmap, e.g. a 300.7 x
					// 200.2 canvas gives a 300 x 200 rectangle at 0,0.
					int pixelX = (int)canvas.ActualWidth;
					int pixelY = (int)canvas.ActualHeight;
					Int32Rect Rect = new(0, 0, pixelX, pixelY);

					Title = "Rendered Canvas: " + tag;
					image.Source = new CroppedBitmap(renderedCanvas, Rect);
				}
				catch(Exception exc)
				{
					// Logs the canvas and main window sizes, since an out-of-range crop rectangle
					// is the usual cause of a failure here.
					Log.Write(true, "@E49.002", $"Render:\r\n mwCanvas{tag} W={canvas.ActualWidth} H={canvas.ActualHeight},\r\n MainWindow size W={MainWindow.Object.ActualWidth} H={MainWindow.Object.ActualHeight}.\r\n {exc.Message}");
					return;
				}
			}
		}

		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedIndex is -1 when the selection is cleared, so that case sends nothing to the
			// main window.
			if(cbCanvas.SelectedIndex > -1)
			{
				string tag = cbCanvas.SelectedItem as string;
				MainWindow.Object.RenderCanvas(tag);
			}
		}

		private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
		{
			if(e.Key == Key.Z)
			{
				ClassHelp.Show("wndRenderCanvas");
				e.Handled = true;
				return;
			}
		}

		private void Button_Clear(object sender, RoutedEventArgs e)
		{
			image.Source = null;
		}

		/// <summary>
		/// On every show, the stored startup location, size and position are reloaded, and the
		/// position is then passed through MoveInToDisplay with the current size.
		/// </summary>
		private void Window_VisibleChanged(object c, DependencyPropertyChangedEventArgs _1)
		{
			if(IsVisible)
			{
				DefaultSettings.Reload();
				WindowStartupLocation = DefaultSettings.WindowStartupLocation;
				Height = DefaultSettings.Height;
				Width = DefaultSettings.Width;
				Left = DefaultSettings.Left;
				Top = DefaultSettings.Top;

				(Top, Left) = MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
			}
		}

		/// <summary>
		/// Fits the image below the controls, e.g. a 300-high window with 30-high controls and a
		/// 2-high separator gives 300 - (32 + 60 + 8) = 200; the height never goes below 0.
		/// </summary>
		private void Window_SizeChanged(object c, SizeChangedEventArgs _1)
		{
			double height = ActualHeight;
			double width = ActualWidth;
			double topStuffHeight = spControls.ActualHeight + separator.ActualHeight;
			image.Height = Math.Max(0, height - (topStuffHeight + 60 + 8));
			image.Width = width - 30;
		}

		private void Window_LocationChanged(object c, EventArgs _1)
		{
			// Each move saves immediately, but only once loaded and while visible, so moves during
			// the hide that comes from closing are not stored.
			if(IsVisible && IsReady)
			{
				DefaultSettings.Left = Left;
				DefaultSettings.Top = Top;
				DefaultSettings.Save();
			}
		}

		private void Window_Closing(object c, CancelEventArgs e)
		{
			// The close is always cancelled and the window is hidden, so the same instance can be
			// shown again. Setting Manual makes the next show use the saved Left and Top rather
			// than centring on the owner.
			e.Cancel = true;
			if(IsVisible)
			{
				DefaultSettings.WindowStartupLocation = WindowStartupLocation.Manual;
				DefaultSettings.Height = ActualHeight;
				DefaultSettings.Width = ActualWidth;
				DefaultSettings.Left = Left;
				DefaultSettings.Top = Top;
				DefaultSettings.Save();
			}
			Hide();
		}
		private void Window_Loaded(object c, RoutedEventArgs _1)
		{
			cbCanvas.SelectedItem = "Tiles";
			IsReady = true;
		}
		/// <summary>
		/// User-scoped settings persisted by ApplicationSettingsBase. Until the first save, the
		/// defaults give a 300 x 300 window centred on its owner.
		/// </summary>
		protected sealed class Settings : ApplicationSettingsBase
		{
			[UserScopedSetting]
			[DefaultSettingValue("CenterOwner")]
			public WindowStartupLocation WindowStartupLocation
			{
				get {
					return (WindowStartupLocation)this["WindowStartupLocation"];
				}
				set {
					this["WindowStartupLocation"] = value;
				}
			}

			[UserScopedSetting]
			[DefaultSettingValue("0")]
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
			[DefaultSettingValue("0")]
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
			[DefaultSettingValue("300")]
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
			[DefaultSettingValue("300")]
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
	}
}
