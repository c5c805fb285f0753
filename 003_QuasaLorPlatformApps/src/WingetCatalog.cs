using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using QuasaLor.Core.Apps;
using QuasaLor.Platform.Cleaning;

namespace QuasaLor.Platform.Apps;

/// <summary>
/// <para>The updates winget knows of, installed one package at a time, through the winget command line: the update list is
/// read from the table `winget upgrade` prints, and an install is judged by winget's exit code.</para>
/// <para>Winget writes that table 120 columns wide when its output is redirected, so long names, ids and versions come cut
/// short with '…'. Its words follow the Windows display language, so the stages show only in English.</para>
/// </summary>
public class WingetCatalog
{
    /// <summary>So no run stops to ask: winget has no one to answer it.</summary>
    private static readonly string[] Unattended = ["--accept-source-agreements", "--disable-interactivity"];

    /// <summary>A terminal control sequence, in case winget colours or moves the cursor.</summary>
    private static readonly Regex Control = new(@"\x1B\[[0-9;?]*[ -/]*[@-~]", RegexOptions.CultureInvariant);

    /// <summary>The real catalog, or the rehearsal when the rehearsal switch file exists.</summary>
    public static WingetCatalog ForThisMachine() =>
        File.Exists(RemovalBackends.NoRealRemovalMarker) ? new Rehearsal() : new WingetCatalog();

    /// <summary>
    /// What winget would update, from every source it has. Without winget the check says so and
    /// lists nothing; a cancel stops winget and throws OperationCanceledException.
    /// </summary>
    public UpdateCheck Check(CancellationToken cancel)
    {
        var output = new StringBuilder();
        Process process;
        try
        {
            process = Start(["upgrade", .. Unattended], line => output.Append(line).Append('\n'));
        }
        catch (Win32Exception)
        {
            // Not installed, or the App Installer alias is switched off.
            return new UpdateCheck(true, []);
        }

        using (process)
        {
            using (cancel.Register(() => Stop(process)))
            {
                // Without a timeout this also waits for the last output line.
                process.WaitForExit();
            }
            cancel.ThrowIfCancellationRequested();
        }
        return new UpdateCheck(false, ReadTable(output.ToString()));
    }

    /// <summary>
    /// Updates one package silently, reporting the stages winget prints, and says how it ended by
    /// winget's exit code.
    /// </summary>
    public virtual async Task<UpdateResult> InstallAsync(AppUpdate update, Action<UpdateStage> progress)
    {
        // A cut id can only be found by its beginning, so it is not asked for exactly.
        var exact = !update.PackageId.EndsWith('…');
        string[] arguments =
        [
            "upgrade", "--id", update.PackageId.TrimEnd('…'), .. exact ? ["--exact"] : Array.Empty<string>(),
            "--silent", "--accept-package-agreements", .. Unattended,
        ];

        UpdateStage? reported = null;
        Process process;
        try
        {
            // Output lines arrive one at a time, so the last stage needs no lock.
            process = Start(arguments, line =>
            {
                if (StageOf(line) is { } stage && stage != reported)
                {
                    reported = stage;
                    progress(stage);
                }
            });
        }
        catch (Win32Exception)
        {
            return UpdateResult.Failure;
        }

        using (process)
        {
            await process.WaitForExitAsync();
            return ResultOf(process.ExitCode);
        }
    }

    private static Process Start(IEnumerable<string> arguments, Action<string> onLine)
    {
        var info = new ProcessStartInfo("winget")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        foreach (var argument in arguments) info.ArgumentList.Add(argument);

        var process = new Process { StartInfo = info };
        // Lines end at \r as well as \n, so each spinner frame arrives as a line of its own.
        process.OutputDataReceived += (_, args) =>
        {
            if (args.Data is { } text) onLine(text);
        };
        try
        {
            process.Start();
        }
        catch
        {
            process.Dispose();
            throw;
        }
        process.BeginOutputReadLine();
        return process;
    }

    private static void Stop(Process process)
    {
        try
        {
            process.Kill(entireProcessTree: true);
        }
        catch (Exception error) when (error is InvalidOperationException or Win32Exception)
        {
            // Already ended.
        }
    }

    /// <summary>
    /// The updates in winget's upgrade tables: the line over a line of dashes is the header, and
    /// its words' starts are the columns Name, Id, Version, Available and, when any row has one,
    /// Source. The rows run until a line that is not one, such as "3 upgrades available."; a row
    /// whose version winget could not tell ("Unknown") is left out.
    /// </summary>
    internal static IReadOnlyList<AppUpdate> ReadTable(string output)
    {
        var updates = new List<AppUpdate>();
        string? header = null;
        int[]? columns = null;
        foreach (var raw in output.ReplaceLineEndings("\n").Split('\n'))
        {
            var line = Cells(Control.Replace(raw, ""));
            var trimmed = line.Trim();
            if (trimmed.Length >= 3 && trimmed.All(c => c == '-'))
            {
                columns = header is null ? null : Columns(header);
                continue;
            }

            if (columns is not null)
            {
                if (Row(line, columns) is { } update)
                {
                    if (UpdateList.IsKnownVersion(update.CurrentVersion) && UpdateList.IsKnownVersion(update.NewVersion))
                        updates.Add(update);
                    continue;
                }
                // The table ends; a later one (winget lists the packages that need explicit targeting apart) has its own header.
                columns = null;
            }

            if (trimmed.Length > 0) header = line;
        }
        return updates;
    }

