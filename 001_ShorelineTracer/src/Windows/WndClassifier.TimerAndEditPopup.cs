/*
 * Keeps the classifier dialog's buttons, menus and status fields in step with the shoreline
 * tracing state, and handles the dialog's colour, edit-popup and undo commands. A timer drives
 * Timer_UpdateControls, which reads shared static state in ClassShorelineTrace,
 * ClassShorelineTracerData, ClassSession, ClassData and ClassMode. It then sets enabled flags,
 * texts and highlight colours, and may autosave through SaveShorelineNow. The command handlers
 * change the same shared state (trace mode, points, colours, start point) and then ask
 * MainWindow.Object to save, navigate or redraw, so the next timer tick shows the result. The
 * popup and menu opened handlers set each edit item's state at the moment the popup or menu opens.
 */
using Microsoft.Web.WebView2.Wpf;
using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// TensorFlow Image Classifier Windows Dialog
    /// </summary>
    public partial class WndClassifier : Window
    {
        #region Classifier-routines
        /// <summary>
        /// Timer Update Controls
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Timer_UpdateControls(object c, EventArgs _)
        {
            // The timer stays stopped for the whole pass because the method awaits the internet
            // check below; without this a slow check could let a second tick start before the
            // first finishes.
            timerUpdateControls.Stop();
            try
            {
                // While a download runs or no session is defined, both save buttons are disabled
                // and autosave is skipped.
                if (MainWindow.Object.WndWebView.IsDownloadBusy || ClassSession.IsUndefined())
                {
                    bnSaveShorelineNow.IsEnabled = false;
                    bnSaveShoreline.IsEnabled = false;
                }
                else
                {
                    bnSaveShorelineNow.IsEnabled = ClassShorelineTrace.IsModified;
                    bnSaveShoreline.IsEnabled = ClassShorelineTrace.IsModified;
                    // Autosave runs only for an interval of 10 or more points; any value of 9 or
                    // less turns it off.
                    if (SaveShorelineInterval > 9)
                    {
                        // Counts the points added since the last autosave, for example 60 points
                        // with PriorSaveCount 40 gives 20. After an undo the count can fall below
                        // PriorSaveCount, which makes this negative, so no save happens until the
                        // shoreline grows past the old mark plus the interval. An overflow throws
                        // and is logged by the catch below.
                        int interval = checked(ClassShorelineTrace.Shoreline.Points.Count - ClassShorelineTrace.PriorSaveCount);
                        if (interval >= SaveShorelineInterval)
                        {
                            // The mark moves forward even when nothing is modified, so the next
                            // autosave waits a full interval from here.
                            ClassShorelineTrace.PriorSaveCount = ClassShorelineTrace.Shoreline.Points.Count;
                            if( ClassShorelineTrace.IsModified)
                            {
                                SaveShorelineNow();
                            }
                        }
                    }
                }

                // The range checks come first, so the width-per-step division is only evaluated
                // when scanSteps has passed them.
                bnProfileCreate1.IsEnabled = ClassData.MinScanSteps <= scanSteps &&
                                            scanSteps <= ClassData.MaxScanSteps &&
                                             0 < checked(scanMaxX - scanMinX)/scanSteps;
                // The second profile option needs a step size inside the configured limits and
                // between 3 and 32 scan steps.
                bnProfileCreate2.IsEnabled = ClassData.MinStepSize <= scanStepSize &&
                                            scanStepSize <= ClassData.MaxStepSize &&
                                             3 <= scanSteps && scanSteps <= 32;

                // The orient button is outlined in red and asks "Orient 0?" whenever the main
                // image is rotated.
                if (MainWindow.Object.IsRotated())
                {
                    bnOrient.BorderBrush = Brushes.Red;
                    bnOrient.Content = "Orient 0?";
                }
                else
                {
                    bnOrient.BorderBrush = Brushes.Black;
                    bnOrient.Content = "Orient";
                }

                // On every tick the start-point drawing checkbox is cleared while
                // ClassCalibration.DrawStartPoint is set.
                if (ClassCalibration.DrawStartPoint) 
                {
                    xbDrawStartPoint.IsChecked = false;
                }

                // Internet
                if (ClassData.DownloadTiles)
                {
                    // The connection is checked only when tiles are downloaded; otherwise the
                    // no-internet notice stays hidden.
                    if (await ClassInternet.ConnectionExists())
                    {
                        tbNoInternet.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        tbNoInternet.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    tbNoInternet.Visibility = Visibility.Hidden;
                }

                // count starts as the number of points behind the file named in tbCsvFile. It is
                // forced to 0 for a test scan or a missing file, and recomputed below when tracing
                // is idle. It finally decides whether "undo all" is offered.
                int count;

                if (ClassSession.IsUndefined())
                {
                    UndefinedCsvFile();
                    count = 0;
                }
                else if (ClassMode.Current == MODE.Calibration)
                {
                    // In calibration mode the box shows the traced sample file instead of the
                    // session shoreline file.
                    tbCsvFile.Text = ClassSamples.GetTracedSampleFile();
                    count = ClassShorelineTrace.TotalPoints;
                    tbCsvFile.Background = null;
                }
                else
                {
                    tbCsvFile.Text = ClassShorelineTrace.ShorelineFile;
                    count = ClassShorelineTrace.TotalPoints;
                    tbCsvFile.Background = null;
                }

                // The test-scan and missing-file checks run after the file name is chosen, so they
                // override the text and background set above.
                if (TestScanStarted)
                {
                    tbCsvFile.Text = "Calibration test scan ...";
                    tbCsvFile.Background = Brushes.Pink;
                    count = 0;
                }
                else if( File.Exists(tbCsvFile.Text) == false)
                {
                    SetStatus("Could not find the shoreline csv-file.");
                    tbCsvFile.Background = Brushes.Pink;
                    count = 0;
                }
                else
                {
                    tbCsvFile.Background = null;
                }

                tbShorelineCount.Text = $"Areas {ClassShorelineTrace.TotalAreas()}, " +
                                        $"shorelines {ClassShorelineTrace.TotalLines()}, " +
                                        $"total points {ClassShorelineTrace.TotalPoints}";

                // Busy classifying or tracing, or having no session, disables the tracing and
                // editing controls. Stop stays available only while something is actually running.
                if ( ClassData.IsClassifying || ClassData.IsTracing || ClassSession.IsUndefined())
                {
                    // busy classifying or tracing or no session
                    bnStopTracing.IsEnabled = ClassData.IsClassifying || 
                                              ClassData.IsTracing;
                    tbStopPointProximity.IsEnabled = false;
                    bnGotoStartPoint.IsEnabled = false;
                    bnClearStopPoint.IsEnabled = false;
                    bnGotoStopPoint.IsEnabled = false;
                    bnSetStopPoint.IsEnabled = false;
                    bnGotoEndPoint.IsEnabled = false;
                    bnStartTracing.IsEnabled = false;
                    bnEditPopup.IsEnabled = false;
                    bnEditTrace.IsEnabled = false;
                    bnEditUndo.IsEnabled = false;
                    spControls.IsEnabled = false;
                }
                else
                {
                    // model selected and startpoint set
                    spControls.IsEnabled = ClassModels.TypeModel == TypeModel.Micro;
                    bnEditPopup.IsEnabled = true;
                    bnEditTrace.IsEnabled = true;
                    bnEditUndo.IsEnabled = true;

                    // traced shoreline
                    count = ClassShorelineTrace.Shoreline.Points.Count;
                    if (count > 0) 
                    {
                        if( ClassShorelineTrace.Shoreline.Points[count-1].ToUpper() == "END" ||
                            (ClassShorelineTrace.Shoreline.Points.Count > 1 &&
                            ClassShorelineTrace.Shoreline.Points[0] == ClassShorelineTrace.Shoreline.Points[count-1]))
                        {
                            count = 0;
                        }
                    }
                    // A positive count means an open shoreline that can be undone or continued.
                    if (count > 0)
                    {
                        // menu
                        menuEditUndoLast.IsEnabled = true;
                        menuEditUndoEnd.IsEnabled = true;

                        // button
                        bnEditUndo.IsEnabled = true;
                        bnGotoStartPoint.IsEnabled = true;
                        bnGotoEndPoint.IsEnabled = true;
                    }
                    else
                    {
                        bnGotoEndPoint.IsEnabled = false;
                        menuEditUndoLast.IsEnabled = false;
                        menuEditUndoEnd.IsEnabled = false;
                        bnEditUndo.IsEnabled = false;
                    }

                    // has startpoint
                    if (ClassShorelineTracerData.StartPoint == null )
                    {
                        menuEditRemoveStart.IsEnabled = false;
                        bnSetStartPoint.IsEnabled = true;
                        bnSetStopPoint.IsEnabled = false;
                    }
                    else
                    {
                        menuEditRemoveStart.IsEnabled = true;
                        bnSetStartPoint.IsEnabled = false;
                        bnSetStopPoint.IsEnabled = ClassMode.Current == MODE.Sessions;
                    }

                    // zip-file
                    string zip = ClassModels.GetModelZipFile();
                    if (File.Exists(zip))
                    {
                        tbZipFile.Text = zip;
                        tbZipFile.Background = null;

                        // While the main window is placing a start point, the set and goto start
                        // buttons stay off until placement ends.
                        if( MainWindow.Object.SetStartPoint)
                        {
                            bnSetStartPoint.IsEnabled = false;
                            bnGotoStartPoint.IsEnabled = false;
                        }
                        else if (ClassShorelineTracerData.StartPoint == null)
                        {
                            //no startpoint
                            bnStartTracing.IsEnabled = false;
                            bnSetStopPoint.IsEnabled = false;
                            bnSetStartPoint.IsEnabled = true;

                            // With no start point, tracing can still resume from the end of an
                            // open shoreline. The start-point proximity is not used in that case.
                            if (count == 0)
                            {
                                // startpoint not shown
                                bnGotoStartPoint.IsEnabled = false;
                            }
                            else
                            {
                                // startpoint shown, ignore startpoint proximity
                                bnStartTracing.Content = "Resume tracing";
                                bnStartTracing.IsEnabled = true;
                                bnTestScan.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // has startpoint
                            bnSetStopPoint.IsEnabled = ClassMode.Current == MODE.Sessions;

                            if (count == 0)
                            {
                                bnGotoStartPoint.IsEnabled = true;
                                bnStartTracing.Content = "Start tracing";

                                // A NaN start angle means no direction is known yet. The user is
                                // prompted, and tracing and test scan are not enabled on this
                                // path.
                                if ( double.IsNaN(ClassShorelineTracerData.StartPoint.Angle) )
                                {
                                    // set direction when shoreline point is not a starting point within a shoreline
                                    SetStatus("Set the start-point direction . . .");
                                }
                                else
                                {
                                    bnStartTracing.IsEnabled = true;
                                    bnTestScan.IsEnabled = true;
                                }
                            }
                            else
                            {
                                // tracing
                                bnStartTracing.Content = "Resume tracing";
                                bnStartTracing.IsEnabled = true;
                                bnTestScan.IsEnabled = true;
                            }
                        }
                    }
                    else
                    {
                        // zip is undefined
                        tbZipFile.Text = "Undefined 'Micro-Model' image-classifier zip-file.";
                        tbZipFile.Background = Brushes.Pink;
                        bnStartTracing.IsEnabled = false;
                    }
                }
                // Tracing cannot start without scanline points, whatever the branches above
                // decided.
                if( string.IsNullOrWhiteSpace(tbScanlinePoints.Text))
                {
                    bnStartTracing.IsEnabled = false;
                }

                if ( count > 0 )
                {
                    menuEditUndoAll.IsEnabled = true;
                }
                else
                {
                    menuEditUndoAll.IsEnabled = false;
                }
                // The start proximity is marked pink outside 2 to 10 classifier steps. For
                // example, with step size 8 the accepted range is 16 to 80, so a proximity of 12
                // is flagged.
                byte stepSize = ClassData.GetClassifierStepSize();
                byte proximity = ClassShorelineTracerData.StartProximity;
                if (proximity < 2 * stepSize || 10 * stepSize < proximity)
                {
                    tbStartPointProximity.Background = Brushes.Pink;
                }
                else
                {
                    tbStartPointProximity.Background = null;
                }

                // stop point
                if (ClassMode.Current == MODE.Sessions)
                {
                    // maybe set-button
                    tbStopPointProximity.IsEnabled = ClassShorelineTracerData.StopPoint == null;
                    bnClearStopPoint.IsEnabled = ClassShorelineTracerData.StopPoint != null;
                    bnGotoStopPoint.IsEnabled = ClassShorelineTracerData.StopPoint != null;
                    bnSetStopPoint.IsEnabled = ClassShorelineTracerData.StopPoint == null;
                    xbDrawStopPoint.IsEnabled = true;
                }
                else
                {
                    // no-start-stop-point version
                    tbStopPointProximity.IsEnabled = false;
                    bnClearStopPoint.IsEnabled = false;
                    xbDrawStopPoint.IsEnabled = false;
                    xbDrawStopPoint.IsChecked = false;
                    bnGotoStopPoint.IsEnabled = false;
                    bnSetStopPoint.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with its stack trace and not rethrown, so the restart
                // below still runs and the updates continue.
                Log.Write(severity:true, "@E28.040", $"WndClassifier.{nameof(Timer_UpdateControls)}: {e.Message}\r\n{e.StackTrace}");
            }

            // Restarting only after the full pass keeps at most one update running at a time.
            timerUpdateControls.Start();
        }

        /// <summary>
        /// Save manual traced shorelines now
        /// </summary>
        private void SaveShorelineNow()
        {
            // Saving is skipped without a session or during a download. Timer_UpdateControls
            // applies the same conditions before it calls this method.
            if (ClassSession.IsUndefined())
            {
                return;
            }

            // prevent saving while downloading indirectly
            if (MainWindow.Object.WndWebView.IsDownloadBusy)
            {
                return;
            }

            // A save ends manual tracing and returns the trace mode to APPEND before the
            // shorelines are written.
            ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.APPEND;
            IsManuallyTracing(false);

            // The button text is read before it is reset, so the code knows whether manual tracing
            // was active. If it was, the dialog is brought back to the front afterwards.
            bool tracing = "Tracing" == (string)bnEditTrace.Content;

            bnEditTrace.Content = "Trace...";
            // The trace button stays disabled while MainWindow saves, then is re-enabled with a
            // green background.
            bnEditTrace.IsEnabled = false;
            MainWindow.Object.SaveShorelines();
            bnEditTrace.Background = Brushes.LightGreen;
            bnEditTrace.IsEnabled = true;

            if (tracing)
            {
                Activate();
                bnEditTrace.Focus();
            }
        }

        /// <summary>
        /// Point Color
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Point_Color(object c, RoutedEventArgs _)
        {
            try
            {
                // The dialog is called with the current colour, and its result is stored directly.
                // The data is then marked modified and the main view redrawn with the new point
                // colour.
                ClassShorelineTracerData.PointColor = ClassChooseColorDialog.Show(ClassShorelineTracerData.PointColor);
                ClassShorelineTracerData.IsModified = true;
                await MainWindow.Object.RedrawAsync();
            }
            catch(Exception e)
            {
                Log.Write(severity: true, "@E28.041", $"WndClassifier.{nameof(Line_Color)}: {e.Message}");
            } 
        }

        /// <summary>
        /// Line Color
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Line_Color(object c, RoutedEventArgs _)
        {
            try
            {
                // Same flow as Point_Color, applied to the line colour.
                ClassShorelineTracerData.LineColor = ClassChooseColorDialog.Show(ClassShorelineTracerData.LineColor);
                ClassShorelineTracerData.IsModified = true;
                await MainWindow.Object.RedrawAsync();
            }
            catch (Exception e)
            {
                Log.Write(severity: true, "@E28.042", $"WndClassifier.{nameof(Line_Color)}: {e.Message}");
            }
        }

        /// <summary>
        /// Area Color
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Area_Color(object c, RoutedEventArgs _)
        {
            try
            {
                System.Windows.Media.Color color = ClassShorelineTracerData.AreaColor;
                color = ClassChooseColorDialog.Show(color);
                // A fully transparent choice, either all-zero ARGB or Colors.Transparent (alpha 0
                // with white), is replaced by ClassShorelineTracerData.LANDA instead of being
                // stored.
                if (color == System.Windows.Media.Color.FromArgb(0, 0, 0, 0) ||
                    color == System.Windows.Media.Colors.Transparent)
                {
                    // transparent
                    ClassShorelineTracerData.AreaColor = ClassShorelineTracerData.LANDA;
                }
                else
                {
                    ClassShorelineTracerData.AreaColor = color;
                }
                
                ClassShorelineTracerData.IsModified = true;
                await MainWindow.Object.RedrawAsync();
            }
            catch (Exception e)
            {
                Log.Write(severity: true, "@E28.043", $"WndClassifier.{nameof(Area_Color)}: {e.Message}");
            }
        }

        /// <summary>
        /// Edit popup opened event
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private void Edit_PopupOpened(object c, EventArgs _)
        {
            //default
            tbUndoCount.Text = ClassData.UndoCount.ToString();
            IsManuallyTracing(false);
            EnableManualTracing(false);
            menuEditAppendHidden.IsEnabled = false;
            menuEditClose.IsEnabled = false;
            menuEditEnd.IsEnabled = false;

            // can popup editor
            int count = ClassShorelineTrace.Shorelines.Count;
            menuOpenEditor.IsEnabled = count > 0;

            // clear menu item
            if (count > 0 || ClassShorelineTracerData.StartPoint != null)
            {
                menuEditClear.Background = Brushes.LightGreen;
                menuEditClear.IsEnabled = true;
            }
            else
            {
                menuEditClear.IsEnabled = false;
            }

            // get hidden mode
            if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.HIDDEN)
            {
                menuEditAppendHidden.Background = Brushes.Yellow;
                menuEditAppendHidden.Content = "Appending hidden";
            }
            else
            {
                menuEditAppendHidden.Background = Brushes.LightGreen;
                menuEditAppendHidden.Content = "Append hidden...";
            }

            // default
            menuEditEnd.IsEnabled =
                ClassShorelineTrace.Shoreline.Points.Count > 1 &&
                ClassShorelineTrace.Shoreline.Points[ClassShorelineTrace.Shoreline.Points.Count-1].ToUpper() != "END";

            // paste
            if ( Clipboard.ContainsText() )
            {
                string text = Clipboard.GetText();
                menuShorelinePaste.IsEnabled = text.Contains("SHORELINE POINTS: ", StringComparison.InvariantCultureIgnoreCase);
            }

            if (ClassShorelineTrace.Shoreline.Points.Count > 0)
            {
                // In OVERWRITE mode manual tracing is left disabled from the defaults above. In
                // any other mode it is re-enabled but not switched on.
                if( ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.OVERWRITE)
                {
                    // overwriting shoreline
                    IsManuallyTracing(false);
                }
                else
                {
                    EnableManualTracing(true);
                    IsManuallyTracing(false);
                }
                menuEditAppendHidden.IsEnabled = true;
                menuEditClose.IsEnabled = true;
            }
            else
            {
                EnableManualTracing(true);
                IsManuallyTracing(false);
            }
        }

        /// <summary>
        /// Edit popup callback open event
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private void Edit_PopupOpen(object c, RoutedEventArgs _)
        {
            /////////////////////////////////////////////////////////////////////////////
            // Popup is not supported and this event is not fired after opening Popup. //
            /////////////////////////////////////////////////////////////////////////////
            // Work-around for click show Popuo                                        //
            /////////////////////////////////////////////////////////////////////////////
            popupEditOpened.IsOpen = true;
        }

        /// <summary>
        /// Edit menu open event
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private void Edit_MenuOpened(object c, RoutedEventArgs _)
        {
            //default
            tbUndoCount.Text = ClassData.UndoCount.ToString();
            menuEditAppendHidden.IsEnabled = false;
            menuEditClose.IsEnabled = false;
            menuEditEnd.IsEnabled = false;
            EnableManualTracing(false);

            if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.HIDDEN)
            {
                menuEditAppendHidden.Background = Brushes.Yellow;
                menuEditAppendHidden.Content = "Appending hidden";
            }
            else
            {
                menuEditAppendHidden.Background = Brushes.LightGreen;
                menuEditAppendHidden.Content = "Append hidden...";
            }

            // With no shorelines at all, every edit item stays disabled and manual tracing stays
            // off.
            if (ClassShorelineTrace.Shorelines.Count > 0)
            {
                ClassShoreline sh = ClassShorelineTrace.Shorelines[ClassShorelineTrace.Shorelines.Count-1];
                if (sh.Points.Count > 0)
                {
                    if (sh.Points.Count > 1 &&
                        sh.Points[sh.Points.Count-1].ToUpper() != "END")
                    {
                        menuEditEnd.IsEnabled = true;
                    }
                    if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.OVERWRITE)
                    {
                        IsManuallyTracing(true);
                    }
                    else
                    {
                        IsManuallyTracing(false);
                    }
                    menuEditAppendHidden.IsEnabled = true;
                    menuEditClose.IsEnabled = true;
                }
                else
                {
                    EnableManualTracing(true);
                    IsManuallyTracing(false);
                }
            }
        }

        /// <summary>
        /// Remove start-point
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_RemoveStart(object c, RoutedEventArgs _)
        {
            // The popup is closed before awaiting, so it is gone while the start point is removed.
            popupEditOpened.IsOpen = false;
            await MainWindow.Object.RemoveStartPoint();
        }

        /// <summary>
        /// Undo last N shorelines
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_UndoLastN(object c, RoutedEventArgs _)
        {
            // tbUndoCount is filled from ClassData.UndoCount when the popup or menu opens. A blank
            // box does nothing.
            string s = tbUndoCount.Text.Trim();
            if (string.IsNullOrWhiteSpace(s))
            {
                return;
            }
            // The resume angle is cleared even if the number below fails to parse.
            ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
            // Only counts from 1 to 255 are accepted. Anything else, including non-numbers, leaves
            // the trace unchanged.
            if ( int.TryParse(s, out int n) &&
                0 < n && n < 256)
            {
                bool reloaded = false;
                for (int i = 0; i < n; ++i)
                {
                    // can go more than one level down
                    N = ClassShorelineTrace.Shoreline.Points.Count - 1;
                    if (N > -1 &&
                        ClassShorelineTrace.ShorelineTraceUndo())
                    {
                        reloaded = true;
                    }
                }
                // Navigation and redraw happen once, after the loop, and only if at least one undo
                // reported a change.
                if (reloaded)
                {
                    await MainWindow.Object.GotoTraceEndPoint();
                    await MainWindow.Object.RedrawAsync();
                }
            }
        }

        /// <summary>
        /// Undo to the current shoreline start 
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_UndoEnd(object c, RoutedEventArgs _)
        {
            ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
            // Runs a single ShorelineTraceUndo and moves to the new trace end only when it reports
            // a change.
            if (ClassShorelineTrace.ShorelineTraceUndo())
            {
                await MainWindow.Object.GotoTraceEndPoint();
                await MainWindow.Object.RedrawAsync();
            }
        }

        /// <summary>
        /// Undo all trace points
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_UndoAll(object c, RoutedEventArgs _)
        {
            if (MB.Yes(this, "Remove all image classifier shoreline trace points.\r\n\r\n" +
                             "Do you really want to undo all trace points?", "Verify: Undo all trace points"))
            {
                try
                {
                    // Clears the points of the current shoreline, saves straight away, and resets
                    // ShouldTerminate so tracing is not stopped by an earlier request.
                    ClassShorelineTrace.Shoreline.Points.Clear();
                    ClassShorelineTrace.IsModified = true;
                    MainWindow.Object.SaveShorelines();

                    MainWindow.Object.ShouldTerminate = false;
                    await MainWindow.Object.RedrawAsync();
                }
                catch( Exception ex)
                {
                    // A failure while clearing or saving is shown to the user instead of being
                    // logged.
                    MB.OK(this, ex.Message, "Could not remove the shoreline points");
                }
            }
            return;
        }

        /// <summary>
        /// Undo last trace point
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_Undo(object c, RoutedEventArgs _)
        {
            // The enabled check, together with disabling the button during the awaits, stops a
            // second undo from starting before the first has moved to the trace end.
            if (bnEditUndo.IsEnabled)
            {
                ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                bnEditUndo.IsEnabled = false;
                if ( ClassShorelineTrace.ShorelineTraceUndo() )
                {
                    // Render updates are awaited before and after moving to the trace end, so the
                    // view matches the shortened shoreline.
                    MainWindow.Object.AwaitRenderUpdate();
                    await MainWindow.Object.GotoTraceEndPoint();
                    MainWindow.Object.AwaitRenderUpdate();
                }
                bnEditUndo.IsEnabled = true;
            }
        }

        /// <summary>
        /// Remove all shorelines
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_Clear(object c, RoutedEventArgs _)
        {
            popupEditOpened.IsOpen = false;

            // The shorelines are cleared only after confirmation. The steps after this block run
            // whatever the answer: ShouldTerminate is reset, the start point is removed and
            // everything is redrawn.
            if (MB.Yes(this, "The program will remove all shoreline points and shorelines from the current session.\r\n\r\n" +

                             "Use this option to clear the session shorelines and to restart the shoreline tracing.\r\n\r\n" +

                             "Do you really want to clear the shorelines now?", "Warning: Remove all shorelines."))
            {
                ClassShorelineTrace.ShorelinesClear();
                ClassShorelineTrace.IsModified = true;
                MainWindow.Object.SaveShorelines();
            }

            MainWindow.Object.ShouldTerminate = false;
            await MainWindow.Object.RemoveStartPoint();

            await MainWindow.Object.RedrawAllAsync();
        }

        /// <summary>
        /// Trace manually
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_TraceManually(object c, RoutedEventArgs _)
        {
            popupEditOpened.IsOpen = false;

            // test overwrite
            if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.OVERWRITE)
            {
                ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.APPEND;
                IsManuallyTracing(false);
            }
            else
            {
                // OFF
                if (MainWindow.Object.IsRotated())
                {
                    await MainWindow.Object.ShouldOrientImage(orient: false);
                }

                // startpoint
                ClassScheduleShoreline? s = ClassSchedules.GetSelectedShoreline();
                if ( s != null)
                {
                    // halted
                    s.TracingStatus = TRACING_STATUS.Stopped;
                }

                ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.OVERWRITE;
                // The resume angle is cleared so a later resume does not reuse the old tracing
                // direction.
                ClassShorelineTracerData.ResumeTracingAngle = double.NaN;
                IsManuallyTracing(true);
            }
            // Focus moves to the main window, which receives the manual tracing input.
            MainWindow.Object.Activate();
            MainWindow.Object.Focus();
        }

        /// <summary>
        /// Test if hidden points needs to be appended
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_AppendHidden(object c, RoutedEventArgs _)
        {
            // Toggles between HIDDEN and APPEND and updates the item's label and colour to match
            // the Edit_PopupOpened display.
            if (ClassShorelineTrace.Mode == ClassShorelineTrace.MODE.HIDDEN)
            {
                // append hidden on
                ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.APPEND;
                menuEditAppendHidden.Background = Brushes.LightGreen;
                menuEditAppendHidden.Content = "Append hidden...";
            }
            else
            {
                // As with manual tracing, the image is unrotated before HIDDEN mode is entered.
                if ( MainWindow.Object.IsRotated())
                {
                    await MainWindow.Object.ShouldOrientImage(orient: false);
                }
                ClassShorelineTrace.Mode = ClassShorelineTrace.MODE.HIDDEN;
                menuEditAppendHidden.Background = Brushes.Yellow;
                menuEditAppendHidden.Content = "Appending hidden";
            }
            MainWindow.Object.Focus();
        }


        /// <summary>
        /// Redraw shorelines and search boxes
        /// </summary>
        /// <param name="c"></param>
        /// <param name="_"></param>
        private async void Edit_Redraw(object c, RoutedEventArgs _)
        {
            // The popup is closed before the redraw is awaited.
            popupEditOpened.IsOpen = false;
            await MainWindow.Object.RedrawAsync();
        }
        #endregion
    }
}
