using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

namespace QuasaLor.Painel.Accessibility;

/// <summary>
/// The focus ring and the keyboard behaviour the Painel owes every screen. The
/// ring is the system one recoloured to an accent outline.
/// </summary>
public static class PainelFocus
{
    public static void Apply(FrameworkElement element, PainelPalette palette)
    {
        element.FocusVisualPrimaryBrush = PainelBrushes.Brush(palette.Accent);
        element.FocusVisualSecondaryBrush = PainelBrushes.Brush(palette.Bg);
        // Only the primary ring is drawn. With secondary thickness 0 the background brush never
        // shows.
        element.FocusVisualPrimaryThickness = new Thickness(2);
        element.FocusVisualSecondaryThickness = new Thickness(0);
        // A negative margin pushes the ring 3 pixels outside the element's bounds.
        element.FocusVisualMargin = new Thickness(-3);
    }

    /// <summary>
    /// Give a presented-as-a-button surface the keyboard a button has to be:
    /// tabbed to, and activated with Enter or Space, as well as by a tap.
    /// </summary>
    public static void MakePressable(Control control, Action activate)
    {
        control.IsTabStop = true;
        control.UseSystemFocusVisuals = true;
        control.KeyDown += (_, e) =>
        {
            if (e.Key is not (VirtualKey.Enter or VirtualKey.Space))
            {
                return;
            }

            // Enter and Space are marked handled even when the control is disabled, so they never
            // fall through to a parent handler.
            e.Handled = true;
            // Auto-repeat is ignored, so holding the key activates the control once.
            if (!e.KeyStatus.WasKeyDown && control.IsEnabled)
            {
                activate();
            }
        };
        control.Tapped += (_, e) =>
        {
            e.Handled = true;
            if (control.IsEnabled)
            {
                activate();
            }
        };
    }

    /// <summary>
    /// Take tab stop and a focus ring only while there is somewhere to scroll to.
    /// A scroller that fits wants neither.
    /// </summary>
    public static void ScrollsWithKeyboard(ScrollViewer scroller)
    {
        scroller.UseSystemFocusVisuals = true;
        scroller.GotFocus += (_, _) =>
        {
            // The palette is applied on each focus, so the ring follows a theme switch made since
            // the last focus.
            Apply(scroller, PainelContext.Palette);
            // Around the region, not outside it: a ring clear of the window
            // edge has nothing to sit behind and looks like a printing fault.
            scroller.FocusVisualMargin = new Thickness(0);
        };
        scroller.LayoutUpdated += (_, _) =>
        {
            // This runs on every layout pass, and the property is written only when it changes, to
            // avoid churn.
            var scrollable = scroller.ScrollableHeight > 0;
            if (scroller.IsTabStop != scrollable)
                scroller.IsTabStop = scrollable;
        };
    }

    /// <summary>Escape backs out of a dialog or a modal.</summary>
    public static void CancelOnEscape(this UIElement root, Action cancel)
    {
        var accelerator = new KeyboardAccelerator { Key = VirtualKey.Escape };
        accelerator.Invoked += (_, args) =>
        {
            args.Handled = true;
            cancel();
        };
        root.KeyboardAccelerators.Add(accelerator);
        // Hidden keeps Escape out of tooltips.
        root.KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>Enter confirms a dialog.</summary>
    public static void ConfirmOnEnter(this UIElement root, Action confirm)
    {
        root.KeyDown += (_, e) =>
        {
            if (e.Key != VirtualKey.Enter)
            {
                return;
            }

            e.Handled = true;
            // This fires even when a focused child such as a button also handles Enter, unless the
            // child marks the event handled first.
            if (!e.KeyStatus.WasKeyDown)
            {
                confirm();
            }
        };
    }
}
