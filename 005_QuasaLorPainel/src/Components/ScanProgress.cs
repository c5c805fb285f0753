using System.Collections.Generic;
using System.Linq;

namespace QuasaLor.Painel.Components;

/// <summary>State of one scan phase step.</summary>
public enum ScanStepState
{
    /// <summary>Waiting.</summary>
    Waiting,

    /// <summary>Running.</summary>
    Running,

    /// <summary>Finished.</summary>
    Done,

    /// <summary>Skipped.</summary>
    Skipped
}

/// <summary>One scan phase step.</summary>
/// <param name="Id">Unique id.</param>
/// <param name="Title">Current text.</param>
/// <param name="State">State.</param>
/// <param name="Bytes">Reclaimable bytes.</param>
/// <param name="DoneText">Finished text.</param>
public sealed record ScanStep(
    string Id,
    string Title,
    ScanStepState State = ScanStepState.Waiting,
    long Bytes = 0,
    string? DoneText = null);

/// <summary>Snapshot of a running scan.</summary>
/// <param name="Steps">Steps in order.</param>
/// <param name="ItemCount">Items found so far.</param>
/// <param name="CurrentPath">Current scan path.</param>
public sealed record ScanProgress(IReadOnlyList<ScanStep> Steps, int ItemCount = 0, string? CurrentPath = null)
{
    /// <summary>Neutral moment: nothing over the 0% marker.</summary>
    public static readonly ScanProgress Empty = new(System.Array.Empty<ScanStep>(), 0, null);

    /// <summary>Steps already finished.</summary>
    public int DoneCount => Steps.Count(step => step.State == ScanStepState.Done);

    /// <summary>Progress fraction; zero without steps.</summary>
    public double Fraction => Steps.Count == 0 ? 0 : (double)DoneCount / Steps.Count;
}
