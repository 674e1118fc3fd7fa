/*
 * Checks the selected scheduled shoreline and shows how ready it is in the window's text boxes,
 * their backgrounds and its button states. VerifyShorelineData first puts every display back to a
 * pink "undefined" state. It then checks, in order, the shoreline file, its closed state, the
 * resume angle, the start point, the macro-model folder, the micro-model zip, the scan-line
 * profile and the step size, and lowers TracingStatus to Invalid whenever a check fails. It ends
 * by showing a status text chosen from the shoreline's state and tracing status. The remaining
 * methods reset parts of the form, append tracing progress to a log file, close the schedule, and
 * pass the start-point proximity from either text box into the tracer data before verifying again.
 */
#pragma warning disable IDE1006

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows;

public partial class WndSchedules
{
	/// <summary>
	/// IsReady works as a re-entry guard: it is false for the whole run, including the awaited plot
	/// redraw, so a call made meanwhile (for example from the proximity handlers) returns without
	/// doing anything.
	/// </summary>
	public async Task VerifyShorelineData()
	{
		if (IsReady)
		{
			IsReady = false;
	
			// These flags are captured before any check runs and written back at TheExit, on every
			// path including the exception path, so verification by itself leaves these three
			// modified flags as it found them. ClassSchedules.IsModified is not captured, so
			// changes to it below persist.
			bool IsDataModified              = ClassData.IsModified;
			bool IsShorelineTraceModified    = ClassShorelineTrace.IsModified;
			bool IsShorelineTracerDataModified = ClassShorelineTracerData.IsModified;
	
			try
			{
				// Shorelines not scheduled or lack of files.
				ClassScheduleShoreline? ShorelineTrace = ClassSchedules.GetSelectedShoreline();
	
				// Schedule not ready.
				if (ShorelineTrace == null) goto TheExit;
	
				// Shoreline File lack of 
				if (ClassSchedules.Shorelines.Count == 0) tbProgressShoreline.Text = "Status: Cannot start. Scheduled shorelines 0.";
				else if (ClassSchedules.GetSelectedShoreline() == null) tbProgressShoreline.Text = "Status: No shoreline is currently selected.";
				else if (ClassSchedules.GetSelectedShoreline().IsStopPoint) tbProgressShoreline.Text = "Status: At the schedule's stop-point.";
				else tbProgressShoreline.Text = $"Status: Scheduled shorelines {ClassSchedules.Shorelines.Count}.";
	
				// Set default string.
				tbShorelineStatus.Text        = "Status: The shoreline is not selected.";
				tbShorelineStatus.Background  = Brushes.Pink;
	
				tbShorelinePath.Text          = "The shoreline file is undefined.";
				tbShorelinePath.Background    = Brushes.Pink;
	
				tbProfilePath.Text            = "Undefined 'scan-line' profile-file.";
				tbProfilePath.Background      = Brushes.Pink;
	
				tbStartPoint.Text             = "(-00.000000,-000.000000)";
				tbStartPoint.Background       = Brushes.Pink;
	
				tbTracingDirection.Background = null;
				tbTracingDirection.Text       = "";
	
				bnSetStartingAngle.Background = Brushes.Pink;
				bnSetStartingAngle.Content    = "Angle...";
	
				// Controls OFF on start.
				bnUseShorelineStartPoint  .IsEnabled = false;
				bnShorelineDataGotoStart  .IsEnabled = false;
				bnShorelineDataGotoEnd    .IsEnabled = false;
				bnSetResumeDirection      .IsEnabled = false;
				bnOpenSessionFolder       .IsEnabled = false;
				bnSetStartingAngle        .IsEnabled = false;
				bnSetStartPoint           .IsEnabled = false;
				gbShorelineData           .IsEnabled = false;
	
				bnFitView2                .IsEnabled = false;
				bnFitView                 .IsEnabled = false;
	
				// ClearModel shows the zip file as undefined and disables the classifier and
				// trainer buttons; only UpdateModel, called further down when the zip exists,
				// turns them back on.
				DrawStartPoint = false;
				ClearModel();
	
				// While a schedule is running, its start, skip and stop buttons keep their current
				// state.
				if (!IsStarted)
				{
					bnScheduleStart .IsEnabled = false;
					bnScheduleSkip  .IsEnabled = false;
					bnScheduleStop  .IsEnabled = false;
				}
	
				// The shoreline file is defined.
				if (ShorelineTrace.IsStopPoint)
				{
					// Currently the stop-point.
					if (!ClassGlobal.GetLatLon(ShorelineTrace.FileName, out double lat, out double lon))
					{
						// For a stop-point entry, FileName holds a lat,lon pair rather than a
						// file. An unparsable pair is logged and marked Invalid, and in both cases
						// none of the file checks below run.
						ShorelineTrace.TracingStatus = TRACING_STATUS.Invalid;
						Log.Write(severity:true, "@E59.089", $"The schedule's shoreline tracing 'stop-point' (lat,lon) is invalid in: '" + ShorelineTrace.FileName + "'");
					}
					goto TheExit;
				}
				else if (cbShorelineFiles.SelectedIndex < 0)	// No shorelines scheduled remain.
				{
					// An empty combo selection means no scheduled shoreline remains, so the
					// schedule's selection is cleared to match.
					ClassSchedules.SetSelectedShoreline(null);
					goto TheExit;
				}
			
				// The status starts out optimistic. Each failing check below lowers it to Invalid,
				// or to IsClosed, and nothing later in this method raises it back to CanTrace, so
				// the closing switch shows whether any check failed.
				ShorelineTrace.TracingStatus = TRACING_STATUS.CanTrace;
	
				// Check if the shoreline data is defined.
				if (File.Exists(ShorelineTrace.FilePath))
				{
					tbShorelinePath  .Text                = ShorelineTrace.FilePath;
					tbShorelineStatus.Text                = "Status: ready . . .";
					tbShorelineStatus.Background          = null;
					tbShorelinePath  .Background          = null;
				}
				else
				{
					// The path box keeps its pink default text here, because only the status box
					// is updated.
					tbShorelineStatus.Text                = "Could not find the shoreline csv-file.";
					ShorelineTrace.TracingStatus          = TRACING_STATUS.Invalid;
					tbShorelineStatus.Background          = Brushes.Pink;
				}
	
				// ### Start set controls and labels.
				// If closed exit.
				if (ClassShorelineTrace.Shoreline.IsClosed())
				{
					// A closed traced path hides the auto-close and data panels, shows the closed
					// banner and unchecks auto-close, then exits before the model, profile and
					// step-size checks.
					tbProgressShoreline.Text              = "The shoreline is closed and cannot be traced.";
					ShorelineTrace.TracingStatus          = TRACING_STATUS.IsClosed;
					ShorelineTrace.State                  = SHORELINE_STATE.IsClosed;
					bdAutoCloseTrace.Visibility           = Visibility.Collapsed;
					gbShorelineData.Visibility            = Visibility.Collapsed;
					tbProgressShoreline.Background        = Brushes.Yellow;
					bdClosed.Visibility                   = Visibility.Visible;
					xbAutoCloseTrace.IsChecked            = false;
	
					goto TheExit;
				}	// if Shoreline closed.
	
				// Calculate resume tracing angle. The resume tracing angle is equal to one of the previous tracings.
				int count = ClassShorelineTrace.Shoreline.Points.Count;

				// Traced shoreline.
				if (1 < count)
				{
					// With two or more traced points, the plot is centred on the last point, whose
					// string is parsed by GetLatLon. This await is where other calls can arrive
					// while IsReady is false.
					if (ClassGlobal.GetLatLon(ClassShorelineTrace.Shoreline.Points[count-1], out double lat, out double lon))
					{
						MainWindow.Object.SetPlotCenter(lat, lon);
						await MainWindow.Object.RedrawAllAsync();
					}
		
					if (IsValidResumeAngle())
					{
						// Only a finite angle in [0, 360) is shown, truncated to three digits:
						// 45.7 becomes "045 deg.". NaN (unset) and infinities fail double.IsNormal
						// and leave the box empty.
						if (double.IsNormal  (ClassShorelineTracerData.ResumeTracingAngle) && 
						    0 <= ClassShorelineTracerData.ResumeTracingAngle && 
						        ClassShorelineTracerData.ResumeTracingAngle < 360)
						{
							tbTracingDirection.Text       = $"{(int) ClassShorelineTracerData.ResumeTracingAngle:D3} deg.";
							tbTracingDirection.Background = null;
						}
					}
					else ShouldReset(ShorelineTrace);
				}
	
				// CheckStartPoint runs before ClassShorelineTracerData.StartPoint is read below.
				CheckStartPoint(ShorelineTrace);
	
				if (ClassShorelineTracerData.StartPoint == null)
				{
					if (0 < ClassShorelineTrace.Shorelines.Count && 0 < ClassShorelineTrace.Shoreline.Points.Count)
					{
						// With no start point set, the first shoreline point, stored as "lat,lon",
						// supplies it. For example "-33.5, 151.2" splits into "-33.5" and "151.2"
						// once the entries are trimmed.
						string[] split = ClassShorelineTrace.Shoreline.Points[0].Split(',', StringSplitOptions.TrimEntries);
	
						if (ClassGlobal.GetLatLon (split[0], split[1], out double lat, out double lon))
						{
							// The derived start point has a NaN angle. The status is set to
							// Invalid and both start-point buttons are disabled, because the
							// shoreline will be traced again from this point.
							ClassShorelineTracerData.SetStartPoint(lat, lon);
							SetStartPointData             (lat, lon, double.NaN);
	
							// Because an automatic re-tracing will occur, the tracing status is reset.
							ShorelineTrace.TracingStatus  = TRACING_STATUS.Invalid;
							bnUseShorelineStartPoint.IsEnabled = false;
							bnSetStartPoint         .IsEnabled = false;
	
							ShouldReset(ShorelineTrace);
						}
						else
						{
							// Only the second assignment, the result of
							// UseShorelineTracerStartPoint(), decides the button state.
							bnUseShorelineStartPoint.IsEnabled  = true;
							bnUseShorelineStartPoint.IsEnabled  = UseShorelineTracerStartPoint();
							ClassData.InvalidStartPointAdd(ShorelineTrace.FileName);
							ShorelineTrace.TracingStatus   = TRACING_STATUS.Invalid;
							ShouldReset(ShorelineTrace);
						}
					}
					else
					{
						ShorelineTrace.TracingStatus      = TRACING_STATUS.Invalid;
						ClassData.InvalidStartPointAdd(ShorelineTrace.FileName);
	
						bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
						bnSetStartPoint         .IsEnabled = CanSetStartPoint();
						ShouldReset(ShorelineTrace);
					}
				}
				else	// Start point is defined.
				{
					ClassShorelineStartPoint startPoint = ClassShorelineTracerData.StartPoint;
	
					double lat     = startPoint.Lat;
					double lon     = startPoint.Lon;

					// The start point (lat,lon) is valid.
					if (double.IsNormal(lat) && -90 <= lat && lat <= 90 && double.IsNormal(lon) && -180 <= lon && lon < 180)
					{
						// Starting angle-value is valid.
						if (IsValidStartAngle(startPoint.Angle))
						{
							 bnSetStartingAngle.Background   = Brushes.Yellow;
						}

						// The starting angle-value is invalid.
						else if (1 == ClassShorelineTrace.Shorelines.Count && 0 < ClassShorelineTrace.Shoreline.Points.Count)
						{
							// Only the start point is defined.
							if (1 == ClassShorelineTrace.Shoreline.Points.Count)
							{
								 // When only the start point exists, an angle is still needed, so
								 // the shoreline is recorded as having an invalid start point and
								 // marked Invalid.
								 bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
								ClassData.InvalidStartPointAdd(ShorelineTrace.FileName);
								 ShorelineTrace.TracingStatus  = TRACING_STATUS.Invalid;
								 bnSetStartPoint.IsEnabled = CanSetStartPoint();
							 bnSetStartingAngle.Background     = Brushes.Pink;
							}

							// More than the start point is defined.
							else
							{
								 // Once tracing has gone past the start point, the starting angle
								 // is no longer used, so the button is greyed, disabled and
								 // labelled "NR".
								 bnSetStartingAngle.Background = Brushes.LightGray;
								 bnSetStartingAngle.IsEnabled  = false;
								 bnSetStartingAngle.Content    = "NR";
							}
						}
					}
					else
					{
						ShorelineTrace.TracingStatus  = TRACING_STATUS.Invalid;
						ClassData.InvalidStartPointAdd(ShorelineTrace.FileName);

						bnUseShorelineStartPoint.IsEnabled = UseShorelineTracerStartPoint();
						bnSetStartPoint         .IsEnabled = CanSetStartPoint();
						ShouldReset(ShorelineTrace);
					}

					// The start-point display is refreshed for both valid and invalid coordinates,
					// so the user can see the values that were rejected.
					SetStartPointData(lat, lon, startPoint.Angle);
				}	// if ClassSchedules.SelectedShoreline.StartPoint
	
				ClassModels.GetMacroModelClassFolder();
				// TheModelClassChanged refreshes the macro-model class box, but only while the
				// window is visible, and it clears the zip display. UpdateModel below restores the
				// zip display when the zip file exists.
				TheModelClassChanged();
	
				if (!Directory.Exists(ClassModels.GetMacroModelClassFolder())) 
					ShorelineTrace.TracingStatus = TRACING_STATUS.Invalid;
	
				// Micro-model.
				string fileZipTrain = ClassModels.MicroModelZipFile;
	
				if (File.Exists(fileZipTrain))
				{
					UpdateModel();
	
					// The class label is the part of the zip path between "\Model-Classes\" and
					// the first "\Z". For "C:\M\Model-Classes\Coast\A\Zip\m.zip" this gives
					// "Coast\A", and the zip box then shows "C:\M\Model-Classes\...\Zip\m.zip",
					// since Replace swaps every case-insensitive match of the label for "...".
					int n1 = fileZipTrain.IndexOf(@"\Z");
					
					if (n1 > -1)
					{
						const string Model_Classes_ = @"\Model-Classes\";
	
						string fileZipTrainA = fileZipTrain.Substring(0, n1);
	
						if ((n1 = fileZipTrainA.IndexOf(Model_Classes_)) > -1)
						{
							int n2 = n1 + Model_Classes_.Length;
	
							fileZipTrainA                  = fileZipTrainA.Substring(n2, fileZipTrainA.Length - n2);
							tbModelClass.Text              = fileZipTrainA;
							tbModelClass.Background        = null;
	
							tbZipFile.Text                 = fileZipTrain.Replace(fileZipTrainA, "...", StringComparison.InvariantCultureIgnoreCase);
						}
	
					}
				}
				else
				{
					tbProgressShoreline.Text = "Undefined 'Micro-Model' image-classifier zip-file.";
					ShorelineTrace.TracingStatus      = TRACING_STATUS.Invalid;
					ClearModel();
				}
	
				// Profile file.
				var scanlineFile = ClassShorelineTracerData.ScanlineProfileFile;
	
				// A missing profile file leaves the pink default text in place and only lowers the
				// status.
				if (File.Exists(scanlineFile))
				{
					tbProfilePath.Background = null;
					tbProfilePath.Text                = scanlineFile;
				}
				else
				{
					ShorelineTrace.TracingStatus      = TRACING_STATUS.Invalid;
				}
	
				// Tracing step-size.
				int stepSize = ClassData.GetClassifierStepSize();
	
				// The accepted range includes both bounds. A value out of range turns the box pink
				// but keeps its previous text.
				if (stepSize < ClassData.MinStepSize || ClassData.MaxStepSize < stepSize)
				{
					tbStepSize               .Background = Brushes.Pink;
					ShorelineTrace.TracingStatus  = TRACING_STATUS.Invalid;
				}
				else
				{
					tbStepSize.Text               = $"{stepSize}";
					tbStepSize.Background         = null;
				}
	
				// Shoreline state.
				if (ClassShorelineTrace.Shoreline.IsClosed())
				{
					// Setting ClassSchedules.IsModified here survives TheExit, because that flag
					// is not among the ones restored.
					tbShorelineStatus.Text        = "Status: The shoreline path is closed.";
					tbShorelineStatus.Background  = Brushes.Yellow;
					ShorelineTrace.State          = SHORELINE_STATE.IsClosed;
					ClassSchedules.IsModified     = true;
					goto TheExit;
				}
				else if (ShorelineTrace.State == SHORELINE_STATE.IsClosed)
				{
					tbShorelineStatus.Text        = "Status: The shoreline path is closed.";
					tbShorelineStatus.Background  = Brushes.Yellow;
					ShorelineTrace.State          = SHORELINE_STATE.IsClosed;
					ClassSchedules.IsModified     = true;
					goto TheExit;
				}
				else if (ShorelineTrace.State == SHORELINE_STATE.CanClose)
				{
					// The CanClose state skips the tracing-status switch and leaves the data panel
					// disabled.
					tbShorelineStatus.Text        = "Status: The shoreline path can closed.";
					tbShorelineStatus.Background  = Brushes.Yellow;
					goto TheExit;
				}

				// Tracing status.
				switch (ShorelineTrace.TracingStatus)
				{
					// Invalid, CanTrace and the default case break out of the switch and reach the
					// lines that show and enable the data panel. IsClosed and Tracing jump
					// straight to TheExit instead.
					case TRACING_STATUS.Invalid:
						tbShorelineStatus.Text       = "Status: The shoreline data is not valid.";
						tbShorelineStatus.Background = Brushes.Pink;
						break;

					case TRACING_STATUS.IsClosed:
						tbShorelineStatus.Text       = "Status: The shoreline is path is closed.";
						tbShorelineStatus.Background = Brushes.Yellow;
						ShorelineTrace.State         = SHORELINE_STATE.IsClosed;
						ClassSchedules.IsModified    = true;
						goto TheExit;

					case TRACING_STATUS.CanTrace:
						tbShorelineStatus.Text       = "Status: Can trace.";
						tbShorelineStatus.Background = null;
						break;

					case TRACING_STATUS.Tracing:
						tbShorelineStatus.Text       = "Status: Tracing started.";
						tbShorelineStatus.Background = null;
						goto TheExit;

					default:
						if (!ShorelineTrace.IsStopPoint)
						{
							tbShorelineStatus.Text       = "Status: Tracing stopped.";
							tbShorelineStatus.Background = Brushes.Pink;
						}
						break;
				}
			}
	
			catch (Exception ex)
			{
				// After logging, control carries on to show and enable the data panel, so the user
				// can still inspect the partly filled fields.
				Log.Write(severity:true, "@E59.090", $"'{ClassShorelineTrace.ShorelineFile}'\r\n" + ex.Message + "\r\n" + ex.StackTrace);
			}
	
			// Output data.
			gbShorelineData.Visibility = Visibility.Visible;
			// Only reached when no goto was taken. Every early exit skips this, so the data group
			// keeps the disabled state it was given at the start.
			gbShorelineData.IsEnabled  = true;

	 TheExit:

			ClassData                .IsModified = IsDataModified;
			ClassShorelineTrace      .IsModified = IsShorelineTraceModified;
			ClassShorelineTracerData .IsModified = IsShorelineTracerDataModified;

			IsReady = true;
		}
	}
	
