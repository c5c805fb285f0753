using QuasaLor.Core.Startup;
using QuasaLor.Platform.Elevation;

namespace QuasaLor.Platform.Startup;

/// <summary>
/// The part of a startup round the elevated helper carries out.
/// </summary>
public sealed class StartupRound(StartupHives hives, ScheduledTasks tasks, IStartupWriter writer)
{
    private readonly StartupHives _hives = hives;
    private readonly ScheduledTasks _tasks = tasks;
    private readonly IStartupWriter _writer = writer;

    /// <summary>One item's name as the round carries it: the kind of entry, a bar, the entry itself.</summary>
    public static string Item(StartupSource source, string entry) => source + "|" + entry;

    /// <param name="action">
    /// startup-on or startup-off to switch an entry; any other action removes it.
    /// </param>
    /// <param name="items">As produced by <see cref="Item"/>.</param>
    /// <param name="removeFile">Removes one file of the machine-wide startup folder; false when it could not.</param>
    public ElevationOutcome Run(string action, IReadOnlyList<string> items, Func<string, bool> removeFile)
    {
        // Items are sorted into done or refused, and every item lands in exactly one of them, so
        // the caller can report each one back.
        var done = new List<string>();
        var refused = new List<string>();
        foreach (var item in items)
        {
            // The first bar splits kind from entry, so an entry that itself holds a bar still
            // reaches the writer whole.
            var at = item.IndexOf('|');
            // Anything malformed, of an unknown kind or no longer present is refused before any
            // write, so the round only touches entries it can see on this machine.
            if (at < 0 || !Enum.TryParse(item[..at], out StartupSource source) || !IsReal(source, item[(at + 1)..]))
            {
                refused.Add(item);
                continue;
            }

            var entry = item[(at + 1)..];
            try
            {
                switch (action)
                {
                    case ElevatedActionIds.StartupOn:
                        _writer.Set(source, entry, on: true);
                        break;
                    case ElevatedActionIds.StartupOff:
                        _writer.Set(source, entry, on: false);
                        break;
                    default:
                        // For the machine-wide folder the file goes first; if it stays, the
                        // IOException refuses the item and the writer's record is left alone.
                        if (source == StartupSource.FolderMachine && !removeFile(Path.Combine(_hives.MachineFolder, entry)))
                            throw new IOException();
                        _writer.Remove(source, entry);
                        break;
                }

                done.Add(item);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                refused.Add(item);
            }
        }

        return new ElevationOutcome(done, refused);
    }

    /// <summary>
    /// Folder entries must be a bare file name, so a path like "..\x" never resolves outside the
    /// machine startup folder.
    /// </summary>
    private bool IsReal(StartupSource source, string entry) => source switch
    {
        StartupSource.RegistryMachine or StartupSource.RegistryMachine32 => Hold(source, entry),
        StartupSource.FolderMachine => entry == Path.GetFileName(entry) && File.Exists(Path.Combine(_hives.MachineFolder, entry)),
        StartupSource.ScheduledTask => LogonTask.IsThirdParty(entry) && _tasks.Exists(entry),
        _ => false,
    };

    private bool Hold(StartupSource source, string entry)
    {
        // The null-forgiving Value assumes Run answers for both registry kinds, the only kinds
        // routed here.
        var (hive, path) = _hives.Run(source)!.Value;
        using var key = hive.OpenSubKey(path);
        return key?.GetValue(entry) != null;
    }
}

/// <summary>
/// What one elevated round settled.
/// </summary>
public sealed record ElevationOutcome(IReadOnlyList<string> Done, IReadOnlyList<string> Refused);
