using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using QuasaLor.Core.Agent;

namespace QuasaLor.Platform.Agent;

/// <summary>
/// Reads the machine for the tray panel. Processor load and network rates are changes over time,
/// so each sampler keeps its last counters and a reading has them only from its second sample on.
/// </summary>
public sealed class SystemSampler
{
    private (ulong Idle, ulong Total)? _processor;
    private (long Down, long Up, long At)? _network;

    /// <summary>What can be read at once, without rates: what shows until the first sample lands.</summary>
    public static SystemSnapshot Summary() => Read(null, null, null);

    /// <summary>A reading, with load and rates measured since this sampler's previous one.</summary>
    public SystemSnapshot Sample()
    {
        double? cpu = null, down = null, up = null;

        if (Processor() is { } processor)
        {
            if (_processor is { } before && processor.Total > before.Total)
                cpu = 1 - (double)(processor.Idle - before.Idle) / (processor.Total - before.Total);
            _processor = processor;
        }

        var network = Network();
        var at = Stopwatch.GetTimestamp();
        if (_network is { } last && at > last.At)
        {
            var seconds = (double)(at - last.At) / Stopwatch.Frequency;
            // An adapter that went away makes a counter fall; that is read as no traffic.
            down = Math.Max(0, network.Down - last.Down) / seconds;
            up = Math.Max(0, network.Up - last.Up) / seconds;
        }
        _network = (network.Down, network.Up, at);

        return Read(cpu is { } load ? Math.Clamp(load, 0, 1) : null, down, up);
    }

    private static SystemSnapshot Read(double? cpu, double? down, double? up)
    {
        var memory = new MemoryStatus { Length = (uint)Marshal.SizeOf<MemoryStatus>() };
        var (memoryTotal, memoryUsed) = GlobalMemoryStatusEx(ref memory)
            ? ((long)memory.TotalPhysical, (long)(memory.TotalPhysical - memory.AvailablePhysical))
            : (0L, 0L);

        long diskTotal = 0, diskFree = 0;
        try
        {
            var disk = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory) ?? @"C:\");
            (diskTotal, diskFree) = (disk.TotalSize, disk.TotalFreeSpace);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }

        return new SystemSnapshot(
            TimeSpan.FromMilliseconds(Environment.TickCount64),
            Environment.ProcessorCount,
            cpu,
            memoryUsed,
            memoryTotal,
            diskFree,
            diskTotal,
            down,
            up,
            PowerNow.Battery() is { } battery ? new BatteryState(battery.Level, battery.Charging) : null);
    }

    /// <summary>Idle and total processor time of all cores; total counts kernel and user time, and kernel time holds idle.</summary>
    private static (ulong Idle, ulong Total)? Processor() =>
        GetSystemTimes(out var idle, out var kernel, out var user) ? (idle, kernel + user) : null;

    /// <summary>Bytes received and sent since start by the adapters that are up, loopback and tunnels left out.</summary>
    private static (long Down, long Up) Network()
    {
        long down = 0, up = 0;
        try
        {
            foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up
                    || adapter.NetworkInterfaceType is NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel)
                    continue;
                var statistics = adapter.GetIPStatistics();
                down += statistics.BytesReceived;
                up += statistics.BytesSent;
            }
        }
        catch (NetworkInformationException) { }
        return (down, up);
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/sysinfoapi/ns-sysinfoapi-memorystatusex
    [StructLayout(LayoutKind.Sequential)]
    private struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public ulong TotalPhysical;
        public ulong AvailablePhysical;
        public ulong TotalPageFile;
        public ulong AvailablePageFile;
        public ulong TotalVirtual;
        public ulong AvailableVirtual;
        public ulong AvailableExtendedVirtual;
    }

    [DllImport("kernel32", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);

    /// <summary>The three times come as FILETIME, read here as one 64-bit count of 100 ns each.</summary>
    [DllImport("kernel32", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetSystemTimes(out ulong idle, out ulong kernel, out ulong user);
}
