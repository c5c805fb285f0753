/*
 * Describes tune-up tasks, each keyed by an enum identifier.
 */
namespace QuasaLor.Core.TuneUp;

public sealed record TuneUpTask(
    TuneUpTaskId Id,
    string Text,
    bool NeedsAdmin,
    int EstimateSeconds)
{
    /// <summary>
    /// The enum formats by name, so Dns gives tune-Dns and renaming a member changes the action.
    /// </summary>
    public string HelperAction => $"tune-{Id}";
}

/// <summary>The tune-up tasks, stored by name.</summary>
public enum TuneUpTaskId
{
    Dns,
    Icons,
    Search,
    Components,
    Defrag,
    CheckDisk,
}
