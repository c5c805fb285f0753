using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.XamlTypeInfo;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Licensing;
using QuasaLor.Painel;
using Windows.Graphics;
using QuasaLor.App.Catalog;
using QuasaLor.App.Channels;
using QuasaLor.App.Shell;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Onboarding;
using QuasaLor.Core.Settings;
using QuasaLor.Platform.Licensing;
using QuasaLor.Painel.Components;

namespace QuasaLor.App;

// The QuasaLor application: a tray program that runs as a single instance.
sealed class QuasaLorApp : Application, IXamlMetadataProvider {
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuasaLor", "settings.json");

    private readonly XamlControlsXamlMetaDataProvider _types;

    private Window? _window;
    private PainelSystemSettings? _system;
    private PainelTheme? _theme;
    private TrayPopover? _popover;
    private SettingsWindow? _settingsWindow;
    private QuasaLor.App.Channels.AppServices? _services;
    private LaunchOptions _options;

    public QuasaLorApp(LaunchOptions options) {
        _options = options;
        _types = new XamlControlsXamlMetaDataProvider();
    }

    public IXamlType GetXamlType(Type type) => _types.GetXamlType(type);
    public IXamlType GetXamlType(string fullName) => _types.GetXamlType(fullName);
    public XmlnsDefinition[] GetXmlnsDefinitions() => _types.GetXmlnsDefinitions();

    protected override void OnLaunched(LaunchActivatedEventArgs args) {
        // A crash would otherwise vanish with the process: write it to the log.
        UnhandledException += (_, e) => {
            CrashLog.Write(e.Exception);
        };

        try { Launch(); }
        catch (Exception failure) { CrashLog.Write(failure); throw; }
    }

    private void Launch() {
        // The control styles are added at run time.
        Resources.MergedDictionaries.Add(new XamlControlsResources());
        // Turned off so the theme's own colours are not altered by the system in high contrast.
        HighContrastAdjustment = ApplicationHighContrastAdjustment.None;

        var settings = AppSettings.Load(SettingsPath);

        // Options given on the command line this run, for showing the app at its
        // different sizes and themes. They replace the saved choice only for this
        // run: nothing is written back to the settings file.
        var appearance = Enum.TryParse(_options.Theme, true, out AppearanceChoice theme) ? theme : settings.Appearance;
        var accentChoice = Enum.TryParse(_options.Accent, true, out AccentChoice accent) ? accent : settings.Accent;
        // A language given for this run wins; otherwise the saved choice is resolved against the
        // system interface culture.
        L10n.Language = _options.Language ?? AppLanguage.Resolve(settings.Language, CultureInfo.CurrentUICulture.Name);
        L10n.Pseudo = _options.Pseudo;

        PainelSound.Enabled = settings.PanelSounds;

        _system = new PainelSystemSettings(DispatcherQueue.GetForCurrentThread());
        _theme = new PainelTheme(_system, appearance, accentChoice);

        PainelContext.Install(_theme, _system);

        // Used only for tests: record each shift of the system settings while the
        // app runs. Set only when asked, so a normal run writes nothing.
        if (_options.SettingsLog is { } log) { LogSettings(_system, log); }

        if (_options.Catalog || _options.Foundation) {
            UIElement page = _options.Catalog
                ? new CatalogPage(_options.CatalogGroup)
                : new FoundationPage(settings, _theme, _system, () => settings.Save(SettingsPath));

            // A developer view, only opened when asked for, in a plain window.
            _window = new Window {
                Title = "QuasaLor",
                Content = new PainelRoot(page),
            };
            _window.AppWindow.Resize(new SizeInt32(1100, 760));
        } else {
            // A licence state forced from the launch options, for showing the licence screens.
            AppServices.ForcedLicence = ForcedLicence(_options.Licence);
            _services = new AppServices(settings,
                save: () => settings.Save(SettingsPath));

            var main = new MainWindow(_services) {
                ClosesToTray = () => settings.ShowInTray,
                Quit = Quit,
                OpenSettings = () => OpenSettings(settings),
            };
            _window = main;

            // The upkeep worker only runs while the app lives in the tray.
            if (settings.ShowInTray) { StartAgent(); }

            // Everything that requires an interface shift has to make it back onto
            // the interface's own thread.
            var queue = DispatcherQueue.GetForCurrentThread();

            var chores = new BackgroundChores(settings, _services,
                save: () => settings.Save(SettingsPath),
                panelInUse: () => main.IsInUse);
            // panelInUse lets the chores hold back while the main window is in use.
            chores.Start();

            // The licence is checked again at a fixed interval.
            var licenceTimer = new DispatcherTimer { Interval = LicenceController.RefreshInterval };
            // The tick runs on the interface thread, so the refresh needs no hop back.
            licenceTimer.Tick += (_, _) => _services.Licence.Refresh();
            licenceTimer.Start();

            // Later launches pass their arguments on to this instance.
            SingleInstance.Listen(arguments => queue.TryEnqueue(async () => {
                // An activation link opens the licence screens with its key.
                if (ActivationLink.InCommandLine(arguments) is { } link) {
                    // A link without a readable key still brings the window forward.
                    OpenLink(main, ActivationLink.Key(link));
                } else if (arguments.Contains("--wake")) {
                    await chores.WakeAsync();
                } else if (arguments.Contains("--popover") && settings.OnboardingDone) {
                    Popover(main).Toggle();
                } else {
                    main.ShowAgain();
                }
            }));

            // Clicks on notices open a channel or the settings.
            AppNotices.Start(
                open: channel => queue.TryEnqueue(() => OpenChannel(main, channel)),
                openSettings: () => queue.TryEnqueue(() => OpenSettings(settings)));

            ListenForAgentQuit(queue);

            // Updates are not checked on a wake-up run.
            if (!_options.Wake) { _services.Updater.Start(); }

            // A notice that launched the app is handled once the window exists.
            if (AppNotices.OpenedBy() is { } opened) { _services.Open?.Invoke(opened); }
            if (AppNotices.OpenedSettings()) { OpenSettings(settings); }

            // The welcome opens at the step asked for on the command line, or, on an
            // install that has not finished it, at the step last reached.
            if ((_options.OnboardingFrom
                ?? (!settings.OnboardingDone && !_options.NoOnboarding ? settings.OnboardingStep : (int?)null)) is { } first) {
                main.ShowOnboarding(MakeOnboarding(settings, main, first));
            } else if (_options.Background || _options.Popover || _options.Wake) {
                // Nothing to put in front of the user: only the icon and its panel,
                // or the upkeep on its own. The icon has to be there for either.
                if (settings.ShowInTray) {
                    _system.Attach(_window);
                    if (_options.Popover) { Popover(main).Toggle(); }
                    if (_options.Wake) { WakeAndLeave(main, chores); }
                    // Returning here skips the activation below, so the window stays unshown and
                    // only the tray icon stands for the app.
                    return;
                }
                // Without the tray the window is the only way in, so it is shown anyway.
            }
        }

        // Both the developer view and the main window reach this point, so _window is always set
        // here.
        _system.Attach(_window);
        _window.Activate();

        // Opened from an activation link, the licence screens take its key.
        if (_options.ActivationKey is { } activationKey) { _services?.LicenceScreens?.ActivationByLink(activationKey); }
    }

