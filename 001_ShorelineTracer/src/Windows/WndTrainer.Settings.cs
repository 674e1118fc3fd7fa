/*
 * Keeps the trainer window's per-user options: window placement and size, which images to show,
 * flags and comma-separated value lists for training sweeps, augmentation switches and lists, and
 * score and probability thresholds. Each property reads and writes the settings store of
 * ApplicationSettingsBase under a key equal to its own name. Each default is written as a string
 * and converted to the property's type when first read. Outside the settings class, two static
 * members hold a magnifier drawing flag and one shared magnifier window object for every
 * WndTrainer.
 */
using System.Windows.Controls;
using PixelFormat = System.Windows.Media.PixelFormat;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using Microsoft.ML.Vision;
using PixelFormats = System.Windows.Media.PixelFormats;
using static Microsoft.ML.DataOperationsCatalog;
using Shoreline_Tracer.Classes;
using System.Windows;
using Microsoft.ML.Data;
using System.Configuration;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainer.xaml
    /// </summary>
    public  partial class WndTrainer : Window
    {

        /***************************************************************************/
        /* GENERAL                                                                 */
        /***************************************************************************/

        /// <summary>
        /// This class to save user settings, see app.settings
        /// </summary>
        protected sealed class Settings : ApplicationSettingsBase
        {

            // *** WINDOW VIEW ETC

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool ShowImageMagnifier
            {
                // The indexer returns an object, so the cast unboxes it. The key string must match
                // a settings property name exactly, or the lookup throws instead of returning a
                // default. Every getter and setter below keeps this key equal to its property
                // name, so renaming a property means renaming its key too.
                get { return ((bool)(this["ShowImageMagnifier"])); }
                // Writing through the indexer raises SettingChanging, which a handler can cancel,
                // and changes only the in-memory value. Nothing reaches the user's settings file
                // until Save is called on the instance.
                set { this["ShowImageMagnifier"] = value; }
            }

            /// <summary>
            /// Like the magnifier flag, these three view toggles start switched off for any user
            /// who has no stored value yet.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool ViewPresavedImage
            {
                get { return ((bool)(this["ViewPresavedImage"])); }
                set { this["ViewPresavedImage"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool ViewJustSavedImage
            {
                get { return ((bool)(this["ViewJustSavedImage"])); }
                set { this["ViewJustSavedImage"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool ViewAugmentImage
            {
                get { return ((bool)(this["ViewAugmentImage"])); }
                set { this["ViewAugmentImage"] = value; }
            }



            /// <summary>
            /// The default string "CenterScreen" is converted to the WPF WindowStartupLocation enum
            /// by member name. The property type matches the Window property of the same name, so
            /// the value can be assigned straight across without conversion.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("CenterScreen")]         
            public WindowStartupLocation StartupLocation
            {
                get { return ((WindowStartupLocation)(this["StartupLocation"])); }
                set { this["StartupLocation"] = value; }
            }

            /// <summary>
            /// Top, Left, Width and Height are doubles like the matching Window properties. With no
            /// stored values the window gets a 400 by 300 box at 4, 4.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("4")]                                         // to nearest corner!
            public double Top
            {
                get { return ((double)(this["Top"])); }
                set { this["Top"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("4")]           // to nearest corner!
            public double Left
            {
                get { return ((double)(this["Left"])); }
                set { this["Left"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("400")]
            public double Width
            {
                get { return ((double)(this["Width"])); }
                set { this["Width"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("300")]
            public double Height
            {
                get { return ((double)(this["Height"])); }
                set { this["Height"] = value; }
            }

            /// <summary>
            /// "Manual" converts to SizeToContent.Manual, under which the stored Width and Height,
            /// rather than the content, decide the window size.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("Manual")]
            public SizeToContent SizeToContent
            {
                get { return ((SizeToContent)(this["SizeToContent"])); }
                set { this["SizeToContent"] = value; }
            }


            // *** TRAINING CONTROL

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool EvaluateArchitectures
            {
                // Each of the four Evaluate flags pairs with one of the string lists below. The
                // flag and the list are stored separately, so a list keeps its value while its
                // flag is off.
                get { return ((bool)(this["EvaluateArchitectures"])); }
                set { this["EvaluateArchitectures"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool EvaluateLearningRates
            {
                get { return ((bool)(this["EvaluateLearningRates"])); }
                set { this["EvaluateLearningRates"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool EvaluateBatchSizes
            {
                get { return ((bool)(this["EvaluateBatchSizes"])); }
                set { this["EvaluateBatchSizes"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool EvaluateEpochs
            {
                get { return ((bool)(this["EvaluateEpochs"])); }
                set { this["EvaluateEpochs"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool RetrainModels
            {
                get { return ((bool)(this["RetrainModels"])); }
                set { this["RetrainModels"] = value; }
            }

            /// <summary>
            /// The default names match members of the Microsoft.ML.Vision
            /// ImageClassificationTrainer.Architecture enum. Because the value is stored as free
            /// text, a mistyped name is accepted here and only fails where the text is turned into
            /// an enum.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("ResnetV2101, InceptionV3, MobilenetV2, ResnetV250")]
            public string EvaluateArchitectureList
            {
                get { return ((string)(this["EvaluateArchitectureList"])); }
                set { this["EvaluateArchitectureList"] = value; }
            }

            /// <summary>
            /// The default holds five learning rates, each ten times smaller than the one before,
            /// from 0.1 down to 0.00001. They are kept as one string, so nothing in this class
            /// checks that the entries are numbers.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("0.1, 0.01, 0.001, 0.0001, 0.00001")]
            public string EvaluateLearningRateList
            {
                get { return ((string)(this["EvaluateLearningRateList"])); }
                set { this["EvaluateLearningRateList"] = value; }
            }

            /// <summary>
            /// The default holds six batch sizes, the powers of two from 1 to 32.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("1, 2, 4, 8, 16, 32")]
            public string EvaluateBatchSizeList
            {
                get { return ((string)(this["EvaluateBatchSizeList"])); }
                set { this["EvaluateBatchSizeList"] = value; }
            }

            /// <summary>
            /// The default holds six epoch counts: 10, then 100 doubling each step up to 1600.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("10, 100, 200, 400, 800, 1600")]
            public string EvaluateEpochList
            {
                get { return ((string)(this["EvaluateEpochList"])); }
                set { this["EvaluateEpochList"] = value; }
            }



            // *** AUGMENTATION TEMPLATES

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool Normalize
            {
                // The normalize switch and the five filter switches below all start off. Each one
                // is a separate stored bool, so any combination can be saved.
                get { return ((bool)(this["Normalize"])); }
                set { this["Normalize"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool FilterColors
            {
                get { return ((bool)(this["FilterColors"])); }
                set { this["FilterColors"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool FilterLBG
            {
                get { return ((bool)(this["FilterLBG"])); }
                set { this["FilterLBG"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool FilterLBR
            {
                get { return ((bool)(this["FilterLBR"])); }
                set { this["FilterLBR"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool FilterWRG
            {
                get { return ((bool)(this["FilterWRG"])); }
                set { this["FilterWRG"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool FilterWRB
            {
                get { return ((bool)(this["FilterWRB"])); }
                set { this["FilterWRB"] = value; }
            }

            /// <summary>
            /// AugmentSince is on by default and works with AugmentSinceHoursAgo. That hour count
            /// is a double, so fractional spans such as 0.5 can be stored. Its default "2.0"
            /// becomes 2.0 hours.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("True")]
            public bool AugmentSince
            {
                get { return ((bool)(this["AugmentSince"])); }
                set { this["AugmentSince"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("2.0")]
            public double AugmentSinceHoursAgo
            {
                get { return ((double)(this["AugmentSinceHoursAgo"])); }
                set { this["AugmentSinceHoursAgo"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool Jitter
            {
                get { return ((bool)(this["Jitter"])); }
                set { this["Jitter"] = value; }
            }

            /// <summary>
            /// JitterX, JitterS and JitterWL are stored separately from the main Jitter switch.
            /// Turning Jitter off does not clear them.
            /// </summary>
            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool JitterX
            {
                get { return ((bool)(this["JitterX"])); }
                set { this["JitterX"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool JitterS
            {
                get { return ((bool)(this["JitterS"])); }
                set { this["JitterS"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool JitterWL
            {
                get { return ((bool)(this["JitterWL"])); }
                set { this["JitterWL"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("3,6,9")]
            public string JitterList
            {
                // JitterList defaults to "3,6,9" with no spaces after the commas, unlike the ", "
                // separated training lists above. Code that splits these strings sees both forms.
                get { return ((string)(this["JitterList"])); }
                set { this["JitterList"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool JitterDraw
            {
                get { return ((bool)(this["JitterDraw"])); }
                set { this["JitterDraw"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("20")]
            public short JitterDelay
            {
                // The unboxing cast must name the stored type exactly. Because this property is
                // declared short, casting the indexer result to int instead would throw. The
                // allowed range is -32768 to 32767.
                get { return ((short)(this["JitterDelay"])); }
                set { this["JitterDelay"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool JitterRotate
            {
                get { return ((bool)(this["JitterRotate"])); }
                set { this["JitterRotate"] = value; }
            }


            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool Rotate360
            {
                get { return ((bool)(this["Rotate360"])); }
                set { this["Rotate360"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("10")]
            public int RotateStepSize
            {
                // RotateStepSize is an int with default 10. It is stored apart from Rotate360, so
                // it keeps its value while that flag is off.
                get { return ((int)(this["RotateStepSize"])); }
                set { this["RotateStepSize"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool RotateAngles
            {
                get { return ((bool)(this["RotateAngles"])); }
                set { this["RotateAngles"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("-60,-50,-40,-30,-20,-10,10,20,30,40,50,60")]
            public string RotateAngleList
            {
                // The default holds twelve angles from -60 to 60 in steps of 10, with 0 left out.
                // Like the other lists, it is stored as plain text.
                get { return ((string)(this["RotateAngleList"])); }
                set { this["RotateAngleList"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("0.51")]
            public double MinMetricW
            {
                // All three minimum metrics default to 0.51, just above one half. Each is a
                // separate double, so they can be tuned one at a time.
                get { return ((double)(this["MinMetricW"])); }
                set { this["MinMetricW"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("0.51")]
            public double MinMetricS
            {
                get { return ((double)(this["MinMetricS"])); }
                set { this["MinMetricS"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("0.51")]
            public double MinMetricL
            {
                get { return ((double)(this["MinMetricL"])); }
                set { this["MinMetricL"] = value; }
            }


            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool WndTrainerProgressLog
            {
                // The progress log and the three image-count flags below default to off.
                // ShowTrainingImageCounts further down defaults to on.
                get { return ((bool)(this["WndTrainerProgressLog"])); }
                set { this["WndTrainerProgressLog"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool WndTrainingImageWSLCounts
            {
                get { return ((bool)(this["WndTrainingImageWSLCounts"])); }
                set { this["WndTrainingImageWSLCounts"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool WndTrainingImageWLCounts
            {
                get { return ((bool)(this["WndTrainingImageWLCounts"])); }
                set { this["WndTrainingImageWLCounts"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool WndTrainingImageMUCounts
            {
                get { return ((bool)(this["WndTrainingImageMUCounts"])); }
                set { this["WndTrainingImageMUCounts"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("20")]
            public ushort DrawScanRectangleDelay
            {
                // Declared ushort, this delay cannot hold a negative value and tops out at 65535.
                // A stored value outside that range fails conversion when the setting is loaded.
                get { return ((ushort)(this["DrawScanRectangleDelay"])); }
                set { this["DrawScanRectangleDelay"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("0.6")]
            public double MinProbabilities                             // Min probability for class when testing
            {
                // Default 0.6, read from the invariant-style string "0.6".
                get { return ((double)(this["MinProbabilities"])); }
                set { this["MinProbabilities"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool SaveRetrainedModels                             
            {
                get { return ((bool)(this["SaveRetrainedModels"])); }
                set { this["SaveRetrainedModels"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("True")]
            public bool ShowTrainingImageCounts                             
            {
                // Defaults to true, unlike the three more specific count flags above.
                get { return ((bool)(this["ShowTrainingImageCounts"])); }
                set { this["ShowTrainingImageCounts"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("False")]
            public bool TestClassifyAll                              // TRUE also test not-final tasks
            {
                get { return ((bool)(this["TestClassifyAll"])); }
                set { this["TestClassifyAll"] = value; }
            }


            [UserScopedSetting]
            [DefaultSettingValue("True")]
            public bool TestClassifyFinal
            {
                // TestClassifyFinal defaults to on and TestClassifyAll to off. They are
                // independent bools, so both can be true at once.
                get { return ((bool)(this["TestClassifyFinal"])); }
                set { this["TestClassifyFinal"] = value; }
            }

            [UserScopedSetting]
            [DefaultSettingValue("2")]
            public byte MaxRetrainCount
            {
                // Declared byte, so 0 to 255. The default is 2.
                get { return ((byte)(this["MaxRetrainCount"])); }
                set { this["MaxRetrainCount"] = value; }
            }


            [UserScopedSetting]
            [DefaultSettingValue("32")]
            public byte TraceMargin
            {
                // Also a byte, so 0 to 255, with default 32.
                get { return ((byte)(this["TraceMargin"])); }
                set { this["TraceMargin"] = value; }
            }

        }

        /// <summary>
        /// Static, so one value is shared by every WndTrainer. It is not a member of Settings, so
        /// it is never saved and starts as false in each process.
        /// </summary>
        public static bool DrawScanMagnifier { get; set; } = false;

        /// <summary>
        /// A single instance is built when WndTrainer's static members are first touched, and then
        /// reused. Its Name comes from nameof, so it always equals this property's identifier.
        /// </summary>
        public static WndImageMagnifier WndImageMagnifierOrient { get; set; } = new WndImageMagnifier { Name = nameof(WndImageMagnifierOrient), Title = "Magnified image center orientation" };

    }

}
