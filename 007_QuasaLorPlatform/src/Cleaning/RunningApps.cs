using System.Runtime.InteropServices;
using QuasaLor.Platform.Files;

namespace QuasaLor.Platform.Cleaning;

/// <summary>
/// Which programs have a file of something still open, asked through the
/// Restart Manager rather than worked out by watching processes
/// (https://learn.microsoft.com/en-us/windows/win32/rstmgr/restart-manager-portal).
///
/// All of its files are registered in one call
/// (https://learn.microsoft.com/en-us/windows/win32/api/restartmanager/nf-restartmanager-rmregisterresources).
/// </summary>
public static class RunningApps
{
    // At most this many files of a folder are asked about.
    private const int MostFilesAsked = 1000;

    private const int ErrorMoreData = 234;

    public static IReadOnlyList<string> Holding(string path)
    {
        // Resolved first so a link that is itself the target is registered as one file rather than
        // walked.
        var resolved = PathResolver.Resolve(path);
        if (!resolved.Exists)
        {
            return [];                     //  Asking which things hold nothing
                                           //  is refused outright (87)
        }

        List<string> files = [];
        if (resolved.IsDirectory && !resolved.IsReparsePoint)
        {
            using var enough = new CancellationTokenSource();
            try
            {
                // The lock guards the list because the walker's callback can run on more than one
                // thread.
                DirectoryWalker.Walk(resolved.Final, entry =>
                {
                    lock (files)
                    {
                        // The 1001st entry cancels the walk; the cancellation is caught below,
                        // leaving the first 1000.
                        if (files.Count >= MostFilesAsked)
                        {
                            enough.Cancel();
                            return;
                        }
                        files.Add(entry.Path);
                    }
                }, enough.Token);
            }
            catch (OperationCanceledException) { }
        }
        else
        {
            files.Add(resolved.Final);     //  A single file, or a link
        }

        // An empty folder yields no programs without starting a session.
        return files.Count == 0 ? [] : Ask(files);
    }

    private static IReadOnlyList<string> Ask(List<string> files)
    {
        // The session key buffer must hold 32 characters and a terminator.
        var keyBuffer = new char[33];      //  CCH_RM_SESSION_KEY + 1
        if (RmStartSession(out var session, 0, keyBuffer) != 0)
        {
            return [];
        }

        try
        {
            //  Registered without the \\?\ prefix they were listed with.
            var registered = files.Select(file => file.StartsWith(Native.ExtendedPrefix, StringComparison.Ordinal)
                ? file[Native.ExtendedPrefix.Length..] : file).ToArray();

            if (RmRegisterResources(session, (uint)registered.Length, registered, 0, 0, 0, null) != 0) {
                return [];
            }

            //  Asked first with no room, which fails with ERROR_MORE_DATA (234)
            //  and says how many there are; then asked again with that much.
            var count = 0u;
            // Any other answer than 234 with a nonzero count, including success with none, means
            // no program holds them.
            if (RmGetList(session, out var needed, ref count, null, out _) != ErrorMoreData || needed == 0) {
                return [];
            }

            // The list can grow between calls; a second 234 here also gives up with none.
            var items = new ProcessInfo[needed];
            count = needed;
            if (RmGetList(session, out needed, ref count, items, out _) != 0) {
                return [];
            }

            //  A process whose application never gave it a name still appears:  a
            //  blank isn't a program to tell someone about, so it's left out.
            return items.Take((int)count).Select(process => process.AppName)
                .Where(name => name.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
        finally
        {
            //  Ended whatever happened
            //  (https://learn.microsoft.com/en-us/windows/win32/api/restartmanager/nf-restartmanager-rmendsession)
            RmEndSession(session);
        }
    }

    [DllImport("rstrtmgr", CharSet = CharSet.Unicode)]
    private static extern int RmStartSession(out uint session, uint flags, [Out] char[] key);

    [DllImport("rstrtmgr", CharSet = CharSet.Unicode)]
    private static extern int RmRegisterResources(
        uint session, uint fileCount, string[] files,
        uint applicationCount, nint applications,
        uint serviceCount, string[]? services);

    [DllImport("rstrtmgr")]
    private static extern int RmGetList(
        uint session, out uint needed, ref uint count,
        [In, Out] ProcessInfo[]? found, out uint rebootReasons);

    [DllImport("rstrtmgr")]
    private static extern int RmEndSession(uint session);

    /// <summary>
    /// The layout must match RM_PROCESS_INFO field for field, or the names read back misaligned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ProcessInfo
    {
        public uint ProcessId;
        public uint StartTimeLow;
        public uint StartTimeHigh;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]   //  CCH_RM_MAX_APP_NAME + 1
        public string AppName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]    //  CCH_RM_MAX_SVC_NAME + 1
        public string ServiceName;
        public int ApplicationType;
        public uint Status;
        public uint Session;
        [MarshalAs(UnmanagedType.Bool)]
        public bool Restartable;
    }
}
