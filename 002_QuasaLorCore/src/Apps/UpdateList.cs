/*
 * Holds pending package updates and filters them for display: catalog names map to a source, and
 * Visible hides updates ignored at that exact new version, sorting the rest by name.
 */
namespace QuasaLor.Core.Apps;

public sealed record AppUpdate(
    string PackageId,
    string Name,
    string CurrentVersion,
    string NewVersion,
    UpdateSource Source);

public sealed record UpdateCheck(bool WingetMissing, IReadOnlyList<AppUpdate> Updates);

public static class UpdateList
{
    private const string StoreCatalog = "msstore";

    /// <summary>
    /// Only msstore, in any letter case, maps to Store; every other catalog name, including an
    /// empty one, maps to Winget.
    /// </summary>
    public static UpdateSource SourceOf(string catalogName) =>
        string.Equals(catalogName, StoreCatalog, StringComparison.OrdinalIgnoreCase)
            ? UpdateSource.Store
            : UpdateSource.Winget;

    /// Winget prints Unknown when a source refuses to answer for a package.
    public static bool IsKnownVersion(string version) =>
        !string.IsNullOrWhiteSpace(version) && !string.Equals(version, "Unknown", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An ignore entry hides an update only while its stored version equals NewVersion exactly, so
    /// a later release is shown again.
    /// </summary>
    public static bool IsIgnored(this AppUpdate update, IReadOnlyDictionary<string, string> ignored) =>
        ignored.TryGetValue(update.PackageId, out var version) && version == update.NewVersion;

    public static IReadOnlyList<AppUpdate> Visible(this IEnumerable<AppUpdate> updates, IReadOnlyDictionary<string, string> ignored) =>
        updates.Where(update => !update.IsIgnored(ignored)).OrderBy(update => update.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
}
