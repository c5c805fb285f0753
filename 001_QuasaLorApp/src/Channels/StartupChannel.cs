/*
 * Lists startup entries read from the startup hives and scheduled tasks, and lets the user switch
 * each one on or off. It also offers a confirmation panel for leftover entries, which can be
 * disabled or removed. Read runs the inventory off the UI thread, stores the result in Items,
 * rebuilds the results view and reports a summary to the shell's readings. Toggle, TurnOff and
 * Remove all go through the shared StartupController. Each then patches Items by Id, sets Failure
 * through Report, announces the outcome and refreshes the reading.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using QuasaLor.App.Shell;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Startup;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Elevation;
using QuasaLor.Platform.Startup;

namespace QuasaLor.App.Channels;

/// <summary>
/// Apps that start with Windows. "Disable" removes nothing; removing leftovers removes data,
/// so that choice is asked in a panel of its own first.
///
/// A section of a window, not a window of its own: it shows in the shell's single frame.
/// </summary>
internal sealed class StartupChannel : UserControl
{
    private readonly AppServices _services;
    private readonly StartupHives _hives = StartupHives.ForThisUser();
    private readonly ScheduledTasks _tasks = new();
    private readonly ModulePhaseView _phase;
    private readonly StartupResults _results;
    private readonly StartupController _controller;

    public StartupChannel(AppServices services)
    {
        _services = services;
        // The controller gets the same _hives and _tasks instances that Read's inventory uses, so
        // changes are written to the sources the list was read from.
        _controller = new StartupController(_hives, _tasks, StartupWriters.ForThisMachine(_hives), services.ElevatedHelper());
        _results = new StartupResults(this);

        // Read is the first action. The second and fourth actions return to the Results phase, and
        // the third does nothing.
        _phase = new ModulePhaseView(
            Channel.Startup,
            () => L10n.String("startup.calm.body"),
            () => L10n.String("startup.calm.title"),
            new ModulePhaseActions(Read,
                () => _phase.Show(PainelPhase.Results),
                () => { },
                () => _phase.Show(PainelPhase.Results)),
            _results);
        Content = _phase;
        // Loaded can fire each time the section is shown again; reading only while Idle keeps
        // earlier results instead of rescanning every time.
        Loaded += (_, _) => { if (_phase.Phase == PainelPhase.Idle) Read(); };
    }

    public List<StartupItem> Items { get; private set; } = [];
    /// <summary>
    /// Holds the Ids of items whose change is still awaited, so a second toggle of the same item is
    /// dropped until the first returns.
    /// </summary>
    public HashSet<string> Busy { get; } = [];

    public IEnumerable<StartupItem> Orphans => Items.Where(item => item.IsOrphan);
    public int OnCount => Items.Count(item => item.IsOn);
    public int OffCount => Items.Count(item => !item.IsOn);

    /// <summary>Why the last change did not happen. Null and the section goes simple again.</summary>
    public string? Failure { get; private set; }

    /// <summary>Reads the startup items and shows them.</summary>
    public async void Read()
    {
        // Prevents a second scan from starting while one is running.
        if (_phase.Phase == PainelPhase.Scanning) return;
        _phase.Progress = new ScanProgress(
            new[] { new ScanStep("read", L10n.String("startup.step.read"), ScanStepState.Running) }, 0);
        _phase.Show(PainelPhase.Scanning);
        _services.Readings.Report(Channel.Startup, ChannelReading.Scanning);

        var inventory = new StartupInventory(_hives, _tasks);
        // The inventory read runs on a worker thread, and the await resumes on the UI context
        // before Items and the view are touched.
        var found = await Task.Run(() => inventory.Read());

        Items = found.ToList();
        // A fresh read clears the message left by an earlier failed change.
        Failure = null;
        Show();
        _phase.Show(Items.Count > 0 ? PainelPhase.Results : PainelPhase.Empty);
        PainelA11y.Announce(this, L10n.String("startup.announce.read",
            L10n.String("startup.items.on %lld", OnCount), L10n.String("startup.orphans %lld", Orphans.Count())));
    }

    private void Show()
    {
        _results.Rebuild();
        _services.Readings.Report(Channel.Startup, new ChannelReading(
            () => L10n.String("startup.items.on %lld", OnCount), Orphans.Any()));
    }

    /// <summary>
    /// Turns one app on or off, without asking first.
    /// </summary>
    public async void Toggle(StartupItem item)
    {
        // Busy.Add returns false when the Id is already present, which makes a repeated click a
        // no-op.
        if (!item.CanToggle || !Busy.Add(item.Id)) return;
        // The target is taken before the await, because item is an unchanging snapshot and IsOn is
        // only updated through Replace.
        var turnOn = !item.IsOn;

        // Called once while the Id is in Busy and again after it is removed, so the view is
        // rebuilt for both states.
        _results.ItemsMoved();
        var outcome = await _controller.SetAsync(item, turnOn);

        Busy.Remove(item.Id);
        if (outcome is StartupChangeOutcome.Done)
        {
            // Items is only patched on Done; on any other outcome the list keeps the old state and
            // only Failure changes.
            Replace(item, item with { IsOn = turnOn });
        }
        Report(outcome, L10n.String(turnOn ? "startup.announce.on %lld" : "startup.announce.off %lld", 1));
        _results.ItemsMoved();
        _services.Readings.Report(Channel.Startup, new ChannelReading(
            () => L10n.String("startup.items.on %lld", OnCount), Orphans.Any()));
    }

    private void Replace(StartupItem old, StartupItem updated)
    {
        // Matching is by Id, not reference. If a later Read has replaced Items and the Id is gone,
        // at is -1 and nothing changes.
        var at = Items.FindIndex(item => item.Id == old.Id);
        if (at >= 0) Items[at] = updated;
    }

    private void Report(StartupChangeOutcome outcome, string done)
    {
        // Every outcome other than Done or Cancelled, including Refused, maps to the denied
        // message.
        Failure = outcome switch
        {
            StartupChangeOutcome.Done => null,
            StartupChangeOutcome.Cancelled => L10n.String("windows.startup.failure.cancelled"),
            _ => L10n.String("windows.startup.failure.denied")
        };
        // The second argument is true only when there is a failure message.
        PainelA11y.Announce(this, Failure is null ? done : L10n.String("startup.announce.failed", Failure),
            Failure is not null);
    }

    // --- Leftovers: removed, disabled, or both --------------------------------------

    /// <summary>
    /// Orphans are asked out loud: disabling only, or removing them the way the settings
    /// choose (to the Recycle Bin or deleted).
    /// </summary>
    public void AskAboutOrphans()
    {
        // Copied once, so the buttons act on the orphans as they were when the panel opened, even
        // if Items changes later.
        var orphans = Orphans.ToList();
        // Returns without showing anything when there are no orphans or no overlay layer.
        if (orphans.Count == 0 || PainelRoot.Current?.Layer is not { } layer) return;
        if (!_services.Gate.Allows(LicenceAction.Clean, AskAboutOrphans)) return;

        // Read once, so the explanation text and the later Remove call use the same removal mode.
        var mode = _services.Settings.Removal;

        var content = new StackPanel { Spacing = 14, MaxWidth = 720 };
        content.Children.Add(new MonoLabel(() => L10n.String("startup.confirm.title"), trackingEm: 0.16, medium: true));
        content.Children.Add(new PainelText(() => string.Join(" · ", orphans.Select(item => item.Name)),
            16, MonoTone.Text, null, FontWeights.SemiBold));
        content.Children.Add(Explain("startup.confirm.disable.title", "startup.confirm.disable.body"));
        content.Children.Add(Explain("startup.confirm.remove.title",
            mode == RemovalMode.Recycle ? "startup.confirm.remove.body.trash" : "startup.confirm.remove.body.delete"));

        // For example, with three orphans of which two need admin, the password note shows the
        // count 2.
        var admins = orphans.Count(item => item.NeedsAdmin);
        if (admins > 0)
        {
            content.Children.Add(new PainelText(() => L10n.String("startup.confirm.password %lld", admins),
                13, MonoTone.Muted));
        }

        var cancel = new PainelButton(() => L10n.Painel("action.cancel"), layer.Close);
        var disableOnly = new PainelButton(() => L10n.String("startup.confirm.disableOnly"),
            () => { layer.Close(); TurnOff(orphans); })
        { IsEnabled = orphans.Any(item => item.IsOn && item.CanToggle) };
        var remove = new PainelButton(() => L10n.String("startup.confirm.remove %lld", orphans.Count),
            () => { layer.Close(); Remove(orphans, mode); }, KeyKind.Accent);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        actions.Children.Add(cancel);
        actions.Children.Add(disableOnly);
        actions.Children.Add(remove);
        content.Children.Add(actions);

        content.Children.Add(new PainelButton(() => L10n.String("startup.confirm.leftovers.generic"),
            () => { layer.Close(); _services.Open?.Invoke(Channel.Leftovers); })
        { HorizontalAlignment = HorizontalAlignment.Left });

        layer.Show(new PanelCard(content, padding: new Thickness(24))
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        }, cancel, layer.Close);
    }

    private static StackPanel Explain(string title, string body) => new()
    {
        Spacing = 2,
        Children =
        {
            new PainelText(() => L10n.String(title), 14, MonoTone.Text, null, FontWeights.SemiBold),
            new PainelText(() => L10n.String(body), 13, MonoTone.Muted)
        }
    };

    /// <summary>
    /// Turns off only what is on: asking what is already off taking the switch back would be
    /// out of place, and would say a change had been made when nothing had.
    /// </summary>
    private async void TurnOff(IReadOnlyList<StartupItem> orphans)
    {
        // Only items that are on and switchable are sent to the controller.
        var (turnedOff, cancelled) = await _controller.TurnOffAsync(
            orphans.Where(item => item.IsOn && item.CanToggle).ToList());
        foreach (var item in turnedOff)
        {
            Replace(item, item with { IsOn = false });
        }

        // The expected count uses the same filter as the request. For example, 3 eligible, 2
        // turned off and not cancelled gives Refused.
        Report(Result(turnedOff.Count, orphans.Count(item => item.IsOn && item.CanToggle), cancelled),
            L10n.String("startup.announce.off %lld", turnedOff.Count));
        Show();
    }

    // --- Removing -------------------------------------------------------------------

    /// <summary>
    /// Removes the leftovers; what was removed leaves the list.
    /// </summary>
    private async void Remove(IReadOnlyList<StartupItem> orphans, RemovalMode mode)
    {
        var (removed, cancelled) = await _controller.RemoveAsync(orphans, mode, _services.MakeCleaner());

        foreach (var item in removed)
        {
            // Removal is matched by Id, so an entry that is already gone from Items is simply
            // skipped.
            Items.RemoveAll(found => found.Id == item.Id);
        }

        Report(Result(removed.Count, orphans.Count, cancelled),
            L10n.String("startup.announce.removed %lld", removed.Count));
        Show();

        // Only switches to Empty when the last item was removed; otherwise the current phase
        // stays.
        if (Items.Count == 0) _phase.Show(PainelPhase.Empty);
    }

    /// <summary>
    /// Done whenever every requested change happened, including 0 of 0. A shortfall is Cancelled
    /// only when the controller reported a cancel, otherwise Refused.
    /// </summary>
    private static StartupChangeOutcome Result(int done, int asked, bool cancelled) =>
        done == asked ? StartupChangeOutcome.Done
            : cancelled ? StartupChangeOutcome.Cancelled
            : StartupChangeOutcome.Refused;

    /// <summary>
    /// Opens the Startup apps page of Windows Settings; the launch result is not awaited.
    /// </summary>
    public static void OpenWindowsPage() => Windows.System.Launcher.LaunchUriAsync(new Uri("ms-settings:startupapps"));
}
