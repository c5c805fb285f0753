/*
 * Checks, in English, how a channel's found size reads and whether it lights its card, and how
 * much of the system disk gauge is filled.
 */
using QuasaLor.App.Channels;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;

namespace QuasaLor.Tests;

public class HomeReadingsTests
{
    /// <summary>
    /// xUnit builds a fresh instance for each test, so every test starts with the language set to
    /// English, which the expected strings rely on.
    /// </summary>
    public HomeReadingsTests() => L10n.Language = "en";

    [Fact]
    public void NothingToFreeReadsNothingFoundAndLeavesTheCardDark()
    {
        var reading = ChannelReading.Found(0);

        Assert.Equal("Nothing found", reading.Text());
        Assert.False(reading.Lit);
    }

    [Fact]
    public void SomethingToFreeLightsTheCardWithItsSize()
    {
        var reading = ChannelReading.Found(1_500_000_000);

        // The expected text is built from ByteDisplay itself, so the test holds for whatever size
        // format it produces.
        Assert.Equal(new ByteDisplay(1_500_000_000).Formatted + " found", reading.Text());
        Assert.True(reading.Lit);
    }

    [Theory]
    [InlineData(25L, 100L, 0.75)]
    // A disk that reports no size, or more free than its size, never fills past the ends.
    [InlineData(0L, 0L, 0.0)]
    [InlineData(150L, 100L, 0.0)]
    public void TheDiskGaugeFillsWithTheUsedShareOfTheSystemDisk(long free, long total, double used)
    {
        // Worked example: 25 free of 100 leaves 75 used, so 0.75. The comparison uses nine decimal
        // places to absorb floating-point rounding.
        Assert.Equal(used, new HomeDisk("C:", free, total).UsedFraction, 9);
    }
}
