using System.Globalization;

namespace QuasaLor.Core.Disk;

/// <summary>
/// A node of the disk tree: a file (the leaf) or a folder (branches).
/// </summary>
public sealed class DiskNode
{
    /// <summary>
    /// itemCount defaults to 1, a file counting itself. Nothing here checks that size and itemCount
    /// agree with the children.
    /// </summary>
    public DiskNode(
        string path,
        string name,
        long size,
        bool isDirectory,
        int itemCount = 1,
        bool isAggregate = false,
        IReadOnlyList<DiskNode>? children = null)
    {
        Path = path;
        Name = name;
        Size = size;
        IsDirectory = isDirectory;
        ItemCount = itemCount;
        IsAggregate = isAggregate;
        // Children is never null; a leaf has an empty list.
        Children = children ?? Array.Empty<DiskNode>();
    }

    /// <summary>
    /// Identity in the tree, compared case-insensitively.
    /// </summary>
    public string Path { get; }

    /// <summary>The last component of the path.</summary>
    public string Name { get; }

    /// <summary>Bytes of the whole subtree.</summary>
    public long Size { get; }

    public bool IsDirectory { get; }

    /// <summary>Files in the subtree; a file counts itself.</summary>
    public int ItemCount { get; }

    /// <summary>
    /// The synthesized "N smaller files" remainder of a directory: not a
    /// path on disk.
    /// </summary>
    public bool IsAggregate { get; }

    /// <summary>
    /// Sorted largest-first, name in ordinal order to break ties, the
    /// aggregate last always.
    /// </summary>
    public IReadOnlyList<DiskNode> Children { get; }

    // ------------------------------------------------------------------
    // Navigation
    // ------------------------------------------------------------------

    /// <summary>
    /// Whether a filesystem path lies inside a folder. The boundary check is
    /// what keeps Apps 2 from claiming Apps 20.
    /// </summary>
    public static bool IsInside(string path, string folder)
    {
        // Trailing backslashes are ignored, so "C:\" becomes "C:" and "C:\x" still counts as
        // inside it.
        var trimmed = folder.TrimEnd('\\');
        // "C:\Apps 20" starts with "C:\Apps 2", but the next character is '0', not '\', so it is
        // outside. Equal length means the path is the folder itself.
        return path.StartsWith(trimmed, StringComparison.OrdinalIgnoreCase)
            && (path.Length == trimmed.Length || path[trimmed.Length] == '\\');
    }

    /// <summary>
    /// The node for <paramref name="target"/>, or <see langword="null"/> if
    /// the tree does not contain it.
    /// </summary>
    public DiskNode? Find(string target)
    {
        if (string.Equals(Path, target, StringComparison.OrdinalIgnoreCase))
            return this;
        // A subtree not on the target's path is never descended.
        if (!IsInside(target, Path)) return null;
        // Select is lazy, so the search stops at the first child that finds the target.
        return Children
            .Select(child => child.Find(target))
            .FirstOrDefault(found => found is not null);
    }

    /// <summary>
    /// The chain from this node down to <paramref name="target"/>, inclusive
    /// of both ends; <see langword="null"/> if the tree does not contain it.
    /// </summary>
    public IReadOnlyList<DiskNode>? TrailTo(string target)
    {
        if (string.Equals(Path, target, StringComparison.OrdinalIgnoreCase))
            return [this];
        if (!IsInside(target, Path)) return null;
        foreach (var child in Children)
        {
            var tail = child.TrailTo(target);
            if (tail is not null)
                return new[] { this }.Concat(tail).ToArray();
        }
        return null;
    }

    // ------------------------------------------------------------------
    // Removal — every total recounted after items go.
    // ------------------------------------------------------------------

    /// <summary>
    /// A copy of the tree with the given paths removed and every total
    /// recounted up the spine.
    /// </summary>
    public DiskNode Removing(IReadOnlySet<string> removed)
    {
        // Untouched subtrees are returned as the same instance and shared with the old tree. A
        // node never drops itself; only a parent's filter removes it.
        if (Children.Count == 0
            || !removed.Any(item => IsInside(item, Path)))
            return this;

        // Matching uses the set's own comparer, while IsInside ignores case.
        var kept = Children
            .Where(child => !removed.Contains(child.Path))
            .Select(child => child.Removing(removed))
            .ToList();

        // Totals come only from kept children. A folder emptied of everything stays, with size 0
        // and count 0.
        return new DiskNode(
            Path,
            Name,
            kept.Sum(child => child.Size),
            IsDirectory,
            kept.Sum(child => child.ItemCount),
            IsAggregate,
            Sorted(kept));
    }

    /// <summary>
    /// The children of one directory in their one canonical order: size
    /// descending, ordinal names beneath a size, the aggregate last.
    /// </summary>
    public static IReadOnlyList<DiskNode> Sorted(IEnumerable<DiskNode> nodes)
    {
        // Materialized once because the list is enumerated twice below.
        var all = nodes.ToList();
        return all
            .Where(node => !node.IsAggregate)
            .OrderByDescending(node => node.Size)
            .ThenBy(node => node.Name, StringComparer.Ordinal)
            .Concat(all.Where(node => node.IsAggregate))
            .ToList();
    }

    /// <summary>
    /// A size's share of a total as a whole percentage, and "&lt;1%" under
    /// one percent, in the culture's own percent format.
    /// </summary>
    public static string Share(long bytes, long total, CultureInfo culture)
    {
        // A non-positive total shows 0% instead of dividing by zero.
        if (total <= 0) return 0d.ToString("P0", culture);
        var share = (double)bytes / total;
        // A zero share shows 0%, while 0.004 shows "<1%".
        return share > 0 && share < 0.01
            ? "<" + 0.01.ToString("P0", culture)
            : share.ToString("P0", culture);
    }
}
