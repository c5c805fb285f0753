/*
 * Shows a scan as a large item count, a sweep with the current path, an elapsed clock and a grid
 * of step tiles. Each ScanProgress assigned to Progress refreshes these, rebuilds the tiles when
 * the step count changes and announces a finished step. Whenever the body's size changes or the
 * tiles are rebuilt, Fit steps the count and unit font sizes down until the body fits its height.
 * The nested SweepReading, StepTile and ElapsedClock each draw one part and expose it to assistive
 * technology.
 */
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace QuasaLor.Painel.Components;

/// <summary>Scan stage: a large item count with its unit, the overall sweep and the
/// current path, and one tile per scan step showing whether it waits, runs, or what it
/// found.</summary>
public sealed class ScanningPanel : PhasePanel
{
    /// <summary>
    /// Sizes run from largest to smallest because Fit tries them in this order and keeps the first
    /// that fits.
    /// </summary>
    static readonly (double Number, double Unit)[] CountSizes =
    [
        (140, 30),
        ( 84, 22),
        ( 48, 16),
    ];

    readonly LedNumber _count;
    readonly PainelText _unit;
    readonly Grid _body = new();
    readonly Grid _tiles = new() { RowSpacing = 10, ColumnSpacing = 10 };
    readonly SweepReading _sweep = new();
    readonly PathLine _path = new(13);
    readonly ElapsedClock _clock = new();
    readonly List<StepTile> _tileViews = [];

    /// <summary>
    /// Starting from Empty lets the first update compare DoneCount against a real value.
    /// </summary>
    ScanProgress _progress = ScanProgress.Empty;

    (double Width, double Height, double Scale)? _fitted;

    public ScanningPanel(Channel channel, Action? onStop)
    {
        _count = LedNumber.Parts(
            () =>
            {
                int items = _progress.ItemCount;
                // The count is grouped with the current culture, for example 12345 shows as 12,345
                // in en-US. The localized items text is the spoken form.
                return (items.ToString("N0", System.Globalization.CultureInfo.CurrentCulture),
                    null, null, L10n.Painel("phase.scan.items %lld", items));
            },
            CountSizes[0].Number,
            color: () => PainelContext.Palette.Text,
            label: () => L10n.Painel("phase.scan.count"));
        // Only exactly one item takes the singular unit, so zero uses the other form.
        _unit = new PainelText(
            () => L10n.Painel(_progress.ItemCount == 1
                ? "phase.scan.unit.one" : "phase.scan.unit.other"),
            CountSizes[0].Unit, MonoTone.Muted, PainelFonts.Doto, FontWeights.Black,
            false, false, false, true);
        _unit.Silent();

        StackPanel count = new()
        {
            Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal,
            Spacing = 18,
        };
        _unit.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Bottom;
        count.Children.Add(_count);
        count.Children.Add(_unit);

        StackPanel top = new() { Spacing = 14 };
        top.Children.Add(_sweep);
        top.Children.Add(_path);

        // Rows from top to bottom are the header, a gap, the count, a gap, the sweep and path, a
        // gap, an empty star row and the tiles. The empty row takes the leftover height, which
        // pushes the tiles to the bottom.
        AddRow(new PhaseHeader(() => CleanupText.Header(channel, L10n.Painel("phase.status.scanning")),
            PhaseTone.Accent, _clock), GridLength.Auto);
        Gap();
        AddRow(count, GridLength.Auto);
        Gap();
        AddRow(top, GridLength.Auto);
        Gap();
        AddRow(null, new GridLength(1, GridUnitType.Star));
        AddRow(_tiles, GridLength.Auto);

        // BuildTiles places tiles by i % 3, so it relies on exactly three columns here.
        for (int c = 0; c < 3; c++)
        {
            _tiles.ColumnDefinitions.Add(new ColumnDefinition());
        }

        PhaseSection section = new(_body, false);
        Grid layout = new() { RowSpacing = 14 };
        layout.RowDefinitions.Add(new RowDefinition());
        layout.Children.Add(section);

        // The stop button and the Escape handler both exist only when a stop action is given. The
        // button then becomes the panel's Primary.
        if (onStop is not null)
        {
            PainelButton stop = new(() => L10n.Painel("phase.scan.stop"), onStop,
                KeyKind.Raised, KeySize.Large, PainelIcon.Stop);
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(stop, 1);
            layout.Children.Add(stop);
            PainelFocus.CancelOnEscape(layout, onStop);
            Primary = stop;
        }

        Content = layout;

        // Each resize refits the count size; Fit returns early when the size and text scale match
        // the last fit.
        _body.SizeChanged += (_, e) => Fit(e.NewSize);

        // A null element still adds its row, which is how the empty spacer row is made.
        void AddRow(FrameworkElement? element, GridLength height)
        {
            _body.RowDefinitions.Add(new RowDefinition { Height = height });

            if (element is null)
            {
                return;
            }

            Grid.SetRow(element, _body.RowDefinitions.Count - 1);
            _body.Children.Add(element);
        }

        // A gap shares spare height with the other star rows but stays between 12 and 30.
        void Gap() => _body.RowDefinitions.Add(new RowDefinition
        {
            Height = new GridLength(1, GridUnitType.Star),
            MinHeight = 12,
            MaxHeight = 30,
        });
    }

