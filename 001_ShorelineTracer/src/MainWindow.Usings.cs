using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.VisualBasic;

using Microsoft.Web.WebView2.Core;
using Microsoft.ML.Data;
using Microsoft.VisualBasic.FileIO;

using Microsoft.Win32;
using Shoreline_Tracer_Library;


namespace Shoreline_Tracer {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
    }
}
