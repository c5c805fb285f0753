using System.Runtime.InteropServices;
using QuasaLor.Core.Apps;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

using System.Runtime.InteropServices.WindowsRuntime;

namespace QuasaLor.App.Channels;

/// <summary>
/// The pictures an installed application uses for itself, from the file the
/// registry recorded for it.
///
/// <para>
/// Image files are loaded as they are. Executables have their icon extracted
/// through Win32 at a requested size and turned into a premultiplied bitmap.
/// Results are cached per file and icon index.
/// </para>
/// </summary>
internal static class AppIcons
{
    // The size icons are extracted at, in pixels.
    private const int Side = 64;

    [DllImport("user32", EntryPoint = "PrivateExtractIconsW", CharSet = CharSet.Unicode)]
    private static extern uint PrivateExtractIconsW(
        string file, int index, int width, int height, [Out] nint[] icons, out uint id, uint count, uint flags);

    [DllImport("user32", EntryPoint = "GetIconInfo")]
    private static extern bool GetIconInfo(nint icon, out IconInfo info);

    [DllImport("user32", EntryPoint = "DestroyIcon")]
    private static extern bool DestroyIcon(nint icon);

    [DllImport("gdi32", EntryPoint = "CreateCompatibleDC")]
    private static extern nint CreateCompatibleDC(nint context);

    [DllImport("gdi32", EntryPoint = "DeleteDC")]
    private static extern bool DeleteDC(nint context);

    [DllImport("gdi32", EntryPoint = "DeleteObject")]
    private static extern bool DeleteObject(nint handle);

    [DllImport("gdi32", EntryPoint = "GetDIBits")]
    private static extern int GetDIBits(
        nint context, nint bitmap, uint start, uint lines, [Out] byte[] pixels, ref BitmapHeader header, uint usage);

    // Keyed on where the picture comes from, so applications that share a
    // file and index share one picture.
    private static readonly Dictionary<(string File, int Index), Task<ImageSource?>> Known = [];

    public static Task<ImageSource?> For(InstalledApp app)
    {
        if (app.IconFile is not { } file)
            return Task.FromResult<ImageSource?>(null);

        var key = (file, app.IconIndex);
        if (!Known.TryGetValue(key, out var work))
            Known[key] = work = Read(file, app.IconIndex);
        return work;
    }

    /// <summary>
    /// Loads an image file directly, or extracts the icon from any other file
    /// into a bitmap.
    /// </summary>
    private static async Task<ImageSource?> Read(string file, int index)
    {
        string extension = Path.GetExtension(file);
        if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase) ||
            extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase))
        {
            var picture = await Task.Run(() => Scaled(file));
            return picture is not null ? new BitmapImage(new Uri(picture)) : null;
        }

        // Extraction and file lookup run on the thread pool; only the XAML bitmap is built back on
        // the calling thread.
        var raster = await Task.Run(() => Extract(file, index));
        if (raster is null)
            return null;

        // The buffer holds exactly Side × Side × 4 bytes, which is the length Extract returns.
        var bitmap = new WriteableBitmap(Side, Side);
        using (var destination = bitmap.PixelBuffer.AsStream())
            destination.Write(raster);
        // Without Invalidate the bitmap keeps showing its old pixels.
        bitmap.Invalidate();
        return bitmap;
    }

    /// <summary>
    /// The file itself if it exists, otherwise a copy of it carrying a scale
    /// qualifier in its name, preferring the 100 per cent one.
    /// </summary>
    private static string? Scaled(string file)
    {
        if (File.Exists(file))
            return file;
        string? directory = Path.GetDirectoryName(file);
        if (directory is null || !Directory.Exists(directory))
            return null;
        string name = Path.GetFileNameWithoutExtension(file);
        string extension = Path.GetExtension(file);
        // A pattern like name.*.png finds scale-qualified copies such as name.scale-200.png.
        var copies = Directory.GetFiles(directory, $"{name}.*{extension}");

        // With no scale-100 copy, the first match is used, whatever its scale.
        return copies.FirstOrDefault(path => path.Contains("scale-100", StringComparison.OrdinalIgnoreCase))
            ?? copies.FirstOrDefault();
    }

    private static byte[]? Extract(string file, int index)
    {
        if (!File.Exists(file))
            return null;

        var extracted = new nint[1];
        // One icon is asked for; anything but exactly one, or a null handle, means there is
        // nothing to draw.
        if (PrivateExtractIconsW(file, index, Side, Side, extracted, out _, 1, 0) != 1 ||
            extracted[0] == nint.Zero)
        {
            return null;
        }

        try
        {
            // GetIconInfo hands over copies of the mask and colour bitmaps, which the caller must
            // delete; they are deleted in the inner finally.
            if (!GetIconInfo(extracted[0], out var parts))
                return null;

            // The colour bitmap is read through a memory DC as 32-bit,
            // top-down rows.
            var memory = CreateCompatibleDC(0);
            try
            {
                // A monochrome icon has no colour bitmap.
                if (parts.Color == 0)
                    return null;

                var header = new BitmapHeader
                {
                    Size = 40,
                    Width = Side,
                    Height = -Side,
                    Planes = 1,
                    BitCount = 32,
                };

                // 64 × 64 pixels at 4 bytes each is 16,384 bytes.
                var pixels = new byte[Side * Side * 4];
                // Usage 0 asks for RGB colours; a zero return means no lines were copied.
                if (GetDIBits(memory, parts.Color, 0, Side, pixels, ref header, 0) == 0)
                    return null;

                Premultiply(pixels);
                return pixels;
            }
            finally
            {
                DeleteDC(memory);
                if (parts.Color != 0) DeleteObject(parts.Color);
                if (parts.Mask != 0) DeleteObject(parts.Mask);
            }
        }
        finally
        {
            // The icon handle from extraction is always destroyed, whether or not its pixels were
            // read.
            DestroyIcon(extracted[0]);
        }
    }

    /// <summary>
    /// WriteableBitmap takes premultiplied BGRA, so each colour channel is
    /// scaled by its alpha.
    ///
    /// <para>
    /// An alpha plane that is zero throughout means the icon carries no alpha
    /// at all; such an icon is made fully opaque instead.
    /// </para>
    /// </summary>
    private static void Premultiply(byte[] pixels)
    {
        bool hasAlpha = false;
        // The scan stops at the first non-zero alpha byte, as one is enough to know the plane is
        // real.
        for (int i = 3; i < pixels.Length && !hasAlpha; i += 4)
            hasAlpha = pixels[i] != 0;

        for (int i = 0; i < pixels.Length; i += 4)
        {
            if (!hasAlpha)
            {
                pixels[i + 3] = 0xff;
                continue;
            }

            int alpha = pixels[i + 3];
            for (int channel = 0; channel < 3; channel++)
                pixels[i + channel] = (byte)(pixels[i + channel] * alpha / 255);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct IconInfo
    {
        public int IsIcon;
        public int HotspotX;
        public int HotspotY;
        public nint Mask;
        public nint Color;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int SizeImage;
        public int XPels;
        public int YPels;
        public int ClrUsed;
        public int ClrImportant;
    }
}
