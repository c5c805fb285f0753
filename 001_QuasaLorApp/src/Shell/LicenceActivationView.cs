using QuasaLor.App.Channels;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Media;
using Windows.UI;

namespace QuasaLor.App.Shell;

/// <summary>
/// One licence, one page — no tabs. <i>Activate</i> is the whole job, so it
/// leads full as a reward; buying is the secondary, a softer left-aligned
/// button underneath. Once active the right column <i>becomes a receipt</i>:
/// only the four channels, and <i>Return</i>.
/// </summary>
internal sealed class LicenceActivationView : PainelView
{
    private readonly Grid _surface;
    private readonly AppServices _services;
    private readonly LicenceKeyField _field = new(true);
    private readonly LicenceErrorLine _error = new();
    private readonly PainelButton _activate;
    private readonly ContentControl _outcome;
    private readonly System.Action _close;

    /// <summary>
    /// The page counts as active whenever the licence status holds a key. Nothing on the page
    /// caches this.
    /// </summary>
    private bool IsActive => _services.Licence.Status.HasKey;

    public Control First { get; }

    //
    // Construction
    //

    public LicenceActivationView(AppServices services, System.Action close)
    {
        _services = services;
        _close = close;
        _surface = new Grid
        {
            RowSpacing = 14,
            Padding = new Thickness(18, 40, 18, 18),
        };

        _surface.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _surface.RowDefinitions.Add(new RowDefinition());

        var bar = new Grid();
        bar.ColumnDefinitions.Add(new ColumnDefinition());
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        bar.Children.Add(new MonoLabel(
            () => L10n.String("license.topBar"),
            MonoTone.Muted,
            size: 12,
            trackingEm: 0.2)
        {
            VerticalAlignment = VerticalAlignment.Center,
        });
        var dismiss = new PainelButton(
            () => L10n.String("license.close"),
            close,
            KeyKind.Accent,
            KeySize.Regular,
            null,
            false);
        Grid.SetColumn(dismiss, 1);
        bar.Children.Add(dismiss);
        _surface.Children.Add(bar);

        var left = new StackPanel { Spacing = 20 };

        left.Children.Add(new MonoLabel(
            () => L10n.String("license.activate.eyebrow"),
            MonoTone.Muted,
            size: 12,
            trackingEm: 0.16));
        left.Children.Add(new PainelText(
            () => L10n.String("license.activate.headline"),
            30,
            MonoTone.Text,
            weight: FontWeights.SemiBold));

        left.Children.Add(_field);
        left.Children.Add(_error);

        _activate = new PainelButton(
            () => L10n.String(services.Licence.IsWorking ? "license.activating" : "license.activate"),
            Activate,
            KeyKind.Accent,
            KeySize.Regular,
            null,
            true)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            IsEnabled = false,
        };
        left.Children.Add(_activate);

        // The page is already at the bottom of the window here, so this line
        // sits where the eye rests (it is just under the button) — and the
        // button itself stays where it is, under the key it confirms.
        left.Children.Add(new PainelText(() => L10n.String("license.activate.moveMac"), 12, MonoTone.Muted));

        // Decided once, at construction. The purchase button is present only if no licence was
        // active when the page was built.
        if (!IsActive)
        {
            left.Children.Add(new PainelButton(
                () => L10n.String("license.buy"),
                () => LicenceText.OpenBuyPage(services.Licence, services.Settings.PriceCurrency),
                KeyKind.Accent,
                KeySize.Regular,
                null,
                false)
            {
                HorizontalAlignment = HorizontalAlignment.Left,
            });
        }

        // The button is enabled only while the field holds a key and no licence is active. An
        // empty field or an active licence keeps it off.
        _field.Changed += () => _activate.IsEnabled = _field.Key.Length > 0 && !IsActive;
        _field.Submitted += Activate;
        First = _field.Box;

