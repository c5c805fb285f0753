using Microsoft.Win32;
using QuasaLor.Core.Startup;

namespace QuasaLor.Platform.Startup;

/// <summary>
/// The places Windows keeps the programs it starts itself.
/// </summary>
public sealed record StartupHives(
    RegistryKey User,
    RegistryKey Machine,
    string UserFolder,
    string MachineFolder)
{
    /// <summary>
    /// User and machine share these paths under their own root. Only the 32-bit machine entries sit
    /// under WOW6432Node, while their switch lives in Run32 under the regular path.
    /// </summary>
    private const string Windows = @"SOFTWARE\Microsoft\Windows\CurrentVersion";

    /// <summary>
    /// The user keys and folder belong to the signed-in user. The machine ones apply to everyone,
    /// and writing them needs administrator rights.
    /// </summary>
    public static StartupHives ForThisUser() => new(
        Registry.CurrentUser,
        Registry.LocalMachine,
        Environment.GetFolderPath(Environment.SpecialFolder.Startup),
        Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));

    /// <summary>Where the entries themselves are written.</summary>
    public (RegistryKey Hive, string Path)? Run(StartupSource source) => source switch
    {
        StartupSource.RegistryUser => (User, $@"{Windows}\Run"),
        StartupSource.RegistryMachine => (Machine, $@"{Windows}\Run"),
        StartupSource.RegistryMachine32 =>
            (Machine, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run"),
        _ => null,
    };

    /// <summary>
    /// Where the switch that enables or disables the entry is kept.
    /// Toggling an entry means rewriting the value here; the entry
    /// itself is left untouched.
    /// </summary>
    public (RegistryKey Hive, string Path)? Approved(StartupSource source) => source switch
    {
        StartupSource.RegistryUser => (User, $@"{Windows}\Explorer\StartupApproved\Run"),
        StartupSource.RegistryMachine => (Machine, $@"{Windows}\Explorer\StartupApproved\Run"),
        StartupSource.RegistryMachine32 => (Machine,
            $@"{Windows}\Explorer\StartupApproved\Run32"),
        StartupSource.FolderUser => (User, $@"{Windows}\Explorer\StartupApproved\StartupFolder"),
        StartupSource.FolderMachine => (Machine,
            $@"{Windows}\Explorer\StartupApproved\StartupFolder"),
        _ => null,
    };
}
