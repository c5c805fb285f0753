/*
 * Builds the cleaning-stage view from a fixed byte total and item count. When a progress source is
 * given, its Changed event moves the sweep, status line and current path until the panel unloads.
 */
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

/// <summary>Cleaning stage: the total being freed, a sweep and a status line counting
/// removals, and the path being removed, updated as the cleanup progresses.</summary>
public sealed class CleaningPanel : PhasePanel
{
    public CleaningPanel(Channel channel, long bytes, int count, CleaningProgress? progress)
    {
        // The fraction is null when there is no progress or its total is zero, so the sweep starts
        // with no definite reading.
        ScanSweep sweep = new(progress is { Total: > 0 } ? progress.Fraction : null, 48) { Height = 40 };
        // The count is done + 1, capped at the total, so it names the removal under way: done 4 of
        // 5 reads 5 of 5, and done 5 also stays 5.
        PainelText status = new(
            () => progress is { Total: > 0 }
                ? L10n.Painel("phase.cleaning.removing %lld %lld",
                    Math.Min(progress.Done + 1, progress.Total), progress.Total)
                : L10n.Painel("phase.scan.items %lld", count),
            13, MonoTone.Text, PainelFonts.Mono);
        PathLine path = new(12);

        StackPanel readout = new() { Spacing = 6 };
        readout.Children.Add(status);
        readout.Children.Add(path);

        StackPanel body = new() { Spacing = 30 };
        body.Children.Add(new PhaseHeader(
            () => CleanupText.Header(channel, L10n.Painel("phase.status.cleaning")),
            PhaseTone.Accent));
        body.Children.Add(LedNumber.Bytes(() => bytes, 140, unitSize: 46,
            label: () => L10n.Painel("phase.cleaning.total")));
        body.Children.Add(PainelA11y.Decoration(sweep));
        body.Children.Add(readout);

        Content = new PhaseSection(body, true);

        if (progress is null)
        {
            return;
        }

        progress.Changed += Advance;
        // Unsubscribing on unload keeps the progress source from holding and updating a panel that
        // is gone.
        Unloaded += (_, _) => progress.Changed -= Advance;

        void Advance()
        {
            sweep.Fraction = progress.Total > 0 ? progress.Fraction : null;
            status.Refresh();
            path.Path = progress.CurrentPath;
        }
    }
}
