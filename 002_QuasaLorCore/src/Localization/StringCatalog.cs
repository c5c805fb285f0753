using System.Reflection;
using System.Text.Json;

namespace QuasaLor.Core.Localization;

/// The strings of both clients, read from the same `.xcstrings` catalogs the mac client uses. Keys
/// listed as mac-only are dropped from the mac tables, and the Windows table overrides the others.
public sealed class StringCatalog
{
    public const string Localizable = "Localizable";
    public const string Painel = "Painel";
    public const string Core = "Core";
    public const string Windows = "Windows";

    /// <summary>
    /// Table name, then key, then language; each mac catalog keeps its own key set, so one key can
    /// live in several tables.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, Dictionary<string, LocalizedText>>> _tables = new();
    private readonly Dictionary<string, Dictionary<string, LocalizedText>> _overrides;
    private readonly Dictionary<string, string> _baseKeys = new();

    public StringCatalog(
            IReadOnlyDictionary<string, string> macCatalogs,
            string windowsCatalog,
            IEnumerable<string> macOnlyKeys)
    {
        // Duplicate mac-only keys collapse into one set entry.
        var macOnly = macOnlyKeys.ToHashSet();
        foreach (var (name, json) in macCatalogs)
        {
            var catalog = Parse(json);
            // Keys only the mac client shows are not listed on this side.
            foreach (var stale in catalog.Keys.Where(macOnly.Contains).ToList())
            {
                catalog.Remove(stale);
            }
            _tables[name] = catalog;
            // Resolution is by base key: the part of a key before its first space.
            foreach (var key in catalog.Keys)
            {
                // When two keys share a base key, the one registered last wins: mac tables in
                // dictionary order, then the Windows overrides.
                _baseKeys[BaseKey(key)] = key;
            }
        }
        // Parsed after the mac tables so its keys take the base-key slots last.
        _overrides = Parse(windowsCatalog);
        foreach (var key in _overrides.Keys)
        {
            _baseKeys[BaseKey(key)] = key;
        }
    }

    /// Languages both clients ship.
    public static readonly string[] Languages = { "pt-BR", "en" };

    /// Every key in any table, in no particular order.
    public IEnumerable<string> AllKeys =>
        _tables.Values.SelectMany(t => t.Keys).Concat(_overrides.Keys).Distinct();

    /// Every key a table declares.
    public IEnumerable<string> KeysOf(string table) =>
        table == Windows ? _overrides.Keys : _tables[table].Keys;

    /// The embedded catalogs: the mac tables, the Windows overrides and the list of mac-only keys,
    /// which are dropped from the mac tables.
    public static StringCatalog Embedded { get; } = LoadEmbedded();

    private static StringCatalog LoadEmbedded()
    {
        var mac = new Dictionary<string, string>();
        foreach (var name in new[] { Localizable, Painel, Core })
        {
            mac[name] = ReadResource($"strings.{name}.xcstrings");
        }
        return new StringCatalog(mac, ReadResource($"strings.{Windows}.xcstrings"),
                                 ParseKeyList(ReadResource("strings.mac-only.txt")));
    }

    /// One key per line, `#` starting a comment.
    public static IEnumerable<string> ParseKeyList(string text) =>
        text.Split('\n').Select(line => line.Split('#')[0].Trim()).Where(line => line.Length > 0);

    private static string ReadResource(string name)
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name)
            ?? throw new InvalidOperationException($"missing embedded catalog {name}");
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }

    /// The part of a key before its first space.
    private static string BaseKey(string key) => key.Split(' ')[0];

    /// The text a string carries in a language, or `null`. `table` is one of the constants above;
    /// `key` may be the base key of an entry. The Windows table wins over the named one.
    public LocalizedText? Find(string table, string key, string language)
    {
        // A key with no registered base is used as given, so full keys and unknown keys pass
        // straight through.
        if (_tables.GetValueOrDefault(table)?.ContainsKey(key) != true && !_overrides.ContainsKey(key))
            key = _baseKeys.GetValueOrDefault(key, key);
        // The override applies only when it carries the requested language; otherwise the named
        // table is consulted.
        if (_overrides.TryGetValue(key, out var over) && over.TryGetValue(language, out var text))
            return text;
        // An unknown table name gives null here, unlike KeysOf, which throws.
        return _tables.TryGetValue(table, out var catalog)
            && catalog.TryGetValue(key, out var locales)
                ? locales.GetValueOrDefault(language) : null;
    }

    /// Finds a key in whichever catalog holds it — the views know ids, not which file each came from.
    public LocalizedText? FindAnywhere(string key, string language)
    {
        foreach (var table in _tables.Keys)
        {
            // Each call already checks the Windows overrides first, so the final Windows lookup
            // only covers a table set with no mac tables.
            if (Find(table, key, language) is { } found)
            {
                return found;
            }
        }
        return Find(Windows, key, language);
    }

    private static Dictionary<string, Dictionary<string, LocalizedText>> Parse(string json)
    {
        using var document = JsonDocument.Parse(json);
        var strings = new Dictionary<string, Dictionary<string, LocalizedText>>();
        // A catalog without a "strings" object throws; an entry without localizations is kept with
        // no languages.
        foreach (var entry in document.RootElement.GetProperty("strings").EnumerateObject())
        {
            var locales = new Dictionary<string, LocalizedText>();
            if (entry.Value.TryGetProperty("localizations", out var localizations))
            {
                foreach (var locale in localizations.EnumerateObject())
                {
                    locales[locale.Name] = ReadText(locale.Value);
                }
            }
            strings[entry.Name] = locales;
        }
        return strings;
    }

    private static LocalizedText ReadText(JsonElement localization)
    {
        if (localization.TryGetProperty("stringUnit", out var unit))
        {
            // A plain string unit keeps its substitutions; plural-only text never has any.
            return new LocalizedText(Value(unit), null, ReadSubstitutions(localization));
        }
        // Otherwise the string varies by plural.
        var variations = new Dictionary<string, string>();
        foreach (var variation in localization.GetProperty("variations").GetProperty("plural").EnumerateObject())
        {
            variations[variation.Name] = Value(variation.Value.GetProperty("stringUnit"));
        }
        return new LocalizedText(null, variations, null);
    }

    /// The plural forms of each substitution variable in the format; `argNum` says which argument the
    /// variable reads, the first one by default.
    private static IReadOnlyDictionary<string, PluralSubstitution>? ReadSubstitutions(JsonElement localization)
    {
        if (!localization.TryGetProperty("substitutions", out var list))
        {
            return null;
        }
        var substitutions = new Dictionary<string, PluralSubstitution>();
        foreach (var item in list.EnumerateObject())
        {
            var forms = new Dictionary<string, string>();
            foreach (var variation in item.Value.GetProperty("variations").GetProperty("plural").EnumerateObject())
            {
                forms[variation.Name] = Value(variation.Value.GetProperty("stringUnit"));
            }
            // For example "argNum": 2 binds the variable to the second format argument; absent, it
            // reads the first.
            var argNum = item.Value.TryGetProperty("argNum", out var arg) ? arg.GetInt32() : 1;
            substitutions[item.Name] = new PluralSubstitution(argNum, forms);
        }
        return substitutions;
    }

    /// <summary>
    /// A JSON null value reads as an empty string.
    /// </summary>
    private static string Value(JsonElement unit) => unit.GetProperty("value").GetString() ?? "";
}
