/*
 * Configures a WPF application at startup and logs the exceptions that reach it unhandled.
 * OnStartup sets process DPI awareness by OS version, switches the thread cultures to the
 * invariant culture, installs the exception handlers, starts App Center analytics and crash
 * reporting outside debug mode, and sets the default FrameworkElement language from the current
 * culture. SetupExceptionHandling routes both AppDomain and dispatcher exceptions to
 * LogUnhandledException, and priorExceptionMessage is shared state that suppresses repeated
 * dispatcher messages. LogUnhandledException skips closed-file errors and writes the message, the
 * stack trace and any inner exception to the log.
 */
using Log = Shoreline_Tracer_Library.ClassLog;
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Reflection;
using Shoreline_Tracer_Library;
using MB = Shoreline_Tracer_Library.MB;

namespace Shoreline_Tracer {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application {

        /// <summary>
        /// Holds the message of the last dispatcher exception that was logged, so only a change of
        /// message is logged again; for the messages A, A, B, A, the log gets A, B, A.
        /// </summary>
        private string priorExceptionMessage = "";
        /// <summary>
        /// This logger, named "App", is the one LogUnhandledException writes through; the
        /// dispatcher handler below creates its own logger under another name.
        /// </summary>
        private readonly Log Log = new Log("App");

        /// <summary>
        /// Log an unhandled dispatcher exception and inform the user
        /// </summary>
        private void App_DispatcherUnhandledException(object c, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            // A closed-file message gets an extra box tagged [1], and then falls through to the
            // same logging and generic box as every other exception.
            if(e.Exception.Message.Contains("Cannot access a closed file")) {
                MB.OK(System.Windows.Application.Current.MainWindow, $"UNHANDLED EXCEPTION[1]\r\n" +
                  $": {e.Exception.Message}", "CHKPNT APP");
            }

            ClassLog log = new ClassLog("App.Application");
            Exception exception = e.Exception;
            log.Write("The Shoreline Trace encountered an unexpected error and needed to shut down.");
            log.Write("The error is automatically reported to the Microsoft App Center.");
            // Without an inner exception only the outer message and trace are written under
            // @E00.001; otherwise the inner message and trace are appended and the code is
            // @E00.002.
            if (exception.InnerException == null) {
                log.Write(true, "@E00.001", $"App_DispatcherUnhandledException: {exception.Message}" +
                  $"\r\n{exception.StackTrace}");
            }
            else {
                Exception innerException = (Exception)exception.InnerException;
                log.Write(true, "@E00.002", $"App_DispatcherUnhandledException: {exception.Message}" +
                  $"\r\n{exception.StackTrace}" +
                  $"\r\n{innerException.Message}" +
                  $"\r\n{innerException.StackTrace}");
            }
            // Showing the box is wrapped so that any failure while displaying it is swallowed
            // instead of being thrown from inside the exception handler.
            try {
                MB.OK(System.Windows.Application.Current.MainWindow, "An un-expected error occurred",
                    "This error is automatically reported to the Microsoft App Center.\r\n\r\n" +
                        "To prevent corruption of your settings, the application will shut down.");
            }
            catch {
                //do nothing
            }
        }// DispatcherUnhandledException

        /// <summary>
        /// Set DPI awareness, culture, exception handling and App Center at startup
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            // Read once before the try, so the catch block at the end can decide whether to send
            // the failure to App Center.
            bool isDebugMode = ClassGlobal.IsDebugMode();
            try {
                // There are three tiers: 10.0.15063 or later uses a system-aware DPI context, 6.3
                // up to that uses per-monitor awareness, and anything older uses the basic call;
                // for example, 10.0.14393 takes the middle branch.
                if (Environment.OSVersion.Version >= new Version(6, 3, 0))
                {
                    if (Environment.OSVersion.Version >= new Version(10, 0, 15063))
                        NativeMethods.SetProcessDpiAwarenessContext(NativeMethods.DPI_AWARENESS_CONTEXT.DPI_AWARENESS_CONTEXT_SYSTEM_AWARE);
                    else
                        _ = NativeMethods.SetProcessDpiAwareness(NativeMethods.PROCESS_DPI_AWARENESS.Process_Per_Monitor_DPI_Aware);
                }
                else
                    _ = NativeMethods.SetProcessDPIAware();


                // DPI awareness is set ahead of the base startup.
                base.OnStartup(e);

                //reset language to guarantee consistency
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-001");
                System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

                // The handlers are installed before App Center starts, so exceptions raised from
                // here on reach LogUnhandledException.
                SetupExceptionHandling();
                if (!isDebugMode) {
                    try {
                        //             App Center not configured when occurs
                        //             https://github.com/microsoft/appcenter-sdk-dotnet/issues/645
                        if(!Microsoft.AppCenter.AppCenter.Configured) {
                             Microsoft.AppCenter.AppCenter.Start(
                              "YOUR-APP-CENTER-SECRET",
                                  typeof(Microsoft.AppCenter.Analytics.Analytics)
                                  , typeof(Microsoft.AppCenter.Crashes.Crashes));
                            }
                    }
                    catch (Exception e5) {
                        // A failure to start App Center is reported and swallowed, so the rest of
                        // startup still runs.
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e5);
                    }
                }

