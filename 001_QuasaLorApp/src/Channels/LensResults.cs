/*
 * Builds the results page of a disk-usage channel: a sunburst map with a breadcrumb trail and
 * action keys on the left, and on the right the focused folder's name and size, one row per child,
 * a removal-destination picker and a remove key. The page keeps no scan state of its own: focus,
 * cursor, trail, marks and highlight are all read from the LensChannel, and every press, key or
 * tap is handed back to it. FocusChanged, SelectionChanged and HighlightChanged are the public
 * entry points, and they chain. FocusChanged rebuilds rows and crumbs and ends by calling
 * SelectionChanged, which ends by calling HighlightChanged, so one focus change refreshes every
 * part of the page.
 */
using System;
using System.Linq;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;
using Windows.System;
using Grid = Microsoft.UI.Xaml.Controls.Grid;
using Panel = Microsoft.UI.Xaml.Controls.Panel;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace QuasaLor.App.Channels;

internal sealed class LensResults : PainelView
{
    // The most rows one folder shows at once; the rest stay in the map.
    private const int MostRowsShown = 500;

    /// <summary>
    /// Source of every value the page shows and target of every action it takes; nested rows and
    /// crumbs call into the same instance.
    /// </summary>
    private readonly LensChannel _channel;
    private readonly SunburstView _map;
    /// <summary>
    /// TabFocusNavigation Once lets Tab enter the list a single time; moving between rows is left
    /// to the arrow keys handled in Row.OnKey.
    /// </summary>
    private readonly StackPanel _rows = new() { Spacing = 2, TabFocusNavigation = KeyboardNavigationMode.Once };
    /// <summary>
    /// Horizontal scrolling is disabled so rows are held to the viewport width and long names end
    /// in an ellipsis instead of widening the list.
    /// </summary>
    private readonly ScrollViewer _rowScroller;
    /// <summary>
    /// Shared with CrumbBar as its child and emptied and refilled by RebuildCrumbs on every focus
    /// change.
    /// </summary>
    private readonly StackPanel _crumbs = new() { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Center };
    private readonly PainelButton _up;
    private readonly MonoLabel _folderLabel;
    /// <summary>
    /// Reads the focused folder's size at each refresh and shows 0 when nothing is focused.
    /// </summary>
    private readonly LedNumber _folderSize;
    /// <summary>
    /// Index 0 stands for RemovalMode.Recycle and index 1 for RemovalMode.Delete, both here and in
    /// the two handlers below.
    /// </summary>
    private readonly SegmentedPicker _destination;
    private readonly PainelButton _remove;

    public LensResults(AppServices services, LensChannel channel)
    {
        _channel = channel;
        _map = new SunburstView(channel);
        // Pressing this key passes false to GoUp, while the Ctrl+Up shortcut and the row keys pass
        // true.
        _up = new PainelButton(() => L10n.String("lens.up"), () => channel.GoUp(false), icon: PainelIcon.ArrowLeft);

        _folderLabel = new MonoLabel(FolderLabel, default, 11, 0.16, false, true, false);
        _folderSize = LedNumber.Bytes(() => channel.Focused?.Size ?? 0, 56, 22, color: () => P.Text, label: () => L10n.String("lens.size"));

        _rowScroller = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _rows };
        AutomationProperties.SetName(_rows, L10n.String("lens.list"));

        _destination = new SegmentedPicker(() => L10n.String("lens.destination"),
            [
                new SegmentOption(() => CleanupText.Title(CleanDestination.Trash)),
                new SegmentOption(() => CleanupText.Title(CleanDestination.Delete)),
            ],
            services.Settings.Removal == RemovalMode.Recycle ? 0 : 1);
        // The picker and the settings stay in step both ways: a pick is written through
        // SetRemoval, and any RemovalChanged pushes the stored mode back into the picker with
        // Show.
        _destination.SelectionChanged += index => services.SetRemoval(index == 0 ? RemovalMode.Recycle : RemovalMode.Delete);
        services.RemovalChanged += () => _destination.Show(services.Settings.Removal == RemovalMode.Recycle ? 0 : 1);

