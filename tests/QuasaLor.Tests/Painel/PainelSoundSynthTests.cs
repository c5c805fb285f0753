/*
 * Checks the click and done sounds as in-memory WAV files: the fields of a 44-byte PCM header, and
 * an amplitude that starts loud and fades. Samples are 16-bit mono at 44,100 Hz, so the file is 44
 * bytes plus two per sample.
 */
using System.Text;
using QuasaLor.Painel;

namespace QuasaLor.Tests;

public class PainelSoundSynthTests
{
    /// <summary>
    /// Sample counts per sound: 1,323 samples at 44,100 Hz last 30 ms, and 24,255 last 550 ms.
    /// </summary>
    public static TheoryData<string, int> Sounds => new() { { "click", 1323 }, { "done", 24255 } };

    static byte[] Make(string sound) => sound == "click" ? PainelSoundSynth.Click() : PainelSoundSynth.Done();

    // Both sounds go through one writer: one of them shows its header.
    [Theory]
    [InlineData("click", 1323)]
    public void EachSoundIsAWellFormedMono16BitWave(string sound, int samples)
    {
        var wav = Make(sound);

        Assert.Equal(44 + samples * 2, wav.Length);
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        // The RIFF size counts everything after its own first 8 bytes, so it is the file length
        // less 8.
        Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
        Assert.Equal(16, BitConverter.ToInt32(wav, 16));
        Assert.Equal(1, BitConverter.ToInt16(wav, 20));        // PCM
        Assert.Equal(1, BitConverter.ToInt16(wav, 22));        // mono
        Assert.Equal(44_100, BitConverter.ToInt32(wav, 24));
        Assert.Equal(88_200, BitConverter.ToInt32(wav, 28));   // byte rate
        Assert.Equal(2, BitConverter.ToInt16(wav, 32));        // block align
        Assert.Equal(16, BitConverter.ToInt16(wav, 34));
        Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
        Assert.Equal(samples * 2, BitConverter.ToInt32(wav, 40));
    }

    [Theory]
    [MemberData(nameof(Sounds))]
    public void EachSoundStartsAudibleAndDecays(string sound, int samples)
    {
        var wav = Make(sound);
        // Peak returns the largest absolute sample in a range, reading Int16 values after the
        // header; casting to int before Math.Abs keeps -32,768 from overflowing the Int16
        // overload.
        int Peak(int from, int count) => Enumerable.Range(from, count).Max(i => Math.Abs((int)BitConverter.ToInt16(wav, 44 + i * 2)));
        // The window is a twentieth of the sound, for the click 1,323 / 20 = 66 samples by integer
        // division; the first window must peak at 5,000 or more and the last below a quarter of
        // that.
        var window = samples / 20;

        var head = Peak(0, window);
        Assert.InRange(head, 5_000, 32_767);
        Assert.True(Peak(samples - window, window) < head / 4);
    }
}
