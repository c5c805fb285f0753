/*
 * Checks that the scan clock shows total minutes and seconds, so 3,905 seconds reads 65:05 with
 * the current culture's time separator in place of the colon.
 */
using System.Globalization;
using QuasaLor.Painel.Components;

namespace QuasaLor.Tests;

public class CleanupTextTests
{
    [Theory]
    [InlineData(3_905, "65:05")]   // minutes run past the hour
    public void ScanClockShowsMinutesAndSeconds(int seconds, string expected)
        => Assert.Equal(expected.Replace(":", CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator), CleanupText.Clock(TimeSpan.FromSeconds(seconds)));
}
