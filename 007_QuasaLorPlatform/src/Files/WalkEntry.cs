using System.IO;
using Microsoft.Win32.SafeHandles;

namespace QuasaLor.Platform.Files;

/// <summary>One name in one folder, with how much room it actually takes, its attributes and reparse tag, and which name was found first.</summary>
/// <param name="FileId">The file's identity as the volume reports it.</param>
/// <param name="IsFirstName">False when this name is a later name of a file listed already.</param>
public readonly record struct WalkEntry(
    string Path,
    long Length,
    long Allocated,
    FileAttributes Attributes,
    long FileId,
    bool IsFirstName = true,
    long LastAccess = 0L,
    long LastWrite = 0L,
    uint ReparseTag = 0u,
    long Created = 0L);

/// <summary>Totals for everything under a root, including the parts that could not be read.</summary>
public sealed class WalkTotals
{
    /// <summary>
    /// Every counter changes through Interlocked, so walkers on several threads may share one
    /// WalkTotals.
    /// </summary>
    private long _files;          // one per (file, name)
    private long _folders;
    private long _links;          // junctions and symlinks
    /// <summary>
    /// Allocated and Length grow only through AddFile, once per file; extra names add to Files
    /// alone.
    /// </summary>
    private long _allocated;      // size on disk — counted once per file, so a hard link never double-counts
    private long _length;         // logical size — what the folder *looks* like
    private long _cloudFolders;
    /// <summary>
    /// Counted, not thrown, so totals stay usable when parts of the tree are locked.
    /// </summary>
    private long _unreadable;     // folders we could not open

    public long Files => _files;
    public long Folders => _folders;
    public long Links => _links;
    public long Allocated => _allocated;
    public long Length => _length;
    public long CloudFolders => _cloudFolders;
    public long Unreadable => _unreadable;

    internal void AddFile(long allocated, long length)
    {
        Interlocked.Increment(ref _files);
        Interlocked.Add(ref _allocated, allocated);
        Interlocked.Add(ref _length, length);
    }
    /// <summary>A later name for a file counted already: a name, not a second file and not more bytes.</summary>
    internal void AddHardLinkName() => Interlocked.Increment(ref _files);
    /// <summary>
    /// Each of these only counts; none adds bytes to Allocated or Length.
    /// </summary>
    internal void AddFolder() => Interlocked.Increment(ref _folders);
    internal void AddLink() => Interlocked.Increment(ref _links);
    internal void AddCloudFolder() => Interlocked.Increment(ref _cloudFolders);
    internal void AddUnreadable() => Interlocked.Increment(ref _unreadable);
}
