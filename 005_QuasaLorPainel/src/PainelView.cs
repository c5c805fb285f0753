/*
 * Supplies the panel's shared visual building blocks: stroked vector icons, animations that honour
 * the system setting, a UserControl base that re-renders on context changes, and a composition
 * glow. PainelView subscribes its Refresh to PainelContext.Changed while loaded. PainelMotion and
 * GlowLayer read PainelContext on every call, so the animation setting and the palette's glow flag
 * take effect without rebuilding controls.
 */
using System;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using QuasaLor.Painel.Accessibility;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace QuasaLor.Painel;

public static class PainelIcons
{
    /// <summary>
    /// Each entry is XAML path markup with coordinates inside a 0 to 16 square; an enum value
    /// without an entry throws.
    /// </summary>
    private static string Data(PainelIcon icon) => icon switch
    {
        PainelIcon.Check => "M3,8.5 L6.5,12 L13,4.5",
        PainelIcon.Power => "M8,1.5 V7.5 M4.6,3.6 A5.4,5.4 0 1 0 11.4,3.6",
        PainelIcon.Close => "M4,4 L12,12 M12,4 L4,12",
        PainelIcon.Search => "M7,2.5 A4.5,4.5 0 1 1 7,11.5 A4.5,4.5 0 1 1 7,2.5 M10.4,10.4 L14,14",
        PainelIcon.Gear => "M8,5.5 A2.5,2.5 0 1 1 8,10.5 A2.5,2.5 0 1 1 8,5.5 M8,1.5 V3.5 M8,12.5 V14.5 M1.5,8 H3.5 M12.5,8 H14.5 M3.4,3.4 L4.8,4.8 M11.2,11.2 L12.6,12.6 M3.4,12.6 L4.8,11.2 M11.2,4.8 L12.6,3.4",
        PainelIcon.Feedback => "M2.5,3 H13.5 V11 H7 L4,14 V11 H2.5 Z M5,6 H11 M5,8.5 H9",
        PainelIcon.ChevronDown => "M3.5,6 L8,10.5 L12.5,6",
        PainelIcon.ArrowRight => "M2.5,8 H13 M9,4 L13,8 L9,12",
        PainelIcon.ArrowLeft => "M13.5,8 H3 M7,4 L3,8 L7,12",
        PainelIcon.Folder => "M2,4 H6.5 L8,5.5 H14 V12.5 H2 Z",
        PainelIcon.Rescan => "M13,8 A5,5 0 1 1 11.5,4.5 M11.5,1.5 V4.5 H8.5",
        PainelIcon.Stop => "M4,4 H12 V12 H4 Z",
        PainelIcon.Warning => "M8,2 L14.5,13.5 H1.5 Z M8,6.5 V9.5 M8,11.2 V11.9",
        _ => throw new ArgumentOutOfRangeException(nameof(icon)),
    };

    /// <summary>A thin-stroked, centered icon; round caps/joins match the design's line weight and
    /// hit-testing is off so a tap lands on the surrounding control.</summary>
    public static Path Make(PainelIcon icon, double side, double weight = 1.6)
    {
        // Stretch.Uniform scales the geometry's own bounds to side, so a figure with a smaller
        // extent is enlarged more than one spanning the full square.
        Path path = new() { Data = (Geometry)XamlBindingHelper.ConvertValue(typeof(Geometry), Data(icon)), Width = side, Height = side, Stretch = Stretch.Uniform, StrokeThickness = weight, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, IsHitTestVisible = false };
        return PainelA11y.Decoration(path);
    }
}

public static class PainelMotion
{
    public static bool Allowed => PainelContext.System.AnimationsEnabled;

    public static void To(DependencyObject target, string property, double to, double milliseconds, EasingFunctionBase? easing = null, Action? completed = null)
    {
        // With animations off the duration becomes 0, so the property still lands on the target
        // value; without an explicit easing a cubic ease-out is used.
        Storyboard board = Storyboard(target, property, to, Allowed ? milliseconds : 0, easing ?? new CubicEase { EasingMode = EasingMode.EaseOut });
        if (completed is not null) board.Completed += (_, _) => completed();
        board.Begin();
    }

    /// <summary>
    /// Unlike To, this ignores the animation setting, applies no easing and does not start the
    /// storyboard, so the caller must call Begin.
    /// </summary>
    public static Storyboard Linear(DependencyObject target, string property, double to, double milliseconds) => Storyboard(target, property, to, milliseconds, null);

    private static Storyboard Storyboard(DependencyObject target, string property, double to, double milliseconds, EasingFunctionBase? easing)
    {
        // EnableDependentAnimation lets layout properties such as Width or Height animate on the
        // UI thread; without it such animations do not run.
        DoubleAnimation animation = new() { To = to, Duration = TimeSpan.FromMilliseconds(milliseconds), EasingFunction = easing, EnableDependentAnimation = true };
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(animation, target);
        Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTargetProperty(animation, property);
        Storyboard board = new();
        board.Children.Add(animation);
        return board;
    }
}

/// <summary>Panel UserControl base that refreshes whenever the shared theme, system settings or language change.</summary>
public abstract class PainelView : UserControl
{
    private bool _listening;
    public abstract void Refresh();
    protected PainelView()
    {
        // Loaded can fire more than once, so the flag keeps Refresh from being added twice;
        // refreshing on every load also picks up changes made while the view was unloaded.
        Loaded += (_, _) =>
        {
            if (!_listening) PainelContext.Changed += Refresh;
            _listening = true;
            Refresh();
        };
        // Unsubscribing on unload stops the static event from holding detached views alive and
        // refreshing them.
        Unloaded += (_, _) => { PainelContext.Changed -= Refresh; _listening = false; };
    }
    protected static PainelPalette P => PainelContext.Palette;
}

/// <summary>A canvas that casts a composition drop-shadow glow in the shape of the given element.</summary>
public sealed class GlowLayer : Canvas
{
    private readonly SpriteVisual _sprite;
    private readonly DropShadow _shadow;
    public GlowLayer(Shape shape)
    {
        IsHitTestVisible = false;
        AutomationProperties.SetAccessibilityView(this, AccessibilityView.Raw);
        // The sprite hangs off this canvas's own composition visual, and the shadow is masked by
        // the shape's alpha so the glow follows its outline.
        Compositor compositor = ElementCompositionPreview.GetElementVisual(this).Compositor;
        _sprite = compositor.CreateSpriteVisual();
        _shadow = compositor.CreateDropShadow();
        _shadow.Mask = shape.GetAlphaMask();
        _sprite.Shadow = _shadow;
        ElementCompositionPreview.SetElementChildVisual(this, _sprite);
        // The sprite has no size of its own and follows the canvas only through layout size
        // changes.
        SizeChanged += (_, e) => _sprite.Size = new System.Numerics.Vector2((float)e.NewSize.Width, (float)e.NewSize.Height);
    }
    public void Set(Windows.UI.Color color, double blur, double opacity)
    {
        // Hidden when opacity is zero or below or the palette has no glow; the early return leaves
        // the previous colour and blur unchanged.
        bool visible = opacity > 0 && PainelContext.Palette.HasGlow;
        _sprite.IsVisible = visible;
        if (!visible) return;
        _shadow.Color = color;
        // The blur argument is doubled, so a blur of 6 becomes a radius of 12.
        _shadow.BlurRadius = (float)(blur * 2);
        _shadow.Opacity = (float)opacity;
    }
}
