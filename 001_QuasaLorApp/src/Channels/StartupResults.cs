using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Startup;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;
namespace QuasaLor.App.Channels;

/// <summary>
/// Startup: the items that start with the system, section by section, and a
/// button that clears the orphans among them.
/// </summary>
internal sealed class StartupResults : PainelView
{
    private const double SummaryFitsBeside = 620;
    private const double BarFitsNote = 880;
    private readonly StartupChannel _channel;

    private readonly LedNumber _count;
    private readonly PainelText _title;
    private readonly PainelText _failure;
    private readonly PainelText _stats;
    /// <summary>
    /// With Once, Tab enters the list a single time instead of stopping on every row.
    /// </summary>
    private readonly StackPanel _rows = new() { TabFocusNavigation = KeyboardNavigationMode.Once };
    private readonly PainelButton _remove;

    public StartupResults(StartupChannel channel)
    {
        _channel = channel;
        _count = LedNumber.Parts(() => (channel.Items.Count.ToString(System.Globalization.CultureInfo.CurrentCulture), null,
            L10n.String(channel.Items.Count == 1 ? "startup.count.unit.one" : "startup.count.unit.other"),
            // The digits alone do not name a count — a screen reader must hear what they mean.
            L10n.String("startup.items %lld", channel.Items.Count)),
            72, 26, null, null, () => L10n.String("startup.count"));
        // Summary is the number of orphans, or none found.
        _title = new PainelText(() => channel.Orphans.Any() ? L10n.String("startup.summary.orphans %lld", channel.Orphans.Count()) : L10n.String("startup.summary.title"), 16, MonoTone.Text, null, FontWeights.SemiBold);
        // With no failure the text is empty and starts collapsed; ItemsMoved shows it only when a
        // failure exists.
        _failure = new PainelText(() => channel.Failure ?? "", 13, MonoTone.Warn) { Visibility = Visibility.Collapsed };
        _stats = new PainelText(() => $"{L10n.String("startup.stat.on")} {channel.OnCount} · {L10n.String("startup.stat.off")} {channel.OffCount} · {L10n.String("startup.stat.orphans")} {channel.Orphans.Count()}", 12, MonoTone.Muted, PainelFonts.Mono, null, false);

        // The label carries the orphan count, so it must be refreshed each time the items change.
        _remove = new PainelButton(() => L10n.String("startup.remove.orphans %lld", channel.Orphans.Count()), channel.AskAboutOrphans, KeyKind.Accent, KeySize.Large, null, true)
        { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };

        var layout = new Grid { RowSpacing = 14 };
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // The list's row takes whatever height the summary and the bar leave, so a long list
        // scrolls inside its card instead of pushing the bar off the view.
        layout.RowDefinitions.Add(new RowDefinition());
        layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // With horizontal scrolling off, rows are held to the lane's width and cannot run past it
        // sideways.
        var lane = new ScrollViewer { IsTabStop = false, HorizontalScrollMode = ScrollMode.Disabled, Content = _rows };
        var listCard = new PanelCard(lane, false, 18, new Thickness(14, 8, 14, 8));
        AutomationProperties.SetName(_rows, L10n.String("startup.list"));
        var actions = ActionBar();
        Grid.SetRow(listCard, 1);
        Grid.SetRow(actions, 2);
        layout.Children.Add(Summary());
        layout.Children.Add(listCard);
        layout.Children.Add(actions);
        Content = layout;
        // Ctrl+R reads the items again.
        var rescan = new KeyboardAccelerator { Key = VirtualKey.R, Modifiers = VirtualKeyModifiers.Control };
        // Marking the press handled stops Ctrl+R from reaching other accelerators once the list
        // has been read again.
        rescan.Invoked += (_, args) => { args.Handled = true; channel.Read(); };
        KeyboardAccelerators.Add(rescan);
        // Hidden placement keeps the shortcut from adding its own tooltip; the rescan button in
        // the summary is what shows it exists.
        KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
    }

    private FrameworkElement Summary()
    {
            // Rescan reads again from the summary itself — an accelerator alone
            // would not show that it is there.
            var control = new Grid { ColumnDefinitions =
            {
                new ColumnDefinition(),
                new ColumnDefinition { Width = GridLength.Auto }
            } };
            var rescan = new PainelButton(() => L10n.Painel("phase.rescan"), _channel.Read, KeyKind.Raised, KeySize.Regular, PainelIcon.Rescan);
            Grid.SetColumn(rescan, 1);
            control.Children.Add(new MonoLabel(() => ChannelInfo.Header(Channel.Startup), MonoTone.Muted, 12, 0.16, false, true, false));
            control.Children.Add(rescan);

            var texts = new StackPanel { Spacing = 4, VerticalAlignment = VerticalAlignment.Center };
            texts.Children.Add(_title);
            texts.Children.Add(new PainelText(() => L10n.String("startup.summary.detail"), 13, MonoTone.Muted));
            texts.Children.Add(_stats);
            texts.Children.Add(_failure);

            var line = new Grid { ColumnSpacing = 24 };
            line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            line.ColumnDefinitions.Add(new ColumnDefinition());
            line.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            line.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            line.Children.Add(new ScaledWidth(_count, 230));
            line.Children.Add(texts);
            line.SizeChanged += (_, _) =>
            {
                // Counter and title sharing a row gave the lane to whichever
                // measured wider, and the title wrapped one word a line under it
                // while the counter sat at full width. Beside needs both lines
                // whole; short of that the title takes the second row itself.
                var narrow = line.ActualWidth < PainelContext.Metric(SummaryFitsBeside);
                // When narrow, the texts drop to the second row and span both columns, leaving the
                // counter alone on the first.
                Grid.SetColumn(texts, narrow ? 0 : 1);
                Grid.SetRow(texts, narrow ? 1 : 0);
                Grid.SetColumnSpan(texts, narrow ? 2 : 1);
            };
            // The wide form is the start state until the first SizeChanged decides otherwise.
            Grid.SetColumn(texts, 1);

        return new PanelCard(new StackPanel { Spacing = 10, Children = { control, line } }, false, 18, new Thickness(24, 16, 24, 16));
    }

