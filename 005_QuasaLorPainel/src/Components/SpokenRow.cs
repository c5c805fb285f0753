/*
 * Wraps a composite row so that assistive technology sees one PainelPeer instead of each child's
 * own peer. The peer is built from the spoken-sentence factory, a control type (Text by default)
 * and an optional value factory.
 */
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

// A composite row exposes its children's peers as separate items. This surface returns one
// canonical peer for the spoken sentence.
public sealed class SpokenRow : UserControl
{
    public SpokenRow(UIElement content, Func<string> spoken,
                     AutomationControlType type = AutomationControlType.Text, Func<string>? value = null)
    {
        _spoken = spoken;
        _type = type;
        _value = value;
        Body = content;
    }

    private readonly Func<string> _spoken;
    private readonly AutomationControlType _type;
    private readonly Func<string>? _value;
    private UIElement Body { get; }

    /// <summary>
    /// Make is the path that shows the row: the constructor only stores the content in Body, so a
    /// row built with new has no Content.
    /// </summary>
    public static SpokenRow Make(UIElement content, Func<string> spoken,
                                 AutomationControlType type = AutomationControlType.Text, Func<string>? value = null)
        => new(content, spoken, type, value) { Content = content };

    protected override AutomationPeer OnCreateAutomationPeer()
        => new PainelPeer(this, "SpokenRow", _type, _spoken, _value);
}
