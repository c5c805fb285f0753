/*
 * Finds Windows profile paths like C:\Users\x, capturing the prefix before the user folder
 * segment.
 */
using System.Text.RegularExpressions;

namespace QuasaLor.Core;

public static partial class PathSanitizer
{
    [GeneratedRegex(@"([A-Za-z]:[\\/]Users[\\/])[^\\/\r\n""'<>|:*?]+", RegexOptions.IgnoreCase)]
    private static partial Regex WinUserRegex();
}
