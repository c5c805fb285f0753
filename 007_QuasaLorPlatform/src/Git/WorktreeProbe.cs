using System.IO;
using QuasaLor.Core.Cleaning;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Git;

/// <summary>
/// Decides whether one worktree this machine has can be removed without taking anything someone can
/// still reach or that takes a build to bring back.
/// </summary>
/// <remarks>
/// A failed check keeps the worktree.
/// </remarks>
public static class WorktreeProbe
{
    /// <summary>
    /// Shared by every git call here; a call that times out comes back as a failed run, and that
    /// keeps the worktree.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    /// <summary>How recently the index or HEAD may have been written for the worktree to still count as in use.</summary>
    public static readonly TimeSpan IdleThreshold = TimeSpan.FromDays(1);

    private static readonly HashSet<string> RebuiltFolders = new(StringComparer.OrdinalIgnoreCase)
    {
        "node_modules", "build", "dist", "target", "bin", "obj", ".vs", ".next", ".nuxt",
        ".turbo", ".cache", ".gradle", ".venv", "venv", "__pycache__", ".pytest_cache", "coverage"
    };

    /// <summary>Folders whose contents are bookkeeping rather than somebody's work.</summary>
    public static readonly IReadOnlySet<string> SkippedFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        ".git", "node_modules", "bin", "obj", ".vs"
    };

    /// <summary>What <c>.git</c> - or the item under it - is: a file, a directory, or something else.</summary>
    public enum PathKind
    {
        /// <summary>A regular file.</summary>
        File,

        /// <summary>A directory.</summary>
        Directory,

        /// <summary>Anything else - a reparse point, a socket, and so on.</summary>
        Other
    }

    private static WorktreeVerdict Keep(WorktreeKeptReason reason) =>
        new(reason, IgnoredFiles.None);

    /// <summary>The worktrees another clone of the repository still points at.</summary>
    /// <remarks>
    /// <c>null</c> when the list cannot be read.
    /// </remarks>
    public static IReadOnlyList<ListedWorktree>? Listed(string repository, GitCommand git)
    {
        // With -z records end in NUL, so paths holding spaces or newlines come through whole.
        var output = git.Run(repository, ["worktree", "list", "--porcelain", "-z"], Timeout);
        if (output is not { Status: 0 })
        {
            return null;
        }

        var entries = new List<ListedWorktree>();
        foreach (var field in output.Value.Records)
        {
            if (field.StartsWith("worktree ", StringComparison.Ordinal))
            {
                // Canonical so the later comparison against the probed path is not thrown off by
                // link or case differences.
                entries.Add(new ListedWorktree(Canonical(field["worktree ".Length..]), false));
            }
            else if (field == "locked" || field.StartsWith("locked ", StringComparison.Ordinal))
            {
                // A lock line before any worktree line has nothing to attach to and is dropped.
                if (entries.Count > 0)
                {
                    entries[^1] = entries[^1] with { IsLocked = true };
                }
            }
        }

        return entries;
    }

    /// <summary>The commit the repository's default branch points at.</summary>
    /// <remarks>
    /// Tries <c>origin/HEAD</c>, then <c>main</c>, then <c>master</c>. <c>null</c> when none resolves or
    /// git cannot be asked.
    /// </remarks>
    public static string? DefaultBranchCommit(string repository, GitCommand git)
    {
        // Exit 1 is "does not resolve", which is the only way this loop moves on.
        foreach (var reference in new[] { "refs/remotes/origin/HEAD", "refs/heads/main", "refs/heads/master" })
        {
            var output = git.Run(repository, ["rev-parse", "--verify", "--quiet", $"{reference}^{{commit}}"], Timeout);
            // No result at all means git could not be run, so the remaining references are not
            // tried.
            if (output is not { } found)
            {
                return null;
            }

            if (found.Status == 0)
            {
                var commit = found.Text.Trim();
                // A successful run that prints nothing is treated as not resolving.
                return commit.Length == 0 ? null : commit;
            }

            if (found.Status != 1)
            {
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Whether the worktree can be removed.
    /// </summary>
    /// <remarks>
    /// Every question that cannot be answered keeps the worktree.
    /// </remarks>
    public static WorktreeVerdict Verdict(
        string path,
        string admin,
        IReadOnlyList<ListedWorktree>? listed,
        string? defaultBranch,
        GitCommand git,
        DateTime utcNow,
        Func<string, IReadOnlyList<string>> whoHolds)
    {
        if (!Same(AdminOf(path), admin) || listed is null || listed.All(entry => !PathForms.IsSame(entry.Path, path)))
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        // The All check above guarantees a match, so First cannot throw here.
        var entry = listed.First(entry => PathForms.IsSame(entry.Path, path));
        // A lock shows either in the porcelain list or as a locked file in the admin directory;
        // either one keeps the worktree.
        if (entry.IsLocked || KindOf(admin + @"\locked") is not null)
        {
            return Keep(WorktreeKeptReason.Locked);
        }

        // Repository or worktree scoped filters can make the working tree read differently from
        // what status reports, so a clean status could not be trusted.
        if (HasRepositoryFilters(path, git) is null or true)
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        var status = git.Run(path, ["status", "--porcelain", "--ignore-submodules=none", "--untracked-files=normal"], Timeout);
        if (status is not { Status: 0 })
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        // Any status line at all is an uncommitted change.
        if (status.Value.Stdout.Length != 0)
        {
            return Keep(WorktreeKeptReason.Uncommitted);
        }

        // With -v the tag is lowercase for assume-unchanged entries and S for skip-worktree ones;
        // both hide edits from status.
        var indexEntries = git.Run(path, ["ls-files", "-v", "-s", "-z"], Timeout);
        if (indexEntries is not { Status: 0 })
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        var hidingChanges = false;
        foreach (var record in indexEntries.Value.Records)
        {
            // Tag, mode and the rest of the record; a record that does not split that way is not understood.
            var fields = record.Split(' ', 3);
            // An empty tag or fewer than three space-separated parts means the output is not
            // understood, and an unreadable answer keeps.
            if (fields.Length != 3 || fields[0].Length == 0)
            {
                return Keep(WorktreeKeptReason.Unattributed);
            }

            // Mode 160000 is a gitlink, a submodule entry whose own repository sits inside the
            // worktree.
            if (fields[1] == "160000")
            {
                return Keep(WorktreeKeptReason.NestedRepository);
            }

            if (fields[0][0] == 'S' || char.IsLower(fields[0][0]))
            {
                hidingChanges = true;
            }
        }

        // A modules directory in the admin directory holds submodule repositories, which removal
        // would take with them.
        if (KindOf(admin + @"\modules") == PathKind.Directory)
        {
            return Keep(WorktreeKeptReason.NestedRepository);
        }

        // Checked only after every record is read, so a gitlink later in the list still reports
        // NestedRepository instead.
        if (hidingChanges)
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        if (defaultBranch is null)
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        // Ancestry, not identity.
        var ancestor = git.Run(path, ["merge-base", "--is-ancestor", "HEAD", defaultBranch], Timeout);
        // Exit 1 means HEAD is not an ancestor; any other code, or no run at all, is an unanswered
        // question.
        if (ancestor is not { Status: 0 or 1 })
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        if (ancestor.Value.Status == 1)
        {
            return Keep(WorktreeKeptReason.Unmerged);
        }

        // Both files, not just HEAD.
        var touched = new[] { "index", "HEAD" }
            .Select(name => admin + @"\" + name)
            .Where(File.Exists)
            .Select(File.GetLastWriteTimeUtc)
            .ToList();
        // Neither file existing leaves no way to tell when the worktree was last used.
        if (touched.Count == 0)
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        // Example: with the newest write 20 hours before utcNow the gap is within one day, so it
        // counts as active.
        if (utcNow - touched.Max() <= IdleThreshold)
        {
            return Keep(WorktreeKeptReason.Active);
        }

        // Asked only once cheaper checks have passed, since finding process handles on a tree is
        // costly.
        if (whoHolds(path).Count > 0)
        {
            return Keep(WorktreeKeptReason.InUse);
        }

        if (BlocksRemoval(path))
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        // Every ignored file, which is what removing the worktree would take with it.
        var ignoredPaths = git.Run(path, ["ls-files", "--others", "--ignored", "--exclude-standard", "-z"], Timeout);
        if (ignoredPaths is not { Status: 0 })
        {
            return Keep(WorktreeKeptReason.Unattributed);
        }

        // An environment file anywhere wins over the rebuildable test, even inside a rebuilt
        // folder such as node_modules.
        if (ignoredPaths.Value.Records.Any(IsEnvFile))
        {
            return new WorktreeVerdict(null, IgnoredFiles.EnvFile);
        }

        var records = ignoredPaths.Value.Records;
        return new WorktreeVerdict(
            null,
            records.Length == 0 ? IgnoredFiles.None
            : records.All(ComesBackWithABuild) ? IgnoredFiles.Rebuildable : IgnoredFiles.Irreplaceable);
    }

    /// <summary>Whether the repository adds anything to how a working tree is read on this machine.</summary>
    /// <remarks>
    /// Filters from the global and system scopes do not count. <c>null</c> is an unanswered question,
    /// and every caller keeps on one of those.
    /// </remarks>
    private static bool? HasRepositoryFilters(string path, GitCommand git)
    {
        if (git.Run(path, ["config", "--show-scope", "--get-regexp", @"^filter\."], Timeout) is not { } output)
        {
            return null;
        }

        return output.Status switch
        {
            0 => output.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Any(line => !line.StartsWith("global\t", StringComparison.Ordinal)
                    && !line.StartsWith("system\t", StringComparison.Ordinal)),
            1 => false,
            _ => null
        };
    }

    /// <summary>
    /// Whether any part of the path starts with <c>.env</c>, in any letter case - the classic local
    /// environment file.
    /// </summary>
    private static bool IsEnvFile(string path) =>
        path.Split('/').Any(part => part.StartsWith(".env", StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether a build puts this file back unaided: it is generated cache output, or inside a folder that is.</summary>
    private static bool ComesBackWithABuild(string path)
    {
        var parts = path.Split('/');
        return parts[^1].Equals("Thumbs.db", StringComparison.OrdinalIgnoreCase) || parts.Any(RebuiltFolders.Contains);
    }

    /// <summary>What the thing at <paramref name="path"/> is, without following it.</summary>
    public static PathKind? KindOf(string path)
    {
        var info = new FileInfo(path);
        // All bits set is what the attributes read as when nothing exists at the path.
        if (info.Attributes == (FileAttributes)(-1))
        {
            return null;
        }

        // Checked before Directory, since a directory link carries both flags and must not be
        // walked into.
        if ((info.Attributes & FileAttributes.ReparsePoint) != 0)
        {
            return PathKind.Other;
        }

        return (info.Attributes & FileAttributes.Directory) != 0 ? PathKind.Directory : PathKind.File;
    }

    /// <summary>The path with links followed and its form made canonical; the backslashed input when that fails.</summary>
    public static string Canonical(string path) =>
        PathForms.TryCanonical(PathResolver.Follow(path.Replace('/', '\\')) ?? path, out var canonical)
            ? canonical
            : path.Replace('/', '\\');

    /// <summary>Resolves a pointer file the way git does: relative to the directory it lives in.</summary>
    private static string? Resolve(string pointer, string relativeTo) =>
        Canonical(Path.GetFullPath(pointer.Replace('/', '\\'), relativeTo));

    /// <summary>Path equality where a missing left side never matches.</summary>
    private static bool Same(string? a, string? b) => a is not null && PathForms.IsSame(a, b);

    /// <summary>The administrative directory a worktree's <c>.git</c> file names, without following links.</summary>
    public static string? AdminOf(string path)
    {
        if (KindOf(path) != PathKind.Directory || KindOf(path + @"\.git") != PathKind.File)
        {
            return null;
        }

        try
        {
            var pointer = File.ReadAllText(path + @"\.git");
            // A .git file that does not start with the gitdir prefix is not a worktree pointer.
            return pointer.StartsWith("gitdir: ", StringComparison.Ordinal) ? Resolve(pointer["gitdir: ".Length..].TrimEnd('\r', '\n'), path) : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>The repository an administrative directory belongs to, on the layout every worktree has.</summary>
    public static string? MainRepositoryOf(string admin)
    {
        var administrative = Path.GetDirectoryName(admin);
        var dotGit = administrative is null ? null : Path.GetDirectoryName(administrative);
        // Only the layout repository\.git\worktrees\name is accepted; anything else gives null.
        if (dotGit is null
            || !Path.GetFileName(administrative!).Equals("worktrees", StringComparison.OrdinalIgnoreCase)
            || !Path.GetFileName(dotGit).Equals(".git", StringComparison.OrdinalIgnoreCase)
            || KindOf(dotGit) != PathKind.Directory)
        {
            return null;
        }

        return Path.GetDirectoryName(dotGit);
    }

    /// <summary>The worktree an administrative directory points back at, kept only when the two agree.</summary>
    public static string? WorktreeOfAdmin(string admin)
    {
        try
        {
            var gitFile = Resolve(File.ReadAllText(admin + @"\gitdir").TrimEnd('\r', '\n'), admin);
            // The gitdir file must name a .git file; any other target is not a worktree this admin
            // directory owns.
            return Path.GetFileName(gitFile).Equals(".git", StringComparison.OrdinalIgnoreCase)
                ? Canonical(Path.GetDirectoryName(gitFile)!)
                : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Whether anything in the worktree's tree stands in the way of removing it.</summary>
    /// <remarks>
    /// Presence is the test: a nested <c>.git</c>, any reparse point, a folder that looks like a
    /// repository of its own (a <c>HEAD</c> file beside <c>objects</c> and <c>refs</c>), or a folder that
    /// cannot be read all answer <c>true</c>.
    /// </remarks>
    public static bool BlocksRemoval(string path) =>
        BlocksRemoval(new DirectoryInfo(path), isRoot: true);

    private static bool BlocksRemoval(DirectoryInfo folder, bool isRoot)
    {
        var inside = new List<DirectoryInfo>();
        var hasHead = false;
        try
        {
            foreach (var item in folder.EnumerateFileSystemInfos(
                         "*",
                         new EnumerationOptions { AttributesToSkip = FileAttributes.None, IgnoreInaccessible = false, MatchType = MatchType.Win32 }))
            {
                if (item.Name == ".git")
                {
                    // The linked worktree's own pointer - the one that gets removed on purpose.
                    if (isRoot)
                    {
                        continue;
                    }

                    // A .git below the root is another repository or worktree nested inside.
                    return true;
                }

                if ((item.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    return true;
                }

                // Only noted here; whether objects and refs sit beside it is known once the whole
                // folder has been listed.
                if (item.Name == "HEAD" && item is FileInfo)
                {
                    hasHead = true;
                }

                if (item is DirectoryInfo directory)
                {
                    inside.Add(directory);
                }
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return true;
        }

        // A HEAD file beside objects and refs is a repository of its own.
        if (!isRoot && hasHead && inside.Any(item => item.Name == "objects") && inside.Any(item => item.Name == "refs"))
        {
            return true;
        }

        // Recursion stops at the first blocking subfolder.
        return inside.Any(item => BlocksRemoval(item, isRoot: false));
    }
}
