using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using QuasaLor.Core.Localization;

namespace QuasaLor.App.Catalog;

internal static class CatalogSamples
{
    /// <summary>
    /// Samples take this as a delegate, not a string, so the text is read again each time a
    /// component calls it.
    /// </summary>
    private static string Lens() => L10n.String("windows.catalog.sample.lens");
    private static string Disk() => L10n.String("windows.catalog.sample.disk");
    /// <summary>
    /// Default gap of 18 between stacked samples; callers pass a smaller value where the items are
    /// tighter.
    /// </summary>
    private static StackPanel Stack(double spacing = 18) => new() { Spacing = spacing };

    /// <summary>Os números LED — display de bytes, contagem dupla e o dígito miúdo.</summary>
    public static UIElement Numbers()
    {
        var stack = Stack();
        // The component calls the value lambda every time it draws, so a changing source would
        // show up without rebuilding the sample.
        stack.Children.Add(LedNumber.Bytes(() => 21_530_000_000L, 150, null, null, null, Lens));
        stack.Children.Add(LedNumber.Bytes(() => 15_100_000_000L, 84, unitSize: 30));
        stack.Children.Add(LedNumber.Bytes(() => 75_000_000L, 48, color: () => PainelContext.Palette.Text));
        stack.Children.Add(LedNumber.Bytes(() => 2_400_000L, 26, unitSize: 16));
        stack.Children.Add(LedNumber.Bytes(() => 512L, 22, unitSize: 22,
            color: () => PainelContext.Palette.Text));
        return stack;
    }