    public ScanProgress Progress
    {
        set
        {
            // This must be read before _progress is replaced, or it would always compare the value
            // with itself.
            bool advanced = value.DoneCount > _progress.DoneCount;
            _progress = value;
            _count.Refresh();
            _unit.Refresh();
            _path.Path = value.CurrentPath;
            _sweep.Update(value);

            // Tiles are rebuilt only when the number of steps changes. Otherwise each existing
            // tile takes its step at the same index.
            if (_tileViews.Count != value.Steps.Count)
            {
                BuildTiles(value.Steps.Count);
            }

            for (int i = 0; i < _tileViews.Count; i++)
            {
                _tileViews[i].Step = value.Steps[i];
            }

            // Only an increase in DoneCount announces, and it speaks the last step in list order
            // whose state is Done. Its DoneText is used, or else the spoken byte size.
            if (advanced &&
                value.Steps.LastOrDefault(step => step.State == ScanStepState.Done) is { } done)
            {
                PainelA11y.Announce(this, L10n.Painel("phase.announce.step",
                    done.Title, done.DoneText ?? new ByteDisplay(done.Bytes).Spoken));
            }
        }
    }

    void BuildTiles(int count)
    {
        _tiles.Children.Clear();
        _tiles.RowDefinitions.Clear();
        _tileViews.Clear();

        // There are ceil(count / 3) rows: 7 steps give (7 + 2) / 3 = 3 rows, and tile 6 sits at
        // row 2, column 0. A count of 0 adds no rows or tiles.
        for (int r = 0; r < (count + 2) / 3; r++)
        {
            _tiles.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        for (int i = 0; i < count; i++)
        {
            StepTile tile = new();
            Grid.SetRow(tile, i / 3);
            Grid.SetColumn(tile, i % 3);
            _tiles.Children.Add(tile);
            _tileViews.Add(tile);
        }

        // New tiles change the body's height, so the cached fit is cleared and the body is
        // measured again in its current room, which may not change size.
        _fitted = null;

        // A body with no width yet has not been laid out, so fitting waits for its SizeChanged.
        if (_body.ActualWidth > 0)
        {
            Fit(new Windows.Foundation.Size(_body.ActualWidth, _body.ActualHeight));
        }
    }

    /// <summary>
    /// The last fit is cached by width, height and text scale, so a repeat call with the same room
    /// does nothing.
    /// </summary>
    void Fit(Windows.Foundation.Size room)
    {
        (double Width, double Height, double Scale) fit = (room.Width, room.Height,
            PainelContext.System.TextScale);

        if (_fitted is not null && _fitted.Value.Width == fit.Width
            && _fitted.Value.Height == fit.Height && _fitted.Value.Scale == fit.Scale)
        {
            return;
        }

        _fitted = fit;

        // Step the count and its unit down through their sizes until the body fits the
        // room's height; the smallest size stays when none fits.
        foreach ((double Number, double Unit) size in CountSizes)
        {
            _count.NumberSize = size.Number;
            _unit.Size = size.Unit;

            // Measuring with unlimited height gives the body's full natural height, which is then
            // compared with the room.
            _body.Measure(new Windows.Foundation.Size(room.Width, double.PositiveInfinity));

            if (_body.DesiredSize.Height <= room.Height)
            {
                break;
            }
        }

        // This makes the next layout pass use the sizes chosen above and not the probe
        // measurement.
        _body.InvalidateMeasure();
    }

    /// <summary>Progress sweep for the whole scan, reporting its done/total reading to
    /// assistive technology.</summary>
    sealed class SweepReading : UserControl
    {
        readonly ScanSweep _sweep = new(null, 48);
        string _value = "";

        public SweepReading()
        {
            _sweep.Height = 40;
            Content = _sweep;
        }

        /// <summary>
        /// The sweep fraction is set on every update. The automation value-changed event is raised
        /// only when the done/total text changes, with the old value passed before it is replaced.
        /// </summary>
        public void Update(ScanProgress progress)
        {
            _sweep.Fraction = progress.Fraction;

            string value = L10n.Painel("phase.scan.progress.value %lld %lld",
                progress.DoneCount, progress.Steps.Count);

            if (value == _value)
            {
                return;
            }

            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ValueChanged(_value, value);
            _value = value;
        }

        /// <summary>
        /// Screen readers see a progress bar named by the localized label, whose value is the last
        /// text stored by Update.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this,
            nameof(SweepReading),
            AutomationControlType.ProgressBar,
            () => L10n.Painel("phase.scan.progress"), () => _value);
    }

