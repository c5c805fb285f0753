using System.Globalization;
using QuasaLor.Painel.Components;

namespace QuasaLor.Tests;

public class CleanupSummaryTests
{
    [Fact]
    public void ScanFractionCountsOnlyFinishedSteps()
    {
        var progress = new ScanProgress([
            new ScanStep("a", "A", ScanStepState.Done, 10),
            new ScanStep("b", "B", ScanStepState.Running),
            new ScanStep("c", "C", ScanStepState.Skipped),
            new ScanStep("d", "D", ScanStepState.Done)]);

        Assert.Equal(2, progress.DoneCount);
        Assert.Equal(0.5, progress.Fraction);
        Assert.Equal(0, ScanProgress.Empty.Fraction);
    }

    [Fact]
    public void HeldBackEntriesNeverAddToTheCleanTotals()
    {
        var summary = new CleanupSummary(
            [new CleanupLine("cache", "Cache", 3, 3_000), new CleanupLine("logs", "Logs", 2, 500)],
            TooBig: [new WarnedItem(@"C:\big.iso", 9_000_000_000)],
            Cloud: [new WarnedItem(@"C:\OneDrive\a.docx", 70_000)]);

        Assert.Equal(5, summary.Count);
        Assert.Equal(3_500, summary.Bytes);
        Assert.False(summary.IsEmpty);
        // Empty goes by count: lines with bytes but no entries leave nothing to clean.
        Assert.True(new CleanupSummary([new CleanupLine("x", "X", 0, 4_096)]).IsEmpty);
    }

    [Fact]
    public void CleaningProgressReportsTheRunningCountAndRestarts()
    {
        var progress = new CleaningProgress();
        var changes = 0;
        progress.Changed += () => changes++;

        Assert.Equal(0, progress.Fraction);
        progress.Start(4);
        progress.Report(3, @"C:\tmp\c");
        progress.Report(3, @"C:\tmp\c");
        Assert.Equal(0.75, progress.Fraction);
        Assert.Equal(@"C:\tmp\c", progress.CurrentPath);
        progress.Start(2);
        Assert.Equal((0, 0d, (string?)null), (progress.Done, progress.Fraction, progress.CurrentPath));
        Assert.Equal(4, changes);
    }

    [Theory]
    [InlineData(75, "01:15")]
    [InlineData(3_905, "65:05")]   // minutes run past the hour
    public void ScanClockShowsMinutesAndSeconds(int seconds, string expected)
        => Assert.Equal(expected.Replace(":", CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator), CleanupText.Clock(TimeSpan.FromSeconds(seconds)));

    [Theory]
    [InlineData(250, 1_000, 0.75)]
    [InlineData(0, 0, 0)]           // unknown total
    [InlineData(1_200, 1_000, 0)]   // a stale free figure never reads below empty
    public void DiskReadoutUsedFractionStaysBetweenZeroAndOne(long free, long total, double used)
        => Assert.Equal(used, new ChannelDiskReading(free, total).UsedFraction, 9);
}
