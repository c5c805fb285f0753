namespace QuasaLor.Platform.Settings;

/// <summary>Where one of Windows' permissions for this app stands.</summary>
public enum PermissionState
{
    NotAsked,
    Off,
    Allowed,
}
