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
		/// Conditional("DEBUG") strips every call to this method from release builds, so the
		/// renumbering tool only exists in debug builds.
		/// </summary>
		[Conditional("DEBUG")]
		private void RenumberErrorCodes() {
			SetStatus("Renumber all ##.### messages . . .");
			SetActivityNotification("Renumber all ##.### messages . . .", 1);
			string path = Environment.ProcessPath;
			string path2;
			int binIndex;
			int num2;
			while (true) {
				// When running from the build output, the project folder is taken as everything
				// before "\bin\". Otherwise the user is asked to pick the folder.
				if (string.IsNullOrWhiteSpace(path) || (binIndex = path.IndexOf("\\bin\\")) < 0) {
					FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog {
						Description = "The Shoreline Tracer project folder for '##.###' renumbering . . .",
						InitialDirectory = "D:\\Projects",
						SelectedPath = ""
					};
					if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
						return;
					}
					path2 = folderBrowserDialog.SelectedPath;
				} else {
					path2 = path.Substring(0, binIndex);
				}
				// Counting the .cs files first lets an empty folder be rejected before any file is
				// touched.
				int num = Directory.GetFiles(path2, "*.cs", SearchOption.AllDirectories).Length;
				if (num == 0) {
					MB.OK(this, "The selected folder does not contain any cs-files", "Could not renumber the message ##.### codes");
					return;
				}
				num2 = 0;
				if (MB.Yes(this, $"The program will renumber the error codes\r\nin the {num} cs-files of:\r\n\r\n'{path2}'\r\n\r\nIs this the correct 'Shoreline Tracer' project path?'", "Verify: The 'Shoreline Tracer' project path")) {
					try {
						ShouldTerminate = false;
						// Only subfolders are visited, so .cs files sitting directly in the chosen
						// root are counted but not renumbered.
						string[] directories = Directory.GetDirectories(path2, "*", SearchOption.AllDirectories);
						foreach (string srcFolder in directories) {
							// The ref counter carries the two-digit prefix from one folder to the
							// next, so prefixes keep rising across the whole project.
							RenumberErrorCodes(srcFolder, ref num2);
							if (ShouldTerminate) {
								break;
							}
						}
					} catch (Exception ex) {
						MB.OK(this, "Failed[1]: " + ex.Message + ".", "Renumber the message identifiers \"##.###\"");
						return;
					}
					break;
				}
				// Clearing the path forces the folder dialog on the next pass of the loop.
				path = "";
				if (!MB.Yes(this, "The program will open the Windows File Explorer. In the explorer, search for and select the valid Shoreline Tracer project folder.\r\n\r\nDo you want to select the project folder now?", "Option: Search for the valid project folder")) {
					// Declining the folder search is reported as an incomplete renumbering.
					ShouldTerminate = true;
					break;
				}
			}
			SetActivityNotification("", 1);
			if (ShouldTerminate) {
				SetStatus("Renumbering did not complete.");
				Activate();
				MB.OK(this, "FAILED!\r\n\r\nThe program failed to renumber all E##.### or D##.### entries\r\nin the (C#) cs-files of the selected folder:\r\n\r\n'" + path2 + "'.", "Renumber the Log message identifiers E##.### or D##.###");
			} else {
				SetStatus("Renumbering completed.");
				Activate();
				MB.OK(this, "Succeeded!\r\n\r\nIn the (C#) cs.files of the selected folder:\r\n\r\n'" + path2 + "'.\r\n\r\nthe program successfully renumbered\r\nall E##.### and D##.###  entries\r\n" + $"from 01.001+ to {num2:D2}.001+\r\n", "Renumber the Log message identifiers E##.### or D##.###");
			}
		}

		[Conditional("DEBUG")]
		private void RenumberErrorCodes(string srcFolder, ref int knn) {
			string text = Path.GetFileName(srcFolder).ToLower();
			// Tooling and build-output folders are skipped so generated copies are not rewritten.
			if (text == ".vs" || text == "bin" || text == "obj") {
				return;
			}
			string[] files = Directory.GetFiles(srcFolder, "*.cs");
			List<string> list = new List<string> { "@E", "@D" };
			List<string> list2 = new List<string>();
			int i;
			string text2;
			for (i = 0; i < files.Length; i++) {
				text2 = files[i];
				// Suppression, assembly-info and generated (.g.cs, .g.i.cs) files are left alone.
				if (!text2.ToLower().Contains("GlobalSuppressions", StringComparison.InvariantCultureIgnoreCase) && !text2.ToLower().Contains("assembly", StringComparison.InvariantCultureIgnoreCase) && !text2.ToLower().Contains(".g.i.cs", StringComparison.InvariantCultureIgnoreCase) && !text2.ToLower().Contains(".g.cs", StringComparison.InvariantCultureIgnoreCase)) {
					list2.Add(text2);
				}
			}
			if (list2.Count == 0) {
				return;
			}
			foreach (string text3 in list2) {
				try {
					// 6 is the width of the "##.###" code that follows the marker.
					int num = 6;
					int num2 = 0;
					SetStatus($"Renumber {knn:D2}.###: {Path.GetFileName(text3)}");
					SetActivityNotification(tbStatus.Text, 1);
					string text4 = "";
					string text5 = "0123456789\".#";
					string[] array2 = File.ReadAllLines(text3);
					if (array2.Length == 0) {
						return;
					}
					try {
						bool flag = false;
						foreach (string text6 in array2) {
							// Blank lines become a bare CRLF. The whole file is rewritten with
							// CRLF endings, and whitespace on blank lines is dropped.
							if (string.IsNullOrWhiteSpace(text6)) {
								text4 += "\r\n";
							} else if (text6.Contains("List<string> keys = new()") && text6.Contains('@')) {
								text4 = text4 + text6 + "\r\n";
							} else {
								int num3 = -1;
								foreach (string item in list) {
									// The first marker found wins, with "@E" tried before "@D". A
									// match at column 0 is not counted as a marker.
									if ((num3 = text6.IndexOf(item)) <= 0) {
										continue;
									}
									// Moves past the marker so the index points at the first digit
									// of the code.
									num3 += item.Length;
									break;
								}
								string text7 = "";
								if (num3 <= -1) {
									num3 = -1;
								} else {
									try {
										// The line needs at least six more characters after the
										// marker, or it is not treated as a code.
										if (text6.Length < num3 + num) {
											num3 = -1;
										} else {
											text7 = text6.Substring(num3, num);
											// Every character of the code must be a digit, quote,
											// dot or '#'. This also accepts placeholder "##.###"
											// text.
											foreach (char c in text7) {
												if (!text5.Contains(c)) {
													num3 = -1;
													break;
												}
											}
										}
									} catch (Exception ex) {
										MB.OK(this, $"Failed[2]:\r\n\r\nFor character line '{num3}' to '{num}' in '{text6}':\r\n '{text3}'.\r\n{ex.Message}\r\n{ex.StackTrace}", "Renumber the Log message identifiers \"@E01.151\"");
										ShouldTerminate = true;
										return;
									}
								}
								if (num3 > -1) {
									string text9 = text6.Substring(0, num3);
									text2 = text6.Substring(num3 + num, text6.Length - (num3 + num));
									flag = true;
									// A code must contain exactly one dot.
									if (text7.Split('.').Length != 2) {
										if (text6.Contains("Expected")) {
											continue;
										}
										MB.OK(this, $"Failed[3]:\r\n\r\n'{text3}'.\r\nLine: '{text6}'\r\nInvalid ##.### '{text7}'", "Renumber the message identifiers \"##.###\"");
										ShouldTerminate = true;
										return;
									}
									// The counter is per file, and the three-digit suffix allows
									// at most 999 codes per file.
									if (++num2 > 999) {
										MB.OK(this, $"Failed[4]:\r\n\r\n'{text3}'.\r\nLine: '{text6}'\r\nInvalid ##.### '{knn:D2}.{num2}' > 999.", "Renumber the message identifiers \"##.###\"");
										ShouldTerminate = true;
										return;
									}
									// Example: with prefix 4, the second code in a file becomes
									// "04.002". The text around the code is kept.
									string text10 = $"{knn:D2}.{num2:D3}";
									string text11 = text9 + text10 + text2 + "\r\n";
									text4 += text11;
								} else {
									text4 = text4 + text6 + "\r\n";
								}
							}
						}
						// The prefix advances only for files that actually contained a code. It is
						// two digits, so 99 is the limit.
						if (flag && ++knn > 99) {
							MB.OK(this, $"Failed[8]:\r\n\r\nInvalid ##.### '{knn:D2}' > 99.", "Renumber the message identifiers \"##.###\"");
							ShouldTerminate = true;
							return;
						}
					} catch (Exception ex2) {
						MB.OK(this, $"Failed[5]:\r\n\r\nFor each line in: '{text3}'.\r\n{ex2.Message}\r\n{ex2.StackTrace}", "Renumber the message identifiers \"##.###\"");
						ShouldTerminate = true;
						return;
					}
					try {
						// The file is written only after all of its lines have been processed
						// without error.
						File.WriteAllText(text3, text4);
					} catch (Exception ex3) {
						MB.OK(this, "Failed[6]:\r\n\r\nWriteAllText: '" + text3 + "'.\r\n" + ex3.Message, "Renumber the message identifiers \"##.###\"");
						ShouldTerminate = true;
						return;
					}
				} catch (Exception ex4) {
					MB.OK(this, $"Failed[7]:\r\n\r\n{ex4.Message}\r\n{ex4.StackTrace}\r\n'{text3}'.", "Renumber the message identifiers \"##.###\"");
					ShouldTerminate = true;
					break;
				}
			}
		}

		/// <summary>
		/// Each clear attempt runs separately and its failure is ignored, so the later ones still
		/// run. The view is always navigated to a blank page at the end, even when CoreWebView2 is
		/// null.
		/// </summary>
		private async Task ClearWebView() {
			try {
				if (WndWebView.webView.CoreWebView2 != null) {
					CoreWebView2Profile profile = WndWebView.webView.CoreWebView2.Profile;
					DateTime now = DateTime.Now;
					// The ranged clear covers the last ten days up to now.
					DateTime startTime = now.AddDays(-10.0);
					CoreWebView2BrowsingDataKinds dataKinds = CoreWebView2BrowsingDataKinds.FileSystems | CoreWebView2BrowsingDataKinds.LocalStorage | CoreWebView2BrowsingDataKinds.CacheStorage | CoreWebView2BrowsingDataKinds.DiskCache | CoreWebView2BrowsingDataKinds.DownloadHistory;
					try {
						await profile.ClearBrowsingDataAsync();
					} catch {
					}
					try {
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
		/// Hit-tests the start point that comes just before the selected stop point in the key
		/// order of StartPointCoordinates. If the selected stop is the first key, nothing is found
		/// and false is returned.
		/// </summary>
		private bool IsShorelineStartPoint(Point mp, out string shorelineStartPoint) {
			double num = 5.0;
			string text = "";
			shorelineStartPoint = "";
			// If the selected stop is not among the keys, the last key is used.
			foreach (string key in ClassSchedules.StartPointCoordinates.Keys) {
				if (key == ClassReturnPaths.SelectedStopPoint) {
					break;
				}
				text = key;
			}
			if (string.IsNullOrWhiteSpace(text)) {
				return false;
			}
			foreach (string key2 in ClassSchedules.StartPointCoordinates.Keys) {
				if (key2 != text) {
					continue;
				}
				ClassCoordinate classCoordinate = ClassSchedules.StartPointCoordinates[key2];
				// Points that project outside the visible tile canvas cannot be hit.
				if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
					continue;
				}
				// The hit box is ±5 px around the point, truncated to whole pixels. Example: x =
				// 100.7 gives 95 to 105.
				int num2 = (int)(x - num);
				int num3 = (int)(y - num);
				int num4 = (int)(x + num);
				int num5 = (int)(y + num);
				if (!(mp.X < num2) && !(mp.X > num4) && !(mp.Y < num3) && !(mp.Y > num5)) {
					if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
						canvasVertical.Children.Add(HighlightSelectedPoint);
					}
					// The highlight is offset by half the radius (2.5 px) from the point.
					Canvas.SetLeft(HighlightSelectedPoint, x - num / 2.0);
					Canvas.SetTop(HighlightSelectedPoint, y - num / 2.0);
					shorelineStartPoint = key2;
					return true;
				}
			}
			// On a miss the highlight is removed. IsReturnLinePoint and IsReturnPathPoint leave it
			// in place.
			canvasVertical.Children.Remove(HighlightSelectedPoint);
			return false;
		}

		private bool IsReturnLinePoint(Point rp, out string returnLinePoint) {
			double num = 5.0;
			returnLinePoint = "";
			foreach (string key in ClassReturnPaths.ReturnPathItems.Keys) {
				ClassReturnPathItem classReturnPathItem = ClassReturnPaths.ReturnPathItems[key];
				foreach (string key2 in classReturnPathItem.ClosureLines.Keys) {
					List<ClassCoordinate> list = classReturnPathItem.ClosureLines[key2];
					// Closure lines with two points or fewer are not hit-tested.
					if (list.Count <= 2) {
						continue;
					}
					int num2 = list.Count;
					for (int j = 0; j < num2; j++) {
						ClassCoordinate classCoordinate = list[j];
						if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
							continue;
						}
						int num3 = (int)(x - num);
						int num4 = (int)(y - num);
						int num5 = (int)(x + num);
						int num6 = (int)(y + num);
						if (!(rp.X < num3) && !(rp.X > num5) && !(rp.Y < num4) && !(rp.Y > num6)) {
							if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
								canvasVertical.Children.Add(HighlightSelectedPoint);
							}
							Canvas.SetLeft(HighlightSelectedPoint, x - num / 2.0);
							Canvas.SetTop(HighlightSelectedPoint, y - num / 2.0);
							// Returns the matched vertex as "lat,lon" with six decimals.
							returnLinePoint = classCoordinate.lat.ToString("F6") + "," + classCoordinate.lon.ToString("F6");
							return true;
						}
					}
				}
			}
			return false;
		}

		private bool IsPointOnReturnPath(Point mp, out string returnLinePoint, out Point rp) {
			rp = mp;
			double num = 5.0;
			returnLinePoint = "";
			int i = 0;
			// Walks consecutive pairs of ReturnPath points as segments. The first segment that
			// yields a point on it wins.
			for (int num2 = 1; num2 < ClassReturnPaths.ReturnPath.Count; i++, num2++) {
				ClassCoordinate classCoordinate = ClassReturnPaths.ReturnPath[i];
				ClassCoordinate classCoordinate2 = ClassReturnPaths.ReturnPath[num2];
				if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || !DrawingData.GetXY(classCoordinate2.lat, classCoordinate2.lon, MP.Scale, out var x2, out var y2)) {
					continue;
				}
				double x3 = mp.X;
				double y3 = mp.Y;
				// For a vertical or horizontal segment, the pointer is projected by fixing one
				// axis, when it lies within the segment's ends and within the hit distance.
				if (x == x2) {
					if (Math.Abs(mp.X - x) > num || mp.Y < Math.Min(y, y2) || mp.Y > Math.Max(y, y2)) {
						continue;
					}
					x3 = x;
				} else if (y == y2) {
					if (Math.Abs(mp.Y - y) > num || mp.X < Math.Min(x, x2) || mp.X > Math.Max(x, x2)) {
						continue;
					}
					y3 = y;
				} else if (!ClassMercatorProjection.PointToSegmentIntercept(mp.X, mp.Y, x, y, x2, y2, ref x3, ref y3)) {
					continue;
				}
				if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
					canvasVertical.Children.Add(HighlightSelectedPoint);
				}
				Canvas.SetLeft(HighlightSelectedPoint, x3 - num / 2.0);
				Canvas.SetTop(HighlightSelectedPoint, y3 - num / 2.0);
				GetPlotCenter(out var lat, out var lon);
				ClassTilePosition classTilePosition = ClassTiles.WorldToTilePos(lat, lon, MP.Scale);
				// Converts the pixel offset from the plot center into tiles at 256 px per tile.
				// Example: 128 px to the right adds 0.5 to the tile X.
				classTilePosition.X += (x3 - centerX) / 256.0;
				classTilePosition.Y += (y3 - centerY) / 256.0;
				ClassCoordinate classCoordinate3 = ClassTiles.TileToWorldPos(classTilePosition.X, classTilePosition.Y, MP.Scale);
				returnLinePoint = classCoordinate3.lat.ToString("F6") + "," + classCoordinate3.lon.ToString("F6");
				rp.X = x3;
				rp.Y = y3;
				return true;
			}
			return false;
		}

		private bool IsReturnPathPoint(Point rp, out string returnLinePoint) {
			double num = 5.0;
			returnLinePoint = "";
			foreach (ClassCoordinate item in ClassReturnPaths.ReturnPath) {
				if (!DrawingData.GetXY(item.lat, item.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
					continue;
				}
				int num2 = (int)(x - num);
				int num3 = (int)(y - num);
				int num4 = (int)(x + num);
				int num5 = (int)(y + num);
				if (rp.X < num2 || rp.X > num4 || rp.Y < num3 || rp.Y > num5) {
					continue;
				}
				if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
					canvasVertical.Children.Add(HighlightSelectedPoint);
				}
				Canvas.SetLeft(HighlightSelectedPoint, x - num / 2.0);
				Canvas.SetTop(HighlightSelectedPoint, y - num / 2.0);
				returnLinePoint = item.lat.ToString("F6") + "," + item.lon.ToString("F6");
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first key of StartPointCoordinates is the start point, so a hit on it is not
		/// reported as a stop point.
		/// </summary>
		private bool IsShorelineStopPoint(Point mp, out string stopPoint) {
			int num = 0;
			double num2 = 5.0;
			stopPoint = "";
			foreach (string key in ClassSchedules.StartPointCoordinates.Keys) {
				num++;
				ClassCoordinate classCoordinate = ClassSchedules.StartPointCoordinates[key];
				if (!DrawingData.GetXY(classCoordinate.lat, classCoordinate.lon, MP.Scale, out var x, out var y) || y > canvasTiles.ActualHeight || x > canvasTiles.ActualWidth || x < 0.0 || y < 0.0) {
					continue;
				}
				int num3 = (int)(x - num2);
				int num4 = (int)(y - num2);
				int num5 = (int)(x + num2);
				int num6 = (int)(y + num2);
				if (!(mp.X < num3) && !(mp.X > num5) && !(mp.Y < num4) && !(mp.Y > num6)) {
					if (num == 1) {
						return false;
					}
					if (!canvasVertical.Children.Contains(HighlightSelectedPoint)) {
						canvasVertical.Children.Add(HighlightSelectedPoint);
					}
					Canvas.SetLeft(HighlightSelectedPoint, x - num2 / 2.0);
					Canvas.SetTop(HighlightSelectedPoint, y - num2 / 2.0);
					stopPoint = key;
					return true;
				}
			}
			canvasVertical.Children.Remove(HighlightSelectedPoint);
			return false;
		}
	}
}
