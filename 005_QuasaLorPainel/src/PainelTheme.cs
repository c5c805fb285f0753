using QuasaLor.Core.Settings;
using Microsoft.UI.Xaml;

namespace QuasaLor.Painel;

/// Owns which palette the painel is using and keeps it correct as the system changes under it.
public sealed class PainelTheme
{
    private readonly PainelSystemSettings _system;

    public PainelPalette Palette { get; private set; }

    public event Action? Changed;

    private AppearanceChoice _appearance;
    private AccentChoice _accent;

    public PainelTheme(PainelSystemSettings system, AppearanceChoice appearance, AccentChoice accent)
    {
        _system = system;
        _appearance = appearance;
        _accent = accent;
        Palette = Resolve();

        // Every real system change re-resolves, so a user choice is kept while the system palette
        // moves under it.
        system.Changed += _ => Update();
    }

    /// The user's choice. Setting it resolves the palette again and raises <see cref="Changed"/>.
    public AppearanceChoice Appearance
    {
        get => _appearance;
        // Update runs even when the value is unchanged, so assigning the same choice still raises
        // Changed.
        set { _appearance = value; Update(); }
    }

    public AccentChoice Accent
    {
        get => _accent;
        set { _accent = value; Update(); }
    }

    /// The element theme matching the current palette's light or dark base.
    public ElementTheme ElementTheme => Palette.IsLight ? ElementTheme.Light : ElementTheme.Dark;

    private void Update()
    {
        Palette = Resolve();
        Changed?.Invoke();
    }

    private PainelPalette Resolve()
    {
        var system = _system.Current;

        // A contrast theme overrides both the user's appearance and accent: its colours come
        // straight from the system.
        if (system.ContrastTheme)
        {
            return PainelPalette.FromContrastTheme(system.Colors);
        }

        // With the System choice the palette follows the system's light setting; Dark or any other
        // choice is dark.
        var light = _appearance is AppearanceChoice.Light
            || (_appearance is AppearanceChoice.System && system.SystemIsLight);

        return PainelPalette.Make(_accent, light, PainelContrast.Standard);
    }
}
