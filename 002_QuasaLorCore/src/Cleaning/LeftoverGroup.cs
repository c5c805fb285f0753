namespace QuasaLor.Core.Cleaning;

/// <summary>What one program left behind, or one name's orphan folders: the folders and
/// shortcuts that can be cleaned, and the registry keys that are only reported.</summary>
public sealed record LeftoverGroup(
    string Id,
    string Title,
    IReadOnlyList<CleanupItem> Items,
    IReadOnlyList<string> RegistryKeys,
    /// <summary>The group of Start-menu shortcuts whose targets are gone.</summary>
    bool IsShortcuts = false)
{
    public long TotalSize => Items.TotalSize();
}
