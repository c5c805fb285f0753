/*
 * Keeps three named items for this user: the signed receipt, the signed trial pass and the trial
 * start time. Every item is sealed with ProtectedData in CurrentUser scope plus fixed entropy. The
 * same sealed bytes go to an HKCU registry value and to a .bin file in the directory. Loading
 * prefers the registry copy and falls back to the file. A copy that is missing, unreadable, fails
 * to unseal or fails to parse counts as absent. Writes and clears try each place independently,
 * report failures only through the optional log and never throw for the exceptions they catch.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using QuasaLor.Core.Licensing;
using Microsoft.Win32;

namespace QuasaLor.Platform.Licensing;

/// <summary>
/// The copy of the licence this PC keeps, protected for the current user.
/// It is written both to the registry and to a file in the profile; the registry copy is read first and the file stands in when that one is gone or unreadable.
/// </summary>
public sealed class LicenceStore(string directory, string registryKey, Action<string>? log = null) : ILicenceStore
{
    /// <summary>
    /// Sits under HKCU, since every registry call here uses CurrentUser.
    /// </summary>
    public const string DefaultRegistryKey = @"Software\QuasaLor\License";

    /// <summary>Fixed entropy mixed into every protected copy.</summary>
    private static readonly byte[] Entropy = "quasalor.licence.v1"u8.ToArray();

    /// <summary>
    /// Each name serves both as the registry value name and as the file name before .bin.
    /// </summary>
    private const string ReceiptName = "receipt";
    private const string TrialName = "trial";
    private const string TrialPassName = "trial-pass";

    private readonly string _directory = directory;
    private readonly string _registryKey = registryKey;
    private readonly Action<string>? _log = log;

    /// <summary>Under <c>%LOCALAPPDATA%</c> and the default registry key.</summary>
    public static LicenceStore Live(Action<string>? log = null)
        => new(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaLor", "License"),
            DefaultRegistryKey,
            log);

    public SignedReceipt? LoadReceipt() => Load(ReceiptName, SignedReceipt.FromJson);

    public void SaveReceipt(SignedReceipt signed) => Save(ReceiptName, signed.ToJson());

    public void ClearReceipt() => Clear(ReceiptName);

    public SignedTrialPass? LoadTrialPass() => Load(TrialPassName, SignedTrialPass.FromJson);

    public void SaveTrialPass(SignedTrialPass signed) => Save(TrialPassName, signed.ToJson());

    public void ClearTrialPass() => Clear(TrialPassName);

    /// <summary>
    /// Both copies are returned separately, registry first, each null when absent or unreadable, so
    /// a caller can compare them rather than trust one.
    /// </summary>
    public IReadOnlyList<DateTimeOffset?> TrialStartCopies()
        => [DecodeDate(ReadRegistry(TrialName)), DecodeDate(ReadFile(TrialName))];

    /// <summary>
    /// Stored as round-trip text in UTC. A start with a +02:00 offset is saved at the same instant
    /// with offset +00:00.
    /// </summary>
    public void SaveTrialStart(DateTimeOffset start)
        => Write(TrialName, Encoding.UTF8.GetBytes(start.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture)));

    /// <summary>
    /// Text that is not exactly in the round-trip format gives null, just as a missing copy does.
    /// </summary>
    private static DateTimeOffset? DecodeDate(byte[]? data)
        => data is not null
            && DateTimeOffset.TryParseExact(
                Encoding.UTF8.GetString(data),
                "O",
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out var parsed) ? parsed : null;

    // A copy that will not open or parse is treated as absent.
    private T? Load<T>(string name, Func<JsonNode?, T> read) where T : class
        => Decode(ReadRegistry(name), read) ?? Decode(ReadFile(name), read);

    /// <summary>
    /// Only JsonException is absorbed here. Anything else read throws passes up through Load.
    /// </summary>
    private static T? Decode<T>(byte[]? data, Func<JsonNode?, T> read) where T : class
    {
        if (data is null)
        {
            return null;
        }

        try
        {
            // read may receive a null node, since a copy holding the JSON literal null parses to
            // null.
            return read(JsonNode.Parse(data));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private void Save(string name, JsonObject value)
        => Write(name, Encoding.UTF8.GetBytes(value.ToJsonString()));

    /// <summary>
    /// Data is sealed once up front. The registry and file steps run independently, so one can
    /// succeed while the other fails and the two copies then differ.
    /// </summary>
    private void Write(string name, byte[] data)
    {
        byte[] sealedData;
        
        try
        {
            sealedData = ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException e)
        {
            // Nothing is written when the data cannot be protected.
            _log?.Invoke($"licence store: could not protect {name}: {e.Message}");
            return;
        }

        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(_registryKey);
            // Stored as a binary value, which is what ReadRegistry requires when it reads it back.
            key.SetValue(name, sealedData, RegistryValueKind.Binary);
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            _log?.Invoke($"licence store: could not write {name} to the registry: {e.Message}");
        }

        try
        {
            // Creating the directory each time lets the file copy return after the folder is
            // deleted.
            Directory.CreateDirectory(_directory);

            // Rename over a finished copy rather than truncating it, so a power cut mid-write cannot corrupt the previous one.
            var temporary = FilePath(name) + ".tmp";
            File.WriteAllBytes(temporary, sealedData);
            File.Move(temporary, FilePath(name), overwrite: true);
        }
        catch (Exception e) when (e is UnauthorizedAccessException or IOException)
        {
            _log?.Invoke($"licence store: could not write {name} to disk: {e.Message}");
        }
    }

    /// <summary>
    /// Each place is cleared on its own, and failures are only logged. A copy that cannot be
    /// removed stays readable by Load.
    /// </summary>
    private void Clear(string name)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(_registryKey, writable: true);
            // A missing key or value leaves nothing to do, so clearing twice is harmless.
            key?.DeleteValue(name, throwOnMissingValue: false);
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            _log?.Invoke($"licence store: could not clear {name} from the registry: {e.Message}");
        }

        try
        {
            // Deleting a file that does not exist does nothing.
            File.Delete(FilePath(name));
        }
        catch (Exception e) when (e is UnauthorizedAccessException or IOException)
        {
            _log?.Invoke($"licence store: could not clear {name} from disk: {e.Message}");
        }
    }

    /// <summary>The copy this user has at <see cref="_registryKey"/>, unprotected – absent and unreadable both give null.</summary>
    private byte[]? ReadRegistry(string name)
    {
        // A value stored as anything other than binary fails the byte[] cast and reads as absent.
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(_registryKey);
            return Open(key?.GetValue(name) as byte[]);
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    private byte[]? ReadFile(string name)
    {
        try
        {
            // A file deleted between the existence check and the read raises an IOException, which
            // also gives null.
            return File.Exists(FilePath(name)) ? Open(File.ReadAllBytes(FilePath(name))) : null;
        }
        catch (Exception e) when (e is UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    /// <summary>
    /// Data sealed by another user or altered after sealing fails to unseal and reads as absent
    /// rather than throwing.
    /// </summary>
    private static byte[]? Open(byte[]? sealedData)
    {
        if (sealedData is null)
        {
            return null;
        }

        try
        {
            return ProtectedData.Unprotect(sealedData, Entropy, DataProtectionScope.CurrentUser);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }

    /// <summary>
    /// For example, receipt maps to receipt.bin inside the store's directory.
    /// </summary>
    private string FilePath(string name) => Path.Combine(_directory, name + ".bin");
}
