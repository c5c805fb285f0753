/*
 * Builds the console's left column as a five-row grid. The channel keys sit in a scroller on top,
 * the trial readout comes under them, and an empty star row pushes the icon keys and the disk
 * readout to the bottom. Selection follows one path: a key press, or Up or Down in the key stack,
 * calls Select, which redraws every key, raises the automation selection event and then
 * SelectionChanged. SetTrial and the Disk setter change content and call Fit. Fit forces the next
 * MeasureOverride to try the FitOrder layouts against the height on offer, applying each through
 * Apply until the grid fits.
 */
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.System;

namespace QuasaLor.Painel.Components;

/// <summary>
/// The console's left column: the channel keys that switch the workspace, the trial readout underneath them,
/// and the settings and feedback keys and the disk readout at the bottom. Only the selected channel is a tab stop;
/// Up and Down move the selection between them.
/// <para>
/// <b>The height is not the column's own.</b> <see cref="MeasureOverride"/> fits the column to whatever height the
/// window leaves it by easing the keys off a row — 48 to 39 to 26, the disk bars shown and then hidden, and last the
/// scroller opening so the keys stop at 26 and scroll.
/// The state is a field, not a measurement observed after the fact: changing it makes the next pass run.
/// </para>
/// </summary>
public sealed class ChannelColumn : PainelView
{
    /// <summary>
    /// Unscaled column width; Refresh and IconKey pass it through PainelContext.Metric, so every
    /// width in the column follows the display scale.
    /// </summary>
    public const double BaseWidth = 84;
    private readonly Grid _grid = new() { RowSpacing = 8 };
    private readonly StackPanel _keys = new();
    private readonly ScrollViewer _scroller;
    /// <summary>
    /// Holds one key per entry of ChannelInfo.All in list order. Select, FocusSelected and the
    /// peer's Chosen index this list by the channel's integer value, so key i must belong to the
    /// channel whose value is i.
    /// </summary>
    private readonly List<ChannelKey> _channelKeys = [];
    /// <summary>
    /// Holds the TrialMeter or nothing; SetTrial replaces its content instead of keeping one meter
    /// and updating it.
    /// </summary>
    private readonly ContentControl _trialSlot = new() { HorizontalContentAlignment = HorizontalAlignment.Stretch, IsTabStop = false };
    private readonly DiskMeter _disk;
    private readonly StackPanel _iconKeys = new() { Orientation = Orientation.Horizontal, Spacing = 8 };

    public event Action<Channel> SelectionChanged;
    public Channel Selection { get; private set; }

    public ChannelColumn(Channel selection = Channel.Home, Action onSettings = null, Action onFeedback = null,
                         Action onDisk = null)
    {
        Selection = selection;
        // Each key takes the column itself so it can read Selection and call Select when pressed.
        foreach (var channel in ChannelInfo.All)
        {
            var key = new ChannelKey(this, channel);
            _channelKeys.Add(key);
            _keys.Children.Add(key);
        }
        // The handler sits on the stack, not on each key, so one handler serves arrow presses that
        // bubble up from whichever key has focus.
        _keys.KeyDown += OnKeysKey;
        // The stack is the scroller's whole content, and the scroller is the row that yields when the keys do not fit.
        _scroller = new ScrollViewer
        {
            VerticalScrollMode = ScrollMode.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
            HorizontalScrollMode = ScrollMode.Disabled,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            IsTabStop = false,
            Content = _keys,
        };
        // Starts hidden; only the Disk setter shows it, once a non-null reading arrives.
        _disk = new DiskMeter(onDisk) { Visibility = Visibility.Collapsed };
        if (onSettings is not null)
            _iconKeys.Children.Add(new IconKey(PainelIcon.Gear, () => L10n.Painel("channel.settings"), onSettings));
        if (onFeedback is not null)
            _iconKeys.Children.Add(new IconKey(PainelIcon.Feedback, () => L10n.Painel("channel.feedback"), onFeedback));
        // Local helper: it places the element in its row and adds it to the grid, in that order,
        // for each of the four parts.
        void Place(FrameworkElement element, int row)
        {
            Grid.SetRow(element, row);
            _grid.Children.Add(element);
        }
        // The icon row drops out when it has no keys.
        _iconKeys.Visibility = _iconKeys.Children.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        // Rows 0 to 4 hold the scroller, the trial, an empty spacer, the icon keys and the disk.
        // Row 2 gets no child, so its star height only takes up slack and holds the last two rows
        // at the bottom.
        for (var row = 0; row < 5; row++)
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        _grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
        Place(_scroller, 0);
        Place(_trialSlot, 1);
        Place(_iconKeys, 3);
        Place(_disk, 4);
        Content = _grid;
        // Sets the scaled width and draws the keys once before any fitting; the density is left to
        // the first measure pass.
        Refresh();
    }

