/*
 * Builds the Recycle Bin results view. The left column holds the total size and a scrollable list
 * of binned items. The right column holds per-drive totals, a warning card and a hold-to-confirm
 * key that calls the channel's Empty. The constructor lays out the controls once and keeps the
 * parts that change in fields. Rebuild then fills the rows from the channel's Items and Drives and
 * refreshes the size figure, list header and key. Rows past MostRowsShown fold into one summary
 * line, and each meter is an item's size relative to the largest item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QuasaLor.App.Shell;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Cleaning;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Thickness = Microsoft.UI.Xaml.Thickness;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;

namespace QuasaLor.App.Channels;

/// <summary>
/// The Recycle Bin channel's results: what the bin holds now, listed so the user sees what
/// <c>Empty()</c> is about to delete.
///
/// Built once; <see cref="Rebuild"/> fills the rows and writes each figure back.
/// </summary>
internal sealed class TrashResults : PainelView
{
    /// <summary>How many rows are laid out up front; the rest fold into <see cref="RestLine"/>.</summary>
    private const int MostRowsShown = 100;

    /// <summary>
    /// Source of items, totals, drives and the Empty and Rescan actions; the labels read it lazily
    /// through lambdas, so they show current values only when refreshed.
    /// </summary>
    private readonly TrashChannel _channel;
    /// <summary>
    /// Reads TotalBytes through a lambda, so the figure changes only when Rebuild calls its
    /// Refresh.
    /// </summary>
    private readonly LedNumber _size;
    private readonly MonoLabel _listHeader;
    /// <summary>
    /// Kept so Rebuild can disable it when the bin holds nothing.
    /// </summary>
    private readonly HoldToConfirmButton _key;
    /// <summary>
    /// Action column given a base width of 360 and placed in the layout's auto-sized second column.
    /// </summary>
    private readonly ScaledWidth _side;
    /// <summary>
    /// Item lines; Rebuild clears and refills this on every call.
    /// </summary>
    private readonly StackPanel _rows = new();
    /// <summary>
    /// One DriveLine per drive; also cleared and refilled by Rebuild.
    /// </summary>
    private readonly StackPanel _bins = new() { Spacing = 12 };

    public TrashResults(TrashChannel channel)
    {
        _channel = channel;
        _size = LedNumber.Bytes(() => channel.TotalBytes, 120, 40, null, null, () => L10n.String("trash.size"));
        _listHeader = new MonoLabel(() => L10n.String("trash.list.header %lld", channel.Items.Count),
            size: 11, trackingEm: .16, heading: true);
        // ConfirmMessage is passed as a method, so the count and size are read when the
        // confirmation opens, not when the view is built.
        _key = new HoldToConfirmButton(() => L10n.String("trash.empty.key"),
            () => channel.Empty(), () => L10n.String("trash.empty.confirm.title"), ConfirmMessage,
            KeySize.Large, caption: () => L10n.String("trash.empty.hold")) { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        // Set once as a fixed string, unlike the visible captions, which are lambdas re-read on
        // refresh.
        AutomationProperties.SetName(_key, L10n.String("trash.empty.action"));

        // The size card sits in the auto row 0 and the list in the star row 1, so the list takes
        // the remaining height and scrolls.
        Grid infoSide = new() { RowSpacing = 14 };
        infoSide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        infoSide.RowDefinitions.Add(new RowDefinition());
        FrameworkElement list = ListPanel();
        Grid.SetRow(list, 1);
        infoSide.Children.Add(SizePanel());
        infoSide.Children.Add(list);

        Grid actionSide = new() { RowSpacing = 14 };
        // Rows are bins (auto), warnings (auto), an empty star spacer that pushes the key down,
        // and the key (auto) at the bottom.
        foreach (GridLength row in new[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto })
            actionSide.RowDefinitions.Add(new RowDefinition { Height = row });
        FrameworkElement warnings = WarningPanel();
        ScaledHeight key = new(_key, 200);
        Grid.SetRow(warnings, 1);
        Grid.SetRow(key, 3);
        actionSide.Children.Add(BinsPanel());
        actionSide.Children.Add(warnings);
        actionSide.Children.Add(key);
        _side = new ScaledWidth(FillOrScroll.Make(actionSide), 360);

        Grid layout = new() { ColumnSpacing = 14 };
        layout.ColumnDefinitions.Add(new ColumnDefinition());
        // The star first column takes whatever width the auto-sized action column leaves.
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(_side, 1);
        layout.Children.Add(infoSide);
        layout.Children.Add(_side);
        Content = layout;

        // Handled is set before Rescan so the key press stops here; Hidden placement keeps the
        // shortcut out of tooltips.
        KeyboardAccelerator rescan = new() { Key = Windows.System.VirtualKey.R, Modifiers = Windows.System.VirtualKeyModifiers.Control };
        rescan.Invoked += (_, args) => { args.Handled = true; channel.Rescan(); };
        KeyboardAccelerators.Add(rescan);
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>
    /// Combines the localized item count and the formatted byte total; both are read from the
    /// channel at call time.
    /// </summary>
    private string ConfirmMessage() => L10n.String(
        "trash.empty.confirm.message", L10n.String("trash.items %lld", _channel.Items.Count), new ByteDisplay(_channel.TotalBytes).Formatted);

    private FrameworkElement SizePanel()
    {
        Grid headline = new();
        headline.ColumnDefinitions.Add(new ColumnDefinition());
        headline.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        PainelButton rescan = new(() => L10n.Painel("phase.rescan"), _channel.Rescan, icon: PainelIcon.Rescan);
        Grid.SetColumn(rescan, 1);
        headline.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Trash), size: 12, trackingEm: .16, heading: true));
        headline.Children.Add(rescan);
        return new PanelCard(new StackPanel
        {
            Spacing = 14,
            Children = { headline, _size, new PainelText(() => L10n.String("trash.size.caption"), 15) },
        }, padding: new Thickness(30, 26, 30, 26));
    }

    private FrameworkElement ListPanel()
    {
        // Horizontal scrolling is off so rows are held to the card's width. The viewer itself is
        // not a tab stop, so focus moves straight to the rows.
        ScrollViewer scroll = new() { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _rows };
        PainelFocus.ScrollsWithKeyboard(scroll);
        AutomationProperties.SetName(_rows, L10n.String("trash.list"));
        Grid rows = new() { RowSpacing = 8 };
        rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        rows.RowDefinitions.Add(new RowDefinition());
        // The horizontal margin of 6 matches LineGrid's horizontal padding, so the header lines up
        // with the row text.
        _listHeader.Margin = new Thickness(6, 8, 6, 0);
        Grid.SetRow(scroll, 1);
        rows.Children.Add(_listHeader);
        rows.Children.Add(scroll);
        return new PanelCard(rows, padding: new Thickness(16, 12, 16, 12));
    }

    private FrameworkElement BinsPanel() => new PanelCard(new StackPanel
    {
        Spacing = 12,
        Children = { new MonoLabel(() => L10n.String("trash.bins"), size: 11, trackingEm: .16, heading: true), _bins },
    }, padding: new Thickness(20));

    private FrameworkElement WarningPanel()
    {
        // The title and body are marked Silent because SpokenRow speaks the whole card once, with
        // the title as its name and the body as its value.
        StackPanel heading = new() { Orientation = Orientation.Horizontal, Spacing = 10,
            Children = { new AccentDot(), new MonoLabel(() => L10n.String("trash.warning.title"), tone: MonoTone.Warn, size: 11, trackingEm: .16) .Silent() },
        };
        StackPanel body = new() { Spacing = 10, Children = { heading } };
        body.Children.Add(new PainelText(() => L10n.String("trash.warning.body"), 14) .Silent());
        return SpokenRow.Make(new PanelCard(body, padding: new Thickness(20)),
            () => L10n.String("trash.warning.title"), AutomationControlType.Text, () => L10n.String("trash.warning.body"));
    }

    /// <summary>
    /// Call after the channel's Items or Drives change; nothing else here refills the rows.
    /// </summary>
    public void Rebuild()
    {
        _rows.Children.Clear();
        IReadOnlyList<RecycleBinItem> items = _channel.Items;
        // DefaultIfEmpty(0) keeps Max from throwing on an empty bin, and the floor of 1 prevents
        // division by zero. With sizes 400 and 100, max is 400 and the fractions are 1.0 and 0.25.
        long max = Math.Max(items.Select(item => item.Size).DefaultIfEmpty(0).Max(), 1);
        // Only the first 100 items, in the channel's order, get their own line.
        foreach (RecycleBinItem item in items.Take(MostRowsShown))
            _rows.Children.Add(new ItemLine(item, item.Size / (double)max));
        // With 130 items there are 100 rows plus one RestLine for the other 30. Its meter uses
        // rest[0], the first leftover item, against max, not the leftovers' sum.
        List<RecycleBinItem> rest = items.Skip(MostRowsShown).ToList();
        if (rest.Count > 0)
            _rows.Children.Add(new RestLine(rest.Count, rest.Sum(item => item.Size), rest[0].Size / (double)max));
        _bins.Children.Clear();
        foreach (string drive in _channel.Drives)
            _bins.Children.Add(new DriveLine(_channel.DriveTitle(drive), _channel.BytesOn(drive)));
        // These labels read the channel through lambdas, so they must be refreshed after the new
        // data is in place.
        _size.Refresh();
        _listHeader.Refresh();
        // The key is disabled on an empty bin and then refreshed so its look matches the new
        // state.
        _key.IsEnabled = items.Count > 0;
        _key.Refresh();
    }

    /// <summary>
    /// Left empty; every visible update goes through Rebuild.
    /// </summary>
    public override void Refresh() { }

    /// <summary>
    /// Three columns (name star, meter auto, size auto); ItemLine and RestLine share it, so their
    /// meters and sizes align.
    /// </summary>
    private sealed class LineGrid : Grid
    {
        public LineGrid()
        {
            ColumnSpacing = 16;
            ColumnDefinitions.Add(new ColumnDefinition());
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Padding = new Thickness(6, 11, 6, 11);
        }

        public void Fill(UIElement name, FrameworkElement meter, FrameworkElement size)
        {
            meter.VerticalAlignment = size.VerticalAlignment = VerticalAlignment.Center;
            // Right-aligns the figure inside its ScaledWidth box so byte values share a right edge
            // across rows.
            if (size is ScaledWidth box && box.Content is FrameworkElement figure) figure.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(meter, 1);
            Grid.SetColumn(size, 2);
            Children.Add(name);
            Children.Add(meter);
            Children.Add(size);
        }
    }

    private sealed class ItemLine : Pressable
    {
        private readonly RecycleBinItem _item;
        private readonly LedMeter _meter;
        private readonly LineGrid _grid = new();
        private readonly MiddleTrimmedText _name = new();
        private readonly MiddleTrimmedText _detail = new();
        private readonly ScaledWidth _meterBox, _sizeBox;
        private readonly Border _divider = new() { Height = 1, VerticalAlignment = VerticalAlignment.Top };

        public ItemLine(RecycleBinItem item, double fraction) : base(false)
        {
            _item = item;
            // GetFileName returns an empty string for a path ending in a separator, such as a
            // drive root; the full path is shown then.
            string name = System.IO.Path.GetFileName(item.OriginalPath);
            _name.Text = name.Length > 0 ? name : item.OriginalPath;
            // The date comes first, then the original folder. A null folder name concatenates as
            // empty.
            _detail.Text = When(item.DeletedAt) + " · " + System.IO.Path.GetDirectoryName(item.OriginalPath);
            StackPanel text = new() { Spacing = 2, VerticalAlignment = VerticalAlignment.Center, Children = { _name, _detail } };
            // The fraction is floored at 1/16, so an item at 0.01 of max draws at 0.0625 and never
            // vanishes.
            _meter = new LedMeter(Math.Max(fraction, 1 / 16.0), 16, GetName, null, MeterTint.Accent);
            _meterBox = new ScaledWidth(_meter.Decoration(), 130);
            _sizeBox = new ScaledWidth(LedNumber.Bytes(() => item.Size, 20, 14, () => P.Text).Decoration(), 110);
            _grid.Fill(text, _meterBox, _sizeBox);
            Grid host = new() { Background = PainelBrushes.Brush(Colors.Transparent) };
            host.Children.Add(_grid);
            host.Children.Add(_divider.Decoration());
            Content = host;
            // Only Enter and Space activate and are marked handled; other keys pass through.
            KeyDown += (_, e) =>
            {
                if (e.Key is not (Windows.System.VirtualKey.Enter or Windows.System.VirtualKey.Space)) return;
                e.Handled = true;
                Activate();
            };
            DoubleTapped += (_, _) => Activate();
            Refresh();
        }

        /// <summary>"Today" or the short local date — when the file left its folder.</summary>
        private static string When(DateTime date) => date.ToLocalTime().Date == DateTime.Today
            ? L10n.String("trash.when.today")
            : date.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);

        /// <summary>
        /// Reveals the item's Stored location, not its OriginalPath.
        /// </summary>
        protected override void Activate() => PainelShell.Reveal(_item.Stored);

        public override void Refresh()
        {
            PainelFonts.Set(_name.Inner, PainelFonts.Inter, 14, FontWeights.Medium);
            _name.Inner.Foreground = PainelBrushes.Brush(P.Text);
            PainelFonts.Set(_detail.Inner, PainelFonts.Mono, 11);
            _detail.Inner.Foreground = PainelBrushes.Brush(P.Faint);
            _divider.Background = PainelBrushes.Brush(P.Divider);
            // The raised background reflects Hovered as it is when Refresh runs.
            _grid.Background = PainelBrushes.Brush(Hovered ? P.Raised : Colors.Transparent);
            ToolTipService.SetToolTip(this, L10n.Painel("item.reveal"));
            RefreshFocus(8);
        }

        /// <summary>
        /// Screen readers get a button named by the file name, with the spoken size and date as its
        /// value. Invoke calls the same Activate as a keypress or double tap.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "ItemLine", AutomationControlType.Button, GetName, GetValue) { Invoke = Activate };
        private string GetName() => _name.Text;
        private string GetValue() => new ByteDisplay(_item.Size).Spoken + ", " + When(_item.DeletedAt);
    }

    /// <summary>
    /// A summary of the items past the first 100. It is not focusable, and its text is Silent
    /// because SpokenRow supplies the name and value.
    /// </summary>
    private sealed class RestLine : UserControl
    {
        public RestLine(int count, long bytes, double fraction)
        {
            PainelText name = new(() => L10n.String("trash.list.rest %lld", count), 14) { VerticalAlignment = VerticalAlignment.Center };
            name.Silent();
            // The muted tint sets the summary meter apart from the accent-tinted item meters.
            LedMeter meter = new(Math.Max(fraction, 1 / 16.0), 16, () => L10n.String("trash.list.rest %lld", count), null, MeterTint.Muted);
            LineGrid grid = new();
            grid.Fill(name, new ScaledWidth(meter.Decoration(), 130), new ScaledWidth(LedNumber.Bytes(() => bytes, 20, 14).Decoration(), 110));
            IsTabStop = false;
            Content = SpokenRow.Make(grid, () => L10n.String("trash.list.rest %lld", count), AutomationControlType.Text,
                () => new ByteDisplay(bytes).Spoken);
        }
    }

    /// <summary>
    /// A drive's title and bin size, toned Warn when the bin holds bytes and Faint when it holds
    /// zero.
    /// </summary>
    private sealed class DriveLine : UserControl
    {
        public DriveLine(string title, long bytes)
        {
            Grid line = new() { ColumnSpacing = 12 };
            line.ColumnDefinitions.Add(new ColumnDefinition());
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            PainelText letter = new(() => title, 14, bytes > 0 ? MonoTone.Warn : MonoTone.Faint);
            letter.Silent();
            PainelText figures = new(() => new ByteDisplay(bytes).Formatted, 13, bytes > 0 ? MonoTone.Warn : MonoTone.Faint, PainelFonts.Mono);
            figures.Silent();
            Grid.SetColumn(figures, 1);
            line.Children.Add(letter);
            line.Children.Add(figures);
            IsTabStop = false;
            Content = SpokenRow.Make(line, () => title, AutomationControlType.Text,
                () => new ByteDisplay(bytes).Spoken);
        }
    }

    /// <summary>
    /// A small ellipse whose fill comes from the palette's accent in Refresh.
    /// </summary>
    private sealed class AccentDot : PainelView
    {
        private readonly Ellipse _dot = new() { Width = 10, Height = 10, VerticalAlignment = VerticalAlignment.Center };
        public AccentDot()
        {
            Content = _dot.Decoration();
            IsTabStop = false;
            Refresh();
        }
        public override void Refresh() => _dot.Fill = PainelBrushes.Brush(P.Accent);
    }
}
