using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace QuasaLor.App.Channels;

/// <summary>What the removed apps left behind, one group per app: a headline with everything found,
/// the groups with their folders under them, and the clean key for what is ticked.
/// <para>A group's square ticks the whole group or clears it, with a mixed mark when only some of its
/// folders are ticked; each folder below has its own square. The registry keys a group names are shown
/// under it and are not cleaned from here.</para></summary>
internal sealed class LeftoversResults : PainelView
{
    private readonly LeftoversChannel _channel;
    private readonly StackPanel _groups = new StackPanel();
    private readonly List<GroupRow> _rows = [];
    private readonly List<ItemRow> _lines = [];
    private readonly Dictionary<ItemRow, CleanupItem> _items = [];

    private readonly LedNumber _found;
    private readonly PainelText _selected;
    private readonly PainelButton _clean;

    public LeftoversResults(LeftoversChannel channel)
    {
        _channel = channel;

        // The headline totals everything found, ticked or not.
        _found = LedNumber.Bytes(() => CleanupItems.TotalSize(channel.AllItems), 96, null, null, null, () => L10n.String("leftovers.found"));
        _selected = new PainelText(Selected, 13, MonoTone.Muted);

        _clean = new PainelButton(CleanTitle, channel.AskToClean, KeyKind.Accent, KeySize.Large)
        {
            Spoken = () => L10n.String("leftovers.clean") + ", " + Selected(),
        };

        var layout = new Grid { RowSpacing = 14 };
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        layout.RowDefinitions.Add(new RowDefinition());
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var list = ListCard();
        Grid.SetRow(list, 1);
        // The key fills the bar, as in the other channels.
        _clean.HorizontalAlignment = HorizontalAlignment.Stretch;
        _clean.VerticalAlignment = VerticalAlignment.Stretch;
        var action = new ScaledHeight(_clean, 72);
        Grid.SetRow(action, 2);

        layout.Children.Add(Header());
        layout.Children.Add(list);
        layout.Children.Add(action);
        Content = layout;

        var rescan = new KeyboardAccelerator { Key = global::Windows.System.VirtualKey.R, Modifiers = global::Windows.System.VirtualKeyModifiers.Control };
        rescan.Invoked += (_, args) =>
        {
            args.Handled = true;
            channel.StartScan();
        };
        KeyboardAccelerators.Add(rescan);
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>The channel's header and what was found on the left, what is ticked beside it, and the
    /// rescan key on the right.</summary>
    private FrameworkElement Header()
    {
        var found = new StackPanel { Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        found.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Leftovers), MonoTone.Muted, 12, 0.16, false, true, false));
        found.Children.Add(_found);

