/*
 * Tests drive the program's ffmpeg wrappers (FfmpegController, VideoConvert, Ffprobe, Stream and
 * the two live-recording downloaders) on clips made by TestFiles, and check their results by
 * reading the output files back with ffprobe. The clip is expected to be 2 seconds long at
 * 160x120. Folders handed to the wrappers are written with backslashes, while the tests look up
 * the results with their normal "/" paths. Every wait is bounded, so a wrapper that never reports
 * fails its test instead of hanging it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DogaRec.Common;
using DogaRec.Video;
using Xunit;

/// <summary>
/// The ffmpeg work that the import, copy and download jobs do through FfmpegController
/// (libs\ffmpeg64.exe beside the program: Debian's ffmpeg), on clips made at test time.
/// </summary>
public class FfmpegTests
{
    [Fact]
    public void ImportMakesTheTopImageAndTheThumbnails()
    {
        var clip = TestFiles.MakeClip();
        var ffm = new FfmpegController();
        var info = ffm.GetVideoInfo(clip);
        // GetVideoInfo gives the duration as an "hh:mm:ss" string.
        Assert.Equal("00:00:02", info.duration);
        // The video line names the codec tag (avc1 / 0x31637661) before the size.
        Assert.Equal((160, 120), (info.width, info.height));
        ffm.MakeTopThumbnail(clip, "240", "136", "0");
        ffm.MakeThumbnail(clip, "240", "136", 10);
        var images = Path.Combine(Path.GetDirectoryName(clip), "images");
        Assert.True(File.Exists(Path.Combine(images, "clip.jpg")));
        // MakeTopThumbnail writes images/clip.jpg beside the clip, and MakeThumbnail with a count
        // of 10 writes ten jpg files into images/clip.
        Assert.Equal(10, Directory.GetFiles(Path.Combine(images, "clip"), "*.jpg").Length);
    }

    [Fact]
    public void LibraryCopyConvertsWithTheTitleAndRaisesConvertCompleted()
    {
        var clip = TestFiles.MakeClip();
        var copy = Path.Combine(Path.GetDirectoryName(clip), "copy.mp4");
        var done = new ManualResetEventSlim();
        var convert = new VideoConvert();
        convert.ConvertCompleted += (s, e) => done.Set();
        // The save dialog's path is written the Windows way: Convert turns "/" into "_".
        convert.Start(clip, copy.Replace('/', '\\'), "VIDEO", ID3.GetVideoFfmpegOptions("旅の記録", null, "test", DateTime.Now), false, false);
        Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
        // With nw=1 ffprobe prints bare key=value lines: first the video stream's codec, then the
        // container's title tag written from the ID3 options.
        Assert.Equal("codec_name=h264\nTAG:title=旅の記録", new Ffprobe().Execute(
            "-select_streams v -show_entries stream=codec_name:format_tags=title -of default=nw=1 \"" + copy + "\"").Trim());
    }

    [Fact]
    public void LibraryCopyToAacKeepsOnlyTheSound()
    {
        var clip = TestFiles.MakeClip();
        var copy = Path.ChangeExtension(clip, ".m4a");
        // "MUSIC" with a final true makes an audio-only copy; StreamTypes then finds no video
        // stream.
        new VideoConvert().Start(clip, copy.Replace('/', '\\'), "MUSIC", ID3.GetMusicFfmpegOptions("旅の記録", "音楽", "test", DateTime.Now), false, true);
        Assert.Equal("codec_type=audio", StreamTypes(copy));
    }

    [Theory]
    [InlineData("ABEMA")]
    [InlineData("A＆G")]
    public void MusicRecordingOfAServedHlsStreamBecomesAnAudioOnlyM4a(string extractor)
    {
        // Two 1-second segments: Debian's streamlink waits out its read timeout after a one-segment playlist.
        var hls = Path.GetDirectoryName(TestFiles.MakeClip());
        // The sound is copied and the video re-encoded with -g 10, a keyframe every 10 frames,
        // where HLS can cut its segments. -hls_list_size 0 keeps every segment in live.m3u8.
        TestFiles.Run("/usr/bin/ffmpeg", "-loglevel error -i " + Path.Combine(hls, "clip.mp4") + " -c:a copy -g 10 -f hls -hls_time 1 -hls_list_size 0 " + Path.Combine(hls, "live.m3u8"));
        var dir = TestFiles.NewFolder();
        // The server maps each requested path to a file in the clip's folder, and root is its base
        // URL; the server stops when the using block ends.
        using (TestFiles.Serve(path => File.ReadAllBytes(Path.Combine(hls, path)), out var root))
        {
            var item = new VideoDownloader.VideoInfos { Title = "ラジオ 1", VideoUrl = root + "live.m3u8", MediaType = "MUSIC", Extractor = extractor };
            if (extractor == "ABEMA") new Abema().Download(item, dir.Replace('/', '\\'));
            else new Ag().Download(item, dir.Replace('/', '\\'));
        }
        // The downloading page's ABEMA/A＆G music step on the recording.
        var recording = Directory.GetFiles(dir).Single();
        var m4a = Path.ChangeExtension(recording, ".m4a");
        var ffm = new FfmpegController();
        ffm.FixFile(recording);
        // The m4a copy keeps only the sound stream, unchanged; the recording is deleted
        // afterwards.
        ffm.ConvertNoSync(recording, m4a.Replace('/', '\\'), "-vn -acodec copy");
        File.Delete(recording);
        Assert.Equal("codec_type=audio", StreamTypes(m4a));
    }

    [Fact]
    public void FixingAFileFfmpegCannotRemuxKeepsIt()
    {
        var file = Path.Combine(Path.GetDirectoryName(TestFiles.MakeClip()), "rec.mp4");
        File.WriteAllText(file, "not a video");
        new FfmpegController().FixFile(file);
        // When ffmpeg cannot remux the file, FixFile must leave its content as it was.
        Assert.Equal("not a video", File.ReadAllText(file));
    }

    /// <summary>
    /// Prints one "codec_type=..." line for each stream, so "codec_type=audio" alone means a single
    /// audio stream.
    /// </summary>
    static string StreamTypes(string file) =>
        new Ffprobe().Execute("-show_entries stream=codec_type -of default=nw=1 \"" + file + "\"").Trim();

    [Fact]
    public void StreamCopiesAServedClipAndReportsFinished()
    {
        var clip = TestFiles.MakeClip();
        var dir = TestFiles.NewFolder();
        // The download folder is written the Windows way, as the downloading page gives it.
        var windowsDir = dir.Replace('/', '\\');
        var finished = new ManualResetEventSlim();
        using (TestFiles.Serve(File.ReadAllBytes(clip), out var root))
        {
            var stream = new DogaRec.Video.Stream();
            stream.DownloadprogressChanged += (v, all, task, progress, max, size, eta, saveDir) =>
            {
                // The finished report counts only with progress 100 and with the same backslash
                // folder that was passed in.
                if (task == "finished" && progress == 100 && saveDir == windowsDir) finished.Set();
            };
            var item = new VideoDownloader.VideoInfos { Title = "番組 1", VideoUrl = root + "clip.mp4", MediaType = "VIDEO" };
            stream.DownloadTaskAsync(item, windowsDir, ID3.GetYoutubeDLVideoOptions());
            Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
        }
        // The title "番組 1" gives the file name "番組1.mp4", without the space, and the copied clip
        // keeps its 2 seconds.
        Assert.Equal(TimeSpan.FromSeconds(2), new Ffprobe().GetDuration(Path.Combine(dir, "番組1.mp4")));
    }

    [Fact]
    public void StreamOfAnUnreachableUrlReportsCanceled()
    {
        TestFiles.MakeClip();
        var ended = new System.Collections.Concurrent.BlockingCollection<string>();
        var stream = new DogaRec.Video.Stream();
        stream.DownloadprogressChanged += (v, all, task, progress, max, size, eta, saveDir) =>
        {
            if (task == "finished" || task == "Canceled") ended.Add(task);
        };
        var item = new VideoDownloader.VideoInfos { Title = "番組 2", VideoUrl = "http://127.0.0.1:1/clip.mp4", MediaType = "VIDEO" };
        stream.DownloadTaskAsync(item, TestFiles.NewFolder().Replace('/', '\\'), ID3.GetYoutubeDLVideoOptions());
        // The first ending report is taken, waiting up to 30 seconds.
        Assert.True(ended.TryTake(out var task, TimeSpan.FromSeconds(30)));
        Assert.Equal("Canceled", task);
    }

    [Fact]
    public void ImportOfAMissingFileMakesNothing()
    {
        var dir = TestFiles.NewFolder();
        var ffm = new FfmpegController();
        ffm.MakeTopThumbnail(Path.Combine(dir, "gone.mp4"), "240", "136", "0");
        ffm.MakeThumbnail(Path.Combine(dir, "gone.mp4"), "240", "136", 10);
        // A missing input must leave the folder empty: no images folder and no thumbnails.
        Assert.Empty(Directory.GetFileSystemEntries(dir));
    }

    [Fact]
    public void CaptureAfterAStopStillStarts()
    {
        TestFiles.MakeClip();
        var ffm = new FfmpegController();
        var completed = new ManualResetEventSlim();
        ffm.ExecuteCompleted += (s, e) => completed.Set();
        // Stopping when no process is running must not keep the next capture from starting and
        // raising ExecuteCompleted.
        ffm.StopProcess();
        // Debian's ffmpeg has no gdigrab, so the started capture ends at once.
        ffm.DesktopCaptureGdigrab(Path.Combine(TestFiles.NewFolder(), "desktop.mp4"), "160x120", "0", "0");
        Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
    }
}
