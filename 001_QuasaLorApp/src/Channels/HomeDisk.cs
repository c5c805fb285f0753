/*
 * Reports free and total space on the volume holding the Windows system directory, and builds a
 * localized reading from the number of ready removable drives. If the drive cannot be read, Read
 * returns the system name with zero sizes, so UsedFraction becomes 0.
 */
using System;
using System.Linq;
using System.IO;
using QuasaLor.Core.Localization;

namespace QuasaLor.App.Channels;

internal sealed record HomeDisk(string Name, long Free, long Total)
{
    /// <summary>
    /// A zero Total would divide by zero. Free 25 and Total 100 give 0.75.
    /// </summary>
    public double UsedFraction => Total <= 0 ? 0 : Math.Clamp(1d - (double)Free / Total, 0, 1);

    public static HomeDisk Read()
    {
        try
        {
            var drive = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory)!);
            var name = drive.VolumeLabel;
            // A null or empty label falls back to the localized system name.
            return new HomeDisk(name is null or [] ? L10n.String("windows.home.disk.system") : name, drive.AvailableFreeSpace, drive.TotalSize);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new HomeDisk(L10n.String("windows.home.disk.system"), 0, 0);
        }
    }

    public static ChannelReading ExternalsReading()
    {
        var count = 0;
        try
        {
            count = DriveInfo.GetDrives().Count(drive => drive.DriveType == DriveType.Removable && drive.IsReady);
        }
        catch (IOException)
        {
        }
        // If listing the drives throws IOException, count stays 0 and the result reads as no
        // disks.
        if (count <= 0)
        {
            return new ChannelReading(() => L10n.String("home.reading.disks.none"), false);
        }
        return new ChannelReading(() => L10n.String("home.reading.disks %lld", count), false);
    }
}
