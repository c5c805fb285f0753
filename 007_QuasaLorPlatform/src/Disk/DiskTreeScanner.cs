using System.IO;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Disk;

/// <summary>
/// Maps a folder for the Lens: the tree of what it holds, by size on disk. Items smaller than the
/// minimum are folded, per folder, into one "N smaller items" node, and the folders as deep as the
/// depth keep the total of what they hold without listing it.
/// </summary>
public sealed class DiskTreeScanner(long minimumSize, int depth)
{
    /// <summary>Progress is told every this many files.</summary>
    private const int ReportEvery = 500;

    /// <summary>
    /// Walks <paramref name="folder"/> and builds its tree. Links are not followed and a file with
    /// several names counts once. <paramref name="progress"/> hears the files counted so far and
    /// the one just met. Throws OperationCanceledException when cancelled.
    /// </summary>
    public DiskNode Scan(string folder, Action<int, string>? progress = null, CancellationToken cancel = default)
    {
        var root = new Tally();
        var prefix = PathResolver.Extended(folder).TrimEnd('\\').Length;
        var counted = 0;
        DirectoryWalker.Walk(folder, entry =>
        {
            // A later name of a file already counted adds nothing.
            if (!entry.IsFirstName) return;
            var parts = entry.Path[prefix..].Split('\\', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            // The walker may call back from several threads at once.
            lock (root) root.Add(parts, entry.Allocated, minimumSize, depth);
            var count = Interlocked.Increment(ref counted);
            if (count % ReportEvery == 0)
                progress?.Invoke(count, entry.Path[Native.ExtendedPrefix.Length..]);
        }, cancel);
        cancel.ThrowIfCancellationRequested();

        var trimmed = folder.TrimEnd('\\');
        // A drive root has no name of its own, so it goes by its path.
        var name = Path.GetFileName(trimmed) is { Length: > 0 } last ? last : folder;
        return Build(folder, name, root);
    }

    private DiskNode Build(string path, string name, Tally tally)
    {
        var children = tally.Files.Select(file => new DiskNode(Join(path, file.Key), file.Key, file.Value, false))
            .Concat(tally.Folders.Select(pair => Build(Join(path, pair.Key), pair.Key, pair.Value)));
        return new DiskNode(path, name, tally.Size, true, tally.Count,
            children: Fold(path, children, minimumSize, tally.SmallCount, tally.SmallSize));
    }

    private static string Join(string folder, string name) => folder.TrimEnd('\\') + "\\" + name;

    /// <summary>
    /// The children of one folder as the map shows them: each item of at least
    /// <paramref name="minimumSize"/> on its own, and the smaller ones, with the small files that
    /// were only counted (<paramref name="smallCount"/> files of <paramref name="smallSize"/>
    /// bytes), folded into one node at the end. Its path is the folder's with a "*" added, a name
    /// no real file can have, so it lies inside the folder and is never mistaken for an item.
    /// </summary>
    public static IReadOnlyList<DiskNode> Fold(string folder, IEnumerable<DiskNode> items, long minimumSize,
        int smallCount = 0, long smallSize = 0)
    {
        var kept = new List<DiskNode>();
        foreach (var item in items)
        {
            if (item.Size >= minimumSize) kept.Add(item);
            else
            {
                smallCount += item.ItemCount;
                smallSize += item.Size;
            }
        }
        // Only empty folders folded leaves nothing worth a node.
        if (smallCount > 0 || smallSize > 0)
            kept.Add(new DiskNode(Join(folder, "*"), L10n.Core("windows.lens.smaller %lld", smallCount),
                smallSize, false, smallCount, isAggregate: true));
        return DiskNode.Sorted(kept);
    }

    /// <summary>
    /// A folder while the walk runs: its totals, the files big enough to show by name, and the
    /// small ones only as a count and a size.
    /// </summary>
    private sealed class Tally
    {
        public readonly Dictionary<string, Tally> Folders = new(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, long> Files = new(StringComparer.OrdinalIgnoreCase);
        public long Size;
        public int Count;
        public long SmallSize;
        public int SmallCount;

        /// <summary>Counts one file, at <paramref name="parts"/> below this folder, in every folder on its way.</summary>
        public void Add(string[] parts, long size, long minimumSize, int depth)
        {
            var folder = this;
            folder.Size += size;
            folder.Count++;
            for (var level = 0; level < parts.Length - 1; level++)
            {
                if (!folder.Folders.TryGetValue(parts[level], out var next))
                    folder.Folders[parts[level]] = next = new Tally();
                folder = next;
                folder.Size += size;
                folder.Count++;
                // A folder at the depth keeps the total of what it holds, not the items.
                if (level + 1 == depth) return;
            }
            if (size >= minimumSize) folder.Files[parts[^1]] = size;
            else
            {
                folder.SmallSize += size;
                folder.SmallCount++;
            }
        }
    }
}
