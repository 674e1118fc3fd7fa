/*
 * Partial main-window code with two jobs: a debug-only tool that renumbers log message codes in
 * the project's .cs files, and pointer hit tests for the map canvas. The renumbering finds the
 * project folder from the running executable's path or a folder dialog, asks for confirmation,
 * then walks the subfolders and rewrites each six-character code after "@E" or "@D". Every pass
 * shares the ShouldTerminate flag, which any failure sets to stop the walk and pick the final
 * message. The hit tests project stored coordinates to canvas pixels, move HighlightSelectedPoint
 * onto the first match and return its key or "lat,lon" text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Shoreline_Tracer_Library;
using DialogResult = System.Windows.Forms.DialogResult;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace Shoreline_Tracer {
	public partial class MainWindow : Window {
		/// <summary>
		/// Builds without DEBUG drop every call to this method. The loop repeats until a folder is
		/// confirmed and processed, or the user declines to pick one.
		/// </summary>
		[Conditional("DEBUG")]
		private void RenumberErrorCodes() {
			SetStatus("Renumber all ##.### messages . . .");
			SetActivityNotification("Renumber all ##.### messages . . .", ActivityType.ShortDuration);
			string processPath = Environment.ProcessPath;
			string projectFolder;
			int binIndex;
			int prefix;
			while (true) {
				// The folder comes from the text before "\bin\", so
				// "C:\work\proj\bin\Debug\app.exe" gives "C:\work\proj"; otherwise the user picks
				// one or cancels.
				if (string.IsNullOrWhiteSpace(processPath) || (binIndex = processPath.IndexOf("\\bin\\")) < 0) {
					FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog {
						Description = "The Shoreline Tracer project folder for '##.###' renumbering . . .",
						InitialDirectory = "D:\\Projects",
						SelectedPath = ""
					};
					if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
						return;
					}
					projectFolder = folderBrowserDialog.SelectedPath;
				} else {
					projectFolder = processPath.Substring(0, binIndex);
				}
				// The recursive count is used only to reject a folder with no .cs files and to
				// show the number in the confirmation.
				int csFileCount = Directory.GetFiles(projectFolder, "*.cs", SearchOption.AllDirectories).Length;
				if (csFileCount == 0) {
					MB.OK(this, "The selected folder does not contain any cs-files", "Could not renumber the message ##.### codes");
					return;
				}
				// Reset on every attempt so a rejected folder does not carry a count into the next
				// one.
				prefix = 0;
				if (MB.Yes(this, $"The program will renumber the error codes\r\nin the {csFileCount} cs-files of:\r\n\r\n'{projectFolder}'\r\n\r\nIs this the correct 'Shoreline Tracer' project path?'", "Verify: The 'Shoreline Tracer' project path")) {
					try {
						ShouldTerminate = false;
						// GetDirectories lists the subfolders at every depth but not projectFolder
						// itself, so .cs files directly in the root are not visited.
						string[] directories = Directory.GetDirectories(projectFolder, "*", SearchOption.AllDirectories);
						foreach (string srcFolder in directories) {
							RenumberErrorCodes(srcFolder, ref prefix);
							if (ShouldTerminate) {
								break;
							}
						}
					} catch (Exception ex) {
						MB.OK(this, "Failed[1]: " + ex.Message + ".", "Renumber the message identifiers \"##.###\"");
						return;
					}
					// Leaves the loop once a confirmed folder has been processed, whether it
					// finished or was stopped.
					break;
				}
				// An empty path forces the folder dialog branch on the next pass.
				processPath = "";
				if (!MB.Yes(this, "The program will open the Windows File Explorer. In the explorer, search for and select the valid Shoreline Tracer project folder.\r\n\r\nDo you want to select the project folder now?", "Option: Search for the valid project folder")) {
					// Declining counts as a failure so the FAILED message is shown below.
					ShouldTerminate = true;
					break;
				}
			}
			SetActivityNotification("", ActivityType.ShortDuration);
			if (ShouldTerminate) {
				SetStatus("Renumbering did not complete.");
				Activate();
				MB.OK(this, "FAILED!\r\n\r\nThe program failed to renumber all E##.### or D##.### entries\r\nin the (C#) cs-files of the selected folder:\r\n\r\n'" + projectFolder + "'.", "Renumber the Log message identifiers E##.### or D##.###");
			} else {
				SetStatus("Renumbering completed.");
				Activate();
				MB.OK(this, "Succeeded!\r\n\r\nIn the (C#) cs.files of the selected folder:\r\n\r\n'" + projectFolder + "'.\r\n\r\nthe program successfully renumbered\r\nall E##.### and D##.###  entries\r\n" + $"from 01.001+ to {prefix:D2}.001+\r\n", "Renumber the Log message identifiers E##.### or D##.###");
			}
		}

		[Conditional("DEBUG")]
		private void RenumberErrorCodes(string srcFolder, ref int prefix) {
			// Only the folder's own name is compared, so a nested folder such as bin\Debug is
			// reached as its own entry and judged by the name "debug".
			string folderName = Path.GetFileName(srcFolder).ToLower();
			if (folderName == ".vs" || folderName == "bin" || folderName == "obj") {
				return;
			}
			string[] files = Directory.GetFiles(srcFolder, "*.cs");
			List<string> markers = new List<string> { "@E", "@D" };
			List<string> sourceFiles = new List<string>();
			int i;
			string filePath;
			for (i = 0; i < files.Length; i++) {
				filePath = files[i];
				// The tests run on the whole lowercased path, so a folder name containing
				// "assembly" also excludes its files.
				if (!filePath.ToLower().Contains("GlobalSuppressions", StringComparison.InvariantCultureIgnoreCase) && !filePath.ToLower().Contains("assembly", StringComparison.InvariantCultureIgnoreCase) && !filePath.ToLower().Contains(".g.i.cs", StringComparison.InvariantCultureIgnoreCase) && !filePath.ToLower().Contains(".g.cs", StringComparison.InvariantCultureIgnoreCase)) {
					sourceFiles.Add(filePath);
				}
			}
			if (sourceFiles.Count == 0) {
				return;
			}
			foreach (string sourceFile in sourceFiles) {
				try {
					// Six characters matches the "##.###" layout, for example "01.152".
					int codeWidth = 6;
					int codeCount = 0;
					SetStatus($"Renumber {prefix:D2}.###: {Path.GetFileName(sourceFile)}");
					SetActivityNotification(tbStatus.Text, ActivityType.ShortDuration);
					string newText = "";
					// Every character of a candidate code must come from this set; otherwise the
					// line is copied unchanged.
					string codeCharacters = "0123456789\".#";
					string[] lines = File.ReadAllLines(sourceFile);
					// An empty file returns from the whole method, so the remaining files of this
					// folder are not visited.
					if (lines.Length == 0) {
						return;
					}
					try {
						bool hasCode = false;
						foreach (string line in lines) {
							if (string.IsNullOrWhiteSpace(line)) {
								newText += "\r\n";
							} else if (line.Contains("List<string> keys = new()") && line.Contains('@')) {
								newText = newText + line + "\r\n";
							} else {
								int codeIndex = -1;
								foreach (string item in markers) {
									// A marker counts only after column 0; "@E" is tried before
									// "@D", and codeIndex then points just past the marker.
									if ((codeIndex = line.IndexOf(item)) <= 0) {
										continue;
									}
									codeIndex += item.Length;
									break;
								}
								string code = "";
								if (codeIndex <= -1) {
									codeIndex = -1;
								} else {
									try {
										// A marker too near the end of the line to hold six
										// characters is not treated as a code.
										if (line.Length < codeIndex + codeWidth) {
											codeIndex = -1;
										} else {
											code = line.Substring(codeIndex, codeWidth);
											foreach (char c in code) {
												if (!codeCharacters.Contains(c)) {
													codeIndex = -1;
													break;
												}
											}
										}
									} catch (Exception ex) {
										MB.OK(this, $"Failed[2]:\r\n\r\nFor character line '{codeIndex}' to '{codeWidth}' in '{line}':\r\n '{sourceFile}'.\r\n{ex.Message}\r\n{ex.StackTrace}", "Renumber the Log message identifiers \"@E01.151\"");
										ShouldTerminate = true;
										return;
									}
								}
								if (codeIndex > -1) {
									string head = line.Substring(0, codeIndex);
									string tail = line.Substring(codeIndex + codeWidth, line.Length - (codeIndex + codeWidth));
									hasCode = true;
									// A valid code splits into exactly two parts on '.', as
									// "01.152" does; anything else aborts the run with a message.
									if (code.Split('.').Length != 2) {
										if (line.Contains("Expected")) {
											continue;
										}
										MB.OK(this, $"Failed[3]:\r\n\r\n'{sourceFile}'.\r\nLine: '{line}'\r\nInvalid ##.### '{code}'", "Renumber the message identifiers \"##.###\"");
										ShouldTerminate = true;
										return;
									}
									// codeCount restarts at zero for each file, so one file may
									// hold at most 999 codes.
									if (++codeCount > 999) {
										MB.OK(this, $"Failed[4]:\r\n\r\n'{sourceFile}'.\r\nLine: '{line}'\r\nInvalid ##.### '{prefix:D2}.{codeCount}' > 999.", "Renumber the message identifiers \"##.###\"");
										ShouldTerminate = true;
										return;
									}
									// With prefix 3 and the seventh code in the file this gives
									// "03.007".
									string newCode = $"{prefix:D2}.{codeCount:D3}";
									// head still ends with the marker and tail keeps the rest of
									// the line, so only the six code characters change.
									string newLine = head + newCode + tail + "\r\n";
									newText += newLine;
								} else {
									newText = newText + line + "\r\n";
								}
							}
						}
						// Only files that held a code use up a prefix, so files without codes
						// leave the numbering unchanged; the prefix must stay at or below 99.
						if (hasCode && ++prefix > 99) {
							MB.OK(this, $"Failed[8]:\r\n\r\nInvalid ##.### '{prefix:D2}' > 99.", "Renumber the message identifiers \"##.###\"");
							ShouldTerminate = true;
							return;
						}
					} catch (Exception ex2) {
						MB.OK(this, $"Failed[5]:\r\n\r\nFor each line in: '{sourceFile}'.\r\n{ex2.Message}\r\n{ex2.StackTrace}", "Renumber the message identifiers \"##.###\"");
						ShouldTerminate = true;
						return;
					}
					try {
						// The whole file is rewritten with every line ending in "\r\n", the last
						// line included.
						File.WriteAllText(sourceFile, newText);
					} catch (Exception ex3) {
						MB.OK(this, "Failed[6]:\r\n\r\nWriteAllText: '" + sourceFile + "'.\r\n" + ex3.Message, "Renumber the message identifiers \"##.###\"");
						ShouldTerminate = true;
						return;
					}
				} catch (Exception ex4) {
					MB.OK(this, $"Failed[7]:\r\n\r\n{ex4.Message}\r\n{ex4.StackTrace}\r\n'{sourceFile}'.", "Renumber the message identifiers \"##.###\"");
					ShouldTerminate = true;
					break;
				}
			}
		}

		/// <summary>
		/// Each of the three clearing calls has its own empty catch, so a failure in one still lets
		/// the next run. The page is set to about:blank afterwards in every case.
		/// </summary>
		private async Task ClearWebView() {
			try {
				if (WndWebView.webView.CoreWebView2 != null) {
					CoreWebView2Profile profile = WndWebView.webView.CoreWebView2.Profile;
					DateTime now = DateTime.Now;
					DateTime startTime = now.AddDays(-10.0);
					CoreWebView2BrowsingDataKinds dataKinds = CoreWebView2BrowsingDataKinds.FileSystems | CoreWebView2BrowsingDataKinds.LocalStorage | CoreWebView2BrowsingDataKinds.CacheStorage | CoreWebView2BrowsingDataKinds.DiskCache | CoreWebView2BrowsingDataKinds.DownloadHistory;
					try {
						await profile.ClearBrowsingDataAsync();
					} catch {
					}
					try {
						// The second pass covers only the listed data kinds stored during the last
						// ten days.
						await profile.ClearBrowsingDataAsync(dataKinds, startTime, now);
					} catch {
					}
					try {
						await WndWebView.webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.clearBrowserCache", "{}");
					} catch {
					}
				} else {
					Log.Write(severity: true, "@E01.152", "ClearWebView: WndWebView.webView.CoreWebView2 is null.");
				}
			} catch (Exception e) {
				Log.Write(severity: true, "@E01.153", "ClearWebView: " + e.Message + "\r\n" + e.StackTrace);
			}
			WndWebView.webView.Source = new Uri("about:blank/");
		}

		/// <summary>
		/// Only the start point just before ClassReturnPaths.SelectedStopPoint in key order is
		/// tested. If the stop point is the first key, nothing is tested; if it is not found, the
		/// last key is used.
		/// </summary>
		private bool IsShorelineStartPoint(Point mp, out string shorelineStartPoint) {
			double hitRadius = 5.0;
			string previousKey = "";
			shorelineStartPoint = "";
			foreach (string key in ClassSchedules.StartPointCoordinates.Keys) {
				if (key == ClassReturnPaths.SelectedStopPoint) {
					break;
				}
				previousKey = key;
			}
			// An empty previousKey means no start point precedes the stop point, so there is
			// nothing to hit.
			if (string.IsNullOrWhiteSpace(previousKey)) {
				return false;
			}
			foreach (string key in ClassSchedules.StartPointCoordinates.Keys) {
				if (key != previousKey) {
					continue;
				}
				ClassCoordinate classCoordinate = ClassSchedules.StartPointCoordinates[key];
				// Points that fail to project, or fall outside the tile canvas, cannot be hit.
				if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
					continue;
				}
				// The box is cast to int, so x = 100.7 gives left 95 and right 105.
				int left = (int)(x - hitRadius);
				int top = (int)(y - hitRadius);
				int right = (int)(x + hitRadius);
				int bottom = (int)(y + hitRadius);
				if (!(mp.X < left) && !(mp.X > right) && !(mp.Y < top) && !(mp.Y > bottom)) {
					if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
						canvasVertical.Children.Add(HighlightSelectedPoint);
					}
					// The highlight is offset by half the hit radius, 2.5 pixels, from the matched
					// point.
					Canvas.SetLeft(HighlightSelectedPoint, x - hitRadius / 2.0);
					Canvas.SetTop(HighlightSelectedPoint, y - hitRadius / 2.0);
					shorelineStartPoint = key;
					return true;
				}
			}
			// A miss takes the highlight off the canvas.
			canvasVertical.Children.Remove(HighlightSelectedPoint);
			return false;
		}

		/// <summary>
		/// Every vertex of every closure line with more than two coordinates is tested, and the
		/// first one inside the 5-pixel box wins. A miss leaves any existing highlight where it is.
		/// </summary>
		private bool IsReturnLinePoint(Point rp, out string returnLinePoint) {
			double hitRadius = 5.0;
			returnLinePoint = "";
			foreach (string key in ClassReturnPaths.ReturnPathItems.Keys) {
				ClassReturnPathItem classReturnPathItem = ClassReturnPaths.ReturnPathItems[key];
				foreach (string key2 in classReturnPathItem.ClosureLines.Keys) {
					List<ClassCoordinate> list = classReturnPathItem.ClosureLines[key2];
					if (list.Count <= 2) {
						continue;
					}
					int count = list.Count;
					for (int j = 0; j < count; j++) {
						ClassCoordinate classCoordinate = list[j];
						if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
							continue;
						}
						int left = (int)(x - hitRadius);
						int top = (int)(y - hitRadius);
						int right = (int)(x + hitRadius);
						int bottom = (int)(y + hitRadius);
						if (!(rp.X < left) && !(rp.X > right) && !(rp.Y < top) && !(rp.Y > bottom)) {
							if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
								canvasVertical.Children.Add(HighlightSelectedPoint);
							}
							Canvas.SetLeft(HighlightSelectedPoint, x - hitRadius / 2.0);
							Canvas.SetTop(HighlightSelectedPoint, y - hitRadius / 2.0);
							// The result is the matched vertex as "lat,lon" with six decimals
							// each.
							returnLinePoint = classCoordinate.lat.ToString("F6") + "," + classCoordinate.lon.ToString("F6");
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Each consecutive pair of ReturnPath coordinates forms a segment, and the first segment
		/// the pointer hits wins. rp returns the hit point on the segment in pixels, or the pointer
		/// unchanged on a miss. Unlike the other tests, segments are not clipped to the canvas
		/// bounds.
		/// </summary>
		private bool IsPointOnReturnPath(Point mp, out string returnLinePoint, out Point rp) {
			rp = mp;
			double hitRadius = 5.0;
			returnLinePoint = "";
			int i = 0;
			for (int j = 1; j < ClassReturnPaths.ReturnPath.Count; i++, j++) {
				ClassCoordinate segmentStart = ClassReturnPaths.ReturnPath[i];
				ClassCoordinate segmentEnd = ClassReturnPaths.ReturnPath[j];
				if (!DrawingData.GetXY(segmentStart.lat, segmentStart.lon, MP.Scale, out var x, out var y) || !DrawingData.GetXY(segmentEnd.lat, segmentEnd.lon, MP.Scale, out var x2, out var y2)) {
					continue;
				}
				double nearestX = mp.X;
				double nearestY = mp.Y;
				// For a vertical or horizontal segment, the pointer is projected by fixing one
				// axis, when it lies within the segment's ends and within the hit distance.
				if (x == x2) {
					if (Math.Abs(mp.X - x) > hitRadius || mp.Y < Math.Min(y, y2) || mp.Y > Math.Max(y, y2)) {
						continue;
					}
					nearestX = x;
				} else if (y == y2) {
					if (Math.Abs(mp.Y - y) > hitRadius || mp.X < Math.Min(x, x2) || mp.X > Math.Max(x, x2)) {
						continue;
					}
					nearestY = y;
				} else if (!ClassMercatorProjection.PointToSegmentIntercept(mp.X, mp.Y, x, y, x2, y2, ref nearestX, ref nearestY)) {
					continue;
				}
				if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
					canvasVertical.Children.Add(HighlightSelectedPoint);
				}
				Canvas.SetLeft(HighlightSelectedPoint, nearestX - hitRadius / 2.0);
				Canvas.SetTop(HighlightSelectedPoint, nearestY - hitRadius / 2.0);
				// The pixel point is turned back into a coordinate by starting from the plot
				// center's tile position at the current scale.
				GetPlotCenter(out var lat, out var lon);
				ClassTilePosition classTilePosition = ClassTiles.WorldToTilePos(lat, lon, MP.Scale);
				// A tile is 256 pixels wide, so a point 128 pixels right of centerX moves half a
				// tile east.
				classTilePosition.X += (nearestX - centerX) / 256.0;
				classTilePosition.Y += (nearestY - centerY) / 256.0;
				ClassCoordinate nearestCoordinate = ClassTiles.TileToWorldPos(classTilePosition.X, classTilePosition.Y, MP.Scale);
				returnLinePoint = nearestCoordinate.lat.ToString("F6") + "," + nearestCoordinate.lon.ToString("F6");
				rp.X = nearestX;
				rp.Y = nearestY;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the vertices of ClassReturnPaths.ReturnPath are tested here, not the segments
		/// between them. The first vertex inside the 5-pixel box wins, and its coordinate is
		/// returned as "lat,lon" text.
		/// </summary>
		private bool IsReturnPathPoint(Point rp, out string returnLinePoint) {
			double hitRadius = 5.0;
			returnLinePoint = "";
			foreach (ClassCoordinate item in ClassReturnPaths.ReturnPath) {
				if (!DrawingData.GetXY(item.lat, item.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
					continue;
				}
				int left = (int)(x - hitRadius);
				int top = (int)(y - hitRadius);
				int right = (int)(x + hitRadius);
				int bottom = (int)(y + hitRadius);
				if (rp.X < left || rp.X > right || rp.Y < top || rp.Y > bottom) {
					continue;
				}
				if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
					canvasVertical.Children.Add(HighlightSelectedPoint);
				}
				Canvas.SetLeft(HighlightSelectedPoint, x - hitRadius / 2.0);
				Canvas.SetTop(HighlightSelectedPoint, y - hitRadius / 2.0);
				returnLinePoint = item.lat.ToString("F6") + "," + item.lon.ToString("F6");
				return true;
			}
			return false;
		}

		/// <summary>
		/// position counts every key in order, including keys that are off the canvas, so position
		/// 1 is always the first start point.
		/// </summary>
		private bool IsShorelineStopPoint(Point mp, out string stopPoint) {
			int position = 0;
			double hitRadius = 5.0;
			stopPoint = "";
			foreach (string key in ClassSchedules.StartPointCoordinates.Keys) {
				position++;
				ClassCoordinate classCoordinate = ClassSchedules.StartPointCoordinates[key];
				if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
					continue;
				}
				int left = (int)(x - hitRadius);
				int top = (int)(y - hitRadius);
				int right = (int)(x + hitRadius);
				int bottom = (int)(y + hitRadius);
				if (!(mp.X < left) && !(mp.X > right) && !(mp.Y < top) && !(mp.Y > bottom)) {
					// The first start point cannot be a stop point, so hitting it returns false
					// and leaves the highlight where it is.
					if (position == 1) {
						return false;
					}
					if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
						canvasVertical.Children.Add(HighlightSelectedPoint);
					}
					Canvas.SetLeft(HighlightSelectedPoint, x - hitRadius / 2.0);
					Canvas.SetTop(HighlightSelectedPoint, y - hitRadius / 2.0);
					stopPoint = key;
					return true;
				}
			}
			// Missing every start point takes the highlight off the canvas.
			canvasVertical.Children.Remove(HighlightSelectedPoint);
			return false;
		}
	}
}
