using QuasaLor.Core.Formatting;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

// One real path, a single mono line, middle-elided at whatever width it is laid out over.
//
// The line keeps its full height when the path is empty, so a report that rebuilds one
// mono line per finding does not shift while it redraws.
public sealed class PathLine : PainelView
{
    private readonly MiddleTrimmedText _text = new();
    private readonly double _size;
    private string? _path;

    public PathLine(double size = 13)
    {
        _size = size;
        Content = _text;
        Refresh();
    }

    public string? Path { set { _path = value; Refresh(); } }

    public override void Refresh()
    {
        PainelFonts.Set(_text.Inner, PainelFonts.Mono, _size);
        _text.Inner.Foreground = PainelBrushes.Brush(P.Faint);
        // A single space keeps the line at full text height when there is no path.
        _text.Text = _path ?? " ";
        // Without a path the line becomes Raw and drops out of the content view, so screen readers
        // skip the blank row.
        AutomationProperties.SetAccessibilityView(this, _path == null ? Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Raw : Microsoft.UI.Xaml.Automation.Peers.AccessibilityView.Content);
    }

    /// <summary>
    /// Speaks the full path even when the drawn text is middle-elided.
    /// </summary>
    protected override Microsoft.UI.Xaml.Automation.Peers.AutomationPeer? OnCreateAutomationPeer()
        => new Accessibility.PainelPeer(this, "PathLine", Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Text, () => _path ?? "", null);
}
