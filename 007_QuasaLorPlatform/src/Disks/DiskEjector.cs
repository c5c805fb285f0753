using System.IO;
using System.Runtime.InteropServices;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Disks;

/// <summary>How an eject ended.</summary>
public enum EjectOutcome
{
    /// <summary>The drive let go; it can be unplugged.</summary>
    Ejected,
    /// <summary>Something still has files open on it.</summary>
    InUse,
    /// <summary>Windows would not eject it for another reason.</summary>
    Failed,
}

/// <summary>
/// Disconnects a drive the way Windows does before it is unplugged: a network drive is
/// disconnected; a local one is locked, so nothing else is writing to it, taken off its file
/// system, and its medium ejected.
/// </summary>
public static class DiskEjector
{
    /// <summary>How many times the lock is tried, and how long apart, while the last writes settle.</summary>
    private const int LockTries = 10;
    private const int MillisecondsBetweenTries = 300;

    /// <param name="root">The drive's root, as <c>E:\</c>.</param>
    public static EjectOutcome Eject(string root)
    {
        var letter = root.TrimEnd('\\');
        if (new DriveInfo(root).DriveType == DriveType.Network)
        {
            // Open files are not forced closed: the drive stays until they are.
            return WNetCancelConnection2W(letter, 0, false) switch
            {
                0 => EjectOutcome.Ejected,
                ErrorOpenFiles or ErrorDeviceInUse => EjectOutcome.InUse,
                _ => EjectOutcome.Failed,
            };
        }

        using var volume = Native.CreateFileW(@"\\.\" + letter, GenericRead | GenericWrite,
            Native.Share.Read | Native.Share.Write, 0, Native.OpenExisting, 0, 0);
        if (volume.IsInvalid)
        {
            return EjectOutcome.Failed;
        }

        // The lock is refused while any file on the drive is open.
        var locked = false;
        for (var attempt = 0; attempt < LockTries && !locked; attempt++)
        {
            if (attempt > 0) Thread.Sleep(MillisecondsBetweenTries);
            locked = Control(volume, FsctlLockVolume, null);
        }
        if (!locked)
        {
            return Marshal.GetLastPInvokeError() is ErrorAccessDenied or ErrorSharingViolation ? EjectOutcome.InUse : EjectOutcome.Failed;
        }

        // Dismounting writes everything out; the medium may then be allowed out and ejected.
        if (!Control(volume, FsctlDismountVolume, null)
            || !Control(volume, IoctlStorageMediaRemoval, [0])
            || !Control(volume, IoctlStorageEjectMedia, null))
        {
            return EjectOutcome.Failed;
        }
        return EjectOutcome.Ejected;
    }

    private static bool Control(Microsoft.Win32.SafeHandles.SafeFileHandle volume, uint code, byte[]? input) =>
        Volumes.DeviceIoControl(volume, code, input, (uint)(input?.Length ?? 0), null, 0, out _, 0);

    private const uint GenericRead = 0x80000000, GenericWrite = 0x40000000;
    private const uint FsctlLockVolume = 0x00090018, FsctlDismountVolume = 0x00090020;
    private const uint IoctlStorageMediaRemoval = 0x002D4804, IoctlStorageEjectMedia = 0x002D4808;
    private const int ErrorAccessDenied = 5, ErrorSharingViolation = 32, ErrorOpenFiles = 2401, ErrorDeviceInUse = 2404;

    [DllImport("mpr", CharSet = CharSet.Unicode)]
    private static extern int WNetCancelConnection2W(string name, uint flags, [MarshalAs(UnmanagedType.Bool)] bool force);
}
