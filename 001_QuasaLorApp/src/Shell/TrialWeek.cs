/*
 * Draws eight equal cells, seven trial days and a dashed paid cell, above three lines of text, and
 * exposes the whole block as one spoken row. The constructor builds the cells once and keeps each
 * shape and number pair in _days, and Refresh restyles them by index. Price and symbol arrive as
 * delegates and are called on every After and Refresh, so the text follows the values at that
 * moment.
 */
using System.Globalization;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.App.Shell;

/// <summary>The seven-day trial as seven filled cells, day six outlined, plus a dashed cell for the paid period,
/// over what it costs after.</summary>
internal sealed class TrialWeek : PainelView
{
    private readonly Func<string> _price;
    private readonly Func<string> _symbol;
    private readonly Grid _cells = new() { ColumnSpacing = 6 };
    private readonly List<(Rectangle Shape, TextBlock Text)> _days = new();

    public TrialWeek(Func<string> price, Func<string> symbol)
    {
        _price = price;
        _symbol = symbol;
        // Columns 1 to 7 are trial days and column 8 is the paid period; star widths give each an
        // equal share.
        for (var column = 1; column <= 8; column++)
        {
            _cells.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var shape = new Rectangle { RadiusX = 6, RadiusY = 6 };
            var number = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            // Column - 1 turns the count into a zero-based index, and the number is added after
            // its shape so it draws on top of it.
            Grid.SetColumn(shape, column - 1);
            Grid.SetColumn(number, column - 1);
            _cells.Children.Add(shape);
            _cells.Children.Add(number);
            _days.Add((shape, number));
        }
        var copy = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new MonoLabel(() => L10n.String("onboarding.offer.today"), default(MonoTone), 11, 0.12),
                new MonoLabel(() => L10n.String("onboarding.offer.reminder"), default(MonoTone), 11, 0.12),
                new MonoLabel(() => After(), MonoTone.Accent, 11, 0.12),
            },
        };
        var stack = new StackPanel
        {
            Spacing = 12,
            Children =
            {
                _cells,
                copy,
            },
        };
        // The help text joins the same three strings the labels show, separated by ". ".
        Content = SpokenRow.Make(stack,
            () => L10n.String("onboarding.offer.week"), AutomationControlType.Text,
            () => L10n.String("onboarding.offer.today") + ". " + L10n.String("onboarding.offer.reminder") + ". " + After());
        Refresh();
    }

    /// <summary>
    /// The price is passed as the argument for the "%@" placeholder in the key.
    /// </summary>
    private string After() => L10n.String("onboarding.offer.after %@", _price());

    public override void Refresh()
    {
        _cells.Height = PainelContext.Metric(34);
        for (var i = 0; i < _days.Count; i++)
        {
            var (shape, number) = _days[i];
            var day = i + 1;
            // At i = 7, day is 8, so the cell is unfilled, has a 1.5 accent dashed stroke and
            // shows the symbol; at i = 5, day 6 is filled and gets a 2 accent stroke.
            var paid = day > 7;
            shape.Fill = paid ? null : PainelBrushes.Brush(P.Text);
            shape.Stroke = paid || day == 6 ? PainelBrushes.Brush(P.Accent) : null;
            shape.StrokeThickness = paid ? 1.5 : 2;
            // Only the paid cell ever receives a dash array, so trial cells stay solid.
            if (paid) shape.StrokeDashArray = new DoubleCollection { 3, 2 };
            PainelFonts.Set(number, PainelFonts.Mono, 11, null);
            number.Text = paid ? _symbol() : day.ToString(CultureInfo.CurrentCulture);
            number.Foreground = PainelBrushes.Brush(paid ? P.Accent : P.OnText);
        }
    }
}
