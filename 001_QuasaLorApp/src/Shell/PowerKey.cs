/*
 * Builds a round activating button from four stacked layers: a glow, a bezel, an accent disc and a
 * power icon. The constructor adds the layers once. Refresh resizes and recolors them from the
 * current hover and pressed state, using the scaled metrics. A press start plays a click,
 * activation runs the supplied action, and the automation peer takes its name from the label
 * function.
 */
namespace QuasaLor.App.Shell;

using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Controls;

/// <summary>
/// A large power button: an accent disc set in a bezel, inside a soft accent glow,
/// with a power glyph on top. The bezel edge lightens on hover, the glow dims while
/// pressed, and a press plays a click.
/// </summary>
internal sealed class PowerKey : Pressable
{
    private const double Diameter = 120;
    private const double Bezel = 10;

    private readonly Grid root = new() { HorizontalAlignment = HorizontalAlignment.Center };
    private readonly Ellipse bezel = new() { StrokeThickness = 1 };
    private readonly Ellipse disc = new();
    private readonly GlowLayer glow;
    private readonly Path icon;
    private readonly Func<string> label;
    private readonly Func<string> hint;
    private readonly Action action;

    public PowerKey(Func<string> label, Func<string> hint, Action action)
        : base(activates: true)
    {
        this.label = label;
        this.hint = hint;
        this.action = action;
        glow = new GlowLayer(disc);
        icon = PainelIcons.Make(PainelIcon.Power, 46, 2.2);

        HorizontalAlignment = HorizontalAlignment.Center;

        // Order sets z-order: the glow sits at the bottom and the icon on top. Each layer is
        // marked as decoration, so only the button itself is exposed to accessibility.
        root.Children.Add(PainelA11y.Decoration(glow));
        root.Children.Add(PainelA11y.Decoration(bezel));
        root.Children.Add(PainelA11y.Decoration(disc));
        root.Children.Add(PainelA11y.Decoration(icon));
        Content = root;

        Refresh();
    }

    protected override void Activate() => action();

    /// <summary>
    /// The click sounds when a press starts, not when the action runs.
    /// </summary>
    protected override void OnPressStarted() => PainelSound.Click();

    public override void Refresh()
    {
        var diameter = PainelContext.Metric(Diameter);
        // Unscaled, this gives 120 + 10 × 2 = 140 for the outer size.
        var outer = diameter + PainelContext.Metric(Bezel) * 2;

        root.Width = root.Height = outer;
        bezel.Width = bezel.Height = outer;
        bezel.Fill = PainelBrushes.Brush(P.Panel);
        // The lighter edge shows only while hovered and not pressed; pressing restores the normal
        // border.
        bezel.Stroke = PainelBrushes.Brush(Hovered && !Pressed ? P.Faint : P.Border);

        disc.Width = disc.Height = diameter;
        disc.Fill = PainelBrushes.Brush(P.Accent);

        glow.Width = glow.Height = diameter;
        // The glow is sized to the disc, not the bezel, and its last argument drops from 0.6 to
        // 0.35 while pressed.
        glow.Set(P.Accent, 30, Pressed ? 0.35 : 0.6);

        icon.Stroke = PainelBrushes.Brush(P.OnAccent);
        icon.HorizontalAlignment = HorizontalAlignment.Center;
        icon.VerticalAlignment = VerticalAlignment.Center;

        // The focus visual uses half the outer size, so it follows the bezel edge.
        RefreshFocus(outer / 2);
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
        // Automation Invoke calls Activate directly, which runs the action without going through
        // OnPressStarted, so no click plays.
        var peer = new PainelPeer(this, nameof(PowerKey), AutomationControlType.Button, label)
        {
            Invoke = Activate
        };
        // The help text is read from hint once, when the peer is created.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetHelpText(this, hint());
        return peer;
    }
}
