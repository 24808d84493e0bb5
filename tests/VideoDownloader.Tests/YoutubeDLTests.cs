/*
 * Drives YoutubeDL with the system yt-dlp and ffmpeg against ClipServer pages. The tests cover
 * reading video info, checking whether a URL can be downloaded, downloading, and stopping a
 * download. Progress reports come through the DownloadprogressChanged event. The tests record the
 * task name and progress of each report, and use events to wait for the first real progress and
 * for the end.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoDownloader;
using Xunit;

/// <summary>
/// The library's four jobs, through YoutubeDL with Debian's yt-dlp against a page served on 127.0.0.1.
/// </summary>
public class YoutubeDLTests
{
    static YoutubeDL NewYoutubeDL() => new YoutubeDL { pathYoutubeDL = "/usr/bin/yt-dlp", pathFFMpeg = "/usr/bin/ffmpeg" };

    /// <summary>Starts a download and records (taskname, progress) of every report.</summary>
    static ConcurrentQueue<(string task, double progress)> StartDownload(YoutubeDL ydl, ClipServer server, ManualResetEventSlim started, ManualResetEventSlim ended)
    {
        // Reports can come from threads other than the test's own, so they go into a concurrent
        // queue.
        var events = new ConcurrentQueue<(string, double)>();
        ydl.DownloadprogressChanged += (v, all, task, progress, max, size, eta, dir) =>
        {
            events.Enqueue((task, progress));
            // Negative progress values do not count; started is set only once a download report
            // carries a value of zero or more.
            if (task == "download" && progress >= 0) started.Set();
            if (task == "finished" || task == "Canceled") ended.Set();
        };
        ydl.Download(new VideoInfos { VideoUrl = server.Page }, server.DownloadFolder);
        return events;
    }

    [Fact]
    public async Task GetVideoInfosGivesTitleAndUrl()
    {
        using (var server = new ClipServer())
        {
            // The page holds exactly one video, and its info keeps the page URL rather than the
            // clip's.
            var info = Assert.Single(await NewYoutubeDL().GetVideoInfosTaskAsync(server.Page));
            Assert.StartsWith("Test Clip", info.Title);
            Assert.Equal(server.Page, info.VideoUrl);
        }
    }

    [Fact]
    public void CanDownloadOnlyAPageWithAClip()
    {
        using (var server = new ClipServer())
        {
            var ydl = NewYoutubeDL();
            Assert.True(ydl.CanDownload(server.Page));
            Assert.False(ydl.CanDownload(server.Root + "empty.html"));
        }
    }

    [Fact]
    public void DownloadWritesTheClipIntoTheFolder()
    {
        using (var server = new ClipServer())
        {
            var ended = new ManualResetEventSlim();
            var events = StartDownload(NewYoutubeDL(), server, new ManualResetEventSlim(), ended);
            Assert.True(ended.Wait(60000));
            Assert.Contains(events, e => e.task == "download" && e.progress > 0);
            // The final report must be "finished", not merely present somewhere in the queue.
            Assert.Equal("finished", events.Last().task);
            var file = Assert.Single(Directory.GetFiles(server.DownloadFolder));
            // Exactly one file must remain, and its size must equal the served clip, so no partial
            // file is left behind.
            Assert.Equal(server.ClipLength, new FileInfo(file).Length);
        }
    }

    [Fact]
    public void StopDownloadEndsItAsCanceled()
    {
        // Sending 512 bytes every 100 ms keeps the transfer running long enough for StopDownload
        // to arrive mid-download.
        using (var server = new ClipServer { ThrottleMs = 100 })
        {
            var ydl = NewYoutubeDL();
            var started = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            var events = StartDownload(ydl, server, started, ended);
            Assert.True(started.Wait(60000));
            ydl.StopDownload();
            Assert.True(ended.Wait(10000));
            // the clip's connection is dropped before the whole clip is sent
            Assert.True(server.ClipAborted.Wait(10000));
            Assert.DoesNotContain(events, e => e.task == "finished");
            // After the stop, no finished .mp4 may remain in the download folder.
            Assert.DoesNotContain(Directory.GetFiles(server.DownloadFolder), f => f.EndsWith(".mp4"));
        }
    }

    [Fact]
    public void DownloadFinishesBesideAnOldPartFile()
    {
        using (var server = new ClipServer())
        {
            // An unrelated stale .part file sits in the folder, and it must not keep the new
            // download from finishing.
            File.WriteAllText(Path.Combine(server.DownloadFolder, "earlier.mp4.part"), "x");
            var ended = new ManualResetEventSlim();
            var events = StartDownload(NewYoutubeDL(), server, new ManualResetEventSlim(), ended);
            Assert.True(ended.Wait(30000));
            Assert.Equal("finished", events.Last().task);
        }
    }

    [Fact]
    public void DownloadAfterAStopFinishes()
    {
        using (var server = new ClipServer())
        {
            var ydl = NewYoutubeDL();
            // A stop with no download running must not leave state that cancels the next download.
            ydl.StopDownload();
            var ended = new ManualResetEventSlim();
            var events = StartDownload(ydl, server, new ManualResetEventSlim(), ended);
            Assert.True(ended.Wait(60000));
            Assert.Equal("finished", events.Last().task);
        }
    }

    [Theory]
    [InlineData("not a url")]
    [InlineData("http://127.0.0.1/page.html")]
    public void NicoVideoDownloadsOfAUrlWithoutAVideoIdEndAsCanceled(string url)
    {
        var ydl = NewYoutubeDL();
        // The count is two, one Canceled report for each of the two download methods called below.
        var canceled = new CountdownEvent(2);
        ydl.DownloadprogressChanged += (v, all, task, progress, max, size, eta, dir) => { if (task == "Canceled") canceled.Signal(); };
        ydl.DownloadNicoVideo(new VideoInfos { VideoUrl = url }, Path.GetTempPath());
        ydl.DownloadNicoVideoYouTubeDL(new VideoInfos { VideoUrl = url }, Path.GetTempPath());
        Assert.True(canceled.Wait(10000));
    }
}
