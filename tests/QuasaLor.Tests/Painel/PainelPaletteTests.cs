/*
 * Checks the panel palette builder: the accent for each choice in light and dark, the tokens that
 * increased contrast overrides, a palette copied from a system contrast theme, the scrim colour,
 * and how fonts and metrics scale with the text size. Expected colours are written as 0xRRGGBB
 * numbers and turned into Windows.UI.Color values so they compare directly with the palette's
 * fields.
 */
using QuasaLor.Core.Settings;
using QuasaLor.Painel;
using Windows.UI;

namespace QuasaLor.Tests;

public class PainelPaletteTests
{
    /// <summary>
    /// Routes every expected hex value through PainelPalette.Rgb, so expected and actual colours
    /// are built the same way before Assert.Equal compares them.
    /// </summary>
    static Color Rgb(uint rgb) => PainelPalette.Rgb(rgb);

    [Theory]
    [InlineData(AccentChoice.Lime, false, 0xD4FF3Au)]
    [InlineData(AccentChoice.Blue, true, 0x1259B0u)]
    [InlineData((AccentChoice)99, true, 0xB03D00u)]   // an unknown choice falls back to orange
    public void AccentFollowsTheChoiceInEachAppearance(AccentChoice accent, bool light, uint hex)
        => Assert.Equal(Rgb(hex), PainelPalette.Make(accent, light).Accent);

    [Fact]
    public void IncreasedContrastRaisesOnlyTheOverriddenTokens()
    {
        var standard = PainelPalette.Make(AccentChoice.Blue, light: true);
        var increased = PainelPalette.Make(AccentChoice.Blue, light: true, PainelContrast.Increased);

        Assert.Equal(Rgb(0xD3D3D7), standard.Border);
        Assert.Equal(Rgb(0x808085), increased.Border);
        // Text and Accent matching the standard palette shows that Increased changes only the
        // tokens it overrides and copies the rest from the standard set.
        Assert.Equal(standard.Text, increased.Text);
        Assert.Equal(standard.Accent, increased.Accent);
    }

    [Fact]
    public void AContrastThemeTakesEveryColourFromTheSystem()
    {
        var system = new SystemContrastColors(Rgb(0xFFFFFF), Rgb(0x000000), Rgb(0x37006E), Rgb(0xFFFFFF));
        var palette = PainelPalette.FromContrastTheme(system);

        Assert.True(palette.IsLight);
        Assert.True(palette.IsContrastTheme);
        Assert.False(palette.HasGlow);
        Assert.True(palette.OutlinesUnlit);
        Assert.Equal(Rgb(0x37006E), palette.Accent);
        Assert.Equal(Rgb(0x000000), palette.Text);
        // The derived tokens reuse system colours: OnText and LedIdle take the background, and
        // Unlit takes the faint colour.
        Assert.Equal(palette.Bg, palette.OnText);
        Assert.Equal(palette.Faint, palette.Unlit);
        Assert.Equal(palette.Bg, palette.LedIdle);
        // Replacing only the Window colour with black turns IsLight false, so lightness follows
        // the window colour.
        Assert.False(PainelPalette.FromContrastTheme(system with { Window = Rgb(0x000000) }).IsLight);
    }

    [Theory]
    [InlineData(false, true, 183, 0x0B0B0Cu)]
    [InlineData(true, true, 100, 0x2E2E33u)]
    [InlineData(false, false, 255, 0x0B0B0Cu)]   // no transparency: opaque
    public void ScrimDimsWithTheAppearancesOwnColourAndAlpha(bool light, bool transparency, byte alpha, uint hex)
    {
        var scrim = PainelPalette.Make(AccentChoice.Orange, light).Scrim(transparency);
        var rgb = Rgb(hex);
        Assert.Equal(Color.FromArgb(alpha, rgb.R, rgb.G, rgb.B), scrim);
    }

    [Theory]
    [InlineData(14, 1.4, 19.6)]     // small text scales fully
    [InlineData(58, 1.4, 72.5)]     // the taper between 20 and 96
    [InlineData(120, 2.0, 150)]     // display sizes take a quarter of the change
    public void FontsTaperWithTheTextScaleWhileMetricsScaleLinearly(double size, double scale, double expected)
    {
        // Font is compared to six decimal places, while Metric must equal size times scale in
        // every row.
        Assert.Equal(expected, PainelScale.Font(size, scale), 6);
        Assert.Equal(size * scale, PainelScale.Metric(size, scale), 6);
    }
}
