namespace QuasaLor.Core.Cleaning;

/// <summary>Where removed items go: the Recycle Bin first, as the settings' default, or away for good.</summary>
public enum RemovalMode
{
    Recycle,
    Delete,
}

/// <summary>What became of one item a cleanup removed.</summary>
public enum RemovalOutcome
{
    ToRecycleBin,
    RemovedForGood,
    AlreadyGone,
}

/// <summary>Why an item could not be removed.</summary>
public enum RemovalFailureKind
{
    Other,
    Refused,
    SafetyRefusal,
    HeldOpen,
    Locked,
    NoPermission,
    WouldLeaveForGood,
    CannotBeStoredInRecycleBin,
}

/// <summary>The folders a junk rule is anchored at, resolved on the machine by SystemFacts.Root.</summary>
public enum KnownRoot
{
    Temp,
    UserProfile,
    LocalAppData,
    RoamingAppData,
    LocalLowAppData,
    Downloads,
}

/// <summary>Why a stale worktree was kept rather than removed.</summary>
public enum WorktreeKeptReason
{
    Uncommitted,
    Unmerged,
    Locked,
    InUse,
    Active,
    NestedRepository,
    Unattributed,
}
