using QuasaLor.App.Channels;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Components;

namespace QuasaLor.App.Shell;

/// <summary>Controls shared by the paywall forms, defined once.</summary>
internal static class LicenceParts {
	/// <summary>The toggle between the two price currencies, saved the moment it changes.</summary>
	public static SegmentedPicker CurrencyPicker(AppServices services, Action changed) {
		var picker = new SegmentedPicker(() => L10n.String("paywall.currency"), [
			new(() => L10n.Painel("currency.brl"), () => L10n.Painel("currency.brl.name")),
			new(() => L10n.Painel("currency.usd"), () => L10n.Painel("currency.usd.name"))], services.Settings.PriceCurrency == PriceCurrency.Usd ? 1 : 0);
		picker.SelectionChanged += index => {
			// The order matters: the setting is saved before changed() runs, so anything that
			// re-reads the currency already sees the new value.
			services.Settings.PriceCurrency = index == 0 ? PriceCurrency.Brl : PriceCurrency.Usd;
			services.SaveSettings();
			changed();
		};
		return picker;
	}
}
