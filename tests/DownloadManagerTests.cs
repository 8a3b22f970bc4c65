/*
 * Exercises DownloadManager end to end against an HttpListener that a background thread serves on
 * a free loopback port, with a fresh temporary folder assigned as persistentDataPath. The server
 * always sends the same 300000-byte body and changes its behaviour by path: /missing answers 404,
 * /held blocks on an event, /slow trickles the body out in 1000-byte chunks, and /drop aborts
 * after 100000 bytes. A request with a "bytes=N-" Range header gets a 206 response starting at
 * offset N. The server records every request's Range header, so tests can check what the manager
 * asked for. ResetManager clears the manager's statics before and after each test to mimic a fresh
 * start of the app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ScriptLib;
using Xunit;

/// <summary>DownloadManager against an HTTP server on 127.0.0.1 that the test starts.</summary>
public class DownloadManagerTests : IDisposable
{
    /// <summary>
    /// Sent as Last-Modified on every response except 404. The resume test writes the local-time
    /// ticks of this value into its tracking file.
    /// </summary>
    static readonly DateTime Modified = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Byte i is (i * 7) truncated to a byte, for example index 37 gives 259, which becomes 3. The
    /// pattern means a resume from the wrong offset shows up as a content mismatch.
    /// </summary>
    readonly byte[] content = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
    readonly HttpListener server = new HttpListener();
    readonly string dir = Path.Combine(Path.GetTempPath(), "downloads-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Written from thread-pool threads under lock(ranges). The tests poll Count and call Contains
    /// after the relevant request has been made.
    /// </summary>
    readonly List<string> ranges = new List<string>();
    /// <summary>
    /// Only the /held request waits on this. It is never reset, so once a test sets it, any later
    /// /held request passes straight through.
    /// </summary>
    readonly ManualResetEventSlim held = new ManualResetEventSlim();
    readonly string url;

    public DownloadManagerTests()
    {
        // Binding to port 0 makes the OS pick a free port. The listener is stopped again so that
        // HttpListener can take the same port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        url = "http://127.0.0.1:" + port + "/";
        server.Prefixes.Add(url);
        server.Start();
        // IsBackground keeps the accept loop from holding the test process open.
        new Thread(Serve) { IsBackground = true }.Start();
        Directory.CreateDirectory(dir);
        // The manager's tracking file lands in dir, which is where the tests read
        // downloadmanager.trk from.
        UnityEngine.Application.persistentDataPath = dir;
        // Silences log output during tests; Dispose restores Console.Out.
        UnityEngine.Debug.output = TextWriter.Null;
        ResetManager();
    }

    public void Dispose()
    {
        // Transfers are cancelled before the server stops and the folder is deleted, so no
        // download thread is still writing into dir when it is removed.
        DownloadManager.CancelAll(true);
        server.Stop();
        ResetManager();
        UnityEngine.Debug.output = Console.Out;
        Directory.Delete(dir, true);
    }

    /// <summary>A new run of the app: the manager's statics start empty.</summary>
    static void ResetManager()
    {
        // Uses reflection to clear the private statics "initialized" and "downloads". The next
        // manager call then starts empty, as the resume test relies on when GetDownload finds a
        // download that only the tracking file describes. If either field is renamed, GetField
        // returns null and this line throws.
        var t = typeof(DownloadManager);
        t.GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        ((List<DownloadManager.Download>)t.GetField("downloads", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
    }

    void Serve()
    {
        // After server.Stop, GetContext throws, and the catch ends this loop.
        while (server.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = server.GetContext(); } catch (Exception) { return; }
            // Each request is answered on the thread pool, so a blocked /held or a slow /slow
            // response does not hold up the next accept.
            ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
        }
    }

    void Answer(HttpListenerContext ctx)
    {
        var res = ctx.Response;
        try
        {
            // Recorded before any path check, with "" when no Range header is sent, so 404 and
            // held requests are counted too. The cancel test watches this count to know that /held
            // has reached the server.
            lock (ranges) ranges.Add(ctx.Request.Headers["Range"] ?? "");
            if (ctx.Request.Url.AbsolutePath == "/missing") { res.StatusCode = 404; res.Close(); return; }
            if (ctx.Request.Url.AbsolutePath == "/held") held.Wait();
            res.Headers["Last-Modified"] = Modified.ToString("r");
            if (ctx.Request.Url.AbsolutePath == "/slow")
            {
                res.ContentLength64 = content.Length;
                // 300 chunks of 1000 bytes with a 20 ms pause each, about 6 s in total. The loop
                // stops early once the server stops, and it ignores any Range header.
                for (int i = 0; i < 300 && server.IsListening; i++) { res.OutputStream.Write(content, i * 1000, 1000); Thread.Sleep(20); }
                res.Close();
                return;
            }
            int from = 0;
            var range = ctx.Request.Headers["Range"];
            // The connection drops only when no Range header is sent, so a resumed request to
            // /drop takes the normal 206 path below.
            if (ctx.Request.Url.AbsolutePath == "/drop" && range == null)
            {
                // The connection drops after part of the body.
                res.ContentLength64 = content.Length;
                res.OutputStream.Write(content, 0, 100000);
                res.OutputStream.Flush();
                res.Abort();
                return;
            }
            if (range != null && range.StartsWith("bytes="))
            {
                // For "bytes=100000-", Substring(6) gives "100000-" and TrimEnd gives 100000. A
                // closed range such as "bytes=0-99" fails int.Parse, and the catch aborts the
                // response.
                from = int.Parse(range.Substring(6).TrimEnd('-'));
                res.StatusCode = 206;
                // With from = 100000 this produces "bytes 100000-299999/300000".
                res.Headers["Content-Range"] = "bytes " + from + "-" + (content.Length - 1) + "/" + content.Length;
            }
            res.ContentLength64 = content.Length - from;
            res.OutputStream.Write(content, from, content.Length - from);
            res.Close();
        }
        catch (Exception) { res.Abort(); }
    }

    static DownloadManager.Download Wait(DownloadManager.Download d)
    {
        // Polls for at most 500 × 20 ms = 10 s while the download is active. It returns d either
        // way, so a stuck download fails on its status assertion rather than hanging.
        for (int i = 0; i < 500 && d.IsActive(); i++) Thread.Sleep(20);
        return d;
    }

    [Fact]
    public void DownloadCompletesIsTrackedAndFoundByTicket()
    {
        string tmp = Path.Combine(dir, "map.part"), dst = Path.Combine(dir, "map.bin");
        var d = Wait(DownloadManager.StartDownload(url + "map.bin", tmp, dst, "map"));
        Assert.Equal(DownloadManager.Download.STATUS.COMPLETED, d.status);
        Assert.Equal(content, File.ReadAllBytes(dst));
        Assert.False(File.Exists(tmp));
        Assert.Equal(100f, d.Percent());
        // Starting the same ticket again while it is completed returns the existing object instead
        // of a new download.
        Assert.Same(d, DownloadManager.StartDownload(url + "map.bin", tmp, dst, "map"));
        Assert.Contains("ticket=map", File.ReadAllText(Path.Combine(dir, "downloadmanager.trk")));

        // Clears the statics, so GetDownload("map") has to rebuild the record from the tracking
        // file written above.
        ResetManager();
        var again = DownloadManager.GetDownload("map");
        Assert.Equal(DownloadManager.Download.STATUS.COMPLETED, again.status);
        Assert.Equal(dst, again.destination_filename);
        Assert.Equal(0, DownloadManager.GetActiveDownloadCount());
        DownloadManager.Finish("map");
        Assert.Null(DownloadManager.GetDownload("map"));

        // With the trailing true, the call returns with the status already COMPLETED, without any
        // Wait.
        var sync = DownloadManager.StartDownload(url + "map.bin", Path.Combine(dir, "sync.part"), Path.Combine(dir, "sync.bin"), "sync", true);
        Assert.Equal(DownloadManager.Download.STATUS.COMPLETED, sync.status);
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "sync.bin")));
    }

    [Fact]
    public void MissingFileEndsInError()
    {
        var d = Wait(DownloadManager.StartDownload(url + "missing", Path.Combine(dir, "m.part"), Path.Combine(dir, "m.bin")));
        Assert.Equal(DownloadManager.Download.STATUS.ERROR, d.status);
        // The message is compared verbatim, so any change to its wording breaks this test.
        Assert.Equal("Download error (E0002)", d.message);
        Assert.False(File.Exists(Path.Combine(dir, "m.bin")));
    }

    [Fact]
    public void CancelStopsTheTransfer()
    {
        var d = DownloadManager.StartDownload(url + "slow", Path.Combine(dir, "s.part"), Path.Combine(dir, "s.bin"), "slow");
        // Waits up to 5 s for the first bytes to arrive. /slow needs about 6 s to finish, so the
        // cancel lands mid-transfer.
        for (int i = 0; i < 250 && d.received == 0; i++) Thread.Sleep(20);
        DownloadManager.CancelDownload(d, true);
        Assert.Equal(DownloadManager.Download.STATUS.ERROR, d.status);
        Assert.True(d.received < content.Length);
        Assert.False(File.Exists(Path.Combine(dir, "s.bin")));

        // Cancelled without waiting while the server has not answered yet.
        int asked = ranges.Count;
        var connecting = DownloadManager.StartDownload(url + "held", Path.Combine(dir, "h.part"), Path.Combine(dir, "h.bin"));
        for (int i = 0; i < 250 && ranges.Count == asked; i++) Thread.Sleep(20);
        DownloadManager.CancelDownload(connecting);
        // Releases the server and then joins the download thread, so the thread has finished
        // before IsActive is checked and before Dispose deletes the folder.
        held.Set();
        connecting.download_thread.Join();
        Assert.False(connecting.IsActive());
    }

    [Fact]
    public void AnInterruptedDownloadResumesWithARange()
    {
        string tmp = Path.Combine(dir, "r.part"), dst = Path.Combine(dir, "r.bin");
        // A part file holding the first 100000 bytes, as if an earlier run had been interrupted.
        File.WriteAllBytes(tmp, content.Take(100000).ToArray());
        // Tracking entry with status set to INPROGRESS's integer value, url, dst, tmp and date.
        // The date matches the Last-Modified header the server will send.
        File.WriteAllLines(Path.Combine(dir, "downloadmanager.trk"), new[]
        {
            "ticket=resume", "status=" + (int)DownloadManager.Download.STATUS.INPROGRESS, "   url=" + url + "r.bin",
            "   dst=" + dst, "   tmp=" + tmp, "  date=" + Modified.ToLocalTime().Ticks,
        });
        var d = Wait(DownloadManager.GetDownload("resume"));
        Assert.Equal(DownloadManager.Download.STATUS.COMPLETED, d.status);
        // The resume asked only for the missing tail, starting at the part file's length.
        Assert.Contains("bytes=100000-", ranges);
        Assert.Equal(content, File.ReadAllBytes(dst));

        // A connection lost mid-transfer resumes in the same run.
        string dropTmp = Path.Combine(dir, "d.part"), dropDst = Path.Combine(dir, "d.bin");
        var dropped = Wait(DownloadManager.StartDownload(url + "drop", dropTmp, dropDst));
        Assert.Equal("Server connection lost (E0004)", dropped.message);
        // Relaunches the same download object. /drop only drops requests without a Range header,
        // so reaching COMPLETED shows that the retry continued from the bytes already received.
        DownloadManager.LaunchThread(dropped);
        Assert.Equal(DownloadManager.Download.STATUS.COMPLETED, Wait(dropped).status);
        Assert.Equal(content, File.ReadAllBytes(dropDst));
    }
}
