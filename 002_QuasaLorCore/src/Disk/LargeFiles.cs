namespace QuasaLor.Core.Disk;

/// <summary>
/// The criteria for the list of large files: a minimum size, an idle age and an
/// optional file kind.
/// </summary>
public sealed record LargeFileFilter(
    long MinimumSize = 0,
    LargeFileAge Age = LargeFileAge.Any,
    FileKind? Kind = null
)
{
    /// <summary>
    /// The point in time before which the file must last have been used for it to
    /// count as "idle" — <c>null</c> when the age isn't restricted.
    /// </summary>
    /// <remarks>
    /// Three months counts back a fixed 90 days; six months and one year go by the
    /// calendar.
    /// </remarks>
    public static DateTime? Cutoff(LargeFileAge age, DateTime now) => age switch
    {
        LargeFileAge.ThreeMonths => now.AddDays(-90),
        LargeFileAge.SixMonths => now.AddMonths(-6),
        LargeFileAge.OneYear => now.AddYears(-1),
        _ => null,
    };

    /// <summary>
    /// The cutoff is strict: a file last used exactly at the limit is not idle.
    /// </summary>
    public bool Matches(LargeFile file, DateTime now)
    {
        // Size and kind are checked first because they need no date arithmetic; a null kind
        // accepts every kind.
        if (file.Size < MinimumSize || (Kind is { } kind && file.Kind != kind))
        {
            return false;
        }

        if (Cutoff(Age, now) is not { } limit)
        {
            return true;
        }

        // A file with no recorded use date counts as idle since forever, so it passes any age
        // cutoff.
        return (file.LastUsed ?? DateTime.MinValue) < limit;
    }
}

/// <summary>
/// Sorting the large-file list. A pure function: it saves the window from having to
/// deal with three <c>IOrderedEnumerable</c> ways of reading the same list.
/// </summary>
public static class LargeFileOrder
{
    public static IReadOnlyList<LargeFile> Sorted(
        this IEnumerable<LargeFile> files,
        LargeFileSort sort
    ) =>
        (
            sort switch
            {
                LargeFileSort.Size => files
                    .OrderByDescending(file => file.Size)
                    .ThenBy(
                        file => file.Name,
                        StringComparer.CurrentCultureIgnoreCase
                    ),
                LargeFileSort.LastUsed => files
                    .OrderBy(file => file.LastUsed ?? DateTime.MinValue)
                    .ThenBy(
                        file => file.Name,
                        StringComparer.CurrentCultureIgnoreCase
                    ),
                _ => files
                    .OrderBy(
                        file => file.Name,
                        StringComparer.CurrentCultureIgnoreCase
                    )
                    .ThenBy(file => file.Path, StringComparer.Ordinal),
            }
        ).ToList();
}
