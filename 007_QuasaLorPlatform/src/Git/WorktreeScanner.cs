/*
 * Finds git worktrees inside the user's project folders and sorts them into ones offered for
 * cleanup and ones kept with a reason. Scan canonicalizes each root, and Discover walks folders to
 * collect repositories. Candidates reads each repository's .git\worktrees entries to find worktree
 * folders inside a root. WorktreeProbe then judges each candidate, and DirectoryWalker measures
 * it. Git, the process lookup and the clock are passed in as delegates; ForThisUser supplies the
 * machine's own.
 */
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Git;

/// <remarks>Reads the machine, never changes it.</remarks>
public sealed class WorktreeScanner
{
    private readonly IReadOnlyList<string> _folders;
    /// <summary>
    /// May return null when git is not installed, and Scan then returns Nothing.
    /// </summary>
    private readonly Func<GitCommand?> _git;
    private readonly Func<string, IReadOnlyList<string>> _whoHolds;
    private readonly Func<DateTime> _utcNow;
    /// <summary>
    /// A root is depth 0, so with 6, folders down to six levels below a root are checked for .git,
    /// but the sixth level is not searched further.
    /// </summary>
    private readonly int _maxDepth;

    public WorktreeScanner(
        IReadOnlyList<string> folders, Func<GitCommand?> git, Func<string, IReadOnlyList<string>> whoHolds,
        Func<DateTime> utcNow, int maxDepth = 6)
    {
        _folders = folders;
        _git = git;
        _whoHolds = whoHolds;
        _utcNow = utcNow;
        _maxDepth = maxDepth;
    }

    /// <summary>The one to use in production: this Windows user's facts, this computer's git.</summary>
    public static WorktreeScanner ForThisUser() => new(
        SystemFacts.ProjectFolders(),
        GitCommand.Installed,
        RunningApps.Holding,
        static () => DateTime.UtcNow);

    public WorktreeScanResult Scan(CancellationToken cancel = default)
    {
        var roots = _folders.Select(WorktreeProbe.Canonical).ToList();
        // Case-insensitive and sorted, so a repository reached both directly and through one of
        // its worktrees is kept once, and repositories are handled in name order.
        var repositories = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var root in roots)
            Discover(root, 0, repositories, cancel);

        // Repositories without candidates are dropped first, so git is only located when there is
        // something to judge.
        var pending = repositories
            .Select(repository => (repository, Candidates: Candidates(repository, roots)))
            .Where(item => item.Candidates.Count > 0)
            .ToList();
        if (pending.Count is 0 || cancel.IsCancellationRequested || _git() is not { } git)
            return WorktreeScanResult.Nothing;

        var offered = new List<CleanupItem>();
        var kept = new List<KeptWorktree>();
        foreach (var (repository, candidates) in pending)
        {
            // Cancelling partway discards everything found so far instead of returning a partial
            // result.
            if (cancel.IsCancellationRequested)
                return WorktreeScanResult.Nothing;

            // Fetched once per repository and shared by all its candidates.
            var listed = WorktreeProbe.Listed(repository, git);
            var defaultCommit = WorktreeProbe.DefaultBranchCommit(repository, git);
            foreach (var candidate in candidates)
            {
                var verdict = WorktreeProbe.Verdict(
                    candidate.Path, candidate.Admin, listed, defaultCommit, git, _utcNow(), _whoHolds);
                // A candidate whose .git is not a file, for example one deleted since Candidates
                // ran, gets size 0 instead of being walked.
                var size = WorktreeProbe.KindOf(candidate.Path + "\\.git") is WorktreeProbe.PathKind.File
                    ? DirectoryWalker.MeasureFreed(candidate.Path, cancel)
                    : 0;
                if (verdict.Kept is { } reason)
                    kept.Add(new KeptWorktree(candidate.Path, size, reason));
                else
                    offered.Add(new CleanupItem(candidate.Path, size, Note(verdict.Ignored), verdict.Ignored is IgnoredFiles.None, WorktreeOf: candidate.Repository));
            }
        }