        var selected = new ScaledWidth(SpokenRow.Make(new StackPanel
        {
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new MonoLabel(() => L10n.String("leftovers.selected")).Silent(),
                _selected.Silent(),
            },
        }, () => L10n.String("leftovers.selected"), AutomationControlType.Text, Selected), 260);

        var rescan = new PainelButton(() => L10n.Painel("phase.rescan"), _channel.StartScan, KeyKind.Raised, KeySize.Regular, PainelIcon.Rescan) { VerticalAlignment = VerticalAlignment.Center };

        var row = new Grid { ColumnSpacing = 36 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition());
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(selected, 1);
        Grid.SetColumn(rescan, 3);
        row.Children.Add(found);
        row.Children.Add(selected);
        row.Children.Add(rescan);

        return new PanelCard(row, false, 14, new Thickness(28, 22, 28, 22));
    }

    private FrameworkElement ListCard()
    {
        _groups.Margin = new Thickness(14, 10, 14, 10);

        // The rows inside take focus; the scroller takes it only while there is somewhere to scroll.
        var scroll = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _groups };
        PainelFocus.ScrollsWithKeyboard(scroll);
        AutomationProperties.SetName(_groups, L10n.String("leftovers.groups"));

        return new PanelCard(scroll, false, 14, new Thickness(0));
    }

    /// <summary>The ticked folders' count and size, as "3 folders · 1.2 GB".</summary>
    private string Selected() => L10n.String("leftovers.selected.value %lld %@",
        _channel.SelectedItems.Count, new ByteDisplay(CleanupItems.TotalSize(_channel.SelectedItems)).Formatted);

    private string CleanTitle() => L10n.String("leftovers.clean") + "  " + new ByteDisplay(CleanupItems.TotalSize(_channel.SelectedItems)).Formatted;

    /// <summary>Draws every group, in the scanner's order, with its folders and registry keys under it.</summary>
    public void Rebuild()
    {
        _rows.Clear();
        _lines.Clear();
        _items.Clear();
        _groups.Children.Clear();

        foreach (var group in _channel.Groups)
        {
            var row = new GroupRow(group, () => _channel.Toggle(group));
            _rows.Add(row);
            _groups.Children.Add(row);

            foreach (var item in group.Items)
            {
                var line = new ItemRow(item.Path, item.Size, _channel.IsSelected(item)) { Margin = new Thickness(40, 0, 0, 0) };
                line.Changed += on => _channel.SetSelected(item, on);
                _lines.Add(line);
                _items[line] = item;
                _groups.Children.Add(line);
            }

            // Collapsed by itself when the group names no keys.
            var keys = AppsResults.RegistryList(group.RegistryKeys);
            keys.Margin = new Thickness(52, 0, 0, 8);
            _groups.Children.Add(keys);
        }

        // Fresh rows carry no marks yet, so the selection pass sets squares, totals and the key.
        SelectionChanged();
    }

    /// <summary>Redraws the marks and the totals after the channel's selection changed.</summary>
    public void SelectionChanged()
    {
        foreach (var row in _rows)
        {
            // A group is on only when every folder is ticked, and mixed when some but not all are.
            int ticked = row.Group.Items.Count(_channel.IsSelected);
            row.Set(on: ticked > 0 && ticked == row.Group.Items.Count, mixed: ticked > 0 && ticked < row.Group.Items.Count);
        }

        foreach (var line in _lines)
        {
            line.IsSelected = _channel.IsSelected(_items[line]);
        }

        _found.Refresh();
        _selected.Refresh();
        _clean.Refresh();
        // Nothing ticked, nothing to clean.
        _clean.IsEnabled = _channel.SelectedItems.Count > 0;
    }

    public override void Refresh()
    {
    }

    /// <summary>One app's leftovers: its square ticks or clears the whole group, beside its name, how
    /// many folders it left and their size.</summary>
    private sealed class GroupRow : Pressable
    {
        public LeftoverGroup Group { get; }
        private readonly Action _toggle;
        private readonly CheckLed _check = new CheckLed();
        private readonly LedNumber _size;
        private readonly TextBlock _title = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _count = new TextBlock();
        private readonly Grid _grid = new Grid { ColumnSpacing = 20, Padding = new Thickness(14) };

        public GroupRow(LeftoverGroup group, Action toggle)
            : base(activates: true)
        {
            Group = group;
            _toggle = toggle;
            _size = LedNumber.Bytes(() => group.TotalSize, 28, 18, () => P.Text);

            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var caption = new StackPanel
            {
                Spacing = 3,
                VerticalAlignment = VerticalAlignment.Center,
                Children = { _title.Decoration(), _count.Decoration() },
            };
            _check.VerticalAlignment = _size.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(caption, 1);
            Grid.SetColumn(_size, 2);
            _grid.Children.Add(_check);
            _grid.Children.Add(caption);
            _grid.Children.Add(_size.Decoration());

            Content = _grid;
            Refresh();
        }

        public void Set(bool on, bool mixed)
        {
            bool previous = _check.IsOn;
            _check.IsOn = on;
            _check.IsMixed = mixed;
            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(previous, on);
            Refresh();
        }

        protected override void Activate() => _toggle();

        public override void Refresh()
        {
            PainelFonts.Set(_title, PainelFonts.Inter, 16, FontWeights.SemiBold, 0);
            _title.Text = Group.Title;
            _title.Foreground = PainelBrushes.Brush(P.Text);

            PainelFonts.Set(_count, PainelFonts.Mono, 11, null, 0.08);
            _count.Text = L10n.String("leftovers.group.items %lld", Group.Items.Count);
            _count.Foreground = PainelBrushes.Brush(P.Muted);

            _grid.Background = PainelBrushes.Brush(Hovered ? P.Raised : Microsoft.UI.Colors.Transparent);
            RefreshFocus(10);
        }

        private string Spoken()
        {
            List<string> parts =
            [
                new ByteDisplay(Group.TotalSize).Spoken,
                L10n.String("leftovers.group.items %lld", Group.Items.Count),
            ];

            // The checkbox role says only on or off, so a partly ticked group says so itself.
            if (_check.IsMixed)
            {
                parts.Add(L10n.String("leftovers.group.mixed"));
            }

            return string.Join(", ", parts);
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "LeftoverGroupRow", AutomationControlType.CheckBox, () => Group.Title, Spoken)
        {
            Toggled = () => _check.IsOn,
            Toggle = Activate,
        };
    }
}
