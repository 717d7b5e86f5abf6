using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using Xunit;

public sealed class PortalFixture : IDisposable
{
    public PortalFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Stub = new PortalStub(Port);
    }

    public int Port { get; }
    public PortalStub Stub { get; private set; }

    public void Restart()
    {
        Stub.Dispose();
        Stub = new PortalStub(Port);
    }

    public void Dispose() => Stub.Dispose();
}

public class PortalTests : IClassFixture<PortalFixture>
{
    private const string Mac = "00:1A:79:12:34:56";
    private static readonly CancellationToken none = CancellationToken.None;
    private readonly PortalFixture portal;

    public PortalTests(PortalFixture portal) => this.portal = portal;

    private static List<M3UEntry> Entries(PortalItem item) => item.Items.Cast<M3UEntry>().ToList();

    private async Task<PortalItem> XtreamLogin(string password = "secret") =>
        await PortalClient.LoadPortalAsync(portal.Stub.Address, "", "demo", password, none);

    [Fact]
    public async Task XtreamLoginGivesAccountAndCategories()
    {
        PortalItem item = await XtreamLogin();

        Assert.Equal("demo", item.UserInfo.username);
        Assert.Equal("Active", item.UserInfo.status);
        Assert.Equal(new[] { "News", "Sports" }, item.Items.Cast<XtreamCategory>().Select(c => c.category_name));
        Assert.Equal(2, item.VodCategories.Count);
        Assert.Equal("Drama", item.SeriesCategories.Cast<XtreamCategory>().Single().category_name);
        Assert.Equal(portal.Stub.Address, PortalClient.GetServerUrl());

        PortalItem refused = await XtreamLogin("wrong");
        Assert.Null(refused.Items);
        Assert.Null(refused.UserInfo);
    }

    [Fact]
    public async Task XtreamListsLiveVodSeriesAndEpisodes()
    {
        await XtreamLogin();

        Assert.Equal(new[] { "News One", "News Two", "World News" }, Entries(await PortalClient.LoadLiveChannelEntriesAsync("1", none)).Select(e => e.Title));
        Assert.Equal(4, Entries(await PortalClient.LoadLiveChannelEntriesAsync(null, none)).Count);
        Assert.Equal(new[] { "501", "502" }, Entries(await PortalClient.LoadVodEntriesAsync("10", none)).Select(e => e.Url));
        Assert.Equal(3, Entries(await PortalClient.LoadVodEntriesAsync(null, none)).Count);

        M3UEntry series = Entries(await PortalClient.LoadPortalByModeAsync("20", 1, none)).Single();
        Assert.Equal(("Harbour Town", "701"), (series.Title, series.Url));
        var episodes = Entries(await PortalClient.LoadPortalByModeAsync(series.Url, 2, none));
        Assert.Equal(new[] { "7011", "7012", "7021" }, episodes.Select(e => e.Url));
        Assert.Equal("The storm.", episodes[1].Description);
        Assert.Null((await PortalClient.LoadPortalByModeAsync("999", 2, none)).Items);
    }

    [Fact]
    public async Task XtreamInfoEpgAndStreamUrls()
    {
        await XtreamLogin();

        Assert.Equal("demo", (await PortalClient.LoadPanelAsync(none)).user_info.username);
        Assert.Equal(portal.Port.ToString(), (await PortalClient.LoadPlayerApiRawAsync(none)).server_info.port);
        XtreamEpgListings epg = await PortalClient.LoadEpgOrEmptyAsync("101", none);
        Assert.Equal("TW9ybmluZyBOZXdz", epg.epg_listings[0].title);
        Assert.Equal(2, epg.epg_listings.Count);

        M3UEntry live = Entries(await PortalClient.LoadLiveChannelEntriesAsync("2", none)).Single();
        M3UEntry vod = Entries(await PortalClient.LoadVodEntriesAsync("11", none)).Single();
        Assert.Equal($"{portal.Stub.Address}/demo/secret/201", PortalClient.BuildStreamUrl(live.Url, live.UrlType, live.StreamType, StringTable.Lookup(-383512900)));
        Assert.Equal($"{portal.Stub.Address}/mp4/demo/secret/601", PortalClient.BuildStreamUrl(vod.Url, vod.UrlType, vod.StreamType, vod.Id));
    }

