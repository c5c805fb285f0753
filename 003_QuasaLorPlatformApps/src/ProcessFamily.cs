/*
 * Decides whether a group of processes, or anything they started, is still running. AnyAlive takes
 * one toolhelp snapshot, adds to the caller's set each descendant found there, then checks the
 * snapshot for any member. The caller's HashSet is changed in place. If no snapshot can be taken,
 * the list is empty and the answer is false.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace QuasaLor.Platform.Apps;

/// <summary>
/// Finds a program's children by walking parent links over a toolhelp snapshot.
/// The snapshot copies the parent ids without touching
/// <see cref="Process"/> objects at all.
/// </summary>
public static class ProcessFamily
{
    private const uint TH32CS_SNAPPROCESS = 2;
    private const nint INVALID_HANDLE_VALUE = -1;

    [DllImport("kernel32", EntryPoint = "CreateToolhelp32Snapshot", SetLastError = true)]
    private static extern nint CreateToolhelp32Snapshot(uint flags, uint process);

    [DllImport("kernel32", EntryPoint = "Process32FirstW", CharSet = CharSet.Unicode)]
    private static extern bool Process32First(nint snapshot, ref ProcessEntry entry);

    [DllImport("kernel32", EntryPoint = "Process32NextW", CharSet = CharSet.Unicode)]
    private static extern bool Process32Next(nint snapshot, ref ProcessEntry entry);

    [DllImport("kernel32", EntryPoint = "CloseHandle")]
    private static extern bool CloseHandle(nint handle);

    /// <summary>
    /// True if any process in the family still exists. The family is first
    /// grown with every descendant found in the snapshot.
    /// </summary>
    public static bool AnyAlive(HashSet<int> family)
    {
        var snapshot = Snapshot();
        bool grew;
        // Passes repeat until one adds nothing, since a child may be listed before its parent
        // joins the set; with family {10} and entries (30,20) then (20,10), pass one adds 20, pass
        // two adds 30, pass three adds none.
        do
        {
            grew = false;
            foreach (var (pid, ppid) in snapshot)
            {
                // Add returns false for a pid already present, so only new members count as growth
                // and the loop can end.
                if (family.Contains(ppid) && family.Add(pid))
                {
                    grew = true;
                }
            }
        }
        while (grew);

        // Members that have exited are absent from the snapshot, so they stay in the set but do
        // not count as alive.
        return snapshot.Any(process => family.Contains(process.Pid));
    }

    private static List<(int Pid, int Parent)> Snapshot()
    {
        var result = new List<(int, int)>();
        var handle = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
        if (handle == INVALID_HANDLE_VALUE)
        {
            return result;
        }

        try
        {
            // Process32First needs Size set to the marshalled size of the structure before the
            // first call.
            var entry = new ProcessEntry { Size = (uint)Marshal.SizeOf<ProcessEntry>() };
            if (!Process32First(handle, ref entry))
            {
                return result;
            }

            do
            {
                result.Add(((int)entry.ProcessId, (int)entry.ParentProcessId));
            }
            while (Process32Next(handle, ref entry));
        }
        finally
        {
            CloseHandle(handle);
        }

        return result;
    }

    /// <summary>
    /// Field order and widths must match PROCESSENTRY32W; the nint field is pointer-sized, so the
    /// layout differs between 32-bit and 64-bit processes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ProcessEntry
    {
        public uint Size;
#pragma warning disable CS0169
        public uint Usage;
#pragma warning restore CS0169
        public uint ProcessId;
#pragma warning disable CS0169
        public nint DefaultHeapId;
#pragma warning restore CS0169
        public uint ModuleId;
#pragma warning disable CS0169
        public uint Threads;
#pragma warning restore CS0169
        public uint ParentProcessId;
#pragma warning disable CS0169
        public int BasePriority;
        public uint Flags;
#pragma warning restore CS0169

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string ExeFile;
    }
}
