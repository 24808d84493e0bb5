using System;
using DogaRec.Common;
using Xunit;

/// <summary>
/// The duration from ffprobe (libs\ffprobe.exe beside the program: Debian's ffprobe), which the
/// downloading page measures for broadcasts. FfmpegController (thumbnails, VideoConvert, and the
/// ffmpeg path that Stream asks it for) cannot be loaded under Mono: it holds a ProgressDialog
/// (a WPF window) and its output handler calls WPF's Dispatcher.
/// </summary>
public class FfprobeTests
{
    [Fact]
    public void FfprobeGivesTheDuration()
    {
        Assert.Equal(TimeSpan.FromSeconds(2), new Ffprobe().GetDuration(TestFiles.MakeClip()));
    }
}
