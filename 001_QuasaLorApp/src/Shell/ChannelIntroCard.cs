/*
 * Builds a bordered card that shows a channel's number with a light and glow in its top row, and
 * the channel's title and localized description below. The constructor assembles the element tree
 * once, wraps it in a SpokenRow for assistive technology, then calls Refresh so the card has
 * content before any Show. Show records whether the card is lit and current, and redraws only on a
 * change. Refresh reapplies every brush, font, size and text from P, PainelContext and L10n each
 * time instead of keeping earlier values.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;

namespace QuasaLor.App.Shell;

/// <summary>One card in the channel introduction: the channel's number and light above its title and description.</summary>
internal sealed class ChannelIntroCard : PainelView
{
    private readonly Channel _channel;
    private readonly Border _border = new() { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(16) };
    private readonly TextBlock _number = new();
    private readonly Ellipse _led = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
    private readonly GlowLayer _glow;
    private readonly TextBlock _title = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _about = new() { TextWrapping = TextWrapping.Wrap };
    /// <summary>
    /// _lit drives the number colour, the light fill and the glow, while _current drives only the
    /// border accent; both start false, so a new card draws unlit and not current.
    /// </summary>
    private bool _lit, _current;

    /// <summary>"onboarding.channels." plus the channel name with its first letter lowercased.</summary>
    private string IntroKey
    {
        get
        {
            // Requires a non-empty name, since name[0] is read; a value named "Cache" gives
            // "onboarding.channels.cache", and ToLowerInvariant keeps the key the same under every
            // culture.
            var name = _channel.ToString();
            return "onboarding.channels." + char.ToLowerInvariant(name[0]) + name[1..];
        }
    }

    public ChannelIntroCard(Channel channel)
    {
        _channel = channel;
        // The glow shares the light's alignment so both sit in the same top-right corner over the
        // number.
        _glow = new GlowLayer(_led) { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        // All three children share one cell, and later children draw on top, so the light draws
        // above its glow and both draw above the number.
        var art = new Grid { Children = { _number, _glow, _led } };
        var copy = new StackPanel
        {
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Bottom,
            Children = { _title, _about },
        };
        // The auto row fits the art and the star row takes the rest, so the bottom-aligned copy
        // rests at the card's foot when the card is stretched taller.
        var row = new Grid { RowSpacing = 8 };
        row.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        row.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(copy, 1);
        row.Children.Add(art);
        row.Children.Add(copy);
        _border.Child = row;
        // The card reads as itself first; what the channel does follows.
        Content = SpokenRow.Make(_border,
            () => L10n.String("channel.a11y.name", ChannelInfo.Number(_channel), ChannelInfo.Title(_channel)),
            AutomationControlType.Text,
            () => L10n.String(IntroKey));
        Refresh();
    }

    /// <summary>Lights the card and marks it current; redraws only when either changes.</summary>
    public void Show(bool lit, bool current)
    {
        // Calls that repeat the current pair return without rebuilding brushes and fonts.
        if (lit == _lit && current == _current) return;
        _lit = lit;
        _current = current;
        Refresh();
    }

    public override void Refresh()
    {
        _border.Background = PainelBrushes.Brush(P.Panel);
        _border.BorderBrush = PainelBrushes.Brush(_current ? P.Accent : P.Border);
        // One value, so the art and the copy under it share a left edge.
        _border.Padding = new Thickness(PainelContext.Metric(14));
        PainelFonts.Set(_number, PainelFonts.Doto, 30, FontWeights.Black);
        _number.Text = ChannelInfo.Number(_channel);
        _number.Foreground = PainelBrushes.Brush(_lit ? P.Text : P.Faint);
        // The glow is sized to match the light exactly, so it centres on it.
        _led.Width = _led.Height = _glow.Width = _glow.Height = PainelContext.Metric(9);
        _led.Fill = PainelBrushes.Brush(_lit ? P.Accent : P.LedOff);
        // An outline appears only while unlit and only when the palette asks for one; otherwise
        // null removes any earlier stroke.
        _led.Stroke = !_lit && P.OutlinesUnlit ? PainelBrushes.Brush(P.Border) : null;
        // The last argument switches between 0.9 when lit and 0 when unlit.
        _glow.Set(P.Accent, 5, _lit ? 0.9 : 0);
        PainelFonts.Set(_title, PainelFonts.Inter, 16, FontWeights.SemiBold);
        _title.Text = ChannelInfo.Title(_channel);
        _title.Foreground = PainelBrushes.Brush(P.Text);
        PainelFonts.Set(_about, PainelFonts.Inter, 13, null);
        // The same key feeds the spoken help text in the constructor, so what is read aloud
        // matches what is shown.
        _about.Text = L10n.String(IntroKey);
        _about.Foreground = PainelBrushes.Brush(P.Muted);
    }
}
