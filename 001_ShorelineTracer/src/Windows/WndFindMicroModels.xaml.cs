/*
 * Drives the micro-model search from one window by asking the main window to trace the training
 * image locations, to create the training images, and to score each micro-model zip-file found
 * anywhere below the scan-mode folder. Scores come back through RecordQualifiedScore, which keeps
 * them in ClassModels.QualifiedMicroModels and relists them best first. The evaluation limit
 * MaximumScanlines is taken from the text box, whose text the constructor fills from the
 * user-scoped settings. The limit and the window position are saved when a visible window is
 * hidden on closing, and the position is restored on loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Shoreline_Tracer.Classes;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Finds the best micro-models: traces the training image locations, creates the training
    /// images, and evaluates each micro-model zip-file of the scan-mode folder by tracing the
    /// shoreline, ranking them by their score.
    /// </summary>
    public partial class WndFindMicroModels : Window
    {
        private readonly ClassLog Log = new("WndFindMicroModels");

        /// <summary>
        /// An evaluation ends after this many scan-lines.
        /// </summary>
        public byte MaximumScanlines { get; private set; }

        protected Settings DefaultSettings = new();

        protected sealed class Settings : ApplicationSettingsBase
        {
            [UserScopedSetting()]
            [DefaultSettingValue("50")]
            public byte MaximumScanlines { get { return (byte)this[nameof(MaximumScanlines)]; } set { this[nameof(MaximumScanlines)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("CenterOwner")]
            public WindowStartupLocation StartupLocation { get { return (WindowStartupLocation)this[nameof(StartupLocation)]; } set { this[nameof(StartupLocation)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Top { get { return (double)this[nameof(Top)]; } set { this[nameof(Top)] = value; } }

            [UserScopedSetting()]
            [DefaultSettingValue("0")]
            public double Left { get { return (double)this[nameof(Left)]; } set { this[nameof(Left)] = value; } }
        }

        public WndFindMicroModels()
        {
            InitializeComponent();
            // Assigning Text runs TextBox_MaximumScanlinesChanged, which sets MaximumScanlines
            // from the stored value, 50 by default; until then the property is 0.
            tbMaximumScanlines.Text = DefaultSettings.MaximumScanlines.ToString();
        }

        /// <summary>
        /// Records the zip-file's score in ClassModels.QualifiedMicroModels, which
        /// SaveQualifiedMicroModels writes out, and lists them best first; a zip-file evaluated
        /// again replaces its entry.
        /// </summary>
        public void RecordQualifiedScore(string zipfile, double score, int scanlines)
        {
            // The indexer adds a new zip-file or overwrites the score and scan-line count of one
            // already evaluated, so each zip-file appears once.
            ClassModels.QualifiedMicroModels[zipfile] = (score, scanlines);

            lbQualifiedModels.Items.Clear();
            // The list is rebuilt from the whole dictionary each time, highest score first. A
            // score of 0.87654 after 12 scan-lines shows as 0.877, two spaces, 12, two spaces,
            // then the quoted path.
            foreach (var m in ClassModels.QualifiedMicroModels.OrderByDescending(m => m.Value.Score)) { lbQualifiedModels.Items.Add($"{m.Value.Score:F3}  {m.Value.Scanlines}  '{m.Key}'"); }
        }

        private void Models_Trace(object c, RoutedEventArgs _1)
        {
            if (MB.Yes(this, "In the main plot window, trace stepped locations along the shoreline.\r\n\r\n" +
                             "Do you want to trace the shoreline now?", "Trace the micro-model training image locations"))
            {
                // The trace itself happens in the main plot window; this only shows the magnifier
                // and switches the image trace type to MicroTrace.
                MainWindow.Object.wndImageMagnifier.Show();
                MainWindow.Object.ImageTraceType = ImageTraceType.MicroTrace;
            }
        }

        private async void Models_Create(object c, RoutedEventArgs _1)
        {
            // A false result leaves the status text as it was.
            if (await MainWindow.Object.CreateMicroModelTrainingImages()) { tbStatus.Text = "The training images are created."; }
        }

        /// <summary>
        /// Each evaluation traces the shoreline from the plot centre; a failed or terminated one
        /// ends the run.
        /// </summary>
        private async void Models_Evaluate(object c, RoutedEventArgs _1)
        {
            string scanModeFolder = ClassData.GetScanModeFolder();
            // A missing scan-mode folder stops here, before ClassData.IsClassifying is set.
            if (!Directory.Exists(scanModeFolder))
            {
                MB.OK(this, "The scan-mode folder 'WL' or 'WSL' is undefined.\r\n\r\nRefer to the 'Models' menu.", "Could not evaluate the micro-models");
                return;
            }

            // All subfolders are searched, so zip-files in nested folders are evaluated too, in
            // the order Directory.GetFiles returns them.
            string[] zipfiles = Directory.GetFiles(scanModeFolder, "*.zip", SearchOption.AllDirectories);
            if (zipfiles.Length == 0)
            {
                MB.OK(this, $"Folder:\r\n\r\n'{scanModeFolder}'", "Could not find any micro-model zip-files");
                return;
            }

            // The evaluation traces only while classifying, as the classifier's test scan does.
            ClassData.IsClassifying = true;
            for (int i = 0; i < zipfiles.Length; i++)
            {
                tbStatus.Text = $"Evaluating {i + 1} of {zipfiles.Length}: '{Path.GetFileName(zipfiles[i])}'";
                // The first false result stops the loop, and the remaining zip-files are not
                // evaluated.
                if (!await MainWindow.Object.GetMicroModelEvaluationScore(zipfiles[i])) { break; }
            }
            // This reset runs both when the loop finishes and when it breaks, and the status is
            // emptied after it.
            ClassData.IsClassifying = false;
            tbStatus.Text = "";
        }

        private void TextBox_MaximumScanlinesChanged(object c, TextChangedEventArgs _1)
        {
            // Accepts 1 to 255. '0' fails the check and '256' does not fit a byte, so either turns
            // the box pink and MaximumScanlines keeps its last valid value.
            if (byte.TryParse(tbMaximumScanlines.Text.Trim(), out byte value) && value > 0)
            {
                MaximumScanlines = value;
                tbMaximumScanlines.Background = null;
            }
            else { tbMaximumScanlines.Background = Brushes.Pink; }
        }

        private void Keyboard_PreviewKeyDown(object c, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F1)
                {
                    ClassHelp.Show("WndFindMicroModels");
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(true, "@E40.001", "Keyboard_PreviewKeyDown: " + ex.Message);
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        private void Window_Closing(object c, CancelEventArgs e)
        {
            // The window is reused, so closing only hides it.
            e.Cancel = true;
            if (IsVisible)
            {
                // Unlike in the macro-model window, the scan-line limit reaches the settings only
                // here, so a limit is kept only if the window is closed while visible.
                DefaultSettings.MaximumScanlines = MaximumScanlines;
                DefaultSettings.StartupLocation = WindowStartupLocation.Manual;
                DefaultSettings.Left = Left;
                DefaultSettings.Top = Top;
                DefaultSettings.Save();
            }
            Hide();
        }

        private void Window_Loaded(object c, RoutedEventArgs _1)
        {
            Left = DefaultSettings.Left;
            Top = DefaultSettings.Top;
            (Top, Left) = ClassGlobal.MoveInToDisplay(Top, Left, ActualWidth, ActualHeight);
            WindowStartupLocation = DefaultSettings.StartupLocation;
        }
    }
}
