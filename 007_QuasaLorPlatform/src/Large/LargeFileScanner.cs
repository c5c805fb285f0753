using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Large;

public abstract record LargeFileScanEvent
{
    /// <summary>The scan has moved on to another area.</summary>
    public sealed record Entered(string Area) : LargeFileScanEvent;
    /// <summary>A file large enough to list.</summary>
    public sealed record Found(LargeFile File) : LargeFileScanEvent;
}

/// <summary>
/// Finds the largest files on a drive. Part of the Large filter.
///
/// Sizes and times come from the directory walk. Last access is used only when the system
/// keeps it.
/// </summary>
public sealed class LargeFileScanner
{
    public LargeFileScanner(string root, long minimumSize, PathGate gate, bool lastAccessKept,
        IReadOnlySet<string>? skippedAtRoot = null)
    {
        _root = root;
        _minimumSize = minimumSize;
        _gate = gate;
        _lastAccessKept = lastAccessKept;
        // Per-user profile data is skipped unless the caller names its own set.
        _skipped = skippedAtRoot ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "AppData" };
    }

    /// <summary>
    /// The top-level directories to look in — proper folders only, never reparse points, so a
    /// mounted image is not counted twice and a junction cannot lead the walk out of the drive.
    /// Exposed on its own because these, not the files found, are the scan's rows of progress.
    /// </summary>
    public IReadOnlyList<string> Areas()
    {
        try
        {
            // Hidden, system and reparse-point folders at the root are left out, along with the
            // skipped names, which are matched without regard to case by default.
            return new DirectoryInfo(_root).EnumerateDirectories()
                .Where(folder => (folder.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) == 0
                              && !_skipped.Contains(folder.Name))
                .Select(folder => folder.FullName)
                .OrderBy(path => path, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
        catch (IOException) { return Array.Empty<string>(); }
        catch (UnauthorizedAccessException) { return Array.Empty<string>(); }
    }

    /// <summary>
    /// Progress is reported as the area the scan is in. `events` is optional, so emission is
    /// null-checked at the call site. Found files stream out as they are discovered rather than
    /// arriving with the finished list.
    /// </summary>
    public IReadOnlyList<LargeFile> Scan(Action<LargeFileScanEvent>? events = null, CancellationToken cancel = default)
    {
        var found = new List<LargeFile>();
        // One file can be reached by more than one path, so deduplicate by the file itself, not its path.
        var seen = new HashSet<long>();

        void Take(string folder, Func<string, FileAttributes, bool> enters) =>
            DirectoryWalker.Walk(folder, entry =>
            {
                // Allocated size, not logical size, decides the threshold, so a sparse or cloud
                // file counts by what it takes on disk.
                if (entry.Allocated < _minimumSize) return;
                if ((entry.Attributes & Unseen) != 0) return;

                // Assumes every walker path starts with the four-character \\?\ prefix; a path
                // without it would lose its first four characters.
                var path = entry.Path[Native.ExtendedPrefix.Length..]; // the walker opens by \\?\ prefix; the UI gets a path it can show

                // The gate runs before the file id is recorded, so a refused path never takes up
                // an id.
                if (!Allowed(path)) return;

                LargeFile file = new(path, entry.Allocated, LastUsed(entry),
                    FileKinds.Of(path), (entry.ReparseTag & TagCloudMask) == TagCloud);

                // The lock is there because the walker may call back concurrently; the id check
                // and the add must happen together so a file reached twice is listed once.
                lock (found)
                {
                    // The id check happens under the lock before the event, so a duplicate is
                    // neither added nor reported.
                    if (!seen.Add(entry.FileId)) return;
                    found.Add(file);
                }

                // Raised outside the lock, so a slow listener does not hold up other callbacks.
                events?.Invoke(new LargeFileScanEvent.Found(file));
            }, cancel, enters);

        // The drive root's own files, without descending.
        Take(_root, static (_, _) => false);

        // Areas are re-enumerated here, after the root's files, so folders created at the root
        // mid-scan may appear.
        foreach (var area in Areas())
        {
            // Cancellation is checked between areas; within an area it is left to the walker.
            cancel.ThrowIfCancellationRequested();
            events?.Invoke(new LargeFileScanEvent.Entered(area));
            // Descend into every folder that is neither hidden nor system.
            Take(area, static (_, attributes) => (attributes & Unseen) == 0);
        }
        return found;
    }

    /// <summary>
    /// Should this file be listed? The path gate's verdict; a refusal leaves it out.
    /// </summary>
    private bool Allowed(string path)
    {
        try { _gate.Check(path); return true; }
        catch (SafetyRefusal) { return false; }
    }

    /// <summary>
    /// When the file was last used: the last write, or the later of last access and last write
    /// when the system keeps last access. Null when no time is recorded.
    /// </summary>
    private DateTime? LastUsed(WalkEntry entry)
    {
        // Times are raw FILETIME ticks. Taking the later of the two means a file written after it
        // was last read still counts as recently used.
        var observed = _lastAccessKept ? Math.Max(entry.LastAccess, entry.LastWrite) : entry.LastWrite;
        // Zero or a negative value means no recorded time, which shows as null rather than 1601.
        return observed <= 0 ? null : DateTime.FromFileTimeUtc(observed);
    }

    /// <summary>
    /// The mask clears bits 12 to 15, so every cloud-files tag variant matches the one base value.
    /// </summary>
    private const uint TagCloudMask = 0xFFFF_0FFF;
    private const uint TagCloud = 0x9000_001A;
    private const FileAttributes Unseen = FileAttributes.Hidden | FileAttributes.System;

    private readonly string _root;
    private readonly long _minimumSize;
    private readonly PathGate _gate;
    private readonly bool _lastAccessKept;
    private readonly IReadOnlySet<string> _skipped;
}
