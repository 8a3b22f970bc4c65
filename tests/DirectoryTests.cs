/*
 * Tests ScriptLib's folder bookkeeping on real directories under a fresh temporary root. The job
 * queue names entries and moves them between temporary, pending and completed folders. The content
 * scanner reacts to .ready, .disable, .update and .delete folders. The ring buffer, averager and
 * soft timer are tested after these. xUnit disposes each test instance after its test, which
 * deletes that test's whole tree.
 */
using System;
using System.IO;
using System.Linq;
using ScriptLib;
using Xunit;

public class DirectoryTests : IDisposable
{
    readonly string root = Path.Combine(Path.GetTempPath(), "dirs-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

    public DirectoryTests() { Directory.CreateDirectory(root); }
    public void Dispose() { Directory.Delete(root, true); }

    string Dir(string name) { return Directory.CreateDirectory(root + name).FullName.TrimEnd(Path.DirectorySeparatorChar); }

    [Fact]
    public void QueueNamesMovesAndCleanUps()
    {
        var q = new DirectoryQueueManager { temporaryPath = root + "tmp/", pendingPath = root + "pending/", completedPath = root + "done/" };
        foreach (var p in new[] { q.temporaryPath, q.pendingPath, q.completedPath }) Directory.CreateDirectory(p);
        // Names count in the digits 0-9 and then a-z, padded to the given width; z carries into
        // the next place, and ZZ at width 2 wraps round to 00.
        Assert.Equal("00000001", DirectoryQueueManager.IncrementName("", 8));
        Assert.Equal("00000010", DirectoryQueueManager.IncrementName("0000000z", 8));
        Assert.Equal("0a", DirectoryQueueManager.IncrementName("09", 2));
        Assert.Equal("00", DirectoryQueueManager.IncrementName("ZZ", 2));
        Assert.Equal("0z1", DirectoryQueueManager.IncrementName("0z0", 3));
        Assert.True(DirectoryQueueManager.StringLessThan("ab", "abc"));
        Assert.False(DirectoryQueueManager.StringLessThan("b", "abc"));

        var first = q.GenerateTemporaryName();
        Assert.Equal(q.temporaryPath + "00000001.t", first);
        Directory.CreateDirectory(first);
        Directory.CreateDirectory(q.temporaryPath + "0000000a.t");
        Assert.Equal(q.temporaryPath + "0000000b.t", q.GenerateTemporaryName());
        Directory.Delete(q.temporaryPath + "0000000a.t");
        // A new name is one past the highest name handed out or found, never a freed one, so
        // deleting 0000000a.t still gives 0000000c.t.
        Assert.Equal(q.temporaryPath + "0000000c.t", q.GenerateTemporaryName());

        Directory.CreateDirectory(q.TemporaryToPendingName(first));
        q.MoveTemporaryToCompleted(first, true);
        Assert.True(Directory.Exists(q.completedPath + "00000001.c"));
        // The pending folder made just before is gone after the move as well.
        Assert.Empty(q.GetPendingList());

        Directory.CreateDirectory(q.pendingPath + "job.p");
        Directory.CreateDirectory(q.pendingPath + "other.p");
        Directory.CreateDirectory(q.completedPath + "job.c");
        // A pending job counts as completed when a completed folder with the same base name
        // exists, and CleanProcessed removes only such jobs.
        Assert.True(q.IsPendingCompleted(q.pendingPath + "job.p"));
        q.CleanProcessed();
        Assert.Equal(new[] { q.pendingPath + "other.p" }, q.GetPendingList());
        q.MovePendingToCompleted(q.pendingPath + "other.p", true);
        Assert.False(Directory.Exists(q.completedPath + "other.c"));
        Directory.CreateDirectory(q.temporaryPath + "x.t");
        q.CleanTemporaries();
        Assert.Empty(q.GetTemporaryList());
        // A pending path that does not exist must pass without an exception.
        q.MovePendingToCompleted(q.pendingPath + "missing.p");
    }

    [Fact]
    public void ContentScansFindNewGoneDisabledDeletedAndUpdated()
    {
        var dlc = new DLCDirectoryManager(root.TrimEnd(Path.DirectorySeparatorChar));
        var a = Dir("a.ready");
        File.WriteAllText(dlc.GetIndexFilename(a), "<index/>");
        var b = Dir("b.ready");
        File.WriteAllText(dlc.GetIndexFilename(b), "<index/>");
        // A .ready folder without an index file is never reported.
        Dir("noindex.ready");
        dlc.ScanForDirectories();
        Assert.Equal(new[] { a, b }.OrderBy(x => x), dlc.new_dirs.OrderBy(x => x));
        Assert.Equal(dlc.new_dirs, dlc.load_dirs);

        Dir("b.disable");
        File.SetLastWriteTime(dlc.GetIndexFilename(a), DateTime.Now.AddMinutes(1));
        // A .disable sibling reports b as gone, and a newer index write time reloads a without
        // reporting it as new; the next scan reports nothing gone again.
        dlc.ScanForDirectories();
        Assert.Empty(dlc.new_dirs);
        Assert.Equal(new[] { b }, dlc.gone_dirs);
        Assert.Equal(new[] { a }, dlc.load_dirs);
        dlc.ScanForDirectories();
        Assert.Empty(dlc.gone_dirs);
        Directory.Delete(root + "b.disable");
        dlc.ScanForDirectories();
        Assert.Equal(new[] { b }, dlc.new_dirs);
        Assert.Equal(new[] { b }, dlc.load_dirs);

        var update = Dir("a.update");
        File.WriteAllText(Path.Combine(update, "fresh.txt"), "new");
        dlc.ScanForUpdates();
        // The update copies the .update folder's files into the ready folder and removes the
        // .update folder.
        dlc.DoUpdates();
        Assert.True(File.Exists(Path.Combine(a, "fresh.txt")));
        Assert.False(Directory.Exists(update));

        Dir("b.delete");
        dlc.ScanForDirectories();
        Assert.Contains(b.Substring(0, b.Length - ".ready".Length), dlc.delete_dirs);
        dlc.DoDeletion();
        Assert.False(Directory.Exists(b));
        Assert.False(Directory.Exists(root + "b.disable"));
        Assert.False(Directory.Exists(root + "b.delete"));
    }
}

public class RingBufferTests
{
    [Fact]
    public void BufferKeepsOrderAndRefusesWhenFullOrEmpty()
    {
        // Capacity is 4: Write throws once the buffer is full, while CycleRingBuffer below drops
        // the oldest value instead.
        var b = new Buffer<int>(4);
        Assert.Equal(4, b.space);
        b.Write(new[] { 1, 2, 3 });
        Assert.Equal(1, b.Read());
        b.Write(4);
        b.Write(5);
        Assert.Equal(4, b.fill);
        Assert.Equal(0, b.space);
        Assert.Throws<IndexOutOfRangeException>(() => b.Write(6));
        Assert.Equal(new[] { 2, 3, 4, 5 }, b.PeekValues(10));
        Assert.Equal(new[] { 4, 5 }, b.PeekLastValues(2));
        // PeekLastValue counts back from the newest value at 0, so 2 gives 3; PeekValue past the
        // fill gives the default 0.
        Assert.Equal(3, b.PeekLastValue(2));
        Assert.Equal(0, b.PeekValue(7));
        Assert.Equal(5, b.PopTop());
        Assert.Equal(4, b.top);
        Assert.Equal(new[] { 2, 3 }, b.Read(2));
        Assert.Equal(4, b.bottom);
        b.Read();
        Assert.Throws<IndexOutOfRangeException>(() => b.Read());
        Assert.Throws<IndexOutOfRangeException>(() => b.Advance());
        Assert.Throws<IndexOutOfRangeException>(() => { var t = b.top; });
        for (int i = 1; i <= 6; i++) b.CycleRingBuffer(i);
        Assert.Equal(new[] { 3, 4, 5, 6 }, b.PeekValues(4));

        var n = new Buffer<int>(8);
        n.Write(new[] { 1, 2, 3, 4, 5 });
        // An offset of -1 moves the window one place past the newest or before the oldest value,
        // and slots outside the data are dropped, so asking for three gives two.
        Assert.Equal(new[] { 4, 5 }, n.PeekLastValues(3, -1));
        Assert.Equal(new[] { 1, 2 }, n.PeekValues(3, -1));
    }

