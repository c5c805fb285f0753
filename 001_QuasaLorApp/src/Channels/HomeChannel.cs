using QuasaLor.App.Shell;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.App.Channels;

/// <summary>
/// The first screen: how full the system disk is, what every channel's card reads, and the
/// smart scan that fills those readings in one go.
/// </summary>
internal sealed class HomeChannel : PainelView
{
    private readonly AppServices _services;
    private readonly MonoLabel _diskName;
    private readonly LedNumber _free;
    private readonly PainelText _total;
    private readonly LedMeter _used;
    private readonly PainelText _scanStatus;
    private readonly LedNumber _found;
    private readonly PainelButton _scan;
    private readonly List<ReadingCard> _cards = [];
    private HomeDisk _disk = new("", 0, 0);
    private ChannelReading _externals = ChannelReading.NotScanned;
    private bool _scanning;
    private bool _scanned;

    public HomeChannel(AppServices services)
    {
        _services = services;
        // The end of onboarding asks for the first scan through this; Home is the one screen that
        // runs it.
        services.SmartScan = SmartScan;

        _diskName = new MonoLabel(() => _disk.Name, MonoTone.Muted, 12, 0.16, false, true, false);
        _free = LedNumber.Bytes(() => _disk.Free, 72, null, null, null, () => L10n.String("home.disk.spoken %@", _disk.Name));
        _total = new PainelText(() => L10n.String("home.disk.free %@", new ByteDisplay(_disk.Total).Formatted), 13, MonoTone.Muted);
        // The last cells take the accent, so a disk nearly full shows it at a glance.
        _used = new LedMeter(0, 40, () => L10n.String("home.disk.used"), null, MeterTint.Text, 4, false, 14, 3, 2);

        _scanStatus = new PainelText(ScanStatus, 15, MonoTone.Text);
        _found = LedNumber.Bytes(() => Found, 56, null, null, null, () => L10n.String("home.scan.found"));
        _scan = new PainelButton(() => L10n.String(_scanning ? "home.scan.running" : "home.scan.start"), SmartScan, KeyKind.Accent, KeySize.Large)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };

        var disk = new StackPanel { Spacing = 10 };
        disk.Children.Add(_diskName);
        disk.Children.Add(_free);
        disk.Children.Add(_total);
        disk.Children.Add(_used);

        var scan = new StackPanel { Spacing = 12 };
        scan.Children.Add(new MonoLabel(() => L10n.String("home.scan.title"), MonoTone.Accent, 12, 0.16, false, true, false));
        scan.Children.Add(_scanStatus);
        scan.Children.Add(_found);
        scan.Children.Add(_scan);

        var top = new TwoColumns();
        top.Children.Add(new PanelCard(disk));
        top.Children.Add(new PanelCard(scan, true));

        // Every channel but this one, in the column's order, each opening its own screen.
        var cards = new CardGrid();
        foreach (Channel channel in ChannelInfo.All.Where(channel => channel != Channel.Home))
        {
            var card = new ReadingCard(channel, () => services.Open?.Invoke(channel));
            _cards.Add(card);
            cards.Children.Add(card);
        }

        var page = new StackPanel { Spacing = 14, Padding = new Thickness(0, 0, 0, 14) };
        page.Children.Add(new PhaseHeader(() => ChannelInfo.Header(Channel.Home)));
        page.Children.Add(top);
        page.Children.Add(new MonoLabel(() => L10n.String("home.channels"), MonoTone.Muted, 11, 0.16, false, true, false));
        page.Children.Add(cards);
        Content = FillOrScroll.Make(page);

