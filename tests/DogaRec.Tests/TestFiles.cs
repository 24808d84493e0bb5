using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DogaRec.Common;
using DogaRec.DB.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helper: temp folders, a new library DB, a clip made by ffmpeg, Debian's ffprobe and ffmpeg
/// put where the program looks for them (libs\ beside DogaRec.exe), and a 127.0.0.1 server.
/// </summary>
static class TestFiles
{
    public static string NewFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "dogarec-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Points Constants.DbFileLibrary at a new file and lets the program create its tables.</summary>
    public static void NewLibraryDb()
    {
        Constants.DbFileLibrary = Path.Combine(NewFolder(), "library.db");
        new InitializeDb().Start();
    }

    public static void Run(string file, string args)
    {
        using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            p.WaitForExit();
    }

    /// <summary>A 2-second 160x120 clip with sound, in a new folder.</summary>
    public static string MakeClip()
    {
        LinkTools();
        var clip = Path.Combine(NewFolder(), "clip.mp4");
        Run("/usr/bin/ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=2:size=160x120:rate=10 -f lavfi -i sine=duration=2 -shortest " + clip);
        return clip;
    }

    static void LinkTools()
    {
        var libs = Path.Combine(Path.GetDirectoryName(typeof(Ffprobe).Assembly.Location), "libs");
        Directory.CreateDirectory(libs);
        if (!File.Exists(Path.Combine(libs, "ffprobe.exe")))
            Run("/bin/ln", "-s /usr/bin/ffprobe " + Path.Combine(libs, "ffprobe.exe"));
        Wrap(Path.Combine(libs, Environment.Is64BitOperatingSystem ? "ffmpeg64.exe" : "ffmpeg.exe"), "/usr/bin/ffmpeg");
        Directory.CreateDirectory(Path.Combine(libs, "streamlink"));
        Wrap(Path.Combine(libs, "streamlink", "Streamlink.exe"), "/usr/bin/streamlink");
    }

    /// <summary>FfmpegController's ffmpeg and Streamlink's streamlink: Debian's program, given the program's
    /// Windows paths with "/" for "\".</summary>
    static void Wrap(string exe, string program)
    {
        if (!File.Exists(exe))
        {
            File.WriteAllText(exe, "#!/bin/sh\nfor a; do shift; set -- \"$@\" \"$(printf %s \"$a\" | tr '\\\\' /)\"; done\nexec " + program + " \"$@\"\n");
            Run("/bin/chmod", "+x " + exe);
        }
    }

    /// <summary>Serves one body at every path of http://127.0.0.1:port/ until disposed.</summary>
    public static IDisposable Serve(byte[] body, out string root) => Serve(path => body, out root);

    /// <summary>Serves the body that bodies gives for each path (without its leading "/") of
    /// http://127.0.0.1:port/ until disposed.</summary>
    /// <remarks>A TcpListener on its own thread: Mono's HttpListener leaves thread-pool work behind
    /// that makes Mono abort when xunit unloads the test domain.</remarks>
    public static IDisposable Serve(Func<string, byte[]> bodies, out string root)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        root = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        new Thread(() =>
        {
            try
            {
                while (true)
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var body = bodies(reader.ReadLine().Split(' ')[1].Substring(1));
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
            }
            catch { }
        }) { IsBackground = true }.Start();
        return new Stopper(listener);
    }

    sealed class Stopper : IDisposable
    {
        readonly TcpListener listener;
        public Stopper(TcpListener listener) => this.listener = listener;
        public void Dispose() => listener.Stop();
    }
}
