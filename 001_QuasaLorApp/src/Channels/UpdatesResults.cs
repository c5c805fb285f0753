/*
 * Builds the results screen of the updates channel. It has a header card with the outdated count,
 * per-source counts and the last-checked time, a card listing one row per visible update with an
 * ignored-count bar, and a footer button that installs the selection. A separate card replaces all
 * of this when the channel reports winget missing. Most text is read from the channel through
 * lambdas, and the owner pushes changes through three methods: Rebuild after the visible list
 * changes, RowMoved for a single update, and SelectionChanged for selection or busy-state changes.
 * Ctrl+R starts a new scan.
 */
using QuasaLor.Core.Apps;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Globalization;
using Windows.System;

namespace QuasaLor.App.Channels;

internal sealed class UpdatesResults : PainelView
{
    /// <summary>
    /// Fixed widths, wrapped in ScaledWidth by Columns, for the version, source and action cells.
    /// The header and every row go through Columns, so these three columns line up down the whole
    /// list.
    /// </summary>
    private const double VersionWidth = 210;
    private const double SourceWidth = 90;
    private const double ActionWidth = 190;

    private readonly UpdatesChannel _channel;
    private readonly LedNumber _behind;
    private readonly PainelText _winget;
    private readonly PainelText _store;
    private readonly MonoLabel _checked;
    private readonly MonoLabel _ignored;
    private readonly StackPanel _rows;
    private readonly ScrollViewer _scroller;
    private readonly FrameworkElement _upToDate;
    private readonly FrameworkElement _ignoredBar;
    private readonly FrameworkElement _missing;
    private readonly FrameworkElement _main;
    private readonly PainelButton _installAll;

    public UpdatesResults(UpdatesChannel channel)
    {
        _channel = channel;
        // The count is formatted with "D2", so 3 pending shows as "03", while 12 or 120 stay as
        // they are. The values are read through a lambda from channel.Pending, so
        // SelectionChanged's _behind.Refresh picks up the current number.
        _behind = LedNumber.Parts(() => (channel.Pending.ToString("D2", CultureInfo.CurrentCulture), null, null, L10n.String("updates.apps %lld", channel.Pending)),
            size: 72, label: () => L10n.String("updates.outdated.label"));

        _winget = new PainelText(() => channel.Count(UpdateSource.Winget).ToString(CultureInfo.CurrentCulture),
            size: 26, tone: MonoTone.Text, family: PainelFonts.Doto);
        _store = new PainelText(() => channel.Count(UpdateSource.Store).ToString(CultureInfo.CurrentCulture),
            size: 26, tone: MonoTone.Text, family: PainelFonts.Doto);
        _checked = new MonoLabel(CheckedText, size: 11, trackingEm: 0.16);
        _ignored = new MonoLabel(() => L10n.String("updates.ignored %lld", channel.Ignored), tone: MonoTone.Accent, size: 11, trackingEm: 0.16);

        // With TabFocusNavigation set to Once, Tab enters the list at a single row and then leaves
        // it. Moving between rows is done with the Up and Down keys, which each Row handles in its
        // KeyDown handler.
        _rows = new StackPanel { TabFocusNavigation = KeyboardNavigationMode.Once };
        // The scroller is not a tab stop, so focus goes straight to the rows. Horizontal scrolling
        // is off, so rows are laid out to the card's width rather than growing sideways.
        _scroller = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _rows };
        AutomationProperties.SetName(_rows, L10n.String("updates.list"));

        _upToDate = UpToDate();
        _ignoredBar = IgnoredBar();
        _missing = Missing();

