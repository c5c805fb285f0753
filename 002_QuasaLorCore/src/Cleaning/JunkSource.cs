using System.Collections.Generic;

namespace QuasaLor.Core.Cleaning;

/// <summary>One way a rule names deletable content. Records rather than an enum so each case carries
/// exactly its own shape — no unused property dragging along on every case.</summary>
public abstract record JunkSource
{
    /// <summary>The folder's contents — everything, or everything except what is in
    /// <paramref name="Excluding"/>. <paramref name="RecentStaysOut"/>: recent entries are left alone,
    /// since something may still be writing them.</summary>
    public sealed record Contents(FolderRef Folder,
        IReadOnlySet<string>? Excluding = null,
        bool RecentStaysOut = false) : JunkSource;

    /// <summary>The folder itself, never only its contents.</summary>
    public sealed record WholeFolder(FolderRef Folder) : JunkSource;

    /// <summary>Only files with these suffixes.</summary>
    public sealed record Files(FolderRef Folder, IReadOnlySet<string> Extensions) : JunkSource;

    /// <summary>Suppresses the rule while a named process is running — e.g. an updater writing into
    /// its own download folder.</summary>
    public sealed record AppFolder(FolderRef Folder, IReadOnlySet<string> OwnerProcesses) : JunkSource;

    /// <summary>One concrete folder per directory directly under <paramref name="Parent"/> (every
    /// profile / installation), reached through <paramref name="Inside"/>.
    /// <paramref name="OwnerProcesses"/>: suppressed while one of them is running.</summary>
    public sealed record PerProfile(FolderRef Parent,
        IReadOnlyList<string> Inside,
        IReadOnlySet<string>? OwnerProcesses) : JunkSource;
}

/// <summary>A named, explainable folder of junk. Everything the cleaner deletes comes from one of
/// these, so every byte it frees has a reason the user can read.</summary>
public sealed record JunkRule(
    string Id,
    string Title,
    string Summary,
    IReadOnlyList<JunkSource> Sources,
    bool SelectedByDefault = true);
