using System.Diagnostics;
using System.IO;
using System.Text;

namespace QuasaLor.Platform.Startup;

/// <summary>
/// Shows, switches and removes the start-up that belongs to a task
/// rather than to the registry or to a folder.
/// </summary>
public sealed class ScheduledTasks
{
    /// <summary>Every task, for <see cref="StartupInventory.LogonTasks"/> to search.</summary>
    public string ReadAll()
    {
        // On failure callers get an empty string, which reads as no tasks.
        var (exit, output) = Run("/query /xml");
        return exit == 0 ? output : "";
    }

    /// <summary>True when the task is there, whether or not it runs.</summary>
    public bool Exists(string path) => Run($"/query /tn {Quote(path)}").Exit == 0;

    public string Export(string path)
    {
        var (exit, output) = Run($"/query /xml /tn {Quote(path)}");
        return exit == 0 ? output : "";
    }

    /// <summary>
    /// Changing a task needs rights the caller may lack. Any non-zero exit throws with the tool's
    /// own message.
    /// </summary>
    public void Set(string path, bool on) =>
        Check(Run($"/change /tn {Quote(path)} " + (on ? "/enable" : "/disable")));

    public void Delete(string path) => Check(Run($"/delete /tn {Quote(path)} /f"));

    private static void Check((int Exit, string Output) result)
    {
        // Every failure, whatever its cause, is reported as UnauthorizedAccessException.
        if (result.Exit != 0)
            throw new UnauthorizedAccessException(result.Output.Trim());
    }

    /// <summary>
    /// A path is something somebody wrote into the tree; it must not push a
    /// <c>/delete /tn A /tr B</c> into taking another shape.
    /// </summary>
    private static string Quote(string path) => "\"" + path.Replace("\"", "") + "\"";

    /// <returns>The exit code with what the tool wrote.</returns>
    /// <remarks>
    /// <c>schtasks</c> replies in the machine's own language. That
    /// reply is read for the meaning that is in it, so it is wrote in
    /// UTF-8, and a task named with accents is put back under the
    /// name it was taken for.
    /// </remarks>
    private static (int Exit, string Output) Run(string arguments)
    {
        // /d skips cmd AutoRun commands. /s with the outer quotes keeps the inner quoting intact.
        // chcp 65001 makes the console write UTF-8, matching the encodings set below.
        using var process = Process.Start(new ProcessStartInfo(
            Path.Combine(Environment.SystemDirectory, "cmd.exe"),
            $"/d /s /c \"chcp 65001 >nul & schtasks.exe {arguments}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
        })!;

        // stderr is read in the background while stdout is read to the end, so neither pipe fills
        // and blocks the tool.
        var errors = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // On failure the tool's error text is returned in place of its output.
        return (process.ExitCode, process.ExitCode == 0 ? output : errors.Result);
    }
}
