using System.Diagnostics;
using QuasaLor.Core.Diagnostics;

namespace QuasaLor.App.Shell;

/// Where a crash is kept and how a tester finds it. Deliberately
/// quiet in normal operation: nothing writes or links here unless
/// an unhandled exception actually happened.
internal static class CrashLog
{
    /// <summary>
    /// The file lives in the per-user local application data folder, under QuasaLor.
    /// </summary>
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "QuasaLor", "crash.log");

    public static bool Exists => File.Exists(FilePath);

    public static void Write(Exception e)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // Each entry is appended and scrubbed of the user's name before it is written.
        File.AppendAllText(FilePath, LogScrub.Clean($"{DateTime.Now:O} {e}\n", Environment.UserName));
    }

    public static void Reveal()
    {
        // Cleaned again here, not only where it is written: a log
        // an earlier version of the app wrote is still on this
        // machine, and one entry of it is what all of this was
        // for. Redaction on the way in would not have touched it.
        File.WriteAllText(FilePath, LogScrub.Clean(File.ReadAllText(FilePath), Environment.UserName));
        // Explorer opens with the log selected. Reveal assumes the file exists, so callers check
        // Exists first.
        Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{FilePath}\"") { UseShellExecute = false });
    }
}
