/*
 * Holds the panel's two colour token sets, plus a static context that folds theme, system-setting
 * and language changes into one Changed event, with the scaling rules and channel helpers built on
 * top of it. PainelContext.Install must run before Palette, System, ElementTheme, Metric or Font
 * are read, since its fields stay null until then. Metric and Font read the current text scale
 * from the system snapshot and pass it to PainelScale. Channel labels resolve through L10n keys
 * derived from the enum member name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.UI.Xaml;
using Windows.System;
using QuasaLor.Core.Localization;

namespace QuasaLor.Painel;

public static class PainelTokens
{
    public static readonly PainelTokenSet Dark = new(0x121213, 0x0B0B0C, 0x1C1C1E, 0x252528, 0x2C2C2F, 0x262629, 0xECECEC, 0xA3A3A8, 0x8C8C90, 0x2A2A2D, 0x7BE38F,
        0xFFC14D, 0x121213, 0xFF6A1A, 0xD4FF3A, 0x3AA0FF,
        new Dictionary<string, uint> { ["border"] = 0x6E6E74, ["divider"] = 0x48484D, ["muted"] = 0xC8C8CC, ["faint"] = 0xB4B4B9, ["ledOff"] = 0x1A1A1C });

    public static readonly PainelTokenSet Light = new(0xEDEDEF, 0xE6E6E8, 0xF5F5F6, 0xFBFBFC, 0xD3D3D7, 0xDCDCDF, 0x17171A, 0x4E4E53, 0x5E5E63, 0xDADADD, 0x1F6E39,
        0x805400, 0xF4F4F6, 0xB03D00, 0x4F6E00, 0x1259B0,
        new Dictionary<string, uint> { ["border"] = 0x808085, ["divider"] = 0xA8A8AC, ["muted"] = 0x34343A, ["faint"] = 0x404045, ["ledOff"] = 0xE0E0E3 });
}

public static class PainelContext
{
    private static PainelTheme _theme = null!;
    private static PainelSystemSettings _system = null!;

    public static void Install(PainelTheme theme, PainelSystemSettings system)
    {
        _theme = theme;
        _system = system;
        // Theme, system and language changes all become the same argument-free Changed
        // notification; the system event's payload is dropped because subscribers re-read System
        // themselves.
        theme.Changed += Raise;
        system.Changed += _ => Raise();
        L10n.LanguageChanged += Raise;
    }

    public static event Action? Changed;
    public static PainelPalette Palette => _theme.Palette;
    public static SystemSettingsSnapshot System => _system.Current;
    public static ElementTheme ElementTheme => _theme.ElementTheme;
    public static double Metric(double value) => PainelScale.Metric(value, System.TextScale);
    public static double Font(double size) => PainelScale.Font(size, System.TextScale);
    private static void Raise() => Changed?.Invoke();
}

public static class PainelScale
{
    /// <summary>
    /// Font sizes up to 20 get the full extra scale, sizes of 96 or more get a quarter of it, and
    /// sizes between taper linearly.
    /// </summary>
    private const double FullBelow = 20, TaperedAbove = 96, TaperedShare = .25;
    /// <summary>
    /// Spacing scales linearly, so 8 at a text scale of 1.25 becomes 10.
    /// </summary>
    public static double Metric(double value, double scale) => value * scale;
    public static double Font(double size, double scale)
    {
        // Example: size 58 at scale 1.5 gives ratio 1 - 38/76 × 0.75 = 0.625, so the result is 58
        // × (1 + 0.5 × 0.625) = 76.125; size 100 at scale 2 gives 100 × (1 + 1 × 0.25) = 125.
        double ratio = size <= FullBelow ? 1 : size >= TaperedAbove ? TaperedShare : 1 - (size - FullBelow) / (TaperedAbove - FullBelow) * (1 - TaperedShare);
        return size * (1 + (scale - 1) * ratio);
    }
}

public static class ChannelInfo
{
    /// <summary>The panel's channel roster, in enum order.</summary>
    public static readonly IReadOnlyList<Channel> All = Enum.GetValues<Channel>();

    /// <summary>The channel's two-digit number, formatted culture-invariant.</summary>
    public static string Number(this Channel channel) => ((int)channel).ToString("00", CultureInfo.InvariantCulture);

    private static string Key(this Channel channel)
    {
        // Lowercases only the first character of the member name, so a member named FooBar yields
        // the key segment fooBar and the lookup channel.fooBar.short.
        string name = channel.ToString();
        return char.ToLowerInvariant(name[0]) + name[1..];
    }

    /// <summary>The strip tab's text.</summary>
    public static string ShortLabel(this Channel channel) => L10n.String($"channel.{Key(channel)}.short");

    /// <summary>The channel's heading.</summary>
    public static string Title(this Channel channel) => L10n.String($"channel.{Key(channel)}.title");

    /// <summary>The channel's number and title, as one localized header.</summary>
    public static string Header(this Channel channel) => L10n.String("channel.header", new object[] { channel.Number(), channel.Title() });

    /// <summary>The channel's keyboard shortcut: Ctrl plus the digit for channels below 10,
    /// Ctrl+Alt plus the digit of the index less ten from 10 on.</summary>
    public static (VirtualKey Key, VirtualKeyModifiers Modifiers) Shortcut(this Channel channel)
    {
        // Example: value 3 maps to Ctrl+3 and value 12 to Ctrl+Alt+2, since VirtualKey.Number0
        // through Number9 are consecutive and Menu is the Alt modifier.
        int index = (int)channel;
        return index < 10
            ? ((VirtualKey)((int)VirtualKey.Number0 + index), VirtualKeyModifiers.Control)
            : ((VirtualKey)((int)VirtualKey.Number0 + index - 10), VirtualKeyModifiers.Control | VirtualKeyModifiers.Menu);
    }

    /// <summary>The accessible name: the channel's number and short label.</summary>
    public static string SpokenName(this Channel channel) => L10n.String("channel.a11y.name", new object[] { channel.Number(), channel.ShortLabel() });
}
