using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using WinRT.Interop;
using Windows.UI.ViewManagement;

namespace QuasaLor.Painel;

/// One reading of the system's appearance and motion settings. Records compare by value, which is
/// what lets the watcher fire only when a value actually changed.
public sealed record SystemSettingsSnapshot(
    bool AnimationsEnabled,
    bool TransparencyEnabled,
    double TextScale,
    bool ContrastTheme,
    bool SystemIsLight,
    SystemContrastColors Colors);

/// Watches the system's appearance, motion, text-size and contrast settings, both through
/// <see cref="UISettings"/> events and through the window's own setting and theme messages.
public sealed class PainelSystemSettings : IDisposable
{
    private readonly DispatcherQueue _queue;
    private readonly UISettings _ui = new();
    private readonly AccessibilitySettings _accessibility = new();

    public SystemSettingsSnapshot Current { get; private set; }

    /// Raised on the dispatcher queue whenever a reading differs from the previous one.
    public event Action<SystemSettingsSnapshot>? Changed;

    public PainelSystemSettings(DispatcherQueue queue)
    {
        _queue = queue;
        // The first reading is taken before any handler is attached, so Changed never fires for
        // the initial state.
        Current = Read();

        _ui.AnimationsEnabledChanged += OnChanged;
        _ui.AdvancedEffectsEnabledChanged += OnChanged;
        _ui.TextScaleFactorChanged += OnChanged;
        _ui.ColorValuesChanged += OnChanged;
    }

    /// <summary>
    /// UISettings events arrive off the UI thread, so the refresh is queued onto the dispatcher
    /// rather than run here.
    /// </summary>
    private void OnChanged(object sender, object args) => _queue.TryEnqueue(Refresh);

    // ---- the win32 window's own messages -------------------------------------------------------
    // A WinUI window cannot override WndProc, so the window is subclassed to see WM_SETTINGCHANGE
    // and WM_THEMECHANGED.

    private delegate nint SubclassProc(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nuint data);

    [DllImport("comctl32")]
    private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint data);

    [DllImport("comctl32")]
    private static extern nint DefSubclassProc(nint hwnd, uint message, nint wParam, nint lParam);

    private const uint WmSettingChange = 0x001A;
    private const uint WmThemeChanged = 0x031A;

    // The callback must stay rooted: an unrooted delegate is collected and calling into it fails.
    private SubclassProc _subclass = null!;

    public void Attach(Window window)
    {
        // The settings are read again whenever the window is activated.
        window.Activated += (_, _) => Refresh();

        // Kept in a field so the delegate handed to native code stays reachable for the window's
        // lifetime.
        _subclass = (hwnd, message, wParam, lParam, _, _) =>
        {
            if (message is WmSettingChange or WmThemeChanged)
            {
                _queue.TryEnqueue(Refresh);
            }
            // Every message, including the two watched ones, is still passed on so the window's
            // default handling is unchanged.
            return DefSubclassProc(hwnd, message, wParam, lParam);
        };
        SetWindowSubclass(WindowNative.GetWindowHandle(window), _subclass, 1, 0);
    }

    private void Refresh()
    {
        var next = Read();
        // Record equality compares every field, so activations and repeated messages that change
        // nothing raise no event.
        if (next == Current)
        {
            return;
        }
        Current = next;
        Changed?.Invoke(next);
    }

    private SystemSettingsSnapshot Read()
    {
        // Only the background colour's luminance decides whether the system is light; above 0.5
        // counts as light.
        var background = _ui.GetColorValue(UIColorType.Background);
        var colors = new SystemContrastColors(
            Window: _ui.UIElementColor(UIElementType.Window),
            WindowText: _ui.UIElementColor(UIElementType.WindowText),
            Highlight: _ui.UIElementColor(UIElementType.Highlight),
            HighlightText: _ui.UIElementColor(UIElementType.HighlightText));

        return new SystemSettingsSnapshot(
            AnimationsEnabled: _ui.AnimationsEnabled,
            TransparencyEnabled: _ui.AdvancedEffectsEnabled,
            TextScale: _ui.TextScaleFactor,
            ContrastTheme: _accessibility.HighContrast,
            SystemIsLight: PainelPalette.Luminance(background) > 0.5,
            Colors: colors);
    }

    /// <summary>
    /// Only the UISettings handlers are removed; the window subclass and the Activated handler stay
    /// attached.
    /// </summary>
    public void Dispose()
    {
        _ui.AnimationsEnabledChanged -= OnChanged;
        _ui.AdvancedEffectsEnabledChanged -= OnChanged;
        _ui.TextScaleFactorChanged -= OnChanged;
        _ui.ColorValuesChanged -= OnChanged;
    }
}
