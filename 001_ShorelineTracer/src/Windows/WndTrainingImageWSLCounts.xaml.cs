using System.ComponentModel;
using System.Windows;

namespace Shoreline_Tracer.Windows
{
    /// <summary>
    /// Interaction logic for WndTrainingImageWSLCounts.xaml: the trainer's counts of the W, S and L training images in a
    /// window of their own.
    /// </summary>
    public partial class WndTrainingImageWSLCounts : Window
    {
        public WndTrainingImageWSLCounts()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the image count of each class and their total.
        /// </summary>
        public void UpdateCounts(int nW, int nS, int nL)
        {
            tbCounts.Text = $"W = {nW}, S = {nS}, L = {nL}, T = {nW + nS + nL}";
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
