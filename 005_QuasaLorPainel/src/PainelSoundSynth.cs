using System;
using System.IO;

namespace QuasaLor.Painel;

/// <summary>PCM wav files for the panel sounds, synthesised in code rather than shipped.
/// Mono 16-bit 44.1 kHz.</summary>
public static class PainelSoundSynth
{
    const int Rate = 44_100;

    /// <summary>A soft, quickly decaying 1400 Hz tick.</summary>
    public static byte[] Click() => Wave(0.030, t => 0.35 * Math.Exp(-t * 180)
        * Math.Sin(2 * Math.PI * 1400 * t));

    /// <summary>Two decaying chimes, a fifth apart, each with an octave overtone.</summary>
    public static byte[] Done() => Wave(0.55, t =>
    {
        double Chime(double start, double frequency)
        {
            var u = t - start;
            // Samples before a chime's start are silent; the second term at twice the frequency is
            // the octave overtone at 0.3 weight.
            return u < 0 ? 0 : Math.Exp(-u * 7) * (Math.Sin(2 * Math.PI * frequency * u)
                + 0.3 * Math.Sin(4 * Math.PI * frequency * u));
        }
        // Peak sum can exceed 1 (up to 2.6 x 0.30 = 0.78 before decay), so Wave's clamp still
        // guards overflow.
        return 0.30 * (Chime(0, 880) + Chime(0.11, 1318.5));
    });

    static byte[] Wave(double seconds, Func<double, double> sample)
    {
        // Truncates to whole samples: 0.030 s gives 1323, 0.55 s gives 24255.
        var samples = (int)(seconds * Rate);
        using var stream = new MemoryStream(44 + samples * 2);
        using var wav = new BinaryWriter(stream);
        // RIFF size counts everything after its own 8-byte header: 36 header bytes plus the data.
        wav.Write("RIFF"u8); wav.Write(36 + samples * 2); wav.Write("WAVEfmt "u8);
        wav.Write(16); wav.Write((short)1); wav.Write((short)1); wav.Write(Rate);
        // Byte rate = rate x 2 bytes per mono 16-bit frame = 88200; block align is 2.
        wav.Write(Rate * 2); wav.Write((short)2); wav.Write((short)16);
        wav.Write("data"u8); wav.Write(samples * 2);
        for (var i = 0; i < samples; i++)
            wav.Write((short)(Math.Clamp(sample(i / (double)Rate), -1, 1) * 32_767));
        return stream.ToArray();
    }
}
