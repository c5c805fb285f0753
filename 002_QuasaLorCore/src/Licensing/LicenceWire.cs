using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuasaLor.Core.Licensing;

/// <summary>
/// Helpers shared by the signed payloads, such as the <see cref="TrialPass"/>: fields decoded by
/// name, dates in one canonical spelling, and signed envelopes.
/// </summary>
internal static class LicenceWire
{
    /// <summary>An object's fields decoded by name, so absent members stay distinguishable.</summary>
    public static Dictionary<string, JsonElement>? Fields(byte[] payload)
    {
        // Malformed JSON yields null rather than an exception, so a damaged payload reads the same
        // as a rejected one.
        try
        {
            using var document = JsonDocument.Parse(payload);
            // Arrays, strings and numbers at the root are refused; only an object has named
            // fields.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }
            var fields = new Dictionary<string, JsonElement>();
            foreach (var property in document.RootElement.EnumerateObject())
            {
                // Each value is cloned because the document is disposed on return and uncloned
                // elements would point into freed memory. A repeated name keeps its last value.
                fields[property.Name] = property.Value.Clone();
            }
            return fields;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>The string value of a field, or null when it is absent or not a string.</summary>
    public static string? Text(this Dictionary<string, JsonElement> fields, string name) =>
        fields.TryGetValue(name, out var field) && field.ValueKind == JsonValueKind.String
            ? field.GetString()
            : null;

    /// <summary>Every issuer writes the second precision; an older zone-offset form is accepted.</summary>
    public static DateTimeOffset? Moment(this Dictionary<string, JsonElement> fields, string name)
    {
        // A non-string or absent field yields null here, so the parse below never sees a null.
        var value = fields.Text(name);
        // A string without an offset is read as UTC; either form is then converted to UTC, so
        // "2024-01-02T03:04:05+02:00" becomes 01:04:05Z.
        return value is not null
            && DateTimeOffset.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var date)
            ? date.ToUniversalTime()
            : null;
    }

    /// <summary>A base64 blob's bytes, or null for text that is none.</summary>
    public static byte[]? Bytes(string text)
    {
        try
        {
            return Convert.FromBase64String(text);
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>A member absent, or of the wrong shape, decodes to null.</summary>
    public static (string Payload, string Signature)? Signed(JsonNode? node)
    {
        // Both members must be strings that decode as base64; the decoded bytes are discarded and
        // the original text is returned.
        if (node is not JsonObject obj
            || obj["payload"] is not JsonValue payload || !payload.TryGetValue<string>(out var body)
                || Bytes(body) is null
            || obj["signature"] is not JsonValue signature || !signature.TryGetValue<string>(out var sig)
                || Bytes(sig) is null)
        {
            return null;
        }
        return (body, sig);
    }

    /// <summary>
    /// The first form is the one Date writes; the second accepts an explicit offset such as
    /// "+02:00". Fractional seconds match neither.
    /// </summary>
    private static readonly string[] DateFormats = ["yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:sszzz"];

    /// <summary>
    /// One canonical spelling: field order as written and second precision.
    /// </summary>
    public static JsonWriterOptions Writer =>
        new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// Converting to UTC first keeps the literal 'Z' true; sub-second parts are dropped, so a round
    /// trip can differ by under a second.
    /// </summary>
    public static string Date(DateTimeOffset date) =>
        date.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
}
