/*
 * Runs a local web server for tests. The constructor first makes a short clip with ffmpeg, then
 * listens on a free loopback port. Requests are handled concurrently, so a slow clip transfer does
 * not block page requests. The clip can be sent in throttled chunks, and a client that drops it
 * mid-transfer is reported through ClipAborted. Dispose stops the listener and deletes the
 * temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Test helper: makes a 2-second clip with ffmpeg and serves, on 127.0.0.1, a page that holds it
/// (page.html), a page without one (empty.html) and the clip (clip.mp4), optionally sent slowly.
/// </summary>
sealed class ClipServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// Each instance gets its own folder, which holds the generated clip and the download target.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "vdtest-" + Guid.NewGuid().ToString("N"));
    readonly byte[] clip;
    public readonly string Root;
    public readonly string DownloadFolder;
    /// <summary>When above 0, the clip goes out 512 bytes every ThrottleMs.</summary>
    public int ThrottleMs;
    /// <summary>Set when the client drops the clip's connection before the whole clip is sent.</summary>
    public readonly ManualResetEventSlim ClipAborted = new ManualResetEventSlim();

    public ClipServer()
    {
        DownloadFolder = Path.Combine(folder, "download");
        Directory.CreateDirectory(DownloadFolder);
        var clipPath = Path.Combine(folder, "clip.mp4");
        using (var p = Process.Start(new ProcessStartInfo("/usr/bin/ffmpeg",
            "-loglevel error -f lavfi -i testsrc=duration=2:size=160x120:rate=10 -f lavfi -i sine=duration=2 -shortest " + clipPath)
            { UseShellExecute = false }))
        {
            p.WaitForExit();
        }
        clip = File.ReadAllBytes(clipPath);
        // Binding a TcpListener to port 0 makes the system pick a free port. The listener is
        // released at once so HttpListener can claim that port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Root);
        listener.Start();
        Task.Run(Loop);
    }

    public string Page => Root + "page.html";
    public long ClipLength => clip.Length;

    async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, which ends the loop.
            try { context = await listener.GetContextAsync(); }
            catch { return; }
            // Each request runs on its own task, so a throttled clip never delays the next accept.
            var _ = Task.Run(() => Serve(context));
        }
    }

    void Serve(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath;
        var response = context.Response;
        try
        {
            byte[] body;
            if (path == "/clip.mp4")
            {
                body = clip;
                response.ContentType = "video/mp4";
            }
            else if (path == "/page.html" || path == "/empty.html")
            {
                body = Encoding.UTF8.GetBytes(path == "/page.html"
                    ? "<html><head><title>Test Clip</title></head><body><video src=\"clip.mp4\"></video></body></html>"
                    : "<html><head><title>Nothing here</title></head><body><p>no media</p></body></html>");
                response.ContentType = "text/html; charset=utf-8";
            }
            else
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            response.ContentLength64 = body.Length;
            // Only the clip is throttled. With a 10000-byte clip and ThrottleMs 100, it goes out
            // as 19 chunks of 512 bytes and a last one of 272, about two seconds in all. Any other
            // body is written in a single step.
            var step = ThrottleMs > 0 && body == clip ? 512 : body.Length;
            for (var i = 0; i < body.Length; i += step)
            {
                response.OutputStream.Write(body, i, Math.Min(step, body.Length - i));
                // Flushing after each chunk puts it on the wire right away, so the client sees
                // steady progress.
                response.OutputStream.Flush();
                if (step < body.Length) Thread.Sleep(ThrottleMs);
            }
            response.Close();
        }
        catch
        {
            // A write failure while sending the clip means the client disconnected early. Failures
            // on the pages are ignored.
            if (path == "/clip.mp4") ClipAborted.Set();
        }
    }

    public void Dispose()
    {
        listener.Close();
        try { Directory.Delete(folder, true); } catch { }
    }
}
