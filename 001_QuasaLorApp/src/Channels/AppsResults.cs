/*
 * Builds the apps view: a fixed-width list card on the left (search, sort, rescan, count and one
 * row per visible app) and a detail pane on the right whose content depends on the chosen app and
 * the channel's stage. The view reads all its data from an AppsChannel. User input is written back
 * to the channel through Search, Sort, Choose, SetPicked or action callbacks, and the channel
 * recomputes with ListChanged. Redraws come through four methods: Rebuild, ChosenMoved,
 * DetailChanged and PickedChanged. DetailChanged discards and recreates the whole detail pane, so
 * the button references that PickedChanged and FocusAction use are reset and reassigned on every
 * call.
 */
using QuasaLor.Core.Apps;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Formatting;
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
using Windows.System;

namespace QuasaLor.App.Channels;

/// <summary>
/// A lista dos apps à esquerda, o detalhe à direita – e em baixo, quando já não há o que
/// escolher, o que aconteceu.
/// </summary>
internal sealed class AppsResults : PainelView
{
    /// <summary>
    /// ListWidth is the width handed to ScaledWidth for the list card; RowIcon and DetailIcon are
    /// the icon sides used in list rows and in the detail header.
    /// </summary>
    const double ListWidth = 340;
    const double RowIcon = 26;
    const double DetailIcon = 64;

    readonly AppsChannel _channel;
    readonly SearchField _search;
    readonly MonoLabel _count;
    /// <summary>
    /// With Once, Tab enters the list a single time and then leaves it; moving between rows is done
    /// with the arrow keys handled in AppRow.
    /// </summary>
    readonly StackPanel _rows = new() { TabFocusNavigation = KeyboardNavigationMode.Once };
    readonly ScrollViewer _scroller;
    readonly PainelText _none;
    readonly Grid _detail = new() { RowSpacing = 14 };

    PainelButton? _action;     // o primeiro botão do detalhe, para receber o foco na escolha
    /// <summary>
    /// Set only when the ended stage has leftover items, so PickedChanged skips it in every other
    /// state.
    /// </summary>
    PainelButton? _clean;
    PainelText? _pickedText;

