using System.Collections.Generic;
using QuasaLor.Core.Settings;

namespace QuasaLor.Painel;

/// <summary>The system's contrast colours, a snapshot taken when a contrast theme is on.
/// Equality lets callers ignore a re-sample that changed nothing.</summary>
public sealed record SystemContrastColors(
    Windows.UI.Color Window, Windows.UI.Color WindowText,
    Windows.UI.Color Highlight, Windows.UI.Color HighlightText);

/// <summary>A whole appearance: the base token set, optionally with the increased-contrast
/// overrides, or every token taken from the system contrast colours.</summary>
public sealed record PainelPalette(
    Windows.UI.Color Bg, Windows.UI.Color Deep, Windows.UI.Color Panel, Windows.UI.Color Raised,
    Windows.UI.Color Border, Windows.UI.Color Divider,
    Windows.UI.Color Text, Windows.UI.Color Muted, Windows.UI.Color Faint, Windows.UI.Color LedOff,
    Windows.UI.Color Ok, Windows.UI.Color Warn, Windows.UI.Color Accent,
    Windows.UI.Color OnAccent, bool IsLight, bool IsContrastTheme)
{
    // Scrim opacity over Deep in the dark appearance.
    const double ScrimOpacity = 0.72;

    /// <summary>One appearance: the hexes read through <paramref name="contrast"/>. Standard returns
    /// the hexes untouched; Increased replaces border, divider, muted, faint and ledOff from the
    /// token set's overrides where present.</summary>
    public static PainelPalette Make(AccentChoice accent, bool light, PainelContrast contrast = PainelContrast.Standard)
    {
        var tokens = light ? PainelTokens.Light : PainelTokens.Dark;
        // Only tokens passed through Token can be overridden; a name missing from Increased keeps
        // its standard hex, and Standard contrast never reads the map.
        Windows.UI.Color Token(string name, uint standard) => Rgb(contrast == PainelContrast.Increased
            ? tokens.Increased.GetValueOrDefault(name, standard)
            : standard);
        // Argument order must match the record's positional parameters exactly, since every colour
        // shares one type and a swap would still compile.
        return new PainelPalette(
            Rgb(tokens.Bg), Rgb(tokens.Deep), Rgb(tokens.Panel), Rgb(tokens.Raised),
            Token("border", tokens.Border), Token("divider", tokens.Divider), Rgb(tokens.Text),
            Token("muted", tokens.Muted), Token("faint", tokens.Faint), Token("ledOff", tokens.LedOff),
            Rgb(tokens.Ok), Rgb(tokens.Warn), Rgb(tokens.Accent(accent)), Rgb(tokens.OnAccent),
            light, IsContrastTheme: false);
    }

    /// <summary>Every token from the live system colours (surfaces and the LED off state into
    /// Window; text, border and states into WindowText; accent into Highlight). The accent choice
    /// plays no part in this mode.</summary>
    public static PainelPalette FromContrastTheme(SystemContrastColors system) => new(
        system.Window, system.Window, system.Window, system.Window,
        system.WindowText, system.WindowText, system.WindowText,
        system.WindowText, system.WindowText, system.Window, system.WindowText, system.WindowText,
        system.Highlight, system.HighlightText,
        Luminance(system.Window) > 0.5, IsContrastTheme: true);

    /// <summary>Whether glow effects are drawn: only in the dark, non-contrast appearance.</summary>
    public bool HasGlow => !IsLight && !IsContrastTheme;

    /// <summary>Text on an accent fill: OnAccent normally, the background in a contrast theme.</summary>
    public Windows.UI.Color OnText => IsContrastTheme ? Bg : OnAccent;

    /// <summary>An unlit segment of a track indicator: Faint at 40% alpha, full Faint in a contrast theme.</summary>
    public Windows.UI.Color Unlit => IsContrastTheme
        ? Faint
        : Windows.UI.Color.FromArgb(0x66, Faint.R, Faint.G, Faint.B);

    /// <summary>The wordmark's unlit fill; the background in a contrast theme.</summary>
    public Windows.UI.Color LogoOff => IsContrastTheme
        ? Bg
        : Rgb(IsLight ? PainelFixedTokens.LogoOffLight : PainelFixedTokens.LogoOffDark);

    /// <summary>The idle LED fill; the background in a contrast theme.</summary>
    public Windows.UI.Color LedIdle => IsContrastTheme
        ? Bg
        : Rgb(IsLight ? PainelFixedTokens.LedIdleLight : PainelFixedTokens.LedIdleDark);

    /// <summary>Whether LED and unlit edges are outlined: only in a contrast theme.</summary>
    public bool OutlinesUnlit => IsContrastTheme;

    /// <summary>The checkbox LED's sizes, those of the toggle's knob LED: a 16 dp square with 4 dp
    /// corners; the check and the mixed bar as fractions of the diameter (the check drawn at 10 of
    /// 16, the bar 8 by 2); the glow's blur in dp and its alpha.</summary>
    public double CheckLedDiameter => 16;
    public double CheckLedRadius => 4;
    public double CheckLedCheckSize => 0.625;
    public double CheckLedBarWidth => 0.5;
    public double CheckLedBarHeight => 0.125;
    public double CheckLedGlowBlur => 5;
    public double CheckLedGlowAlpha => 0.5;

    /// <summary>The shell scrim. Opaque in a contrast theme or when transparency is not allowed.</summary>
    public Windows.UI.Color Scrim(bool transparencyAllowed)
    {
        // The light appearance dims with a fixed dark grey rather than its own Deep, which would
        // be too pale to dim anything.
        var scrim = IsLight && !IsContrastTheme ? Rgb(PainelFixedTokens.ScrimLight) : Deep;
        // Alpha is truncated, not rounded: dark gives 255 * 0.72 = 183.6, so 183; light gives 255
        // * 0.396 = 100.98, so 100.
        return IsContrastTheme || !transparencyAllowed
            ? scrim
            : Windows.UI.Color.FromArgb((byte)(255 * (IsLight ? 0.396 : ScrimOpacity)), scrim.R, scrim.G, scrim.B);
    }

    /// <summary>
    /// Takes bits 16-23 as red, 8-15 as green, 0-7 as blue and forces full opacity; 0x2E2E33 gives
    /// R 46, G 46, B 51.
    /// </summary>
    public static Windows.UI.Color Rgb(uint rgb) => Windows.UI.Color.FromArgb(255, (byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    /// <summary>
    /// Rec. 709 weights on gamma-encoded bytes, giving 0 to 1; FromContrastTheme treats a Window
    /// above 0.5 as a light scheme, so pure white gives 1.0 and black 0.
    /// </summary>
    public static double Luminance(Windows.UI.Color color) =>
        (0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B) / 255.0;
}
