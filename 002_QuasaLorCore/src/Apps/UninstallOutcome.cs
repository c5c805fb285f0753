namespace QuasaLor.Core.Apps;

/// <summary>What an uninstall run ended with, judged by whether the program is still listed.</summary>
public enum UninstallOutcome
{
    /// <summary>Nothing was started: a blocker, no command, or a program file that is not there.</summary>
    CouldNotStart,
    /// <summary>The wait was abandoned before the program left the list.</summary>
    Stopped,
    /// <summary>The removal ran and the program is still listed.</summary>
    StillInstalled,
    /// <summary>The program is no longer listed.</summary>
    Removed,
    /// <summary>The Windows UAC window was declined.</summary>
    Declined,
    /// <summary>The rehearsal ran: nothing was removed.</summary>
    Rehearsed,
}
