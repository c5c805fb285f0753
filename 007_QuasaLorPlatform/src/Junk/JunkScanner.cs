using System.Diagnostics;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Junk;

/// <summary>
/// Walks the known locations behind each rule and says what each one holds. Launches nothing — asking a folder
/// how large it is opens no file.
/// </summary>
public sealed class JunkScanner(
    Func<KnownRoot, string?> roots, PathGate gate,
    Func<string, IReadOnlyList<string>> whoHolds,
    Func<IReadOnlySet<string>> runningPrograms,
    Func<DateTime> utcNow)
{
    /// <summary>A cache mid-write is what the next program reads, so anything touched this recently is skipped.</summary>
    private static readonly TimeSpan RecentWindow = TimeSpan.FromDays(1);

    /// <summary>A scanner over this user's own folders and the programs running now.</summary>
    public static JunkScanner ForThisUser() => new(
        SystemFacts.Root, PathGate.ForThisUser(), RunningApps.Holding,
        RunningProgramNames, () => DateTime.UtcNow);

    /// <summary>Basenames of the running executables — what an <see cref="JunkSource.AppFolder"/> is judged by.</summary>
    public static IReadOnlySet<string> RunningProgramNames()
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each process handle is disposed as soon as its name is read, so a machine with hundreds
        // of processes leaves no handles open; a repeated name is kept once, ignoring case.
        foreach (var process in Process.GetProcesses()) using (process) names.Add(process.ProcessName);
        return names;
    }

    /// <summary>One rule, every known location behind it, in parallel. A candidate that would be refused is not
    /// in the report.</summary>
    public JunkGroup Scan(JunkRule rule, CancellationToken cancel = default)
    {
        // The running set is taken once per scan, so every candidate in this rule is judged
        // against the same snapshot.
        var running = runningPrograms();
        // Candidates are listed up front and in sequence; only measuring runs in parallel, so a
        // slow folder never holds up the listing of the others.
        var candidates = rule.Sources.SelectMany(source => Candidates(source).Select(path => (path, source))).ToList();
        var items = new System.Collections.Concurrent.ConcurrentBag<CleanupItem>();
        Parallel.ForEach(candidates, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = cancel },
            candidate =>
            {
                var item = Item(rule, candidate.path, candidate.source, running, cancel);
                if (item != null) items.Add(item);
            });
        // Items arrive in whatever order the threads finish; sorting by size and then by path
        // gives the same report for the same disk, with the largest item first.
        return new JunkGroup(rule, items.OrderByDescending(item => item.Size).ThenBy(item => item.Path, StringComparer.OrdinalIgnoreCase).ToList());
    }

    private CleanupItem? Item(JunkRule rule, string path, JunkSource source, IReadOnlySet<string> running, CancellationToken cancel)
    {
        // A refused path is dropped before it is measured, so nothing the gate rejects is ever
        // walked.
        try { gate.Check(path); }
        catch (SafetyRefusal) { return null; }           // the gate does not get to be negotiated with

        // A size of zero or less covers a missing path as well as an empty one.
        var size = DirectoryWalker.MeasureFreed(path, cancel);
        if (size <= 0) return null;                      // nothing there; an empty folder is not worth a line

        string? note = null;
        // In-use wins over recent: an item that is both only ever carries the in-use note.
        if (IsInUse(path, source, running))
            note = L10n.Core("core.note.appOpen");
        else if (source is JunkSource.Contents { RecentStaysOut: true } && WasTouchedRecently(path))
            note = L10n.Core("windows.junk.note.recent");

        // An item that has any note is never preselected, even when the rule selects by default.
        return new(path, size, note, rule.SelectedByDefault && note == null, ElevatedAction: null);
    }

    private bool IsInUse(string path, JunkSource source, IReadOnlySet<string> running)
    {
        // Owned folders are judged by running program names, not by open handles, because an app
        // may keep its cache closed between writes.
        if (source is JunkSource.AppFolder app) return app.OwnerProcesses.Overlaps(running);
        if (source is JunkSource.PerProfile profile) return profile.OwnerProcesses.Overlaps(running);
        // Any other source asks who holds this exact path; one holder is enough to mark it in use.
        return whoHolds(path).Count > 0;
    }

    private bool WasTouchedRecently(string path)
    {
        var info = new FileInfo(path);
        // The later of write and creation time counts, so a file copied in with an old write time
        // still reads as new.
        var latest = info.LastWriteTimeUtc > info.CreationTimeUtc ? info.LastWriteTimeUtc : info.CreationTimeUtc;
        // With a one-day window, a file written 23 hours ago is recent and one written 25 hours
        // ago is not.
        return utcNow() - latest < RecentWindow;
    }

    /// <summary>The folders a rule names, resolved under this user, with anything that is not there left out.</summary>
    private IEnumerable<string> Candidates(JunkSource source)
    {
        switch (source)
        {
            case JunkSource.Contents contents:
                var parent = Resolve(contents.Folder);
                // An unresolved root breaks out to the empty result rather than throwing.
                if (parent == null) break;
                return Children(parent)
                    .Where(path => contents.Excluding?.Contains(Path.GetFileName(path)) != true && !IsFolderMarker(path));

            case JunkSource.WholeFolder folder:
                var whole = Resolve(folder.Folder);
                return whole == null ? [] : Existing(whole);

            case JunkSource.AppFolder folder:
                var owned = Resolve(folder.Folder);
                return owned == null ? [] : Existing(owned);

            case JunkSource.Files files:
                var holder = Resolve(files.Folder);
                if (holder == null) break;
                // Extensions are compared without their dot, so "log" matches "a.log"; File.Exists
                // drops a folder whose name happens to end that way.
                return Children(holder).Where(path => files.Extensions.Contains(Path.GetExtension(path).TrimStart('.')) && File.Exists(path));

            case JunkSource.PerProfile profiles:
                var profileParent = Resolve(profiles.Parent);
                if (profileParent == null) break;
                // Only folders under the parent count as profiles, and only the inside paths that
                // exist are returned.
                return Children(profileParent).Where(Directory.Exists)
                    .SelectMany(child => profiles.Inside.Select(inside => Path.Combine(child, inside)))
                    .Where(Directory.Exists);
        }
        return [];
    }

    /// <summary>Where a folder ref points under this user: the root the platform resolves it against, plus one
    /// fixed tail. <see langword="null"/> when the root does not resolve.</summary>
    private string? Resolve(FolderRef folder)
    {
        var parent = roots(folder.Root);
        if (parent == null) return null;
        // An empty tail means the root itself is the folder.
        return folder.Relative.Length == 0 ? parent : Path.Combine(parent, folder.Relative);
    }

    /// <summary>The folder itself when it exists; nothing when it does not.</summary>
    private static IEnumerable<string> Existing(string folder) => Directory.Exists(folder) ? [folder] : [];

    /// <summary>Never junk. <c>desktop.ini</c> is the marker a kept folder carries — deleting it changes the folder's icon
    /// and its local name the next time Explorer reads it.</summary>
    private static bool IsFolderMarker(string path) => Path.GetFileName(path).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase);

    /// <summary>What is inside a folder, or nothing when it is not there or cannot be read right now — a program may
    /// still be writing its cache when we ask.</summary>
    private static IEnumerable<string> Children(string folder)
    {
        // The listing is materialised here so that a read error surfaces inside this try and not
        // later, during enumeration.
        try { return Directory.EnumerateFileSystemEntries(folder).ToList(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return []; }
    }
}
