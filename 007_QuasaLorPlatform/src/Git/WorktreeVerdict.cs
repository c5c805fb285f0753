using QuasaLor.Core.Cleaning;

namespace QuasaLor.Platform.Git;

/// <summary>The policy verdict and what it counted while reaching it.</summary>
public readonly record struct WorktreeVerdict(WorktreeKeptReason? Kept, IgnoredFiles Ignored = IgnoredFiles.None);

/// <summary>A worktree as <c>git worktree list</c> named it, with the path git prints and whether it is locked.</summary>
public readonly record struct ListedWorktree(string Path, bool IsLocked);
