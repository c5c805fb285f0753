using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace QuasaLor.Painel;

/// <summary>The panel's sounds, played asynchronously from memory via winmm's PlaySoundW.</summary>
public static class PainelSound
{
    const uint SndAsync = 0x0001;
    const uint SndNoDefault = 0x0002;
    const uint SndMemory = 0x0004;

    [DllImport("winmm", EntryPoint = "PlaySoundW")]
    static extern bool PlaySound(nint sound, nint module, uint flags);

    /// <summary>Whether the panel plays sounds at all.</summary>
    public static bool Enabled { get; set; } = true;

    // Lazy: a wave is synthesised only when first played.
    static readonly Lazy<nint> ClickWave = new(() => Keep(PainelSoundSynth.Click()));
    /// <summary>
    /// Lazy's default mode is thread-safe, so concurrent first plays still synthesise and allocate
    /// only once.
    /// </summary>
    static readonly Lazy<nint> DoneWave = new(() => Keep(PainelSoundSynth.Done()));

    /// <summary>A short click.</summary>
    public static void Click() => Play(ClickWave);

    /// <summary>The completion chime.</summary>
    public static void Done() => Play(DoneWave);

    static void Play(Lazy<nint> wave)
    {
        // The mute flag is checked first so a muted panel never reads the registry or synthesises
        // a wave.
        if (Enabled && !SystemIsSilent())
            PlaySound(wave.Value, 0, SndAsync | SndMemory | SndNoDefault);
    }

    /// <summary>Whether the user's sound scheme is ".None".</summary>
    static bool SystemIsSilent()
    {
        // An absent key or a non-string value yields null and counts as not silent.
        var scheme = Registry.GetValue(@"HKEY_CURRENT_USER\AppEvents\Schemes", "", null) as string;
        return scheme is not null && scheme == ".None";
    }

    /// <summary>Copies the wave to unmanaged memory that is never freed: an asynchronous
    /// SND_MEMORY playback reads the buffer after PlaySound returns.</summary>
    static nint Keep(byte[] bytes)
    {
        // At most two buffers are ever allocated, one per Lazy, so the never-freed memory stays
        // bounded.
        var p = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, p, bytes.Length);
        return p;
    }
}
