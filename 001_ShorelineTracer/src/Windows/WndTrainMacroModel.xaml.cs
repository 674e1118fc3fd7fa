/*
 * Runs the macro-model training window: the user sets the rotation-angle list, the step size and
 * the two minimum metrics, traces shoreline locations in the main window, turns them into training
 * images, trains the model, and can delete the images or the model files. User-scoped Settings
 * keep the window position and the fallback angle list. A session-scoped ClassSettings store keeps
 * the metrics, step size and angles. Loading and visibility events fill the controls, text-change
 * handlers copy valid input into ClassModels and ClassData, and a one-second timer keeps the
 * orient button and image counts current. Closing only hides the window, so the same instance is
 * reused.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Shoreline_Tracer_Library;

using Shoreline_Tracer.Classes;

namespace Shoreline_Tracer.Windows {
   public partial class WndTrainMacroModel : Window {
      /// <summary>
      /// Per-user persisted defaults with built-in fallback values; the window reads Left, Top,
      /// StartupLocation and Angles from here, and the metric handlers write MinMetricM and
      /// MinMetricU here.
      /// </summary>
      protected sealed class Settings : ApplicationSettingsBase {
         [ UserScopedSetting ( ), DefaultSettingValue ( "0.6" ) ]
         public Double MinMetricM
         { get { return ( ( Double ) this [ "MinMetricM" ] ); } set { this [ "MinMetricM" ] = value; } }

         [ UserScopedSetting ( ), DefaultSettingValue ( "0.6" ) ]
         public Double MinMetricU
         { get { return ( ( Double ) this [ "MinMetricU" ] ); } set { this [ "MinMetricU" ] = value; } }

         [ UserScopedSetting ( ), DefaultSettingValue ( "8" ) ]
         public Byte StepSize
         { get { return ( ( Byte ) this [ "StepSize" ] ); } set { this [ "StepSize" ] = value; } }

         /// <summary>
         /// Fallback rotation list used when the session-stored list fails IsValidAngles; it has
         /// ten entries, which Models_Create multiplies by the location count.
         /// </summary>
         [ UserScopedSetting ( ), DefaultSettingValue ( "-45,-35,-25,-15,-5,5,15,25,35,45" ) ]
         public String Angles
         { get { return ( ( String ) this [ "Angles" ] ); } set { this [ "Angles" ] = value; } }

         /// <summary>
         /// CenterOwner only until the first close, which stores Manual so that Load restores the
         /// saved Left and Top instead.
         /// </summary>
         [ UserScopedSetting ( ), DefaultSettingValue ( "CenterOwner" ) ]
         public WindowStartupLocation StartupLocation
         { get { return ( ( WindowStartupLocation ) this [ "StartupLocation" ] ); } set { this [ "StartupLocation" ] = value; } }

         [ UserScopedSetting ( ), DefaultSettingValue ( "0" ) ]
         public Double Top
         { get { return ( ( Double ) this [ "Top" ] ); } set { this [ "Top" ] = value; } }

         [ UserScopedSetting ( ), DefaultSettingValue ( "0" ) ]
         public Double Left
         { get { return ( ( Double ) this [ "Left" ] ); } set { this [ "Left" ] = value; } }
      }  // class

      private readonly ClassLog Log                 = new ( "WndMacroModelTrainerSettings" );
      /// <summary>
      /// Fires once per second while running; each tick refreshes the orient button and the
      /// training-image counts.
      /// </summary>
      private readonly DispatcherTimer timerUpdateControls = new ( );

      /// <summary>
      /// Set only at the end of Window_Loaded, so the step-size and rotation handlers ignore the
      /// text that Load assigns to their boxes.
      /// </summary>
      private Boolean IsReady;

      protected ClassSettings settings              = new ( );
      /// <summary>
      /// Saved in Window_Closing; the metric handlers write into it in memory whenever a valid
      /// value is typed.
      /// </summary>
      protected Settings DefaultSettings            = new ( );

      public WndTrainMacroModel ( ) {
         InitializeComponent ( );

         // One-second interval, so counts and the orient label lag changes made elsewhere by at
         // most about a second.
         timerUpdateControls.Interval = new TimeSpan ( 0, 0, 1 );
         timerUpdateControls.Tick += Timer_UpdateControls;
      }

      /// <summary>
      /// F1 opens this window's help topic and marks the key handled so it goes no further; every
      /// other key passes through unchanged.
      /// </summary>
      private void Keyboard_PreviewKeyDown ( Object c, KeyEventArgs e ) {
         try {
            if ( e.Key != Key.F1 ) {
               return;
            }

            ClassHelp.Show ( "WndTrainMacroModel" );
            e.Handled = true;
         } catch ( Exception e1 ) {
            Log.Write ( true, "@E70.001", $"{nameof ( Keyboard_PreviewKeyDown )}: {e1.Message}" );
         }
      }

      /// <summary>
      /// Rebuilds both count labels and decides whether Train is enabled; the timer calls it every
      /// second, so its result overrides any earlier enable state.
      /// </summary>
      private void UpdateTrainingImageCounts ( ) {
         // Disabled first so that every early return below leaves Train unavailable.
         train.IsEnabled = false;

         String imageFolder   = ClassModels.GetMacroModelTrainingImageFolder ( );
         // If there is no tile-scale folder, counts are shown as zero and no subfolders are
         // created.
         if ( !Directory.Exists ( ClassData.GetTileScaleFolder ( ) ) ) {
            tbTrainingImageCounts.Text = "M=0, U=0 images";
            tbImageCounts.Text         = "M=0, U=0 images";
            return;
         }

         // CreateDirectory does nothing when the folder already exists, so this also just checks
         // that M can be reached; a failure for M ends the update.
         String futureMFolder = $"{imageFolder}\\M";
         try {
            _ = Directory.CreateDirectory ( futureMFolder );
         } catch ( Exception e6 ) {
            Log.Write ( true, "@E70.002", $"UpdateTrainingImageCounts[M]: {e6.Message}\r\n'{futureMFolder}'" );
            return;
         }

         String futureUFolder = $"{imageFolder}\\U";
         try {
            _ = Directory.CreateDirectory ( futureUFolder );
         } catch ( Exception e7 ) {
            Log.Write ( true, "@E70.003", $"UpdateTrainingImageCounts[U]: {e7.Message}\r\n'{futureUFolder}'" );
         }
         // T counts only M files named like "Image A… (…,…).png", M counts every file in M, and U
         // counts every file in U.
         Int32 countM         = Directory.GetFiles ( futureMFolder, "Image A* (*,*).png" ).Length;
         Int32 countMUZipFile = Directory.GetFiles ( futureMFolder ).Length;
         Int32 countUnknown   = Directory.GetFiles ( futureUFolder ).Length;

         tbTrainingImageCounts.Text = $"T={countM}, M={countMUZipFile}, U={countUnknown} images";
         tbImageCounts.Text         = $"T={countM}, M={countMUZipFile}, U={countUnknown} images";
         // Train is enabled only when M holds files and matches U exactly: M=20, U=20 enables it
         // with a plain background, while M=20, U=19 or M=0, U=0 disables it and turns both labels
         // pink.
         if ( train.IsEnabled = ( countMUZipFile > 0 ) && ( countMUZipFile == countUnknown ) ) {
            tbTrainingImageCounts.Background = null;
            tbImageCounts.Background = null;
            return;
         }
         tbTrainingImageCounts.Background = System.Windows.Media.Brushes.Pink;
         tbImageCounts.Background = System.Windows.Media.Brushes.Pink;
      }

      /// <summary>
      /// Checks the characters and then the entry count; a valid list is also passed to
      /// ClassData.AddAngles, so every successful check updates the active angles.
      /// </summary>
      private Boolean IsValidAngles ( String text ) {
         // Both counters reset at each digit or comma, so they count only consecutive spaces or
         // minus signs between two such characters.
         Byte spaceCount = 0, // for only a single macro-model rotation parameter list
              minusCount = 0; // for only a single macro-model rotation parameter list
         foreach ( Char ch in text.ToCharArray ( ) ) {
            // Digits and commas are always accepted; "-45, 5" passes, while "--5" or "5  ,6" fails
            // on the second repeated character.
            if ( ( Char.IsDigit ( ch ) ) || ( ch == ',' ) ) {
               spaceCount = 0;
               minusCount = 0;
               continue;
            }

            if ( ch == ' ' ) {
               if ( ++spaceCount > 1 ) {
                  tbAngles.Background = System.Windows.Media.Brushes.Pink;
                  return false;
               }
               continue;
            }

            if ( ch == '-' ) {
               if ( ++minusCount > 1 ) {
                  tbAngles.Background = System.Windows.Media.Brushes.Pink;
                  return false;
               }
               continue;
            }

            // Any other character, such as '.', a letter or a tab, rejects the whole list, so
            // decimal angles cannot be entered.
            tbAngles.Background = System.Windows.Media.Brushes.Pink;
            return false;
         }

         // At least one comma is required: "45" gives one entry and is rejected, while "-5,5"
         // gives two.
         String [ ] angles = text.Split ( ',' );
         if ( angles.Length < 2 ) {
            // Unlike the character checks, this case marks the border rather than the background.
            tbAngles.BorderBrush = System.Windows.Media.Brushes.Pink;
            return false;
         }

         ClassData.AddAngles ( angles );
         return true;
      }

      #region Events

      /// <summary>
      /// Accepts whole numbers from 4 through 32; "3", "40" or "300" (which cannot be parsed as a
      /// Byte) turn the box pink and change nothing.
      /// </summary>
      private void TextBox_StepSizeChanged ( Object c, TextChangedEventArgs _1 ) {
         if ( !IsReady ) {
            return;
         }
         tbStepSize.Background = null;

         if ( Byte.TryParse ( tbStepSize.Text.Trim ( ), out Byte stepSize ) && ( 4 <= stepSize ) && ( stepSize <= 32 ) ) {
            // A valid step size is copied into the main trainer window's box and into ClassData,
            // so both places see the same value.
            MainWindow.Object.WndTrainer.tbStepSize.Text = stepSize.ToString ( );
            ClassData.SetTrainerStepSize ( stepSize );
            return;
         }
         tbStepSize.Background = System.Windows.Media.Brushes.Pink;
      }

      /// <summary>
      /// Blank text clears the highlight but keeps the previous rotation list; valid text becomes
      /// ClassModels.MacroModelRotationList and is highlighted aquamarine.
      /// </summary>
      private void TextBox_RotationChanged ( Object c, TextChangedEventArgs _1 ) {
         if ( !IsReady ) {
            return;
         }
         tbAngles.Background = null;

         String text = tbAngles.Text.Trim ( );
         if ( String.IsNullOrWhiteSpace ( text ) ) {
            return;
         }

         if ( IsValidAngles ( text ) ) {
            ClassModels.MacroModelRotationList = text;
            tbAngles.Background = System.Windows.Media.Brushes.Aquamarine;
            return;
         }
         tbAngles.Background = System.Windows.Media.Brushes.Pink;
      }

      /// <summary>
      /// Accepts 0.5 through 1.0 inclusive, parsed with the current culture; this handler is not
      /// gated by IsReady, so values assigned in Window_VisibleChanged also pass through here.
      /// </summary>
      private void TextBox_MinMetricM ( Object c, TextChangedEventArgs e ) {
         if ( Double.TryParse ( tbMinMetricM.Text, out Double metric ) && ( 0.5 <= metric ) && ( metric <= 1.0 ) ) {
            ClassModels.MinMacroModelMetricM = metric;
            // Stored in memory only; it becomes persistent when Window_Closing calls
            // DefaultSettings.Save.
            DefaultSettings.MinMetricM       = metric;

            tbMinMetricM.Background = null;
            return;
         }
         tbMinMetricM.Background = System.Windows.Media.Brushes.Pink;
      }

      private void TextBox_MinMetricU ( Object c, TextChangedEventArgs e ) {
         if ( Double.TryParse ( tbMinMetricU.Text, out Double metric ) && ( 0.5 <= metric ) && ( metric <= 1.0 ) ) {
            ClassModels.MinMacroModelMetricU = metric;
            DefaultSettings.MinMetricU       = metric;

            tbMinMetricU.Background = null;
            return;
         }
         tbMinMetricU.Background = System.Windows.Media.Brushes.Pink;
      }

      /// <summary>
      /// Needs the training folder to hold at least one png anywhere below it, asks for
      /// confirmation (with a warning if a model zip already exists), then trains and picks a model
      /// radio button.
      /// </summary>
      private async void Models_Train ( Object c, RoutedEventArgs _1 ) {
         String imageFolder = ClassModels.GetMacroModelTrainingImageFolder ( );
         if ( !Directory.Exists ( imageFolder ) ) {
            MB.OK ( this, $"'{imageFolder}'", "Could not find the macro-model training images folder" );
            return;
         }
         // Searches every subfolder, so images in M and U both count toward the number shown in
         // the prompt.
         Int32 imageCount = Directory.GetFiles ( imageFolder, "*.png", SearchOption.AllDirectories ).Length;
         if ( imageCount == 0 ) {
            MB.OK ( this, $"Could not find any training image png-files in:\r\n\r\n'{imageFolder}'", "Could not find the macro-model training images" );
            return;
         }
         String zipfile = ClassModels.MacroModelZipFile;
         String exists  = "";
         if ( File.Exists ( zipfile ) ) {
            exists = $"Warning: The macro-model already exists as:\r\n\r\n'{zipfile}'\r\n\r\n";
         }

         if ( MB.Yes ( this, $"{exists}" +
                             $"Using the {imageCount} macro-model training images in:\r\n\r\n'{imageFolder}',\r\n\r\n" +
                             "Do you want to create a new image classifier model now?", "Create the 'Model-Class' macro-model" ) ) {
            // The window is hidden before the long training await, because Window_Closing cancels
            // the close.
            Close ( );
            await MainWindow.Object.TrainTheMacroModel ( );
            // The zip path was read before training, so its existence afterwards shows whether
            // training produced it: if it exists the micro-model option is selected, otherwise the
            // macro-model option.
            if ( File.Exists ( zipfile ) ) {
               MainWindow.Object.WndModels.rbMicroModel.IsChecked = true;
               return;
            }
            MainWindow.Object.WndModels.rbMacroModel.IsChecked = true;
         }
      }

      private void Models_ClearTrace ( Object c, RoutedEventArgs _1 ) {
         MainWindow.Object.MacroTrainingImageList.Clear ( );
      }

      /// <summary>
      /// Toggles orientation by requesting the opposite of the current rotated state; the timer
      /// updates the button label on its next tick.
      /// </summary>
      private async void Models_Orient ( Object c, RoutedEventArgs _1 ) {
         await MainWindow.Object.ShouldOrientImage ( !MainWindow.Object.IsRotated ( ) );
      }

      /// <summary>
      /// Only switches the main window into macro-trace mode and shows the magnifier; the actual
      /// tracing and recording happen in the main window.
      /// </summary>
      private void Models_Trace ( Object c, RoutedEventArgs _1 ) {
         String e1 = "";
         Int32 eCount = MainWindow.Object.MacroTrainingImageList.Count;
         if ( eCount > 0 ) {
            String s = eCount == 1 ? "" : "s";
            e1 = $"The programm will add to the existing {eCount} location{s}.\r\n\r\n";
         }

         // The prompt says new points are added to the existing locations, because the list is not
         // cleared here.
         if ( MB.Yes ( this, $"In the main plot window, " +
                             $"trace stepped locations of the centered and vertically oriented W|L shoreline.\r\n\r\n" +
                             $"{e1}" +
                             $"Do you want to trace the shoreline now?", "Trace the 'Model-Class' macro training images" ) ) {
            MainWindow.Object.wndImageMagnifier.Show ( );
            MainWindow.Object.ImageTraceType = ImageTraceType.MacroTrace;
         }
      }

      private async void Models_Create ( Object c, RoutedEventArgs _1 ) {
         if ( MainWindow.Object.MacroTrainingImageList.Count == 0 ) {
            MB.OK ( this, "Could not find any manually traced macro shoreline points", "Could not create macro training images from the trace" );
            return;
         }

         String imageFolder    = ClassModels.GetMacroModelTrainingImageFolder ( );
         Int32 locationCount   = MainWindow.Object.MacroTrainingImageList.Count;
         // Worked count: 3 traced locations with the ten default angles give 3 normal plus 30
         // rotated images in the prompt.
         Int32 rotatedImageCount = locationCount * ClassData.Angles.Count;
         String s              = locationCount == 1 ? "" : "s";

         if ( ( locationCount > 0 ) &&
                 MB.Yes ( this, $"Macro-model training image folder:\r\n\r\n'{imageFolder}'\r\n\r\n" +
                                $"For the {locationCount} traced shoreline image location{s},\r\n" +
                                $"the program can create {locationCount} normal\r\n" +
                                $"plus {rotatedImageCount} rotated macro-model training images.\r\n\r\n" +
                                $"Do you want to create the training images now?", "Create the 'Model-Class' macro training images" ) ) {
            await MainWindow.Object.CreateMacroModelTrainingImages ( );
         }
      }

      private void Models_Review ( Object c, RoutedEventArgs _1 ) {
         String imageFolder = ClassModels.GetMacroModelTrainingImageFolder ( );
         if ( String.IsNullOrWhiteSpace ( imageFolder ) ) {
            MB.OK ( this, "The selected macro-model training images folder is undefined.", "Could not open the macro-model training images folder" );
            return;
         }

         if ( !Directory.Exists ( imageFolder ) ) {
            MB.OK ( this, $"Could not find the macro-model training images folder: '{imageFolder}'.", "Could not open the macro-model training images folder" );
            return;
         }

         try {
            // The folder path is quoted so Explorer receives paths with spaces as a single
            // argument.
            _ = Process.Start ( "Explorer.exe", $"\"{imageFolder}\"" );
         } catch ( Exception e1 ) {
            MB.OK ( this, e1.Message, "Could not open the Windows File Explorer" );
         }
      }

      /// <summary>
      /// Deletes the folder given by ClassData.GetTrainingImagesFolder, with everything under it,
      /// after a confirmation.
      /// </summary>
      private void Models_DeleteMacroModelTrainingImages ( Object c, RoutedEventArgs _1 ) {
         String imageFolder = ClassData.GetTrainingImagesFolder ( );
         if ( String.IsNullOrWhiteSpace ( imageFolder ) ) {
            MB.OK ( this, "The selected 'Training Images' folder is undefined.", "Could not delete the Macro-Model training images" );
            return;
         }

         if ( !Directory.Exists ( imageFolder ) ) {
            MB.OK ( this, $"Could not find the selected macro-model 'Training Images' folder: '{imageFolder}'.", "Could not delete the macro-model training images" );
            return;
         }

         if ( MB.Yes ( this, $"Delete folder:\r\n\r\n'{imageFolder}'\r\n\r\nDo you really want to delete this folder and files?", "Verify: Delete the selected 'Macro-Model' training images" ) ) {
            try {
               // Recursive delete; any failure is reported and the remaining contents are left as
               // they were when the exception occurred.
               Directory.Delete ( imageFolder, true );
            } catch ( Exception e1 ) {
               MB.OK ( this, $"{e1.Message}\r\n'{imageFolder}'", "Could not delete a macro-model training images" );
            }
         }
      }

      /// <summary>
      /// The local named zipfile holds the model class folder path; after confirmation, the
      /// training pngs are deleted first and then every zip under that folder.
      /// </summary>
      private void Models_DeleteMacroMicroModelZipFile ( Object c, RoutedEventArgs _1 ) {
         String zipfile = ClassModels.GetMacroModelClassFolder ( );
         if ( String.IsNullOrWhiteSpace ( zipfile ) ) {
            MB.OK ( this, "The selected macro-model folder is undefined.", "Could not delete the macro-model training images" );
            return;
         }

         if ( !Directory.Exists ( zipfile ) ) {
            MB.OK ( this, $"Could not find the selected macro-model folder: '{zipfile}'.", "Could not delete the macro-model training images" );
            return;
         }

         if ( MB.Yes ( this, $"Delete folder:\r\n\r\n'{zipfile}'\r\n\r\nDo you really want to delete this folder and files?", "Verify: Delete the selected 'Model-Class Macro=Model' folder and contents" ) ) {
            // Training pngs are removed from the training-image folder and all of its subfolders;
            // only files are deleted, and the directories stay in place.
            String imageFolder = ClassModels.GetMacroModelTrainingImageFolder ( );
            if ( Directory.Exists ( imageFolder ) ) {
               String [ ] pngfiles = Directory.GetFiles ( imageFolder, "*.png", SearchOption.AllDirectories );
               if ( pngfiles.Length > 0 ) {
                  foreach ( String pngfile in pngfiles ) {
                     try {
                        File.Delete ( pngfile );
                     } catch ( Exception e1 ) {
                        MB.OK ( this, $"{e1.Message}\r\n'{pngfile}'", "Could not delete a macro-model training image file" );
                        // The first png that cannot be deleted ends the method, so no zip files
                        // are touched in that case.
                        return;
                     }
                  }
               }
            }

            // Zips are searched recursively under the class folder; the first failure stops the
            // loop and leaves the remaining zips in place.
            String [ ] files = Directory.GetFiles ( zipfile, "*.zip", SearchOption.AllDirectories );
            if ( files.Length > 0 ) {
               foreach ( String file in files ) {
                  try {
                     File.Delete ( file );
                  } catch ( Exception e1 ) {
                     MB.OK ( this, $"{e1.Message}\r\n'{file}'", "Could not delete a macro-model training image file" );
                     break;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Goes through Window_Closing, which saves the settings and hides the window.
      /// </summary>
      private void Button_Close ( Object c, RoutedEventArgs _1 ) {
         Close ( );
      }
      #endregion  // Events

      #region Window
      /// <summary>
      /// Runs each time the window becomes visible: it reloads the session settings into the
      /// controls, resolves the model zip, restores the angle list and starts the timer.
      /// </summary>
      private void Window_VisibleChanged ( Object c, DependencyPropertyChangedEventArgs _1 ) {
         if ( IsVisible ) {
            try {
               // Any exception from here up to the step-size assignment is logged, and the angle
               // and train setup below still run.
               settings.Load ( ClassSession.Current, "WndMacroModelTrainerSettings" );
               Double minM = settings.GetDouble ( "MinMetricM", 0.6 );
               Double minU = settings.GetDouble ( "MinMetricU", 0.6 );

               // The assignment expression stores the loaded value in ClassModels and also yields
               // it as the text, so model and box start equal.
               tbMinMetricM.Text = $"{ClassModels.MinMacroModelMetricM = minM}";
               tbMinMetricU.Text = $"{ClassModels.MinMacroModelMetricU = minU}";

               String folder = ClassModels.GetMacroModelClassFolder ( );
               if ( Directory.Exists ( folder ) ) {
                  tbSelectedMacroModel.Text = folder;
               } else {
                  tbSelectedMacroModel.Text = "The macro-model folder is undefined.";
               }

               // If the configured zip is missing, "Image Classifier Model.zip" in the tile-scale
               // folder is adopted when present; if neither is found, the zip label keeps its
               // previous text.
               String tileScaleFolder = ClassData.GetTileScaleFolder ( );
               if ( File.Exists ( ClassModels.MacroModelZipFile ) ) {
                  tbSelectedMacroModelZipFile.Text = ClassModels.MacroModelZipFile;
               } else if ( Directory.Exists ( tileScaleFolder ) ) {
                  const String zipFile = "Image Classifier Model.zip";
                  String try2 = $"{tileScaleFolder}\\{zipFile}";
                  if ( File.Exists ( try2 ) ) {
                     tbSelectedMacroModelZipFile.Text = try2;
                     ClassModels.SetModelZipFile ( try2 );
                  }
               } else {
                  tbSelectedMacroModelZipFile.Text = "The macro-model zip-file is undefined.";
               }

               tbStepSize.Text = $"{ClassModels.MacroModelStepSize}";
            } catch ( Exception e2 ) {
               Log.Write ( true, "@E70.004", $"{nameof ( WndTrainMacroModel )} @ settings.Load: {e2.Message}" );
            }

            // The session-stored list is tried first; a missing or invalid one is replaced by the
            // per-user default.
            tbAngles.Text = settings.GetString ( "Angles" );
            if ( IsValidAngles ( tbAngles.Text ) ) {
               tbAngles.Background = System.Windows.Media.Brushes.Aquamarine;

            } else {  // use defaults
               tbAngles.Text = DefaultSettings.Angles;
            }

            // Validated again, so the color and the angles registered through AddAngles match the
            // list that is finally shown.
            if ( IsValidAngles ( tbAngles.Text ) ) {
               tbAngles.Background = System.Windows.Media.Brushes.Aquamarine;
            } else {
               tbAngles.Background = System.Windows.Media.Brushes.Pink;
            }

            // Enabled here when any png exists below the training folder; the first timer tick
            // then applies the stricter M/U count rule.
            train.IsEnabled          = false;
            String imageFolder   = ClassModels.GetMacroModelTrainingImageFolder ( );
            if ( Directory.Exists ( imageFolder ) ) {
               foreach ( String s in Directory.EnumerateFiles ( imageFolder, "*.png", SearchOption.AllDirectories ) ) {
                  train.IsEnabled = true;
                  break;
               }
            }

            // Only the button caption changes; training is the same whether or not a model zip
            // exists.
            if ( File.Exists ( ClassModels.MacroModelZipFile ) ) {
               train.Content = "Re-train the macro-model...";
            } else {
               train.Content = "Train the macro-model...";
            }

            // Registers the angles even when the shown list failed validation.
            ClassData.AddAngles ( tbAngles.Text.Trim ( ).Split ( ',' ) );
            ClassData.SetScanSize ( 255, 255 );

            // Started on every show; while the window is hidden each tick returns without touching
            // the controls.
            timerUpdateControls.Start ( );
         }
      }

      /// <summary>
      /// Restores the saved position, the rotation list and the step size, then sets IsReady last
      /// so these text assignments are not handled as user edits.
      /// </summary>
      private void Window_Loaded ( Object c, RoutedEventArgs _1 ) {
         DefaultSettings.Reload ( );

         Left = DefaultSettings.Left;
         // The saved position is passed with the actual window size to
         // ClassGlobal.MoveInToDisplay, and the returned pair replaces Top and Left.
         Top  = DefaultSettings.Top;

         ( Top, Left ) = ClassGlobal.MoveInToDisplay ( Top, Left, ActualWidth, ActualHeight );

         WindowStartupLocation = DefaultSettings.StartupLocation;

         // Load takes the angles from ClassModels, whereas Window_VisibleChanged takes them from
         // the session settings.
         tbAngles.Text = ClassModels.MacroModelRotationList;
         if ( IsValidAngles ( tbAngles.Text ) ) {
            tbAngles.Background = System.Windows.Media.Brushes.Aquamarine;

         } else {
            tbAngles.Background = System.Windows.Media.Brushes.Pink;
         }

         tbStepSize.Text = $"{ClassModels.MacroModelStepSize}";

         IsReady = true;
      }

      /// <summary>
      /// The close is always cancelled and the window hidden, so this instance and its state stay
      /// alive for the next show.
      /// </summary>
      private void Window_Closing ( Object _1, CancelEventArgs e ) {
         e.Cancel = true;
         if ( IsVisible ) {
            // Manual makes the next Load apply the Left and Top stored here instead of centering
            // on the owner.
            DefaultSettings.StartupLocation  = WindowStartupLocation.Manual;
            DefaultSettings.Left             = Left;
            DefaultSettings.Top              = Top;
            DefaultSettings.Save ( );

            // The session store receives the current model values; the step size is written under
            // the key "Step-size".
            settings.SetDouble ( "MinMetricM", ClassModels.MinMacroModelMetricM );
            settings.SetDouble ( "MinMetricU", ClassModels.MinMacroModelMetricU );
            settings.SetByte   ( "Step-size",  ClassModels.MacroModelStepSize );
            settings.SetString ( "Angles",     tbAngles.Text );
            settings.Save      ( );
         }

         Hide ( );
      }
      #endregion Window

      /// <summary>
      /// While visible, the timer is stopped during the update and started again afterwards, so the
      /// next tick comes one full interval after this work ends.
      /// </summary>
      private void Timer_UpdateControls ( Object c, EventArgs _1 ) {
         if ( !IsVisible ) {
            return;
         }

         timerUpdateControls.Stop ( );
         // The caption and color follow the main window's rotation state: yellow offers to
         // restore, light green offers to orient.
         if ( MainWindow.Object.IsRotated ( ) ) {
            orient.Background = System.Windows.Media.Brushes.Yellow;
            orient.Content    = "Restore the macro-model orientation...";
         } else {
            orient.Background = System.Windows.Media.Brushes.LightGreen;
            orient.Content    = "Orient the macro-model shoreline...";
         }
         UpdateTrainingImageCounts ( );
         timerUpdateControls.Start ( );
      }

      /// <summary>
      /// Resets every menu item to disabled, then enables each one according to the current trace
      /// count, model zip and training images.
      /// </summary>
      private void Menu_TrainMacroModelOpened ( Object c, RoutedEventArgs _1 ) {
         try {
            deleteMacroModelTrainingImages.IsEnabled  = false;
            deleteMacroModelTrainingImages.Background = null;

            deleteMacroMicroModelZipFile.IsEnabled  = false;
            deleteMacroMicroModelZipFile.Background = null;

            review.IsEnabled   = false;
            create.IsEnabled   = false;
            clear.IsEnabled    = false;

            // Clear and Create depend only on traced locations, so an empty trace list keeps both
            // disabled.
            Int32 traceCount = MainWindow.Object.MacroTrainingImageList.Count;
            clear.IsEnabled    = ( traceCount > 0 );
            if ( traceCount > 0 ) {
               trace.Content = $"Trace and add shorelines to existing {traceCount} locations...";
            } else {
               trace.Content = "Trace the shorelines locations...";
            }

            if ( create.IsEnabled = ( traceCount > 0 ) ) {
               create.Content = $"Create the training images from {traceCount} locations...";
            }

            if ( File.Exists ( ClassModels.MacroModelZipFile ) ) {
               deleteMacroMicroModelZipFile.IsEnabled = true;
            }

            String trainingFolder = ClassModels.GetMacroModelTrainingImageFolder ( );
            if ( Directory.Exists ( trainingFolder ) ) {
               // Only pngs directly inside the M and U subfolders count here, unlike the recursive
               // search used for training.
               Int32 mCount = Directory.GetFiles ( $"{trainingFolder}\\M", "*.png" ).Length;
               Int32 uCount = Directory.GetFiles ( $"{trainingFolder}\\U", "*.png" ).Length;

               if ( ( mCount > 0) || ( uCount > 0 ) ) {
                  String s2 = ( mCount + uCount ) == 1 ? "" : "s";
                  deleteMacroModelTrainingImages.IsEnabled        = true;
                  review.Content                                  = $"Review the M={mCount}, U={uCount} training image{s2}...";
                  review.IsEnabled                                = true;
               } else {
                  review.Content                                  = "Review the training images...";
               }
            }

            String angles          = tbAngles.Text.Trim ( );
            if ( String.IsNullOrWhiteSpace ( angles ) ) {
               train.IsEnabled     = false;
            } else {
               // Train needs traced locations and a valid list; the validation also registers the
               // angles through AddAngles, and the next timer tick recomputes this state from the
               // image counts.
               train.IsEnabled     = ( traceCount > 0 ) && IsValidAngles ( angles );
            }
         } catch ( Exception e1 ) {
            Log.Write ( true, "@E70.005", $"{nameof ( WndTrainMacroModel )}: {e1.Message}" );
         }
      }
   }  // WndTrainMacroModel
}
