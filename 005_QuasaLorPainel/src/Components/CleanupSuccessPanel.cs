/*
 * Shows the result of a cleanup run. A scrolling summary holds the freed byte figure, optional
 * ledger lines and a message that depends on the destination, and the action keys sit beneath it.
 * A report card lists each outcome line, the run time and a list of failed removals that can be
 * collapsed. Arrange rebuilds the outer grid only when the width crosses 820, placing the report
 * beside or below the message. Fit reruns whenever the summary's scroller changes size and drops
 * to the smaller size profile when the first does not fit. Each Refresh sets its text and brushes
 * again from localized strings and the palette.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace QuasaLor.Painel.Components;

// MARK: - Cleanup success
//
// Follows cleanup into the result phase: the freed space is the most prominent figure,
// next to a run log and the files the cleaner could not remove.

public sealed class CleanupSuccessPanel : PhasePanel
{
    // Size profiles for the title, the freed figure, its unit and the block spacing;
    // the second steps down when the first does not fit.
    private static readonly (double Title, double NumberSize, double UnitSize, double Block)[] Sizes =
    [
        (64, 120, 38, 26),
        (44, 84, 30, 16)
    ];

    /// <summary>
    /// At or above this width the report sits beside the message. For example, a width of 819.9
    /// stacks the two parts and 820 places them side by side.
    /// </summary>
    private const double WideEnough = 820;
    /// <summary>
    /// Used for both column and row spacing, so the same gap separates the report from the message
    /// in either layout.
    /// </summary>
    private const double Gap = 14;

    // The report's height bound when it stacks below the message.
    private const double StackedReportHeight = 260;

    // Fitting is memoised on the room and the text scale.
    private (double Width, double Height, double Scale)? _fitted;
    /// <summary>
    /// Starts with no row or column definitions; Arrange adds them on the first SizeChanged.
    /// </summary>
    private readonly Grid _grid = new() { ColumnSpacing = Gap, RowSpacing = Gap };
    private readonly ScrollViewer _summaryScroller = new() { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled };
    /// <summary>
    /// The summary starts on the first profile's spacing, matching the sizes given to the title and
    /// number below, so Fit's first pass begins from what is already shown.
    /// </summary>
    private readonly StackPanel _summary = new() { Spacing = Sizes[0].Block };
    private readonly PhaseSection _result;
    private readonly ReportCard _report;
    private readonly PainelText _title;
    private readonly LedNumber _number;
    /// <summary>
    /// Null until the first Arrange, so the first call always builds the grid whatever width
    /// arrives.
    /// </summary>
    private bool? _wide;

    public CleanupSuccessPanel(CleanupOutcome outcome, Action onEmptyTrash, Action onDone)
    {
        _title = new(() => L10n.Painel("success.title"), Sizes[0].Title, MonoTone.Text, PainelFonts.Doto, FontWeights.Black, true, false, true, true);
        // The number reads the byte count through a closure over the outcome rather than from a
        // copied value.
        _number = LedNumber.Bytes(() => outcome.Bytes, Sizes[0].NumberSize, Sizes[0].UnitSize,
            label: () => L10n.Painel("success.freed"));

        var figures = new StackPanel { Spacing = 10 };
        // The same string is passed to the number as its label, so this visible copy goes through
        // Silent().
        figures.Children.Add(new MonoLabel(() => L10n.Painel("success.freed"), MonoTone.Muted).Silent());
        figures.Children.Add(_number);

        _summary.Children.Add(new PhaseHeader(() => L10n.Painel("success.status"), PhaseTone.Ok));
        _summary.Children.Add(_title);
        _summary.Children.Add(figures);
        _summary.Children.Add(PainelA11y.Decoration(new LedMeter(1, 40, () => L10n.Painel("success.freed"), null,
            MeterTint.Text, 4, false, 22, 4, 2)));

        // A ledger adds its total line, and also a milestone line when at least one milestone was
        // reached. MilestoneLine relies on that check because it reads the last entry of Reached.
        if (outcome.Ledger is { } ledger)
        {
            if (ledger.Reached.Count > 0) _summary.Children.Add(new MilestoneLine(ledger));
            _summary.Children.Add(new LedgerTotalLine(ledger));
        }

        // Any destination other than Trash gets the delete wording.
        _summary.Children.Add(new PainelText(
            () => L10n.Painel(outcome.Destination == CleanDestination.Trash
                ? "success.body.trash"
                : "success.body.delete"),
            16, MonoTone.Muted));

        _summaryScroller.Content = _summary;
        PainelFocus.ScrollsWithKeyboard(_summaryScroller);
        // Fit runs on every size change of the scroller; its memo key skips repeated passes for
        // the same room and text scale.
        _summaryScroller.SizeChanged += (_, e) => Fit(e.NewSize);

        PainelButton done = new(() => L10n.Painel("success.done"), onDone, KeyKind.Accent, KeySize.Large, null, true);
        var keys = new KeyRow();
        // The empty-trash key appears only for the Trash destination and only when a handler was
        // given; a null handler just leaves the key out.
        if (outcome.Destination == CleanDestination.Trash && onEmptyTrash is not null)
        {
            // Secondary to the way out.
            keys.Children.Add(new PainelButton(() => L10n.Painel("success.emptyTrash"), onEmptyTrash, KeyKind.Raised, KeySize.Large, null, false));
        }

        // Added last, so it follows the optional empty-trash key in the row, and it becomes the
        // panel's Primary.
        keys.Children.Add(done);
        Primary = done;

        // Rows: the message scrolls in the remaining space, so the keys stay in place.
        var result = new Grid { RowSpacing = 26 };
        // Row 0 takes the remaining space for the scroller, and row 1 sizes to the keys, so a long
        // summary scrolls instead of pushing the keys down.
        result.RowDefinitions.Add(new());
        result.RowDefinitions.Add(new() { Height = GridLength.Auto });
        Grid.SetRow(keys, 1);
        result.Children.Add(_summaryScroller);
        result.Children.Add(keys);
        _result = new PhaseSection(result, false);

        _report = new ReportCard(outcome);
        _grid.Children.Add(_result);
        // Both parts are added without placement. _result keeps row 0, column 0, and Arrange sets
        // where the report goes.
        _grid.Children.Add(_report);
        Content = _grid;
        // Arrange runs on every size change but returns early unless the width crosses the
        // threshold.
        SizeChanged += (_, e) => Arrange(e.NewSize.Width);
    }

    /// Wide: the message column takes 1.3 shares beside the report. Narrow: the report
    /// stacks below the message with a bounded height.
    private void Arrange(double width)
    {
        var wide = width >= WideEnough;
        // Rebuilding only on a change of mode avoids clearing and re-adding definitions on every
        // pixel of a resize.
        if (_wide == wide) return;
        _wide = wide;

        // Both collections are cleared because the narrow mode uses rows and the wide mode uses
        // columns; stale definitions from the other mode would misplace the report.
        _grid.ColumnDefinitions.Clear();
        _grid.RowDefinitions.Clear();
        // In wide mode the second column defaults to one star, so the message gets 1.3 of 2.3
        // shares. For example, 1000 wide minus the 14 gap leaves 986, split about 557 and 429.
        _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.3, GridUnitType.Star) });
        if (wide)
            _grid.ColumnDefinitions.Add(new());
        else
        {
            // Narrow mode has one column: the message takes the star row, and the report sits in
            // an auto row capped by MaxHeight.
            _grid.RowDefinitions.Add(new());
            _grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        }

        Grid.SetColumn(_report, wide ? 1 : 0);
        Grid.SetRow(_report, wide ? 0 : 1);
        // Infinity lifts the 260 cap again when returning to wide mode.
        _report.MaxHeight = wide ? double.PositiveInfinity : StackedReportHeight;
    }

    /// The figures step down through the size profiles until the summary fits the room
    /// its scroller has.
    private void Fit(Size room)
    {
        // The key includes the system text scale, so a scale change still refits even when the
        // room has not changed.
        var key = (room.Width, room.Height, PainelContext.System.TextScale);
        if (_fitted == key) return;
        _fitted = key;

        // Profiles are tried largest first, and the loop stops at the first one that fits. If none
        // fits, the last profile stays applied and the scroller scrolls. For example, room height
        // 500 with profile 0 measuring 620 leaves profile 1 in place whatever its height.
        foreach (var profile in Sizes)
        {
            _title.Size = profile.Title;
            _number.NumberSize = profile.NumberSize;
            _number.UnitSize = profile.UnitSize;
            _summary.Spacing = profile.Block;
            // Measuring with unbounded height yields the summary's natural height at this width,
            // which is then compared with the scroller's height.
            _summary.Measure(new(room.Width, double.PositiveInfinity));
            if (_summary.DesiredSize.Height <= room.Height) break;
        }
    }

    // Ledger line: the month it counts from, the lifetime total, and what this run added.
    private sealed class LedgerTotalLine : PainelView
    {
        private readonly LedgerReading _ledger;
        private readonly TextBlock _since = new() { TextTrimming = TextTrimming.CharacterEllipsis };
        private readonly TextBlock _total = new();
        private readonly TextBlock _added = new();

        public LedgerTotalLine(LedgerReading ledger)
        {
            _ledger = ledger;
            // The since text takes the star column and trims with an ellipsis, while the total and
            // added columns size to their text, so a long phrase is cut before the figures are.
            Grid line = new() { ColumnSpacing = 12 };
            line.ColumnDefinitions.Add(new());
            line.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            line.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            Grid.SetColumn(_total, 1);
            Grid.SetColumn(_added, 2);
            line.Children.Add(_since);
            line.Children.Add(_total);
            line.Children.Add(_added);
            Content = line;
            Refresh();
        }

        /// <summary>
        /// Empty when the ledger has no start time, so the since phrase is formatted with an empty
        /// argument. Otherwise the stored time is converted to local time and shown as an
        /// abbreviated month and four-digit year in the current culture.
        /// </summary>
        string Month()
        {
            return _ledger.Since is { } since
                ? since.ToLocalTime().ToString("MMM yyyy", CultureInfo.CurrentCulture)
                : "";
        }

        public override void Refresh()
        {
            // Fonts are set again on every Refresh, together with the brushes below.
            foreach (var label in new[] { _since, _total, _added }) PainelFonts.Set(label, PainelFonts.Mono, 13, trackingEm: 0.1);
            _since.Text = L10n.String("ledger.since %@", Month()).ToUpper(CultureInfo.CurrentCulture);
            _since.Foreground = PainelBrushes.Brush(P.Muted);
            _total.Text = new ByteDisplay(_ledger.Total).Formatted;
            _total.Foreground = PainelBrushes.Brush(P.Accent);
            // Zero or a negative value leaves the text empty, so the auto-width third column
            // collapses.
            _added.Text = _ledger.Added > 0 ? L10n.String("ledger.added %@", new ByteDisplay(_ledger.Added).Formatted) : "";
            _added.Foreground = PainelBrushes.Brush(P.Ok);
        }

        /// <summary>
        /// Screen readers get the phrase without upper-casing as the name and the spoken byte form
        /// of the total as the value.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
            => new PainelPeer(this, "LedgerTotalLine", AutomationControlType.Text,
                name: () => L10n.String("ledger.since %@", Month()),
                value: () => new ByteDisplay(_ledger.Total).Spoken);
    }

    // Ledger milestone: the highest milestone reached, with its own phrase.
    private sealed class MilestoneLine : PainelView
    {
        public MilestoneLine(LedgerReading ledger)
        {
            // Only constructed when at least one milestone has been reached.
            long milestone = ledger.Reached[^1];
            // The last entry of Reached is taken as the milestone reached.
            var column = new StackPanel { Spacing = 6 };
            column.Children.Add(new MonoLabel(
                () => L10n.String("ledger.milestone.reached %@", new ByteDisplay(milestone).Formatted),
                MonoTone.Accent, 12, wraps: true));
            // Integer division by 1e9 selects the phrase. For example, 75,000,000,000 gives 75,
            // which picks phrase.50, and 10,000,000,000 gives 10, which picks phrase.10. Anything
            // under 50 billion, including values below 10 billion, gets phrase.10.
            column.Children.Add(new PainelText(() => L10n.String((milestone / 1_000_000_000) switch
            {
                < 50 => "ledger.milestone.phrase.10",
                < 100 => "ledger.milestone.phrase.50",
                < 500 => "ledger.milestone.phrase.100",
                < 1000 => "ledger.milestone.phrase.500",
                _ => "ledger.milestone.phrase.1000"
            }), 20, MonoTone.Text, PainelFonts.Doto, wraps: true));
            Content = column;
        }

        /// <summary>
        /// Nothing is rebuilt here; both children were given closures for their text.
        /// </summary>
        public override void Refresh() { }
    }

    /// <summary>
    /// Bordered card that scrolls its own content: a heading, one row per outcome line plus a time
    /// row, and the failure list when there are failures.
    /// </summary>
    private sealed class ReportCard : PainelView
    {
        private readonly CleanupOutcome _outcome;
        private readonly Border _face = new()
        {
            BorderThickness = new(1),
            CornerRadius = new(18)
        };
        private readonly StackPanel _column = new() { Spacing = 12, Margin = new(28, 26, 28, 26) };
        private readonly StackPanel _lines = new() { Spacing = 12 };
        private readonly Border _failuresBox = new()
        {
            BorderThickness = new(0, 1, 0, 0),
            Padding = new(0, 10, 0, 0),
            Margin = new(0, 4, 0, 0)
        };

        public ReportCard(CleanupOutcome outcome)
        {
            _outcome = outcome;

            var heading = new MonoLabel(() => L10n.Painel("success.report"), MonoTone.Muted, wraps: true) { Margin = new(0, 0, 0, 6) };
            _column.Children.Add(heading);
            _column.Children.Add(_lines);

            // The failure section is added only for a non-null list with at least one entry, so a
            // clean run shows no divider or toggle.
            if (outcome.Failures is { Count: > 0 } failures)
            {
                _failuresBox.Child = new FailureList(failures);
                _column.Children.Add(_failuresBox);
            }

            // The card scrolls on its own.
            ScrollViewer scroller = new() { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _column };
            PainelFocus.ScrollsWithKeyboard(scroller);
            _face.Child = scroller;
            Content = _face;
            Refresh();
        }

        /// <summary>
        /// Rows are cleared and rebuilt on each call, so palette and language changes reach every
        /// row. The time row is always last and has no status.
        /// </summary>
        public override void Refresh()
        {
            _face.Background = PainelBrushes.Brush(P.Panel);
            _face.BorderBrush = PainelBrushes.Brush(P.Border);
            _failuresBox.BorderBrush = PainelBrushes.Brush(P.Border);

            _lines.Children.Clear();
            foreach (var line in _outcome.Lines)
            {
                // Every listed line is marked with the OK status.
                _lines.Children.Add(Line(line.Title, new ByteDisplay(line.Bytes).Formatted, L10n.Painel("success.report.ok")));
            }
            _lines.Children.Add(Line(L10n.Painel("success.report.time"), CleanupText.Duration(_outcome.Duration), null));
        }

        /// <summary>
        /// Four columns: a marker, the title in a star column that wraps, the size, and the status.
        /// A null status leaves the fourth column empty. The spoken value is the size alone or the
        /// size and status joined by a comma.
        /// </summary>
        private SpokenRow Line(string title, string size, string? status)
        {
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new());
            row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            // Each call creates the block, styles it, places it in the given column and adds it to
            // the row.
            TextBlock Make(string text, int column, Windows.UI.Color ink)
            {
                var block = new TextBlock { Text = text, Foreground = PainelBrushes.Brush(ink) };
                PainelFonts.Set(block, PainelFonts.Mono, 13);
                Grid.SetColumn(block, column);
                row.Children.Add(block);
                return block;
            }
            Make("›", 0, P.Faint);
            Make(title.ToUpper(CultureInfo.CurrentCulture), 1, P.Text).TextWrapping = TextWrapping.Wrap;
            Make(size, 2, P.Muted);
            if (status is not null) Make(status.ToUpper(CultureInfo.CurrentCulture), 3, P.Ok);
            return SpokenRow.Make(row, () => title, AutomationControlType.Text,
                value: () => status is null ? size : size + ", " + status);
        }
    }

    private sealed class FailureList : PainelView
    {
        private readonly IReadOnlyList<RemovalFailure> _failures;
        private readonly Toggle _toggle;
        private readonly Border _box = new() { Padding = new(14, 12, 14, 12), CornerRadius = new(10) };
        private readonly StackPanel _items = new() { Spacing = 8 };

        public FailureList(IReadOnlyList<RemovalFailure> failures)
        {
            _failures = failures;
            // The toggle's callback refreshes this list, which reads the toggle's new IsOpen.
            _toggle = new(failures.Count, () => Refresh());
            _box.Child = _items;
            StackPanel column = new() { Spacing = 10 };
            column.Children.Add(_toggle);
            column.Children.Add(_box);
            Content = column;
            Refresh();
        }

        public override void Refresh()
        {
            // When closed, the box collapses, but the items are still rebuilt so they are current
            // when it opens.
            _box.Visibility = _toggle.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            _box.Background = PainelBrushes.Brush(P.Bg);
            _items.Children.Clear();
            foreach (var failure in _failures)
            {
                // Paths use MiddleTrimmedText; the reason below wraps instead.
                MiddleTrimmedText path = new();
                PainelFonts.Set(path.Inner, PainelFonts.Mono, 12);
                path.Inner.Foreground = PainelBrushes.Brush(P.Text);
                path.Text = failure.Path;
                TextBlock reason = new()
                {
                    Text = failure.Reason.ToUpper(CultureInfo.CurrentCulture),
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = PainelBrushes.Brush(P.Faint)
                };
                PainelFonts.Set(reason, PainelFonts.Mono, 12);
                var row = new StackPanel { Spacing = 3 };
                row.Children.Add(path);
                row.Children.Add(reason);
                _items.Children.Add(SpokenRow.Make(row, () => failure.Path, AutomationControlType.Text,
                    value: () => failure.Reason));
            }
        }

        // A disclosure rather than a fixed list: the failures stay on hand and collapse
        // when the user has seen enough.
        private sealed class Toggle : Pressable
        {
            /// <summary>
            /// Starts open, so failures are listed when the card first appears.
            /// </summary>
            public bool IsOpen { get; private set; } = true;

            private readonly int _count;
            private readonly Action _changed;
            private readonly TextBlock _mark = PainelA11y.Decoration(new TextBlock { Text = "!" });
            private readonly TextBlock _text = PainelA11y.Decoration(new TextBlock { TextWrapping = TextWrapping.Wrap });
            private readonly Microsoft.UI.Xaml.Shapes.Path _chevron = PainelIcons.Make(PainelIcon.ChevronDown, 11, 1.6);
            private readonly RotateTransform _turn = new();

            public Toggle(int count, Action changed) : base(activates: true)
            {
                _count = count;
                _changed = changed;
                // A transparent brush, unlike no brush, makes the whole grid hit-testable,
                // including the gaps between columns.
                Grid grid = new() { ColumnSpacing = 10, Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Transparent) };
                grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new());
                grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
                grid.Children.Add(_mark);
                Grid.SetColumn(_text, 1);
                grid.Children.Add(_text);
                Grid.SetColumn(_chevron, 2);
                // Rotating around the centre turns the chevron in place.
                _chevron.RenderTransformOrigin = new Point(0.5, 0.5);
                _chevron.RenderTransform = _turn;
                grid.Children.Add(_chevron);
                Content = grid;
                Refresh();
            }

            /// <summary>
            /// Order matters here. IsOpen flips first, then the toggle redraws, then the list
            /// refreshes from the new state, and finally a screen reader is told the new state when
            /// the peer is a PainelPeer.
            /// </summary>
            protected override void Activate()
            {
                IsOpen = !IsOpen;
                Refresh();
                _changed();
                (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ValueChanged("", State());
            }

            private string State() => L10n.Painel(IsOpen ? "success.failures.expanded" : "success.failures.collapsed");
            private string Title() => L10n.Painel("success.failures %lld", _count);

            public override void Refresh()
            {
                foreach (var block in new TextBlock[] { _mark, _text })
                {
                    PainelFonts.Set(block, PainelFonts.Mono, 13);
                    block.Foreground = PainelBrushes.Brush(P.Accent);
                }
                _text.Text = Title().ToUpper(CultureInfo.CurrentCulture);
                _chevron.Stroke = PainelBrushes.Brush(P.Accent);
                // The chevron points down when open and turns a quarter left when closed.
                _turn.Angle = IsOpen ? 0 : -90;
                RefreshFocus(4);
            }

            /// <summary>
            /// Invoking the button through automation runs the same Activate path as a press.
            /// </summary>
            protected override AutomationPeer OnCreateAutomationPeer()
                => new PainelPeer(this, "Toggle", AutomationControlType.Button, name: Title, value: State)
                {
                    Invoke = Activate
                };
        }
    }
}
