/*
 * Builds the tray popover, a scrolling column with a status LED and uptime line, a freed-bytes
 * ledger, CPU, memory and disk cards, network and battery rows, a list of memory-heavy apps that
 * can be asked to quit, a junk-scan button and update controls. Start subscribes to updater
 * changes, creates a SystemSampler, primes it and starts a two-second timer whose ticks call Read.
 * Stop undoes those steps and dismisses any open quit confirmation. Read samples the system and
 * the running apps off the UI thread, stores the snapshot in _now, rebuilds or updates the hog
 * rows, then calls Refresh, which recolors controls and re-evaluates label text from _now. Most
 * text is passed as delegates, so Refresh can update it without rebuilding controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using QuasaLor.App.Channels;
using QuasaLor.Core;
using QuasaLor.Core.Agent;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Agent;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.Foundation;

namespace QuasaLor.App.Shell
{
    internal sealed partial class TrayPopoverView : PainelView
    {
        /// <summary>
        /// Used-disk fraction at which the LED turns to the accent color and the status text
        /// switches; a disk at 0.93 triggers it, one at 0.89 does not.
        /// </summary>
        const double DiskWarning = 0.9;
        /// <summary>
        /// Fraction at which a metric card's big number turns to the accent color; the same
        /// threshold is used for CPU, memory and disk.
        /// </summary>
        const double Hot = 0.75;

        /// <summary>
        /// Upper bound passed to MemoryHogs.Top on each reading.
        /// </summary>
        const int HogLimit = 6;

        /// <summary>
        /// With more than three rows, the hog stack gets a right margin (see ShowHogs), and
        /// HogsHeight caps the list's height after scaling in Refresh.
        /// </summary>
        const int HogsWithoutScrolling = 3;
        const double HogsHeight = 150;

        readonly AppServices _services;

        readonly Action<Channel?> _open;
        readonly Action _openSettings;
        readonly ScrollViewer _hogsList;

        readonly FootKey _updateKey;
        readonly PainelText _updateStatus;

        readonly MetricCard _cpu, _memory, _disk;
        readonly PainelText _hogsEmpty;
        readonly FrameworkElement _ledger;
        readonly PainelButton _junk;
        /// <summary>
        /// Null before Start and after Stop; Read checks it both before and after its background
        /// work, so a reading that finishes after Stop is dropped.
        /// </summary>
        SystemSampler _sampler;

        /// <summary>
        /// Set while a reading is in flight, so a tick that arrives before the previous Task.Run
        /// completes is skipped rather than overlapping it.
        /// </summary>
        bool _reading;

        public event System.Action? HeightChanged;

        readonly DispatcherTimer _timer = new()
        {
            Interval = TimeSpan.FromSeconds(2),
        };

        readonly Grid _root = new();
        readonly Ellipse _led = new() { VerticalAlignment = VerticalAlignment.Center };
        readonly StackPanel _hogs = new() { Spacing = 4 };
        readonly StackPanel _column = new() { Spacing = 10, Padding = new Thickness(14) };
        readonly List<HogRow> _rows = [];
        /// <summary>
        /// Seeded with the summary so every label has a value before the first sample arrives.
        /// </summary>
        SystemSnapshot _now = SystemSampler.Summary();
        /// <summary>The rates need two samples, so the summary and a first reading carry none yet.</summary>
        bool HasRates => _now.Down is not null && _now.Up is not null;

        public TrayPopoverView(AppServices services,
            Action<Channel?> open, Action openSettings)
        {
            _services = services;
            _open = open;
            _openSettings = openSettings;

            // Unloading also stops the timer, so ticks end even if Stop is never called.
            _timer.Tick += (_, _) => Read();
            Unloaded += (_, _) => _timer.Stop();

            var top = new Grid { ColumnSpacing = 10 };
            top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            top.ColumnDefinitions.Add(new ColumnDefinition());
            top.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            top.Children.Add(PainelA11y.Decoration(_led));

            // The status text comes from StatusText and is re-read whenever Redraw refreshes the
            // labels.
            var status = new MonoLabel(StatusText, MonoTone.Muted, 11, 0.18, false, true, true)
            { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(status, 1);
            top.Children.Add(status);

            var uptime = new MonoLabel(() => L10n.String("menubar.uptime %@", Uptime(_now.Uptime)),
                MonoTone.Muted, 11, 0, false, false, false)
            { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(uptime, 2);
            top.Children.Add(uptime);

            // Shown only while the ledger total is above zero; Refresh switches its visibility.
            _ledger = new MonoLabel(() => L10n.String("menubar.ledger.freed %@",
                new ByteDisplay(_services.Ledger.Total).Formatted),
                MonoTone.Accent, 11, 0.12, false, false, false);

            _cpu = new MetricCard(() => L10n.String("menubar.meter.cpu"),
                () => L10n.String("menubar.meter.cpu.a11y"),
                () => L10n.String("menubar.cpu.cores %lld", _now.Cores));
            _memory = new MetricCard(() => L10n.String("menubar.meter.memory"), () => L10n.String("menubar.meter.memory.a11y"),
                () => L10n.String("menubar.memory.detail %@ %@",
                    new ByteDisplay(_now.MemoryUsed).Formatted,
                    new ByteDisplay(_now.MemoryTotal).Formatted));
            _disk = new MetricCard(() => L10n.String("menubar.meter.disk"), () => L10n.String("menubar.meter.disk.a11y"),
                () => L10n.String("menubar.disk.free %@",
                    new ByteDisplay(_now.DiskFree).Formatted));

            var meters = new Grid { ColumnSpacing = 8 };
            // Each card gets its own star-sized column, so the three cards share the width
            // equally.
            foreach (var (meter, column) in (ReadOnlySpan<(MetricCard Meter, int Column)>)[(_cpu, 0), (_memory, 1), (_disk, 2)])
            {
                meters.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(meter, column);
                meters.Children.Add(meter);
            }

            var network = new Grid { ColumnSpacing = 12 };
            network.ColumnDefinitions.Add(new ColumnDefinition());
            network.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The visible text comes from NetworkText; the spoken value falls back to the
            // measuring string until both rates exist.
            network.Children.Add(SpokenRow.Make(new MonoLabel(NetworkText, MonoTone.Muted, 10, 0.08, false, false, true),
                () => L10n.String("menubar.network"),
                AutomationControlType.Text,
                () => HasRates ? L10n.String("menubar.network.value %@ %@", Rate(_now.Down), Rate(_now.Up)) : L10n.String("menubar.measuring")));

            // A bateria some quando não há leitura: desktop de fio nunca vai
            // mostrar um número de nada.
            var battery = SpokenRow.Make(new MonoLabel(() => _now.Battery == null ? "" :
                L10n.String("menubar.battery.short %@", Percent(_now.Battery.Level)),
                MonoTone.Muted, 10,
                0.08,
                false,
                false,
                false),
                () => L10n.String("menubar.battery"),
                AutomationControlType.Text,
                () => _now.Battery == null ? "" : _now.Battery.Charging
                    ? L10n.String("menubar.battery.charging %@", Percent(_now.Battery.Level))
                    : Percent(_now.Battery.Level));
            // Visibility is set only here, from the snapshot present at construction; later
            // readings change the text, and a missing reading yields an empty string.
            battery.Visibility = _now.Battery == null ? Visibility.Collapsed : Visibility.Visible;
            Grid.SetColumn(battery, 1);
            network.Children.Add(battery);

            _hogsEmpty = new PainelText(() => L10n.String("menubar.hogs.empty"), 12, MonoTone.Muted, wraps: true);

            var hogsCard = new StackPanel { Spacing = 8 };
            hogsCard.Children.Add(new MonoLabel(() => L10n.String("menubar.hogs.title"), MonoTone.Muted, 10, 0.16, false, true, false));
            hogsCard.Children.Add(_hogsEmpty);
            // Scrolls vertically only; its MaxHeight is set in Refresh, so the hog list scrolls
            // once it grows past that height.
            _hogsList = new ScrollViewer
            {
                IsTabStop  = false,
                HorizontalScrollMode = ScrollMode.Disabled,
                Content    = _hogs,
            };
            PainelFocus.ScrollsWithKeyboard(_hogsList);
            hogsCard.Children.Add(_hogsList);

            // The title comes from JunkTitle, which reflects the junk scanner's state.
            _junk = new PainelButton(JunkTitle, JunkAction, KeyKind.Accent, KeySize.Regular, null, true)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            var foot = new Grid { ColumnSpacing = 8 };
            foot.ColumnDefinitions.Add(new ColumnDefinition());
            foot.ColumnDefinitions.Add(new ColumnDefinition());
            // Empty Trash opens the Trash channel, while the Open key passes null to _open.
            foot.Children.Add(new PainelButton(() => L10n.String("menubar.action.emptyTrash"), () => _open(Channel.Trash),
                KeyKind.Raised, KeySize.Regular)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
            });
            var openKey = new PainelButton(() => L10n.String("menubar.action.open"), () => _open(null),
                KeyKind.Raised, KeySize.Regular)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            Grid.SetColumn(openKey, 1);
            foot.Children.Add(openKey);

            // The version is read once from the entry assembly and captured by the label's
            // delegate.
            var footVersion = AppVersion.Of(Assembly.GetEntryAssembly());
            var footRow = new Grid { ColumnSpacing = 10 };
            footRow.ColumnDefinitions.Add(new ColumnDefinition());
            footRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            footRow.Children.Add(new MonoLabel(() => L10n.String("settings.about.version %@", footVersion),
                MonoTone.Muted, 10, 0.1, false, false, true) { VerticalAlignment = VerticalAlignment.Center });
            _updateKey = new FootKey(UpdateTitle, UpdateAction);
            Grid.SetColumn(_updateKey, 1);
            footRow.Children.Add(_updateKey);

            // The updater supplies the status text; FollowUpdates decides its visibility.
            _updateStatus = new PainelText(_services.Updater.StatusText, 11,
                MonoTone.Muted, wraps: true);

            _column.Children.Add(top);
            _column.Children.Add(_ledger);
            _column.Children.Add(meters);
            _column.Children.Add(new PanelCard(network, false, 14, new Thickness(12, 10, 12, 10)));
            _column.Children.Add(new PanelCard(hogsCard, false, 14, new Thickness(12)));
            _column.Children.Add(_junk);
            _column.Children.Add(foot);
            _column.Children.Add(footRow);
            _column.Children.Add(_updateStatus);
            // Any change in the column's size raises HeightChanged, for example when hog rows are
            // rebuilt or the update status appears, so listeners can call WantedHeight again.
            _column.SizeChanged += (_, _) => HeightChanged?.Invoke();

            // The whole column sits in its own vertical scroller, so its content stays reachable
            // if the popover is shorter than the column.
            var coluna = new ScrollViewer
            {
                IsTabStop  = false,
                HorizontalScrollMode = ScrollMode.Disabled,
                Content    = _column,
            };
            PainelFocus.ScrollsWithKeyboard(coluna);
            _root.Children.Add(coluna);
            Content = _root;
            // Runs once here so theme, colors and label text are set even before Start.
            Refresh();
        }

        /// <summary>
        /// A altura que a coluna pede na largura que a janela oferece.
        /// </summary>
        public double WantedHeight(double width)
        {
            // Fixing the width and leaving the height unbounded lets wrapping text add its lines,
            // so the returned height is the column's full natural height at that width.
            _column.Measure(new Size(width, double.PositiveInfinity));
            return _column.DesiredSize.Height;
        }

        public void Start()
        {
            // Subscribes first, then syncs once, so the update controls match the current stage
            // even if no Changed event follows.
            _services.Updater.Changed += FollowUpdates;
            FollowUpdates();

            // A fresh sampler per opening, primed with one discarded sample, makes the sample
            // taken by the next Read the second one, which the rates need.
            _sampler = new SystemSampler();
            _sampler.Sample();

            // Resets to the summary so figures from a previous opening do not show while the first
            // reading runs.
            _now = SystemSampler.Summary();
            Read();

            _timer.Start();
            Refresh();
            _junk.Focus(FocusState.Programmatic);
        }

        /// <summary>
        /// Como veio, foi - o relógio desiste e o amostrador some com
        /// qualquer leitura que esteja no meio.
        /// </summary>
        public void Stop()
        {
            // Unsubscribing here pairs with the subscription in Start, so repeated openings do not
            // stack handlers.
            _services.Updater.Changed -= FollowUpdates;
            _timer.Stop();
            _sampler = null;

            // Uma confirmação aberta não sobrevive ao fechamento: na próxima
            // abertura a linha volta a pedir.
            foreach (var row in _rows)
                row.CancelAsk();
        }

        async void Read()
        {
            // Copies the field into a local, so the background work keeps using this sampler even
            // if Stop clears the field meanwhile.
            if (_reading || _sampler is not {} sampler) return;
            _reading = true;

            // The system sample and the running-app list are both read on the thread pool and
            // return together as a tuple.
            var (snapshot, running) = await Task.Run(() => (sampler.Sample(),
                RunningAppsReader.Read()));

            // Cleared before the null check, so a later Start can read again even when this result
            // is discarded.
            _reading = false;
            if (_sampler == null) return;

            _now = snapshot;

            // The limit, the name "QuasaLor" and the Windows folder path are passed to
            // MemoryHogs.Top as given.
            ShowHogs(MemoryHogs.Top(running, HogLimit, "QuasaLor", Environment.GetFolderPath(Environment.SpecialFolder.Windows)));

            Refresh();
        }

        void ShowHogs(IReadOnlyList<RunningApp> top)
        {
            // Collects the apps of the rows now shown, so MemoryHogs.Steady can weigh the new top
            // list against them.
            var current = new List<RunningApp>();
            current.AddRange(_rows.Select(row => row.App));
            var shown = MemoryHogs.Steady(current, top);
            // Rows are rebuilt only when the count or the order of names changes; otherwise the
            // existing rows stay, so an open quit confirmation survives a reading, and three
            // unchanged names with new byte counts only update in place.
            if (shown.Count != _rows.Count
                || !shown.Select(app => app.Name).SequenceEqual(_rows.Select(row => row.App.Name)))
            {
                _rows.Clear();
                _hogs.Children.Clear();
                foreach (var app in shown)
                {
                    var row = new HogRow(app, this);
                    _rows.Add(row);
                    _hogs.Children.Add(row);
                }
                // A right margin, scaled from 14, appears only when more than three rows are
                // shown.
                _hogs.Margin = new Thickness(0, 0, shown.Count > HogsWithoutScrolling ? PainelContext.Metric(14) : 0, 0);
            }
            // Hands each row its new RunningApp so the size text reads the latest bytes.
            for (var index = 0; index < shown.Count; index++)
            {
                _rows[index].App = shown[index];
                _rows[index].Refresh();
            }
        }

        /// <summary>
        /// Shares the DiskWarning threshold with the LED color in Refresh.
        /// </summary>
        string StatusText() => L10n.String(_now.DiskUsedFraction >= DiskWarning
            ? "menubar.status.diskAlmostFull" : "menubar.status.ok");

        string NetworkText()
        {
            // Shows dashes until both rates exist, which the summary and a first reading do not
            // provide.
            if (!HasRates) return L10n.String("menubar.network") + "  ↓ --  ↑ --";
            return L10n.String("menubar.network") + "  ↓ " + L10n.String("menubar.rate %@", Rate(_now.Down))
                + "  ↑ " + L10n.String("menubar.rate %@", Rate(_now.Up));
        }

        /// <summary>
        /// A null or negative rate is clamped to 0, and the cast to long drops the fraction, so
        /// null and -5 both format as 0 bytes and 1536.7 formats from 1536.
        /// </summary>
        static string Rate(double? bytes) =>
            new ByteDisplay((long)Math.Max(bytes ?? 0, 0)).Formatted;

        /// <summary>
        /// Whole-number percent in the current culture; in en-US, 0.456 becomes 46%.
        /// </summary>
        static string Percent(double fraction)
            => fraction.ToString("P0", CultureInfo.CurrentCulture);

        /// <summary>
        /// Past one day, minutes are dropped: 1 day 3 h 20 min gives "1 d 3 h", while 2 h 5 min
        /// gives "2 h 5 min".
        /// </summary>
        static string Uptime(TimeSpan time) =>
            time.TotalDays >= 1
                ? $"{(int)time.TotalDays} d {time.Hours} h"
                : $"{time.Hours} h {time.Minutes} min";

        /// <summary>
        /// Checked in order: scanning first, then never scanned, then whether the last scan found
        /// any bytes.
        /// </summary>
        string JunkTitle()
        {
            var junk = _services.Junk;
            if (junk.IsScanning) return L10n.String("menubar.action.scanning");
            if (!junk.HasScanned) return L10n.String("menubar.action.scanJunk");
            return junk.FoundBytes > 0 ? L10n.String("menubar.action.cleanJunk") : L10n.String("menubar.action.rescanJunk");
        }

        async void JunkAction()
        {
            var junk = _services.Junk;
            if (junk.IsScanning) return;

            // When the last scan found bytes, the button opens the Junk channel instead of
            // scanning again.
            if (junk.HasScanned && junk.FoundBytes > 0)
            {
                _open(Channel.Junk);
                return;
            }

            // Refreshing before the await shows the scanning title and disables the button; the
            // second Refresh after it restores both.
            var scan = junk.ScanAsync();
            Refresh();
            await scan;
            Refresh();
            // Announces the found size only when the scan ended with HasScanned set.
            if (junk.HasScanned)
                PainelA11y.Announce(this, L10n.String("menubar.junk.announce.found %@", new ByteDisplay(junk.FoundBytes).Spoken));
        }

        string UpdateTitle() => L10n.String(
            _services.Updater.Stage == UpdateStage.Ready
                ? "windows.update.restart" : "settings.about.checkForUpdates");

        /// <summary>
        /// When an update is ready, the key opens settings; otherwise it starts a check without
        /// awaiting it.
        /// </summary>
        void UpdateAction()
        {
            if (_services.Updater.Stage == UpdateStage.Ready)
                _openSettings();
            else
                _services.Updater.CheckAsync();
        }

        void FollowUpdates()
        {
            var updater = _services.Updater;

            _updateStatus.Refresh();
            // The status line is hidden only while the updater is Idle, and the key is also hidden
            // while Withheld; the key is disabled as long as the updater is working.
            _updateStatus.Visibility = updater.Stage == UpdateStage.Idle ? Visibility.Collapsed : Visibility.Visible;
            _updateKey.Refresh();
            _updateKey.IsEnabled = !updater.IsWorking;
            _updateKey.Visibility = updater.Stage is UpdateStage.Idle or UpdateStage.Withheld
                ? Visibility.Collapsed : Visibility.Visible;
            // Only the Ready, Withheld and Failed stages are announced to screen readers.
            if (updater.Stage is UpdateStage.Ready
                or UpdateStage.Withheld or UpdateStage.Failed)
                PainelA11y.Announce(_updateStatus, updater.StatusText());
        }

        public override void Refresh()
        {
            _root.Background = PainelBrushes.Brush(P.Bg);
            // The hog list's cap and the LED size go through PainelContext.Metric, so they are
            // recomputed on each Refresh.
            _hogsList.MaxHeight = PainelContext.Metric(HogsHeight);
            RequestedTheme = PainelContext.ElementTheme;

            bool pressured = _now.DiskUsedFraction >= DiskWarning;
            _led.Width = _led.Height = PainelContext.Metric(9);
            _led.Fill  = PainelBrushes.Brush(pressured ? P.Accent : P.Ok);
            _ledger.Visibility = _services.Ledger.Total > 0 ? Visibility.Visible : Visibility.Collapsed;

            _cpu.Show(_now.Cpu, Hot);
            _memory.Show(_now.MemoryFraction, Hot);
            // A disk total of zero passes null, so the disk card shows "--" and an empty meter.
            _disk.Show(_now.DiskTotal > 0 ? _now.DiskUsedFraction : null, Hot);

            // The empty-list text shows only while there are no rows.
            _hogsEmpty.Visibility = _rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            _junk.Refresh();
            _junk.IsEnabled = !_services.Junk.IsScanning;

            Redraw(_root);
        }

        /// <summary>
        /// Walks the visual tree depth-first, refreshing each MonoLabel it finds; it does not
        /// descend into a MonoLabel's own children.
        /// </summary>
        void Redraw(DependencyObject root)
        {
            for (var index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
            {
                var child = VisualTreeHelper.GetChild(root, index);
                if (child is MonoLabel label) label.Refresh();
                else Redraw(child);
            }
        }

        /// <summary>
        /// Card with a title, a large percent number, an LED meter and a detail line; Show takes a
        /// fraction, or null for no reading, and the "--" placeholder makes the meter speak the
        /// measuring string.
        /// </summary>
        sealed class MetricCard : PainelView
        {
            readonly LedMeter _meter;
            readonly TextBlock _number = new();
            readonly PainelText _detail;
            readonly Func<string> _detailText;
            string _percent = "--";

            public MetricCard(Func<string> title, Func<string> label, Func<string> detail)
            {
                _detailText = detail;
                _detail = new PainelText(detail, 11, MonoTone.Muted, wraps: true);

                _meter = new LedMeter(0, 10, label, () => _percent == "--" ? L10n.String("menubar.measuring") : _percent, MeterTint.Accent,
                    3, false, 14, 2, 1.5);

                var column = new StackPanel { Spacing = 8 };
                column.Children.Add(new MonoLabel(title, MonoTone.Muted, 10, 0.16, false, false, false).Silent());
                column.Children.Add(PainelA11y.Decoration(_number));
                column.Children.Add(_meter);
                column.Children.Add(_detail);
                Content = new PanelCard(column, false, 14, new Thickness(10));
                Refresh();
            }

            public void Show(double? fraction, double hot)
            {
                // A null fraction becomes "--" and an empty meter; 0.82 becomes "82%" in en-US and
                // turns the number to the accent color when at or above the threshold.
                _percent = fraction?.ToString("P0", CultureInfo.CurrentCulture) ?? "--";
                _meter.Fraction = fraction ?? 0;
                // A null fraction compares as false, so an unmeasured card uses the normal text
                // color.
                _number.Foreground = PainelBrushes.Brush(fraction >= hot ? P.Accent : P.Text);
                _number.Text = _percent;
                _detail.Refresh();
            }

            public override void Refresh()
            {
                PainelFonts.Set(_number, PainelFonts.Doto, 26d, FontWeights.Black);
                // Sets a default color only when none is set yet, so a color chosen by Show
                // survives theme refreshes.
                _number.Foreground ??= PainelBrushes.Brush(P.Text);
                _number.Text = _percent;
                _detail.Refresh();
            }
        }

        /// <summary>
        /// Small bordered key for the footer; activation and the automation peer's Invoke both run
        /// the same action, and the peer reports the current title as a button name.
        /// </summary>
        sealed class FootKey : Pressable
        {
            const double Radius = 8;

            readonly MonoLabel _label;
            readonly Func<string> _title;
            readonly Action _action;
            readonly Border _face = new()
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(Radius),
                Padding = new Thickness(10, 6, 10, 6),
            };

            public FootKey(Func<string> title, Action action) : base(true)
            {
                _title = title;
                _action = action;
                _label = new MonoLabel(title, MonoTone.Muted, 10, 0.1, false, false, false).Silent();
                _face.Child = _label;
                Content = _face;
                Refresh();
            }

            protected override void Activate() => _action();

            public override void Refresh()
            {
                _face.Background = PainelBrushes.Brush(P.Panel);
                // The border uses the faint color while hovered and the normal border color
                // otherwise.
                _face.BorderBrush = PainelBrushes.Brush(Hovered ? P.Faint : P.Border);
                _label.Refresh();
                RefreshFocus(Radius);
            }

            protected override AutomationPeer OnCreateAutomationPeer()
                => new PainelPeer(this, nameof(FootKey), AutomationControlType.Button, _title)
                {
                    Invoke = Activate,
                };
        }

        /// <summary>
        /// One running app with its name, memory size and a Quit key; Ask swaps the line for a
        /// confirmation panel, and Close asks the app to close by name.
        /// </summary>
        sealed class HogRow : PainelView
        {
            readonly TrayPopoverView _owner;
            readonly StackPanel _ask = new() { Spacing = 6 };
            readonly Grid _line = new() { ColumnSpacing = 8 };
            readonly PainelButton _quit;
            readonly PainelText _bytes;
            bool _asking;

            /// <summary>
            /// Replaced by ShowHogs on each reading; every text delegate reads it, so the row
            /// follows the latest values.
            /// </summary>
            public RunningApp App { get; set; }

            public HogRow(RunningApp app, TrayPopoverView owner)
            {
                App = app;
                _owner = owner;

                _line.ColumnDefinitions.Add(new ColumnDefinition());
                _line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                _line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var name = new PainelText(() => App.Name, 13, MonoTone.Text, wraps: false)
                { VerticalAlignment = VerticalAlignment.Center };
                _line.Children.Add(name);
                _bytes = new PainelText(() => new ByteDisplay(App.Bytes).Formatted,
                    11, MonoTone.Muted, PainelFonts.Mono)
                { VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(_bytes, 1);
                _line.Children.Add(_bytes);
                _quit = new PainelButton(() => L10n.String("menubar.hogs.quit"), Ask, KeyKind.Raised,
                    KeySize.Regular)
                {
                    Spoken = () => L10n.String("menubar.hogs.quit.a11y %@", App.Name),
                };
                Grid.SetColumn(_quit, 2);
                _line.Children.Add(_quit);

                _ask.Children.Add(new PainelText(() => L10n.String("menubar.hogs.confirm %@", App.Name), 13, MonoTone.Text, wraps: true));
                _ask.Children.Add(new PainelText(() => L10n.String("menubar.hogs.confirm.hint"), 11, MonoTone.Muted, wraps: true));
                var decide = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Right,
                };
                decide.Children.Add(new PainelButton(() => L10n.String("menubar.hogs.cancel"), CancelAsk,
                    KeyKind.Raised, KeySize.Regular));
                decide.Children.Add(new PainelButton(() => L10n.String("menubar.hogs.quit"), Close,
                    KeyKind.Accent, KeySize.Regular));
                _ask.Children.Add(decide);

                var column = new StackPanel();
                column.Children.Add(_line);
                column.Children.Add(_ask);
                Content = column;
                Refresh();
            }

            void Ask()
            {
                _asking = true;
                Refresh();
                PainelA11y.Announce(this, L10n.String("menubar.hogs.confirm %@", App.Name));
                _ask.Focus(FocusState.Programmatic);
                ((Control)((StackPanel)_ask.Children[2]).Children[0]).Focus(FocusState.Programmatic);
            }

            public void CancelAsk()
            {
                if (!_asking) return;
                _asking = false;
                Refresh();
            }

            void Close()
            {
                // Returns the row to its normal line first, whether or not closing succeeds; the
                // announcement follows only when AskToClose returns true.
                CancelAsk();
                if (RunningAppsReader.AskToClose(App.Name))
                    PainelA11y.Announce(_owner, L10n.String("menubar.hogs.announce.quitting %@", App.Name));
            }

            public override void Refresh()
            {
                // Exactly one of the line and the confirmation panel is visible, chosen by
                // _asking.
                _line.Visibility = _asking ? Visibility.Collapsed : Visibility.Visible;
                _ask.Visibility = _asking ? Visibility.Visible : Visibility.Collapsed;
                _bytes.Refresh();
            }
        }
    }
}
