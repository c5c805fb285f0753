using System.Text.RegularExpressions;

namespace QuasaLor.Core.Diagnostics;

/// <summary>Takes a username out of a pasted log. Reports end up on issue trackers.</summary>
public static partial class LogScrub
{
    /// <summary>
    /// A path under a drive's <c>Users</c> folder: the part up to the user folder, followed by the user folder's name.
    /// </summary>
    [GeneratedRegex(@"([A-Za-z]:[\\/]Users[\\/])[^\\/\r\n""'<>|:*?]+", RegexOptions.IgnoreCase)]
    private static partial Regex UserPath();

    /// <summary>
    /// Replaces the user folder in paths with an ellipsis, and the bare user name too when it is four characters or more.
    /// </summary>
    public static string Clean(string text, string? userName = null)
    {
        // This runs first, so the user folder is removed even when no name is passed or the name
        // is shorter than four characters.
        text = UserPath().Replace(text, "$1…");
        // Names under four characters are skipped because they would match too many ordinary
        // words. The lookarounds keep longer words containing the name intact.
        if (userName is not null && userName.Length >= 4)
            text = Regex.Replace(text, @"(?<!\w)" + Regex.Escape(userName) + @"(?!\w)", "…", RegexOptions.IgnoreCase);
        return text;
    }
}
