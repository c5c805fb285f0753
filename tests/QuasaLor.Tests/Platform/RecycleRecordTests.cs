using System.Buffers.Binary;
using System.Text;
using QuasaLor.Platform.Cleaning;

namespace QuasaLor.Tests;

public class RecycleRecordTests
{
    private const string Original = @"C:\Users\me\Documents\report final.docx";
    /// <summary>
    /// DateTimeKind.Utc matters because the parsed time must come back marked as UTC, not only at
    /// the same instant.
    /// </summary>
    private static readonly DateTime Deleted = new(2024, 5, 17, 9, 30, 0, DateTimeKind.Utc);

    /// <summary>A $I file as Windows writes it: version 1 with a fixed 260-character path, version 2 with a counted one.</summary>
    private static byte[] Record(long version, string path, int? countedChars = null)
    {
        var name = Encoding.Unicode.GetBytes(path + "\0");
        // Version 1 pads the null-terminated path into 520 bytes, 260 UTF-16 characters; version 2
        // writes the count with the terminator, then the path.
        var body = version == 1 ? new byte[520] : new byte[4 + name.Length];
        if (version == 1) name.CopyTo(body, 0);
        else
        {
            // countedChars lets a test write a count larger than the path actually present.
            BinaryPrimitives.WriteInt32LittleEndian(body, countedChars ?? path.Length + 1);
            name.CopyTo(body, 4);
        }
        var data = new byte[24 + body.Length];
        BinaryPrimitives.WriteInt64LittleEndian(data, version);
        // Offset 8 holds the file size, here 48,213 bytes, and offset 16 the deletion time.
        BinaryPrimitives.WriteInt64LittleEndian(data.AsSpan(8), 48_213);
        BinaryPrimitives.WriteInt64LittleEndian(data.AsSpan(16), Deleted.ToFileTimeUtc());
        body.CopyTo(data, 24);
        return data;
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void BothVersionsGiveThePathSizeAndTimeOfDeletion(long version)
    {
        var record = RecycleRecord.Parse(Record(version, Original));

        Assert.Equal(new RecycleRecord(Original, 48_213, Deleted), record);
        Assert.Equal(DateTimeKind.Utc, record!.DeletedAt.Kind);
    }

    [Fact]
    public void RecordsThatAreNotWholeAreSkipped()
    {
        Assert.Null(RecycleRecord.Parse(Record(3, Original)));
        // Cutting to 300 bytes leaves the 520-byte path field incomplete.
        Assert.Null(RecycleRecord.Parse(Record(1, Original)[..300]));
        Assert.Null(RecycleRecord.Parse(Record(2, Original, countedChars: 4000)));
        // An empty path still carries its terminator and a count of 1, yet is rejected.
        Assert.Null(RecycleRecord.Parse(Record(2, "")));
        Assert.Null(RecycleRecord.Parse(new byte[10]));
    }
}
