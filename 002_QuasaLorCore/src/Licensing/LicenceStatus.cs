namespace QuasaLor.Core.Licensing;

/// <summary>
/// The only truths the app may act on.
/// </summary>
public abstract record LicenceStatus
{
    /// <summary>An environment where payment does not exist at all.</summary>
    public sealed record GateOff(string? MaskedKey = null) : LicenceStatus;

    /// <summary>The clock has not started anywhere it matters.</summary>
    public sealed record Unstarted : LicenceStatus;

    public sealed record Trial(int DaysLeft) : LicenceStatus;

    public sealed record Lapsed : LicenceStatus;

    public sealed record Licensed(LicenceReceipt Receipt) : LicenceStatus;

    /// <summary>
    /// The private constructor means only the nested records can derive, so these five states are
    /// the whole set.
    /// </summary>
    private LicenceStatus() { }

    /// <summary>The one question the promise is made of.</summary>
    public bool IsPaid => this is Licensed;

    /// <summary>
    /// GateOff counts as keyed only when it carries a masked key. Unstarted, Trial and Lapsed never
    /// have one.
    /// </summary>
    public bool HasKey => this is Licensed or GateOff { MaskedKey: not null };

    /// <remarks>
    /// For Licensed, whether its receipt includes updates on
    /// <paramref name="date"/>; <see langword="false"/> for Lapsed and
    /// <see langword="true"/> for everything else.
    /// </remarks>
    public bool MayUpdate(DateTimeOffset date) =>
        this is Licensed l
            ? l.Receipt.IncludesUpdates(date)
            : this is not Lapsed;

    public static LicenceStatus FromTrialStart(DateTimeOffset? start, DateTimeOffset now)
    {
        // No recorded start means Unstarted, not Lapsed, so updates stay allowed until a trial
        // actually begins.
        if (start is not { } from) return new Unstarted();
        var window = new TrialWindow(from);
        return window.IsOver(now)
            ? new Lapsed()
            : new Trial(window.DaysLeft(now));
    }
}

/// <summary>
/// When updates may be taken, and which ended update year to announce.
/// </summary>
public static class UpdatePolicy
{
    public static readonly TimeSpan FirstCheck = TimeSpan.FromSeconds(20);

    public static readonly TimeSpan CheckInterval = TimeSpan.FromHours(6);

    /// <summary>
    /// Unstarted, Trial and GateOff always may, Lapsed never may, and Licensed depends on its
    /// receipt for that date.
    /// </summary>
    public static bool MayTake(LicenceStatus status, DateTimeOffset now) =>
        status.MayUpdate(now);

    /// <summary>
    /// The end of the update year to announce. <see langword="null"/>
    /// whenever there is nothing to announce: any status but a licence with
    /// a receipt, a licence still taking updates, or a date already told.
    /// See <see cref="LicenceStatus.Licensed"/>.
    /// </summary>
    public static DateTimeOffset? EndedYearToTell(
        LicenceStatus status,
        DateTimeOffset now,
        DateTimeOffset? told) =>
        status is LicenceStatus.Licensed { Receipt: { } r }
            ? r.UpdatesUntil is { } until && !status.MayUpdate(now) && until != told
              ? until
              : null
            : null;
}
