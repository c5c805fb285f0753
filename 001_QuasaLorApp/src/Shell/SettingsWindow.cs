using QuasaLor.Core.Localization;
using QuasaLor.Painel;
using QuasaLor.Painel.Accessibility;
using QuasaLor.Painel.Components;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace QuasaLor.App.Shell;

/// <summary>
/// The Settings window: its own titlebar band over the settings form,
/// centered on the monitor, fixed in size.
/// </summary>
internal sealed class SettingsWindow : Window
{
    private const double DefaultWidth = 940;
    private const double DefaultHeight = 844;

    private readonly WindowChrome _chrome;

    public SettingsWindow(SettingsPage page)
    {
        // The window title is fixed; the band shows its own localized header, so this string only
        // reaches the taskbar and switchers.
        Title = "QuasaLor";

        var band = new TitleBand(() => L10n.String("settings.header"));

        var frame = new SettingsFrame(band, page);
        var root = new PainelRoot(frame);
        Content = root;
        PainelFocus.CancelOnEscape(frame, Close);

        // Once the page is loaded, focus goes to its first field.
        page.Loaded += (_, _) => page.FocusFirst();

        // No minimum size, the window is fixed (below); nothing clickable sits in the band, so the
        // whole band can serve as the drag region.
        _chrome = new WindowChrome(this, band, hasMinimum: false);
        // Size and position are set once here; the presenter below then forbids resizing, so these
        // stay the window's size.
        _chrome.Center(DefaultWidth, DefaultHeight);

        // Fixed: no minimize, no maximize, no resize. The form scrolls.
        if (AppWindow.Presenter is OverlappedPresenter presenter)
        {
            presenter.IsMaximizable = false;
            presenter.IsMinimizable = false;
            presenter.IsResizable = false;
        }

        // Each time the window comes forward, the painel root becomes current and permissions are
        // read again, since they may have changed while it was in the background.
        Activated += (_, args) =>
        {
            if (args.WindowActivationState == WindowActivationState.Deactivated) return;
            root.MakeCurrent();
            page.ReadPermissions();
        };
    }

    /// <summary>Shows it again.</summary>
    public void ShowAgain() => _chrome.Show();

    /// <summary>The frame the settings page lives in: the titlebar band
    /// over the form, one surface.</summary>
    private sealed partial class SettingsFrame : PainelView
    {
        private readonly Grid _root = new();

        public SettingsFrame(TitleBand band, SettingsPage page)
        {
            // Row 0 sizes to the band; row 1 takes the rest for the page.
            _root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _root.RowDefinitions.Add(new RowDefinition());

            _root.Children.Add(band);
            Grid.SetRow(page, 1);
            _root.Children.Add(page);
            Content = _root;

            // Keyboard accelerator tooltips stay hidden here.
            KeyboardAcceleratorPlacementMode = KeyboardAcceleratorPlacementMode.Hidden;
            // Paints once at construction; later theme changes come through Refresh.
            Refresh();
        }

        public override void Refresh()
        {
            _root.Background = PainelBrushes.Brush(P.Bg);
            RequestedTheme = PainelContext.ElementTheme;
        }
    }
}
