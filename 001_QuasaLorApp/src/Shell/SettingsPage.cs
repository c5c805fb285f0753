/*
 * Builds the settings page as a set of cards, each made by its own builder method and placed by
 * Group under a small title. The cards sit in two equal columns, with a full-width grid of
 * promotion cards beneath them. The system, appearance and schedule cards write each change into
 * the shared AppSettings object and then call the save callback. The licence and update cards
 * follow their service's Changed event only while they are loaded. The ledger card rebuilds itself
 * only after a reset. Nested view classes supply text that re-reads its source on refresh,
 * dividers, a row that stacks when narrow, permission rows and promotion cards.
 */
using QuasaLor.App.Channels;
using QuasaLor.Core;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Schedule;
using QuasaLor.Core.Settings;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Settings;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Windows.Foundation;
using Windows.UI.Text;

namespace QuasaLor.App.Shell;

/// <summary>
/// The preferences destination of the sidebar. On a wide window the groups stand side by side
/// in two columns, with the family's other apps below them.
/// </summary>
internal sealed partial class SettingsPage : PainelView
{
    /// <summary>Space between the groups and between the two columns.</summary>
    private const double GroupSpacing = 22;

    /// <summary>Length of the trial, in days.</summary>
    private const int TrialDays = 7;

    /// <summary>
    /// Byte thresholds offered by the schedule card's minimum picker, in segment order, so a picker
    /// index maps straight to an entry here. For example, index 2 is 5_000_000_000 bytes. The saved
    /// minimum is looked up here by exact value.
    /// </summary>
    private static readonly long[] Minimums = [500_000_000L, 1_000_000_000L, 5_000_000_000L, 10_000_000_000L];

    /// <summary>
    /// Set by Cleaning while the constructor builds the page, and used by FocusFirst. It stays null
    /// only if Cleaning has not run.
    /// </summary>
    private SegmentedPicker? _destination;
    /// <summary>
    /// Filled by Permissions during construction, in display order, and walked by ReadPermissions
    /// so the rows can pick up state changes made outside the app.
    /// </summary>
    private readonly List<PermissionRow> _permissions = [];

    /// <summary>
    /// The builders run in the order of the column initialisers, so Cleaning has set _destination
    /// and Permissions has filled _permissions before the constructor returns. Only Cleaning and
    /// Permissions touch instance fields; every other builder is static and works only through its
    /// parameters.
    /// </summary>
    public SettingsPage(AppSettings settings, PainelTheme theme, Action save, Action<bool> setTray,
                        Action<RemovalMode> setRemoval, Action reviewWelcome, AppServices services)
    {
        // Column one holds the licence, updates and how the app behaves; column two what
        // QuasaLor is allowed to do, when it scans and what it has freed.
        var firstColumn = new StackPanel
        {
            Spacing = GroupSpacing,
            Children =
            {
                Group("settings.license.title", LicenceCard(services)),
                Group("settings.updates.title", UpdatesCard(services)),
                Group("settings.cleaning.section", Cleaning(settings, setRemoval)),
                Group("settings.group.system", SystemCard(settings, save, setTray, reviewWelcome)),
                Group("settings.group.appearance", Appearance(settings, theme, save)),
            }
        };
        // The second column receives its grid column index below; without that call it would share
        // column zero with the first column and be drawn over it.
        var secondColumn = new StackPanel
        {
            Spacing = GroupSpacing,
            Children =
            {
                Group("settings.permissions.section", Permissions()),
                Group("settings.schedule.section", ScheduleCard(settings, save)),
                Group("settings.ledger.section", LedgerCard(services.Ledger)),
            }
        };

        // The two column definitions have no width set, so they take the default star size and
        // split the width evenly between the two stacks.
        var grid = new Grid { ColumnSpacing = GroupSpacing };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.Children.Add(firstColumn);
        Grid.SetColumn(secondColumn, 1);
        grid.Children.Add(secondColumn);

        var holder = new StackPanel
        {
            Spacing = GroupSpacing,
            Padding = new Thickness(20, 8, 20, 20),
        };
        // The holder stacks the two-column grid above the promotion grid, so the promotions span
        // the full width under both columns.
        holder.Children.Add(grid);

        // The family's other apps, across both columns.
        holder.Children.Add(Group("settings.more.section", MoreApps()));

        Content = FillOrScroll.Make(holder);
    }

    /// <summary>The window's initial focus goes to the destination picker's selection.</summary>
    public void FocusFirst()
    {
        // Does nothing when the picker has not been built, because of the null-conditional call.
        _destination?.FocusSelected();
    }

    /// <summary>
    /// Re-reads every permission.
    /// </summary>
    public void ReadPermissions()
    {
        // Each row compares the fresh state with the one it last drew and redraws only on a
        // difference. Calling this often is therefore cheap when nothing has changed.
        foreach (var row in _permissions)
        {
            row.Read();
        }
    }

    /// <summary>
    /// An empty override: the page itself has nothing to recolour, and each child view refreshes
    /// itself.
    /// </summary>
    public override void Refresh()
    {
        // Every row on this page draws its own colours; nothing is pushed here.
    }

    /// <summary>
    /// One group on the page: a small area label stating what it holds, above its body.
    /// </summary>
    private static FrameworkElement Group(string titleKey, FrameworkElement body) =>
        new StackPanel
        {
            Spacing = 10,
            Children =
            {
                new MonoLabel(() => L10n.String(titleKey), MonoTone.Muted, 11, 0.2, false, true, false),
                body,
            }
        };

    /// <summary>
    /// The picker's initial index is 0 for RemovalMode.Recycle and 1 for every other mode. The
    /// selection is sent only to setRemoval; this method neither writes settings.Removal nor calls
    /// save itself.
    /// </summary>
    private FrameworkElement Cleaning(AppSettings settings, Action<RemovalMode> setRemoval)
    {
        var destination = new SegmentedPicker(
            () => L10n.String("settings.cleaning.title"),
            new[]
            {
                new SegmentOption(() => L10n.String("settings.cleaning.trash"), () => L10n.Painel("destination.trash")),
                new SegmentOption(() => L10n.String("settings.cleaning.delete"), () => L10n.Painel("destination.delete")),
            },
            settings.Removal == RemovalMode.Recycle ? 0 : 1);
        // Kept so FocusFirst can move the window's first focus to this picker's selected segment.
        _destination = destination;
        // Index 0 maps back to Recycle and any other index to Delete, which mirrors the initial
        // index chosen above.
        destination.SelectionChanged += index =>
            setRemoval(index == 0 ? RemovalMode.Recycle : RemovalMode.Delete);

        var stack = new StackPanel { Spacing = 2 };
        // The title is silent because the picker already carries the same text as its own label,
        // so assistive technology hears it once, from the picker.
        stack.Children.Add(new PageText(() => L10n.String("settings.cleaning.title"), 14, MonoTone.Text,
                                        silent: true));
        stack.Children.Add(new PageText(() => L10n.String("settings.cleaning.subtitle"), 12, MonoTone.Muted));
        return new PanelCard(new TitledRow(stack, destination));
    }

