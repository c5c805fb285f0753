using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

/// <summary>
/// The scrim behind the ledger and a pending confirmation. It swallows taps, and tapping it
/// dismisses. Its colour follows the system's transparency setting.
/// </summary>
public sealed class PainelScrim : PainelView
{
    public PainelScrim(Action? onDismiss)
    {
        Content = Accessibility.PainelA11y.Decoration(new Grid());
        // Both the scrim and its inner grid are decoration, so a screen reader never lands on the
        // backdrop.
        Accessibility.PainelA11y.Decoration(this);
        // The tap is marked handled before dismissal so it never reaches the content underneath; a
        // null callback still swallows the tap.
        Tapped += (_, e) => { e.Handled = true; onDismiss?.Invoke(); };
        Refresh();
    }

    public override void Refresh()
    {
        ((Grid)Content).Background = PainelBrushes.Brush(P.Scrim(PainelContext.System.TransparencyEnabled));
    }
}