    /// <summary>Clears the given band above the column.</summary>
    public double TopInset { set => Margin = new Thickness(0, value, 0, 0); }

    /// <param name="trial">(days remaining, trial length), or null when there is no trial to show.</param>
    /// <param name="price">The purchase button's label; null keeps this control's own.</param>
    /// <param name="onBuy">The buy button's action; null does nothing on a press.</param>
    public void SetTrial((int Day, int Of)? trial, Func<string> price = null, Action onBuy = null)
    {
        // A positional pattern on the nullable tuple matches only when it has a value, so null
        // clears the slot. For example, (3, 14) builds a meter reading three days of fourteen.
        _trialSlot.Content = trial is var (day, of) ? new TrialMeter(day, of, price, onBuy) : null;
        // The trial changes the column's natural height, so the layout must be chosen again even
        // if the available height is unchanged.
        Fit();
    }

    public ChannelDiskReading Disk
    {
        set
        {
            _disk.Reading = value;
            // A null reading hides the whole readout and leaves its last meter fraction in place,
            // unseen.
            _disk.Visibility = value is null ? Visibility.Collapsed : Visibility.Visible;
            Fit();
        }
    }

    public void Select(Channel channel)
    {
        // Re-selecting the current channel does nothing: no redraw, no automation event and no
        // SelectionChanged.
        if (channel == Selection) return;
        Selection = channel;
        // Every key is redrawn, not just the old and new ones. Each key derives its look and its
        // tab stop from the column's Selection, so the old key loses the highlight and the new one
        // gains it.
        foreach (var key in _channelKeys) key.Refresh();
        // Raises the selection event only when the key's peer already exists and is a PainelPeer;
        // no peer is created here.
        if (FrameworkElementAutomationPeer.FromElement(_channelKeys[(int)channel]) is PainelPeer peer)
            peer.SelectionChanged();
        // Listeners hear of the change last, after the keys and automation already reflect it.
        SelectionChanged?.Invoke(channel);
    }

    /// <summary>Moves keyboard focus to the selected key.</summary>
    public void FocusSelected() => _channelKeys[(int)Selection].Focus(FocusState.Keyboard);

    private void OnKeysKey(object sender, KeyRoutedEventArgs e)
    {
        // Only Up and Down count; any other key leaves the event unhandled so it keeps routing.
        var step = e.Key switch { VirtualKey.Up => -1, VirtualKey.Down => 1, _ => 0 };
        if (step == 0) return;
        // Marked handled before the bounds check, so an arrow at either end is still consumed and
        // goes no further.
        e.Handled = true;
        var next = (int)Selection + step;
        // The ends stop, not wrap: Up on index 0 gives -1 and returns, and Down on the last key
        // gives Count and returns.
        if (next < 0 || next >= _channelKeys.Count) return;
        Select((Channel)next);
        // Focus follows the selection to the key Select just made the only tab stop.
        _channelKeys[next].Focus(FocusState.Keyboard);
    }

    /// <summary>Makes the next measure pass fit the column afresh.</summary>
    private void Fit()
    {
        // Changes the third part of the fit key, so the next pass refits even at the same height
        // and text scale.
        _parts++;
        InvalidateMeasure();
    }

    // The last (height, text scale, parts) fitted; a pass with the same key keeps the layout it chose.
    private (double Height, double Scale, int Parts)? _fitted;
    private int _parts;   // bumped whenever the trial or the disk changes, so the next pass fits again.

