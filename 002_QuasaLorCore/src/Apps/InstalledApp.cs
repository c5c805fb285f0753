/*
 * Immutable record of one installed application; only Id, Name and Kind are required, and every
 * other detail defaults to null or zero.
 */
namespace QuasaLor.Core.Apps;

public sealed record InstalledApp(
    string Id,
    string Name,
    AppKind Kind,
    string? Publisher = null,
    string? Version = null,
    string? InstallFolder = null,
    long Size = 0,
    DateTime? LastUsed = null,
    UninstallCommand? Uninstall = null,
    string? StorePackage = null,
    string? IconFile = null,
    int IconIndex = 0,
    string? RegistryKey = null,
    AppBlocker? Blocker = null);
