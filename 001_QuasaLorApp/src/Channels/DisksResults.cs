/*
 * Builds the Discos page from a DisksChannel: a fixed header card with the total junk figure and a
 * headline, above a scrolling stack with one card per disk. The constructor lays out the header
 * once. Rebuild refreshes the two header figures, then throws away every card and builds new ones
 * from the channel's current Disks. The page's own Refresh does nothing, so a card's branch,
 * button states and Clean amount stay as they were when the card was built until the next Rebuild.
 * Inside a card, each JunkRow writes its checked state to the channel, and its box follows the
 * channel only when the row's Refresh runs.
 */
using System.Linq;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Channels;

/// <summary>
/// A Discos channel page. Shape only: nothing here touches a drive, a size or the engine. Every
/// figure, every button and every spoken sentence come from the DisksChannel it is handed.
/// </summary>
internal sealed class DisksResults : PainelView
{
    private readonly DisksChannel _channel;
    /// <summary>
    /// Kept as fields only so Rebuild can refresh them; the rest of the header is built once and
    /// never touched again.
    /// </summary>
    private readonly LedNumber _total;
    private readonly PainelText _headline;
    /// <summary>
    /// Holds only disk cards; Rebuild clears and refills it on each call.
    /// </summary>
    private readonly StackPanel _cards = new() { Spacing = 14 };

    public DisksResults(DisksChannel channel)
    {
        _channel = channel;
        // The total and the label are passed as delegates rather than values, which is what lets
        // the later _total.Refresh call in Rebuild show a changed TotalJunk without rebuilding the
        // header.
        _total = LedNumber.Bytes(() => channel.TotalJunk, 72, 28, null, null, () => L10n.String("disks.summary.total"));
        _headline = new PainelText(() => L10n.String("disks.summary.headline %lld", channel.Disks.Count), 16, MonoTone.Text, weight: FontWeights.SemiBold);

        var words = new StackPanel
        {
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                _headline,
                new PainelText(() => L10n.String("disks.summary.caption"), 13, MonoTone.Muted),
                new PainelText(() => L10n.String("disks.startup.note"), 13, MonoTone.Muted),
            },
        };
        // Column 0 is sized to the LED figure, which is capped to a width of 280. Column 1 takes
        // the remaining width for the text, and only the words need an explicit column.
        var row = new Grid { ColumnSpacing = 24 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition());
        Grid.SetColumn(words, 1);
        row.Children.Add(new ScaledWidth(_total, 280));
        row.Children.Add(words);

        var header = new StackPanel
        {
            Spacing = 10,
            Children =
            {
                new MonoLabel(() => ChannelInfo.Header(Channel.Disks)),
                row,
            },
        };