        // The button installs the channel's whole Selected set, and its title comes from
        // InstallTitle. Its IsEnabled is not fixed here; SelectionChanged sets it every time it
        // runs.
        _installAll = new PainelButton(InstallTitle, () => channel.AskToInstall(channel.Selected),
            KeyKind.Accent, KeySize.Large, null, true)
        { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        AutomationProperties.SetHelpText(_installAll, L10n.String("updates.installAll.hint"));

        // Three rows: the header sizes to content, the list card takes all remaining height, and
        // the install footer (scaled to 84) sits at the bottom.
        var main = new Grid { RowSpacing = 14 };
        main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        main.RowDefinitions.Add(new RowDefinition());
        main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var list = ListCard();
        var footer = new ScaledHeight(_installAll, 84);
        Grid.SetRow(list, 1);
        Grid.SetRow(footer, 2);
        main.Children.Add(Header());
        main.Children.Add(list);
        main.Children.Add(footer);
        _main = main;

        // _main and _missing share the single cell of this grid. Rebuild makes exactly one of them
        // visible, based on WingetMissing.
        var root = new Grid();
        root.Children.Add(_main);
        root.Children.Add(_missing);
        Content = root;

        // Marking the event Handled stops Ctrl+R from being processed further once the scan has
        // started. The Hidden placement mode keeps the shortcut from being shown in a tooltip.
        var accelerator = new KeyboardAccelerator { Key = VirtualKey.R, Modifiers = VirtualKeyModifiers.Control };
        accelerator.Invoked += (_, args) => { args.Handled = true; channel.StartScan(); };
        KeyboardAccelerators.Add(accelerator);
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>
    /// A null LastChecked gives the "never" text. A time less than one minute old gives "now".
    /// Anything older is shown in local time with the "g" pattern, which is the culture's short
    /// date plus short time. The subtraction from UtcNow and the ToLocalTime call both treat
    /// LastChecked as a UTC value.
    /// </summary>
    private string CheckedText()
    {
        if (_channel.LastChecked is not { } date)
            return L10n.String("updates.checked.never");

        return DateTime.UtcNow - date < TimeSpan.FromMinutes(1)
            ? L10n.String("updates.checked.now")
            : L10n.String("updates.checked %@", date.ToLocalTime().ToString("g", CultureInfo.CurrentCulture));
    }

    /// <summary>
    /// With nothing selected the button reads the "none" text; with, say, 3 selected, the count 3
    /// is passed into the plural string.
    /// </summary>
    private string InstallTitle()
    {
        var count = _channel.Selected.Count;
        return count == 0
            ? L10n.String("updates.installAll.none")
            : L10n.String("updates.installAll %lld", count);
    }

    /// <summary>
    /// Three columns: the title and large count on the left, and the per-source counts next to
    /// them, both sized to content. The third, star-sized column takes the remaining width, and its
    /// check time and recheck button are right-aligned within it.
    /// </summary>
    private FrameworkElement Header()
    {
        var left = new StackPanel { Spacing = 6 };
        left.Children.Add(new MonoLabel(() => ChannelInfo.Header(QuasaLor.Painel.Channel.Updates),
            size: 12, trackingEm: 0.16, medium: true));

        var lead = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
        lead.Children.Add(_behind);
        var outdated = new PainelText(() => L10n.String("updates.outdated"), 18, MonoTone.Text,
            PainelFonts.Doto, null, true, false, false, true).Silent();
        // Aligned to the bottom and lifted by 6, so the word sits near the base of the 72-sized
        // count beside it.
        outdated.VerticalAlignment = VerticalAlignment.Bottom;
        outdated.Margin = new Thickness(0, 0, 0, 6);
        lead.Children.Add(outdated);
        left.Children.Add(lead);

        var sources = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 28, VerticalAlignment = VerticalAlignment.Center };
        sources.Children.Add(Source(() => UpdatesText.Source(UpdateSource.Winget), _winget, UpdateSource.Winget));
        sources.Children.Add(Source(() => UpdatesText.Source(UpdateSource.Store), _store, UpdateSource.Store));

        var checkedBox = new StackPanel { Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
        _checked.HorizontalAlignment = HorizontalAlignment.Right;
        checkedBox.Children.Add(_checked);
        checkedBox.Children.Add(new PainelButton(() => L10n.String("updates.recheck"), _channel.StartScan,
            kind: KeyKind.Raised, size: KeySize.Regular, icon: PainelIcon.Rescan)
        { HorizontalAlignment = HorizontalAlignment.Right });

        var layout = new Grid { ColumnSpacing = 34 };
        foreach (var width in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) })
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
        Grid.SetColumn(sources, 1);
        Grid.SetColumn(checkedBox, 2);
        layout.Children.Add(left);
        layout.Children.Add(sources);
        layout.Children.Add(checkedBox);

