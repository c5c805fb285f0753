using System.Text.Json.Nodes;

namespace QuasaLor.Core.Schedule;

/// <summary>
/// Quando a varredura agendada roda: qual regra, quando foi ligada, e a última vez que rodou.
/// </summary>
/// <remarks>
/// <para>
/// O agendamento não tenta disparar no instante exato: a checagem é a cada hora. Se a hora
/// passa com o computador desligado, a varredura roda <i>uma única vez</i> assim que possível —
/// nunca uma rajada de runs perdidos acumulados.
/// </para>
/// <para>
/// Ligar o agendamento grava a data em que isso aconteceu. Só contam as ocorrências posteriores
/// a essa data: a regra vale daí em diante.
/// </para>
/// <para>
/// As verificações de bateria e de uso da máquina são feitas fora deste record; aqui só se
/// decide a partir dos resultados.
/// </para>
/// </remarks>
public sealed partial record ScanSchedule(
    ScanRule Rule,
    DateTimeOffset? EnabledAt = null,
    DateTimeOffset? LastRun = null)
{
    /// <summary>Mínimo liberado, em bytes, para avisar o resultado por padrão.</summary>
    public const long DefaultMinimumBytes = 1000000000L;

    /// <remarks>
    /// Datas gravadas mais de um dia à frente do relógio atual são ignoradas ao calcular a base.
    /// </remarks>
    public static readonly TimeSpan FutureTolerance = TimeSpan.FromDays(1);

    /// <summary>Com que frequência a checagem acontece.</summary>
    public static readonly TimeSpan CheckInterval = TimeSpan.FromHours(1);

    /// <summary>
    /// O agendamento padrão: limpeza toda semana, no domingo à tarde, ainda desligado.
    /// </summary>
    public static readonly ScanSchedule Default = new(new ScanRule(ScanFrequency.Weekly(DayOfWeek.Sunday), ScanPeriod.Afternoon));

    /// <summary>
    /// Bateria, Economia de bateria e máquina em uso adiam a execução.
    /// </summary>
    public static bool ShouldWait(bool onBattery, bool batterySaver, bool inUse) => onBattery || batterySaver || inUse;

    /// <summary>
    /// Avisa o resultado só quando faz sentido: liberou algo, e não foi à toa.
    /// </summary>
    public static bool ShouldNotify(long bytes, long minimum) => bytes > 0 && bytes >= minimum;

    /// <summary>Liga gravando a data. Se já estava ligado, nada muda.</summary>
    public ScanSchedule Activate(DateTimeOffset now) => IsActive ? this : this with { EnabledAt = now };

    /// <summary>Desliga. <see cref="LastRun"/> permanece.</summary>
    public ScanSchedule Deactivate() => this with { EnabledAt = null };

    /// <summary>Troca a regra. Se estiver ligado, a base passa a ser a data da troca.</summary>
    public ScanSchedule ChangeRule(ScanRule rule, DateTimeOffset now) =>
        rule == Rule ? this : this with { Rule = rule, EnabledAt = IsActive ? now : null };

    /// <summary>Quando a próxima varredura deveria acontecer.</summary>
    public DateTimeOffset NextRun(DateTimeOffset now, TimeZoneInfo zone)
    {
        // When due, the next run is now: a missed slot runs once as soon as possible instead of
        // waiting for the following occurrence.
        if (IsDue(now, zone))
        {
            return now;
        }

        // Step from the latest past occurrence to get the first one after now.
        var next = Rule.Frequency.Step(LatestOccurrence(now, zone));
        var at = Slot(next, zone);
        var baseline = Baseline(now);
        // If that slot is not after the baseline (enabled or ran at or after it), it was already
        // covered, so skip one more occurrence.
        return at <= baseline ? Slot(Rule.Frequency.Step(next), zone) : at;
    }

    /// <summary>Há uma execução pendente? Sem base, qualquer agendamento ligado está pendente.</summary>
    public bool IsDue(DateTimeOffset now, TimeZoneInfo zone) =>
        IsActive && (Baseline(now) is not { } baseline || Slot(LatestOccurrence(now, zone), zone) > baseline);

    /// <summary>Marca que a varredura rodou.</summary>
    public ScanSchedule MarkRun(DateTimeOffset now) => this with { LastRun = now };

    /// <summary>Para gravar.</summary>
    public JsonObject ToJson() => new()
    {
        ["frequency"] = Rule.Frequency.ToJson(),
        ["period"] = Rule.Period.ToString(),
        ["enabledAt"] = EnabledAt,
        ["lastRun"] = LastRun,
    };

    /// <summary>
    /// Lê do arquivo. Devolve <c>null</c> quando o conteúdo é inválido.
    /// </summary>
    public static ScanSchedule? FromJson(JsonNode? node)
    {
        // Any missing frequency, non-string period or undefined enum value rejects the whole
        // object; the dates are optional.
        if (node is not JsonObject o
            || ScanFrequency.FromJson(o["frequency"]) is not { } frequency
            || o["period"] is not JsonValue { } periodNode
            || !periodNode.TryGetValue<string>(out var periodText)
            || !Enum.TryParse(periodText, out ScanPeriod period)
            || !Enum.IsDefined(period))
        {
            return null;
        }

        // Unreadable dates become null rather than failing, which leaves the schedule with no
        // baseline and thus due if active.
        return new ScanSchedule(new ScanRule(frequency, period), ReadDate(o["enabledAt"]), ReadDate(o["lastRun"]));
    }

    /// <summary>A data mais recente entre ligar e rodar, ignorando datas longe demais no futuro.</summary>
    private DateTimeOffset? Baseline(DateTimeOffset now) =>
        new DateTimeOffset?[] { EnabledAt, LastRun }
            .Where(date => date is { } d && (d - now) < FutureTolerance)
            .Max();

    /// <summary>A ocorrência mais recente até agora, tomada no dia civil do fuso indicado.</summary>
    private DateOnly LatestOccurrence(DateTimeOffset now, TimeZoneInfo zone)
    {
        // The civil day is taken in the given zone, so near midnight the UTC date and the local
        // date can differ.
        var local = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, zone).DateTime);
        var occurrence = Rule.Frequency.OccurrenceAround(local);
        // An occurrence whose slot is still ahead of now has not happened yet, so step back one to
        // get the latest past one.
        return Slot(occurrence, zone) <= now ? occurrence : Rule.Frequency.Step(occurrence, -1);
    }

    /// <summary>A hora do período naquele dia — com a regra de melhor esforço de <see cref="ScanPeriods.StartHour"/>.</summary>
    private DateTimeOffset Slot(DateOnly day, TimeZoneInfo zone)
    {
        // The slot is a local wall-clock time; its offset depends on daylight-saving rules for
        // that day.
        var local = day.ToDateTime(new TimeOnly(ScanPeriods.StartHour(Rule.Period), 0));

        // A time skipped by a spring-forward gap gets the previous day's offset, which lands it
        // just after the gap in absolute time.
        if (zone.IsInvalidTime(local))
        {
            return new DateTimeOffset(local, zone.GetUtcOffset(local.AddDays(-1)));
        }

        // In a fall-back overlap, the largest offset gives the earlier of the two instants, so the
        // slot is not pushed an hour late.
        return zone.IsAmbiguousTime(local)
            ? new DateTimeOffset(local, zone.GetAmbiguousTimeOffsets(local).Max())
            : new DateTimeOffset(local, zone.GetUtcOffset(local));
    }

    /// <summary>
    /// Accepts only values that parse as DateTimeOffset; anything else reads as absent.
    /// </summary>
    private static DateTimeOffset? ReadDate(JsonNode? node) =>
        node is JsonValue value && value.TryGetValue<DateTimeOffset>(out var date) ? date : null;
}
