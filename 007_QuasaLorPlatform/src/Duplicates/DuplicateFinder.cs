using System.Security.Cryptography;
using System.Runtime.InteropServices;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Duplicates;

/// Finds groups of byte-identical files across the user's files.
///
/// The only guarantee that matters is that every byte it reports is really a duplicate:
/// every candidate is read in full and hashed, and files are grouped by that hash, never by
/// the cheaper facts (size, name) they merely narrow the search with.
///
/// Creation and modification times are carried along for the people deciding what to delete;
/// they never decide which files match.
public sealed class DuplicateFinder
{
    /// The part of a file that is read before committing to a full hash.
    const int HeadLength = 64 * 1024;

    /// How much of a file is read at a time while hashing it, so that reading one never holds
    /// hundreds of megabytes in memory.
    const int ChunkLength = 1024 * 1024;

    /// How often, in files examined, a walk reports where it is.
    const int WalkedEvery = 250;

    /// How often, in files read, hashing reports where it is.
    const int HashedEvery = 16;

    /// Entries never examined: the system's own housekeeping.
    const FileAttributes Unseen =
        FileAttributes.Hidden | FileAttributes.System;

    /// Recall-on-open during a scan would drag cloud-only content down from OneDrive.
    const uint RecallOnOpen = 0x00040000;
    const uint RecallOnDataAccess = 0x00400000;
    const uint Offline = 0x00001000;
    const uint GenericRead = 0x80000000;
    const uint WriteAttributes = 0x00000100;
    const uint SequentialScan = 0x08000000;
    const uint OpenNoRecall = 0x00100000;

    /// The value that tells the file system to leave a time untouched by the handle's later
    /// operations.
    const long KeepTime = -1;

    /// Reading a file to hash it would stamp its last-access time with the moment of the scan,
    /// and every file scanned would look equally recently used. The scan keeps the access time.
    [DllImport("kernel32", SetLastError = true)]
    static extern bool SetFileTime(Microsoft.Win32.SafeHandles.SafeFileHandle file, nint created, in long accessed, nint written);

    readonly IReadOnlyList<string> roots;
    readonly PathGate gate;
    readonly string downloads;
    readonly long minimumSize;
    readonly bool includesDependencies;

    /// <summary>
    /// Files smaller than minimumSize, 1,000,000 bytes by default, are never hashed. Dependency
    /// folders are skipped unless includesDependencies is true.
    /// </summary>
    public DuplicateFinder(
        IReadOnlyList<string> roots, PathGate gate, string downloads,
        long minimumSize = 1_000_000, bool includesDependencies = false)
    {
        this.roots = roots;
        this.gate = gate;
        this.downloads = downloads;
        this.minimumSize = minimumSize;
        this.includesDependencies = includesDependencies;
    }

