using System;
using System.Windows;

namespace Shoreline_Tracer_Library
{
    /// <summary> Message box class </summary>
    public static class MB
    {

        ///<summary> Echo box 'Ok' with description and window handle </summary>
        public static MessageBoxResult OK(Window wnd, string message, string caption)
        {
            // Unlike OkWarning, a failure with the owner window is retried before logging.
            try
            {
                return MessageBox.Show(wnd, message, caption, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
            }
            catch (Exception)
            {
                // Falls back to a dialog with no owner, so the message can still appear when the
                // owner window cannot host it.
                try
                {
                    return MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
                }
                catch (Exception e2)
                {
                    // Both the owner-bound and the ownerless dialog failed, so the message is
                    // logged and the user never sees it.
                    Log.Write(true, "@E25.001", $"{caption}: {message}\r\n{e2.Message}\r\n'{e2.StackTrace}'");
                }
            }
            return MessageBoxResult.None;
        }


        /// <summary> Echo Box 'Yes', 'No' with description return 'true' if 'Yes' </summary>
        /// <example> if (MB.Yes(MainWindow.mainWindow, Properties.Resources.%message%, Properties.Resources.%title%))  result = true; </example>
        /// <param name="wnd"> Window Handle </param>
        /// <param name="message"> Message Box Text </param>
        /// <param name="caption"> TitleBox Text </param>
        public static bool Yes(Window wnd, string message, string caption)
        {
            try
            {
                // Yes is the default button, so pressing Enter confirms.
                return MessageBox.Show(wnd, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) == MessageBoxResult.Yes;
            }
            catch (Exception e)
            {
                Log.Write(true, "@E25.002", $"{caption}: {message}\r\n{e.Message}\r\n'{e.StackTrace}'");
            }
            // A failed dialog counts as not confirmed, so the action guarded by 'Yes' is skipped.
            return false;
        }


        /// <summary> Echo Box 'Yes', 'No' with description return 'true' if 'No' </summary>
        /// <example> if (MB.No(MainWindow.mainWindow, Properties.Resources.%message%, Properties.Resources.%title%))  result = true; </example>
        /// <param name="wnd"> Window Handle </param>
        /// <param name="message"> Message Box Text </param>
        /// <param name="caption"> TitleBox Text </param>
        public static bool No(Window wnd, string message, string caption)
        {
            try
            {
                // No is the default button, so pressing Enter returns true.
                return MessageBox.Show(wnd, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No;
            }
            catch (Exception e)
            {
                Log.Write(true, "@E25.003", $"{caption}: {message}\r\n{e.Message}\r\n'{e.StackTrace}'");
            }
            // A failed dialog also returns false here, which callers read as 'Yes' or no answer,
            // not as 'No'.
            return false;
        }


        /// <summary> Echo Box 'Ok', 'Cancel' with description return 'true' if 'Ok' </summary>
        /// <example> if (MB.OkCancel(MainWindow.mainWindow, Properties.Resources.%message%, Properties.Resources.%title%)) result = true; </example>
        /// <param name="wnd"> Window Handle </param>
        /// <param name="message"> Message Box Text </param>
        /// <param name="caption"> TitleBox Text </param>
        public static bool OkCancel(Window wnd, string message, string caption)
        {
            try
            {
                // Closing the box with Escape or the close button gives Cancel, which returns
                // false.
                return MessageBox.Show(wnd, message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
            }
            catch (Exception e)
            {
                Log.Write(true, "@E25.004", $"{caption}: {message}\r\n{e.Message}\r\n'{e.StackTrace}'");
            }
            // A failed dialog counts as Cancel, so the guarded action does not run.
            return false;
        }


        /// <summary> Echo box 'Ok' with description </summary>
        /// <example> MB.OkWarning(MainWindow.mainWindow, Properties.Resources.%message%, Properties.Resources.%title%); </example>
        /// <param name="wnd"> Window Handle </param>
        /// <param name="message"> Message Box Text </param>
        /// <param name="caption"> TitleBox Text </param>
        public static void OkWarning(Window wnd, string message, string caption)
        {
            // Failures are only logged here; there is no ownerless retry as in OK.
            try
            {
                _ = MessageBox.Show(wnd, message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception e)
            {
                Log.Write(true, "@E25.005", $"{caption}: {message}\r\n{e.Message}\r\n'{e.StackTrace}'");
            }
        }


        /// <summary> Echo Box 'Yes', 'No', 'Cancel' with description </summary>
        /// <example> System.Windows.MessageBoxResult result = MB.YesNoCancel(MainWindow.mainWindow, Properties.Resources.%message%, Properties.Resources.%title%); </example>
        /// <param name="wnd"> Window Handle </param>
        /// <param name="message"> Message Box Text </param>
        /// <param name="caption"> TitleBox Text </param>
        public static MessageBoxResult YesNoCancel(Window wnd, string message, string caption)
        {
            try
            {
                return MessageBox.Show(wnd, message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            }
            catch (Exception e)
            {
                Log.Write(true, "@E25.006", $"{caption}: {message}\r\n{e.Message}\r\n'{e.StackTrace}'");
            }
            // Cancel is returned on failure so callers treat a dialog that never showed as the
            // user backing out.
            return MessageBoxResult.Cancel;
        }

        /// <summary> Class Help Log control </summary> 
        private static readonly ClassLog Log = new ClassLog("MB");
    }
}
