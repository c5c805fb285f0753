namespace QuasaLor.Core.TuneUp;

public sealed record TuneUpTask(
    TuneUpTaskId Id,
    string Text,
    bool NeedsAdmin,
    int EstimateSeconds)
{
    public string HelperAction => $"tune-{Id}";
}
