namespace QuasaLor.Painel.Components;

/// <summary>One line of the confirm panel — what to remove, how many, how much.</summary>
public sealed record CleanupLine(string Id, string Title, int Count, long Bytes);

/// <summary>An entry held back from the clean — shown as a warning, not a line.</summary>
public sealed record WarnedItem(string Path, long Bytes);

/// <summary>What the confirm panel shows — counts, bytes, and the warnings alongside.</summary>
public sealed record CleanupSummary(
	IReadOnlyList<CleanupLine> Lines,
	IReadOnlyList<WarnedItem>? TooBig = null,
	bool NoRecycleBin = false,
	/// <summary>Cloud roots — files there are synchronised copies, counted apart.</summary>
	IReadOnlyList<WarnedItem>? Cloud = null)
{
	/// <summary>
	/// Sums only Lines; TooBig and Cloud entries are held back from the clean, so they never add to
	/// this count.
	/// </summary>
	public int Count => Lines.Sum(line => line.Count);

	public long Bytes => Lines.Sum(line => line.Bytes);

	/// <summary>
	/// Goes by count, not bytes, so lines whose counts total zero read as empty even if they carry
	/// bytes.
	/// </summary>
	public bool IsEmpty => Count == 0;
}

/// <summary>An entry the engine could not remove — permission, busy file, vanished.</summary>
public sealed record RemovalFailure(string Path, string Reason);

/// <summary>What the result page shows.</summary>
public sealed record CleanupOutcome(
	IReadOnlyList<CleanupLine> Lines,
	long Bytes,
	TimeSpan Duration,
	/// <summary>Where the removed entries ended up.</summary>
	CleanDestination Destination,
	/// <summary>Empty when the run removed everything it selected.</summary>
	IReadOnlyList<RemovalFailure>? Failures = null,
	/// <summary>The ledger this run's totals come from, when one was read — the result
	/// page shows the running total and the achievements it just reached from it.</summary>
	LedgerReading? Ledger = null);

/// <summary>The totals after a run — read back from the ledger so the earlier runs count.</summary>
public sealed record LedgerReading(
	long Total,
	long TotalBefore,
	long Added,
	DateTime? Since,
	/// <summary>Thresholds this run reached, ascending.</summary>
	IReadOnlyList<long> Reached);

/// <summary>
/// Live progress of a running clean — the engine ticks after each entry, the result
/// page draws it.
/// </summary>
public sealed class CleaningProgress
{
	public int Total { get; private set; }

	public int Done { get; private set; }

	public string? CurrentPath { get; private set; }

	/// <summary>0 to 1, as a bar expects.</summary>
	public double Fraction => Total == 0 ? 0d : (double)Done / Total;

	public event Action? Changed;

	public void Start(int total)
	{
		Total = total;
		Done = 0;
		CurrentPath = null;
		// Fires even when the values match the last run, so a page can reset its bar.
		Changed?.Invoke();
	}

	/// <summary>
	/// Done is the running count, not a step to add, so a repeated report leaves the bar where it
	/// was.
	/// </summary>
	public void Report(int done, string? path)
	{
		Done = done;
		CurrentPath = path;
		Changed?.Invoke();
	}
}
