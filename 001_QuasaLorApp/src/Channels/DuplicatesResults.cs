/*
 * Builds the duplicates results view: a header card with the reclaimable total, a detail line and
 * a kind filter, then a scrolling list where each duplicate group is followed by one row per copy,
 * then an action bar with the selection summary and a remove button. All data is read from the
 * DuplicatesChannel, and filter changes, selection toggles, rescans and the clean request are
 * handed back to it. Rebuild recreates every row from the channel's visible groups and ends by
 * calling SelectionChanged, which pulls the check state of each copy row from the channel and
 * updates the bar. Copy rows move focus with the arrow keys, preview with Ctrl+Y, and present
 * themselves to automation as checkboxes, except the keeper row, which can't be selected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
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
using Microsoft.UI.Xaml.Media;
using Windows.System;
using HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment;
using UIElement = Microsoft.UI.Xaml.UIElement;
using VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment;

namespace QuasaLor.App.Channels;

sealed class DuplicatesResults : PainelView
{
    /// <summary>
    /// Caps the groups Rebuild adds. Past it a single faint line carries the count left out; 350
    /// visible groups give 300 groups plus a line with 50.
    /// </summary>
    const int MostGroupsShown = 300;
    /// <summary>
    /// Widths in layout units, passed through PainelContext.Metric before being compared with an
    /// element's ActualWidth.
    /// </summary>
    const double RemoveFitsBytes = 440, TextFitsBeside = 340, BarFitsSelection = 620;
    /// <summary>
    /// Order matches the filter's segment indices: index 0 is null, meaning every kind. The
    /// SelectionChanged handler maps an index back through this array, and Rebuild maps the
    /// channel's kind to an index with Array.IndexOf.
    /// </summary>
    static readonly DuplicateKind?[] Kinds = { null, DuplicateKind.Photo, DuplicateKind.Video, DuplicateKind.Document, DuplicateKind.Installer, DuplicateKind.Other };

    readonly DuplicatesChannel _channel;
    readonly LedNumber _total;
    readonly PainelText _detail, _selected;
    readonly SegmentedPicker _filter;
    /// <summary>
    /// Tab enters the list only once; moving between copy rows is done with Up and Down in
    /// CopyRow.Move.
    /// </summary>
    readonly StackPanel _rows = new() { TabFocusNavigation = Microsoft.UI.Xaml.Input.KeyboardNavigationMode.Once };
    readonly ScrollViewer _scroller;
    readonly FrameworkElement _nothing;
    readonly PainelButton _remove;
    readonly PainelText _clonesBody;
    /// <summary>
    /// Public and not placed in this view's root, so the host decides where it goes; it stays
    /// collapsed until Rebuild sees a clone count above zero.
    /// </summary>
    public FrameworkElement ClonesNote { get; }

    public DuplicatesResults(DuplicatesChannel channel)
    {
        _channel = channel;
        // The lambda is read again on every Refresh, so the total follows the current filter kind
        // once Rebuild refreshes it.
        _total = LedNumber.Bytes(() => channel.Reclaimable(channel.Kind), 72, 28, label: () => L10n.String("duplicates.found"));
        _detail = new(() => L10n.String("duplicates.found.detail %lld", channel.Visible.Count), 16, MonoTone.Muted, weight: FontWeights.SemiBold);
        _selected = new(SelectedText, 20, MonoTone.Muted, weight: FontWeights.SemiBold);
        // Each segment shows the kind title with that kind's reclaimable bytes, in a formatted
        // form on screen and a spoken form for automation; the picker starts at index 0.
        _filter = new SegmentedPicker(
            () => L10n.String("duplicates.filter"),
            Kinds.Select(kind => new SegmentOption(() => $"{KindTitle(kind)} {new ByteDisplay(channel.Reclaimable(kind)).Formatted}", () => $"{KindTitle(kind)}, {new ByteDisplay(channel.Reclaimable(kind)).Spoken}")).ToList(), 0);
        _filter.SelectionChanged += index => channel.FilterChanged(Kinds[index]);
        // RemoveTitle depends on this button's own width, so the title is recomputed when its size
        // changes.
        _remove = new PainelButton(RemoveTitle, channel.AskToClean, KeyKind.Accent, KeySize.Regular, null, true)
        {
            Spoken = () => L10n.String("duplicates.remove") + ", " + SelectedText(),
            HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch,
        };
        _remove.SizeChanged += (_, _) => _remove.Refresh();
        // Horizontal scrolling is off, so rows are laid out to the viewport width instead of
        // scrolling sideways.
        _scroller = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _rows };
        _nothing = Nothing();
        _clonesBody = new PainelText(() => L10n.String("duplicates.clones.body %lld", channel.CloneCount), 13, MonoTone.Muted);
        ClonesNote = new PanelCard(new StackPanel { Spacing = 8,
            Children = { new MonoLabel(() => L10n.String("duplicates.clones"), MonoTone.Muted, 11, heading: true), _clonesBody },
        }, radius: 18, padding: new(20, 14, 20, 14)) { Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };

        // Three rows: header at natural height, the list card taking all remaining height, the
        // action bar at natural height.
        var root = new Grid { RowSpacing = 14 };
        root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        root.RowDefinitions.Add(new());
        root.RowDefinitions.Add(new() { Height = GridLength.Auto });
        var list = ListCard();
        var bar = ActionBar();
        Grid.SetRow(list, 1);
        Grid.SetRow(bar, 2);
        root.Children.Add(Header());
        root.Children.Add(list);
        root.Children.Add(bar);
        Content = root;
        // Ctrl+R starts a rescan while focus is anywhere in this view; Handled stops the key going
        // further, and hidden placement keeps the shortcut out of tooltips.
        var accelerator = new KeyboardAccelerator { Key = VirtualKey.R, Modifiers = VirtualKeyModifiers.Control };
        accelerator.Invoked += (_, args) => { args.Handled = true; channel.StartScan(); };
        KeyboardAccelerators.Add(accelerator);
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    /// <summary>
    /// A null kind, or a kind whose title comes back null, both show the "all" label.
    /// </summary>
    static string KindTitle(DuplicateKind? kind) => (kind is { } value ? DuplicateKindTitles.Title(value) : null) ?? L10n.String("duplicates.kind.all");

    FrameworkElement Header()
    {
        var caption = new Grid();
        caption.ColumnDefinitions.Add(new());
        caption.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        var rescan = new PainelButton(() => L10n.String("duplicates.rescan"), _channel.StartScan, icon: PainelIcon.Rescan, size: KeySize.Regular);
        Grid.SetColumn(rescan, 1);
        caption.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Duplicates), MonoTone.Faint, 12, heading: true));
        caption.Children.Add(rescan);

        var texts = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center,
            Children = { _detail, new PainelText(() => L10n.String("duplicates.found.note"), 13, MonoTone.Faint) },
        };
        var line = new Grid { ColumnSpacing = 24 };
        line.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        line.ColumnDefinitions.Add(new());
        var total = new ScaledWidth(_total, 280);
        line.RowDefinitions.Add(new() { Height = GridLength.Auto });
        line.RowDefinitions.Add(new() { Height = GridLength.Auto });
        line.Children.Add(total);
        line.Children.Add(texts);
        void Place()
        {
            var stacked = line.ActualWidth < PainelContext.Metric(BarFitsSelection);
            Grid.SetColumn(texts, stacked ? 0 : 1);
            Grid.SetRow(texts, stacked ? 1 : 0);
            Grid.SetColumnSpan(texts, stacked ? 2 : 1);
            line.RowSpacing = stacked ? 6 : 0;
        }
        line.SizeChanged += (_, _) => Place();
        // Runs once now so the first layout is already right, and again on each size change.
        Place();
        var rows = new StackPanel { Spacing = 10, Children = { caption, line } };
        // The filter sits in a sideways scroller with a hidden bar, so a segment list wider than
        // the card scrolls instead of being clipped.
        rows.Children.Add(new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden, VerticalScrollMode = ScrollMode.Disabled, Content = _filter });
        return new PanelCard(rows, radius: 18, padding: new(24, 16, 24, 16));
    }

    FrameworkElement Nothing() => new StackPanel
    {
        Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
        Visibility = Microsoft.UI.Xaml.Visibility.Collapsed,
        Children =
        {
            new PainelText(() => L10n.String("duplicates.filtered.empty"), 16, MonoTone.Muted, weight: FontWeights.SemiBold, centered: true),
            new PainelText(() => L10n.String("duplicates.filtered.empty.hint"), 13, MonoTone.Faint, centered: true),
        },
    };

    /// <summary>
    /// Scroller and empty-state panel share one grid cell; Rebuild makes exactly one of them
    /// visible.
    /// </summary>
    FrameworkElement ListCard()
    {
        var stack = new Grid();
        stack.Children.Add(_scroller);
        stack.Children.Add(_nothing);
        return new PanelCard(stack, radius: 18, padding: new(14, 8, 14, 8));
    }

    FrameworkElement ActionBar()
    {
        var caption = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
        caption.Children.Add(new MonoLabel(() => L10n.String("duplicates.selected"), MonoTone.Faint, 11, heading: false).Silent());
        caption.Children.Add(_selected);
        // The visible caption is silenced and the whole block is exposed as one text element named
        // "selected" with SelectedText as its value, so it is read once.
        var title = new ScaledWidth(SpokenRow.Make(caption, () => L10n.String("duplicates.selected"),
            AutomationControlType.Text, SelectedText), 220);

        var bar = new PanelCard(title, radius: 18, padding: new(22, 10, 22, 10));
        var content = new Grid { ColumnSpacing = 14 };
        content.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new());
        Grid.SetColumn(_remove, 1);
        content.Children.Add(bar);
        content.Children.Add(_remove);
        // Below the BarFitsSelection metric the caption's base width drops from 220 to 130,
        // leaving more room for the remove button in the star column.
        content.SizeChanged += (_, _) => title.Base = content.ActualWidth < PainelContext.Metric(BarFitsSelection) ? 130 : 220;
        return new ScaledHeight(content, 84);
    }

    /// <summary>
    /// Shared by the selection caption, the remove button's spoken text and the automation value:
    /// item count plus the summed size from CleanupItems.TotalSize.
    /// </summary>
    string SelectedText()
    {
        var items = _channel.SelectedItems;
        return L10n.String("duplicates.selected.detail %lld %@", items.Count, new ByteDisplay(CleanupItems.TotalSize(items)).Formatted);
    }

    string RemoveTitle()
    {
        var items = _channel.SelectedItems;
        // The byte total is added only when something is selected and the button is at least as
        // wide as the RemoveFitsBytes metric. The `_remove is { }` test covers a call made before
        // the field is assigned.
        return items.Count > 0 && _remove is { } && _remove.ActualWidth >= PainelContext.Metric(RemoveFitsBytes)
            ? $"{L10n.String("duplicates.remove")}  {new ByteDisplay(CleanupItems.TotalSize(items)).Formatted}"
            : L10n.String("duplicates.remove");
    }

    /// <summary>
    /// Every call discards all rows and builds new ones, so rows hold no state of their own beyond
    /// what they read from the channel.
    /// </summary>
    public void Rebuild()
    {
        _rows.Children.Clear();
        var groups = _channel.Visible;
        foreach (var group in groups.Take(MostGroupsShown))
        {
            _rows.Children.Add(new GroupHeader(group));
            foreach (var file in group.Files) _rows.Children.Add(new CopyRow(_channel, group, file));
        }
        // The overflow line reuses the "windows.junk.more" string with the number of groups not
        // shown.
        if (groups.Count > MostGroupsShown)
            _rows.Children.Add(new PainelText(() => L10n.String("windows.junk.more %lld", groups.Count - MostGroupsShown), 13, MonoTone.Faint)
                { Margin = new(12, 6, 0, 10) });
        _scroller.Visibility = groups.Count > 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        _nothing.Visibility = groups.Count > 0 ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
        // Jumps back to the top without animation, since the old scroll offset belongs to rows
        // that no longer exist.
        _scroller.ChangeView(null, 0, null, disableAnimation: true);
        AutomationProperties.SetName(_rows, L10n.String("duplicates.groups %lld", groups.Count));

        // Moves the picker to the segment matching the channel's current kind, then refreshes the
        // segment labels because the reclaimable sizes may have changed.
        _filter.Show(Array.IndexOf(Kinds, _channel.Kind));
        _filter.Refresh();
        _total.Refresh();
        _detail.Refresh();
        _clonesBody.Refresh();
        ClonesNote.Visibility = _channel.CloneCount > 0 ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        // Called last so the new rows, the caption and the remove button all reflect the current
        // selection.
        SelectionChanged();
    }

    /// <summary>
    /// Each copy row rereads its check from the channel. The remove button is enabled only when at
    /// least one item is selected.
    /// </summary>
    public void SelectionChanged()
    {
        foreach (var row in _rows.Children.OfType<CopyRow>()) row.SelectionMoved();
        _selected.Refresh();
        _remove.Refresh();
        _remove.IsEnabled = _channel.SelectedItems.Count > 0;
    }

    /// <summary>
    /// Left empty; updates come through Rebuild and SelectionChanged.
    /// </summary>
    public override void Refresh() { }

    /// <summary>
    /// Group headers are not tab stops; their visible parts are silenced and the row is spoken as
    /// one level-2 heading with the file count and spoken size, so screen readers can jump between
    /// groups.
    /// </summary>
    sealed class GroupHeader : UserControl
    {
        public GroupHeader(DuplicateGroup group)
        {
            // The badge is the name's extension without its dot, upper-cased and cut to four
            // characters: "clip.jpeg" gives "JPEG", "notes.markdown" gives "MARK", and a name
            // without an extension gives an empty badge.
            var extension = Path.GetExtension(group.Name).TrimStart('.').ToUpper(CultureInfo.CurrentCulture);
            var badge = new PainelText(() => extension.Length > 4 ? extension[..4] : extension, 10, MonoTone.Faint,
                PainelFonts.Mono, null, false).Silent();
            var name = new PainelText(() => group.Name, 14, MonoTone.Muted, null, FontWeights.SemiBold, false).Silent();
            var count = new MonoLabel(() => L10n.String("duplicates.group.count %lld", group.Files.Count), MonoTone.Faint, 11, 0.12, false, heading: false).Silent();
            var number = LedNumber.Bytes(() => group.Size, 20, 20, color: () => PainelContext.Palette.Text);
            number.HorizontalAlignment = HorizontalAlignment.Right;

            FrameworkElement[] row = { new ScaledWidth(badge, 36), name, count, new ScaledWidth(PainelA11y.Decoration(number), 104) };
            var grid = new Grid { ColumnSpacing = 14, Padding = new(8, 14, 8, 6) };
            for (var a = 0; a < row.Length; a++)
            {
                // Only column 1, the name, takes the spare width; the other columns size to their
                // content.
                grid.ColumnDefinitions.Add(new() { Width = a == 1 ? new(1, GridUnitType.Star) : GridLength.Auto });
                Grid.SetColumn(row[a], a);
                row[a].VerticalAlignment = VerticalAlignment.Center;
                grid.Children.Add(row[a]);
            }
            IsTabStop = false;
            Content = SpokenRow.Make(grid, () => group.Name, AutomationControlType.Text,
                () => L10n.String("duplicates.group.value %lld %@", group.Files.Count, new ByteDisplay(group.Size).Spoken));
            AutomationProperties.SetHeadingLevel(this, AutomationHeadingLevel.Level2);
        }
    }

    sealed class CopyRow : Pressable
    {
        readonly DuplicatesChannel _channel;
        readonly DuplicateGroup _group;
        readonly DuplicateFile _file;
        /// <summary>
        /// Set by a case-insensitive path match with the group's keeper. The keeper shows a "keep"
        /// badge instead of a check, ignores Activate and is exposed as a list item.
        /// </summary>
        readonly bool _isKeeper;
        readonly CheckLed _check = new();
        readonly Microsoft.UI.Xaml.Controls.Border _keep = new() { BorderThickness = new(1), CornerRadius = new(5), Padding = new(6, 2, 6, 2) };
        readonly TextBlock _keepText = new();
        readonly Microsoft.UI.Xaml.Controls.Border _face = new() { CornerRadius = new(8), Padding = new(12, 7, 12, 7) };
        readonly MiddleTrimmedText _path = new();
        readonly string? _date;

        public CopyRow(DuplicatesChannel channel, DuplicateGroup group, DuplicateFile file) : base(activates: true)
        {
            _channel = channel;
            _group = group;
            _file = file;
            _isKeeper = string.Equals(file.Path, group.Keeper.Path, StringComparison.OrdinalIgnoreCase);
            // A missing creation time leaves this null, so the row shows a dash and the spoken
            // text leaves out the date. Otherwise it is the local short date in the current
            // culture.
            _date = file.Created?.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);

            // Badge and check are decorations for automation because the row's own peer reports
            // keep or checked state.
            _keep.Child = _keepText.Decoration();
            _keep.Decoration();
            FrameworkElement mark = _isKeeper ? _keep : _check.Decoration();
            var date = new PainelText(() => _date ?? "—", 11, MonoTone.Muted, PainelFonts.Mono, null, false).Silent();
            var preview = new PainelButton(() => L10n.String("duplicates.preview"), Preview, size: KeySize.Regular)
            {
                Spoken = () => L10n.String("duplicates.preview.help") + ", " + file.Name,
            };
            ToolTipService.SetToolTip(preview, L10n.String("duplicates.preview.help"));
            var reveal = new ItemRow.RevealKey(() => PainelShell.Reveal(file.Path));

            var cells = new List<FrameworkElement> { new ScaledWidth(mark, 44), _path };
            // A clone tag takes precedence over the other-names tag, so a row gets at most one
            // tag, and only then a column for it.
            var tag = Mark();
            if (tag is not null)
            {
                var label = new MonoLabel(() => tag, MonoTone.Faint, 10, 0.1, heading: false).Silent();
                cells.Add(label);
            }
            // Column 1 is always the path, the star column; an optional tag shifts the date,
            // preview and reveal cells one column to the right.
            cells.AddRange([new ScaledWidth(date, 84), preview, reveal]);

            var grid = new Grid { ColumnSpacing = 12 };
            for (var a = 0; a < cells.Count; a++)
            {
                grid.ColumnDefinitions.Add(new() { Width = a == 1 ? new(1, GridUnitType.Star) : GridLength.Auto });
                Grid.SetColumn(cells[a], a);
                cells[a].VerticalAlignment = VerticalAlignment.Center;
                grid.Children.Add(cells[a]);
            }
            _face.Child = grid;
            Content = _face;
            // The left margin indents copy rows under their group header.
            Margin = new(36, 0, 0, 2);
            KeyDown += (_, e) =>
            {
                // Up and Down are marked handled so the scroller does not also act on them, and
                // focus moves to the neighbouring copy row.
                if (e.Key is VirtualKey.Up or VirtualKey.Down)
                {
                    e.Handled = true;
                    Move(e.Key == VirtualKey.Down);
                }
            };
            // Tapping focuses the row with pointer state, so arrow keys work from the row that was
            // clicked.
            Tapped += (_, _) => Focus(FocusState.Pointer);
            // Scoped to this row, so Ctrl+Y previews only the copy whose row holds focus.
            var previewShortcut = new KeyboardAccelerator { Key = VirtualKey.Y, Modifiers = VirtualKeyModifiers.Control, ScopeOwner = this };
            previewShortcut.Invoked += (_, args) => { args.Handled = true; Preview(); };
            KeyboardAccelerators.Add(previewShortcut);
            KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
            SelectionMoved();
        }

        /// <summary>
        /// Clones take precedence over files with other names; plain copies get no tag.
        /// </summary>
        string? Mark()
        {
            if (_file.IsClone) return L10n.String("duplicates.clone.tag");
            return _file.HasOtherNames ? L10n.String("windows.duplicates.hardLink.tag") : null;
        }

        void Preview() => DuplicatePreview.Show(_file);

        /// <summary>Lands the arrow key on the next copy row in that direction.</summary>
        void Move(bool down)
        {
            var parent = (Panel)Parent;
            var index = parent.Children.IndexOf(this) + (down ? 1 : -1);
            while (index >= 0 && index < parent.Children.Count)
            {
                if (parent.Children[index] is CopyRow other)
                {
                    other.Focus(FocusState.Keyboard);
                    other.StartBringIntoView();
                    return;
                }
                index += down ? 1 : -1;
            }
        }

        /// <summary>
        /// The keeper can't be toggled. The selection change goes through the channel; _check.IsOn
        /// is read again afterwards, so the peer gets the state as it stands once the channel has
        /// handled the call.
        /// </summary>
        protected override void Activate()
        {
            if (_isKeeper) return;
            var wasChecked = _check.IsOn;
            _channel.SetSelected(_group, _file, !wasChecked);
            (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(wasChecked, _check.IsOn);
        }

        /// <summary>
        /// Pulls this file's selection from the channel and repaints; called from the constructor
        /// and from the view's SelectionChanged.
        /// </summary>
        public void SelectionMoved()
        {
            _check.IsOn = _channel.IsSelected(_file);
            Refresh();
        }

        /// <summary>
        /// Reapplies fonts, brushes and text on every call so theme changes take effect. Checked
        /// non-keeper rows get a raised background and, in a contrast theme, a text-coloured
        /// border. The contrast theme always sets a 1-unit thickness, but with no brush unless the
        /// row is checked.
        /// </summary>
        public override void Refresh()
        {
            PainelFonts.Set(_path.Inner, PainelFonts.Mono, 12);
            _path.Inner.Foreground = PainelBrushes.Brush(P.Text);
            _path.Text = _file.Path;
            PainelFonts.Set(_keepText, PainelFonts.Mono, 10, trackingEm: 0.12);
            _keepText.Text = L10n.String("duplicates.keep").ToUpper(CultureInfo.CurrentCulture);
            _keepText.Foreground = PainelBrushes.Brush(P.Ok);
            _keep.BorderBrush = PainelBrushes.Brush(P.Ok);
            _face.Background = PainelBrushes.Brush(!_isKeeper && _check.IsOn ? P.Raised : Microsoft.UI.Colors.Transparent);
            _face.BorderBrush = P.IsContrastTheme && !_isKeeper && _check.IsOn ? PainelBrushes.Brush(P.Text) : null;
            _face.BorderThickness = new(P.IsContrastTheme ? 1 : 0);
            RefreshFocus(8);
        }

        /// <summary>
        /// Joins with commas a state phrase (keep, checked or unchecked), the created date when
        /// known, and one tag phrase; a checked clone with a date yields three parts.
        /// </summary>
        string Spoken()
        {
            var parts = new List<string> { L10n.String(_isKeeper ? "duplicates.keep.spoken" : _check.IsOn ? "duplicates.copy.checked" : "duplicates.copy.unchecked") };
            if (_date is not null) parts.Add(L10n.String("duplicates.copy.created %@", _date));
            if (_file.IsClone) parts.Add(L10n.String("duplicates.clone.spoken"));
            else if (_file.HasOtherNames) parts.Add(L10n.String("windows.duplicates.hardLink.spoken"));
            return string.Join(", ", parts);
        }

        /// <summary>
        /// The keeper is a plain list item. Other rows are checkboxes whose toggle state reads the
        /// check and whose toggle action runs Activate, the same path as pressing the row.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => _isKeeper
            ? new PainelPeer(this, "CopyRow", AutomationControlType.ListItem, () => _file.Path, Spoken) { HasChildren = true }
            : new PainelPeer(this, "CopyRow", AutomationControlType.CheckBox, () => _file.Path, Spoken) { Toggled = () => _check.IsOn, Toggle = Activate, HasChildren = true };
    }
}
