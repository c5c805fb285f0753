namespace QuasaLor.Platform.Git;

/// <summary>What a worktree holds that git ignores, and so what removing it would lose.</summary>
public enum IgnoredFiles
{
    None,
    EnvFile,
    Rebuildable,
    Irreplaceable,
}
