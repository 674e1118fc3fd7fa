using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Shoreline_Tracer_Library;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndReviewTrainerPredictionResults.xaml: lists the training images that the
    /// trainer predicted wrongly (errors) or with a low probability (warnings), to delete or keep each.
    /// </summary>
    public partial class WndReviewTrainerPredictionResults : Window
    {
        /// <summary>
        /// The trainer's own list, so an image deleted or kept here also leaves the trainer's list.
        /// </summary>
        private List<string> results = new();

        /// <summary>
        /// True when the listed results are the prediction errors, false when they are the warnings.
        /// </summary>
        public bool IsErrorList { get; set; }

        public WndReviewTrainerPredictionResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the training image files of the prediction errors or warnings.
        /// </summary>
        public void ListErrors(List<string> errors)
        {
            results = errors;
            Title = IsErrorList ? "Review the prediction errors" : "Review the prediction warnings";
            lbResults.ItemsSource = null;
            lbResults.ItemsSource = results;
        }

        private void ListBox_SelectionChanged(object c, SelectionChangedEventArgs _1)
        {
            imageSelected.Source = null;

            if (lbResults.SelectedItem is string file && File.Exists(file))
            {
                // Loaded into memory so that the file is not locked and can be deleted.
                BitmapImage image = new();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(file);
                image.EndInit();
                imageSelected.Source = image;
            }
        }

        private void Button_Delete(object c, RoutedEventArgs _1)
        {
            if (lbResults.SelectedItem is string file)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    MB.OK(this, ex.Message + "\r\n\r\n'" + file + "'", "Could not delete the training image");
                    return;
                }

                Resolve(file);
            }
        }

        private void Button_Keep(object c, RoutedEventArgs _1)
        {
            if (lbResults.SelectedItem is string file)
            {
                Resolve(file);
            }
        }

        /// <summary>
        /// Takes a reviewed image off the list and leaves the rest in the list file. The trainer
        /// reads both list files while the error list file exists, so both are deleted only once
        /// neither list holds any image, which tells the trainer that all are resolved.
        /// </summary>
        private void Resolve(string file)
        {
            results.Remove(file);
            lbResults.Items.Refresh();

            File.WriteAllLines(IsErrorList ? ClassData.GetPredictionErrorListFile() : ClassData.GetPredictionWarningListFile(), results);
            string otherListFile = IsErrorList ? ClassData.GetPredictionWarningListFile() : ClassData.GetPredictionErrorListFile();
            if (results.Count == 0 && (!File.Exists(otherListFile) || File.ReadAllLines(otherListFile).Length == 0))
            {
                ClassData.DeleteErrorListFile();
                ClassData.DeleteWarningListFile();
            }
        }

        private void Button_Close(object c, RoutedEventArgs _1)
        {
            Close();
        }

        /// <summary>
        /// Closing only hides the window, so the trainer can list the results again.
        /// </summary>
        private void Window_Closing(object c, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