	/// <summary>
	/// Lines are appended only while a schedule is tracing, each ending in CRLF, and the log folder
	/// is created first if it is missing. When the file name is undefined or the folder cannot be
	/// created, the method returns before enabling the log-open button; when not tracing, the
	/// button is enabled without anything being written.
	/// </summary>
	public void SetProgress(string text)
	{
		try
		{
			if (ClassSchedules.IsTracing)
			{
				string f = GetScheduleProgressLogFile();

				if (string.IsNullOrWhiteSpace(f))
				{
					Log.Write(severity:true, "@E59.091", "WndSchedules.SetProgress: The progress log-file is undefined.\r\nText='" + text + "'");
					return;
				}

				var dir = Path.GetDirectoryName(f);

				try
				{
					Directory.CreateDirectory(dir);
				}
				catch (Exception ex)
				{
					Log.Write(severity:true, "@E59.092", $"WndSchedules.SetProgress: {ex.Message}'\r\nText='{text}'");
					return;
				}

				File.AppendAllText(f, text + "\r\n");
			}

			bnScheduleLogOpen.IsEnabled = true;
		}
		catch (Exception ex)
		{
			Log.Write(severity:true, "@E59.093", $"WndSchedules.SetProgress: {ex.Message}\r\n'{GetScheduleProgressLogFile()}'\r\nText='{text}'");
		}
	}