    protected override Size MeasureOverride(Size available)
    {
        // A new height, a new system text scale or a bumped _parts makes a new key; any of them
        // means the chosen layout may be stale.
        var key = (available.Height, PainelContext.System.TextScale, _parts);
        // With unbounded height every layout fits, so an infinite height keeps whatever layout is
        // current and does not record a key.
        if (key != _fitted && !double.IsInfinity(available.Height))
        {
            // Recorded before the trials, so the measures below cannot re-enter this refit with
            // the same key.
            _fitted = key;
            var fits = false;
            foreach (var (density, bars) in FitOrder())
            {
                Apply(density, bars, scrolls: false);
                // Measured with unbounded height to read the grid's natural height under the
                // layout just applied. For example, with 500 available: Regular with bars wants
                // 620, Regular without bars 540, and Compact 470, so Compact is kept.
                _grid.Measure(new Size(available.Width, double.PositiveInfinity));
                if (_grid.DesiredSize.Height <= available.Height) { fits = true; break; }
            }
            // Nothing fitted even at 26-high keys, so the scroller takes the leftover height and
            // the keys scroll.
            if (!fits) Apply(KeyDensity.SingleLine, bars: false, scrolls: true);
        }
        // The base pass then measures the content under whichever layout was left applied.
        return base.MeasureOverride(available);
    }

    /// <summary>Try bigger density first; when that does not fit, smaller fits sooner; at the floor the scroller lets it fit.</summary>
    public static IEnumerable<(KeyDensity Density, bool Bars)> FitOrder()
    {
        // The order matters: the loop keeps the first entry that fits, so the largest layouts are
        // tried first, and dropping the disk bars comes before shrinking the keys.
        yield return (KeyDensity.Regular, true);
        yield return (KeyDensity.Regular, false);
        yield return (KeyDensity.Compact, false);
        yield return (KeyDensity.SingleLine, false);
    }

    private void Apply(KeyDensity density, bool bars, bool scrolls)
    {
        // Single-line keys get one unit less spacing between them.
        _keys.Spacing = density == KeyDensity.SingleLine ? 3 : 4;
        // The trial readout loses its top gap at single-line density.
        _trialSlot.Margin = new Thickness(0, density == KeyDensity.SingleLine ? 0 : 10, 0, 0);
        // The Density setter redraws a key only when its density really changes, so repeating
        // trials stays cheap.
        foreach (var key in _channelKeys) key.Density = density;
        _disk.ShowsBars = bars;
        // Scrolling swaps the star between rows 0 and 2: the scroller then takes the spare height
        // and the spacer shrinks to nothing. Otherwise the keys keep their natural height and the
        // spacer takes the rest.
        _grid.RowDefinitions[0].Height = scrolls ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        _grid.RowDefinitions[2].Height = scrolls ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
        // Vertical scrolling turns on only in the scroll layout; the scroll bar itself stays
        // hidden either way.
        _scroller.VerticalScrollMode = scrolls ? ScrollMode.Auto : ScrollMode.Disabled;
    }

    public override void Refresh()
    {
        // Re-derives the scaled width on each refresh so a scale change updates the column.
        Width = PainelContext.Metric(BaseWidth);
        foreach (var key in _channelKeys) key.Refresh();
    }

    /// <summary>
    /// Exposed as a tab container whose chosen item is the key for the current Selection.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() =>
        new PainelPeer(this, "ChannelColumn", AutomationControlType.Tab, () => L10n.Painel("channel.column.a11y"))
        {
            HasChildren = true,
            Chosen = () => _channelKeys[(int)Selection],
        };