        return new PanelCard(layout, padding: new Thickness(28, 18, 28, 18));
    }

    /// <summary>
    /// The title label and count are marked Silent. The wrapper from SpokenRow.Make exposes the
    /// stack as Text, using the source title and a phrase built from the channel's current count
    /// for that source.
    /// </summary>
    private FrameworkElement Source(Func<string> title, PainelText count, UpdateSource source)
    {
        var stack = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(new MonoLabel(title, size: 11, trackingEm: 0.16).Silent());
        stack.Children.Add(count.Silent());

        return SpokenRow.Make(stack, title, AutomationControlType.Text,
            () => L10n.String("updates.step.found %lld", _channel.Count(source)));
    }

    /// <summary>
    /// Five columns: the check column sizes to content, the app column takes the remaining width,
    /// and the last three are fixed by the constants above. Each cell is centred vertically, so
    /// cells of different heights in a row line up.
    /// </summary>
    private static Grid Columns(FrameworkElement check, FrameworkElement app, FrameworkElement version,
        FrameworkElement source, FrameworkElement action)
    {
        var grid = new Grid { ColumnSpacing = 16 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        FrameworkElement[] cells = [check, app,
            new ScaledWidth(version, VersionWidth), new ScaledWidth(source, SourceWidth), new ScaledWidth(action, ActionWidth)];
        for (var index = 0; index < cells.Length; index++)
        {
            Grid.SetColumn(cells[index], index);
            cells[index].VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(cells[index]);
        }
        return grid;
    }

    private FrameworkElement ListCard()
    {
        MonoLabel Head(string key) => new MonoLabel(() => L10n.String(key), size: 11, trackingEm: 0.14).Silent();
        // An empty grid with width Metric(58) fills the first column, where rows show the check
        // and the 28-sized icon. This keeps the column titles over their row cells.
        var header = Columns(
            new Grid { Width = PainelContext.Metric(58) }.Decoration(),
            Head("updates.column.app"),
            Head("updates.column.version"),
            Head("updates.column.source"),
            Head("updates.column.action"));
        header.Padding = new Thickness(12, 10, 12, 10);

        // The scroller and the up-to-date message overlap in one cell. Rebuild shows the message
        // only when no rows were added.
        var content = new Grid();
        content.Children.Add(_scroller);
        content.Children.Add(_upToDate);

        var grid = new Grid();
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetRow(content, 1);
        Grid.SetRow(_ignoredBar, 2);
        grid.Children.Add(header);
        grid.Children.Add(content);
        grid.Children.Add(_ignoredBar);
        return new PanelCard(grid, padding: new Thickness(14, 8, 14, 8));
    }

    /// <summary>
    /// A centred title and a wrapping muted message, shown in the list area when the channel has no
    /// visible updates.
    /// </summary>
    private static FrameworkElement UpToDate()
    {
        var stack = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(new PainelText(() => L10n.String("updates.upToDate.title"), 22, MonoTone.Text,
            null, FontWeights.SemiBold, true, true, true));
        stack.Children.Add(new PainelText(() => L10n.String("updates.upToDate.message"), size: 14, tone: MonoTone.Muted,
            centered: true, wraps: true));
        return stack;
    }

    /// <summary>
    /// The ignored-count label fills the left column and the restore button sits at its right.
    /// Rebuild shows the bar only while the channel's Ignored count is above zero.
    /// </summary>
    private FrameworkElement IgnoredBar()
    {
        var grid = new Grid { Padding = new Thickness(12, 8, 12, 8) };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var restore = new PainelButton(() => L10n.String("updates.ignored.restore"),
            _channel.RestoreIgnored, size: KeySize.Regular);
        Grid.SetColumn(restore, 1);
        _ignored.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(_ignored);
        grid.Children.Add(restore);
        return grid;
    }

    /// <summary>
    /// Card shown instead of the main layout when winget is missing. It offers a link to download
    /// winget and a rescan, so the user can check again once winget is installed.
    /// </summary>
    private FrameworkElement Missing()
    {
        var stack = new StackPanel { Spacing = 12, HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center, MaxWidth = 520 };
        stack.Children.Add(new MonoLabel(() => ChannelInfo.Header(QuasaLor.Painel.Channel.Updates),
            size: 12, trackingEm: 0.16, medium: true) { HorizontalAlignment = HorizontalAlignment.Center });
        stack.Children.Add(new PainelText(() => L10n.String("windows.updates.noWinget.title"), 22, MonoTone.Text,
            null, FontWeights.SemiBold, true, true, true));
        stack.Children.Add(new PainelText(() => L10n.String("windows.updates.noWinget.message"), size: 14, tone: MonoTone.Muted,
            centered: true, wraps: true));

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12,
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 6, 0, 0) };
        actions.Children.Add(new PainelButton(() => L10n.String("windows.updates.noWinget.install"),
            UpdatesChannel.OpenWingetDownload, kind: KeyKind.Accent));
        actions.Children.Add(new PainelButton(() => L10n.String("updates.recheck"), _channel.StartScan,
            kind: KeyKind.Raised, icon: PainelIcon.Rescan));
        stack.Children.Add(actions);

        return new PanelCard(stack);
    }

    /// <summary>
    /// Throws away every row and builds new ones from _channel.Visible, so any row state lives only
    /// in the channel. It then chooses between list and up-to-date message, the ignored bar, and
    /// main versus missing card. Finally it calls SelectionChanged, so counts, row checks and the
    /// install button are refreshed too; callers need no second call.
    /// </summary>
    public void Rebuild()
    {
        _rows.Children.Clear();
        foreach (var update in _channel.Visible)
            _rows.Children.Add(new Row(_channel, update));

        var any = _rows.Children.Count > 0;
        _scroller.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
        _upToDate.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        _ignoredBar.Visibility = _channel.Ignored > 0 ? Visibility.Visible : Visibility.Collapsed;
        _main.Visibility = _channel.WingetMissing ? Visibility.Collapsed : Visibility.Visible;
        _missing.Visibility = _channel.WingetMissing ? Visibility.Visible : Visibility.Collapsed;
        _ignored.Refresh();
        _checked.Refresh();
        SelectionChanged();
    }

    /// <summary>
    /// Refreshes only the rows whose Update compares equal to the given one. If no row matches,
    /// nothing changes.
    /// </summary>
    public void RowMoved(AppUpdate update)
    {
        foreach (var row in _rows.Children.OfType<Row>())
            if (row.Update == update)
                row.Refresh();
    }

    /// <summary>
    /// Refreshes every row and every count, and the install button's title.
    /// </summary>
    public void SelectionChanged()
    {
        foreach (var row in _rows.Children.OfType<Row>())
            row.Refresh();
        _behind.Refresh();
        _winget.Refresh();
        _store.Refresh();
        _installAll.Refresh();
        // The button is enabled only when at least one update is selected and the channel is not
        // busy. For example, 2 selected during a running install still leaves it disabled.
        _installAll.IsEnabled = _channel.Selected.Count > 0 && !_channel.IsBusy;
    }

    public override void Refresh() { }

    /// <summary>
    /// A focusable, pressable list row for one update. It works like a checkbox that toggles
    /// selection. Its note, status text, buttons and background are all derived from the channel on
    /// each Refresh.
    /// </summary>
    private sealed class Row : Pressable
    {
        private readonly UpdatesChannel _channel;
        private readonly CheckLed _check = new();
        private readonly PainelText _note;
        private readonly MonoLabel _working;
        private readonly PainelButton _key;
        private readonly PainelButton _ignore;
        private readonly StackPanel _keys = new() { Orientation = Orientation.Horizontal, Spacing = 6, HorizontalAlignment = HorizontalAlignment.Right };
        /// <summary>
        /// The row's visible face. Its background switches between transparent and the raised
        /// colour in Refresh, depending on whether the row is selected.
        /// </summary>
        private readonly Border _face = new()
        {
            Padding = new Thickness(12), CornerRadius = new CornerRadius(10), Background = PainelBrushes.Brush(Colors.Transparent)
        };

        public AppUpdate Update { get; }

        public Row(UpdatesChannel channel, AppUpdate update) : base(activates: true)
        {
            _channel = channel;
            Update = update;
            _note = new PainelText(Note, size: 12, tone: MonoTone.Muted).Silent();
            _working = new MonoLabel(WorkingText, tone: MonoTone.Warn, size: 11, trackingEm: 0.16).Silent();
            // Store updates get an "open" label and other sources an "install" label. Primary
            // makes the same Store/non-Store split when pressed.
            _key = new PainelButton(() => L10n.String(update.Source == UpdateSource.Store ? "updates.action.open" : "updates.action.install"),
                Primary, kind: KeyKind.Raised, size: KeySize.Regular);
            _ignore = new PainelButton(() => L10n.String("windows.updates.ignore"), () => channel.Ignore(update),
                kind: KeyKind.Raised, size: KeySize.Regular)
            {
                Spoken = () => L10n.String("updates.menu.ignore")
            };

            var head = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            head.Children.Add(_check.Decoration());
            var icon = new AppIcon(channel.IconApp(update), side: 28);
            head.Children.Add(icon);
            _check.VerticalAlignment = VerticalAlignment.Center;

            var app = new StackPanel { Spacing = 2 };
            app.Children.Add(new PainelText(() => update.Name, size: 14, tone: MonoTone.Text,
                weight: FontWeights.Medium).Silent());
            app.Children.Add(_note);
            var version = new PainelText(() => $"{update.CurrentVersion} → {update.NewVersion}",
                size: 12, tone: MonoTone.Text, family: PainelFonts.Mono).Silent();
            var source = new MonoLabel(() => UpdatesText.Source(update.Source), size: 11, trackingEm: 0.16).Silent();

            _keys.Children.Add(_key);
            _keys.Children.Add(_ignore);
            var buttons = new Grid();
            buttons.Children.Add(_keys);
            _working.HorizontalAlignment = HorizontalAlignment.Right;
            _working.VerticalAlignment = VerticalAlignment.Center;
            buttons.Children.Add(_working);

            _face.Child = Columns(head, app, version, source, buttons);
            Content = _face;

            // Up and Down move keyboard focus to the previous or next row in the parent panel.
            // This works because Rebuild fills _rows only with Row instances. At the edges the
            // index falls outside the range, for example -1 when pressing Up on the first row.
            // Focus then stays put, but the key is still marked handled.
            KeyDown += (_, e) =>
            {
                if (e.Key is not (VirtualKey.Up or VirtualKey.Down))
                    return;
                e.Handled = true;
                var panel = (Panel)Parent;
                var index = panel.Children.IndexOf(this) + (e.Key is VirtualKey.Down ? 1 : -1);
                if (index >= 0 && index < panel.Children.Count)
                    ((Row)panel.Children[index]).Focus(FocusState.Keyboard);
            };
            // Runs once at construction, so the check, note tone and button visibility match the
            // channel state before the row is first shown.
            Refresh();
        }

        /// <summary>
        /// Ended states with a failing result map to their own messages. Every other state,
        /// including an Ended state with a successful result, falls through to the default. There a
        /// Store update shows the Store note and any other update shows its PackageId.
        /// </summary>
        private string Note() => _channel.State(Update) switch
        {
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Failed } => L10n.String("updates.failure.download"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Unsupported } => L10n.String("windows.updates.failure.install"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.NeedsAgreements } => L10n.String("windows.updates.failure.agreements"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Blocked } => L10n.String("windows.updates.failure.blocked"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Failure } => L10n.String("windows.updates.failure.other"),
            _ => Update.Source == UpdateSource.Store
                ? L10n.String("updates.note.store")
                : Update.PackageId
        };

        /// <summary>
        /// The arm order matters: Downloading and Queued are matched before the general Working
        /// arm, so any other working stage reads as installing. Only the successful ended results
        /// produce text. Every other state returns an empty string, which Refresh reads as "show
        /// the buttons".
        /// </summary>
        private string WorkingText() => _channel.State(Update) switch
        {
            UpdatesChannel.RowState.Working { Stage: UpdateStage.Downloading } => L10n.String("updates.stage.downloading"),
            UpdatesChannel.RowState.Working { Stage: UpdateStage.Queued } => L10n.String("windows.updates.stage.queued"),
            UpdatesChannel.RowState.Working => L10n.String("updates.stage.installing"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Updated } => L10n.String("updates.row.installed"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Restart } => L10n.String("windows.updates.row.restart"),
            UpdatesChannel.RowState.Ended { Result: UpdateResult.Rehearsal } => L10n.String("windows.updates.row.rehearsal"),
            _ => ""
        };

        public override void Refresh()
        {
            var state = _channel.State(Update);
            var selectable = _channel.IsSelectable(Update);
            var working = WorkingText();
            _check.IsOn = _channel.IsSelected(Update);
            _check.Opacity = selectable ? 1 : .35;
            _working.Refresh();
            _note.Refresh();
            // Only an ended state whose result is none of Updated, Restart and Rehearsal colours the note
            // as an error. Every other state, including Working, keeps it dim.
            _note.Tone = state is UpdatesChannel.RowState.Ended
            { Result: not (UpdateResult.Updated or UpdateResult.Restart or UpdateResult.Rehearsal) }
                ? MonoTone.Warn
                : MonoTone.Muted;

            // A non-empty working text means the row is downloading, queued, installing, or has
            // just ended as updated, needing a restart, or rehearsed. While it shows, the action buttons are hidden,
            // so the status and the buttons never appear together in the same cell.
            _working.Visibility = working.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            _keys.Visibility = working.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
            // Both per-row buttons are disabled while the channel is busy, even on rows that are
            // not involved in the running work.
            _key.IsEnabled = _ignore.IsEnabled = !_channel.IsBusy;
            _face.Background = PainelBrushes.Brush(_check.IsOn ? P.Raised : Colors.Transparent);
            RefreshFocus(10);
        }

        /// <summary>
        /// The status comes first when there is one, then the note, joined by a comma and space.
        /// For status "A" and note "B" the text is "A, B"; with no status it is just "B".
        /// </summary>
        private string Spoken()
        {
            var parts = new List<string>();
            var status = WorkingText();
            if (status.Length > 0)
                parts.Add(status);
            parts.Add(Note());
            return string.Join(", ", parts);
        }

        /// <summary>
        /// A row that cannot be selected does not toggle. For a Store update it runs Primary, which
        /// opens the Store; for any other source nothing happens. A selectable row flips its
        /// selection in the channel and then reports the old and new values to its automation peer,
        /// if that peer is a PainelPeer, so assistive tools hear the change.
        /// </summary>
        protected override void Activate()
        {
            if (!_channel.IsSelectable(Update))
            {
                if (Update.Source == UpdateSource.Store)
                    Primary();
                return;
            }
            var before = _channel.IsSelected(Update);
            _channel.SetSelected(Update, !before);
            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(before, !before);
        }

        /// <summary>
        /// Store updates are not installed from here; the Store's updates page is opened instead.
        /// Any other update is passed to AskToInstall as a one-element collection.
        /// </summary>
        private void Primary()
        {
            if (Update.Source == UpdateSource.Store)
            {
                UpdatesChannel.OpenStoreUpdates();
                return;
            }
            _channel.AskToInstall([Update]);
        }

        /// <summary>
        /// Store rows are exposed as plain list items with no toggle. Other rows are exposed as
        /// checkboxes, whose toggle state reads the channel selection and whose Toggle runs
        /// Activate, matching a press. The name combines app name, both versions and the source
        /// label, and the spoken text comes from Spoken.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "Row",
            Update.Source == UpdateSource.Store ? AutomationControlType.ListItem : AutomationControlType.CheckBox,
            () => L10n.String("updates.row.a11y %@ %@ %@ %@", Update.Name, Update.CurrentVersion, Update.NewVersion, UpdatesText.Source(Update.Source)), Spoken)
        {
            Toggled = Update.Source == UpdateSource.Store ? null : () => _channel.IsSelected(Update),
            Toggle = Update.Source == UpdateSource.Store ? null : Activate,
            HasChildren = true
        };
    }
}
