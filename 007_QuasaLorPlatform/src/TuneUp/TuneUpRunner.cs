using System.Diagnostics;
using System.IO;
using QuasaLor.Core.TuneUp;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;
using Microsoft.Win32;

namespace QuasaLor.Platform.TuneUp;

/// <summary>
/// Picks the real work, or the stand-in when a demo is asked for or the
/// development computer carries its marker file.
/// </summary>
public static class TuneUpRunners
{
    public static ITuneUpRunner ForThisMachine(bool demo = false) =>
        demo || File.Exists(RemovalBackends.NoRealRemovalMarker)
            ? new DemoTuneUp(1200)
            : new SystemTuneUp();
}

/// <summary>
/// Used on the development computer, where nothing is installed
/// and nothing should change: waits the length of the real work so
/// the gauge can be watched.
/// </summary>
public sealed class DemoTuneUp(int milliseconds = 1200) : ITuneUpRunner
{
    public TuneUpResult Run(TuneUpTaskId id, CancellationToken cancel = default)
    {
        // Returns as soon as cancel is signalled, so cancelling a rehearsal does not hold the
        // caller for the whole wait.
        cancel.WaitHandle.WaitOne(milliseconds);

        return new TuneUpResult(id, true, 0, TimeSpan.FromMilliseconds(milliseconds));
    }
}

/// <summary>
/// The work the operating system does for itself, run by hand for
/// the moments it cannot be trusted to reach.
/// </summary>
public sealed class SystemTuneUp : ITuneUpRunner
{
    private const string SearchKey = @"SOFTWARE\Microsoft\Windows Search";
    private const string SearchService = "WSearch";
    private const int CouldNotRun = -1;

    public TuneUpResult Run(TuneUpTaskId id, CancellationToken cancel = default)
    {
        var watch = Stopwatch.StartNew();
        // The system root, e.g. "C:\", is trimmed to "C:" so defrag and chkdsk get a bare drive
        // letter.
        var system = Path.GetPathRoot(Environment.SystemDirectory)!.TrimEnd('\\');

        // An unknown id gives CouldNotRun (-1). Whether an exit code counts as success is decided
        // by TuneUpTasks.Succeeded, not by zero here.
        var exit = id switch
        {
            TuneUpTaskId.Dns => Tool("ipconfig.exe", "/flushdns", cancel),
            TuneUpTaskId.Icons => Tool("ie4uinit.exe", "-show", cancel),
            TuneUpTaskId.Search => Reindex(),
            TuneUpTaskId.Components => Tool("dism.exe",
                "/Online /Cleanup-Image /StartComponentCleanup /Quiet /NoRestart", cancel),
            TuneUpTaskId.Defrag => Tool("defrag.exe", $"{system} /O", cancel),
            TuneUpTaskId.CheckDisk => Tool("chkdsk.exe", $"{system} /scan", cancel),
            _ => CouldNotRun,
        };

        return new TuneUpResult(id, TuneUpTasks.Succeeded(id, exit), exit, watch.Elapsed);
    }

    private static int Reindex()
    {
        var service = new SystemServices();
        var stopped = false;

        try
        {
            // The flag is cleared while the service is down, and the start that follows picks it
            // up.
            stopped = service.Stop(SearchService);

            using var key = Registry.LocalMachine.OpenSubKey(SearchKey, true);
            // Without the key there is nothing to reset, so this is reported as could-not-run.
            if (key is null)
                return CouldNotRun;
            key.SetValue("SetupCompletedSuccessfully", 0, RegistryValueKind.DWord);

            stopped = false;
            service.Start(SearchService);
            return 0;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException
            or System.Security.SecurityException or IOException)
        {
            // Denied or failed access to the service or the key is reported as 5, kept apart from
            // CouldNotRun.
            return 5;
        }
        finally
        {
            // A service that was running is started again when the reset could not be made.
            if (stopped)
                service.Start(SearchService);
        }
    }

    /// <summary>Leaves the window hidden and drains what the tool says.</summary>
    private static int Tool(string name, string arguments, CancellationToken cancel)
    {
        try
        {
            // The full path under the system directory keeps a same-named program elsewhere on
            // PATH from being started.
            using var tool = Process.Start(new ProcessStartInfo(
                Path.Combine(Environment.SystemDirectory, name), arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            })!;

            // Both pipes are drained and the text thrown away, so a talkative tool cannot stall on
            // a full pipe buffer.
            tool.OutputDataReceived += (_, _) => { };
            tool.ErrorDataReceived += (_, _) => { };
            tool.BeginOutputReadLine();
            tool.BeginErrorReadLine();

            // Cancelling kills the whole process tree. InvalidOperationException means the tool
            // had already exited. The registration ends with the wait, so a later cancel does not
            // touch the process.
            using (cancel.Register(() =>
            {
                try { tool.Kill(true); } catch (InvalidOperationException) { }
            }))
            {
                tool.WaitForExit();
                return tool.ExitCode;
            }
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // The executable could not be started at all.
            return CouldNotRun;
        }
    }
}
