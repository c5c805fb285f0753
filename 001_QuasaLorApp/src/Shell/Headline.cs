/*
 * Renders a heading as stacked rows, one per localization key, each row a wrapping text block
 * followed by a small ellipse. The constructor builds the rows empty and wraps them in a
 * left-aligned Viewbox that only scales down. Screen readers get that Viewbox as a single text
 * element whose name joins every localized line with spaces. Refresh then fills in the text, font,
 * color and dot geometry, re-reading the strings and palette each time it runs.
 */
namespace QuasaLor.App.Shell;

using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

/// <summary>
/// A display heading in the dot-matrix face, one uppercase line per key. A line
/// that ends in a period shows a small filled dot in its place, and the last line
/// takes the given tint (the accent by default).
/// </summary>
internal sealed class Headline : PainelView
{
    private readonly string[] keys;
    private readonly double size;
    private readonly Func<Windows.UI.Color>? tint;
    private readonly StackPanel lines = new();

    public Headline(string[] keys, double size, Func<Windows.UI.Color>? tint = null,
        Microsoft.UI.Xaml.Automation.Peers.AutomationHeadingLevel level =
            Microsoft.UI.Xaml.Automation.Peers.AutomationHeadingLevel.Level1)
    {
        this.keys = keys;
        this.size = size;
        this.tint = tint;

        foreach (var key in keys)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(new TextBlock { TextWrapping = TextWrapping.Wrap });
            row.Children.Add(new Ellipse { VerticalAlignment = VerticalAlignment.Bottom });
            lines.Children.Add(row);
        }

        var body = SpokenRow.Make(new Viewbox { Child = lines, StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Left },
            () => string.Join(' ', keys.Select(key => L10n.String(key))),
            Microsoft.UI.Xaml.Automation.Peers.AutomationControlType.Text);

        Microsoft.UI.Xaml.Automation.AutomationProperties.SetHeadingLevel(body, level);
        Content = body;
        Refresh();
    }

    public override void Refresh()
    {
        // Scaled size used only for the dot geometry below; the text block is given the raw
        // constructor size.
        var size = PainelContext.Font(this.size);

        for (var index = 0; index < keys.Length; index++)
        {
            // These casts depend on the constructor's layout: one row per key, with the text at
            // child 0 and the ellipse at child 1.
            var row = (StackPanel)lines.Children[index];
            var text = (TextBlock)row.Children[0];
            var dot = (Ellipse)row.Children[1];

            // Trailing commas are trimmed first, so a string ending ".," still counts as ending in
            // a period.
            var line = L10n.String(keys[index]).TrimEnd(',');
            var done = line.EndsWith('.');
            // Only the last row gets the tint, and a null tint falls back to the accent; every
            // other row uses the text color.
            var color = index == keys.Length - 1 ? tint?.Invoke() ?? P.Accent : P.Text;

            PainelFonts.Set(text, PainelFonts.Doto, this.size, Microsoft.UI.Text.FontWeights.Black);
            // The period is dropped and the dot stands in for it, so "Ready." shows as "READY"
            // with a visible dot.
            text.Text = (done ? line[..^1] : line).ToUpper(System.Globalization.CultureInfo.CurrentCulture);
            text.Foreground = PainelBrushes.Brush(color);

            dot.Visibility = done ? Visibility.Visible : Visibility.Collapsed;
            // At a scaled size of 40 the dot is 5.2 wide, with a 3.2 left margin and a 10.8 bottom
            // margin.
            dot.Width = dot.Height = size * 0.13;
            dot.Margin = new Thickness(size * 0.08, 0, 0, size * 0.27);
            dot.Fill = PainelBrushes.Brush(color);
        }
    }
}
