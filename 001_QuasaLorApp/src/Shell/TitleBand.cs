using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.App.Shell;

/// <summary>
/// The shell's titlebar band: the window's drag region with the mono
/// word; whatever goes beside the word lives at the band's full height.
/// It paints nothing but its word.
/// </summary>
internal sealed partial class TitleBand : PainelView
{
    /// <summary>
    /// Fixed band height, in the painel's units; the trailing column spans it.
    /// </summary>
    public const double BandHeight = 32;

    private readonly Func<string> _title;
    private readonly Grid _grid = new()
    {
        // Transparent, never null: a null background is not hittable, and
        // a band that doesn't take the pointer can't be used to drag the
        // window.
        Background = new SolidColorBrush(Colors.Transparent),
        Padding = new Thickness(18, 0, 150, 0),
    };
    private readonly MonoLabel _label;
    private UIElement? _trailing;

    /// <summary>The word's text; when null, the window's own title is
    /// shown.</summary>
    public Func<string>? TitleOverride
    {
        get;
        set
        {
            field = value;
            _label.Refresh();
        }
    }

    /// <summary>What goes after the word.</summary>
    public UIElement? Trailing
    {
        get => _trailing;
        set
        {
            // Only one trailing element is held: the previous one is removed before the new one
            // goes in.
            if (_trailing is not null) _grid.Children.Remove(_trailing);
            _trailing = value;
            if (value is null) return;
            // The cast throws if the element is not a FrameworkElement.
            Grid.SetColumn((FrameworkElement)value, 1);
            _grid.Children.Add(value);
        }
    }

    public TitleBand(Func<string> title)
    {
        _title = title;
        Height = BandHeight;
        _grid.ColumnDefinitions.Add(new ColumnDefinition());
        // Column 0 takes the remaining width for the word; column 1 fits the trailing element.
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // The override is read on every refresh, so setting TitleOverride to null falls back to
        // the constructor's title.
        _label = new MonoLabel(() => (TitleOverride ?? _title)())
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        _grid.Children.Add(_label);

        Content = _grid;
    }

    public override void Refresh()
    {
        // Paints nothing, so there is nothing to recolor.
    }
}
