using System.IO;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;

namespace QuasaLor.Platform.Startup;

/// <summary>
/// Switches startup items on and off and removes them: this user's in this process, the machine's
/// through the elevated helper, all of one call in one request, so one prompt.
/// </summary>
public sealed class StartupController
{
    private readonly StartupHives hives;
    private readonly IStartupWriter writer;
    private readonly Func<ElevatedRequest, CancellationToken, Task<ElevatedResult?>> elevated;

    /// <param name="tasks">Not read here: the writer changes the tasks through its own.</param>
    /// <param name="elevated">Runs a request in the elevated helper; null when the prompt was declined or nothing came back.</param>
    public StartupController(StartupHives hives, ScheduledTasks tasks, IStartupWriter writer,
        Func<ElevatedRequest, CancellationToken, Task<ElevatedResult?>> elevated)
    {
        this.hives = hives;
        this.writer = writer;
        this.elevated = elevated;
    }

    /// <summary>Turns one item on or off.</summary>
    public async Task<StartupChangeOutcome> SetAsync(StartupItem item, bool on)
    {
        if (!item.CanToggle) return StartupChangeOutcome.Refused;
        var (done, cancelled) = await ChangeAsync([item], on ? ElevatedActionIds.StartupOn : ElevatedActionIds.StartupOff,
            found => writer.Set(found.Source, Entry(found), on));
        return done.Count == 1 ? StartupChangeOutcome.Done
            : cancelled ? StartupChangeOutcome.Cancelled
            : StartupChangeOutcome.Refused;
    }

    /// <summary>Turns the items off; gives those that are off now, and whether the prompt was declined.</summary>
    public Task<(IReadOnlyList<StartupItem>, bool)> TurnOffAsync(IReadOnlyList<StartupItem> items) =>
        ChangeAsync(items.Where(item => item.CanToggle).ToList(), ElevatedActionIds.StartupOff,
            item => writer.Set(item.Source, Entry(item), false));

    /// <summary>
    /// Removes the items; a file in this user's startup folder goes the way <paramref name="mode"/>
    /// says, through the cleaner. Gives those removed, and whether the prompt was declined.
    /// </summary>
    public Task<(IReadOnlyList<StartupItem>, bool)> RemoveAsync(IReadOnlyList<StartupItem> items, RemovalMode mode, Cleaner cleaner) =>
        ChangeAsync(items.Where(item => item.Source != StartupSource.MsixLogon).ToList(), ElevatedActionIds.StartupRemove, item =>
        {
            if (item.Source == StartupSource.FolderUser)
            {
                var file = Path.Combine(hives.UserFolder, Entry(item));
                // RemoveAsync gives the shell's file operation the single-threaded apartment it wants.
                var report = cleaner.RemoveAsync([new CleanupItem(file, 0)], mode).GetAwaiter().GetResult();
                // The shortcut stays: its switch is left too, so the list still shows it.
                if (report.Failures.Count > 0) throw new IOException(report.Failures[0].Reason);
            }
            writer.Remove(item.Source, Entry(item));
        });

    /// <summary>
    /// The machine's items go to the helper together, as <paramref name="action"/>; the user's are
    /// changed here one by one, a refusal leaving that one as it was.
    /// </summary>
    private async Task<(IReadOnlyList<StartupItem>, bool)> ChangeAsync(IReadOnlyList<StartupItem> items, string action,
        Action<StartupItem> here)
    {
        var done = new List<StartupItem>();
        await Task.Run(() =>
        {
            foreach (var item in items.Where(item => !item.NeedsAdmin))
            {
                try
                {
                    here(item);
                    done.Add(item);
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException or IOException or InvalidOperationException) { }
            }
        });

        var cancelled = false;
        if (Request(items, action) is { } request)
        {
            var result = await elevated(request, CancellationToken.None);
            cancelled = result is null;
            var settled = result?.Tasks.SelectMany(task => task.Removed).ToHashSet() ?? [];
            done.AddRange(items.Where(item => item.NeedsAdmin && settled.Contains(item.Id)));
        }
        return (done, cancelled);
    }

    /// <summary>
    /// What the helper is asked for the items that need an administrator: one task naming each by
    /// its id, which is the helper's "Source|entry"; null when there is none.
    /// </summary>
    private static ElevatedRequest? Request(IReadOnlyList<StartupItem> items, string action)
    {
        var machine = items.Where(item => item.NeedsAdmin).Select(item => item.Id).ToList();
        return machine.Count == 0 ? null : new ElevatedRequest([new ElevatedTask(action, machine)]);
    }

    /// <summary>The entry the writer and the helper take: the id less its source.</summary>
    private static string Entry(StartupItem item) => item.Id[(item.Id.IndexOf('|') + 1)..];
}