    public AppsResults(AppsChannel channel)
    {
        _channel = channel;

        _search = new SearchField(() => L10n.String("apps.search"));
        // The query is stored in the channel, and ListChanged lets it recompute Visible, which
        // Rebuild later reads.
        _search.Changed += text => { channel.Search = text; channel.ListChanged(); };

        // The count text is a lambda and is only re-read on Refresh, which is why Rebuild
        // refreshes _count after replacing the rows.
        _count = new MonoLabel(() => L10n.String("apps.list.count %lld", channel.Visible.Count),
            size: 11);

        // Placed in the same grid cell as the scroller, so it shows over the empty list when a
        // search matches nothing.
        _none = new PainelText(() => L10n.String("apps.search.none"), size: 13)
        {
            Margin = new Thickness(0, 24, 0, 0),
        };

        _scroller = new ScrollViewer
        {
            IsTabStop = false,
            HorizontalScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode.Disabled,
            Content = _rows,
        };
        // The list's automation name is set once as a plain string, unlike the visible labels,
        // which take lambdas.
        AutomationProperties.SetName(_rows, L10n.String("apps.list"));

        // Three detail rows: the header sized to content, the middle taking the remaining height,
        // and the action strip sized to content.
        _detail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _detail.RowDefinitions.Add(new RowDefinition());
        _detail.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var grid = new Grid { ColumnSpacing = 14 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        // The list sits in the auto-width column 0, and the detail takes whatever width is left in
        // column 1.
        Grid.SetColumn(_detail, 1);
        grid.Children.Add(new ScaledWidth(ListCard(), ListWidth));
        grid.Children.Add(_detail);
        Content = grid;

        AddShortcut(VirtualKey.F, _search.FocusBox);
        AddShortcut(VirtualKey.R, channel.StartScan);

        // Hidden keeps the Ctrl+F and Ctrl+R accelerators working without showing their key tips.
        KeyboardAcceleratorPlacementMode = Microsoft.UI.Xaml.Input.KeyboardAcceleratorPlacementMode.Hidden;
        // Fills the detail pane at once, with either the pick prompt or the currently chosen app.
        DetailChanged();
    }

    void AddShortcut(VirtualKey key, Action action)
    {
        var accelerator = new KeyboardAccelerator { Key = key, Modifiers = VirtualKeyModifiers.Control };
        // Marking the event handled stops the same Ctrl+key from being processed again after this
        // action runs.
        accelerator.Invoked += (_, args) => { args.Handled = true; action(); };
        KeyboardAccelerators.Add(accelerator);
    }

    FrameworkElement ListCard()
    {
        // The array order must match the segment order: a SelectionChanged index of 2 maps to
        // AppSort.LastUsed, and the initial index 0 is Size.
        AppSort[] sorts = [AppSort.Size, AppSort.Name, AppSort.LastUsed];
        var sort = new SegmentedPicker(
            () => L10n.String("apps.sort"),
            [
                new SegmentOption(() => L10n.String("apps.sort.size")),
                new SegmentOption(() => L10n.String("apps.sort.name")),
                new SegmentOption(() => L10n.String("apps.sort.lastUsed")),
            ],
            0);
        sort.SelectionChanged += index => { _channel.Sort = sorts[index]; _channel.ListChanged(); };

        var bar = new Grid();
        bar.ColumnDefinitions.Add(new ColumnDefinition());
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var rescan = new PainelButton(() => L10n.Painel("phase.rescan"), _channel.StartScan,
            size: KeySize.Regular, icon: PainelIcon.Rescan);
        Grid.SetColumn(rescan, 1);
        _count.VerticalAlignment = VerticalAlignment.Center;
        bar.Children.Add(_count);
        bar.Children.Add(rescan);

        var head = new StackPanel { Spacing = 10, Margin = new Thickness(0, 0, 0, 10) };
        head.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Apps), size: 12, heading: true));
        head.Children.Add(_search);
        head.Children.Add(sort);
        head.Children.Add(bar);

        // The scroller and the "none" text share one cell, so the text overlays the empty list.
        var stack = new Grid();
        stack.Children.Add(_scroller);
        stack.Children.Add(_none);

        var box = new Grid();
        box.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        box.RowDefinitions.Add(new RowDefinition());
        // The list area goes in the star row, so it fills the height left under the head.
        Grid.SetRow(stack, 1);
        box.Children.Add(head);
        box.Children.Add(stack);

        return new PanelCard(box, padding: new Thickness(14, 12, 14, 8));
    }

    public void Rebuild()
    {
        // Every rebuild throws the old rows away and creates a fresh AppRow per visible app, each
        // computing its size text once in its constructor.
        _rows.Children.Clear();

        foreach (var app in _channel.Visible)
            _rows.Children.Add(new AppRow(_channel, app, this));

        // The "none" message is visible only when the channel exposes zero visible apps.
        bool any = _channel.Visible.Count > 0;
        _none.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        _count.Refresh();
        ChosenMoved();
    }

    /// <summary>Só repinta a escolha nas linhas da lista que estão dadas.</summary>
    public void ChosenMoved()
    {
        // Only AppRow children are repainted; each row re-reads the channel's Chosen through
        // IsChosen.
        foreach (var row in _rows.Children.OfType<AppRow>()) row.Refresh();
    }

    /// <summary>
    /// Null when the detail has no uninstall button (no app chosen, waiting or ended), and then
    /// this does nothing.
    /// </summary>
    public void FocusAction() => _action?.Focus(FocusState.Keyboard);

    public void PickedChanged()
    {
        // Both references are null unless EndedBar built the clean button, so outside that state
        // only the null checks run.
        _pickedText?.Refresh();
        _clean?.Refresh();
        // The clean button stays disabled until at least one leftover item is picked.
        if (_clean is not null) _clean.IsEnabled = _channel.PickedItems.Count > 0;
    }

    public void DetailChanged()
    {
        // The old detail controls are discarded here, so the fields are cleared to stop
        // PickedChanged or FocusAction from touching detached buttons.
        _detail.Children.Clear();
        _action = null;
        _clean = null;
        _pickedText = null;

        // With no chosen app, the pick prompt is the only child and spans all three rows.
        if (_channel.Chosen is not { } app)
        {
            _detail.Children.Add(Pick());
            Grid.SetRowSpan(_detail.Children[0] as FrameworkElement, 3);
            return;
        }

        FrameworkElement head = Head(app);
        // The stage picks the middle card and the action strip together; every stage other than
        // Waiting and Ended shows the app facts and the uninstall button.
        FrameworkElement middle = _channel.Now switch
        {
            AppsChannel.Stage.Waiting => Waiting(),
            AppsChannel.Stage.Ended => Ended(),
            _ => About(app),
        };

        FrameworkElement bar = _channel.Now switch
        {
            AppsChannel.Stage.Waiting => new PainelButton(
                () => L10n.String("windows.apps.waiting.stop"),
                _channel.StopWaiting, size: KeySize.Large)
            { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch },
            AppsChannel.Stage.Ended => EndedBar(),
            _ => UninstallKey(app),
        };
        // The action strip is wrapped in ScaledHeight with a base of 84 for every stage.
        var strip = new ScaledHeight(bar, 84);

        Grid.SetRow(middle, 1); Grid.SetRow(strip, 2);
        _detail.Children.Add(head);
        _detail.Children.Add(middle);
        _detail.Children.Add(strip);
    }

    static FrameworkElement Pick()
    {
        var stack = new StackPanel
        {
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 420,
        };
        stack.Children.Add(new PainelText(() => L10n.String("apps.pick.title"), size: 20,
            tone: MonoTone.Text, weight: FontWeights.SemiBold, heading: true));
        stack.Children.Add(new PainelText(() => L10n.String("apps.pick.body"), size: 14));
        return new PanelCard(stack);
    }

    static FrameworkElement Head(InstalledApp app)
    {
        var text = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new PainelText(() => app.Name,
            size: 24, tone: MonoTone.Text, weight: FontWeights.SemiBold, heading: true));

        // Line returns an empty string when there is nothing to show, and the length check then
        // leaves the subtitle out.
        string? line = Line(app);
        if (line is { Length: > 0 })
            text.Children.Add(new PainelText(() => line, size: 13));

        var size = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        // The visible caption is marked Silent, and the same text is passed as the number's label,
        // so the total is announced once with its caption.
        size.Children.Add(new MonoLabel(() => L10n.String("apps.total"), size: 11).Silent());
        size.Children.Add(LedNumber.Bytes(() => app.Size, size: 40,
            label: () => L10n.String("apps.total")));

        var grid = new Grid { ColumnSpacing = 18 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var icon = new AppIcon(app, DetailIcon);
        Grid.SetColumn(text, 1);
        Grid.SetColumn(size, 2);
        grid.Children.Add(icon);
        grid.Children.Add(text);
        grid.Children.Add(size);

        return new PanelCard(grid, padding: new Thickness(22, 16, 22, 16));
    }

    /// <summary>Versão, fabricante e último uso, numa só linha.</summary>
    static string? Line(InstalledApp app)
    {
        // Each part is added only when the app has that value, so missing fields leave no empty
        // separators.
        var parts = new List<string>();
        if (app.Version is { } version) parts.Add(L10n.String("apps.version %@", version));
        if (app.Publisher is { } publisher) parts.Add(publisher);
        if (app.LastUsed is { } last)
            parts.Add(L10n.String("apps.lastUsed %@", last.ToLocalTime().ToString("d")));

        // Version and publisher only would give "version · publisher"; with no parts the join
        // returns an empty string, not null.
        return string.Join(" · ", parts);
    }

    FrameworkElement About(InstalledApp app)
    {
        var stack = new StackPanel { Spacing = 14 };
        // Store and Msi kinds get their own text; any other kind falls back to the win32 wording.
        stack.Children.Add(Fact(() => L10n.String("windows.apps.leavesBy"),
            () => L10n.String(app.Kind switch
            {
                AppKind.Store => "windows.apps.path.store",
                AppKind.Msi => "windows.apps.path.msi",
                _ => "windows.apps.path.win32",
            })));

        if (app.InstallFolder is { } folder)
            stack.Children.Add(Fact(() => L10n.String("windows.apps.folder"), () => folder));

        // The warning row appears only when Notice returns text, with its icon marked as
        // decoration.
        if (Notice(app) is { } notice)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            var icon = PainelIcons.Make(PainelIcon.Warning, side: 14, weight: 1.6);
            icon.Stroke = PainelBrushes.Brush(P.Accent);
            icon.VerticalAlignment = VerticalAlignment.Top;
            row.Children.Add(PainelA11y.Decoration(icon));
            row.Children.Add(new PainelText(() => notice, size: 14,
                tone: MonoTone.Text) { MaxWidth = 560 });
            stack.Children.Add(row);
        }

        var scroller = new ScrollViewer { IsTabStop = false, Content = stack };
        return new PanelCard(scroller, padding: new Thickness(22, 16, 22, 16));
    }

    string? Notice(InstalledApp app)
    {
        // A blocker takes precedence: the running-process notice is reached only when Blocker
        // matches none of the three cases.
        switch (app.Blocker)
        {
            case AppBlocker.Self: return L10n.String("apps.blocked.self");
            case AppBlocker.NotRemovable: return L10n.String("windows.apps.blocked.notRemovable %@", app.Name);
            case AppBlocker.NoUsableUninstaller: return L10n.String("windows.apps.blocked.noCommand %@", app.Name);
        }

        // HeldBy names are comma-joined, so two entries read "first, second"; an empty HeldBy
        // means no notice.
        return _channel.HeldBy.Count > 0
            ? L10n.String("windows.apps.running %@", string.Join(", ", _channel.HeldBy))
            : null;
    }

    /// <summary>
    /// Both texts are silenced, and SpokenRow exposes label and value as one Text element, so a
    /// screen reader reads them as a pair.
    /// </summary>
    static FrameworkElement Fact(Func<string> label, Func<string> value) =>
        SpokenRow.Make(new StackPanel
        {
            Spacing = 3,
            Children =
            {
                new MonoLabel(label, size: 11).Silent(),
                new PainelText(value, size: 14, tone: MonoTone.Text).Silent(),
            },
        }, label, AutomationControlType.Text, value);

    FrameworkElement UninstallKey(InstalledApp app)
    {
        // The label follows the same blocker order as Notice; an unblocked app with a positive
        // Size gets its formatted size after two spaces, and with Size 0 only the plain label. The
        // button is enabled only when Blocker is null.
        var action = new PainelButton(() =>
        {
            switch (app.Blocker)
            {
                case AppBlocker.Self: return L10n.String("apps.blocked.button.self");
                case AppBlocker.NotRemovable: return L10n.String("windows.apps.blocked.button.notRemovable");
                case AppBlocker.NoUsableUninstaller: return L10n.String("windows.apps.blocked.button.noCommand");
            }

            return app.Size > 0
                ? L10n.String("apps.uninstall") + "  " + new ByteDisplay(app.Size).Formatted
                : L10n.String("apps.uninstall");
        }, _channel.AskToUninstall, kind: KeyKind.Accent, size: KeySize.Large)
        { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch,
            IsEnabled = app.Blocker is null };
        // Kept so that FocusAction can move keyboard focus here when the chosen row is activated
        // again.
        _action = action;
        return action;
    }

    static FrameworkElement Waiting()
    {
        var stack = new StackPanel
        {
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 460,
        };
        stack.Children.Add(new MonoLabel(() => L10n.String("windows.apps.waiting.title"), tone: MonoTone.Accent, size: 12)
        { HorizontalAlignment = HorizontalAlignment.Center });
        stack.Children.Add(new PainelText(() => L10n.String("windows.apps.waiting.message"), size: 16,
            tone: MonoTone.Text));
        return new PanelCard(stack);
    }

    FrameworkElement Ended()
    {
        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(new PainelText(_channel.OutcomeText, size: 16, tone: MonoTone.Text,
            weight: FontWeights.SemiBold, heading: true));

        // Leftovers are listed only after a removal or rehearsal, and only when the channel holds
        // a Left result.
        if (_channel.Outcome is UninstallOutcome.Removed or UninstallOutcome.Rehearsed
            && _channel.Left is { } left)
        {
            // The summary checks files first and then registry keys: any item gives the leftovers
            // text, keys alone give the registry-only text, and neither gives the clean text.
            stack.Children.Add(new PainelText(
                () => L10n.String(left.Items.Count > 0 ? "windows.apps.result.leftovers"
                    : left.RegistryKeys.Count > 0 ? "windows.apps.result.onlyRegistry"
                    : "windows.apps.result.clean"),
                size: 13));

            foreach (var item in left.Items)
            {
                // Each row starts with the channel's picked state for its item, and toggling it
                // writes back through SetPicked.
                var row = new ItemRow(item.Path, item.Size, _channel.IsPicked(item),
                    subtitle: System.IO.Path.GetDirectoryName(item.Path) ?? "");
                row.Changed += on => _channel.SetPicked(item, on);
                stack.Children.Add(row);
            }

            // Always added; RegistryList collapses itself when there are no keys.
            stack.Children.Add(RegistryList(left.RegistryKeys));
        }

        var scroller = new ScrollViewer
        {
            IsTabStop = false,
            HorizontalScrollMode = Microsoft.UI.Xaml.Controls.ScrollMode.Disabled,
            Content = stack,
        };

        return new PanelCard(scroller, padding: new Thickness(22, 16, 22, 16));
    }

    /// <summary>As chaves do Registo que ficaram, escondidas quando não há nenhuma.</summary>
    public static FrameworkElement RegistryList(IReadOnlyList<string> keys)
    {
        // The list is still built when keys is empty, only collapsed, so callers always get an
        // element.
        var list = new StackPanel
        {
            Spacing = 3,
            Visibility = keys.Count > 0 ? Visibility.Visible : Visibility.Collapsed,
            Margin = new Thickness(0, 6, 0, 0),
        };
        list.Children.Add(new MonoLabel(() => L10n.String("windows.leftovers.registry"), size: 11));

        foreach (var key in keys)
            list.Children.Add(new PainelText(() => key, size: 12, family: PainelFonts.Mono));

        return list;
    }

    FrameworkElement EndedBar()
    {
        var done = new PainelButton(() => L10n.Painel("success.done"), _channel.Finish, size: KeySize.Large)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };

        // Without leftover items only the done button is shown, and _clean stays null.
        if (_channel.Left?.Items is not { Count: > 0 })
            return done;

        // The label gains the total size of the picked items after two spaces; with none picked it
        // is the plain label and the button is disabled.
        _clean = new PainelButton(
            () => L10n.String("leftovers.clean") + (_channel.PickedItems.Count == 0 ? ""
                : "  " + new ByteDisplay(CleanupItems.TotalSize(_channel.PickedItems)).Formatted),
            _channel.AskToClean, kind: KeyKind.Accent, size: KeySize.Large)
        {
            // The spoken label adds the count and total from Selected, for example "clean, 3
            // items, size".
            Spoken = () => L10n.String("leftovers.clean") + ", " + Selected(),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            IsEnabled = _channel.PickedItems.Count > 0,
        };

        var grid = new Grid { ColumnSpacing = 14 };
        // The done button gets a fixed 150 width, and the clean button takes the rest.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(_clean, 1);
        grid.Children.Add(done);
        grid.Children.Add(_clean);
        return grid;
    }

    /// <summary>
    /// Left empty because this view updates through Rebuild, ChosenMoved, DetailChanged and
    /// PickedChanged.
    /// </summary>
    public override void Refresh() { }

    /// <summary>
    /// Formats the picked item count together with their combined size.
    /// </summary>
    string Selected() => L10n.String("leftovers.selected.value %lld %@",
        _channel.PickedItems.Count, new ByteDisplay(CleanupItems.TotalSize(_channel.PickedItems)).Formatted);

    // === a linha de um app ============================

    sealed class AppRow : Pressable
    {
        readonly AppsChannel _channel;
        readonly InstalledApp _app;
        readonly AppsResults _results;
        readonly string _size;
        /// <summary>
        /// Only the left edge has a border, coloured with the accent while the row is chosen.
        /// </summary>
        readonly Border _face = new()
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(8, 7, 8, 7),
            BorderThickness = new Thickness(2, 0, 0, 0),
        };

        /// <summary>
        /// Also matching on Id and Name keeps a row chosen when the channel holds a different
        /// instance of the same app.
        /// </summary>
        bool IsChosen => ReferenceEquals(_channel.Chosen, _app)
            || _channel.Chosen is { } chosen && chosen.Id == _app.Id && chosen.Name == _app.Name;

        public AppRow(AppsChannel channel, InstalledApp app, AppsResults results) : base(true)
        {
            _channel = channel;
            _app = app;
            _results = results;
            // Computed once per row; a Size of zero or less shows a dash.
            _size = app.Size > 0
                ? new ByteDisplay(app.Size).Formatted
                : "—";

            var name = new PainelText(() => app.Name, size: 14, tone: MonoTone.Text, wraps: false);
            name.Silent();

            var size = new PainelText(() => _size, size: 12, family: PainelFonts.Mono, wraps: false);
            size.Silent();

            var grid = new Grid { ColumnSpacing = 10 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var icon = new AppIcon(app, AppsResults.RowIcon);
            name.VerticalAlignment = size.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(name, 1);
            Grid.SetColumn(size, 2);
            grid.Children.Add(icon);
            grid.Children.Add(name);
            grid.Children.Add(size);

            _face.Child = grid;
            Content = _face;

            // As setas passam à linha vizinha e escolhem-na.
            KeyDown += (_, e) =>
            {
                // Keys other than Up and Down pass through unhandled.
                if (e.Key is not (VirtualKey.Up or VirtualKey.Down)) return;
                e.Handled = true;

                // The parent is expected to be a Panel, the rows stack. At the first or last row
                // the index falls outside the children, so nothing moves, but the key is still
                // marked handled.
                var panel = (Panel)Parent;
                int index = panel.Children.IndexOf(this) + (e.Key == VirtualKey.Down ? 1 : -1);
                if (index >= 0 && index < panel.Children.Count && panel.Children[index] is AppRow next)
                {
                    next.Focus(FocusState.Keyboard);
                    // Arrow keys move focus and the choice together, so the detail follows the
                    // keyboard.
                    channel.Choose(next._app);
                }
            };

            // Paints the initial chosen or idle state before the row is shown.
            Refresh();
        }

        /// <summary>
        /// The first activation chooses the app; activating an already chosen row sends focus to
        /// its uninstall button.
        /// </summary>
        protected override void Activate()
        {
            if (IsChosen) _results.FocusAction();
            else _channel.Choose(_app);
        }

        public override void Refresh()
        {
            // The chosen state outranks hover; both use the raised colour, and only the accent
            // border tells them apart.
            _face.Background = PainelBrushes.Brush(IsChosen ? P.Raised
                : Hovered ? P.Raised : Colors.Transparent);
            _face.Opacity = 1.0;
            _face.BorderBrush = PainelBrushes.Brush(IsChosen ? P.Accent : Colors.Transparent);
            RefreshFocus(10);
        }

        /// <summary>
        /// Exposes the row as a list item named after the app, with its spoken size as value (empty
        /// when Size is 0); invoking runs Activate, and selection maps to IsChosen and Choose.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
            => new PainelPeer(this, className: "AppRow", controlType: AutomationControlType.ListItem,
                name: () => _app.Name,
                value: () => _app.Size > 0 ? new ByteDisplay(_app.Size).Spoken : "")
                {
                    Invoke = Activate,
                    Selected = () => IsChosen,
                    Select = () => _channel.Choose(_app),
                };
    }
}
