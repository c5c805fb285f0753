namespace QuasaLor.Core.Startup;

/// <summary>
/// Where a startup entry lives. Requests to the elevated helper carry these names
/// ("RegistryMachine|Vendor Updater") and parse them back, so both sides take them from here.
/// </summary>
public enum StartupSource
{
    /// <summary>The signed-in user's Run key.</summary>
    RegistryUser,
    /// <summary>The machine's Run key, for everyone.</summary>
    RegistryMachine,
    /// <summary>The machine's Run key for 32-bit programs, under WOW6432Node.</summary>
    RegistryMachine32,
    /// <summary>The signed-in user's Startup folder.</summary>
    FolderUser,
    /// <summary>The Startup folder every user shares.</summary>
    FolderMachine,
    /// <summary>A scheduled task that starts at logon.</summary>
    ScheduledTask,
    /// <summary>A Store app's own startup task, switched by Windows alone.</summary>
    MsixLogon,
}

/// <summary>Switches and removes startup entries.</summary>
public interface IStartupWriter
{
    /// <summary>Turns the entry on or off, leaving the entry itself in place.</summary>
    void Set(StartupSource source, string entry, bool on);

    /// <summary>Removes the entry and its switch.</summary>
    void Remove(StartupSource source, string entry);
}