	/// <summary>
	/// Does nothing while the window is hidden. Otherwise it clears the zip display and shows the
	/// macro-model folder's last path part, or a pink placeholder if the folder is missing.
	/// </summary>
	public void TheModelClassChanged()
	{
		if (IsVisible)
		{
			ClearModel();

			if (Directory.Exists(ClassModels.GetMacroModelClassFolder()))
			{
				tbModelClass      .Text       = Path.GetFileName(ClassModels.GetMacroModelClassFolder());
				tbModelClass      .Background = null;
			}
			else
			{
				tbModelClass      .Text       = "Undefined 'Macro-Model' class.";
				tbModelClass      .Background = Brushes.Pink;
			}
		}
	}

	/// <summary>
	/// The save prompt appears only when a schedule file is named and the schedule is modified;
	/// with no file name, the modified flag is simply dropped. Saving happens before ClearTheForm
	/// and ClassSchedules.Close, while the schedule data is still loaded. The default settings are
	/// then emptied so the closed schedule and its selection are not restored.
	/// </summary>
	public async Task ScheduleClose()
	{
		if (IsVisible)
		{
			if (string.IsNullOrWhiteSpace(ClassSchedules.ScheduleFile)) ClassSchedules.IsModified = false;
			else if (ClassSchedules.IsModified)
			{
				if (MB.Yes(this, "Schedule: '" + ClassSchedules.ScheduleFile + "'\r\n\r\nDo you want to save the changes?", "The schedule data has changed"))
				{
					await ClassSchedules.Save("");
				}

				ClassSchedules.IsModified = false;
			}

			ClearTheForm();
			ClassSchedules.Close();

			ScheduleChangeType = null;

			DefaultSettings.ScheduleFile = "";
			DefaultSettings.RestoreSelected = false;
			DefaultSettings.SelectedShorelineFile = "";

			gbShorelines .Visibility = Visibility.Collapsed;
			undefinedScheduleWait.Visibility = Visibility.Visible;

			tbShorelineStatus.Text   = "Status: The shoreline is not selected.";
			tbProgressShoreline.Text = "Status: Cannot start. There are 0 shorelines.";

			tbProfilePath            .Text  = "Undefined 'scan-line' profile - file.";
			tbProgressShoreline      .Text  = "Tracing is not started.";
			tbStartPoint             .Text  = "(-00.000000, -000.000000)";
			bnSetStartingAngle       .Content         = "Angle...";

			bnReturnPathSelect .IsEnabled = false;
			bnReturnPathClear .IsEnabled = false;
			bnScheduleSaveAs  .IsEnabled = false;
			bnReturnPath      .IsEnabled = false;

			pbProgressShoreline.Value = 0;
			tbTracingDirection.Text      = "";
			ReturnPathDataFileName.Text = "";
			await SetSchedulePassText(0, "");

			cbShorelineFiles.Items.Clear();

			// All modified flags are cleared so the closed schedule leaves no pending changes
			// behind.
			ClassShorelineTracerData    .IsModified        = false;
			ClassShorelineTrace.IsModified        = false;
			ClassData.IsModified                           = false;

			bnResets                .Visibility = Visibility.Collapsed;
			bnReset                 .Visibility = Visibility.Collapsed;
			bnScheduleReopen        .IsEnabled  = false;
			bnScheduleClose         .IsEnabled  = false;
			bnScheduleStart         .IsEnabled  = false;
			bnScheduleSkip          .IsEnabled  = false;
			bnScheduleStop          .IsEnabled  = false;
			bnScheduleOpen          .IsEnabled  = true;
			menuNew                 .IsEnabled  = true;

			MainWindow.Object.SetSession("", "");
			ClearModel();
		}
	} 

