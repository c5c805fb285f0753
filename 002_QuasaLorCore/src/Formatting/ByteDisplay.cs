using System.Globalization;
using QuasaLor.Core.Localization;

namespace QuasaLor.Core.Formatting;

/// <summary>
/// A byte count as the surfaces show and speak it, on an SI scale
/// (1,000 MB = 1 GB), with the unit named in full when spoken.
/// Display rounding carries into the next unit, so 999.96 MB shows as
/// gigabytes, never as "1,000 MB". Bytes and kilobytes show no decimals,
/// megabytes at most one, and larger units at most two; trailing zeros
/// of the decimals are dropped.
/// </summary>
public sealed class ByteDisplay
{
    /// <summary>
    /// The raw count, negatives included, even though the display clamps them to zero.
    /// </summary>
    public long Bytes { get; }

    /// <summary>"3.23 GB".</summary>
    public string Formatted { get; }

    /// <summary>"3", the digits before the decimal separator.</summary>
    public string IntegerPart { get; }

    /// <summary>"23", or <see langword="null"/> when the count shows no decimals (0 B, 2 GB).</summary>
    public string? FractionPart { get; }

    /// <summary>The unit symbol, "GB".</summary>
    public string Unit { get; }

    /// <summary>"3.23 gigabytes", from the localized strings.</summary>
    public string Spoken { get; }

    // The ladder's rungs, smallest to largest: the symbol, the spoken key
    // body (windows.bytes.<body>.<one|other>) and the most decimals the
    // rung shows. SI ×1,000 steps.
    private static readonly (string Symbol, string Body, int Decimals)[] Units =
    {
        ("bytes", "byte", 0),
        ("KB", "kilobyte", 0),
        ("MB", "megabyte", 1),
        ("GB", "gigabyte", 2),
        ("TB", "terabyte", 2),
        ("PB", "petabyte", 2),
    };

    public ByteDisplay(long bytes, CultureInfo? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        Bytes = bytes;

        // Largest unit that keeps the count under 1,000, up to PB; a count
        // that rounds up to 1,000 moves one rung further.
        var idx = 0;
        // Negative counts show as "0 bytes". Decimal keeps each /1000 step exact, so rounding sees
        // the true digits.
        var value = (decimal)Math.Max(bytes, 0);
        // Capped at PB, so long.MaxValue reads as 9,223.37 PB. That is the only way four integer
        // digits appear.
        while (idx < Units.Length - 1 && value >= 1000)
        {
            value /= 1000;
            idx++;
        }
        var rounded = Math.Round(value, Units[idx].Decimals, MidpointRounding.AwayFromZero);
        // Example: 999,960,000 bytes is 999.96 MB, which rounds to 1,000.0 and carries to 1 GB.
        // After one carry the value is about 1, so a second carry is never needed.
        if (rounded >= 1000 && idx < Units.Length - 1)
        {
            value = rounded / 1000;
            idx++;
            rounded = Math.Round(value, Units[idx].Decimals, MidpointRounding.AwayFromZero);
        }

        (var symbol, var body, var decimals) = Units[idx];
        Unit = symbol;

        // A custom pattern rather than "N", so that trailing zeros of the
        // decimals are dropped; separators come from the culture.
        var decimalPart = decimals > 0 ? "." + new string('#', decimals) : "";
        // '#' drops trailing zeros, so 2.50 GB becomes "2.5". The pattern's ',' and '.' take the
        // culture's separators, as in "3,23" under de-DE.
        var number = rounded.ToString("#,##0" + decimalPart, culture);
        var decimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        // The separator is absent when no decimals survive, for example "2" for 2 GB, and then
        // FractionPart is null.
        var separatorIndex = number.IndexOf(decimalSeparator, StringComparison.Ordinal);
        (IntegerPart, FractionPart) = separatorIndex < 0
            ? (number, null)
            : (number[..separatorIndex], number[(separatorIndex + decimalSeparator.Length)..]);

        Formatted = $"{number} {symbol}";

        // The count picks the one/other form of the spoken unit.
        Spoken = L10n.String(
            $"windows.bytes.{body}.{(rounded == decimal.One ? "one" : "other")}",
            number);
    }
}
