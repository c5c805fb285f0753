using System.Runtime.InteropServices;
using System.Text;

namespace QuasaLor.Platform.Apps;

/// <summary>
/// Reads a shortcut's target. Only read: there is no reason for this program to
/// ever write a shortcut, so the link is loaded in read mode.
/// </summary>
public static partial class ShellLinks
{
    /// <summary>
    /// Room for long paths beyond the classic 260-character limit.
    /// </summary>
    private const int LongPathCapacity = 32768;

    public static string? Target(string shortcut)
    {
        try
        {
            // Load mode 0 opens the file read-only.
            var link = new ShellLink();
            ((System.Runtime.InteropServices.ComTypes.IPersistFile)link).Load(shortcut, 0);

            var buffer = new StringBuilder(LongPathCapacity);
            ((IShellLinkW)link).GetPath(buffer, buffer.Capacity, 0, 0);
            // A link with no file-system target yields an empty path and so null. Variables are
            // expanded so %ProgramFiles% targets can be checked.
            return buffer.Length == 0 ? null : Environment.ExpandEnvironmentVariables(buffer.ToString());
        }
        catch (Exception error) when (
            error is COMException or UnauthorizedAccessException or FileNotFoundException or InvalidCastException)
        {
            // Any failure to load or read the link means no known target.
            return null;
        }
    }

    /// <summary>The shell's link object (CLSID_ShellLink).</summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    private class ShellLink
    {
    }

    [ComImport, Guid("000214F9-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellLinkW
    {
        // Only the first method is declared; GetPath comes first in this interface.
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int length, nint data, uint flags);
    }
}
