using Microsoft.UI.Xaml;

namespace QuasaLor.Painel.Components;

/// <summary>Wraps content and holds a minimum height, scaled by the panel metric.</summary>
public sealed class ScaledHeight : PainelView
{
    readonly double _height;

    public ScaledHeight(FrameworkElement content, double height)
    {
        _height = height;
        Content = content;
        Refresh();
    }

    /// <summary>
    /// The minimum height is recomputed from the stored unscaled height, so a metric change picked
    /// up by Refresh rescales it instead of compounding the previous scale.
    /// </summary>
    public override void Refresh() => MinHeight = PainelContext.Metric(_height);
}
