using QuasaLor.Core.Apps;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Large;
using Microsoft.Win32;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace QuasaLor.Platform.Apps;

/// <summary>Lists every program installed on this PC, with sizes, ready to be removed.</summary>
public static class AppInventory
{
    /// <summary>
    /// Subkeys under this path are read from both hives, HKLM and HKCU.
    /// </summary>
    private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>The 32-bit view of the list on a 64-bit machine; empty on older ones.</summary>
    private const string Wow6432UninstallPath = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>Every installed program, with its size.</summary>
    /// <param name="onCounted">Called once a size is settled, with (settled, total, name).</param>
    /// <param name="cancel">Ends the work early when the user leaves the page.</param>
    public static IReadOnlyList<InstalledApp> Read(Action<int, int, string>? onCounted = null,
        CancellationToken cancel = default)
    {
        // The list comes back in this order, and sized keeps it: each index writes only its own
        // slot, so the array needs no lock.
        var apps = ReadWithoutSizes();

        // Measuring a huge game on a slow disk is the whole cost here.
        bool lastAccessKept = LastAccess.IsKept();
        // Raised only through Interlocked, so each callback gets a distinct count from 1 to
        // apps.Count. Up to four threads report, so the counts may arrive out of order.
        int done = 0;
        var sized = new InstalledApp[apps.Count];
        // A cancel makes Parallel.For throw OperationCanceledException, so a cancelled read
        // returns no partial list.
        Parallel.For(0, apps.Count, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = cancel }, i =>
        {
            sized[i] = Measured(apps[i], lastAccessKept, cancel);
            onCounted?.Invoke(Interlocked.Increment(ref done), apps.Count, apps[i].Name);
        });
        return sized;
    }

    /// <summary>The list without walking a single folder.</summary>
    /// <remarks>The counting is the whole cost of reading it - a huge game takes seconds on a slow disk - so a screen that needs the
    /// names and the icons much sooner takes them now and counts behind what it shows.</remarks>
    public static IReadOnlyList<InstalledApp> ReadWithoutSizes()
    {
        // Registry entries go ahead of store ones, so where AppList.Unique sees the same program
        // from both, the registry entry is the one kept.
        return AppList.Unique(ReadRegistry().Concat(ReadStore()));
    }

    /// <summary>The programs the Windows uninstall list shows.</summary>
    public static IReadOnlyList<InstalledApp> ReadRegistry()
    {
        string system = Environment.SystemDirectory;
        return ReadEntries().Where(AppList.IsListed).Select(entry => AppList.From(entry, system, "QuasaLor")).ToList();
    }

    /// <summary>Every Uninstall subkey on this machine, machine-wide entries first.</summary>
    /// <remarks>The same list seen twice - once from each architecture view, or once for the machine and again for one person - names
    /// the same program twice; <see cref="AppList.Unique"/> keeps the first.</remarks>
    public static IEnumerable<UninstallEntry> ReadEntries()
    {
        foreach (var entry in ReadView(Registry.LocalMachine, "HKLM", UninstallPath)) yield return entry;
        foreach (var entry in ReadView(Registry.LocalMachine, "HKLM", Wow6432UninstallPath)) yield return entry;
        foreach (var entry in ReadView(Registry.CurrentUser, "HKCU", UninstallPath)) yield return entry;
    }

    /// <summary>True while the program is still installed - a store package, or its uninstall entry.</summary>
    /// <remarks>Asked between polls, so it must stay cheap: the registry checks one path, the store list asks the signed-in account once.</remarks>
    public static bool StillListed(InstalledApp app)
    {
        if (app.Kind == AppKind.Store)
        {
            string? fullName = app.StorePackage;
            // A store app with no package name counts as no longer listed.
            return fullName != null && StorePackages().Any(package => package.Id.FullName == fullName);
        }

        string? key = app.RegistryKey;
        // A desktop app with no key cannot be checked and counts as no longer listed, which the
        // uninstaller reports as Removed.
        if (key is null) return false;

        // The key has the form ReadView builds, "HKLM\SOFTWARE\...\Uninstall\Name". Everything
        // after the first backslash is opened under CurrentUser for "HKCU" and under LocalMachine
        // for anything else.
        int slash = key.IndexOf('\\');
        using var entry = (key.StartsWith("HKCU", StringComparison.Ordinal) ? Registry.CurrentUser : Registry.LocalMachine)
            .OpenSubKey(key[(slash + 1)..]);
        // Opened only to see whether it exists; the using disposes it at once.
        return entry is not null;
    }

    private static IEnumerable<UninstallEntry> ReadView(RegistryKey hive, string hiveName, string path)
    {
        using var parent = hive.OpenSubKey(path);
        // A missing list, such as the 32-bit view on an older machine, yields nothing.
        if (parent is null) yield break;

        foreach (string name in parent.GetSubKeyNames())
        {
            // A subkey that is locked against this account is skipped, not fatal.
            using var entry = Open(parent, name);
            if (entry is null) continue;

            // EstimatedSize is kept only as a positive DWORD; any other type or value gives 0.
            // Each flag is true only when stored as the DWORD 1. RegistryKey carries the hive name
            // that StillListed reads back.
            yield return new UninstallEntry(
                KeyName: name,
                RegistryKey: $@"{hiveName}\{path}\{name}",
                Name: entry.GetValue("DisplayName") as string,
                Publisher: entry.GetValue("Publisher") as string,
                Version: entry.GetValue("DisplayVersion") as string,
                InstallLocation: entry.GetValue("InstallLocation") as string,
                UninstallString: entry.GetValue("UninstallString") as string,
                DisplayIcon: entry.GetValue("DisplayIcon") as string,
                EstimatedKilobytes: entry.GetValue("EstimatedSize") is int kb && kb > 0 ? kb : 0,
                SystemComponent: entry.GetValue("SystemComponent") is 1,
                NoRemove: entry.GetValue("NoRemove") is 1,
                WindowsInstaller: entry.GetValue("WindowsInstaller") is 1,
                ParentKeyName: entry.GetValue("ParentKeyName") as string,
                ReleaseType: entry.GetValue("ReleaseType") as string);
        }
    }

    /// <summary>
    /// Only access refusals are absorbed; any other error reaches the caller.
    /// </summary>
    private static RegistryKey? Open(RegistryKey list, string name)
    {
        try
        {
            return list.OpenSubKey(name);
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>The packages installed for the signed-in account.</summary>
    private static IEnumerable<Package> StorePackages()
    {
        try
        {
            // An empty user SID asks for the current user. ToList forces the enumeration inside
            // the try, so a failure while walking is caught here too.
            return new PackageManager().FindPackagesForUser("").ToList();
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Runtime.InteropServices.COMException)
        {
            return [];
        }
    }

    /// <summary>The UWP apps installed for the signed-in account.</summary>
    public static IReadOnlyList<InstalledApp> ReadStore()
    {
        var apps = new List<InstalledApp>();
        foreach (var package in StorePackages())
        {
            try
            {
                // Frameworks, resources and bundles are pieces of an app, not apps: the user has nothing to remove there.
                if (package.IsFramework || package.IsResourcePackage || package.IsBundle ||
                    package.SignatureKind == PackageSignatureKind.System)
                {
                    continue;
                }

                string name = package.DisplayName;
                // A display name still shown as an unresolved "ms-resource:" reference has no
                // readable name to list.
                if (string.IsNullOrWhiteSpace(name) ||
                    name.StartsWith("ms-resource:", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var version = package.Id.Version;
                // Id holds the family name, which also names the data folder under
                // LocalAppData\Packages. StorePackage holds the full name, which removal and
                // StillListed use.
                apps.Add(new InstalledApp(
                    Id: package.Id.FamilyName,
                    Name: name,
                    Kind: AppKind.Store,
                    Publisher: package.PublisherDisplayName,
                    Version: $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}",
                    InstallFolder: package.InstalledPath,
                    Size: 0,
                    LastUsed: null,
                    Uninstall: null,
                    StorePackage: package.Id.FullName,
                    IconFile: LogoOf(package)));
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or ArgumentException or FileNotFoundException)
            {
                // One damaged package must not hide the rest of the list.
                continue;
            }
        }
        return apps;
    }

    private static string? LogoOf(Package package)
    {
        try
        {
            // A missing or unreadable logo leaves the package listed without an icon.
            return package.Logo?.LocalPath;
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or ArgumentException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>Sizes the install folder, and a Store package's data folder too, and takes the newest use of its programs.</summary>
    private static InstalledApp Measured(InstalledApp app, bool lastAccessKept, CancellationToken cancel)
    {
        // A desktop app with no install folder comes back unchanged.
        if (app.InstallFolder is null && app.Kind != AppKind.Store)
        {
            return app;
        }

        long size = 0;
        long lastUsed = 0;

        void Measure(string root)
        {
            if (!Directory.Exists(root)) return;

            var totals = DirectoryWalker.Walk(root, entry =>
            {
                // Last use comes only from .exe files, and only when the system keeps last-access
                // times.
                if (!lastAccessKept || !entry.Path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) return;

                // Raised without a lock, so it may race other threads;
                // the higher one always wins, so the result does not depend on the timing.
                long fresh = entry.LastAccess;
                long seen;
                // This retries only while the stored value is lower, so lastUsed never goes down.
                while (fresh > (seen = Interlocked.Read(ref lastUsed)) &&
                       Interlocked.CompareExchange(ref lastUsed, fresh, seen) != seen) { }
            }, cancel);

            Interlocked.Add(ref size, totals.Allocated);
        }

        // An IO or access error stops the measuring but keeps whatever was added up to that point.
        try
        {
            // A Store app's data folder adds on top of its install folder.
            if (app.InstallFolder is { } install) Measure(install);

            if (app.Kind == AppKind.Store)
            {
                Measure(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", app.Id));
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }

        // A size of 0 keeps the size the app already had. lastUsed holds FILETIME ticks, and 0
        // means no program use was seen.
        return app with
        {
            Size = size > 0 ? size : app.Size,
            LastUsed = lastUsed > 0 ? DateTime.FromFileTimeUtc(lastUsed) : null
        };
    }
}