        // Both lists are largest first.
        return new WorktreeScanResult(
            offered.OrderByDescending(item => item.Size).ToList(),
            kept.OrderByDescending(item => item.Size).ToList());
    }

    private static string? Note(IgnoredFiles ignored) => ignored switch
    {
        IgnoredFiles.EnvFile => L10n.Core("core.worktree.note.envFile"),
        IgnoredFiles.Irreplaceable => L10n.Core("core.worktree.note.ignoredFiles"),
        _ => null,
    };

    /// <summary>Every directory that is a repository, searching only where the user keeps projects. Never follows a reparse point, never passes one kept folder.</summary>
    private void Discover(string path, int depth, ISet<string> repositories, CancellationToken cancel)
    {
        if (cancel.IsCancellationRequested)
            return;

        // A kind not matched below, such as no .git at all, falls through to searching the
        // children.
        switch (WorktreeProbe.KindOf(path + "\\.git"))
        {
            case WorktreeProbe.PathKind.Directory:
                repositories.Add(path); // this folder is a repository; do not search inside it
                return;
            // A .git file marks a worktree, so its main repository is recorded and the worktree
            // itself is not searched.
            case WorktreeProbe.PathKind.File:
                if (WorktreeProbe.AdminOf(path) is { } admin && WorktreeProbe.MainRepositoryOf(admin) is { } main)
                    repositories.Add(main);
                return;
            case WorktreeProbe.PathKind.Other:
                return;
        }

        if (depth >= _maxDepth)
            return;
        try
        {
            // A default AttributesToSkip means hidden and system folders are searched too, while
            // IgnoreInaccessible passes over entries that cannot be read.
            foreach (var child in new DirectoryInfo(path).EnumerateDirectories("*", new EnumerationOptions
                     {
                         AttributesToSkip = default,
                         IgnoreInaccessible = true,
                     }))
            {
                // Junctions and symlinks are never followed, and folder names in SkippedFolders
                // are not entered.
                if ((child.Attributes & FileAttributes.ReparsePoint) is 0 && !WorktreeProbe.SkippedFolders.Contains(child.Name))
                    Discover(child.FullName, depth + 1, repositories, cancel);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A folder you cannot read is simply not scanned.
        }
    }

    /// <summary>
    /// Walks each admin folder under .git\worktrees in name order and reads the worktree path it
    /// points to. An entry is skipped when that path cannot be read, lies outside every root, is
    /// missing or is not a folder, or has its own .git folder.
    /// </summary>
    private static List<Candidate> Candidates(string repository, IReadOnlyList<string> roots)
    {
        var worktrees = repository + "\\.git\\worktrees";
        var found = new List<Candidate>();
        if (!Directory.Exists(worktrees))
            return found;

        // Ordering by name keeps the candidate list in the same order on every scan.
        foreach (var admin in Directory.EnumerateDirectories(worktrees).Order(StringComparer.OrdinalIgnoreCase))
        {
            var adminPath = WorktreeProbe.Canonical(admin);
            if (WorktreeProbe.WorktreeOfAdmin(adminPath) is not { } path)
                continue;
            // Only what sits inside a folder you keep. The main repository lives there too: never propose it.
            if (!roots.Any(root => PathForms.IsSameOrInside(path, root)))
                continue;
            // Present on disk as a folder; a missing one left only its registration behind.
            if (WorktreeProbe.KindOf(path) is not WorktreeProbe.PathKind.Directory)
                continue;
            // A folder with its own .git directory is a repository, not a worktree.
            if (WorktreeProbe.KindOf(path + "\\.git") is WorktreeProbe.PathKind.Directory)
                continue;
            found.Add(new Candidate(path, adminPath, repository));
        }
        return found;
    }

    private sealed record Candidate(string Path, string Admin, string Repository);
}
