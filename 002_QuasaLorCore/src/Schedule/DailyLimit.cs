namespace QuasaLor.Core.Schedule;

/// <summary>
/// The ceiling on how often a check is put to the machine, whether that is the daily
/// clean or the check into what the other programs on it are at.
/// </summary>
public static class DailyLimit
{
    /// <summary>
    /// A day is the same whether the record is behind or ahead of the clock, so a clock put back by
    /// an hour does not trigger a check.
    /// </summary>
    public static readonly TimeSpan Interval = TimeSpan.FromDays(1);

    /// <summary>
    /// True when no check has run yet, the last one is a day behind, or what is recorded
    /// is ahead of this instant, which happens when the clock has been put back and means
    /// the record cannot be trusted rather than that a check is pending.
    /// </summary>
    public static bool IsDue(DateTimeOffset? lastRun, DateTimeOffset now)
    {
        if (lastRun is not { } last)
        {
            return true;
        }

        var elapsed = now - last;

        // With last one hour ahead of now, elapsed is minus one hour, neither bound is met, and
        // the check stays not due.
        return elapsed >= Interval || elapsed <= -Interval;
    }
}
