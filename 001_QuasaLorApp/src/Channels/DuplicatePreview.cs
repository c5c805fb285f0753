using QuasaLor.Core.Disk;
using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace QuasaLor.App.Channels;

/// <summary>Opens an explicitly requested duplicate file preview. Preview failures
/// are visible and never mutate the candidate evidence.</summary>
internal static class DuplicatePreview
{
    private const int MostTextBytes = 65_536;
    private const int ImageWidth = 1200;

    private static readonly HashSet<string> TextFiles = new(StringComparer.OrdinalIgnoreCase)
    {
        "txt", "md", "csv", "log", "json", "xml", "yml", "yaml", "ini"
    };

    private static readonly HashSet<string> Pictures = new(StringComparer.OrdinalIgnoreCase)
    {
        "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "webp"
    };

    /// <summary>Text and picture come from isolated native controls only; audio
    /// and video are handled by the host system instead of borrowing trust.</summary>
    public static void Show(DuplicateFile file)
    {
        // Path.GetExtension keeps the leading dot, so it is trimmed to match the sets. A name
        // without an extension yields an empty string and falls through to the kind check.
        var extension = Path.GetExtension(file.Path).TrimStart('.');
        if (Pictures.Contains(extension) || TextFiles.Contains(extension))
        {
            // Pictures wins when an extension is in both sets, so the flag only has to answer
            // "picture or text".
            Present(file, Pictures.Contains(extension));
            return;
        }

        var kind = FileKinds.Of(file.Path);
        // Text and picture extensions never reach here because they return above.
        if (kind is FileKind.Video or FileKind.Image or FileKind.Audio)
        {
            try
            {
                Process.Start(new ProcessStartInfo(file.Path) { UseShellExecute = true });
            }
            catch (Win32Exception)
            {
                // A file gone since the scan, or one nothing opens, gets the picture view, which
                // shows the failure text when the file doesn't decode.
                Present(file, true);
            }
            return;
        }

        // Only kinds outside the three listed above are revealed instead of opened.
        PainelShell.Reveal(file.Path);
    }

    private static void Present(DuplicateFile file, bool isPicture)
    {
        var layer = PainelRoot.Current?.Layer;
        // Without a current root layer the request is dropped with no message.
        if (layer is null) return;

        // Same chrome discipline as every retained modal: title row with the
        // close key, then the preview as an inner surface.
        var close = new PainelButton(
            () => L10n.String("windows.duplicates.preview.close"), layer.Close, KeyKind.Raised);
        var header = new Grid { ColumnSpacing = 16 };
        header.ColumnDefinitions.Add(new ColumnDefinition());
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(close, 1);
        header.Children.Add(new PainelText(
            () => file.Name, 16, MonoTone.Text, weight: FontWeights.SemiBold));
        header.Children.Add(close);

        var body = new Grid { RowSpacing = 12, Width = 760, MaxHeight = 560 };
        body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        body.RowDefinitions.Add(new RowDefinition());
        // Row 0 holds the header and row 1 takes the remaining height up to the body's 560
        // MaxHeight.
        var content = isPicture ? Picture(file) : Text(file);
        Grid.SetRow(content, 1);
        body.Children.Add(header);
        body.Children.Add(content);

        layer.Show(new PanelCard(body, false, 18, new Thickness(24))
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        }, close, layer.Close);
    }

    private static FrameworkElement Picture(DuplicateFile file)
    {
        var failed = new PainelText(
            () => L10n.String("windows.duplicates.preview.failed"), 13, MonoTone.Muted, wraps: true)
        { Visibility = Visibility.Collapsed };
        // Decoding at 1200 pixels wide bounds memory for large images while staying wider than the
        // 760-wide body.
        var image = new BitmapImage { DecodePixelWidth = ImageWidth };
        // The handler is attached before UriSource is set so that an early decode failure still
        // shows the message.
        image.ImageFailed += (_, _) => failed.Visibility = Visibility.Visible;

        image.UriSource = new Uri(file.Path);
        var view = new Microsoft.UI.Xaml.Controls.Image
        {
            Source = image,
            Stretch = Stretch.Uniform
        };
        AutomationProperties.SetName(view, file.Name);
        return new Grid { Children = { view, failed } };
    }

    private static FrameworkElement Text(DuplicateFile file)
    {
        string text;
        try
        {
            // The \\?\ prefix lifts the legacy path length limit, and the share flags let the file
            // stay open for writers and deletion while it is read.
            using var stream = new FileStream(
                @"\\?\" + file.Path, FileMode.Open, FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            // At most 65,536 bytes are read; a 200 KB log shows only its first 64 KiB. A
            // multi-byte character cut at the end decodes as a replacement character.
            var buffer = new byte[Math.Min(MostTextBytes, stream.Length)];
            stream.ReadExactly(buffer);
            text = Encoding.UTF8.GetString(buffer);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors become the failure text; other exceptions propagate.
            text = L10n.String("windows.duplicates.preview.failed");
        }

        return new Microsoft.UI.Xaml.Controls.ScrollViewer
        {
            // Wraps long lines.
            Content = new PainelText(
                () => text, 12, MonoTone.Text, PainelFonts.Mono,
                wraps: true)
            {
                IsTextScaleFactorEnabled = true
            }
        };
    }
}
