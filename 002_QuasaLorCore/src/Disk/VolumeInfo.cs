namespace QuasaLor.Core.Disk;

/// <summary>
/// One mounted drive, read from the machine.
/// </summary>
public sealed record VolumeInfo(
    string Root,
    string Label,
    VolumeKind Kind,
    long Total,
    long Free,
    bool IsReadOnly
)
{
    /// <summary>The used part of the drive, never below zero.</summary>
    public long Used => Math.Max(0, Total - Free);

    /// <summary>The drive letter on its own, without the path's backslash (<c>C:</c> instead of <c>C:\</c>).</summary>
    public string Letter => Root.TrimEnd('\\');

    /// <summary>
    /// The display name: the label and the letter together, the letter on its
    /// own for a drive without a label.
    /// </summary>
    public string Title => Label.Length > 0 ? $"{Label} ({Letter})" : Letter;

    /// <summary>
    /// Whether the drive is protected: read-only, a fixed disk, the system drive, a network
    /// share or a mounted disk image.
    /// </summary>
    public bool IsProtected => IsReadOnly
        || Kind is VolumeKind.Fixed or VolumeKind.System or VolumeKind.Network or VolumeKind.DiskImage;

    /// <summary>Whether this drive type can be ejected.</summary>
    public bool CanEject => Kind is VolumeKind.Removable or VolumeKind.Network;
}

/// <summary>What kind of drive a volume is.</summary>
public enum VolumeKind
{
    Fixed,
    System,
    Removable,
    External,
    Network,
    DiskImage,
}
