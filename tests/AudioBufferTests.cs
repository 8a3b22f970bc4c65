/*
 * Tests AudioBuffer, which holds interleaved float samples and counts positions and lengths in
 * frames. Each test builds a buffer with Make, changes it through one group of calls and compares
 * the whole sample array with Near. Wave files are written to memory and to a temporary file, then
 * read back. Corrupted headers must be refused. ReadWaveFile returns true on failure, so the
 * success cases assert false.
 */
using System.IO;
using System.Linq;
using ScriptLib;
using UnityEngine;
using Xunit;

public class AudioBufferTests
{
    /// <summary>
    /// The frame count is values.Length / channels, so eight values over two channels make four
    /// frames of left, right pairs. The values go into the array that GetSamples returns.
    /// </summary>
    static AudioBuffer Make(int channels, int frequency, params float[] values)
    {
        var b = new AudioBuffer(values.Length / channels, frequency, channels);
        values.CopyTo(b.GetSamples(), 0);
        return b;
    }

    static void Near(float[] expected, float[] actual, float tolerance = 1e-5f)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++) Assert.InRange(actual[i], expected[i] - tolerance, expected[i] + tolerance);
    }

    [Theory]
    [InlineData(8, 1)]
    [InlineData(8, 2)]
    [InlineData(16, 1)]
    [InlineData(16, 2)]
    public void WaveFilesReadBackAsWritten(int bits, int channels)
    {
        var values = Enumerable.Range(0, 20).Select(i => (i - 10) / 11f).ToArray();
        var written = Make(channels, 22050, values);
        var read = new AudioBuffer();
        Assert.False(read.ReadWaveFile(written.CreateWaveFileInRam(bits)));
        Assert.Equal(channels, read.GetChannelCount());
        Assert.Equal(20 / channels, read.GetSampleCount());
        Assert.Equal(22050, read.GetFrequency());
        // Eight-bit samples step by about 1/128, hence the looser 0.01 bound; twenty values from
        // -10/11 to 9/11 stay inside -1..1, so nothing clips.
        Near(values, read.GetSamples(), bits == 8 ? 0.01f : 1e-4f);

        var file = Path.Combine(Path.GetTempPath(), "audiobuffer-" + bits + "-" + channels + ".wav");
        written.WriteWaveFile(file, bits);
        var fromFile = new AudioBuffer();
        Assert.False(fromFile.ReadWaveFile(file));
        Near(read.GetSamples(), fromFile.GetSamples(), 0);
        File.Delete(file);
    }

    [Theory]
    [InlineData(0, 'X')]
    [InlineData(8, 'X')]
    [InlineData(20, 3)]
    [InlineData(22, 3)]
    [InlineData(34, 24)]
    [InlineData(36, 'X')]
    [InlineData(41, 0x7f)]
    public void HeaderErrorsAreRefused(int at, int value)
    {
        // Each case overwrites one byte of an otherwise valid 16-bit mono file, and the reader
        // must refuse it.
        var wav = Make(1, 8000, new float[16]).CreateWaveFileInRam(16);
        wav[at] = (byte)value;
        Assert.True(new AudioBuffer().ReadWaveFile(wav));
        Assert.Null(Make(1, 8000, new float[4]).CreateWaveFileInRam(12));
    }

    [Fact]
    public void EditsCountInFramesForEveryChannelLayout()
    {
        var b = Make(2, 8, 1, 2, 3, 4, 5, 6, 7, 8);
        // InsertSamples(2, data, 1) puts two frames (four values) in after frame 0, which gives
        // six frames; InsertSilence(1, 2) then adds one zero frame at frame 2.
        b.InsertSamples(2, new float[] { 10, 20, 30, 40 }, 1);
        Assert.Equal(6, b.GetSampleCount());
        Near(new float[] { 1, 2, 10, 20, 30, 40, 3, 4, 5, 6, 7, 8 }, b.GetSamples());
        b.InsertSilence(1, 2);
        Assert.Equal(7, b.GetSampleCount());
        Near(new float[] { 1, 2, 10, 20, 0, 0, 30, 40, 3, 4, 5, 6, 7, 8 }, b.GetSamples());
        b.DeleteSamples(3, 1);
        Assert.Equal(4, b.GetSampleCount());
        Near(new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, b.GetSamples());
        // A start of -2 with count 5 covers frames -2..2. The part before 0 is clipped, frames 0
        // to 2 go, and only frame 3, (7, 8), is left.
        b.DeleteSamples(5, -2);
        Near(new float[] { 7, 8 }, b.GetSamples());

        var m = Make(2, 8, 1, 1, 1, 1, 1, 1, 1, 1);
        // Two source frames land at frame 3, scaled by 0.5: frame 3 becomes 1 + 2·0.5 = 2, and the
        // second source frame, past the end, is dropped.
        m.MixSamples(2, new float[] { 2, 2, 4, 4, 6, 6 }, 0.5f, 3);
        Near(new float[] { 1, 1, 1, 1, 1, 1, 2, 2 }, m.GetSamples());
        var clipped = Make(1, 8, 0, 0, 0, 0, 0, 0);
        clipped.MixSamples(4, new float[] { 10, 20, 30, 40, 50 }, 1, -2, 0);
        // The first mix lands source frames 0..3 at -2..1, so 30 and 40 reach frames 0 and 1. This
        // one has source offset -2: source frames -2 and -1 are skipped, and 10 and 20 reach
        // frames 4 and 5.
        clipped.MixSamples(4, new float[] { 10, 20, 30, 40, 50 }, 1, 2, -2);
        Near(new float[] { 30, 40, 0, 0, 10, 20 }, clipped.GetSamples());
        m.Mute(0, 1);
        m.Amplify(1, 2, 3f);
        Near(new float[] { 0, 0, 3, 3, 1, 1, 2, 2 }, m.GetSamples());
        // Mute and Amplify take a start and an end frame, the end excluded. Here the per-frame
        // gains start at index 1, so frame 2 gets 2, and frame 3 has no gain left and keeps its
        // value.
        m.Amplify(2, 4, new float[] { 9, 2 }, 1);
        Near(new float[] { 0, 0, 3, 3, 2, 2, 2, 2 }, m.GetSamples());

        var mono = Make(1, 8, 1, 1, 1, 1, 1, 1);
        mono.Amplify(2, 6, new float[] { 2, 3 });
        Near(new float[] { 1, 1, 2, 3, 1, 1 }, mono.GetSamples());
    }

    [Fact]
    public void NormalizeAndClampUseMagnitudes()
    {
        var b = Make(1, 8, 0.1f, -0.5f, 0.25f);
        b.Normalize();
        Near(new float[] { 0.2f, -1f, 0.5f }, b.GetSamples());
        b.Normalize(4f, 8f);
        Near(new float[] { 0.8f, -4f, 2f }, b.GetSamples());
        b.Clamp(-1, 1);
        Near(new float[] { 0.8f, -1f, 1f }, b.GetSamples());
    }

    [Fact]
    public void SegmentsResamplingAmplitudesAndMixdown()
    {
        var ramp = Make(1, 8, 0, 1, 2, 3, 4, 5, 6, 7);
        Near(new float[] { 2, 3, 4, 5 }, ramp.CreateBufferFromTimeSegment(0.25, 0.5).GetSamples());
        var quick = Make(1, 8, 0, 1, 2, 3, 4, 5, 6, 7);
        quick.QuickResample(4);
        Near(new float[] { 0, 2, 4, 6 }, quick.GetSamples());
        var up = Make(1, 8, 0, 1, 2, 3, 4, 5, 6, 7);
        up.InterpolatedResample(16);
        Assert.Equal(16, up.GetSampleCount());
        // Each new frame lies halfway between two old ones; the last frame has no successor and
        // repeats 7.
        Near(new float[] { 0, 0.5f, 1, 1.5f, 2, 2.5f, 3, 3.5f, 4, 4.5f, 5, 5.5f, 6, 6.5f, 7, 7 }, up.GetSamples());
        var down = Make(2, 8, 0, 0, 1, -1, 2, -2, 3, -3);
        down.InterpolatedResample(4);
        Near(new float[] { 0, 0, 2, -2 }, down.GetSamples());
        foreach (var channels in new[] { 1, 2 })
        {
            var sixfold = new AudioBuffer(80, 8000, channels);
            sixfold.InterpolatedResample(48000);
            Assert.Equal(480, sixfold.GetSampleCount());
        }

        Near(new float[] { 0.5f, 0.25f }, Make(1, 8, 0.1f, -0.5f, 0.25f, 0.2f).GenerateAmplitudesFast(2));
        var stereo = Make(2, 8, 0.1f, -0.2f, 0.3f, 0.05f, -0.4f, 0.1f, 0.2f, 0.6f);
        // Stereo keeps one peak magnitude per channel for each block of two frames: frames 0 and 1
        // give left max(0.1, 0.3) = 0.3 and right max(0.2, 0.05) = 0.2.
        Near(new float[] { 0.3f, 0.2f, 0.4f, 0.6f }, stereo.GenerateAmplitudesFast(2));
        stereo.DownMixToMono();
        Assert.Equal(1, stereo.GetChannelCount());
        Near(new float[] { -0.05f, 0.175f, -0.15f, 0.4f }, stereo.GetSamples());
    }

    [Fact]
    public void AudioClipsFillWithWrapAroundAndAreCreated()
    {
        var clip = Make(1, 10, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9).CreateAudioClip("ramp");
        Assert.Equal(10, clip.samples);
        Assert.Equal(10, clip.frequency);
        var b = new AudioBuffer();
        // Reading five frames from frame 7 of a ten-frame clip wraps to the start: 7, 8, 9, 0, 1.
        b.FillFromAudioClip(clip, 7, 5);
        Near(new float[] { 7, 8, 9, 0, 1 }, b.GetSamples());
        b.FillFromAudioClip(clip, 2, 3);
        Near(new float[] { 2, 3, 4 }, b.GetSamples());
        // Frame k is (k, -k): integer division makes odd i give -(i / 2), so i = 1 gives 0 and i =
        // 3 gives -1.
        var stereo = Make(2, 10, Enumerable.Range(0, 20).Select(i => i % 2 == 0 ? i / 2f : -i / 2).ToArray()).CreateAudioClip("stereo");
        b.FillFromAudioClip(stereo, 7, 5);
        Near(new float[] { 7, -7, 8, -8, 9, -9, 0, 0, 1, -1 }, b.GetSamples());
        b.FillFromAudioClip(clip);
        Assert.Equal(10, b.GetSampleCount());
        Assert.Equal(9f, b.GetSample(9));
        // An index past the last frame reads 0 and does not throw.
        Assert.Equal(0f, b.GetSample(10));
    }
}
