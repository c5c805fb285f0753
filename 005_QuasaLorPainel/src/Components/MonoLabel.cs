using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

/// <summary>
/// The uppercase mono label that carries almost every piece of data on screen. The spoken
/// name keeps the original casing; only the visible text is uppercased.
/// </summary>
public sealed class MonoLabel : PainelView
{
    private readonly Func<string> _value;
    private readonly double _size;
    private readonly double _tracking;
    private readonly bool _medium;
    private readonly TextBlock _text = new();

    public MonoTone Tone
    {
        get;
        set
        {
            field = value;
            // Setting the tone repaints at once; the first assignment, in the constructor, also
            // refreshes before the text block is set up.
            Refresh();
        }
    }

    public MonoLabel(Func<string> text, MonoTone tone = MonoTone.Muted, double size = 12,
        double trackingEm = 0.16, bool medium = false, bool heading = false, bool wraps = false)
    {
        _value = text;
        _size = size;
        _tracking = trackingEm;
        _medium = medium;
        Tone = tone;

        // A label may wrap into as many lines as it needs ("Brasilia 17 C 33\nEclodindo"
        // is one idea, not three); it truncates at the column rather than leaking past it.
        _text.TextWrapping = wraps ? TextWrapping.Wrap : TextWrapping.NoWrap;
        // Wrapping and trimming are exclusive: a wrapping label never ellipsizes, and a
        // single-line label always does.
        _text.TextTrimming = wraps ? TextTrimming.None : TextTrimming.CharacterEllipsis;
        if (heading)
        {
            AutomationProperties.SetHeadingLevel(_text, AutomationHeadingLevel.Level2);
        }
        Content = _text;
        Refresh();
    }

    /// <summary>
    /// Opts this label out of the accessibility tree entirely.
    /// </summary>
    public MonoLabel Silent()
    {
        // Returns this so the call can be chained onto construction.
        Accessibility.PainelA11y.Decoration(_text);
        return this;
    }

    public override void Refresh()
    {
        // The delegate is read again on every refresh, so a label picks up a new language or value
        // without being rebuilt.
        var value = _value();
        PainelFonts.Set(_text, _medium ? PainelFonts.MonoMedium : PainelFonts.Mono, _size,
            _medium ? FontWeights.Medium : FontWeights.Normal, _tracking);
        // Only the visible text is uppercased, with the current culture's rules, so a Turkish "i"
        // becomes "İ" on screen while the spoken name keeps the source casing.
        _text.Text = value.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
        AutomationProperties.SetName(_text, value);
        _text.Foreground = PainelBrushes.Brush(Ink(Tone));
    }

    /// <summary>
    /// Any tone not listed, including Muted, falls back to the muted ink.
    /// </summary>
    public static Windows.UI.Color Ink(MonoTone tone) => tone switch
    {
        MonoTone.Faint => P.Faint,
        MonoTone.Text => P.Text,
        MonoTone.Accent => P.Accent,
        MonoTone.Ok => P.Ok,
        MonoTone.Warn => P.Warn,
        _ => P.Muted,
    };
}