                // This reads CurrentCulture, so it must stay after the culture assignments above.
                System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(System.Windows.FrameworkElement),
                new System.Windows.FrameworkPropertyMetadata(
                System.Windows.Markup.XmlLanguage.GetLanguage(
                System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch(Exception ex) {
                // Any startup exception is swallowed; it is only sent to App Center outside debug
                // mode.
                if (!isDebugMode)
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

            }
        }

        /// <summary>
        /// Get all unhandled exceptions for any thread and log the exception
        /// Do not shut down the Tracer application!
        /// </summary>
        private void SetupExceptionHandling() {
            // AppDomain exceptions are only logged here and are not marked handled, unlike the
            // dispatcher ones below.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                LogUnhandledException(
                    (Exception)e.ExceptionObject,
                    "AppDomain.CurrentDomain.UnhandledException");

            DispatcherUnhandledException += (s, e) => {
                if (e.Exception.Message != priorExceptionMessage) {
                    LogUnhandledException(
                        e.Exception, "Application.Current.DispatcherUnhandledException");
                    priorExceptionMessage = e.Exception.Message;
                }
                // Handled is set for every dispatcher exception, including the repeats that were
                // not logged, so the UI thread keeps running.
                e.Handled = true;
            };

        }//SetupExceptionHandling

        /// <summary>
        /// Report unhandled exceptions
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="source"></param>
        private void LogUnhandledException(Exception exception, string source) {
            // Closed-file errors return at once and write nothing to the log.
            if(exception.Message.Contains("Cannot access a closed file")) {
                return;
            }
            // The flag stays true unless every write succeeds; in that case the finally block
            // writes the original exception again under @E00.006, after the catch has logged the
            // failure under @E00.005.
            bool writeException = true;
            try {
                AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
                // The source argument, the assembly name and the version are put in front of the
                // message, so each entry shows which handler caught it.
                string errorMessage = $"Unhandled exception in '{source}' {assemblyName.Name}" +
                  $" v{assemblyName.Version}";
                Log.Write(true, "@E00.003", $"{errorMessage}" +
                  $": {exception.Message}\r\n{exception.StackTrace}");
                if(exception.InnerException != null) {
                    Log.Write(true, "@E00.004",
                        $"{exception.InnerException.Message}\r\n{exception.InnerException.StackTrace}");
                }
                if(exception.InnerException != null) {
                    Log.Write($"{exception.InnerException.Message}" +
                        $"\r\n{exception.InnerException.StackTrace}");
                }
                writeException = false;
        }
            catch(Exception e) {
                Log.Write(true, "@E00.005",
                    $"Exception in LogUnhandledException: {e.Message}" +
                    $"\r\n{e.StackTrace}");
                if(e.InnerException != null) {
                    Log.Write($"{e.InnerException.Message}" +
                        $"\r\n{e.InnerException.StackTrace}");
                }
            }
            finally {
                if(writeException) {
                    Log.Write(true, "@E00.006",
                        $"Exception in LogUnhandledException: {exception.Message}" +
                        $"\r\n{exception.StackTrace}");
                    if(exception.InnerException != null) {
                        Log.Write($"{exception.InnerException.Message}" +
                            $"\r\n{exception.InnerException.StackTrace}");
                    }
                }
            }
        }//LogUnhandledException

    }
}//namespace
