/*
 * Draws one folder's children as arc paths on a fixed 640-unit canvas, with a central disc that
 * shows the name, size and a detail line for the node on display. Show rebuilds the arcs from
 * SunburstLayout for a new focus. Pointer moves and taps are hit-tested against the current
 * segments and passed to the channel as hover, go up, open or cursor changes. When the focus
 * changes and motion is allowed, a sweep tied to CompositionTarget.Rendering reveals arcs by start
 * angle over 600 ms, then unhooks itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace QuasaLor.App.Channels;

/// <summary>The sunburst of one folder: its children as arcs sized by what they take, the
/// folder in the middle. Going up, opening and pointing are the channel's. The sweep is the
/// only motion here.</summary>
internal sealed partial class SunburstView : PainelView
{
    /// <summary>
    /// Side is a const, so it is already fixed when this static field is built even though it is
    /// declared below.
    /// </summary>
    private static readonly SunburstGeometry Geometry = new(Side);

    private const double Side = 640;
    private const double SweepMilliseconds = 600;
    private readonly LensChannel _channel;
    private readonly Canvas _canvas;
    private readonly Ellipse _disc;
    private readonly PainelText _discName;
    private readonly LedNumber _discSize;
    private readonly PainelText _discDetail;
    /// <summary>
    /// Keeps each shape with its segment so Show can remove the old shapes and the sweep can reveal
    /// each one by its start angle.
    /// </summary>
    private readonly List<(SunburstSegment Segment, Path Shape)> _arcs = [];
    /// <summary>
    /// Holds only segments that passed IsVisible, and is the only list hit tests see.
    /// </summary>
    private IReadOnlyList<SunburstSegment> _segments = [];
    private DiskNode? _focus;
    private DateTime _sweepStart;
    private bool _sweeping;

    private DiskNode? Shown
    {
        // The highlighted node wins only when the current focus contains it, found by path;
        // otherwise the focus itself is shown. Before the first Show both are null.
        get => _channel.Highlighted is { } highlighted && _focus?.Find(highlighted.Path) is not null ? highlighted : _focus;
    }

    public SunburstView(LensChannel channel)
    {
        _channel = channel;
        _canvas = new Canvas
        {
            Width = Side,
            Height = Side,
            Background = PainelBrushes.Brush(Colors.Transparent),
        };
        _disc = new Ellipse { StrokeThickness = 1, IsHitTestVisible = false };
        _discName = new PainelText(() =>
        {
            DiskNode? disc = Shown;
            return disc is null ? "" : channel.DisplayName(disc);
        }, 12, MonoTone.Muted, PainelFonts.Mono, null, false, false, false, true, 0.12)
        {
            HorizontalAlignment = HorizontalAlignment.Center,
        };

        // The number LED: the size of what is shown.
        _discSize = LedNumber.Bytes(() => Shown?.Size ?? 0, 38, 17);
        _discSize.HorizontalAlignment = HorizontalAlignment.Center;
        _discDetail = new PainelText(DiscDetail, 11, MonoTone.Muted, PainelFonts.Mono, null, false, false, false, true)
        {
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        // The text margin is a tenth of the diameter on each side, which keeps the labels inside
        // the circle.
        double discSize = Geometry.DiscRadius * 2;
        _disc.Width = _disc.Height = discSize;
        StackPanel discText = new()
        {
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(discSize * 0.1, 0, discSize * 0.1, 0),
        };
        discText.Children.Add(_discName);
        discText.Children.Add(_discSize);
        discText.Children.Add(_discDetail);

        Grid disc = new() { Width = discSize, Height = discSize, IsHitTestVisible = false };
        disc.Children.Add(_disc);
        disc.Children.Add(discText);
        // The disc is centred on the geometry's middle, and z-index 1 keeps it above arcs added
        // later. It does not take hits, so taps on it reach the canvas and are tested there.
        Canvas.SetLeft(disc, Geometry.Middle - discSize / 2);
        Canvas.SetTop(disc, Geometry.Middle - discSize / 2);
        Canvas.SetZIndex(disc, 1);
        _canvas.Children.Add(disc);

        _canvas.PointerMoved += (_, e) =>
        {
            Windows.Foundation.Point point = e.GetCurrentPoint(_canvas).Position;
            // Anything but an arc, the centre included, clears the hover.
            channel.SetHovered(Geometry.Hit(point.X, point.Y, _segments) is SunburstHit.Arc hit ? hit.Segment.Node : null);
        };
        _canvas.PointerExited += (_, _) => channel.SetHovered(null);

        // A click in the middle goes up, on a folder with children opens that folder, and on any
        // other arc points the cursor at it.
        _canvas.Tapped += (_, e) =>
        {
            switch (Geometry.Hit(e.GetPosition(_canvas).X, e.GetPosition(_canvas).Y, _segments))
            {
                case SunburstHit.Center:
                    channel.GoUp(false);
                    break;
                // This case must come before the general arc case. A file or an empty folder falls
                // through to moving the cursor, and any other hit does nothing.
                case SunburstHit.Arc { Segment.Node: { IsDirectory: true, Children: { Count: > 0 } } target }:
                    channel.Open(target, false);
                    break;
                case SunburstHit.Arc arc:
                    channel.SetCursor(arc.Segment.Node);
                    break;
            }
        };
        IsTabStop = false;
        // The Viewbox scales the canvas uniformly, and positions are read relative to the canvas,
        // so hit tests stay in its 640-unit space.
        Content = new Viewbox { Stretch = Stretch.Uniform, Child = _canvas };
        PainelA11y.Decoration(this);
        // Detaches the Rendering handler when the view leaves the tree, so frames stop driving a
        // view no longer shown.
        Unloaded += (_, _) => StopSweep();
        Refresh();
    }

    private string DiscDetail()
    {
        if (_focus is null || Shown is not { } disc) return "";
        // At the focus itself the detail is a go-up hint when going up is possible, else the item
        // count. A highlighted child shows its share of the focus size.
        if (disc == _focus) return _channel.CanGoUp ? L10n.String("lens.center.up") : L10n.String("lens.items %lld", _focus.ItemCount);
        return L10n.String("lens.center.share %@ %@", DiskNode.Share(disc.Size, _focus.Size, CultureInfo.CurrentCulture), _channel.DisplayName(_focus));
    }

    /// <summary>Draws the disc of one folder.</summary>
    public void Show(DiskNode focus)
    {
        // Worked out before the overwrite, so redrawing the same folder repaints without a new
        // sweep.
        bool changed = focus != _focus;
        _focus = focus;
        foreach ((SunburstSegment _, Path shape) in _arcs) _canvas.Children.Remove(shape);
        _arcs.Clear();
        _segments = [.. SunburstLayout.Segments(focus, 0.002).Where(Geometry.IsVisible)];
        foreach (SunburstSegment segment in _segments)
        {
            Path shape = Arc(segment);
            _arcs.Add((segment, shape));
            _canvas.Children.Add(shape);
        }
        Paint();
        if (changed && PainelMotion.Allowed) StartSweep();
    }

    private void StartSweep()
    {
        foreach ((SunburstSegment _, Path shape) in _arcs) shape.Visibility = Visibility.Collapsed;
        _sweepStart = DateTime.UtcNow;
        // A sweep already running just restarts from now, without subscribing Sweep a second time.
        if (_sweeping) return;
        _sweeping = true;
        CompositionTarget.Rendering += Sweep;
    }

    private void StopSweep()
    {
        if (!_sweeping) return;
        _sweeping = false;
        CompositionTarget.Rendering -= Sweep;
        foreach ((SunburstSegment _, Path shape) in _arcs) shape.Visibility = Visibility.Visible;
    }

    private void Sweep(object? sender, object e)
    {
        double elapsed = (DateTime.UtcNow - _sweepStart).TotalMilliseconds / SweepMilliseconds;
        if (elapsed >= 1) { StopSweep(); return; }
        // Eases out: at half the time, 1 − 0.5² = 0.75 of the turn, 1.5π, is reached. Arcs are
        // only ever made visible here; StopSweep shows any left once the time runs out.
        double angle = (1 - Math.Pow(1 - elapsed, 2)) * Math.PI * 2;
        foreach ((SunburstSegment segment, Path shape) in _arcs)
            if (segment.Start < angle) shape.Visibility = Visibility.Visible;
    }

    public override void Refresh()
    {
        _disc.Fill = PainelBrushes.Brush(P.Bg);
        _disc.Stroke = PainelBrushes.Brush(P.Border);
        Paint();
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "SunburstView", AutomationControlType.Image, () => L10n.String("lens.map"), null);
}
