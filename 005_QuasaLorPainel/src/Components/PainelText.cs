using Windows.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using QuasaLor.Painel.Accessibility;

namespace QuasaLor.Painel.Components;

// The one styled text surface. A role is its own parameters (family, size, weight, tracking
// and tone), so there is a single place a piece of text's look lives.
//
// The value is a factory, not a fixed string, so the text keeps its meaning when the painel's
// language changes while it is on screen.
public sealed class PainelText : PainelView
{
    private readonly Func<string> _value;
    private MonoTone _tone;
    private readonly TextBlock _text = new();
    private readonly FontFamily _family;
    private readonly FontWeight? _weight;
    private readonly bool _upper;
    private readonly double _tracking;
    private double _size;

    public PainelText(Func<string> value, double size, MonoTone tone = MonoTone.Muted,
                      FontFamily? family = null, FontWeight? weight = null,
                      bool wraps = true, bool centered = false, bool heading = false, bool upper = false,
                      double trackingEm = 0)
    {
        _value = value; _size = size; _tone = tone;
        // Without a family the text uses Inter; a null weight is passed on to PainelFonts.Set as
        // it is.
        _family = family ?? PainelFonts.Inter; _weight = weight; _upper = upper; _tracking = trackingEm;
        _text.TextWrapping = wraps ? TextWrapping.Wrap : TextWrapping.NoWrap;
        // Text that does not wrap ends in an ellipsis instead of being clipped mid-glyph.
        _text.TextTrimming = wraps ? TextTrimming.None : TextTrimming.CharacterEllipsis;
        _text.TextAlignment = centered ? TextAlignment.Center : TextAlignment.Start;
        if (heading) AutomationProperties.SetHeadingLevel(_text, Microsoft.UI.Xaml.Automation.Peers.AutomationHeadingLevel.Level2);
        Content = _text;
        Refresh();
    }

    public MonoTone Tone { get => _tone; set { _tone = value; Refresh(); } }

    // The text is still laid out in full; it is only hidden from assistive technology, for
    // words that another element already speaks.
    public PainelText Silent()
    {
        // The text is still laid out in full; it is only hidden from assistive technology, for
        // words that another element already speaks.
        PainelA11y.Decoration(_text);
        return this;
    }

    public double Size { set { _size = value; Refresh(); } }

    public override void Refresh()
    {
        // The factory runs again on each refresh, so a change of language or tone is picked up.
        var text = _value();
        PainelFonts.Set(_text, _family, _size, _weight, _tracking);
        // Only the display is upper-cased; the automation name keeps the original casing, so
        // screen readers do not read it as shouting or spelled-out letters.
        _text.Text = _upper ? text.ToUpper() : text;
        AutomationProperties.SetName(_text, text);
        _text.Foreground = PainelBrushes.Brush(MonoLabel.Ink(_tone));
    }
}
