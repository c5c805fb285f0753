namespace QuasaLor.Core.Licensing;

/// The plan, collapsed to the decisions every surface makes.
///
/// A new status has to be classified here before it reaches the UI, so the clients cannot disagree
/// about whether a device may still clean.
public readonly record struct Entitlement
{
    /// <summary>
    /// The default struct is Full, so an uninitialized Entitlement allows cleaning with no warning.
    /// </summary>
    public static readonly Entitlement Full = default;
    public static readonly Entitlement ReadOnly = new(EntitlementKind.ReadOnly, null);

    /// The last days of a trial get an inline notice.
    public const int WarningDays = 3;

    private Entitlement(EntitlementKind kind, int? daysLeft)
    {
        Kind = kind;
        DaysLeft = daysLeft;
    }

    public EntitlementKind Kind { get; }

    public int? DaysLeft { get; }

    public static Entitlement Expiring(int daysLeft) => new(EntitlementKind.Expiring, daysLeft);

    public static Entitlement Of(LicenceStatus status) => status switch
    {
        LicenceStatus.Trial trial when trial.DaysLeft <= WarningDays => Expiring(trial.DaysLeft),
        LicenceStatus.Lapsed => ReadOnly,
        _ => Full,
    };

    /// Whether cleaning is still allowed.
    public bool IsLive => Kind != EntitlementKind.ReadOnly;

    /// Whether the banner is allowed to warn about days left.
    public bool WarnsAboutTrial => Kind != EntitlementKind.Full;
}

/// <summary>Full is the default, so an uninitialized entitlement allows cleaning.</summary>
public enum EntitlementKind
{
    Full,
    Expiring,
    ReadOnly,
}
