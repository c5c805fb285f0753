/*
 * Draws a row of pills, one per step, followed by an "n/total" readout. Show stores the current
 * step and the total, then calls Refresh. Refresh discards every child and rebuilds the row from
 * those two numbers. The automation peer reads step and total through a lambda, so it reports
 * whatever Show last set.
 */
namespace QuasaLor.App.Shell;

using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

/// <summary>
/// A page indicator: one pill per step (the active one elongated in the
/// accent) with a quiet "n/total" readout beside it.
/// </summary>
internal sealed class OnboardingDots : PainelView
{
    private readonly StackPanel row = new() { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBlock readout = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
    private int step = 1;
    private int of = 6;

    public OnboardingDots() { Content = row; Refresh(); }

    public void Show(int step, int of)
    {
        this.step = step;
        this.of = of;
        Refresh();
    }

    public override void Refresh()
    {
        // Clearing also removes the readout, which is why it is re-added after the pills.
        row.Children.Clear();
        var size = PainelContext.Metric(10);

        // Steps are 1-based; a total of 0 yields no pills, and a step outside 1..of highlights no
        // pill.
        for (var index = 1; index <= of; index++)
        {
            // For step 2 of 4: pill 1 is filled with the text color, pill 2 is 2.6 times as wide
            // in the accent, and pills 3 and 4 use the unlit LED color. Only the unlit pills get a
            // border, and only when the palette's OutlinesUnlit flag is set.
            row.Children.Add(new Rectangle
            {
                Width = index == step ? size * 2.6 : size,
                Height = size,
                RadiusX = 3,
                RadiusY = 3,
                VerticalAlignment = VerticalAlignment.Center,
                Fill = PainelBrushes.Brush(index == step ? P.Accent : index < step ? P.Text : P.LedOff),
                Stroke = index > step && P.OutlinesUnlit ? PainelBrushes.Brush(P.Border) : null
            });
        }

        PainelFonts.Set(readout, PainelFonts.Mono, 12);
        readout.Text = $"{step}/{of}";
        readout.Foreground = PainelBrushes.Brush(P.Muted);
        row.Children.Add(readout);
    }

    protected override Microsoft.UI.Xaml.Automation.Peers.AutomationPeer OnCreateAutomationPeer() =>
        new QuasaLor.Painel.Accessibility.PainelPeer(this, nameof(OnboardingDots),
            Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Text,
            () => L10n.String("onboarding.progress %lld %lld", step, of));
}
