/*
 * Checks window sizes in physical pixels: the default size times the DPI scale, and a minimum that
 * also grows with the text scale and rounds up, each held inside the working area.
 */
using QuasaLor.Painel;

namespace QuasaLor.Tests;

public class WindowSizingTests
{
    [Theory]
    [InlineData(1.5, 2560, 1400, 1920, 1200)]
    [InlineData(2.0, 1920, 1040, 1920, 1040)]   // held to the working area
    public void InitialScalesTheDefaultSizeAndStaysOnTheMonitor(double dpi, int workW, int workH, int width, int height)
        => Assert.Equal((width, height), WindowSizing.Initial(WindowSizing.DefaultWidth, WindowSizing.DefaultHeight, dpi, workW, workH));

    [Theory]
    [InlineData(1.25, 1.5, 3000, 2000, 1278, 865)]  // (980 + 42) x 1.25 = 1277.5, rounded up
    [InlineData(1.0, 2.25, 1000, 600, 1000, 600)]   // both sides held to the working area
    public void MinimumGrowsWithTextScaleAndRoundsUp(double dpi, double text, int workW, int workH, int width, int height)
        => Assert.Equal((width, height), WindowSizing.Minimum(dpi, text, workW, workH));
}
