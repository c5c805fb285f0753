/*
 * Checks how Task Scheduler XML is read into startup items. Only tasks with a logon trigger are
 * kept, and the FamilySafetyMonitor task under \Microsoft\Windows is skipped even though it runs
 * at logon. Each task's path comes from the comment before it, and whether it needs an
 * administrator depends on its user and run level.
 */
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Startup;

namespace QuasaLor.Tests;

public class StartupInventoryTests
{
    [Fact]
    public void OnlyOtherProgramsLogonTasksAreRead()
    {
        // Several XML documents run together, each one preceded by a comment that names the task's
        // path, and they are split into separate tasks.
        const string xml = """
            <?xml version="1.0" encoding="UTF-16"?>
            <!-- \Vendor\Updater -->
            <Task version="1.2" xmlns="http://schemas.microsoft.com/windows/2004/02/mit/task">
              <Triggers><LogonTrigger><Enabled>true</Enabled></LogonTrigger></Triggers>
              <Principals><Principal id="Author"><UserId>S-1-5-21-1-2-3-1001</UserId><RunLevel>LeastPrivilege</RunLevel></Principal></Principals>
              <Settings><Enabled>false</Enabled></Settings>
              <Actions Context="Author"><Exec><Command>"C:\Program Files\Vendor\update.exe"</Command><Arguments>/silent</Arguments></Exec></Actions>
            </Task>
            <?xml version="1.0" encoding="UTF-16"?>
            <!-- \Microsoft\Windows\Shell\FamilySafetyMonitor -->
            <Task version="1.2" xmlns="http://schemas.microsoft.com/windows/2004/02/mit/task">
              <Triggers><LogonTrigger /></Triggers>
              <Actions><Exec><Command>%windir%\System32\wpcmon.exe</Command></Exec></Actions>
            </Task>
            <?xml version="1.0" encoding="UTF-16"?>
            <!-- \Vendor\Nightly -->
            <Task version="1.2" xmlns="http://schemas.microsoft.com/windows/2004/02/mit/task">
              <Triggers><CalendarTrigger /></Triggers>
              <Actions><Exec><Command>C:\Vendor\nightly.exe</Command></Exec></Actions>
            </Task>
            <?xml version="1.0" encoding="UTF-16"?>
            <!-- \Agent -->
            <Task version="1.2" xmlns="http://schemas.microsoft.com/windows/2004/02/mit/task">
              <Triggers><LogonTrigger /></Triggers>
              <Principals><Principal id="Author"><UserId>S-1-5-18</UserId></Principal></Principals>
              <Actions><Exec><Command>C:\Agent\agent.exe</Command></Exec></Actions>
            </Task>
            """;

        // The set holds the names and SIDs that count as this user, compared ignoring case, so the
        // upper-case SID in the first task still matches.
        var items = StartupInventory.LogonTasks(xml, new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "s-1-5-21-1-2-3-1001", "me" });

        // Ids join the source and the task path with a bar. Nightly is dropped for its calendar
        // trigger.
        Assert.Equal([@"ScheduledTask|\Vendor\Updater", @"ScheduledTask|\Agent"], items.Select(item => item.Id));
        var updater = items[0];
        // The name is the last part of the path, and the command joins Command and Arguments with
        // a space, keeping the quotes.
        Assert.Equal(("Updater", "\"C:\\Program Files\\Vendor\\update.exe\" /silent"), (updater.Name, updater.Command));
        // Settings Enabled set to false makes IsOn false. The user's own task, running with
        // LeastPrivilege, needs no administrator.
        Assert.Equal((StartupSection.LaunchTasks, false, false), (updater.Section, updater.IsOn, updater.NeedsAdmin));
        // The system account's task is not this user's to change.
        Assert.True(items[1].NeedsAdmin);
        // The Agent task has no Settings element, and such a task counts as on.
        Assert.True(items[1].IsOn);
    }

    [Fact]
    public void TasksAreAlsoReadFromASingleDocumentAndATaskWithHighestRightsNeedsAnAdministrator()
    {
        // A single Tasks root that holds the task, with its path comment inside, is read as well.
        const string xml = """
            <Tasks>
            <!-- \Vendor\Tray -->
            <Task xmlns="http://schemas.microsoft.com/windows/2004/02/mit/task">
              <Triggers><LogonTrigger /></Triggers>
              <Principals><Principal><UserId>me</UserId><RunLevel>HighestAvailable</RunLevel></Principal></Principals>
              <Actions><Exec><Command>C:\Vendor\tray.exe</Command></Exec></Actions>
            </Task>
            </Tasks>
            """;

        // The user here is in the set, so it is the HighestAvailable run level that makes an
        // administrator necessary.
        var item = Assert.Single(StartupInventory.LogonTasks(xml, new HashSet<string> { "me" }));

        Assert.True(item.NeedsAdmin);
        // Text that is not XML, such as an error message, gives an empty list instead of an
        // exception.
        Assert.Empty(StartupInventory.LogonTasks("ERROR: access denied", new HashSet<string>()));
    }
}
