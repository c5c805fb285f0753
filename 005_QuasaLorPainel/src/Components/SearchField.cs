using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

// The filter a library column calls per-keystroke search: a TextBox in the brand
// dress -- Deep well, border, Inter, the accent focus ring, dim hint
// -- with its accessible name tracking the active context. Changed is the per-keystroke filter; the box
// does not filter itself. Escape clears a non-empty box.
public sealed class SearchField : PainelView
{
    private readonly Func<string> _label;
    private readonly TextBox _box = new()
    {
        Padding = new Thickness(10, 6, 10, 6),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(10),
    };

    private readonly SolidColorBrush _background = new();
    private readonly SolidColorBrush _focused = new();
    private readonly SolidColorBrush _text = new();
    private readonly SolidColorBrush _border = new();
    private readonly SolidColorBrush _accent = new();
    private readonly SolidColorBrush _hint = new();

    public SearchField(Func<string> label)
    {
        _label = label;

        // The states the widget styles per: pointer-over borrows the
        // resting brushes (a find field does not hover-shift), the others
        // are the field's own.
        foreach (var key in (string[])["TextControlBackground", "TextControlBackgroundPointerOver"])
        {
            // A brush is shared across state keys, so one colour change in Refresh updates every
            // state at once.
            _box.Resources[key] = _background;
        }

        _box.Resources["TextControlBackgroundFocused"] = _focused;

        foreach (var key in (string[])["TextControlForeground", "TextControlForegroundPointerOver", "TextControlForegroundFocused"])
        {
            _box.Resources[key] = _text;
        }

        foreach (var key in (string[])["TextControlBorderBrush", "TextControlBorderBrushPointerOver"])
        {
            _box.Resources[key] = _border;
        }

        _box.Resources["TextControlBorderBrushFocused"] = _accent;

        foreach (var key in (string[])["TextControlPlaceholderForeground", "TextControlPlaceholderForegroundPointerOver", "TextControlPlaceholderForegroundFocused"])
        {
            _box.Resources[key] = _hint;
        }

        _box.FontFamily = PainelFonts.Inter;
        // Changed fires on every text change, including the clear done by Escape.
        _box.TextChanged += (_, _) => Changed?.Invoke(_box.Text);

        _box.KeyDown += (_, e) =>
        {
            // Escape on an empty box is left unhandled so it can reach an outer handler.
            if (e.Key != Windows.System.VirtualKey.Escape || _box.Text.Length == 0)
            {
                return;
            }

            e.Handled = true;
            _box.Text = "";
        };

        // The wrapper takes no tab stop, so Tab lands directly in the box.
        IsTabStop = false;
        Content = _box;
        Refresh();
    }

    // Moves keyboard focus into the box.
    public void FocusBox() => _box.Focus(FocusState.Keyboard);

    public event Action<string>? Changed;

    public string Text => _box.Text;

    public override void Refresh()
    {
        // The filter well: Deep fill, Border ring, Text typing, a
        // dim Muted hint, and an accent border on focus. The theme's own
        // textbox resources are replaced by these brushes.
        _background.Color = P.Deep;
        _focused.Color = P.Deep;
        _text.Color = P.Text;
        _border.Color = P.Border;
        _accent.Color = P.Accent;
        _hint.Color = P.Muted;

        // Text size is scaled through the context metric.
        _box.FontSize = PainelContext.Metric(14);
        // The label is read again on each Refresh, so the hint and the accessible name follow the
        // current context.
        _box.PlaceholderText = _label();
        AutomationProperties.SetName(_box, _label());
    }
}
