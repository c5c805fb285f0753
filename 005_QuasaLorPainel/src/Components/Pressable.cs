using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Input;

namespace QuasaLor.Painel.Components;

/// <summary>
/// Pointer state, keyboard focus and activation for anything pressable.
/// </summary>
public abstract class Pressable : PainelView
{
    protected bool Hovered { get; private set; }
    protected bool Pressed { get; private set; }

    protected Pressable(bool activates = true)
    {
        if (activates)
        {
            Accessibility.PainelFocus.MakePressable(this, Activate);
        }
        else
        {
            // Without activation the control still takes focus and shows the system focus visual.
            IsTabStop = true;
            UseSystemFocusVisuals = true;
        }

        PointerEntered += (_, _) => Set(true, Pressed);
        PointerExited += (_, _) => Set(false, false);
        PointerCanceled += (_, _) => Set(false, false);
        // Losing capture ends the press but keeps hover, since the pointer may still be over the
        // control.
        PointerCaptureLost += (_, _) => Set(Hovered, false);
        PointerPressed += OnDown;
        PointerReleased += (_, _) => Set(Hovered, false);
        IsEnabledChanged += (_, _) => Refresh();
    }

    protected virtual void Activate() { }

    protected virtual void OnPressStarted()
    {
    }

    private void OnDown(object sender, PointerRoutedEventArgs e)
    {
        // A disabled control never enters the pressed state or starts a press.
        if (!IsEnabled) return;
        Set(Hovered, true);
        OnPressStarted();
    }

    private void Set(bool hovered, bool pressed)
    {
        // Unchanged state skips the refresh, so repeated pointer events cost nothing.
        if (hovered == Hovered && pressed == Pressed) return;
        Hovered = hovered;
        Pressed = pressed;
        Refresh();
    }

    // Shared by every subclass: dimming when disabled, the focus styling and the corner radius.
    protected void RefreshFocus(double radius)
    {
        // Disabled controls dim to 40% opacity instead of being restyled per subclass.
        Opacity = IsEnabled ? 1.0 : 0.4;
        Accessibility.PainelFocus.Apply(this, P);
        CornerRadius = new CornerRadius(radius);
    }
}
