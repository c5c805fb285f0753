using System.IO;
using System.Security.Principal;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Cleaning;

/// <summary>
/// What's in the Recycle Bin, and getting rid of any of it.
/// </summary>
public static class RecycleBin
{
    /// <summary>
    /// Every file in every recycle bin on the machine.  There's one per drive,
    /// and each one holds what was thrown away there.  Each file that was
    /// thrown away is a pair:  <c>$I</c> holds its name and size, <c>$R</c>
    /// holds the file itself.
    /// </summary>
    public static (IReadOnlyList<RecycleBinItem> Items, IReadOnlyList<string> Bins) List()
    {
        // An unknown user means no bin can be found, so both lists come back empty rather than
        // guessed at.
        List<RecycleBinItem> items = [];
        List<string> bins         = [];
        var             user       = WindowsIdentity.GetCurrent().User?.Value;
        if (user is null) {
            return (items, bins);
        }

        foreach (var drive in DriveInfo.GetDrives()) {
            //  Only fixed drives that are ready are looked at.
            if (drive.DriveType != DriveType.Fixed || !drive.IsReady) {
                continue;
            }

            // Added before reading, and taken out again only when the bin couldn't be read, so a
            // drive with no bin folder still counts as looked at.
            bins.Add(drive.Name);
            var bin = Path.Combine(drive.Name, "$Recycle.Bin", user);
            try {
                foreach (var file in Directory.EnumerateFiles(bin, "$I*")) {
                    var record = RecycleRecord.Parse(File.ReadAllBytes(file));
                    if (record is null) {
                        continue; //  a record that couldn't be read
                    }

                    // The stored name keeps everything after the two-letter prefix, so
                    // "$IAB12.txt" gives "$RAB12.txt" for the content.
                    var stored = Path.GetFileName(file);
                    items.Add(new RecycleBinItem(
                        record.OriginalPath,
                        record.Size,
                        record.DeletedAt,
                        Path.Combine(bin, "$R" + stored[2..])));
                }
            }                                                        //  nothing's ever been thrown away here
            catch (DirectoryNotFoundException) { }
            catch (UnauthorizedAccessException) { bins.Remove(drive.Name); }
            catch (IOException) { bins.Remove(drive.Name); }
        }

        return (items, bins);
    }

    /// <summary>
    /// What a drive calls itself in the statement.  The label if it has one,
    /// and the letter beside it, so two labels called Data still tell its
    /// drives apart.
    /// </summary>
    public static string DriveTitle(string root)
    {
        // "C:\" becomes "C:", which is what's shown when there's no label or the volume can't be
        // read.
        var letter = root.TrimEnd('\\');
        try
        {
            var label = new DriveInfo(root).VolumeLabel;
            return label.Length == 0 ? letter : $"{label} ({letter})";
        }
        catch (IOException) { return letter; }    //  a drive that's been unplugged since
        catch (UnauthorizedAccessException) { return letter; }
    }

    /// <summary>
    /// Empties each drive named by the items once, then sorts every item by whether its stored file
    /// is still there, so the report reflects the disk rather than what was asked.
    /// </summary>
    public static RecycleBinReport Empty(
        IRemovalBackend          backend,
        IReadOnlyList<RecycleBinItem> items,
        Action<int, string>?     progress = null)
    {
        var done = 0;

        //  Emptying a drive removes its whole bin, so it's done once per
        //  drive, and what's still there afterwards is checked item by item.
        foreach (var drive in items.GroupBy(item => item.Drive, StringComparer.OrdinalIgnoreCase))
        {
            // Only a plain "X:\" root is handed to the shell; any other key is still counted for
            // progress but its bin isn't emptied.
            if (IsDriveRoot(drive.Key)) {
                backend.EmptyRecycleBin(drive.Key);
            }

            // Progress advances by the whole drive's count at once, since emptying isn't per item.
            done += drive.Count();
            progress?.Invoke(done, drive.Key);
        }

        List<RecycleBinItem> gone = [];
        List<RecycleBinItem> left = [];
        // Checked with the \\?\ prefix so long stored paths are looked up as they are.
        foreach (var item in items)
        {
            (backend.Exists(Native.ExtendedPrefix + item.Stored) ? left : gone).Add(item);
        }

        return new RecycleBinReport(gone, left);
    }

    /// <summary>
    /// Takes the links to other folders out of everything inside <paramref name="binFolder"/>,
    /// so the next thing to remove the bin doesn't follow any of it.  See
    /// <see cref="RealRemovalBackend.EmptyRecycleBin"/> for where it's used.
    /// </summary>
    public static void UnlinkInside(string binFolder)
    {
        try
        {
            // Only the $R folders are walked, and one that is itself a link is left alone rather
            // than entered.
            foreach (var recycled in new DirectoryInfo(Native.ExtendedPrefix + binFolder)
                                     .EnumerateDirectories("$R*"))
            {
                if ((recycled.Attributes & FileAttributes.ReparsePoint) == 0) {
                    Unlink(recycled);
                }
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    private static void Unlink(DirectoryInfo folder)
    {
        try
        {
            foreach (var entry in folder.EnumerateDirectories())
            {
                // Real folders are descended into; only links are deleted, and deleting with
                // recursive false removes the link without touching its target.
                if ((entry.Attributes & FileAttributes.ReparsePoint) == 0) {
                    Unlink(entry);
                } else if (entry.LinkTarget is not null) {
                    entry.Delete(recursive: false);
                }
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// True only for the form "X:\", exactly three characters.
    /// </summary>
    private static bool IsDriveRoot(string root) =>
        root.Length == 3 && char.IsAsciiLetter(root[0]) && root[1] == ':' && root[2] == '\\';
}
