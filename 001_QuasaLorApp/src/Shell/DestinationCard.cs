using System.Globalization;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;
using QuasaLor.App.Channels;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;

namespace QuasaLor.App.Shell;

/// <summary>One choice of where removed files go: the trash, or deleted outright. The whole card selects.</summary>
internal sealed class DestinationCard : Pressable
{
    private readonly RemovalMode _mode;
    private readonly AppServices _services;
    private readonly Border _border;
    private readonly TextBlock _name;
    private readonly Ellipse _led;
    private readonly GlowLayer _glow;
    private readonly TextBlock _detail;
    private readonly MonoLabel? _recommended;

    /// <summary>
    /// A card is chosen when both the service destination and this card's mode are Trash, or when
    /// neither is, so every non-Trash mode pairs with every non-Trash destination.
    /// </summary>
    private bool Chosen => (_services.Destination == CleanDestination.Trash) == (_mode == RemovalMode.Recycle);

    private string NameKey => _mode == RemovalMode.Recycle ? "onboarding.preferences.trash" : "onboarding.preferences.delete";
    private string DetailKey => NameKey + ".detail";

    public DestinationCard(RemovalMode mode, AppServices services)
        : base(activates: true)
    {
        _mode = mode;
        _services = services;
        // The light sits in the top-right corner, so the name keeps clear of it.
        _name = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 24, 0) };
        _led = new Ellipse { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        _glow = new GlowLayer(_led) { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        _detail = new TextBlock { TextWrapping = TextWrapping.Wrap };
        // Only the trash is recommended: what it takes can still be put back. The peer already says
        // so in the card's name, so the label itself stays silent.
        _recommended = mode == RemovalMode.Recycle
            ? new MonoLabel(() => L10n.String("onboarding.preferences.recommended"), MonoTone.Accent, 10, 0.16).Silent()
            : null;

        var head = new Grid { Children = { _name.Decoration(), _glow.Decoration(), _led.Decoration() } };
        var copy = new StackPanel { Spacing = 8, VerticalAlignment = VerticalAlignment.Bottom };
        if (_recommended is not null)
        {
            copy.Children.Add(_recommended);
        }
        copy.Children.Add(_detail.Decoration());

        // The second row takes the rest of the height, so the detail sits at the bottom of a card
        // stretched beside the other one.
        var column = new Grid { RowSpacing = 12 };
        column.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        column.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(copy, 1);
        column.Children.Add(head);
        column.Children.Add(copy);
        _border = new Border { CornerRadius = new CornerRadius(16), Child = column };
        Content = _border;

        // Choosing either card changes what both show, so each follows the choice while it is on
        // screen.
        Loaded += (_, _) => services.RemovalChanged += Refresh;
        Unloaded += (_, _) => services.RemovalChanged -= Refresh;
        Refresh();
    }

    protected override void Activate()
    {
        // The service state changes first; Chosen reads it, so the selection event reports the new
        // state.
        _services.SetRemoval(_mode);
        (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.SelectionChanged();
    }

    public override void Refresh()
    {
        var chosen = Chosen;
        _border.Padding = new Thickness(PainelContext.Metric(18));
        _border.MinHeight = PainelContext.Metric(180);
        _border.Background = PainelBrushes.Brush(chosen ? P.LedOff : P.Bg);
        // A chosen card keeps the accent border even while hovered; hover only lightens an
        // unchosen one.
        _border.BorderBrush = PainelBrushes.Brush(chosen ? P.Accent : Hovered ? P.Faint : P.Border);
        _border.BorderThickness = new Thickness(chosen ? 1.5 : 1);
        PainelFonts.Set(_name, PainelFonts.Doto, 30, FontWeights.Black);
        // Uppercasing uses the current culture so the heading follows the user's language rules.
        _name.Text = L10n.String(NameKey).ToUpper(CultureInfo.CurrentCulture);
        _name.Foreground = PainelBrushes.Brush(P.Text);
        _led.Width = _led.Height = _glow.Width = _glow.Height = PainelContext.Metric(12);
        _led.Fill = PainelBrushes.Brush(chosen ? P.Accent : P.Unlit);
        _glow.Set(P.Accent, 5, chosen ? 0.9 : 0);
        PainelFonts.Set(_detail, PainelFonts.Inter, 14, null);
        _detail.Text = L10n.String(DetailKey);
        _detail.Foreground = PainelBrushes.Brush(chosen ? P.Text : P.Muted);
        RefreshFocus(16);
    }

    /// <summary>
    /// Exposed as a radio button, so assistive tools treat the cards as one choice; Select goes
    /// through Activate, the same path as a press.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() =>
        new PainelPeer(this, "DestinationCard", AutomationControlType.RadioButton,
            () => _recommended == null ? L10n.String(NameKey) : L10n.String(NameKey) + ", " + L10n.String("onboarding.preferences.recommended"),
            () => L10n.String(DetailKey))
        {
            Selected = () => Chosen,
            Select = Activate,
        };
}