    // Opening the app from an activation link: the window is brought forward and
    // the licence screens take the key.
    private void OpenLink(MainWindow main, string? key) {
        main.ShowAgain();
        if (key is not null) { _services?.LicenceScreens?.ActivationByLink(key); }
    }

    private OnboardingView MakeOnboarding(AppSettings settings, MainWindow main, int first) => new(settings, _services!, _theme!,
        save: () => settings.Save(SettingsPath),
        setTray: SetTray,
        first: (OnboardingStep)Math.Clamp(first, 1, 6),
        finish: main.EndOnboarding);

    // Licence states forced from the launch options, for showing the licence
    // screens without a server. "trial:N" is the trial with N days left; the rest
    // are one fixed state. Ignored in a build that carries a live licence key.
    private static LicenceStatus? ForcedLicence(string? value) {
        // A build that carries a live licence key never takes a forced state, whatever the launch
        // options say.
        if (value is null || LiveLicence.BuildKey(typeof(QuasaLorApp).Assembly) is not null) { return null; }
        // Only the "trial:" prefix with a whole number after it counts as a trial, so "trial:14"
        // gives a trial with 14 days left; "trial:" alone or "trial:x" falls through to the fixed
        // states and, matching none, gives null.
        if (value.StartsWith("trial:", StringComparison.Ordinal) && int.TryParse(value[6..], out var days)) { return new LicenceStatus.Trial(days); }
        return value switch {
            "unstarted" => new LicenceStatus.Unstarted(),
            "lapsed" => new LicenceStatus.Lapsed(),
            "ended" => new LicenceStatus.Licensed(new("CY-TESTE-TESTE-TESTE-7FQ2K", "", "", "", "", new(2024, 1, 1, 0, 0, 0, TimeSpan.Zero), new(2025, 1, 1, 0, 0, 0, TimeSpan.Zero))),
            "licensed" => new LicenceStatus.Licensed(new("CY-TESTE-TESTE-TESTE-7FQ2K", "", "", "", "", System.DateTimeOffset.Now, System.DateTimeOffset.Now.AddYears(1))),
            _ => null,
        };
    }

