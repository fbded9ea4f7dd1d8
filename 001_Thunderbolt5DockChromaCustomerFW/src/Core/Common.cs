using System.ComponentModel;
using System.Diagnostics;

namespace Thunderbolt5DockChromaCustomerFWU.Core;

public static class Common
{
    /// <summary>
    /// Starts Ixtelin Synapse, the dock's companion app, through the shell; nothing happens when
    /// it is not installed.
    /// </summary>
    public static void RunAnne()
    {
        try
        {
            Process.Start(new ProcessStartInfo("IxtelinSynapse.exe") { UseShellExecute = true })?.Dispose();
        }
        catch (Win32Exception)
        {
            // Ixtelin Synapse is not installed.
        }
    }
}
