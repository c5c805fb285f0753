namespace QuasaLor.Platform.Elevation;

/// <summary>How one task of an elevated request ended. Written into the result as a number.</summary>
public enum ElevatedTaskStatus
{
    Done,
    Partial,
    Refused,
    Failed,
}