    // Opened from a notice: the window is brought to the channel it was about.
    private static void OpenChannel(MainWindow main, Channel channel) {
        main.ShowAgain();
        main.Open(channel);
    }

    // Woken only for the upkeep: once it is done, the process leaves, unless the
    // window or the tray panel has been opened in the meantime.
    private async void WakeAndLeave(MainWindow main, BackgroundChores chores) {
        await chores.WakeAsync();
        // Both the window and the tray panel must be hidden to leave; a panel never created counts
        // as hidden.
        if (!main.AppWindow.IsVisible && _popover?.AppWindow.IsVisible != true) { Exit(); }
    }

    /// <summary>
    /// The panel is built on first use and reused after, so Toggle always acts on the same one.
    /// </summary>
    private TrayPopover Popover(MainWindow main) => _popover ??= new(_services!,
        openPanel: channel => {
            // A click with no channel only brings the window forward.
            if (channel is { } opened) { _services!.Open?.Invoke(opened); }
            main.ShowAgain();
        },
        openSettings: () => main.OpenSettings?.Invoke());

    private void SetTray(bool on) {
        if (on) { StartAgent(); } else { StopAgent(); }
    }

    // The upkeep worker is a separate executable beside the app; when it is
    // missing or cannot be started, the app goes on without it.
    private static void StartAgent() {
        var agent = Path.Combine(AppContext.BaseDirectory, "elevated", "QuasaLor.Agent.exe");
        if (!File.Exists(agent)) { return; }
        try { Process.Start(new ProcessStartInfo(agent) { UseShellExecute = false }); }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException) { }
    }

    // Asks the worker to quit by setting its named event, if it is running.
    private static void StopAgent() {
        // With no worker running the event does not exist and there is nothing to ask.
        if (!EventWaitHandle.TryOpenExisting("Local\\QuasaLor.Agent.Quit", out var quit)) { return; }
        using (quit) { quit.Set(); }
    }

    // Quits the app when its named quit event is set from outside.
    private void ListenForAgentQuit(DispatcherQueue queue) {
        // Created, not only opened, so the event exists for an outside process to set even before
        // anyone asks; an auto-reset event wakes this one waiting thread once.
        var signal = new EventWaitHandle(false, EventResetMode.AutoReset, "Local\\QuasaLor.App.Quit");
        // The wait runs on a background thread so it never blocks the interface or keeps the
        // process alive; Quit is queued back onto the interface thread.
        new Thread(() => { signal.WaitOne(); queue.TryEnqueue(Quit); }) { IsBackground = true }.Start();
    }

    private void OpenSettings(AppSettings settings) {
        if (_settingsWindow is null) {
            _settingsWindow = new SettingsWindow(new SettingsPage(settings, _theme!,
                () => settings.Save(SettingsPath),
                SetTray,
                _services!.SetRemoval,
                () => {
                    _settingsWindow?.Close();
                    if (_window is not MainWindow main) { return; }
                    // A later visit starts the welcome again from its first step.
                    main.ShowOnboarding(MakeOnboarding(settings, main, 1));
                    main.ShowAgain();
                },
                _services));
            // Clearing the field on close lets the next call build a fresh window instead of
            // showing a closed one.
            _settingsWindow.Closed += (_, _) => _settingsWindow = null;
        }
        _settingsWindow.ShowAgain();
    }

    private void Quit() {
        // The worker is asked to stop before the app leaves, so it does not outlive the app it
        // serves.
        StopAgent();
        _settingsWindow?.Close();
        Exit();
    }

    // A trace of the system settings, for tests: the current state, then each shift.
    private static void LogSettings(PainelSystemSettings system, string path) {
        void write(SystemSettingsSnapshot s) =>
            File.AppendAllText(path, $"animations={s.AnimationsEnabled} transparency={s.TransparencyEnabled} "
                + $"textScale={s.TextScale.ToString(CultureInfo.InvariantCulture)} "
                + $"contrast={s.ContrastTheme} systemLight={s.SystemIsLight} "
                + $"window={s.Colors.Window} text={s.Colors.WindowText} highlight={s.Colors.Highlight}\n");

        write(system.Current);
        // The current state is written first so the trace has a starting point before any shift.
        system.Changed += write;
    }
}
