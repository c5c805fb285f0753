/*
 * Registers, reads back and removes a per-user URL scheme under HKCU, so that opening a quasalor
 * link starts the given executable with the link as its argument. Register and Remove go through
 * Guarded, so a denied or failed registry write is silently dropped. Command is not guarded.
 */
using System.Security;
using Microsoft.Win32;

namespace QuasaLor.Platform.Licensing;

/// <summary>
/// Windows adapter for the custom URL scheme that completes activation, registered for the current user.
/// </summary>
public static class ActivationProtocol
{
    private const string Classes = @"Software\Classes";

    public static void Register(
        string exe,
        string classes = Classes
    )
    {
        Guarded(() => {
            using var key = Registry.CurrentUser.CreateSubKey($@"{classes}\quasalor");
            key.SetValue("", "URL:QuasaLor");
            // The empty URL Protocol value is what makes Windows treat the class as a URL scheme
            // rather than a file type.
            key.SetValue("URL Protocol", "");

            using var icon = key.CreateSubKey("DefaultIcon");
            icon.SetValue("", $"\"{exe}\",0");
            
            using var command = key.CreateSubKey(@"shell\open\command");
            // Windows puts the whole link in place of %1. Both parts are quoted so that spaces
            // survive.
            command.SetValue("", $"\"{exe}\" \"%1\"");
        });
    }

    public static void Remove(
        string classes = Classes
    )
    {
        // Removing a scheme that was never registered is a no-op.
        Guarded(() => Registry.CurrentUser.DeleteSubKeyTree($@"{classes}\quasalor", throwOnMissingSubKey: false));
    }
    
    /// <summary>
    /// The command string currently registered for the scheme, or null.
    /// </summary>
    public static string? Command(string classes = Classes)
    {
        using var command = Registry.CurrentUser.OpenSubKey($@"{classes}\quasalor\shell\open\command");

        return command?.GetValue("") as string;
    }

    private static void Guarded(Action write)
    {
        try { 
            write(); 
        }
        catch (Exception e) when (e is UnauthorizedAccessException or SecurityException or IOException)
        {
        }
    }
}
