namespace QuasaLor.Painel.Components;

/// <summary>
/// Where a clean sends what it removes.
/// </summary>
public enum CleanDestination
{
    /// Into the Recycle Bin.
    Trash,

    /// Off the disk.
    Delete,
}
