/*
 * Shows a label beside a switch track whose knob slides and glows in the accent colour while on.
 * Activation flips IsOn, tells the automation peer, and then raises Changed. Every change of state
 * goes through Refresh, which restyles the track and knob. Refresh animates the knob only when the
 * state has changed since an earlier refresh; other refreshes snap it into place.
 */
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.Painel.Components;

/// Switch capsule + label; knob lights accent when on and slides.
public sealed partial class PainelToggle : Pressable
{
    /// <summary>Fires after the switch changes.</summary>
    public event Action<bool>? Changed;

    /// <summary>Switch state; the knob and track update automatically.</summary>
    public bool IsOn
    {
        get;

        set
        {
            // Only a real change causes a refresh.
            if (field == value) return;
            field = value;
            Refresh();
        }
    }

    private readonly Func<string> _label;
    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.WrapWholeWords, VerticalAlignment = VerticalAlignment.Center };
    private readonly GlowLayer _glow;
    private readonly Border _track = new() { BorderThickness = new Thickness(1) };
    private readonly Rectangle _knob = new() { HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TranslateTransform _slide = new();
    /// <summary>
    /// _landed is set after the first Refresh and _wasOn holds the state that Refresh last drew.
    /// Together they decide whether the knob slides or snaps.
    /// </summary>
    private bool _landed, _wasOn;

    /// <param name="label">Localised label, callable so it can change language.</param>
    /// <param name="isOn">Initial switch state.</param>
    public PainelToggle(Func<string> label, bool isOn = false) : base(activates: true)
    {
        _label = label;
        _glow = new GlowLayer(_knob);

        // The glow and knob share one grid moved by _slide, so they travel together.
        var thumb = new Grid { RenderTransform = _slide, HorizontalAlignment = HorizontalAlignment.Left };
        thumb.Children.Add(_glow);
        thumb.Children.Add(_knob);
        // With isOn = true this already runs Refresh, which snaps the knob and sets _landed. The
        // later Refresh then finds no change and does not animate.
        IsOn = isOn;
        _track.Child = thumb;

        var row = new Grid
        {
            ColumnSpacing = 14,
            Padding = new Thickness(0, 12, 0, 12),
            Background = new SolidColorBrush(Colors.Transparent),
        };
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_track, 1);
        row.Children.Add(_text.Decoration());
        row.Children.Add(_track.Decoration());
        Content = row;
        Refresh();
    }

    /// <inheritdoc />
    protected override void Activate()
    {
        var was = IsOn;
        // The state is flipped first, so both the peer notification and the Changed handlers see
        // the new value.
        IsOn = !IsOn;
        (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(was, IsOn);
        Changed?.Invoke(IsOn);
    }

    /// <inheritdoc />
    public override void Refresh()
    {
        static double M(double value) => PainelContext.Metric(value);
        PainelFonts.Set(_text, PainelFonts.Inter, 14);
        _text.Text = _label();
        _text.Foreground = PainelBrushes.Brush(P.Text);
        _track.Width = M(44);
        _track.Height = M(24);
        _track.CornerRadius = new CornerRadius(7);
        // While on, the track darkens to the LedOff colour.
        _track.Background = PainelBrushes.Brush(IsOn ? P.LedOff : P.Bg);
        _track.BorderBrush = PainelBrushes.Brush(P.Border);
        _track.Padding = new Thickness(M(3), 0, M(3), 0);
        _glow.Width = _glow.Height = _knob.Width = _knob.Height = M(P.CheckLedDiameter);
        _knob.VerticalAlignment = _glow.VerticalAlignment = VerticalAlignment.Center;
        _knob.RadiusX = _knob.RadiusY = P.CheckLedRadius;
        _knob.Fill = PainelBrushes.Brush(IsOn ? P.Accent : P.Unlit);
        // The glow only shows while the toggle is both on and enabled.
        _glow.Set(P.Accent, P.CheckLedGlowBlur, IsOn && IsEnabled ? P.CheckLedGlowAlpha : 0);
        // Distance the knob travels to the right end: track width minus the 1-pixel border on each
        // side, the side padding and the knob. For example, if M(44) is 44, M(3) is 3 and the knob
        // is 10 wide, it moves 44 − 2 − 6 − 10 = 26.
        var travel = IsOn ? M(44) - 2 - 2 * M(3) - M(P.CheckLedDiameter) : 0;
        // Refreshes that do not change the state, such as restyling, snap the knob instead of
        // replaying the slide.
        if (_landed && _wasOn != IsOn)
        {
            PainelMotion.To(_slide, nameof(TranslateTransform.X), travel, 180);
        }
        else
        {
            _slide.X = travel;
        }
        _landed = true;
        _wasOn = IsOn;
        // Passes the same 7 used for the track's corner radius.
        RefreshFocus(7);
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer()
        => new PainelPeer(this, "PainelToggle", AutomationControlType.CheckBox, _label)
        {
            Toggled = () => IsOn,
            Toggle = Activate,
        };
}
