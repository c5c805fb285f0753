using QuasaLor.Core.Apps;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Files;
using System.IO;
using Microsoft.Win32;

namespace QuasaLor.Platform.Apps;

/// <summary>Where programs may leave folders and shortcuts behind.</summary>
public sealed record LeftoverRoots(
    IReadOnlyList<string> Folders,
    IReadOnlyList<string> StartMenus)
{
    /// <summary>Everywhere an application can put data for this user.</summary>
    public static LeftoverRoots ForThisUser()
    {
        static string Known(Environment.SpecialFolder folder) =>
            Environment.GetFolderPath(folder);

        // LocalLow has no .NET enum value of its own; it sits beside LocalAppData.
        var local = Known(Environment.SpecialFolder.LocalApplicationData);
        // For example, "C:\Users\a\AppData\Local" gives "C:\Users\a\AppData\LocalLow".
        var localLow = Path.Combine(Path.GetDirectoryName(local) ?? local, "LocalLow");

        return new LeftoverRoots(
            new[]
            {
                Known(Environment.SpecialFolder.ApplicationData),
                local,
                localLow,
                Known(Environment.SpecialFolder.CommonApplicationData),
            },
            new[]
            {
                Known(Environment.SpecialFolder.Programs),
                Known(Environment.SpecialFolder.CommonPrograms),
            });
    }
}

/// <summary>
/// Looks for what programs leave behind after they are gone. The rules that
/// decide whether a folder belongs to one are in Core.
/// </summary>
public sealed class LeftoverScanner
{
    private readonly PathGate _gate;
    private readonly LeftoverRoots _roots;
    private readonly DateTime _now;
    private readonly Func<string, IReadOnlyList<string>> _holding;
    private readonly Func<string, IReadOnlyList<string>> _registryKeys;

    public const string ShortcutsGroup = "shortcuts";

    public LeftoverScanner(
        PathGate gate, LeftoverRoots roots, DateTime? now = null,
        Func<string, IReadOnlyList<string>>? holding = null,
        Func<string, IReadOnlyList<string>>? registryKeys = null)
    {
        _gate = gate;
        _roots = roots;
        // UTC, because the evidence times from Look are UTC.
        _now = now ?? DateTime.UtcNow;
        _holding = holding ?? RunningApps.Holding;
        _registryKeys = registryKeys ?? RegistryKeysNamed;
    }

    /// <summary>
    /// Folders that cannot be read are skipped, not aborted (a denied subtree
    /// must not hide the folders beside it). Reparse points are not followed.
    /// </summary>
    public IReadOnlyList<LeftoverGroup> FindOrphans(
        IReadOnlyList<InstalledApp> apps,
        System.Action<string>? onFolder = null,
        CancellationToken cancel = default)
    {
        var owners = LeftoverRules.OwnerNames(apps);
        var pathEntries = PathEntries();

        // Keyed by the normalized name, so matching folders under different roots form one group.
        // Name keeps the spelling seen first.
        var groups = new Dictionary<string, (string Name, List<CleanupItem> Items)>();

        static IReadOnlyList<string> EmptyList() => new List<string>(0);

        foreach (var root in _roots.Folders)
        {
            foreach (var folder in Folders(root))
            {
                cancel.ThrowIfCancellationRequested();
                onFolder?.Invoke(folder);
                var name = Path.GetFileName(folder);

                // Skips folders that are never leftovers or that an installed program owns.
                if (LeftoverRules.IsNever(name) || LeftoverRules.IsOwned(name, owners))
                {
                    continue;
                }

                // A path the gate refuses is skipped, never reported.
                if (!Allowed(folder))
                {
                    continue;
                }

                // A command-line tool on PATH is not leftover.
                if (pathEntries.Any(entry => DiskPaths.IsInside(entry, folder)))
                {
                    continue;
                }

                // The full walk runs only after the cheaper name and path checks have passed.
                var (size, recent, hasProgram) = Look(folder, cancel);
                // Any .exe, .dll or .sys anywhere inside keeps the folder. So does any write
                // within 90 days: with _now at day 100, a file written on day 11 keeps it.
                if (hasProgram || recent > _now.AddDays(-90))
                {
                    continue;
                }

                // A program running from this folder right now owns it.
                if (_holding(folder).Count > 0)
                {
                    continue;
                }

                var key = LeftoverRules.Normalize(name);
                if (!groups.TryGetValue(key, out var group))
                {
                    group = (name, new List<CleanupItem>());
                    groups[key] = group;
                }
                group.Items.Add(new CleanupItem(folder, size, null));
            }
        }

        // Largest groups first. The shortcuts group is appended after sorting, so it is always
        // last.
        var result = groups
            .Select(pair => new LeftoverGroup(
                pair.Key, pair.Value.Name, pair.Value.Items, _registryKeys(pair.Value.Name)))
            .OrderByDescending(group => group.TotalSize)
            .ToList();

        // A shortcut into a deleted program is a defect in its own right.
        var broken = BrokenShortcuts(cancel);
        if (broken.Count > 0)
        {
            result.Add(new LeftoverGroup(
                ShortcutsGroup,
                L10n.String("windows.leftovers.group.shortcuts"),
                broken, EmptyList(), true));
        }

        return result;
    }

