namespace QuasaLor.Core.Localization;

/// <summary>
/// Em que categoria do <c>.stringsdict</c> cai um número.
/// </summary>
/// <remarks>
/// Só <c>one</c> e <c>other</c>: em português, 0 e 1 são singular; nos demais idiomas, só 1.
/// </remarks>
public static class PluralRules
{
    /// <summary>
    /// Portuguese treats 0 as singular, so 0 and 1 give "one"; other languages give "one" only for
    /// exactly 1. Negative counts always give "other".
    /// </summary>
    public static string Category(string language, long count) => language.StartsWith("pt", StringComparison.OrdinalIgnoreCase)
        ? (count is 0 or 1 ? "one" : "other")
        : (count == 1 ? "one" : "other");
}
