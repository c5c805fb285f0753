using System.Text.RegularExpressions;

namespace QuasaLor.Core.Licensing;

/// The **`quasalor://activate?key=…`** link that hands a licence key to the app.
public static partial class ActivationLink
{
    /// The scheme the link uses.
    public const string Scheme = "quasalor";

    private const string Action = "activate";

    /// Whether **`text`** is a link of this scheme at all, before it is read.
    public static bool IsLink(string text) => text.StartsWith(Scheme + ":", StringComparison.OrdinalIgnoreCase);

    /// The key inside, normalized by **`LicenceKey`** — **`null`** for a host or scheme that is not ours,
    /// or a query without one.
    public static string? Key(string link)
    {
        if (!Uri.TryCreate(link, UriKind.Absolute, out var uri) || uri.Scheme != Scheme || uri.Host != Action)
        {
            return null;
        }
        // Only the first "key=" pair counts; a pair with an empty name or no "=" is skipped.
        foreach (var pair in uri.Query.TrimStart('?').Split('&'))
        {
            var at = pair.IndexOf('=');
            if (at > 0 && pair[..at] == "key")
            {
                // Unescaping happens before normalization, so "%2D" arrives as "-".
                return LicenceKey.Normalized(Uri.UnescapeDataString(pair[(at + 1)..]));
            }
        }
        return null;
    }

    /// The first **`quasalor:…`** word inside a command line, or **`null`**.
    public static string? InCommandLine(string commandLine)
    {
        // Only the first match is returned; later links on the same line are ignored.
        var match = LinkWord().Match(commandLine);
        return match.Success ? match.Value : null;
    }

    // `(?<![^\s"])` reads as: the word may not be preceded by a non-delimiter, so a prefix like
    // `http://quasalor:` does not match at all (the `//` precede it).
    [GeneratedRegex(@"(?<![^\s""])" + Scheme + @":[^\s""]*", RegexOptions.IgnoreCase)]
    private static partial Regex LinkWord();
}