        // The readings are followed only while Home is on screen; each visit reads the disk again
        // and catches up on what changed while it was away.
        Loaded += (_, _) =>
        {
            services.Readings.Changed += Refresh;
            ReadDisk();
            Refresh();
        };
        Unloaded += (_, _) => services.Readings.Changed -= Refresh;
        Refresh();
    }

    /// <summary>What the last smart scan can free: junk, leftovers, and what sits in the bin. Nothing is
    /// asked of the channels before a smart scan has run, so none of them is built just for this.</summary>
    private long Found => _scanned ? _services.Junk.FoundBytes + _services.Leftovers.FoundBytes + _services.Trash.TotalBytes : 0;

    private string ScanStatus() => L10n.String(_scanning ? "home.scan.running" : _scanned ? "home.scan.done" : "home.scan.body");

    /// <summary>The system disk, and the count of external disks the Disks card reads until that channel
    /// has looked for itself.</summary>
    private void ReadDisk()
    {
        _disk = HomeDisk.Read();
        _externals = HomeDisk.ExternalsReading();
    }

    /// <summary>
    /// The same two searches the scheduled scan runs, one after the other, and the bin measured
    /// quietly behind them. Each channel reports its own reading as it goes, so the cards fill in
    /// while the scan runs; a search already busy in its channel is left to finish there.
    /// </summary>
    private async void SmartScan()
    {
        if (_scanning) return;
        _scanning = true;
        Refresh();
        try
        {
            await _services.Junk.ScanAsync();
            await _services.Leftovers.ScanAsync();
        }
        finally
        {
            _scanning = false;
        }

        // The bin's reading arrives through Readings.Changed once it has been read.
        _services.Trash.Measure();
        _scanned = true;
        ReadDisk();
        Refresh();
        PainelA11y.Announce(this, L10n.String("home.scan.announce %@", new ByteDisplay(Found).Spoken), true);
    }

    /// <summary>What a channel's card reads: its own report, or for Disks the external disks counted
    /// here until the Disks channel has reported.</summary>
    private ChannelReading Reading(Channel channel)
    {
        ChannelReading reading = _services.Readings[channel];
        return channel == Channel.Disks && reading == ChannelReading.NotScanned ? _externals : reading;
    }

    public override void Refresh()
    {
        _diskName.Refresh();
        _free.Refresh();
        _total.Refresh();
        _used.Fraction = _disk.UsedFraction;
        _scanStatus.Refresh();
        // The figure stands only once a smart scan has run; before that the status says what it does.
        _found.Visibility = _scanned ? Visibility.Visible : Visibility.Collapsed;
        _found.Refresh();
        _scan.IsEnabled = !_scanning;
        _scan.Refresh();
        foreach (ReadingCard card in _cards)
        {
            card.Show(Reading(card.Channel));
        }
    }

    /// <summary>One channel's card: its number and light, its title, and what it reads now. A lit
    /// reading lights the card; pressing it opens the channel.</summary>
    private sealed class ReadingCard : Pressable
    {
        public Channel Channel { get; }
        private readonly Action _open;
        private readonly Border _border = new() { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14) };
        private readonly TextBlock _number = new();
        private readonly Ellipse _led = new() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        private readonly GlowLayer _glow;
        private readonly TextBlock _title = new() { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBlock _reading = new() { TextWrapping = TextWrapping.Wrap };
        private ChannelReading _shown = ChannelReading.NotScanned;

        public ReadingCard(Channel channel, Action open)
            : base(activates: true)
        {
            Channel = channel;
            _open = open;
            _glow = new GlowLayer(_led) { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            var art = new Grid { Children = { _number.Decoration(), _glow.Decoration(), _led.Decoration() } };
            var copy = new StackPanel
            {
                Spacing = 4,
                VerticalAlignment = VerticalAlignment.Bottom,
                Children = { _title.Decoration(), _reading.Decoration() },
            };
            var column = new Grid { RowSpacing = 8 };
            column.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            column.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(copy, 1);
            column.Children.Add(art);
            column.Children.Add(copy);
            _border.Child = column;
            Content = _border;
            Refresh();
        }

        /// <summary>Shows a reading; the text itself is read again on every refresh, so it follows the language.</summary>
        public void Show(ChannelReading reading)
        {
            _shown = reading;
            Refresh();
        }

        protected override void Activate() => _open();

        public override void Refresh()
        {
            bool lit = _shown.Lit;
            _border.Background = PainelBrushes.Brush(P.Panel);
            _border.BorderBrush = PainelBrushes.Brush(Hovered ? P.Faint : P.Border);
            _border.Padding = new Thickness(PainelContext.Metric(14));
            PainelFonts.Set(_number, PainelFonts.Doto, 30, FontWeights.Black);
            _number.Text = ChannelInfo.Number(Channel);
            _number.Foreground = PainelBrushes.Brush(lit ? P.Text : P.Faint);
            _led.Width = _led.Height = _glow.Width = _glow.Height = PainelContext.Metric(9);
            _led.Fill = PainelBrushes.Brush(lit ? P.Accent : P.LedOff);
            _led.Stroke = !lit && P.OutlinesUnlit ? PainelBrushes.Brush(P.Border) : null;
            _glow.Set(P.Accent, 5, lit ? 0.9 : 0);
            PainelFonts.Set(_title, PainelFonts.Inter, 16, FontWeights.SemiBold);
            _title.Text = ChannelInfo.Title(Channel);
            _title.Foreground = PainelBrushes.Brush(P.Text);
            PainelFonts.Set(_reading, PainelFonts.Mono, 11, null, 0.08);
            _reading.Text = _shown.Text();
            _reading.Foreground = PainelBrushes.Brush(lit ? P.Accent : P.Muted);
            RefreshFocus(14);
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "HomeReadingCard", AutomationControlType.Button, () => ChannelInfo.Title(Channel), () => _shown.Text())
            {
                Invoke = Activate,
            };
    }
}
