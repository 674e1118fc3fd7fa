/*
 * Builds the classifier window's whole visual tree in code. InitializeComponent subscribes the
 * window events, creates each control through small factory helpers that attach its handler,
 * groups them into horizontal rows inside vertical stacks, and docks the header stack at the top
 * of a DockPanel that becomes the window Content. Three popups are anchored below the buttons that
 * share their purpose and are added to the same root. Every field stays null until
 * InitializeComponent runs, so no other member may touch them earlier.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Shoreline_Tracer_Library;
using System.Security.Policy;
using System.Drawing;
using Microsoft.ML.Data;
using System.Windows.Media.Effects;
using Color = System.Windows.Media.Color;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndClassifier.xaml
    /// </summary>
    public partial class WndClassifier : Window
    {
        /// <summary>
        /// Vertical stack docked at the top of the root; holds spControls followed by the row of
        /// tracing buttons.
        /// </summary>
        internal StackPanel spHeader;
        internal StackPanel spControls;
        internal TextBox tbStatus;
        internal TextBox tbCsvFile;
        internal TextBox tbZipFile;
        internal TextBlock tbShorelineCount;
        internal TextBlock tbStepsPerSecond;
        internal TextBlock tbKilometers;
        internal CheckBox xbDrawStartPoint;
        internal Button bnSetStartPoint;
        internal Button bnGotoStartPoint;
        internal Button bnGotoEndPoint;
        internal TextBox tbStartPointProximity;
        internal Border bdModelClass;
        /// <summary>
        /// Holds the whole stop-point row: its checkbox, set, go-to and clear buttons and the
        /// labeled proximity box.
        /// </summary>
        internal StackPanel spDrawing;
        /// <summary>
        /// Wired by hand rather than through CreateCheckBox, so it gets the same handler for both
        /// states but no centered vertical alignment.
        /// </summary>
        internal CheckBox xbDrawStopPoint;
        internal Button bnSetStopPoint;
        internal Button bnGotoStopPoint;
        internal Button bnClearStopPoint;
        internal TextBox tbStopPointProximity;
        /// <summary>
        /// A Border around fixed text, so it can be shown or hidden as one element.
        /// </summary>
        internal Border tbNoInternet;
        internal CheckBox xbDownloadTiles;
        internal Button bnSwitchToTrainer;
        internal TextBox tbStepSize;
        internal TextBlock tbSSmeters;
        internal TextBlock tbTS;
        internal TextBlock tbSS;
        internal TextBlock tbSM;
        internal Button bnProfileDraw;
        /// <summary>
        /// No Checked or Unchecked handler is attached, so its state is only ever read, never
        /// reported.
        /// </summary>
        internal CheckBox xbProfileSample;
        internal Button bnProfiles;
        internal Button bnOrient;
        internal TextBox tbScanlineFile;
        internal TextBlock tbScanlinePoints;
        internal MenuItem menuOptions;
        internal Button bnOpenTracingProgressWindow;
        internal Button bnOpenTracingProgressLog;
        internal CheckBox xbAutoOpenProgressTracing;
        internal CheckBox xbKeepOpenProgressTracing;
        internal CheckBox xbAutoOpenProgressLog;
        internal CheckBox xbKeepOpenProgressLog;
        internal CheckBox xbDrawAllStartPoints;
        /// <summary>
        /// Created empty; no items are added here.
        /// </summary>
        internal ComboBox cbSaveShorelineInterval;
        internal Button bnSaveShorelineNow;
        internal Button bnDeleteBackups;
        internal TextBox tbMaximumBackups;
        internal CheckBox xbSaveClassifiedImages;
        internal TextBox tbSaveImageMinP;
        internal TextBox tbSaveImageMaxP;
        internal Button bnOpenClassifiedImagesFolder;
        internal Button bnDeleteSavedClassifiedScannedImages;
        internal TextBlock tbSavedClassifiedImages;
        internal Button bnTestScan;
        internal Button bnStartTracing;
        internal Button bnStopTracing;
        internal Button bnViewPopup;
        internal Button bnEditPopup;
        internal Button bnEditTrace;
        internal Button bnEditUndo;
        /// <summary>
        /// Shares Button_SaveShorelineNow with bnSaveShorelineNow, so both buttons save the same
        /// way.
        /// </summary>
        internal Button bnSaveShoreline;
        internal TextBlock tbSavedScannedImageFolder;
        internal Popup popupScanlineProfiles;
        internal MenuItem menuNewProfile;
        internal TextBox tbScanMinX;
        internal TextBox tbScanMaxX;
        internal TextBox tbScanSteps;
        /// <summary>
        /// All five Create buttons call Profile_Create, so that handler can tell the profile rows
        /// apart only through its sender.
        /// </summary>
        internal Button bnProfileCreate1;
        internal TextBox tbScanStepSize;
        internal TextBox tbMinScanSteps;
        internal TextBox tbMaxScanSteps;
        internal Button bnProfileCreate2;
        internal TextBox tbRadiusList;
        internal Button bnProfileCreate3;
        internal TextBox tbOffsetList;
        internal Button bnProfileCreate4;
        internal Button bnMultiScanlineAdd;
        internal Button bnMultiScanlineRemove;
        internal ComboBox cbMultiScanlineList;
        internal TextBox tbMultiScanlineOffsets;
        internal Button bnProfileCreate5;
        internal Button menuScanlineProfileSave;
        internal CheckBox xbShowScanlinePoints;
        internal TextBlock tbScanlineProfilePath;
        internal Popup popupViewOptions;
        internal CheckBox xbDrawScanline;
        internal TextBox tbDrawScanlineDelay;
        internal CheckBox xbDrawScanlineRectangle;
        internal TextBox tbDrawScanRectangleDelay;
        internal CheckBox xbDrawScanMagnifier;
        internal TextBox tbDrawScanMagnifierDelay;
        internal CheckBox xbViewPresavedImages;
        internal CheckBox xbViewJustSavedImages;
        internal CheckBox xbViewJustClassifiedImage;
        internal Button bnViewScannedImages;
        internal Button bnViewCsvFiles;
        internal Popup popupEditOpened;
        internal Button menuEditTraceManually;
        internal Button menuEditAppendHidden;
        internal Button menuEditClose;
        internal Button menuEditEnd;
        internal Button menuEditRetraceShorelineData;
        internal Button menuEditRemoveStart;
        internal Button menuEditUndoEnd;
        internal Button menuEditUndoLast;
        internal TextBox tbUndoCount;
        internal Button menuEditUndoAll;
        internal Button menuEditClear;
        internal Button menuShorelineCut;
        internal Button menuShorelineCopy;
        internal Button menuShorelinePaste;
        internal Button menuShorelineDelete;
        internal Button menuOpenEditor;
        internal Button menuEditReload;

        /// <summary>
        /// Order matters: each control must exist before a Row takes it in, and an element can have
        /// only one parent, so each control is placed exactly once. Content is set last, after the
        /// root holds the header and the three popups.
        /// </summary>
        public void InitializeComponent()
        {
            IsVisibleChanged += Window_IsVisibleChanged;
            PreviewKeyDown += Keyboard_PreviewKeyDown;
            SizeChanged += Window_SizeChanged;
            Closing += Window_Closing;
            Loaded += Window_Loaded;

            // Status and files
            tbStatus = CreateTextBox(null);
            tbStatus.IsReadOnly = true;
            tbCsvFile = CreateTextBox(null);
            tbCsvFile.IsReadOnly = true;
            tbZipFile = CreateTextBox(null);
            tbZipFile.IsReadOnly = true;
            tbShorelineCount = new TextBlock { Margin = new Thickness(2) };
            tbStepsPerSecond = new TextBlock { Margin = new Thickness(2) };
            tbKilometers = new TextBlock { Margin = new Thickness(2) };

            // Start point
            xbDrawStartPoint = CreateCheckBox("Draw start point", Classifier_DrawStartPoints);
            bnSetStartPoint = CreateButton("Set start", Classifier_SetStartPoint);
            bnGotoStartPoint = CreateButton("Go to start", Button_GotoStartPoint);
            bnGotoEndPoint = CreateButton("Go to end", Button_GotoEndPoint);
            tbStartPointProximity = CreateTextBox(TextBox_StartPointProximityChanged);

            bdModelClass = new Border { Margin = new Thickness(2) };

            // Stop point
            xbDrawStopPoint = new CheckBox { Content = "Draw stop point", Margin = new Thickness(2) };
            xbDrawStopPoint.Checked += Classifier_DrawStopPoint;
            xbDrawStopPoint.Unchecked += Classifier_DrawStopPoint;
            bnSetStopPoint = CreateButton("Set stop", Classifier_SetStopPoint);
            bnGotoStopPoint = CreateButton("Go to stop", Button_GotoStopPoint);
            bnClearStopPoint = CreateButton("Clear stop", Button_ClearStopPoint);
            tbStopPointProximity = CreateTextBox(TextBox_StopPointProximityChanged);
            spDrawing = Row(xbDrawStopPoint, bnSetStopPoint, bnGotoStopPoint, bnClearStopPoint,
                Labeled("Proximity", tbStopPointProximity));

            tbNoInternet = new Border
            {
                Margin = new Thickness(2),
                Child = new TextBlock { Text = "No internet connection" }
            };

            // Tiles, step size and scanline
            xbDownloadTiles = CreateCheckBox("Download tiles", CheckBox_DownloadTiles);
            bnSwitchToTrainer = CreateButton("Trainer", Button_SwitchToTrainer);
            tbStepSize = CreateTextBox(Classifier_ImageStepSizeChanged);
            tbSSmeters = new TextBlock { Margin = new Thickness(2) };
            tbTS = new TextBlock { Margin = new Thickness(2) };
            tbSS = new TextBlock { Margin = new Thickness(2) };
            tbSM = new TextBlock { Margin = new Thickness(2) };
            bnProfileDraw = CreateButton("Draw profile", Profile_Draw);
            xbProfileSample = new CheckBox { Content = "Sample", Margin = new Thickness(2) };
            bnProfiles = CreateButton("Profiles", Popup_ProfilesOpen);
            bnOrient = CreateButton("Orient", Classifier_Orient);
            tbScanlineFile = CreateTextBox(null);
            tbScanlineFile.IsReadOnly = true;
            tbScanlinePoints = new TextBlock { Margin = new Thickness(2) };

            // Options menu
            bnOpenTracingProgressWindow = CreateButton("Open tracing progress", Button_OpenTracingProgressWindow);
            bnOpenTracingProgressLog = CreateButton("Open tracing log", Button_OpenTracingProgressLog);
            xbAutoOpenProgressTracing = CreateCheckBox("Auto open progress", CheckBox_AutoOpenProgressTracing);
            xbKeepOpenProgressTracing = CreateCheckBox("Keep progress open", CheckBox_KeepOpenProgressTracing);
            xbAutoOpenProgressLog = CreateCheckBox("Auto open log", CheckBox_AutoOpenProgressLog);
            xbKeepOpenProgressLog = CreateCheckBox("Keep log open", CheckBox_KeepOpenProgressLog);
            Button bnCreateAllStartPointList = CreateButton("Create start point list", Button_CreateAllStartPointList);
            xbDrawAllStartPoints = CreateCheckBox("Draw all start points", CheckBox_DrawAllStartPoints);
            cbSaveShorelineInterval = new ComboBox { MinWidth = 60, Margin = new Thickness(2) };
            cbSaveShorelineInterval.SelectionChanged += ComboBox_SaveShorelineInterval;
            bnSaveShorelineNow = CreateButton("Save now", Button_SaveShorelineNow);
            bnDeleteBackups = CreateButton("Delete backups", Button_DeleteBackups);
            tbMaximumBackups = CreateTextBox(TextBox_MaximumBackups);
            xbSaveClassifiedImages = CreateCheckBox("Save classified images", CheckBox_SaveClassifiedImages);
            tbSaveImageMinP = CreateTextBox(TextBox_SaveImageMinPChanged);
            tbSaveImageMaxP = CreateTextBox(TextBox_SaveImageMaxPChanged);
            bnOpenClassifiedImagesFolder = CreateButton("Open images folder", Button_OpenSavedClassifiedImagesFolder);
            bnDeleteSavedClassifiedScannedImages = CreateButton("Delete saved images", Button_DeleteSavedClassifiedScannedImages);
            tbSavedClassifiedImages = new TextBlock { Margin = new Thickness(2) };

            menuOptions = new MenuItem { Header = "Options" };
            menuOptions.SubmenuOpened += Classifier_OptionsMenuOpened;
            menuOptions.Items.Add(Row(bnOpenTracingProgressWindow, xbAutoOpenProgressTracing, xbKeepOpenProgressTracing));
            menuOptions.Items.Add(Row(bnOpenTracingProgressLog, xbAutoOpenProgressLog, xbKeepOpenProgressLog));
            menuOptions.Items.Add(Row(bnCreateAllStartPointList, xbDrawAllStartPoints));
            menuOptions.Items.Add(Row(Labeled("Save interval", cbSaveShorelineInterval), bnSaveShorelineNow));
            menuOptions.Items.Add(Row(bnDeleteBackups, Labeled("Maximum backups", tbMaximumBackups)));
            menuOptions.Items.Add(Row(xbSaveClassifiedImages, Labeled("Min", tbSaveImageMinP), Labeled("Max", tbSaveImageMaxP)));
            menuOptions.Items.Add(Row(bnOpenClassifiedImagesFolder, bnDeleteSavedClassifiedScannedImages, tbSavedClassifiedImages));
            MenuItem menuHelp = new MenuItem { Header = "Help" };
            menuHelp.SubmenuOpened += Help_MenuOpened;
            foreach ((string header, RoutedEventHandler click) in new (string, RoutedEventHandler)[] { ("Classifier", Help_Classifier),
                ("Document folders", Help_Document), ("Tile-cache folder", Help_TileCache), ("Trainer", Help_Trainer), ("World", Help_World),
                ("Plot", Help_Plot), ("Tiles", Help_Tiles), ("View", Help_View), ("Content", Help_Content), ("About", Help_About) })
            {
                MenuItem item = new MenuItem { Header = header };
                item.Click += click;
                menuHelp.Items.Add(item);
            }
            Menu menu = new Menu();
            menu.Items.Add(menuOptions);
            menu.Items.Add(menuHelp);

            // Tracing and editing
            bnTestScan = CreateButton("Test scan", Classifier_TestScan);
            bnStartTracing = CreateButton("Start", Classifier_StartResume);
            bnStopTracing = CreateButton("Stop", Classifier_Stop);
            bnViewPopup = CreateButton("View", View_PopupOpen);
            bnEditPopup = CreateButton("Edit", Edit_PopupOpen);
            bnEditTrace = CreateButton("Trace manually", Edit_TraceManually);
            bnEditUndo = CreateButton("Undo", Edit_Undo);
            bnSaveShoreline = CreateButton("Save", Button_SaveShorelineNow);
            tbSavedScannedImageFolder = new TextBlock { Margin = new Thickness(2) };

            spControls = new StackPanel { Orientation = Orientation.Vertical };
            spControls.Children.Add(Row(Labeled("Status", tbStatus), Labeled("CSV", tbCsvFile), Labeled("ZIP", tbZipFile)));
            spControls.Children.Add(Row(Labeled("Shorelines", tbShorelineCount), Labeled("Steps/s", tbStepsPerSecond), Labeled("km", tbKilometers)));
            spControls.Children.Add(Row(xbDrawStartPoint, bnSetStartPoint, bnGotoStartPoint, bnGotoEndPoint,
                Labeled("Proximity", tbStartPointProximity), bdModelClass));
            spControls.Children.Add(spDrawing);
            spControls.Children.Add(Row(tbNoInternet, xbDownloadTiles, bnSwitchToTrainer));
            spControls.Children.Add(Row(Labeled("Step size", tbStepSize), tbSSmeters, tbTS, tbSS, tbSM));
            spControls.Children.Add(Row(bnProfileDraw, xbProfileSample, bnProfiles, bnOrient,
                Labeled("Scanline", tbScanlineFile), tbScanlinePoints));
            spControls.Children.Add(menu);
            spControls.Children.Add(tbSavedScannedImageFolder);

            // The tracing buttons sit outside spControls, which the update timer disables while
            // tracing: it enables Stop and the others one by one.
            spHeader = new StackPanel { Orientation = Orientation.Vertical };
            spHeader.Children.Add(spControls);
            spHeader.Children.Add(Row(bnTestScan, bnStartTracing, bnStopTracing, bnViewPopup, bnEditPopup,
                bnEditTrace, bnEditUndo, bnSaveShoreline));

            // Scanline profiles popup
            Button bnProfileCreateFromGrid = CreateButton("Create from grid", Profile_CreateFromGrid);
            tbScanMinX = CreateTextBox(TextBox_ScanMinXChanged);
            tbScanMaxX = CreateTextBox(TextBox_ScanMaxXChanged);
            tbScanSteps = CreateTextBox(TextBox_ScanStepsChanged);
            bnProfileCreate1 = CreateButton("Create", Profile_Create);
            tbScanStepSize = CreateTextBox(TextBox_ScanStepSizeChanged);
            tbMinScanSteps = CreateTextBox(TextBox_MinScanStepsChanged);
            tbMaxScanSteps = CreateTextBox(TextBox_MaxScanStepsChanged);
            bnProfileCreate2 = CreateButton("Create", Profile_Create);
            tbRadiusList = CreateTextBox(TextBox_RadiusListChanged);
            bnProfileCreate3 = CreateButton("Create", Profile_Create);
            tbOffsetList = CreateTextBox(TextBox_OffsetListChanged);
            bnProfileCreate4 = CreateButton("Create", Profile_Create);
            bnMultiScanlineAdd = CreateButton("Add", Profile_MultiScanlineAdd);
            bnMultiScanlineRemove = CreateButton("Remove", Profile_MultiScanlineRemove);
            cbMultiScanlineList = new ComboBox { MinWidth = 60, Margin = new Thickness(2) };
            cbMultiScanlineList.SelectionChanged += ComboBox_MultiScanlineListChanged;
            tbMultiScanlineOffsets = CreateTextBox(TextBox_MultiScanlineOffsetChanged);
            bnProfileCreate5 = CreateButton("Create", Profile_Create);

            menuNewProfile = new MenuItem { Header = "New profile" };
            menuNewProfile.SubmenuOpened += Profile_NewOpened;
            menuNewProfile.Items.Add(bnProfileCreateFromGrid);
            menuNewProfile.Items.Add(Row(Labeled("Min X", tbScanMinX), Labeled("Max X", tbScanMaxX),
                Labeled("Steps", tbScanSteps), bnProfileCreate1));
            menuNewProfile.Items.Add(Row(Labeled("Step size", tbScanStepSize), Labeled("Min steps", tbMinScanSteps),
                Labeled("Max steps", tbMaxScanSteps), bnProfileCreate2));
            menuNewProfile.Items.Add(Row(Labeled("Radii", tbRadiusList), bnProfileCreate3));
            menuNewProfile.Items.Add(Row(Labeled("Offsets", tbOffsetList), bnProfileCreate4));
            menuNewProfile.Items.Add(Row(bnMultiScanlineAdd, bnMultiScanlineRemove, cbMultiScanlineList,
                Labeled("Offsets", tbMultiScanlineOffsets), bnProfileCreate5));
            Menu profileMenu = new Menu();
            profileMenu.Items.Add(menuNewProfile);

            menuScanlineProfileSave = CreateButton("Save", Profile_Save);
            xbShowScanlinePoints = CreateCheckBox("Show scanline points", CheckBox_ShowScanlinePoints);
            tbScanlineProfilePath = new TextBlock { Margin = new Thickness(2) };

            StackPanel spProfiles = new StackPanel { Orientation = Orientation.Vertical };
            spProfiles.Children.Add(profileMenu);
            spProfiles.Children.Add(Row(CreateButton("Select", Profile_Select), CreateButton("Edit", Profile_Edit),
                menuScanlineProfileSave, CreateButton("Save as", Profile_SaveAs), CreateButton("Close", Profile_Close)));
            spProfiles.Children.Add(xbShowScanlinePoints);
            spProfiles.Children.Add(tbScanlineProfilePath);

            popupScanlineProfiles = CreatePopup(bnProfiles, spProfiles);
            popupScanlineProfiles.Opened += Popup_ProfilesOpened;

            // View options popup
            xbDrawScanline = CreateCheckBox("Draw scanline", CheckBox_DrawScanline);
            tbDrawScanlineDelay = CreateTextBox(TextBox_DrawScanLineDelayChanged);
            xbDrawScanlineRectangle = CreateCheckBox("Draw scan rectangle", CheckBox_DrawScanlineRectangle);
            tbDrawScanRectangleDelay = CreateTextBox(TextBox_DrawScanRectangleDelayChanged);
            xbDrawScanMagnifier = CreateCheckBox("Draw magnifier", CheckBox_DrawScanMagnifier);
            tbDrawScanMagnifierDelay = CreateTextBox(TextBox_DrawScanMagnifierDelayChanged);
            xbViewPresavedImages = CreateCheckBox("View presaved images", CheckBox_ViewPresavedImage);
            xbViewJustSavedImages = CreateCheckBox("View just saved images", CheckBox_DrawJustSavedImage);
            xbViewJustClassifiedImage = CreateCheckBox("View just classified image", CheckBox_DrawJustClassifiedImage);
            bnViewScannedImages = CreateButton("Scanned images", Button_ViewScannedImages);
            bnViewCsvFiles = CreateButton("CSV files", Button_ViewCsvFiles);

            StackPanel spViewOptions = new StackPanel { Orientation = Orientation.Vertical };
            spViewOptions.Children.Add(Row(xbDrawScanline, Labeled("Delay", tbDrawScanlineDelay)));
            spViewOptions.Children.Add(Row(xbDrawScanlineRectangle, Labeled("Delay", tbDrawScanRectangleDelay)));
            spViewOptions.Children.Add(Row(xbDrawScanMagnifier, Labeled("Delay", tbDrawScanMagnifierDelay)));
            spViewOptions.Children.Add(xbViewPresavedImages);
            spViewOptions.Children.Add(xbViewJustSavedImages);
            spViewOptions.Children.Add(xbViewJustClassifiedImage);
            spViewOptions.Children.Add(Row(bnViewScannedImages, bnViewCsvFiles));

            popupViewOptions = CreatePopup(bnViewPopup, spViewOptions);
            popupViewOptions.Opened += View_ViewOptionsOpened;

            // Edit popup
            menuEditTraceManually = CreateButton("Trace manually", Edit_TraceManually);
            menuEditAppendHidden = CreateButton("Append hidden", Edit_AppendHidden);
            menuEditClose = CreateButton("Close", Edit_Close);
            menuEditEnd = CreateButton("End", Edit_End);
            menuEditRetraceShorelineData = CreateButton("Retrace shoreline data", Edit_RetraceShorelineData);
            menuEditRemoveStart = CreateButton("Remove start", Edit_RemoveStart);
            menuEditUndoEnd = CreateButton("Undo end", Edit_UndoEnd);
            menuEditUndoLast = CreateButton("Undo last", Edit_UndoLastN);
            tbUndoCount = CreateTextBox(TextBox_UndoCountChanged);
            menuEditUndoAll = CreateButton("Undo all", Edit_UndoAll);
            menuEditClear = CreateButton("Clear", Edit_Clear);
            menuShorelineCut = CreateButton("Cut", Edit_ShorelineCut);
            menuShorelineCopy = CreateButton("Copy", Edit_ShorelineCopy);
            menuShorelinePaste = CreateButton("Paste", Edit_ShorelinePaste);
            menuShorelineDelete = CreateButton("Delete", Edit_ShorelineDelete);
            menuOpenEditor = CreateButton("Open editor", Edit_OpenEditor);
            menuEditReload = CreateButton("Reload", Edit_Reload);

            StackPanel spEdit = new StackPanel { Orientation = Orientation.Vertical };
            spEdit.Children.Add(Row(menuEditTraceManually, menuEditAppendHidden, menuEditClose, menuEditEnd));
            spEdit.Children.Add(Row(menuEditRetraceShorelineData, menuEditRemoveStart));
            spEdit.Children.Add(Row(menuEditUndoEnd, menuEditUndoLast, tbUndoCount, menuEditUndoAll, menuEditClear));
            spEdit.Children.Add(Row(menuShorelineCut, menuShorelineCopy, menuShorelinePaste, menuShorelineDelete));
            spEdit.Children.Add(Row(menuOpenEditor, menuEditReload));

            popupEditOpened = CreatePopup(bnEditPopup, spEdit);
            popupEditOpened.Opened += Edit_PopupOpened;

            DockPanel root = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(spHeader, Dock.Top);
            root.Children.Add(spHeader);
            root.Children.Add(popupScanlineProfiles);
            root.Children.Add(popupViewOptions);
            root.Children.Add(popupEditOpened);
            Content = root;
        }

        private static Button CreateButton(string content, RoutedEventHandler click)
        {
            // Padding runs left, top, right, bottom, giving 4 units of room beside the text and 1
            // above and below.
            Button button = new Button { Content = content, Margin = new Thickness(2), Padding = new Thickness(4, 1, 4, 1) };
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Both Checked and Unchecked call the same handler, so the handler must read IsChecked to
        /// learn the new state; setting IsChecked from code also raises it.
        /// </summary>
        private static CheckBox CreateCheckBox(string content, RoutedEventHandler toggled)
        {
            CheckBox checkBox = new CheckBox { Content = content, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center };
            checkBox.Checked += toggled;
            checkBox.Unchecked += toggled;
            return checkBox;
        }

        /// <summary>
        /// Pass null for read-only display boxes that need no handler.
        /// </summary>
        private static TextBox CreateTextBox(TextChangedEventHandler changed)
        {
            TextBox textBox = new TextBox { MinWidth = 40, Margin = new Thickness(2) };
            // The guard is needed because attaching a null routed event handler throws
            // ArgumentNullException.
            if (changed != null)
                textBox.TextChanged += changed;
            return textBox;
        }

        /// <summary>
        /// Adds the given elements left to right in argument order; an element that already has a
        /// parent panel makes the add throw.
        /// </summary>
        private static StackPanel Row(params UIElement[] children)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (UIElement child in children)
                panel.Children.Add(child);
            return panel;
        }

        /// <summary>
        /// Wraps the caption and the element in a row of their own, so an outer Row treats the pair
        /// as a single child; for example, Labeled("Proximity", box) is a two-child horizontal
        /// panel.
        /// </summary>
        private static StackPanel Labeled(string label, UIElement element)
        {
            return Row(new TextBlock { Text = label, Margin = new Thickness(2), VerticalAlignment = VerticalAlignment.Center }, element);
        }

        /// <summary>
        /// The popup starts closed and stays open once shown until it is closed again; it appears
        /// below placementTarget inside a white, gray-edged border.
        /// </summary>
        private static Popup CreatePopup(UIElement placementTarget, UIElement content)
        {
            return new Popup
            {
                PlacementTarget = placementTarget,
                Placement = PlacementMode.Bottom,
                Child = new Border
                {
                    Background = System.Windows.Media.Brushes.White,
                    BorderBrush = System.Windows.Media.Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(4),
                    Child = content
                }
            };
        }
    }
}
