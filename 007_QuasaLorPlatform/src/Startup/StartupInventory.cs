using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Settings;
using Windows.Management.Deployment;

namespace QuasaLor.Platform.Startup;

/// <summary>
/// Reads what Windows starts on its own: the Run keys, the startup folders, the scheduled tasks
/// that start at logon (other programs' only; Windows' own are not offered) and the Store apps'
/// startup tasks.
/// </summary>
public sealed partial class StartupInventory(StartupHives hives, ScheduledTasks tasks)
{
    private static readonly XNamespace Task = "http://schemas.microsoft.com/windows/2004/02/mit/task";

    /// <summary>Every item, by name within its section. A place that cannot be read adds nothing.</summary>
    public IEnumerable<StartupItem> Read()
    {
        var items = new List<StartupItem>();
        foreach (var source in new[] { StartupSource.RegistryUser, StartupSource.RegistryMachine, StartupSource.RegistryMachine32 })
            items.AddRange(Run(source));
        items.AddRange(Folder(StartupSource.FolderUser, hives.UserFolder));
        items.AddRange(Folder(StartupSource.FolderMachine, hives.MachineFolder));
        items.AddRange(LogonTasks(tasks.ReadAll(), Me()));
        items.AddRange(Msix());
        return items.OrderBy(item => item.Section)
            .ThenBy(item => item.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// One item as the list shows it. Its id is the helper's own name for the entry
    /// (<see cref="StartupRound.Item"/>), so it is what a request to the helper carries. An item
    /// whose command names a file that is not there any more is an orphan.
    /// </summary>
    public static StartupItem Item(StartupSource source, string entry, string name, string command, bool isOn, bool needsAdmin)
    {
        var target = TargetOf(command);
        var gone = target is not null && !File.Exists(target);
        return new StartupItem(StartupRound.Item(source, entry), name, command, target, gone ? null : Company(target),
            source, SectionOf(source), isOn, CanToggle: source != StartupSource.MsixLogon, needsAdmin, gone);
    }

    /// <summary>
    /// Where an item is listed: what starts for this user alone, the logon tasks, and what starts
    /// for every user of the machine (which takes an administrator to change).
    /// </summary>
    public static StartupSection SectionOf(StartupSource source) => source switch
    {
        StartupSource.ScheduledTask => StartupSection.LaunchTasks,
        StartupSource.RegistryMachine or StartupSource.RegistryMachine32 or StartupSource.FolderMachine => StartupSection.Services,
        _ => StartupSection.LoginItems,
    };

    /// <summary>
    /// The logon tasks of other programs in what <see cref="ScheduledTasks.ReadAll"/> gives: one
    /// task definition after another, each behind a comment with its path. A task that runs for
    /// someone other than <paramref name="me"/>, or with the highest rights, needs an administrator
    /// to change.
    /// </summary>
    /// <param name="me">The names and the SID the signed-in user goes by.</param>
    public static IReadOnlyList<StartupItem> LogonTasks(string xml, IReadOnlySet<string> me)
    {
        XElement all;
        try
        {
            // Each definition may bring its own declaration; without them they sit under one root.
            var body = Regex.Replace(xml, @"<\?xml[^>]*\?>", "").Trim();
            all = XElement.Parse(body.StartsWith("<Tasks", StringComparison.Ordinal) ? body : "<Tasks>" + body + "</Tasks>");
        }
        catch (XmlException) { return []; }

        var items = new List<StartupItem>();
        string? named = null;
        foreach (var node in all.Nodes())
        {
            if (node is XComment comment) { named = comment.Value.Trim(); continue; }
            if (node is not XElement task || task.Name != Task + "Task") continue;
            var path = named ?? task.Element(Task + "RegistrationInfo")?.Element(Task + "URI")?.Value;
            named = null;
            var exec = task.Element(Task + "Actions")?.Element(Task + "Exec");
            if (path is null || !LogonTask.IsThirdParty(path) || exec is null
                || task.Element(Task + "Triggers")?.Element(Task + "LogonTrigger") is null) continue;

            var command = exec.Element(Task + "Command")?.Value.Trim() ?? "";
            if (exec.Element(Task + "Arguments")?.Value.Trim() is { Length: > 0 } arguments) command += " " + arguments;
            var principal = task.Element(Task + "Principals")?.Element(Task + "Principal");
            var user = principal?.Element(Task + "UserId")?.Value;
            var needsAdmin = principal?.Element(Task + "RunLevel")?.Value == "HighestAvailable"
                || user is null || !me.Contains(user);
            var isOn = task.Element(Task + "Settings")?.Element(Task + "Enabled")?.Value != "false";
            items.Add(Item(StartupSource.ScheduledTask, path, path[(path.LastIndexOf('\\') + 1)..], command, isOn, needsAdmin));
        }
        return items;
    }

    /// <summary>
    /// The file a command starts: what its quotes hold, or else everything up to the first name
    /// that ends as a program or script does, or else its first word; null when that is not a
    /// full path.
    /// </summary>
    public static string? TargetOf(string command)
    {
        var text = Environment.ExpandEnvironmentVariables(command).Trim();
        string file;
        if (text.StartsWith('"'))
        {
            var end = text.IndexOf('"', 1);
            file = end > 0 ? text[1..end] : text[1..];
        }
        else
        {
            var program = Program().Match(text);
            file = program.Success ? program.Groups[1].Value : text.Split(' ')[0];
        }
        return Path.IsPathFullyQualified(file) ? file : null;
    }

    [GeneratedRegex(@"^(.+?\.(?:exe|com|bat|cmd|vbs|js|ps1|lnk))(?:\s|$)", RegexOptions.IgnoreCase)]
    private static partial Regex Program();

    /// <summary>The values of one Run key, each switched by its StartupApproved value.</summary>
    private IEnumerable<StartupItem> Run(StartupSource source)
    {
        var (hive, path) = hives.Run(source)!.Value;
        try
        {
            using var run = hive.OpenSubKey(path);
            if (run is null) return [];
            using var approved = Approved(source);
            return run.GetValueNames()
                .Where(name => name.Length > 0 && run.GetValue(name) is string)
                .Select(name => Item(source, name, name, (string)run.GetValue(name)!,
                    !WindowsPermissions.IsTurnedOff(approved?.GetValue(name) as byte[]), source != StartupSource.RegistryUser))
                .ToList();
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return [];
        }
    }

    /// <summary>
    /// The files of a startup folder; a shortcut is read for the program it starts. A missing
    /// folder ("" when Windows has none) lists nothing.
    /// </summary>
    private IEnumerable<StartupItem> Folder(StartupSource source, string folder)
    {
        if (!Directory.Exists(folder)) return [];
        try
        {
            using var approved = Approved(source);
            return Directory.EnumerateFiles(folder)
                .Where(file => !Path.GetFileName(file).Equals("desktop.ini", StringComparison.OrdinalIgnoreCase))
                .Select(file => Item(source, Path.GetFileName(file), Path.GetFileNameWithoutExtension(file),
                    (file.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) ? Shortcut(file) : null) ?? $"\"{file}\"",
                    !WindowsPermissions.IsTurnedOff(approved?.GetValue(Path.GetFileName(file)) as byte[]),
                    source == StartupSource.FolderMachine))
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            return [];
        }
    }

    private RegistryKey? Approved(StartupSource source) =>
        hives.Approved(source) is var (hive, path) ? hive.OpenSubKey(path) : null;

    /// <summary>
    /// The Store apps' startup tasks, from each package's manifest; on or off as Windows keeps it
    /// for this user, or as the manifest sets it when it has never been switched.
    /// </summary>
    private IEnumerable<StartupItem> Msix()
    {
        var items = new List<StartupItem>();
        IEnumerable<Windows.ApplicationModel.Package> packages;
        try { packages = new PackageManager().FindPackagesForUser("").ToList(); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Runtime.InteropServices.COMException) { return items; }

        foreach (var package in packages)
        {
            try
            {
                var folder = package.InstalledPath;
                var manifest = Path.Combine(folder, "AppxManifest.xml");
                if (!File.Exists(manifest)) continue;
                foreach (var task in XDocument.Load(manifest).Descendants().Where(element => element.Name.LocalName == "StartupTask"))
                {
                    if ((string?)task.Attribute("TaskId") is not { } id) continue;
                    var family = package.Id.FamilyName;
                    var executable = (string?)task.Parent?.Attribute("Executable")
                        ?? (string?)task.Ancestors().FirstOrDefault(element => element.Name.LocalName == "Application")?.Attribute("Executable")
                        ?? "";
                    using var state = hives.User.OpenSubKey(
                        $@"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\SystemAppData\{family}\{id}");
                    // Enabled and enabled by policy; any other state is off.
                    var isOn = state?.GetValue("State") is int value
                        ? value is 2 or 4
                        : string.Equals((string?)task.Attribute("Enabled"), "true", StringComparison.OrdinalIgnoreCase);
                    items.Add(Item(StartupSource.MsixLogon, family + "!" + id, package.DisplayName,
                        "\"" + Path.Combine(folder, executable) + "\"", isOn, needsAdmin: false));
                }
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or IOException
                or UnauthorizedAccessException or XmlException or ArgumentException) { }
        }
        return items;
    }

    /// <summary>What a shortcut starts, with its arguments; null when it names no file.</summary>
    private static string? Shortcut(string file)
    {
        try
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")!)!;
            var link = shell.CreateShortcut(file);
            string target = link.TargetPath;
            string arguments = link.Arguments;
            if (target.Length == 0) return null;
            return arguments.Length > 0 ? $"\"{target}\" {arguments}" : $"\"{target}\"";
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException or ArgumentException) { return null; }
    }

    /// <summary>Who made the file, as its version resource says.</summary>
    private static string? Company(string? target)
    {
        if (target is null || !File.Exists(target)) return null;
        try { return FileVersionInfo.GetVersionInfo(target).CompanyName is { Length: > 0 } company ? company : null; }
        catch (FileNotFoundException) { return null; }
    }

    /// <summary>The names a task's principal may give the signed-in user: the SID, DOMAIN\user and user.</summary>
    private static IReadOnlySet<string> Me()
    {
        var me = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Environment.UserName, $@"{Environment.UserDomainName}\{Environment.UserName}" };
        using var identity = WindowsIdentity.GetCurrent();
        if (identity.User?.Value is { } sid) me.Add(sid);
        return me;
    }
}