	/// <summary>
	/// Start points are drawn while either this window or the sequence window is visible.
	/// </summary>
	public bool CanDrawStartPoints() => IsVisible || wndScheduledShorelineTracingSequence.IsVisible;

	public async Task StopTracing() => await ScheduleStop();

	/// <summary>
	/// To update the micro-model sub-directory used when its dependencies are changed.
	/// </summary>
	public void ClassDataChanged()
	{
		// The order matters: TheModelClassChanged clears the zip display (when the window is
		// visible), then UpdateModel fills it again from the current micro-model zip file.
		TheModelClassChanged();
		UpdateModel();
	}

	/// <summary>
	/// Change shoreline
	/// </summary>
	public void ClearSessionData()
	{
		// Shoreline File lack of 
		if (ClassSchedules.Shorelines.Count == 0) tbProgressShoreline.Text = "Status: Cannot start. Scheduled shorelines 0.";
		else if (ClassSchedules.GetSelectedShoreline() == null) tbProgressShoreline.Text = "Status: No shoreline is currently selected.";
		else if (ClassSchedules.GetSelectedShoreline().IsStopPoint) tbProgressShoreline.Text = "Status: At the schedule's stop-point.";
		else tbProgressShoreline.Text = $"Status: Scheduled shorelines {ClassSchedules.Shorelines.Count}.";

		// Unlike the defaults in VerifyShorelineData, this reset also puts the macro-model class
		// box back to its pink placeholder.
		tbShorelineStatus.Text        = "Status: The shoreline is not selected.";
		tbShorelineStatus.Background  = Brushes.Pink;

		tbShorelinePath.Text          = "The shoreline file is undefined.";
		tbShorelinePath.Background    = Brushes.Pink;

		tbProfilePath.Text            = "Undefined 'scan-line' profile-file.";
		tbProfilePath.Background      = Brushes.Pink;

		tbModelClass.Text             = "Undefined 'Macro-Model' class.";
		tbModelClass.Background       = Brushes.Pink;

		tbStartPoint.Text             = "(-00.000000,-000.000000)";
		tbStartPoint.Background       = Brushes.Pink;

		tbTracingDirection.Background = null;
		tbTracingDirection.Text       = "";

		bnSetStartingAngle.Background = Brushes.Pink;
		bnSetStartingAngle.Content    = "Angle...";

		var fi = ClassSchedules.GetSelectedShoreline();

		// The selected shoreline is taken off the tracing reset list when the list contains its
		// name, compared case-insensitively.
		if (fi != null && ClassContains.IgnoreCase(ClassData.TracingResetList, fi.FileName))
		{
			ClassData.TracingResetList.Remove(fi.FileName);
		}

		// Controls OFF on start.
		bnUseShorelineStartPoint  .IsEnabled = false;
		bnShorelineDataGotoStart  .IsEnabled = false;
		bnShorelineDataGotoEnd    .IsEnabled = false;
		bnSetResumeDirection      .IsEnabled = false;
		bnOpenSessionFolder       .IsEnabled = false;
		bnSetStartingAngle        .IsEnabled = false;
		bnSetStartPoint           .IsEnabled = false;
		gbShorelineData           .IsEnabled = false;

		bnFitView2                .IsEnabled = false;
		bnFitView                 .IsEnabled = false;

		DrawStartPoint = false;
		bnReset .Visibility = Visibility.Collapsed;
		ClearModel();

		if (!IsStarted)
		{
			bnScheduleStart .IsEnabled = false;
			bnScheduleSkip  .IsEnabled = false;
			bnScheduleStop  .IsEnabled = false;
		}
	} 

