using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuasaLor.Core.Cleaning;

/// <summary>Where a cleanup's bytes went. The ledger's first question.</summary>
public enum LedgerDestination
{
    Recycled,
    EmptiedTrash,
    DeletedForGood
}

/// <summary>The local ledger of space QuasaLor has freed. Every "you've freed" figure in the
/// app is this store, nothing else: nothing goes online and nothing crosses the machine.</summary>
public sealed class CleanupLedger
{
    /// <summary>The counted 10 GB, 50 GB, 100 GB, 500 GB and 1 TB.</summary>
    public static readonly IReadOnlyList<long> Milestones =
        [10_000_000_000, 50_000_000_000, 100_000_000_000, 500_000_000_000, 1_000_000_000_000];

    /// <summary>Entries older than the newest are dropped; the totals are what the surfaces read.</summary>
    public const int EntryLimit = 2000;

    /// <summary>Counted-trash rows older than this are unreachable and dropped.</summary>
    public const int TrashLimit = 5000;

    /// <summary>
    /// Enums are stored as their names. Renaming a LedgerDestination member breaks reading existing
    /// files.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly List<LedgerEntry> _entries = [];
    private readonly List<ReachedMilestone> _reached = [];
    private readonly List<CountedTrashItem> _countedTrash = [];
    private readonly Dictionary<string, ChannelTotal> _perChannel = [];
    private string? _path;

    public CleanupLedger(string filePath)
    {
        _path = filePath;
    }

