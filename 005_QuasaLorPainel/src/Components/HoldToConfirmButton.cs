/*
 * Implements a key whose action runs only after it is held down for the full hold time; a quick
 * press or a keyboard or screen reader activation opens a confirmation dialog instead. The
 * constructor stacks a plain key and its labels under an accent copy of the same key. That copy is
 * clipped by a rectangle whose horizontal scale animates from 0 to 1 while the pointer stays down.
 * If the animation completes while the hold is still active, Fire runs the action. Releasing,
 * leaving, losing capture or drifting too far goes through Release, which rewinds the fill and may
 * show a short hint. Refresh re-reads every string and colour, so it can be called again after a
 * language or theme change.
 */
using System.Globalization;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.System;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueueTimer = Microsoft.UI.Dispatching.DispatcherQueueTimer;

namespace QuasaLor.Painel.Components;

/// <summary>A button you can't press by accident: hold it and the fill sweeps left to right until the action fires.</summary>
public sealed class HoldToConfirmButton : Pressable
{
    /// <summary>
    /// Texts are held as functions so that each Refresh reads them again instead of keeping the
    /// strings from construction time.
    /// </summary>
    readonly Func<string> _title;
    readonly Func<string> _confirmTitle;
    readonly Func<string> _confirmMessage;
    readonly Func<string> _caption;
    readonly Action _action;
    readonly KeySize _size;
    /// <summary>
    /// Stored in milliseconds: the default 1.2 seconds becomes 1200.
    /// </summary>
    readonly double _holdMilliseconds;
    readonly bool _doto;
    const double MaxDrift = 24; // pixels the pointer may wander before the hold is cancelled

