using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;

namespace QuasaLor.App.Channels;

/// <summary>Local redundancy classes as presentation copy. These classify
/// repeated evidence inside this host.</summary>
internal static class DuplicateKindTitles
{
    /// <summary>
    /// Any kind without its own case, including values added later, maps to the "other" title
    /// rather than throwing.
    /// </summary>
    public static string Title(this DuplicateKind kind) => L10n.String(kind switch
    {
        DuplicateKind.Video => "duplicates.kind.video",
        DuplicateKind.Photo => "duplicates.kind.photo",
        DuplicateKind.Installer => "duplicates.kind.installer",
        DuplicateKind.Document => "duplicates.kind.document",
        _ => "duplicates.kind.other",
    });
}
