namespace QuasaLor.Core.Apps;

/// <summary>
/// One entry of an uninstall list, as it is stored.
/// </summary>
public sealed record UninstallEntry(
    string KeyName,
    string RegistryKey,
    string Name,
    string? Publisher = null,
    string? Version = null,
    string? InstallLocation = null,
    string? UninstallString = null,
    string? DisplayIcon = null,
    long EstimatedKilobytes = 0,
    bool SystemComponent = false,
    bool NoRemove = false,
    bool WindowsInstaller = false,
    string? ParentKeyName = null,
    string? ReleaseType = null);
