namespace QuasaLor.Core.Agent;

/// <summary>
/// Which apps hold the most memory, for the tray panel's list.
/// </summary>
public static class MemoryHogs
{
    /// <summary>
    /// The apps holding the most memory, largest first, at most <paramref name="limit"/>. The
    /// processes of one app are added together under its name. Left out: this app itself, and
    /// Windows' own processes, which run from under <paramref name="windowsDir"/> or whose file
    /// could not be read, since asking them to close would do nothing.
    /// </summary>
    public static IReadOnlyList<RunningApp> Top(IEnumerable<RunningApp> apps, int limit,
        string selfName, string windowsDir)
    {
        var windows = windowsDir.TrimEnd('\\') + '\\';
        return apps
            .Where(app => !string.Equals(app.Name, selfName, StringComparison.OrdinalIgnoreCase))
            .GroupBy(app => app.Name, StringComparer.OrdinalIgnoreCase)
            // One process of an app that is Windows' own, or unreadable, takes the whole app out.
            .Where(group => group.All(app => app.Path is { } path
                && !path.StartsWith(windows, StringComparison.OrdinalIgnoreCase)))
            .Select(group => new RunningApp(group.Key, group.Sum(app => app.Bytes), group.First().Path))
            .OrderByDescending(app => app.Bytes)
            .ThenBy(app => app.Name, StringComparer.OrdinalIgnoreCase)
            .Take(limit)
            .ToList();
    }

    /// <summary>
    /// The list to show next: while the same apps are on top, they keep the order already shown,
    /// with fresh sizes, so the rows do not jump about as sizes move; once the set of apps
    /// changes, the fresh ranking is shown.
    /// </summary>
    public static IReadOnlyList<RunningApp> Steady(List<RunningApp> current, IReadOnlyList<RunningApp> top)
    {
        var fresh = top.ToDictionary(app => app.Name, StringComparer.OrdinalIgnoreCase);
        if (current.Count != top.Count || !current.All(app => fresh.ContainsKey(app.Name)))
            return top;
        return current.Select(app => fresh[app.Name]).ToList();
    }
}
