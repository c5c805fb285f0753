using System.Diagnostics;

namespace QuasaLor.Platform.Elevation;

/// <summary>
/// Calls <c>sc.exe</c> by its full path, because elevated code does not
/// trust the search order. Stopping waits until the service has really
/// stopped, so its files are free before they are removed.
/// </summary>
public sealed class SystemServices : IServiceControl
{
    public bool Stop(string service)
    {
        // Only a running service is stopped; false keeps it out of the list that gets restarted,
        // so a service the user had stopped stays stopped.
        if (!Sc($"query {service}").Contains("RUNNING", StringComparison.Ordinal))
        {
            return false;
        }

        Sc($"stop {service}");
        // At most 60 polls of half a second, about 30 seconds; after that the removal goes ahead
        // even if the service has not reported STOPPED.
        for (var waited = 0; waited < 60
             && !Sc($"query {service}").Contains("STOPPED", StringComparison.Ordinal); waited++)
        {
            Thread.Sleep(500);
        }
        return true;
    }

    public void Start(string service) => Sc($"start {service}");

    private static string Sc(string arguments)
    {
        var start = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "sc.exe"), arguments)
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        using var process = Process.Start(start)!;
        // Output is read to the end before waiting, so a full pipe cannot block sc.exe while this
        // side waits for it to exit.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
