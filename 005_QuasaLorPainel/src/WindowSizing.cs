namespace QuasaLor.Painel;

/// Sizes the window in device pixels from logical sizes and the display's scale factor.
public static class WindowSizing
{
    /// The window's logical size when it opens.
    public const double DefaultWidth = 1280, DefaultHeight = 800;

    /// The window's logical size floor.
    public const double MinimumWidth = 980, MinimumHeight = 692;

    /// What a requested size needs, in device pixels: its logical size times the display's scale
    /// factor, held to the display's working area so the window never opens off the monitor.
    public static (int Width, int Height) Initial(double width, double height, double dpiScale, int workWidth, int workHeight)
        => ((int)Math.Min(Math.Round(width * dpiScale), workWidth),
            (int)Math.Min(Math.Round(height * dpiScale), workHeight));

    /// The window's size floor in device pixels. Its width grows with the text scale, and both
    /// sides are held to the working area.
    public static (int Width, int Height) Minimum(double dpiScale, double textScale, int workWidth, int workHeight)
        => ((int)Math.Min(
                Math.Ceiling((MinimumWidth + 84 * (textScale - 1)) * dpiScale),
                workWidth),
            (int)Math.Min(Math.Ceiling(MinimumHeight * dpiScale), workHeight));
}
