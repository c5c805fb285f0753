/*
 * Shows the results of a junk scan as a header, a scrolling list of categories and an action bar.
 * The header shows the total found and the selected total, the list holds the categories, and the
 * bar holds the removal destination and the clean button. The channel owns the groups and the
 * selection: squares and item rows only call SetSelected on it, and the marks and totals catch up
 * when SelectionChanged runs. Rebuild must run whenever the groups change; it redraws every row
 * from scratch and ends by calling SelectionChanged. The list keeps a fixed order: category row,
 * its item lines, an optional more-line, then a divider.
 */
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Junk;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.App.Channels;

/// <summary>The list of what was found, grouped by category: a headline that grows while scanning,
/// and actions that follow the chosen destination.
/// <para>One square per category selects everything or nothing, with a mixed mark when it is partial;
/// a category expands into the individual items, at most 300 of them — the cleaner removes the
/// checked ones, not the rows shown. Each category is announced with its size and item count,
/// and the square inside each item keeps the announcement per item.</para></summary>
internal sealed class JunkResults : PainelView
{
    /// <summary>How many item rows an expanded category shows.</summary>
    private const int MostRowsShown = 300;

    private readonly JunkChannel _channel;
    private readonly AppServices _services;
    private readonly StackPanel _categories = new StackPanel();
    /// <summary>
    /// Ids of the opened categories, kept across Rebuild so a redraw reopens them by Id rather than
    /// by row object.
    /// </summary>
    private readonly HashSet<string> _expanded = [];
    /// <summary>
    /// Every CategoryRow and every ItemLine now drawn; SelectionChanged walks both lists, so they
    /// are cleared with the panel's children in Rebuild.
    /// </summary>
    private readonly List<CategoryRow> _rows = [];
    private readonly List<ItemLine> _lines = [];

    private readonly LedNumber _found;
    private readonly PainelText _selectedBytes;
    private readonly PainelText _selectedDetail;
    private readonly PainelButton _clean;
    private readonly SegmentedPicker _destination;

    public JunkResults(AppServices services, JunkChannel channel)
    {
        _services = services;
        _channel = channel;

        // Totals every item the channel found, whether selected or not, so it does not change with
        // the squares; it is only re-read when SelectionChanged refreshes it.
        _found = LedNumber.Bytes(() => CleanupItems.TotalSize(channel.AllItems), size: 96, unitSize: 34, label: () => L10n.String("junk.found"));

        _selectedBytes = new PainelText(value: () => new ByteDisplay(CleanupItems.TotalSize(channel.SelectedItems)).Formatted, size: 30, tone: MonoTone.Text, weight: FontWeights.SemiBold);
        _selectedDetail = new PainelText(value: SelectedDetail, size: 13, tone: MonoTone.Muted);

        // The title and the spoken name both carry the selected total, so the button states how
        // much a press would remove.
        _clean = new PainelButton(title: CleanTitle, action: channel.AskToClean, kind: KeyKind.Accent, size: KeySize.Regular)
        {
            Spoken = () => L10n.String("junk.clean") + ", " + new ByteDisplay(CleanupItems.TotalSize(channel.SelectedItems)).Spoken,
        };

        // The picker index mirrors the setting: 1 when the setting is Delete, 0 for anything else.
        _destination = new SegmentedPicker(
            label: () => L10n.String("junk.destination"),
            options: new[] { new SegmentOption(() => CleanupText.Title(CleanDestination.Trash)), new SegmentOption(() => CleanupText.Title(CleanDestination.Delete)) },
            selected: services.Settings.Removal == RemovalMode.Delete ? 1 : 0);
        // Index 0 maps to Recycle, although its label is the Trash destination title.
        _destination.SelectionChanged += index => services.SetRemoval(index == 0 ? RemovalMode.Recycle : RemovalMode.Delete);
        // Keeps the picker in step when the removal setting changes from somewhere else, not only
        // from this picker.
        services.RemovalChanged += () => _destination.Show(services.Settings.Removal == RemovalMode.Delete ? 1 : 0);

        // Three rows: header and action bar take their natural height, and the list takes the star
        // row between them, so only the list scrolls.
        var layout = new Grid { RowSpacing = 14 };
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition());
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var list = ListCard();
        Grid.SetRow(list, 1);
        var action = ActionBar();
        Grid.SetRow(action, 2);

        layout.Children.Add(Header());
        layout.Children.Add(list);
        layout.Children.Add(action);
        Content = layout;

