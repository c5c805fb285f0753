namespace QuasaLor.Core.Licensing;

/// A licence key and how it is written down: a `CY` lead and four groups of
/// five characters.
public static class LicenceKey
{
    public const string Prefix = "CY";

    /// What the key is drawn from. It omits I O 0 1, which are easily misread.
    public const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    private const int Groups = 4;
    private const int GroupLength = 5;

    /// The key as it is sent: upper-cased, whitespace, hyphens and en dashes
    /// dropped, the `CY` lead-in dropped too, then split into 4x5 again. Null
    /// when what is left is not a key of this shape: asking the server would
    /// say the same and cost a round trip.
    public static string? Normalized(string typed)
    {
        // Upper-casing first makes the alphabet check case-blind; hyphen, U+2010 and en dash are
        // all taken as separators.
        var raw = new string(typed.ToUpperInvariant().Where(c => !char.IsWhiteSpace(c) && c is not ('-' or '\u2010' or '\u2013')).ToArray());
        // The lead is stripped only when exactly 22 characters remain, so a 20-character body that
        // itself starts with CY is kept whole.
        if (raw.Length == Prefix.Length + 20 && raw.StartsWith(Prefix, StringComparison.Ordinal))
        {
            raw = raw[Prefix.Length..];
        }

        if (raw.Length != 20 || !raw.All(Alphabet.Contains)) return null;

        // Twenty characters in chunks of five give exactly four groups, e.g.
        // CY-ABCDE-FGHJK-LMNPQ-RSTUV.
        return Prefix + "-" + string.Join('-', raw.Chunk(GroupLength).Select(group => new string(group)));
    }

    /// The key with all but its last group starred out, for the screens that
    /// show one.
    public static string Masked(string key)
    {
        const string stars = "•••••";
        if (Normalized(key) is { } normalised)
        {
            var tail = normalised[^GroupLength..];
            return $"{Prefix}-{string.Join('-', Enumerable.Repeat(stars, Groups - 1))}-{tail}";
        }

        // A string that is not a key shows stars and up to its last five characters; an empty one
        // stays empty.
        return key.Length == 0 ? "" : stars + key[^Math.Min(GroupLength, key.Length)..];
    }
}
