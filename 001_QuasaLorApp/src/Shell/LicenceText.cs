using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using System.Globalization;
using Windows.System;

namespace QuasaLor.App.Shell;

/// Wording for the licence screens, from the sentence that
/// already exists everywhere else rather than from the
/// server's own paragraph: a sentence named nowhere in `L10n` is
/// a sentence nobody signed. The server's message still wins for
/// a refusal, where it is the more specific one.
internal static class LicenceText
{
    /// <summary>
    /// Failures the switch does not list fall back to the generic bad-answer wording. The server's
    /// own message is used only for Refused.
    /// </summary>
    public static string Failure(LicenceOutcome outcome) =>
        outcome.Failure switch
        {
            LicenceFailure.Refused => outcome.ServerMessage ?? L10n.String("license.error.badAnswer"),
            LicenceFailure.KeyShape => L10n.String("license.error.keyShape"),
            LicenceFailure.Busy => L10n.String("license.error.busy"),
            LicenceFailure.NotActivated => L10n.String("license.error.notActivated"),
            LicenceFailure.TrialOver => L10n.String("license.error.trialOver"),
            LicenceFailure.ReceiptInvalid => L10n.String("license.error.receiptInvalid"),
            LicenceFailure.Offline => L10n.String("license.error.offline"),
            _ => L10n.String("license.error.badAnswer"),
        };

    /// The money sign for the currency - the same one
    /// `Pricing.Formatted` draws with, so the sign the screen shows
    /// and the sign the sentence says are never two values.
    public static string Symbol(PriceCurrency currency) =>
        L10n.Painel(currency == PriceCurrency.Brl ? "currency.brl" : "currency.usd");

    /// The amount beside its sign - what the balance shows on the
    /// screen and what the buy button says.
    public static string Price(PriceCurrency currency) => Pricing.Formatted(currency, Symbol(currency));

    /// The full sentence a screen reader announces for the same
    /// amount, in this machine's own culture.
    public static string SpokenPrice(PriceCurrency currency) =>
        Pricing.Spoken(currency, Symbol(currency), CultureInfo.CurrentCulture);

    /// The one action both screens run to open the buy page.
    public static void OpenBuyPage(LicenceController licence, PriceCurrency currency) =>
        Launcher.LaunchUriAsync(licence.BuyPage(currency));
}
