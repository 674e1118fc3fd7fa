using System;
using System.Threading;
using System.Windows.Threading;

namespace Shoreline_Tracer_Library
{
    /// <summary> Waits on the UI thread for an event that the UI itself signals, such as a click on the plot. </summary>
    public static class ClassWaitForEvent
    {
        /// <summary>
        /// Waits until the handle is set or the timeout (milliseconds) passes, and keeps the
        /// dispatcher running meanwhile so input and rendering go on. True if the handle was set.
        /// </summary>
        public static bool Wait(EventWaitHandle handle, int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!handle.WaitOne(10))
            {
                if (DateTime.Now >= end) return false;
                // Runs the pending dispatcher work (input, rendering) down to Background priority.
                DispatcherFrame frame = new();
                _ = Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }
            return true;
        }
    }
}
