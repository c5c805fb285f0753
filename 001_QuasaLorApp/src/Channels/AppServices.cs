using System.Linq;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Settings;
using QuasaLor.App.Shell;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Cleaning;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Files;
using QuasaLor.Platform.Git;
using QuasaLor.Platform.Junk;
using QuasaLor.Platform.Licensing;
using Microsoft.UI;

namespace QuasaLor.App.Channels;

/// <summary>
/// The things the channels share: the screen change the window's single frame
/// needs, the one settings file every screen reads, the save behind it, and the
/// things that belong to the whole app rather than to any channel - the licence
/// and the updater, which every screen reaches but no screen owns.
/// </summary>
internal sealed class AppServices
{
    private readonly AppSettings _settings;
    private readonly Action _save;
    private LicenceController? st;
    private LicenceGate? su;
    private AppUpdater? _updater;
    private JunkChannel? _junk;
    private LensChannel? _lens;
    private LargeChannel? _large;
    private LeftoversChannel? _leftovers;
    private TrashChannel? _trash;

    public AppServices(AppSettings settings, Action save)
    {
        _settings = settings;
        _save = save;
        // The ledger is read once, when the services are built; every later cleanup adds to this
        // same copy and saves it.
        Ledger = CleanupLedger.Load(CleanupLedger.DefaultPath);
        Readings = new ChannelReadings();
    }

    public AppSettings Settings => _settings;

    public Action<Channel>? Open { get; set; }

    /// <summary>
    /// The window this lives in, so a screen can say which window a model
    /// belongs to.
    /// </summary>
    public WindowId WindowId { get; set; }

    /// <summary>
    /// A licence handed to the controller in place of the one it would
    /// compute itself; null when nothing is forced.
    /// </summary>
    public static LicenceStatus? ForcedLicence { get; set; }

    /// <summary>
    /// Built on first use, so a ForcedLicence set before anything reads Licence is the one the
    /// controller takes; setting it afterwards changes nothing, because the controller is already
    /// cached.
    /// </summary>
    public LicenceController Licence => st
        ??= LiveLicence.Controller(typeof(AppServices).Assembly, () => L10n.Language, ForcedLicence);

    /// <summary>Whether the window should be showing the gate over the shell.</summary>
    public LicenceGate Gate => su ??= new LicenceGate(Licence);

    /// <summary>What the gate shows.</summary>
    public LicenceScreens? LicenceScreens { get; set; }

    /// <summary>
    /// The updater, built the first time it is asked for and shared by every
    /// screen.
    /// </summary>
    public AppUpdater Updater => _updater ??= new AppUpdater(this);

    public void SaveSettings() => _save.Invoke();

    /// <summary>What the person recovered, from the file that survives a restart.</summary>
    public CleanupLedger Ledger { get; }

    /// <summary>What each channel's card reads.</summary>
    public ChannelReadings Readings { get; }

    /// <summary>
    /// Each channel is built on first use and then shared, so every screen that reaches one gets
    /// the same instance and its state.
    /// </summary>
    public JunkChannel Junk => _junk ??= new JunkChannel(this);
    public LensChannel Lens => _lens ??= new LensChannel(this);
    public LargeChannel Large => _large ??= new LargeChannel(this);
    public LeftoversChannel Leftovers => _leftovers ??= new LeftoversChannel(this);
    public TrashChannel Trash => _trash ??= new TrashChannel(this);

    public Action? SmartScan { get; set; }

    /// <summary>
    /// Raised when the person brings the running copy to the front again.
    /// </summary>
    public event Action? Reactivated;

    public void WindowReactivated() => Reactivated?.Invoke();

    /// <summary>
    /// Raised when the removal choice changes anywhere, so the way a channel's
    /// Clean button reads now is not stale on the card already on screen.
    /// </summary>
    public event Action? RemovalChanged;

    /// <summary>How the choice below is worded where a Clean button says which way it removes.</summary>
    public CleanDestination Destination => _settings.Removal == RemovalMode.Delete ? CleanDestination.Delete : CleanDestination.Trash;

    /// <summary>
    /// Changes where a removal sends what it frees, saves the settings and
    /// tells every listener.
    /// </summary>
    public void SetRemoval(RemovalMode mode)
    {
        // An unchanged choice returns early, so picking the current mode again neither rewrites
        // the settings file nor makes every card redraw.
        if (_settings.Removal == mode)
        {
            return;
        }

        // The choice is stored and saved before listeners hear of it, so a card that reads
        // Destination while handling RemovalChanged already sees the new mode.
        _settings.Removal = mode;
        _save();
        RemovalChanged?.Invoke();
    }

