/*
 * Orders and filters installed apps as views that leave each app unchanged: sorting materialises a
 * new list, while matching stays a lazy filter.
 */
namespace QuasaLor.Core.Apps;

/// <summary>Order and search of the apps. Nothing but a view of the list.</summary>
public static class AppOrder
{
    /// <summary>
    /// Any sort other than Name or LastUsed falls to largest size first. LastUsed puts dated apps
    /// first, newest first, and undated ones after. Ties always fall back to name.
    /// </summary>
    public static IReadOnlyList<InstalledApp> Sorted(this IEnumerable<InstalledApp> apps, AppSort sort) =>
        (sort switch
        {
            AppSort.Name => apps.OrderBy(app => app.Name, StringComparer.CurrentCultureIgnoreCase),
            AppSort.LastUsed => apps
                .OrderBy(app => !app.LastUsed.HasValue)
                .ThenByDescending(app => app.LastUsed)
                .ThenBy(app => app.Name, StringComparer.CurrentCultureIgnoreCase),
            _ => apps
                .OrderByDescending(app => app.Size)
                .ThenBy(app => app.Name, StringComparer.CurrentCultureIgnoreCase),
        }).ToList();

    /// <summary>
    /// A null or blank search returns the input as is. Otherwise the trimmed text must appear in
    /// the name or the publisher, and a null publisher never matches.
    /// </summary>
    public static IEnumerable<InstalledApp> Matching(this IEnumerable<InstalledApp> apps, string? search) =>
        string.IsNullOrWhiteSpace(search)
            ? apps
            : apps.Where(app =>
                app.Name.Contains(search.Trim(), StringComparison.CurrentCultureIgnoreCase)
                || (app.Publisher?.Contains(search.Trim(), StringComparison.CurrentCultureIgnoreCase) ?? false));
}
