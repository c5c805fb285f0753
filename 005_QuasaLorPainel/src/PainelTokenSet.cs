/*
 * Holds the packed 0xRRGGBB hexes of one appearance and hands them out read-only.
 * PainelPalette.Make reads every hex through Rgb, which ignores any bits above the low 24, and
 * consults Increased only for increased contrast.
 */
using System.Collections.Generic;
using QuasaLor.Core.Settings;

namespace QuasaLor.Painel;

/// <summary>The hexes of one appearance: surfaces, text, states, the three accents and the
/// overrides used when contrast is increased.</summary>
public sealed class PainelTokenSet
{
    /// <summary>
    /// These fields are assigned only in the constructor, so a token set never changes after it is
    /// built.
    /// </summary>
    uint _bg; uint _deep; uint _panel; uint _raised; uint _border; uint _divider; uint _text; uint _muted; uint _faint; uint _ledOff;
    uint _ok; uint _warn; uint _onAccent; uint _orange; uint _lime; uint _blue; IReadOnlyDictionary<string, uint> _increased;

    public PainelTokenSet(
        uint bg, uint deep, uint panel, uint raised, uint border, uint divider, uint text,
        uint muted, uint faint, uint ledOff, uint ok, uint warn, uint onAccent,
        uint orange, uint lime, uint blue,
        IReadOnlyDictionary<string, uint> increased) // hexes raised to the contrast floor
    {
        _bg = bg; _deep = deep; _panel = panel; _raised = raised; _border = border; _divider = divider; _text = text;
        _muted = muted; _faint = faint; _ledOff = ledOff; _ok = ok; _warn = warn; _onAccent = onAccent;
        _orange = orange; _lime = lime; _blue = blue; _increased = increased;
    }
    public uint Bg => _bg;
    public uint Deep => _deep;
    public uint Panel => _panel;
    public uint Raised => _raised;
    public uint Border => _border;
    public uint Divider => _divider;
    public uint Text => _text;
    public uint Muted => _muted;
    public uint Faint => _faint;
    public uint LedOff => _ledOff;
    public uint Ok => _ok;
    public uint Warn => _warn;
    public uint OnAccent => _onAccent;
    /// <summary>
    /// Stored as passed, with no copy. Make looks up only "border", "divider", "muted", "faint" and
    /// "ledOff", and a missing key falls back to the standard hex.
    /// </summary>
    public IReadOnlyDictionary<string, uint> Increased => _increased;

    /// <summary>
    /// Lime and Blue map to their own hexes, while any other value, including an undefined one,
    /// yields orange.
    /// </summary>
    public uint Accent(AccentChoice choice) => choice switch
    {
        AccentChoice.Lime => _lime,
        AccentChoice.Blue => _blue,
        _ => _orange,
    };
}
