using System.IO;

namespace QuasaLor.Core.Disk;

/// <summary>
/// The duplicates card's classifier; Other is only ever the fallback.
/// </summary>
public static class DuplicateKinds
{
    /// <summary>
    /// Installer extensions, compared case-insensitively, win first;
    /// otherwise the file kind decides, disk images counting as installers.
    /// </summary>
    public static DuplicateKind Of(string path)
    {
        // A file without an extension yields "", which is not an installer, so FileKinds decides.
        var extension = Path
            .GetExtension(path).TrimStart('.')
            .ToLowerInvariant();
        // The installer check runs first, so an .exe is an Installer whatever FileKinds reports.
        if (!Installers.Contains(extension))
            return FileKinds.Of(path) switch
            {
                FileKind.Video => DuplicateKind.Video,
                FileKind.Image => DuplicateKind.Photo,
                FileKind.DiskImage => DuplicateKind.Installer,
                FileKind.Document => DuplicateKind.Document,
                _ => DuplicateKind.Other,
            };
        return DuplicateKind.Installer;
    }

    /// <summary>
    /// Entries have no leading dot, matching the trimmed extension.
    /// </summary>
    private static readonly HashSet<string> Installers = new(
        [
            "exe", "msi", "msix", "msixbundle", "appx", "appxbundle",
        ],
        StringComparer.OrdinalIgnoreCase);
}

/// <summary>What a group of duplicates holds; Any is the filter that shows every group.</summary>
public enum DuplicateKind
{
    Any,
    Photo,
    Video,
    Document,
    Installer,
    Other,
}