        _outcome = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            // Same as `Slab`: it must not take Tab away from the field and
            // the <i>Activate</i> key, which are what the page is for.
            IsTabStop = false,
        };

        var columns = new TwoColumns
        {
            Children =
            {
                new Slab(left, () => P.Panel, null, 36),
                new Slab(_outcome, () => P.Deep, null, 36),
            },
        };

        var scroll = FillOrScroll.Make(columns);
        Grid.SetRow(scroll, 1);
        _surface.Children.Add(scroll);

        Content = _surface;

        // The right column is drawn once at construction and redrawn only after a successful
        // activation.
        DrawOutcome();

        // A dialog the framework is allowed to find: it names its key and is
        // modal, so Narrator reads it as the thing before the window behind it.
        AutomationProperties.SetIsDialog(this, true);
        // The name is read once here, not through a lambda like the labels.
        AutomationProperties.SetName(this, L10n.String("license.activate.section"));

        PainelFocus.CancelOnEscape(this, close);
        Refresh();
    }

    /// <summary>A key handed in from a link: filled in and activated once the page is loaded.</summary>
    public void TakeLink(string key)
    {
        // A link that arrives while a key is already active or an activation is running is
        // dropped, and the field is left as it is.
        if (IsActive || _services.Licence.IsWorking)
            return;

        _field.Fill(key);

        // Activation has to wait until the page is loaded, so that the announcement and the error
        // line have a live tree to land in.
        if (IsLoaded)
            Activate();
        else
            Loaded += ActivateOnce;

        return;

        void ActivateOnce(object sender, RoutedEventArgs e)
        {
            // Unhook before activating so a later Loaded, for example after the page is
            // re-parented, does not activate a second time.
            Loaded -= ActivateOnce;
            Activate();
        }
    }

    //
    // Activation
    //

    private async void Activate()
    {
        var licence = _services.Licence;

        // Enter in the field, the button and a link can all reach here, so this guard is what
        // stops a second activation while one is running or after the licence is active.
        if (_field.Key.Length == 0 || licence.IsWorking || IsActive)
            return;

        // Clear any earlier failure before retrying, so an old message never sits beside a new
        // attempt.
        _error.Show(null);

        // Refresh right after starting the call so the label picks up IsWorking and reads
        // "activating" while it runs; the second Refresh after the await restores the normal
        // label.
        var pending = licence.ActivateAsync(_field.Key);
        _activate.Refresh();
        var outcome = await pending;
        _activate.Refresh();

        if (!outcome.Succeeded)
        {
            _error.Show(LicenceText.Failure(outcome));
            return;
        }

        PainelA11y.Announce(
            this,
            L10n.String("license.activated.announce"),
            highPriority: false);

        // Disabled explicitly as well, because Changed only fires on edits and the button would
        // otherwise stay lit after success.
        _activate.IsEnabled = false;
        DrawOutcome();
    }

    //
    // The receipt / the holding note
    //

    private void DrawOutcome()
    {
        // Read once so every lambda below, which L10n may re-run later, describes the same state
        // the panel was built for.
        var active = IsActive;
        var panel = new StackPanel { Spacing = 22 };

        panel.Children.Add(new MonoLabel(
            () => L10n.String(active ? "license.done.status" : "license.pending.status"),
            active ? MonoTone.Text : MonoTone.Muted,
            size: 12,
            trackingEm: 0.16));

        panel.Children.Add(active
            ? new Headline(
                    [
                        "license.done.headline1",
                        "license.done.headline2",
                        "license.done.headline3",
                    ],
                    54,
                    null,
                    AutomationHeadingLevel.Level1)
            : new Headline(
                    [
                        "license.pending.headline1",
                        "license.pending.headline2",
                    ],
                    46,
                    () => P.Muted,
                    AutomationHeadingLevel.Level1));
        panel.Children.Add(new PainelText(
            () => L10n.String(active ? "license.done.body" : "license.pending.body"),
            16,
            active ? MonoTone.Text : MonoTone.Muted));

        // What activation actually changed, one per channel. An unlit
        // channel stays in shape so the grid never reflows.
        panel.Children.Add(new ChannelLights(active));

        // Activation is the whole job, so it ends with a way onwards — and
        // leads full while it is the only thing left to press.
        if (active)
        {
            var go = new PainelButton(
                () => L10n.String("license.done.go"),
                _close,
                KeyKind.Accent,
                KeySize.Regular,
                null,
                true) { HorizontalAlignment = HorizontalAlignment.Stretch };
            panel.Children.Add(go);
            // Focus can only be moved once the button is in the live tree. Keyboard focus state
            // lets the focus ring show it as the next key to press.
            go.Loaded += (_, _) => go.Focus(FocusState.Keyboard);
        }

        _outcome.Content = panel;
    }

    public override void Refresh()
    {
        _surface.Background = PainelBrushes.Brush(P.Bg);
    }
}

/// <summary>
/// The four channels and where each currently stands, read to a screen
/// reader as a single row.
/// </summary>
internal sealed class ChannelLights : ContentControl
{
    public ChannelLights(bool lit)
    {
        var grid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        for (var i = 0; i < 4; i++)
            grid.ColumnDefinitions.Add(new ColumnDefinition());
        for (var i = 0; i < 3; i++)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var index = 0;
        foreach (var channel in ChannelInfo.All)
        {
            var cell = new Grid();
            cell.ColumnDefinitions.Add(new ColumnDefinition());
            cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Silenced, along with the dot, so the screen reader hears the single summary from
            // SpokenRow rather than every cell.
            cell.Children.Add(new MonoLabel(
                    () => ChannelInfo.Number(channel) + " " + ChannelInfo.ShortLabel(channel),
                    lit ? MonoTone.Text : MonoTone.Muted,
                    size: 10,
                    trackingEm: 0)
                .Silent());

            var dot = new PainelText(
                    () => "●",
                    10,
                    lit ? MonoTone.Text : MonoTone.Muted,
                    PainelFonts.Mono)
                .Silent();
            Grid.SetColumn(dot, 1);
            cell.Children.Add(dot);

            // Four cells to a row. For example, index 5 lands in column 1 of row 1. The three auto
            // rows leave room for up to twelve entries.
            Grid.SetColumn(cell, index % 4);
            Grid.SetRow(cell, index / 4);
            grid.Children.Add(cell);
            index++;
        }

        // The whole grid is spoken as one Text element whose value says whether the channels are
        // lit or off.
        Content = SpokenRow.Make(
            grid,
            () => L10n.String("license.channels.label"),
            AutomationControlType.Text,
            () => L10n.String(lit ? "license.channels.lit" : "license.channels.off"));
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        // This control is decoration and must not hold a Tab stop between the field and the
        // buttons.
        IsTabStop = false;
    }
}