    /// <summary>
    /// What one removed program left behind: its install folder, and under
    /// each root the folders that belong to it by name, also inside its
    /// publisher's folder.
    /// </summary>
    public LeftoverGroup After(
        InstalledApp gone, IReadOnlyList<InstalledApp> stillInstalled,
        CancellationToken cancel = default)
    {
        var owners = LeftoverRules.OwnerNames(stillInstalled);
        var items = new List<CleanupItem>();

        void Add(string path)
        {
            // Case-insensitive de-duplication, since the install folder can also turn up under a
            // root.
            if (Allowed(path) &&
                items.All(item => !string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase)))
            {
                items.Add(new CleanupItem(path, Look(path, cancel).Size, null));
            }
        }

        // InstallFolder may be null or already gone.
        var install = gone.InstallFolder;
        if (install is not null && Directory.Exists(install))
        {
            Add(install);
        }

        foreach (var root in _roots.Folders)
        {
            foreach (var folder in Folders(root))
            {
                cancel.ThrowIfCancellationRequested();
                var name = Path.GetFileName(folder);

                // A folder that belongs to the program is taken whole and is not searched as a
                // publisher folder.
                if (LeftoverRules.BelongsTo(name, gone, owners))
                {
                    Add(folder);
                }
                else if (LeftoverRules.IsPublisherFolder(name, gone))
                {
                    // The publisher may keep making other things; only the
                    // children that belong to THIS program go.
                    foreach (var child in Folders(folder))
                    {
                        // Only one level below the publisher folder is searched.
                        if (LeftoverRules.BelongsTo(Path.GetFileName(child), gone, owners))
                        {
                            Add(child);
                        }
                    }
                }
            }
        }

