using System.Text.Json.Nodes;

namespace QuasaLor.Core.Schedule;

/// <summary>When a scan is due: a day of the week or a day of the month.</summary>
public readonly record struct ScanFrequency : IEquatable<ScanFrequency>
{
    private enum Kind { Weekly, Monthly }

    private readonly Kind _kind;
    private readonly int _value;
    private ScanFrequency(Kind kind, int value) { _kind = kind; _value = value; }

    /// <summary>
    /// The clamp keeps an out-of-range cast, such as 9 from a stored file, on a real weekday.
    /// </summary>
    public static ScanFrequency Weekly(DayOfWeek weekday) => new(Kind.Weekly, Math.Clamp((int)weekday, 0, 6));

    /// <summary>A day of the month, a 28 at most so February is no shorter than any other month.</summary>
    public static ScanFrequency Monthly(int day) => new(Kind.Monthly, Math.Clamp(day, 1, 28));

    public DayOfWeek? Weekday => _kind == Kind.Weekly ? (DayOfWeek)_value : null;

    public int? Day => _kind == Kind.Monthly ? _value : null;

    /// <summary>
    /// The day the frequency comes round on: for a week, the last one on or before
    /// <paramref name="today"/>; for a month, the one in the month of <paramref name="today"/>.
    /// </summary>
    internal DateOnly OccurrenceAround(DateOnly today) => _kind == Kind.Weekly
        ? today.AddDays(-((int)today.DayOfWeek - _value + 7) % 7)
        : new DateOnly(today.Year, today.Month, _value);

    /// <summary>Forward or back by the number of whole turns.</summary>
    internal DateOnly Step(DateOnly occurrence, int by = 1) => _kind == Kind.Weekly
        ? occurrence.AddDays(7 * by)
        : occurrence.AddMonths(by);

    /// <summary>
    /// FromJson reads back exactly these two keys and kind names, so renaming a Kind member breaks
    /// saved schedules.
    /// </summary>
    internal JsonObject ToJson() => new() { ["kind"] = _kind.ToString(), ["value"] = _value };

    internal static ScanFrequency? FromJson(JsonNode? node)
    {
        if (node is not JsonObject json
            || json["kind"] is not JsonValue kind
            || !kind.TryGetValue<string>(out var text)
            || json["value"] is not JsonValue value
            || !value.TryGetValue<int>(out var number))
        {
            return null;
        }

        // The stored number is passed back through Weekly or Monthly, so values edited out of
        // range are clamped rather than refused.
        return text switch
        {
            nameof(Kind.Weekly) => Weekly((DayOfWeek)number),
            nameof(Kind.Monthly) => Monthly(number),
            _ => null,
        };
    }
}

/// <summary>When a scan runs on its own, on its own clock.</summary>
public sealed record ScanRule(ScanFrequency Frequency, ScanPeriod Period);