    private static FrameworkElement SystemCard(AppSettings settings, Action save, Action<bool> setTray,
                                               Action reviewWelcome)
    {
        // Each toggle below writes its setting before calling save, so the saved file holds the
        // new value. The tray toggle also calls setTray in between, so the tray follows the switch
        // at once.
        var tray = new PainelToggle(() => L10n.String("settings.toggle.menuBar"), settings.ShowInTray);
        tray.Changed += on =>
        {
            settings.ShowInTray = on;
            setTray(on);
            save();
        };

        var sounds = new PainelToggle(() => L10n.String("settings.toggle.sounds"), settings.PanelSounds);
        sounds.Changed += on =>
        {
            settings.PanelSounds = on;
            // Sets the sound switch on the panel as well as in settings, so the new choice takes
            // effect without a restart.
            PainelSound.Enabled = on;
            save();
        };

        // Launch at login is read from the system rather than from AppSettings. Its change handler
        // goes straight to WindowsPermissions.SetStartupApp, so nothing is saved in settings for
        // it.
        var login = new PainelToggle(() => L10n.String("settings.toggle.launchAtLogin"),
                                     WindowsPermissions.StartupApp() == PermissionState.Allowed);
        login.Changed += WindowsPermissions.SetStartupApp;

        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(tray);
        stack.Children.Add(new Rule());
        stack.Children.Add(login);
        stack.Children.Add(new Rule());
        stack.Children.Add(sounds);
        stack.Children.Add(new Rule());

        var outdated = new PainelToggle(() => L10n.String("settings.toggle.outdatedApps"),
                                        settings.NotifyOutdated);
        outdated.Changed += on =>
        {
            settings.NotifyOutdated = on;
            save();
        };
        stack.Children.Add(outdated);
        stack.Children.Add(new Rule());

        // Calls the reviewWelcome callback supplied by the caller; the card only places the
        // button.
        stack.Children.Add(new PainelButton(() => L10n.String("menu.help.onboarding"), reviewWelcome)
        {
            HorizontalAlignment = HorizontalAlignment.Left,
        });

        // Shown only when a crash log exists.
        if (CrashLog.Exists)
        {
            stack.Children.Add(new Rule());
            stack.Children.Add(new PageText(() => L10n.String("windows.settings.crashLog.hint"), 12, MonoTone.Muted));
            stack.Children.Add(new PainelButton(() => L10n.String("windows.settings.crashLog.show"), CrashLog.Reveal)
            {
                HorizontalAlignment = HorizontalAlignment.Left,
            });
        }
        return new PanelCard(stack);
    }

    /// <summary>
    /// Each choice writes the setting, pushes it to its live consumer (the theme or L10n), then
    /// saves. Because the theme and language are changed in place, the rest of the UI can follow
    /// without a restart.
    /// </summary>
    internal static FrameworkElement Appearance(AppSettings settings, PainelTheme theme, Action save)
    {
        var stack = new StackPanel { Spacing = 10 };

        // Choice rows name themselves; the swatch row is the accent picker and says so.
        var appearance = Choice("settings.theme.title",
                                ["settings.theme.dark", "settings.theme.light", "settings.theme.system"],
                                (int)settings.Appearance, index =>
                                {
                                    settings.Appearance = (AppearanceChoice)index;
                                    theme.Appearance = settings.Appearance;
                                    save();
                                });

        var accent = new AccentPicker(() => L10n.String("settings.accent.title"), settings.Accent);
        accent.Changed += choice =>
        {
            settings.Accent = choice;
            theme.Accent = choice;
            save();
        };

        // Same index rule as the theme row: the keys must follow the order of AppLanguageChoice,
        // here system, Portuguese, English.
        var language = Choice("settings.language.title",
                              new[] { "settings.language.system", "settings.language.portuguese", "settings.language.english" },
                              (int)settings.Language, index =>
                              {
                                  settings.Language = (AppLanguageChoice)index;
                                  // The chosen option and the current UI culture name are passed
                                  // to AppLanguage.Resolve, which sets the language used by every
                                  // L10n lookup and by the Culture property below.
                                  L10n.Language = AppLanguage.Resolve(settings.Language,
                                      System.Globalization.CultureInfo.CurrentUICulture.Name);
                                  save();
                              });

        stack.Children.Add(appearance);
        stack.Children.Add(new Rule());
        stack.Children.Add(new TitledRow(new PageText(() => L10n.String("settings.accent.title"), 14, MonoTone.Text,
                                                      silent: true), accent));
        stack.Children.Add(new Rule());
        stack.Children.Add(language);
        return new PanelCard(stack);
    }

    /// <summary>
    /// Builds a title plus segmented picker whose options are looked up again from their keys on
    /// each refresh. The title is used both as the picker's name and as the visible label, and the
    /// visible copy is silent so it is not announced twice.
    /// </summary>
    private static FrameworkElement Choice(string titleKey, string[] optionKeys, int selected, Action<int> changed)
    {
        var options = new List<SegmentOption>();
        options.AddRange(optionKeys.Select(key => new SegmentOption(() => L10n.String(key))));

        // The selected index is passed through unchecked, so callers must supply an index that
        // lies within optionKeys.
        var picker = new SegmentedPicker(() => L10n.String(titleKey), options, selected);
        picker.SelectionChanged += changed;
        return new TitledRow(new PageText(() => L10n.String(titleKey), 14, MonoTone.Text, silent: true), picker);
    }

    /// <summary>
    /// The administrator row gets no reader and no settings page, so it always shows the whenNeeded
    /// state and has no open button. The other two rows read their state from WindowsPermissions
    /// and open the matching ms-settings page.
    /// </summary>
    private FrameworkElement Permissions()
    {
        _permissions.Add(new PermissionRow("windows.permissions.admin", "windows.permissions.admin.reason", null, null));
        _permissions.Add(new PermissionRow("settings.permissions.notifications", "settings.permissions.notifications.reason",
            WindowsPermissions.Notifications, "ms-settings:notifications"));
        _permissions.Add(new PermissionRow("settings.permissions.loginItem", "settings.permissions.loginItem.reason",
            WindowsPermissions.StartupApp, "ms-settings:startupapps"));

        var stack = new StackPanel { Spacing = 12 };
        // A divider follows every row, the last one included, so the footnote sits below a rule
        // like the rows above it.
        foreach (var row in _permissions)
        {
            stack.Children.Add(row);
            stack.Children.Add(new Rule());
        }

        // The footnote last: it explains the section, it does not label any one row.
        stack.Children.Add(new PageText(() => L10n.String("settings.permissions.footnote"), 12, MonoTone.Muted));
        return new PanelCard(stack);
    }