    public static string DefaultPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "QuasaLor", "Ledger.json");

    public long Total { get; private set; }

    public int Cleanups { get; private set; }

    public DateTime? Since { get; private set; }

    public IReadOnlyDictionary<string, ChannelTotal> PerChannel => _perChannel;

    public IReadOnlyList<LedgerEntry> Entries => _entries;

    public IReadOnlyList<ReachedMilestone> Reached => _reached;

    public IReadOnlyList<CountedTrashItem> CountedTrash => _countedTrash;

    /// <summary>A damaged ledger starts fresh with the old file set aside beside it.</summary>
    public static CleanupLedger Load(string path)
    {
        var ledger = new CleanupLedger(path);
        string text;
        try
        {
            text = File.ReadAllText(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A missing or unreadable file yields an empty ledger and leaves the file where it is.
            // Only JSON that fails to parse is moved aside.
            return ledger;
        }

        try
        {
            // A literal JSON null is treated as damage, the same as malformed JSON.
            var stored = JsonSerializer.Deserialize<Stored>(text, Options) ?? throw new JsonException();
            ledger.Apply(stored);
        }
        catch (JsonException)
        {
            // This machine's record, not a copy elsewhere: the original is set aside, never restored.
            var aside = Path.Combine(Path.GetDirectoryName(path)!,
                $"Ledger.unreadable-{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}.json");
            try
            {
                // If the move fails, the damaged file stays in place, and the next Save overwrites
                // it with this empty ledger.
                File.Move(path, aside);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        return ledger;
    }

    /// <summary>The total stays the truth on disk: cleanups this build does not know about still count.</summary>
    private void Apply(Stored stored)
    {
        // The stored totals are taken as they are and are not recomputed from Entries, which may
        // hold only the most recent entries.
        Total = stored.Total;
        Cleanups = stored.Cleanups;
        Since = stored.Since;
        foreach (var (channel, channelTotal) in stored.PerChannel)
        {
            _perChannel[channel] = channelTotal;
        }

        _entries.AddRange(stored.Entries);
        _reached.AddRange(stored.Reached);
        _countedTrash.AddRange(stored.CountedTrash);
    }

    /// <summary>Persisted after every cleanup, and immediately when trash is emptied from inside the app,
    /// because there the count is known exactly and there is no reconciliation.</summary>
    public void Save()
    {
        // Save does nothing when no path is set.
        if (_path is null)
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

        /* A reader never sees a half-written ledger. The name carries a GUID, not the process ID: two
           processes share the machine, and their temp files must not collide. */
        var temp = $"{_path}.{Guid.NewGuid():N}.tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(
            new Stored(1, Total, Cleanups, Since, _perChannel, _entries, _reached, _countedTrash), Options));
        // The file is written in full under a temporary name first. The overwriting move then
        // replaces the ledger in one step.
        File.Move(temp, _path, overwrite: true);
    }

    /// <summary>The next milestone above the total, or null once all are crossed.</summary>
    public long? NextMilestone => Milestones.Cast<long?>().FirstOrDefault(milestone => milestone > Total);

    /// <summary>
    /// This is null once the total reaches 1 TB. Otherwise, for example, a 12 GB total leaves 38 GB
    /// to the 50 GB milestone.
    /// </summary>
    public long? RemainingToNext => NextMilestone is { } next ? next - Total : null;

    /// <summary>The date a milestone was reached at, for the NGB ladder's secondary line. First
    /// crossing wins: a lower cleanup recorded at a later date must not move the date.</summary>
    public DateTime? DateReached(long milestone) => _reached.FirstOrDefault(reached => reached.Bytes == milestone)?.Date;

    /// <summary>Channels by largest total first, name breaking ties, so the ledger never reorders on
    /// its own between renders.</summary>
    public IReadOnlyList<(string Channel, ChannelTotal Total)> ChannelsByBytes =>
        _perChannel.OrderByDescending(pair => pair.Value.Bytes)
            .ThenBy(pair => pair.Key, StringComparer.Ordinal)
            .Select(pair => (pair.Key, pair.Value))
            .ToList();

    /// <summary>
    /// One cleanup counted. The recycling channels count bytes and items whether a recycle confirmed or
    /// an emptied recycle bin reported; emptying the trash is a record of its own, since
    /// Recycled means the space is still in the trash. Nothing identifies the machine or kit.
    /// </summary>
    public LedgerRecord RecordCleanup(string channel, long bytes, int items, LedgerDestination destination,
        IEnumerable<string>? trashed = null, DateTime? date = null)
    {
        var when = date ?? DateTime.UtcNow;
        foreach (var path in trashed ?? [])
        {
            _countedTrash.Add(new CountedTrashItem(path, when));
        }

        // The oldest rows, at the front, are trimmed after the new ones are appended. Any count
        // over 5000 is cut back to exactly 5000.
        if (_countedTrash.Count > TrashLimit)
        {
            _countedTrash.RemoveRange(0, _countedTrash.Count - TrashLimit);
        }

        // Negative byte counts are clamped to zero before they reach the total. The items count is
        // not clamped.
        return Add(new LedgerEntry(when, channel, Math.Max(bytes, 0), items, destination));
    }

    /// <summary>
    /// An emptied bin counted. Items already counted when they were recycled are
    /// taken off the counted set and not counted a second time; only the unmatched remainder is added.
    /// </summary>
    public LedgerRecord RecordTrashEmptied(IEnumerable<TrashEntry> removed, string channel = "trash",
        DateTime? date = null)
    {
        long bytes = 0;
        var items = 0;
        foreach (var entry in removed)
        {
            // Only the first matching row is removed, so each bin entry cancels at most one
            // counted row. A second recycle of the same path keeps its own row until a second
            // entry arrives.
            var match = _countedTrash.FindIndex(item => SamePath(item.OriginalPath, entry.OriginalPath));
            if (match >= 0)
            {
                _countedTrash.RemoveAt(match);
                continue;
            }

            // Only bin entries with no counted row add their size here. Entries that were already
            // counted when they were recycled add nothing.
            bytes += entry.Size;
            items++;
        }

        return Add(new LedgerEntry(date ?? DateTime.UtcNow, channel, bytes, items, LedgerDestination.EmptiedTrash));
    }

    /// <summary>
    /// Forgets counted recycled items that are no longer in the bin (reconciled on the next
    /// launch). Only items on a drive whose bin was listed and recycled before the listing are
    /// considered; the rest are left alone. Returns whether any counted item was forgotten.
    /// </summary>
    public bool ReconcileTrash(IEnumerable<string> present, IEnumerable<string> listedDrives, DateTime listedAt)
    {
        // Counts how often each path appears in the bin, ignoring case. Two listed copies of one
        // path keep two counted rows, and a third row is forgotten.
        var paths = present
            .GroupBy(path => path, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Count(), StringComparer.OrdinalIgnoreCase);
        var drives = listedDrives.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Rows with no matching occurrence left in the listing are the ones forgotten; a matched
        // row only uses up one occurrence of its path.
        return _countedTrash.RemoveAll(item =>
        {
            // A row recycled at or after the listing time may be missing only because the listing
            // predates it. A drive that was not listed says nothing about the row, so the row is
            // kept.
            if (item.Date >= listedAt || !drives.Contains(Path.GetPathRoot(item.OriginalPath) ?? ""))
            {
                return false;
            }

            /* Per occurrence, not per row: a path recycled twice on a FAT volume, which resolves to the
               same bin name every time, is one entry in the bin and must clear one row. */
            if (paths.GetValueOrDefault(item.OriginalPath) == 0)
            {
                return true;
            }

            paths[item.OriginalPath]--;
            return false;
        }) > 0;
    }

    /// <summary>Resets the totals, the entries and the reached milestones; counting starts again from
    /// the given date.</summary>
    public void Reset(DateTime? date = null)
    {
        // The counted-trash rows survive a reset, so items recycled before it still are not
        // counted again when the bin is emptied.
        Total = 0;
        Cleanups = 0;
        _perChannel.Clear();
        _entries.Clear();
        _reached.Clear();
        Since = date ?? DateTime.UtcNow;
    }

    private static bool SamePath(string left, string right) => string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A failed recycle or empty adds zero: a failed cleanup changes neither the total nor the cleanup
    /// count.
    /// </summary>
    private LedgerRecord Add(LedgerEntry entry)
    {
        var before = Total;
        // Anything with neither bytes nor items counts as a no-op. Added and Total then report
        // zero and the unchanged total, and Since is not set.
        if (entry.Bytes <= 0 && entry.Items <= 0)
        {
            return new LedgerRecord(0, before, before, []);
        }

        // Since is only set by the first counted cleanup after a load or reset. Later entries
        // never move it.
        Since ??= entry.Date;
        Total += entry.Bytes;
        Cleanups++;
        _entries.Add(entry);
        if (_entries.Count > EntryLimit)
        {
            // Trimming only touches the entry history. Total, Cleanups and the per-channel sums
            // keep counting what was dropped.
            _entries.RemoveRange(0, _entries.Count - EntryLimit);
        }

        // A channel seen for the first time starts from zeros. LastDate always becomes this
        // entry's date, even if that date is older.
        var current = _perChannel.GetValueOrDefault(entry.Channel) ?? new ChannelTotal(0, 0, 0, null);
        _perChannel[entry.Channel] = new ChannelTotal(current.Bytes + entry.Bytes, current.Items + entry.Items,
            current.Cleanups + 1, entry.Date);

        /* An entry may cross several at once; the once-ness is the record, not an animated control. */
        List<long> crossed = Milestones.Where(milestone => milestone <= Total && DateReached(milestone) is null).ToList();
        _reached.AddRange(crossed.Select(milestone => new ReachedMilestone(milestone, entry.Date)));
        // The reached list is kept in ascending byte order. This holds even when several
        // milestones are added in one call.
        _reached.Sort((a, b) => a.Bytes.CompareTo(b.Bytes));

        return new LedgerRecord(entry.Bytes, before, Total, crossed);
    }

    private sealed record Stored(int Version, long Total, int Cleanups, DateTime? Since,
        Dictionary<string, ChannelTotal> PerChannel, List<LedgerEntry> Entries, List<ReachedMilestone> Reached,
        List<CountedTrashItem> CountedTrash);
}
