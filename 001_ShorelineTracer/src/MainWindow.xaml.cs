using Shoreline_Tracer.Classes;
using Shoreline_Tracer.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

using Shoreline_Tracer_Library;

using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Shoreline_Tracer
{
	public partial class MainWindow : Window
	{
		#region CLASS INITIALIZATION
		/// <summary>
		/// Reflection handle to SystemParameters' private static menu drop-alignment field; the
		/// null-forgiving operator hides that GetField returns null if the runtime has no such
		/// field, so any use of this handle would then throw.
		/// </summary>
		private readonly FieldInfo _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static)!;

		public static MainWindow? Object { get; private set; }

		public EventWaitHandle? WaitSelectModelClassImageLocation;
		public EventWaitHandle? WaitShouldOrientImage;
		public EventWaitHandle? WaitDirection;

		public TileDownloadRateControl? TileDownloadRateControl = null;

		// Timers that are asynchronous but they run in the main thread. They are only used in this MainWindow module.
		private readonly DispatcherTimer timerUpdateControls;
		private readonly DispatcherTimer timerLoadData;
		private readonly DispatcherTimer timerFlipFlop;
		private readonly DispatcherTimer timerCheckLog;
		private readonly DispatcherTimer timerRedraw;

		private TrainingImageMode trainingImageMode = TrainingImageMode.None;

		private readonly FileSystemWatcher ZipFileWatcher = new ();

		private readonly System.Windows.Forms.FolderBrowserDialog ShorelinePackageFolderBrowser = new ();
		private readonly System.Windows.Forms.FolderBrowserDialog ShorelineCacheFolderBrowser = new ();
		private readonly System.Windows.Forms.OpenFileDialog OpenSampleImageFileDialog = new ();
		private readonly System.Windows.Forms.SaveFileDialog SaveSampleImageFileDialog = new ();
		private readonly System.Windows.Forms.OpenFileDialog OpenShorelineCacheFileDialog = new () { Multiselect = true };
		private readonly System.Windows.Forms.SaveFileDialog SaveShorelinesFileDialog = new ();
		private readonly System.Windows.Forms.OpenFileDialog OpenPackageFileDialog = new ();

		private readonly ClassBadTransparentTiles BadTransparentTiles = new ();
		private readonly ClassBadSolidColorTiles BadSolidColorTiles = new ();
		private readonly ClassBadTiles BadTiles = new ();

		public readonly ClassTracedPoints TrainingImagePointsW = new ();
		public readonly ClassTracedPoints TrainingImagePointsS = new ();
		public readonly ClassTracedPoints TrainingImagePointsL = new ();

		private DateTime tdDownloadStarted = DateTime.MinValue;

		public readonly WndVerifyCalibrationImage wndVerifyCalibrationImage = new ();
		public readonly WndDrawSelectedCsvFiles wndDrawSelectedCsvFiles = new ();
		private readonly WndRenderCanvas wndRenderCanvas = new ();
		public readonly WndImageMagnifier wndImageMagnifier = new ();
		public readonly WndVerifyImage wndVerifyImage = new ();
		public readonly WndDocuments WndDocuments = new ();
		public readonly WndReviewTilesNotFoundLocations WndReviewTilesNotFoundLocations = new ();
		public readonly WndWebView WndWebView = new ();
		public readonly WndModels WndModels = new ();
		private WndFinishedShorelineTrace? wndFinishedShorelineTrace = null;
		private WndGoToTileLocation GoToTileLocationDialog = new WndGoToTileLocation();
		private WndScanTileLocations? wndScanTileLocations = null;
		private WndDrawingSequence? wndDrawingSequence = null;
		private WndGoToLatLon? wndGoToLatLon = null;
		private readonly WndPlaceWindows? wndPlaceWindows;

		private MainWindow.RetraceMode retraceMode = RetraceMode.None;
		private Point? RetraceP1 = null;
		private Point? RetraceP2 = null;

		public ClassDrawingSequence DrawingSequence = new ();

		public readonly ClassLog Log = new ();

		public DIRECTION_ANGLE DirectionType = DIRECTION_ANGLE.None;

		public SHORELINE_EDIT ShorelineEdit = SHORELINE_EDIT.None;
		
		private readonly List<Point> TrainingImageLocations = new ();

		private readonly RotateTransform rotateTransform = new ();

		private readonly Stack<ClassZoomData> zoomStack = new ();

		private readonly List<string> TileLocationList;

		private readonly ClassMercatorProjection MP = new ();

		private readonly List<string> keyPoints = new();

		private TRACESHORELINE CreateTrainingImageMode = TRACESHORELINE.None; // default state of tracing and destination
		private TRACESHORELINE TraceShoreline = TRACESHORELINE.None; // default state of tracing and destination

		// These rectangle do not move. They are used for rendering to know the location.
		// Other elements containing rectangles are drawn first and then they are shifted
		// to the proper location below in UpdateControls()
		private readonly Rectangle ModelClassR = new ();
		private Brush TileRectangleBrush = Brushes.Transparent;
		private Color TileRectangleColor = Colors.Transparent;
		private Rectangle mouseTileSelectRectangle = new ();
		private Rectangle selectedTileRectangle = new ();
		private IMAGESHAPE ImageShape = IMAGESHAPE.None;
		private RotateTransform? scanRTransform = new RotateTransform();
		private Int32Rect iModelClassR = new(0, 0, 0, 0);
		private Int32Rect iScanR = new (0, 0, 0, 0);

		// Arrows to indicate point of interest on plot when not using screen coordinates
		private readonly Ellipse HighlightSelectedPoint = new Ellipse();
		private readonly Ellipse ScanEP = new Ellipse();
		private readonly Ellipse SelectedShorelinePoint = new Ellipse();

		private readonly Ellipse RetraceEllipseStart = new Ellipse();
		private readonly Ellipse RetraceEllipseEnd = new Ellipse();
		private readonly Rectangle zoomRectangle = new Rectangle();

		private readonly TextBox tbTracingStopPoint = new TextBox();

		private readonly Brush NotFoundRectangleRed = Brushes.Red;

		private readonly Line startPointDirectionLine = new Line();

		private bool RecordTraceSelectedImageStart = false;

		private bool ShouldVerifyReplacedBadTiles = false;
		private bool IsTracingShorelineStopping = false;
		private bool ShowPackageShorelines = false;

		private bool ShouldWaitForInternet = false;

		private bool UseSelectImagePrompt = true;

		private bool IsCreatingTileCache = false;

		private bool FindingBadTiles = false;

		private bool ShouldTestScan = false;

		private bool DrawGotoPoint = false;

		private RenderTargetBitmap? renderedCanvas = null;

		private readonly List<string> unclassifiedImages = new ();
		private readonly List<string> classifierResults = new ();
		private readonly List<string> classifierScores = new ();

		private string classifierScoreW = string.Empty;
		private string classifierScoreL = string.Empty;

		private bool newTextLine = false;

		private bool DoTerminate = false;

		private readonly object SetStatusKey = new ();

		private readonly object busyRendering = new ();
		private bool busyLock = false;
		private bool CanClose   = false; // used only in Window_Closing
		private bool IsReady = false; // only to be called if the tiles are ready
		private bool IsCheckingLogs = false;

		private bool bCenter = true;  // flag for Center to handle 1st call from Ready event
		private bool blinkT = false;   // flag to signal thread to start and stop redrdrawing tiles
		private bool busyAwaitRenderUpdate = false;
		private bool flip = false;    // flip-flop for blinker

		private bool ZR = false;  // flag for applying ZoomIntoRectangle once

		private readonly List<string> ModelClassImageList = new ();

		private string packagingProgress = string.Empty;

		private string reportText = string.Empty;
		private string stackTrace = string.Empty;

		private string rightClickLatLon = string.Empty;

		private double ModelEvaluationAngle = 0;

		private double centerX = 0;
		private double centerY = 0;

		private double totalKilometers = 0;
		private double totalNauticalMiles = 0;

		private double testPointLat = 0;
		private double testPointLon = 0;

		private readonly Point mousePointNote = new Point(0, 0);
		private readonly Point mousePoint = new Point(0, 0);
		private Point MousePoint = new Point(0, 0); // cursor position on the tile image; current location as well as previous Render

		private Point zoomP1 = new Point (0, 0);   // ZoomIntoRectangle

		private int nW = 0;
		private int nS = 0;
		private int nL = 0;
		private int nM = 0;
		private int nU = 0;

		private int maxDownloadErrors = 0;

		private int textY = 40; // Screen Y location of text message

		protected Settings DefaultSettings = null!;
		protected Shoreline_Tracer_Library.ClassSettings settings = null!;

		/// <summary>
		/// Makes what the other parts read and nothing else assigns. The settings come before
		/// InitializeComponent, because ComboBox_CheckToForTileVersionChange already writes
		/// DefaultSettings while the XAML loads; the windows come after it, once the controls
		/// exist. The timers are wired and started in Window_Loaded.
		/// </summary>
		public MainWindow()
		{
			Object = this;

			DefaultSettings = new ();
			settings = new ();

			// All five timers tick once a second; Timer_FlipFlop sets its own interval back to that.
			timerUpdateControls = new () { Interval = new TimeSpan(0, 0, 1) };
			timerLoadData = new () { Interval = new TimeSpan(0, 0, 1) };
			timerFlipFlop = new () { Interval = new TimeSpan(0, 0, 1) };
			timerCheckLog = new () { Interval = new TimeSpan(0, 0, 1) };
			timerRedraw = new () { Interval = new TimeSpan(0, 0, 1) };

			// Shutdown sets all three handles, whether or not a wait ever made them.
			WaitSelectModelClassImageLocation = new EventWaitHandle(false, EventResetMode.ManualReset);
			WaitShouldOrientImage = new EventWaitHandle(false, EventResetMode.ManualReset);
			WaitDirection = new EventWaitHandle(false, EventResetMode.ManualReset);

			TileLocationList = new ();
			ReferenceOutline = new ();
			MacroTrainingImageList = new ();
			MicroTrainingImageList = new ();
			Resume = new ();
			DrawingData = new ();

			// Both enums default to their first value, GetStopPoint and MacroTrace, which would
			// send the first plot click into return-line building or macro-model tracing.
			ReturnLineState = ReturnLineState.None;
			ImageTraceType = ImageTraceType.None;

			InitializeComponent();

			// The tile layer turns with rotateTransform; its CenterX/CenterY hold the plot centre.
			canvasTiles.RenderTransform = rotateTransform;

			// The download zoom boxes hold the scales 0 to MaxScale, so an index is its scale.
			for (byte z = 0; z <= ClassMercatorProjection.MaxScale; z++)
			{
				cbMinZ.Items.Add(z);
				cbMaxZ.Items.Add(z);
			}

			wndPlaceWindows = new ();
			WndCalibrationSettings = new ();
			WndUpdateVersion1To2 = new ();
			WndTrainMacroModel = new ();
			WndFindMacroModels = new ();
			WndFindMicroModels = new ();
			WndClassifier = new ();
			WndSchedules = new ();
			WndTrainer = new ();

			Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
			Application.Current.SessionEnding += Current_SessionEnding;
			Application.Current.Exit += Current_Exit;
		}

		/// <summary>
		/// Mainly for error logging.  This is invoked only by resizing windows and scrollbars moving when
		/// actively tracing the coastline.  It is not hit in normal use.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// Any failure while building or writing the log entry is swallowed, so the handler
			// itself never throws back into the dispatcher.
			try
			{
				// Exceptions raised while the app is shutting down are dropped without logging.
				if (IsShuttingDown)
				{
					return;
				}

				Exception ex = e.Exception;
				// The message carries the dispatcher and sender, so the log shows which thread and
				// object raised it; the stack trace goes on its own line.
				string s = $"{Dispatcher} {sender} {ex.Message}\r\n{ex.StackTrace}";

				// Only one level of inner exception is recorded; deeper inner exceptions are not
				// walked.
				if (ex.InnerException != null)
				{
				    s += $"\r\n{ex.InnerException.Message}\r\n{ex.InnerException.StackTrace}";
				}

				// The e.Handled flag is never set, so after logging the exception still propagates
				// as unhandled.
				Log.Write(severity: true, reference: "@E01.001", message: $"Current_DispatcherUnhandledException: {Dispatcher} {s}");
			}
			catch { }
		}

		/// <summary>
		/// Prevent closing while training, testing or validating.
		/// </summary>
		/// <param name="c"></param>
		/// <param name="e"></param>
		private void Current_SessionEnding(object? c, SessionEndingCancelEventArgs e)
		{
			// Training and classifying are checked together; either one running vetoes the Windows
			// session end.
			if (ClassData.IsTraining || ClassData.IsClassifying)
			{
				// Setting Cancel asks Windows to stop the logoff or shutdown; the window stays
				// open and nothing else is done.
				e.Cancel = true; // avoid ending while training, testing or validating
				return;
			}

			// When no work is running the window is closed here, so Window_Closing runs as part of
			// session end.
			Close();
		}

		private void Current_Exit(object? c, ExitEventArgs _1)
		{
		}

		private void ShorelineCache_MenuOpened(object c, RoutedEventArgs _1)
		{
			// The text box shows the folder only while a cache is open; otherwise the folder may
			// still be set but is not shown.
			if (ClassShorelineCache.IsOpen)
			{
				tbShorelineCache.Text = ClassShorelineCache.CacheFolder;
			}
			else
			{
				tbShorelineCache.Text = "The 'Shoreline-Cache' is undefined.";
			}

			// The folder is checked on every menu open, so a cache whose folder was deleted or
			// renamed since opening is closed before the buttons are set.
			bool b = Directory.Exists(ClassShorelineCache.CacheFolder);

			if (!b)
			{
				ClassShorelineCache.Close();
			}

			bnShorelineCacheDelete.IsEnabled = ClassShorelineCache.FolderExists();
			// Deleting shorelines needs the cache closed and its folder present; this is the
			// reverse of the open-only actions below.
			bnShorelineCacheDeleteShorelines.IsEnabled = !ClassShorelineCache.IsOpen & b;

			bnShorelineCacheValidateShorelines.IsEnabled = ClassShorelineCache.IsOpen;
			bnShorelineCacheConvertShorelines.IsEnabled = ClassShorelineCache.IsOpen;
			bnShorelineCacheFitToViews.IsEnabled = ClassShorelineCache.IsOpen;

			// Create and Open are only offered while no cache is open, and Close only while one
			// is, so a new cache never replaces an open one from this menu.
			bnShorelineCacheCreate.IsEnabled = !ClassShorelineCache.IsOpen;
			bnShorelineCacheOpen.IsEnabled = !ClassShorelineCache.IsOpen;
			bnShorelineCacheClose.IsEnabled = ClassShorelineCache.IsOpen;

			xbShorelineCacheDraw.IsEnabled = ClassShorelineCache.IsOpen;

			xbShorelineCacheDrawShorelineRectangles.IsEnabled = ClassShorelineCache.IsOpen;
			// A disabled check box is also cleared, so the drawing options never stay checked
			// while no cache is open.
			if (!xbShorelineCacheDrawShorelineRectangles.IsEnabled)
			{
				xbShorelineCacheDrawShorelineRectangles.IsChecked = false;
			}

			xbShorelineCacheDrawRectangle.IsEnabled = ClassShorelineCache.IsOpen;
			if (!xbShorelineCacheDrawRectangle.IsEnabled)
			{
				xbShorelineCacheDrawRectangle.IsChecked = false;
			}

			if (!xbShorelineCacheDraw.IsEnabled)
			{
				xbShorelineCacheDraw.IsChecked = false;
			}
			else
			{
				// With a cache open, the draw check box follows the saved setting rather than its
				// last UI state.
				xbShorelineCacheDraw.IsChecked = DefaultSettings.ShorelineCacheDraw;
			}
		}

		private void ShorelineCache_ReviewShorelineCsvFiles(object c, RoutedEventArgs _1)
		{
			WndShorelineCsvFileImageViewer dialog = new()
			{
				Owner = this
			};

			dialog.ShowDialog();
		}

		/// <summary>
		/// Shows the reused window whose selected csv-files the redraw draws while it is visible.
		/// </summary>
		private void ShorelineCache_DrawSelectedCsvFiles(object c, RoutedEventArgs _1)
		{
			wndDrawSelectedCsvFiles.Owner = this;
			wndDrawSelectedCsvFiles.Show();
		}

		private async void ShorelineCache_Show(object c, RoutedEventArgs _1)
		{
			if (IsReady)
			{
				// The check box state is saved to settings before redrawing, and only once the
				// tiles are ready; before that the click changes neither setting nor display.
				DefaultSettings.ShorelineCacheDraw = xbShorelineCacheDraw.IsChecked!.Value;
				await RedrawAllAsync();
			}
		}

		/// <summary>
		/// Create folder
		/// </summary>
		/// <param name="c"></param>
		/// <param name="e"></param>
		private void ShorelineCache_Create(object c, RoutedEventArgs e)
		{
			// Starts browsing from the current cache folder when it exists; otherwise, if the last
			// selection is also gone, the dialog falls back to the desktop.
			string ss = ClassShorelineCache.GetShorelineCacheFolder();

			if (Directory.Exists(ss))
			{
				ShorelineCacheFolderBrowser.InitialDirectory = ss;
			}
			else if (!Directory.Exists(ShorelineCacheFolderBrowser.SelectedPath))
			{
				ShorelineCacheFolderBrowser.RootFolder = Environment.SpecialFolder.DesktopDirectory;
			}

			if (ShorelineCacheFolderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				ss = ShorelineCacheFolderBrowser.SelectedPath;

				// The chosen folder is stored in settings before the cache is created, so the
				// setting is written even if New fails.
				DefaultSettings.ShorelineCacheFolder = ss;

				// No try/catch here, unlike Open, so an exception from New propagates to the
				// dispatcher handler.
				ClassShorelineCache.New(ss);

				// Stored as Open does, so the next start reopens the new cache.
				DefaultSettings.ShorelineCacheOpen = ClassShorelineCache.IsOpen;

				tbShorelineCache.Text = ss;

				// Drawing is turned on directly, without updating
				// DefaultSettings.ShorelineCacheDraw; the next menu open resets the check box from
				// that setting.
				xbShorelineCacheDraw.IsEnabled = true;
				xbShorelineCacheDraw.IsChecked = true;
			}
		}

		private async void ShorelineCache_Close(object c, RoutedEventArgs _1)
		{
			// The submenu is closed and reopened around Close so MenuOpened runs again and the
			// buttons reflect the closed state.
			menuShorelines.IsSubmenuOpen = false;

			ClassShorelineCache.Close();

			// Stores the resulting open state, which is false after a successful close.
			DefaultSettings.ShorelineCacheOpen = ClassShorelineCache.IsOpen;

			menuShorelines.IsSubmenuOpen = true;
			// Only the current view is redrawn, unlike the Show handler, which redraws everything.
			await RedrawAsync();
		}

		/// <summary>
		/// Shoreline Cache
		/// </summary>
		/// <param name="c"></param>
		/// <param name="_1"></param>
		private void ShorelineCache_Delete(object c, RoutedEventArgs _1)
		{
			try
			{
				// Launches a new instance of the Explorer process.
				string s = ClassGlobal.GetDocumentFolder() + "\\Shoreline-Cache";
				// Nothing is deleted here; Explorer is opened on the folder so the user removes it
				// by hand. Quotes keep paths with spaces as one argument.
				Process.Start("Explorer.exe", $"\"{s}\"");

			}
			catch (Exception ex)
			{
				MB.OK(this, ex.Message, "Delete shoreline-cache: An unexpected error occurred");
			}
		}

		private void ShorelineCache_Open(object c, RoutedEventArgs e)
		{
            string ss = ClassShorelineCache.GetShorelineCacheFolder();

			// The initial directory is set even if the folder no longer exists; the dialog then
			// decides where to start.
			ShorelineCacheFolderBrowser.InitialDirectory = ss;

			if (ShorelineCacheFolderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					ss = ShorelineCacheFolderBrowser.SelectedPath;

					ClassShorelineCache.Open(ss);

					// The open state is saved from what Open actually reports, and the folder is
					// only stored after Open returned without throwing.
					DefaultSettings.ShorelineCacheOpen = ClassShorelineCache.IsOpen;

					DefaultSettings.ShorelineCacheFolder = ss;

					tbShorelineCache.Text = ss;

					xbShorelineCacheDraw.IsChecked = true;
					xbShorelineCacheDraw.IsEnabled = true;
				}
				catch (Exception ex)
				{
					// A failed open leaves the settings and the text box unchanged, since they are
					// written only after Open succeeds.
					MB.OK(this, ex.Message, "Could not open the selected 'Shoreline-Cache'");
				}
			}
		}
		#endregion
	}
}
