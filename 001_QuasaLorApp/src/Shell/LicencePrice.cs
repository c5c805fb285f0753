/*
 * Lays out a price as a currency symbol beside a LedNumber, with both parts taking their values
 * from the currency delegate. Those values are read again whenever the parts refresh, so calling
 * Update after the currency changes shows the new symbol and amount.
 */
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.App.Shell;

/// <summary>
/// The price as a currency mark and a number, set apart.
/// </summary>
internal sealed class LicencePrice : StackPanel {
	readonly PainelText _symbol;
	readonly PainelView _number;

	public LicencePrice(Func<PriceCurrency> currency, double size, double symbolSize) {
		Orientation = Orientation.Horizontal;
		Spacing = 8;
		_symbol = new PainelText(() => LicenceText.Symbol(currency()), symbolSize, MonoTone.Accent, PainelFonts.Doto, FontWeights.Black).Silent();
		_symbol.VerticalAlignment = VerticalAlignment.Bottom;
		// The bottom margin lifts the symbol by an eighth of the number size; at size 56 that is
		// 7.
		_symbol.Margin = new(0, 0, 0, size / 8);
		_number = LedNumber.Parts(() => {
			var (whole, cents) = Pricing.Parts(currency());
			// Pricing.Parts splits the amount into whole and cents, LicenceText.SpokenPrice
			// supplies the spoken form, and the third slot is left null.
			return (whole, cents, null, LicenceText.SpokenPrice(currency()));
		}, size, label: () => L10n.String("license.price.label"));
		Children.Add(_symbol);
		Children.Add(_number);
	}

	/// <summary>Shades both parts again after a theme change.</summary>
	public void Update() {
		_symbol.Refresh();
		_number.Refresh();
	}
}