    readonly Rectangle _key = new() { StrokeThickness = 1 };
    readonly TextBlock _label = new() { HorizontalAlignment = HorizontalAlignment.Center };
    readonly TextBlock _captionText = new() { HorizontalAlignment = HorizontalAlignment.Center };
    readonly StackPanel _labels = new() { VerticalAlignment = VerticalAlignment.Center, Spacing = 10 };
    readonly TextBlock _hint = new() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Opacity = 0, TextTrimming = TextTrimming.CharacterEllipsis };

    /// <summary>
    /// An accent copy of the key and labels, lined up exactly over the plain ones; the clip decides
    /// how much of it shows.
    /// </summary>
    readonly Grid _fill = new() { IsHitTestVisible = false };
    readonly Rectangle _fillKey = new();
    readonly TextBlock _fillLabel = new() { HorizontalAlignment = HorizontalAlignment.Center };
    readonly TextBlock _fillCaption = new() { HorizontalAlignment = HorizontalAlignment.Center };
    readonly StackPanel _fillLabels = new() { VerticalAlignment = VerticalAlignment.Center, Spacing = 10 };
    readonly RectangleGeometry _clip = new();
    /// <summary>
    /// The scale has no center set, so it grows from the left edge: ScaleX 0.5 on a 200-pixel-wide
    /// key shows the left 100 pixels.
    /// </summary>
    readonly ScaleTransform _progress = new() { ScaleX = 0 };

    // Quick white flash when it finally fires, so the confirmed action shows on screen.
    readonly Rectangle _flash = new() { IsHitTestVisible = false, Opacity = 0, Fill = PainelBrushes.Brush(Windows.UI.Color.FromArgb(89, 255, 255, 255)) };

    // Accent border drawn over the key.
    readonly Rectangle _outline = new() { StrokeThickness = 1, IsHitTestVisible = false };

    readonly DispatcherQueueTimer _hintTimer;
    Storyboard? _running;
    /// <summary>
    /// _holding is true only between a press and its release or fire; _fired records that the last
    /// hold completed.
    /// </summary>
    bool _holding, _fired;
    /// <summary>
    /// The default point means no origin has been recorded for the current hold yet.
    /// </summary>
    Point _origin;
    DateTime _started;

    public HoldToConfirmButton(Func<string> title, Action action, Func<string>? confirmTitle = null, Func<string>? confirmMessage = null,
        KeySize size = KeySize.Regular, double holdSeconds = 1.2, bool doto = false, Func<string>? caption = null) : base(activates: false)
    {
        (_title, _action, _size, _holdMilliseconds, _doto, _caption) = (title, action, size, holdSeconds * 1000, doto, caption);
        // Dialog texts fall back to the shared localized strings when none are given.
        _confirmTitle = confirmTitle ?? (() => L10n.Painel("hold.confirm.title"));
        _confirmMessage = confirmMessage ?? (() => L10n.Painel("hold.confirm.message"));

        _clip.Transform = _progress;
        _fill.Clip = _clip;
        _fill.Children.Add(_fillKey);
        _labels.Children.Add(_label);
        _fillLabels.Children.Add(_fillLabel);
        // The caption rows are added only when a caption is given, so the stack spacing leaves no
        // gap for an empty line.
        if (caption is not null) { _labels.Children.Add(_captionText); _fillLabels.Children.Add(_fillCaption); }
        _fill.Children.Add(_fillLabels);

        var content = new Grid();
        // Later children draw on top: the fill covers the labels and hint, and the outline and
        // flash sit above the fill.
        foreach (UIElement layer in new UIElement[] { _key, _labels, _hint, _fill, _outline, _flash })
            content.Children.Add(PainelA11y.Decoration(layer));
        // The clip must follow the control's size, or the fill would not cover the whole key when
        // fully scaled.
        content.SizeChanged += (_, e) => _clip.Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height);
        Content = content;

        // The timer comes from the current thread's queue, so the control must be created on a
        // thread that has a dispatcher queue.
        _hintTimer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        _hintTimer.Interval = TimeSpan.FromSeconds(1.8);
        _hintTimer.IsRepeating = false;
        // A one-shot timer puts the labels back 1.8 seconds after the hint appears.
        _hintTimer.Tick += (_, _) => ShowHint(false);

        KeyDown += OnKey;
        PointerMoved += OnMoved;
        // Every way a pointer press can end leads to Release; the _holding check there makes
        // repeated calls harmless.
        PointerReleased += (_, _) => Release();
        PointerExited += (_, _) => Release();
        PointerCaptureLost += (_, _) => Release();
        PointerCanceled += (_, _) => Release();
        Refresh();
    }

    // A keyboard can't hold in a way a timer can follow, so Enter or Space asks for confirmation instead.
    void OnKey(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key is not (VirtualKey.Enter or VirtualKey.Space)) return;

        // Enter and Space are marked handled even on repeats so that they do not reach any other
        // handler.
        e.Handled = true;
        // Auto-repeat while the key stays down must not stack up further confirmations.
        if (e.KeyStatus.WasKeyDown) return;

        AskInstead();
    }

    void AskInstead()
    {
        // This also applies to automation Invoke, which does not pass through the pointer or key
        // paths.
        if (!IsEnabled) return;

        PainelDialog.Present(_confirmTitle, _confirmMessage, _title, _action);
    }

    protected override void OnPressStarted()
    {
        PainelSound.Click();
        _fired = false;
        _holding = true;
        _started = DateTime.UtcNow;
        _hintTimer.Stop();
        ShowHint(false);

        // Any earlier sweep is stopped and the scale reset, so a new press always starts from an
        // empty fill.
        _running?.Stop();
        _progress.ScaleX = 0;
        _running = PainelMotion.Linear(_progress, nameof(ScaleTransform.ScaleX), 1, _holdMilliseconds);
        // The hold may have ended just as the storyboard finished, so the action fires only if the
        // hold is still active.
        _running.Completed += (_, _) => { if (_holding) Fire(); };
        _running.Begin();
    }

    // Moving too far while holding cancels the hold.
    void OnMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_holding) return;
        Point position = e.GetCurrentPoint(this).Position;
        // The origin is the first move after the press, not the press point itself.
        if (_origin == default) _origin = position;
        // A move of 25 pixels on either axis passes the 24-pixel limit and cancels the hold.
        if (Math.Abs(position.X - _origin.X) > MaxDrift || Math.Abs(position.Y - _origin.Y) > MaxDrift) Release();
    }

    void Release()
    {
        // Cleared before the early return so a stale origin never carries into the next press.
        _origin = default;
        if (!_holding) return;
        _holding = false;
        // The current scale is read before Stop, because stopping a storyboard puts the property
        // back to its value from before the animation; writing it back lets the rewind start from
        // where the fill stopped.
        double current = _progress.ScaleX;
        _running?.Stop();
        _running = null;
        _progress.ScaleX = current;
        // With a 1200 ms hold, letting go before 1080 ms shows the hint; a hold that has already
        // fired never shows it.
        if (!_fired && (DateTime.UtcNow - _started).TotalMilliseconds < _holdMilliseconds * 0.9) ShowHint(true);
        PainelMotion.To(_progress, nameof(ScaleTransform.ScaleX), 0, 300);
    }

    void Fire()
    {
        _fired = true;
        // Clearing _holding here means the pointer release that follows returns early from
        // Release, with no hint and no second rewind.
        _holding = false;
        _origin = default;
        _progress.ScaleX = 1;
        _running = null;
        PainelMotion.To(_progress, nameof(ScaleTransform.ScaleX), 0, 300);
        if (PainelMotion.Allowed) { _flash.Opacity = 1; PainelMotion.To(_flash, nameof(Rectangle.Opacity), 0, 350); }
        // The action runs last, after the visual state has been reset.
        _action();
    }

    void ShowHint(bool show)
    {
        _labels.Opacity = show ? 0 : 1;
        _hint.Opacity = show ? 1 : 0;
        // Hiding the hint does not stop the timer; OnPressStarted stops it itself.
        if (show) _hintTimer.Start();
    }

    public override void Refresh()
    {
        bool large = _size == KeySize.Large;
        double radius = large ? 14 : 10;
        string title = _title().ToUpper(CultureInfo.CurrentCulture);

        // A large key has a minimum height of 60 and a regular key 40, both passed through Metric.
        MinHeight = PainelContext.Metric(large ? 60 : 40);
        MinWidth = 0;

        // All four rectangles use the same radius so the fill, outline and flash line up with the
        // key's corners.
        foreach (Rectangle layer in new[] { _key, _fillKey, _outline, _flash })
            layer.RadiusX = layer.RadiusY = radius;

        _key.Fill = PainelBrushes.Brush(PainelView.P.Raised);
        _fillKey.Fill = PainelBrushes.Brush(PainelView.P.Accent);
        _outline.Stroke = PainelBrushes.Brush(PainelView.P.Accent);

        Thickness labelMargin = new(PainelContext.Metric(large ? 26 : 14), 4, PainelContext.Metric(large ? 26 : 14), 4);
        // Both titles get the same font and margin and differ only in colour, so the accent title
        // sits exactly over the plain one.
        foreach ((TextBlock text, Windows.UI.Color color) in new[] { (_label, PainelView.P.Text), (_fillLabel, PainelView.P.OnAccent) })
        {
            // The Doto face is always set at size 28, whatever the key size.
            if (_doto) PainelFonts.Set(text, PainelFonts.Doto, 28, FontWeights.Black, 0.06);
            else PainelFonts.Set(text, PainelFonts.MonoMedium, large ? 13 : 11, FontWeights.Medium, 0.14);
            text.Text = title;
            text.Foreground = PainelBrushes.Brush(color);
            text.Margin = labelMargin;
        }

        foreach ((TextBlock text, Windows.UI.Color color) in new[] { (_captionText, PainelView.P.Muted), (_fillCaption, PainelView.P.OnAccent) })
        {
            PainelFonts.Set(text, PainelFonts.Mono, 12, null, 0.14);
            // Caption blocks are filled even without a caption, with an empty string, although
            // they were never added to the layout.
            text.Text = (_caption?.Invoke() ?? "").ToUpper(CultureInfo.CurrentCulture);
            text.Foreground = PainelBrushes.Brush(color);
        }

        PainelFonts.Set(_hint, PainelFonts.MonoMedium, large ? 13 : 11, FontWeights.Medium, 0.14);
        _hint.Text = L10n.Painel("hold.release").ToUpper(CultureInfo.CurrentCulture);
        _hint.Foreground = PainelBrushes.Brush(PainelView.P.Accent);
        _hint.Margin = new Thickness(10, 0, 10, 0);

        string hint = L10n.Painel("hold.hint");
        ToolTipService.SetToolTip(this, hint);
        AutomationProperties.SetHelpText(this, hint);
        RefreshFocus(radius);
    }

    // Invoke only gives the screen reader the same confirmation the keyboard gets - never the destructive action itself.
    protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "HoldToConfirmButton", AutomationControlType.Button, _title)
    {
        Invoke = AskInstead,
    };
}
