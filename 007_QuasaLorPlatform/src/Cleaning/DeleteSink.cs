namespace QuasaLor.Platform.Cleaning;

/// <summary>
/// Remembers whether any of it went into the bin, and the last failure.
///
/// PostDeleteItem's result reports on the item's deletion specifically, and
/// its created <c>IShellItem</c> is the copy in the bin (both documented at
/// https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nf-shobjidl_core-ifileoperationprogresssink-postdeleteitem),
/// so when it isn't null the item went into the bin.
/// </summary>
internal sealed class DeleteSink : IFileOperationProgressSink
{
    public bool Recycled { get; private set; }
    public int  Result   { get; private set; }

    /// <summary>
    /// Recycled only ever turns on, so one item reaching the bin marks the whole operation.
    /// </summary>
    public int PostDeleteItem(uint flags, IShellItem item, int hr, IShellItem created)
    {
        Recycled |= created is not null;
        // Success doesn't clear an earlier failure, so the last nonzero result is what's kept.
        if (hr != 0) {
            Result = hr;
        }

        // Always zero, so the operation is never cancelled from here.
        return 0;
    }

    /// <summary>
    /// Every other notification is acknowledged with zero and otherwise ignored.
    /// </summary>
    public int StartOperations()                                                  => 0;
    public int FinishOperations(int hr)                                           => 0;
    public int PreRenameItem(uint flags, IShellItem item, string newName)         => 0;
    public int PostRenameItem(
        uint flags, IShellItem item, string newName, int hr, IShellItem created)    => 0;
    public int PreMoveItem(
        uint flags, IShellItem item, IShellItem destination, string newName)        => 0;
    public int PostMoveItem(
        uint flags, IShellItem item, IShellItem destination,
        string newName, int hr, IShellItem created)                                 => 0;
    public int PreCopyItem(
        uint flags, IShellItem item, IShellItem destination, string newName)        => 0;
    public int PostCopyItem(
        uint flags, IShellItem item, IShellItem destination,
        string newName, int hr, IShellItem created)                                 => 0;
    public int PreDeleteItem(uint flags, IShellItem item)                            => 0;
    public int PreNewItem(
        uint flags, IShellItem destination, string newName)                         => 0;
    public int PostNewItem(
        uint flags, IShellItem destination, string newName,
        string template, uint attributes, int hr, IShellItem created)               => 0;
    public int UpdateProgress(uint total, uint soFar)                                => 0;
    public int ResetTimer()                                                          => 0;
    public int PauseTimer()                                                          => 0;
    public int ResumeTimer()                                                         => 0;
}
