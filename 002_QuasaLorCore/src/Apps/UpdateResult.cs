namespace QuasaLor.Core.Apps;

/// <summary>How one package update ended.</summary>
public enum UpdateResult
{
    Updated,
    /// <summary>Updated, but the new version needs a restart to finish.</summary>
    Restart,
    /// <summary>The installer could not be downloaded.</summary>
    Failed,
    /// <summary>No installer or update applies to this PC.</summary>
    Unsupported,
    /// <summary>The package's agreements were not accepted.</summary>
    NeedsAgreements,
    /// <summary>A policy on this PC blocks it.</summary>
    Blocked,
    /// <summary>Anything else that went wrong.</summary>
    Failure,
    /// <summary>The rehearsal ran: nothing was installed.</summary>
    Rehearsal,
}

/// <summary>Where one package's update has got to.</summary>
public enum UpdateStage
{
    /// <summary>Waiting for another install to finish.</summary>
    Queued,
    Downloading,
    Installing,
}
