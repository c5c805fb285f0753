/*
 * Builds the Large files channel's screen as three stacked parts: a filters card with the disk
 * key, the rescan key, the total and the filter pickers; a list card with sortable headings and
 * one row per visible file; and an action bar with the selection summary, the destination picker
 * and the remove key. Pickers and headings write into the shared LargeChannel and then call its
 * FiltersChanged. The view redraws only when Rebuild, SortChanged or SelectionChanged is called.
 * Rebuild recreates every row from the channel's Visible list and ends in SelectionChanged, which
 * brings each row, the select-all check, the summary and the remove key back in line with the
 * channel's selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Windows.System;

namespace QuasaLor.App.Channels;

/// <summary>
/// The Large files channel's content: the filters, then the list and the action bar underneath them.
/// </summary>
internal sealed class LargeResults : PainelView
{
 /// <summary>
 /// Caps the number of rows built. With 1200 visible files, Rebuild adds 500 rows and then a note
 /// counting the other 700.
 /// </summary>
 private const int MostRowsShown = 500;
 /// <summary>
 /// Column widths shared by the list headings and each Line's trailing stack, so that headings and
 /// cells line up; both pass them through ScaledWidth.
 /// </summary>
 private const double KindWidth = 76;
 private const double LastUsedWidth = 118;
 private const double MeterWidth = 110;
 private const double SizeWidth = 112;
 /// <summary>
 /// Width of the filters grid, passed through PainelContext.Metric, below which the kind group
 /// moves under the total.
 /// </summary>
 private const double CompactBelow = 960;
 private readonly LargeChannel _channel;
 private readonly LedNumber _total;
 private readonly PainelText _totalDetail;
 private readonly PainelText _selectedDetail;
 private readonly PainelText _lastAccessNote;
 private readonly Grid _filters;
 private readonly FrameworkElement _kindGroup;
 private readonly StackPanel _rows = new()
 {
  // One tab stop for the whole list, entered once from the filters or the action bar.
  TabFocusNavigation = KeyboardNavigationMode.Once,
 };
 private readonly ScrollViewer _scroller;
 private readonly FrameworkElement _nothing;
 private readonly SelectAllKey _selectAll;
 private readonly SortKey[] _sortKeys;
 private readonly PainelButton _remove;
 private readonly SegmentedPicker _destination;

 public LargeResults(AppServices services, LargeChannel channel)
 {
  _channel = channel;
  // The total is a lambda over channel.Visible, so each Refresh in Rebuild sums the current
  // visible files again.
  _total = LedNumber.Bytes(() => channel.Visible.Sum(file => file.Size), size: 72,
   unitSize: 28, label: () => L10n.String("large.found"));
  _totalDetail = new PainelText(() => L10n.String("large.found.detail %lld", channel.Visible.Count), size: 13,
   tone: MonoTone.Faint);
  // Takes the SelectedDetail method itself, so every Refresh recomputes the count and byte sum.
  _selectedDetail = new PainelText(SelectedDetail, 20, MonoTone.Text, null, Microsoft.UI.Text.FontWeights.SemiBold, false);
  _lastAccessNote = new PainelText(() => L10n.String("windows.large.lastAccess.off"), size: 12, tone: MonoTone.Faint);

  _filters = new Grid { ColumnSpacing = 30, RowSpacing = 14 };

  _selectAll = new SelectAllKey(channel);
  _sortKeys =
  [
   new SortKey(channel, LargeFileSort.Name, () => L10n.String("large.column.file"), this),
   new SortKey(channel, LargeFileSort.LastUsed, () => L10n.String("large.column.lastUsed"), this),
   new SortKey(channel, LargeFileSort.Size, () => L10n.String("large.column.size"), this),
  ];

  // Index 0 is Trash (RemovalMode.Recycle) and index 1 is Delete; the first selection follows the
  // saved setting.
  _destination = new SegmentedPicker(() => L10n.String("large.destination"), [
   new SegmentOption(() => CleanupText.Title(CleanDestination.Trash)),
   new SegmentOption(() => CleanupText.Title(CleanDestination.Delete))
  ], services.Settings.Removal == RemovalMode.Delete ? 1 : 0 );
  // The picker writes the setting, and RemovalChanged moves the picker back with Show when the
  // setting changes elsewhere, so the two stay in step both ways.
  _destination.SelectionChanged += index =>
   services.SetRemoval(index == 0 ? RemovalMode.Recycle : RemovalMode.Delete);
  services.RemovalChanged += () =>
   _destination.Show(services.Settings.Removal == RemovalMode.Delete ? 1 : 0);

  // The title comes from RemoveTitle and is reread on Refresh; pressing the key hands over to
  // channel.AskToClean.
  _remove = new PainelButton(RemoveTitle, channel.AskToClean, KeyKind.Accent, KeySize.Large, null, true)
  {
   HorizontalAlignment = HorizontalAlignment.Stretch,
   VerticalAlignment = VerticalAlignment.Stretch,
   Spoken = () => L10n.String("large.remove") + ", " + SelectedDetail()
  };

  // Horizontal scrolling is off, so rows keep to the card's width; the viewer is not a tab stop,
  // which lets focus go straight into the rows.
  _scroller = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _rows };
  // A first accessible name for the list; Rebuild replaces it with one that carries the file
  // count.
  AutomationProperties.SetName(_rows, L10n.String("large.filters"));
  _nothing = Nothing();
  // Built here and kept in a field because FiltersCard places it and its SizeChanged handler moves
  // it later; both must exist before FiltersCard runs.
  _kindGroup = KindGroup();

  // Three rows: filters sized to content, the list taking all the space left, and the action bar
  // sized to content.
  var content = new Grid { RowSpacing = 14 };
  content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
  content.RowDefinitions.Add(new RowDefinition());
  content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
  // ListCard and ActionBar use _scroller, _nothing, _selectAll, _sortKeys and _remove, so they are
  // called only after those fields are set.
  var list = ListCard();
  var action = ActionBar();
  Grid.SetRow(list, 1);
  Grid.SetRow(action, 2);
  content.Children.Add(FiltersCard());
  content.Children.Add(list);
  content.Children.Add(action);
  Content = content;

  // Ctrl+R rescans and Ctrl+A toggles the whole selection while focus is anywhere inside this
  // view.
  AddShortcut(VirtualKey.R, channel.StartScan);
  AddShortcut(VirtualKey.A, channel.ToggleSelectAll);

  KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
 }

 private void AddShortcut(VirtualKey key, Action action)
 {
  var accelerator = new KeyboardAccelerator { Key = key, Modifiers = VirtualKeyModifiers.Control };
  // Marking the key handled before running the action keeps the same keypress from being acted on
  // again further along.
  accelerator.Invoked += (_, args) => { args.Handled = true; action(); };
  KeyboardAccelerators.Add(accelerator);
 }

 /// <summary>
 /// Puts a small title above a picker; the same title function is also handed to the picker itself.
 /// </summary>
 private static FrameworkElement Group(Func<string> title, SegmentedPicker picker) => new StackPanel
 {
  Spacing = 8,
  HorizontalAlignment = HorizontalAlignment.Left,
  Children = { new MonoLabel(title, size: 11, trackingEm: 0.16).Silent(), picker },
 };

 private FrameworkElement KindGroup()
 {
  // Each option holds the shown text, the spoken text and the kind to filter by; the first, null
  // kind stands for all kinds, and the spread turns each key and kind pair into the same triple.
  List<(Func<string>, Func<string>, FileKind?)> options =
  [
   (() => L10n.String("large.kind.all"), () => L10n.String("large.kind.all.spoken"), null),
   .. new[] { ("large.kind.video", FileKind.Video), ("large.kind.audio", FileKind.Audio),
    ("large.kind.image", FileKind.Image), ("large.kind.archive", FileKind.Archive),
    ("large.kind.diskImage", FileKind.DiskImage), ("large.kind.document", FileKind.Document),
    ("large.kind.other", FileKind.Other) }
    .Select(option => ((Func<string>)(() => L10n.String(option.Item1)),
     (Func<string>)(() => FileKinds.Title(option.Item2)),
     (FileKind?)option.Item2)),
  ];
  var picker = new SegmentedPicker(() => L10n.String("large.filter.kind"),
   [.. options.Select(option => new SegmentOption(option.Item1, option.Item2))], 0);
  // The picker index points back into options. For example, index 1 sets Kind to Video, and index
  // 0 sets it to null.
  picker.SelectionChanged += index => { _channel.Kind = options[index].Item3; _channel.FiltersChanged(); };
  return Group(() => L10n.String("large.filter.kind"), picker);
 }

 private FrameworkElement SizeGroup()
 {
  var sizes = LargeChannel.SizeOptions;
  // Unlike the kind and age pickers, this one starts at the position of the channel's current
  // MinimumSize within SizeOptions.
  var picker = new SegmentedPicker(() => L10n.String("large.filter.size"),
   [.. sizes.Select(bytes => new SegmentOption(
    () => new ByteDisplay(bytes).Formatted,
    () => new ByteDisplay(bytes).Spoken))],
   Array.IndexOf(sizes, _channel.MinimumSize));
  picker.SelectionChanged += index => { _channel.MinimumSize = sizes[index]; _channel.FiltersChanged(); };
  return Group(() => L10n.String("large.filter.size"), picker);
 }

 private FrameworkElement AgeGroup()
 {
  // These three arrays are read with one shared index, so they must keep the same length and
  // order; "any" uses the same key for shown and spoken text.
  var ages = new[] { LargeFileAge.Any, LargeFileAge.ThreeMonths, LargeFileAge.SixMonths, LargeFileAge.OneYear };
  var keys = new[] { "large.age.any", "large.age.threeMonths", "large.age.sixMonths", "large.age.oneYear" };
  var spoken = new[] { "large.age.any", "large.age.threeMonths.spoken", "large.age.sixMonths.spoken", "large.age.oneYear.spoken" };
  var picker = new SegmentedPicker(() => L10n.String("large.filter.age"),
   [.. Enumerable.Range(0, ages.Length).Select(i =>
    new SegmentOption(() => L10n.String(keys[i]), () => L10n.String(spoken[i])))], 0);
  // The picker starts at index 0, Any, and from then on each choice writes the matching age into
  // the channel.
  picker.SelectionChanged += index => { _channel.Age = ages[index]; _channel.FiltersChanged(); };
  return Group(() => L10n.String("large.filter.age"), picker);
 }

 /// <summary>
 /// The disk, the total and the filter groups. <see cref="CompactBelow"/> moves the kind group
 /// under the total where the card is too narrow to keep them side by side.
 /// </summary>
 private FrameworkElement FiltersCard()
 {
  // The header label fills the star column on the left; the disk and rescan keys sit in the auto
  // column on the right.
  var head = new Grid();
  head.ColumnDefinitions.Add(new ColumnDefinition());
  head.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
  var navigation = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
  // The key shows the current disk; pressing it opens DiskPicker, and a chosen root goes to
  // ChooseDisk with true.
  navigation.Children.Add(new PainelButton(() => DiskPicker.KeyTitle(_channel.DiskRoot),
   () => DiskPicker.Present(_channel.DiskRoot, root => _channel.ChooseDisk(root, true)))
  { Spoken = () => L10n.String("disks.picker.hint") });
  navigation.Children.Add(new PainelButton(() => L10n.Painel("phase.rescan"),
   _channel.StartScan, icon: PainelIcon.Rescan));
  Grid.SetColumn(navigation, 1);
  head.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Large), size: 12, trackingEm: 0.16,
   medium: true));
  head.Children.Add(navigation);

  var total = new StackPanel { Spacing = 6 };
  total.Children.Add(_total);
  total.Children.Add(_totalDetail);
  var totalBox = new ScaledWidth(total, 340);

  var rest = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 30 };
  rest.Children.Add(SizeGroup());
  rest.Children.Add(AgeGroup());

  // Two auto rows by two columns: the total spans both rows in column 0, size and age fill row 0
  // of column 1, and kind fills row 1 of column 1.
  _filters.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
  _filters.ColumnDefinitions.Add(new ColumnDefinition());
  _filters.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
  _filters.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
  Grid.SetRowSpan(totalBox, 2);
  Grid.SetColumn(rest, 1);
  _filters.Children.Add(totalBox);
  _filters.Children.Add(rest);
  _filters.Children.Add(_kindGroup);
  Grid.SetRow(_kindGroup, 1);
  Grid.SetColumn(_kindGroup, 1);

  // When narrow, the total keeps to row 0 and the kind group moves to column 0 with a span of two,
  // so it runs under the total across the full width; for example, at 800 wide against a metric of
  // 960 the compact layout applies.
  _filters.SizeChanged += (_, e) =>
  {
   var compact = e.NewSize.Width < PainelContext.Metric(CompactBelow);
   Grid.SetRowSpan(totalBox, compact ? 1 : 2);
   Grid.SetColumn(_kindGroup, compact ? 0 : 1);
   Grid.SetColumnSpan(_kindGroup, compact ? 2 : 1);
  };

  // The last-access note sits below the filters; Rebuild shows it only when the channel reports
  // that last access is not kept.
  return new PanelCard(new StackPanel
  {
   Spacing = 8,
   Children = { head, _filters, _lastAccessNote },
  }, padding: new Thickness(26, 18, 26, 18));
 }

 /// <summary>
 /// Centered message that takes the scroller's place when no file passes the filters.
 /// </summary>
 private FrameworkElement Nothing()
 {
  var stack = new StackPanel
  {
   Spacing = 8,
   HorizontalAlignment = HorizontalAlignment.Center,
   VerticalAlignment = VerticalAlignment.Center,
  };
  stack.Children.Add(new PainelText(() => L10n.String("large.filtered.empty"), size: 16,
   tone: MonoTone.Text, weight: Microsoft.UI.Text.FontWeights.SemiBold, centered: true));
  stack.Children.Add(new PainelText(() => L10n.String("large.filtered.empty.hint"), size: 13,
   tone: MonoTone.Faint, centered: true));
  return stack;
 }

 private FrameworkElement ListCard()
 {
  var head = new Grid { ColumnSpacing = 14, Padding = new Thickness(12, 10, 12, 10) };
  // Seven columns: select-all, file name (star), kind, last used, weight meter, size and a 28-wide
  // blank at the end.
  foreach (var width in new GridLength[]
  {
   GridLength.Auto,
   new(1, GridUnitType.Star),
   GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto, GridLength.Auto,
  }) head.ColumnDefinitions.Add(new ColumnDefinition { Width = width });

  // The order of this array is the column order, since the loop below uses each element's index as
  // its column.
  FrameworkElement[] headings =
  [
   _selectAll, _sortKeys[0],
   new ScaledWidth(new MonoLabel(() => L10n.String("large.column.kind"), size: 11, trackingEm: 0.14), KindWidth),
   new ScaledWidth(_sortKeys[1], LastUsedWidth),
   new ScaledWidth(new MonoLabel(() => L10n.String("large.column.weight"), size: 11, trackingEm: 0.14).Silent(), MeterWidth),
   new ScaledWidth(_sortKeys[2], SizeWidth),
   new ScaledWidth(PainelA11y.Decoration(new Grid()), 28),
  ];
  // The size heading is aligned right within its 112 width.
  _sortKeys[2].HorizontalAlignment = HorizontalAlignment.Right;
  for (var i = 0; i < headings.Length; i++)
  {
   Grid.SetColumn(headings[i], i);
   headings[i].VerticalAlignment = VerticalAlignment.Center;
   head.Children.Add(headings[i]);
  }

  // The scroller and the empty message share row 1; Rebuild makes exactly one of them visible.
  var holder = new Grid();
  holder.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
  holder.RowDefinitions.Add(new RowDefinition());
  Grid.SetRow(_scroller, 1);
  Grid.SetRow(_nothing, 1);
  holder.Children.Add(head);
  holder.Children.Add(_scroller);
  holder.Children.Add(_nothing);

  return new PanelCard(holder, padding: new Thickness(14, 8, 14, 8));
 }

 /// <summary>
 /// The selection's summary, its destination and the remove key.
 /// </summary>
 private FrameworkElement ActionBar()
 {
  // The visible "selected" label is silent; SpokenRow supplies the read-out name and the
  // SelectedDetail value in its place.
  var selected = new PanelCard(
   new ScaledWidth(SpokenRow.Make(new StackPanel
    {
     Spacing = 4,
     VerticalAlignment = VerticalAlignment.Center,
     Children =
     {
      new MonoLabel(() => L10n.String("large.selected"), size: 11, trackingEm: 0.16).Silent(),
      _selectedDetail,
     },
    }, () => L10n.String("large.selected"), AutomationControlType.Text, SelectedDetail), 240),
   padding: new Thickness(22, 10, 22, 10));

  var target = new PanelCard(new StackPanel
  {
   Spacing = 8,
   VerticalAlignment = VerticalAlignment.Center,
   Children = { new MonoLabel(() => L10n.String("large.destination"), size: 11, trackingEm: 0.16).Silent(), _destination },
  }, padding: new Thickness(22, 10, 22, 10));

  // Summary and destination take their own widths; the third, star column lets the stretched
  // remove key fill the rest.
  var grid = new Grid { ColumnSpacing = 14 };
  grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
  grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
  grid.ColumnDefinitions.Add(new ColumnDefinition());
  Grid.SetColumn(target, 1);
  Grid.SetColumn(_remove, 2);
  grid.Children.Add(selected);
  grid.Children.Add(target);
  grid.Children.Add(_remove);
  return new ScaledHeight(grid, 84);
 }

 /// <summary>
 /// For three selected files of 1, 2 and 4 GB this yields the count 3 and the byte total of 7 GB,
 /// as formatted by ByteDisplay.
 /// </summary>
 private string SelectedDetail()
 {
  var selection = _channel.Selected;
  return L10n.String("large.selected.detail %lld %@", selection.Count,
   new ByteDisplay(selection.Sum(file => file.Size)).Formatted);
 }

 /// <summary>
 /// With nothing selected the title is just the verb; otherwise it appends the formatted total
 /// after two spaces.
 /// </summary>
 private string RemoveTitle()
 {
  var selection = _channel.Selected;
  return selection.Count == 0
   ? L10n.String("large.remove")
   : L10n.String("large.remove") + "  " + new ByteDisplay(selection.Sum(file => file.Size)).Formatted;
 }

 /// <summary>Rebuilds the list.</summary>
 public void Rebuild()
 {
  // Rows are thrown away and rebuilt each time, so no Line outlives a rebuild.
  _rows.Children.Clear();
  var files = _channel.Visible;
  // Largest is at least 1, so an empty list or all-zero sizes never divide by zero. Sizes of 8 GB
  // and 2 GB give fractions 1 and 0.25.
  var largest = Math.Max(files.Select(file => file.Size).DefaultIfEmpty(0).Max(), 1L);
  foreach (var file in files.Take(MostRowsShown))
   _rows.Children.Add(new Line(_channel, file, file.Size / (double)largest));

  // The overflow note is not a Line, so selection updates and arrow moves pass over it.
  if (files.Count > MostRowsShown)
  {
   _rows.Children.Add(new PainelText(() => L10n.String("windows.junk.more %lld", files.Count - MostRowsShown), size: 13,
    tone: MonoTone.Faint) { Margin = new Thickness(12, 6, 0, 10) });
  }

  _scroller.Visibility = files.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
  _nothing.Visibility = files.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
  // Jumps back to the top with no animation after every rebuild.
  _scroller.ChangeView(null, 0, null, disableAnimation: true);
  _lastAccessNote.Visibility = _channel.LastAccessKept ? Visibility.Collapsed : Visibility.Visible;
  AutomationProperties.SetName(_rows, L10n.String("large.files %lld", files.Count));
  _total.Refresh();
  _totalDetail.Refresh();
  // The visible set may have changed, so the selection-dependent parts are refreshed at the end.
  SelectionChanged();
 }

 /// <summary>
 /// Only redraws the headings' active state; SortKey calls it after changing the channel's sort.
 /// </summary>
 public void SortChanged()
 {
  foreach (var key in _sortKeys)
   key.Refresh();
 }

 /// <summary>
 /// OfType skips the overflow note, which is not a Line.
 /// </summary>
 public void SelectionChanged()
 {
  foreach (var line in _rows.Children.OfType<Line>())
   line.SelectionMoved();
  _selectAll.Refresh();
  _selectedDetail.Refresh();
  _remove.Refresh();
  // With nothing selected the remove key is disabled.
  _remove.IsEnabled = _channel.Selected.Count > 0;
 }

 /// <summary>
 /// Left empty: updates arrive through Rebuild, SortChanged and SelectionChanged.
 /// </summary>
 public override void Refresh() { }

 /// <summary>
 /// One file of the list: where it is, what kind it is, when it was last used and how big it is.
 /// </summary>
 private sealed class Line : UserControl
 {
  private readonly LargeChannel _channel;
  private readonly LargeFile _file;
  private readonly LedMeter _meter;
  private readonly ItemRow _row;

  public Line(LargeChannel channel, LargeFile file, double fraction)
  {
   _channel = channel;
   _file = file;
   // The fill never drops below 0.0625, one of the 16 cells. A 100 MB file beside an 8 GB largest
   // would give about 0.012 and is raised to that floor.
   _meter = new LedMeter(Math.Max(fraction, 0.0625), tint: MeterTint.Muted, cells: 16, label: () => file.Name, thickness: 10, spacing: 2, cornerRadius: 2);
    // The date is formatted once here as a short date in local time; a file with no LastUsed keeps
    // null and shows a dash.
    var used = file.LastUsed?.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);
    var kind = new PainelText(() => KindTag(file.Kind), 11, MonoTone.Text,
     PainelFonts.Mono, null, false, false, false, true, 0.1).Silent();
    var lastUsed = new PainelText(() => used ?? "—", 13, MonoTone.Faint, null, null, false).Silent();

    var stack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
    stack.Children.Add(new ScaledWidth(kind, KindWidth));
    stack.Children.Add(new ScaledWidth(lastUsed, LastUsedWidth));
    stack.Children.Add(new ScaledWidth(PainelA11y.Decoration(_meter), MeterWidth));
    foreach (var element in stack.Children.OfType<FrameworkElement>())
     element.VerticalAlignment = VerticalAlignment.Center;

   // Extra details for the row: the date or a no-date phrase, the kind's title, and a cloud note
   // when the file is in the cloud.
   var extra = new List<string>
   {
    used == null ? L10n.String("large.row.noDate") : L10n.String("large.row.lastUsed %@", used),
    FileKinds.Title(file.Kind),
   };
   if (file.IsInCloud) extra.Add(L10n.String("large.row.icloud"));

   // The checked state starts from the channel's selection; toggling the row writes back through
   // SetSelected.
   _row = new ItemRow(file.Path, file.Size, channel.IsSelected(file), subtitle: file.Folder,
    badge: file.IsInCloud ? () => L10n.String("large.badge.icloud") : null, trailing: stack, sizeWidth: SizeWidth, details: extra);
   _row.Changed += on => channel.SetSelected(file, on);
   _row.KeyDown += OnArrow;
   // The row is the tab stop, not this wrapper.
   IsTabStop = false;
   Content = _row;
   // Sets the first meter tint to match the selection.
   SelectionMoved();
  }

  /// <summary>
  /// Short tag for the kind column; any kind without its own case, Other among them, falls to the
  /// "other" key.
  /// </summary>
  private static string KindTag(FileKind kind) => L10n.String(kind switch
  {
   FileKind.Video => "large.kind.video",
   FileKind.Audio => "large.kind.audio",
   FileKind.Image => "large.kind.image",
   FileKind.Archive => "large.kind.archive",
   FileKind.DiskImage => "large.kind.diskImage",
   FileKind.Document => "large.kind.document",
   _ => "large.kind.other",
  });

  /// <summary>
  /// Reads the selection from the channel rather than from the row, so a row follows changes made
  /// anywhere, such as select all.
  /// </summary>
  public void SelectionMoved()
  {
   var on = _channel.IsSelected(_file);
   _row.IsSelected = on;
   _meter.Tint = on ? MeterTint.Accent : MeterTint.Muted;
  }

  /// <summary>Up and Down move the focus to the neighbouring row.</summary>
  private void OnArrow(object _, KeyRoutedEventArgs e)
  {
   // Only Up and Down are taken; every other key is left to the row.
   if (e.Key is not (VirtualKey.Up or VirtualKey.Down)) return;
   e.Handled = true;
   // The parent is the rows panel; the move goes to the next or previous child only when that
   // child is a Line, so it stops at either end and at the overflow note while still marking the
   // key handled.
   var rows = (Panel)Parent;
   var index = rows.Children.IndexOf(this) + (e.Key == VirtualKey.Down ? 1 : -1);
   if (index >= 0 && index < rows.Children.Count && rows.Children[index] is Line other)
    other._row.Focus(FocusState.Keyboard);
  }
 }

 /// <summary>A column heading that puts the files in its order.</summary>
 private sealed class SortKey : Pressable
 {
  private readonly LargeChannel _channel;
  private readonly LargeFileSort _sort;
  private readonly Func<string> _title;
  private readonly LargeResults _results;
  private readonly MonoLabel _label;
  private readonly Microsoft.UI.Xaml.Shapes.Path _arrow;

  public SortKey(LargeChannel channel, LargeFileSort sort, Func<string> title, LargeResults results) : base(true)
  {
   _channel = channel;
   _sort = sort;
   _title = title;
   _results = results;
   _label = new MonoLabel(title, size: 11, trackingEm: 0.14).Silent();
   // The arrow marks the column being sorted; size turns it the other way.
   _arrow = PainelIcons.Make(PainelIcon.ChevronDown, 10, 1.8);
   _arrow.RenderTransformOrigin = new Point(0.5, 0.5);
   _arrow.RenderTransform = new RotateTransform { Angle = sort == LargeFileSort.Size ? 90 : -90 };
   _arrow.VerticalAlignment = VerticalAlignment.Center;
   var stack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
   stack.Children.Add(_label);
   stack.Children.Add(PainelA11y.Decoration(_arrow));
   Content = new Border { Background = PainelBrushes.Brush(Colors.Transparent), Child = stack };
   HorizontalAlignment = HorizontalAlignment.Left;
   Refresh();
  }

  /// <summary>
  /// A heading is active when the channel's current sort is its own.
  /// </summary>
  private bool IsActive => _channel.Sort == _sort;

  protected override void Activate()
  {
   // Pressing the active heading does nothing; there is no reverse order.
   if (IsActive) return;
   _channel.Sort = _sort;
   _channel.FiltersChanged();
   _results.SortChanged();
  }

  public override void Refresh()
  {
   // Inactive headings are dimmed to 0.75 unless hovered; only the active one shows its arrow.
   _label.Opacity = IsActive || Hovered ? 1 : 0.75;
   _arrow.Stroke = PainelBrushes.Brush(P.Accent);
   _arrow.Opacity = IsActive ? 1 : 0;
   RefreshFocus(4);
  }

  /// <summary>
  /// Screen readers can invoke or select the heading, both of which run Activate, and Selected
  /// reports whether it is the active sort.
  /// </summary>
  protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(this, "SortKey",
   AutomationControlType.Button,
   () => L10n.String("large.sort %@", _title()),
   null)
  {
   Invoke = Activate,
   Selected = () => IsActive,
   Select = Activate,
  };
 }

 /// <summary>
 /// Takes the whole visible list, or leaves nothing in it.
 /// </summary>
 private sealed class SelectAllKey : Pressable
 {
  private readonly LargeChannel _channel;
  private readonly CheckLed _check;

  public SelectAllKey(LargeChannel channel) : base(true)
  {
   _channel = channel;
   _check = new CheckLed();
   Content = new Border
   {
    Background = PainelBrushes.Brush(Colors.Transparent),
    Child = _check,
   };
   ToolTipService.SetToolTip(this, L10n.String("large.selectAll"));
   Refresh();
  }

  protected override void Activate() => _channel.ToggleSelectAll();

  /// <summary>
  /// Reads the check's state, so it is current only after Refresh has run.
  /// </summary>
  private string State() => L10n.String(_check.IsOn ? "large.selectAll.on"
   : _check.IsMixed ? "large.selectAll.mixed" : "large.selectAll.off");

  public override void Refresh()
  {
   // Three states from visible files only. With 10 visible: 4 selected gives mixed, 10 gives on, 0
   // gives off; an empty list gives off and disables the key.
   var files = _channel.Visible;
   var taken = files.Count(_channel.IsSelected);
   _check.IsOn = taken > 0 && taken == files.Count;
   _check.IsMixed = taken > 0 && taken < files.Count;
   IsEnabled = files.Count > 0;
   RefreshFocus(4);
  }

  /// <summary>
  /// The peer's value is State, so a screen reader hears on, mixed or off along with the name.
  /// </summary>
  protected override AutomationPeer OnCreateAutomationPeer() => new PainelPeer(
   this, "SelectAllKey", AutomationControlType.Button,
   () => L10n.String("large.selectAll"), State) { Invoke = Activate };
 }
}