        // Row 0 fits the header card and row 1 takes the remaining height, so only the cards
        // scroll while the header stays put.
        var grid = new Grid { RowSpacing = 14 };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());

        // With horizontal scrolling disabled, the cards are sized to the viewport width instead of
        // growing sideways.
        var scroll = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _cards };
        Grid.SetRow(scroll, 1);

        grid.Children.Add(new PanelCard(header, padding: new Thickness(24, 16, 24, 16)));
        grid.Children.Add(scroll);
        Content = grid;
    }

    /// <summary>The discs have changed, appeared or gone. Rebuild the cards.</summary>
    public void Rebuild()
    {
        _total.Refresh();
        _headline.Refresh();

        // Old cards are dropped before new ones are added, so a disk that has gone leaves no card
        // behind.
        _cards.Children.Clear();
        foreach (var disk in _channel.Disks)
        {
            _cards.Children.Add(Card(disk));
        }
    }

    /// <summary>
    /// Left empty because the page changes only through Rebuild.
    /// </summary>
    public override void Refresh()
    {
    }

    /// <summary>One disc: its figure, its state, and what can be done for it.</summary>
    private FrameworkElement Card(VolumeInfo disk)
    {
        var column = new StackPanel { Spacing = 10 };

        // The title and the kind of drive.
        var top = new Grid { ColumnSpacing = 12 };
        top.ColumnDefinitions.Add(new ColumnDefinition());
        top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var kind = new MonoLabel(() => DiskJunkTitles.Kind(disk.Kind), MonoTone.Muted, 11, 0.16, false, false, false).Silent();
        Grid.SetColumn(kind, 1);

        top.Children.Add(new PainelText(() => disk.Title, 18, MonoTone.Text, null, FontWeights.SemiBold, false).Silent());
        top.Children.Add(kind);
        column.Children.Add(top);

        // The cast to double avoids integer division, where Used 250 of Total 1000 would give 0
        // instead of 0.25. A zero Total gives 0 rather than a division by zero.
        var used = disk.Total > 0 ? (double)disk.Used / disk.Total : 0;
        // The meter gets the Spoken forms of the sizes. The muted line below uses the Formatted
        // forms with the same free key.
        column.Children.Add(new LedMeter(used, 40,
            value: () => L10n.String("disks.card.used", new ByteDisplay(disk.Used).Spoken),
            label: () => L10n.String("disks.card.free", new ByteDisplay(disk.Free).Spoken, new ByteDisplay(disk.Total).Spoken)));

        column.Children.Add(new PainelText(
            () => L10n.String("disks.card.free", new ByteDisplay(disk.Free).Formatted, new ByteDisplay(disk.Total).Formatted), 13, MonoTone.Muted).Silent());

        // The branches are tested in this order, so a protected disk never shows scanning or junk
        // rows.
        if (disk.IsProtected)
        {
            // A network drive and a disk image each have their own message; every other protected
            // kind is reported as read-only.
            column.Children.Add(new PainelText(() => L10n.String(disk.Kind switch
            {
                VolumeKind.Network => "disks.protected.network",
                VolumeKind.DiskImage => "windows.disks.protected.virtual",
                _ => "disks.protected.readOnly",
            }), 13, MonoTone.Muted));
        }
        else if (_channel.IsScanning(disk))
        {
            column.Children.Add(new PainelText(() => L10n.String("disks.card.scanning"), 13, MonoTone.Muted));
        }
        else
        {
            var junk = _channel.Junk(disk);
            // An empty result shows the nothing message, and the loop below then adds no rows.
            if (junk.Count == 0)
            {
                column.Children.Add(new PainelText(() => L10n.String("disks.card.nothing"), 13, MonoTone.Muted));
            }

            foreach (var group in junk)
            {
                column.Children.Add(new JunkRow(_channel, disk, group));
            }
        }

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };

        // You can always look, also on a disc you cannot clean; only a network drive is not scanned.
        if (!disk.Kind.Equals(VolumeKind.Network))
        {
            actions.Children.Add(new PainelButton(() => L10n.String("disks.card.scan"), () => _channel.ScanIn(disk))
            {
                Spoken = () => L10n.String("disks.card.scan.a11y", disk.Title),
            });
        }

        // Eject sits beside Clean, not behind a menu.
        if (disk.CanEject)
        {
            actions.Children.Add(new PainelButton(
                () => L10n.String(_channel.IsEjecting(disk) ? "disks.card.ejecting" : "disks.card.eject"),
                () => _channel.Eject(disk))
            {
                // IsEnabled is read once while the card is built. The label is a delegate, but the
                // disabled state changes only with a Rebuild.
                Spoken = () => L10n.String("disks.card.eject.a11y", disk.Title),
                IsEnabled = !_channel.IsEjecting(disk),
            });
        }

        // This sum is taken once per build and captured by both delegates below. For example,
        // checked groups of 300 and 700 bytes give 1000. Ticking a row therefore leaves this
        // figure unchanged until the next Rebuild.
        long chosen = _channel.Checked(disk).Sum(group => group.Size);

        // Clean appears only for an unprotected disk that has junk. It is enabled only when at
        // least one group is checked.
        if (!disk.IsProtected && _channel.Junk(disk).Count > 0)
        {
            actions.Children.Add(new PainelButton(
                () => L10n.String("disks.card.clean", new ByteDisplay(chosen).Formatted),
                () => _channel.AskToClean(disk),
                KeyKind.Raised)
            {
                IsEnabled = _channel.Checked(disk).Count > 0,
                Spoken = () => L10n.String(
                    "disks.card.clean.a11y",
                    new ByteDisplay(chosen).Spoken,
                    disk.Title),
            });
        }

        column.Children.Add(actions);
        return new PanelCard(column, padding: new Thickness(24, 16, 24, 16));
    }

    /// <summary>
    /// One kind of leftover on one disc, with its box. Built once per scan result; the box and the
    /// keys read the channel again on Refresh.
    /// </summary>
    private sealed class JunkRow : Pressable
    {
        private readonly DisksChannel _channel;
        private readonly VolumeInfo _disk;
        private readonly VolumeJunkGroup _group;
        /// <summary>
        /// A row's checked state lives in the channel, keyed by this disk and this group's kind.
        /// This box only mirrors that state.
        /// </summary>
        private readonly CheckLed _check = new();

        public JunkRow(DisksChannel channel, VolumeInfo disk, VolumeJunkGroup group) : base(activates: true)
        {
            _channel = channel;
            _disk = disk;
            _group = group;

            var row = new Grid { ColumnSpacing = 12, Padding = new Thickness(0, 4, 0, 4) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var words = new StackPanel();
            words.Children.Add(new PainelText(() => DiskJunkTitles.Title(group.Kind), 14, MonoTone.Text).Silent());
            words.Children.Add(new PainelText(Detail, 12, MonoTone.Muted).Silent());

            // The size is drawn in the mono font, with the same Formatted form the Clean label
            // uses.
            var size = new PainelText(() => new ByteDisplay(group.Size).Formatted, 13, MonoTone.Text, PainelFonts.Mono, null, false).Silent();
            Grid.SetColumn(words, 1);
            Grid.SetColumn(size, 2);

            // The box has no meaning to a pointer; the row is what is pressed, and its automation
            // peer says toggle rather than button.
            row.Children.Add(PainelA11y.Decoration(_check));
            row.Children.Add(words);
            row.Children.Add(size);
            Content = row;
            // Called at the end of the constructor so the box starts in step with the channel's
            // state.
            Refresh();
        }

        /// <summary>
        /// Trash has its own detail wording. Every other kind uses the generic file-count key.
        /// </summary>
        private string Detail() => _group.Kind == VolumeJunkKind.Trash
            ? L10n.String("disks.junk.trash.detail %lld", _group.Count)
            : L10n.String("disks.junk.files %lld", _group.Count);

        /// <summary>
        /// Only the channel is written here. The box catches up on the next Refresh, which reads
        /// IsChecked again.
        /// </summary>
        protected override void Activate()
        {
            var chosen = !_channel.IsChecked(_disk, _group.Kind);
            _channel.SetChecked(_disk, _group.Kind, chosen);
        }

        public override void Refresh()
        {
            _check.IsOn = _channel.IsChecked(_disk, _group.Kind);
            RefreshFocus(6);
        }

        /// <summary>
        /// The peer exposes the row as a checkbox. Its name is the group title, and its description
        /// joins the detail with the spoken size. Toggle goes through Activate, the same path as a
        /// press.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(
            this, "JunkRow", AutomationControlType.CheckBox,
            () => DiskJunkTitles.Title(_group.Kind),
            () => $"{Detail()}, {L10n.String("disks.a11y.junk", new ByteDisplay(_group.Size).Spoken)}")
        {
            Toggled = () => _check.IsOn,
            Toggle = Activate,
        };
    }
}