    // One channel: its number, its label and a lit mark for the selection.
    private sealed class ChannelKey : Pressable
    {
        private const double Radius = 10;
        private readonly ChannelColumn _owner;
        private readonly Channel _channel;
        private readonly Border _face = new() { CornerRadius = new CornerRadius(Radius) };
        private readonly Grid _inner = new();
        private readonly TextBlock _number = new();
        private readonly TextBlock _label = new() { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly Ellipse _led = new() { Width = 7, Height = 7, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
        private readonly GlowLayer _glow;
        private KeyDensity _density;

        /// <summary>
        /// Pressable with activates: true, so a press runs Activate, which selects this key's
        /// channel.
        /// </summary>
        public ChannelKey(ChannelColumn owner, Channel channel) : base(activates: true)
        {
            _owner = owner;
            _channel = channel;
            // The mark sits at the right end of the number row.
            _inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Three columns: number, a stretching middle, and the mark at the right.
            _inner.ColumnDefinitions.Add(new ColumnDefinition());
            _inner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _inner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The second row stretches so the multi-line label can sit at the key's bottom.
            _inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _glow = new GlowLayer(_led) { Width = 7, Height = 7, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            // Each element is passed through Decoration as it is added.
            foreach (var element in new FrameworkElement[] { _number, _label, _glow, _led })
                _inner.Children.Add(element.Decoration());
            // The glow and the mark share column 2, so the glow lies directly under the mark.
            Grid.SetColumn(_glow, 2);
            Grid.SetColumn(_led, 2);
            _face.Child = _inner;
            Content = _face;
            Refresh();
        }

        public KeyDensity Density
        {
            // Only an actual change triggers a redraw.
            set { if (_density != value) { _density = value; Refresh(); } }
        }

        private bool IsActive => _owner.Selection == _channel;
        protected override void Activate() => _owner.Select(_channel);

        public override void Refresh()
        {
            var single = _density == KeyDensity.SingleLine;
            // Single-line puts the label beside the number in row 0, column 1. Taller densities
            // put it in row 1 across all three columns.
            Grid.SetRow(_label, single ? 0 : 1);
            Grid.SetColumn(_label, single ? 1 : 0);
            Grid.SetColumnSpan(_label, single ? 1 : 3);
            _label.VerticalAlignment = single ? VerticalAlignment.Center : VerticalAlignment.Bottom;
            _label.Margin = new Thickness(single ? 4 : 0, 0, 0, 0);
            // Single-line drops the vertical inset entirely; Compact uses 5 and Regular 7 above
            // and below.
            _inner.Margin = single ? new Thickness(6, 0, 6, 0) : new Thickness(8, _density == KeyDensity.Compact ? 5 : 7, 8, _density == KeyDensity.Compact ? 5 : 7);
            // The same heights as the fitting steps, scaled: Regular 48, Compact 39 and SingleLine
            // 26.
            Height = PainelContext.Metric(_density switch { KeyDensity.Regular => 48, KeyDensity.Compact => 39, _ => 26 });
            PainelFonts.Set(_number, PainelFonts.Mono, 11);
            _number.Text = ChannelInfo.Number(_channel);
            _number.Foreground = PainelBrushes.Brush(P.Muted);
            _number.VerticalAlignment = VerticalAlignment.Center;
            PainelFonts.Set(_label, PainelFonts.Inter, 11, FontWeights.SemiBold);
            _label.Text = ChannelInfo.ShortLabel(_channel);
            _label.Foreground = PainelBrushes.Brush(P.Text);
            var active = IsActive;
            _face.Background = PainelBrushes.Brush(active ? P.Raised : P.Panel);
            // Selection wins over hover: an active key keeps the accent border even when hovered.
            _face.BorderBrush = PainelBrushes.Brush(active ? P.Accent : Hovered ? P.Faint : P.Border);
            // The thicker border is only for the selected key under a contrast theme.
            _face.BorderThickness = new Thickness(active && P.IsContrastTheme ? 2 : 1);
            _led.Visibility = _glow.Visibility = single && !active ? Visibility.Collapsed : Visibility.Visible; // single-line shows the mark on the selected key only
            _led.Fill = PainelBrushes.Brush(active ? P.Accent : P.LedIdle);
            _led.Stroke = active || !P.OutlinesUnlit ? null : PainelBrushes.Brush(P.Faint);
            _led.StrokeThickness = 1;
            // The glow shows on the selected key only; other keys get opacity 0.
            _glow.Set(P.Accent, 4, active ? 0.9 : 0);
            // Only the selected key is a tab stop, so Tab enters the column on it and the arrows
            // do the rest.
            IsTabStop = active;
            ToolTipService.SetToolTip(this, ChannelInfo.Title(_channel)); // the key clips its own label, so the title rides the tooltip
            RefreshFocus(Radius);
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "ChannelKey", AutomationControlType.TabItem, () => ChannelInfo.SpokenName(_channel))
            {
                Selected = () => IsActive,
                Select = Activate,
                Container = _owner,
            };
    }

    // A rounded icon key: settings or feedback.
    private sealed class IconKey : Pressable
    {
        private readonly Microsoft.UI.Xaml.Shapes.Path _icon;
        private readonly Func<string> _label;
        private readonly Action _action;
        private readonly Border _face = new() { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10) };

        public IconKey(PainelIcon icon, Func<string> label, Action action) : base(activates: true)
        {
            _label = label;
            _action = action;
            _icon = PainelIcons.Make(icon, 14, 1.3);
            _face.Child = _icon;
            Content = _face;
            Refresh();
        }

        protected override void Activate() => _action();

        public override void Refresh()
        {
            // Two icon keys and the 8 spacing of the icon row fill the column. At Metric(84) = 84,
            // each is (84 - 8) / 2 = 38 wide.
            Width = (PainelContext.Metric(BaseWidth) - 8) / 2;
            Height = PainelContext.Metric(34);
            _face.Background = PainelBrushes.Brush(P.Panel);
            _face.BorderBrush = PainelBrushes.Brush(Hovered ? P.Faint : P.Border);
            _icon.Stroke = PainelBrushes.Brush(Hovered ? P.Text : P.Muted);
            // The tooltip calls _label on each refresh, so it follows the current language.
            ToolTipService.SetToolTip(this, _label());   // the label, not the glyph
            RefreshFocus(10);
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "IconKey", AutomationControlType.Button, _label) { Invoke = Activate };
    }

    // The trial readout: a muted mono caption above the trial bar and the buy label.
    private sealed class TrialMeter : Pressable
    {
        private readonly int _day;
        private readonly int _of;
        private readonly Func<string> _price;
        private readonly Action _action;
        private readonly Border _face = new() { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12), Padding = new Thickness(10) };
        private readonly MonoLabel _caption;
        private readonly TextBlock _buy = new() { TextTrimming = TextTrimming.CharacterEllipsis };

        public TrialMeter(int day, int of, Func<string> price, Action action) : base(activates: true)
        {
            // All fields are read-only, so the days and the over state are fixed for this meter's
            // life. SetTrial builds a new meter on each change.
            _day = day; _of = of; _price = price; _action = action;
            _caption = new MonoLabel(
                () => IsOver ? L10n.Painel("channel.trial.over") : L10n.Painel("channel.trial.label", _day, _of),
                IsOver ? MonoTone.Warn : MonoTone.Muted, 10);
            _buy.Decoration();   // the border already says it is a button; the price would double the announcement
            var stack = new StackPanel { Spacing = 6 };
            stack.Children.Add(_caption);
            // The bar gets at least 0 days and a length of at least 1. For example, -2 of 14 draws
            // 0 of 14, and a 0 length becomes 1.
            stack.Children.Add(LedMeter.Trial(Math.Max(day, 0), Math.Max(of, 1), MeterTint.Text, thickness: 6, spacing: 2));
            stack.Children.Add(_buy);
            _face.Child = stack;
            Content = _face;
            Refresh();
        }

        /// <summary>
        /// Zero or negative days left count as over.
        /// </summary>
        private bool IsOver => _day <= 0;
        protected override void Activate() => _action?.Invoke();

        public override void Refresh()
        {
            // The label is the given price, or this control's own buy text.
            PainelFonts.Set(_buy, PainelFonts.Inter, 11, FontWeights.SemiBold);
            _buy.Text = _price?.Invoke() ?? L10n.Painel("channel.trial.buy");
            _buy.Foreground = PainelBrushes.Brush(P.Text);
            // Under a contrast theme the tint is skipped and the face stays Panel, but the accent
            // border still marks the over state.
            var over = IsOver && !P.IsContrastTheme;   // Over tints the face with Accent at 26/255
            _face.Background = PainelBrushes.Brush(over
                ? Windows.UI.Color.FromArgb(26, P.Accent.R, P.Accent.G, P.Accent.B)
                : P.Panel);
            _face.BorderBrush = PainelBrushes.Brush(IsOver ? P.Accent : Hovered ? P.Faint : P.Border);
            RefreshFocus(12);
        }

        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "TrialMeter", AutomationControlType.Button,
                           () => _price?.Invoke() is { } price ? L10n.Painel("channel.trial.a11y.buyPrice", price) : L10n.Painel("channel.trial.a11y.buy"),
                           () => IsOver ? L10n.Painel("channel.trial.a11y.over") : L10n.Painel("channel.trial.a11y.left", _day, _of))
            { Invoke = Activate };
    }

