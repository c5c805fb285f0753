using System;

using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.UI;

using QuasaLor.Core.Localization;
using QuasaLor.Painel.Accessibility;

namespace QuasaLor.Painel.Components;

/// <summary>The terminal state with nothing to reclaim: a zeroed readout and Rescan.</summary>
public sealed class EmptyPanel : PhasePanel
{
    /// <summary>
    /// Both the lit and unlit segment colors are the same unlit palette entry, so the zero reads as
    /// a dormant display and never as a live count.
    /// </summary>
    public EmptyPanel(Channel channel, Func<string> message, Action onRescan)
    {
        // The zeroed readout: a 7-segment 0 plus its own MB, and a bar that is
        // filled through the very first cell and nowhere else.
        var readout = LedNumber.Parts(
            () => ("0", "0", "MB", L10n.Painel("phase.empty.zero")),
            size: 50,
            color: () => PainelContext.Palette.Unlit, unitColor: () => PainelContext.Palette.Unlit);
        // Centered here because the readout is built by LedNumber.Parts and its alignment is set
        // only after construction.
        readout.HorizontalAlignment = HorizontalAlignment.Center;

        // The bar stretches across the stack, and ZeroBar's own MaxWidth is what caps its width.
        var bar = new ZeroBar { HorizontalAlignment = HorizontalAlignment.Stretch };

        // An empty result is the goal being met, not a bare zero on a dead screen.
        var copy = new StackPanel { Spacing = 8 };
        copy.Children.Add(new PainelText(
            () => L10n.Painel("phase.empty.title"), 26, MonoTone.Text,
            null, FontWeights.SemiBold, true, true, true));
        // The message is a delegate rather than a string, so the caller's text can be read again,
        // for instance after a language change.
        copy.Children.Add(new PainelText(message, 15, MonoTone.Muted, null, null, true, true, false));

        // The action for this panel is to look again, so Rescan is the whole
        // action group.
        var again = new PainelButton(() => L10n.Painel("phase.rescan"), onRescan,
            icon: PainelIcon.Rescan) { HorizontalAlignment = HorizontalAlignment.Center };

        var stack = new StackPanel { Spacing = 30, VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(new MonoLabel(() => CleanupText.Header(channel, ChannelInfo.Title(channel)))
        {
            HorizontalAlignment = HorizontalAlignment.Center,
        });
        // The readout is marked as a decoration, so screen readers skip the segments and the title
        // and message carry the result instead.
        stack.Children.Add(readout.Decoration());
        stack.Children.Add(bar);
        stack.Children.Add(copy);
        stack.Children.Add(again);

        var content = new Grid();
        content.Children.Add(stack);

        // Rescan is the panel's primary control, since it is the only action the panel offers.
        Primary = again;
        Content = new PhaseSection(content);
    }

    /// <summary>
    /// Thirty-two cells with one of them lit in the success color.
    /// </summary>
    private sealed class ZeroBar : PainelView
    {
        /// <summary>
        /// Each cell sits in its own column, and Refresh finds cell i at Children[i]. This holds
        /// only while the constructor is the one place that adds children, and adds them in column
        /// order.
        /// </summary>
        private const int Cells = 32;
        private readonly Grid _grid = new() { ColumnSpacing = 4, Height = 18 };

        public ZeroBar()
        {
            for (var i = 0; i < Cells; i++)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition());
                var rect = new Rectangle { RadiusX = 2, RadiusY = 2 };
                Grid.SetColumn(rect, i);
                _grid.Children.Add(rect);
            }

            Content = _grid;
            // The whole bar is silent to UIA, because the lit cell carries no meaning that the
            // text does not already say.
            this.Decoration();
            // Called once here so the cells have a fill before first layout. Later theme or metric
            // changes need Refresh to be called again.
            Refresh();
        }

        public override void Refresh()
        {
            // The width is passed through Metric on every refresh, so a change in scale or density
            // takes effect.
            MaxWidth = PainelContext.Metric(520);

            for (var i = 0; i < Cells; i++)
            {
                var rect = (Rectangle)_grid.Children[i];
                rect.Fill = PainelBrushes.Brush(i == 0 ? P.Ok : P.LedOff);
                // The lit cell never gets an outline. Unlit cells get the faint outline only when
                // the palette asks for outlines on unlit cells.
                rect.Stroke = i == 0 || !P.OutlinesUnlit ? null : PainelBrushes.Brush(P.Faint);
            }
        }
    }
}
