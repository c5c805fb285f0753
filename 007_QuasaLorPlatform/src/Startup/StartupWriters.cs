/*
 * Chooses how start-up changes are applied. When the marker file exists, each request is only
 * recorded as a text line in Asked. Otherwise scheduled tasks go to schtasks through
 * ScheduledTasks, and the other sources are written to the registry.
 */
using System.IO;
using Microsoft.Win32;
using QuasaLor.Core.Startup;
using QuasaLor.Platform.Cleaning;

namespace QuasaLor.Platform.Startup;

/// <summary>
/// Picks the writer that changes Windows, or the one that only records,
/// when the development computer carries its marker file.
/// </summary>
public static class StartupWriters
{
    public static IStartupWriter ForThisMachine(StartupHives hives) =>
        File.Exists(RemovalBackends.NoRealRemovalMarker)
            ? new RehearsalStartupWriter()
            : new RegistryStartupWriter(hives, new ScheduledTasks());
}

/// <summary>Touches nothing; records what it was asked to do.</summary>
public sealed class RehearsalStartupWriter : IStartupWriter
{
    public List<string> Asked { get; } = [];

    public void Set(StartupSource source, string entry, bool on) =>
        Asked.Add($"{(on ? "on" : "off")} {source} {entry}");

    public void Remove(StartupSource source, string entry) =>
        Asked.Add($"remove {source} {entry}");
}

/// <summary>Applies the start-up changes to the registry, startup folders and scheduled tasks.</summary>
public sealed class RegistryStartupWriter(
    StartupHives hives,
    ScheduledTasks tasks) : IStartupWriter
{
    public void Set(StartupSource source, string entry, bool on)
    {
        if (source == StartupSource.ScheduledTask)
        {
            tasks.Set(entry, on);
            return;
        }

        // Sources for which Approved returns null have no switch and throw here, so nothing is
        // written.
        if (hives.Approved(source) is not var (hive, key))
            throw new InvalidOperationException($"{source} has no switch");

        try
        {
            using var values = hive.CreateSubKey(key, true);
            // CreateSubKey makes the StartupApproved key if it is missing, and the disabled value
            // carries the current UTC time.
            values.SetValue(entry, on ? StartupApproved.On() : StartupApproved.Off(DateTime.UtcNow),
                RegistryValueKind.Binary);
        }
        catch (System.Security.SecurityException ex)
        {
            // Registry permission failures become UnauthorizedAccessException, the same type
            // ScheduledTasks.Check throws, so callers catch one type for every source.
            throw new UnauthorizedAccessException(ex.Message, ex);
        }
    }

    public void Remove(StartupSource source, string entry)
    {
        if (source == StartupSource.ScheduledTask)
        {
            tasks.Delete(entry);
            return;
        }

        try
        {
            // Both the Run value and its switch are cleared. Folder sources have no Run key, so
            // only their switch is removed, and a missing key or value is skipped.
            if (hives.Run(source) is var (hive, key))
                using (var values = hive.OpenSubKey(key, true))
                    values?.DeleteValue(entry, throwOnMissingValue: false);

            if (hives.Approved(source) is var (approveHive, approveKey))
                using (var approved = approveHive.OpenSubKey(approveKey, true))
                    approved?.DeleteValue(entry, throwOnMissingValue: false);
        }
        catch (System.Security.SecurityException ex)
        {
            throw new UnauthorizedAccessException(ex.Message, ex);
        }
    }
}
