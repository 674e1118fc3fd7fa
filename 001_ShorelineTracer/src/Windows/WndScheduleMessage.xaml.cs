/*
 * A WPF window whose constructor only builds the content defined in its XAML markup.
 */
using Shoreline_Tracer_Library;
using System.Windows;
using System.Windows.Controls;

namespace Shoreline_Tracer.Windows
{
    public partial class WndScheduleMessage: Window
    {
        public WndScheduleMessage()
        {
            // Named controls from the XAML stay null until this call runs.
            InitializeComponent();
        }
    }
}
