/*
 * Checks that a task's time estimate shows seconds below a minute and whole minutes from a minute
 * up, so 119 seconds reads 1 min.
 */
using QuasaLor.App.Channels;
using QuasaLor.Core.Localization;

namespace QuasaLor.Tests;

public sealed class TuneUpChannelTests
{
    [Theory]
    [InlineData(59, "59 s")]
    [InlineData(119, "1 min")]
    public void ATaskTakesSecondsUnderAMinuteAndWholeMinutesFromThere(int seconds, string shown)
    {
        L10n.Language = "en";
        Assert.Equal(shown, TuneUpChannel.Estimate(seconds));
    }
}