        // The title and spoken text read MarkedBytes when evaluated, so SelectionChanged refreshes
        // this key after each mark change to keep the byte count current.
        _remove = new PainelButton(RemoveTitle, channel.AskToClean, KeyKind.Accent, KeySize.Regular)
        {
            Spoken = () => L10n.String("lens.remove") + ", " + new ByteDisplay(channel.MarkedBytes).Spoken,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };

        // Column 0 takes the remaining width for the map; column 1 sizes to the contents panel,
        // which is held at a scaled width of 400.
        Grid page = new() { ColumnSpacing = 12 };
        page.ColumnDefinitions.Add(new ColumnDefinition());
        page.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ScaledWidth contentsPanel = new(ContentsSection(), 400);
        Grid.SetColumn(contentsPanel, 1);
        page.Children.Add(MapSection());
        page.Children.Add(contentsPanel);
        Content = page;

        // All three shortcuts use Ctrl, set in AddShortcut: Ctrl+R rescans, Ctrl+O picks a folder,
        // Ctrl+Up goes up one level.
        AddShortcut(VirtualKey.R, channel.StartScan);
        AddShortcut(VirtualKey.O, channel.ChooseFolder);
        AddShortcut(VirtualKey.Up, () => channel.GoUp(true));
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    private void AddShortcut(VirtualKey key, Action action)
    {
        KeyboardAccelerator accelerator = new() { Key = key, Modifiers = VirtualKeyModifiers.Control };
        // Marking the accelerator handled stops the key from also reaching a focused row's own
        // KeyDown handler.
        accelerator.Invoked += (_, args) => { args.Handled = true; action(); };
        KeyboardAccelerators.Add(accelerator);
    }

