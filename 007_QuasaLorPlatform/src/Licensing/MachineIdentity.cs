using System.Runtime.InteropServices;
using QuasaLor.Core.Licensing;
using Microsoft.Win32;

namespace QuasaLor.Platform.Licensing;

/// <summary>
/// The machine's identity for licensing: the firmware's SMBIOS UUID, else Windows' installation
/// GUID, else an id persisted in the user's registry. <see cref="DeviceId.Choose"/> picks.
///
/// Read once and kept, so every licence call sees the same id and the registry is not read again.
/// </summary>
public sealed partial class MachineIdentity(string fallbackKey = MachineIdentity.DefaultFallbackKey,
    params string[] siblingKeys) : IMachineIdentity
{
    public const string DefaultFallbackKey = @"Software\QuasaLor";

    /// <summary>
    /// Computed on first use and kept, so the firmware, registry and fallback are read once per
    /// instance. An empty fallback result is cached like any other.
    /// </summary>
    public string DeviceId => _cached ??=
        Licensing.DeviceId.Choose(SmbiosUuid(), MachineGuid(), PersistedFallback);

    /// <summary>
    /// The motherboard's identifier read from the raw SMBIOS table, or null when the table
    /// could not be read or held no usable id.
    /// </summary>
    public static string? SmbiosUuid()
    {
        try
        {
            // First call asks for the size, second reads the table.
            var size = GetSystemFirmwareTable(Rsmb, 0, null, 0);
            if (size == 0) return null;
            var table = new byte[size];
            // A second read that returns a different size means the table changed or the read
            // failed, so none of it is trusted.
            return GetSystemFirmwareTable(Rsmb, 0, table, size) == size
                ? Licensing.DeviceId.FromRawSmbios(table)
                : null;
        }
        // Only where the export is missing; any other failure stands.
        catch (Exception x) when (x is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    private static partial uint GetSystemFirmwareTable(uint provider, uint tableId, byte[]? buffer, uint size);

    /// <summary>
    /// Windows' installation GUID from <c>HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid</c>,
    /// read through the 64-bit registry view.
    /// </summary>
    public static string? MachineGuid()
    {
        try
        {
            // The 64-bit view is opened explicitly, so a 32-bit process still reads the real key
            // rather than the redirected one.
            using var view = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = view.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid") as string;
        }
        // An absent or inaccessible key means Windows did not say.
        catch (Exception x) when (x is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// This installer's own id, kept under its fallback key. An id already stored under that key
    /// or any sibling key is reused and written to ours, so the machine keeps one identity;
    /// otherwise a new one is made.
    /// </summary>
    public string PersistedFallback()
    {
        string Keep(string id)
        {
            // Writing back under our own key means a later run finds the id there first, even if
            // the sibling keys go away.
            using var ours = Registry.CurrentUser.CreateSubKey(fallbackKey)!;
            ours.SetValue(FallbackValue, id);
            return id;
        }

        try
        {
            // Our key is searched first, then the siblings in order, and the first non-empty value
            // wins.
            foreach (var path in new[] { fallbackKey }.Concat(siblingKeys))
            {
                using var sibling = Registry.CurrentUser.OpenSubKey(path);
                // An empty or non-string value is passed over, so a blank entry never becomes the
                // identity.
                if (sibling?.GetValue(FallbackValue) is string inherited && inherited.Length > 0)
                    return Keep(inherited);
            }
            // Uppercase "D" form, for example "1A2B3C4D-...", so every new id is written the same
            // way.
            return Keep(Guid.NewGuid().ToString("D").ToUpperInvariant());
        }
        // A registry that will not be read or written gives no id.
        catch (Exception x) when (x is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            // An empty string means no id, and it is cached by DeviceId like any other result.
            return "";
        }
    }

    private const uint Rsmb = 0x52534D42; // 'RSMB'
    private const string FallbackValue = "DeviceFallbackId";

    private string? _cached;
    private readonly string fallbackKey = fallbackKey;
    private readonly string[] siblingKeys = siblingKeys;

    /// <summary>
    /// The production identity: our own fallback key, plus the sibling products' keys to read from.
    /// </summary>
    public static MachineIdentity Live() => new(
        DefaultFallbackKey,
        "Software\\CyvevioDock",
        "Software\\CyvevioEngine");
}
