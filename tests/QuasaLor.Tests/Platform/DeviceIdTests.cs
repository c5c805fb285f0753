/*
 * Checks how a device id is chosen: the SMBIOS system UUID comes first, then the machine GUID,
 * then the fallback function, then a newly made id, each returned as "win:" plus an upper-case
 * UUID without braces. It also checks reading the system UUID from a raw SMBIOS table, whose byte
 * order depends on the table's version.
 */
using QuasaLor.Platform.Licensing;

namespace QuasaLor.Tests;

public class DeviceIdTests
{
    private const string Hardware = "4C4C4544-0042-3510-8052-B4C04F4B4E32";
    private const string Machine = "9F2A61C3-7D55-4B1E-A0C2-31D4E5F60718";

    [Theory]
    [InlineData("{4c4c4544-0042-3510-8052-b4c04f4b4e32}", Machine, "win:" + Hardware)]
    [InlineData("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF", Machine, "win:" + Machine)]
    [InlineData("03000200-0400-0500-0006-000700080009", null, "win:11111111-2222-3333-4444-555555555555")]
    [InlineData("not a uuid", "00000000-0000-0000-0000-000000000000", "win:11111111-2222-3333-4444-555555555555")]
    public void TheFirstUsableIdWinsAndPlaceholdersFallThrough(string? smbios, string? machineGuid, string expected) =>
        Assert.Equal(expected, DeviceId.Choose(smbios, machineGuid, () => "11111111-2222-3333-4444-555555555555"));

    [Fact]
    public void WithNothingUsableAFreshIdIsMade()
    {
        var id = DeviceId.Choose(null, null, () => null);

        Assert.StartsWith(DeviceId.Prefix, id);
        // The part after the prefix must already be normalized, because normalizing it again
        // leaves it unchanged.
        Assert.Equal(id[DeviceId.Prefix.Length..], DeviceId.Normalize(id[DeviceId.Prefix.Length..]));
    }

    /// <summary>An SMBIOS 3.0 dump: a type 0 structure with one string, then the type 1 system structure.</summary>
    [Theory]
    [InlineData(3, 0, Hardware)]
    [InlineData(2, 5, "44454C4C-4200-1035-8052-B4C04F4B4E32")]
    public void TheSystemUuidIsReadFromTheRawTableInItsVersionsByteOrder(byte major, byte minor, string expected)
    {
        byte[] bios = [0, 4, 0, 0, (byte)'A', 0, 0];
        // The type 1 structure is 27 bytes with its 16 UUID bytes at offset 8, followed by two
        // zero bytes that close its empty string set.
        var system = new byte[27 + 2];
        system[0] = 1;
        system[1] = 27;
        byte[] uuid = [0x44, 0x45, 0x4C, 0x4C, 0x42, 0x00, 0x10, 0x35, 0x80, 0x52, 0xB4, 0xC0, 0x4F, 0x4B, 0x4E, 0x32];
        uuid.CopyTo(system, 8);
        byte[] end = [127, 4, 0, 0, 0, 0];
        var table = bios.Concat(system).Concat(end).ToArray();
        // The raw buffer opens with an 8-byte header: major and minor version in bytes 1 and 2,
        // and the table length as a 32-bit value at byte 4.
        var raw = new byte[8 + table.Length];
        raw[1] = major;
        raw[2] = minor;
        BitConverter.GetBytes((uint)table.Length).CopyTo(raw, 4);
        table.CopyTo(raw, 8);

        // Under 3.0 the first three UUID fields are byte-reversed, 44 45 4C 4C becoming 4C4C4544,
        // which gives Hardware; under 2.5 the bytes keep their stored order.
        Assert.Equal(expected, DeviceId.FromRawSmbios(raw));
    }
}
