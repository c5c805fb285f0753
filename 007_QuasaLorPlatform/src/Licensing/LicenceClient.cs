/*
 * Carries the activation, deactivation and trial requests to the licensing portal and turns each
 * reply into a LicenceCall. All three requests go through PostAsync. It posts a JSON body to the
 * base plus a path and sends the body's locale as Accept-Language. It then classifies the reply as
 * a success, a refusal carrying the server's message, a Transport failure or a BadAnswer. The HTTP
 * status is never consulted, so only the reply body decides. BaseUrl chooses the base before
 * construction, and BuyPage only builds a link without sending anything.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using QuasaLor.Core.Licensing;

namespace QuasaLor.Platform.Licensing;

/// <summary>
/// The activation conversation, spoken over HTTPS.
/// </summary>
public sealed class LicenceClient : ILicenceClient
{
    /// <summary>
    /// Where the licensing portal that issues these receipts lives (production).
    /// The running app can point elsewhere (staging or a local portal) without a rebuild through <see cref="OverrideVariable"/>.
    /// </summary>
    public static readonly Uri ProductionBase = new("https://ls.licensing.example/clean");

    /// <summary>
    /// The class only names the variable and never reads it; BaseUrl is handed its value.
    /// </summary>
    public const string OverrideVariable = "QUASALOR_ACTIVATION_URL";

    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    private readonly Uri _base;
    /// <summary>
    /// This is a function rather than a string, so every request and BuyPage use the locale current
    /// at that moment, not the one at construction.
    /// </summary>
    private readonly Func<string> _locale;
    private readonly string _version;
    private readonly string _machineName;
    private readonly HttpClient _http;

    public LicenceClient(Uri baseUrl, Func<string> locale, string version, string machineName, HttpMessageHandler? handler = null)
    {
        _base = baseUrl;
        _locale = locale;
        _version = version;
        _machineName = machineName;
        // When a handler is given, every request goes through it instead of the default network
        // stack.
        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        _http.Timeout = Timeout;
    }

    /// <summary>The base the override variable names, when it names an http(s) one – anything else keeps production.</summary>
    public static Uri BaseUrl(string? overrideUrl)
        => Uri.TryCreate(overrideUrl, UriKind.Absolute, out var parsed)
           && parsed.Scheme is "http" or "https"
            ? parsed
            : ProductionBase;

    /// <summary>
    /// A reply counts as a success only when SignedReceipt.FromJson yields a value from its receipt
    /// member.
    /// </summary>
    public Task<LicenceCall<SignedReceipt>> ActivateAsync(string key, string machine)
        => PostAsync("activate", new JsonObject
        {
            ["key"] = key,
            ["machine"] = machine,
            ["machineName"] = _machineName,
            ["version"] = _version,
            ["locale"] = _locale(),
        }, answer => SignedReceipt.FromJson(answer["receipt"]));

    public async Task<LicenceCall<bool>> DeactivateAsync(LicenceReceipt receipt)
    {
        // The result is boxed as object because PostAsync accepts only reference types. Its read
        // yields true only for a released member that is the JSON boolean true. false, a string or
        // a missing member gives null, so the reply is classed by its error member instead.
        var call = await PostAsync<object>("deactivate", new JsonObject
        {
            ["key"] = receipt.Key,
            ["instance"] = receipt.Instance,
            ["locale"] = _locale(),
        }, answer => answer["released"] is JsonValue value && value.TryGetValue(out bool released) && released ? (object?)true : null);

        // The boxed true is dropped and the outcome is carried by Succeeded alone.
        return new(call.Succeeded, call.Failure, call.Refusal);
    }

    public Task<LicenceCall<SignedTrialPass>> TrialPassAsync(string machine)
        => PostAsync("trial", new JsonObject
        {
            ["machine"] = machine,
            ["version"] = _version,
            ["locale"] = _locale(),
        }, answer => SignedTrialPass.FromJson(answer["trial"]));

    /// <summary>The page a ran-out trial is sent to, labelled for the visitor's language and currency.</summary>
    public Uri BuyPage(PriceCurrency currency)
    {
        var locale = _locale();
        var portuguese = locale.StartsWith("pt", StringComparison.OrdinalIgnoreCase);

        // For example, locale pt-BR with Brl gives comprar?currency=BRL&locale=pt-BR&app=1. Every
        // currency other than Brl is labelled USD.
        return new(Route(portuguese ? "comprar" : "buy")
            + $"?currency={(currency == PriceCurrency.Brl ? "BRL" : "USD")}&locale={Uri.EscapeDataString(locale)}&app=1");
    }

    /// <summary>
    /// The trailing slash is trimmed, so a base with or without one gives exactly one slash before
    /// the path.
    /// </summary>
    private string Route(string path) => _base.AbsoluteUri.TrimEnd('/') + "/" + path;

    private async Task<LicenceCall<T>> PostAsync<T>(string path, JsonObject body, Func<JsonObject, T?> read) where T : class
    {
        string text;

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, Route(path));
            request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
            
            // Every body built here carries a locale member, and this header repeats it.
            request.Headers.TryAddWithoutValidation("Accept-Language", body["locale"]?.GetValue<string>());

            using var response = await _http.SendAsync(request);
            text = await response.Content.ReadAsStringAsync();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or IOException)
        {
            // Network failures and the 20-second timeout both surface as Transport.
            return new(null, LicenceCallFailure.Transport);
        }

        // Unparsable text or an ArgumentException while reading ends at BadAnswer rather than
        // escaping.
        try
        {
            // A reply that parses to an array or a bare value is not an object and falls through
            // to BadAnswer.
            if (JsonNode.Parse(text) is JsonObject answered)
            {
                // read runs before the error member is checked, so a reply carrying both a usable
                // payload and an error counts as a success.
                if (read(answered) is { } result)
                {
                    return new(result);
                }

                // An empty error message is not a refusal and falls through to BadAnswer.
                if (answered["error"] is JsonValue note && note.TryGetValue(out string? message) && message.Length > 0)
                {
                    return new(null, LicenceCallFailure.Refused, message);
                }
            }
        }
        catch (Exception e) when (e is JsonException or ArgumentException)
        {
        }

        return new(null, LicenceCallFailure.BadAnswer);
    }
}
