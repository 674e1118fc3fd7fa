/*
 * Nested enumerations name the window's tracing, retracing, drawing, editing, shape and
 * training-image states; each numbers its members upward from zero and ends with None at the
 * highest value.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using static System.Runtime.InteropServices.JavaScript.JSType;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace Shoreline_Tracer
{
    /// <summary> <para> Interaction logic for MainWindow.xaml</para> </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Enum fields default to zero, so an unassigned field reads StartPoint, not None.
        /// </summary>
        public enum DIRECTION_ANGLE
        {
            StartPoint = 0,
            ResumePoint = 1,
            TestPoint = 2,
            Test = 3,
            None = 4,
        }

        public enum DrawMode
        {
            Redraw = 0,
            Clear = 1,
            None = 2,
        }

        private enum IMAGESHAPE
        {
            Rectangle = 0,
            Triangle = 1,
            Diamond = 2,
            Ellipse = 3,
            None = 4,
        }

        private enum RetraceMode
        {
            P1 = 0,
            P2 = 1,
            Verify = 2,
            None = 3,
        }

        public enum SHORELINE_EDIT
        {
            Cut = 0,
            Copy = 1,
            Delete = 2,
            None = 3,
        }

        /// <summary>
        /// Explicit values keep each member's number fixed even if lines are reordered.
        /// </summary>
        private enum TRACESHORELINE
        {
            TraceTrainingImageLocations = 0,
            TracingTrainingImageLocations = 1,
            TraceShoreline = 2,
            ClickTrainingImageLocations = 3,
            ClickingTrainingImageLocations = 4,
            CreatingShorelineImages = 5,
            CreateTrainingImage = 6,
            None = 7,
        }

        /// <summary>
        /// Casting an int gives the member with that value, e.g. (TRAINING_IMAGE_CLASSES)2 is
        /// Water; values outside 0 to 3 cast without error but match no member.
        /// </summary>
        public enum TRAINING_IMAGE_CLASSES
        {
            Shoreline = 0,
            Land = 1,
            Water = 2,
            None = 3,
        }

        private enum TrainingImageMode
        {
            Orient = 0,
            Oriented = 1,
            None = 2,
        }
    }
}
