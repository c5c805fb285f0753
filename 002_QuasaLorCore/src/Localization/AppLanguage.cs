namespace QuasaLor.Core.Localization;

/// <summary>
/// Qual idioma sobe o catálogo.
/// </summary>
public static class AppLanguage
{
    /// <summary>
    /// Any system language starting with "pt", e.g. "pt-PT", maps to "pt-BR"; everything else falls
    /// back to English.
    /// </summary>
    public static string Resolve(AppLanguageChoice choice, string systemLanguage) => choice switch
    {
        AppLanguageChoice.Portuguese => "pt-BR",
        AppLanguageChoice.English => "en",
        _ => systemLanguage.StartsWith("pt", StringComparison.OrdinalIgnoreCase) ? "pt-BR" : "en",
    };
}

/// <summary>The language choice; its order is the settings screen's.</summary>
public enum AppLanguageChoice
{
    System,
    Portuguese,
    English,
}
