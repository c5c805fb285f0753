using System;
using System.Collections.Generic;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Windows.UI;

namespace QuasaLor.Painel.Components;

// A thin ruled line that doubles as the daemon's coarse scan progress:
// segments of a ruled line, a scan head crossing the line and a short
// afterglow behind it. With motion off, the first N segments are lit
// instead.
//
// The motion is composition, not layout: every segment lives on one
// ContainerVisual, and a looping ColorKeyFrameAnimation per segment walks
// the head across by stepping each segment's brush -- the head to the
// accent, its tail from quiet text to the dim ledger.
public sealed class ScanSweep : PainelView
{
    // Seconds one sweep takes to cross the line.
    private const double Crossing = 1.4;

    // The gap between segments.
    private const double Spacing = 4;

    // Afterglow length, in segments, behind the head.
    private const int TailLength = 6;

    private readonly int _cells;
    private readonly ContainerVisual _container;
    private readonly Compositor _compositor;

    // The coarse share filled, or null while indeterminate.
    private double? _fraction;

    // What the sweep last ran with, so an unchanged restyle does not
    // restart the brush animations, which repaints as a visible flash.
    private (Color Accent, Color Text, Color Quiet, bool Sweeping)? _painted;

    private readonly Canvas _host = new();
    private readonly List<(SpriteVisual Sprite, CompositionColorBrush Brush)> _sprites = [];

    public ScanSweep(double? fraction = null, int cells = 48)
    {
        _fraction = fraction;
        _cells = cells;
        _compositor = ElementCompositionPreview.GetElementVisual(_host).Compositor;
        _container = _compositor.CreateContainerVisual();
        ElementCompositionPreview.SetElementChildVisual(_host, _container);
        for (var i = 0; i < cells; i++)
        {
            var brush = _compositor.CreateColorBrush();
            var sprite = _compositor.CreateSpriteVisual();
            sprite.Brush = brush;
            _container.Children.InsertAtTop(sprite);
            _sprites.Add((sprite, brush));
        }

        // Sprites are laid out in pixels from the host's size, so every resize re-places them.
        _host.SizeChanged += (_, e) => Place(e.NewSize.Width, e.NewSize.Height);
        Content = _host;
        PainelA11y.Decoration(this);
        Height = 40;
        Refresh();
    }

    // Null is indeterminate; a value is the coarse share filled.
    public double? Fraction
    {
        get => _fraction;
        set
        {
            _fraction = value;
            // With motion allowed the sweep runs whatever the fill, so only
            // the still paint needs a refresh.
            if (!PainelMotion.Allowed)
            {
                Refresh();
            }
        }
    }

    private void Place(double width, double height)
    {
        // Each segment's width shares out what the gaps leave; 48 cells in 240 px leave 240 - 47*4
        // = 52 px, about 1.08 px each. A line too narrow for the gaps gives zero-width segments
        // rather than a negative size.
        var cell = Math.Max((width - Spacing * (_cells - 1)) / _cells, 0);
        for (var i = 0; i < _cells; i++)
        {
            _sprites[i].Sprite.Offset = new System.Numerics.Vector3((float)(i * (cell + Spacing)), 0, 0);
            _sprites[i].Sprite.Size = new System.Numerics.Vector2((float)cell, (float)height);
        }
    }

    public override void Refresh()
    {
        if (!PainelMotion.Allowed)
        {
            // No motion: paint the still fill, and forget the sweep's
            // colours so a later Refresh with motion starts it afresh.
            _painted = null;
            // The fill rounds to whole segments: a fraction of 0.5 over 48 cells lights 24, and a
            // fraction of 1 lights them all.
            var filled = (int)Math.Round((_fraction ?? 0) * _cells);
            for (var i = 0; i < _cells; i++)
            {
                var brush = _sprites[i].Brush;
                // Any running sweep is stopped before the still colour is set; otherwise the
                // animation keeps overriding the brush.
                brush.StopAnimation("Color");
                brush.Color = _fraction is null
                    ? WithAlpha(P.Text, 0.25)
                    : i < filled ? P.Text : P.LedOff;
            }

            return;
        }

        // Motion allowed: the sweep runs, restarted only when its colours
        // changed.
        var look = (P.Accent, P.Text, P.LedOff, Sweeping: true);
        // An unchanged look keeps the animations running, so a restyle does not restart them.
        if (_painted == look)
        {
            return;
        }

        _painted = look;
        Run();
    }

    private void Run()
    {
        // One cycle is the crossing plus the tail plus one slot, so the tail clears the last
        // segment before the head re-enters at segment 0; with 48 cells and a tail of 6 that is 55
        // slots, each about 25 ms of the 1.4 s crossing.
        var span = _cells + TailLength + 1;
        // Hold each segment on its keyframe value between keys, so the
        // sweep steps cell to cell rather than easing through the tail.
        var step = _compositor.CreateStepEasingFunction(1);

        var i = 0;

        // Segment i at slot s is lit by the head sitting at slot (s - i):
        // position 0 is the head itself, the next TailLength positions
        // behind it are the fading tail, and everything else is quiet.
        Color At(int slot)
        {
            // Adding span before the modulo keeps the distance non-negative when the head has not
            // yet reached segment i.
            var behind = (slot - i + span) % span;
            if (behind == 0)
            {
                return P.Accent;
            }

            // The tail fades in even steps from 0.73 alpha one slot behind the head down to 0.13
            // six slots behind.
            return behind <= TailLength
                ? WithAlpha(P.Text, 0.85 - (behind * 0.12))
                : P.LedOff;
        }

        for (; i < _cells; i++)
        {
            var animation = _compositor.CreateColorKeyFrameAnimation();
            animation.InsertKeyFrame(0f, At(0), step);
            for (var slot = 1; slot < span; slot++)
            {
                animation.InsertKeyFrame((float)slot / span, At(slot), step);
            }

            // The closing key repeats slot 0, so the loop wraps to the same colour it started on.
            animation.InsertKeyFrame(1f, At(0), step);

            // Each segment gets its own animation, its keyframes offset by
            // the segment's index.
            animation.Duration = TimeSpan.FromSeconds(Crossing);
            animation.IterationBehavior = AnimationIterationBehavior.Forever;
            _sprites[i].Brush.StartAnimation("Color", animation);
        }
    }

    private static Color WithAlpha(Color color, double alpha) =>
        Color.FromArgb((byte)(255 * alpha), color.R, color.G, color.B);
}
