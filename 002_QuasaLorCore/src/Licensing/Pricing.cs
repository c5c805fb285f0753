using System.Globalization;

namespace QuasaLor.Core.Licensing;

/// <summary>The one lifetime tier; one definition every catalogue is checked against.</summary>
public static class Pricing
{
    /// <summary>Days the trial stays open.</summary>
    public const int TrialDays = 7;

    /// <summary>The price of the one lifetime tier.</summary>
    public static decimal Lifetime(PriceCurrency currency) =>
        currency switch
        {
            PriceCurrency.Brl => 34.90m,
            _ => 9.99m,
        };

    /// <summary>
    /// The currency a country pays in: Brazil in BRL, everywhere else USD.
    /// </summary>
    public static PriceCurrency Preferred(string? region) => region == "BR" ? PriceCurrency.Brl : PriceCurrency.Usd;

    /// <summary>
    /// The price's whole part and cents, as a pair.
    /// </summary>
    public static (string Whole, string Cents) Parts(PriceCurrency currency)
    {
        // "F2" with the invariant culture always gives one '.' and exactly two decimals, so both
        // indexes exist: 34.90 splits into "34" and "90".
        var parts = Lifetime(currency).ToString("F2", CultureInfo.InvariantCulture).Split('.');
        return (parts[0], parts[1]);
    }

    /// <summary>
    /// The price with its symbol, a non-breaking space and the decimal comma where the currency
    /// uses one.
    /// </summary>
    public static string Formatted(PriceCurrency currency, string symbol)
    {
        var parts = Parts(currency);
        // The separator is fixed per currency rather than taken from a culture, giving "R$ 34,90"
        // or "$ 9.99" with a non-breaking space.
        return $"{symbol}\u00a0{parts.Whole}{(currency == PriceCurrency.Brl ? ',' : '.')}{parts.Cents}";
    }

    /// <summary>
    /// The price the way it is read aloud: the grouped digits in the given culture, after the symbol.
    /// </summary>
    public static string Spoken(PriceCurrency currency, string symbol, CultureInfo culture) =>
        symbol + " " + Lifetime(currency).ToString("N2", culture);
}

/// <summary>The currencies prices are shown in; stored by name in the settings.</summary>
public enum PriceCurrency
{
    Usd,
    Brl,
}
