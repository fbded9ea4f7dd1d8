using Thunderbolt5DockChromaCustomerFWU.Services;

namespace Thunderbolt5DockChromaCustomerFWU.Core;

public static class PrepareFlowHelper
{
    /// <summary>
    /// Closes the companion apps, which talk to the dock, before the dock is read and flashed.
    /// </summary>
    public static void PrepareEnvironment() => IxtelinProcessHelper.ShutdownRunningIxtelinApps();
}