    /// <summary>Where each header word starts; the first column starts the line.</summary>
    private static int[]? Columns(string header)
    {
        var starts = Enumerable.Range(1, header.Length - 1)
            .Where(at => header[at] != ' ' && header[at - 1] == ' ')
            .Prepend(0)
            .ToArray();
        return starts.Length is 4 or 5 ? starts : null;
    }

    /// <summary>
    /// One row cut at the column starts. Winget pads every column and leaves a space after it, so
    /// a row has a space before each column it reaches, and something at its start.
    /// </summary>
    private static AppUpdate? Row(string line, int[] columns)
    {
        var fields = new string[5];
        for (var column = 0; column < columns.Length; column++)
        {
            var start = columns[column];
            if (start >= line.Length)
            {
                fields[column] = "";
                continue;
            }
            if (column > 0 && (line[start - 1] != ' ' || line[start] == ' ')) return null;
            var end = column + 1 < columns.Length ? Math.Min(columns[column + 1], line.Length) : line.Length;
            fields[column] = line[start..end].Replace("\0", "").Trim();
        }

        if (fields.Take(4).Any(string.IsNullOrEmpty)) return null;
        return new AppUpdate(fields[1], fields[0], fields[2], fields[3], UpdateList.SourceOf(fields[4] ?? ""));
    }

    /// <summary>
    /// The line with each wide (East Asian) character followed by a filler '\0', so character
    /// positions are winget's screen columns; the fillers are taken out of each field.
    /// </summary>
    private static string Cells(string line)
    {
        var cells = new StringBuilder(line.Length);
        foreach (var rune in line.EnumerateRunes())
        {
            cells.Append(rune.ToString());
            if (rune.Value is >= 0x1100 and <= 0x115F or >= 0x2E80 and <= 0xA4CF or >= 0xAC00 and <= 0xD7A3
                or >= 0xF900 and <= 0xFAFF or >= 0xFE30 and <= 0xFE4F or >= 0xFF00 and <= 0xFF60
                or >= 0xFFE0 and <= 0xFFE6 or >= 0x1F300 and <= 0x1F64F or >= 0x1F900 and <= 0x1F9FF
                or >= 0x20000 and <= 0x3FFFD)
            {
                cells.Append('\0');
            }
        }
        return cells.ToString();
    }

    /// <summary>The stage an output line of `winget upgrade` announces, if any (spinner frames trimmed off).</summary>
    internal static UpdateStage? StageOf(string line)
    {
        var text = line.Trim(' ', '-', '\\', '|', '/');
        return text.StartsWith("Waiting for another install", StringComparison.Ordinal) ? UpdateStage.Queued
            : text.StartsWith("Downloading", StringComparison.Ordinal) ? UpdateStage.Downloading
            : text.StartsWith("Starting package install", StringComparison.Ordinal) ? UpdateStage.Installing
            : null;
    }

    /// <summary>What winget's exit code says, by winget's published return codes; any other code is a failure.</summary>
    internal static UpdateResult ResultOf(int exitCode) => unchecked((uint)exitCode) switch
    {
        0 => UpdateResult.Updated,
        // Restart to finish, restart begun; and the installers' own "restart required" and "restart begun".
        0x8A150109 or 0x8A15010B or 3010 or 1641 => UpdateResult.Restart,
        // Download failed, download size mismatch, installer hash mismatch, no network.
        0x8A150008 or 0x8A15002E or 0x8A150011 or 0x8A150107 => UpdateResult.Failed,
        // No applicable installer, no applicable update, not newer, version unknown, system not supported.
        0x8A150010 or 0x8A15002B or 0x8A15004F or 0x8A150050 or 0x8A150113 => UpdateResult.Unsupported,
        // Package agreements, source agreements.
        0x8A150041 or 0x8A150046 => UpdateResult.NeedsAgreements,
        // Group Policy, Microsoft Store client or app blocked by policy, organization policy.
        0x8A15003A or 0x8A15001B or 0x8A15001C or 0x8A15010F => UpdateResult.Blocked,
        _ => UpdateResult.Failure,
    };

    // THE REHEARSAL - an update cannot be rehearsed without installing it. It installs nothing, walks through the stages,
    // and says it rehearsed, so no such run is ever taken for a real update.
    private sealed class Rehearsal : WingetCatalog
    {
        public override async Task<UpdateResult> InstallAsync(AppUpdate update, Action<UpdateStage> progress)
        {
            progress(UpdateStage.Downloading);
            await Task.Delay(TimeSpan.FromSeconds(1));
            progress(UpdateStage.Installing);
            await Task.Delay(TimeSpan.FromSeconds(1));
            return UpdateResult.Rehearsal;
        }
    }
}
