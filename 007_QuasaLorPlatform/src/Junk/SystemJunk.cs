using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Junk;

/// <summary>
/// The machine-wide rows of the junk window. Each is a folder named by an elevated action, and only the elevated
/// helper clears it.
/// </summary>
public static class SystemJunk
{
    /// <summary>The machine-wide folders that are there. One this user can list is measured and left out when it
    /// holds nothing; one this user cannot list is offered without a size. None is selected by default.</summary>
    public static JunkGroup Scan(string windows, CancellationToken cancel = default)
    {
        var items = new List<CleanupItem>();
        foreach (var id in ElevatedActionIds.All)
        {
            var folder = ElevatedActionIds.Folder(id, windows);
            // A folder that is missing, or whose listing fails with an IO error, gets no row at
            // all.
            if (folder is null || !IsThere(folder, out var readable)) continue;

            // A folder this user cannot list is not walked, so it is offered with size zero.
            var measured = readable ? DirectoryWalker.Walk(folder, cancel: cancel) : null;
            // A readable folder with no files and nothing unreadable is skipped; if even one entry
            // could not be read, it stays, because it may still hold something.
            if (measured is not null && measured.Files == 0 && measured.Unreadable == 0) continue;

            // The no-read note goes on any row whose size is partial or unknown.
            var note = L10n.Core(measured is null || measured.Unreadable > 0
                ? "windows.junk.system.noteUnread" : "windows.junk.system.note");
            items.Add(new(folder, measured?.Allocated ?? 0, note, SelectedByDefault: false, ElevatedAction: id));
        }
        return new(JunkRules.SystemItems(), items.OrderByDescending(item => item.Size).ToList());
    }

    /// <summary>The row's name.</summary>
    public static string Title(CleanupItem item) => L10n.Core(item.ElevatedAction switch
    {
        ElevatedActionIds.WindowsTemp => "windows.junk.system.windowsTemp",
        ElevatedActionIds.WindowsUpdateDownload => "windows.junk.system.windowsUpdate",
        _ => "windows.junk.system.deliveryOptimization",
    });

    /// <summary>Whether the folder is there at all, and whether this user could list it.</summary>
    private static bool IsThere(string folder, out bool readable)
    {
        readable = false;
        // Reading a single entry is enough to tell that the folder can be listed, without walking
        // all of it.
        try { using var entries = Directory.EnumerateFileSystemEntries(folder).GetEnumerator(); entries.MoveNext(); readable = true; return true; }
        catch (UnauthorizedAccessException) { return true; }
        catch (IOException) { return false; }
    }
}
