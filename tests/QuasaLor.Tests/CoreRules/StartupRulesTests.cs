/*
 * Checks the twelve-byte StartupApproved values written to turn a startup entry off or on, and
 * which scheduled-task paths count as third-party.
 */
using System.Buffers.Binary;
using QuasaLor.Core.Startup;

namespace QuasaLor.Tests;

public class StartupRulesTests
{
    [Fact]
    public void TurningAnEntryOffStampsTheMomentAndOnClearsIt()
    {
        var when = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc);

        var off = StartupApproved.Off(when);
        var on = StartupApproved.On();

        // Explorer reads an odd first byte as off and an even one as allowed.
        Assert.Equal(12, off.Length);
        Assert.Equal(1, off[0] & 1);
        // Bytes 4 to 11 of the off value hold the moment as a little-endian FILETIME, and reading
        // them back must give the same UTC time.
        Assert.Equal(when, DateTime.FromFileTimeUtc(BinaryPrimitives.ReadInt64LittleEndian(off.AsSpan(4))));
        Assert.Equal(12, on.Length);
        Assert.Equal(0, on[0] & 1);
        // Every byte of the on value after the first is zero, so no moment is kept.
        Assert.All(on[1..], value => Assert.Equal(0, value));
    }

    /// <summary>
    /// A task under a single leading backslash and a Microsoft folder segment, in any case, is
    /// Windows' own. A root-level task whose name only starts with Microsoft is third-party. A
    /// missing or doubled leading backslash, a bare \Microsoft and the root are not counted as
    /// third-party either.
    /// </summary>
    [Theory]
    [InlineData(@"\Vendor\Updater", true)]
    [InlineData(@"\MicrosoftEdgeUpdateTaskMachineCore", true)]
    [InlineData(@"\Microsoft\Windows\Defrag\ScheduledDefrag", false)]
    [InlineData(@"\microsoft\Office\Telemetry", false)]
    [InlineData(@"Microsoft\Windows\Maintenance\WinSAT", false)]
    [InlineData(@"\\Microsoft\Windows\Maintenance\WinSAT", false)]
    [InlineData(@"\Microsoft", false)]
    [InlineData(@"\", false)]
    public void OnlyTasksOutsideWindowsOwnFolderAreThirdParty(string path, bool thirdParty) =>
        Assert.Equal(thirdParty, LogonTask.IsThirdParty(path));
}
