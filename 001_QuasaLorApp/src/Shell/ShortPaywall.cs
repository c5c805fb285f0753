/*
 * Builds the compact paywall card: a trial notice and currency choice, a headline and body chosen
 * by the paywall reason, the price, a buy button, a collapsed licence-key row, and have-key and
 * not-now actions. Buying or pressing the have-key button expands the key row and focuses the
 * field. The field's Changed and Submitted events drive the Activate button and the Activate
 * method. Activate calls the licence service, then either hands control to the done callback or
 * shows the failure in the error line. Escape and the not-now button both call close.
 */
using QuasaLor.App.Channels;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.App.Shell;

/// <summary>
/// The in-app paywall: the price, a buy button and an in-place licence-key entry.
/// </summary>
/// <remarks>
/// "Enter a licence key" expands the form in place, below the heading.
/// </remarks>
internal sealed class ShortPaywall : PainelView {
	readonly Border _card;
	readonly AppServices _services;
	readonly LicenceKeyField _field;
	readonly LicenceErrorLine _error;
	readonly PainelButton _activate;
	readonly StackPanel _entry;
	readonly Action _done;
	readonly PaywallReason _reason;

	/// <summary>The control to take focus: buying is what the dialog is about.</summary>
	public Control First { get; }

	/// <summary>
	/// close serves the not-now button and Escape; done runs only after a successful activation.
	/// </summary>
	public ShortPaywall(PaywallReason reason, AppServices services, Action close, Action done, Action fullActivation) {
		_card = new() { BorderThickness = new(1), CornerRadius = new(18), Padding = new(30), MaxWidth = 640 };
		_field = new(false);
		_error = new LicenceErrorLine();
		_entry = new StackPanel { Spacing = 8, Visibility = Visibility.Collapsed };
		_reason = reason;
		_services = services;
		_done = done;

		// The reason's lower-cased name becomes the suffix of several localization keys;
		// PaywallReason.Buy gives "buy", so the headline key is paywall.short.headline.buy.
		var name = reason.ToString().ToLowerInvariant();
		var stack = new StackPanel { Spacing = 18 };

		// The top row: the trial notice, and the currency choice.
		var top = new Grid { ColumnSpacing = 12 };
		top.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
		top.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
		// days is null unless the status is a trial, and it is read once here, so the notice does
		// not follow status changes made while this card is open.
		var days = (services.Licence.Status as LicenceStatus.Trial)?.DaysLeft;
		// The days-left notice appears only for the Buy reason with at least one day left; every
		// other case uses the trial-over string.
		top.Children.Add(new MonoLabel(() => reason == PaywallReason.Buy && days is > 0
			? L10n.String("paywall.short.trialLeft %lld", days!.Value)
			: L10n.String("paywall.trialOver %lld", 7), MonoTone.Warn, 12, 0.16));
		var price = new LicencePrice(() => services.Settings.PriceCurrency, 56, 22);
		// Changing currency saves the setting and calls price.Update, whose delegates read
		// services.Settings.PriceCurrency again, so the price redraws in the new currency.
		var currency = LicenceParts.CurrencyPicker(services, price.Update);
		Grid.SetColumn(currency, 1);
		top.Children.Add(currency);
		stack.Children.Add(top);

		stack.Children.Add(new PainelText(() => L10n.String("paywall.short.headline." + name), 28, MonoTone.Accent, weight: FontWeights.SemiBold, wraps: true, heading: true));
		stack.Children.Add(new PainelText(() => L10n.String("paywall.short.body." + name), 14, wraps: true));

		// The price beside what it buys.
		var priceRow = new Grid { ColumnSpacing = 16, Padding = new(0, 6, 0, 6) };
		priceRow.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
		priceRow.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
		var terms = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
		terms.Children.Add(new MonoLabel(() => L10n.String("paywall.lifetime"), size: 11, trackingEm: 0.16));
		terms.Children.Add(new PainelText(() => L10n.String("paywall.oneTime"), 13, MonoTone.Accent, wraps: true));
		priceRow.Children.Add(terms);
		Grid.SetColumn(price, 1);
		priceRow.Children.Add(price);
		stack.Children.Add(priceRow);

		// Buying opens the store page and expands the key entry below, ready for the key.
		var unlock = new PainelButton(() => L10n.String("paywall.short.unlock." + name), () => {
			// The buy page opens in whichever currency is selected at the moment of the click.
			LicenceText.OpenBuyPage(services.Licence, services.Settings.PriceCurrency);
			OpenEntry();
		}, KeyKind.Accent, KeySize.Large, null, true) { HorizontalAlignment = HorizontalAlignment.Stretch };
		AutomationProperties.SetHelpText(unlock, L10n.String("paywall.buy.hint"));
		// Stored in First so the host can give the buy button the first focus.
		First = unlock;
		stack.Children.Add(First);

		var have = new Grid { ColumnSpacing = 8 };
		have.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
		have.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
		have.Children.Add(_field);
		// The label depends on IsWorking, which is why Activate refreshes the button before and
		// after the await.
		_activate = new PainelButton(() => L10n.String(services.Licence.IsWorking ? "license.activating" : "license.activate"), Activate, KeyKind.Raised) {
			IsEnabled = false
		};
		Grid.SetColumn(_activate, 1);
		have.Children.Add(_activate);
		_entry.Children.Add(have);
		_entry.Children.Add(_error);
		stack.Children.Add(_entry);

		// Any non-empty text enables the button, and clearing the field disables it again.
		_field.Changed += () => _activate.IsEnabled = _field.Key.Length > 0;
		// Enter reaches Activate without going through the button, so Activate repeats the
		// empty-key and busy checks itself.
		_field.Submitted += Activate;

		var actions = new Grid();
		actions.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
		actions.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
		var entry = new PainelButton(() => L10n.String("paywall.haveKey"), OpenEntry) { HorizontalAlignment = HorizontalAlignment.Left };
		actions.Children.Add(entry);
		var later = new PainelButton(() => L10n.String("paywall.notNow"), close);
		Grid.SetColumn(later, 1);
		actions.Children.Add(later);
		stack.Children.Add(actions);

		_card.Child = stack;
		Content = FillOrScroll.Make(_card);
		AutomationProperties.SetIsDialog(this, true);
		AutomationProperties.SetName(this, L10n.String("paywall.short.dialog." + name));
		PainelFocus.CancelOnEscape(this, close);
		Refresh();
	}

