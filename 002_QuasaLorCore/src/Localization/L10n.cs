using System.Globalization;
using System.Text.RegularExpressions;

namespace QuasaLor.Core.Localization;

/// <summary>
/// Textos do app tirados de <c>Localizable.strings</c> e <c>.stringsdict</c>.
/// </summary>
public static partial class L10n
{
    /// <summary>
    /// Initialized from the UI culture at startup; only the System choice applies here.
    /// </summary>
    static string _language = AppLanguage.Resolve(
        AppLanguageChoice.System,
        CultureInfo.CurrentUICulture.Name);

    /// <summary>
    /// Idioma da interface. Mudá-lo avisa <see cref="LanguageChanged"/>.
    /// </summary>
    public static string Language
    {
        get => _language;
        set
        {
            // Setting the same language again raises no event, avoiding needless redraws.
            if (_language == value)
            {
                return;
            }

            _language = value;
            LanguageChanged?.Invoke();
        }
    }

    /// <summary>Avisado quando <see cref="Language"/> muda, para redesenhar o que já está na tela.</summary>
    public static event Action? LanguageChanged;

    /// <summary>Dobra cada texto na tela, para achar o que ficou sem passar pelo tradutor.</summary>
    public static bool Pseudo { get; set; }

    public static string String(string key, params object[] args) =>
        Resolve("Localizable", key, args);

    public static string Painel(string key, params object[] args) =>
        Resolve("Painel", key, args);

    public static string Core(string key, params object[] args) =>
        Resolve("Core", key, args);

    static string Resolve(string table, string key, object[] args)
    {
        // A key missing from the catalog is shown as the key itself.
        if (StringCatalog.Embedded.Find(table, key, _language) is not { } text)
        {
            return key;
        }

        var formatted = Format(text, _language, CultureInfo.CurrentCulture, args);
        // Pseudo mode repeats the formatted text, e.g. "Clean" becomes "Clean Clean", so
        // untranslated literals stand out.
        return Pseudo ? formatted + " " + formatted : formatted;
    }

    /// <summary>Aplica substituições de plural e especificadores de formatação a um texto resolvido.</summary>
    public static string Format(LocalizedText text, string language, CultureInfo culture, params object[] args)
    {
        // Plural forms are chosen only when there is no single text.
        var template = text.Single ?? PluralForm(text.Plural, language, args);

        if (text.Substitutions is { } substitutions)
        {
            // Substitutions run before specifiers, so %arg inside a chosen form is replaced there
            // and the form's own text is not reparsed for %#@.
            template = Substitution().Replace(template, match =>
                substitutions.TryGetValue(match.Groups[1].Value, out var substitution)
                    ? Substitute(substitution, language, culture, args)
                    : match.Value);
        }

        var next = 0;
        return Specifier().Replace(template, match =>
        {
            if (match.Value == "%%")
            {
                return "%";
            }

            // An explicit position like %2$d is one-based; unnumbered specifiers take arguments in
            // order, independently of numbered ones.
            var index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) - 1 : next++;
            // A specifier with no matching argument is dropped rather than throwing.
            return index < args.Length ? FormatArgument(args[index], culture) : "";
        });
    }

    /// <summary>
    /// Resolve um <c>%#@...@</c>: escolhe a forma pela categoria de plural do argumento e troca
    /// <c>%arg</c> pelo valor formatado.
    /// </summary>
    static string Substitute(PluralSubstitution substitution, string language, CultureInfo culture, object[] args)
    {
        var index = substitution.Argument - 1;
        if (index >= args.Length)
        {
            return "";
        }

        // Non-integer arguments, such as a double, always use the "other" form.
        var key = IsInteger(args[index]) ? PluralRules.Category(language, Convert.ToInt64(args[index], CultureInfo.InvariantCulture)) : "other";
        // Falls back to "other"; a form table without "other" throws here.
        var form = substitution.Forms.GetValueOrDefault(key) ?? substitution.Forms["other"];
        return form.Replace("%arg", FormatArgument(args[index], culture));
    }

    // O valor do plural é o primeiro inteiro dos argumentos.
    static string PluralForm(IReadOnlyDictionary<string, string> forms, string language, object[] args)
    {
        // With no integer argument the count is null and the "other" form is used.
        var count = args.FirstOrDefault(IsInteger);
        var key = count is null ? "other" : PluralRules.Category(language, Convert.ToInt64(count, CultureInfo.InvariantCulture));
        return forms.GetValueOrDefault(key) ?? forms["other"];
    }

    static bool IsInteger(object value) => value is int or long or uint or short or byte or sbyte or ushort;

    // Inteiros saem com separador de milhar da cultura; o resto usa a própria formatação.
    static string FormatArgument(object value, CultureInfo culture)
    {
        if (IsInteger(value))
        {
            // Integers get the culture's group separator, e.g. 1234567 becomes "1,234,567" in
            // en-US.
            return Convert.ToInt64(value, culture).ToString("N0", culture);
        }

        if (value is IFormattable formattable)
        {
            return formattable.ToString(null, culture);
        }

        return value.ToString() ?? "";
    }

    [GeneratedRegex(@"%(?:\d+\$)?#@(\w+)@")]
    private static partial Regex Substitution();

    [GeneratedRegex(@"%%|%(?:(\d+)\$)?(?:lld|ld|d|@)")]
    private static partial Regex Specifier();
}
