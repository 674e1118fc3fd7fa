using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows.Media.TextFormatting;
using EnvDTE;
using Process = System.Diagnostics.Process;

using static Shoreline_Tracer_Library.ClassGlobal;
using static Shoreline_Tracer_Library.NativeMethods;


#nullable enable


namespace Shoreline_Tracer.Classes
{
    public class ClassDebugger
    {

        /// <summary>
        /// Searches the running object table for a Visual Studio automation object whose display
        /// name ends in the given process id. On no match it returns false and instance is null
        /// despite the non-nullable out type.
        /// </summary>
        private static bool TryGetVsInstance(int processId, out _DTE instance)
        {
            IntPtr numberFetched = IntPtr.Zero;
            IMoniker[] monikers = new IMoniker[1];

            IRunningObjectTable runningObjectTable;
            _ = GetRunningObjectTable(0, out runningObjectTable);
            // Enumerates every registered COM object in this session, not just Visual Studio ones,
            // so the loop may visit many unrelated monikers.
            runningObjectTable.EnumRunning(out IEnumMoniker monikerEnumerator);
            monikerEnumerator.Reset();

            // Next returns 0 (S_OK) only while an item was fetched; any other code ends the
            // enumeration. numberFetched is zero, so the fetched count is not reported.
            while (monikerEnumerator.Next(1, monikers, numberFetched) == 0)
            {
                // Any moniker that fails to bind, has no name, or whose name lacks a numeric part
                // after ':' is skipped rather than ending the search.
                try
                {
                    IBindCtx bindContext;
                    _ = CreateBindCtx(0, out bindContext);

                    string displayName;
                    monikers[0].GetDisplayName(bindContext, null, out displayName);

                    runningObjectTable.GetObject(monikers[0], out object o);

                    // Display names are expected in the form "!VisualStudio...:<pid>"; for example
                    // "!VisualStudio.DTE.17.0:4812" matches process 4812. The type check and
                    // prefix come before the split, so unrelated names never reach int.Parse.
                    if (o is _DTE _instance && displayName.StartsWith("!VisualStudio") && int.Parse(displayName.Split(':')[1]) == processId)
                    {
                        instance = _instance;
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            instance = null;
            return false;
        }

        /// <summary>
        /// Returns the running processes whose name contains "devenv", ignoring case. The query is
        /// deferred, so the name filter runs when the caller enumerates.
        /// </summary>
        private static IEnumerable<Process> GetVisualStudioProcesses()
        {
            Process[]? processes = null;

            try
            {
                processes = Process.GetProcesses();
            }
            catch (Exception ex)
            {
                throw new Exception("ClassDebugger.GetVisualStudioProcesses " + ex.Message);
            }

            // Process.GetProcesses returns an array rather than null, so this branch guards only
            // against an unexpected null.
            if (processes == null)
            {
                throw new Exception("ClassDebugger.GetVisualStudioProcesses() returned zero processes.");
            }

            return from o in processes where o.ProcessName.Contains("devenv", StringComparison.InvariantCultureIgnoreCase) select o;
        }

        /// <summary>
        /// Attaches the debugger of the given Visual Studio instance to attachToProcess. Failures
        /// are thrown to the caller through the returned task.
        /// </summary>
        public static async System.Threading.Tasks.Task AttachVisualStudioToProcess(Process visualStudioProcess, Process attachToProcess)
        {
            // Holds the last caught exception between the catch block and the retry check below.
            object oNull = new(); // Placeholder object to make compiler happy.

            // Find the process, and connect the debugger using TryGetVsInstance.

            if (TryGetVsInstance(visualStudioProcess.Id, out _DTE visualStudioInstance))
            {
                EnvDTE.Process? processToAttach = null;
                EnvDTE.Processes processesDTE;

                try
                {
                    // The process list is read once here, and the search loop below reuses this
                    // same collection on every attempt.
                    processesDTE = visualStudioInstance.Debugger.LocalProcesses; // This statement occassionally (rarely) results in a COM Exception indicating that a call<T|F> was rejected by the callee.  This seems to be caused by a race condition, but has not yet been resolved.
                }
                catch (ThreadAbortException ex)
                {
                    throw new Exception($"Attach debugger to process[1]: {attachToProcess.ProcessName} {attachToProcess.Id} {ex.Message}");
                }
                catch (Exception ex)
                {
                    throw new Exception($"Attach debugger to process[2]: {attachToProcess.ProcessName} {attachToProcess.Id} {ex.Message}");
                }

                // Try 10 times to find a process with a matching ProcessID.

                // Find the process and attempt to attach the Visual Studio debugger to the process.

                for (int i = 0; i < 10; i++)
                {
                    // stage 1 means this attempt failed with a non-COM exception and should be
                    // retried after a delay.
                    int stage = 0;

                    try
                    {
                        // An empty list throws inside the try, so it is handled as a retryable
                        // failure rather than ending the method at once.
                        if (processesDTE == null || processesDTE.Count == 0)
                        {
                            throw new Exception("Attach debugger to process[3]: No processes are running on this device.");
                        }

                        foreach (EnvDTE.Process processDTE in processesDTE)
                        {
                            // Get the debugger process from the LocalProcesses list.

                            try
                            {
                                if (processDTE.ProcessID == attachToProcess.Id)
                                {
                                    processToAttach = processDTE;
                                    // This break leaves only the foreach; the outer loop keeps
                                    // running its remaining attempts even after a match, and later
                                    // attempts may overwrite processToAttach.
                                    break;
                                }
                            }
                            catch (COMException) // This seems to solve the problem of a call<T|F> being rejected by the callee.
                            {
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    catch (COMException) // This seems to solve the problem of a call<T|F> being rejected by the callee.
                    {
                    }
                    catch (ThreadAbortException ex)
                    {
                        throw new Exception($"Attach debugger to process[4]: {attachToProcess.ProcessName} {attachToProcess.Id} {ex.Message}");
                    }
                    catch (Exception ex)
                    {
                        oNull = ex;
                        stage = 1;
                    }

                    if (stage == 1)
                    {
                        Exception ex = (Exception)oNull;

                        // On the tenth failed attempt the last exception is rethrown with context
                        // instead of waiting again.
                        if (i == 9)
                        {
                            throw new Exception($"Attach debugger to process[5]: {attachToProcess.ProcessName} {attachToProcess.Id} {ex.Message}");
                        }

                        await Delay( "@D05.001", 1000 );
                    }
                }

                // Fail if a DTE process wasn't found.

                if (processToAttach == null)
                {
                    throw new InvalidOperationException($"Attach debugger to process[6]: Visual Studio cannot find the process '{attachToProcess.ProcessName}' '{attachToProcess.Id}'");
                }

                // Attach to the process.

                for (int i = 0; i < 10; i++)
                {
                    int stage = 0;

                    try
                    {
                        processToAttach.Attach();
                    }
                    catch (Exception ex)
                    {
                        oNull = ex;
                        stage = 1;
                    }

                    if ( stage == 1 )
                    {
                        Exception ex = (Exception)oNull;

                        if (i == 9)
                        {
                            throw new Exception($"Attach debugger to process[7]: {processToAttach.Name} {processToAttach.ProcessID} {ex.Message}");
                        }

                        // Matching is done on the message text, so a rejection reported without
                        // this code in its message is not retried.
                        if (ex.Message.Contains("RPC_E_CALL_REJECTED", StringComparison.InvariantCultureIgnoreCase))
                        {
                            await Delay( "@D05.002", 1000 );
                        }
                        else
                        {
                            throw new Exception($"Attach debugger to process[8]: {processToAttach.Name} {processToAttach.ProcessID} {ex.Message}");
                        }
                    }
                    else
                    {
                        // A successful attach ends the retry loop.
                        break;
                    }
                }
            }
            else
            {
                throw new Exception("Attach debugger to process[9]: TryGetVisualStudioInstance instance not found.");
            }
        }

        /// <summary>
        /// Returns the Visual Studio process for the first name in the list that is found open, so
        /// list order sets priority. An empty list returns null.
        /// </summary>
        public static Process? GetVisualStudioForSolutions(List<string> solutionNames)
        {
            foreach (string solutionName in solutionNames)
            {
                Process? process = GetVisualStudioForSolution(solutionName);

                if (process != null)
                {
                    return process;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the full solution path open in the given instance, or null if no automation
        /// object is found or the query fails.
        /// </summary>
        public static string? GetSolutionForVisualStudio(Process visualStudioProcess)
        {
            if (TryGetVsInstance(visualStudioProcess.Id, out _DTE visualStudioInstance))
            {
                try
                {
                    return visualStudioInstance.Solution.FullName;
                }
                catch (COMException) // This seems to solve the problem of a call<T|F> being rejected by the callee..
                {
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for the process among each Visual Studio instance's debugged processes; failures
        /// on one instance skip only that instance.
        /// </summary>
        public static Process? GetAttachedVisualStudio(Process applicationProcess)
        {
            // Get the Visual Studio process that the specified process is attached to.

            foreach (Process visualStudioProcess in GetVisualStudioProcesses())
            {
                if (TryGetVsInstance(visualStudioProcess.Id, out _DTE visualStudioInstance))
                {
                    try
                    {
                        // Each DebuggedProcesses item is an automation process; a match on its
                        // process id returns the Visual Studio process that is debugging it.
                        foreach (EnvDTE.Process trackedProcess in visualStudioInstance.Debugger.DebuggedProcesses)
                        {
                            if (trackedProcess.ProcessID == applicationProcess.Id)
                            {
                                return visualStudioProcess;
                            }
                        }
                    }
                    catch (COMException) // This seems to solve the problem of a call<T|F> being rejected by the callee..
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }

        public static Process? GetVisualStudioForSolution(string solutionName)
        {
            // Get the Visual Studio process that is opened with the specified solution.

            foreach (Process process in GetVisualStudioProcesses())
            {
                if (TryGetVsInstance(process.Id, out _DTE dteObject))
                {
                    try
                    {
                        // Compares only the file name of the solution, not its folder, so two
                        // instances with same-named solutions match the first one enumerated.
                        if (string.Compare(Path.GetFileName(dteObject.Solution.FullName), solutionName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return process;
                        }
                    }
                    catch (COMException) // This seems to solve the problem of a call<T|F> being rejected by the callee..
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return null;
        }
    }
}
