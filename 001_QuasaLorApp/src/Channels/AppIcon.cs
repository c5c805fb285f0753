using QuasaLor.Core.Apps;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using QuasaLor.Painel.Components;

namespace QuasaLor.App.Channels;

/// <summary>
/// The icon a card shows for its application.
///
/// <para>
/// It is decoration, and silent to screen readers: the card already names the
/// application.
/// </para>
///
/// <para>
/// The picture is loaded after the tile paints. Until it arrives, or when the
/// application has none, the card shows a tile with the application's first
/// letter.
/// </para>
/// </summary>
internal sealed class AppIcon : PainelView
{
    private readonly PainelText _letter;
    private readonly Border _tile = new() { CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1) };
    private readonly Image _image = new()
    {
        // Uniform so the art is scaled whole, never cropped.
        Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform,
    };

    public AppIcon(InstalledApp app, double side)
    {
        // An empty name gives "?" so the tile always has a letter.
        string letter = app.Name.Length > 0 ? char.ToUpperInvariant(app.Name[0]).ToString() : "?";

        // The letter is what the tile shows until, or unless, the icon arrives.
        _letter = new PainelText(() => letter, side * 0.45, tone: MonoTone.Faint)
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Silent because the card already names the app; reading the letter aloud would repeat it.
        _letter.Silent();

        _tile.Child = _letter;

        var host = new Grid { Width = side, Height = side };
        host.Children.Add(_tile);
        // The image is added after the tile so it draws on top once it has a source.
        host.Children.Add(_image);

        IsTabStop = false;
        Content = host;
        PainelA11y.Decoration(this);

        // Refresh paints the tile's colours now; later palette changes call it again.
        Refresh();
        Load(app);
    }

    /// <summary>
    /// Async void because the constructor cannot await; the tile shows until this finishes.
    /// </summary>
    private async void Load(InstalledApp app)
    {
        // Null means there is nothing to draw and the tile stays.
        if (await AppIcons.For(app) is not { } source)
            return;

        _image.Source = source;

        // The picture replaces the tile, letter and all.
        _tile.Visibility = Visibility.Collapsed;
    }

    public override void Refresh()
    {
        _tile.Background = PainelBrushes.Brush(PainelView.P.Raised);
        _tile.BorderBrush = PainelBrushes.Brush(PainelView.P.Border);
    }
}
