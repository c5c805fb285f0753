using System.IO;
using QuasaLor.Core.Disk;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Disks;

/// <summary>
/// Finds the housekeeping files other systems leave on a drive (Windows' thumbnail caches, the
/// Mac's folder and resource files) and tallies what the drive's Recycle Bin holds.
/// </summary>
public static class VolumeJunkScanner
{
    /// <summary>
    /// The drive's junk, one group per kind found, in the order of <see cref="VolumeJunkKind"/>.
    /// The Trash group lists no paths: it is emptied through the Recycle Bin, not file by file.
    /// </summary>
    /// <param name="recycleBinItems">The Recycle Bin's items on every drive; only this drive's count.</param>
    public static IReadOnlyList<VolumeJunkGroup> Scan(string root, IReadOnlyList<RecycleBinItem> recycleBinItems)
    {
        var found = new Dictionary<VolumeJunkKind, (int Count, long Size, List<string> Paths)>();
        DirectoryWalker.Walk(root, entry =>
        {
            if (VolumeJunk.KindOf(Path.GetFileName(entry.Path)) is not { } kind) return;
            // A "._" name that is not an AppleDouble file is someone's own file.
            if (kind == VolumeJunkKind.AppleDouble && !StartsAsAppleDouble(entry.Path)) return;
            var path = entry.Path[Native.ExtendedPrefix.Length..];
            lock (found)
            {
                var (count, size, paths) = found.TryGetValue(kind, out var group) ? group : (0, 0L, new List<string>());
                paths.Add(path);
                found[kind] = (count + 1, size + entry.Allocated, paths);
            }
        }, enters: static (folder, _) => VolumeJunk.Enters(Path.GetFileName(folder)));

        var groups = found.Select(pair => new VolumeJunkGroup(pair.Key, pair.Value.Count, pair.Value.Size, pair.Value.Paths)).ToList();
        var binned = recycleBinItems.Where(item => string.Equals(item.Drive, root, StringComparison.OrdinalIgnoreCase)).ToList();
        if (binned.Count > 0)
            groups.Add(new VolumeJunkGroup(VolumeJunkKind.Trash, binned.Count, binned.Sum(item => item.Size), []));
        return groups.OrderBy(group => group.Kind).ToList();
    }

    /// <summary>Whether the file begins with the AppleDouble magic; a file that cannot be read does not.</summary>
    private static bool StartsAsAppleDouble(string path)
    {
        try
        {
            using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            Span<byte> start = stackalloc byte[4];
            return file.ReadAtLeast(start, 4, throwOnEndOfStream: false) == 4 && VolumeJunk.IsAppleDouble(start);
        }
        catch (IOException) { return false; }
        catch (UnauthorizedAccessException) { return false; }
    }
}
