using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuasaLor.Core.Licensing;

/// <summary>
/// A signed licence of kind <c>"trial"</c> whose <see cref="UpdatesUntil"/> ends the trial
/// period. It expires only by the clock.
/// </summary>
public sealed record TrialPass(
    string Kind,
    string Machine,
    string Product,
    DateTimeOffset IssuedAt,
    DateTimeOffset UpdatesUntil,
    DateTimeOffset? StartedAt = null)
{
    public const string TrialKind = "trial";

    /// <summary>True while <paramref name="date"/> lies before <see cref="UpdatesUntil"/>.</summary>
    public bool IncludesUpdates(DateTimeOffset date) => date < UpdatesUntil;

    /// <summary>
    /// The pass the server wrote; every member but the optional start is required.
    /// </summary>
    public static TrialPass? Decode(byte[] payload)
    {
        if (LicenceWire.Fields(payload) is not { } fields
            || fields.Text("kind") is not { } kind
            || fields.Text("machine") is not { } machine
            || fields.Text("product") is not { } product
            || fields.Moment("issuedAt") is not { } issuedAt
            || fields.Moment("updatesUntil") is not { } updatesUntil)
        {
            return null;
        }
        // A startedAt that is JSON null counts as absent, but any other value that fails to parse
        // rejects the whole pass.
        var startedPresent = fields.TryGetValue("startedAt", out var started)
            && started.ValueKind != JsonValueKind.Null;
        var startedAt = fields.Moment("startedAt");
        if (startedPresent && startedAt is null)
        {
            return null;
        }
        return new TrialPass(kind, machine, product, issuedAt, updatesUntil, startedAt);
    }

    /// <summary>
    /// Members are written in alphabetical order with dates in one spelling, so equal passes encode
    /// to identical bytes.
    /// </summary>
    public byte[] Encode()
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream, LicenceWire.Writer))
        {
            writer.WriteStartObject();
            writer.WriteString("issuedAt", LicenceWire.Date(IssuedAt));
            writer.WriteString("kind", Kind);
            writer.WriteString("machine", Machine);
            writer.WriteString("product", Product);
            if (StartedAt is { } startedAt)
            {
                writer.WriteString("startedAt", LicenceWire.Date(startedAt));
            }
            writer.WriteString("updatesUntil", LicenceWire.Date(UpdatesUntil));
            writer.WriteEndObject();
        }
        // The writer is disposed before ToArray so its buffered output is flushed into the stream.
        return stream.ToArray();
    }
}

/// <summary>A trial pass payload together with its signature, both base64.</summary>
public sealed record SignedTrialPass(string Payload, string Signature)
{
    public JsonObject ToJson() => new()
    {
        ["payload"] = Payload,
        ["signature"] = Signature,
    };

    /// <summary>
    /// A malformed envelope returns null instead of throwing.
    /// </summary>
    public static SignedTrialPass? FromJson(JsonNode? node) =>
        LicenceWire.Signed(node) is { } signed ? new SignedTrialPass(signed.Payload, signed.Signature) : null;
}

/// <summary>
/// When the 7-day trial opened, remembered between launches.
/// </summary>
public sealed record TrialWindow(DateTimeOffset StartedAt)
{
    /// <summary>The trial window is seven days.</summary>
    public const int Length = 7;

    /// <summary>
    /// The earliest of whichever stored start dates exist, or null when there are none, so clearing
    /// one copy cannot push the window out.
    /// </summary>
    public static DateTimeOffset? Earliest(IEnumerable<DateTimeOffset?> dates) => dates.Min();

    /// <summary>Days of the window still open; <c>0</c> once the seven have run.</summary>
    public int DaysLeft(DateTimeOffset now)
    {
        // A start in the future gives a negative span and reports the full seven days.
        var elapsed = now - StartedAt;
        // Only whole elapsed days count: 2 days 23 hours leaves 7 − 2 = 5, and day 7 onward is
        // clamped to 0.
        return elapsed <= TimeSpan.Zero ? Length : Math.Max(Length - (int)(elapsed.Ticks / TimeSpan.TicksPerDay), 0);
    }

    /// <summary>True once the window has run.</summary>
    public bool IsOver(DateTimeOffset now) => DaysLeft(now) == 0;

    /// <summary>
    /// A start after <c>now</c> is re-dated to <c>now</c>.
    /// </summary>
    public static DateTimeOffset Sanitized(DateTimeOffset start, DateTimeOffset now) => start > now ? now : start;

    /// <summary>True once some copy is missing or differs from the resolved date and so needs writing back.</summary>
    public static bool NeedsWriteBack(IEnumerable<DateTimeOffset?> copies, DateTimeOffset resolved) =>
        copies.Any(copy => copy is not { } date || date != resolved);
}
