using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using QuasaLor.Painel;
using WinRT.Interop;

namespace QuasaLor.App.Shell;

/// <summary>
/// Everything extra a window needs beyond its content.
///
/// <para>
/// WinUI 3 has no API for a minimum window size or a startup size scaled to the
/// monitor, so both of those are Win32.
/// The subclass exists only to answer one message, WM_GETMINMAXINFO, where the
/// answer depends on DPI and so cannot be fixed ahead of time.
/// </para>
/// </summary>
internal sealed class WindowChrome
{
    private const uint WmGetMinMaxInfo = 0x0024;
    private const nuint SubclassId = 2;

    private readonly Window _window;
    private readonly bool _hasMinimum;
    /// <summary>
    /// Held in a field so the delegate passed to SetWindowSubclass stays alive; a collected
    /// delegate would leave Win32 calling freed code.
    /// </summary>
    private readonly SubclassProc _subclass;

    public nint Handle { get; }

    /// <summary>
    /// Whether this window is the one the user is currently working in.
    /// </summary>
    public bool IsForeground => GetForegroundWindow() == Handle;

    public WindowChrome(Window window, UIElement dragRegion, bool hasMinimum)
    {
        _window = window;
        _hasMinimum = hasMinimum;
        Handle = WindowNative.GetWindowHandle(window);

        // Extending content under the title bar removes WinUI's own caption, so
        // dragging has to be asked for explicitly.
        window.ExtendsContentIntoTitleBar = true;
        window.SetTitleBar(dragRegion);

        // Without this an unpackaged build shows the generic executable icon.
        string icon = Path.Combine(AppContext.BaseDirectory, "Assets", "QuasaLor.ico");
        if (File.Exists(icon))
            window.AppWindow.SetIcon(icon);

        if (hasMinimum)
        {
            _subclass = Proc;
            // Only windows with a minimum are subclassed, so the others never pay for the extra
            // message hop.
            SetWindowSubclass(Handle, _subclass, SubclassId, 0);
        }

        PainelContext.Changed += PaintCaption;
        // The palette event is static and outlives the window, so the handler is removed on close
        // or it would keep a closed window alive and paint its title bar.
        window.Closed += (_, _) =>
        {
            PainelContext.Changed -= PaintCaption;
        };

        // Painted once here because the event only fires on later changes.
        PaintCaption();
    }

    /// <summary>
    /// The scale at which the window paints, from the monitor's DPI.
    /// </summary>
    public double DpiScale => GetDpiForWindow(Handle) / 96.0;

    /// <summary>
    /// Nearest falls back to the closest monitor, so a window partly off screen still gets a real
    /// work area.
    /// </summary>
    private Windows.Graphics.RectInt32 WorkArea => DisplayArea.GetFromWindowId(
        _window.AppWindow.Id, DisplayAreaFallback.Nearest).WorkArea;

    public void Center(double width, double height)
    {
        var workArea = WorkArea;
        // Initial gets the work area too, so the size can be held to the monitor the window is on.
        var (w, h) = WindowSizing.Initial(width, height, DpiScale, workArea.Width, workArea.Height);
        _window.AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(
            workArea.X + (workArea.Width - w) / 2,
            workArea.Y + (workArea.Height - h) / 2,
            w,
            h));
    }

    public void Show()
    {
        // A minimized window stays minimized after Show and Activate, so it is restored first.
        if (_window.AppWindow.Presenter is OverlappedPresenter p && p.State == OverlappedPresenterState.Minimized)
            p.Restore();

        _window.AppWindow.Show();
        _window.Activate();
        // Activate alone may only flash the taskbar button when another app has the foreground, so
        // the window is also asked to the front.
        SetForegroundWindow(Handle);
    }

    private void PaintCaption()
    {
        var titleBar = _window.AppWindow.TitleBar;

        // The caption buttons are drawn outside the XAML tree, so under
        // contrast themes they use the system's own colours instead of the
        // palette's.
        if (PainelContext.System.ContrastTheme)
        {
            // Null hands each colour back to the system default, which follows the contrast theme.
            titleBar.ButtonForegroundColor = null;
            titleBar.ButtonHoverForegroundColor = null;
            titleBar.ButtonPressedForegroundColor = null;
            titleBar.ButtonInactiveForegroundColor = null;
            titleBar.ButtonBackgroundColor = null;
            titleBar.ButtonHoverBackgroundColor = null;
            titleBar.ButtonPressedBackgroundColor = null;
            titleBar.ButtonInactiveBackgroundColor = null;
            return;
        }

        var palette = PainelContext.Palette;
        // Transparent lets the app's own background show behind the caption buttons.
        titleBar.ButtonBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonInactiveBackgroundColor = Microsoft.UI.Colors.Transparent;
        titleBar.ButtonForegroundColor = palette.Text;
        titleBar.ButtonHoverForegroundColor = palette.Text;
        titleBar.ButtonPressedForegroundColor = palette.Text;
        titleBar.ButtonInactiveForegroundColor = palette.Faint;
        titleBar.ButtonHoverBackgroundColor = palette.Raised;
        titleBar.ButtonPressedBackgroundColor = palette.Border;
    }

    private nint Proc(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nuint data)
    {
        // The default handler runs first so it fills the structure; the minimum is then written
        // over its values, not over by them.
        var result = DefSubclassProc(hwnd, message, wParam, lParam);

        if (message == WmGetMinMaxInfo && _hasMinimum)
        {
            // Computed against the monitor the window is on each time, since
            // the window can move to another monitor and the DPI and text
            // scale can change while the app runs.
            var workArea = WorkArea;
            var (minW, minH) = WindowSizing.Minimum(
                DpiScale, PainelContext.System.TextScale, workArea.Width, workArea.Height);

            // lParam points at a MINMAXINFO owned by the system, so it is read, changed and
            // written back in place.
            var info = Marshal.PtrToStructure<MinMaxInfo>(lParam);
            info.MinTrackWidth = minW;
            info.MinTrackHeight = minH;
            // False because the structure holds only ints and there is nothing old to free.
            Marshal.StructureToPtr(info, lParam, false);
        }

        return result;
    }

    // ----- Win32 -----

    private delegate nint SubclassProc(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nuint data);

    [DllImport("comctl32", EntryPoint = "SetWindowSubclass")]
    private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint data);

    [DllImport("comctl32", EntryPoint = "DefSubclassProc")]
    private static extern nint DefSubclassProc(nint hwnd, uint message, nint wParam, nint lParam);

    [DllImport("user32", EntryPoint = "GetDpiForWindow")]
    private static extern uint GetDpiForWindow(nint hwnd);

    [DllImport("user32", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(nint hwnd);

    [DllImport("user32", EntryPoint = "GetForegroundWindow")]
    private static extern nint GetForegroundWindow();

    /// <summary>
    /// The size limits Win32 reads when tracking a resize.
    ///
    /// Only the minimum tracking size is written.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MinMaxInfo
    {
        /// <summary>
        /// Field order and sizes must match Win32's MINMAXINFO exactly, since the whole block is
        /// copied to and from native memory.
        /// </summary>
        public int ReservedX, ReservedY;
        public int MaxWidth, MaxHeight;
        public int MaxX, MaxY;
        public int MinTrackWidth, MinTrackHeight;
        public int MaxTrackWidth, MaxTrackHeight;
    }
}
