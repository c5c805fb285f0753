using System;
using System.Collections.Generic;
using System.IO;
using QuasaLor.Core.Disk;
using QuasaLor.Core.Formatting;
using QuasaLor.Core.Localization;
using QuasaLor.Painel.Components;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using VolumeInfo = QuasaLor.Core.Disk.VolumeInfo;
using VolumeKind = QuasaLor.Core.Disk.VolumeKind;

namespace QuasaLor.App.Channels;

/// <summary>
/// The painel's own disk chooser. It offers the drive Windows is installed on plus the volumes
/// the platform reports. The drive the customer has chosen is marked rather than hidden, and
/// protected drives are shown but cannot be picked.
/// </summary>
internal static class DiskPicker
{
    public static void Present(string? current, Action<string> picked)
    {
        // If no painel root or layer exists, nothing is shown and picked is never called.
        var layer = PainelRoot.Current?.Layer;
        if (layer is null)
        {
            return;
        }

        // Path.GetPathRoot returns null only when it cannot find a root, and then "C:\\" is used.
        // A typical result is "C:\\" with the trailing separator.
        var windows = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
        var info = new DriveInfo(windows);
        // The system drive is built by hand and always comes first, and can always be picked
        // although a fixed disk counts as protected; the platform read also reports it, so its own
        // entry for that root is left out.
        var volumes = new List<VolumeInfo>
        {
            new(windows, info.VolumeLabel, VolumeKind.Fixed, info.TotalSize, info.TotalFreeSpace, false),
        };
        volumes.AddRange(QuasaLor.Platform.Disks.Volumes.Read().Where(disk => !string.Equals(disk.Root, windows, StringComparison.OrdinalIgnoreCase)));

        var stack = new StackPanel { Spacing = 8, Width = 460 };
        stack.Children.Add(new MonoLabel(() => L10n.String("disks.picker.title"), MonoTone.Muted, size: 12, trackingEm: 0.16, medium: true));
        stack.Children.Add(new PainelText(() => L10n.String("disks.picker.hint"), 13, MonoTone.Muted));

        foreach (var disk in volumes)
        {
            var locked = disk.IsProtected && disk != volumes[0];
            var button = new PainelButton(
                () => $"{disk.Title} · {L10n.String("disks.picker.free", new ByteDisplay(disk.Free).Formatted)}",
                () =>
                {
                    // The layer is closed before the callback runs, so a picked handler that opens
                    // another layer does not have that layer closed by this one.
                    layer.Close();
                    picked(disk.Root);
                },
                string.Equals(disk.Root, current, StringComparison.OrdinalIgnoreCase) ? KeyKind.Accent : KeyKind.Raised)
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Spoken = () => locked
                    ? $"{$"{disk.Title} · {L10n.String("disks.picker.free", new ByteDisplay(disk.Free).Formatted)}"}, {L10n.String("disks.picker.locked.a11y")}"
                    : L10n.String("disks.picker.a11y", disk.Title, new ByteDisplay(disk.Free).Spoken),
                IsEnabled = !locked,
            };
            stack.Children.Add(button);
        }

        var cancel = new PainelButton(() => L10n.Painel("action.cancel"), layer.Close)
        {
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        stack.Children.Add(cancel);

        layer.Show(
            new PanelCard(stack, radius: 18, padding: new Thickness(24))
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
            cancel,
            layer.Close);
    }

    /// <summary>How a drive is named for the customer.</summary>
    public static string KeyTitle(string? root)
    {
        // A null root falls back to the system drive. TrimEnd drops the separator, so "D:\\" is
        // shown as the label followed by "D:".
        return $"{L10n.String("disks.picker.label")} {(root ?? Path.GetPathRoot(Environment.SystemDirectory))!.TrimEnd('\\')}";
    }
}
