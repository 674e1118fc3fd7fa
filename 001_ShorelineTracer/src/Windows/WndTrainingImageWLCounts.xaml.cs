using System.ComponentModel;
using System.Windows;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainingImageWLCounts.xaml: the trainer's counts of the W and L training images in a
    /// window of their own.
    /// </summary>
    public partial class WndTrainingImageWLCounts : Window
    {
        public WndTrainingImageWLCounts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the image count of each class and their total.
        /// </summary>
        public void UpdateCounts(int nW, int nL)
        {
            tbCounts.Text = $"W = {nW}, L = {nL}, T = {nW + nL}";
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
