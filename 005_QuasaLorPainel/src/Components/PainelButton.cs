/*
 * Draws one pressable key from layers stacked in a grid: a glow layer, the rounded fill, a bottom
 * edge, a hover and press tint, and the icon and label face. The whole stack sits under one
 * translate transform. The constructor builds these layers once, and Refresh sets every size,
 * font, color and visibility from the key kind, the key size, PainelView.P and the current Hovered
 * and Pressed state. Activation runs the supplied action, and large keys also play a click when a
 * press starts. The automation peer presents the key as a button named by Spoken when set,
 * otherwise by the title.
 */
using System;
using System.Globalization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.Painel.Components;

/// <summary>A key: an optional icon beside the upper-case label, set in doto when asked. Raised keys stroke their edge brighter on hover, light and accent keys take a tint on hover and press, accent keys glow, large accent keys show a dark bottom edge, and a press sinks the face by one pixel.</summary>
public sealed partial class PainelButton : Pressable
{
    private readonly Grid _root;
    private readonly Rectangle _fill;
    private readonly Rectangle _tint;
    private readonly Border _edge;
    private readonly GlowLayer _glow;
    private readonly StackPanel _face;
    private readonly TextBlock _text;
    private readonly Microsoft.UI.Xaml.Shapes.Path? _icon;
    private readonly TranslateTransform _sink;
    private readonly KeyKind _kind;
    private readonly KeySize _size;
    private readonly bool _doto;
    private readonly Func<string> _title;
    private readonly Action _action;
    /// <summary>
    /// When set, this replaces the title as the accessible name, so the spoken name can differ from
    /// the upper-cased label.
    /// </summary>
    public Func<string>? Spoken { get; init; }

    public PainelButton(Func<string> title, Action action, KeyKind kind = KeyKind.Raised, KeySize size = KeySize.Regular, PainelIcon? icon = null, bool doto = false) : base(activates: true)
    {
        _title = title; _action = action; _kind = kind; _size = size; _doto = doto;
        _root = new() { };
        _fill = new() { StrokeThickness = 1 };
        // The hover and press tint lies over the fill and lets clicks through.
        _tint = new() { IsHitTestVisible = false };
        // A five-pixel bottom strip in black at alpha 64; Refresh shows it only on large accent
        // keys.
        _edge = new() { Height = 5, VerticalAlignment = VerticalAlignment.Bottom, Background = PainelBrushes.Brush(Windows.UI.Color.FromArgb(64, 0, 0, 0)), IsHitTestVisible = false };
        _face = new() { Orientation = Orientation.Horizontal, Spacing = 10, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        _text = new() { TextTrimming = TextTrimming.CharacterEllipsis };
        _glow = new(_fill);
        _sink = new();
        // The transform sits on the root, so a press moves every layer, glow and label included,
        // together.
        _root.RenderTransform = _sink;
        // Layer order: glow at the bottom, then fill, edge and tint, with the face on top.
        _root.Children.Add(_glow);
        _root.Children.Add(_fill);
        _root.Children.Add(PainelA11y.Decoration(_edge));
        _root.Children.Add(_tint);
        // The icon goes before the text, so it sits to the left of the label.
        if (icon is { } kindIcon) { _icon = PainelIcons.Make(kindIcon, 12, 1.6); _face.Children.Add(_icon); }
        _face.Children.Add(PainelA11y.Decoration(_text));
        _root.Children.Add(_face);
        Content = _root;
        Refresh();
    }

    protected override void Activate() => _action();
    // Large keys click audibly when pressed.
    protected override void OnPressStarted() { if (_size == KeySize.Large) PainelSound.Click(); }
    public override void Refresh()
    {
        // Large keys use radius 14, minimum height 60 and side margins 26; regular keys use 10, 40
        // and 14. Only the height and side margins are scaled by the metric.
        bool big = _size == KeySize.Large;
        double radius = big ? 14 : 10;
        MinHeight = PainelContext.Metric(big ? 60 : 40);
        _fill.RadiusX = _fill.RadiusY = radius;
        _tint.RadiusX = _tint.RadiusY = radius;
        _face.Margin = new(PainelContext.Metric(big ? 26 : 14), 4, PainelContext.Metric(big ? 26 : 14), 4);
        // Raised keys use the text color, Light keys OnText, and Accent or any other kind
        // OnAccent.
        Windows.UI.Color ink = _kind switch { KeyKind.Raised => PainelView.P.Text, KeyKind.Light => PainelView.P.OnText, _ => PainelView.P.OnAccent };
        Microsoft.UI.Xaml.Media.SolidColorBrush onInk = PainelBrushes.Brush(ink);
        // The doto face is fixed at 28 point whatever the key size.
        if (_doto) PainelFonts.Set(_text, PainelFonts.Doto, 28, FontWeights.Black, 0.06);
        else PainelFonts.Set(_text, PainelFonts.MonoMedium, big ? 13 : 11, FontWeights.Medium, big ? 0.14 : 0.12);
        _text.Text = _title().ToUpper(CultureInfo.CurrentCulture);
        _text.Foreground = onInk;
        if (_icon is not null) _icon.Stroke = onInk;
        // A key counts as lifted only while hovered, enabled and not pressed.
        bool lifted = Hovered && IsEnabled && !Pressed;
        _fill.Fill = PainelBrushes.Brush(_kind switch
        {
            KeyKind.Accent => PainelView.P.Accent,
            KeyKind.Light => PainelView.P.Text,
            _ => Pressed ? PainelView.P.Panel : PainelView.P.Raised,
        });
        // Only Raised keys draw an outline, brighter when lifted.
        _fill.Stroke = _kind == KeyKind.Raised ? PainelBrushes.Brush(lifted ? PainelView.P.Faint : PainelView.P.Border) : null;
        // Raised keys and contrast themes get no tint. Other keys darken at alpha 20 while pressed
        // and lighten at alpha 15 while lifted.
        _tint.Fill = _kind == KeyKind.Raised || PainelView.P.IsContrastTheme ? null
            : Pressed ? PainelBrushes.Brush(Windows.UI.Color.FromArgb(20, 0, 0, 0))
            : lifted ? PainelBrushes.Brush(Windows.UI.Color.FromArgb(15, 255, 255, 255))
            : null;
        _edge.Visibility = _kind == KeyKind.Accent && big && !Pressed && !PainelView.P.IsContrastTheme ? Visibility.Visible : Visibility.Collapsed;
        _edge.CornerRadius = new(0, 0, radius, radius);
        // The face sinks one pixel while pressed.
        _sink.Y = Pressed ? 1 : 0;
        // The glow's last value is 0 unless an enabled accent key is unpressed: 0.5 when lifted,
        // 0.35 at rest, with the middle value 14 when lifted and 10 otherwise.
        _glow.Set(PainelView.P.Accent, lifted ? 14 : 10, _kind != KeyKind.Accent || !IsEnabled || Pressed ? 0 : lifted ? 0.5 : 0.35);
        RefreshFocus(radius);
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "PainelButton", AutomationControlType.Button, Spoken ?? _title) { Invoke = Activate };
}
