using System.Text.Json;

namespace QuasaLor.Platform.Elevation;

public static class ElevatedFiles
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };

    /// <summary>Where the helper writes what it is doing while it acts.</summary>
    public static string ProgressPath(string requestPath) => requestPath + ".progress";

    public static string ResultPath(string requestPath) => requestPath + ".result";

    public static void Say(string progressPath, string line)
    {
        try
        {
            // Each line is appended and the file is closed again, so the reader in the normal
            // process can open it between writes.
            File.AppendAllLines(progressPath, [line]);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // progress is for a human watching, not for the result
        }
    }

    public static void WriteRequest(string path, ElevatedRequest request) =>
        File.WriteAllText(path, JsonSerializer.Serialize(request, Options));

    public static ElevatedRequest ReadRequest(string path) =>
        JsonSerializer.Deserialize<ElevatedRequest>(File.ReadAllText(path), Options)!;

    public static void WriteResult(string path, ElevatedResult result) =>
        File.WriteAllText(path, JsonSerializer.Serialize(result, Options));

    public static ElevatedResult ReadResult(string path) =>
        JsonSerializer.Deserialize<ElevatedResult>(File.ReadAllText(path), Options)!;
}

/// <summary>Runs the helper, elevated, and reads back what it did.</summary>
public static class ElevatedClient
{
    private const int ErrorCancelled = 1223;
    private const int MillisecondsBetweenReads = 400;

    /// <summary>
    /// Reads the helper's account of itself while it runs, showing every
    /// line exactly once — an action can take minutes, and a window that
    /// says nothing for that long looks dead.
    /// </summary>
    private static async Task FollowAsync(System.Diagnostics.Process process, string path,
        Action<string> line, CancellationToken cancel)
    {
        // Counts lines already shown; the file only ever grows, so each later read shows only what
        // was added after this count.
        var seen = 0;

        void Show()
        {
            try
            {
                if (!File.Exists(path))
                {
                    return;
                }
                string[] lines = File.ReadAllLines(path);
                while (seen < lines.Length)
                {
                    line(lines[seen]);
                    seen++;
                }
            }
            catch (IOException)
            {
                // the helper holds it for a moment; the next read is whole
            }
        }

        while (!process.HasExited)
        {
            Show();
            await Task.Delay(MillisecondsBetweenReads, cancel);
        }
        // One last read after exit picks up lines written after the previous poll.
        Show();
    }

    /// <summary>
    /// Asks Windows to elevate the helper — one prompt, however many
    /// actions ride in the request. Null means "no" or "no result".
    /// </summary>
    public static async Task<ElevatedResult?> RunAsync(string helperPath, ElevatedRequest request,
        string workFolder, CancellationToken cancel = default, Action<string>? progressLine = null)
    {
        Directory.CreateDirectory(workFolder);
        // A fresh name for each run keeps runs apart; the result and progress files take their
        // names from it.
        var requestPath = Path.Combine(workFolder, $"elevated-{Guid.NewGuid():N}.json");
        var resultPath = ElevatedFiles.ResultPath(requestPath);
        ElevatedFiles.WriteRequest(requestPath, request);

        try
        {
            // runas needs the shell, so output cannot be redirected; everything comes back through
            // these files instead.
            var start = new System.Diagnostics.ProcessStartInfo(helperPath,
                $"--request \"{requestPath}\"")
            {
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
            };
            using var process = System.Diagnostics.Process.Start(start);
            if (process is null)
            {
                return null;
            }
            if (progressLine is null)
            {
                await process.WaitForExitAsync(cancel);
            }
            else
            {
                await FollowAsync(process, ElevatedFiles.ProgressPath(requestPath), progressLine, cancel);
            }
            return File.Exists(resultPath) ? ElevatedFiles.ReadResult(resultPath) : null;
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            return null;
        }
        finally
        {
            // All three files are deleted on every path; File.Delete does nothing when a file does
            // not exist.
            File.Delete(requestPath);
            File.Delete(resultPath);
            File.Delete(ElevatedFiles.ProgressPath(requestPath));
        }
    }
}