        return new LeftoverGroup(
            gone.Id, gone.Name, items, _registryKeys(LeftoverRules.NameWithoutVersion(gone.Name)));
    }

    /// <summary>Whether the path gate lets this path be cleaned.</summary>
    private bool Allowed(string path)
    {
        try
        {
            _gate.Check(path);
            return true;
        }
        catch (SafetyRefusal)
        {
            return false;
        }
    }

    private static IEnumerable<string> Folders(string root)
    {
        try
        {
            // ToList forces the lazy enumeration inside the try, so its IO errors are caught here
            // and not in the caller's loop. Reparse points are skipped so junctions do not lead
            // into other trees or count space twice.
            return new DirectoryInfo(root).EnumerateDirectories()
                .Where(folder => !folder.Attributes.HasFlag(FileAttributes.ReparsePoint))
                .Select(folder => folder.FullName)
                .ToList();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // A root we cannot open simply has nothing.
            return Array.Empty<string>();
        }
    }

    // --- Evidence ------------------------------------------------------------

    private static (long Size, DateTime LastWrite, bool HasProgram) Look(
        string folder, CancellationToken cancel)
    {
        // Raw FILETIME ticks. 0 means no entry was seen.
        var newest = 0L;
        var hasProgram = false;
        var totals = DirectoryWalker.Walk(folder, entry =>
        {
            var extension = Path.GetExtension(entry.Path);
            if (extension.Equals(".exe", StringComparison.OrdinalIgnoreCase) ||
                extension.Equals(".dll", StringComparison.OrdinalIgnoreCase) ||
                extension.Equals(".sys", StringComparison.OrdinalIgnoreCase))
            {
                // Only ever set to true, so concurrent writers cannot conflict.
                Volatile.Write(ref hasProgram, true);
            }

            // The walker calls this from several threads.
            long fresh, stored;
            // Retries only while this entry is newer than the stored maximum and another thread
            // changed it between the read and the swap.
            do
            {
                fresh = entry.LastWrite;
                stored = Interlocked.Read(ref newest);
            }
            while (fresh > stored && Interlocked.CompareExchange(ref newest, entry.LastWrite, stored) != stored);
        }, cancel);

        // With no entries to go by, the folder's own write time stands in.
        var recent = newest > 0 ? DateTime.FromFileTimeUtc(newest) : Directory.GetLastWriteTimeUtc(folder);
        // Allocated size, so it reflects the disk space freed, not file lengths.
        return (totals.Allocated, recent, hasProgram);
    }

    /// <summary>
    /// An unset variable concatenates as empty. Empty and blank entries are dropped.
    /// </summary>
    private static List<string> PathEntries() =>
        (Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) + ";" +
         Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User))
        .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .ToList();

    private List<CleanupItem> BrokenShortcuts(CancellationToken cancel)
    {
        var found = new List<CleanupItem>();
        foreach (var menu in _roots.StartMenus)
        {
            if (!Directory.Exists(menu))
            {
                continue;
            }

            // IgnoreInaccessible keeps a denied subfolder from ending the whole search.
            foreach (var shortcut in Directory.EnumerateFiles(menu, "*.lnk", new EnumerationOptions
            {
                RecurseSubdirectories = true,
                IgnoreInaccessible = true,
            }))
            {
                cancel.ThrowIfCancellationRequested();
                // Target may be null. The gate is consulted only for shortcuts already judged
                // broken.
                if (LeftoverRules.IsBrokenTarget(ShellLinks.Target(shortcut), OnFixedDrive,
                        target => File.Exists(target) || Directory.Exists(target)) &&
                    Allowed(shortcut))
                {
                    found.Add(new CleanupItem(shortcut, new FileInfo(shortcut).Length, null));
                }
            }
        }
        return found;
    }

    /// <summary>
    /// A shortcut can only be declared broken on a drive that is there to be
    /// checked. A detached disk or a now-unreadable network share makes every
    /// target on it look missing, and none of that is a broken shortcut.
    /// </summary>
    private static bool OnFixedDrive(string path)
    {
        try
        {
            // Takes the drive letter. A path that does not start with one throws ArgumentException
            // and counts as not fixed, so such targets are never called broken.
            var drive = new DriveInfo(path[..1]);
            return drive.IsReady && drive.DriveType == DriveType.Fixed;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>Where a program may have written its settings. Never cleaned, only reported.</summary>
    public static IReadOnlyList<string> RegistryKeysNamed(string name)
    {
        var found = new List<string>();
        void Look(RegistryKey hive, string label)
        {
            try
            {
                // Only existence is tested. The key is opened read-only and closed at once. A name
                // the registry rejects throws ArgumentException and is ignored.
                using var key = hive.OpenSubKey("Software\\" + name);
                if (key is not null)
                {
                    found.Add(label + "\\Software\\" + name);
                }
            }
            catch (Exception error) when (error is System.Security.SecurityException
                or UnauthorizedAccessException or ArgumentException)
            {
            }
        }

        Look(Registry.CurrentUser, "HKCU");
        Look(Registry.LocalMachine, "HKLM");
        return found;
    }
}

internal static class DiskPaths
{
    public static bool IsInside(string path, string folder)
    {
        // Trailing separators are trimmed so "C:\Tools\" equals "C:\Tools". The appended separator
        // stops "C:\Toolsx" counting as inside "C:\Tools".
        var candidate = path.TrimEnd('\\');
        var root = folder.TrimEnd('\\');
        return candidate.Equals(root, StringComparison.OrdinalIgnoreCase) ||
               candidate.StartsWith(root + "\\", StringComparison.OrdinalIgnoreCase);
    }
}
