namespace QuasaLor.Core.Schedule;

/// <summary>The part of a day a scheduled scan is held to, by the clock of the user.</summary>
public static class ScanPeriods
{
    /// <summary>
    /// Any value other than Morning and Afternoon, including one not defined, starts at 19.
    /// </summary>
    public static int StartHour(this ScanPeriod period) => period switch
    {
        ScanPeriod.Morning => 8,
        ScanPeriod.Afternoon => 13,
        _ => 19,
    };
}

/// <summary>The part of the day a scheduled scan runs in.</summary>
public enum ScanPeriod
{
    Morning,
    Afternoon,
    Evening,
}
