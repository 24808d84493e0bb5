using System;
using System.IO;
using DogaRec.Common;
using Xunit;

/// <summary>
/// The duration from ffprobe (libs\ffprobe.exe beside the program: Debian's ffprobe), which the
/// downloading page measures for broadcasts.
/// </summary>
public class FfprobeTests
{
    [Fact]
    public void FfprobeGivesTheDuration()
    {
        Assert.Equal(TimeSpan.FromSeconds(2), new Ffprobe().GetDuration(TestFiles.MakeClip()));
    }

    [Fact]
    public void FfprobeGivesZeroForAFileWithoutDuration()
    {
        var file = Path.Combine(Path.GetDirectoryName(TestFiles.MakeClip()), "rec.mp4");
        File.WriteAllText(file, "not a video");
        Assert.Equal(TimeSpan.Zero, new Ffprobe().GetDuration(file));
    }
}
