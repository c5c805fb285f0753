using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using Windows.UI.Text;

namespace QuasaLor.Painel;

/// Turns the painel's plain data colours into WinUI brushes.
public static class PainelBrushes
{
    public static SolidColorBrush Brush(this Color color) => new(color);
}

/// Font roles used across the painel, so a screen chooses by name rather than by spelling a
/// typeface out.
public static class PainelFonts
{
    public static readonly FontFamily Doto = new("ms-appx:///Fonts/Doto.ttf#Doto");
    public static readonly FontFamily Mono = new("ms-appx:///Fonts/IBMPlexMono-Regular.ttf#IBM Plex Mono");
    public static readonly FontFamily MonoMedium = new("ms-appx:///Fonts/IBMPlexMono-Medium.ttf#IBM Plex Mono");
    public static readonly FontFamily Inter = new("ms-appx:///Fonts/Inter.ttf#Inter");

    /// Applies a font role to a text block. The system text scale is switched off on the element
    /// because the painel applies its own through <see cref="PainelContext.Font"/>.
    public static TextBlock Set(
        this TextBlock text,
        FontFamily family,
        double size,
        FontWeight? weight = null,
        double trackingEm = 0)
    {
        // Turned off so the system scale is not applied twice on top of the scaled size from
        // PainelContext.Font.
        text.IsTextScaleFactorEnabled = false;
        text.FontFamily = family;
        text.FontSize = PainelContext.Font(size);
        if (weight is { } value)
        {
            text.FontWeight = value;
        }
        // CharacterSpacing counts thousandths of an em, so a tracking of 0.05 em becomes 50.
        text.CharacterSpacing = (int)(trackingEm * 1000);
        return text;
    }
}
