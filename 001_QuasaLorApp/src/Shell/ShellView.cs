using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace QuasaLor.App.Shell;

/// <summary>
/// The panel's frame: the channel column beside the channel body, one
/// surface under a shared titlebar band. The tour shows in the body's
/// place — the band stays.
/// </summary>
internal sealed partial class ShellView : PainelView
{
    private readonly Grid _root = new();
    private readonly Grid _body;
    private FrameworkElement? _tour;

    public TitleBand Band { get; } =
        new(() => L10n.String("windows.shell.title"));
    /// <summary>
    /// True from ShowTour until EndTour.
    /// </summary>
    public bool InTour => _tour is not null;

    public ShellView(ChannelColumn column, FrameworkElement channel)
    {
        _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _root.RowDefinitions.Add(new RowDefinition());

        _root.Children.Add(Band);

        _body = new Grid
        {
            // 18 on the sides and bottom, so the two side margins read
            // alike.
            Padding = new Thickness(18, 0, 18, 18),
            ColumnSpacing = 14,
        };
        _body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _body.ColumnDefinitions.Add(new ColumnDefinition());
        _body.Children.Add(column);
        Grid.SetColumn(channel, 1);
        _body.Children.Add(channel);
        // The body fills row 1 beneath the band; the tour later takes this same row.
        Grid.SetRow(_body, 1);
        _root.Children.Add(_body);

        Content = _root;
        Refresh();
    }

    /// <summary>The tour goes in the body's place under the band.</summary>
    public void ShowTour(FrameworkElement tour)
    {
        // Clears any earlier tour first, so at most one tour element is ever in the root.
        EndTour();
        _tour = tour;
        // The body is only collapsed, not removed, so its state survives the tour.
        _body.Visibility = Visibility.Collapsed;
        Grid.SetRow(tour, 1);
        _root.Children.Add(tour);
    }

    /// <summary>Out of the tour: the body is back.</summary>
    public void EndTour()
    {
        // Safe to call with no tour running: it only ensures the body is visible.
        if (_tour is not null) _root.Children.Remove(_tour);
        _tour = null;
        _body.Visibility = Visibility.Visible;
    }

    public override void Refresh()
    {
        _root.Background = PainelBrushes.Brush(P.Bg);
        RequestedTheme = PainelContext.ElementTheme;
    }
}