    [Fact]
    public async Task MagConnectGivesCategoriesAndRefusesAnUnknownMac()
    {
        PortalItem item = await PortalClient2.ConnectAsync(portal.Stub.Address + "/c/", Mac, none);

        Assert.Equal(new[] { "News", "Sports" }, item.Items.Cast<MagCategory>().Select(c => c.title));
        Assert.Equal("Movies", item.VodCategories.Cast<MagCategory>().First().title);
        Assert.Single(item.SeriesCategories);

        Assert.Null((await PortalClient2.ConnectAsync(portal.Stub.Address + "/c/", "00:1A:79:00:00:00", none)).Items);
    }

    [Fact]
    public async Task MagListsEntriesAcrossPages()
    {
        await PortalClient2.ConnectAsync(portal.Stub.Address + "/c/", Mac, none);

        Assert.Equal(3, Entries(await PortalClient2.LoadAllVodEntriesAsync(StringTable.Lookup(-383514121), none)).Count);
        Assert.Equal(new[] { "The Long Road", "Night Train" }, Entries(await PortalClient2.LoadVodEntriesAsync("10", none)).Select(e => e.Title));
        Assert.Equal(4, Entries(await PortalClient2.LoadLiveEntriesAsync("*", none)).Count);
        M3UEntry series = Entries(await PortalClient2.LoadPortalAsync("20", null, null, 1, none)).Single();
        Assert.Equal(new[] { "1", "2", "1" }, Entries(await PortalClient2.LoadPortalAsync("20", series.Id, null, 2, none)).Select(e => e.Id));
        Assert.Equal(2, Entries(await PortalClient2.LoadPortalAsync("20", series.Id, "701:1", 3, none)).Count);
    }

    [Fact]
    public async Task MagPlayLinksEpgAndRetryAfterTheSessionIsLost()
    {
        await PortalClient2.ConnectAsync(portal.Stub.Address + "/c/", Mac, none);
        M3UEntry tmp = Entries(await PortalClient2.LoadLiveEntriesAsync("1", none)).Single(e => e.UseHttpTmpLink != 0);
        M3UEntry vod = Entries(await PortalClient2.LoadVodEntriesAsync("11", none)).Single();
        string series = StringTable.Lookup(-383511243);

        PlayEntry live = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Live, tmp.Url, series, tmp.Id, none);
        Assert.StartsWith($"{portal.Stub.Address}/play/live/102.ts?token=", live.Link);
        Assert.Equal("Late News", live.Epg.Single().name);
        Assert.StartsWith($"{portal.Stub.Address}/play/media/601.mp4", (await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Vod, vod.Url, series, vod.Id, none)).Link);
        Assert.Equal(2, (await PortalClient2.GetShortEpgInfoAsync("101", none)).Count);

        portal.Restart();
        Assert.Null(await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Live, tmp.Url, series, tmp.Id, none));
        await PortalClient2.RefreshSessionAsync(none);
        Assert.NotNull(await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Live, tmp.Url, series, tmp.Id, none));
    }

    [Fact]
    public async Task PlaylistLoaderGetsAccountInfoAndDownloadsThePlaylist()
    {
        MagUserInfo user = await PlaylistLoader.GetUserInfoAsync(portal.Stub.Address + "/c/", Mac, none);
        Assert.Equal((Mac, "2028-01-01"), (user.username, user.exp_date));

        var entries = (await PlaylistLoader.DownloadPlaylistAsync($"{portal.Stub.Address}/get.php?username=demo&password=secret&type=m3u_plus", null, none)).Cast<M3UEntry>().ToList();
        Assert.Equal(4, entries.Count);
        Assert.Equal(("News One", "News", $"{portal.Stub.Address}/live/demo/secret/101.ts"), (entries[0].Title, entries[0].Group, entries[0].Url));
    }
}
