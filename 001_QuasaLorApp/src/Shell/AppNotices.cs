/*
 * Posts Windows app notifications that carry exactly one argument, either a channel number or a
 * settings flag, and turns a click on one back into an action. A click arriving while the app runs
 * reaches the handler that Start attaches; a click that launches the app is read afterwards
 * through OpenedBy or OpenedSettings. Errors from the notification platform are swallowed, so
 * notices are best effort.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using QuasaLor.Painel;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace QuasaLor.App.Shell;

internal static class AppNotices
{
    private const string ChannelArgument = "channel";
    private const string SettingsArgument = "settings";

    /// Registers the launch that a notice brings back to life.
    public static void Start(System.Action<Channel> open, System.Action openSettings)
    {
        var manager = AppNotificationManager.Default;
        // The handler is attached before Register, which the notification manager requires for
        // clicks to reach this process.
        manager.NotificationInvoked += (_, args) =>
        {
            // The settings key is checked first, so it wins if both keys are present; Show only
            // ever adds one.
            if (args.Arguments.ContainsKey(SettingsArgument)) openSettings();
            else if (Read(args.Arguments) is { } channel) open(channel);
        };

        try { manager.Register(); }
        catch (Exception e) when (e is COMException or InvalidOperationException) { }
    }

    /// <summary>
    /// The channel travels as its invariant-culture integer, so a channel with value 3 is sent as
    /// "3".
    /// </summary>
    public static void Post(string title, string body, Channel channel)
        => Show(title, body, ChannelArgument, ((int)channel).ToString(CultureInfo.InvariantCulture));

    public static void PostForSettings(string title, string body)
        => Show(title, body, SettingsArgument, "1");

    public static bool OpenedSettings()
    {
        var activation = AppInstance.GetCurrent().GetActivatedEventArgs();
        return activation?.Kind == ExtendedActivationKind.AppNotification
            && activation.Data is AppNotificationActivatedEventArgs a
            && a.Arguments.ContainsKey(SettingsArgument);
    }

    private static void Show(string title, string body, string argument, string value)
    {
        var notice = new AppNotificationBuilder()
            .AddArgument(argument, value)
            .AddText(title)
            .AddText(body)
            .BuildNotification();

        try { AppNotificationManager.Default.Show(notice); }
        catch (Exception e) when (e is COMException or InvalidOperationException) { }
    }

    public static void Forget()
    {
        // Catches more kinds of failure than Show does, including a missing library or type.
        try { AppNotificationManager.Default.UnregisterAll(); }
        catch (Exception e) when (e is COMException or InvalidOperationException
            or DllNotFoundException or TypeLoadException
            or System.IO.FileNotFoundException) { }
    }

    public static Channel? OpenedBy()
    {
        var activation = AppInstance.GetCurrent().GetActivatedEventArgs();
        if (activation?.Kind != ExtendedActivationKind.AppNotification) return null;
        return activation.Data is AppNotificationActivatedEventArgs a ? Read(a.Arguments) : null;
    }

    /// <summary>
    /// Returns null when the key is missing, the text is not an integer, or the integer names no
    /// Channel member; for example, "7" with no member 7 gives null.
    /// </summary>
    private static Channel? Read(IDictionary<string, string> arguments)
        => arguments.TryGetValue(ChannelArgument, out var raw)
            && int.TryParse(raw, CultureInfo.InvariantCulture, out var index)
            && Enum.IsDefined(typeof(Channel), index)
            ? (Channel)index
            : null;
}
