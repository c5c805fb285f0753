using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.App.Shell;

/// Anything but the finished channels reads as what it is
///  - not ready yet - instead of looking broken: a clean that
/// does nothing while styled as a working screen is a lie.
/// Wears the same header and phase strip the finished channels
/// do.
internal sealed class ChannelPlaceholder : PainelView
{
    public ChannelPlaceholder(Channel channel)
    {
        var column = new StackPanel { Spacing = 18 };
        column.Children.Add(new PhaseHeader(() => ChannelInfo.Header(channel), PhaseTone.Muted));
        column.Children.Add(new MonoLabel(() => L10n.String("windows.channel.notYet")));

        Content = new PanelCard(column) { VerticalAlignment = VerticalAlignment.Stretch };
        Refresh();
    }

    public override void Refresh() { }
}

/// Hosts the channel buttons' screens. A channel's screen is
/// built the first time its button is pressed and kept from
/// then on, hidden when another one takes the space.
internal sealed class ChannelHost(Func<Channel, FrameworkElement> make) : ContentControl
{
    /// <summary>
    /// Screens are never removed, so each one keeps its state when its button is pressed again.
    /// </summary>
    private readonly Dictionary<Channel, FrameworkElement> _screens = [];

    public void Show(Channel channel)
    {
        // These are set on every call rather than once. This is harmless, because the values never
        // change.
        IsTabStop = false;
        HorizontalContentAlignment = HorizontalAlignment.Stretch;
        VerticalContentAlignment = VerticalAlignment.Stretch;

        if (!_screens.TryGetValue(channel, out var screen))
        {
            _screens[channel] = screen = make(channel);
        }

        Content = screen;
        // The opacity is reset before the fade, so a cached screen fades in again each time
        // instead of appearing at full opacity.
        screen.Opacity = 0;
        PainelMotion.To(screen, "Opacity", 1, 120);
    }
}
