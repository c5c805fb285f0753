/*
 * Builds the confirmation card shown before a cleanup runs. It shows the total byte count, where
 * the files will go, one row per summary line, and warning blocks for oversized items (only when
 * going to the trash) and for cloud items. The constructor uses the destination and these lists to
 * decide whether confirming needs a press-and-hold button, which keyboard shortcuts apply, and
 * what is announced when the card loads. Refresh re-applies brushes and sizing, sets the dialog's
 * accessible name, and rebuilds the summary rows, while each WarningBlock redraws its own file
 * list on its own Refresh.
 */
using System.Collections.Generic;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Path = Microsoft.UI.Xaml.Shapes.Path;
using System;
using System.Globalization;

namespace QuasaLor.Painel.Components;

public sealed class ConfirmCleanupSheet : PainelView
{
    private readonly CleanupSummary _summary;
    private readonly CleanDestination _destination;
    private readonly Border _card = new() { BorderThickness = new(1), CornerRadius = new(22), Padding = new(30) };
    private readonly StackPanel _lines = new() { Spacing = 8 };
    private readonly Border _linesBox = new() { BorderThickness = new(0, 1, 0, 0), Padding = new(0, 10, 0, 0) };

    public Control First { get; }

    public ConfirmCleanupSheet(CleanupSummary summary, CleanDestination destination, Func<string>? note, Action onCancel, Action onConfirm, Action? onDeselectTooBig = null)
    {
        _summary = summary;
        _destination = destination;

        // Oversized items only matter for the trash, and empty lists become null, so later checks
        // need only test for null.
        var tooBig = destination == CleanDestination.Trash && summary.TooBig is { Count: > 0 } ? summary.TooBig : null;
        var cloud = summary.Cloud is { Count: > 0 } ? summary.Cloud : null;
        // A hold is required for every permanent delete, and for a trash cleanup that has
        // oversized items; for example, a trash cleanup with three oversized files gets a hold
        // button.
        var holds = destination == CleanDestination.Delete || tooBig != null;

        var number = LedNumber.Bytes(() => summary.Bytes, 84, 30, label: () => L10n.Painel("confirm.total"));

        var arrow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        var arrowIcon = PainelIcons.Make(PainelIcon.ArrowRight, 11, 1.6);
        var arrowText = new PainelText(() => CleanupText.Title(destination), 13, MonoTone.Muted, PainelFonts.Mono, null, false, false, false, true);
        arrow.Children.Add(new ArrowInk(arrowIcon));
        arrow.Children.Add(arrowText);

        var totalRow = new Grid { ColumnSpacing = 12 };
        totalRow.ColumnDefinitions.Add(new ColumnDefinition());
        totalRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        totalRow.Children.Add(number);
        // The destination title is given both as the visible arrow text and as the row's spoken
        // value, under the label from "confirm.destination".
        var destinationRow = SpokenRow.Make(arrow, () => L10n.Painel("confirm.destination"), AutomationControlType.Text, () => CleanupText.Title(destination));
        Grid.SetColumn(destinationRow, 1);
        totalRow.Children.Add(destinationRow);

        var details = new StackPanel { Spacing = 14 };
        var scrolls = new ScrollViewer
        {
            IsTabStop = false,
            HorizontalScrollMode = ScrollMode.Disabled,
            Content = details,
            MinHeight = 88
        };
        PainelFocus.ScrollsWithKeyboard(scrolls);
        _linesBox.Child = scrolls;

        var grid = new Grid { RowSpacing = 20 };

        Row(new MonoLabel(() => L10n.Painel("confirm.title"), MonoTone.Muted, size: 12, trackingEm: 0.16));
        Row(totalRow);
        // The star height makes this row take the leftover vertical space, so the scroll viewer
        // (at least 88 tall) absorbs long lists instead of the buttons being pushed away.
        Row(_linesBox, new GridLength(1, GridUnitType.Star));

        // Keeps the first warning text; because of the ??= below, the oversized warning wins over
        // the cloud warning when both exist.
        Func<string>? warning = null;
        if (tooBig != null)
        {
            // The same oversized list gets a different message when the summary reports no recycle
            // bin.
            var key = summary.NoRecycleBin ? "windows.confirm.noBin %lld" : "windows.confirm.tooBig %lld";
            warning = () => L10n.String(key, tooBig.Count);
            details.Children.Add(new WarningBlock(warning, tooBig, null));
        }
        if (cloud is not null)
        {
            Func<string> text = () => L10n.String("windows.confirm.cloud %lld", cloud.Count);
            warning ??= text;
            details.Children.Add(new WarningBlock(text, cloud, () => L10n.String("windows.confirm.cloud.tag")));
        }
        details.Children.Add(_lines);
        // The explanation block appears only with no warning, with a delete, or with a note; for
        // example, a trash cleanup with only a cloud warning and no note shows no explanation at
        // all.
        if (warning == null || destination == CleanDestination.Delete || note != null)
        {
            var explanation = new StackPanel { Spacing = 4 };
            if (warning == null || destination == CleanDestination.Delete)
                explanation.Children.Add(new PainelText(() => L10n.Painel(destination == CleanDestination.Trash ? "confirm.body.trash" : "confirm.body.delete"), 14, MonoTone.Muted));
            if (note != null) explanation.Children.Add(new PainelText(note, 14, MonoTone.Muted));
            details.Children.Add(explanation);
        }

        var keys = new KeyRow();
        // When oversized items exist and a deselect callback was given, that action replaces
        // Cancel, though Escape below still calls onCancel.
        var keep = tooBig != null && onDeselectTooBig != null
            ? new PainelButton(() => L10n.String("windows.confirm.deselect %lld", tooBig.Count), onDeselectTooBig)
            : new PainelButton(() => L10n.Painel("action.cancel"), onCancel);
        // The hold button labels itself with the destination title for deletes, and it receives
        // Question together with the warning text, or a generic hold message when there is no
        // warning.
        Control go = !holds
            ? new PainelButton(() => L10n.Painel("confirm.clean"), onConfirm, KeyKind.Accent)
            : new HoldToConfirmButton(() => destination == CleanDestination.Delete ? CleanupText.Title(destination) : L10n.Painel("confirm.clean"), onConfirm, Question, warning ?? (() => L10n.Painel("hold.confirm.message")), holdSeconds: 1.2);
        keys.Children.Add(keep);
        keys.Children.Add(go);
        Row(keys);
        // When a hold is required, First exposes the non-destructive button instead of the confirm
        // button.
        First = holds ? keep : go;

        // The hint key depends on holds rather than on the destination, so a trash cleanup with
        // oversized items shows the delete hint.
        if (warning == null || holds)
        {
            var hint = new MonoLabel(() => L10n.Painel(holds ? "confirm.hint.delete" : "confirm.hint.trash"), MonoTone.Faint, size: 11, trackingEm: 0.04, wraps: true);
            Row(hint);
        }

        _card.Child = grid;
        Content = _card;
        AutomationProperties.SetIsDialog(this, true);
        this.CancelOnEscape(onCancel);
        // Enter confirms only when no hold is needed, so paths that require a hold cannot be
        // confirmed with one key press.
        if (!holds) this.ConfirmOnEnter(onConfirm);
        // The warning text is evaluated at load time, so it reflects the current localization when
        // it is announced.
        if (warning != null) Loaded += (_, _) => this.Announce(warning(), true);

        // The summary rows, brushes and accessible name are first filled here; until this call,
        // _lines is empty.
        Refresh();

        // Each call adds an auto-height row, unless a height is given, and places the element in
        // it, so the order of Row calls is the top-to-bottom order of the card.
        void Row(FrameworkElement element, GridLength? height = null)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = height ?? GridLength.Auto });
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            grid.Children.Add(element);
        }
    }

    /// <summary>
    /// Picks the trash or delete wording and fills in the summary's item count.
    /// </summary>
    private string Question() => L10n.Painel(_destination == CleanDestination.Trash ? "confirm.question.trash %lld" : "confirm.question.delete %lld", _summary.Count);

    public override void Refresh()
    {
        MaxWidth = PainelContext.Metric(560);
        _card.Background = PainelBrushes.Brush(P.Panel);
        _card.BorderBrush = PainelBrushes.Brush(P.Border);
        _linesBox.BorderBrush = PainelBrushes.Brush(P.Border);
        AutomationProperties.SetName(this, Question());
        // Clearing first keeps repeated Refresh calls from stacking duplicate rows.
        _lines.Children.Clear();
        foreach (var line in _summary.Lines)
        {
            var words = L10n.Painel("confirm.line %@ %lld", line.Title, line.Count);
            var size = new ByteDisplay(line.Bytes).Formatted;
            var row = new Grid { ColumnSpacing = 12 };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // Only the visible title is upper-cased with the current culture; the spoken text
            // below keeps its original casing.
            row.Children.Add(Text(words.ToUpper(CultureInfo.CurrentCulture), true));
            var bytes = Text(size);
            Grid.SetColumn(bytes, 1);
            row.Children.Add(bytes);
            _lines.Children.Add(SpokenRow.Make(row, () => words, AutomationControlType.Text, () => size));
        }
    }

    private static TextBlock Text(string text, bool wraps = false)
    {
        var t = new TextBlock { Text = text, TextWrapping = wraps ? TextWrapping.Wrap : TextWrapping.NoWrap };
        t.Foreground = PainelBrushes.Brush(PainelContext.Palette.Text);
        PainelFonts.Set(t, PainelFonts.Mono, 13);
        return t;
    }

    /// <summary>
    /// Wraps the arrow path so that Refresh can recolor its stroke.
    /// </summary>
    private sealed class ArrowInk : PainelView
    {
        private readonly Path _arrow;

        public ArrowInk(Path arrow)
        {
            _arrow = arrow;
            Content = arrow;
            Refresh();
        }

        public override void Refresh() => _arrow.Stroke = PainelBrushes.Brush(P.Muted);
    }

    /// <summary>
    /// One bordered warning: an icon, a sentence, and a row per listed file showing its name, its
    /// size and an optional tag chip, with the rows rebuilt on each Refresh.
    /// </summary>
    private sealed class WarningBlock : PainelView
    {
        private readonly IReadOnlyList<WarnedItem> _files;
        private readonly Func<string>? _tag;
        private readonly Border _face = new() { BorderThickness = new(1), CornerRadius = new(12), Padding = new(14) };
        private readonly Path _icon = PainelIcons.Make(PainelIcon.Warning, 16, 1.6);
        private readonly StackPanel _items = new() { Spacing = 6 };

        public WarningBlock(Func<string> text, IReadOnlyList<WarnedItem> files, Func<string>? tag)
        {
            _files = files;
            _tag = tag;
            var content = new Grid { ColumnSpacing = 10 };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            content.ColumnDefinitions.Add(new ColumnDefinition());
            _icon.VerticalAlignment = VerticalAlignment.Top;
            content.Children.Add(_icon);
            var sentence = new PainelText(text, 13, MonoTone.Text);
            Grid.SetColumn(sentence, 1);
            content.Children.Add(sentence);
            var stack = new StackPanel { Spacing = 10 };
            stack.Children.Add(content);
            stack.Children.Add(_items);
            _face.Child = stack;
            Content = _face;
            Refresh();
        }

        public override void Refresh()
        {
            _face.BorderBrush = PainelBrushes.Brush(P.Warn);
            _icon.Stroke = PainelBrushes.Brush(P.Warn);
            _items.Children.Clear();
            // Rows are recreated rather than updated, so a tag or brush change takes effect on the
            // next Refresh.
            foreach (var file in _files) _items.Children.Add(Row(file));
        }

        private SpokenRow Row(WarnedItem file)
        {
            // Only the file name is shown and spoken; the directory part of the path is dropped.
            var name = System.IO.Path.GetFileName(file.Path);
            var display = new ByteDisplay(file.Bytes);
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var title = new MiddleTrimmedText();
            PainelFonts.Set(title.Inner, PainelFonts.Mono, 12);
            title.Inner.Foreground = PainelBrushes.Brush(P.Text);
            title.Text = name;
            row.Children.Add(title);
            // The tag chip sits in the middle column; without a tag, that auto-width column stays
            // empty.
            if (_tag != null)
            {
                var tagText = new TextBlock { Text = _tag().ToUpper(CultureInfo.CurrentCulture), Foreground = PainelBrushes.Brush(P.Muted) };
                PainelFonts.Set(tagText, PainelFonts.Mono, 10, trackingEm: 0.1);
                var chip = new Border { BorderThickness = new(1), BorderBrush = PainelBrushes.Brush(P.Border), CornerRadius = new(4), Padding = new(5, 1, 5, 1), Child = tagText };
                Grid.SetColumn(chip, 1);
                row.Children.Add(chip);
            }
            var bytes = new TextBlock { Text = display.Formatted, Foreground = PainelBrushes.Brush(P.Muted) };
            PainelFonts.Set(bytes, PainelFonts.Mono, 12);
            Grid.SetColumn(bytes, 2);
            row.Children.Add(bytes);
            // The spoken value joins the spoken size and the tag with a comma, for example "size,
            // tag", and is just the size when there is no tag.
            return SpokenRow.Make(row, () => name, AutomationControlType.Text, () => _tag == null ? display.Spoken : $"{display.Spoken}, {_tag()}");
        }
    }
}
