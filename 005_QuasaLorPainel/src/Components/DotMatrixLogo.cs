/*
 * Renders the logo as a grid of round dots read from Rows, where '1' is lit and '0' is unlit, and
 * can power it on with a timed dot-by-dot cascade. The constructor builds one ellipse per
 * character, adds a glow beneath each lit one, and records the cells in _cells in row-major order.
 * _lit counts how many lit dots are shown. The timer raises it by one every 40 ms, and Power sets
 * it directly. Refresh lights the first _lit lit cells in that order and paints the rest as off.
 */
using System.Linq;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.Painel.Components;

/// <summary>The 9×9 dot-matrix logo. Dot traces "1"=lit, "0"=unlit.</summary>
public sealed class DotMatrixLogo : PainelView
{
  public static readonly System.Collections.Generic.IReadOnlyList<string> Rows =
    [
      "110000011",
      "011000110",
      "001101100",
      "000111000",
      "000010000",
      "000010000",
      "000010000",
      "000010000",
      "000111000",
    ];

  private readonly double _dot;
  private readonly double _spacing;
  private readonly Grid _grid = new()
  {
    // Artwork, not chrome — stays left-to-right under RTL.
    FlowDirection = FlowDirection.LeftToRight,
  };
  private readonly System.Collections.Generic.List<(Ellipse Dot, GlowLayer? Glow, bool Lit)> _cells = [];
  private readonly int _litTotal;
  private readonly DispatcherQueueTimer _timer;
  private int _lit;

  public DotMatrixLogo(bool isOn = true, double dot = 22, double spacing = 8)
  {
    _dot = dot;
    _spacing = spacing;
    // Adds as many columns as rows, which matches the nine 9-character rows.
    for (var i = 0; i < Rows.Count; i++)
    {
      _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
    }
    for (var r = 0; r < Rows.Count; r++)
      for (var c = 0; c < Rows[r].Length; c++)
      {
        var lit = Rows[r][c] == '1';
        var ellipse = new Ellipse();
        GlowLayer? glow = null;
        // Only lit cells get a glow, and it is added before its ellipse so it paints behind it.
        if (lit)
        {
          glow = new GlowLayer(ellipse);
          Grid.SetRow(glow, r);
          Grid.SetColumn(glow, c);
          _grid.Children.Add(glow);
        }
        Grid.SetRow(ellipse, r);
        Grid.SetColumn(ellipse, c);
        _grid.Children.Add(ellipse);
        _cells.Add((ellipse, glow, lit));
      }
    // Counts the '1' characters; the first row alone contributes 4.
    _litTotal = _cells.Count(c => c.Lit);
    // Starting on shows every lit dot at once, without the cascade.
    _lit = isOn ? _litTotal : 0;
    Content = _grid.Decoration();
    _timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
    _timer.Interval = System.TimeSpan.FromMilliseconds(40);
    _timer.Tick += (_, _) =>
    {
      // Each tick reveals one more lit dot. Once the count reaches _litTotal it is clamped there
      // and the timer stops.
      if (++_lit >= _litTotal) { _lit = _litTotal; _timer.Stop(); }
      Refresh();
    };
    // DispatcherQueueTimer has no Dispose; stop the motion ticking once it leaves the tree.
    Unloaded += (_, _) => _timer.Stop();
    // Initial paint without the intro motion.
    Refresh();
  }

  /// <summary>Turns the logo on (dot-cascade powering on) or off (instant dark). Under reduced
  /// motion the cascade is skipped entirely — no timer is started.</summary>
  public void Power(bool on)
  {
    // Stops any running cascade first, so a new call never overlaps one still in progress.
    _timer.Stop();
    // The cascade restarts from zero only when turning on, motion is allowed and the logo is not
    // already fully lit. In every other case the count jumps straight to its final value.
    if (on && PainelMotion.Allowed && _lit < _litTotal)
    {
      _lit = 0;
      _timer.Start();
    }
    else
    {
      _lit = on ? _litTotal : 0;
    }
    Refresh();
  }

  public override void Refresh()
  {
    var dot = PainelContext.Metric(_dot);
    _grid.RowSpacing = _grid.ColumnSpacing = PainelContext.Metric(_spacing);
    var shown = 0;
    foreach (var (ellipse, glow, lit) in _cells)
    {
      // The short-circuit means shown counts only lit cells. With _lit = 3, for example, row 0's
      // dots at columns 0, 1 and 7 light up.
      var isLit = lit && shown++ < _lit;
      ellipse.Width = ellipse.Height = dot;
      ellipse.Fill = PainelBrushes.Brush(isLit ? P.Accent : P.LogoOff);
      // Unlit dots get a border only when P.OutlinesUnlit is set.
      ellipse.Stroke = P.OutlinesUnlit && !isLit ? PainelBrushes.Brush(P.Border) : null;
      ellipse.StrokeThickness = 1;
      // The glow blur scales with the dot, so a 22-unit dot blurs by 7.04. Unlit cells get alpha
      // 0.
      glow?.Set(P.Accent, dot * 0.32, isLit ? 0.9 : 0);
    }
  }

  /// <summary>
  /// Exposed to automation as an image whose name is the localized "logo.label" string.
  /// </summary>
  protected override AutomationPeer OnCreateAutomationPeer() =>
      new PainelPeer(this, "DotMatrixLogo", AutomationControlType.Image,
          () => QuasaLor.Core.Localization.L10n.Painel("logo.label"));
}
