/*
 * Exercises the update check against a local server, the round trip of an encrypted password, and
 * the default folders in the settings.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using DogaRec.Common;
using Xunit;

public class UpdateAndPasswordTests
{
    /// <summary>
    /// The served text is the body at every path, so Update reads it as the latest version; the
    /// server is disposed once the check returns.
    /// </summary>
    static async Task<bool> CheckAgainst(string served)
    {
        using (TestFiles.Serve(Encoding.UTF8.GetBytes(served), out var root))
            return await new Update { uriNewVersion = new Uri(root + "version.txt") }.CheckNewVersion();
    }

    [Fact]
    public async Task UpdateCheckFindsOnlyAnotherVersion()
    {
        var current = new Update().GetVersion();
        Assert.NotNull(current);
        // A far higher version counts as new, while the exact string GetVersion returns does not.
        Assert.True(await CheckAgainst("99.0.0.0"));
        Assert.False(await CheckAgainst(current));
    }

    [Fact]
    public async Task UpdateCheckWithNoServerFindsNothing()
    {
        // Port 1 on loopback is expected to have no listener, so the failed connection must yield
        // false rather than throw.
        Assert.False(await new Update { uriNewVersion = new Uri("http://127.0.0.1:1/version.txt") }.CheckNewVersion());
    }

    [Fact]
    public void StoredPasswordDecryptsToWhatWasEncrypted()
    {
        var stored = PasswordStringEncrypter.EncryptString("パスワード1", EncryptDecryptString.Salt, "DogaRec.nicopass");
        Assert.Equal("パスワード1", EncryptDecryptString.DecryptString(stored, "DogaRec.nicopass"));
    }

    [Fact]
    public void UnsetDownloadFoldersFallBackToTempAndVideos()
    {
        // the downloading page writes under TempDirectory, then moves into SaveDirectory
        var settings = DogaRec.Properties.Settings.Default;
        Assert.Equal(System.IO.Path.GetTempPath().TrimEnd('/'), settings.TempDirectory);
        Assert.EndsWith("DogaRec", settings.SaveDirectory);
    }
}
