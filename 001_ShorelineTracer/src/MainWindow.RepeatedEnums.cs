// Out of the build: older copies of three enums that MainWindow.Enums.cs defines as the code uses them.
namespace Shoreline_Tracer
{
	public partial class MainWindow
	{
		public enum DIRECTION_ANGLE { NONE = 0, AUTO, SELECTED }

		public enum SHORELINE_EDIT { NONE = 0, EDIT, MOVE_UP, MOVE_DOWN, DELETE, MOVE_P1 }

		private enum TRACESHORELINE { Nothing = 0, New, Backfill } // define shoreline tracing destination
	}
}
