/*
 * Builds the idle phase card: a muted channel header, the wrapped message, a large accent scan key
 * held at a base width of 320, and an optional raised key under it. The card is wrapped in a
 * PhaseSection, and the scan key is exposed as Primary so the hosting view can focus it when this
 * phase appears.
 */
using System;
using QuasaLor.Core.Localization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace QuasaLor.Painel.Components;

public sealed class IdlePanel : PhasePanel
{
    public IdlePanel(Channel channel, Func<string> message, Action onScan, (Func<string> Title, Action Activate)? secondary = null)
    {
        var scan = new PainelButton(
            () => L10n.Painel("phase.scan"),
            onScan, KeyKind.Accent, KeySize.Large);

        var content = new StackPanel
        {
            Spacing = 30,
            VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
        };
        content.Children.Add(new MonoLabel(() => CleanupText.Header(channel, ChannelInfo.Title(channel)),
            MonoTone.Muted, 12, 0.16) { HorizontalAlignment = HorizontalAlignment.Center });
        content.Children.Add(new PainelText(message, 16,
            wraps: true, centered: true) { MaxWidth = 520 });
        content.Children.Add(new ScaledWidth(scan, 320));
        // The pattern matches only when a title and action pair was given, so a null secondary
        // adds no second key.
        if (secondary is (var title, var activate))
            content.Children.Add(new PainelButton(title, activate, KeyKind.Raised, KeySize.Regular)
            {
                HorizontalAlignment = HorizontalAlignment.Center,
            });

        var stage = new Grid();
        stage.Children.Add(content);
        // The scan key becomes Primary, and FocusOnLoad in the hosting view moves focus to it
        // first.
        Primary = scan;
        Content = new PhaseSection(stage);
    }
}