    /// <summary>
    /// Stacks four rows in a card: channel header, up key with crumb bar, the map taking the
    /// leftover height, and the right-aligned action keys.
    /// </summary>
    private FrameworkElement MapSection()
    {
        CrumbBar crumbBar = new(_crumbs);

        Grid navBar = new() { ColumnSpacing = 12 };
        navBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        navBar.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(crumbBar, 1);
        navBar.Children.Add(_up);
        navBar.Children.Add(crumbBar);

        StackPanel actions = new() { Orientation = Orientation.Horizontal, Spacing = 10, HorizontalAlignment = HorizontalAlignment.Right };
        actions.Children.Add(new PainelButton(() => L10n.String("lens.chooseOther"), _channel.ChooseFolder, icon: PainelIcon.Folder));
        actions.Children.Add(new PainelButton(() => DiskPicker.KeyTitle(_channel.DiskRoot), () => DiskPicker.Present(_channel.DiskRoot, _channel.ChooseDisk)) { Spoken = () => L10n.String("disks.picker.hint") });
        actions.Children.Add(new PainelButton(() => L10n.Painel("phase.rescan"), _channel.StartScan, icon: PainelIcon.Rescan));

        Grid mapPanel = new() { RowSpacing = 12 };
        foreach (GridLength height in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
        {
            mapPanel.RowDefinitions.Add(new RowDefinition { Height = height });
        }
        Grid.SetRow(navBar, 1);
        Grid.SetRow(_map, 2);
        Grid.SetRow(actions, 3);
        mapPanel.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Lens), default, 12, 0.16, false, true, false));
        mapPanel.Children.Add(navBar);
        mapPanel.Children.Add(_map);
        mapPanel.Children.Add(actions);
        return new PanelCard(mapPanel, padding: new Thickness(24, 20, 24, 20));
    }

    /// <summary>
    /// Stacks the folder summary, the scrolling row list (the only row that stretches), the
    /// destination picker and the remove key held at a scaled height of 64.
    /// </summary>
    private FrameworkElement ContentsSection()
    {
        StackPanel summary = new() { Spacing = 4 };
        summary.Children.Add(_folderLabel);
        summary.Children.Add(_folderSize);

        StackPanel destinationRow = new() { Spacing = 8 };
        destinationRow.Children.Add(new MonoLabel(() => L10n.String("lens.destination"), default, 11, 0.16, false, false, false).Silent());
        destinationRow.Children.Add(_destination);

        Grid panel = new() { RowSpacing = 14 };
        foreach (GridLength height in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto })
        {
            panel.RowDefinitions.Add(new RowDefinition { Height = height });
        }

        ScaledHeight removeButton = new(_remove, 64);
        Grid.SetRow(_rowScroller, 1);
        Grid.SetRow(destinationRow, 2);
        Grid.SetRow(removeButton, 3);
        panel.Children.Add(summary);
        panel.Children.Add(_rowScroller);
        panel.Children.Add(destinationRow);
        panel.Children.Add(removeButton);
        return new PanelCard(panel, padding: new Thickness(20));
    }

    /// <summary>
    /// Gives an empty label when nothing is focused, otherwise the folder's display name, a dot and
    /// a localized item count.
    /// </summary>
    private string FolderLabel()
    {
        DiskNode? focused = _channel.Focused;
        return focused is null ? "" : _channel.DisplayName(focused) + " · " + L10n.String("lens.items %lld", focused.ItemCount);
    }

    private string RemoveTitle() => L10n.String("lens.remove") + "  " + new ByteDisplay(_channel.MarkedBytes).Formatted;

    /// <summary>
    /// Runs on each change of focused folder; does nothing while no folder is focused, so the
    /// previous rows stay up.
    /// </summary>
    public void FocusChanged(bool keepKeyboard)
    {
        DiskNode? focused = _channel.Focused;
        if (focused is null)
        {
            return;
        }

        _rows.Children.Clear();
        // DefaultIfEmpty keeps Max from throwing on a folder with no children, and the floor of 1
        // avoids dividing by zero. Children of 300, 150 and 0 bytes give fractions 1, 0.5 and 0.
        // The largest is taken over all children, not only the ones shown.
        long largestChild = Math.Max(focused.Children.Select(child => child.Size).DefaultIfEmpty(0).Max(), 1);

        foreach (DiskNode child in focused.Children.Take(MostRowsShown))
        {
            _rows.Children.Add(new Row(_channel, child, focused, (double)child.Size / largestChild));
        }

        // With 620 children, 500 rows are added and a muted note reports the remaining 120.
        if (focused.Children.Count > MostRowsShown)
        {
            _rows.Children.Add(new PainelText(() => L10n.String("windows.junk.more %lld", focused.Children.Count - MostRowsShown), size: 13, tone: MonoTone.Muted)
            {
                Margin = new Thickness(10, 6, 0, 10)
            });
        }

        // Crumbs, up key, labels and map are updated first. SelectionChanged then sets check
        // states and highlight on the freshly built rows, and the list scrolls back to its top.
        RebuildCrumbs();
        _up.IsEnabled = _channel.CanGoUp;
        _folderLabel.Refresh();
        _folderSize.Refresh();
        _map.Show(focused);
        SelectionChanged();
        _rowScroller.ChangeView(null, 0, null, disableAnimation: true);

        if (!keepKeyboard)
        {
            return;
        }

        // Focus is queued at low priority so the new rows are in the visual tree before Focus is
        // called. It goes to the row holding the channel's cursor, else to the first row; with no
        // rows nothing gets focus.
        DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low, () =>
        {
            Row? cursor = _rows.Children.OfType<Row>().FirstOrDefault(row => row.Node == _channel.Cursor);
            (cursor ?? _rows.Children.OfType<Row>().FirstOrDefault())?.Focus(FocusState.Keyboard);
        });
    }

    /// <summary>
    /// Trails of five levels or fewer show every level. Longer trails show the root and the last
    /// three: a trail of 8 shows levels 0, 5, 6 and 7, and the gap between 0 and 5 gets a skipped
    /// separator.
    /// </summary>
    private void RebuildCrumbs()
    {
        _crumbs.Children.Clear();
        var trail = _channel.Trail;
        int[] shownLevels = trail.Count > 5 ? [0, .. Enumerable.Range(trail.Count - 3, 3)] : Enumerable.Range(0, trail.Count).ToArray();
        for (int i = 0; i < shownLevels.Length; i++)
        {
            // Declared inside the loop so each crumb's lambda captures its own level rather than a
            // shared variable.
            int level = shownLevels[i];
            if (i > 0)
            {
                _crumbs.Children.Add(new CrumbSeparator(level - shownLevels[i - 1] > 1));
            }
            // Only the last level is marked as current; it is the one crumb that does not
            // navigate.
            _crumbs.Children.Add(new Crumb(_channel.DisplayName(trail[level]), level == trail.Count - 1, () => _channel.GoToLevel(level)));
        }
    }

    /// <summary>
    /// Lights the row whose node matches the channel's highlighted node and clears all others, then
    /// repaints the map so it follows the same highlight.
    /// </summary>
    public void HighlightChanged()
    {
        DiskNode? highlighted = _channel.HighlightedRow;
        foreach (Row row in _rows.Children.OfType<Row>())
        {
            row.IsHighlighted = row.Node == highlighted;
        }

        _map.Paint();
    }

    /// <summary>
    /// Re-reads every row's check state, updates the remove key's byte count, and enables it only
    /// while at least one item is marked.
    /// </summary>
    public void SelectionChanged()
    {
        foreach (Row row in _rows.Children.OfType<Row>())
        {
            row.MarkChanged();
        }
        _remove.Refresh();
        _remove.IsEnabled = _channel.Marked.Count > 0;
        HighlightChanged();
    }

    /// <summary>
    /// Does nothing; the page's changing parts are updated through the three change methods and the
    /// child views' own Refresh.
    /// </summary>
    public override void Refresh() { }

    // The strip the whole trail sits on: hairline border, rounded corners.
    private sealed class CrumbBar : PainelView
    {
        private readonly Border _border = new() { BorderThickness = new Thickness(1), Padding = new Thickness(12, 0, 12, 0) };

        /// <summary>
        /// Refresh is called once here so the border's brushes and height are set before the first
        /// layout.
        /// </summary>
        public CrumbBar(UIElement crumbs)
        {
            IsTabStop = false;
            _border.Child = crumbs;
            AutomationProperties.SetName(this, L10n.String("lens.path"));
            Content = _border;
            Refresh();
        }

        /// <summary>
        /// Reapplies the scaled minimum height and the theme brushes each time it runs.
        /// </summary>
        public override void Refresh()
        {
            MinHeight = PainelContext.Metric(40);
            _border.Background = PainelBrushes.Brush(P.Bg);
            _border.BorderBrush = PainelBrushes.Brush(P.Border);
            _border.CornerRadius = new CornerRadius(10);
        }
    }

    // The "/" between two levels, with an ellipsis where the trail between them is skipped.
    private sealed class CrumbSeparator : PainelView
    {
        private readonly TextBlock _text = new() { VerticalAlignment = VerticalAlignment.Center };

        /// <summary>
        /// When skipped is true, levels between the two neighboring crumbs are hidden, and the
        /// separator shows an ellipsis.
        /// </summary>
        public CrumbSeparator(bool skipped)
        {
            IsTabStop = false;
            _text.Text = skipped ? "/ … /" : "/";
            Content = _text.Decoration();
            this.Decoration();
            Refresh();
        }

        public override void Refresh()
        {
            PainelFonts.Set(_text, PainelFonts.Mono, 13);
            _text.Foreground = PainelBrushes.Brush(P.Faint);
        }
    }

    // A button that goes to its level, or the current folder that goes nowhere.
    private sealed class Crumb : Pressable
    {
        private readonly string _name;
        private readonly bool _isLast;
        private readonly Action _go;
        private readonly TextBlock _text = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, MaxWidth = 180 };

        public Crumb(string name, bool isLast, Action go) : base(true)
        {
            _name = name;
            _isLast = isLast;
            _go = go;
            // Only crumbs that navigate take part in Tab order; the current folder is skipped.
            IsTabStop = !isLast;
            _text.Text = name;
            Content = new Border { Background = PainelBrushes.Brush(Microsoft.UI.Colors.Transparent), Child = _text.Decoration() };
            VerticalAlignment = VerticalAlignment.Center;
            Refresh();
        }

        /// <summary>
        /// Activation on the current folder is ignored even when it arrives through automation or a
        /// press.
        /// </summary>
        protected override void Activate()
        {
            if (!_isLast)
            {
                _go();
            }
        }

        public override void Refresh()
        {
            PainelFonts.Set(_text, PainelFonts.Mono, 13);
            // The current folder is always in the accent color; other crumbs switch to accent only
            // while hovered.
            _text.Foreground = PainelBrushes.Brush(_isLast ? P.Accent : Hovered ? P.Accent : P.Text);
            RefreshFocus(radius: 4);
        }

        /// <summary>
        /// Screen readers see the current folder as plain text with a "current" description and
        /// every other crumb as an invokable button.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => _isLast
            ? new PainelPeer(this, "Crumb", AutomationControlType.Text, () => _name, () => L10n.String("lens.path.current"))
            : new PainelPeer(this, "Crumb", AutomationControlType.Button, () => _name) { Invoke = Activate };
    }

    // One child of the folder in focus: mark it for the trash, open it, or look at it.
    private sealed class Row : Pressable
    {
        private readonly LensChannel _channel;
        /// <summary>
        /// Taken from the parent at construction; the row's percentage share is computed against
        /// this fixed value.
        /// </summary>
        private readonly long _parentSize;
        private readonly Grid _grid = new() { ColumnSpacing = 12, Padding = new Thickness(10) };
        private readonly CheckLed _check = new();
        private readonly Border _checkBox = new() { Background = PainelBrushes.Brush(Microsoft.UI.Colors.Transparent), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _name = new() { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        private readonly PainelText _share;
        private readonly LedMeter _meter;
        private readonly OpenKey _open;
        private readonly string _title;
        private bool _isHighlighted;

        public DiskNode Node { get; }
        /// <summary>
        /// Only a directory with at least one child can be opened; this gates the open key, the
        /// help text and the automation Invoke.
        /// </summary>
        private bool CanOpen => Node.IsDirectory && Node.Children.Count > 0;
        private string Share => DiskNode.Share(Node.Size, _parentSize, System.Globalization.CultureInfo.CurrentCulture);

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                // Skips Refresh when the value has not changed, since HighlightChanged assigns it
                // on every row each time.
                if (_isHighlighted == value)
                {
                    return;
                }
                _isHighlighted = value;
                Refresh();
            }
        }

        /// <summary>
        /// activates is false, so a plain press only focuses the row; opening takes a double tap,
        /// the open key, Enter or Right.
        /// </summary>
        public Row(LensChannel channel, DiskNode node, DiskNode parent, double fraction) : base(activates: false)
        {
            _channel = channel;
            Node = node;
            _parentSize = parent.Size;
            _title = channel.DisplayName(node);
            _share = new PainelText(() => Share, size: 12, family: PainelFonts.Mono) { VerticalAlignment = VerticalAlignment.Center }; _share.Silent();
            // With 24 segments, the floor of 1/24 keeps at least one segment lit for tiny
            // children: a fraction of 0.01 is raised to about 0.042.
            _meter = new LedMeter(Math.Max(fraction, 1 / 24.0), 24, () => _title, tint: node.IsAggregate ? MeterTint.Muted : MeterTint.Accent, thickness: 6, spacing: 2, cornerRadius: 2);

            // A row that cannot open still gets the key, invisible and disabled, so the size and
            // share columns line up across rows.
            _open = new OpenKey(() => channel.Open(node, false)) { VerticalAlignment = VerticalAlignment.Center, Opacity = CanOpen ? 1 : 0, IsEnabled = CanOpen };

            Grid text = new() { ColumnSpacing = 8 };
            text.ColumnDefinitions.Add(new ColumnDefinition());
            text.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            text.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            LedNumber size = LedNumber.Bytes(() => node.Size, 17, 11, color: () => P.Text).Decoration();
            ScaledWidth sharePanel = new(_share, 44);
            Grid.SetColumn(size, 1);
            Grid.SetColumn(sharePanel, 2);
            text.Children.Add(_name.Decoration());
            text.Children.Add(size);
            text.Children.Add(sharePanel);

            StackPanel body = new() { Spacing = 6 };
            body.Children.Add(text);
            body.Children.Add(_meter.Decoration());

            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _checkBox.Child = _check;
            // Toggling the mark from the check area marks the tap handled so it goes no further up
            // to the row.
            _checkBox.Tapped += (_, e) => { e.Handled = true; channel.ToggleMark(node); };

            Grid.SetColumn(body, 1);
            Grid.SetColumn(_open, 2);
            _grid.Children.Add(_checkBox);
            _grid.Children.Add(body);
            _grid.Children.Add(_open);

            Content = _grid;

            // Aggregate slots have no single place to reveal, so they get no folder menu.
            if (!node.IsAggregate)
            {
                MenuFlyoutItem reveal = new() { Text = L10n.Painel("item.reveal") };
                reveal.Click += (_, _) => PainelShell.Reveal(node.Path);
                MenuFlyout menu = new();
                menu.Items.Add(reveal);
                ContextFlyout = menu;
            }

            AutomationProperties.SetHelpText(this, CanOpen ? L10n.String("lens.row.hint") : "");
            KeyDown += OnKey;
            // Whichever row gains focus becomes the channel's cursor, which FocusChanged later
            // uses to put keyboard focus back.
            GotFocus += (_, _) => channel.SetCursor(node);
            PointerEntered += (_, _) => channel.SetHovered(node);
            PointerExited += (_, _) => channel.SetHovered(null);
            DoubleTapped += (_, _) => channel.Open(node, false);
            Refresh();
        }

        /// <summary>
        /// Pointer presses focus the row, which through GotFocus also moves the cursor.
        /// </summary>
        protected override void OnPressStarted() => Focus(FocusState.Pointer);

        /// <summary>
        /// Up and Down move between rows, Space or Delete toggle the mark, Enter or Right open, and
        /// Left or Escape go up when possible. Any other key is left unhandled so it can bubble on,
        /// and Left or Escape at the top level does too.
        /// </summary>
        private void OnKey(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key is VirtualKey.Down or VirtualKey.Up)
            {
                Neighbor(e.Key == VirtualKey.Up ? -1 : 1);
            }
            else if (e.Key == VirtualKey.Space || e.Key == VirtualKey.Delete)
            {
                _channel.ToggleMark(Node);
            }
            else if (e.Key == VirtualKey.Enter || e.Key == VirtualKey.Right)
            {
                _channel.Open(Node, true);
            }
            else if ((e.Key == VirtualKey.Left || e.Key == VirtualKey.Escape) && _channel.CanGoUp)
            {
                _channel.GoUp(true);
            }
            else
            {
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Moves by position in the parent panel. Nothing happens past either end or when the
        /// neighbor is not a row, such as the trailing "more" note.
        /// </summary>
        private void Neighbor(int offset)
        {
            if (Parent is not Panel stack)
            {
                return;
            }
            int index = stack.Children.IndexOf(this) + offset;
            if (index >= 0 && index < stack.Children.Count && stack.Children[index] is Row row)
            {
                row.Focus(FocusState.Keyboard);
            }
        }

        /// <summary>
        /// The check is on when this path is marked and mixed only when it is not but something
        /// inside it is. The automation peer is told the old and new state so a change can be
        /// announced.
        /// </summary>
        public void MarkChanged()
        {
            bool wasOn = _check.IsOn;
            _check.IsOn = _channel.IsMarked(Node.Path);
            _check.IsMixed = !_check.IsOn && _channel.HasMarkedInside(Node.Path);
            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(wasOn, _check.IsOn);
            Refresh();
        }

        public override void Refresh()
        {
            PainelFonts.Set(_name, PainelFonts.Inter, 14, FontWeights.Medium);
            _name.Text = _title;
            _name.Foreground = PainelBrushes.Brush(Node.IsAggregate ? P.Muted : P.Text);
            // Aggregate rows hide the check area; rows the channel will not let be marked show it
            // at half opacity.
            _checkBox.Opacity = Node.IsAggregate ? 0 : _channel.CanMark(Node) ? 1 : 0.5;
            // Highlight always uses the accent tint; otherwise aggregate rows are muted.
            _meter.Tint = IsHighlighted ? MeterTint.Accent : Node.IsAggregate ? MeterTint.Muted : MeterTint.Accent;
            _grid.Background = PainelBrushes.Brush(IsHighlighted ? P.Raised : Microsoft.UI.Colors.Transparent);
            _grid.CornerRadius = new CornerRadius(10);
            RefreshFocus(radius: 10);
        }

        /// <summary>
        /// Joins size and share, then a state phrase: "marked" when on and markable, "inside" when
        /// on but not markable itself, or "mixed" when partly marked.
        /// </summary>
        private string Spoken()
        {
            var spoken = new System.Collections.Generic.List<string>
            {
                new ByteDisplay(Node.Size).Spoken,
                L10n.String("lens.row.share", Share),
            };
            if (_check.IsOn)
            {
                spoken.Add(L10n.String(_channel.CanMark(Node) ? "lens.row.marked" : "lens.row.inside"));
            }
            else if (_check.IsMixed)
            {
                spoken.Add(L10n.String("lens.row.mixed"));
            }
            return string.Join(", ", spoken);
        }

        /// <summary>
        /// Exposed as a check box whose toggle marks the node. Invoke is offered only when the row
        /// can be opened, and selecting moves the cursor.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "Row", AutomationControlType.CheckBox, () => _title, Spoken)
        {
            Toggled = () => _check.IsOn,
            Toggle = () => _channel.ToggleMark(Node),
            Invoke = CanOpen ? () => _channel.Open(Node, true) : null,
            Selected = () => IsHighlighted,
            Select = () => _channel.SetCursor(Node),
        };

        // The key that opens a folder: the chevron, turned a quarter.
        private sealed class OpenKey : Pressable
        {
            private readonly Path _icon;
            private readonly Action _action;

            public OpenKey(Action action) : base(true)
            {
                _icon = PainelIcons.Make(PainelIcon.ChevronDown, 11, 1.8);
                _action = action;
                // Kept out of Tab order; from the keyboard a row opens with Enter or Right
                // instead.
                IsTabStop = false;
                _icon.RenderTransformOrigin = new Point(0.5, 0.5);
                // Turned a quarter so the chevron points toward the folder's contents.
                _icon.RenderTransform = new RotateTransform { Angle = -90 };
                Content = new Border { Background = PainelBrushes.Brush(Microsoft.UI.Colors.Transparent), Child = _icon };
                this.Decoration();
                Refresh();
            }

            protected override void Activate() => _action();

            public override void Refresh()
            {
                // Kept square at a scaled 24, with the stroke brightening while hovered.
                Width = Height = PainelContext.Metric(24);
                _icon.Stroke = PainelBrushes.Brush(Hovered ? P.Text : P.Muted);
                ToolTipService.SetToolTip(this, L10n.String("lens.row.open"));
            }

            protected override Microsoft.UI.Xaml.Automation.Peers.AutomationPeer OnCreateAutomationPeer() =>
                new PainelPeer(this, "OpenKey", Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Button, () => L10n.String("lens.row.open"));
        }
    }
}
