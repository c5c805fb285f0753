/*
 * Runs the first-use flow inside the window as six panels, one per OnboardingStep, shown one at a
 * time inside a single bordered host. Show is the one place where the panel changes: it stores the
 * step in the settings and saves it, builds that step's panel fresh, updates the progress dots and
 * the title band, focuses the panel's main action and restarts a delayed screen-reader
 * announcement. Next and Back ask OnboardingSteps for the neighbouring step, passing whether a
 * licence key is present. Choices made inside the panels are written to the settings and saved as
 * they happen. Finish marks onboarding as done, resets the stored step and hands control back
 * through the finish callback, saying whether to scan.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using QuasaLor.App.Channels;
using QuasaLor.Core.Cleaning;
using QuasaLor.Core.Licensing;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Onboarding;
using QuasaLor.Core.Settings;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using QuasaLor.Platform.Settings;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ByteDisplay = QuasaLor.Core.Formatting.ByteDisplay;

namespace QuasaLor.App.Shell;

/// <summary>O primeiro uso – dentro da própria janela, por painéis: apresentar-se, mostrar os canais,
/// consentir (disco / sistema / barra de menus / destino da remoção), escolher as preferências,
/// decidir a licença e, por fim, entregar a primeira varredura.</summary>
internal sealed class OnboardingView : PainelView
{
    /// <summary>
    /// Total number of panels, used by the progress dots and the spoken progress. The current
    /// step's enum value is used as its position out of this total.
    /// </summary>
    private const int Steps = 6;

    /// <summary>O quadro onde o painel do passo atual é mostrado.</summary>
    private readonly Border _host = new() { Padding = new(18, 6, 18, 18) };

    private readonly AppSettings _settings;
    private readonly AppServices _services;
    private readonly PainelTheme _theme;
    private readonly Action _save;
    private readonly Action<bool> _setTray;
    private readonly Action<bool> _finish;
    private readonly OnboardingDots _dots = new();
    private readonly DispatcherQueueTimer _announce;
    /// <summary>
    /// Stays null until Attach is called, so Show updates the band only when one has been attached.
    /// </summary>
    private TitleBand? _band;
    private OnboardingStep _step;

    /// <summary>A moeda do preço mostrado na oferta.</summary>
    private PriceCurrency _currency;
    /// <summary>
    /// Whether the power panel's logo is already lit. It decides whether the logo is built lit and
    /// whether PowerOn plays the lighting wait.
    /// </summary>
    private bool _powered;
    /// <summary>
    /// Set while PowerOn or StartTrial is awaiting, so repeated presses during the wait return
    /// early instead of advancing more than once.
    /// </summary>
    private bool _advancing;

    public OnboardingView(
        AppSettings settings,
        AppServices services,
        PainelTheme theme,
        Action save,
        Action<bool> setTray,
        OnboardingStep first,
        Action<bool> finish)
    {
        _settings = settings;
        _services = services;
        _theme = theme;
        _save = save;
        _setTray = setTray;
        _finish = finish;
        // The price currency is read once here. Later changes from the currency picker update this
        // field and are written back to the settings.
        _currency = settings.PriceCurrency;
        Content = _host;

        // Anuncia o painel aceso depois de uma pequena espera, para a transição terminar antes da
        // frase começar.
        _announce = DispatcherQueue.CreateTimer();
        _announce.Interval = TimeSpan.FromMilliseconds(400);
        _announce.IsRepeating = false;
        // The step number and title are read when the timer fires, not when it starts. If the user
        // moves on during the 400 ms wait, only the step that is current at the tick is announced.
        _announce.Tick += (_, _) => PainelA11y.Announce(this, L10n.String(
            "onboarding.progress.announce",
            (int)_step,
            Steps,
            StepTitle(_step)), true);
        // Pressing Escape anywhere in the view works like the Back key.
        PainelFocus.CancelOnEscape(this, Back);

        // Só o primeiro painel começa apagado; voltar a um passo posterior já o encontra aceso.
        _powered = first != OnboardingStep.Power;
        // Resuming at the offer when a key is already present skips straight to Ready. For
        // example, a stored step of Offer plus a key activated since then opens on the Ready
        // panel.
        Show(first == OnboardingStep.Offer && HasKey ? OnboardingStep.Ready : first);

        // Uma ativação feita por cima da oferta avança para o passo seguinte.
        if (services.LicenceScreens is { } screens)
        {
            // Each time the licence screens close, the view checks whether the user is at the
            // offer step and now has a key.
            screens.Closed += PassTheOffer;
            // Unsubscribed on unload so the licence screens stop calling into a view that has been
            // removed.
            Unloaded += (_, _) => screens.Closed -= PassTheOffer;
        }
    }

    private bool HasKey => _services.Licence.Status.HasKey;

    private void PassTheOffer()
    {
        // Both conditions are needed: closing the activation screens without entering a key leaves
        // the user on the offer. Closing them from any other step does nothing.
        if (_step == OnboardingStep.Offer && HasKey)
        {
            Next();
        }
    }

    /// <summary>Liga o painel à faixa de título: os pontos de progresso à direita e o título do
    /// passo atual.</summary>
    public void Attach(TitleBand band)
    {
        _band = band;
        // The dots fill the band's trailing slot, and the band asks BandTitle for its title while
        // onboarding is shown.
        band.Trailing = _dots;
        band.TitleOverride = BandTitle;
        Unloaded += (_, _) =>
        {
            // On unload the band's slot and title override are cleared, so the band goes back to
            // its normal content.
            band.Trailing = null;
            band.TitleOverride = null;
        };
    }

    /// <summary>O título da faixa: a seção do passo, ou o título da janela nos passos sem seção.</summary>
    private string BandTitle()
    {
        var key = Section(_step);
        // Steps without a section, such as Power, show the window title. Every other step shows
        // its section name inside the top-bar format string.
        return key == null ? L10n.String("windows.shell.title") : L10n.String("onboarding.topBar %@", L10n.String(key));
    }

    private static string? Section(OnboardingStep step) => step switch
    {
        OnboardingStep.Channels => "onboarding.channels.section",
        OnboardingStep.Permissions => "onboarding.disk.section",
        OnboardingStep.Preferences => "onboarding.preferences.section",
        OnboardingStep.Offer => "onboarding.offer.section",
        OnboardingStep.Ready => "onboarding.ready.section",
        _ => null,
    };

    /// <summary>
    /// The default arm covers Ready and any step value not listed above.
    /// </summary>
    private static string StepTitle(OnboardingStep step) => L10n.String(step switch
    {
        OnboardingStep.Power => "onboarding.power.a11yTitle",
        OnboardingStep.Channels => "onboarding.channels.a11yTitle",
        OnboardingStep.Permissions => "windows.onboarding.permissions.title",
        OnboardingStep.Preferences => "onboarding.preferences.a11yTitle",
        OnboardingStep.Offer => "onboarding.offer.a11yTitle",
        _ => "onboarding.ready.a11yTitle",
    });

    private void Show(OnboardingStep step)
    {
        // The step is stored and saved before its panel is built. If the app closes on this panel,
        // the next launch resumes here.
        _step = step;
        _settings.OnboardingStep = (int)step;
        _save();

        // Each call builds a brand-new panel. Anything held only by the previous panel's controls
        // is dropped when the host's child is replaced.
        var (panel, primary) = step switch
        {
            OnboardingStep.Power => PowerStep(),
            OnboardingStep.Channels => ChannelsStep(),
            OnboardingStep.Permissions => PermissionsStep(),
            OnboardingStep.Preferences => PreferencesStep(),
            OnboardingStep.Offer => OfferStep(),
            _ => ReadyStep(),
        };
        _host.Child = panel;
        _dots.Show((int)step, Steps);
        // The band is refreshed, and its title override is set again to BandTitle, each time the
        // step changes.
        _band?.Refresh();
        if (_band != null)
        {
            _band.TitleOverride = BandTitle;
        }
        // O foco vai para a ação principal do painel.
        primary.Loaded += (_, _) => primary.Focus(FocusState.Programmatic);

        // Stopping before starting restarts the 400 ms wait. Quick successive steps therefore
        // produce a single announcement, for the last step.
        _announce.Stop();
        _announce.Start();
        Refresh();
    }

    private void Next()
    {
        if (OnboardingSteps.Next(_step, HasKey) is { } next)
        {
            Show(next);
        }
    }

    private void Back()
    {
        if (OnboardingSteps.Previous(_step, HasKey) is { } previous)
        {
            Show(previous);
        }
    }

    private void Finish(bool scan)
    {
        // The pending announcement is cancelled so it cannot speak after onboarding has been
        // handed back.
        _announce.Stop();
        _settings.OnboardingDone = true;
        // The stored step is reset to the first panel once onboarding is marked as done.
        _settings.OnboardingStep = (int)OnboardingStep.Power;
        _save();
        _finish(scan);
    }

    public override void Refresh()
    {
        // The Power and Ready panels sit on the deep background and the other steps on the normal
        // one. Show calls this after every step change.
        _host.Background = PainelBrushes.Brush(_step is OnboardingStep.Power or OnboardingStep.Ready ? P.Deep : P.Bg);
    }

    /// <summary>
    /// Builds a two-row layout. The first row takes the remaining height and holds the content,
    /// wrapped by FillOrScroll. The second row sizes to its content and holds the given keys
    /// right-aligned, in the order passed, so callers pass Back before the primary key.
    /// </summary>
    private static Grid WithKeys(FrameworkElement content, params UIElement[] keys)
    {
        var grid = new Grid { RowSpacing = 14 };
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.Children.Add(FillOrScroll.Make(content));
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var key in keys)
        {
            bar.Children.Add(key);
        }
        Grid.SetRow(bar, 1);
        grid.Children.Add(bar);
        return grid;
    }

    /// <summary>
    /// Standard Back key, in raised style, that moves to the previous step.
    /// </summary>
    private PainelButton BackKey() => new(() => L10n.String("onboarding.back"), Back, KeyKind.Raised, KeySize.Regular, null, false);

    /// <summary>
    /// Standard Continue key, in accent style, that moves to the next step. Steps return it as
    /// their primary control so it receives focus.
    /// </summary>
    private PainelButton ContinueKey() => new(() => L10n.String("onboarding.continue"), Next, KeyKind.Accent, KeySize.Regular, null, true);

    /// <summary>
    /// Localized body text. It defaults to size 15 in the muted tone.
    /// </summary>
    private static PainelText Body(string key, double size = 15, MonoTone tone = MonoTone.Muted) =>
        new(() => L10n.String(key), size, tone, null, null, true, false, false, false, 0);

    // --- os seis passos ------------------------------------------------------------------------

    private (UIElement Panel, Control Primary) PowerStep()
    {
        // The logo is built already lit when _powered is true, for example when the user comes
        // back to this step after leaving it.
        var logo = new DotMatrixLogo(_powered, 22, 8);
        var logoBox = new Viewbox { Child = logo, StretchDirection = StretchDirection.DownOnly, HorizontalAlignment = HorizontalAlignment.Center };
        // Pressing the power key lights this logo and then advances through PowerOn.
        var key = new PowerKey(() => L10n.String("onboarding.power.button"), () => L10n.String("onboarding.power.hint"), () => PowerOn(logo));
        var content = new StackPanel { Spacing = 26, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Padding = new(0, 12, 0, 12) };
        content.Children.Add(logoBox);
        var lockup = new StackPanel { Spacing = 10 };
        var wordmark = new PainelText(() => "QuasaLor", 88, MonoTone.Text, PainelFonts.Doto, FontWeights.Black, false, true, true, true, 0.04);
        lockup.Children.Add(new Viewbox { Child = wordmark, StretchDirection = StretchDirection.DownOnly });
        lockup.Children.Add(new MonoLabel(() => L10n.String("onboarding.power.tagline"), MonoTone.Muted, 13, 0.3, false, false, true) { HorizontalAlignment = HorizontalAlignment.Center });
        content.Children.Add(lockup);

        var controls = new StackPanel { Spacing = 14 };
        controls.Children.Add(key);
        controls.Children.Add(new MonoLabel(() => L10n.String("onboarding.power.hint"), MonoTone.Muted, 12, 0.24, false, false, false) { HorizontalAlignment = HorizontalAlignment.Center }.Silent());
        content.Children.Add(controls);

        // Sem licenciamento (GateOff) não há o que ativar, e o botão fica de fora.
        if (_services.Licence.Status is not LicenceStatus.GateOff)
        {
            content.Children.Add(new PainelButton(() => L10n.String("onboarding.activate"), () => _services.LicenceScreens?.Activation(), KeyKind.Raised, KeySize.Regular, null, false)
            {
                HorizontalAlignment = HorizontalAlignment.Center,
            });
        }

        // A linguagem se escolhe já no primeiro painel; ao mudar a seleção a interface e os anúncios
        // passam para o idioma novo.
        var language = LanguagePicker();
        language.HorizontalAlignment = HorizontalAlignment.Center;
        content.Children.Add(language);

        // O logo cresce com a janela, deixando espaço para o resto do painel.
        var box = FillOrScroll.Make(content);
        // The logo's maximum height is the panel height minus a fixed allowance, with a floor. For
        // example, if the metrics come out as 96 and 490, a height of 800 gives 310, while a
        // height of 500 gives 10, so the floor of 96 is used.
        box.SizeChanged += (_, e) => logoBox.MaxHeight = Math.Max(PainelContext.Metric(96), e.NewSize.Height - PainelContext.Metric(490));
        // The power key is the primary control, so it gets focus when the panel loads.
        return (box, key);
    }

    /// <summary>Liga o logo e, depois de uma espera para ele acender, passa ao painel seguinte.</summary>
    private async void PowerOn(DotMatrixLogo logo)
    {
        // A second press while the wait is running is ignored.
        if (_advancing)
        {
            return;
        }
        _advancing = true;
        // The previous state is captured before _powered is set. This lets the wait below be
        // chosen by whether the logo was already lit.
        var wasPowered = _powered;
        _powered = true;
        if (!wasPowered)
        {
            // Only an unlit logo is switched on. An already-lit one is left alone, and the delay
            // is 0.
            logo.Power(true);
        }
        // Quem já ligou passa direto; com o movimento reduzido a espera é menor.
        await Task.Delay(
            wasPowered
                ? 0
                : PainelMotion.Allowed
                    ? 1400
                    : 450);
        // The guard is cleared before Next, so a later panel that uses the same guard, such as the
        // trial start, is not blocked.
        _advancing = false;
        Next();
    }

    /// <summary>A linguagem da interface: a caixa mostra a escolha atual, e ao mudar a interface e
    /// os anúncios já vêm no idioma novo.</summary>
    private FrameworkElement LanguagePicker()
    {
        // The options are in the order system, Portuguese, English, because the selected index is
        // cast straight to AppLanguageChoice and the starting index comes from the same cast. The
        // option order must match the enum order.
        var picker = new SegmentedPicker(
            () => L10n.String("settings.language.title"),
            [.. new[] { "settings.language.system", "settings.language.portuguese", "settings.language.english" }
                .Select(key => new SegmentOption(() => L10n.String(key), null))],
            (int)_settings.Language);
        picker.SelectionChanged += index =>
        {
            _settings.Language = (AppLanguageChoice)index;
            // The system choice is resolved against the current UI culture name. Switching
            // L10n.Language lets the lambda-based texts pick up the new language when they are
            // next read.
            L10n.Language = AppLanguage.Resolve(_settings.Language, CultureInfo.CurrentUICulture.Name);
            _save();
        };
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children =
        {
            new MonoLabel(() => L10n.String("settings.language.title"), MonoTone.Muted, 11, 0.2, false, false, false)
            {
                VerticalAlignment = VerticalAlignment.Center,
            }.Silent(),
            picker,
        } };
    }

    /// <summary>Os canais que a varredura cobre, em cartões que acendem um a um.</summary>
    private (UIElement Panel, Control Primary) ChannelsStep()
    {
        // One card per entry in ChannelInfo.All, kept in a list so LightUp can address them by
        // position.
        var cards = ChannelInfo.All.Select(channel => new ChannelIntroCard(channel)).ToList();
        var cardGrid = new CardGrid();
        foreach (var card in cards)
        {
            cardGrid.Children.Add(card);
        }
        var grid = new Grid { RowSpacing = 14 };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());
        var columns = new TwoColumns
        {
            Threshold = 720,
            Margin = new(10, 8, 10, 2),
        };
        // The headline is the page's level-1 heading for screen readers.
        columns.Children.Add(new Headline(["onboarding.channels.headline1", "onboarding.channels.headline2"], 60, null, AutomationHeadingLevel.Level1));
        var intro = Body("onboarding.channels.intro", 15, MonoTone.Muted);
        intro.VerticalAlignment = VerticalAlignment.Bottom;
        columns.Children.Add(intro);
        grid.Children.Add(columns);
        Grid.SetRow(cardGrid, 1);
        grid.Children.Add(cardGrid);
        // The cards start or stay unlit until LightUp switches them on.
        LightUp(grid, cards);
        var primary = ContinueKey();
        return (WithKeys(grid, BackKey(), primary), primary);
    }

    /// <summary>Acende os canais aos poucos, um a cada 120 ms, destacando o último aceso; com o
    /// movimento reduzido a lista já vem acesa e o relógio não começa.</summary>
    private void LightUp(FrameworkElement owner, List<ChannelIntroCard> cards)
    {
        // With reduced motion every card is shown lit at once and none is highlighted. No timer is
        // created.
        if (!PainelMotion.Allowed)
        {
            foreach (var card in cards)
            {
                card.Show(true, false);
            }
            return;
        }
        var timer = DispatcherQueue.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(120);
        var lit = 0;
        timer.Tick += (_, _) =>
        {
            // For example, with 3 cards: tick 1 lights card 0 and highlights it, tick 2 lights
            // cards 0 and 1 and highlights card 1, and tick 3 lights all three. On tick 3 nothing
            // is highlighted because lit is no longer below the count, and the timer stops.
            lit++;
            for (var i = 0; i < cards.Count; i++)
            {
                cards[i].Show(i < lit, i == lit - 1 && lit < cards.Count);
            }
            if (lit >= cards.Count)
            {
                timer.Stop();
            }
        };
        // The count is not reset when the panel loads again. A reload therefore finishes on the
        // next tick with every card lit.
        owner.Loaded += (_, _) => timer.Start();
        // Stopping on unload keeps the timer from updating cards that are no longer shown.
        owner.Unloaded += (_, _) => timer.Stop();
    }

    /// <summary>O consentimento: o que a varredura olha (disco, sistema, barra de menus e destino da
    /// remoção) de um lado, e os compromissos do app do outro.</summary>
    private (UIElement Panel, Control Primary) PermissionsStep()
    {
        var ask = new StackPanel { Spacing = 26 };
        ask.Children.Add(new Headline(["onboarding.disk.headline1", "onboarding.disk.headline2"], 64, null, AutomationHeadingLevel.None));
        // The tray and destination are passed as null here, so both lines show a dash. The Ready
        // panel repeats this list with the chosen values.
        ask.Children.Add(Checklist(DiskLine(), SystemLine(), TrayLine(null), DestinationLine(null)));
        // The safety note uses a smaller size of 12.
        ask.Children.Add(Body("onboarding.disk.safety", 12, tone: MonoTone.Muted));

        var promises = new StackPanel { Spacing = 20 };
        promises.Children.Add(new PainelText(() => L10n.String("windows.onboarding.permissions.title"), 34, MonoTone.Text, null, FontWeights.SemiBold, true, false, true, false, 0));
        promises.Children.Add(Body("onboarding.disk.body", 16));
        promises.Children.Add(Promise("windows.onboarding.permissions.reads", "windows.onboarding.permissions.reads.body"));
        promises.Children.Add(Promise("windows.onboarding.permissions.never", "windows.onboarding.permissions.never.body"));
        promises.Children.Add(Promise("windows.onboarding.permissions.admin", "windows.onboarding.permissions.admin.body"));

        // A pergunta num painel quase escuro e os compromissos num mais claro.
        var columns = new TwoColumns();
        columns.Children.Add(new Slab(ask, () => P.Deep, null, 32));
        columns.Children.Add(new Slab(promises, () => P.Panel, null, 32));

        // Continue is returned as the primary control, so it gets focus when the panel loads.
        var primary = ContinueKey();
        return (WithKeys(columns, BackKey(), primary), primary);
    }

    /// <summary>Um compromisso da segunda coluna: um título curto, sem anúncio próprio, e a frase
    /// longa logo abaixo.</summary>
    private static FrameworkElement Promise(string titleKey, string bodyKey) =>
        new StackPanel { Spacing = 4, Children =
        {
            new MonoLabel(() => L10n.String(titleKey), MonoTone.Accent, 11, 0.16, false, true, true),
            Body(bodyKey, 15, MonoTone.Muted),
        } };

    /// <summary>A lista de verificação: rótulo, estado e uma fala que junta os dois.</summary>
    private static FrameworkElement Checklist(params CheckLine[] lines)
    {
        // Each line becomes one row with three columns: the marker, the label filling the middle,
        // and the status at its natural width.
        var stack = new StackPanel { Spacing = 6 };
        foreach (var line in lines)
        {
            var row = new Grid { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.Children.Add(new PainelText(() => "›", 14, MonoTone.Muted, PainelFonts.Mono, null, true, false, false, false, 0));
            var text = new PainelText(line.Label, 14, MonoTone.Text, PainelFonts.Mono, null, true, false, false, true, 0);
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            var result = new MonoLabel(line.Status, line.Tone, 14, 0, false, false, false);
            Grid.SetColumn(result, 2);
            row.Children.Add(result);
            // Each row is spoken as one text element that joins label and status. SpokenStatus
            // takes the place of the visible status when set, so an undecided line reads the
            // not-yet phrase instead of a dash.
            stack.Children.Add(SpokenRow.Make(row, () => $"{line.Label()}, {(line.SpokenStatus ?? line.Status)()}", AutomationControlType.Text, null));
        }
        return stack;
    }

    /// <summary>
    /// A decided line: the label with the localized "ok" status in the accent tone.
    /// </summary>
    private static CheckLine Ok(Func<string> label) => new(label, () => L10n.String("onboarding.check.ok"), MonoTone.Accent);

    /// <summary>O volume do sistema: rótulo, letra da unidade e tamanho total.</summary>
    private static CheckLine DiskLine() => Ok(() =>
    {
        try
        {
            // The volume is the root of the system directory, which is queried for its label and
            // total size.
            var drive = new DriveInfo(System.IO.Path.GetPathRoot(Environment.SystemDirectory)!);
            // For example, a label "System" on drive "C:\" gives "System (C:)", and an empty label
            // gives just "C:". The size is then appended after a middle dot.
            var name = drive.VolumeLabel.Length > 0
                ? $"{drive.VolumeLabel} ({drive.Name.TrimEnd('\\')})"
                : drive.Name.TrimEnd('\\');
            return $"{name} · {new ByteDisplay(drive.TotalSize).Formatted}";
        }
        catch (IOException)
        {
            // On an IOException the line falls back to the bare drive root, without the trailing
            // backslash.
            return System.IO.Path.GetPathRoot(Environment.SystemDirectory)!.TrimEnd('\\');
        }
    });

    /// <summary>O nome do sistema operacional, a partir do número da compilação.</summary>
    private static CheckLine SystemLine() => Ok(() =>
    {
        var build = Environment.OSVersion.Version.Build;
        // Builds from 22000 upward are shown as Windows 11. Any lower build is shown as Windows
        // 10.
        return build >= 22000 ? "Windows 11" : "Windows 10";
    });

    /// <summary>A barra de menus: ligada ou desligada quando já decidida, em traço enquanto não.</summary>
    private static CheckLine TrayLine(bool? on) => on is not { } value
        ? NotYet("onboarding.check.menuBar")
        : new(() => L10n.String("onboarding.check.menuBar"), () => L10n.String(value ? "onboarding.check.on" : "onboarding.check.off"), MonoTone.Accent);

    /// <summary>O destino da remoção: a lixeira ou a remoção definitiva, em traço enquanto não
    /// decidido.</summary>
    private static CheckLine DestinationLine(RemovalMode? mode) => mode is not { } value
        ? NotYet("onboarding.check.destination")
        : new(() => L10n.String("onboarding.check.destination"), () => L10n.String(value == RemovalMode.Recycle ? "onboarding.check.trash" : "onboarding.check.delete"), MonoTone.Accent);

    /// <summary>Ainda não decidido: o rótulo, um traço no lugar do valor e uma frase própria para a
    /// fala.</summary>
    private static CheckLine NotYet(string labelKey) =>
        new(() => L10n.String(labelKey), () => "—", MonoTone.Muted, () => L10n.String("onboarding.check.notYet"));

    /// <summary>As preferências: o destino da remoção, a barra de menus, a abertura no login, o
    /// aviso de apps desatualizados, a cor de destaque e a linguagem.</summary>
    private (UIElement Panel, Control Primary) PreferencesStep()
    {
        // Two cards, one for moving removed files to the recycle bin and one for permanent
        // deletion. Each receives the services.
        var trash = new DestinationCard(RemovalMode.Recycle, _services);
        var delete = new DestinationCard(RemovalMode.Delete, _services);
        var destinations = new TwoColumns { Threshold = 340, Spacing = 12 };
        destinations.Children.Add(trash);
        destinations.Children.Add(delete);
        var destination = new StackPanel { Spacing = 14 };
        destination.Children.Add(new MonoLabel(() => L10n.String("onboarding.preferences.destination"), MonoTone.Muted, 11, 0.16, false, true, true));
        destination.Children.Add(destinations);

        // The tray toggle starts from the stored setting. A change updates the setting, applies it
        // at once through _setTray, then saves.
        var tray = new PainelToggle(() => L10n.String("settings.toggle.menuBar"), _settings.ShowInTray);
        tray.Changed += on =>
        {
            _settings.ShowInTray = on;
            _setTray(on);
            _save();
        };
        // The launch-at-login toggle reflects the current Windows startup permission rather than a
        // stored setting. Changes go straight to WindowsPermissions and are not written to
        // AppSettings.
        var login = new PainelToggle(() => L10n.String("settings.toggle.launchAtLogin"), WindowsPermissions.StartupApp() == PermissionState.Allowed);
        login.Changed += WindowsPermissions.SetStartupApp;
        var toggles = new StackPanel { Spacing = 2 };
        toggles.Children.Add(new MonoLabel(() => L10n.String("onboarding.preferences.menuBar"), MonoTone.Muted, 11, 0.16, false, true, false));
        toggles.Children.Add(tray);
        toggles.Children.Add(Body("onboarding.preferences.menuBar.detail", 12));
        toggles.Children.Add(login);
        toggles.Children.Add(Body("onboarding.preferences.login.detail", 12));
        var outdated = new PainelToggle(() => L10n.String("settings.toggle.outdatedApps"), _settings.NotifyOutdated);
        // Turning the outdated-apps notice on or off is stored and saved at once.
        outdated.Changed += on =>
        {
            _settings.NotifyOutdated = on;
            _save();
        };
        toggles.Children.Add(outdated);
        toggles.Children.Add(Body("onboarding.preferences.outdated.detail", 12));

        var accent = new AccentPicker(() => L10n.String("settings.accent.title"), _settings.Accent);
        // A new accent is stored in the settings and applied to the theme immediately, before
        // saving.
        accent.Changed += choice =>
        {
            _settings.Accent = choice;
            _theme.Accent = choice;
            _save();
        };
        var accentRow = new Grid { ColumnSpacing = 12 };
        accentRow.ColumnDefinitions.Add(new ColumnDefinition());
        accentRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The visible label is silenced, which leaves the accent picker's own title for screen
        // readers.
        var accentLabel = Body("settings.accent.title", 14, MonoTone.Text).Silent();
        accentLabel.VerticalAlignment = VerticalAlignment.Center;
        accentRow.Children.Add(accentLabel);
        Grid.SetColumn(accent, 1);
        accentRow.Children.Add(accent);

        var choices = new StackPanel { Spacing = 14 };
        choices.Children.Add(new PanelCard(toggles, false, 14, null));
        choices.Children.Add(new PanelCard(accentRow, false, 14, null));
        // A second language picker, built separately from the one on the power panel. The Viewbox
        // only shrinks it when the column is too narrow.
        choices.Children.Add(new PanelCard(new Viewbox
        {
            Child = LanguagePicker(),
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Left,
        }, false, 14, null));

        var columns = new TwoColumns();
        columns.Children.Add(new Slab(destination, () => P.Panel, null, 24));
        columns.Children.Add(choices);

        var grid = new Grid { RowSpacing = 14 };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());
        // The page's level-1 heading spans the top row above both columns.
        grid.Children.Add(new Headline(["onboarding.preferences.headline1", "onboarding.preferences.headline2"], 60, null, AutomationHeadingLevel.Level1)
        {
            Margin = new(10, 8, 10, 2),
        });
        Grid.SetRow(columns, 1);
        grid.Children.Add(columns);

        var primary = ContinueKey();
        return (WithKeys(grid, BackKey(), primary), primary);
    }

    /// <summary>A oferta: de um lado o período de teste, do outro a licença com o preço na moeda
    /// escolhida, a compra e a ativação de uma chave já comprada.</summary>
    private (UIElement, Control) OfferStep()
    {
        var trial = new StackPanel { Spacing = 22 };
        trial.Children.Add(new Headline(["onboarding.offer.headline1", "onboarding.offer.headline2"], 68, null, AutomationHeadingLevel.Level1));
        // The localized pitch gets the formatted price inserted, and any "**" markers are removed
        // from the result before it is displayed.
        trial.Children.Add(new PainelText(
            () => L10n.String("onboarding.offer.pitch %@", PriceText()).Replace("**", ""),
            17,
            MonoTone.Text,
            null,
            null,
            true,
            false,
            false,
            false,
            0));

        // The trial week receives the price and symbol functions rather than fixed strings, so a
        // refresh after a currency change shows the new values.
        var week = new TrialWeek(PriceText, Symbol);
        trial.Children.Add(week);
        var promise = new StackPanel { Spacing = 8 };
        foreach (var key in (string[])[
            "onboarding.offer.noCard", "onboarding.offer.noCharge", "onboarding.offer.scanFree",
        ])
        {
            promise.Children.Add(Perk(key, PainelFonts.Mono, 13));
        }
        trial.Children.Add(promise);

        var license = new StackPanel { Spacing = 14 };
        var currencyRow = new Grid { ColumnSpacing = 12 };
        currencyRow.ColumnDefinitions.Add(new ColumnDefinition());
        currencyRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        currencyRow.Children.Add(new MonoLabel(() => L10n.String("onboarding.offer.license"), MonoTone.Muted, 12, 0.16, false, true, true)
        {
            VerticalAlignment = VerticalAlignment.Center,
        });
        // Index 0 is BRL and index 1 is USD. The starting selection is 1 only when the current
        // currency is USD.
        var currencyPicker = new SegmentedPicker(
            () => L10n.String("onboarding.offer.currency"),
            [
                new SegmentOption(() => L10n.Painel("currency.brl"), () => L10n.Painel("currency.brl.name")),
                new SegmentOption(() => L10n.Painel("currency.usd"), () => L10n.Painel("currency.usd.name")),
            ],
            _currency == PriceCurrency.Usd ? 1 : 0);
        Grid.SetColumn(currencyPicker, 1);
        currencyRow.Children.Add(currencyPicker);

        // The symbol is silenced because the price number below speaks the full amount itself.
        var symbol = new PainelText(Symbol, 30, MonoTone.Text, PainelFonts.Doto, FontWeights.Black, false, false, false, false, 0).Silent();
        symbol.VerticalAlignment = VerticalAlignment.Bottom;
        symbol.Margin = new(0, 0, 0, 12);
        var number = LedNumber.Parts(
            () =>
            {
                // The whole and cents parts and the spoken form are computed from _currency each
                // time the number refreshes.
                var (whole, cents) = Pricing.Parts(_currency);
                return (whole, cents, null, Pricing.Spoken(_currency, Symbol(), CultureInfo.CurrentCulture));
            },
            92,
            null,
            null,
            null,
            () => L10n.String("onboarding.offer.priceLabel"));

        var symbolPrice = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        symbolPrice.Children.Add(symbol);
        symbolPrice.Children.Add(number);

        // Walks both column trees and refreshes every view in them, then the symbol and the
        // number, so every price reflects the new currency.
        void RefreshPrice()
        {
            RefreshAll(trial);
            RefreshAll(license);
            symbol.Refresh();
            number.Refresh();
        }
        currencyPicker.SelectionChanged += index =>
        {
            // The index is mapped back to the currency, then stored in the services' settings and
            // saved before the texts are refreshed.
            _currency = index == 0 ? PriceCurrency.Brl : PriceCurrency.Usd;
            _services.Settings.PriceCurrency = _currency;
            _save();
            RefreshPrice();
        };
        license.Children.Add(currencyRow);
        license.Children.Add(new Viewbox { Child = symbolPrice, StretchDirection = StretchDirection.DownOnly, HorizontalAlignment = HorizontalAlignment.Left });
        license.Children.Add(Body("onboarding.offer.oneTime", 15, MonoTone.Text));
        var perks = new StackPanel { Spacing = 8 };
        foreach (var key in (string[])[
            "onboarding.offer.perk.channels", "onboarding.offer.perk.menuBar", "onboarding.offer.perk.updater", "onboarding.offer.perk.updates",
        ])
        {
            perks.Children.Add(Perk(key, PainelFonts.Inter, 14));
        }
        license.Children.Add(perks);

        // Buying and activating are offered only when licensing is not GateOff.
        if (_services.Licence.Status is not LicenceStatus.GateOff)
        {
            var buy = new PainelButton(
                () => L10n.String("onboarding.offer.buy %@", PriceText()),
                () => LicenceText.OpenBuyPage(_services.Licence, _currency),
                KeyKind.Raised,
                KeySize.Regular,
                null,
                false)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Spoken = () => L10n.String("onboarding.offer.buy %@", LicenceText.SpokenPrice(_currency)),
            };
            license.Children.Add(buy);
            license.Children.Add(new PainelButton(
                () => L10n.String("onboarding.offer.haveKey"),
                () => _services.LicenceScreens?.Activation(),
                KeyKind.Raised,
                KeySize.Regular,
                null,
                false)
            {
                HorizontalAlignment = HorizontalAlignment.Left,
            });
        }
        else
        {
            // Sem licenciamento (GateOff) o painel avisa em vez de oferecer uma compra.
            license.Children.Add(Body("onboarding.offer.unavailable", 13));
        }

        var columns = new TwoColumns();
        columns.Children.Add(new Slab(trial, () => P.Deep, null, 32));
        columns.Children.Add(new Slab(license, () => P.Panel, () => P.Accent, 28));

        // Só quem ainda não começou o teste vê o botão que o inicia; os demais apenas avançam.
        PainelButton buyOrContinue;
        // Only the Unstarted status gets the start-trial key. It shows 7 as the number of days,
        // and pressing it goes through StartTrial before advancing.
        if (_services.Licence.Status is LicenceStatus.Unstarted)
        {
            buyOrContinue = new PainelButton(
                () => L10n.String("onboarding.offer.startTrial %lld", 7),
                StartTrial,
                KeyKind.Accent,
                KeySize.Regular,
                null,
                true);
        }
        else
        {
            buyOrContinue = ContinueKey();
        }
        // Whichever key was chosen is both placed in the key bar and returned as the primary
        // control.
        return (WithKeys(columns, BackKey(), buyOrContinue), buyOrContinue);

        // Both local functions read _currency when they are called, so every text built from them
        // follows the currency picker.
        string Symbol() => L10n.Painel(_currency == PriceCurrency.Brl ? "currency.brl" : "currency.usd");

        string PriceText() => Pricing.Formatted(_currency, Symbol());
    }

    /// <summary>Inicia o período de teste e segue para o passo seguinte.</summary>
    private async void StartTrial()
    {
        // Ignores presses while a trial start is already in progress.
        if (_advancing)
        {
            return;
        }
        _advancing = true;
        // The step advances only after the trial start has completed.
        await _services.Licence.StartTrialAsync();
        _advancing = false;
        Next();
    }

    /// <summary>Redesenha os textos de uma árvore inteira, depois da troca de moeda.</summary>
    private static void RefreshAll(DependencyObject root)
    {
        // Refreshes the root itself when it is a view, then every descendant depth-first through
        // the visual tree.
        if (root is PainelView view)
        {
            view.Refresh();
        }
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
        {
            RefreshAll(VisualTreeHelper.GetChild(root, i));
        }
    }

    private static FrameworkElement Perk(string key, FontFamily? family, double size)
    {
        var grid = new Grid { ColumnSpacing = 10 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        // The bullet is decoration and is silenced. Only the perk text is read.
        grid.Children.Add(new PainelText(() => "●", size, MonoTone.Accent, PainelFonts.Mono, null, true, false, false, false, 0).Silent());
        var text = new PainelText(() => L10n.String(key), size, MonoTone.Text, family, null, true, false, false, false, 0);
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        return grid;
    }

    /// <summary>O encerramento: a conclusão e o resumo do que foi decidido de um lado; do outro, a
    /// partida – varrer já, ou ir para a página geral.</summary>
    private (UIElement Panel, Control Primary) ReadyStep()
    {
        var mark = new StackPanel { Spacing = 30 };
        mark.Children.Add(new Headline(
            ["onboarding.ready.headline1", "onboarding.ready.headline2", "onboarding.ready.headline3"],
            72,
            () => P.Ok,
            AutomationHeadingLevel.Level1));
        // The final checklist repeats the consent lines with the tray and removal choices stored
        // in the settings, replacing the dashes.
        mark.Children.Add(Checklist(
            DiskLine(),
            SystemLine(),
            TrayLine(_settings.ShowInTray),
            DestinationLine(_settings.Removal)));

        // Uma fileira de LEDs apagados, só decoração.
        var ignitor = PainelA11y.Decoration<Grid>(new Grid { ColumnSpacing = 4, Height = PainelContext.Metric(30) });
        // Thirty-two equal columns, each holding one unlit rounded rectangle.
        for (var i = 0; i < 32; i++)
        {
            ignitor.ColumnDefinitions.Add(new ColumnDefinition());
            var led = new Rectangle { RadiusX = 3, RadiusY = 3, Fill = PainelBrushes.Brush(P.LedOff) };
            Grid.SetColumn(led, i);
            ignitor.Children.Add(led);
        }

        // Scanning ends onboarding with Finish(true). It is the primary control of this panel.
        var scan = new PainelButton(
            () => L10n.String("onboarding.ready.scan"),
            () => Finish(true),
            KeyKind.Accent,
            KeySize.Regular,
            null,
            true)
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };

        var questions = new StackPanel { Spacing = 20 };
        questions.Children.Add(new MonoLabel(() => L10n.String("onboarding.ready.firstScan"), MonoTone.Muted, 12, 0.16, false, true, false));
        questions.Children.Add(new PainelText(() => L10n.String("onboarding.ready.question"), 34, MonoTone.Text, null, FontWeights.SemiBold, true, false, false, false, 0));
        questions.Children.Add(Body("onboarding.ready.body", 16));
        questions.Children.Add(ignitor);
        questions.Children.Add(scan);

        var pick = new Grid();
        pick.ColumnDefinitions.Add(new ColumnDefinition());
        pick.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var back = new PainelButton(() => L10n.String("onboarding.back"), Back, KeyKind.Raised, KeySize.Regular, null, false) { HorizontalAlignment = HorizontalAlignment.Left };
        pick.Children.Add(back);
        // Going home ends onboarding with Finish(false), so no scan starts.
        var goHome = new PainelButton(() => L10n.String("onboarding.ready.goHome"), () => Finish(false), KeyKind.Raised, KeySize.Regular, null, false);
        Grid.SetColumn(goHome, 1);
        pick.Children.Add(goHome);
        questions.Children.Add(pick);

        var columns = new TwoColumns();
        columns.Children.Add(new Slab(mark, () => P.Deep, null, 32));
        columns.Children.Add(new Slab(questions, () => P.Panel, null, 32));
        // This panel builds its own Back and home keys and skips WithKeys, so it has no Continue
        // key.
        return (FillOrScroll.Make(columns), scan);
    }

    /// <summary>
    /// One checklist line: label and status functions, the status tone, and an optional spoken
    /// status used in place of Status.
    /// </summary>
    private sealed record CheckLine(Func<string> Label, Func<string> Status, MonoTone Tone, Func<string>? SpokenStatus = null);
}
