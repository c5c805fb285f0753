using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Git;
using System.Runtime.InteropServices;
using System.Threading;

namespace QuasaLor.Platform.Cleaning;

/// Removes cleanup items one at a time, to the Recycle Bin or for good, and reports
/// what was freed and why anything that stayed could not be removed.
public sealed class Cleaner
{
    // E_ACCESSDENIED and the sharing violation as HRESULTs, the copy engine's own
    // access-denied and in-use codes, and the plain Win32 forms of the first two.
    // These are the ones we explain; everything else stays generic.
    private const int AccessDenied = unchecked((int)0x80070005);
    private const int EngineAccessDeniedSource = unchecked((int)0x80270022);
    private const int SharingViolation = unchecked((int)0x80070020);
    private const int EngineInUse = unchecked((int)0x80270027);
    private const int Win32AccessDenied = 5;
    private const int Win32Sharing = 32;

    private readonly IRemovalBackend backend;
    private readonly PathGate gate;
    private readonly IRecycleBinAdvisor bin;
    /// What has `path` open. Injected because it reads the handle table, and tests decide
    /// for themselves which files are held.
    private readonly Func<string, IReadOnlyList<string>> whoHolds;
    /// The git that worktree commands run through and the clock the worktree verdict uses.
    /// Injected so a test can say whether git is there and what time it is.
    private readonly Func<GitCommand?> git;
    private readonly Func<DateTime> utcNow;

    public Cleaner(IRemovalBackend backend, PathGate gate, IRecycleBinAdvisor bin,
                   Func<string, IReadOnlyList<string>>? whoHolds = null,
                   Func<GitCommand?>? git = null, Func<DateTime>? utcNow = null)
    {
        this.backend = backend;
        this.gate = gate;
        this.bin = bin;
        this.whoHolds = whoHolds ?? (_ => Array.Empty<string>());
        this.git = git ?? (() => null);
        this.utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    /// Removes each item in turn, reporting progress, and stops when cancelled.
    public RemovalReport Remove(IReadOnlyList<CleanupItem> items, RemovalMode mode,
        IReadOnlySet<string>? acknowledgedForGood = null, Action<CleaningStep>? progress = null,
        CancellationToken cancel = default)
    {
        var report = new RemovalReport(mode);
        for (var i = 0; i < items.Count; i++)
        {
            if (cancel.IsCancellationRequested) break;
            progress?.Invoke(new CleaningStep(i, items.Count, items[i].Path));
            // A refusal or an I/O, access or COM error becomes a failure for this item alone and
            // the loop goes on; a cancel ends the whole run.
            try { RemoveOne(items[i], mode, acknowledgedForGood, report, cancel); }
            catch (SafetyRefusal refused) { report.Failures.Add(
                new RemovalFailure(items[i].Path, refused.Message, RemovalFailureKind.Refused)); }
            catch (OperationCanceledException) { break; }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or COMException)
            {
                report.Failures.Add(new RemovalFailure(items[i].Path,
                    L10n.Core("windows.removal.failure.other", e.Message),
                    RemovalFailureKind.Other));
            }
        }
        // The final step reports count-of-count with an empty path, so a listener sees completion
        // even after a cancel or an early break.
        progress?.Invoke(new CleaningStep(items.Count, items.Count, ""));
        return report;
    }

