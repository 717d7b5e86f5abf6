using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torvizo_player.M3U;
using torvizo_player.MainWindow;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests
{
    [Fact]
    public async Task ReadPlaylistFileGivesEntriesWithLogoAndGroup()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "#EXTM3U\n#EXTINF:-1 tvg-logo=\"http://l/a.png\" group-title=\"News, World\",Channel A\nhttp://s/a.ts\n" +
            "#EXTINF:120 group-title=\"Films\",Film B\nhttp://s/b.mp4\n");

        var entries = (await PlaylistLoader.ReadPlaylistAsync(path, CancellationToken.None)).Cast<M3UEntry>().ToList();

        Assert.Equal(new[] { "Channel A", "Film B" }, entries.Select(e => e.Title));
        Assert.Equal(new[] { "http://s/a.ts", "http://s/b.mp4" }, entries.Select(e => e.Url));
        Assert.Equal("http://l/a.png", entries[0].LogoUrl);
        Assert.Equal(new[] { "News, World", "Films" }, entries.Select(e => e.Group));
        Assert.Equal(new[] { -1d, 120d }, entries.Select(e => e.Duration));
    }

    [Fact]
    public async Task MissingPlaylistFileGivesNull()
    {
        Assert.Null(await PlaylistLoader.ReadPlaylistAsync(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".m3u"), CancellationToken.None));
    }

    [Fact]
    public void TokenHasherMakesTheDeviceTokensOfAMac()
    {
        const string mac = "00:1A:79:12:34:56";

        Assert.Equal("2213785DC6113", TokenHasher.ComputeMd5Truncated(mac));
        Assert.Equal("a7b48b071a49ed4fe8eef23ede037a0b", TokenHasher.ComputeSha1Truncated(mac));
        Assert.Equal("667094E7E8FF0347F6EC27A8E8115BE76E2AA9CD5C8F13C6FA00BCEDFAC02B41", TokenHasher.ComputeSha256(mac));
        Assert.Equal("23670326FED4A6FB24D44153DBCA2C35474C2C06", TokenHasher.ComputeSha256PairTruncated(mac, "key"));
        Assert.Equal("", TokenHasher.ComputeSha256Pair(mac, ""));
        Assert.Equal("", TokenHasher.ComputeMd5Truncated(null));
        Assert.Matches("^[ab]{40}$", TokenHasher.RandomString(40, "ab"));
    }

    [Fact]
    public void LogErrorWritesTheTimestampedFile()
    {
        string logs = Path.Combine(AppContext.BaseDirectory, "logs");
        if (Directory.Exists(logs))
            Directory.Delete(logs, true);

        Log.Error("play failed: 404");

        string file = Directory.GetFiles(logs, "error_*.log").Single();
        Assert.Matches(@"error_\d{8}_\d{6}_\d{3}\.log$", file);
        Assert.Contains("play failed: 404", File.ReadAllText(file));
    }

    [Fact]
    public void ImageFormatDetectorKnowsImageHeaders()
    {
        Assert.True(ImageFormatDetector.IsKnownImageHeader(0x89, 0x50, 0x4E));
        Assert.True(ImageFormatDetector.IsKnownImageHeader(0xFF, 0xD8, 0xFF));
        Assert.False(ImageFormatDetector.IsKnownImageHeader((byte)'<', (byte)'h', (byte)'t'));
    }
}
