using System;
using System.Globalization;
using QuasaLor.Core.Localization;

namespace QuasaLor.Painel.Components;

/// <summary>Destination and shared user-facing texts.</summary>
public static class CleanupText
{
    /// <summary>Destination button title.</summary>
    public static string Title(this CleanDestination destination) =>
        destination == CleanDestination.Trash ? L10n.Painel("destination.trash", Array.Empty<object?>()) : L10n.Painel("destination.delete", Array.Empty<object?>());

    /// <summary>Channel header with the phase status.</summary>
    public static string Header(this Channel channel, string status) =>
        L10n.Painel("phase.header", ChannelInfo.Number(channel), status);

    /// <summary>Duration text.</summary>
    public static string Duration(TimeSpan duration) =>
        duration.TotalSeconds < 60
            ? L10n.String("windows.duration.seconds", duration.TotalSeconds.ToString("0.0", CultureInfo.CurrentCulture))
            : L10n.String("windows.duration.minutes", (long)duration.TotalMinutes, duration.Seconds);

    /// <summary>Timer as minutes:seconds from an elapsed time.</summary>
    public static string Clock(TimeSpan elapsed) =>
        $"{(int)elapsed.TotalMinutes:00}{CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator}{elapsed.Seconds:00}";
}
