/*
 * End-to-end tests for the macOS program: each test starts it under mono as a child process,
 * drives it with command lines on standard input ("type", "click", "row", "folder", "cancel",
 * "quit") and waits for the lines it prints on standard output. Site is one xUnit class fixture
 * shared by every test in the class. It makes a clip, a sound-only DASH manifest and two pages
 * with ffmpeg, serves them on loopback, and is also the program's HTTP proxy. App gives each run a
 * home folder of its own under the site's root. WaitFor returns the index of the line it found,
 * and a test passes that index to its next wait so that its expected lines must appear in order.
 * The last tests call the program's worker and downloader classes directly, in this process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DogaRec.Mac.Tests
{
    /// <summary>
    /// Serves the test's page and clips on 127.0.0.1. It is also the program's proxy: a request for any other
    /// host is closed unanswered, as with no network, so the program's fixed home and update URLs reach nothing.
    /// </summary>
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// Every App home is made under Root as well, so the single recursive delete in Dispose
        /// removes the served files and all program output together.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dogarec-mac-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Port 0 lets the system choose a free port, which can only be read from LocalEndpoint
        /// once Start has run.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly int Port;

        public Site()
        {
            var www = Directory.CreateDirectory(Path.Combine(Root, "www")).FullName;
            // Run blocks until ffmpeg exits, so clip.mp4 exists before the manifest below is cut
            // from it and before the listener starts; the clip is 2 seconds long with a test
            // pattern and a sine tone.
            Run("ffmpeg", "-loglevel error -y -f lavfi -i testsrc=duration=2:size=160x120:rate=10 -f lavfi -i sine=duration=2 -shortest clip.mp4", www);
            // A DASH manifest of the sound alone: yt-dlp's JSON for it has "filesize": null
            Run("ffmpeg", "-loglevel error -y -i clip.mp4 -vn -c:a copy -f dash audio.mpd", www);
            // Only clip.html contains a video element, which lets the tests expect enabled
            // download buttons for clip.html and disabled ones for page.html.
            File.WriteAllText(Path.Combine(www, "clip.html"), "<html><head><title>Clip page</title></head><body><video src=\"clip.mp4\"></video></body></html>");
            File.WriteAllText(Path.Combine(www, "page.html"), "<html><head><title>Plain page</title></head><body>text</body></html>");
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Each accepted client is answered on the thread pool. The loop has no exit of its own
            // and ends only through a SocketException, which it catches, for example after Dispose
            // stops the listener.
            new Thread(() => { try { while (true) { var c = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Answer(c)); } } catch (SocketException) { } }) { IsBackground = true }.Start();
        }

        public string Url(string file) { return "http://127.0.0.1:" + Port + "/" + file; }

        public static string Run(string program, string arguments, string folder = null)
        {
            // Only standard output is redirected, and it is read to the end before WaitForExit so
            // that a full pipe cannot stall the child. A null folder becomes "", which leaves the
            // child in the current directory.
            var p = Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = folder ?? "", UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        void Answer(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                // Any failure, such as a connection closed before its request line, which makes
                // ReadLine return null, is caught below, and the connection is dropped without a
                // reply.
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var request = reader.ReadLine().Split(' ');
                    // Skips the header lines up to the blank line; a null at the end of the stream
                    // also ends the loop.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    // As a proxy the site receives absolute URLs, and a URL for this site is
                    // reduced to its path. A URL for any other host stays absolute, and so does a
                    // CONNECT target such as "host:443"; neither starts with "/", so the next line
                    // closes the connection unanswered.
                    string target = request[1].StartsWith("http://127.0.0.1:" + Port + "/") ? new Uri(request[1]).AbsolutePath : request[1];
                    if (!target.StartsWith("/")) return;
                    // "/clip.mp4?x=1" loses its query and its leading slash and is unescaped,
                    // which gives Root/www/clip.mp4.
                    string file = Path.Combine(Root, "www", Uri.UnescapeDataString(target.Split('?')[0].Substring(1)));
                    // A missing file gets a 404 with an empty body and Content-Length 0.
                    byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                    string status = File.Exists(file) ? "200 OK" : "404 Not Found";
                    string type = file.EndsWith(".html") ? "text/html" : file.EndsWith(".mpd") ? "application/dash+xml" : file.EndsWith(".mp4") ? "video/mp4" : "application/octet-stream";
                    // Each connection carries a single request: Content-Length is exact and
                    // Connection: close tells the client not to reuse it.
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    // A HEAD request gets the same headers, including the length, but no body.
                    if (request[0] != "HEAD") stream.Write(body, 0, body.Length);
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            listener.Stop();
            // Deletion errors are ignored, for example when a program still holds a file open
            // under Root.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>The macOS program run with mono in a working folder of its own (Libs/youtube-dl, Libs/ffmpeg, HOME).</summary>
    public sealed class App : IDisposable
    {
        public static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DogaRec.Mac.exe");
        readonly Process process;
        readonly List<string> lines = new List<string>();
        public readonly string Home;

        public App(Site site)
        {
            // Creates <Root>/<guid>/Libs and takes its parent as Home, so Libs exists before the
            // two links are made in it.
            Home = Directory.CreateDirectory(Path.Combine(site.Root, Guid.NewGuid().ToString("N"), "Libs")).Parent.FullName;
            // The links are made relative to Home, which is the program's working folder, and
            // point to the system's yt-dlp and ffmpeg.
            Site.Run("ln", "-s /usr/bin/yt-dlp Libs/youtube-dl", Home);
            Site.Run("ln", "-s /usr/bin/ffmpeg Libs/ffmpeg", Home);
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\"")
            {
                WorkingDirectory = Home, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            // HOME decides the Desktop folder the tests check, so each run saves into its own
            // Home.
            start.EnvironmentVariables["HOME"] = Home;
            // Removed so that a value from the outer environment cannot point the program's
            // per-user folders outside Home.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            // Both spellings of both variables are set so that every request to another host goes
            // through the site and gets no answer; no_proxy lets loopback requests go direct.
            foreach (var name in new[] { "http_proxy", "https_proxy", "HTTP_PROXY", "HTTPS_PROXY" })
                start.EnvironmentVariables[name] = "http://127.0.0.1:" + site.Port;
            start.EnvironmentVariables["no_proxy"] = "127.0.0.1,localhost";
            process = Process.Start(start);
            // A null line marks the end of output and is skipped. Each real line is added under
            // the lock, and PulseAll wakes any WaitFor.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
            // Standard error is still read, and then dropped, so that its pipe cannot fill and
            // block the program.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Desktop { get { return Path.Combine(Home, "Desktop"); } }

        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while more lines arrive.
        /// </summary>
        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        public void Send(string line) { process.StandardInput.WriteLine(line); }

        /// <summary>The index of the first line from index from on that starts with text.</summary>
        public int WaitFor(string text, int from = 0)
        {
            // The 60-second limit counts from the call, not from the last line received.
            var until = DateTime.Now.AddSeconds(60);
            lock (lines)
            {
                while (true)
                {
                    // The whole range from `from` is rescanned on every wake. The line at index
                    // `from` itself can match, so a caller that passes back a found index gets
                    // that line again unless it adds 1.
                    for (int i = from; i < lines.Count; i++)
                        if (lines[i].StartsWith(text)) return i;
                    if (DateTime.Now > until) throw new TimeoutException("No line \"" + text + "\" in:\n" + string.Join("\n", lines));
                    // Wait releases the lock while sleeping. It wakes on a new line or after 500
                    // ms, so the deadline is checked even when no output comes.
                    Monitor.Wait(lines, 500);
                }
            }
        }

        /// <summary>Started, with the start page's download check done, so that no later check races it.</summary>
        public static App Started(Site site)
        {
            var app = new App(site);
            app.WaitFor("VideoBrowserCanDownloadMusic.hidden = True");
            return app;
        }

        public void Dispose()
        {
            // Send can throw if the program has already exited. "quit" asks it to close, and after
            // 10 seconds it is killed.
            try { Send("quit"); } catch (Exception) { }
            if (!process.WaitForExit(10000)) process.Kill();
        }
    }

    /// <summary>
    /// xUnit builds one Site for this class, passes it to each test instance and disposes it after
    /// the last test.
    /// </summary>
    public class MacProgramTests : IClassFixture<Site>
    {
        readonly Site site;

        public MacProgramTests(Site site) { this.site = site; }

        [Fact]
        public void StartShowsTheSaveFolderAndTheVersions()
        {
            using (var app = new App(site))
            {
                app.WaitFor("SavePath.url = " + new Uri(app.Desktop).AbsoluteUri);
                app.WaitFor("VersionText.text = " + FileVersionInfo.GetVersionInfo(App.Exe).ProductVersion);
                app.WaitFor("VersionMessage.text = ご利用のバージョンは最新です");
                // The expected version comes from running the same yt-dlp binary that the Libs
                // link points to.
                app.WaitFor("YouTubeDLVersionText.text = " + Site.Run("yt-dlp", "--version"));
            }
        }

        [Fact]
        public void AddressBarLoadsThePage()
        {
            using (var app = App.Started(site))
            {
                app.Send("type WebBrowserAddressBar " + site.Url("page.html"));
                int i = app.WaitFor("VideoBrowser.url = " + site.Url("page.html"));
                // Passing i means the title line must come at or after the url line.
                app.WaitFor("VideoBrowser.title = Plain page", i);
            }
        }

        [Fact]
        public void DownloadButtonsAreEnabledOnlyOnAPageWithAClip()
        {
            using (var app = App.Started(site))
            {
                app.Send("type WebBrowserAddressBar " + site.Url("clip.html"));
                int i = app.WaitFor("BtnVideoBrowserDownloadVideo.enabled = True");
                app.WaitFor("BtnVideoBrowserDownloadMusic.enabled = True", i);
                app.Send("type WebBrowserAddressBar " + site.Url("page.html"));
                i = app.WaitFor("BtnVideoBrowserDownloadVideo.enabled = False", i);
                i = app.WaitFor("VideoBrowserCanDownloadMusic.hidden = True", i);
                // Checked on the lines printed so far from the hidden line on: after switching to
                // page.html, no button may report itself enabled.
                Assert.DoesNotContain(app.Lines.Skip(i), l => l.EndsWith(".enabled = True"));
            }
        }

        [Fact]
        public void DownloadsWriteTheirFilesAndCancelShowsCanceled()
        {
            using (var app = App.Started(site))
            {
                app.Send("type WebBrowserAddressBar " + site.Url("clip.html"));
                int i = app.WaitFor("BtnVideoBrowserDownloadMusic.enabled = True");
                app.Send("click VideoBrowserDownloadVideo:");
                i = app.WaitFor("TextDownloadFinished.hidden = False", i);
                Assert.Single(Directory.GetFiles(app.Desktop, "*.mp4"));
                app.Send("click VideoBrowserDownloadMusic:");
                // i + 1 skips the finished line of the video download, so the wait matches only
                // the music download's own line.
                i = app.WaitFor("TextDownloadFinished.hidden = False", i + 1);
                Assert.Single(Directory.GetFiles(app.Desktop, "*.m4a"));
                app.Send("click VideoBrowserDownloadVideo:");
                // A third download is cancelled once its window is reported; the cancel click is
                // sent only after that line appears.
                i = app.WaitFor("window: DownloadWindow", i);
                app.Send("click CancelDownload:");
                app.WaitFor("TextDownloadFinished.text = キャンセルされました", i);
            }
        }

        [Fact]
        public void UrlSearchListsTheResultsAndARowOpensItsDownload()
        {
            using (var app = new App(site))
            {
                app.Send("type TextBoxVideoUrl not a url");
                app.Send("click VideoUrlSearch:");
                // Text that is not a URL gives an error alert, and the result list is still shown
                // afterwards.
                int i = app.WaitFor("alert: エラー | URLが正しくありません。");
                app.WaitFor("ListVideoSearch.hidden = False", i);
                app.Send("type TextBoxVideoUrl " + site.Url("audio.mpd"));
                app.Send("click VideoUrlSearch:");
                i = app.WaitFor("ListVideoSearchResult[0].ColumnTitle = audio", i);
                // Clicks the music column of the first result row, which opens that item's
                // download.
                app.Send("row 0 ColumnDownloadMusic");
                i = app.WaitFor("VideoTitle.text = audio", i);
                app.WaitFor("TextDownloadFinished.hidden = False", i);
                Assert.Single(Directory.GetFiles(app.Desktop, "*.m4a"));
            }
        }

        [Fact]
        public void SaveFolderPickerStoresTheFolder()
        {
            using (var app = new App(site))
            {
                // A space and non-ASCII letters in the folder name are percent-escaped by
                // AbsoluteUri, so the expected line holds the escaped form, for example "%20" for
                // the space.
                string chosen = Directory.CreateDirectory(Path.Combine(app.Home, "chosen フォルダ")).FullName;
                app.Send("click SavePathClicked:");
                // Only the prefix is matched. The "folder" command then answers the open panel,
                // and "cancel" closes it later.
                app.WaitFor("open panel: ");
                app.Send("folder " + chosen);
                int i = app.WaitFor("SavePath.url = " + new Uri(chosen).AbsoluteUri);
                app.Send("click SavePathClicked:");
                // The second panel opens at the folder stored by the first choice.
                app.WaitFor("open panel: 保存先選択 | " + new Uri(chosen).AbsoluteUri, i);
                app.Send("cancel");
            }
        }

        [Fact]
        public void HelpMenuAndUpdateButtonOpenTheirUrls()
        {
            using (var app = new App(site))
            {
                // All four clicks are sent before any wait. Passing i to each wait then checks
                // that their open lines appear in this order.
                foreach (var action in new[] { "ShowHelpHowToUse:", "ShowHelpFAQ:", "ShowHelpAsk:", "UpdateButtonClicked:" })
                    app.Send("click " + action);
                int i = app.WaitFor("open: https://app.example/howto/");
                i = app.WaitFor("open: https://app.example/qa2/", i);
                i = app.WaitFor("open: https://app.example/report/", i);
                // The last URL is a prefix of the three before it, so waiting from i would match
                // the line just found; i + 1 starts past it.
                app.WaitFor("open: https://app.example/", i + 1);
            }
        }

        [Fact]
        public void AbortStopsWorkStartedWithRunWork()
        {
            var worker = new DogaRec.Class.AbortableBackgroundWorker();
            var started = new ManualResetEventSlim();
            bool cancelled = false;
            // The work blocks forever, so it can only end through Abort. started makes sure Abort
            // comes after the work has begun.
            worker.DoWork += (s, e) => { started.Set(); Thread.Sleep(Timeout.Infinite); };
            worker.RunWorkerCompleted += (s, e) => cancelled = e.Cancelled;
            var thread = new Thread(() => worker.RunWork(null)) { IsBackground = true };
            thread.Start();
            started.Wait();
            worker.Abort();
            // RunWork must return on its own thread within 10 seconds of Abort, and the completed
            // event must report Cancelled.
            Assert.True(thread.Join(10000));
            Assert.True(cancelled);
        }

        static DogaRec.Class.YouTubeDL NewYouTubeDL()
        {
            return new DogaRec.Class.YouTubeDL { pathYoutubeDL = "/usr/bin/yt-dlp", pathFfmpeg = "/usr/bin/ffmpeg" };
        }

        /// <summary>Downloads clip.html with ytd into a new folder, calling onProgress at its first progress line; the last report's task name.</summary>
        string DownloadClip(DogaRec.Class.YouTubeDL ytd, Action onProgress = null)
        {
            string last = null;
            var ended = new ManualResetEventSlim();
            ytd.DownloadprogressChanged += (v, all, task, progress, max, size, eta, dir) =>
            {
                // onProgress is cleared before it is called, so later "download" reports never
                // call it again, even if it raises reports itself.
                if (task == "download" && onProgress != null) { var once = onProgress; onProgress = null; once(); }
                // Only the first ending report is kept, and any later ending report is ignored.
                if ((task == "finished" || task == "Canceled") && !ended.IsSet) { last = task; ended.Set(); }
            };
            // Each download writes into a new folder under the site's root, so earlier runs leave
            // no files in its way.
            ytd.Download(new DogaRec.Class.VideoInfos { VideoUrl = site.Url("clip.html") }, Directory.CreateDirectory(Path.Combine(site.Root, Guid.NewGuid().ToString("N"))).FullName);
            Assert.True(ended.Wait(60000));
            return last;
        }

        [Fact]
        public void DownloadAfterAStopFinishes()
        {
            var ytd = NewYouTubeDL();
            // Stopping when no download is running must not keep the next download from finishing.
            ytd.StopDownload();
            Assert.Equal("finished", DownloadClip(ytd));
        }

        [Fact]
        public void LinkCheckDuringADownloadLetsItFinish()
        {
            var ytd = NewYouTubeDL();
            // A link check made while the download is running must not cancel that download.
            Assert.Equal("finished", DownloadClip(ytd, () => ytd.CanDownload(site.Url("clip.html"))));
        }

        [Theory]
        [InlineData("not a url")]
        [InlineData("http://127.0.0.1/page.html")]
        public void NicoVideoDownloadsOfAUrlWithoutAVideoIdEndAsCanceled(string url)
        {
            var ytd = NewYouTubeDL();
            // Two signals are needed: one Canceled report from each of the two download methods
            // called below.
            var canceled = new CountdownEvent(2);
            ytd.DownloadprogressChanged += (v, all, task, progress, max, size, eta, dir) => { if (task == "Canceled") canceled.Signal(); };
            ytd.DownloadNicoVideo(new DogaRec.Class.VideoInfos { VideoUrl = url }, site.Root);
            ytd.DownloadNicoVideoYouTubeDL(new DogaRec.Class.VideoInfos { VideoUrl = url }, site.Root);
            Assert.True(canceled.Wait(10000));
        }
    }
}
