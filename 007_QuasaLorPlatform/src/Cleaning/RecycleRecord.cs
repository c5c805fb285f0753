using System.Buffers.Binary;
using System.Text;

namespace QuasaLor.Platform.Cleaning;

/// <summary>
/// One <c>$I</c> file of the Recycle Bin: where the item came from, its size and when it was
/// deleted. Both layouts start with the version, the size and the FILETIME of the deletion, eight
/// bytes each; version 1 then holds the path in a fixed 260 characters, version 2 (Windows 10 on)
/// holds its length in characters and then the path.
/// </summary>
public sealed record RecycleRecord(string OriginalPath, long Size, DateTime DeletedAt)
{
    private const int Header = 24;
    private const int FixedPathChars = 260;

    /// <summary>Null when the bytes are not a record of either version, or name no path.</summary>
    public static RecycleRecord? Parse(byte[] data)
    {
        if (data.Length < Header) return null;
        var version = BinaryPrimitives.ReadInt64LittleEndian(data);
        var size = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(8));
        var deleted = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(16));

        ReadOnlySpan<byte> name;
        switch (version)
        {
            case 1 when data.Length >= Header + FixedPathChars * 2:
                name = data.AsSpan(Header, FixedPathChars * 2);
                break;
            case 2 when data.Length >= Header + 4:
                var chars = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(Header));
                if (chars <= 0 || chars > (data.Length - Header - 4) / 2) return null;
                name = data.AsSpan(Header + 4, chars * 2);
                break;
            default:
                return null;
        }

        // The path ends at its terminator; what follows it in the fixed field is left over.
        var path = Encoding.Unicode.GetString(name);
        var end = path.IndexOf('\0');
        if (end >= 0) path = path[..end];
        if (path.Length == 0 || size < 0 || deleted < 0 || deleted > DateTime.MaxValue.ToFileTimeUtc()) return null;
        return new RecycleRecord(path, size, DateTime.FromFileTimeUtc(deleted));
    }
}