        // Ctrl+R starts a new scan, the same as the Rescan button in the header.
        var rescan = new KeyboardAccelerator { Key = global::Windows.System.VirtualKey.R, Modifiers = global::Windows.System.VirtualKeyModifiers.Control };
        rescan.Invoked += (_, args) =>
        {
            // Marking the key handled stops Ctrl+R from also reaching other handlers.
            args.Handled = true;
            channel.StartScan();
        };
        KeyboardAccelerators.Add(rescan);
        // Hidden keeps the shortcut out of the tooltips that the framework can show for
        // accelerators.
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>The headline says what was found, not "3.4 GB to recover": it grows while the
    /// scan runs.</summary>
    private FrameworkElement Header()
    {
        var stack = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Junk), MonoTone.Muted, 12, 0.16, false, true, false));
        stack.Children.Add(_found);

        // The visible label is silenced, and the wrapper announces the whole block as one text
        // element: the spoken selected size, a comma, then the same item and category counts shown
        // below it.
        var selected = new ScaledWidth(SpokenRow.Make(new StackPanel
        {
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new MonoLabel(() => L10n.String("junk.selected")).Silent(),
                _selectedBytes,
                _selectedDetail,
            },
        }, () => L10n.String("junk.selected"), AutomationControlType.Text, () => new ByteDisplay(CleanupItems.TotalSize(_channel.SelectedItems)).Spoken + ", " + SelectedDetail()), 260);

        // Four columns: the headline takes column 0 by default, the selected block 1, the star
        // column 2 only pushes the Rescan button out to column 3 at the right edge.
        var actions = new Grid { ColumnSpacing = 36 };
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        actions.ColumnDefinitions.Add(new ColumnDefinition());
        actions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var rescan = new PainelButton(() => L10n.Painel("phase.rescan"), _channel.StartScan, KeyKind.Raised, KeySize.Regular, PainelIcon.Rescan, false) { VerticalAlignment = VerticalAlignment.Center };

        Grid.SetColumn(selected, 1);
        Grid.SetColumn(rescan, 3);
        actions.Children.Add(stack);
        actions.Children.Add(selected);
        actions.Children.Add(rescan);
        
        return new PanelCard(actions, padding: new Thickness(28, 22, 28, 22));
    }

    private FrameworkElement ListCard()
    {
        _categories.Margin = new Thickness(14, 10, 14, 10);

        // The scroller itself is no tab stop: the rows inside it take focus, and the keyboard scrolls
        // it.
        var scroll = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _categories };
        // The scroller is not a tab stop, so it is left to this helper to let arrow and page keys
        // move it while focus sits on a row.
        PainelFocus.ScrollsWithKeyboard(scroll);
        AutomationProperties.SetName(_categories, L10n.String("junk.categories"));

        return new PanelCard(scroll, padding: new Thickness(0));
    }

    private FrameworkElement ActionBar()
    {
        // The destination card sizes to its content in the auto column, leaving the star column to
        // the clean button.
        var destination = new PanelCard(new StackPanel
        {
            Spacing = 10,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { new MonoLabel(() => L10n.String("junk.destination")).Silent(), _destination },
        }, padding: new Thickness(22, 16, 22, 16));

        var row = new Grid { ColumnSpacing = 14 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition());

        // The button fills the bar.
        _clean.VerticalAlignment = VerticalAlignment.Stretch;
        _clean.HorizontalAlignment = HorizontalAlignment.Stretch;
        Grid.SetColumn(_clean, 1);
        row.Children.Add(destination);
        row.Children.Add(_clean);

        // The bar is held to a height of 96 through the ScaledHeight wrapper.
        return new ScaledHeight(row, 96);
    }

    private string SelectedDetail()
    {
        var chosen = _channel.SelectedItems;
        // Counts the categories with at least one selected item; a group with 2 of its 10 items
        // selected counts as one, the same as a fully selected group.
        var groups = _channel.Groups.Count(group => group.Items.Any(_channel.IsSelected));
        // The first number is the count of selected items, the second the number of categories
        // they come from.
        return L10n.String("junk.selected.detail %lld %lld", chosen.Count, groups);
    }

    /// <summary>
    /// Two spaces separate the verb from the formatted size in the visible title; the spoken name
    /// uses a comma instead.
    /// </summary>
    private string CleanTitle() => L10n.String("junk.clean") + "  " + new ByteDisplay(CleanupItems.TotalSize(_channel.SelectedItems)).Formatted;

    /// <summary>Draws the categories in their order, reopening those that were expanded.</summary>
    public void Rebuild()
    {
        // Everything drawn is dropped, but _expanded is not, so the categories open before the
        // rebuild open again below.
        _rows.Clear();
        _lines.Clear();
        _categories.Children.Clear();

        // Every meter is scaled to the largest category: with 2 GB and 500 MB, the fractions are
        // 1.0 and 0.25. With no groups, or only empty ones, the floor of 1 prevents a division by
        // zero.
        long largest = Math.Max(_channel.Groups.Select(group => group.TotalSize).DefaultIfEmpty(0).Max(), 1);

        foreach (var group in _channel.Groups)
        {
            // The check callback selects or clears the whole group; the open/close callback goes
            // through Toggle so _expanded stays in step with what is drawn.
            var row = new CategoryRow(group, (double)group.TotalSize / largest, on => _channel.SetSelected(group, on), () => Toggle(group));
            _rows.Add(row);
            _categories.Children.Add(row);

            if (_expanded.Contains(group.Id))
            {
                // Reopened categories get their items right away, before their divider is added,
                // so the item lines land between the row and the divider.
                AddItems(group, row);
            }

            _categories.Children.Add(Divider());

            // What the cleaner keeps, in the place of the only group that withholds anything.
            if (group.Id == "ai-tools" && _channel.Kept.Count > 0)
            {
                // The kept panel and its own divider go after the divider of that group, so it
                // reads as a separate block in the list.
                _categories.Children.Add(new KeptWorktreesPanel(_channel.Kept));
                _categories.Children.Add(Divider());
            }
        }

        // Sets every square, mark and total for the new rows, which are built without a selection
        // state of their own.
        SelectionChanged();
    }

    /// <summary>The hairline that separates two categories. It follows the theme; a new one is
    /// made for every place it goes.</summary>
    private static FrameworkElement Divider() => new DividerLine();

    /// <summary>Opens or closes one category.</summary>
    private void Toggle(JunkGroup group)
    {
        // Needs a row for the group in _rows; First throws if Rebuild has not drawn one.
        var row = _rows.First(row => row.Group == group);
        // After the collapse has removed the item lines, the position just below the row is where
        // a more-line would sit.
        int anchor = _categories.Children.IndexOf(row) + 1;

        // Remove returns true only when the category was open, so one call both tests the state
        // and clears it for the collapse.
        if (_expanded.Remove(group.Id))
        {
            // ToList takes a copy, because the loop removes the same lines from _lines while it
            // iterates.
            foreach (var line in _lines.Where(line => line.Group == group).ToList())
            {
                _categories.Children.Remove(line);
                _lines.Remove(line);
            }

            // The divider always follows, so the index stays inside the list even when no
            // more-line was added.
            if (_categories.Children[anchor] is MoreLine)
            {
                _categories.Children.RemoveAt(anchor);
            }

            row.IsExpanded = false;
        }
        else
        {
            _expanded.Add(group.Id);
            AddItems(group, row);
        }
    }

    /// <summary>Inserts the individual items right below their category, keeping the rest where they are.</summary>
    private void AddItems(JunkGroup group, CategoryRow row)
    {
        // Set first, so the chevron points open also when AddItems is called from Rebuild rather
        // than Toggle.
        row.IsExpanded = true;

        // Incrementing the anchor keeps the items in the group's order: with the row at index 4,
        // items go to 5, 6 and 7, and any more-line to 8, ahead of the divider.
        int anchor = _categories.Children.IndexOf(row) + 1;

        // Only the first 300 rows are drawn; with 450 items, 300 lines are followed by a more-line
        // counting 150.
        foreach (var item in group.Items.Take(MostRowsShown))
        {
            // Each line starts with the item's current selection state from the channel.
            var line = new ItemLine(group, item, ItemName(item), Subtitle(item), _channel.IsSelected(item));
            // A tick writes straight to the channel; the square and totals of the category change
            // only when SelectionChanged runs.
            line.Changed += on => _channel.SetSelected(item, on);
            _lines.Add(line);
            _categories.Children.Insert(anchor++, line);
        }

        if (group.Items.Count > MostRowsShown)
        {
            _categories.Children.Insert(anchor, new MoreLine(group.Items.Count - MostRowsShown));
        }
    }

    /// <summary>The line a system-junk item shows instead of its file name.</summary>
    private static string? ItemName(CleanupItem item) => item.ElevatedAction is not null ? SystemJunk.Title(item) : null;

    /// <summary>What each item is, under its path: "Build output · release" helps to tell it apart from
    /// another with the same name.</summary>
    private static string? Subtitle(CleanupItem item)
    {
        // GetDirectoryName gives null for a root or a null path, and the empty string stands in
        // then.
        var folder = System.IO.Path.GetDirectoryName(item.Path) ?? "";
        // The item's own note wins; only when there is none does a worktree item get the generic
        // worktree note, and other items get no note.
        var note = item.Note ?? (item.WorktreeOf is null ? null : L10n.String("junk.worktree.note"));
        // With no note the subtitle is just the folder; with one, for example "Build output", it
        // reads as the note, a middle dot, then the folder.
        return note is null ? folder : note + " · " + folder;
    }

    /// <summary>Redraws the marks and the totals after a selection change made on the state.</summary>
    public void SelectionChanged()
    {
        foreach (var row in _rows)
        {
            int ticked = row.Group.Items.Count(_channel.IsSelected);
            // All items ticked lights the square, some ticked gives the mixed mark: 3 of 5 is
            // mixed, 5 of 5 is on, and an empty group is neither.
            row.Set(on: ticked > 0 && ticked == row.Group.Items.Count, mixed: ticked > 0 && ticked < row.Group.Items.Count);
        }

        foreach (var line in _lines)
        {
            // Sets each drawn row from the channel's state, so a category square that selects
            // everything also ticks its open items.
            line.Row.IsSelected = _channel.IsSelected(line.Item);
        }

        _found.Refresh();
        _selectedBytes.Refresh();
        _selectedDetail.Refresh();
        _clean.Refresh();
        // With nothing selected the clean button is disabled, so the clean action is never asked
        // for an empty selection.
        _clean.IsEnabled = _channel.SelectedItems.Count > 0;
        Refresh();
    }

    public override void Refresh()
    {
    }

    /// <summary>The hairline between categories, named as a decoration so it is never a reading stop of its own.</summary>
    private sealed class DividerLine : PainelView
    {
        private readonly global::Microsoft.UI.Xaml.Controls.Border _line = new() { Height = 1 };

        public DividerLine()
        {
            // The border is wrapped as a decoration and the view is no tab stop, so neither the
            // keyboard nor a screen reader stops on it.
            Content = _line.Decoration();
            IsTabStop = false;
            Refresh();
        }

        /// <summary>
        /// The brush is read again on every Refresh, which lets a theme change recolor existing
        /// dividers.
        /// </summary>
        public override void Refresh() => _line.Background = PainelBrushes.Brush(P.Divider);
    }

    /// <summary>One item inside an expanded category: its square answers with the item's name.</summary>
    private sealed class ItemLine : UserControl
    {
        public JunkGroup Group { get; }
        public CleanupItem Item { get; }
        public ItemRow Row { get; }
        public event Action<bool>? Changed;

        public ItemLine(JunkGroup group, CleanupItem item, string? name, string? subtitle, bool selected)
        {
            Group = group;
            Item = item;
            // The ItemRow shows the name when one is given, with the path, size and subtitle.
            Row = new ItemRow(item.Path, item.Size, selected, name: name, subtitle: subtitle);
            // Forwards the row's tick outward, so the owner can subscribe without reaching into
            // Row.
            Row.Changed += on => Changed?.Invoke(on);

            // Indented by 40 so the items read as children of the category; the wrapper is no tab
            // stop, leaving focus to the row inside.
            Margin = new Thickness(40, 0, 0, 0);
            IsTabStop = false;
            Content = Row;
        }
    }

    /// <summary>When a category holds more items than are shown, one line says how many more.</summary>
    private sealed class MoreLine : PainelView
    {
        public MoreLine(int count)
        {
            Margin = new Thickness(52, 6, 0, 10);
            // The count is fixed when the line is made; it changes only when the category is
            // closed and reopened or the list is rebuilt.
            Content = new PainelText(value: () => L10n.String("windows.junk.more %lld", count), size: 13, tone: MonoTone.Muted);
        }

        public override void Refresh()
        {
        }
    }

    /// <summary>A category: its square selects the whole category, and what follows is in the name, so
    /// its meter and its number stop being announced.</summary>
    private sealed class CategoryRow : Pressable
    {
        public JunkGroup Group { get; }
        private readonly double _fraction;
        private readonly Action<bool> _select;
        private readonly Action _toggleOpen;
        private readonly CheckLed _check = new CheckLed();
        private readonly LedMeter _meter;
        private readonly LedNumber _size;
        /// <summary>
        /// Shown in place of the size for an empty category; it shares the size box with the size
        /// so the column keeps its place.
        /// </summary>
        private readonly TextBlock _empty = new TextBlock { Text = "0" };
        private readonly TextBlock _title = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _summary = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBlock _tagText = new TextBlock();
        private readonly Border _tag = new Border { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 1, 6, 1), VerticalAlignment = VerticalAlignment.Center };
        private readonly global::Microsoft.UI.Xaml.Controls.Grid _sizeBox = new global::Microsoft.UI.Xaml.Controls.Grid();
        private readonly ChevronKey _chevron;
        private readonly global::Microsoft.UI.Xaml.Controls.Grid _grid = new global::Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 20, Padding = new Thickness(14) };
        /// <summary>
        /// Tracks whether the item lines are drawn; the setter also turns the chevron, so the two
        /// cannot disagree.
        /// </summary>
        private bool _isExpanded;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                _chevron.IsOpen = value;
            }
        }

        public CategoryRow(JunkGroup group, double fraction, Action<bool> select, Action toggleOpen)
            : base(activates: true)
        {
            Group = group;
            _fraction = fraction;
            _select = select;
            _toggleOpen = toggleOpen;

            // An empty category shows 0; any other category gets at least 1/30 of the meter, so a
            // tiny one at 0.001 still lights something.
            _meter = new LedMeter(IsEmpty ? 0 : Math.Max(fraction, 1d / 30), 30, () => group.Rule.Title, null, MeterTint.Accent, 0, false, 18, 3, 2);
            
            _size = LedNumber.Bytes(() => group.TotalSize, size: 28, unitSize: 18, color: () => P.Text);
            
            // An empty category has no items to show, so its chevron is disabled.
            _chevron = new ChevronKey(toggleOpen) { IsEnabled = !IsEmpty };

            // Five columns, matched by index below: square, title and summary in the star column,
            // meter, size box, chevron.
            foreach (var width in new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto, GridLength.Auto, GridLength.Auto })
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            }

            var text = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
            };
            text.Children.Add(_title.Decoration());
            _tag.Child = _tagText.Decoration();
            text.Children.Add(_tag);

            var caption = new StackPanel
            {
                Spacing = 3,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { text, _summary.Decoration() },
            };

            _sizeBox.Children.Add(_size.Decoration());
            _sizeBox.Children.Add(_empty.Decoration());
            // The chained assignment right-aligns both the size and the 0, so both end at the same
            // edge.
            _size.HorizontalAlignment = _empty.HorizontalAlignment = HorizontalAlignment.Right;

            foreach (var element in new FrameworkElement[] { _size, _empty, _check, _meter, _sizeBox, _chevron })
            {
                element.VerticalAlignment = _sizeBox.VerticalAlignment = _chevron.VerticalAlignment = VerticalAlignment.Center;
            }

            // Each element's index becomes its column, from 0 for the square to 4 for the chevron.
            foreach (var (element, column) in new FrameworkElement[] { _check.Decoration(), caption, _meter.Decoration(), _sizeBox, _chevron }.Select((item, index) => (item, index)))
            {
                Grid.SetColumn(element, column);
                _grid.Children.Add(element);
            }

            Content = _grid;
            KeyDown += OnKey;
            Refresh();
        }

        /// <summary>A tree moves sideways with the arrows: right opens, left closes.</summary>
        private void OnKey(object sender, KeyRoutedEventArgs e)
        {
            // Empty categories ignore the arrows, and other keys are not marked handled so they
            // keep their usual behavior.
            if (IsEmpty || e.Key is not (global::Windows.System.VirtualKey.Left or global::Windows.System.VirtualKey.Right))
            {
                return;
            }

            // This reads as (key is Right) != IsExpanded: Right on a closed category opens it,
            // Left on an open one closes it, and Right on an open one or Left on a closed one does
            // nothing.
            if (e.Key == global::Windows.System.VirtualKey.Right != IsExpanded)
            {
                _toggleOpen();
            }

            // The arrow counts as handled even when nothing changed, so it does not also move
            // focus or scroll the list.
            e.Handled = true;
        }

        public void Set(bool on, bool mixed)
        {
            // The old state is kept so the automation peer can report the change from the old
            // value to the new one.
            bool previous = _check.IsOn;
            _check.IsOn = on;
            _check.IsMixed = mixed;
            // The meter is lit with the accent while any item of the category is selected, whether
            // fully or partly.
            _meter.Tint = Lit ? MeterTint.Accent : MeterTint.Muted;

            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(previous, on);
            Refresh();
        }

        // An empty category holds nothing to remove: its square selects nothing, and the size
        // gives way to a 0 in display, because a blank column invites the reader to keep looking.
        private bool IsEmpty => Group.Items.Count == 0;

        /// <summary>
        /// True for a full or a partial selection alike.
        /// </summary>
        private bool Lit => _check.IsOn || _check.IsMixed;

        protected override void Activate()
        {
            if (!IsEmpty)
            {
                // A mixed or full square clears the whole category, and an empty square selects it
                // all; pressing a mixed square therefore clears it.
                _select(!Lit);
            }
        }

        /// <summary>The tag beside the title: the first note an item carries, or a call to review a
        /// category that is not selected by default.</summary>
        private string? TagText()
        {
            // Only the first item that carries a note names the tag; notes on later items are not
            // shown here.
            var note = Group.Items.Select(item => item.Note).FirstOrDefault(note => note is not null);
            // The review tag appears only when no item has a note, the rule is not selected by
            // default, and the category holds at least one item.
            if (note is null && !Group.Rule.SelectedByDefault && Group.Items.Count > 0)
            {
                note = L10n.String("junk.tag.review");
            }

            return note;
        }

        public override void Refresh()
        {
            PainelFonts.Set(_title, PainelFonts.Inter, 16, FontWeights.SemiBold, 0);
            _title.Text = Group.Rule.Title;
            _title.Foreground = PainelBrushes.Brush(PainelView.P.Text);

            PainelFonts.Set(_summary, PainelFonts.Inter, 13, null, 0);
            _summary.Text = Group.Rule.Summary;
            _summary.Foreground = PainelBrushes.Brush(PainelView.P.Muted);

            var note = TagText();
            _tag.Visibility = note is null ? Visibility.Collapsed : Visibility.Visible;
            PainelFonts.Set(_tagText, PainelFonts.Mono, 10, null, 0.12);
            // Upper-cased for display only; the spoken description uses the note as it is.
            _tagText.Text = (note ?? "").ToUpper(System.Globalization.CultureInfo.CurrentCulture);
            _tagText.Foreground = PainelBrushes.Brush(P.Accent);
            _tag.BorderBrush = PainelBrushes.Brush(P.Accent);

            _meter.Width = PainelContext.Metric(220);
            _sizeBox.Width = PainelContext.Metric(150);

            bool empty = IsEmpty;

            _size.Visibility = empty ? Visibility.Collapsed : Visibility.Visible;
            _empty.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
            PainelFonts.Set(_empty, PainelFonts.Doto, 28, null, 0);
            _empty.Foreground = PainelBrushes.Brush(P.Faint);
            // An empty category is drawn at half opacity, and the hover background is withheld for
            // it.
            _grid.Opacity = empty ? 0.5 : 1;

            _grid.Background = PainelBrushes.Brush(Hovered && !empty ? P.Raised : global::Microsoft.UI.Colors.Transparent);
            // The rule's summary becomes the help text, so a screen reader can give it alongside
            // the name.
            AutomationProperties.SetHelpText(this, Group.Rule.Summary);
            RefreshFocus(10);
        }

        private string Spoken()
        {
            // Joined with commas, this gives the spoken size, then the item count, then "mixed"
            // when the square is partial, then the tag, as in a size, "14 items", mixed, and the
            // review note.
            List<string> parts =
            [
                new ByteDisplay(Group.TotalSize).Spoken,
                L10n.String("junk.category.items %lld", Group.Items.Count),
            ];

            if (_check.IsMixed)
            {
                parts.Add(L10n.String("junk.category.mixed"));
            }

            if (TagText() is { } note)
            {
                parts.Add(note);
            }

            return string.Join(", ", parts);
        }

        /// <summary>
        /// Announced as a check box named by the rule's title; toggling it from assistive tools
        /// runs Activate, the same as a press.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "CategoryRow", AutomationControlType.CheckBox, () => Group.Rule.Title, Spoken)
        {
            Toggled = () => _check.IsOn,
            Toggle = Activate,
            HasChildren = true,
        };

        /// <summary>The triangle that opens the category, named apart from the square that selects it:
        /// the same button cannot own both announcements.</summary>
        private sealed class ChevronKey : Pressable
        {
            private bool _open;
            private readonly global::Microsoft.UI.Xaml.Shapes.Path _icon = PainelIcons.Make(PainelIcon.ChevronDown, 12, 1.8);
            private readonly Action _action;

            public bool IsOpen
            {
                get => _open;
                set { _open = value; Refresh(); }
            }

            public ChevronKey(Action action) : base(activates: true)
            {
                _action = action;
                // Rotating about the center keeps the chevron in place as it turns.
                _icon.RenderTransformOrigin = new global::Windows.Foundation.Point(0.5, 0.5);
                Content = new Border { Background = PainelBrushes.Brush(Colors.Transparent), Child = _icon };
                Refresh();
            }

            protected override void Activate() => _action();

            /// <summary>The verb is the opposite of the state, like the square beside it.</summary>
            private string Spoken() => L10n.String(IsOpen ? "junk.category.collapse" : "junk.category.expand");

            public override void Refresh()
            {
                Width = Height = PainelContext.Metric(28);
                _icon.Stroke = PainelBrushes.Brush(Hovered ? P.Text : P.Muted);
                // Open points down at 0 degrees; closed is turned -90 degrees.
                _icon.RenderTransform = new RotateTransform { Angle = IsOpen ? 0 : -90 };
                // The tooltip gives the same verb that is announced, so it changes whenever the
                // category opens or closes.
                ToolTipService.SetToolTip(this, Spoken());
                RefreshFocus(7);
            }

            protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "ChevronKey", AutomationControlType.Button, Spoken) { Invoke = Activate };
        }
    }

    /// <summary>What the cleaner keeps, with the count per reason. It is not a category
    /// and carries no size, so it takes no selection and no meter of its own.</summary>
    private sealed class KeptWorktreesPanel : PainelView
    {
        public KeptWorktreesPanel(IReadOnlyList<KeptWorktree> kept)
        {
            Margin = new Thickness(62, 14, 14, 14);

            var stack = new StackPanel { Spacing = 8 };

            var header = new Grid { ColumnSpacing = 12 };
            header.ColumnDefinitions.Add(new ColumnDefinition());
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The total adds up the sizes of every kept worktree, whatever the reason.
            var total = new MonoLabel(() => new ByteDisplay(kept.Sum(item => item.Size)).Formatted, MonoTone.Muted, 11, 0, false, false, false);
            Grid.SetColumn(total, 1);
            header.Children.Add(new MonoLabel(() => L10n.String("junk.kept.title %lld", kept.Count), MonoTone.Muted, 11, 0.16, false, true, false));
            header.Children.Add(total);
            stack.Children.Add(header);

            stack.Children.Add(new PainelText(value: () => L10n.String("junk.kept.body"), size: 13, tone: MonoTone.Muted));

            // Reasons appear in the enum's order, and a reason with no kept worktree gets no line.
            foreach (var reason in Enum.GetValues<WorktreeKeptReason>())
            {
                int count = kept.Count(item => item.Reason == reason);
                if (count == 0)
                {
                    continue;
                }

                // The number sits in the column to the right of the text.
                var line = new global::Microsoft.UI.Xaml.Controls.Grid { ColumnSpacing = 12 };
                line.ColumnDefinitions.Add(new ColumnDefinition());
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // "N0" gives a whole number with the current culture's group separators, so 1234
                // shows as 1,234 in English; the digits are silenced because the row announces
                // them.
                var number = new PainelText(value: () => count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture), size: 12, tone: MonoTone.Muted, family: PainelFonts.Mono).Silent();
                Grid.SetColumn(number, 1);
                line.Children.Add(new PainelText(value: () => WorktreeKeptReasons.Title(reason), size: 13, tone: MonoTone.Text).Silent());
                line.Children.Add(number);

                // Each line is announced as the reason's title with its count as the value.
                stack.Children.Add(SpokenRow.Make(line, () => WorktreeKeptReasons.Title(reason), AutomationControlType.Text, () => count.ToString("N0", System.Globalization.CultureInfo.CurrentCulture)));
            }

            Content = stack;
        }

        public override void Refresh()
        {
        }
    }
}
