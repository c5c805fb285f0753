using System.Buffers.Binary;

namespace QuasaLor.Core.Startup;

/// <summary>
/// The value Explorer keeps under StartupApproved for each entry: twelve bytes, the first saying
/// whether the entry may start (even) or is turned off (odd), the last eight the FILETIME it was
/// turned off.
/// </summary>
public static class StartupApproved
{
    private const int Length = 12;
    private const byte Allowed = 0x02;
    private const byte TurnedOff = 0x03;

    /// <summary>The entry may start; no date is kept.</summary>
    public static byte[] On()
    {
        var blob = new byte[Length];
        blob[0] = Allowed;
        return blob;
    }

    /// <summary>The entry is turned off since <paramref name="utc"/>.</summary>
    public static byte[] Off(DateTime utc)
    {
        var blob = new byte[Length];
        blob[0] = TurnedOff;
        BinaryPrimitives.WriteInt64LittleEndian(blob.AsSpan(4), utc.ToFileTimeUtc());
        return blob;
    }
}

/// <summary>Scheduled tasks that start at logon.</summary>
public static class LogonTask
{
    /// <summary>
    /// Whether a task belongs to another program rather than to Windows: everything outside the
    /// \Microsoft folder of the task library, where Windows keeps its own tasks. A bare name with no
    /// folder is taken from the library root, as schtasks does.
    /// </summary>
    public static bool IsThirdParty(string taskPath)
    {
        var path = taskPath.Replace('/', '\\').TrimStart('\\');
        return path.Length > 0
            && !path.Equals("Microsoft", StringComparison.OrdinalIgnoreCase)
            && !path.StartsWith(@"Microsoft\", StringComparison.OrdinalIgnoreCase);
    }
}