    /// <summary>A barra de uso LED — como um módulo a montou.</summary>
    public static UIElement Meters()
    {
        var stack = Stack();
        stack.Children.Add(new Border { Width = 120, HorizontalAlignment = HorizontalAlignment.Left,
            Child = LedMeter.Trial(5, 7) });
        // Cheia e estreita: o corte inteiro cai numa coluna só
        stack.Children.Add(new Border { Width = 60, HorizontalAlignment = HorizontalAlignment.Left,
            Child = LedMeter.Trial(2, 7, MeterTint.Accent, thickness: 6, spacing: 2) });
        // Positional arguments follow the LedMeter constructor order, so keep their order when
        // editing.
        stack.Children.Add(new LedMeter(0.80, 40, Disk, null, default, 3, false, 46, 4, 2));
        stack.Children.Add(new LedMeter(0.62, 20, Disk, null, MeterTint.Accent, 0, false, 22, 3, 2));
        // Barras verticais — o uso cresce de baixo pra cima
        var bars = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 30, Height = 120 };
        // 0.714285714285714286 is 5/7, the same fraction as the 5-of-7 trial above. Over 14 cells
        // it lights exactly 10 (14 × 5/7).
        bars.Children.Add(new LedMeter(0.714285714285714286, 14, Disk, null, default, 0, true, 34, 3, 2));
        bars.Children.Add(new LedMeter(0.18, 14, Disk, null, default, 3, true, 34, 3, 2));
        stack.Children.Add(bars);
        return stack;
    }

    /// <summary>O rótulo monospace em cada tom e tamanho, as marcas de escolha e o seletor.</summary>
    public static UIElement Labels()
    {
        // Local function so each MonoLabel gets a delegate and reads the key again when it
        // redraws.
        string Trial() => L10n.Painel("meter.trial.label");
        var stack = Stack(14);
        stack.Children.Add(new MonoLabel(Trial, MonoTone.Muted));
        stack.Children.Add(new MonoLabel(Trial, MonoTone.Muted, size: 11, trackingEm: 0.14));
        stack.Children.Add(new MonoLabel(Trial, MonoTone.Text, size: 13, trackingEm: 0.30));
        stack.Children.Add(new MonoLabel(Trial, MonoTone.Faint, size: 12, trackingEm: 0.24));
        stack.Children.Add(new MonoLabel(Trial, MonoTone.Muted));

        // A marca de escolha — apagada, acesa e mista — e o seletor de destino
        var leds = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
        leds.Children.Add(new CheckLed());
        leds.Children.Add(new CheckLed { IsOn = true });
        leds.Children.Add(new CheckLed { IsMixed = true });
        stack.Children.Add(leds);
        stack.Children.Add(new CheckLedToggle(() => L10n.Painel("destination.trash"), true));
        stack.Children.Add(new CheckLedToggle(() => L10n.Painel("destination.delete"), false));
        stack.Children.Add(new CheckLedToggle(() => L10n.Painel("destination.delete"), false) { IsEnabled = false });
        return stack;
    }

    /// <summary>Os botões — cada tipo, cada estado, o par do confirm, as chaves, o card e os seletores.</summary>
    public static UIElement Buttons()
    {
        // Shared no-op handler: these buttons only show their looks and do nothing when pressed.
        void Nop() { }
        StackPanel Row() => new() { Orientation = Orientation.Horizontal, Spacing = 8 };
        string Activate() => L10n.Painel("preview.button.activate");
        string Buy() => L10n.Painel("preview.button.buy");
        string Welcome() => L10n.Painel("preview.button.welcome");

        var stack = Stack(12);

        // Um botão por tipo, tamanho normal
        var row = Row();
        row.Children.Add(new PainelButton(Activate, Nop, KeyKind.Accent));
        row.Children.Add(new PainelButton(Buy, Nop, KeyKind.Raised));
        row.Children.Add(new PainelButton(Welcome, Nop, KeyKind.Raised));
        stack.Children.Add(row);

        // Os mesmos, desabilitados
        var disabled = Row();
        disabled.Children.Add(new PainelButton(Activate, Nop, KeyKind.Accent) { IsEnabled = false });
        disabled.Children.Add(new PainelButton(Buy, Nop, KeyKind.Raised) { IsEnabled = false });
        disabled.Children.Add(new PainelButton(Welcome, Nop, KeyKind.Raised) { IsEnabled = false });
        stack.Children.Add(disabled);

        // O par do confirm: o Cancelar ao lado da ação, ambos pequenos
        var cta = new Grid { ColumnSpacing = 12, Width = 500, HorizontalAlignment = HorizontalAlignment.Left };
        // The Auto column sizes Cancel to its text. The star column after it gives the clean
        // button the rest of the 500 width.
        cta.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        cta.ColumnDefinitions.Add(new ColumnDefinition());
        cta.Children.Add(new PainelButton(() => L10n.Painel("action.cancel"), Nop, KeyKind.Raised, KeySize.Regular));
        var clean = new PainelButton(() => L10n.Painel("preview.button.clean"), Nop, KeyKind.Raised, KeySize.Regular);
        // Without this the action button would land in column 0, on top of Cancel.
        Grid.SetColumn(clean, 1);
        cta.Children.Add(clean);
        stack.Children.Add(cta);

        // As chaves dentro de um card
        var toggles = new StackPanel();
        toggles.Children.Add(new PainelToggle(() => L10n.Painel("preview.toggle.menubar"), true));
        toggles.Children.Add(new PainelToggle(() => L10n.Painel("preview.toggle.updates"), false));
        toggles.Children.Add(new PainelToggle(() => L10n.Painel("preview.toggle.updates"), false) { IsEnabled = false });
        stack.Children.Add(new Border { Width = 520, HorizontalAlignment = HorizontalAlignment.Left,
            Child = new PanelCard(toggles, padding: new Thickness(18, 6, 18, 6)) });

        // O card tracejado com um rótulo mono
        stack.Children.Add(new PanelCard(new MonoLabel(() => L10n.Painel("preview.card.license"))));
        // O seletor de segmentos: um texto por segmento
        stack.Children.Add(new SegmentedPicker(() => L10n.Painel("preview.segment.destination"),
            new[] { new SegmentOption(() => L10n.Painel("destination.trash")), new SegmentOption(() => L10n.Painel("destination.delete")) },
            selected: 0));
        // O mesmo seletor com o nome logo abaixo do texto de cada segmento
        stack.Children.Add(new SegmentedPicker(() => L10n.Painel("preview.segment.currency"),
            new[] { new SegmentOption(() => L10n.Painel("currency.brl"), () => L10n.Painel("currency.brl.name")),
                    new SegmentOption(() => L10n.Painel("currency.usd"), () => L10n.Painel("currency.usd.name")) },
            selected: 1));
        return stack;
    }

    /// <summary>O HoldButton — segurar 1.2 s para confirmar, em dois tamanhos, desabilitado e dentro de um diálogo.</summary>
    public static UIElement Hold()
    {
        var stack = Stack(12);
        stack.Width = 360;
        stack.HorizontalAlignment = HorizontalAlignment.Left;
        // One counter shared by all the hold buttons and the dialog, so any confirmation anywhere
        // in the sample adds to the same total.
        var count = new LedNumberCount();
        // Dois tamanhos: o normal e o pequeno
        stack.Children.Add(new HoldToConfirmButton(ConfirmDelete, count.Add));
        stack.Children.Add(new HoldToConfirmButton(ConfirmDelete, count.Add, size: KeySize.Regular));
        // Desabilitado
        stack.Children.Add(new HoldToConfirmButton(ConfirmDelete, count.Add) { IsEnabled = false });
        // Um botão que abre o diálogo modal com o HoldButton dentro
        stack.Children.Add(new PainelButton(() => L10n.Painel("preview.button.clean"), () =>
            PainelDialog.Present(
                () => L10n.Painel("hold.confirm.title"), () => L10n.Painel("hold.confirm.message"),
                ConfirmDelete, count.Add), KeyKind.Raised));
        // Added last, so the total sits under the buttons whose confirmations it counts.
        stack.Children.Add(count);
        return stack;
    }

    /// <summary>
    /// Every hold sample and the dialog take their label from here, so they all show the same text.
    /// </summary>
    internal static string ConfirmDelete() => L10n.Painel("destination.delete");

    /// <summary>O número LED que conta as confirmações do HoldButton.</summary>
    private sealed class LedNumberCount : PainelView
    {
        private int _count;
        private readonly LedNumber _number;

        public LedNumberCount()
        {
            // The lambda reads _count when the number refreshes, not once at construction. Both
            // text parts come from the same count.
            _number = LedNumber.Parts(
                () => (_count.ToString(System.Globalization.CultureInfo.CurrentCulture), null, null,
                    _count.ToString(System.Globalization.CultureInfo.CurrentCulture)),
                48);
            Content = _number;
        }

        /// <summary>
        /// Increment first, then refresh. The display only changes on refresh, so without this call
        /// the number would stay where it was.
        /// </summary>
        public void Add() { _count++; _number.Refresh(); }

        /// <summary>
        /// A refresh of the view is passed on to the inner number.
        /// </summary>
        public override void Refresh() => _number.Refresh();
    }

    /// <summary>O DotMatrixLogo — o logótipo fixo, o deslizante da potência do acento e o scan.</summary>
    public static UIElement Logo()
    {
        var stack = Stack(20);
        // Kept in a variable because the intensity toggle below has to reach this first logo. The
        // second logo is not wired to it.
        var logo = new DotMatrixLogo();
        stack.Children.Add(logo);
        stack.Children.Add(new DotMatrixLogo(isOn: true, dot: 10, spacing: 4));
        // A chave da potência do acento — acende/apaga as células da cor secundária
        var intensity = new PainelToggle(() => L10n.Painel("logo.label")) { Width = 320, HorizontalAlignment = HorizontalAlignment.Left };
        // Only the default logo answers the toggle. The larger bright-spot logo keeps its look.
        intensity.Changed += logo.Power;
        stack.Children.Add(intensity);
        // O scan: definido (com progresso) e indeterminado
        stack.Children.Add(new ScanSweep(fraction: 0.4) { Height = 48 });
        stack.Children.Add(new ScanSweep { Height = 24 });
        return stack;
    }

    /// <summary>Uma coluna do Painel com trial 5 de 7 e a leitura de disco de exemplo.</summary>
    private static ChannelColumn Column()
    {
        void Nop() { }
        // All three callbacks are no-ops; the column is only for display.
        var column = new ChannelColumn(Channel.Disks, Nop, Nop, Nop);
        // The trial of 5 of 7 matches the 5/7 meter fraction in Meters.
        column.SetTrial((5, 7), () => L10n.String("windows.catalog.sample.price"));
        // 104_700_000_000 to free out of 494_400_000_000 total is about 21% of the volume.
        column.Disk = new ChannelDiskReading(
            Free: 104_700_000_000L,
            Total: 494_400_000_000L,
            Name: "C:",
            Externals: 2);
        return column;
    }

    /// <summary>Uma coluna alta, com altura explícita.</summary>
    public static UIElement Channels() => new Grid { Height = 1000, HorizontalAlignment = HorizontalAlignment.Left, Children = { Column() } };

    /// <summary>As três colunas curtas em fila, da mais alta à mais baixa.</summary>
    public static UIElement ChannelsShort()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 24 };
        // Heights go from tallest to shortest, so the same column shows how it fits as space
        // shrinks.
        foreach (var height in new double[] { 620, 500, 380 })
        {
            // Top alignment keeps each grid at its own height. In a horizontal stack it would
            // otherwise stretch to the tallest item.
            var grid = new Grid { Height = height, VerticalAlignment = VerticalAlignment.Top };
            grid.Children.Add(Column());
            row.Children.Add(grid);
        }
        return row;
    }

    /// <summary>As linhas de arquivo: em processamento, marcada como da nuvem, com caminho longo e com destino e notas.</summary>
    public static UIElement Rows()
    {
        var stack = new StackPanel();

        // Paths are built from the real profile folder so the rows look like this machine's.
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        stack.Children.Add(new ItemRow(Path.Combine(home, "Downloads", "ubuntu-24.04-desktop-arm64.iso"),
            12_400_000_000, true, null, null, null, null, null, null, null, null, () => { }));
        // A marca da nuvem
        stack.Children.Add(new ItemRow(Path.Combine(home, "Videos", "gravacao-demo-final.mp4"),
            8_100_000_000, false, null, null, null, () => L10n.String("windows.confirm.cloud.tag"), null, null, null, null, () => { }));

        // Um caminho longo demais para a janela
        stack.Children.Add(new ItemRow(
            Path.Combine(home, "Documents", "Arquivo", "2023", "Fotos", "Viagem", "Dezembro", "Editadas",
                "backup-fotos-2023-com-um-nome-bem-comprido-que-nao-cabe-na-janela-de-jeito-nenhum-mesmo-que-ela-esteja-bem-larga-e-que-a-gente-tente.zip"),
            4_200_000_000, true, null, null, null, null, null, null, null, null, () => { }));

        // Com o destino e uma nota
        stack.Children.Add(new ItemRow(
            Path.Combine(home, "AppData", "Local", "Temp", "cache.bin"),
            75_000_000, false, null, null, null, null, () => L10n.Painel("destination.trash"), null, 150,
            new[] { L10n.String("windows.catalog.sample.disk") }, () => { }));

        return new PanelCard(stack, false, 18, new Thickness(14, 8, 14, 8));
    }

    /// <summary>O resumo de exemplo. `warnings` acrescenta avisos; `cloudOnly` deixa só os avisos da nuvem.</summary>
    private static CleanupSummary SummarySample(bool warnings, bool cloudOnly) => new(
        new[]
        {
            new CleanupLine("caches", L10n.String("windows.catalog.sample.caches"), 126, 12_100_000_000),
            new CleanupLine("dev", "Dev", 3, 2_900_000_000),
            new CleanupLine("logs", "Logs", 1, 75_000_000),
        },
        warnings && !cloudOnly ? new[]
        {
            new WarnedItem(@"C:\Temp\ubuntu-24.04-desktop-arm64.iso", 12_400_000_000),
            new WarnedItem(@"C:\Temp\gravacao-demo-final.mp4", 8_100_000_000),
        } : null,
        NoRecycleBin: false,
        Cloud: warnings || cloudOnly ? new[]
        {
            new WarnedItem(@"C:\Users\voce\OneDrive\backup-fotos-2023.zip", 4_200_000_000),
        } : null);

    /// <summary>O resultado de exemplo: uma linha por módulo, o total liberado, a duração e uma falha.</summary>
    private static CleanupOutcome OutcomeSample(CleanDestination destination) => new(
        new[]
        {
            new CleanupLine("caches", L10n.String("windows.catalog.sample.caches"), 126, 12_100_000_000),
            new CleanupLine("dev", "Dev", 3, 2_900_000_000),
            new CleanupLine("logs", "Logs", 16, 75_000_000),
        },
        Bytes: 15_075_000_000,
        Duration: TimeSpan.FromMilliseconds(3_200),
        Destination: destination,
        Failures: new[] { new RemovalFailure(@"C:\Users\voce\AppData\Local\Temp\bloqueado-por-outro-app.tmp", L10n.String("windows.catalog.sample.inUse")) });

    /// <summary>O progresso do scan de exemplo: etapas feitas, a atual e as que aguardam.</summary>
    private static ScanProgress ProgressSample() => new(
        new[]
        {
            new ScanStep("logs", "Logs", ScanStepState.Done, 75_000_000),
            new ScanStep("dev", "Dev", ScanStepState.Done, 2_900_000_000),
            new ScanStep("caches", L10n.String("windows.catalog.sample.caches"), ScanStepState.Running),
            new ScanStep("temp", "Temp", ScanStepState.Waiting),
            new ScanStep("thumbs", "Thumbnails", ScanStepState.Waiting),
            new ScanStep("downloads", "Downloads", ScanStepState.Waiting),
        },
        ItemCount: 184_233,
        CurrentPath: @"C:\Users\voce\AppData\Local\Spotify\Data");

    /// <summary>
    /// Every phase sample uses the disk channel and the same idle and empty texts; only the actions
    /// and the results element differ.
    /// </summary>
    private static ModulePhaseView PhaseView(ModulePhaseActions actions, UIElement results) => new(
        Channel.Disks, () => L10n.String("windows.catalog.sample.idle"), () => L10n.String("windows.catalog.sample.empty"), actions, results);

    /// <summary>Uma phase isolada numa altura fixa.</summary>
    public static UIElement Phase(PainelPhase phase, CleanDestination destination = CleanDestination.Trash,
        bool warnings = false, bool cloudOnly = false)
    {
        // A limpeza em andamento: 22 de 147
        var cleaning = new CleaningProgress();
        // Start sets the total before Report, so the view shows 22 of 147 with the given file as
        // current.
        cleaning.Start(147);
        cleaning.Report(22, @"C:\Users\voce\AppData\Local\Temp\cache.bin");

        void Nop() { }
        // DeselectTooBig is a no-op only when warnings is on. Otherwise it is null, the same value
        // PhaseFlow passes.
        var view = PhaseView(new ModulePhaseActions(
            Scan: Nop, Stop: Nop, Confirm: Nop, CancelConfirm: Nop, Done: Nop,
            EmptyTrash: Nop, DeselectTooBig: warnings ? Nop : null), Rows());
        // Every phase's data is filled in before Show, so any phase passed in has what it needs to
        // draw.
        view.Summary = SummarySample(warnings, cloudOnly);
        view.Destination = destination;
        view.Cleaning = cleaning;
        view.Outcome = OutcomeSample(destination);
        view.Progress = ProgressSample();
        view.Show(phase);
        return new Grid { Height = 660, Children = { view } };
    }

    /// <summary>O fluxo inteiro das phases, navegável pelas próprias ações.</summary>
    public static UIElement PhaseFlow()
    {
        // Declared first because the action lambdas and the confirm button capture the variable
        // before it is assigned. The ! is only reached from user actions, which run after the
        // assignment below.
        ModulePhaseView? view = null;
        // This button is the view's results element. Pressing it moves the flow to the confirm
        // phase.
        var confirm = new PainelButton(() => L10n.Painel("confirm.clean"), () => view!.Show(PainelPhase.Confirm),
            kind: KeyKind.Raised, size: KeySize.Regular)
        { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        view = PhaseView(new ModulePhaseActions(
            Scan: () => view!.Show(PainelPhase.Scanning),
            Stop: () => view!.Show(PainelPhase.Results),
            Confirm: () =>
            {
                // Switch to cleaning at once; the timer only moves the flow on to the outcome.
                view!.Show(PainelPhase.Cleaning);
                // Simula a limpeza: dois segundos até o resultado
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                // Stopping inside Tick makes it fire once. Without Stop it would go back to the
                // outcome every two seconds.
                timer.Tick += (_, _) => { timer.Stop(); view!.Show(PainelPhase.Success); };
                timer.Start();
            },
            CancelConfirm: () => view!.Show(PainelPhase.Results),
            Done: () => view!.Show(PainelPhase.Results),
            EmptyTrash: null, DeselectTooBig: null),
            confirm);
        // Cleaning is never set here, unlike in Phase, so the cleaning phase shows whatever the
        // view has by default.
        view.Summary = SummarySample(false, false);
        view.Outcome = OutcomeSample(CleanDestination.Trash);
        view.Progress = ProgressSample();
        return new Grid { Height = 660, Children = { view } };
    }
}