    public IReadOnlyList<DuplicateGroup> Scan(
        Action<DuplicateScanEvent>? events = null,
        CancellationToken cancel = default)
    {
        // Only sizes met more than once, among the paths the gate allows, are worth reading.
        var suspects = Walk(events, cancel)
            .Where(group => group.Count > 1)
            .Select(group => group.Where(file => Allowed(file.Path)).ToList())
            .Where(group => group.Count > 1)
            .ToList();
        // The count is taken after the gate has filtered each group, so refused paths are never
        // counted as suspects.
        int suspectCount = suspects.Sum(group => group.Count);
        events?.Invoke(new DuplicateScanEvent.Suspects(suspectCount));
        events?.Invoke(new DuplicateScanEvent.FinishedStage(DuplicateScanStage.Sizing, suspectCount));

        // Heads first: only the files that still agree on their first bytes are read in full.
        byte[] buffer = new byte[ChunkLength];
        var headSettled = Sieve(suspects, DuplicateScanStage.Heads, HeadLength, buffer, events, cancel);
        int headSurvivors = headSettled.Sum(group => group.Files.Count);
        events?.Invoke(new DuplicateScanEvent.FinishedStage(DuplicateScanStage.Heads, headSurvivors));

        var groups = Sieve(headSettled.Select(group => group.Files).ToList(),
                DuplicateScanStage.Full, null, buffer, events, cancel)
            .Select(group => MakeGroup(group.Digest, group.Files, cancel))
            .ToList();
        // The last stage counts the groups of duplicates it settled, as the progress shows them.
        events?.Invoke(new DuplicateScanEvent.FinishedStage(
            DuplicateScanStage.Full, groups.Count));

        // Groups that free the most space come first. Ties are ordered by the keeper's path,
        // ignoring case, so the order stays stable.
        return groups
            .OrderByDescending(group => group.ReclaimableBytes)
            .ThenBy(group => group.Keeper.Path, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// Walks every root, keeping each file's own facts, and groups them by size.
    ///
    /// A size alone does not say two files are the same file: the same bytes are met more than
    /// once – a mirror makes two paths for the one contents, and a junction yields them again
    /// through the second root – so each candidate is also keyed by what identifies a file on
    /// disk: its volume and its file id. A path met twice is one file, and there is nothing to
    /// reclaim between it and itself.
    List<List<Candidate>> Walk(Action<DuplicateScanEvent>? events, CancellationToken cancel)
    {
        var seen = new Dictionary<(string Volume, long Id), Candidate>();
        int total = 0;

        foreach (string root in roots)
        {
            cancel.ThrowIfCancellationRequested();
            events?.Invoke(new DuplicateScanEvent.EnteredFolder(root));
            int entered = 0;

            // When the root cannot be followed, its own path is used to find the volume. A null
            // result means the volume is unknown, and the root is then skipped like a remote one.
            var facts = SystemFacts.Volume(PathResolver.Follow(root) ?? root);

            // Roots on remote volumes are not walked.
            if (facts is not null && !facts.IsRemote)
            {
                string volume = facts.Root;
                DirectoryWalker.Walk(root, entry =>
                {
                    if ((entry.Attributes & Unseen) != 0 || IsDotName(entry.Path)
                        || (entry.Attributes & (FileAttributes)(RecallOnOpen | RecallOnDataAccess | Offline)) != 0) return;

                    // The callback updates counters with Interlocked and guards the dictionary
                    // with a lock, so it must stay safe if the walker calls it from several
                    // threads.
                    Interlocked.Increment(ref entered);
                    int seenCount = Interlocked.Increment(ref total);
                    // The walker's paths carry the extended-length prefix. Candidates are kept and
                    // shown without it, and Sha256 adds it back.
                    string shown = entry.Path[Native.ExtendedPrefix.Length..];
                    if (seenCount % WalkedEvery == 0)
                        events?.Invoke(new DuplicateScanEvent.Walked(seenCount, shown));
                    // Small files are counted toward progress before they are skipped, so the
                    // walked count covers every examined file, not just candidates.
                    if (entry.Length < minimumSize) return;

                    // Created and modified only: age is a property of the file, not a sieve on it.
                    var candidate = new Candidate(shown, entry.Length,
                        Date(entry.Created), Date(entry.LastWrite));
                    lock (seen)
                    {
                        // Two paths share a key only when they are the same file on the same
                        // volume. Equal contents in different files still give different keys.
                        var key = (volume, entry.FileId);
                        // The same file met through another path keeps the path that compares
                        // smaller by code point, so every run picks the same one.
                        if (!seen.TryGetValue(key, out var previous)
                            || string.CompareOrdinal(shown, previous.Path) < 0)
                        {
                            seen[key] = candidate;
                        }
                    }
                }, cancel, Enters);
            }

            events?.Invoke(new DuplicateScanEvent.FinishedFolder(root, entered));
        }

        // The last count is rarely a multiple of WalkedEvery, so the final total is reported once
        // more here.
        events?.Invoke(new DuplicateScanEvent.Walked(total, roots.LastOrDefault() ?? ""));

        // Only files of equal length can be duplicates.
        return seen.Values
            .GroupBy(file => file.Length)
            .Select(group => group.ToList())
            .ToList();
    }

    /// Entered into: only what is not system housekeeping, nor, unless asked for, a dependency folder.
    bool Enters(string folder, FileAttributes attributes) =>
        (attributes & Unseen) == 0 && !IsDotName(folder)
        && (includesDependencies || !DuplicateRules.IsDependencyFolder(
            folder[Native.ExtendedPrefix.Length..], File.Exists));

    /// A name beginning with a dot: by convention, a hidden file or folder.
    static bool IsDotName(string path)
    {
        int at = path.LastIndexOf('\\');
        // With no backslash, at is -1 and the first character is tested. A path ending in a
        // backslash has no name, so it is never treated as a dot name.
        return at + 1 < path.Length && path[at + 1] == '.';
    }

    /// A file time of zero or less is not a recorded date.
    static DateTime? Date(long fileTime) => fileTime > 0 ? DateTime.FromFileTimeUtc(fileTime) : null;

    bool Allowed(string path)
    {
        // A refusal from the gate only leaves the path out of the search. Any other exception from
        // Check still propagates.
        try { gate.Check(path); return true; }
        catch (SafetyRefusal) { return false; }
    }

    /// Groups the survivors of the previous sieve by the digest of their first `limit`
    /// bytes – or of all of them, when `limit` is null – and keeps the buckets that stay
    /// together.
    static List<(string Digest, List<Candidate> Files)> Sieve(
        List<List<Candidate>> groups, DuplicateScanStage stage, int? limit, byte[] buffer,
        Action<DuplicateScanEvent>? events, CancellationToken cancel)
    {
        // Every file read is a file hashed, so the count of files read says how far along the
        // stage is.
        int total = groups.Sum(group => group.Count);
        int done = 0;
        var next = new List<(string Digest, List<Candidate> Files)>();

        foreach (var files in groups)
        {
            // Buckets are built within each earlier group, so files from different sizes or heads
            // never share a bucket, even on a digest clash.
            var buckets = new Dictionary<string, List<Candidate>>();
            foreach (var file in files)
            {
                cancel.ThrowIfCancellationRequested();
                // Progress is reported before the file is read, so the count is the number of
                // files already done, which is done - 1 after the increment. With HashedEvery 16,
                // reports fall on the 1st, 17th and 33rd file, and the first report shows 0.
                if (done++ % HashedEvery == 0)
                    events?.Invoke(new DuplicateScanEvent.Hashing(stage, done - 1, total, file.Path));
                string? digest = Sha256(file.Path, limit, buffer, cancel);
                if (digest is null) continue;
                if (!buckets.TryGetValue(digest, out var bucket)) buckets[digest] = bucket = [];
                bucket.Add(file);
            }
            // A digest held by a single file has nothing to pair with, so that file drops out
            // here.
            next.AddRange(buckets.Where(bucket => bucket.Value.Count > 1)
                .Select(bucket => (bucket.Key, bucket.Value)));
        }

        // A closing event with done equal to total and no path marks the stage as complete.
        events?.Invoke(new DuplicateScanEvent.Hashing(stage, total, total, null));
        return next;
    }

    /// Builds the group a fully-hashed digest stands for: the size every copy shares, and for
    /// each copy what deleting it would really free.
    DuplicateGroup MakeGroup(string digest, List<Candidate> files, CancellationToken cancel)
    {
        // The files are asked together which of them share their data blocks with another.
        IReadOnlySet<string> clones = BlockClones.Among(files.Select(file => file.Path).ToList());

        var copies = files.Select(file => new DuplicateFile(
            file.Path, file.Length, DirectoryWalker.MeasureFreed(file.Path, cancel),
            file.Created, file.Modified, clones.Contains(file.Path)));

        // Every file in a group came from one size group, so the first file's length is the length
        // of all of them.
        return new DuplicateGroup(digest, files[0].Length, DuplicateRules.KeepOrder(copies, downloads));
    }

    /// SHA-256 of the first `limit` bytes of a file, or of all of it when `limit` is null.
    ///
    /// A null digest means the file could not be read, and is left out of the grouping:
    /// two unreadable files can never be shown to be duplicates, and are never reported
    /// as such. A cancellation escapes rather than reading as an unreadable file.
    public static string? Sha256(
        string path, int? limit = null, byte[]? buffer = null, CancellationToken cancel = default)
    {
        string full = path.StartsWith(Native.ExtendedPrefix, StringComparison.Ordinal)
            ? path : Native.ExtendedPrefix + path;

        // Keeping the access time needs the right to write attributes; a file that refuses it
        // is still hashed, at the cost of its access time.
        bool keepingTimes = true;
        // The first attempt asks for write-attributes access as well, so that the access time can
        // be kept. If that open fails, the second attempt asks for read access only.
        var source = Native.CreateFileW(full, GenericRead | WriteAttributes,
            Native.Share.Read | Native.Share.Write | Native.Share.Delete, 0, Native.OpenExisting,
            SequentialScan | OpenNoRecall, 0);
        if (source.IsInvalid)
        {
            source.Dispose();
            keepingTimes = false;
            source = Native.CreateFileW(full, GenericRead,
                Native.Share.Read | Native.Share.Write | Native.Share.Delete, 0, Native.OpenExisting,
                SequentialScan | OpenNoRecall, 0);
        }
        using (source)
        {
            // Both opens failed, so the file counts as unreadable. A null digest leaves it out of
            // every bucket.
            if (source.IsInvalid) return null;

            // This is set before the first read, so none of the reads below move the last-access
            // time. Only a handle opened with the right to write attributes can do this.
            if (keepingTimes) SetFileTime(source, 0, KeepTime, 0);

            try
            {
                buffer ??= new byte[ChunkLength];
                using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                long offset = 0;
                // A null limit means read until the file ends. The loop then stops when a read
                // returns 0, not when remaining runs out.
                long remaining = limit ?? long.MaxValue;

                while (remaining > 0)
                {
                    cancel.ThrowIfCancellationRequested();
                    int read = RandomAccess.Read(source,
                        buffer.AsSpan(0, (int)Math.Min(remaining, buffer.Length)), offset);
                    // A file can shrink while it is being hashed. Stopping at the end of the file
                    // means a short read simply ends the digest.
                    if (read == 0) break;
                    hash.AppendData(buffer, 0, read);
                    offset += read;
                    remaining -= read;
                }

                // The digest is lowercase hex, so equal contents always produce equal strings for
                // the dictionary key.
                return Convert.ToHexStringLower(hash.GetHashAndReset());
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
    }

    /// A file met on the walk, with the facts it is grouped and reported by.
    sealed record Candidate(string Path, long Length, DateTime? Created, DateTime? Modified);
}
