using QuasaLor.Core.Localization;

namespace QuasaLor.Core.Cleaning;

/// <summary>
/// The junk the cleaner knows: folders that programs and Windows fill with what they can make
/// again. Titles and summaries are read in the language of the moment the rules are asked for.
/// </summary>
public static class JunkRules
{
    /// <summary>The folders Chromium browsers keep in every profile for what they can fetch again.</summary>
    private static readonly string[] ChromiumCaches = ["Cache", "Code Cache", "GPUCache"];

    /// <summary>The same folders in Electron apps, which keep one profile at the top.</summary>
    private static readonly string[] ElectronCaches = ["Cache", "Code Cache", "GPUCache", "CachedData"];

    /// <summary>The rules a user scan walks, in the order the list shows them.</summary>
    public static IEnumerable<JunkRule> Defaults() =>
    [
        Rule("user-temp", "userTemp",
            // What a program is still writing is left alone until it has sat for a day.
            new JunkSource.Contents(new FolderRef(KnownRoot.Temp), RecentStaysOut: true)),
        Rule("browser-caches", "browserCaches",
            new JunkSource.PerProfile(new FolderRef(KnownRoot.LocalAppData, @"Microsoft\Edge\User Data"),
                ChromiumCaches, Names("msedge")),
            new JunkSource.PerProfile(new FolderRef(KnownRoot.LocalAppData, @"Google\Chrome\User Data"),
                ChromiumCaches, Names("chrome")),
            new JunkSource.PerProfile(new FolderRef(KnownRoot.LocalAppData, @"BraveSoftware\Brave-Browser\User Data"),
                ChromiumCaches, Names("brave")),
            new JunkSource.PerProfile(new FolderRef(KnownRoot.LocalAppData, @"Mozilla\Firefox\Profiles"),
                ["cache2"], Names("firefox"))),
        Rule("thumbnails", "thumbnails",
            // Explorer's thumbcache_*.db and iconcache_*.db; it draws them again as folders open.
            new JunkSource.Files(new FolderRef(KnownRoot.LocalAppData, @"Microsoft\Windows\Explorer"), Names("db"))),
        Rule("crash-reports", "crashReports",
            new JunkSource.Contents(new FolderRef(KnownRoot.LocalAppData, "CrashDumps")),
            new JunkSource.Contents(new FolderRef(KnownRoot.LocalAppData, @"Microsoft\Windows\WER\ReportArchive")),
            new JunkSource.Contents(new FolderRef(KnownRoot.LocalAppData, @"Microsoft\Windows\WER\ReportQueue"))),
        // Caches a build downloads again, at the cost of time online: offered, not ticked.
        Rule("developer-caches", "developerCaches", selected: false,
            new JunkSource.AppFolder(new FolderRef(KnownRoot.LocalAppData, "npm-cache"), Names("node", "npm")),
            new JunkSource.AppFolder(new FolderRef(KnownRoot.LocalAppData, @"Yarn\Cache"), Names("node", "yarn")),
            new JunkSource.AppFolder(new FolderRef(KnownRoot.LocalAppData, @"pip\Cache"), Names("pip", "python")),
            new JunkSource.AppFolder(new FolderRef(KnownRoot.LocalAppData, @"NuGet\v3-cache"),
                Names("dotnet", "NuGet", "MSBuild", "devenv")),
            new JunkSource.AppFolder(new FolderRef(KnownRoot.UserProfile, @".gradle\caches"), Names("java", "gradle")),
            new JunkSource.AppFolder(new FolderRef(KnownRoot.LocalAppData, "go-build"), Names("go")),
            new JunkSource.AppFolder(new FolderRef(KnownRoot.UserProfile, @".cargo\registry\cache"), Names("cargo"))),
        // The worktrees AI coding agents leave behind join this group when it is scanned. Models
        // are downloaded again only on their next use, so nothing here is ticked.
        Rule("ai-tools", "aiTools", selected: false,
        [
            new JunkSource.AppFolder(new FolderRef(KnownRoot.UserProfile, @".cache\huggingface\hub"), Names("python")),
            .. Electron("Cursor", "Cursor"),
            .. Electron("Claude", "claude"),
        ]),
    ];

    /// <summary>
    /// The machine-wide folders only the elevated helper clears: Windows' own Temp, the Windows
    /// Update downloads and the Delivery Optimization cache. They sit under the Windows folder,
    /// which no <see cref="KnownRoot"/> names, so the rule carries no sources: the system scan
    /// lists the folders itself.
    /// </summary>
    public static JunkRule SystemItems() => new("system-items",
        L10n.Core("windows.junk.rule.systemItems.title"), L10n.Core("windows.junk.rule.systemItems.summary"),
        [], SelectedByDefault: false);

    private static JunkRule Rule(string id, string key, params JunkSource[] sources) =>
        Rule(id, key, true, sources);

    private static JunkRule Rule(string id, string key, bool selected, params JunkSource[] sources) =>
        new(id, L10n.Core($"windows.junk.rule.{key}.title"), L10n.Core($"windows.junk.rule.{key}.summary"),
            sources, selected);

    /// <summary>One source per cache folder an Electron app keeps in the roaming profile.</summary>
    private static IEnumerable<JunkSource> Electron(string folder, string process) =>
        ElectronCaches.Select(cache => new JunkSource.AppFolder(
            new FolderRef(KnownRoot.RoamingAppData, folder + "\\" + cache), Names(process)));

    /// <summary>Process names, extensions and folder names compare as Windows does: ignoring case.</summary>
    private static HashSet<string> Names(params string[] names) => new(names, StringComparer.OrdinalIgnoreCase);
}
