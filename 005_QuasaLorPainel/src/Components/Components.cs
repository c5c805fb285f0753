namespace QuasaLor.Painel.Components;

/// <summary>
/// How a monochrome label is painted. The Painel is near-monochrome, so reading
/// comes from a <i>tone</i> on the same gray ramp rather than from hue.
/// </summary>
public enum MonoTone { Muted, Faint, Text, Accent, Ok, Warn }

/// <summary>How a key is filled and lit.</summary>
public enum KeyKind
{
    /// A raised surface with no lamp.
    Raised,

    /// The lit primary control.
    Accent,

    /// A light key.
    Light,
}

/// <summary>
/// Regular and Large are the two key sizes.
/// </summary>
public enum KeySize { Regular, Large }

/// <summary>
/// The density of a dashboard key. <see cref="Compact"/> trims the vertical padding so a
/// screen with many keys still fits above its footer, and <see cref="SingleLine"/> drops
/// secondaries to one line and the padding further still.
/// </summary>
public enum KeyDensity { Regular, Compact, SingleLine }

/// <summary>
/// Where a screen sits in the clean.
/// </summary>
public enum PainelPhase { Idle, Scanning, Results, Confirm, Cleaning, Success, Empty }

public enum PhaseTone { Accent, Ok, Muted }
