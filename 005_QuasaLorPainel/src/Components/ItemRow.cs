/*
 * Builds a selectable list row for one file path and its byte count. The constructor places each
 * part in its own grid column: the check, an optional icon, the name and location stack, an
 * optional tag chip, an optional trailing element, the size readout and the reveal key. Only the
 * text column takes star width. Refresh repaints fonts, colors and sizes from PainelView.P and the
 * metric; it runs at the end of construction and whenever IsSelected is set. Activating the row
 * toggles the check, tells the automation peer about the toggle and raises Changed. The peer
 * presents the row as a checkbox whose value joins the spoken size, tag, badge and details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using QuasaLor.Painel.Accessibility;
using Windows.Foundation;

namespace QuasaLor.Painel.Components;

/// <summary>A selectable row: check, optional icon, the name with an optional badge above the location, an optional tag, an optional trailing element, the size and a reveal key. The name column takes the remaining width. A selected row paints the raised background. Refresh repaints colors after a theme change.</summary>
public sealed partial class ItemRow : Pressable
{
    private readonly string _name;
    private readonly string _subtitle;
    private readonly string _path;
    private readonly long _bytes;
    /// <summary>
    /// Badge and tag are delegates, so their text is read again on every Refresh and every
    /// SpokenValue call.
    /// </summary>
    private readonly Func<string>? _badge;
    private readonly Func<string>? _tag;
    private readonly IReadOnlyList<string> _details;
    /// <summary>
    /// Each chip's Box and Text are non-null only when the matching badge or tag delegate was
    /// passed in.
    /// </summary>
    private readonly Border? _badgeBox;
    private readonly Border? _tagBox;
    private readonly TextBlock? _badgeText;
    private readonly TextBlock? _tagText;
    private readonly CheckLed _check = new();
    private readonly LedNumber _size;
    /// <summary>
    /// Design-unit width, scaled by PainelContext.Metric in Refresh; null leaves the size box at
    /// auto width.
    /// </summary>
    private readonly double? _sizeWidth;
    private readonly Grid _grid = new() { ColumnSpacing = 14 };
    private readonly Border _face = new() { CornerRadius = new(8), Padding = new(12, 11, 12, 11) };
    private readonly MiddleTrimmedText _nameText = new();
    private readonly MiddleTrimmedText _subtitleText = new();
    private readonly Border _sizeBox = new();
    private readonly RevealKey _reveal;

    /// <summary>
    /// Raised only from Activate, not when IsSelected is set from code.
    /// </summary>
    public event Action<bool>? Changed;
    /// <summary>
    /// The setter calls Refresh so the selected background and contrast border follow the new
    /// state.
    /// </summary>
    public bool IsSelected { get => _check.IsOn; set { _check.IsOn = value; Refresh(); } }

    public ItemRow(
        string path,
        long bytes,
        bool isSelected = false,
        string? name = null,
        string? subtitle = null,
        UIElement? icon = null,
        Func<string>? badge = null,
        Func<string>? tag = null,
        UIElement? trailing = null,
        double? sizeWidth = null,
        IReadOnlyList<string>? details = null,
        Action? reveal = null)
        : base(activates: true)
    {
        _path = path;
        _bytes = bytes;
        _badge = badge;
        _tag = tag;
        _sizeWidth = sizeWidth;
        // For "C:\data\report.pdf" the name defaults to "report.pdf" and the subtitle to
        // "C:\data"; a root path such as "C:\" has no directory name, so the subtitle becomes "".
        _name = name ?? Path.GetFileName(path);
        _subtitle = subtitle ?? Path.GetDirectoryName(path) ?? "";
        _details = details ?? [];
        // This writes the check directly, because the IsSelected setter would call Refresh before
        // _size is assigned on the next line.
        _check.IsOn = isSelected;
        _size = LedNumber.Bytes(() => _bytes, 22, 22, () => PainelView.P.Text, null, null);
        // The default action captures _path, so the reveal key opens the same path the row shows.
        _reveal = new RevealKey(reveal ?? (() => PainelShell.Reveal(_path)));
        // The badge chip is built before NameAndBadge, because that panel takes the badge element
        // in its constructor.
        if (badge != null)
        {
            var chip = Chip();
            _badgeBox = chip.Box;
            _badgeText = chip.Text;
        }
        var nameAndBadge = new NameAndBadge(_nameText, _badgeBox);
        var texts = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        texts.Children.Add(nameAndBadge);
        texts.Children.Add(_subtitleText);
        var cells = new List<UIElement> { PainelA11y.Decoration(_check) };
        if (icon != null) cells.Add(PainelA11y.Decoration(icon));
        // Number of cells before the text stack, which is 1 without an icon and 2 with one, so it
        // indexes the column that gets star width.
        int stretch = cells.Count;
        cells.Add(texts);
        if (tag != null)
        {
            var chip = Chip();
            _tagBox = chip.Box;
            _tagText = chip.Text;
            cells.Add(_tagBox);
        }
        if (trailing != null) cells.Add(trailing);
        _sizeBox.Child = PainelA11y.Decoration(_size);
        _size.HorizontalAlignment = HorizontalAlignment.Right;
        _size.VerticalAlignment = VerticalAlignment.Center;
        cells.Add(_sizeBox);
        cells.Add(_reveal);
        // Cells get columns in list order. Every cell, including a trailing element, must be a
        // FrameworkElement for the cast to succeed.
        for (int column = 0; column < cells.Count; column++)
        {
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = column == stretch ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            Grid.SetColumn((FrameworkElement)cells[column], column);
            _grid.Children.Add(cells[column]);
        }
        foreach (FrameworkElement cell in cells.OfType<FrameworkElement>())
            cell.VerticalAlignment = VerticalAlignment.Center;
        _face.Child = _grid;
        Content = _face;
        // Runs last, once every part it paints exists.
        Refresh();
    }

    /// <summary>
    /// Returns the chip's border together with its inner TextBlock, so Paint can set text and
    /// colors without searching the border's child.
    /// </summary>
    private static (Border Box, TextBlock Text) Chip()
    {
        TextBlock text = PainelA11y.Decoration(new TextBlock());
        return (new Border { BorderThickness = new(1), CornerRadius = new(4), Padding = new(5, 1, 5, 1), VerticalAlignment = VerticalAlignment.Center, Child = text }, text);
    }

    /// <summary>
    /// The old state is captured first so the peer gets both old and new values. Setting IsSelected
    /// refreshes the row before listeners see Changed.
    /// </summary>
    protected override void Activate() { bool wasSelected = IsSelected; IsSelected = !wasSelected; (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)?.ToggleChanged(wasSelected, IsSelected); Changed?.Invoke(IsSelected); }

    public override void Refresh()
    {
        PainelFonts.Set(_nameText.Inner, PainelFonts.Inter, 14, FontWeights.Medium);
        _nameText.Inner.Foreground = PainelBrushes.Brush(PainelView.P.Text);
        _nameText.Text = _name;
        PainelFonts.Set(_subtitleText.Inner, PainelFonts.Mono, 11);
        _subtitleText.Inner.Foreground = PainelBrushes.Brush(PainelView.P.Faint);
        _subtitleText.Text = _subtitle;
        // Badge text is 10 point and tag text 11, both with 0.1 em tracking; an absent chip is
        // skipped inside Paint.
        Paint(_badgeBox, _badgeText, _badge, 10, 0.1);
        Paint(_tagBox, _tagText, _tag, 11, 0.1);
        // A NaN width lets the size box size to its content; sizeWidth 80 becomes Metric(80).
        _sizeBox.Width = _sizeWidth.HasValue ? PainelContext.Metric(_sizeWidth.Value) : double.NaN;
        _size.Refresh();
        _face.Background = PainelBrushes.Brush(IsSelected ? PainelView.P.Raised : Microsoft.UI.Colors.Transparent);
        // In a contrast theme the thickness is 1 whether or not the row is selected, and only the
        // brush changes, so selecting does not shift the layout.
        _face.BorderBrush = PainelView.P.IsContrastTheme && IsSelected ? PainelBrushes.Brush(PainelView.P.Text) : null;
        _face.BorderThickness = new(PainelView.P.IsContrastTheme ? 1 : 0);
        AutomationProperties.SetHelpText(this, L10n.Painel("item.location") + ": " + _subtitle);
        // 8 matches the face's corner radius.
        RefreshFocus(8);
    }
    // Nullable Box and Text: painted together or not at all.
    private static void Paint(Border? box, TextBlock? text, Func<string>? value, double size, double tracking)
    {
        // All three are present only for a chip whose delegate was given, so rows without a badge
        // or tag return here.
        if (box is null || text is null || value is null) return;
        PainelFonts.Set(text, PainelFonts.Mono, size, trackingEm: tracking);
        text.Text = value().ToUpper(CultureInfo.CurrentCulture);
        text.Foreground = PainelBrushes.Brush(PainelView.P.Muted);
        box.BorderBrush = PainelBrushes.Brush(PainelView.P.Border);
    }
    /// <summary>
    /// The order is spoken size, tag, badge, then details, joined with ", "; tag "log", no badge
    /// and details ["old"] give "&lt;size&gt;, log, old". These values are not upper-cased here.
    /// </summary>
    private string SpokenValue() => string.Join(", ", new[] { new ByteDisplay(_bytes).Spoken }
        .Concat(_tag is null ? [] : new[] { _tag() }).Concat(_badge is null ? [] : new[] { _badge() }).Concat(_details));

    /// <summary>
    /// Toggle routes to Activate, so toggling through assistive technology also raises Changed.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "ItemRow", AutomationControlType.CheckBox, () => _name, SpokenValue) { Toggled = () => IsSelected, Toggle = Activate, HasChildren = true };

    // The name with its badge after it, a fixed gap apart.
    private sealed class NameAndBadge : Panel
    {
        private const double Spacing = 8;
        private readonly FrameworkElement _name;
        private readonly FrameworkElement? _badge;
        public NameAndBadge(FrameworkElement name, FrameworkElement? badge)
        { _name = name; _badge = badge; Children.Add(name); if (badge != null) Children.Add(badge); }
        /// <summary>
        /// The badge is measured first at full width and its width plus the gap is reserved, so
        /// available 200 with a 40-wide badge leaves 152 for the name, never below 0.
        /// </summary>
        protected override Size MeasureOverride(Size available)
        {
            Size badgeSize = default;
            if (_badge != null)
            {
                _badge.Measure(available);
                badgeSize = new(_badge.DesiredSize.Width + Spacing, _badge.DesiredSize.Height);
            }
            _name.Measure(new(Math.Max(available.Width - badgeSize.Width, 0), available.Height));
            return new(_name.DesiredSize.Width + badgeSize.Width, Math.Max(_name.DesiredSize.Height, badgeSize.Height));
        }
        protected override Size ArrangeOverride(Size final)
        {
            // The name keeps its desired width rather than the final width, so the badge sits
            // right after the text, not at the far edge.
            _name.Arrange(new(0, 0, _name.DesiredSize.Width, final.Height));
            // The badge is centered vertically within the final height.
            _badge?.Arrange(new(_name.DesiredSize.Width + Spacing, (final.Height - _badge.DesiredSize.Height) / 2, _badge.DesiredSize.Width, _badge.DesiredSize.Height));
            return final;
        }
    }
    /// <summary>A square key with a search glyph; pressing it runs the given action, which by default reveals the path in the shell.</summary>
    public sealed partial class RevealKey : Pressable
    {
        private readonly Action _action;
        private readonly Border _face = new() { BorderThickness = new(1), CornerRadius = new(7) };
        private readonly Microsoft.UI.Xaml.Shapes.Path _icon = PainelIcons.Make(PainelIcon.Search, 12, 1.6);
        /// <summary>
        /// The transparent background set here is replaced with the raised color when Refresh runs.
        /// </summary>
        public RevealKey(Action action) : base(activates: true) { _action = action; _face.Child = _icon; _face.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent); Content = _face; Refresh(); }
        protected override void Activate() => _action();
        public override void Refresh()
        {
            // Square 28-unit key, scaled by the metric on each Refresh.
            Width = Height = PainelContext.Metric(28);
            _face.Background = PainelBrushes.Brush(PainelView.P.Raised);
            _face.BorderBrush = PainelBrushes.Brush(Hovered ? PainelView.P.Faint : PainelView.P.Border);
            _icon.Stroke = PainelBrushes.Brush(Hovered ? PainelView.P.Text : PainelView.P.Muted);
            ToolTipService.SetToolTip(this, L10n.Painel("item.reveal"));
            // 7 matches the face's corner radius.
            RefreshFocus(7);
        }
        /// <summary>
        /// The peer is named by the same localized reveal label as the tooltip, and Invoke runs the
        /// action.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "RevealKey", AutomationControlType.Button, () => L10n.Painel("item.reveal")) { Invoke = Activate };
    }
}
