using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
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
        // FfmpegController's ffmpeg: Debian's, given the program's Windows paths with "/" for "\".
        var ffmpeg = Path.Combine(libs, Environment.Is64BitOperatingSystem ? "ffmpeg64.exe" : "ffmpeg.exe");
        if (!File.Exists(ffmpeg))
        {
            File.WriteAllText(ffmpeg, "#!/bin/sh\nfor a; do shift; set -- \"$@\" \"$(printf %s \"$a\" | tr '\\\\' /)\"; done\nexec /usr/bin/ffmpeg \"$@\"\n");
            Run("/bin/chmod", "+x " + ffmpeg);
        }
    }

    /// <summary>Serves one body at every path of http://127.0.0.1:port/ until disposed.</summary>
    public static HttpListener Serve(byte[] body, out string root)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                try
                {
                    var context = await listener.GetContextAsync();
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch { }
            }
        });
        return listener;
    }
}
