using System.Windows;
using static Shoreline_Tracer.ConstVal;
using static Utilities.FilesClass;
using static Utilities.RoutinesClass;

namespace Shoreline_Tracer
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Event handler.
        /// </summary>
        /// <param name="sender">The object generating the call.</param>
        /// <param name="e">Event data.</param>
        private async void Find_P2(object sender, RoutedEventArgs e)
        {
            // FindP2 runs on a thread-pool thread so the UI thread stays responsive while it
            // works; any UI element it touches must be reached through the Dispatcher. Being async
            // void, an exception it throws is not caught here.
            await Task.Run(FindP2);
            return;
        }
    }
}
