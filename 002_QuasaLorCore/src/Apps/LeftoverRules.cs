using System.Text;
using System.Text.RegularExpressions;

namespace QuasaLor.Core.Apps;

/// <summary>
/// Which folders a program owns, judged by their names. A folder counts as owned on the loosest
/// match, but as a removed program's own only on an exact one: a wrong "owned" keeps a folder, a
/// wrong "belongs" deletes one.
/// </summary>
public static class LeftoverRules
{
    /// <summary>
    /// Trailing version numbers and bracketed notes, taken off one at a time: "7-Zip 23.01 (x64)"
    /// loses "(x64)", then "23.01".
    /// </summary>
    static readonly Regex VersionTail = new(
        @"(\s*(\([^()]*\)|\[[^\[\]]*\])|\s+(-\s+)?(version\s+|v)?\d+(\.\d+)*[a-z]?|\s+(x64|x86|arm64|64-bit|32-bit))\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>Installer and cache folders named by a GUID alone name no program.</summary>
    static readonly Regex Guid = new(@"^\{?[0-9a-f]{8}-([0-9a-f]{4}-){3}[0-9a-f]{12}\}?$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Folders under the roots that Windows keeps, or that hold many programs' things at once, and
    /// this program's own. Compared normalized.
    /// </summary>
    static readonly HashSet<string> Never = new[]
    {
        "Microsoft", "Windows", "Packages", "Temp", "Programs", "Package Cache", "Publishers",
        "ConnectedDevicesPlatform", "D3DSCache", "CrashDumps", "VirtualStore", "Comms", "History",
        "IsolatedStorage", "PlaceholderTileLogoFolder", "SoftwareDistribution", "USOPrivate",
        "USOShared", "ssh", "regid.1991-06.com.microsoft", "Application Data", "Desktop",
        "Documents", "Start Menu", "Templates", "Favorites", "QuasaLor",
    }.Select(Normalize).ToHashSet();

    /// <summary>Company forms that folders leave out: "JetBrains s.r.o." keeps "JetBrains".</summary>
    static readonly HashSet<string> CompanyForms =
    [
        "inc", "incorporated", "llc", "ltd", "limited", "corp", "corporation", "co", "company",
        "gmbh", "ag", "sa", "sro", "bv", "nv", "ab", "oy", "as", "pty", "plc", "llp", "srl", "spa", "kg", "se",
    ];

    /// <summary>
    /// The shortest name matched inside a longer one when judging ownership; shorter names must
    /// match whole, or "go" would own every folder with "go" in it.
    /// </summary>
    const int ShortestPart = 4;

    /// <summary>
    /// Every name an installed program may have given its folders: its own names, its publisher's
    /// and its install folder's.
    /// </summary>
    public static IReadOnlySet<string> OwnerNames(IEnumerable<InstalledApp> apps)
    {
        var owners = new HashSet<string>();
        foreach (var app in apps)
        {
            owners.UnionWith(NamesOf(app));
            if (app.Publisher is { } publisher) owners.Add(Normalize(PublisherName(publisher)));
            if (app.InstallFolder is { } folder) owners.Add(Normalize(LastPart(folder)));
        }
        // A name with no letter or digit in it would be inside every other one.
        owners.Remove("");
        return owners;
    }

    /// <summary>
    /// Folders that are never leftovers: Windows' own, shared ones, this program's, GUIDs and
    /// names with no letter or digit.
    /// </summary>
    public static bool IsNever(string name)
    {
        var key = Normalize(name);
        return key.Length == 0 || Never.Contains(key) || Guid.IsMatch(name.Trim());
    }

    /// <summary>Whether an installed program could own the folder: the names match whole, or one holds the other.</summary>
    public static bool IsOwned(string name, IReadOnlySet<string> owners)
    {
        var key = Normalize(name);
        return owners.Any(owner => owner == key
            || (owner.Length >= ShortestPart && key.Contains(owner, StringComparison.Ordinal))
            || (key.Length >= ShortestPart && owner.Contains(key, StringComparison.Ordinal)));
    }

    /// <summary>
    /// The name without its version, in lower case, letters and digits only: "Mozilla Firefox
    /// 120.0 (x64)" and "mozilla-firefox" both give "mozillafirefox".
    /// </summary>
    public static string Normalize(string name)
    {
        var key = new StringBuilder(name.Length);
        foreach (var c in NameWithoutVersion(name))
        {
            if (char.IsLetterOrDigit(c)) key.Append(char.ToLowerInvariant(c));
        }
        return key.ToString();
    }

    /// <summary>
    /// Whether the folder is the removed program's own: its name is one of the program's names
    /// exactly, it is no never-touch name, and no program still installed could own it.
    /// </summary>
    public static bool BelongsTo(string folderName, InstalledApp gone, IReadOnlySet<string> owners) =>
        !IsNever(folderName) && NamesOf(gone).Contains(Normalize(folderName)) && !IsOwned(folderName, owners);

    /// <summary>Whether the folder is named after the removed program's publisher, with or without its company form.</summary>
    public static bool IsPublisherFolder(string folderName, InstalledApp gone)
    {
        var key = Normalize(folderName);
        return gone.Publisher is { } publisher && key.Length > 0 &&
               (key == Normalize(PublisherName(publisher)) || key == Normalize(publisher));
    }

    /// <summary>
    /// The name with its trailing versions and bracketed notes taken off: "Python 3.12.1 (64-bit)"
    /// gives "Python". A name that is nothing but a version stays as it is.
    /// </summary>
    public static string NameWithoutVersion(string name)
    {
        var text = name.Trim();
        // Index 0 would leave nothing, so a leading match ends the loop.
        for (var tail = VersionTail.Match(text); tail.Success && tail.Index > 0; tail = VersionTail.Match(text))
        {
            text = text[..tail.Index].TrimEnd();
        }
        return text;
    }

    /// <summary>
    /// Whether a shortcut's target is gone. Only a full path on a drive that is there to be
    /// checked can be: no target, a share, a variable left unexpanded or a drive that is not
    /// fixed is never called broken.
    /// </summary>
    public static bool IsBrokenTarget(string? target, Func<string, bool> onFixedDrive, Func<string, bool> exists) =>
        target is { Length: >= 3 } path &&
        char.IsAsciiLetter(path[0]) && path[1] == ':' && path[2] == '\\' &&
        !path.Contains('%') &&
        onFixedDrive(path) &&
        !exists(path);

    /// <summary>
    /// The program's own names: "Mozilla Firefox 120.0" published by "Mozilla Corporation" gives
    /// "mozillafirefox" and "firefox".
    /// </summary>
    static IEnumerable<string> NamesOf(InstalledApp app)
    {
        var name = NameWithoutVersion(app.Name);
        yield return Normalize(name);
        if (app.Publisher is { } publisher)
        {
            var prefix = PublisherName(publisher);
            if (name.Length > prefix.Length + 1 && name.StartsWith(prefix + " ", StringComparison.OrdinalIgnoreCase))
                yield return Normalize(name[(prefix.Length + 1)..]);
        }
    }

    /// <summary>The publisher without its trailing company forms: "Foo Software Co., Ltd." gives "Foo Software".</summary>
    static string PublisherName(string publisher)
    {
        var words = publisher.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries).ToList();
        while (words.Count > 1 && CompanyForms.Contains(Normalize(words[^1])))
        {
            words.RemoveAt(words.Count - 1);
        }
        return string.Join(' ', words);
    }

    /// <summary>The last part of a Windows path, a trailing backslash ignored.</summary>
    static string LastPart(string path)
    {
        var trimmed = path.TrimEnd('\\');
        return trimmed[(trimmed.LastIndexOf('\\') + 1)..];
    }
}
