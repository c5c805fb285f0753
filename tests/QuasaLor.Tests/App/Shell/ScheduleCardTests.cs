using QuasaLor.Core.Schedule;

namespace QuasaLor.Tests;

// The settings card's schedule: each choice goes through ScanSchedule the way the card sends it
// (ChangeRule for the day and period, Activate and Deactivate for the toggle).
public class ScheduleCardTests
{
    private static readonly TimeZoneInfo Zone = TimeZoneInfo.CreateCustomTimeZone("Test/Minus3", TimeSpan.FromHours(-3), "Minus3", "Minus3");

    // Local wall-clock time in the test zone; 2025-06-08 is a Sunday.
    private static DateTimeOffset At(int month, int day, int hour) => new(2025, month, day, hour, 0, 0, TimeSpan.FromHours(-3));

    [Fact]
    public void ARuleChosenWhileOffWaitsUntilTheToggleAndCountsFromThere()
    {
        var chosen = ScanSchedule.Default.ChangeRule(new ScanRule(ScanFrequency.Monthly(15), ScanPeriod.Evening), At(6, 2, 10));
        Assert.False(chosen.IsActive);
        Assert.False(chosen.IsDue(At(6, 16, 10), Zone));

        // Switched on after this month's slot: that slot is not owed, the next month's is.
        var on = chosen.Activate(At(6, 20, 10));
        Assert.False(on.IsDue(At(6, 20, 11), Zone));
        Assert.Equal(At(7, 15, 19), on.NextRun(At(6, 20, 11), Zone));
    }

    [Theory]
    // The card's day stepper stops at 1 and 28; a press past either end sends the same rule again.
    [InlineData(28, 1)]
    [InlineData(1, -1)]
    public void SteppingPastTheEndOfTheMonthKeepsAScanThatIsOwed(int day, int by)
    {
        var schedule = new ScanSchedule(new ScanRule(ScanFrequency.Monthly(day), ScanPeriod.Morning)).Activate(At(5, 1, 7));
        var now = At(6, day, 12);
        Assert.True(schedule.IsDue(now, Zone));

        var stepped = schedule.ChangeRule(new ScanRule(ScanFrequency.Monthly(Math.Clamp(day + by, 1, 28)), ScanPeriod.Morning), now);

        Assert.True(stepped.IsDue(now, Zone));
    }

    [Theory]
    // The card's period choices, in its order: morning, afternoon, evening.
    [InlineData(0, 8)]
    [InlineData(1, 13)]
    [InlineData(2, 19)]
    public void ThePeriodPickedOnTheCardSetsTheHour(int index, int hour)
    {
        var schedule = ScanSchedule.Default
            .ChangeRule(new ScanRule(ScanFrequency.Weekly(DayOfWeek.Sunday), (ScanPeriod)index), At(6, 4, 9))
            .Activate(At(6, 4, 10));

        Assert.Equal(At(6, 8, hour), schedule.NextRun(At(6, 4, 10), Zone));
    }
}
