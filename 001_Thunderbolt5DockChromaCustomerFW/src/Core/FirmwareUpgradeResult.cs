namespace Thunderbolt5DockChromaCustomerFWU.Core;

/// <summary>
/// ErrorMessage is the update tool's own error text when Success is false.
/// </summary>
public sealed class FirmwareUpgradeResult
{
    public bool Success { get; init; }

    public string? ErrorMessage { get; init; }
}
