/*
 * Regex patterns for format placeholders and quasalor: links.
 */
using System.Text.RegularExpressions;

namespace QuasaLor.Core;

public static partial class SecretSanitizer
{
    [GeneratedRegex(@"%(?:\d+\$)?#@(\w+)@")]
    private static partial Regex AppleParamRegex();

    /// <summary>
    /// %% matches first, so %%d is an escaped percent, not a parameter.
    /// </summary>
    [GeneratedRegex(@"%%|%(?:(\d+)\$)?(?:lld|ld|d|@)")]
    private static partial Regex GenericFormatParamRegex();

    /// <summary>
    /// Links start only at text start, after whitespace or a quote.
    /// </summary>
    [GeneratedRegex(@"(?<![^\s""])quasalor:[^\s""]*", RegexOptions.IgnoreCase)]
    private static partial Regex QuasaLorUrlRegex();
}
