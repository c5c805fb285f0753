using System.Runtime.InteropServices;
using Microsoft.Windows.AppLifecycle;

namespace QuasaLor.App.Shell;

/// <summary>
/// The door the second start-up walks through. The shell registers under
/// its own key (QuasaLor.Main); a later start-up hands its activation to
/// the shell that holds it.
/// </summary>
/// <remarks>
/// Windows gates who may pull whom to the front, so the start-up that
/// hands over first allows the shell to take the foreground
/// (AllowSetForegroundWindow).
/// </remarks>
internal static class SingleInstance
{
    private const string Key = "QuasaLor.Main";

    [DllImport("user32")]
    private static extern bool AllowSetForegroundWindow(uint process);

    /// <summary>True: the shell is already running — the activation was
    /// handed to it, the start-up ends here.</summary>
    public static bool HandOver()
    {
        var main = AppInstance.FindOrRegisterForKey(Key);
        // IsCurrent means this process took the key, so it is the shell and carries on starting
        // up.
        if (main.IsCurrent) return false;

        // Must run before the redirect, while this process still holds the foreground right it can
        // pass on.
        AllowSetForegroundWindow(main.ProcessId);
        var activation = AppInstance.GetCurrent().GetActivatedEventArgs();

        // On a background thread: RedirectActivationToAsync waits for the
        // shell's handler, and this thread must not be blocked while it runs.
        Task.Run(() => main.RedirectActivationToAsync(activation).AsTask())
            .GetAwaiter().GetResult();
        // Blocks until the redirect completes, so the start-up ends only after the shell has the
        // activation.
        return true;
    }

    /// <summary>Wakes the shell every time another start-up meets it.</summary>
    public static void Listen(Action<string> show)
    {
        // Non-launch activations, or a missing argument string, reach show as an empty string.
        AppInstance.GetCurrent().Activated += (_, args) =>
            show((args.Data as Windows.ApplicationModel.Activation.ILaunchActivatedEventArgs)?.Arguments ?? "");
    }
}
