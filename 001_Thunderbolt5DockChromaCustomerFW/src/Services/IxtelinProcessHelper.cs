/*
 * Closes every other running process whose name contains one of the hint strings, ignoring case:
 * it asks the process to close its main window, waits up to 1.5 seconds, then kills it if it is
 * still running. Any failure on one process is skipped.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace Thunderbolt5DockChromaCustomerFWU.Services;

public static class IxtelinProcessHelper
{
    private static readonly string[] ProcessNameHints =
    {
        "IxtelinAppEngine",
        "Ixtelin Synapse",
        "IxtelinSynapse",
        "Ixtelin Central",
        "IxtelinCentral",
        "RzSDKServer",
        "RzChromaStreamServer"
    };

    public static void ShutdownRunningIxtelinApps()
    {
        foreach (var process in Process.GetProcesses())
        {
            try
            {
                var name = process.ProcessName ?? string.Empty;
                if (!ProcessNameHints.Any(hint => name.IndexOf(hint, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    continue;
                }

                // The current process is skipped even if its own name matches a hint.
                if (process.Id == Process.GetCurrentProcess().Id)
                {
                    continue;
                }

                if (process.HasExited)
                {
                    continue;
                }

                process.CloseMainWindow();
                if (!process.WaitForExit(1500))
                {
                    process.Kill();
                }
            }
            catch
            {
                // best-effort shutdown
            }
            finally
            {
                // Every handle returned by GetProcesses is disposed, matching or not.
                process.Dispose();
            }
        }
    }
}
