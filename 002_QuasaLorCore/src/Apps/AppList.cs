using QuasaLor.Core.Cleaning;
using System.Text.RegularExpressions;

namespace QuasaLor.Core.Apps;

/// <summary>
/// The entries of an uninstall list turned into uninstallable apps: the
/// updates, the system components and the duplicates dropped, the icon and
/// the way back to the uninstaller worked out per entry - or the reason it
/// cannot be removed.
/// </summary>
public static class AppList
{
    static readonly string[] PatchTypes = { "Update", "Hotfix", "Security Update", "Update Rollup", "Service Pack" };

    /// <summary>
    /// Key names like "KB5012345" are updates: five or more digits after KB, whole name only.
    /// </summary>
    static readonly Regex Patch = new(@"^KB\d{5,}$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// Listed only when there is a name and nothing that says otherwise.
    public static bool IsListed(UninstallEntry entry) =>
        !string.IsNullOrWhiteSpace(entry.Name)
        && !entry.SystemComponent
        && string.IsNullOrEmpty(entry.ParentKeyName)
        && !PatchTypes.Contains(entry.ReleaseType, StringComparer.OrdinalIgnoreCase)
        && !Patch.IsMatch(entry.KeyName);

    public static InstalledApp From(UninstallEntry entry, string systemFolder, string selfName)
    {
        string name = entry.Name.Trim();

        string? productCode = UninstallCommand.MsiProductCode(entry.KeyName, entry.UninstallString);
        // A product code alone is not enough; the entry must also be flagged Windows Installer or
        // run through msiexec, otherwise its own string is parsed.
        bool msi = productCode is not null
            && (entry.WindowsInstaller || (entry.UninstallString is { } line && UninstallCommand.IsMsiExec(line)));

        var command = msi
            ? UninstallCommand.ForMsi(productCode!, systemFolder)
            : UninstallCommand.Parse(entry.UninstallString);

        var (icon, iconIndex) = IconOf(entry.DisplayIcon);

        // The first reason wins: this program itself, then a no-remove flag, then a missing usable
        // command.
        AppBlocker? blocker =
            string.Equals(name, selfName, StringComparison.OrdinalIgnoreCase) ? AppBlocker.Self
            : entry.NoRemove ? AppBlocker.NotRemovable
            : command is null ? AppBlocker.NoUsableUninstaller
            : null;

        return new(
            Id: entry.KeyName,
            Name: name,
            Kind: msi ? AppKind.Msi : AppKind.Program,
            Publisher: Clean(entry.Publisher),
            Version: Clean(entry.Version),
            InstallFolder: Folder(entry.InstallLocation),
            Size: entry.EstimatedKilobytes * 1024,
            LastUsed: null,
            Uninstall: command,
            IconFile: icon,
            IconIndex: iconIndex,
            RegistryKey: entry.RegistryKey,
            Blocker: blocker);
    }

    /// <summary>One row per name and version - the 32-bit and the 64-bit hive each carry their own.</summary>
    public static IReadOnlyList<InstalledApp> Unique(IEnumerable<InstalledApp> apps) =>
        apps.GroupBy(app => (Name: app.Name.ToLowerInvariant(), app.Version?.ToLowerInvariant()))
            .Select(group => group.OrderBy(app => app.Kind == AppKind.Program ? 0 : 1).First())
            .ToList();

    /// <summary>The icon as its file and its index - both parts as written, quotes off, nothing resolved.</summary>
    public static (string? Icon, int Index) IconOf(string? displayIcon)
    {
        // Quotes are stripped before the comma split too, so "\"a.dll\",-101" gives a.dll and
        // -101.
        var text = displayIcon?.Trim().Trim('"');
        if (string.IsNullOrEmpty(text))
            return (null, 0);

        int comma = text.LastIndexOf(',');
        // comma > 0 keeps a leading comma as part of the name; a tail that is no integer leaves
        // the whole text as the file.
        if (comma > 0 && int.TryParse(text.AsSpan(comma + 1), out int index))
            return (text[..comma].Trim().Trim('"'), index);

        return (text, 0);
    }

    /// The install folder, or nothing when it is a place rather than one
    /// installer's own folder - in which case it is never taken for it.
    public static string? Folder(string? location)
    {
        var text = location?.Trim().Trim('"');
        if (string.IsNullOrEmpty(text) || !PathForms.TryCanonical(text, out var path))
            return null;

        path = path.TrimEnd('\\');
        // A path with no backslash after trimming, such as a bare drive "C:", is a place and not a
        // folder.
        if (path.Count(c => c == '\\') == 0)
            return null;

        string last = path[(path.LastIndexOf('\\') + 1)..];
        // Only the last segment is checked, so "C:\Program Files\Foo" is kept and "C:\Program
        // Files" is not.
        return _places.Contains(last, StringComparer.OrdinalIgnoreCase)
            ? null
            : path;
    }

    static string? Clean(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Folders shared by many installs; naming one as an app's folder would let it be taken for
    /// that app's own.
    /// </summary>
    static readonly string[] _places =
    [
        "Program Files", "Program Files (x86)", "Program Files (Arm)", "Windows",
        "Users", "ProgramData", "Programs", "AppData", "Local", "Roaming", "LocalLow", "System32",
    ];
}
