using System.Diagnostics;

namespace QuasaLor.Platform.Git;

/// <summary>What git said and how it ended — its own exit status and its standard output.</summary>
public readonly record struct GitOutput(int Status, byte[] Stdout)
{
    /// <summary>The output decoded as UTF-8.</summary>
    public string Text => System.Text.Encoding.UTF8.GetString(Stdout);

    /// <summary>What git printed, split at its NUL separators.</summary>
    public string[] Records => Text.Split('\0', StringSplitOptions.RemoveEmptyEntries);
}

/// <summary>
/// <c>git.exe</c> as its own process. Every argument is its own <c>ArgumentList</c> entry; a list that concatenated
/// them would bind <c>--</c> and the first <c>~path</c> wrong the moment a branch or a folder holds a space.
/// </summary>
public sealed class GitCommand(Func<string, IReadOnlyList<string>, TimeSpan, GitOutput?> run)
{
    /// <summary>Runs git against <paramref name="directory"/>; <see langword="null"/> when it could not run or did not
    /// finish in time.</summary>
    public GitOutput? Run(string directory, IReadOnlyList<string> arguments, TimeSpan timeout) => run(directory, arguments, timeout);

    /// <summary>The first <c>git.exe</c> in a fully qualified <c>PATH</c> entry or under Program Files' <c>Git\cmd</c>;
    /// <see langword="null"/> when there is none.</summary>
    public static GitCommand? Installed()
    {
        // Relative PATH entries are skipped, so a git.exe in the current folder is never picked
        // up; PATH entries are searched before the Program Files folders.
        var executable = (Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(';', StringSplitOptions.RemoveEmptyEntries).Where(Path.IsPathFullyQualified)
            .Concat(new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Select(folder => Path.Combine(Environment.GetFolderPath(folder), "Git", "cmd")))
            .Select(folder => Path.Combine(folder, "git.exe")).FirstOrDefault(File.Exists);
        return executable is null ? null : Tool(executable);
    }

    /// <summary>A runner for the given <c>git.exe</c>, with optional locks, fsmonitor and hooks turned off and git's own
    /// environment variables removed.</summary>
    public static GitCommand Tool(string executable) => new((directory, arguments, timeout) =>
    {
        var start = new ProcessStartInfo(executable)
        {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = Environment.SystemDirectory,
        };
        // The discipline is carried by every call, never by what the tool inside the repository can edit.
        foreach (var argument in new[] { "--no-optional-locks", "-c", "core.fsmonitor=false", "-c", "core.hooksPath=NUL", "-C", directory }
            .Concat(arguments))
            start.ArgumentList.Add(argument);
        // Keys are copied to a list first, because removing while enumerating the live dictionary
        // would throw.
        foreach (var name in start.Environment.Keys.Where(name => name.StartsWith("GIT_", StringComparison.OrdinalIgnoreCase)).ToList())
            start.Environment.Remove(name);

        try
        {
            using var git = Process.Start(start);
            if (git is null) return null;

            git.StandardInput.Close();   // a helper that waits for credentials should see an end of input and fail, not hang
            // A configured filter's stderr is lines the user did not type — never into this process's own output.
            git.ErrorDataReceived += static (_, _) => { };
            // Stderr is drained even though it is thrown away; an unread pipe that fills up would
            // block git and trip the timeout.
            git.BeginErrorReadLine();
            using var output = new MemoryStream();
            // Stdout is copied as raw bytes before waiting, so a large output cannot fill the pipe
            // and stall git.
            var drained = git.StandardOutput.BaseStream.CopyToAsync(output);

            if (!git.WaitForExit(timeout))
            {
                // Killing the whole tree also ends helpers git started; the wait after the kill
                // lets the handle settle before disposal.
                git.Kill(entireProcessTree: true);
                git.WaitForExit();
                return null;
            }
            // After git exits, the copy gets up to five more seconds to finish the last buffered
            // bytes.
            drained.Wait(TimeSpan.FromSeconds(5));
            return new GitOutput(git.ExitCode, output.ToArray());
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or IOException or InvalidOperationException)
        {
            return null;
        }
    });
}
