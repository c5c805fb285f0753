using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Disks;

/// <summary>
/// The drives mounted on this machine, with what kind each one is.
/// </summary>
public static class Volumes
{
    /// <summary>
    /// One bit per drive letter in use, A in bit 0: cheap enough to compare every few seconds and
    /// read the drives again only when it changes.
    /// </summary>
    public static uint MountedLetters() => GetLogicalDrives();

    /// <summary>
    /// Every drive that is ready, in letter order. A drive with no medium, or one that goes away
    /// while it is read, is left out.
    /// </summary>
    public static IReadOnlyList<VolumeInfo> Read()
    {
        var system = Path.GetPathRoot(Environment.SystemDirectory);
        var volumes = new List<VolumeInfo>();
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                if (!drive.IsReady) continue;
                var root = drive.Name;
                // Network drives are not asked about their flags or their device.
                var facts = drive.DriveType == DriveType.Network ? null : SystemFacts.Volume(root);
                if (Kind(drive, facts, string.Equals(root, system, StringComparison.OrdinalIgnoreCase)) is not { } kind)
                    continue;
                volumes.Add(new VolumeInfo(root, drive.VolumeLabel, kind, drive.TotalSize, drive.TotalFreeSpace,
                    facts?.IsReadOnly ?? false));
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        return volumes;
    }

    /// <summary>
    /// A mounted image (ISO or VHD) is a disk image whatever type Windows gives its drive; a fixed
    /// disk on USB, FireWire or a card slot is external. Null for a drive with no root.
    /// </summary>
    private static VolumeKind? Kind(DriveInfo drive, VolumeFacts? facts, bool isSystem)
    {
        if (drive.DriveType == DriveType.Network) return VolumeKind.Network;
        if (isSystem) return VolumeKind.System;
        if (facts?.IsVirtualDisk == true) return VolumeKind.DiskImage;
        return drive.DriveType switch
        {
            DriveType.Removable or DriveType.CDRom => VolumeKind.Removable,
            DriveType.Fixed => SystemFacts.BusType(drive.Name) is BusUsb or Bus1394 or BusSd or BusMmc
                ? VolumeKind.External : VolumeKind.Fixed,
            DriveType.Ram => VolumeKind.Fixed,
            _ => null,
        };
    }

    private const int Bus1394 = 0x04, BusUsb = 0x07, BusSd = 0x0C, BusMmc = 0x0D;

    [DllImport("kernel32")]
    private static extern uint GetLogicalDrives();

    [DllImport("kernel32", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool DeviceIoControl(SafeFileHandle device, uint code,
        byte[]? input, uint inputLength, [Out] byte[]? output, uint outputLength,
        out uint returned, nint overlapped);
}
