using Microsoft.Win32;

namespace QuasaLor.Platform.Large;

/// <summary>
/// Whether Windows is still stamping when a file was last read.
/// </summary>
public static class LastAccess
{
    public static bool IsKept()
    {
        var value = Registry.GetValue(
            @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\FileSystem",
            "NtfsDisableLastAccessUpdate", null);
        // A REG_DWORD is read as int. The cast keeps all 32 bits, so a value with the high bit set
        // stays intact. Any other value type counts as absent.
        return IsKept(value is int i ? (uint)i : null);
    }

    /// <summary>
    /// Bit 0 of the setting switches last-access updates off; an absent setting counts as not kept.
    /// </summary>
    public static bool IsKept(uint? setting)
    {
        // Only bit 0 matters. For example 0x80000002 leaves bit 0 clear and counts as kept, while
        // 0x80000003 counts as off.
        return setting is { } disabled && (disabled & 1) == 0;
    }
}
