namespace QuasaLor.Core.Schedule;

public sealed partial record ScanSchedule
{
    /// <summary>Ligado: há uma data de quando foi ligado.</summary>
    public bool IsActive => EnabledAt is not null;
}
