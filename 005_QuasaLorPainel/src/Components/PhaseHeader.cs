using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.Painel.Components;

/// <summary>
/// The section head: a glowing led coloured by the phase, the section heading, and an
/// optional trailing element.
/// </summary>
public sealed class PhaseHeader : PainelView
{
    /// <summary>
    /// The glow and the led share one size from the metric, so they stay concentric.
    /// </summary>
    private readonly GlowLayer _glow;
    private readonly PhaseTone _tone;
    private readonly Ellipse _led = new() { VerticalAlignment = VerticalAlignment.Center };

    public PhaseHeader(Func<string> text, PhaseTone tone = PhaseTone.Accent, UIElement? trailing = null)
    {
        _tone = tone;
        _glow = new GlowLayer(_led) { VerticalAlignment = VerticalAlignment.Center };

        var grid = new Grid { ColumnSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The led is shape, not meaning. Everything it communicates is already in the
        // heading that follows it.
        grid.Children.Add(Accessibility.PainelA11y.Decoration(_glow));
        grid.Children.Add(Accessibility.PainelA11y.Decoration(_led));

        // The heading's tone follows the phase.
        var head = new MonoLabel(text, tone switch
        {
            PhaseTone.Ok => MonoTone.Ok,
            PhaseTone.Muted => MonoTone.Muted,
            _ => MonoTone.Accent,
        }, size: 12, trackingEm: 0.16, medium: false, heading: true);
        Grid.SetColumn(head, 1);
        grid.Children.Add(head);

        // Only a FrameworkElement trailing is placed in the third column; any other UIElement is
        // ignored.
        if (trailing is FrameworkElement el)
        {
            Grid.SetColumn(el, 2);
            grid.Children.Add(el);
        }

        Content = grid;
        Refresh();
    }

    public override void Refresh()
    {
        var color = _tone switch
        {
            PhaseTone.Ok => P.Ok,
            PhaseTone.Muted => P.Faint,
            _ => P.Accent,
        };
        _led.Width = _led.Height = _glow.Width = _glow.Height = PainelContext.Metric(10);
        _led.Fill = PainelBrushes.Brush(color);
        // A muted phase keeps the layer but at zero intensity, so the led shows faint and unlit.
        _glow.Set(color, 6, _tone != PhaseTone.Muted ? 0.9 : 0);
    }
}
