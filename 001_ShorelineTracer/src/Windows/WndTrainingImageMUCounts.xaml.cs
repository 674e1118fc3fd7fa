using System.ComponentModel;
using System.Windows;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainingImageMUCounts.xaml: the trainer's counts of the M and U training images in a
    /// window of their own.
    /// </summary>
    public partial class WndTrainingImageMUCounts : Window
    {
        public WndTrainingImageMUCounts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the image count of each class and their total.
        /// </summary>
        public void UpdateCounts(int nM, int nU)
        {
            tbCounts.Text = $"M = {nM}, U = {nU}, T = {nM + nU}";
        }

        /// <summary>
        /// Closing only hides the window, so the trainer can show it again.
        /// </summary>
        private void Window_Closing(object c, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
