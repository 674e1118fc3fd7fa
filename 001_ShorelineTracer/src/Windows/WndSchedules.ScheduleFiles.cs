/*
 * Opens, creates, saves under a new name and stops schedules for the schedules window, and resets
 * a selected shoreline's start point or tracing. ScheduleOpen and ScheduleNew both call
 * ScheduleClose first and then go through OpenSchedule. OpenSchedule loads the file through the
 * library, points the FileWatcher at the schedules folder and builds the point sequence. It then
 * sets the buttons, records the path in DefaultSettings, and loads and verifies the form. State is
 * shared through the static library classes (ClassSchedules, ClassShorelineTrace, ClassData) and
 * through window fields such as idx, IsStarted, ShorelineChangeBusy and scheduleShoreline. The two
 * reset methods take a direction angle from the main window and mark the shoreline traceable; the
 * two Check methods then wait for the user to work through the pending lists in a companion
 * window.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shoreline_Tracer.Windows
{
	public partial class WndSchedules : Window
	{

		#region "Private Methods"

		/// <summary>
		/// A missing file only sets the status text. If the same path is already open, nothing is
		/// reloaded. If a different schedule is open and its file still exists, a message is shown
		/// and the new file is not opened. If the open schedule's file has vanished from disk,
		/// opening goes ahead.
		/// </summary>
		private async Task OpenSchedule(string scheduleFile)
		{

			if (File.Exists(scheduleFile) == true)
			{
				if (Shoreline_Tracer_Library.ClassSchedules.IsOpen == true)
				{
					if (Shoreline_Tracer_Library.ClassSchedules.ScheduleFile == scheduleFile)
					{
						return;
					}
					else if (File.Exists(Shoreline_Tracer_Library.ClassSchedules.ScheduleFile) == true)
					{
						// The current schedule stays open; the new file is not opened.
						Shoreline_Tracer_Library.MB.OK(this, "To open a new schedule, please close the current schedule:\r\n\r\n'" + Shoreline_Tracer_Library.ClassSchedules.ScheduleFile + "'", "Could not open the schedule file");
						return;
					}
				}

				// This clears the scheduling data
				if (await Shoreline_Tracer_Library.ClassSchedules.Open(scheduleFile) == true)
				{
					// Cleared only when Open reports success; a failed open leaves the value as it
					// was.
					ScheduleChangeType = null;

					try
					{
						// The watcher follows the whole schedules folder, not the single schedule
						// file. If the path or enabling is rejected, watching is turned off and
						// logged, and opening still continues.
						FileWatcher.Path = Shoreline_Tracer_Library.ClassSchedules.GetSchedulesFolder();

						FileWatcher.EnableRaisingEvents = true;
					}
					catch (Exception e)
					{
						FileWatcher.EnableRaisingEvents = false;
						Log.Write(true, "@E59.047", e.Message);
					}


					// The point sequence is built only when the schedule files pass validation. A
					// false return is turned into an exception, so a failed build and a thrown
					// error show the same start-point message and write the same log entry.
					if (AreScheduleFilesValid() == true)
					{
						try
						{
							// Linear shoreline sections point sequence creation
							if (CreateShorelinePointSequence() == false)
							{
								throw new Exception("The 'Create shoreline point sequence' failed.");
							}
						}
						catch (Exception e)
						{
							Shoreline_Tracer_Library.MB.OK(this, $"{e.Message}\r\n\r\nAll schedule shorelines must have a start-point (lat,lon).\r\n\r\nThe (lat,lon) is defined either in the csv-file name \r\nor in the related 'Shoreline Tracer Data File' file.\r\n\r\nCheck the process log-file.\r\n\r\nAfter you have defined the shoreline start-points,\r\nthen create the  shoreline point sequence.\r\n\r\nReference: The 'Options' menu command:\r\n\r\n  'Create shoreline point sequence'", "Could not create the schedule's point sequence");
							Log.Write(true, "@E59.048", e.Message);
						}

						// Runs whether or not the point sequence was built, so the shoreline trace
						// state is cleared after either outcome.
						Shoreline_Tracer_Library.ClassShorelineTrace.ShorelinesClear();
					}
				}

				// Tests IsOpen rather than the return value of Open. A missing group name or group
				// folder only raises a warning; the window still switches to its open-schedule
				// button state.
				if (Shoreline_Tracer_Library.ClassSchedules.IsOpen == true)
				{
					if (String.IsNullOrWhiteSpace(Shoreline_Tracer_Library.ClassSchedules.GroupName) == true)
					{
						Shoreline_Tracer_Library.MB.OK(this, "The schedule's 'Group Name' is undefined.", "WARNING: The schedule is not valid");
					}
					else if (Directory.Exists(Shoreline_Tracer_Library.ClassSchedules.SessionGroupFolder) == false)
					{
						Shoreline_Tracer_Library.MB.OK(this, "Could not find the schedule's 'Group Folder': '" + Shoreline_Tracer_Library.ClassSchedules.SessionGroupFolder + "'.", "WARNING: The schedule is not valid");
					}

					this.xbIslandSequence.IsChecked = Shoreline_Tracer_Library.ClassSchedules.IslandSequence;

					bnReturnPathSelect.IsEnabled = true;
					bnScheduleReopen.IsEnabled = false;
					bnScheduleClose.IsEnabled = true;
					bnScheduleOpen.IsEnabled = false;
					bnReturnPath.IsEnabled = true;
					menuNew.IsEnabled = false;
					// Island schedules enable adding existing shorelines, and linear schedules
					// enable create/append-stop; one flag drives both, so exactly one of the two
					// buttons is enabled.
					bnCreateAppendStop.IsEnabled = !Shoreline_Tracer_Library.ClassSchedules.IslandSequence;
					bnAddExisting.IsEnabled = Shoreline_Tracer_Library.ClassSchedules.IslandSequence;

					// The old path is kept as the prior file before the assignment on the next
					// call line stores and displays the new one in a single step.
					DefaultSettings.PriorScheduleFile = DefaultSettings.ScheduleFile;

					this.ReturnPathDataFileName.Text = System.IO.Path.GetFileNameWithoutExtension(Shoreline_Tracer_Library.ClassSchedules.ReturnPathDataFile);

					SetScheduleText(DefaultSettings.ScheduleFile = scheduleFile);

					// LoadForm is awaited before VerifyAll, and both run only when a schedule ends
					// up open.
					await LoadForm();
					await VerifyAll();
				}
			}
			else
			{
				// No dialog is shown and no schedule state changes for a missing file.
				this.tbProgressShoreline.Text = "Status: Could not find the schedule.";
			}
		}
		/// <summary>
		/// 0 <= Start-Angle < 360
		/// </summary>
		/// <param name="angle">
		/// 0 <= Start-Angle < 360
		/// </param>
		/// <returns>
		/// True: valid start-angle, false otherwise
		/// </returns>
		private static bool IsValidStartAngle(double angle) => double.IsFinite(angle) && 0 <= angle && angle < 360;
		/// <summary>
		/// The path is joined with a literal backslash; the Logs folder is not created here.
		/// </summary>
		private static string GetScheduleProgressLogFile() => Shoreline_Tracer_Library.ClassGlobal.GetDocumentFolder() + "\\Logs\\Scheduled shoreline tracing progress.log";
		/// <summary>
		/// Kept for possible legacy reasons
		/// </summary>
		/// <returns>
		/// True to use the shoreline tracer application's start-point, false malforms the adjacent-water colors
		/// </returns>
		private static bool UseShorelineTracerStartPoint()
		{
			// With no stored start point, the result is true only when the trace already has
			// points. With a stored point, the result is true only when the trace is empty and
			// both coordinates are normal doubles, so zero, NaN, infinity or subnormal values give
			// false. Example: a stored (0, 12.5) gives false because a latitude of 0 is not
			// normal.
			if (Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint is null)
			{
				return Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count > 0;
			}
			else
			{
				return Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count == 0 && double.IsNormal(Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint.Lat) && double.IsNormal(Shoreline_Tracer_Library.ClassShorelineTracerData.StartPoint.Lon);
			}
		}
		/// <summary>
		/// The window is shown modelessly and polled every 1000 ms, so the caller's await lasts
		/// until the user hides it. An empty list returns at once.
		/// </summary>
		private async Task CheckForInvalidStartPoints()
		{

			if (Shoreline_Tracer_Library.ClassData.InvalidStartPoints.Count > 0)
			{
				wndResetStartPoints.AddListViewItems(Shoreline_Tracer_Library.ClassData.InvalidStartPoints);
				wndResetStartPoints.Owner = this;
				wndResetStartPoints.Show();

				while (wndResetStartPoints.IsVisible == true)
				{
					await Shoreline_Tracer_Library.ClassGlobal.Delay("@D59.049", 1000);
				}
			}
		}
		/// <summary>
		/// Clamps index into [0, n], where n is the item count minus one, then enables the
		/// navigation buttons and stores the result in idx. Example: 5 items and index 7 give n = 4
		/// and index = 4, the header reads "Selected #5 of 5", and Next and Last are disabled.
		/// </summary>
		private void EnableSessionButtons(int index)
		{

			int n = this.cbShorelineFiles.Items.Count - 1;

			if (index < 0)
			{
				index = 0;
			}
			else
			{
				if (index > n)
				{
					index = n;
				}
			}


			if (n > 0)
			{
				this.gbShorelines.Header = $"Selected #{index + 1} of {n + 1} shorelines to trace";
			}
			else
			{
				this.gbShorelines.Header = $"Shorelines to trace 0";
			}

			if (index == 0)
			{
				bnFirst.IsEnabled = false;
				bnPrior.IsEnabled = false;
				bnNext.IsEnabled = true;
				bnLast.IsEnabled = true;
				idx = 0;
			}
			else if (0 < index && index < n)
			{
				bnFirst.IsEnabled = true;
				bnPrior.IsEnabled = true;
				bnNext.IsEnabled = true;
				bnLast.IsEnabled = true;
				idx = index;
			}
			else if (index == n)
			{
				bnFirst.IsEnabled = true;
				bnPrior.IsEnabled = true;
				bnNext.IsEnabled = false;
				bnLast.IsEnabled = false;
				idx = n;
			}
		}
		/// <summary>
		/// Any running activity (a run, verification, training, classifying or training-image
		/// creation) hides the group and returns without touching the two wait overlays. Otherwise
		/// the updating overlay has priority, then an open schedule, and the undefined-schedule
		/// overlay is shown last.
		/// </summary>
		private void SetShorelinesGroupVisibility()
		{

			if (IsStarted == true || bdVerifying.IsVisible == true || Shoreline_Tracer_Library.ClassData.IsTraining == true || Shoreline_Tracer_Library.ClassData.IsClassifying == true || MainWindow.Object.IsCreatingTrainingImages == true)
			{
				gbShorelines.Visibility = Visibility.Hidden;
				return;
			}

			if (updatingScheduleWait.IsVisible == true)
			{
				undefinedScheduleWait.Visibility = Visibility.Hidden;
				this.gbShorelines.Visibility = Visibility.Hidden;
			}
			else if (Shoreline_Tracer_Library.ClassSchedules.IsOpen == true)
			{
				undefinedScheduleWait.Visibility = Visibility.Hidden;
				this.gbShorelines.Visibility = Visibility.Visible;
			}
			else
			{
				undefinedScheduleWait.Visibility = Visibility.Visible;
				this.gbShorelines.Visibility = Visibility.Hidden;
			}
		}
		/// <summary>
		/// A trace with fewer than two points, or one whose first and last points compare equal
		/// (closed), needs no resume angle. Otherwise the angle must be finite and in [0, 360).
		/// Example: 360 gives false, and so does NaN, which ResetTracing stores.
		/// </summary>
		private static bool IsValidResumeAngle()
		{
			int n = Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count;

			if (n < 2)
			{
				return true;
			}
			else if (Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points[0] == Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points[n - 1])
			{
				return true;
			}
			else
			{
				return double.IsFinite(Shoreline_Tracer_Library.ClassShorelineTracerData.ResumeTracingAngle) && Shoreline_Tracer_Library.ClassShorelineTracerData.ResumeTracingAngle < 360 && 0 <= Shoreline_Tracer_Library.ClassShorelineTracerData.ResumeTracingAngle;
			}
		}
		/// <summary>
		/// Does nothing unless the group's content is a StackPanel. The index counts as valid only
		/// when idx is inside the combo box range and a selected shoreline exists.
		/// </summary>
		private void UpdateShorelineDataGroup()
		{
			if (gbShorelineData.Content is StackPanel content)
			{
				bool isValidIndex = idx > -1 && idx < cbShorelineFiles.Items.Count;

				var scheduleShoreline = Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline();

				if (scheduleShoreline is null)
				{
					isValidIndex = false;
				}



				// Always visible
				gbShorelineData.IsEnabled = isValidIndex;

				// Always enabled (clickable)
				content.IsEnabled = isValidIndex;

				// Always enabled
				bnShorelineDataGotoStart.IsEnabled = isValidIndex;
				bnShorelineDataGotoEnd.IsEnabled = isValidIndex;
				bnGetMicroModelZipFile.IsEnabled = isValidIndex;
				bnSetResumeDirection.IsEnabled = isValidIndex;

				bnOpenSessionFolder.IsEnabled = isValidIndex;
				bnFitView2.IsEnabled = isValidIndex;
				bnFitView.IsEnabled = isValidIndex;

				tbStepSize.IsEnabled = isValidIndex;


				// Stop points return here, after the enable flags are set but before any detail
				// field's visibility changes, so those fields keep their earlier visibility.
				if (scheduleShoreline is not null && scheduleShoreline.IsStopPoint == true)
				{
					return;
				}

				// Various prior final states
				if (isValidIndex == true) // Was enabled
				{
					tbTracingDirection.Visibility = Visibility.Visible;
					tbStartPoint.Visibility = Visibility.Visible;
					tbProfilePath.Visibility = Visibility.Visible;
					tbModelClass.Visibility = Visibility.Visible;
					tbStepSize.Visibility = Visibility.Visible;
					tbStepSize.Visibility = Visibility.Visible;
					tbZipFile.Visibility = Visibility.Visible;
				}
				else
				{
					// Only this branch hides bnReset; the valid branch leaves the reset button's
					// visibility unchanged.
					tbTracingDirection.Visibility = Visibility.Hidden;
					tbProfilePath.Visibility = Visibility.Hidden;
					tbStartPoint.Visibility = Visibility.Hidden;
					tbModelClass.Visibility = Visibility.Hidden;
					tbStepSize.Visibility = Visibility.Hidden;
					tbStepSize.Visibility = Visibility.Hidden;
					tbZipFile.Visibility = Visibility.Hidden;
					bnReset.Visibility = Visibility.Hidden;
				}
			}
		}
		/// <summary>
		/// Returns true only when a shoreline is selected and its file name yields a lat/lon
		/// through GetLatLon; the parsed values are discarded.
		/// </summary>
		private static bool CanSetStartPoint()
		{
			if (Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline() is null)
			{
				return false;
			}

			return Shoreline_Tracer_Library.ClassGlobal.GetLatLon(Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline().FileName, out _, out _);
		}
		/// <summary>
		/// ShorelineChangeBusy stops a second call that arrives during the awaits. That call
		/// returns at once instead of queuing. The flag is cleared after the outer catch, so a
		/// thrown exception does not leave it set.
		/// </summary>
		private async Task ChangeShorelines()
		{
			if (IsReady == true && ShorelineChangeBusy == false)
			{
				ShorelineChangeBusy = true;


				try
				{
					cbShorelineFiles.Text = (string)cbShorelineFiles.SelectedItem;

					bnShorelinesClear.IsEnabled = this.cbShorelineFiles.Items.Count > 0 || Shoreline_Tracer_Library.ClassSchedules.Shorelines.Count > 0;
					bnShorelineDelete.IsEnabled = cbShorelineFiles.SelectedIndex > -1;
					bnShorelineRemove.IsEnabled = cbShorelineFiles.SelectedIndex > -1;

					bnOpenSessionFolder.IsEnabled = false;

					bnFitView2.IsEnabled = false;
					bnFitView.IsEnabled = false;

					gbShorelines.Visibility = Visibility.Hidden;
					updatingScheduleWait.Visibility = Visibility.Visible;

					// The undefined overlay is hidden only when the resume button's Tag is null.
					// The updating overlay is also kept after activation while verification shows
					// or Tag is set.
					if (bnGotoResumePoint.Tag is null)
					{
						undefinedScheduleWait.Visibility = Visibility.Hidden;
					}

					// The inner catch logs activation failures with the session name and stack
					// trace, so the overlay cleanup below still runs.
					try
					{
						await ActivateShorelineSession((string)cbShorelineFiles.SelectedItem);
					}
					catch(Exception e)
					{
						Log.Write(true, "@E59.050", $"Session '{Shoreline_Tracer_Library.ClassSession.Current}' {e.Message}\r\n{e.StackTrace}");
					}

					if (bdVerifying.IsVisible == false && bnGotoResumePoint.Tag is null)
					{
						updatingScheduleWait.Visibility = Visibility.Hidden;
					}
				}
				catch(Exception e)
				{
					Log.Write(true, "@E59.051", $"Session '{Shoreline_Tracer_Library.ClassSession.Current}' {e.Message}\r\n{e.StackTrace}");
				}


				ShorelineChangeBusy = false;
			}
		}
		/// <summary>
		/// Navigation and direction capture happen only when the trace has fewer than two points.
		/// The status and list update below apply only while the scheduleShoreline field still
		/// refers to the selected shoreline.
		/// </summary>
		private async Task ResetStartPoint()
		{
			if (Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline() is null)
			{
				Shoreline_Tracer_Library.MB.OK(this, "The shoreline data is undefined.", "Could not reset the shoreline start-point");
				return;
			}

			// Define a safe start-point
			if (Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count < 2)
			{
				// Due to the prior validation, (this.Left, this.Top) is within the panel

				await MainWindow.Object.SetPlotScale(Shoreline_Tracer_Library.ClassData.StartPointResetPlotScale, false);

				if (await MainWindow.Object.GotoTraceStartPoint() == true) // (this.Left, this.Top) becomes the canvas center point
				{
					await MainWindow.Object.SetPlotOrientation0();
					// The angle flag is set before the start-point direction is requested. A
					// failed save is only logged, and the rest of the reset continues.
					Shoreline_Tracer_Library.ClassSchedules.GetShorelineTracingAngle = true;
					MainWindow.Object.GetShorelineTracingDirection(MainWindow.DIRECTION_ANGLE.StartPoint);

					try
					{
						Shoreline_Tracer_Library.ClassShorelineTracerData.Save("");
					}
					catch (Exception e)
					{
						Log.Write(true, "@E59.052", e.Message);
					}

					MainWindow.Object.SetActivityNotification("", MainWindow.ActivityType.ShortDuration);
				}
			}

			if (scheduleShoreline == Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline() && scheduleShoreline is not null)
			{
				scheduleShoreline.TracingStatus = Shoreline_Tracer_Library.TRACING_STATUS.CanTrace;

				// Clearing the last invalid start point also disables the starting-angle button
				// and hides the reset window; otherwise the window's list is refilled with the
				// remaining entries.
				if (Shoreline_Tracer_Library.ClassContains.IgnoreCase(Shoreline_Tracer_Library.ClassData.InvalidStartPoints, scheduleShoreline.FileName) == true)
				{
					Shoreline_Tracer_Library.ClassData.InvalidStartPoints.Remove(scheduleShoreline.FileName);
					if (Shoreline_Tracer_Library.ClassData.InvalidStartPoints.Count == 0)
					{
						this.bnSetStartingAngle.IsEnabled = false;
						wndResetStartPoints.Hide();
					}
					else
					{
						wndResetStartPoints.AddListViewItems(Shoreline_Tracer_Library.ClassData.InvalidStartPoints);
					}
				}

				await VerifyShorelineData();
			}

			// With the reset window's auto-select box checked, the next pending entry is selected
			// so the user can continue the batch.
			if (wndResetStartPoints.IsVisible == true)
			{
				if (wndResetStartPoints.xbAutoSelectNext.IsChecked.Value == true)
				{
					wndResetStartPoints.SelectNextReset();
				}
			}

			await MainWindow.Object.RedrawAllAsync();
		}
		/// <summary>
		/// Uses the same show-and-poll pattern as CheckForInvalidStartPoints, over the
		/// tracing-reset list and its window.
		/// </summary>
		private async Task CheckForResets()
		{

			if (Shoreline_Tracer_Library.ClassData.TracingResetList.Count > 0)
			{
				wndTracingResets.AddListViewItems(Shoreline_Tracer_Library.ClassData.TracingResetList);
				wndTracingResets.Owner = this;
				wndTracingResets.Show();

				while (wndTracingResets.IsVisible == true)
				{
					await Shoreline_Tracer_Library.ClassGlobal.Delay("@D59.053", 1000);
				}
			}
		}
		private async Task ResetTracing()
		{
			if (Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline() is null)
			{
				Shoreline_Tracer_Library.MB.OK(this, "The shoreline data is undefined.", "Could not reset the shoreline tracing data");
				return;
			}

			bnReset.Visibility = Visibility.Hidden;

			// The angle is set to NaN before anything else, so IsValidResumeAngle fails for an
			// open trace until a new direction is captured.
			Shoreline_Tracer_Library.ClassShorelineTracerData.ResumeTracingAngle = double.NaN; // If not a 'quick view'

			if (Shoreline_Tracer_Library.ClassShorelineTrace.Shoreline.Points.Count > 1)
			{
				// If an undefined shoreline, the end-point will be in the panel

				if (await MainWindow.Object.GotoTraceEndPoint() == true) // Defines 'ShorelineStopPoint'
				{
					Shoreline_Tracer_Library.ClassSchedules.GetShorelineTracingAngle = true;
					await MainWindow.Object.SetPlotOrientation0();

					// The plot scale is the larger of TileScale and EndPointResetPlotScale.
					// Example: TileScale 2 and a reset scale 5 give 5; TileScale 8 gives 8.
					if (Shoreline_Tracer_Library.ClassData.TileScale < Shoreline_Tracer_Library.ClassData.EndPointResetPlotScale)
					{
						await MainWindow.Object.SetPlotScale(Shoreline_Tracer_Library.ClassData.EndPointResetPlotScale, true);
					}
					else
					{
						await MainWindow.Object.SetPlotScale(Shoreline_Tracer_Library.ClassData.TileScale, true);
					}

					MainWindow.Object.GetShorelineTracingDirection(MainWindow.DIRECTION_ANGLE.ResumePoint);

					try
					{
						Shoreline_Tracer_Library.ClassShorelineTracerData.Save("");
					}
					catch (Exception e)
					{
						Log.Write(true, "@E59.054", e.Message);
					}

					MainWindow.Object.SetActivityNotification("", MainWindow.ActivityType.ShortDuration);
				}
			}

			// Same completion step as ResetStartPoint, using the tracing-reset list and window
			// instead. An emptied list hides the window but leaves the starting-angle button
			// unchanged.
			if (scheduleShoreline == Shoreline_Tracer_Library.ClassSchedules.GetSelectedShoreline() && scheduleShoreline is not null)
			{
				scheduleShoreline.TracingStatus = Shoreline_Tracer_Library.TRACING_STATUS.CanTrace;

				if (Shoreline_Tracer_Library.ClassContains.IgnoreCase(Shoreline_Tracer_Library.ClassData.TracingResetList, scheduleShoreline.FileName) == true)
				{
					Shoreline_Tracer_Library.ClassData.TracingResetList.Remove(scheduleShoreline.FileName);
					if (Shoreline_Tracer_Library.ClassData.TracingResetList.Count == 0)
					{
						wndTracingResets.Hide();
					}
					else
					{
						wndTracingResets.AddListViewItems(Shoreline_Tracer_Library.ClassData.TracingResetList);
					}
				}

				bnReset.Visibility = Visibility.Hidden;

				await VerifyShorelineData();
			}

			if (wndTracingResets.IsVisible == true)
			{
				if (wndTracingResets.xbAutoSelectNext.IsChecked.Value == true)
				{
					wndTracingResets.SelectNextReset();
				}
			}

			await MainWindow.Object.RedrawAllAsync();
		}

		/// <summary>
		/// Acts only while a run is started. IsStarted is cleared before the 100 ms delay and
		/// before the shorelines are saved. Then the tracing flags in both library classes are
		/// cleared, a message window is shown modelessly, and the shoreline data is verified.
		/// </summary>
		private async Task ScheduleStop()
		{
			if (IsStarted == true)
			{
				IsStarted = false;

				await Shoreline_Tracer_Library.ClassGlobal.Delay("@D59.055", 100);

				SetProgress($"{DateTime.Now}: Shoreline Tracing stopped.");

				MainWindow.Object.SaveShorelines();

				Shoreline_Tracer_Library.ClassSchedules.IsTracing = false;
				Shoreline_Tracer_Library.ClassData.IsTracing = false;

				// The run disabled Close; the open schedule has it again.
				bnScheduleClose.IsEnabled = true;

				await MainWindow.Object.SetPlotOrientation0();

				WndScheduleMessage wndScheduleMessage = new() { Owner = MainWindow.Object };

				wndScheduleMessage.Show();


				await VerifyShorelineData();
			}
		}
		/// <summary>
		/// A cancelled dialog changes nothing. On OK, the new path becomes the current schedule
		/// file before the save runs; the schedule is not reopened and the watcher is not
		/// retargeted.
		/// </summary>
		private async Task ScheduleSaveAs()
		{

			SaveScheduleFileDialog.InitialDirectory = Shoreline_Tracer_Library.ClassSchedules.GetSchedulesFolder();

			if (SaveScheduleFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string scheduleFile = SaveScheduleFileDialog.FileName;

				DefaultSettings.PriorScheduleFile = DefaultSettings.ScheduleFile;

				SetScheduleText(DefaultSettings.ScheduleFile = scheduleFile);

				// Save the pass data
				await ScheduleSave(scheduleFile);
			}
		}
		/// <summary>
		/// The current schedule is closed even if the dialog is then cancelled. A successful open
		/// returns early. An exception is logged, and group visibility is still refreshed after it.
		/// </summary>
		private async Task ScheduleOpen()
		{
			await ScheduleClose();

			OpenScheduleFileDialog.InitialDirectory = Shoreline_Tracer_Library.ClassSchedules.GetSchedulesFolder();

			if (OpenScheduleFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string scheduleFile = OpenScheduleFileDialog.FileName;

				DefaultSettings.PriorScheduleFile = DefaultSettings.ScheduleFile;

				SetScheduleText(DefaultSettings.ScheduleFile = scheduleFile);

				try
				{
					await OpenSchedule(DefaultSettings.ScheduleFile);

					SetShorelinesGroupVisibility();

					await SetSchedulePassText(0, "");

					return;
				}
				catch (Exception e)
				{
					Log.Write(true, "@E59.056", $"WndSchedules.ScheduleOpen: {e.Message} '{scheduleFile}'");
				}

				SetShorelinesGroupVisibility();
			}
		}
		/// <summary>
		/// Closes the current schedule first, then checks the group name and the schedules folder
		/// before asking for the type. Cancel restores the undefined-schedule display. Yes creates
		/// a linear sequence and No an island sequence. Example: group "Bay" produces
		/// Schedules\Bay\Bay.xml.
		/// </summary>
		private async Task ScheduleNew()
		{
			await ScheduleClose();

			string groupName = tbGroupName.Text.Trim();

			if (String.IsNullOrWhiteSpace(groupName) == true)
			{
				Shoreline_Tracer_Library.MB.OK(this, "In order to separate generated shoreline names from different schedules, you need to define the schedule group 'name'. ", "Invalid schedule's sessions and shoreline name prefix");
				return;
			}

			string schedulesFolder = Shoreline_Tracer_Library.ClassSchedules.GetSchedulesFolder();

			if (String.IsNullOrWhiteSpace(schedulesFolder) == true)
			{
				Shoreline_Tracer_Library.MB.OK(this, "The folder 'Schedules' is undefined. ", "Could not get the schedule's folder");
				return;
			}

			if (Directory.Exists(schedulesFolder) == false)
			{
				Shoreline_Tracer_Library.MB.OK(this, "Could not find the 'Schedules' folder: '" + schedulesFolder + "'. ", "Could not find the schedule's folder");
				return;
			}

			undefinedScheduleWait.Visibility = Visibility.Hidden;

			var yn = Shoreline_Tracer_Library.MB.YesNoCancel(this, "Schedule: '" + groupName + "'\r\n\r\nType 1 - The schedule can contain a linear sequence of related shoreline sections. Along the same shoreline, the next start-point is the end-point of the prior shoreline trace. The tracing proximity check is to the next shoreline start-point. The schedule will contain only shoreline sections.\r\n\r\nType 2 - The schedule can contain a sequence of distinct islands. The island shoreline start-point is the end-point of the clockwise trace. The tracing proximity check is to the island's start-point. The schedule will contain only island, islet, and rock shorelines.\r\n\r\nWarning: The two schedule types cannot be mixed.\r\n\r\nSelect:\r\n\r\n Yes, to create a linear shoreline tracing sequence.\r\n\r\n  No, to create an island shoreline tracing sequence.", "Select the new shoreline sequence type");

			if (yn == MessageBoxResult.Cancel)
			{
				undefinedScheduleWait.Visibility = Visibility.Visible;
				SetScheduleText("The schedule is undefined.");
				tbGroupName.Text = "";
				return;
			}

			if (yn == MessageBoxResult.Yes)
			{
				this.SetScheduleText("The schedule is new and unsaved.", true);
				this.xbIslandSequence.IsChecked = false;
			}
			else
			{
				this.SetScheduleText("The schedule is new and unsaved.", true);
				this.xbIslandSequence.IsChecked = true;
			}

			// Create the session-group folder
			string sessionGroupFolder = schedulesFolder + "\\" + groupName;

			try
			{
				Directory.CreateDirectory(sessionGroupFolder);
			}
			catch (Exception e)
			{
				Shoreline_Tracer_Library.MB.OK(this, e.Message + ".", "Could not create the schedule's folder");
				return;
			}

			string scheduleFile = sessionGroupFolder + "\\" + groupName + ".xml";

			try
			{
				// A false result returns without a message, and the group folder created above
				// stays on disk.
				if (Shoreline_Tracer_Library.ClassSchedules.SetSessionGroupFolder(groupName) == false)
				{
					return;
				}

				// Create the schedule file
				await ScheduleSave(scheduleFile);

				// Don't upset the watcher
				FileWatcher.EnableRaisingEvents = false;

				// This assignment updates the session and sessions controls, and (re)opens the FileWatcher
				await OpenSchedule(scheduleFile);

				// Watching is re-enabled after OpenSchedule only when the watcher path exists; a
				// failure here is only logged.
				if (Directory.Exists(FileWatcher.Path) == true)
				{
					try
					{
						FileWatcher.EnableRaisingEvents = true;
					}
					catch (Exception e)
					{
						Log.Write(true, "@E59.057", e.Message + " '" + FileWatcher.Path + "'");
					}
				}

				DefaultSettings.PriorScheduleFile = DefaultSettings.ScheduleFile;

				SetScheduleText(DefaultSettings.ScheduleFile = scheduleFile);

				SetShorelinesGroupVisibility();

				await SetSchedulePassText(0, "");
			}
			catch (Exception e)
			{
				// Any exception from setting the group folder, saving or opening is shown with the
				// schedule file path.
				Shoreline_Tracer_Library.MB.OK(this, e.Message + " '" + scheduleFile + "'. ", "Could not open the schedule's file");
			}
		}

		#endregion
	}
}