	/// <summary>
	/// The window may close only when no schedule has been started.
	/// </summary>
	public bool CanCloseWindow() => !IsStarted;

	/// <summary>
	/// The classifier and trainer buttons are enabled even when no zip file is defined; only the
	/// zip text box shows the missing file.
	/// </summary>
	public void UpdateModel()
	{
		string? zipModelFile = ClassModels.MicroModelZipFile;

		if (string.IsNullOrWhiteSpace(zipModelFile))
		{
			tbZipFile.Text                   = "Undefined 'Micro-Model' image-classifier zip-file.";
			tbZipFile.Background             = Brushes.Pink;
		}
		else 
		{
			tbZipFile.Background             = null;
			tbZipFile.Text                   = zipModelFile;
		}

		bnOpenClassifier.IsEnabled         = true;
		bnOpenTrainer   .IsEnabled         = true;

	}

	/// <summary>
	/// Undoes UpdateModel's display: placeholder text, pink background and both model buttons
	/// disabled.
	/// </summary>
	public void ClearModel()
	{
		tbZipFile.Text                     = "Undefined 'Micro-Model' image - classifier zip - file.";
		tbZipFile.Background               = Brushes.Pink;

		bnOpenClassifier.IsEnabled         = false;
		bnOpenTrainer   .IsEnabled         = false;

	}

