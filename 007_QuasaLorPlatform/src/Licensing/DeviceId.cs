using System.Buffers.Binary;

namespace QuasaLor.Platform.Licensing;

/// <summary>
/// Identifies a PC to the license server without naming its owner.
/// Some machines share a dummy SMBIOS UUID (a run of one repeated hex digit, or a well-known vendor placeholder), so a PC with such a UUID falls through to its machine identifier.
/// </summary>
public static class DeviceId
{
    public const string Prefix = "win:";

    /// <summary>
    /// The device id: the SMBIOS UUID when it is usable, otherwise the machine GUID, otherwise the persisted fallback or a fresh GUID.
    /// </summary>
    public static string Choose(string? smbiosUuid, string? machineGuid, Func<string?> persistedFallback)
    {
        var hardware = Normalize(smbiosUuid);
        if (hardware is not null && !IsPlaceholder(hardware))
        {
            return Prefix + hardware;
        }

        var machine = Normalize(machineGuid);
        if (machine is not null && !IsPlaceholder(machine))
        {
            return Prefix + machine;
        }

        // A fresh GUID is only stable if the caller persists it and hands it back as the fallback
        // next time.
        return Prefix + (Normalize(persistedFallback()) ?? Guid.NewGuid().ToString("D").ToUpperInvariant());
    }

    /// <summary>
    /// The upper-case 36-character form of a UUID, or null if it isn't one.
    /// Surrounding braces are accepted.
    /// </summary>
    public static string? Normalize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Braces are trimmed only after whitespace, so " {…} " still parses.
        var trimmed = text.Trim().Trim('{', '}');
        
        return Guid.TryParseExact(trimmed, "D", out _)
            ? trimmed.ToUpperInvariant()
            : null;
    }

    /// <summary>
    /// Whether a canonical UUID is a placeholder: a run of one repeated hex digit, or one of the well-known vendor placeholder values.
    /// </summary>
    public static bool IsPlaceholder(string canonical)
    {
        var digits = canonical.Replace("-", "");

        // For example, "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF" has one distinct digit and counts as
        // a placeholder.
        return digits.Distinct().Count() == 1
            || canonical == "03000200-0400-0500-0006-000700080009"
            || canonical == "00020003-0004-0005-0006-000700080009"
            || canonical == "12345678-1234-5678-90AB-CDDEEFAABBCC";
    }

    /// <summary>
    /// Pulls a system UUID out of a raw SMBIOS table dump, as <c>GetSystemFirmwareTable</c> returns it.
    /// SMBIOS 2.6 and later keep the first three UUID fields little-endian, so the canonical UUID is reassembled field by field rather than read straight across.
    /// </summary>
    public static string? FromRawSmbios(ReadOnlySpan<byte> raw)
    {
        if (raw.Length < 8)
        {
            return null;
        }

        // Byte 1 and 2 are the SMBIOS major and minor version, bytes 4 to 7 the table length; the
        // table starts at offset 8.
        var (major, minor) = (raw[1], raw[2]);
        long length = BinaryPrimitives.ReadUInt32LittleEndian(raw.Slice(4));
        var table = raw.Slice(8);

        // Bytes past the stated table length are ignored.
        if (length < table.Length)
        {
            // A stated length larger than what is there is not trusted, so the slice never runs
            // past the buffer.
            table = table[..(int)length];
        }

        for (var at = 0; at + 4 <= table.Length;)
        {
            var type = table[at];
            var formattedLength = table[at + 1];

            // A structure's formatted area is its length byte long, header included.
            if (formattedLength < 4 || at + formattedLength > table.Length)
            {
                return null;
            }

            // A type 1 structure must reach 24 bytes to hold the 16-byte UUID at offset 8.
            if (type == 1 && formattedLength >= 24)
            {
                // For example, version 2.6 or 3.0 uses little-endian fields, while 2.5 reads them
                // big-endian.
                return FormatUuid(table.Slice(at + 8, 16), littleEndianFields: major > 2 || major == 2 && minor >= 6);
            }

            // Type 127 closes the table.
            if (type == 127)
            {
                return null;
            }

            // Strings follow the formatted area as one run ending where two nulls meet.
            var scan = at + formattedLength;
            while (scan + 1 < table.Length && !(table[scan] == 0 && table[scan + 1] == 0))
            {
                scan++;
            }

            // Skipping both nulls lands on the next header; a structure without strings still ends
            // in a double null.
            at = scan + 2;
        }

        return null;
    }

    private static string FormatUuid(ReadOnlySpan<byte> bytes, bool littleEndianFields)
    {
        var timeLow = littleEndianFields 
            ? BinaryPrimitives.ReadUInt32LittleEndian(bytes) 
            : BinaryPrimitives.ReadUInt32BigEndian(bytes);

        var timeMid = littleEndianFields 
            ? BinaryPrimitives.ReadUInt16LittleEndian(bytes.Slice(4)) 
            : BinaryPrimitives.ReadUInt16BigEndian(bytes.Slice(4));

        var timeHigh = littleEndianFields 
            ? BinaryPrimitives.ReadUInt16LittleEndian(bytes.Slice(6)) 
            : BinaryPrimitives.ReadUInt16BigEndian(bytes.Slice(6));

        // The clock-sequence and node fields are written most-significant byte first in every SMBIOS version, which is the canonical presentation.
        return $"{timeLow:X8}-{timeMid:X4}-{timeHigh:X4}-{Convert.ToHexString(bytes.Slice(8, 2))}-{Convert.ToHexString(bytes.Slice(10, 6))}";
    }
}
