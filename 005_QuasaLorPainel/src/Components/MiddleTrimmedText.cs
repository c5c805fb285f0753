using QuasaLor.Painel.Accessibility;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace QuasaLor.Painel.Components;

/// <summary>
/// Shortens only the middle of the text, so both ends - the part that says what it is and the part that tells similar
/// names apart - survive.
/// </summary>
public sealed class MiddleTrimmedText : Panel
{
    (string text, double width, double size)? _fitted;
    readonly TextBlock _text = new();
    string _full = "";

    public MiddleTrimmedText() => Children.Add(PainelA11y.Decoration(_text));

    public TextBlock Inner => _text;

    public string Text
    {
        get => _full;

        set
        {
            if (_full == value) return;
            _full = value;
            InvalidateMeasure();
        }
    }

    /// <summary>
    /// The fitted result is cached on text, width and font size, so repeated measures with the same
    /// inputs skip the search.
    /// </summary>
    protected override Size MeasureOverride(Size available)
    {
        var key = (_full, available.Width, _text.FontSize);
        if (_fitted != key)
        {
            _fitted = key;
            // No wrapping and no trimming from the TextBlock itself: this class already decided what fits, and letting
            // the TextBlock trim a second time would cut the tail that was just kept.
            _text.Text = _full;
            _text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            if (_text.DesiredSize.Width > available.Width && !double.IsInfinity(available.Width))
            {
                // Binary search, because how much fits depends on which characters are wide.
                int low = 0, high = _full.Length - 1;
                while (low < high)
                {
                    // Rounding up makes the midpoint always move low forward, so the loop ends.
                    int kept = (low + high + 1) / 2;
                    _text.Text = Cut(_full, kept);
                    _text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    if (_text.DesiredSize.Width <= available.Width) low = kept; else high = kept - 1;
                }

                _text.Text = Cut(_full, low);
            }
        }

        _text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // The reported width never exceeds what was offered, even when the ellipsis alone is
        // wider.
        return new Size(Math.Min(_text.DesiredSize.Width, available.Width), _text.DesiredSize.Height);
    }

    protected override Size ArrangeOverride(Size final)
    {
        _text.Arrange(new Rect(0, 0, final.Width, final.Height));
        return final;
    }

    /// <summary>
    /// The tail gets the extra character when the count is odd: Cut("abcdefgh", 5) keeps "ab", then
    /// "…", then "fgh".
    /// </summary>
    public static string Cut(string text, int kept)
    {
        int end = (kept + 1) / 2;
        return string.Concat(text.AsSpan(0, kept - end), "…", text.AsSpan(text.Length - end));
    }
}