    /// <summary>One scan capability - its name, then where it stands: waiting, running, or
    /// the reading it gave.  A capability that found nothing says 0.</summary>
    sealed class StepTile : PainelView
    {
        readonly Border _face = new()
        {
            BorderThickness = new Microsoft.UI.Xaml.Thickness(1),
            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(10),
            Padding = new Microsoft.UI.Xaml.Thickness(14, 12, 14, 12),
        };

        readonly TextBlock _title = PainelA11y.Decoration(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis });
        readonly TextBlock _status = PainelA11y.Decoration(new TextBlock());

        /// <summary>
        /// A new tile shows an empty title in the waiting state until its first step is assigned.
        /// </summary>
        ScanStep _step = new("", "", ScanStepState.Waiting, 0, null);

        public StepTile()
        {
            Grid face = new() { ColumnSpacing = 8 };
            face.ColumnDefinitions.Add(new ColumnDefinition());
            face.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(_status, 1);
            face.Children.Add(_title);
            face.Children.Add(_status);

            _face.Child = face;
            Content = _face;
            Refresh();
        }

        public ScanStep Step
        {
            set
            {
                // An equal step skips the redraw, since the panel reassigns every tile on each
                // progress update.
                if (_step == value)
                {
                    return;
                }

                _step = value;
                Refresh();
            }
        }

        /// <summary>
        /// A done step shows its DoneText if it has one. Otherwise zero bytes shows a faint 0, and
        /// any other size shows in formatted bytes. Every status is upper-cased in the current
        /// culture.
        /// </summary>
        public override void Refresh()
        {
            _face.Background = PainelBrushes.Brush(P.Bg);
            _face.BorderBrush = PainelBrushes.Brush(P.Divider);

            PainelFonts.Set(_title, PainelFonts.Inter, 13);
            _title.Text = _step.Title;
            _title.Foreground = PainelBrushes.Brush(P.Text);

            PainelFonts.Set(_status, PainelFonts.Mono, 12);
            (string Text, Windows.UI.Color Tone) situation = _step.State switch
            {
                ScanStepState.Waiting => ("—", P.Faint),
                ScanStepState.Running => (L10n.Painel("phase.status.scanning"), P.Accent),
                _ => _step.DoneText is { } text ? (text, P.Text)
                    : _step.Bytes == 0 ? ("0", P.Faint)
                    : (new ByteDisplay(_step.Bytes).Formatted, P.Text),
            };
            _status.Text = situation.Text.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
            _status.Foreground = PainelBrushes.Brush(situation.Tone);
        }

        /// <summary>
        /// This follows the visual status, but a waiting step speaks its localized word in place of
        /// the dash, and zero bytes is spoken through ByteDisplay.
        /// </summary>
        string Spoken() => _step.State switch
        {
            ScanStepState.Waiting => L10n.Painel("phase.step.waiting"),
            ScanStepState.Running => L10n.Painel("phase.status.scanning"),
            _ => _step.DoneText ?? new ByteDisplay(_step.Bytes, null).Spoken,
        };

        protected override Microsoft.UI.Xaml.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
            => new PainelPeer(this, nameof(StepTile),
                Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Text,
                () => _step.Title, Spoken);
    }

    /// <summary>Elapsed time since the clock was created, ticking once a second while it is
    /// loaded.</summary>
    sealed class ElapsedClock : PainelView
    {
        readonly TextBlock _text = PainelA11y.Decoration(new TextBlock());
        /// <summary>
        /// Time counts from construction, not from loading, and the timer ticks only while the
        /// clock is loaded.
        /// </summary>
        readonly DateTime _start = DateTime.Now;
        readonly Microsoft.UI.Xaml.DispatcherTimer _timer =
            new() { Interval = TimeSpan.FromSeconds(1) };

        public ElapsedClock()
        {
            Content = _text;

            _timer.Tick += (_, _) => Tick();
            Loaded += (_, _) => _timer.Start();
            Unloaded += (_, _) => _timer.Stop();

            Refresh();
        }

        void Tick() => _text.Text = CleanupText.Clock(DateTime.Now - _start);

        public override void Refresh()
        {
            PainelFonts.Set(_text, PainelFonts.Mono, 12);
            _text.Foreground = PainelBrushes.Brush(P.Muted);
            // Ticking here shows the elapsed time at once, without waiting for the first
            // one-second tick.
            Tick();
        }
    }
}
