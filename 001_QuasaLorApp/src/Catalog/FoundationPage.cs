/*
 * Builds a scrolling page: the appearance switches, a live line of the system's settings, then
 * sections showing the palette, the type ramp and the spacing. Each coloured rectangle made by
 * Palette and Block is stored in _swatches with a delegate that reads its colour from the palette
 * in use. Refresh repaints those rectangles, the root background and the requested theme, so a
 * change of appearance or accent needs no rebuild. Labels take delegates and read their text again
 * when refreshed. The sections are built once, in the constructor, before its closing Refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuasaLor.App.Shell;
using QuasaLor.Core.Localization;
using QuasaLor.Core.Settings;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Shapes;

namespace QuasaLor.App.Catalog;

/// <summary>
/// What the components stand on, for the appearance and accent in use: every palette token with its
/// hex, the type ramp and the spacing, under the switches that change appearance and accent and save
/// the choice. The token names are the code's own, as the catalogue's section names are.
/// </summary>
internal sealed class FoundationPage : PainelView
{
    private readonly Grid _root = new();
    /// <summary>
    /// Each entry pairs a shape with a delegate that reads its token when called, not when stored;
    /// Palette and Block fill the list, and Refresh reads it.
    /// </summary>
    private readonly List<(Rectangle Swatch, Func<Windows.UI.Color> Color)> _swatches = [];

    public FoundationPage(AppSettings settings, PainelTheme theme, PainelSystemSettings system, Action save)
    {
        var column = new StackPanel { Spacing = 28, Padding = new Thickness(32) };
        column.Children.Add(SettingsPage.Appearance(settings, theme, save));
        // The system's own settings, read again whenever the painel refreshes.
        column.Children.Add(new MonoLabel(() => string.Format(CultureInfo.InvariantCulture,
            "contrast {0} · text ×{1:0.##} · animations {2} · transparency {3}",
            system.Current.ContrastTheme, system.Current.TextScale, system.Current.AnimationsEnabled,
            system.Current.TransparencyEnabled), MonoTone.Muted, 11, 0.08));
        // Palette and Spacing are instance methods because they add to _swatches; they must run
        // before the Refresh below, or their shapes start unpainted.
        column.Children.Add(Section("palette", Palette()));
        column.Children.Add(Section("type", TypeRamp()));
        column.Children.Add(Section("spacing", Spacing()));
        _root.Children.Add(new ScrollViewer { Content = column });
        Content = _root;
        // Refresh comes last so every swatch registered while the sections were built gets its
        // first fill and stroke.
        Refresh();
    }

    public override void Refresh()
    {
        _root.Background = PainelBrushes.Brush(PainelView.P.Bg);
        // The page's own controls follow the chosen appearance through the theme the context
        // holds.
        RequestedTheme = PainelContext.ElementTheme;
        foreach ((Rectangle swatch, Func<Windows.UI.Color> color) in _swatches)
        {
            // The delegate is called again on each refresh, so a new accent or appearance reaches
            // every swatch; the border-token stroke keeps a swatch close to the background
            // visible.
            swatch.Fill = PainelBrushes.Brush(color());
            swatch.Stroke = PainelBrushes.Brush(PainelView.P.Border);
        }
    }

    /// <summary>A titled block: the section's name over its body.</summary>
    private static FrameworkElement Section(string name, UIElement body) => new StackPanel
    {
        Spacing = 12,
        Children = { new MonoLabel(() => name, MonoTone.Muted, 11, 0.2, false, true, false), body },
    };

    /// <summary>Every token of the palette in use, two rows of seven, each with its name and hex.</summary>
    private FrameworkElement Palette()
    {
        (string Name, Func<Windows.UI.Color> Color)[] tokens =
        [
            ("bg", () => PainelView.P.Bg), ("deep", () => PainelView.P.Deep), ("panel", () => PainelView.P.Panel),
            ("raised", () => PainelView.P.Raised), ("border", () => PainelView.P.Border), ("divider", () => PainelView.P.Divider),
            ("ledOff", () => PainelView.P.LedOff), ("text", () => PainelView.P.Text), ("muted", () => PainelView.P.Muted),
            ("faint", () => PainelView.P.Faint), ("ok", () => PainelView.P.Ok), ("warn", () => PainelView.P.Warn),
            ("accent", () => PainelView.P.Accent), ("onAccent", () => PainelView.P.OnAccent),
        ];

        var grid = new Grid { ColumnSpacing = 12, RowSpacing = 16 };
        // Seven equal star columns and two Auto rows hold the fourteen tokens exactly.
        for (var i = 0; i < 7; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition());
        }
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        for (var i = 0; i < tokens.Length; i++)
        {
            var (name, color) = tokens[i];
            var swatch = new Rectangle { Height = 56, RadiusX = 10, RadiusY = 10, StrokeThickness = 1 };
            _swatches.Add((swatch, color));
            var cell = new StackPanel
            {
                Spacing = 6,
                Children =
                {
                    swatch,
                    new MonoLabel(() => name, MonoTone.Text, 11, 0.08),
                    new MonoLabel(() => Hex(color()), MonoTone.Muted, 10, 0.08),
                },
            };
            // Index i maps to column i % 7 and row i / 7. For example "muted", at index 8, lands
            // in column 1 of row 1.
            Grid.SetColumn(cell, i % 7);
            Grid.SetRow(cell, i / 7);
            grid.Children.Add(cell);
        }
        return grid;
    }

    /// <summary>
    /// Alpha is left out; R=255, G=128, B=0 gives "#FF8000", with two uppercase digits per channel.
    /// </summary>
    private static string Hex(Windows.UI.Color color) =>
        string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);

    /// <summary>The font roles the components set, largest first, each named by face, size and weight.</summary>
    private static FrameworkElement TypeRamp()
    {
        (string Name, Microsoft.UI.Xaml.Media.FontFamily Family, double Size, Windows.UI.Text.FontWeight? Weight)[] roles =
        [
            ("doto 56 black", PainelFonts.Doto, 56, FontWeights.Black),
            ("doto 28 black", PainelFonts.Doto, 28, FontWeights.Black),
            ("inter 26 semibold", PainelFonts.Inter, 26, FontWeights.SemiBold),
            ("inter 16 semibold", PainelFonts.Inter, 16, FontWeights.SemiBold),
            ("inter 14", PainelFonts.Inter, 14, null),
            ("inter 13", PainelFonts.Inter, 13, null),
            ("mono medium 11", PainelFonts.MonoMedium, 11, FontWeights.Medium),
            ("mono 11", PainelFonts.Mono, 11, null),
        ];

        var stack = new StackPanel { Spacing = 14 };
        foreach (var (name, family, size, weight) in roles)
        {
            stack.Children.Add(new MonoLabel(() => name, MonoTone.Muted, 10, 0.12));
            // Every role shows the same localized sample, so faces and sizes compare side by side;
            // a null weight leaves the font's default.
            stack.Children.Add(new PainelText(() => L10n.String("windows.catalog.sample.lens"), size, MonoTone.Text, family, weight, false));
        }
        return stack;
    }

    /// <summary>The radii as rounded squares and the two layout gaps as the space between two blocks.</summary>
    private FrameworkElement Spacing()
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 28 };
        foreach (var (name, radius) in new[]
        {
            ("radiusSmall", PainelMetrics.RadiusSmall), ("radius", PainelMetrics.Radius),
            ("radiusLarge", PainelMetrics.RadiusLarge), ("radiusXL", PainelMetrics.RadiusXL),
        })
        {
            // Each radius is drawn as a 64-wide block whose corners use that radius.
            row.Children.Add(Sample(name, radius, Block(64, radius, () => PainelView.P.Raised)));
        }

        foreach (var (name, gap) in new[] { ("gutter", PainelMetrics.Gutter), ("gap", PainelMetrics.Gap) })
        {
            // The spacing between the two blocks is scaled through PainelContext.Metric, while the
            // label under them shows the unscaled value.
            var blocks = new StackPanel { Orientation = Orientation.Horizontal, Spacing = PainelContext.Metric(gap) };
            blocks.Children.Add(Block(28, 4, () => PainelView.P.Accent));
            blocks.Children.Add(Block(28, 4, () => PainelView.P.Accent));
            row.Children.Add(Sample(name, gap, blocks));
        }
        return row;
    }

    /// <summary>A block 64 high, painted with the swatches so it follows the appearance.</summary>
    private Rectangle Block(double width, double radius, Func<Windows.UI.Color> color)
    {
        // Width and height are scaled through PainelContext.Metric; the corner radius is set as
        // given.
        var block = new Rectangle
        {
            Width = PainelContext.Metric(width),
            Height = PainelContext.Metric(64),
            RadiusX = radius,
            RadiusY = radius,
            StrokeThickness = 1,
        };
        // Registering the block lets Refresh paint its fill and stroke; without this it would have
        // neither.
        _swatches.Add((block, color));
        return block;
    }

    /// <summary>
    /// The label reads "{name} {value}" with at most one decimal, so 12.0 shows as "radius 12" and
    /// 7.5 shows as "gap 7.5".
    /// </summary>
    private static FrameworkElement Sample(string name, double value, FrameworkElement shape) => new StackPanel
    {
        Spacing = 6,
        Children =
        {
            shape,
            new MonoLabel(() => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.#}", name, value), MonoTone.Muted, 10, 0.08),
        },
    };
}