    private FrameworkElement ActionBar()
    {
        // One bar, two sides: the note tells a reader where login items live, and
        // Remove sits beside it.
        var layout = new Grid { ColumnSpacing = 14 };
        layout.ColumnDefinitions.Add(new ColumnDefinition());
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var open = new PainelButton(() => L10n.String("startup.loginItems.open"), StartupChannel.OpenWindowsPage)
        {
            VerticalAlignment = VerticalAlignment.Center,
            // What the note says, in voice.
            Spoken = () => L10n.String("startup.loginItems.open") + ", " + L10n.String("startup.loginItems.note")
        };
        Grid.SetColumn(open, 1);
        var note = new PainelText(() => L10n.String("startup.loginItems.note"), 13, MonoTone.Muted) { VerticalAlignment = VerticalAlignment.Center };
        layout.Children.Add(note);
        layout.Children.Add(open);

        // In the narrow form the note is gone; the button's tooltip still
        // carries its full words.
        var card = new PanelCard(layout, false, 18, new Thickness(22, 10, 22, 10));
        var bar = new Grid { ColumnSpacing = 14 };
        bar.ColumnDefinitions.Add(new ColumnDefinition());
        bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var remove = new ScaledWidth(_remove, 420);
        Grid.SetColumn(remove, 1);
        bar.Children.Add(card);
        bar.Children.Add(remove);
        // The tooltip is always set, not only when narrow, so the note's words never depend on the
        // bar having been measured.
        ToolTipService.SetToolTip(open, L10n.String("startup.loginItems.note"));
        bar.SizeChanged += (_, _) =>
        {
            // The breakpoint goes through PainelContext.Metric, so it scales with the same factor
            // as the rest of the panel.
            var narrow = bar.ActualWidth < PainelContext.Metric(BarFitsNote);
            note.Visibility = narrow ? Visibility.Collapsed : Visibility.Visible;
            // The narrow bar also shrinks Remove from 420 to 320 base width, giving the card the
            // room the note no longer takes.
            remove.Base = narrow ? 320 : 420;
        };
        // The whole bar is held to a base height of 84, scaled like the other metrics.
        return new ScaledHeight(bar, 84);
    }

    /// <summary>Builds the list from the channel's items, section by section.</summary>
    public void Rebuild()
    {
        // Clearing first keeps a rescan from stacking a second copy of every row under the first.
        _rows.Children.Clear();
        // Sections appear in the order StartupSection declares them, whatever order the items
        // arrive in.
        foreach (var section in Enum.GetValues<StartupSection>())
        {
            var inSection = _channel.Items.Where(item => item.Section == section).ToList();
            // A section with no items gets no heading, so an empty passage never shows.
            if (inSection.Count == 0) continue;
            _rows.Children.Add(new SectionHeader(section));
            foreach (var item in inSection)
                _rows.Children.Add(new StartupRow(_channel, item));
        }
        ItemsMoved();
    }

    /// <summary>A row changed state: the rows and the summary read again.</summary>
    public void ItemsMoved()
    {
        // Rows update before the summary so the counts read below reflect each row's current
        // state.
        foreach (var row in _rows.Children.OfType<StartupRow>()) row.Update();
        _count.Refresh();
        _title.Refresh();
        _stats.Refresh();
        _failure.Refresh();
        // The failure line takes space only while the channel holds a failure; an empty string
        // alone would still leave a gap in the stack.
        _failure.Visibility = _channel.Failure is null ? Visibility.Collapsed : Visibility.Visible;
        _remove.Refresh();
        // Remove is live only while there are orphans and no item is busy, so a second removal
        // cannot start while one is still running.
        _remove.IsEnabled = _channel.Orphans.Any() && _channel.Busy.Count == 0;
    }

    /// <summary>
    /// Nothing reads again here; updates arrive through Rebuild and ItemsMoved instead.
    /// </summary>
    public override void Refresh() { }

    /// <summary>A section heading — a passage of the page, not a row of it.</summary>
    private sealed class SectionHeader : UserControl
    {
        public SectionHeader(StartupSection section)
        {
            var (title, hint) = section switch
            {
                StartupSection.LoginItems => ("startup.section.loginItems", "startup.section.loginItems.hint"),
                StartupSection.LaunchTasks => ("startup.section.agents", "windows.startup.tasks.hint"),
                _ => ("startup.section.services", "windows.startup.services.hint")
            };
            var words = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Padding = new Thickness(8, 14, 8, 6) };
            words.Children.Add(new MonoLabel(() => L10n.String(title), MonoTone.Muted, 11, 0.16, false, false, false).Silent());
            words.Children.Add(new PainelText(() => L10n.String(hint), 12, MonoTone.Faint, null, null, false).Silent());
            // As a level-2 heading, a screen reader can jump between sections.
            AutomationProperties.SetHeadingLevel(this, AutomationHeadingLevel.Level2);
            // Headings are not tab stops; focus moves only between rows.
            IsTabStop = false;
            Content = SpokenRow.Make(words, () => L10n.String(title), AutomationControlType.Text,
                () => L10n.String(hint));
        }
    }
}
