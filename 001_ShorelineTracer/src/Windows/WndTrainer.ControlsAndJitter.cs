/*
 * Part of the trainer window: it enables, disables and colours the trainer's controls from the
 * model folders, zip file, scan mode and rotation settings, and writes colour-filtered or jittered
 * copies of the training images beside the originals. It also deletes training images by pattern,
 * reports retraining progress with an estimated time remaining, and stops training. Shared flags
 * in ClassData (IsTraining, IsJittering, IsAugmenting) and this window's ShouldTerminate tie
 * long-running work to the stop controls. Status text goes through SetStatus, which writes it to
 * this window, its progress log and the main window.
 */
using Microsoft.Win32;
using Shoreline_Tracer_Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainer.xaml
    /// </summary>
    public partial class WndTrainer : Window
    {
        #region "Private methods"

        /// <summary>
        /// Turns the trainer panel on, then checks the class folder and zip file only when no
        /// shoreline is selected. A missing class folder disables the panel, but an existing zip
        /// file enables it again, so the zip check can override the folder check. When a shoreline
        /// is selected, only the panel is enabled.
        /// </summary>
        private void ShouldEnableTrainerControls()
        {
            spTrainerControls.IsEnabled = true;

            if (ClassSchedules.GetSelectedShoreline() is null)
            {
                if (Directory.Exists(ClassModels.GetMacroModelClassFolder()))
                {
                    tbMacroModelClass.Text = ClassModels.GetMacroModelClassFolder();
                    tbMacroModelClass.Background = null;
                    bnTrainMacroModel.IsEnabled = true;
                    bnTrainerSettings.IsEnabled = true;
                }
                else
                {
                    tbMacroModelClass.Text = "Undefined 'Micro-Model' class.";
                    tbMacroModelClass.Background = System.Windows.Media.Brushes.Pink;
                    spTrainerControls.IsEnabled = false;
                    bnTrainMacroModel.IsEnabled = false;
                    bnTrainerSettings.IsEnabled = false;
                }

                // The zip-file check runs whether or not the class folder exists; it shows either
                // the file path or a pink warning.
                string? zipFile = ClassModels.GetModelZipFile();
                {
                    if (File.Exists(zipFile))
                    {
                        spTrainerControls.IsEnabled = true;
                        tbModelZipFile.Background = null;
                        tbModelZipFile.Text = zipFile;
                    }
                    else
                    {
                        tbModelZipFile.Text = "The micro-model zip-file is undefined.";
                        tbModelZipFile.Background = System.Windows.Media.Brushes.Pink;
                    }
                }
            }

        }

        /// <summary>
        /// Enables the rotate-fill button and angle checkbox only when the stored angle list is
        /// valid. An invalid list also unchecks the angle box, so no rotation by angle stays
        /// selected.
        /// </summary>
        private void UpdateImageRotationControls()
        {
            if (AreValidRotationAngles())
            {
                bnRotateImagesFill.IsEnabled = true;
                xbRotateAngles.IsEnabled = true;
            }
            else
            {
                bnRotateImagesFill.IsEnabled = false;

                xbRotateAngles.IsEnabled = false;
                xbRotateAngles.IsChecked = false;
            }
        }

        /// <summary>
        /// Rebuilds the state of the augmentation controls by disabling every one of them first and
        /// enabling only what the current options and files allow. If no augmentation option is
        /// checked, it returns with the buttons disabled. In WL mode the colour-filter box still
        /// stays enabled.
        /// </summary>
        private void EnableAugmentationButton()
        {
            bnAugmentWImages.IsEnabled = false;
            bnAugmentSImages.IsEnabled = false;
            bnAugmentLImages.IsEnabled = false;
            bnAugmentAll.IsEnabled = false;
            xbRotateJittered.IsEnabled = false;

            xbFilterColors.IsEnabled = false;
            xbNormalize.IsEnabled = false;

            // Keeps the rotate-jittered choice before clearing it. The choice comes back only when
            // augmentable images exist; on every other path it stays cleared.
            bool rotateJittered = xbRotateJittered.IsChecked!.Value;
            xbRotateJittered.IsChecked = false;

            // Colour filtering is offered only in WL scan mode; in other modes the box is also
            // unchecked.
            xbFilterColors.IsEnabled = ClassData.ScanMode == SCANMODE.WL;
            if (!xbFilterColors.IsEnabled)
            {
                xbFilterColors.IsChecked = false;
            }

            // With no augmentation or filter option checked there is nothing to augment, so the
            // buttons stay disabled and no folder is searched.
            if (!xbJitter.IsChecked!.Value
                &&
                !xbNormalize.IsChecked!.Value
                &&
                !xbRotate360.IsChecked!.Value
                &&
                !xbRotateAngles.IsChecked!.Value
                &&
                !xbFilterColors.IsChecked!.Value
                &&
                !xbFilterLBG.IsChecked!.Value
                &&
                !xbFilterLBR.IsChecked!.Value
                &&
                !xbFilterWRG.IsChecked!.Value
                &&
                !xbFilterWRB.IsChecked!.Value
                )
            {
                return;
            }

            string folder = ClassData.GetTrainingImagesFolder();
            if (Directory.Exists(folder))
            {
                // Counts the non-augmented source images in every subfolder by the 'Image A*
                // (*,*).png' pattern. Files named from these with an added suffix, such as ' CR'
                // or ' J', end in something other than ').png' and so don't match.
                int count = Directory.GetFiles(folder, "Image A* (*,*).png", SearchOption.AllDirectories).Length;
                if (count > 0)
                {
                    // Augmenting S images is allowed only in WSL scan mode.
                    bnAugmentSImages.IsEnabled = ClassData.ScanMode == SCANMODE.WSL;
                    xbRotateJittered.IsChecked = rotateJittered;
                    bnAugmentWImages.IsEnabled = true;
                    bnAugmentLImages.IsEnabled = true;
                    xbRotateJittered.IsEnabled = true;
                    xbNormalize.IsEnabled = true;
                    bnAugmentAll.ToolTip = "Augment all 'Image A* (*,*).png' non-augmented training images.";
                    // Hides the warning border once images exist; the two branches below show it
                    // with the reason instead.
                    bdAugment.Visibility = Visibility.Collapsed;
                    bnAugmentAll.IsEnabled = true;
                }
                else
                {
                    tbAugment.Text = "There are no non-augmented 'Image A* (*,*).png' training images.";
                    bdAugment.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tbAugment.Text = "Could not find the model's training image folder.";
                bdAugment.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks the stored angle list (DefaultSettings.RotateAngleList), not the text box, and
        /// colours the box white, pink or aquamarine. Each comma-separated entry must be a whole
        /// number from -80 to 80 other than 0. For example "5, -10, 15" passes, while "5,,10" fails
        /// on the empty entry and "90" fails on range. An empty or whitespace list returns false
        /// and leaves the box white.
        /// </summary>
        private bool AreValidRotationAngles()
        {
            tbRotateAngleList.Background = System.Windows.Media.Brushes.White;

            string? text = DefaultSettings.RotateAngleList;

            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var angles = text.Split(',');
            foreach (string s in angles)
            {
                if (!int.TryParse(s.Trim(), out int angle) || angle == 0 || angle < -80 || angle > 80)
                {
                    tbRotateAngleList.Background = System.Windows.Media.Brushes.Pink;
                    return false;
                }
            }

            tbRotateAngleList.Background = System.Windows.Media.Brushes.Aquamarine;
            return true;
        }

        /// <summary>
        /// Sets margin (window defaults) needed to train to_fit, update segment file.
        /// </summary>
        private static void SetTracingMargin()
        {
            // Only non-micro models get a margin, and the margin is the larger of a jitter margin
            // and a rotation margin, each forced odd.
            if (ClassModels.TypeModel != TypeModel.Micro)
            {
                short jitterMargin = 0;
                // Takes the largest jitter in the list, starting from 0, so an empty or
                // all-negative list adds nothing.
                foreach (int jitter in ClassData.JitterList)
                {
                    if (jitterMargin < jitter)
                    {
                        jitterMargin = (short)jitter;
                    }
                }

                short sw = ClassData.ScanWidth;
                short sh = ClassData.ScanHeight;
                short max = Math.Max(sw, sh);

                // Example: jitters {2,4} with a 30x20 scan give 4+30=34, which is even, so 35. The
                // diagonal sqrt(900+400)=36.05 truncates to 36, which becomes 37. The margin is
                // then 37.
                jitterMargin += max;
                if ((jitterMargin % 2) == 0) jitterMargin += 1;

                // The scan diagonal is the widest extent the scan window can cover once rotated;
                // the square root is truncated by the cast to short.
                short rotationMargin = (short)Math.Sqrt(sw * sw + sh * sh);
                if ((rotationMargin % 2) == 0) rotationMargin += 1;

                ClassData.ShorelineTracingMargin = Math.Max(jitterMargin, rotationMargin);
                // Passes the scan size on to the main window after the margin is stored.
                MainWindow.Object.SetScanSizeR(sw, sh);
            }
        }

        /// <summary>
        /// Rotating jittered images makes sense only when some rotation (by angles or full 360) is
        /// checked, so the box is disabled and unchecked otherwise.
        /// </summary>
        private void EnableRotateJittered()
        {
            xbRotateJittered.IsEnabled = xbRotateAngles.IsChecked!.Value || xbRotate360.IsChecked!.Value;
            if (!xbRotateJittered.IsEnabled) xbRotateJittered.IsChecked = false;
        }


        #endregion


        /// <summary>
        /// Writes one colour-filtered copy of each PNG in the W and L subfolders of the
        /// training-image folder: ' CR' copies for water and ' CB' copies for land. Files that
        /// already carry the suffix are skipped, and so are sources whose copy already exists, so
        /// running it again only adds copies that are still missing.
        /// </summary>
        private void FilterColors()
        {
            string? targetFilePath;

            string folder = ClassData.GetTrainingImagesFolder();
            if (Directory.Exists(folder))
            {
                string folderW = folder + "\\W";
                string folderL = folder + "\\L";

                targetFilePath = "Filtering water of red . . . please wait";
                MainWindow.Object.SetActivityNotification(targetFilePath);
                tbStatus.Text = targetFilePath;

                // Water images go through FilterTrainingImageColor with flags (false,false,true);
                // the land loop below uses (true,false,false).
                foreach (string original in Directory.EnumerateFiles(folderW, "*.png"))
                {
                    if (original.Contains(" CR")) continue;
                    // Replace changes every ".png" in the full path, not only the extension, so a
                    // folder name containing ".png" would change too.
                    string newPath = original.Replace(".png", " CR.png");
                    if (!File.Exists(newPath))
                    {
                        BitmapImage image = new();
                        image.BeginInit();
                        // IgnoreColorProfile loads the raw pixel values without applying an
                        // embedded colour profile. The OnLoad cache reads the whole file during
                        // EndInit, so the source file isn't held open after loading.
                        image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri(original);
                        image.EndInit();

                        BitmapSource bitmapSource = FilterTrainingImageColor(image, false, false, true);

                        try
                        {
                            PngBitmapEncoder encoder = new();
                            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                            using FileStream sw = File.Create(newPath);
                            encoder.Save(sw);
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }

                targetFilePath = "Filtering land of blue . . . please wait";
                MainWindow.Object.SetActivityNotification(targetFilePath);
                tbStatus.Text = targetFilePath;

                foreach (string original in Directory.EnumerateFiles(folderL, "*.png"))
                {
                    if (original.Contains(" CB")) continue;
                    string newPath = original.Replace(".png", " CB.png");
                    if (!File.Exists(newPath))
                    {
                        BitmapImage image = new();
                        image.BeginInit();
                        image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri(original);
                        image.EndInit();

                        BitmapSource bitmapSource = FilterTrainingImageColor(image, true, false, false);

                        try
                        {
                            PngBitmapEncoder encoder = new();
                            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                            using FileStream sw = File.Create(newPath);
                            encoder.Save(sw);
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Writes a copy of each water (W) or land (L) image with two of the three colour channels
        /// filtered, chosen by the flags. All three or none set is rejected with a message. Any
        /// combination other than the two supported for the chosen folder returns silently, before
        /// any status is shown.
        /// </summary>
        private void FilterColor(bool W, bool R, bool G, bool B)
        {
            if (R && G && B)
            {
                MB.OK(this, "Cannot remove red, green, and blue from the image.", "Could not filter the image colors");
                return;
            }
            else if (!R && !G && !B)
            {
                MB.OK(this, "The values for red, green, and blue are all false.", "Could not filter the image colors");
                return;
            }

            string folder = ClassData.GetTrainingImagesFolder();
            if (Directory.Exists(folder))
            {
                string? targetFilePath;
                if (W)
                {
                    string folderW = folder + "\\W";
                    // Water supports R+G, saved as ' WB' using flags (false,true,true), and R+B,
                    // saved as ' WG' using (true,false,true). R+G is tested first.
                    if (R && G)
                    {
                        targetFilePath = "Filtering water of red and green = blue . . . please wait";
                    }
                    else if (R && B)
                    {
                        targetFilePath = "Filtering water of red and blue = green . . . please wait";
                    }
                    else return;

                    MainWindow.Object.SetActivityNotification(targetFilePath);
                    SetStatus(targetFilePath);

                    // Unlike FilterColors, this loop doesn't skip files that already carry a
                    // filter suffix; only an existing output file prevents a rewrite.
                    foreach (string original in Directory.EnumerateFiles(folderW, "*.png"))
                    {
                        string newPath;
                        if (R && G)
                        {
                            newPath = original.Replace(".png", " WB.png");
                        }
                        else if (R && B)
                        {
                            newPath = original.Replace(".png", " WG.png");
                        }
                        else continue;

                        if (!File.Exists(newPath))
                        {
                            BitmapImage image = new();
                            image.BeginInit();
                            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.UriSource = new Uri(original);
                            image.EndInit();

                            BitmapSource bitmapSource;
                            if (R && G)
                            {
                                bitmapSource = FilterTrainingImageColor(image, false, true, true);
                            }
                            else if (R && B)
                            {
                                bitmapSource = FilterTrainingImageColor(image, true, false, true);
                            }
                            else
                            {
                                throw new Exception($"FilterColor(bool W, bool R, bool G, bool B): Invalid '({R},{G},{B})'");
                            }

                            try
                            {
                                PngBitmapEncoder encoder = new();
                                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                                using FileStream sw = File.Create(newPath);
                                encoder.Save(sw);
                            }
                            catch
                            {
                                throw;
                            }
                        }
                    }
                }
                else
                {
                    string folderL = folder + "\\L";
                    // Land supports B+G, saved as ' LR' using flags (true,true,false), and B+R,
                    // saved as ' LG' using (true,false,true).
                    if (B && G)
                    {
                        targetFilePath = "Filtering land of blue and green = red . . . please wait";
                    }
                    else if (B && R)
                    {
                        targetFilePath = "Filtering land of blue and red = green . . . please wait";
                    }
                    else return;

                    MainWindow.Object.SetActivityNotification(targetFilePath);
                    SetStatus(targetFilePath);

                    foreach (string original in Directory.EnumerateFiles(folderL, "*.png"))
                    {
                        string newPath;
                        if (B && G)
                        {
                            newPath = original.Replace(".png", " LR.png");
                        }
                        else if (B && R)
                        {
                            newPath = original.Replace(".png", " LG.png");
                        }
                        else continue;

                        if (!File.Exists(newPath))
                        {
                            BitmapImage image = new();
                            image.BeginInit();
                            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.UriSource = new Uri(original);
                            image.EndInit();

                            BitmapSource bitmapSource;
                            if (B && G)
                            {
                                bitmapSource = FilterTrainingImageColor(image, true, true, false);
                            }
                            else if (B && R)
                            {
                                bitmapSource = FilterTrainingImageColor(image, true, false, true);
                            }
                            else
                            {
                                MB.OK(this, "Invalid (R,G,B) water color filters '({R},{G},{B})'. Expected: 'false,true,true' or 'true,false,true'.", "Could not filter the image colors");
                                return;
                            }

                            try
                            {
                                PngBitmapEncoder encoder = new();
                                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                                using FileStream sw = File.Create(newPath);
                                encoder.Save(sw);
                            }
                            catch
                            {
                                throw;
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Runs often, but updates the status at most once per whole second since t0, tracked
        /// through priorSeconds. It does nothing once termination is requested.
        /// </summary>
        private void ReportProgress()
        {
            if (ShouldTerminate) return;

            int seconds = (int)((DateTime.Now - t0).TotalSeconds);
            if (seconds != priorSeconds)
            {
                try
                {
                    // The estimate is average time per retrain multiplied by the maximum retrain
                    // count, minus the time already used. Example: 120 s over 4 retrains gives 30
                    // s each; with a maximum of 10 that is 300 s, leaving 180 s, shown as "3.0
                    // minutes". A negative remainder is clamped to 0 and shows no ETR text at all.
                    double aveTrainingSeconds = totalTrainingSeconds / retrainCount;
                    double maxRetrainSeconds = DefaultSettings.MaxRetrainCount * aveTrainingSeconds;
                    double remainingSeconds = maxRetrainSeconds - totalTrainingSeconds;
                    string script = "";
                    if (remainingSeconds < 0) remainingSeconds = 0;
                    else if (remainingSeconds > 3600)
                    {
                        // Exactly 3600 s falls through to minutes ("60.0 minutes") and exactly 60
                        // s to seconds ("60 seconds"), because the tests are strict greater-than.
                        script = $" ETR: {remainingSeconds / 3600.0:F1} hours";
                    }
                    else if (remainingSeconds > 60)
                    {
                        script = $" ETR: {remainingSeconds / 60.0:F1} minutes";
                    }
                    else
                    {
                        script = $" ETR: {(int)remainingSeconds} seconds";
                    }

                    string text = $"Retraining #{retrainCount:D2} time {seconds} seconds. Total {GetElapsedTime(trainingStartTime)} seconds.{script}.";
                    SetStatus(text);

                    priorSeconds = seconds;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The type argument is used directly as a file search pattern across every subfolder of
        /// the training-image folder. It returns true when nothing matched or every match was
        /// deleted, and false when the user declines or a deletion throws. With prompt false, no
        /// dialogs are shown and a failure just returns false.
        /// </summary>
        public bool DeleteTrainingImages(string type, bool prompt = true)
        {
            string folder = ClassData.GetTrainingImagesFolder();
            string[] files = Directory.GetFiles(folder, $"{type}", SearchOption.AllDirectories);
            int count = files.Length;
            if (count == 0)
            {
                if (prompt) MB.OK(this, $"Could not find any '{type}' files in the folder:\r\n\r\n'{folder}'", "Could not delete the '" + type + "' files");
                return true;
            }

            string script = (count == 1 ? "" : "s");
            if (prompt)
            {
                if (!MB.Yes(this, $"Do you want to delete the {count} '{type}' file{script} now?", "Verify that you want to delete all training '" + type + "' files"))
                {
                    return false;
                }
            }

            try
            {
                SetStatus("Deleting '" + type + "' files . . . please wait");
                foreach (string filePath in files)
                {
                    Cursor = Cursors.Wait;
                    // Checks each path again before deleting, so files removed since the listing
                    // don't cause an error.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }

                SetStatus("ready");
                Cursor = Cursors.Arrow;
                return true;
            }
            catch (Exception ex)
            {
                if (prompt) MB.OK(this, ex.Message + "\r\n\r\n'" + folder + "'", "Could not delete the '" + type + "' files");
            }

            SetStatus("ready");
            return false;
        }

        /// <summary>
        /// Jitters the training images of the W, S and L subfolders through the main window, but
        /// only after finding at least one source image whose jitter key has no jittered or rotated
        /// file yet. Cleanup of the flags and UI at the end runs on every path, including an empty
        /// jitter list.
        /// </summary>
        public async Task CreateJitteredImages(bool W, bool S, bool L)
        {
            if (ClassData.JitterList.Count == 0)
            {
                Log.Write("Could not jitter the training images. The jitter pixel size list is empty.");
            }
            else
            {
                string folder = ClassData.GetTrainingImagesFolder() ?? "";
                // This pattern has no space before the parenthesis, unlike the per-folder pattern
                // used for the actual jittering below.
                string[] files = Directory.GetFiles(folder, "Image A*(*,*).png", SearchOption.AllDirectories);
                if (files.Length > 0) // is there at least one Image A in the folder ...
                {
                    List<string> existingJitterList = new();
                    List<string> pendingJitterPaths = new();
                    foreach (string filePath in files)
                    {
                        // Stops scanning as soon as augmenting is switched off.
                        if (!ClassData.IsAugmenting) break;
                        if (IsSinceTime(filePath))
                        {
                            string fileName = Path.GetFileNameWithoutExtension(filePath);

                            // Splitting on the parentheses puts the key in parts[1]. A name ending
                            // in ')' still gives three parts, because the empty text after it is
                            // kept, so plain source images pass the length test.
                            string[] parts = fileName.Split(new[] { '(', ')' }, StringSplitOptions.TrimEntries);
                            // parts = "Image A*", "1,254,251,245) RR" or "-1,253,250,244) "
                            if (parts.Length > 2)
                            {
                                string jitter = parts[1].TrimEnd();
                                if (!ClassContains.IgnoreCase(existingJitterList, jitter))
                                {
                                    // A name containing ' J' or ' R' (either case) marks its key
                                    // as already done. Any other name is a candidate source for
                                    // jittering.
                                    if (fileName.Contains(" J", StringComparison.InvariantCultureIgnoreCase) ||
                                        fileName.Contains(" R", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        existingJitterList.Add(jitter);
                                    }
                                    else
                                    {
                                        pendingJitterPaths.Add(filePath);
                                    }
                                }
                            }
                        }
                    }

                    // remove pendingJitterPaths whose jitter value already exists . . . 
                    int i = 0;
                    // Candidates can be collected before a done file with the same key is seen, so
                    // this second pass drops them now that the full done list is known.
                    while (i < pendingJitterPaths.Count)
                    {
                        string[] parts = Path.GetFileNameWithoutExtension(pendingJitterPaths[i]).Split(new[] { '(', ')' }, StringSplitOptions.TrimEntries);
                        string jitter = parts[1].Trim();
                        if (parts.Length > 2 && existingJitterList.Contains(jitter))
                        {
                            pendingJitterPaths.RemoveAt(i);
                        }
                        else i++;
                    }

                    // The pending list only decides whether to jitter at all; each selected folder
                    // then passes all of its top-level 'Image A* (*,*).png' files to the main
                    // window.
                    if (pendingJitterPaths.Count > 0)
                    {
                        MainWindow.Object.SetActivityNotification("Jittering started ... please wait");
                        MainWindow.Object.TimerFlipFlopStart();
                        bnStopAugmenting.Visibility = Visibility.Visible;
                        tbAugmenting.Visibility = Visibility.Visible;
                        ClassData.IsJittering = true;

                        // ShouldTerminate is checked before each folder, so a stop request skips
                        // the folders not yet started. S images are also gated by their own
                        // checkbox.
                        if (W && !ShouldTerminate)
                        {
                            string imageFolder = folder + "\\W";
                            files = Directory.GetFiles(imageFolder, "Image A* (*,*).png", SearchOption.TopDirectoryOnly);
                            await MainWindow.Object.CreateJitteredImages(imageFolder, files, ClassData.JitterList);
                        }

                        if (S && !ShouldTerminate)
                        {
                            if (xbJitterS.IsChecked!.Value)
                            {
                                string imagePath = folder + "\\S";
                                files = Directory.GetFiles(imagePath, "Image A* (*,*).png", SearchOption.TopDirectoryOnly);
                                await MainWindow.Object.CreateJitteredImages(imagePath, files, ClassData.JitterList);
                            }
                        }

                        if (L && !ShouldTerminate)
                        {
                            string imagePath = folder + "\\L";
                            files = Directory.GetFiles(imagePath, "Image A* (*,*).png", SearchOption.TopDirectoryOnly);
                            await MainWindow.Object.CreateJitteredImages(imagePath, files, ClassData.JitterList);
                        }
                    }
                }
            }

            ClassData.IsJittering = false;
            bnStopAugmenting.Visibility = Visibility.Collapsed;
            tbAugmenting.Visibility = Visibility.Collapsed;
            MainWindow.Object.SetActivityNotification("");
            SetStatus("");
        }

        /// <summary>
        /// Splits the elapsed whole seconds into days, hours, minutes and seconds, and shows only
        /// the largest units needed. Example: 90061 s gives 1 day, then 3661 gives 1 hour, then 61
        /// gives 1 minute and 1 second, returned as "1.01:01:01". 75 s gives "01:15", 5 s gives "05
        /// s.", and under one second gives an empty string.
        /// </summary>
        public static string GetElapsedTime(DateTime startTime)
        {
            int workTimeInSeconds = (int)((DateTime.Now - startTime).TotalSeconds);

            int days = workTimeInSeconds / 86400;
            workTimeInSeconds -= 86400 * days;

            int hours = workTimeInSeconds / 3600;
            workTimeInSeconds -= 3600 * hours;

            int minutes = workTimeInSeconds / 60;
            workTimeInSeconds -= 60 * minutes;

            if (days > 0)
            {
                return $"{days}.{hours:d2}:{minutes:D2}:{workTimeInSeconds:D2}";
            }
            else if (hours > 0)
            {
                return $"{hours:d2}:{minutes:D2}:{workTimeInSeconds:D2}";
            }
            else if (minutes > 0)
            {
                return $"{minutes:D2}:{workTimeInSeconds:D2}";
            }
            else if (workTimeInSeconds > 0)
            {
                return $"{workTimeInSeconds:D2} s.";
            }
            else return "";
        }

        /// <summary>
        /// Acts only while training. IsStopTrainerBusy makes a repeated call return at once until
        /// the first call finishes.
        /// </summary>
        public void StopTrainer(bool IsCancelled = false)
        {
            if (ClassData.IsTraining)
            {
                if (IsStopTrainerBusy) return;
                IsStopTrainerBusy = true;
                // A cancellation signals the token source and records the cancel before the button
                // is switched to "Stopping". ShouldTerminate is set to true here and set to false
                // again at the end of this call.
                if (IsCancelled)
                {
                    tokenSource!.Cancel();
                    ShouldTerminate = true;
                    IsTrainingCancelled = true;
                    ClassData.IsTraining = false;
                    SetProgress("Training is cancelled!");
                }
                bnTrainingStart.Content = "Stopping";
                bnTrainingStart.Background = null;
                bnTrainingStart.IsEnabled = false;
                ClassData.IsTraining = false;
                TrainToFit = null;
                ShouldTerminate = false;
                IsStopTrainerBusy = false;
            }
        }

        /// <summary>
        /// Refreshes the class-folder and zip-file displays in the same way as
        /// ShouldEnableTrainerControls, but never changes the trainer panel's enabled state. It
        /// moves the main window to the trace end point only while this window is visible.
        /// </summary>
        public async Task ScheduledShorelineChanged()
        {
            string macroModelClassFolder = ClassModels.GetMacroModelClassFolder();

            if (Directory.Exists(macroModelClassFolder))
            {
                tbMacroModelClass.Text = macroModelClassFolder;
                tbMacroModelClass.Background = null;
                bnTrainMacroModel.IsEnabled = true;
                bnTrainerSettings.IsEnabled = true;
            }
            else
            {
                tbMacroModelClass.Text = "Undefined 'Micro-Model' class.";
                tbMacroModelClass.Background = System.Windows.Media.Brushes.Pink;
                bnTrainMacroModel.IsEnabled = false;
                bnTrainerSettings.IsEnabled = false;
            }

            string? zipFile = ClassModels.GetModelZipFile();
            if (File.Exists(zipFile))
            {
                tbModelZipFile.Background = null;
                tbModelZipFile.Text = zipFile;
            }
            else
            {
                tbModelZipFile.Text = "The micro-model zip-file is undefined.";
                tbModelZipFile.Background = System.Windows.Media.Brushes.Pink;
            }

            if (IsVisible)
            {
                await MainWindow.Object.GotoTraceEndPoint();
            }
        }

        /// <summary>
        /// Shows augmenting progress text, then awaits a render update in the main window.
        /// </summary>
        public void SetAugmenting(string text = "")
        {
            tbAugmenting.Text = text;
            MainWindow.Object.AwaitRenderUpdate();
        }

        /// <summary>
        /// Parses the stored angle list with the same rule as AreValidRotationAngles, but skips bad
        /// entries instead of rejecting the whole list. Example: "10, abc, 0, 45" gives [10, 45].
        /// The whole-number angles are returned as doubles.
        /// </summary>
        public List<double> GetRotationAngles()
        {
            var angles = DefaultSettings.RotateAngleList?.Split(',', StringSplitOptions.TrimEntries);

            List<double> rotationAngles = new();

            foreach (string s in angles!)
            {
                if (int.TryParse(s.Trim(), out int angle))
                {
                    // This accepts -80..80 and skips zero, matching AreValidRotationAngles.
                    if (angle != 0 && -80 <= angle && angle <= 80)
                    {
                        rotationAngles.Add(angle);
                    }
                }
            }

            return rotationAngles;
        }

        /// <summary>
        /// Sends one status text to three places: this window, the progress log window and the main
        /// window.
        /// </summary>
        public void SetStatus(string text = "")
        {
            tbStatus.Text = text;
            this.WndTrainerProgressLog.tbStatus.Text = text;
            MainWindow.Object.SetStatus(text);
        }
    }
}
