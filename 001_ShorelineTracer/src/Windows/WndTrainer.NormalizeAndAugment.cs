/*
 * Runs a training session from the trainer window and prepares its inputs. StartTrainer awaits the
 * training overload, reports timing and prediction counts, and opens the prediction review. The
 * Get... methods parse comma-separated evaluation lists from text boxes into the Evaluate
 * collections and store the raw text in DefaultSettings. Normalize writes a contrast-stretched "
 * N" copy of each PNG in the W and L training folders that has none yet.
 * CreateAugmentedTrainingImages checks the augmentation options, estimates the output count and
 * asks the user to confirm. Long loops poll shared flags such as ShouldTerminate and IsAugmenting
 * to stop early, and the pixel routines step four bytes per pixel in blue, green, red, alpha
 * order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Shoreline_Tracer_Library;
using static Shoreline_Tracer_Library.ClassData;
using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.ClassModels;
using static Shoreline_Tracer_Library.ClassSchedules;

namespace Shoreline_Tracer.Windows
{
    public partial class WndTrainer : Window
    {
        /// <summary>
        /// Returns true only when the training overload reports completion with no cancellation or
        /// termination, and the report and any review windows have been shown. Every other path
        /// returns false.
        /// </summary>
        private async Task<bool> StartTrainer()
        {
            // This check comes before the try, so a terminated run returns false without changing
            // any buttons and without running the finally block's cleanup or elapsed-time line.
            if (ShouldTerminate)
                return false;

            try
            {
                wndTrainingImageWSLCounts.Hide();
                wndTrainingImageWLCounts.Hide();

                try
                {
                    double totalSecondsTraining = 0;
                    double totalSecondsValidation = 0;
                    double trainingRate = 0;
                    int timesTraining = 0;
                    int timesValidation = 0;

                    // Marks training as active in the shared ClassData state and restarts the
                    // per-run processed-image counter.
                    ClassData.IsTraining = true;
                    imagesProcessed = 0;

                    // The finally block re-enables the classifier switch on every exit once this
                    // point is passed, including failures.
                    bnSwitchToClassifier.IsEnabled = false;
                    bnReviewTrainingImages.Background = Brushes.LightGreen;
                    bnReviewTrainingImages.Content = "Review images...";
                    bnReviewTrainingImages.IsEnabled = false;

                    SetStatus("Training the image classifier model . . . please wait");
                    
                    // While a run is active, the start button acts as the stop button. The label
                    // and colour are restored after the report below.
                    bnTrainingStart.Background = Brushes.Pink;
                    bnTrainingStart.Content = "Stop training";
                    string report;
                    bool trainingCompleted = false;
                    try
                    {
                        // A Progress<T> created on the UI thread posts its callbacks back to that
                        // thread, so the overload can report from worker threads while SetStatus
                        // still runs on the UI thread.
                        var progressStep = new Progress<int>(SetStatus);
                        var progressDone = new Progress<string>(SetStatus);

                        (totalSecondsTraining, timesTraining, 
                            trainingRate, totalSecondsValidation, 
                            timesValidation, trainingCompleted) = await StartTrainer(progressDone, progressStep);

                        // Cancellation is checked first, so a cancelled run shows the notice and
                        // returns false even when the overload also reported completion.
                        if (tokenSource.IsCancellationRequested)
                        {
                            WndNotify wndTrainingCancelled = new("Training the model", "Cancelled!", true, false)
                            {
                                Owner = this
                            };
                            _ = wndTrainingCancelled.ShowDialog();
                            return false;
                        }

                        if (!trainingCompleted)
                        {
                            return false;
                        }

                        if (ShouldTerminate)
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // This handler catches everything thrown by the training call, including
                        // TaskCanceledException. The outer handlers below therefore only see
                        // exceptions raised later, such as from the report or the review waits.
                        MainWindow.Object.Show();
                        if (!Shoreline_Tracer_Library.ClassSchedules.IsTracing)
                        {
                            WndNotify wndError = new("Error: Training the model", ex.Message, true, false)
                            {
                                Owner = this
                            };
                            _ = wndError.ShowDialog();
                        }

                        // The code string marks this site in the log. The same message goes to the
                        // progress log through SetProgress.
                        Log.Write(true, "@E65.038", "Training: " + ex.Message);
                        SetProgress("Training: " + ex.Message);
                        return false;
                    }

                    string trainingResult;
                    if (trainingCompleted)
                        trainingResult = "completed";
                    else
                        trainingResult = "did not complete";

                    // The guard turns zero cycles into 0 instead of NaN. For example, 120 seconds
                    // over 4 cycles gives an average of 30.000.
                    double avgTraining = 0;
                    if (timesTraining > 0)
                        avgTraining = totalSecondsTraining / timesTraining;

                    double avgValidation = 0;
                    if (timesValidation > 0)
                        avgValidation = totalSecondsValidation / timesValidation;

                    // The finish dialog shows error details when training did not complete or at
                    // least one prediction error was recorded.
                    var showErrorDetails = !trainingCompleted || (predictionErrors.Count > 0);

                    // Plural suffixes: a count of 1 gives "error", while 0 or 3 give "errors".
                    var errs = predictionErrors.Count == 1 ? "" : "s";
                    var wngs = predictionWarnings.Count == 1 ? "" : "s";

                    // Elapsed time is measured from trainingStartTime, a window field set outside
                    // this method.
                    report =
                        $"Training {trainingResult}.\r\n\r\n" +
                        $" prediction error{errs}: {predictionErrors.Count}\r\n" +
                        $" prediction warning{wngs}: {predictionWarnings.Count}\r\n" +
                        $" training rate: {trainingRate:F3} images / seconds\r\n" +
                        $" avg Training time: {avgTraining:F3} seconds, cycles {timesTraining}\r\n" +
                        $" avg validation time: {avgValidation:F3} seconds, cycles {timesValidation}\r\n" +
                        $" elapsed time: {(DateTime.Now - trainingStartTime).TotalSeconds:F3} seconds.\r\n\r\n" +
                        "For details, check the 'Progress'.\r\n" +
                        "If [Lg] is enabled, check the trainer-log.";
                    
                    // The modal report is skipped while ClassSchedules.IsTracing is set, so no
                    // dialog waits for a click during that mode.
                    if (!Shoreline_Tracer_Library.ClassSchedules.IsTracing)
                    {
                        WndNotify wndFinish = new("Training the model finished", report, showErrorDetails, false)
                        {
                            Owner = this,
                            Topmost = true
                        };
                        wndFinish.ShowDialog();
                    }

                    SetStatus("Training the model finished.");

                    bnTrainingStart.Content = "Start training...";
                    bnTrainingStart.Background = null;

                    // After opening the review, the method polls once a second until the review
                    // window is hidden or termination is requested, so it does not return while
                    // the review is still open.
                    if (predictionErrors.Count > 0)
                    {
                        await ReviewPredictionErrors();

                        while (wndReviewTrainerPredictionResults.IsVisible && !ShouldTerminate)
                        {
                            await Delay("@D65.039", 1000);
                        }
                    }

                    // Warnings use the same review call. When both errors and warnings exist, the
                    // review opens twice, one after the other.
                    if (predictionWarnings.Count > 0)
                    {
                        await ReviewPredictionErrors();

                        while (wndReviewTrainerPredictionResults.IsVisible && !ShouldTerminate)
                        {
                            await Delay("@D65.040", 1000);
                        }
                    }

                    return true;
                }
                catch (TaskCanceledException ex)
                {
                    // A cancellation that surfaces after the training call is logged and shown in
                    // the progress log only, with no dialog.
                    MainWindow.Object.Show();
                    SetProgress("Training: " + ex.Message);
                    Log.Write(true, "@E65.041", "Training: " + ex.Message);
                    return false;
                }
                catch (Win32Exception ex)
                {
                    // Win32Exception is handled the same way as any other exception: restore the
                    // main window, show the dialog unless tracing, log and return false.
                    MainWindow.Object.Show();
                    if (!Shoreline_Tracer_Library.ClassSchedules.IsTracing)
                    {
                        WndNotify wndError = new("Error: Training the model", ex.Message, true, false)
                        {
                            Owner = this
                        };
                        _ = wndError.ShowDialog();
                    }
                    Log.Write(true, "@E65.042", "Training: " + ex.Message);
                    SetProgress("Training: " + ex.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    MainWindow.Object.Show();
                    if (!Shoreline_Tracer_Library.ClassSchedules.IsTracing)
                    {
                        WndNotify wndError = new("Error: Training the model", ex.Message, true, false)
                        {
                            Owner = this
                        };
                        _ = wndError.ShowDialog();
                    }
                    Log.Write(true, "@E65.043", "Training: " + ex.Message);
                    SetProgress("Training: " + ex.Message);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // The outermost handler catches failures from hiding the count windows at the top
                // and anything thrown from inside the inner catch blocks. Its dialog hides the
                // detail section.
                if (!Shoreline_Tracer_Library.ClassSchedules.IsTracing)
                {
                    WndNotify wndError = new("Error: Training the model", ex.Message, false, false)
                    {
                        Owner = this
                    };
                    _ = wndError.ShowDialog();
                }
                Log.Write(true, "@E65.044", "Training has failed: " + ex.Message);
                SetProgress("Training has failed: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs after every return inside the try, including the early false ones. It logs
                // the total elapsed time and restores the magnifiers and the classifier switch.
                SetProgress("Total elapsed time = " + ClassData.GetElapsedTime(trainingStartTime));
                MainWindow.Object.wndImageMagnifier.Hide();
                bnSwitchToClassifier.IsEnabled = true;
                WndImageMagnifierOrient.Hide();
            }
        }

        /// <summary>
        /// Both flags are set before the await, so loops that poll ShouldTerminate or ImageType see
        /// the stop while the main window shuts down its own adding work. The controls are then
        /// collapsed and the image count is refreshed.
        /// </summary>
        private async Task StopAddingImages()
        {
            ShouldTerminate = true;
            ImageType = IMAGETYPE.None;

            await MainWindow.Object.StopAddingImages();

            bnStopAugmenting.Visibility = Visibility.Collapsed;
            tbAugmenting.Visibility = Visibility.Collapsed;

            wndTrainingImageWSLCounts.Hide();
            wndTrainingImageWLCounts.Hide();
            UpdateTrainingImageCount();

            SetStatus("ready");
        }

        /// <summary>
        /// Rebuilds EvaluateArchitectures from tbArchitectures and rewrites the text box in
        /// canonical form, keeping only the names it recognised.
        /// </summary>
        private void GetEvaluateArchitectures()
        {
            // While the flag is set, a nested call returns at once, so rewriting
            // tbArchitectures.Text below cannot restart the parse halfway through.
            if (busyEvaluateArchitectures)
                return;

            busyEvaluateArchitectures = true;
            EvaluateArchitectures.Clear();

            // Blank text leaves the list empty and disables and unchecks the menu item.
            if (string.IsNullOrWhiteSpace(tbArchitectures.Text))
            {
                menuEvaluateArchitectures.IsEnabled = false;
                menuEvaluateArchitectures.IsChecked = false;
                busyEvaluateArchitectures = false;
                return;
            }

            menuEvaluateArchitectures.IsEnabled = true;

            var architectureNames = tbArchitectures.Text.Split(',', StringSplitOptions.TrimEntries);
            if (architectureNames.Length > 0)
            {
                foreach (var architectureName in architectureNames)
                {
                    // Enum values 0 to 3 are cast to Architecture and matched by ToString, which
                    // is case-sensitive. An unknown name adds nothing, and a repeated name is
                    // skipped by the Contains check.
                    for (int i = 0; i < 4; ++i)
                    {
                        Microsoft.ML.Vision.ImageClassificationTrainer.Architecture a = (Microsoft.ML.Vision.ImageClassificationTrainer.Architecture)i;

                        if ((architectureName == a.ToString()) && (!EvaluateArchitectures.Contains(a)))
                        {
                            EvaluateArchitectures.Add(a);
                            break;
                        }
                    }
                }

                // The text box is rebuilt from the parsed list. For example, "MobilenetV2,bogus,
                // MobilenetV2" becomes "MobilenetV2". If nothing matched, it becomes empty, and
                // that empty text is also saved.
                tbArchitectures.Text = "";
                foreach (Microsoft.ML.Vision.ImageClassificationTrainer.Architecture a in EvaluateArchitectures)
                    tbArchitectures.Text += $"{ a} ";

                tbArchitectures.Text = tbArchitectures.Text.Trim();
                // Enum names contain no spaces, so turning each separating space into ", " gives a
                // comma-separated list.
                tbArchitectures.Text = tbArchitectures.Text.Replace(" ", ", ");

                DefaultSettings.EvaluateArchitectureList = tbArchitectures.Text;
            }

            // The menu item is checked only when at least one architecture was recognised.
            menuEvaluateArchitectures.IsChecked = EvaluateArchitectures.Count > 0;
            busyEvaluateArchitectures = false;
        }   

        /// <summary>
        /// Rebuilds EvaluateLearningRates from tbLearningRates and enables or disables the matching
        /// menu item.
        /// </summary>
        private void GetEvaluateLearningRates()
        {
            EvaluateLearningRates.Clear();
            // The raw trimmed text is saved before validation, so rejected entries remain in the
            // stored setting even though they are left out of the list.
            DefaultSettings.EvaluateLearningRateList = tbLearningRates.Text.Trim();

            if (string.IsNullOrWhiteSpace(tbLearningRates.Text))
            {
                menuEvaluateLearningRates.IsEnabled = false;
                menuEvaluateLearningRates.IsChecked = false;
                return;
            }
            menuEvaluateLearningRates.IsEnabled = true;

            var body = tbLearningRates.Text.Split(',', StringSplitOptions.TrimEntries);
            if (body.Length > 0)
            {
                foreach (var body1 in body)
                {
                    // An entry must parse as a float, lie from about 0.00001 up to but not
                    // including 1, and not already be in the list. Other entries are dropped
                    // without any message.
                    if (  float.TryParse(body1, out var Rates) && (Rates >= 0.00001) && (Rates < 1) &&
                        !EvaluateLearningRates.Contains(Rates))
                    {
                        EvaluateLearningRates.Add(Rates);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds EvaluateBatchSizes from tbBatchSizes using the same save, enable and parse
        /// pattern as the learning rates.
        /// </summary>
        private void GetEvaluateBatchSizes()
        {
            EvaluateBatchSizes.Clear();
            DefaultSettings.EvaluateBatchSizeList = tbBatchSizes.Text.Trim();

            if (string.IsNullOrWhiteSpace(tbBatchSizes.Text))
            {
                menuEvaluateBatchSizes.IsEnabled = false;
                menuEvaluateBatchSizes.IsChecked = false;
                return;
            }
            menuEvaluateBatchSizes.IsEnabled = true;

            var sizes = tbBatchSizes.Text.Split(',', StringSplitOptions.TrimEntries);
            if (sizes.Length > 0)
            {
                foreach (var sizes1 in sizes)
                {
                    // Batch sizes from 1 to 128 inclusive are accepted, and duplicates are
                    // dropped. For example, "32, 0, 32, 256" gives just [32].
                    if (int.TryParse(sizes1, out var size) && (size >= 1) && (size <= 128) &&
                        !EvaluateBatchSizes.Contains(size))
                    {
                        EvaluateBatchSizes.Add(size);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds EvaluateEpochs from tbEpochs using the same save, enable and parse pattern.
        /// </summary>
        private void GetEvaluateEpochs()
        {
            EvaluateEpochs.Clear();
            DefaultSettings.EvaluateEpochList = tbEpochs.Text.Trim();

            if (string.IsNullOrWhiteSpace(tbEpochs.Text))
            {
                menuEvaluateEpochs.IsEnabled = false;
                menuEvaluateEpochs.IsChecked = false;
                return;
            }

            menuEvaluateEpochs.IsEnabled = true;

            var epochs = tbEpochs.Text.Split(',', StringSplitOptions.TrimEntries);
            if (epochs.Length > 0)
            {
                foreach (var epochs1 in epochs)
                {
                    // Epoch counts from 1 to 3199 are accepted, and duplicates are dropped.
                    if (int.TryParse(epochs1, out var epoch) && (epoch >= 1) && (epoch < 3200) &&
                        !EvaluateEpochs.Contains(epoch))
                    {
                        EvaluateEpochs.Add(epoch);
                    }
                }
            }
        }        

        /// <summary>
        /// Writes a normalized " N" copy of each PNG in the W and L subfolders of the
        /// training-images folder and counts how many were actually stretched and how many were
        /// copied unchanged. All four counts start at zero, so an early return reports zeros or
        /// partial counts.
        /// </summary>
        private static void Normalize(out int normalizedW, out int notNormalizedW, out int normalizedL, out int notNormalizedL)
        {
            normalizedW = 0; normalizedL = 0; notNormalizedW = 0; notNormalizedL = 0;

            // IsAugmenting gates the whole pass and is polled again for each file, so clearing it
            // stops the pass after the current image.
            if (!IsAugmenting)
                return;

            MainWindow.Object.SetActivityNotification("Normalizing the training images . . . please wait", MainWindow.ActivityType.ShortDuration);

            string folder = GetTrainingImagesFolder();

            if (Directory.Exists(folder))
            {
                string folderW = folder + @"\W";
                string folderL = folder + @"\L";

                // Normalize the W folder.
                MainWindow.Object.SetActivityNotification("Normalizing training images 'W' . . . please wait", MainWindow.ActivityType.ShortDuration);
                // GetFiles takes a snapshot first, which also gives the total shown in the
                // progress text.
                string[] imagesW = Directory.GetFiles(folderW, "*.png");
                int count, total = imagesW.Length;

                count = 0;
                foreach (string fnW in imagesW)
                {
                    ++count;

                    if (!IsAugmenting)
                    {
                        MainWindow.Object.SetActivityNotification("", MainWindow.ActivityType.ShortDuration);
                        return;
                    }

                    // Files already carrying " N" are outputs, and a source whose " N" twin exists
                    // was done on an earlier pass. Skipping both lets the pass run again without
                    // redoing work.
                    if (Path.GetFileName(fnW).Contains(" N"))
                        continue;

                    // For example, "x.png" becomes "x N.png" in the same folder.
                    string bnW = fnW.Replace(".png", " N.png");

                    if (File.Exists(bnW))
                        continue;

                    // The count includes skipped files, so the notification updates at every 100th
                    // file listed, not every 100th file written.
                    if ((count % 100) == 0)
                        MainWindow.Object.SetActivityNotification($"Normalizing training images 'W' {count} of {total} . . . please wait", MainWindow.ActivityType.ShortDuration);

                    // OnLoad decodes the whole file at EndInit and releases it, and
                    // IgnoreImageCache forces a fresh read instead of reusing a cached decode of
                    // the same URI.
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(fnW);
                    bi.EndInit();

                    // When Normalize returns false, normalizedSource is the unchanged input. It is
                    // still written as the " N" file and counted as not normalized, so later
                    // passes skip that source too.
                    if (Normalize(bi, out BitmapSource normalizedSource))
                        ++normalizedW;
                    else
                        ++notNormalizedW;

                    try
                    {
                        // write the file as a normalized image.
                        PngBitmapEncoder pbe = new PngBitmapEncoder();
                        pbe.Frames.Add(BitmapFrame.Create(normalizedSource));

                        using FileStream fs = File.Create(bnW);
                        pbe.Save(fs);
                    }
                    catch
                    {
                        throw;
                    }
                }

                // Normalize the L folder.
                total = Directory.GetFiles(folderL, "*.png").Length;
                // The L folder's total comes from a separate GetFiles call, while the loop
                // enumerates the folder afresh with EnumerateFiles.
                count = 0;

                MainWindow.Object.SetActivityNotification("Normalizing training images 'L' . . . please wait", MainWindow.ActivityType.ShortDuration);

                foreach (string fnL in Directory.EnumerateFiles(folderL, "*.png"))
                {
                    ++count;

                    if (!IsAugmenting)
                    {
                        MainWindow.Object.SetActivityNotification("", MainWindow.ActivityType.ShortDuration);
                        return;
                    }

                    if (Path.GetFileName(fnL).Contains(" N"))
                        continue;

                    string bnL = fnL.Replace(".png", " N.png");

                    if (File.Exists(bnL))
                        continue;
                    
                    if ((count % 100) == 0)
                        MainWindow.Object.SetActivityNotification($"Normalizing training images 'L' {count} of {total} . . . please wait", MainWindow.ActivityType.ShortDuration);

                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(fnL);
                    bi.EndInit();

                    if (Normalize(bi, out BitmapSource normalizedSource))
                        ++normalizedL;
                    else
                        ++notNormalizedL;

                    try
                    {
                        // write the file as a normalized image.
                        PngBitmapEncoder pbe = new PngBitmapEncoder();
                        pbe.Frames.Add(BitmapFrame.Create(normalizedSource));

                        using FileStream fs = File.Create(bnL);
                        pbe.Save(fs);
                    }
                    catch
                    {
                        throw;
                    }
                }

                // Clears the notification when both folders are finished. The early returns above
                // clear it as well.
                MainWindow.Object.SetActivityNotification("", MainWindow.ActivityType.ShortDuration);
            }
        }

        /// <summary>
        /// Returns a Pbgra32 copy of the image with selected colour channels set to zero. The flags
        /// name the channels to zero: R clears red, B clears blue, and R with G clears both red and
        /// green.
        /// </summary>
        private static BitmapSource FilterTrainingImageColor(BitmapImage bi, bool B, bool G, bool R)
        {
            if (bi == null)
                throw new Exception("FilterTrainingImageColor: The BitmapImage value is null.");

            int iHeight = bi.PixelHeight;  // image height in pixels.
            int iWidth = bi.PixelWidth;    // image width in pixels.
            int iBPP = bi.Format.BitsPerPixel;
            // Bytes per row, with bits rounded up to whole bytes. For example, 32 bits per pixel
            // and a width of 100 give 400 bytes.
            int iPitch = iWidth * ((iBPP + 7) / 8); 
            byte[] Pixels = new byte[iHeight * iPitch];
            bi.CopyPixels(Pixels, iPitch, 0); // copy the pixels into the Pixels array.

            // Each pass covers one pixel: three explicit increments plus the loop's ++i advance
            // four bytes, and the alpha byte is never written.
            for (int i = 0; i < Pixels.Length; ++i)
            {
                // Offsets within a pixel are 0 for blue, 1 for green and 2 for red. The accepted
                // flag sets are R, B, R+G, R+B and B+G. G alone, all three, or none reach the
                // throw.
                if (R && !B && !G)
                {
                    i++; i++; Pixels[i++] = 0;
                }
                else if (B && !R && !G)
                {
                    Pixels[i++] = 0; i++; i++;
                }
                else if (R && G && !B)
                {
                    i++; Pixels[i++] = 0; Pixels[i++] = 0;
                }
                else if (R && B && !G)
                {
                    Pixels[i++] = 0; i++; Pixels[i++] = 0;
                }
                else if (B && G && !R)
                {
                    Pixels[i++] = 0; Pixels[i++] = 0; i++;
                }
                else if (B && R && !G)
                {
                    Pixels[i++] = 0; i++; Pixels[i++] = 0; 
                }
                else
                {
                    throw new Exception($"FilterTrainingImageColor: R={R}, G={G}, B={B}");
                }
            }

            // The result is always built as Pbgra32 at 96 dpi, whatever the source's resolution.
            var img = BitmapSource.Create(
                iWidth, iHeight, 96, 96, PixelFormats.Pbgra32, null, Pixels, iPitch);
            return img;
        }

        /// <summary>
        /// Always appends the text to the progress log, using an empty string for null. It is
        /// copied to the status line only when the log window is visible, setStatus is true and the
        /// text is not blank.
        /// </summary>
        private void SetProgress(string text = "", bool setStatus = true)
        {
            if (WndTrainerProgressLog.IsVisible && setStatus && !string.IsNullOrWhiteSpace(text))
                SetStatus(text);

            WndTrainerProgressLog.SetProgress(text ?? "");
        }

        /// <summary>
        /// Chooses a format by size. For example, 3 days 2 hours gives "3 02:00:00", 2.5 hours
        /// gives "02:30:00", 90 seconds gives "01:30", and 42 seconds gives "42".
        /// </summary>
        private static string GetEstimatedTime(TimeSpan ts)
        {
            try
            {
                if (ts.TotalDays == 1)
                    return ts.ToString(@"d\ hh\:mm\:ss");

                if (ts.TotalDays > 1)
                    return ts.ToString(@"d\ hh\:mm\:ss");

                if (ts.TotalHours == 0)
                    return ts.ToString(@"hh\:mm\:ss");

                if (ts.TotalHours > 1)
                    return ts.ToString(@"hh\:mm\:ss");

                if (ts.TotalMinutes == 1)
                    return ts.ToString(@"mm\:ss");

                if (ts.TotalMinutes > 1)
                    return ts.ToString(@"mm\:ss");

                if (ts.TotalMinutes == 0)
                    return ts.ToString(@"ss");

                return ts.ToString(@"ss");
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Stretches the image's contrast: it subtracts the darkest channel value found anywhere
        /// and scales the result so the brightest reaches 255. It returns true only when a new
        /// bitmap was built.
        /// </summary>
        private static bool Normalize(BitmapImage bi, out BitmapSource normalizedSource)
        {
            if (bi == null)
                throw new Exception("Normalize: The BitmapImage value is null.");
            
            bool done = false;
            // Until a new bitmap is built, the output is the input itself, which is what a false
            // return hands back.
            normalizedSource = bi;

            int iHeight = bi.PixelHeight;  // image height in pixels.
            int iWidth = bi.PixelWidth;    // image width in pixels.
            int iBPP = bi.Format.BitsPerPixel;
            int iPitch = iWidth * ((iBPP + 7) / 8); // bytes per row.
            byte[] Pixels = new byte[iHeight * iPitch];
            bi.CopyPixels(Pixels, iPitch, 0); // copy the pixels into the Pixels array.

            // Minimum and maximum are taken over the blue, green and red bytes of all pixels
            // together, not per channel. Alpha is left out.
            byte minPlane = 255, maxPlane = 0;

            for (int i = 0; i < Pixels.Length; ++i) // find the minimum colors.
            {
                // The three reads plus the loop's ++i step four bytes, so the fourth (alpha) byte
                // of each pixel is skipped.
                byte Blue = Pixels[i++];  // "++" is correct.
                byte Green = Pixels[i++];
                byte Red = Pixels[i++];

                if (minPlane > Blue)
                    minPlane = Blue;
                if (minPlane > Green)
                    minPlane = Green;
                if (minPlane > Red)
                    minPlane = Red;

                if (maxPlane < Blue)
                    maxPlane = Blue;
                if (maxPlane < Green)
                    maxPlane = Green;
                if (maxPlane < Red)
                    maxPlane = Red;
            }

            // When some channel is already 0, there is no haze to remove, and the method returns
            // false without changes.
            if (minPlane > 0)
            {
                // maxPlane becomes the range. For example, a minimum of 20 and a maximum of 220
                // give 200.
                if (maxPlane > minPlane)
                    maxPlane -= minPlane;

                try
                {
                    // remove the lo-end haze.
                    for (int i = 0; i < Pixels.Length; ++i)
                    {
                        // Every channel is at least minPlane, so this byte subtraction cannot wrap
                        // below 0.
                        Pixels[i++] -= minPlane;
                        Pixels[i++] -= minPlane;
                        Pixels[i++] -= minPlane;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("@E65.045 " + ex.Message);
                }

                if (maxPlane > 0)
                {
                    try
                    {
                        // normalize the image by moving each color towards 255, or white.
                        double myFactor = 255.0 / maxPlane;
                        // The factor maps the range onto 0 to 255. With a range of 200 the factor
                        // is 1.275, so a byte of 120 becomes 100 after subtraction and then 127.
                        for (int i = 0; i < Pixels.Length; ++i)
                        {
                            // The left-hand index is evaluated before the right-hand i++, so each
                            // line reads, scales and writes back the same byte before moving on.
                            Pixels[i] = (byte)(Pixels[i++] * myFactor);
                            Pixels[i] = (byte)(Pixels[i++] * myFactor);
                            Pixels[i] = (byte)(Pixels[i++] * myFactor);
                        }

                        // The modified Pixels are rebuilt into a new bitmap for the caller to write.
                        normalizedSource = BitmapSource.Create(
                            iWidth, iHeight, bi.DpiX, bi.DpiY, bi.Format, bi.Palette, Pixels, iPitch);
                        // This is the only place that sets the true result.
                        done = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("@E65.046 " + ex.Message);
                    }
                }
            }

            return done;
        }

        /// <summary>
        /// Only validates the options and estimates the work, then returns the user's answer. It
        /// writes no images itself. It returns false for every error case and whenever it only
        /// shows a message.
        /// </summary>
        private bool CreateAugmentedTrainingImages()
        {
            if (!xbJitter.IsChecked.Value &&
                !xbNormalize.IsChecked.Value &&
                !xbRotate360.IsChecked.Value &&
                !xbRotateAngles.IsChecked.Value &&
                !xbFilterColors.IsChecked.Value &&
                !xbFilterLBG.IsChecked.Value && !xbFilterLBR.IsChecked.Value &&
                !xbFilterWRG.IsChecked.Value && !xbFilterWRB.IsChecked.Value)
            {
                MB.OK(this,
                    "No augmentation option is checked.",
                    "Could not create the augmented the training images");
                return false;
            }

            // create scratch_folder if it does not exist.
            string scratch_folder = GetMicroModelTrainingImagesFolder();
            // The scratch folder is not created here. A missing folder ends the method with a
            // message.
            if (!Directory.Exists(scratch_folder))
            {
                MB.OK(this, $"Could not find the folder:\r\n\r\n'{scratch_folder}'",
                    "Could not create the augmented the training images");
                return false;
            }

            Cursor = Cursors.Wait;
            // The search is recursive, so every subfolder's PNGs count toward the total used by
            // the normalize estimate.
            var nonaugmentedImages = Directory.GetFiles(scratch_folder, "*.png", SearchOption.AllDirectories);
            Cursor = Cursors.Arrow;

            if (nonaugmentedImages.Length == 0)
            {
                MB.OK(this, $"Could not find any '*.png' training images in the folder:\r\n\r\n'{scratch_folder}'",
                    "Could not create the augmented the training images");
                return false;
            }

            Cursor = Cursors.Wait;

            int countNonAugmented = 0;
            foreach (var imagePath in nonaugmentedImages)
            {
                MainWindow.Object.SetStatus("Getting a list of images to augment . . . please wait");

                // Names are split on parentheses, and the third piece must carry none of the tags
                // " N", " L", " W", " C", " R" or " J". For example, "img (12) base" counts, while
                // "img (12) base N" does not.
                var fnSplit = Path.GetFileNameWithoutExtension(imagePath).Split(new Char[] { '(', ')' }, StringSplitOptions.TrimEntries);
                if (fnSplit.Length > 2 && !fnSplit[2].Contains(" N", StringComparison.InvariantCultureIgnoreCase) &&
                        !fnSplit[2].Contains(" L", StringComparison.InvariantCultureIgnoreCase) &&
                        !fnSplit[2].Contains(" W", StringComparison.InvariantCultureIgnoreCase) &&
                        !fnSplit[2].Contains(" C", StringComparison.InvariantCultureIgnoreCase) &&
                        !fnSplit[2].Contains(" R", StringComparison.InvariantCultureIgnoreCase) &&
                        !fnSplit[2].Contains(" J", StringComparison.InvariantCultureIgnoreCase))
                {
                    ++countNonAugmented;
                }
            }

            int jitterCount = 0, 
                angleCount = 0, 
                filterCount = 0, 
                colorCount = 0, 
                jitterColorCount = 0;

            if (xbJitter.IsChecked.Value)
            {
                // The base is 2 jitters, or 3 with S. It is multiplied by 4 with X, otherwise by 6
                // with WL, otherwise by 8. For example, 5 JitterList entries with S and WL give 5
                // × 18 = 90.
                int jitters = 2;
                int tl = JitterList.Count;

                if (xbJitterS.IsChecked.Value)
                    jitters = 3;

                if (xbJitterX.IsChecked.Value)
                    jitters *= 4;
                else if (xbJitterWL.IsChecked.Value)
                    jitters *= 6;
                else
                    jitters *= 8;

                jitterCount = tl * jitters;
            }

            if (xbRotateAngles.IsChecked.Value || xbRotate360.IsChecked.Value)
                angleCount = GetRotationAngles().Count;

            // When rotated jitters are requested, every jitter is counted once per angle.
            if (xbRotateJittered.IsChecked.Value)
                jitterCount *= angleCount;

            if (xbFilterColors.IsChecked.Value)
                colorCount = 2;
            if (xbFilterLBG.IsChecked.Value)
                filterCount += 1;
            if (xbFilterLBR.IsChecked.Value)
                filterCount += 1;
            if (xbFilterWRG.IsChecked.Value)
                jitterColorCount += 1;
            if (xbFilterWRB.IsChecked.Value)
                jitterColorCount += 1;

            // The estimate is non-augmented images × jitters × angles × colour outputs. Zero
            // factors are skipped except the colour sum, so the estimate is 0 when no colour
            // option is checked.
            var expectedAugs = countNonAugmented;

            if (jitterCount > 0)
                expectedAugs *= jitterCount;

            if (angleCount > 0)
                expectedAugs *= angleCount;

            expectedAugs *= colorCount + filterCount + jitterColorCount;

            // Normalizing adds a copy of every PNG found and then doubles the total. For example,
            // 80 augmented images and 100 PNGs give 2 × (80 + 100) = 360.
            if (xbNormalize.IsChecked.Value)
                expectedAugs = 2 * (expectedAugs + nonaugmentedImages.Length);

            MainWindow.Object.SetStatus("ready");
            Cursor = Cursors.Arrow;

            // The prompts are chosen in order: augmenting when any non-augmented image exists,
            // otherwise normalizing when it is checked, otherwise a message and false.
            if (countNonAugmented > 0)
            {
                string images;

                if (countNonAugmented == 1)
                    images = "There is one (1) non-augmented training image.";
                else
                    images = $"There  are {countNonAugmented} non-augmented training images.";

                return MB.Yes(this,
                    $"{images}\r\n\r\n" +
                    $"The potentially new augmented image count is {expectedAugs:N0} or greater.\r\n\r\n" +
                    $"Do you want to create the augmented training images now?",
                    "Verify: Create augmented images");
            }
            else if (xbNormalize.IsChecked.Value)
            {
                // With no non-augmented images, the augmented term is 0, so expectedAugs here is
                // twice the PNG count.
                string images;

                if (expectedAugs == 1)
                    images = "There is one (1) non-normalized training image.";
                else
                    images = $"There  are {expectedAugs} non-normaized training images.";

                return MB.Yes(this,
                    $"{images}\r\n\r\n" +
                    $"The potentially new normalized image count is {expectedAugs:N0} or greater.\r\n\r\n" +
                    $"Do you want to create the normalized training images now?",
                    "Verify: Create normaalized images");
            }
            else
            {
                // No images qualify and normalizing is off, so there is nothing to create.
                MB.OK(this,
                    "Could not find any non-augmented training images to augment.",
                    "Could not create the augmented the training images");
                return false;
            }
        }
    }
}
