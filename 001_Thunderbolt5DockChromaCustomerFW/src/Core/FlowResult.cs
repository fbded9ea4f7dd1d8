namespace Thunderbolt5DockChromaCustomerFWU.Core;

/// <summary>
/// How the update ended, handed to the Complete or Failed window.
/// </summary>
public sealed class FlowResult
{
    public FlowOutcome Outcome { get; init; }

    public string? DetailMessage { get; init; }
}

public enum FlowOutcome
{
    Succeeded,
    Failed
}
