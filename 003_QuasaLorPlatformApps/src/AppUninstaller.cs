using System.Diagnostics;
using System.Runtime.InteropServices;
using QuasaLor.Core.Apps;
using QuasaLor.Platform.Cleaning;
using Windows.Management.Deployment;

namespace QuasaLor.Platform.Apps;

/// <summary>
/// <para>Takes a program through its own removal. A desktop program runs its UninstallString as it is, wizard and all; a store
/// package is removed through the package manager.</para>
/// <para>The run is judged by whether the program is still listed - the only thing actually being asked for - not by the process
/// ending, because the launcher may hand the work to something else; only once no process of the removal has run for a grace
/// period is a program still listed taken as not removed.</para>
/// </summary>
public class AppUninstaller
{
    /// <summary>Windows' answer for "this needs an administrator" - ShellExecute asks, UseShellExecute=false refuses.</summary>
    private const int ErrorElevationRequired = 740;

    /// <summary>ERROR_CANCELLED - the Windows UAC window was declined.</summary>
    private const int ErrorCancelled = 1223;

    /// <summary>How often the list is checked.</summary>
    private static readonly TimeSpan Poll = TimeSpan.FromMilliseconds(500);

    /// <summary>How long no process of the removal may run before a program still listed is believed to stay.</summary>
    private static readonly TimeSpan Grace = TimeSpan.FromSeconds(3);

    /// <summary>The real run, or the rehearsal when the rehearsal switch file exists.</summary>
    public static AppUninstaller ForThisMachine() =>
        File.Exists(RemovalBackends.NoRealRemovalMarker) ? new Rehearsal() : new AppUninstaller();

    /// <summary>Takes the program through its own removal, and says only what the program now lists.</summary>
    public virtual async Task<UninstallOutcome> RunAsync(InstalledApp app, CancellationToken cancel = default)
    {
        // A program with a blocker is not started at all.
        if (app.Blocker is not null) return UninstallOutcome.CouldNotStart;

        return app.Kind == AppKind.Store ? await RemoveStoreAsync(app, cancel) : await RunCommandAsync(app, cancel);
    }

    private static async Task<UninstallOutcome> RemoveStoreAsync(InstalledApp app, CancellationToken cancel)
    {
        string? package = app.StorePackage;
        if (package is null) return UninstallOutcome.CouldNotStart;

        try
        {
            // A cancel only abandons the wait. The app is reported as Stopped without the listing
            // being checked.
            await new PackageManager().RemovePackageAsync(package).AsTask(cancel);
        }
        catch (OperationCanceledException)
        {
            return UninstallOutcome.Stopped;
        }
        catch (Exception ex) when (ex is COMException or UnauthorizedAccessException)
        {
            // Refused or failed - the listing still answers the question.
        }

        // Checked once, right after the package manager answers; there is no polling here.
        return AppInventory.StillListed(app) ? UninstallOutcome.StillInstalled : UninstallOutcome.Removed;
    }

    private static async Task<UninstallOutcome> RunCommandAsync(InstalledApp app, CancellationToken cancel)
    {
        var command = app.Uninstall;
        // The command's program file must exist before anything is launched.
        if (command is null || !File.Exists(command.Program)) return UninstallOutcome.CouldNotStart;

        int started;
        try
        {
            started = Start(command);
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            return UninstallOutcome.Declined;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return UninstallOutcome.CouldNotStart;
        }

        var family = new HashSet<int> { started };
        DateTime? noProcess = null;
        while (true)
        {
            try
            {
                await Task.Delay(Poll, cancel);
            }
            catch (OperationCanceledException)
            {
                return UninstallOutcome.Stopped;
            }

            // Asked before the process check, so a removal that finishes while its wizard is still
            // open counts at once.
            if (!AppInventory.StillListed(app)) return UninstallOutcome.Removed;

            // The launcher may hand the work to something else without waiting for it, so the process vanishing is not the answer.
            if (ProcessFamily.AnyAlive(family)) noProcess = null;
            else
            {
                // Any poll that sees a process clears this, so the grace must pass unbroken. With
                // 500 ms polls and 3 s of grace, about eight empty polls in a row (about 3.5 s)
                // end the wait.
                noProcess ??= DateTime.UtcNow;
                if (DateTime.UtcNow - noProcess > Grace) break;
            }
        }

        return UninstallOutcome.StillInstalled;
    }

    private static int Start(UninstallCommand command)
    {
        string workingDirectory = Path.GetDirectoryName(command.Program) ?? "";
        try
        {
            // Tried without the shell first. Error 740 retries through the shell with "runas",
            // which raises the UAC prompt. Declining that prompt throws 1223, which
            // RunCommandAsync reports as Declined.
            var info = new ProcessStartInfo(command.Program, command.Arguments)
            {
                UseShellExecute = false, WorkingDirectory = workingDirectory
            };
            // Only the id is kept; the handle is disposed here.
            using var process = Process.Start(info)!;
            return process.Id;
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == ErrorElevationRequired)
        {
            var info = new ProcessStartInfo(command.Program, command.Arguments)
            {
                UseShellExecute = true, Verb = "runas", WorkingDirectory = workingDirectory
            };
            using var process = Process.Start(info)!;
            return process.Id;
        }
    }

    // THE REHEARSAL - the real thing cannot be rehearsed: it deletes things. It removes nothing, waits a moment,
    // and says it rehearsed, so no such run is ever taken for a real success.
    private sealed class Rehearsal : AppUninstaller
    {
        public override async Task<UninstallOutcome> RunAsync(InstalledApp app, CancellationToken cancel = default)
        {
            // The same blocker rule as the real run, so the rehearsal refuses the same programs.
            if (app.Blocker is not null) return UninstallOutcome.CouldNotStart;

            try
            {
                await Task.Delay(TimeSpan.FromSeconds(2), cancel);
            }
            catch (OperationCanceledException)
            {
                return UninstallOutcome.Stopped;
            }
            return UninstallOutcome.Rehearsed;
        }
    }
}