    /// Runs Remove on a background thread of its own, in a single-threaded apartment.
    public Task<RemovalReport> RemoveAsync(IReadOnlyList<CleanupItem> items, RemovalMode mode,
        IReadOnlySet<string>? acknowledgedForGood = null,
        Action<CleaningStep>? progress = null, CancellationToken cancel = default)
    {
        // Continuations run asynchronously so an awaiting caller never resumes on this STA thread
        // and holds it.
        var done = new TaskCompletionSource<RemovalReport>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            try { done.SetResult(Remove(items, mode, acknowledgedForGood, progress, cancel)); }
            catch (Exception e) { done.SetException(e); }
        }) { IsBackground = true };
        // Shell file operations go through COM, which expects a single-threaded apartment; a pool
        // thread can't be given one, so Remove gets a thread of its own.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return done.Task;
    }

    private void RemoveOne(CleanupItem item, RemovalMode mode, IReadOnlySet<string>? acknowledged,
        RemovalReport report, CancellationToken cancel)
    {
        var (abs, resolved) = gate.Check(item.Path);
        if (!resolved.Exists)
        {
            // Already absent counts as done.
            report.Removed.Add(new RemovedItem(item.Path, 0, RemovalOutcome.AlreadyGone, abs));
            return;
        }

        // A worktree is removed through git, after its own checks.
        if (item.WorktreeOf is { } repository) { RemoveWorktree(item, abs, repository, report, cancel); return; }

        // The \\?\ prefix lets the walk and the existence checks reach paths longer than MAX_PATH
        // and names ending in a dot or a space.
        var verbatim = Native.ExtendedPrefix + abs;
        // Measured while it's still there.
        var freed = DirectoryWalker.MeasureFreed(verbatim, cancel);

        // An item the user acknowledged for good is removed permanently even in Bin mode, so the
        // bin check below doesn't stop it.
        var permanent = mode == RemovalMode.Delete
            || (acknowledged?.Contains(item.Path) ?? false);
        if (mode == RemovalMode.Recycle && !permanent
            && bin.Judge(abs, Math.Max(item.Size, freed)) != BinVerdict.GoesThere)
        {
            report.Failures.Add(new RemovalFailure(item.Path,
                L10n.Core("windows.removal.failure.wouldLeaveForGood"),
                RemovalFailureKind.WouldLeaveForGood, Partial: false));
            return;
        }

        var shell = ShellCantOpen(abs)
            // A name the shell can't open as an item isn't handed to it at all.
            ? new RemovalAttempt(false, 0, ShellCouldntOpen: true)
            : backend.ThroughShell(abs, mode);
        var hr = shell.Result;
        if (shell.ShellCouldntOpen)
        {
            // Without the shell nothing can reach the bin, so in bin mode the item stays rather
            // than being deleted natively.
            if (!permanent) { report.Failures.Add(new RemovalFailure(item.Path,
                L10n.Core("windows.removal.failure.noBinForName"), RemovalFailureKind.CannotBeStoredInRecycleBin)); return; }
            hr = backend.Natively(abs);
        }
        else if (mode == RemovalMode.Delete && backend.Exists(verbatim))
        {
            // Whatever the shell left behind is finished off natively.
            hr = backend.Natively(abs);
        }

        // Success is decided by whether the path is gone, not by the returned code, since the
        // shell can report an error yet remove everything, or the reverse.
        if (!backend.Exists(verbatim))
        {
            report.Removed.Add(new RemovedItem(item.Path, freed,
                shell.Recycled ? RemovalOutcome.ToRecycleBin : RemovalOutcome.RemovedForGood, abs));
            report.Bytes += freed;
            return;
        }

        // What a failed removal still freed: the measured total less what remains.
        var partlyFreed = Math.Max(0, freed - backend.Remaining(verbatim));
        report.Bytes += partlyFreed;
        report.Failures.Add(Failure(item.Path, abs, hr, partlyFreed > 0));
    }

    /// Removes a worktree through git, once it is still the same repository's worktree
    /// and its verdict, taken again now, still lets it go.
    private void RemoveWorktree(CleanupItem item, string path, string repository, RemovalReport report,
                                CancellationToken cancel)
    {
        var admin = WorktreeProbe.AdminOf(path);
        var main = admin is null ? null : WorktreeProbe.MainRepositoryOf(admin);
        // The worktree must still point back to the same main repository as at scan time,
        // otherwise a different repository's work could be removed.
        if (main is null || !PathForms.IsSame(main, WorktreeProbe.Canonical(repository)))
        { report.Failures.Add(new RemovalFailure(item.Path,
              L10n.Core("core.worktree.failure.changed"), RemovalFailureKind.Other)); return; }

        // Without git we can't know it holds nothing, so we remove nothing.
        var git = this.git();
        if (git is null)
        { report.Failures.Add(new RemovalFailure(item.Path,
              L10n.Core("core.worktree.failure.noGit"), RemovalFailureKind.Other)); return; }

        // The verdict is taken again rather than trusted from the scan.
        var verdict = WorktreeProbe.Verdict(path, admin, WorktreeProbe.Listed(main, git),
            WorktreeProbe.DefaultBranchCommit(main, git), git, utcNow(), whoHolds);
        // An item the fresh verdict would keep is refused; one it would ignore is refused only
        // when it was selected by default, not when the user picked it by hand.
        if (verdict.Kept is not null || (verdict.Ignored != default && item.SelectedByDefault))
        { report.Failures.Add(new RemovalFailure(item.Path,
              L10n.Core("core.worktree.failure.changed"), RemovalFailureKind.Other)); return; }

        var verbatim = Native.ExtendedPrefix + path;
        // Counted while it's still there, the same as RemoveOne.
        var freed = DirectoryWalker.MeasureFreed(verbatim, cancel);
        backend.RemoveWorktree(git, main, path);

        if (!backend.Exists(verbatim))
        { report.Removed.Add(new RemovedItem(item.Path, freed, RemovalOutcome.RemovedForGood, path));
          report.Bytes += freed; return; }

        // Still registered with git under the same admin folder means git refused it.
        var held = WorktreeProbe.KindOf(admin) == WorktreeProbe.PathKind.Directory
            && WorktreeProbe.AdminOf(path) is { } now && PathForms.IsSame(now, admin);
        var partlyFreed = Math.Max(0, freed - backend.Remaining(verbatim));
        report.Bytes += partlyFreed;
        report.Failures.Add(new RemovalFailure(item.Path,
            L10n.Core(held ? "core.worktree.failure.refused" : "core.worktree.failure.partial"),
            RemovalFailureKind.Other, Partial: !held));
    }

    /// Explains why a path stayed: held open by a named process, no permission, in use, or
    /// otherwise the error code.
    private RemovalFailure Failure(string literal, string path, int error, bool partial)
    {
        // A named holding process is the most useful explanation, so it is checked before the
        // error code.
        var holders = whoHolds(path);
        if (holders.Count > 0)
            return new RemovalFailure(literal,
                L10n.Core("windows.removal.failure.inUse", string.Join(", ", holders)),
                RemovalFailureKind.HeldOpen, Partial: partial);
        // Each explanation accepts the HRESULT, the copy engine code and the plain Win32 number,
        // since the shell and native paths report in different forms.
        if (error is AccessDenied or EngineAccessDeniedSource or Win32AccessDenied)
            return new RemovalFailure(literal, L10n.Core("windows.removal.failure.noPermission"),
                                      RemovalFailureKind.NoPermission, Partial: partial);
        if (error is SharingViolation or EngineInUse or Win32Sharing)
            return new RemovalFailure(literal, L10n.Core("windows.removal.failure.inUseUnknown"),
                                      RemovalFailureKind.HeldOpen, Partial: partial);
        return new RemovalFailure(literal, L10n.Core("windows.removal.failure.other", $"0x{error:X8}"),
                                  RemovalFailureKind.Other, Partial: partial);
    }

    /// Whether any segment after the root is a name the shell can't open.
    private static bool ShellCantOpen(string path)
        => path.Split('\\').Skip(1).Any(PathForms.ShellCantOpen);
}
