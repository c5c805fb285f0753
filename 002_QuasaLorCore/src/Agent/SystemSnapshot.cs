namespace QuasaLor.Core.Agent;

/// <summary>
/// One reading of the machine for the tray panel. The rates are per second and need two
/// readings, so a first reading, or a summary, carries null for them and for the processor.
/// </summary>
public sealed record SystemSnapshot(
    TimeSpan Uptime,
    int Cores,
    double? Cpu,
    long MemoryUsed,
    long MemoryTotal,
    long DiskFree,
    long DiskTotal,
    double? Down,
    double? Up,
    BatteryState? Battery)
{
    /// <summary>The used part of memory, from 0 to 1; null when the total is unknown.</summary>
    public double? MemoryFraction => MemoryTotal > 0 ? (double)MemoryUsed / MemoryTotal : null;

    /// <summary>The used part of the system drive, from 0 to 1; zero when the total is unknown.</summary>
    public double DiskUsedFraction => DiskTotal > 0 ? (double)Math.Max(0, DiskTotal - DiskFree) / DiskTotal : 0;
}

/// <summary>The battery's charge, from 0 to 1, and whether it is charging now.</summary>
public sealed record BatteryState(double Level, bool Charging);
