using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using QuasaLor.Core.Localization;
using QuasaLor.Core.TuneUp;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;

namespace QuasaLor.App.Channels;

/// <summary>
/// Uma tarefa de limpeza: marca grande (<see cref="CheckLed"/>, o gesto primário), o nome mais
/// alto que o passo da escala (tamanho estrutural), o que faz num fôlego, o que custa no rótulo
/// da marca — "⚠ pede senha", presença — e o prazo.
/// </summary>
internal sealed class TuneUpRow : Pressable
{
    private readonly TuneUpChannel _channel;
    private readonly TuneUpTask _task;
    private readonly string? _last;
    private readonly CheckLed _check = new();
    private readonly Border _face = new()
    {
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(12, 8, 12, 8),
    };

    public TuneUpRow(TuneUpChannel channel, TuneUpTask task, DateTime? lastRun)
        : base(activates: true)
    {
        _channel = channel;
        _task = task;
        // Formatted once, in the culture current at construction, and reused by both the visible
        // line and the spoken one. It is null when the task never ran, and then both leave the
        // last-run part out.
        _last = lastRun?.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture);

        var stack = new StackPanel { Spacing = 2 };
        stack.Children.Add(new PainelText(
            () => L10n.String(_task.Text + ".name"),
            14, MonoTone.Text, weight: Microsoft.UI.Text.FontWeights.SemiBold)
            .Silent());
        stack.Children.Add(new PainelText(() => L10n.String(_task.Text + ".purpose"), 13).Silent());
        if (_last is not null)
            stack.Children.Add(new PainelText(() => L10n.String("tuneUp.row.lastRun", _last),
                12, MonoTone.Muted).Silent());

        // A marca vai escalada com o resto: um brinquedo minúsculo ao lado de letra dupla.
        var cells = new System.Collections.Generic.List<FrameworkElement>
        {
            new ScaledWidth(PainelA11y.Decoration(_check), 28),
            stack,
        };
        // The label is always added, empty when no admin is needed, so the 48-wide column stays
        // and the estimates line up from row to row.
        cells.Add(new ScaledWidth(new MonoLabel(
            () => _task.NeedsAdmin ? L10n.String("tuneUp.row.password") : "").Silent(), 48));
        cells.Add(new ScaledWidth(new PainelText(
            () => Channels.TuneUpChannel.Estimate(_task.EstimateSeconds),
            12, MonoTone.Muted, family: PainelFonts.Mono, weight: null, false).Silent(), 72));
        var grid = new Grid { ColumnSpacing = 12 };
        // Only column 1, the text stack, takes the star width and the leftover room. Putting a
        // cell before the stack would hand the stretch to another cell.
        for (var i = 0; i < cells.Count; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = i == 1 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto,
            });
            Grid.SetColumn(cells[i], i);
            cells[i].VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Add(cells[i]);
        }
        _face.Child = grid;
        Content = _face;
        Margin = new Thickness(0, 0, 0, 2);

        // O que faz — a superfície do painel como decoração irmã, à janela inteira.
        ToolTipService.SetToolTip(this, L10n.String(_task.Text + ".password"));

        KeyDown += (_, e) =>
        {
            if (e.Key is not (Windows.System.VirtualKey.Up or Windows.System.VirtualKey.Down))
                return;

            // Handled even when no neighbour exists, so the arrow stops at the first and last row
            // rather than leaving the list.
            e.Handled = true;

            // O convite parado numa decoração e a seta a perguntar "para onde a seguimos?" —
            // uma pergunta muda norte que não leva a lado algum. as tarefas respondem.
            var rows = (Parent as Panel)!;
            var next = rows.Children.IndexOf(this)
                + (e.Key == Windows.System.VirtualKey.Down ? 1 : -1);
            if (next >= 0 && next < rows.Children.Count
                && rows.Children[next] is TuneUpRow row)
            {
                row.Focus(FocusState.Keyboard);
                row.StartBringIntoView();
            }
        };

        Tapped += (_, _) => Focus(FocusState.Pointer);
        Refresh();
    }

    protected override void Activate()
    {
        // Taken before the toggle so the peer gets both old and new values.
        var was = _check.IsOn;
        _channel.Toggle(_task.Id);
        Refresh();

        (FrameworkElementAutomationPeer.FromElement(this) as PainelPeer)
            ?.ToggleChanged(was, _check.IsOn);
    }

    public override void Refresh()
    {
        // The channel holds the selection; the check only mirrors it.
        _check.IsOn = _channel.IsSelected(_task.Id);

        _face.Background = PainelBrushes.Brush(_check.IsOn
            ? PainelView.P.Raised
            : Microsoft.UI.Colors.Transparent);

        RefreshFocus(8);
    }

    /// <summary>A linha numa fala: para que serve, quanto demora, o que custa e quando correu.</summary>
    string Spoken()
    {
        var parts = new System.Collections.Generic.List<string>
        {
            L10n.String(_task.Text + ".purpose"),
            L10n.String("tuneUp.row.duration.spoken",
                Channels.TuneUpChannel.Estimate(_task.EstimateSeconds)),
        };
        // Spoken order: purpose, duration, password, last run. The peer supplies the name
        // separately.
        if (_task.NeedsAdmin) parts.Add(L10n.String("tuneUp.row.password.spoken"));
        if (_last is not null) parts.Add(L10n.String("tuneUp.row.lastRun", _last));
        return string.Join(", ", parts);
    }

    protected override AutomationPeer OnCreateAutomationPeer() =>
        new PainelPeer(this, "TuneUpRow", AutomationControlType.CheckBox,
                () => L10n.String(_task.Text + ".name"), Spoken)
            {
                Toggled = () => _check.IsOn,
                Toggle = Activate,
            };
}
