namespace QuasaLor.Core.Licensing;

/// The key box's own rendering of what has been typed, and its placeholder.
///
/// `LicenceKey` is about keys the app accepts. This is about keys as they are
/// typed and how they look mid-entry: one `CY` lead and the four groups after
/// it, however a key arrives spaced out or run together.
public static class LicenceKeyDisplay
{
    private const string Prefix = "CY";

    private const int GroupLength = 5;
    private const int GroupCount = 4;

    /// What the key box's empty state reads: the grouped shape of a key, with no
    /// real material in it.
    public const string Placeholder = Prefix + "-" + "XXXXX-XXXXX-XXXXX-XXXXX";

    /// What the key box renders as it receives: letters and digits kept,
    /// uppercased, split into groups of 5 as you type after an optional `CY`
    /// lead, no dash where there is nothing to separate. Anything past the
    /// fourth group is kept together in one trailing part.
    public static string Format(string raw)
    {
        // Anything but ASCII letters and digits is dropped, so separators of any kind vanish.
        var characters = new string(raw.ToUpperInvariant().Where(char.IsAsciiLetterOrDigit).ToArray());
        if (characters.Length == 0) return "";

        var parts = new List<string>();
        var rest = characters.AsSpan();
        if (characters.StartsWith(Prefix, StringComparison.Ordinal))
        {
            parts.Add(Prefix);
            rest = rest[Prefix.Length..];
        }

        // The CY lead takes a part of its own, so the limit rises by one to still allow four
        // groups.
        var limit = GroupCount + (parts.Count > 0 ? 1 : 0);
        while (rest.Length > 0)
        {
            // Once the groups are full, all that remains goes into one trailing part, e.g.
            // CYABCDEFGHIJKLMNOPQRSTUVWX formats as CY-ABCDE-FGHIJ-KLMNO-PQRST-UVWX.
            var take = parts.Count >= limit ? rest.Length : Math.Min(GroupLength, rest.Length);
            parts.Add(rest[..take].ToString());
            rest = rest[take..];
        }
        return string.Join('-', parts);
    }
}
