using System.Windows.Media;
using System.Windows.Forms;

namespace Shoreline_Tracer.Classes
{
    /// <summary>
    /// Displaye the ColorDialog box. This code requires the Windows Forms
    /// assembly to be added to the project.
    /// </summary>
    static class ClassChooseColorDialog
    {
        /// <summary>
        /// Returns the colour passed in, unchanged, unless the user confirms with OK. Channels are
        /// copied one by one between the WPF and Windows Forms colour types.
        /// </summary>
        public static Color Show(Color color)
        {
            ColorDialog cd = new ColorDialog()
            {
                Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B),
                SolidColorOnly = true,
            };

            DialogResult dr = cd.ShowDialog();

            return dr == DialogResult.OK ? System.Windows.Media.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B) : color;
        }
    }
}
