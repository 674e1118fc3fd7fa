/*
 * Drives the classifier window's life cycle through its visibility, size, closing and loaded
 * events. When the window becomes visible, stored settings are reloaded. The window is then placed
 * back onto a display, and every settings value is copied into a checkbox, text box or field. The
 * controls are set up according to whether a session is defined and which mode is current. Closing
 * is always cancelled: settings are saved, a running classifier is stopped once the user confirms,
 * and the window is hidden so it can be shown again. Loading sets window owners and file-dialog
 * defaults, then starts the control-update timer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows;

public partial class WndClassifier :  Window
{
    /// <summary>
    /// Window visibility changed: restore or hide.
    /// </summary>
    /// <param name="c"></param>
    /// <param name="_1"></param>
    void Window_IsVisibleChanged(      object c, 
                                       DependencyPropertyChangedEventArgs _1)
    {
        // True when the window is being shown; false when it is being hidden, and then the
        // progress windows are hidden with it.
        if (IsVisible)
        {
            // Reloads stored values so the size, position and options saved by Window_Closing are
            // the ones restored here.
            DefaultSettings.Reload();

            Height = DefaultSettings.Height;
            Width = DefaultSettings.Width;

            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;

            // The tuple elements named height and width come back as a corrected position and are
            // used as Top and Left, so a window saved on a display that is no longer present is
            // moved onto one.
            var (height, width) = ClassGlobal
                                 .MoveInToDisplay(Top,
                                                  Left,
                                                  ActualWidth,
                                                  ActualHeight);
            
            Top = height;
            Left = width;

            WindowStartupLocation = DefaultSettings.StartupLocation;

            // Manual sizing lets the restored Height and Width take effect; Window_SizeChanged
            // later switches sizing back to fit the height to the content.
            SizeToContent = SizeToContent.Manual;

            // A layout failure is only logged, and the rest of the setup still runs.
            try
            {
                UpdateLayout();
            }
            catch (Exception ex)
            {
                Log.Write(true,
                          "@E28.038",
                          "WndClassifier.Window_IsVisibleChanged: " + ex.Message);
            }

            // Set the title of the window according to
            // the loaded data . . .
            if (ClassSession.IsUndefined())
            {
                // The order of checks decides the title: an undefined session wins over Samples
                // mode, which wins over an existing session, then Schedules. If none matches, the
                // title is left as it was.
                Title = "Classifier: Undefined Shorelines";
            }
            else if (ClassMode.Current == MODE.Samples)
            {
                Title = "Classifier: " + ClassSession.Current + " Samples";
            }
            else if (ClassSession.Exists())
            {
                Title = "Classifier: " + ClassSession.Current + " Shorelines";
            }
            else if (ClassMode.Current == MODE.Schedules)
            {
                Title = "Classifier: " + ClassSession.Current + " Schedules";
            }

            xbShowScanlinePoints.IsChecked      = DefaultSettings.ShowScanlineProfileEditBox;
            xbAutoOpenProgressTracing.IsChecked = DefaultSettings.AutoOpenProgressTracing;
            xbKeepOpenProgressTracing.IsChecked = DefaultSettings.KeepOpenProgressTracing;
            xbAutoOpenProgressLog.IsChecked     = DefaultSettings.AutoOpenProgressLog;
            xbKeepOpenProgressLog.IsChecked     = DefaultSettings.KeepOpenProgressLog;
            xbDrawScanlineRectangle.IsChecked   = DefaultSettings.DrawScanRectangle;
            xbDrawAllStartPoints.IsChecked      = DefaultSettings.DrawAllStartPoints;
            xbDrawScanMagnifier.IsChecked       = DefaultSettings.DrawScanMagnifier;
            xbDrawScanline.IsChecked            = DefaultSettings.DrawScanline;

            // These shared drawing flags are set again from the checkboxes further down when a
            // session is defined.
            ClassScanlines.DrawScanlineRectangle = DefaultSettings.DrawScanRectangle;
            ClassScanlines.DrawScanline          = DefaultSettings.DrawScanline;

            cbSaveShorelineInterval.SelectedItem = DefaultSettings.SaveShorelineInterval;

            SaveShorelineInterval = DefaultSettings.SaveShorelineInterval;

            // Each scan value is kept in a field and echoed as text into its matching text box.
            scanStepSize = DefaultSettings.ScanStepSize;
            tbScanStepSize.Text = scanStepSize.ToString();

            minScanSteps = DefaultSettings.MinScanSteps;
            tbMinScanSteps.Text = minScanSteps.ToString();

            maxScanSteps = DefaultSettings.MaxScanSteps;
            tbMaxScanSteps.Text = maxScanSteps.ToString();

            scanSteps = DefaultSettings.ScanSteps;
            tbScanSteps.Text = scanSteps.ToString();

            scanMinX = DefaultSettings.MinX;
            tbScanMinX.Text = scanMinX.ToString();

            scanMaxX = DefaultSettings.MaxX;
            tbScanMaxX.Text = scanMaxX.ToString();

            tbMultiScanlineOffsets.Text = DefaultSettings.MultiScanlineOffsets;
            tbOffsetList.Text           = DefaultSettings.OffsetList;
            tbRadiusList.Text           = DefaultSettings.RadiusList;

            // The backup limit lives in shared ClassData, so it applies beyond this window.
            ClassData.MaximumBackups = DefaultSettings.MaximumBackups;
            tbMaximumBackups.Text = $"{DefaultSettings.MaximumBackups}";

            // One local is reused to carry each of the three draw delays into its text box and
            // property.
            ushort drawDelay;

            drawDelay = DefaultSettings.DrawScanRectangleDelay;
            tbDrawScanRectangleDelay.Text = $"{drawDelay}";
            DrawScanRectangleDelay = drawDelay;

            drawDelay = DefaultSettings.DrawScanlineDelay;
            tbDrawScanlineDelay.Text = $"{drawDelay}";
            DrawScanlineDelay = drawDelay;

            drawDelay = DefaultSettings.DrawScanMagnifierDelay;
            tbDrawScanMagnifierDelay.Text = $"{drawDelay}";
            DrawScanMagnifierDelay = drawDelay;

            SaveImageMinP = DefaultSettings.SaveImageMinP;
            SaveImageMaxP = DefaultSettings.SaveImageMaxP;

            // With no defined session there is no scan-line profile to edit: the points text is
            // cleared and save, popup, trace and undo are disabled.
            if (ClassSession.IsUndefined())
            {
                tbScanlineProfilePath.Text = "Undefined scan-line file.";

                SetScanlinePointsText("");

                bnSaveShoreline.IsEnabled = false;
                bnEditPopup.IsEnabled = false;
                bnEditTrace.IsEnabled = false;
                bnEditUndo.IsEnabled = false;

                tbKilometers.Text = "";

                UndefinedCsvFile();
            }
            else
            {
                // Popup and trace start disabled in both branches; here save and undo keep their
                // current state.
                bnEditPopup.IsEnabled = false;
                bnEditTrace.IsEnabled = false;

                LoadScanlineProfile(ClassShorelineTracerData.ScanlineProfileFile);

                // The points text box is shown only when its checkbox is ticked.
                if (xbShowScanlinePoints.IsChecked.Value)
                    tbScanlinePoints.Visibility = Visibility.Visible;
                else
                    tbScanlinePoints.Visibility = Visibility.Collapsed;

                // Owners are set before Show so the progress windows stay above this window.
                WndClassifierProgressLog.Owner = this;
                WndDrawTracingProgress.Owner = this;

                if (xbAutoOpenProgressTracing.IsChecked.Value)
                {
                    WndDrawTracingProgress.Show();
                }


                if (xbAutoOpenProgressLog.IsChecked.Value)
                {
                    WndClassifierProgressLog.Show();
                }

                // A blank model path or a file that no longer exists clears the model; an existing
                // file is shown with its warning background removed.
                var modelFile = ClassModels.GetModelZipFile();

                if (string.IsNullOrWhiteSpace(modelFile))
                {
                    ClearModel();
                }
                else if (File.Exists(modelFile))
                {
                    tbZipFile.Background = null;

                    tbZipFile.Text = modelFile;
                }
                else
                {
                    ClearModel();
                }

                // When a shoreline file exists, both dialogs open on that file and its folder;
                // otherwise they keep the defaults set in Window_Loaded.
                if (ClassShorelineTrace.ShorelineFileExists())
                {
                    openShorelineTraceFile.FileName =

                    saveShorelineTraceFile.FileName =

                        ClassShorelineTrace.ShorelineFile;

                    var dir = Path.GetDirectoryName(ClassShorelineTrace.ShorelineFile)!;

                    openShorelineTraceFile.InitialDirectory =

                    saveShorelineTraceFile.InitialDirectory =
                        dir;
                }

                // Both modified flags are cleared after setup, so filling the controls here does
                // not leave the data marked as changed.
                ClassScanlines.IsModified = false;

                tbStartPointProximity.Text = $"{ClassShorelineTracerData.StartProximity}";

                tbStopPointProximity.Text = $"{ClassShorelineTracerData.StopProximity}";

                ClassShorelineTracerData.IsModified = false;

                short scanWidth  = ClassData.ScanWidth;
                short scanHeight = ClassData.ScanHeight;

                // Tile downloading is ticked only if it is enabled and either a session exists or
                // Schedules mode is current.
                xbDownloadTiles.IsChecked = ClassData.DownloadTiles
                                          && (ClassSession.Exists() || ClassMode.Current == MODE.Schedules);

                xbDrawStartPoint.IsChecked =
                            ClassShorelineTracerData.ShouldDrawStartPoint;

                // Stop points apply only in Sessions mode; in other modes the box is unticked and
                // disabled.
                xbDrawStopPoint.IsChecked = ClassShorelineTracerData.ShouldDrawStopPoint
                                          && ClassMode.Current == MODE.Sessions;
                xbDrawStopPoint.IsEnabled = ClassMode.Current == MODE.Sessions;
                
                tbStepSize.Text = ClassData.GetClassifierStepSize().ToString();

                ClassScanlines.DrawScanlineRectangle = xbDrawScanlineRectangle.IsChecked.Value;
                ClassScanlines.DrawScanline          = xbDrawScanline.IsChecked.Value;

                
                DrawScanMagnifier = xbDrawScanMagnifier.IsChecked.Value;

                // In Samples mode the CSV box shows the samples shape file; in other modes it
                // shows the shoreline file. If the file is missing, UndefinedCsvFile is called
                // instead.
                if (ClassMode.Current == MODE.Samples)
                {
                    if (File.Exists(ClassSamples.ShapeFile))
                    {
                        tbCsvFile.Text = ClassSamples.ShapeFile;

                        tbCsvFile.Background = null;
                    }
                    else
                    {
                        UndefinedCsvFile();
                    }
                }
                else if (ClassShorelineTrace.ShorelineFileExists())
                {
                    tbCsvFile.Text = ClassShorelineTrace.ShorelineFile;

                    tbCsvFile.Background = null;
                }
                else
                {
                    UndefinedCsvFile();
                }


                // The scan-size box turns pink if either dimension is outside
                // MinStepSize..MaxScanSize; for example, a width below MinStepSize flags it even
                // when the height is valid.
                tbSS.Background = null;

                tbSS.Text = $"Scan-Size W{scanWidth}H{scanHeight}";

                if (scanWidth  < ClassData.MinStepSize
                 || scanWidth  > ClassData.MaxScanSize
                 || scanHeight < ClassData.MinStepSize
                 || scanHeight > ClassData.MaxScanSize)
                {
                    tbSS.Background = System.Windows.Media.Brushes.Pink;
                }
                tbSM.Background = null;

                if (ClassData.ScanMode == SCANMODE.WSL)
                    tbSM.Text = "Scan-Mode 'WSL'";
                else
                    tbSM.Text = "Scan-Mode 'WL'";

                // D2 pads the scale to at least two digits, so 7 shows as "07".
                tbTS.Text = $"Tile-Scale = {ClassData.TileScale:D2}";

                // The minimum is clamped to 0..1, then the maximum is raised to match it if lower.
                // For example, min 1.3 and max 0.5 become min 1.0 and max 1.0. The maximum is not
                // clamped otherwise.
                if (SaveImageMinP < 0.0) SaveImageMinP = 0.0;
                else
                if (SaveImageMinP > 1.0) SaveImageMinP = 1.0;

                if (SaveImageMinP > SaveImageMaxP)
                    SaveImageMaxP = SaveImageMinP;

                tbSaveImageMinP.Text = $"{SaveImageMinP:F1}";
                tbSaveImageMaxP.Text = $"{SaveImageMaxP:F1}";

                MainWindow.Object.UpdateTrainerClassifierMenus();

                var len = ClassShorelineTrace.Shoreline.Kilometers;

                // 0.5399568 is 1/1.852, the kilometres-to-nautical-miles factor; for example, 10
                // km shows as 5.400 nms.
                tbKilometers.Text = $" Length: {len:F3} kms, {0.5399568 * len:F3} nms";

            }
        }
        else
        {
            WndClassifierProgressLog.Hide();

            WndDrawTracingProgress.Hide();
            
            Hide();
        }
    }

    /// <summary>
    /// Force Window layout to fit.
    /// </summary>
    /// <param name="c"></param>
    /// <param name="_1"></param>
    void Window_SizeChanged
    (
        object                 c, 
        SizeChangedEventArgs   _1
    )
    {
        // After any resize the height follows the content, while the width stays as the user set
        // it.
        SizeToContent = SizeToContent.Height;
    }

    /// <summary>
    /// For cleanup when the classifier window is closing.
    /// </summary>
    /// <param name="c"></param>
    /// <param name="e"></param>
    async void Window_Closing(          object c, 
                                        CancelEventArgs e)
    {
        // Closing is always cancelled so this window object survives; it ends hidden instead and
        // is set up again by Window_IsVisibleChanged on the next show.
        e.Cancel = true;
        
        if (IsVisible)
        {
            // A second close request made while settings are being saved is ignored.
            if (IsClosing) return;

            IsClosing = true;

            try
            {
                // A failure while offering to save the scan-line profile must not stop the
                // settings from being saved.
                ShouldSaveScanlineProfile();
            }
            catch { }

            DefaultSettings.StartupLocation = WindowStartupLocation.Manual;

            // The state is stored before switching to Normal, so the size and position saved next
            // are the normal window bounds.
            DefaultSettings.WindowState = WindowState;

            WindowState = WindowState.Normal;

            DefaultSettings.Height = ActualHeight;
            DefaultSettings.Width  = ActualWidth;

            DefaultSettings.Left   = Left;

            DefaultSettings.Top    = Top;

            DefaultSettings.Save();

            IsClosing = false;

            // While schedules are tracing, the window is only hidden; the other windows stay open
            // and nothing is stopped.
            if (ClassSchedules.IsTracing)
            {
                Hide();

                return;
            }

            // While classifying, the window is brought forward and the user is asked. Answering no
            // returns with the window still open, because the close was already cancelled. An
            // error from the dialog is swallowed and the classifier is stopped anyway.
            if (ClassData.IsClassifying)
            {
                try
                {
                    Show();

                    Activate();

                    if (!MB.Yes(this,
                                "To close the form, you need to stop the classifier.\r\n\r\n" +
                                "Do you want to stop the classifier now?",
                                "Warning: Could not close the form."))
                        return;
                }
                catch { }

                try
                {
                    // If stopping fails, the error is logged and the window stays open.
                    await StopClassifier();
                }
                catch (Exception ex)
                {
                    Log.Write(true,
                              "@E28.039",
                              "Attempted to exit the application while classifying.\r\n"
                              + ex.Message);

                    return;
                }
            }

            // The magnifier and both progress windows are closed only after any classifier run has
            // been stopped.
            MainWindow.Object.wndImageMagnifier.Close();

            WndClassifierProgressLog.Close();

            WndDrawTracingProgress.Close();
        }

        Hide();
    }

    /// <summary>
    /// Window loaded, setup data and controls . . . 
    /// </summary>
    /// <param name="c"></param>
    /// <param name="_1"></param>
    void Window_Loaded(object c, RoutedEventArgs _1)
    {
        // Owning the shared magnifier window keeps it above this window.
        MainWindow.Object.wndImageMagnifier.Owner = this;

        WndClassifierProgressLog.Title = "Classifier progress: " 
                                       + ClassSession.Current;

        WndClassifierProgressLog.Owner = this;

        WndDrawTracingProgress.Owner = this;

        string dataDir = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

        openShorelineTraceFile.Filter = "Shoreline Trace Files(*.csv)|*.csv|All Files(*.*)|*.*";
        saveShorelineTraceFile.Filter = "Shoreline Trace Files(*.csv)|*.csv|All Files(*.*)|*.*";

        openShorelineTraceFile.Title = "Open a 'Shoreline Trace Points' file . . .";
        saveShorelineTraceFile.Title = "Save a 'Shoreline Trace Points' file . . .";

        // Both dialogs share the same filter, folder, extension and index; only their titles
        // differ.
        openShorelineTraceFile.InitialDirectory =
        saveShorelineTraceFile.InitialDirectory = dataDir;

        openShorelineTraceFile.DefaultExt =
        saveShorelineTraceFile.DefaultExt = "csv";

        openShorelineTraceFile.FilterIndex =
        saveShorelineTraceFile.FilterIndex = 0;

        // The timer starts only after the dialogs and owners are set, and IsReady is raised last
        // to mark setup as finished.
        timerUpdateControls.Start();

        IsReady = true;
    }
}
