using Microsoft.Win32;

namespace QuasaLor.Platform.Settings;

/// <summary>
/// The two things only Windows can grant for this app: toasts, and a launch at logon.
/// These are the reads and writes the settings window leans on to say "off" or "allowed".
/// </summary>
public static class WindowsPermissions
{
    public const string StartupName = "QuasaLor";

    private const string Toasts = @"Software\Microsoft\Windows\CurrentVersion\Notifications\Settings";
    private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Approved = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

    public const string NotificationsPage = "ms-settings:notifications";
    public const string StartupPage = "ms-settings:startupapps";

    /// <summary>
    /// Reads whether notifications are off.
    /// NOC_GLOBAL_SETTINGS_TOASTS_ENABLED is the master switch for this user's toasts.
    /// </summary>
    public static PermissionState Notifications()
    {
        using var key = Registry.CurrentUser.OpenSubKey(Toasts);
        
        // Only an explicit integer 0 means off; a missing key, a missing value or another type
        // reads as allowed.
        if (key?.GetValue("NOC_GLOBAL_SETTINGS_TOASTS_ENABLED") is int value && value == 0)
        {
            return PermissionState.Off;
        }
        
        return PermissionState.Allowed;
    }
    
    /// <summary>
    /// Writes or deletes this app's value in the user's Run key, which points at the agent in the elevated folder.
    /// CreateSubKey recreates the key when it went missing. The quotes keep a space in the install path from splitting the command.
    /// </summary>
    public static void SetStartupApp(bool on)
    {
        // CreateSubKey is used even for a delete so the key is never null here.
        using var key = Registry.CurrentUser.CreateSubKey(Run);
        
        if (on)
        {
            key.SetValue(StartupName, $"\"{Path.Combine(AppContext.BaseDirectory, "elevated", "QuasaLor.Agent.exe")}\"");
        }
        else
        {
            key.DeleteValue(StartupName, throwOnMissingValue: false);
        }
    }

    /// <summary>
    /// Reads the same switch: not asked when there is no Run value, otherwise off or allowed as the startup-approved entry says.
    /// Turning something off in Windows only writes the approval byte: the Run value survives, which is why <see cref="IsTurnedOff"/> is its own test.
    /// </summary>
    public static PermissionState StartupApp()
    {
        using var run = Registry.CurrentUser.OpenSubKey(Run);
        
        // No Run value means the app never asked, whatever the approval entry still holds.
        if (run?.GetValue(StartupName) is null)
        {
            return PermissionState.NotAsked;
        }
        
        using var approved = Registry.CurrentUser.OpenSubKey(Approved);
        
        // A missing approval blob reads as allowed, since IsTurnedOff gives false for null.
        return IsTurnedOff(approved?.GetValue(StartupName) as byte[])
            ? PermissionState.Off
            : PermissionState.Allowed;
    }

    /// <summary>
    /// Reads whether a startup-approved blob keeps the switch off: an odd first byte means turned off,
    /// an even one means starting is allowed; an empty or absent blob says nothing either way.
    /// </summary>
    public static bool IsTurnedOff(byte[]? approved)
        => approved is { Length: > 0 } && (approved[0] & 0x01) == 0x01;
}
