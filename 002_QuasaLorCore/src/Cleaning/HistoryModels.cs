namespace QuasaLor.Core.Cleaning;

/// <summary>One cleanup as recorded in the history.</summary>
public sealed record LedgerEntry(DateTime Date, string Channel, long Bytes, int Items, LedgerDestination Destination);

/// <summary>What one channel has taken out in total.</summary>
public sealed record ChannelTotal(long Bytes = 0, int Items = 0, int Cleanups = 0, DateTime? LastDate = null);

/// <summary>A milestone a cleanup carried the running total across. <c>Date</c> is when that run happened.</summary>
public sealed record ReachedMilestone(long Bytes, DateTime Date);

/// <summary>A Recycle Bin entry by its original path.</summary>
public sealed record CountedTrashItem(string OriginalPath, DateTime Date);

/// <summary>A Recycle Bin entry by its original path and size.</summary>
public sealed record TrashEntry(string OriginalPath, long Size);

/// <summary>What one cleanup did to the lifetime total.</summary>
public sealed record LedgerRecord(long Added, long TotalBefore, long Total, IReadOnlyList<long> Reached);
