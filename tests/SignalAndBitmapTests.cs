/*
 * Checks the script library's Fourier transform, its frequency scan and its bitmap allocator
 * against fixed inputs whose results can be worked out by hand. The transform tests use
 * whole-cycle sines and an impulse. The scan tests use a square wave of 4 samples at +1 followed
 * by 4 at -1. The allocator tests fill, free, probe and clamp rectangles in small bit grids.
 */
using System;
using System.Linq;
using ScriptLib;
using Xunit;

public class SignalTests
{
    [Fact]
    public void FourierTransformPeaksAtTheSinesBin()
    {
        var fft = new FastFourierTransform(10);
        // A sine of 40 cycles over 1024 samples must peak at bin 39 or 40 of the 256-entry
        // spectrum, with bin 100 below a hundredth of the peak.
        var sine = Enumerable.Range(0, 1024).Select(i => (float)Math.Sin(2 * Math.PI * 40 * i / 1024)).ToArray();
        var spectrum = fft.Calculate(sine, 0);
        Assert.Equal(256, spectrum.Length);
        int peak = Array.IndexOf(spectrum, spectrum.Max());
        Assert.InRange(peak, 39, 40);
        Assert.True(spectrum[100] < spectrum[peak] / 100);
        // A call at offset 512 returns the same array object, while passing true gives a new
        // array.
        Assert.Same(spectrum, fft.Calculate(sine, 512));
        Assert.NotSame(spectrum, fft.Calculate(sine, 0, true));
        Assert.Equal(4u, FastFourierTransform.BitReverse(1, 3));

        // Every butterfly of every stage: an impulse is flat, a sine on bin 20 has no floor.
        var fft512 = new FastFourierTransform();
        var impulse = new float[512];
        impulse[1] = 1;
        Assert.All(fft512.Calculate(impulse, 0), v => Assert.Equal(4f / 512, v, 5));
        var bin20 = Enumerable.Range(0, 512).Select(i => (float)Math.Sin(2 * Math.PI * 20 * i / 512)).ToArray();
        var lines = fft512.Calculate(bin20, 0);
        Assert.Equal(0.5f, lines[19], 3);
        Assert.Equal(0.5f, lines[20], 3);
        Assert.All(lines.Where((v, i) => i != 19 && i != 20), v => Assert.True(v < 1e-3f));
    }

    [Fact]
    public void FrequencyScanFollowsItsWindowRules()
    {
        var square = Enumerable.Range(0, 64).Select(i => (i / 4) % 2 == 0 ? 1f : -1f).ToArray();
        // For this square wave, a scan value of 4 yields 4, 8 yields 0, and 40 yields exactly 0.
        var r = FrequencyDetection.ScanFrequencies(square, 0, 64, 1000, new[] { 4, 8, 40 });
        Assert.Equal(4f, r[0], 3);
        Assert.Equal(0f, r[1], 3);
        Assert.Equal(0f, r[2]);
        // A window that starts at the end, or lies wholly before zero, yields zeros, one for each
        // requested value.
        Assert.Equal(new float[2], FrequencyDetection.ScanFrequencies(square, 64, 10, 1000, new[] { 1, 2 }));
        Assert.Equal(new float[1], FrequencyDetection.ScanFrequencies(square, -10, 10, 1000, new[] { 1 }));
        // A rate of 1 gives the same 4 as a rate of 1000 does for this input.
        var capped = FrequencyDetection.ScanFrequencies(square, 0, 64, 1, new[] { 4 });
        Assert.Equal(4f, capped[0], 3);
        // A window from -4 with length 16 is trimmed to 0..12, so it matches a direct 12-sample
        // scan from 0.
        var trimmed = FrequencyDetection.ScanFrequencies(square, -4, 16, 1000, new[] { 2 });
        Assert.Equal(FrequencyDetection.ScanFrequencies(square, 0, 12, 1000, new[] { 2 }), trimmed);
    }
}

public class BitmapAllocatorTests
{
    [Fact]
    public void AllocatesUntilFullThenReusesFreedSpace()
    {
        // Each 70-column row holds two 35-wide blocks, so the 4 rows take all 8 allocations and a
        // ninth, even of 1x1, is refused.
        var grid = new BitmapAllocator(70, 4);
        Assert.Equal(3u, grid.pitch);
        var all = Enumerable.Range(0, 8).Select(i => grid.Allocate(35, 1)).ToList();
        Assert.Equal(8, all.Count(a => a));
        Assert.Equal(new[] { 0, 35 }, all.Take(2).Select(a => a.x));
        Assert.False(grid.Allocate(1, 1));
        // Freeing the fourth block lets the next 35x1 request take exactly its place.
        grid.MarkFree(all[3]);
        var again = grid.Allocate(35, 1);
        Assert.Equal(all[3].x, again.x);
        Assert.Equal(all[3].y, again.y);
    }

    [Fact]
    public void RectanglesAcrossWordBoundariesAndRefusals()
    {
        var grid = new BitmapAllocator(64, 8);
        // A 5x3 block at (30, 2) covers columns 30 to 34 and rows 2 to 4, crossing column 32. The
        // probes at columns 34, 35 and 29 test both of its side edges.
        var a = new BitmapAllocator.Allocation(30, 2, 5, 3);
        Assert.True(grid.TestFree(a));
        grid.MarkAllocated(a);
        Assert.False(grid.TestFree(new BitmapAllocator.Allocation(34, 4, 1, 1)));
        Assert.True(grid.TestFree(new BitmapAllocator.Allocation(35, 4, 1, 1)));
        Assert.True(grid.TestFree(new BitmapAllocator.Allocation(29, 2, 1, 3)));
        // Allocation searches from the top left. 30x6 lands at the origin and 29x8 lands right of
        // the block at column 35. A 36x2 request is refused because only 35 columns are free on
        // rows 6 and 7, where the 35x2 request then fits.
        Assert.Equal(new BitmapAllocator.Allocation(0, 0, 30, 6), grid.Allocate(30, 6));
        Assert.Equal(new BitmapAllocator.Allocation(35, 0, 29, 8), grid.Allocate(29, 8));
        Assert.False(grid.Allocate(36, 2));
        Assert.Equal(new BitmapAllocator.Allocation(0, 6, 35, 2), grid.Allocate(35, 2));
        Assert.False(grid.Allocate(65, 1));
        // A rectangle running past column 63 is not reported free.
        Assert.False(grid.TestFree(new BitmapAllocator.Allocation(60, 0, 8, 1)));
        // Clamping (-2, 6, 10, 5) to a 64x8 grid cuts columns -2..8 to 0..8, giving width 8, and
        // rows 6..11 to 6..8, giving height 2.
        var clamped = new BitmapAllocator.Allocation(-2, 6, 10, 5);
        clamped.Clamp(64, 8);
        Assert.Equal(new BitmapAllocator.Allocation(0, 6, 8, 2), clamped);
    }
}