	private void Options_MenuOpened(object sender, RoutedEventArgs e) 
	{ 
		// The schedule drawing options and fit-view are offered only when the schedule has at
		// least one shoreline.
		xbDrawScheduleStartPoints   .IsEnabled  = ClassSchedules.Shorelines.Count > 0;
		xbDrawScheduleShorelines    .IsEnabled  = ClassSchedules.Shorelines.Count > 0;

		bnFitView2                  .IsEnabled  = ClassSchedules.Shorelines.Count > 0;

		spProximity.IsEnabled       = bdStopPoint .IsVisible;
		// The menu's proximity box is refreshed from the main box each time the menu opens, so the
		// two show the same value.
		tbProximity2.Text           = tbProximity .Text;
	}

	/// <summary>
	/// Set the start point proximity.
	/// </summary>
	private async void TextBox_Proximity2Changed(object sender, TextChangedEventArgs e)
	{
		if (!IsReady) return;

		tbProximity2.Background = null;

		string s = tbProximity2.Text.Trim();

		// byte.TryParse rejects negatives and values above 255, and the range test then keeps 25
		// to 100 inclusive. "30" is applied, while "120" or "abc" turns the box pink. A valid
		// value is applied only when the start point is a stop point; otherwise it is silently
		// ignored.
		if (byte.TryParse(s, out byte proximity) && 25 <= proximity && proximity <= 100)
		{
			if (ClassShorelineTracerData.StartPoint != null && ClassShorelineTracerData.StartPoint.IsStopPoint)
			{
				// The value is copied to the classifier window, stored in the tracer data and
				// mirrored to the main box before verification runs again.
				MainWindow.Object. WndClassifier.tbStartPointProximity.Text = s;

				ClassShorelineTracerData.SetStartPointProximity(proximity);

				tbProximity.Text = s;

				await VerifyShorelineData();
			}

			return;
		}

		tbProximity2.Background     = Brushes.Pink;
	}

	/// <summary>
	/// Set the start point proximity.
	/// </summary>
	private async void TextBox_ProximityChanged(object sender, TextChangedEventArgs e)
	{
		if (!IsReady) return;

		tbProximity.Background  = null;

		string s = tbProximity.Text.Trim();

		// The same 25 to 100 rule as the menu box, but any defined start point accepts the value,
		// not just a stop point.
		if (byte.TryParse(s, out byte proximity) && 25 <= proximity && proximity <= 100)
		{
			if (ClassShorelineTracerData.StartPoint != null)
			{
				MainWindow.Object. WndClassifier.tbStartPointProximity.Text = s;

				ClassShorelineTracerData.SetStartPointProximity(proximity);

				tbProximity2.Text = s;

				await VerifyShorelineData();
			}

			return;
		}

		tbProximity.Background = Brushes.Pink;
	}
}