    // The disk readout: an eight-cell meter, the free figure and the external drives; a button when it has an action.
    private sealed class DiskMeter : Pressable
    {
        private const int Cells = 8;
        private readonly Action _action;
        private readonly LedMeter _meter;
        private readonly LedNumber _free;
        private ChannelDiskReading _reading;
        private readonly Border _face = new() { BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(12), Padding = new Thickness(10) };
        private readonly TextBlock _name = new() { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly Border _meterBox = new();
        private readonly StackPanel _externalsRow = new() { Orientation = Orientation.Horizontal, Spacing = 5 };
        private readonly Ellipse _externalsDot = new() { Width = 5, Height = 5, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock _externals = new();
        private readonly Microsoft.UI.Xaml.Shapes.Path _chevron = PainelIcons.Make(PainelIcon.ChevronDown, 8, 1.6);

        /// <summary>
        /// With no action the readout is not activatable and not a tab stop; it only shows figures.
        /// </summary>
        public DiskMeter(Action action) : base(activates: action is not null)
        {
            _action = action;
            if (action is null) IsTabStop = false;
            // Eight cells, starting empty; the Reading setter fills it.
            _meter = new LedMeter(0, Cells, () => L10n.Painel("channel.disk.a11y.label"), null, MeterTint.Text, 2, true, null, 2, 1.5);
            _meterBox.Child = _meter;
            // The free figure reads _reading when drawn, giving 0 bytes before any reading.
            _free = LedNumber.Bytes(() => _reading?.Free ?? 0, 15, 11, () => P.Text, null, null);
            var top = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            top.Children.Add(new MonoLabel(() => L10n.Painel("channel.disk.label"), MonoTone.Muted, 10));
            // The chevron appears only when pressing the readout does something.
            if (action is not null) top.Children.Add(_chevron);
            _externalsRow.Children.Add(_externalsDot);
            _externalsRow.Children.Add(_externals);
            var stack = new StackPanel { Spacing = 6 };
            stack.Children.Add(top);
            stack.Children.Add(_name);
            stack.Children.Add(_meterBox);
            stack.Children.Add(_free);
            stack.Children.Add(_externalsRow);
            _face.Child = stack;
            Content = _face;
            Refresh();
        }

        protected override void Activate() => _action?.Invoke();

        /// <summary>Whether the disk's meter is drawn at all; without it the figures carry the reading.</summary>
        public bool ShowsBars
        {
            set => _meterBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public ChannelDiskReading Reading
        {
            set
            {
                _reading = value;
                // Snapped to whole cells: a used fraction of 0.43 gives 0.43 × 8 = 3.44, rounded
                // to 3, so 3/8 = 0.375.
                if (value is not null) _meter.Fraction = Math.Round(value.UsedFraction * Cells) / Cells;
                Refresh();
            }
        }

        public override void Refresh()
        {
            _meterBox.Height = PainelContext.Metric(34);
            PainelFonts.Set(_name, PainelFonts.Inter, 11, FontWeights.Medium);
            _name.Text = _reading?.Name ?? "";
            // A missing name collapses the line instead of leaving an empty row.
            _name.Visibility = _reading?.Name is null ? Visibility.Collapsed : Visibility.Visible;
            _name.Foreground = PainelBrushes.Brush(P.Text);
            _free.Refresh();
            var externals = _reading?.Externals ?? 0;
            // The external-drive row shows only for one or more drives.
            _externalsRow.Visibility = externals > 0 ? Visibility.Visible : Visibility.Collapsed;
            _externalsDot.Fill = PainelBrushes.Brush(P.Accent);
            PainelFonts.Set(_externals, PainelFonts.Mono, 10, null, 0.08);
            _externals.Text = L10n.Painel("channel.disk.externals", externals);
            _externals.Foreground = PainelBrushes.Brush(P.Muted);
            _chevron.Stroke = PainelBrushes.Brush(P.Muted);
            _face.Background = PainelBrushes.Brush(P.Panel);
            _face.BorderBrush = PainelBrushes.Brush(Hovered && _action is not null ? P.Faint : P.Border);
            // A help hint is given only when the readout can be pressed.
            AutomationProperties.SetHelpText(this, _action is null ? "" : L10n.Painel("channel.disk.a11y.hint"));
            RefreshFocus(12);
        }

        /// <summary>
        /// Gives the accessible value from the free and total bytes, with the external count
        /// appended when above zero. It returns empty with no reading.
        /// </summary>
        private string SpokenValue()
        {
            var reading = _reading;
            if (reading is null) return "";
            var spoken = L10n.Painel("channel.disk.a11y.value", new ByteDisplay(reading.Free).Formatted,
                                     new ByteDisplay(reading.Total).Formatted);
            return reading.Externals > 0 ? $"{spoken}, {L10n.Painel("channel.disk.a11y.externals %lld", reading.Externals)}" : spoken;
        }

        /// <summary>
        /// The control type follows the action: Button with an invoke when there is one, otherwise
        /// a plain Group with no invoke.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "DiskMeter", _action is null ? AutomationControlType.Group : AutomationControlType.Button,
                           () => _reading?.Name is { } name ? L10n.Painel("channel.disk.a11y.named", name) : L10n.Painel("channel.disk.a11y.label"),
                           SpokenValue)
            { Invoke = _action is null ? null : Activate };
    }
}