	/// <summary>Expands the licence-key entry and puts focus in the field.</summary>
	void OpenEntry() {
		// Calling this while the row is already open only moves focus back to the field.
		_entry.Visibility = Visibility.Visible;
		_field.Box.Focus(FocusState.Programmatic);
	}

	/// <summary>
	/// The guard also blocks a second activation while one is pending, because Enter can still fire
	/// then. The error line is cleared before the call, so an old failure never stays beside a new
	/// attempt. On success the activation is announced and done runs. Otherwise LicenceText.Failure
	/// turns the outcome into the message shown in the error line.
	/// </summary>
	async void Activate() {
		var licence = _services.Licence;
		if (_field.Key.Length == 0 || licence.IsWorking) return;
		_error.Show(null);
		var pending = licence.ActivateAsync(_field.Key);
		_activate.Refresh();
		var outcome = await pending;
		_activate.Refresh();
		if (outcome.Succeeded) {
			PainelA11y.Announce(this, L10n.String("license.activated.announce"));
			_done();
		} else
			_error.Show(LicenceText.Failure(outcome));
	}

	/// <summary>
	/// Only the card's background and border are set here.
	/// </summary>
	public override void Refresh() {
		_card.Background = PainelBrushes.Brush(P.Panel);
		_card.BorderBrush = PainelBrushes.Brush(P.Border);
	}
}
