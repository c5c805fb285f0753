namespace QuasaLor.Painel;

public enum PainelContrast
{
    Standard,
    Increased,
}

public static class PainelMetrics
{
    /// <summary>
    /// All values are in device-independent pixels.
    /// </summary>
    public const double RadiusSmall = 10;
    public const double Radius = 14;
    public const double RadiusLarge = 18;
    public const double RadiusXL = 22;
    public const double Gutter = 18; // the layout gaps
    public const double Gap = 12;
}

/// <summary>
/// Fixed colors that do not come from the theme's palette.
/// </summary>
public static class PainelFixedTokens
{
    /// <summary>
    /// These are 24-bit RGB values with no alpha byte.
    /// </summary>
    public const uint LogoOffLight = 0xDFDFE2;
    public const uint LogoOffDark = 0x1E1E20;
    public const uint LedIdleLight = 0xB8B8BC;
    public const uint LedIdleDark = 0x3A3A3E;
    public const uint ScrimLight = 0x2E2E33;
}
