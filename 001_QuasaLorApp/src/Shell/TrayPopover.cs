using System.Runtime.InteropServices;
using QuasaLor.App.Channels;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace QuasaLor.App.Shell;

/// <summary>
/// The 400-wide window under the tray icon, wearing the painel. Opening a
/// channel or the settings hides it and hands over to the shell. It
/// closes when it loses activation, like a flyout.
/// </summary>
internal sealed class TrayPopover : Window
{
    /// <summary>Its width at 100%, on the painel's own scale. Its height
    /// is the view's own, measured at each placement.</summary>
    private const double BaseWidth = 400;

    /// <summary>Between the window and the work area's edge.</summary>
    private const double Gap = 12;

    private readonly TrayPopoverView _view;
    private readonly IntPtr _handle;

    /// <summary>The moment the popover last hid itself.</summary>
    private long _hiddenAt;

    public TrayPopover(AppServices services, Action<Channel?> openPanel, Action openSettings)
    {
        Title = "QuasaLor";
        // The native handle is kept for the DPI, foreground and placement calls.
        _handle = WindowNative.GetWindowHandle(this);

        var presenter = OverlappedPresenter.Create();
        presenter.IsResizable = false;
        presenter.IsMinimizable = false;
        presenter.IsMaximizable = false;
        presenter.IsAlwaysOnTop = true;
        // A border but no title bar, so it reads like a flyout.
        presenter.SetBorderAndTitleBar(hasBorder: true, hasTitleBar: false);
        AppWindow.SetPresenter(presenter);
        // Kept out of Alt+Tab and the taskbar, like a flyout.
        AppWindow.IsShownInSwitchers = false;

        _view = new TrayPopoverView(services,
            channel =>
            {
                Hide();
                openPanel(channel);
            },
            () =>
            {
                Hide();
                openSettings();
            });
        _view.HeightChanged += () =>
        {
            // While showing, a new height is placed again.
            if (AppWindow.IsVisible) Place();
        };
        PainelFocus.CancelOnEscape(_view, Hide);
        Content = new PainelRoot(_view);

        Activated += (_, args) =>
        {
            if (args.WindowActivationState == WindowActivationState.Deactivated) Hide();
        };

        AppWindow.Closing += (_, args) =>
        {
            // Closing is turned into hiding, so the same window is reused and the tray can always
            // show it again.
            args.Cancel = true;
            Hide();
        };
    }

    public void Toggle()
    {
        // A click on the icon first deactivates the popover, which hides
        // it; the toggle that follows must not bring it straight back.
        if (Environment.TickCount64 - _hiddenAt < 400) return;

        if (AppWindow.IsVisible)
        {
            Hide();
            return;
        }
        ShowNearIcon();
    }

    private void ShowNearIcon()
    {
        Place();
        AppWindow.Show();
        Activate();
        // Activate alone may not bring the window in front of the taskbar; this asks for the
        // foreground directly.
        SetForegroundWindow(_handle);
        _view.Start();
    }

    private void Place()
    {
        // Physical pixels per painel unit: 144 DPI gives 1.5.
        double scale = GetDpiForWindow(_handle) / 96.0;

        // The work area the icon is on.
        var icon = IconRect();
        var area = DisplayArea.GetFromPoint(
                new Windows.Graphics.PointInt32(
                    icon?.Left ?? int.MaxValue, icon?.Top ?? int.MaxValue),
                DisplayAreaFallback.Primary)
            .WorkArea;

        int gap = (int)(Gap * scale);
        int width = (int)(PainelContext.Metric(BaseWidth) * scale);
        // Border height added, since the view reports only client height.
        int chrome = AppWindow.Size.Height - AppWindow.ClientSize.Height;

        // Capped so a gap remains above and below: a 1040-high area at gap 12 allows at most 1016.
        int height = Math.Min(
            (int)Math.Ceiling(_view.WantedHeight(PainelContext.Metric(BaseWidth)) * scale) + chrome,
            area.Height - gap * 2);

        // Centered under the icon when it is known, otherwise at the right edge; then clamped to
        // stay a gap inside the area.
        int x = Math.Clamp(
            icon is { } box ? (box.Left + box.Right - width) / 2 : area.X + area.Width - width - gap,
            area.X + gap,
            area.X + area.Width - width - gap);
        // Icon in the upper half means a top taskbar, so it opens downward from the top; otherwise
        // it sits at the bottom.
        int y = icon is { Top: var top } && top < area.Y + area.Height / 2
            ? area.Y + gap
            : area.Y + area.Height - height - gap;

        AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, width, height));
    }

    public void Hide()
    {
        if (!AppWindow.IsVisible) return;
        // Stamped so Toggle can tell a click that just caused this hide.
        _hiddenAt = Environment.TickCount64;
        // The view stops before hiding and starts again in ShowNearIcon.
        _view.Stop();
        AppWindow.Hide();
    }

    // ---- the icon's place ---------------------------------------------

    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowW(string name, string? title);

    [DllImport("shell32")]
    private static extern int Shell_NotifyIconGetRect(
        ref IconIdentifier identifier, out IconBox box);

    [DllImport("user32")]
    private static extern uint GetDpiForWindow(IntPtr window);

    [DllImport("user32")]
    private static extern bool SetForegroundWindow(IntPtr window);

    [StructLayout(LayoutKind.Sequential)]
    private struct IconIdentifier
    {
        public int Size;
        public IntPtr Window;
        public uint Id;
        public Guid Item;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct IconBox
    {
        public int Left, Top, Right, Bottom;
    }

    private static IconBox? IconRect()
    {
        // Identified by the tray host window's class and icon id 1; if that window is not found,
        // null is returned and placement falls back.
        var id = new IconIdentifier
        {
            Size = Marshal.SizeOf<IconIdentifier>(),
            Window = FindWindowW("QuasaLorTray", null),
            Id = 1,
        };
        // A return of 0 means success; anything else gives null.
        return id.Window != IntPtr.Zero && Shell_NotifyIconGetRect(ref id, out var box) == 0
            ? box
            : null;
    }
}