    /// <summary>
    /// The one cleaner every channel removes with: the trash on a machine that
    /// has one, permanent deletion where it does not, the recycle bin's own
    /// advice on whether the trash can really hold this much, and refusal for
    /// anything outside the folders someone may clean into.
    /// </summary>
    public Cleaner MakeCleaner() => new(
        RemovalBackends.ForThisMachine(),
        PathGate.ForThisUser(),
        new RecycleBinAdvisor(),
        RunningApps.Holding,
        GitCommand.Installed);

    /// <summary>
    /// The junk removal: a fresh cleaner together with the elevated helper for
    /// what needs more rights.
    /// </summary>
    public JunkCleanup MakeJunkCleanup() => new(
        MakeCleaner(),
        JunkCleanup.Helper(
            Path.Combine(AppContext.BaseDirectory, "elevated", "QuasaLor.Elevated.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaLor", "elevated")));

    /// <summary>
    /// The elevated helper, handing on every line it prints as it runs.
    /// </summary>
    public Func<ElevatedRequest, Action<string>, Task<ElevatedResult?>> ElevatedHelperFollowing() =>
        (request, line) => ElevatedClient.RunAsync(
            Path.Combine(AppContext.BaseDirectory, "elevated", "QuasaLor.Elevated.exe"),
            request,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaLor", "elevated"),
            progressLine: line);

    /// <summary>
    /// The elevated helper, for a request that can be cancelled.
    /// </summary>
    public Func<ElevatedRequest, CancellationToken, Task<ElevatedResult?>> ElevatedHelper() =>
        (request, cancel) => ElevatedClient.RunAsync(
            Path.Combine(AppContext.BaseDirectory, "elevated", "QuasaLor.Elevated.exe"),
            request,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaLor", "elevated"),
            cancel);

    /// <summary>
    /// A cleanup adds what this run freed to the record and hands back what
    /// the card should read now.
    /// </summary>
    public LedgerReading Record(string channel, RemovalReport report, int items)
    {
        // Permanent deletion is recorded as deleted for good and any other mode as moved to the
        // trash, so the record keeps the way each cleanup removed.
        var record = Ledger.RecordCleanup(
            channel,
            report.Bytes,
            items,
            report.Mode == RemovalMode.Delete ? LedgerDestination.DeletedForGood : LedgerDestination.Recycled,
            report.ToRecycleBin);
        // The ledger is saved straight after each record, so what was freed survives a restart
        // even if the app closes before anything else runs.
        Ledger.Save();
        return Reading(record);
    }

    /// <summary>
    /// Emptying the trash adds what left the bin to the record and hands back
    /// what the card should read now.
    /// </summary>
    public LedgerReading RecordBinEmptied(IEnumerable<RecycleBinItem> removed)
    {
        // Items leaving the bin are logged under the "trash" channel, each with its original path
        // and size.
        var record = Ledger.RecordTrashEmptied(removed.Select(item => new TrashEntry(item.OriginalPath, item.Size)), "trash");
        Ledger.Save();
        return Reading(record);
    }

    /// <summary>
    /// Since comes from the whole ledger, but the totals and what was added come from this one
    /// record.
    /// </summary>
    private LedgerReading Reading(LedgerRecord record) => new(record.Total, record.TotalBefore, record.Added, Ledger.Since, record.Reached);
}

/// <summary>
/// Each channel's card reading, for the Home screen to show.
/// </summary>
internal sealed class ChannelReadings
{
    private readonly Dictionary<Channel, ChannelReading> _readings = new();

    public event Action? Changed;

    /// <summary>What the channel's own card reads - "not scanned" until a reading is reported.</summary>
    public ChannelReading this[Channel channel] => _readings.GetValueOrDefault(channel)
        ?? (channel == Channel.TuneUp ? new ChannelReading(() => L10n.String("home.reading.tuneUp.never")) : ChannelReading.NotScanned);

    public void Report(Channel channel, ChannelReading reading)
    {
        // A new report replaces the channel's previous reading instead of adding to it, and
        // Changed fires even when the reading is the same.
        _readings[channel] = reading;
        Changed?.Invoke();
    }
}

/// <summary>What one channel's card reads right now - the words and whether to lead with them.</summary>
internal sealed record ChannelReading(Func<string> Text, bool Lit = false)
{
    /// <summary>
    /// The text is kept as a function and looked up each time it is read, so a card shows the
    /// current language after the language changes.
    /// </summary>
    public static readonly ChannelReading NotScanned = new(() => L10n.String("home.reading.notScanned"));
    public static readonly ChannelReading Scanning = new(() => L10n.String("home.reading.scanning"));

    /// <summary>
    /// Zero or a negative size reads as nothing found and is not lit; any positive size is
    /// formatted and lit, so the card leads with it.
    /// </summary>
    public static ChannelReading Found(long bytes) => bytes <= 0
        ? new ChannelReading(() => L10n.String("home.reading.nothing"))
        : new ChannelReading(() => L10n.String("home.reading.found %@", new Core.Formatting.ByteDisplay(bytes).Formatted), true);
}
