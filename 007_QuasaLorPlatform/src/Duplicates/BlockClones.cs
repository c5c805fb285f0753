using System.Buffers.Binary;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Duplicates;

/// <summary>
/// Which files share their data blocks: a block clone (ReFS, Dev Drive) is a second file over the
/// same clusters, so deleting it frees nothing. Each file's clusters come from
/// FSCTL_GET_RETRIEVAL_POINTERS; two files on one volume whose cluster runs overlap share blocks.
/// </summary>
public static class BlockClones
{
    const uint ReadAttributes = 0x80;
    const uint BackupSemantics = 0x02000000, OpenNoRecall = 0x00100000;
    const uint GetRetrievalPointers = 0x00090073;
    const int ErrorMoreData = 234;
    const int VolumeSerialOffset = 28;

    [DllImport("kernel32", SetLastError = true)]
    static extern bool DeviceIoControl(SafeFileHandle file, uint code, in long startingVcn, uint inputLength,
        [Out] byte[] output, uint outputLength, out uint returned, nint overlapped);

    [DllImport("kernel32", SetLastError = true)]
    static extern bool GetFileInformationByHandle(SafeFileHandle file, [Out] byte[] information);

    /// <summary>The paths among <paramref name="paths"/> that share clusters with another of them.</summary>
    public static IReadOnlySet<string> Among(IReadOnlyList<string> paths)
    {
        var clones = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (paths.Count < 2) return clones;

        var runs = new List<(uint Volume, long Start, long End, int File)>();
        for (var file = 0; file < paths.Count; file++)
            foreach (var (volume, start, end) in Runs(paths[file]))
                runs.Add((volume, start, end, file));

        // Sorted by volume and first cluster, an overlap is always with a run still open.
        runs.Sort((a, b) => a.Volume != b.Volume ? a.Volume.CompareTo(b.Volume) : a.Start.CompareTo(b.Start));
        for (var i = 0; i < runs.Count; i++)
            for (var j = i + 1; j < runs.Count && runs[j].Volume == runs[i].Volume && runs[j].Start < runs[i].End; j++)
                if (runs[j].File != runs[i].File)
                {
                    clones.Add(paths[runs[i].File]);
                    clones.Add(paths[runs[j].File]);
                }
        return clones;
    }

    /// <summary>The file's cluster runs on its volume; none when it can't be asked or holds its data in its record.</summary>
    static List<(uint Volume, long Start, long End)> Runs(string path)
    {
        var runs = new List<(uint, long, long)>();
        var full = path.StartsWith(Native.ExtendedPrefix, StringComparison.Ordinal) ? path : Native.ExtendedPrefix + path;
        using var file = Native.CreateFileW(full, ReadAttributes,
            Native.Share.Read | Native.Share.Write | Native.Share.Delete, 0, Native.OpenExisting,
            BackupSemantics | OpenNoRecall, 0);
        var info = new byte[52];
        if (file.IsInvalid || !GetFileInformationByHandle(file, info)) return runs;
        var volume = BinaryPrimitives.ReadUInt32LittleEndian(info.AsSpan(VolumeSerialOffset));

        // RETRIEVAL_POINTERS_BUFFER: the extent count at 0, the first VCN at 8, then pairs of
        // next VCN and LCN; an LCN of -1 is a run with no clusters behind it.
        var output = new byte[16 + 16 * 512];
        long vcn = 0;
        while (true)
        {
            var more = !DeviceIoControl(file, GetRetrievalPointers, vcn, sizeof(long),
                output, (uint)output.Length, out _, 0);
            if (more && Marshal.GetLastPInvokeError() != ErrorMoreData) return runs;
            var count = BinaryPrimitives.ReadInt32LittleEndian(output);
            vcn = BinaryPrimitives.ReadInt64LittleEndian(output.AsSpan(8));
            for (var i = 0; i < count; i++)
            {
                var next = BinaryPrimitives.ReadInt64LittleEndian(output.AsSpan(16 + 16 * i));
                var lcn = BinaryPrimitives.ReadInt64LittleEndian(output.AsSpan(24 + 16 * i));
                if (lcn >= 0) runs.Add((volume, lcn, lcn + (next - vcn)));
                vcn = next;
            }
            if (!more || count == 0) return runs;
        }
    }
}
