using System.Runtime.InteropServices;

namespace QuasaLor.Platform.Agent;

/// <summary>
/// How the machine is powered right now, for the scheduled scan to wait while it runs on battery
/// or while battery saver is on.
/// </summary>
public static class PowerNow
{
    /// <summary>
    /// Unknown readings count as plugged in and saver off, so a machine that cannot tell never
    /// holds its scans back.
    /// </summary>
    public static (bool OnBattery, bool OnLowPower) Read() =>
        Status() is { } status
            ? (status.ACLineStatus == Offline, status.SystemStatusFlag == SaverOn)
            : (false, false);

    /// <summary>The battery's charge and whether it charges; null on a machine without one.</summary>
    internal static (double Level, bool Charging)? Battery()
    {
        if (Status() is not { } status) return null;
        // No battery, or a state it cannot tell, shows no battery at all.
        if ((status.BatteryFlag & NoBattery) != 0 || status.BatteryFlag == Unknown || status.BatteryLifePercent > 100)
            return null;
        return (status.BatteryLifePercent / 100.0, (status.BatteryFlag & Charging) != 0);
    }

    private static SystemPowerStatus? Status() =>
        GetSystemPowerStatus(out var status) ? status : null;

    private const byte Offline = 0;
    private const byte SaverOn = 1;
    private const byte Charging = 8;
    private const byte NoBattery = 128;
    private const byte Unknown = 255;

    // https://learn.microsoft.com/en-us/windows/win32/api/winbase/ns-winbase-system_power_status
    [StructLayout(LayoutKind.Sequential)]
    private struct SystemPowerStatus
    {
        public byte ACLineStatus;
        public byte BatteryFlag;
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public uint BatteryLifeTime;
        public uint BatteryFullLifeTime;
    }

    [DllImport("kernel32", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetSystemPowerStatus(out SystemPowerStatus status);
}
