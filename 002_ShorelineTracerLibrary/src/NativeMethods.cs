using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Shoreline_Tracer_Library
{
    /// <summary> The Windows calls the program makes. </summary>
    public static class NativeMethods
    {
        /// <summary> The DPI_AWARENESS_CONTEXT handle values of user32. </summary>
        public enum DPI_AWARENESS_CONTEXT
        {
            DPI_AWARENESS_CONTEXT_UNAWARE = -1,
            DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = -2,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = -3,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4,
            DPI_AWARENESS_CONTEXT_UNAWARE_GDISCALED = -5
        }

        public enum PROCESS_DPI_AWARENESS { Process_DPI_Unaware = 0, Process_System_DPI_Aware = 1, Process_Per_Monitor_DPI_Aware = 2 }

        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext")]
        private static extern bool SetProcessDpiAwarenessContextHandle(IntPtr value);

        /// <summary> Windows 10 1703 and later. </summary>
        public static bool SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT value)
        {
            return SetProcessDpiAwarenessContextHandle((IntPtr)(int)value);
        }

        /// <summary> Windows 8.1 and later; returns an HRESULT. </summary>
        [DllImport("shcore.dll")]
        public static extern int SetProcessDpiAwareness(PROCESS_DPI_AWARENESS value);

        [DllImport("user32.dll")]
        public static extern bool SetProcessDPIAware();

        [DllImport("user32.dll", EntryPoint = "SetCursorPos")]
        private static extern bool SetCursorPos(int x, int y);

        /// <summary> Moves the mouse pointer to a screen position. </summary>
        public static void SetCursor(int x, int y)
        {
            _ = SetCursorPos(x, y);
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        /// <summary> Keeps the system and the display from sleeping until AllowSleep. </summary>
        public static void PreventSleep()
        {
            _ = SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        public static void AllowSleep()
        {
            _ = SetThreadExecutionState(ES_CONTINUOUS);
        }

        [DllImport("ole32.dll")]
        public static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable rot);

        [DllImport("ole32.dll")]
        public static extern int CreateBindCtx(int reserved, out IBindCtx ctx);
    }
}
