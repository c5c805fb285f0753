/*
 * Builds the paywall shown once the trial is over, as a top bar over a two-column body. The left
 * column recaps the trial and any space already freed. The right column offers a licence with a
 * price, a currency picker, a list of perks, a buy button and a button to keep scanning. The
 * caller passes in the activate and close callbacks. Changing the currency re-renders the price
 * and the buy button through captured closures.
 */
using QuasaLor.App.Channels;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Shell;

/// After the trial: the copy stops talking about a trial that is still running, and
/// when the app has already freed space, it says how much.
sealed class EndOfTrialPaywall : PainelView
{
    /// <summary>
    /// Root grid: row 0 holds the top bar and row 1 holds the two-column content; Refresh repaints
    /// its background.
    /// </summary>
    readonly Grid _surface;

    /// <summary>
    /// The activate callback runs from the top-bar button and after the buy page opens; the close
    /// callback runs from the keep-scanning button and from Escape.
    /// </summary>
    public EndOfTrialPaywall(AppServices services, Action activate, Action close)
    {
        _surface = new Grid { RowSpacing = 14, Padding = new Thickness(18, 40, 18, 18) };
        _surface.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _surface.RowDefinitions.Add(new RowDefinition());

        // The label column stretches, and the auto-width second column pins the activate button to
        // the right.
        Grid top = new() { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } } };
        top.Children.Add(new MonoLabel(() => L10n.String("license.topBar"), MonoTone.Accent, 12, 0.2) { VerticalAlignment = VerticalAlignment.Center });
        PainelButton keep = new(() => L10n.String("onboarding.activate"), activate);
        Grid.SetColumn(keep, 1);
        top.Children.Add(keep);
        _surface.Children.Add(top);

        StackPanel panel = new() { Spacing = 22 };
        panel.Children.Add(new MonoLabel(() => L10n.String("paywall.trialOver %lld", 7), MonoTone.Text, 12, 0.16));
        panel.Children.Add(LedMeter.Trial(0, 7, MeterTint.Accent, thickness: 16, spacing: 6));
        panel.Children.Add(new Headline(["paywall.end.headline1", "paywall.end.headline2", "paywall.end.headline3"], 54, () => P.Text, AutomationHeadingLevel.Level1));

        // The total is read once here and captured by the closure below, so the recap does not
        // follow later ledger changes; a total of zero or less shows the scan-free text instead.
        long freed = services.Ledger.Total;
        if (freed > 0)
        {
            panel.Children.Add(new MonoLabel(() => L10n.String("paywall.end.recap %lld", 7), MonoTone.Accent, 11, 0.16));
            StackPanel recap = new() { Spacing = 6 };
            recap.Children.Add(LedNumber.Bytes(() => freed, 28, null, null, null, () => L10n.String("paywall.end.recap.freed")));
            recap.Children.Add(new PainelText(() => L10n.String("paywall.end.recap.freed"), 13).Silent());
            panel.Children.Add(recap);
        }
        else
        {
            panel.Children.Add(new PainelText(() => L10n.String("paywall.end.scanFree"), 14));
        }

        StackPanel offer = new() { Spacing = 16 };
        Grid head = new() { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } }, ColumnSpacing = 12 };
        head.Children.Add(new MonoLabel(() => L10n.String("paywall.end.licenseHeader"), MonoTone.Accent, 12, 0.16));
        LicencePrice price = new(() => services.Settings.PriceCurrency, size: 92, symbolSize: 30);
        // Declared before the picker so its callback can reach the button, which is only assigned
        // further down; the null-conditional call skips a callback that fires before then.
        PainelButton unlock = null!;
        // On a currency change, the price re-reads PriceCurrency and the buy button refreshes its
        // label.
        var currency = LicenceParts.CurrencyPicker(services, () => { price!.Update(); unlock?.Refresh(); });
        Grid.SetColumn(currency, 1);
        head.Children.Add(currency);
        offer.Children.Add(head);

        offer.Children.Add(new Headline(["paywall.end.once1", "paywall.end.once2"], 36, () => P.Text, AutomationHeadingLevel.None));
        // With DownOnly, the Viewbox shrinks the large price to fit narrow widths but never
        // enlarges it.
        offer.Children.Add(new Microsoft.UI.Xaml.Controls.Viewbox { Child = price, StretchDirection = Microsoft.UI.Xaml.Controls.StretchDirection.DownOnly, HorizontalAlignment = HorizontalAlignment.Left });
        offer.Children.Add(new PainelText(() => L10n.String("paywall.end.forThisMac"), 14, MonoTone.Accent));

        string[] perks = ["paywall.perk.cleanups", "paywall.perk.uninstaller", "paywall.perk.updater", "paywall.perk.menuBar", "paywall.perk.updates", "paywall.perk.transfer"];
        for (int i = 0; i < perks.Length; i++)
        {
            // Each lambda captures its own key from this copy; a lambda reading perks[i] would see
            // the shared i, which is 6 once the loop ends, and that is out of range.
            string perk = perks[i];
            Grid row = new() { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() }, ColumnSpacing = 8 };
            row.Children.Add(new PainelText(() => "●", 13, MonoTone.Faint, PainelFonts.Mono).Silent());
            PainelText p = new(() => L10n.String(perk), 13, MonoTone.Muted);
            Grid.SetColumn(p, 1);
            row.Children.Add(p);
            offer.Children.Add(row);
        }

        // The visible and spoken labels are both formatted from the current currency each time
        // they are evaluated; clicking opens the buy page first, then calls activate.
        unlock = new PainelButton(
            () => L10n.String("paywall.end.unlock %@", LicenceText.Price(services.Settings.PriceCurrency)),
            () => { LicenceText.OpenBuyPage(services.Licence, services.Settings.PriceCurrency); activate(); },
            KeyKind.Accent, KeySize.Large)
        { HorizontalAlignment = HorizontalAlignment.Stretch, Spoken = () => L10n.String("paywall.end.unlock %@", LicenceText.SpokenPrice(services.Settings.PriceCurrency)) };
        // The help text is resolved once here, unlike the labels, which are re-read through
        // lambdas.
        AutomationProperties.SetHelpText(unlock, L10n.String("paywall.buy.hint"));
        First = unlock;
        offer.Children.Add(unlock);

        Grid payment = new() { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } }, ColumnSpacing = 12 };
        // Only Brl selects the BRL payment text; any other currency uses the USD key.
        PainelText method = new(() => L10n.String(services.Settings.PriceCurrency == PriceCurrency.Brl ? "paywall.payment.brl" : "paywall.payment.usd"), 12, MonoTone.Muted) { VerticalAlignment = VerticalAlignment.Center };
        payment.Children.Add(method);
        PainelButton keepScanning = new(() => L10n.String("paywall.end.keepScanning"), close);
        Grid.SetColumn(keepScanning, 1);
        payment.Children.Add(keepScanning);
        offer.Children.Add(payment);

        // Both slabs go into one TwoColumns, placed in the surface's second row below the top bar.
        var scroll = FillOrScroll.Make(new TwoColumns
        {
            Children = { new Slab(panel, () => P.Deep, padding: 32), new Slab(offer, () => P.Panel, () => P.Accent, 28) },
        });
        Grid.SetRow(scroll, 1);
        _surface.Children.Add(scroll);
        Content = _surface;

        // The view is exposed as a dialog named with the same trial-over string as the label
        // above, and Escape routes to close.
        AutomationProperties.SetIsDialog(this, true);
        AutomationProperties.SetName(this, L10n.String("paywall.trialOver %lld", 7));
        PainelFocus.CancelOnEscape(this, close);
        // The announcement is made on every Loaded event, not just the first.
        Loaded += (_, _) => PainelA11y.Announce(this, L10n.String("paywall.end.announce", 7));
        Refresh();
    }

    public Control First { get; }

    /// <summary>
    /// Only the background needs repainting here, because the text children read their strings
    /// through lambdas.
    /// </summary>
    public override void Refresh() => _surface.Background = PainelBrushes.Brush(P.Bg);
}