    [Fact]
    public void AveragerAveragesTheWindow()
    {
        var avg = new Averager(4);
        foreach (var v in new[] { 1f, 2f, 3f, 4f, 10f }) avg.NewValue(v);
        Assert.Equal(4.75f, avg.average, 4);
        Assert.Equal(10f, avg.max);
        Assert.Equal(7f, avg.GetAverage(2), 4);
        Assert.Equal(3.5f, avg.GetAverage(2, 1), 4);
        // GetAverage(count, offset) averages the newest count values moved back by offset: (4 +
        // 10) / 2 = 7 and (3 + 4) / 2 = 3.5. With offset -1 only two of the three slots hold data,
        // and offset 8 finds none and gives 0.
        Assert.Equal(7f, avg.GetAverage(3, -1), 4);
        Assert.Equal(0f, avg.GetAverage(2, 8));
        foreach (var v in new[] { 5f, 5f, 5f }) avg.NewValue(v);
        Assert.Equal(6.25f, avg.average, 4);
        Assert.Equal(5f, avg.min);
        avg.Reset();
        Assert.Equal(0f, avg.average);
        avg.NewValue(1);
        avg.NewValue(2);
        // After Reset, min stays 0 even though only 1 and 2 have arrived, while max follows them.
        Assert.Equal(0f, avg.min);
        Assert.Equal(2f, avg.max);
    }

    [Fact]
    public void SoftTimerTicksWholePeriods()
    {
        var t = new SoftTimer(0.05);
        Assert.False(t.Process());
        var start = t.lastEvent;
        System.Threading.Thread.Sleep(130);
        Assert.True(t.Process());
        // 130 ms holds two whole 0.05 s periods, so at least two ticks are counted.
        Assert.True(t.ticks >= 2);
        // Whole periods only: the remainder stays for the next tick.
        Assert.Equal(start + t.period * t.ticks, t.lastEvent);
        Assert.InRange(t.countDown, 0.0, 0.05);
        t.Reset(10f);
        System.Threading.Thread.Sleep(20);
        // Reset(10) puts the next tick far past the 20 ms slept.
        Assert.False(t.Process());
    }
}
