namespace QuasaLor.Core.Startup;

/// <summary>The passages of the startup list, in the order they are shown.</summary>
public enum StartupSection
{
    LoginItems,
    LaunchTasks,
    Services,
}

/// <summary>What became of a change asked of the startup list.</summary>
public enum StartupChangeOutcome
{
    Done,
    Cancelled,
    Refused,
}

/// <summary>One program Windows starts on its own, as the startup list shows it.</summary>
/// <param name="Id">Stays the same across reads, so a row finds its entry again after a change.</param>
/// <param name="Target">The file the command starts; null when it cannot be told.</param>
/// <param name="Owner">Who made the program; null when nobody is named.</param>
/// <param name="IsOrphan">The program the entry starts is gone.</param>
public sealed record StartupItem(
    string Id,
    string Name,
    string Command,
    string? Target,
    string? Owner,
    StartupSource Source,
    StartupSection Section,
    bool IsOn,
    bool CanToggle,
    bool NeedsAdmin,
    bool IsOrphan);
