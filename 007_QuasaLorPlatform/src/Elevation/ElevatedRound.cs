using QuasaLor.Core.Cleaning;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Startup;
using QuasaLor.Platform.TuneUp;

namespace QuasaLor.Platform.Elevation;

/// <summary>What a named action means — never the path itself.</summary>
public sealed class ElevatedRound(Cleaner cleaner, PathGate gate, IServiceControl services,
    StartupRound? startup = null, TuneUpRound? tuneUp = null, string? progressPath = null)
{
    private FolderAction? Find(string id)
    {
        var folder = ElevatedActionIds.Folder(id, gate.Context.Windows);
        if (folder is null)
        {
            return null;
        }

        string[] names = id switch
        {
            ElevatedActionIds.WindowsUpdateDownload => ["wuauserv", "bits"],
            ElevatedActionIds.DeliveryOptimization => ["dosvc"],
            _ => [],
        };
        return new FolderAction([folder], names);
    }

    /// <summary>
    /// Runs as administrator. Anything unknown is refused by name;
    /// everything else passes through the same gate and the same engine as
    /// the user's own folders.
    /// </summary>
    public ElevatedResult Run(ElevatedRequest request) =>
        new(request.Tasks.Select(RunTask).ToList());

    private ElevatedTaskResult RunTask(ElevatedTask task)
    {
        // "is A or B or C" binds as one pattern, so this reads as startup present and the action
        // being one of the three.
        if (startup is not null && task.Action is ElevatedActionIds.StartupOn or ElevatedActionIds.StartupOff
            or ElevatedActionIds.StartupRemove)
        {
            var outcome = startup.Run(task.Action, task.Items ?? [],
                file => cleaner.Remove([new CleanupItem(file, 0)], RemovalMode.Delete).Failures.Count == 0);
            return new ElevatedTaskResult(task.Action, outcome.Refused.Count == 0
                ? ElevatedTaskStatus.Done
                : outcome.Done.Count == 0 ? ElevatedTaskStatus.Refused : ElevatedTaskStatus.Partial,
                0, outcome.Done, [], outcome.Refused, null, null);
        }

        if (tuneUp is not null && task.Action.StartsWith("tune-", StringComparison.Ordinal))
        {
            return tuneUp.Run(task);
        }

        var action = Find(task.Action);
        if (action is null)
        {
            return new ElevatedTaskResult(task.Action, ElevatedTaskStatus.Refused, 0, [], [], [task.Action]);
        }

        Say(action.Folders[0]);
        var refused = new List<string>();
        var items = new List<CleanupItem>();
        // Without a list of items, everything directly inside the action's folders is taken; a
        // given list still has to pass IsExpected item by item.
        IEnumerable<string> wanted = task.Items ?? action.Folders.SelectMany(Children);
        foreach (var path in wanted)
        {
            if (IsExpected(path, action.Folders))
            {
                items.Add(new CleanupItem(path, 0));
            }
            else
            {
                refused.Add(path);
            }
        }

        // Nothing left to remove means no service is touched; any refusal makes the task Refused,
        // and an empty folder makes it Done.
        if (items.Count == 0)
        {
            return new ElevatedTaskResult(task.Action,
                refused.Count > 0 ? ElevatedTaskStatus.Refused : ElevatedTaskStatus.Done, 0, [], [], refused);
        }

        // Only services this call actually stopped are collected, so finally restarts those alone,
        // even when removal throws.
        var stopped = action.Services.Where(services.Stop).ToList();
        try
        {
            var report = cleaner.Remove(items, RemovalMode.Delete, null, step =>
            {
                // Steps with an empty Current are not written, which keeps blank lines out of the
                // progress file.
                if (step.Current.Length > 0)
                {
                    Say(step.Current);
                }
            });
            return new ElevatedTaskResult(task.Action,
                report.Failures.Count == 0 && refused.Count == 0 ? ElevatedTaskStatus.Done : ElevatedTaskStatus.Partial,
                report.Bytes, report.Removed.Select(item => item.Path).ToList(), report.Failures, refused);
        }
        finally
        {
            stopped.ForEach(services.Start);
        }
    }

    /// <summary>
    /// What the helper is about to do, written where the normal process
    /// can read it — an elevated round can run for minutes, and a dialog
    /// frozen for that long looks like a failure.
    /// </summary>
    private void Say(string line)
    {
        if (progressPath is not null)
        {
            ElevatedFiles.Say(progressPath, line);
        }
    }

    /// <summary>
    /// Refuses a path that has moved since it was scanned — a junction or
    /// a symlink put where the folder is.
    /// </summary>
    private bool IsExpected(string path, string[] folders)
    {
        try
        {
            var (final, _) = gate.Check(path);
            // The folder is resolved the same way as the path, so a folder that is itself reached
            // through a link still matches its real target; if it cannot be resolved, the folder
            // as written is used.
            return folders.Any(folder => PathForms.IsInside(final,
                PathResolver.Follow(folder) is {} chain && PathForms.TryCanonical(chain, out var real) ? real : folder));
        }
        catch (SafetyRefusal)
        {
            return false;
        }
    }

    /// <summary>The entries directly inside a folder; none if it cannot be read.</summary>
    private static IEnumerable<string> Children(string folder)
    {
        try
        {
            // ToList enumerates inside the try, so a failure while reading is caught here rather
            // than later in the caller's loop.
            return Directory.EnumerateFileSystemEntries(folder).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    private sealed record FolderAction(string[] Folders, string[] Services);
}