    /// <summary>
    /// Cross-promotion of the family's other apps: four cards, each opening its site in the
    /// browser, in the language the app is shown in.
    /// </summary>
    private static FrameworkElement MoreApps()
    {
        // Two star columns and two auto-height rows, so four cards fill a two-by-two grid.
        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 12 };
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new() { Height = GridLength.Auto });

        (string Icon, string Name, string Pt, string En)[] apps =
        [
            ("dock", "PrimoDock", "https://dock.vendor.example/", "https://dock.vendor.example/en/"),
            ("engine", "PrimoEngine", "https://engine.vendor.example/", "https://engine.vendor.example/en/"),
            ("flecha", "Flecha", "https://arrow.vendor.example/pt-br/", "https://arrow.vendor.example/"),
            ("rec", "PrimoRec", "https://rec.vendor.example/", "https://rec.vendor.example/en/"),
        ];
        // Cards are placed row by row: column i % 2 and row i / 2. For example, i = 2 lands in
        // column 0 of row 1, and i = 3 lands in column 1 of row 1.
        for (var i = 0; i < apps.Length; i++)
        {
            var (icon, name, pt, en) = apps[i];
            // The site is chosen each time the card is pressed, not when it is built. A language
            // code starting with "pt" (ordinal, case-sensitive) picks the Pt address; any other
            // language picks En.
            var card = new AppCard(icon, name, () => L10n.Language.StartsWith("pt", StringComparison.Ordinal) ? pt : en);
            Grid.SetColumn(card, i % 2);
            Grid.SetRow(card, i / 2);
            grid.Children.Add(card);
        }
        return grid;
    }

    /// <summary>Opens a web address or a system settings page with the shell.</summary>
    private static void Open(string target)
    {
        // UseShellExecute must be true so the shell resolves the target through its registered
        // handler, whether it is a web address or an ms-settings: page. Without it, Process.Start
        // would try to run the string as an executable.
        Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
    }

    /// <summary>
    /// Built again from L10n.Language on every read, so dates and day names follow a language
    /// change as soon as the text is refreshed.
    /// </summary>
    private static CultureInfo Culture => CultureInfo.GetCultureInfo(L10n.Language);

    /// <summary>
    /// A title stacked above its control with 6 units between them, the vertical alternative to
    /// TitledRow.
    /// </summary>
    private static FrameworkElement Row(string titleKey, FrameworkElement control) =>
        new StackPanel
        {
            Spacing = 6,
            Children =
            {
                new PageText(() => L10n.String(titleKey), 13, MonoTone.Text, silent: true),
                control,
            }
        };

    /// <summary>The licence card, redrawn whenever the licence status changes while it is shown.</summary>
    private static FrameworkElement LicenceCard(AppServices services)
    {
        // The card keeps this host and swaps only its content, so the outer PanelCard survives
        // each redraw.
        var host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, IsTabStop = false };
        // The status last drawn. Redraw compares against it so a Changed event that leaves the
        // status as it was does not rebuild the body.
        LicenceStatus? drawn = null;

        void Redraw()
        {
            var status = services.Licence.Status;
            if (status == drawn)
            {
                return;
            }
            drawn = status;
            host.Content = LicenceBody(services);
        }

        // The first draw happens at once, before any subscription, so the card has a body and a
        // remembered status as soon as it is created.
        Redraw();
        // The handler is attached on Loaded and removed on Unloaded, so the licence service holds
        // no reference to the card while the page is not shown. A change that happens while the
        // card is unloaded is drawn only on the next Changed event.
        host.Loaded += (_, _) => services.Licence.Changed += Redraw;
        host.Unloaded += (_, _) => services.Licence.Changed -= Redraw;
        return new PanelCard(host, true);
    }

    private static FrameworkElement LicenceBody(AppServices services)
    {
        var licence = services.Licence;
        var column = new StackPanel { Spacing = 12 };

        var header = new Grid { ColumnSpacing = 12 };
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // Every case builds a fixed string now, so the header text changes only when the whole
        // body is rebuilt. For a trial with DaysLeft 3 the text combines the trial label with the
        // days value built from 3 and TrialDays 7. GateOff and any other status fall to the muted
        // not-activated text.
        var (state, tone) = licence.Status switch
        {
            LicenceStatus.Trial trial => (L10n.Painel("meter.trial.label") + " · " +
                                          L10n.Painel("meter.days.value", trial.DaysLeft, TrialDays), MonoTone.Warn),
            LicenceStatus.Lapsed => (L10n.String("settings.license.trialOver"), MonoTone.Warn),
            LicenceStatus.Licensed => (L10n.String("settings.license.active"), MonoTone.Ok),
            _ => (L10n.String("settings.license.notActivated"), MonoTone.Muted),
        };
        header.Children.Add(new MonoLabel(() => state, tone, 11, 0.14, false, false, true));

        // The LED meter appears only during a trial, in the header's auto-width second column,
        // sized from the days left out of TrialDays.
        if (licence.Status is LicenceStatus.Trial current)
        {
            var meter = LedMeter.Trial(current.DaysLeft, TrialDays, MeterTint.Accent, 8, 2);
            meter.Width = PainelContext.Metric(120);
            Grid.SetColumn(meter, 1);
            header.Children.Add(meter);
        }
        column.Children.Add(header);

        var error = new LicenceErrorLine();

        // GateOff shows only an explanatory line. Licensed shows the key and a deactivate action.
        // Every other status, Trial and Lapsed included, shows the key entry and the buy offer.
        switch (licence.Status)
        {
            case LicenceStatus.GateOff:
                column.Children.Add(new PainelText(() => L10n.String("windows.license.gateOff"), 13, MonoTone.Text,
                                                   null, null, true, false, false, false, 0));
                break;

            case LicenceStatus.Licensed licensed:
            {
                var keyRow = new Grid { ColumnSpacing = 12 };
                keyRow.ColumnDefinitions.Add(new ColumnDefinition());
                keyRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var masked = licensed.Receipt.MaskedKey;
                // Takes the last five characters, or the whole key when it is shorter. For
                // example, a 3-character mask gives Substring(0), the full mask. This tail is what
                // the spoken description reads.
                var last = masked.Substring(masked.Length - Math.Min(5, masked.Length));
                // The key's visible label is silent; the spoken row announces it with the key's
                // name and a description that reads only the tail.
                var key = new MonoLabel(() => masked, MonoTone.Text, 12, 0, false, false, true).Silent();
                key.VerticalAlignment = VerticalAlignment.Center;
                keyRow.Children.Add(SpokenRow.Make(key, () => L10n.String("settings.license.key"),
                    AutomationControlType.Text, () => L10n.String("settings.license.maskedKey.a11y %@", last)));

                PainelButton? deactivate = null;

                // The task is started before the first Refresh, so the button label sees
                // licence.IsWorking and reads as deactivating. The second Refresh restores the
                // label after the await. The button variable is declared before this function but
                // assigned after it, so the null-conditional calls cover that gap.
                async void Deactivate()
                {
                    var pending = licence.DeactivateAsync();
                    deactivate?.Refresh();
                    var outcome = await pending;
                    deactivate?.Refresh();
                    if (outcome.Succeeded)
                    {
                        PainelA11y.Announce(column, L10n.String("settings.license.deactivated.announce"), false);
                    }
                    else
                    {
                        error.Show(LicenceText.Failure(outcome));
                    }
                }

                // Pressing the button only opens a confirmation dialog; Deactivate runs only when
                // the user confirms.
                deactivate = new PainelButton(
                    () => L10n.String(licence.IsWorking ? "settings.license.deactivating" : "settings.license.deactivate"),
                    () => PainelDialog.Present(() => L10n.String("settings.license.deactivate.title"),
                                               () => L10n.String("settings.license.deactivate.message"),
                                               () => L10n.String("settings.license.deactivate.confirm"),
                                               Deactivate));
                Grid.SetColumn(deactivate, 1);
                keyRow.Children.Add(deactivate);
                column.Children.Add(keyRow);
                column.Children.Add(error);

                // The end of update eligibility is shown as a short date in the app's culture. It
                // turns into the warning wording and tone once that moment is earlier than the
                // current time.
                var until = licensed.Receipt.UpdatesUntil.ToLocalTime().ToString("d", Culture);
                var ended = licensed.Receipt.UpdatesUntil < DateTimeOffset.Now;
                column.Children.Add(new MonoLabel(
                    () => L10n.String(ended ? "settings.license.updatesEnded %@" : "settings.license.updatesUntil %@", until),
                    ended ? MonoTone.Warn : MonoTone.Faint, 10, 0.08, false, false, true));
                break;
            }

            default:
            {
                var field = new LicenceKeyField(false);
                var entry = new Grid { ColumnSpacing = 8 };
                entry.ColumnDefinitions.Add(new ColumnDefinition());
                entry.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                entry.Children.Add(field);

                PainelButton? activate = null;

                // Returns early on an empty key or while a request is running. This matters
                // because Enter in the field calls this directly, bypassing the button's enabled
                // state. As with Deactivate, the call is started before Refresh so the label shows
                // the activating text.
                async void Activate()
                {
                    if (field.Key.Length == 0 || licence.IsWorking)
                    {
                        return;
                    }
                    error.Show(null);
                    var pending = licence.ActivateAsync(field.Key);
                    activate?.Refresh();
                    var outcome = await pending;
                    activate?.Refresh();
                    if (outcome.Succeeded)
                    {
                        PainelA11y.Announce(column, L10n.String("license.activated.announce"), false);
                    }
                    else
                    {
                        error.Show(LicenceText.Failure(outcome));
                    }
                }

                // Starts disabled and is enabled by the field's Changed handler only while the
                // typed key is non-empty.
                activate = new PainelButton(
                    () => L10n.String(licence.IsWorking ? "license.activating" : "settings.license.activate"),
                    Activate, KeyKind.Accent)
                {
                    IsEnabled = false,
                };
                Grid.SetColumn(activate, 1);
                entry.Children.Add(activate);
                field.Changed += () => activate.IsEnabled = field.Key.Length > 0;
                field.Submitted += Activate;
                column.Children.Add(entry);
                column.Children.Add(error);

                var pitch = new Grid { ColumnSpacing = 12 };
                pitch.ColumnDefinitions.Add(new ColumnDefinition());
                pitch.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                pitch.Children.Add(new PainelText(() => L10n.String("settings.license.pitch"), 12, MonoTone.Muted,
                                                  null, null, true, false, false, false, 0));

                // The currency is read once, when the body is built; the visible and spoken labels
                // format the same currency, one for display and one for speech.
                var currency = services.Settings.PriceCurrency;
                var buy = new PainelButton(
                    () => L10n.String("settings.license.buyPrice %@", LicenceText.Price(currency)),
                    () => LicenceText.OpenBuyPage(licence, currency), KeyKind.Accent)
                {
                    Spoken = () => L10n.String("settings.license.buyPrice %@", LicenceText.SpokenPrice(currency)),
                };
                Grid.SetColumn(buy, 1);
                pitch.Children.Add(buy);
                column.Children.Add(pitch);
                column.Children.Add(new MonoLabel(() => L10n.String("settings.license.footnote"),
                                                  MonoTone.Faint, 10, 0.08, false, false, true));
                break;
            }
        }
        return column;
    }

    /// <summary>The update card: the running version, the updater's status and its one action.</summary>
    private static FrameworkElement UpdatesCard(AppServices services)
    {
        var updater = services.Updater;
        var licence = services.Licence;
        // A local function rather than a stored value, so each Sync checks the licence status as
        // it is at that moment.
        bool Licensed() => licence.Status is LicenceStatus.Licensed;
        var currency = services.Settings.PriceCurrency;
        var version = AppVersion.Of(Assembly.GetEntryAssembly());

        // The minimum height keeps the card from jumping as the status text changes length between
        // stages.
        var status = new PainelText(updater.StatusText, 13, MonoTone.Text, null, null, true, false, false, false, 0)
        {
            MinHeight = PainelContext.Metric(36),
        };

        // The price formatter is passed in so the same stage switch serves both the visible label
        // (LicenceText.Price) and the spoken one (LicenceText.SpokenPrice).
        string Label(Func<PriceCurrency, string> price) => updater.Stage switch
        {
            UpdateStage.Ready => L10n.String("windows.update.restart"),
            UpdateStage.Withheld => L10n.String("windows.update.buyYear %@", price(currency)),
            _ => L10n.String("settings.about.checkForUpdates"),
        };

        // Mirrors Label case for case: Ready asks before restarting to update, Withheld opens the
        // buy page, and every other stage starts a check. The check's task is not awaited here;
        // the result arrives through updater.Changed and Sync.
        void Press()
        {
            switch (updater.Stage)
            {
                case UpdateStage.Ready:
                    PainelDialog.Present(() => L10n.String("windows.update.restart"),
                                         () => L10n.String("windows.update.restart.message"),
                                         () => L10n.String("windows.update.restart"),
                                         updater.RestartToUpdate);
                    break;
                case UpdateStage.Withheld:
                    LicenceText.OpenBuyPage(licence, currency);
                    break;
                default:
                    updater.CheckAsync();
                    break;
            }
        }

        var key = new PainelButton(() => Label(LicenceText.Price), Press)
        {
            Spoken = () => Label(LicenceText.SpokenPrice),
        };

        void Sync()
        {
            status.Refresh();
            key.Refresh();
            // Disabled while the updater is busy, so a second check cannot be started on top of
            // the first.
            key.IsEnabled = !updater.IsWorking;
            // The && binds tighter than ||. The button is hidden when the stage is Idle, or when
            // it is Withheld and the licence is not Licensed. For example, Withheld with a
            // Licensed status leaves the button visible with the buy label.
            key.Visibility = updater.Stage == UpdateStage.Idle || updater.Stage == UpdateStage.Withheld && !Licensed()
                ? Visibility.Collapsed
                : Visibility.Visible;
            // Depends on the declaration order of UpdateStage: every stage from UpToDate through
            // Failed, inclusive, is announced as a settled result.
            if (updater.Stage is >= UpdateStage.UpToDate and <= UpdateStage.Failed)
            {
                PainelA11y.Announce(status, updater.StatusText(), false);
            }
        }

        var stack = new StackPanel
        {
            Spacing = 10,
            Children =
            {
                new MonoLabel(() => L10n.String("settings.about.version %@", version), MonoTone.Muted, 11, 0.14,
                              false, false, false),
                status,
                key,
            }
        };
        // Sync runs right after subscribing so a stage change made while the card was not shown is
        // drawn at once. Until the first Loaded, the button keeps its default visibility.
        stack.Loaded += (_, _) =>
        {
            updater.Changed += Sync;
            Sync();
        };
        stack.Unloaded += (_, _) => updater.Changed -= Sync;
        return new PanelCard(stack);
    }

    /// <summary>
    /// The scheduled scan: on or off, on which day of the week or of the month, in which part of
    /// that day, and how much it must find before the tray says so.
    /// </summary>
    private static FrameworkElement ScheduleCard(AppSettings settings, Action save)
    {
        var rule = settings.ScanSchedule.Rule;
        // Both days are kept, so going from weekly to monthly and back finds the day chosen before.
        var monthly = rule.Frequency.Day is not null;
        var weekday = rule.Frequency.Weekday ?? DayOfWeek.Sunday;
        var monthDay = rule.Frequency.Day ?? 1;
        var period = rule.Period;

        // The next-run time is computed again on each refresh from the current time and local time
        // zone, then shown in the app culture's full date-and-time pattern.
        var next = new PageText(() => settings.ScanSchedule.IsActive
            ? L10n.String("settings.schedule.next %@", settings.ScanSchedule.NextRun(DateTimeOffset.Now, TimeZoneInfo.Local)
                .ToLocalTime().ToString("f", Culture))
            : L10n.String("settings.schedule.off"), 12, MonoTone.Muted);

        // Every change of the rule goes through the schedule, which moves its base to now when it
        // is on, so a slot already past under the new rule does not run at once.
        void Apply()
        {
            // Only the day of the current frequency is used; the other one stays in its local so
            // it comes back if the frequency is switched again.
            var frequency = monthly ? ScanFrequency.Monthly(monthDay) : ScanFrequency.Weekly(weekday);
            settings.ScanSchedule = settings.ScanSchedule.ChangeRule(new ScanRule(frequency, period), DateTimeOffset.Now);
            save();
            next.Refresh();
        }

        var active = new PainelToggle(() => L10n.String("settings.schedule.toggle"), settings.ScanSchedule.IsActive);
        // Activate is given the current time, and Deactivate takes none. The schedule is replaced,
        // saved, and the next-run line is refreshed, in the same order as Apply.
        active.Changed += on =>
        {
            settings.ScanSchedule = on
                ? settings.ScanSchedule.Activate(DateTimeOffset.Now)
                : settings.ScanSchedule.Deactivate();
            save();
            next.Refresh();
        };

        // The week starts where the app's language starts it; the names follow a language change.
        var first = (int)Culture.DateTimeFormat.FirstDayOfWeek;
        // The order is rotated to start at the culture's first day. For example, when the first
        // day is Monday (1), offsets 0 to 6 give Monday through Sunday, and Sunday sits at index
        // 6. The order is fixed when the card is built, but the names are read from Culture on
        // each refresh.
        var days = Enumerable.Range(0, 7).Select(offset => (DayOfWeek)((first + offset) % 7)).ToArray();
        var weekdays = new SegmentedPicker(
            () => L10n.String("settings.schedule.day"),
            days.Select(day => new SegmentOption(() => Culture.DateTimeFormat.GetAbbreviatedDayName(day),
                                                 () => Culture.DateTimeFormat.GetDayName(day))).ToArray(),
            Array.IndexOf(days, weekday));
        // The index is mapped through the rotated array, not cast directly to DayOfWeek, because
        // index 0 is the culture's first day.
        weekdays.SelectionChanged += index =>
        {
            weekday = days[index];
            Apply();
        };

        // A day of the month is stepped, from 1 to 28, the last day every month has.
        var dayOfMonth = new MonoLabel(() => L10n.String("settings.schedule.dayOfMonth %lld", monthDay), MonoTone.Text,
                                       12, 0.1, true, false, false)
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        void Step(int by)
        {
            // The value is clamped, so pressing + at 28 leaves 28. It is still announced and
            // applied, which writes the schedule again with the same day.
            monthDay = Math.Clamp(monthDay + by, 1, 28);
            dayOfMonth.Refresh();
            PainelA11y.Announce(dayOfMonth, L10n.String("settings.schedule.dayOfMonth %lld", monthDay), false);
            Apply();
        }
        var stepper = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                new PainelButton(() => "−", () => Step(-1)) { Spoken = () => L10n.String("settings.schedule.earlier") },
                dayOfMonth,
                new PainelButton(() => "+", () => Step(1)) { Spoken = () => L10n.String("settings.schedule.later") },
            }
        };

        // The weekday picker and the stepper share the same grid cell (see dayRow), so only one of
        // them is made visible.
        void ShowDay()
        {
            weekdays.Visibility = monthly ? Visibility.Collapsed : Visibility.Visible;
            stepper.Visibility = monthly ? Visibility.Visible : Visibility.Collapsed;
        }
        ShowDay();

        // The option orders match: weekly then monthly, and the ScanPeriod values morning,
        // afternoon, evening.
        var frequencyRow = Choice("settings.schedule.frequency", ["settings.schedule.weekly", "settings.schedule.monthly"],
                               monthly ? 1 : 0, index =>
                               {
                                   // Index 1 is monthly, matching the option order weekly,
                                   // monthly.
                                   monthly = index == 1;
                                   ShowDay();
                                   Apply();
                               });
        var dayRow = new Grid { Children = { weekdays, stepper } };
        var periodRow = Choice("settings.schedule.period",
                          ["settings.schedule.morning", "settings.schedule.afternoon", "settings.schedule.evening"],
                          (int)period, index =>
                          {
                              // The picker index is cast to ScanPeriod, so the option keys must
                              // stay in the enum's order.
                              period = (ScanPeriod)index;
                              Apply();
                          });

        // A minimum saved outside the offered ones shows as the default until another is chosen.
        var chosen = Array.IndexOf(Minimums, settings.ScanMinimumBytes);
        var minimum = new SegmentedPicker(
            () => L10n.String("settings.schedule.minimum"),
            Minimums.Select(bytes => new SegmentOption(() => new ByteDisplay(bytes, null).Formatted,
                                                       () => new ByteDisplay(bytes, null).Spoken)).ToArray(),
            chosen >= 0 ? chosen : Array.IndexOf(Minimums, ScanSchedule.DefaultMinimumBytes));
        // The minimum is stored in settings directly and is not part of the rule, so it does not
        // go through Apply or move the schedule's base.
        minimum.SelectionChanged += index =>
        {
            settings.ScanMinimumBytes = Minimums[index];
            save();
        };

        var stack = new StackPanel { Spacing = 10 };
        stack.Children.Add(active);
        stack.Children.Add(new Rule());
        stack.Children.Add(frequencyRow);
        stack.Children.Add(new TitledRow(new PageText(() => L10n.String("settings.schedule.day"), 14, MonoTone.Text,
                                                      silent: true), dayRow));
        stack.Children.Add(periodRow);
        stack.Children.Add(new Rule());
        stack.Children.Add(new TitledRow(new PageText(() => L10n.String("settings.schedule.minimum"), 14, MonoTone.Text,
                                                      silent: true), minimum));
        stack.Children.Add(new Rule());
        stack.Children.Add(next);
        stack.Children.Add(new PageText(() => L10n.String("settings.schedule.footnote"), 12, MonoTone.Muted));
        return new PanelCard(stack);
    }

    /// <summary>The ledger card, redrawn in place after a reset.</summary>
    private static FrameworkElement LedgerCard(CleanupLedger ledger)
    {
        var host = new ContentControl { HorizontalContentAlignment = HorizontalAlignment.Stretch, IsTabStop = false };

        // Redraw passes itself to the body, so the reset button can rebuild the body in place.
        // Nothing else triggers a redraw.
        void Redraw() => host.Content = LedgerBody(ledger, Redraw);

        Redraw();
        return new PanelCard(host);
    }

    private static FrameworkElement LedgerBody(CleanupLedger ledger, Action redraw)
    {
        var column = new StackPanel { Spacing = 10 };
        // A zero or negative total shows only the empty message and none of the milestones,
        // channels or reset action.
        if (ledger.Total <= 0)
        {
            column.Children.Add(new PageText(() => L10n.String("settings.ledger.empty"), 13, MonoTone.Muted));
            return column;
        }

        column.Children.Add(new MonoLabel(
            () => ledger.Since is { } since
                ? L10n.String("ledger.freed") + " · " +
                  L10n.String("settings.ledger.since %@", since.ToLocalTime().ToString("d MMM yyyy", Culture))
                : L10n.String("ledger.freed"),
            MonoTone.Muted, 11, 0.16, false, false, true));
        column.Children.Add(LedNumber.Bytes(() => ledger.Total, 44, null, null, null, () => L10n.String("ledger.freed")));

        var milestones = new Grid { ColumnSpacing = 6 };
        // One equal-width column per milestone. A milestone counts as reached when a Reached entry
        // has exactly the same byte count; its colour and tone are fixed when the body is built.
        for (var i = 0; i < CleanupLedger.Milestones.Count; i++)
        {
            var mark = CleanupLedger.Milestones[i];
            var reached = ledger.Reached.FirstOrDefault(item => item.Bytes == mark);
            milestones.ColumnDefinitions.Add(new ColumnDefinition());

            var cell = new StackPanel { Spacing = 4 };
            cell.Children.Add(new Rectangle
            {
                Height = PainelContext.Metric(6),
                RadiusX = 2,
                RadiusY = 2,
                Fill = PainelBrushes.Brush(reached == null ? PainelContext.Palette.LedOff : PainelContext.Palette.Accent),
            });
            cell.Children.Add(new MonoLabel(() => new ByteDisplay(mark, null).Formatted,
                                            reached == null ? MonoTone.Faint : MonoTone.Text, 10, 0, false, false, false));

            // The spoken text carries the date a reached milestone was hit, or marks it as
            // pending. The visible cell itself has no date.
            var spoken = SpokenRow.Make(cell, () => reached != null
                ? L10n.String("ledger.milestone.a11y.reached %@ %@", new ByteDisplay(mark, null).Spoken,
                              reached.Date.ToLocalTime().ToString("d", Culture))
                : L10n.String("ledger.milestone.a11y.pending %@", new ByteDisplay(mark, null).Spoken),
                AutomationControlType.Text, null);
            Grid.SetColumn(spoken, i);
            milestones.Children.Add(spoken);
        }
        column.Children.Add(milestones);

        column.Children.Add(new PageText(
            () => ledger.NextMilestone is { } next
                ? L10n.String("ledger.next %@", new ByteDisplay(next, null).Formatted) + " · " +
                  L10n.String("ledger.remaining %@", new ByteDisplay(ledger.RemainingToNext.GetValueOrDefault(), null).Formatted)
                : L10n.String("ledger.all"),
            12, MonoTone.Muted));

        column.Children.Add(new Rule());
        column.Children.Add(new MonoLabel(() => L10n.String("settings.ledger.byChannel"), MonoTone.Muted, 11, 0.16,
                                          false, true, false));

        // Channels are listed from most bytes freed to least. Each title comes from the key
        // "channel.<id>.title", so every channel id needs a matching string.
        foreach (var (id, total) in ledger.PerChannel.OrderByDescending(pair => pair.Value.Bytes))
        {
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Func<string> title = () => L10n.String("channel." + id + ".title");
            row.Children.Add(new PageText(title, 13, MonoTone.Text, silent: true));

            Func<string> amount = () => new ByteDisplay(total.Bytes, null).Formatted + " · " +
                                        L10n.String("settings.ledger.cleanups %lld", total.Cleanups);
            var value = new PageText(amount, 12, MonoTone.Muted, silent: true);
            Grid.SetColumn(value, 1);
            row.Children.Add(value);

            // The title and amount functions feed both the visible texts and the spoken row, so
            // what is heard matches what is shown.
            column.Children.Add(SpokenRow.Make(row, title, AutomationControlType.Text, amount));
        }

        column.Children.Add(new Rule());
        column.Children.Add(new PageText(() => L10n.String("settings.ledger.reset.subtitle"), 12, MonoTone.Muted));
        // The confirmation text states the current total, read when the dialog builds its text.
        // The ledger is reset, then saved, then redrawn, so the saved file and the rebuilt body
        // both reflect the cleared ledger.
        column.Children.Add(new PainelButton(() => L10n.String("settings.ledger.reset.key"), () =>
            PainelDialog.Present(
                () => L10n.String("settings.ledger.reset.confirm.title"),
                () => L10n.String("settings.ledger.reset.confirm.body %@", new ByteDisplay(ledger.Total, null).Formatted),
                () => L10n.String("settings.ledger.reset.confirm"),
                () =>
                {
                    ledger.Reset(null);
                    ledger.Save();
                    redraw();
                }))
        {
            HorizontalAlignment = HorizontalAlignment.Left,
        });
        return column;
    }

    /// <summary>Body text in the page's face, re-read from its source on every refresh.</summary>
    private sealed class PageText : PainelView
    {
        private readonly Func<string> _value;
        private readonly double _size;
        private readonly MonoTone _tone;
        private readonly FontWeight? _weight;
        private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap };

        /// <summary>
        /// A silent PageText is marked as decoration, so its text is hidden from assistive
        /// technology when another element already speaks it.
        /// </summary>
        public PageText(Func<string> value, double size, MonoTone tone, FontWeight? weight = null, bool silent = false)
        {
            _value = value;
            _size = size;
            _tone = tone;
            _weight = weight;
            if (silent)
            {
                PainelA11y.Decoration(_text);
            }
            Content = _text;
            Refresh();
        }

        /// <summary>
        /// The font, text and colour are all set again on every refresh, which lets language and
        /// theme changes show without rebuilding. MonoTone.Text picks one colour, and every other
        /// tone picks the muted one.
        /// </summary>
        public override void Refresh()
        {
            PainelFonts.Set(_text, PainelFonts.Inter, _size, _weight, 0);
            _text.Text = _value();
            _text.Foreground = PainelBrushes.Brush(_tone == MonoTone.Text ? P.Text : P.Muted);
        }
    }

    /// <summary>A one-pixel divider, hidden from assistive technology.</summary>
    private sealed class Rule : PainelView
    {
        /// <summary>
        /// The height is fixed at one unit; only the colour is set again on refresh.
        /// </summary>
        private readonly Rectangle _line = new() { Height = 1 };

        public Rule()
        {
            // Both the view and the line inside it are marked as decoration, so the divider adds
            // nothing to the accessibility tree.
            PainelA11y.Decoration(this);
            PainelA11y.Decoration(_line);
            Content = _line;
            Refresh();
        }

        public override void Refresh()
        {
            _line.Fill = PainelBrushes.Brush(P.Divider);
        }
    }

    /// <summary>
    /// A title on the left and its control on the right; stacked one above the other when
    /// both do not fit on one line.
    /// </summary>
    private sealed class TitledRow : Panel
    {
        private const double Gap = 16;
        private const double StackedGap = 10;

        private readonly FrameworkElement _title;
        private readonly FrameworkElement _control;
        private bool _stacked;

        public TitledRow(FrameworkElement title, FrameworkElement control)
        {
            _title = title;
            _control = control;
            Children.Add(title);
            Children.Add(control);
        }

        /// <summary>
        /// Both children are first measured with unlimited space to get their natural widths. The
        /// row stacks when title + 16 + control exceeds the available width. For example, 120 + 16
        /// + 300 = 436 &gt; 400 stacks. When stacked, the children are measured again within the
        /// available size so they can wrap.
        /// </summary>
        protected override Size MeasureOverride(Size available)
        {
            var unbounded = new Size(double.PositiveInfinity, double.PositiveInfinity);
            _title.Measure(unbounded);
            _control.Measure(unbounded);
            _stacked = _title.DesiredSize.Width + Gap + _control.DesiredSize.Width > available.Width;
            if (!_stacked)
            {
                return new Size(available.Width, Math.Max(_title.DesiredSize.Height, _control.DesiredSize.Height));
            }

            _title.Measure(available);
            _control.Measure(available);
            return new Size(available.Width, _title.DesiredSize.Height + StackedGap + _control.DesiredSize.Height);
        }

        /// <summary>
        /// Relies on _stacked from the last measure pass. Stacked children span the full width one
        /// above the other; otherwise both are centred vertically, with the title at the left edge
        /// and the control at the right.
        /// </summary>
        protected override Size ArrangeOverride(Size final)
        {
            if (_stacked)
            {
                _title.Arrange(new Rect(0, 0, final.Width, _title.DesiredSize.Height));
                _control.Arrange(new Rect(0, _title.DesiredSize.Height + StackedGap, final.Width,
                                          _control.DesiredSize.Height));
            }
            else
            {
                var title = _title.DesiredSize;
                var control = _control.DesiredSize;
                _title.Arrange(new Rect(0, (final.Height - title.Height) / 2, title.Width, title.Height));
                _control.Arrange(new Rect(final.Width - control.Width, (final.Height - control.Height) / 2,
                                          control.Width, control.Height));
            }
            return final;
        }
    }

    /// <summary>
    /// One permission: its LED, title, state and reason, and — when the system has a page
    /// for it — a button that opens that page.
    /// </summary>
    private sealed class PermissionRow : PainelView
    {
        private readonly Info _info;
        private readonly PainelButton? _key;
        private readonly Func<PermissionState>? _read;
        private PermissionState? _state;

        /// <summary>
        /// The state is read before Info is built, because Info's state label pulls StateText from
        /// this owner. Refresh runs last, after _key may have been assigned.
        /// </summary>
        public PermissionRow(string titleKey, string reasonKey, Func<PermissionState>? read, string? page)
        {
            _read = read;
            _state = read == null ? null : read();
            _info = new Info(this, titleKey, reasonKey);

            var stack = new StackPanel { Spacing = 10 };
            stack.Children.Add(_info);
            if (page != null)
            {
                _key = new PainelButton(() => L10n.String("windows.permissions.open"), () => Open(page))
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Spoken = () => L10n.String("windows.permissions.open.a11y %@", L10n.String(titleKey)),
                };
                stack.Children.Add(_key);
            }
            Content = stack;
            Refresh();
        }

        public void Read()
        {
            // Returns when the row has no reader, so the null result fails the pattern, and when
            // the reading matches the state already drawn.
            if (_read?.Invoke() is not { } state || state == _state)
            {
                return;
            }
            _state = state;
            Refresh();
        }

        /// <summary>
        /// A null state (no reader) shows the when-needed text, Allowed and Off have their own
        /// texts, and any other state shows the not-asked text.
        /// </summary>
        private string StateText() => L10n.String(_state switch
        {
            null => "windows.permissions.whenNeeded",
            PermissionState.Allowed => "settings.disk.granted",
            PermissionState.Off => "settings.disk.off",
            _ => "settings.permissions.notAsked",
        });

        public override void Refresh()
        {
            _info.Refresh();
            if (_key == null)
            {
                return;
            }
            // Lines the button up under the title: the LED's width plus the gap after it.
            _key.Margin = new Thickness(PainelContext.Metric(10) + Info.LedGap, 0, 0, 0);
            AutomationProperties.SetHelpText(_key, L10n.String("settings.permissions.open.hint"));
        }

        private sealed class Info : PainelView
        {
            public const double LedGap = 10;

            private readonly PermissionRow _owner;
            /// <summary>
            /// Sized and coloured in Refresh. It shares grid cell zero with _glow; the glow is
            /// added first, so it draws behind the LED.
            /// </summary>
            private readonly Ellipse _led = new()
            {
                StrokeThickness = 1.5,
                VerticalAlignment = VerticalAlignment.Center,
            };
            private readonly GlowLayer _glow;
            private readonly MonoLabel _state;
            private readonly string _titleKey;
            private readonly string _reasonKey;

            public Info(PermissionRow owner, string titleKey, string reasonKey)
            {
                _owner = owner;
                _titleKey = titleKey;
                _reasonKey = reasonKey;
                _glow = new GlowLayer(_led) { VerticalAlignment = VerticalAlignment.Center };

                // There are three columns: the LED at auto width, the title filling the remaining
                // width, and the state at auto width. A second row holds the reason, spanning the
                // title and state columns.
                var grid = new Grid { ColumnSpacing = LedGap, RowSpacing = 4 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.Children.Add(_glow);
                grid.Children.Add(_led);

                var title = new PageText(() => L10n.String(titleKey), 14, MonoTone.Text);
                Grid.SetColumn(title, 1);
                grid.Children.Add(title);

                _state = new MonoLabel(owner.StateText, MonoTone.Muted, 10, 0.12, false, false, false)
                {
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(_state, 2);
                grid.Children.Add(_state);

                var reason = new PageText(() => L10n.String(reasonKey), 12, MonoTone.Muted);
                Grid.SetColumn(reason, 1);
                Grid.SetColumnSpan(reason, 2);
                Grid.SetRow(reason, 1);
                grid.Children.Add(reason);

                Content = grid;
            }

            public override void Refresh()
            {
                // A granted state fills the LED and lights its glow at 0.9 opacity when the
                // palette allows glow. Any other state leaves a transparent fill with a faint
                // outline and a glow at zero.
                var granted = _owner._state == PermissionState.Allowed;
                _led.Width = _led.Height = _glow.Width = _glow.Height = PainelContext.Metric(10);
                _led.Fill = granted ? PainelBrushes.Brush(P.Ok) : new SolidColorBrush(Colors.Transparent);
                _led.Stroke = PainelBrushes.Brush(granted ? P.Ok : P.Faint);
                _glow.Set(P.Ok, 6, granted && P.HasGlow ? 0.9 : 0);
                _state.Refresh();
                AutomationProperties.SetHelpText(this, L10n.String(_reasonKey));
            }

            /// <summary>
            /// The peer exposes the row as a group, named by its title key's string, with the
            /// owner's state text passed as well. The reason is given separately as help text in
            /// Refresh.
            /// </summary>
            protected override AutomationPeer OnCreateAutomationPeer() =>
                new PainelPeer(this, "PermissionRow", AutomationControlType.Group, () => L10n.String(_titleKey),
                               _owner.StateText);
        }
    }

    /// <summary>
    /// One promotion: the app's own artwork, its name and a one-line blurb, with the site
    /// behind the whole card.
    /// </summary>
    private sealed class AppCard : Pressable
    {
        private readonly string _name;
        private readonly Func<string> _site;
        private readonly Border _border = new() { BorderThickness = new(1), CornerRadius = new(14) };
        private readonly Image _image = new();

        public AppCard(string icon, string name, Func<string> site) : base(true)
        {
            _name = name;
            _site = site;
            // The image file is named after the icon key and loaded from the Assets folder under
            // the app's base directory. It is decoded at a fixed pixel width and shown at the
            // metric size set in Refresh.
            _image.Source = new BitmapImage(
                new Uri(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "PrimoApps", icon + ".png")))
            {
                DecodePixelWidth = 156,
            };

            var text = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(new PageText(() => name, 15, MonoTone.Text,
                                           weight: Microsoft.UI.Text.FontWeights.SemiBold));
            // The blurb key is built from the icon key, so each icon key needs a matching
            // "settings.more.<icon>.blurb" string.
            text.Children.Add(new PageText(() => L10n.String("settings.more." + icon + ".blurb"), 12, MonoTone.Muted));

            var visit = new MonoLabel(() => L10n.String("settings.more.visit"), MonoTone.Muted, 10, 0.12,
                                      false, false, false)
            {
                VerticalAlignment = VerticalAlignment.Center,
            };

            var grid = new Grid { ColumnSpacing = 14 };
            grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new());
            grid.ColumnDefinitions.Add(new() { Width = GridLength.Auto });
            grid.Children.Add(PainelA11y.Decoration(_image));
            Grid.SetColumn(text, 1);
            grid.Children.Add(text);
            Grid.SetColumn(visit, 2);
            grid.Children.Add(visit);

            _border.Child = grid;
            Content = _border;
            Refresh();
        }

        /// <summary>
        /// Reads _site at the moment of activation, so the address follows the language in use
        /// then.
        /// </summary>
        protected override void Activate() => Open(_site());

        public override void Refresh()
        {
            _image.Width = _image.Height = PainelContext.Metric(52);
            _border.Padding = new(PainelContext.Metric(14));
            // The background follows the hover state, so Refresh must run again when hovering
            // starts or stops for the card to change.
            _border.Background = PainelBrushes.Brush(Hovered ? P.Raised : P.Panel);
            _border.BorderBrush = PainelBrushes.Brush(P.Border);
            RefreshFocus(14);
            AutomationProperties.SetHelpText(this, L10n.String("settings.more.hint.visit"));
        }

        /// <summary>
        /// The peer presents the card as a button named by the app name, and its Invoke runs the
        /// same Activate as a press, so assistive technology can open the site.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() =>
            new PainelPeer(this, "AppCard", AutomationControlType.Button, () => _name, null)
            {
                Invoke = Activate,
            };
    }
}
