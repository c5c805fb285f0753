/*
 * Draws a square checkbox LED and a tappable settings row built around it. CheckLed stacks a glow,
 * a box, a check mark and a bar in one grid, and every Refresh recomputes their sizes, brushes and
 * visibility from IsOn and IsMixed. CheckLedToggle places a CheckLed beside a wrapping label.
 * Activating it flips the LED, reports the flip to its automation peer, then raises Changed.
 */
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace QuasaLor.Painel.Components;

/// <summary>The checkbox LED. On = a glowing filled square with a check; off = an empty hollow one;
/// mixed = a filled square with a bar.</summary>
public sealed class CheckLed : PainelView
{
  private readonly Grid _root;
  private readonly Rectangle _box;
  private readonly GlowLayer _glow;
  private readonly Path _check;
  private readonly Rectangle _bar;

  private bool _isOn;
  /// <summary>The "will be excluded" (on) state.</summary>
  public bool IsOn { get => _isOn; set { _isOn = value; Refresh(); } }
  private bool _isMixed;
  /// <summary>The mixed state (selection-all row).</summary>
  public bool IsMixed { get => _isMixed; set { _isMixed = value; Refresh(); } }

  public CheckLed()
  {
    _root = new Grid();
    _box = new Rectangle { StrokeThickness = 1.5 };
    _check = PainelIcons.Make(PainelIcon.Check, 10, 2.4);
    _bar = new Rectangle { RadiusX = 1, RadiusY = 1 };
    _glow = new GlowLayer(_box);
    // Children paint in the order they are added, so the glow sits beneath the box and the check
    // and bar draw on top of it.
    _root.Children.Add(_glow);
    _root.Children.Add(_box);
    _root.Children.Add(_check);
    _root.Children.Add(_bar);
    Content = _root;
    this.Decoration();
    // Paints the initial off state before any property is set.
    Refresh();
  }

  public override void Refresh()
  {
    var d = PainelContext.Metric(P.CheckLedDiameter);
    Width = Height = d;
    // Keeps the corner radius in the same proportion to the diameter, so if the metric doubles the
    // diameter, the radius doubles too.
    _box.RadiusX = _box.RadiusY = d * P.CheckLedRadius / P.CheckLedDiameter;

    // Mixed wins over on: the box is filled with P.Text instead of the accent. With neither flag
    // set, the box has no fill and an Unlit stroke, which gives the hollow look.
    var lit = IsOn || IsMixed;
    var fill = IsMixed ? P.Text : P.Accent;
    _box.Fill = lit ? PainelBrushes.Brush(fill) : null;
    _box.Stroke = PainelBrushes.Brush(lit ? fill : P.Unlit);

    // The check shows only for plain on, so with both flags set the bar appears instead.
    _check.Visibility = IsOn && !IsMixed ? Visibility.Visible : Visibility.Collapsed;
    _check.Width = _check.Height = d * P.CheckLedCheckSize;
    _check.Stroke = PainelBrushes.Brush(P.OnAccent);

    _bar.Visibility = IsMixed ? Visibility.Visible : Visibility.Collapsed;
    _bar.Width = d * P.CheckLedBarWidth;
    _bar.Height = d * P.CheckLedBarHeight;
    _bar.Fill = PainelBrushes.Brush(P.OnText);

    // The glow alpha is zero unless the LED is plainly on and the control is enabled, so mixed or
    // disabled LEDs never glow.
    _glow.Set(P.Accent, P.CheckLedGlowBlur,
        IsOn && !IsMixed && IsEnabled ? P.CheckLedGlowAlpha : 0);
  }
}

/// <summary>A settings row — LED + text, tappable (toggle).</summary>
public sealed class CheckLedToggle : Pressable
{
  private readonly CheckLed _led = new();
  private readonly System.Func<string> _label;
  private readonly TextBlock _text = new()
  {
    VerticalAlignment = VerticalAlignment.Center,
    TextWrapping = TextWrapping.Wrap,
  };

  /// <summary>
  /// Setting this only updates the LED and does not raise Changed; only Activate does.
  /// </summary>
  public bool IsOn { get => _led.IsOn; set => _led.IsOn = value; }
  public event System.Action<bool>? Changed;

  public CheckLedToggle(System.Func<string> label, bool isOn = false) : base(activates: true)
  {
    _label = label;
    _led.IsOn = isOn;
    var grid = new Grid { ColumnSpacing = 10 };
    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    grid.ColumnDefinitions.Add(new ColumnDefinition());
    Grid.SetColumn(_text, 1);
    grid.Children.Add(_led);
    grid.Children.Add(_text.Decoration());
    Content = grid;
    HorizontalAlignment = HorizontalAlignment.Left;
    Refresh();
  }

  protected override void Activate()
  {
    // Keeps the old value so the peer can report both the previous and the new toggle state.
    var was = IsOn;
    IsOn = !IsOn;
    (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(was, IsOn);
    // Listeners get the new value after the automation notification has gone out.
    Changed?.Invoke(IsOn);
  }

  public override void Refresh()
  {
    PainelFonts.Set(_text, PainelFonts.Inter, 14);
    // The label delegate is called again on every Refresh, so the text follows whatever it returns
    // at that moment.
    _text.Text = _label();
    _text.Foreground = PainelBrushes.Brush(P.Text);
    RefreshFocus(6);
  }

  /// <summary>
  /// Automation toggles go through Activate, so they notify the peer and raise Changed exactly as a
  /// tap does.
  /// </summary>
  protected override AutomationPeer OnCreateAutomationPeer() =>
      new PainelPeer(this, "CheckLedToggle", AutomationControlType.CheckBox, _label)
      {
        Toggled = () => IsOn,
        Toggle = Activate,
      };
}
