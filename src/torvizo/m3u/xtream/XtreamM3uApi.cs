using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using torvizo_player.MainWindow;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public sealed class PortalClient
{
    private enum RequestKind
    {
        PlayerInfo = 0,
        Panel = 1,
        LiveStreams = 2,
        LiveStreamsByCategory = 3,
        VodCategories = 4,
        SeriesList = 5,
        SeriesByCategory = 6,
        SeriesCategories = 7,
        SeriesInfo = 8,
        VodStreams = 9,
        VodStreamsByCategory = 10,
        LiveCategories = 11,
        DefaultEpg = 12,
        EpgForStream = 13,
        PlayerApiRaw = 14
    }

    static string _serverUrl;
    static string _userName;
    static string _password;
    static string _realUrl;
    public static string GetServerUrl() => _serverUrl;
    public static void SetServerUrl(string value) => _serverUrl = value;
    public static string GetUserName() => _userName;
    public static void SetUserName(string value) => _userName = value;
    public static string GetPassword() => _password;
    public static void SetPassword(string value) => _password = value;
    public static string GetPathPrefix() => _realUrl;
    public static void SetPathPrefix(string value) => _realUrl = value.Any() ? value.Replace("https", "http").Replace("\"", "") : "";

    public static async Task<PortalItem> LoadPortalAsync(string url, string httpProxy, string userName, string password, CancellationToken token)
    {
        if (url.IsNullOrEmpty())
            return new PortalItem(null, null, null, null, PortalType.UserPass, null);

        try
        {
            SetServerUrl(url); SetUserName(userName); SetPassword(password);

            XtreamPlayerApi pApi = await LoadPlayerApiAsync(token);
            if (pApi == null) return null;

            var user = new MagUserInfo
            {
                status = pApi.user_info.status,
                active_cons = pApi.user_info.active_cons,
                max_connections = pApi.user_info.max_connections,
                exp_date = pApi.user_info.exp_date,
                username = pApi.user_info.username,
                password = pApi.user_info.password
            };

            if (pApi.server_info.url.Any())
            {
                var scheme = url.Split(':')[0];

                SetServerUrl( pApi.server_info.port.Any() ? scheme+"://" + pApi.server_info.url + ":" + pApi.server_info.port : scheme + "://" + pApi.server_info.url);
                if (httpProxy.Any())
                {
                    SetServerUrl( GetServerUrl() + httpProxy);
                }
                SetUserName(pApi.user_info.username.TrimFast());
                SetPassword(pApi.user_info.password.TrimFast());                
            }

            var livecats = await LoadLiveCategoriesAsync(token);
            var vodcats = await LoadVodCategoriesAsync(token);
            var seriescats = await LoadSeriesCategoriesAsync(token);
            return new PortalItem(null, livecats, vodcats, seriescats, PortalType.UserPass, user);
        }
        catch
        {
            return new PortalItem(null, null, null, null, PortalType.UserPass, null);
        }
    }
    private static async Task<T> CreateGet<T>(string url, string postData, CancellationToken token)
    {
        return await Task.Run(() =>
        {
            try
            {
                T model=default;
                var uri = new Uri(url); 
                using (var client = new HttpWebClient())
                {
                    client.UserAgent = GetPathPrefix();
                    client.Referer = $"{uri.Host}:{uri.Port}";
                    client.Accept = HttpHeaders.allaccept;
                    client.HttpProxy = PortalClient2.GetHttpProxy();
                    string str = !string.IsNullOrEmpty(postData) ? client.PostString(url, postData) : client.GetString(url);
                    if (str.Any())
                    {
                        model = JsonSerializer.DeserializeObject<T>(str);
                    }
                }
               return model;
            }
            catch
            {
                return default;

            }
        }, token).ConfigureAwait(false);
    }
    private static async Task<T> RequestAsync<T>(string argument, RequestKind kind, CancellationToken token)
    {
        switch (kind)
        {
            case RequestKind.PlayerInfo:
                return await CreateGet<T>($"{GetServerUrl()}/username={GetUserName()}&password={GetPassword()}", null, token);
            case RequestKind.Panel:
                return await CreateGet<T>($"{GetServerUrl()}/username={GetUserName()}&password={GetPassword()}", null, token);
            case RequestKind.LiveStreams:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_live_streams", token);
            case RequestKind.LiveStreamsByCategory:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_live_streams&category_id={argument}", token);
            case RequestKind.VodCategories:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_vod_categories", token);
            case RequestKind.SeriesList:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_series", token);
            case RequestKind.SeriesByCategory:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_series&category_id={argument}", token);
            case RequestKind.SeriesCategories:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_series_categories", token);
            case RequestKind.SeriesInfo:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_series_info&series_id={argument}", token);
            case RequestKind.VodStreams:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_vod_streams", token);
            case RequestKind.VodStreamsByCategory:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_vod_streams&category_id={argument}", token);
            case RequestKind.LiveCategories:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_live_categories", token);
            case RequestKind.DefaultEpg:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_simple_data_table&stream_id={argument}", token);
            case RequestKind.EpgForStream:
                return await CreateGet<T>($"{GetServerUrl()}/", $"username={GetUserName()}&password={GetPassword()}&action=get_simple_data_table&stream_id={argument}", token);
            case RequestKind.PlayerApiRaw:
                return await CreateGet<T>($"{GetServerUrl()}/username={GetUserName()}&password={GetPassword()}", null, token);
            default:
                return default;
        }
    }
    public static async Task<XtreamPlayerApi> LoadPlayerApiAsync(CancellationToken token)
    {
        if (GetServerUrl().IsNullOrEmpty())
            return null;

        XtreamPlayerApi model = await LoadPlayerInfoAsync(token);
      
        
        if (model == null)
        {
            model = await LoadPlayerInfoFallbackAsync(token);            
            
        }
        
        return model;
    }
    public static async Task<XtreamPlayerApi> LoadPlayerInfoAsync(CancellationToken token)
    {
        return await RequestAsync<XtreamPlayerApi>(null, RequestKind.PlayerInfo, token);
    }
    public static async Task<XtreamPlayerApi> LoadPlayerInfoFallbackAsync(CancellationToken token)
    {
        return await RequestAsync<XtreamPlayerApi>(null, RequestKind.Panel, token);
    }
    public static async Task<XtreamPlayerApi> LoadPlayerApiRawAsync(CancellationToken token)
    {
        return await RequestAsync<XtreamPlayerApi>(null, RequestKind.PlayerApiRaw, token);
    }
    public static async Task<XtreamPanel> LoadPanelAsync(CancellationToken token)
    {
        return await RequestAsync<XtreamPanel>(null, RequestKind.Panel, token);
    }
    public static async Task<PortalItem> LoadLiveChannelEntriesAsync(string categoryId, CancellationToken token)
    {
        if (GetServerUrl().IsNullOrEmpty())
            return new PortalItem(null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> liveChannels = null;
        try
        {
            var items = categoryId.Any() ? await LoadLiveStreamsByCategoryAsync(categoryId, token) : await LoadLiveStreamsAsync(token);
            if (items != null && items.Count > 0)
            {
                var logoSize = ConfigMng.Instance.LogoSize;
                liveChannels = new List<M3UEntry>(items.Count);
                items.ForEachEnumerable((result, i) =>
                {
                    liveChannels.Add(new M3UEntry(i + 1, result.name, result.stream_id.ToString(), result.stream_icon, logoSize, ".ts", "", result.epg_channel_id, 0, UrlTypeEnum.Live));
           
                }, 1, token);
            }
        }
        catch { }
        return new PortalItem(null, liveChannels, null, null, PortalType.UserPass, null);
    }

    public static async Task<PortalItem> LoadVodEntriesAsync(string categoryId, CancellationToken token)
    {
        if (GetServerUrl().IsNullOrEmpty())
            return new PortalItem(null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> vodEntries = null;
        try
        {
            var items = categoryId.Any() ? await LoadVodStreamsByCategoryAsync(categoryId, token) : await LoadVodStreamsAsync(token);
            if (items != null && items.Count > 0)
            {
                var logoSize = ConfigMng.Instance.LogoSize;
                vodEntries = new List<M3UEntry>(items.Count);
                items.ForEachEnumerable((result, i) =>
                {
                    vodEntries.Add(new M3UEntry(i + 1, result.name, result.stream_id.ToString(), result.stream_icon, logoSize, result.container_extension, "", "", 0, UrlTypeEnum.Vod));
                }, 1, token);
            }
        }
        catch { }

        return new PortalItem(null, vodEntries, null, null, PortalType.UserPass, null);
    }
 
    public static async Task<PortalItem> LoadSeriesEntriesAsync(string categoryId, CancellationToken token)
    {
        if (GetServerUrl().IsNullOrEmpty() || categoryId.IsNullOrEmpty())
            return new PortalItem(null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> seriesEntries = null;
        try
        {
            var items = await LoadSeriesByCategoryAsync(categoryId, token);
            if (items != null && items.Count > 0)
            {
                var idx = 1;
                var logoSize = ConfigMng.Instance.LogoSize;
                seriesEntries = new List<M3UEntry>(items.Count);
                items.ForEachEnumerable((result) =>
                {
                    seriesEntries.Add(new M3UEntry(idx++, result.name, result.series_id.ToString(), result.cover, logoSize, ".mp4", "", result.plot, 0, UrlTypeEnum.Series));
                }, token);
            }
        }
        catch { }
        return new PortalItem(null, seriesEntries, null, null, PortalType.UserPass, null);
    }

    public static async Task<PortalItem> LoadSeriesEpisodesAsync(string seriesId, CancellationToken token)
    {         
        if (GetServerUrl().IsNullOrEmpty() || seriesId.IsNullOrEmpty())
            return new PortalItem(null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> episodeEntries = null;
        
        try
        {
            var seriesInfo = await LoadSeriesInfoAsync(seriesId, token);
            if (seriesInfo?.episodes != null && seriesInfo.episodes.Count>0)
            {
                var idx = 1;
                var logoSize = ConfigMng.Instance.LogoSize;
                episodeEntries = new List<M3UEntry>(seriesInfo.episodes.Count);
                seriesInfo.episodes.ForEachEnumerable((episodes) =>
                {
                    episodes.Value.ForEachEnumerable((episode) =>
                    {
                        episodeEntries.Add(new M3UEntry(idx++, episode.title, episode.id.ToString(),
                            episode.info?.movie_image, logoSize, episode.container_extension, "", episode.info?.plot,
                            0,
                            UrlTypeEnum.Series));
                    }, token);
                }, token);
            }
        }
        catch
        {
        }
        return new PortalItem(null, episodeEntries, null, null, PortalType.UserPass, null);
    }

    public static async Task<PortalItem> LoadPortalByModeAsync(string id, int mode, CancellationToken token)
    {
        switch (mode)
        {
            case 1:
                return await LoadSeriesEntriesAsync(id, token);
            case 2:
                return await LoadSeriesEpisodesAsync(id, token);
            default:
                return new PortalItem(null, new List<M3UEntry>(), null, null, PortalType.UserPass, null);
        }
    }
    public static async Task<List<XtreamCategory>> LoadLiveCategoriesAsync(CancellationToken token)
    {
        return await RequestAsync<List<XtreamCategory>>(null, RequestKind.LiveCategories, token);
    }

    public static async Task<List<XtreamCategory>> LoadVodCategoriesAsync(CancellationToken token)
    {
        return await RequestAsync<List<XtreamCategory>>(null, RequestKind.VodCategories, token);
    }
    public static async Task<List<XtreamCategory>> LoadSeriesCategoriesAsync(CancellationToken token)
    {
        return await RequestAsync<List<XtreamCategory>>(null, RequestKind.SeriesCategories, token);
    }
    public static async Task<List<XtreamChannels>> LoadLiveStreamsByCategoryAsync(string categoryId, CancellationToken token)
    {
        return await RequestAsync<List<XtreamChannels>>(categoryId, RequestKind.LiveStreamsByCategory, token);
    }

    public static async Task<List<XtreamChannels>> LoadLiveStreamsAsync(CancellationToken token)
    {
        return await RequestAsync<List<XtreamChannels>>(null, RequestKind.LiveStreams, token);
    }
  
    public static async Task<List<XtreamChannels>> LoadVodStreamsByCategoryAsync(string categoryId, CancellationToken token)
    {
        return await RequestAsync<List<XtreamChannels>>(categoryId, RequestKind.VodStreamsByCategory, token);
    }
    public static async Task<List<XtreamChannels>> LoadVodStreamsAsync(CancellationToken token)
    {
        return await RequestAsync<List<XtreamChannels>>(null, RequestKind.VodStreams, token);
    }
 
    public static async Task<List<XtreamSeries>> LoadSeriesListAsync(CancellationToken token)
    {
        return await RequestAsync<List<XtreamSeries>>(null, RequestKind.SeriesList, token);
    }
    public static async Task<List<XtreamSeries>> LoadSeriesByCategoryAsync(string categoryId, CancellationToken token)
    {
        return await RequestAsync<List<XtreamSeries>>(categoryId, RequestKind.SeriesByCategory, token);
    }

    public static async Task<XtreamSeriesInfo> LoadSeriesInfoAsync(string streamId, CancellationToken token)
    {
        return await RequestAsync<XtreamSeriesInfo>(streamId, RequestKind.SeriesInfo, token);
    }
  
    public static async Task<XtreamEpgListings> LoadEpgOrEmptyAsync(string streamId, CancellationToken token)
    {
        if (GetServerUrl().IsNullOrEmpty()) return null;
        return await LoadEpgForStreamAsync(streamId, token);
    }
    public static async Task<XtreamEpgListings> LoadEpgForStreamAsync(string streamId, CancellationToken token)
    {
        return await RequestAsync<XtreamEpgListings>(streamId, RequestKind.EpgForStream, token);
    }
    public static async Task<XtreamEpgListings> LoadDefaultEpgAsync(CancellationToken token)
    {
        return await RequestAsync<XtreamEpgListings>(null, RequestKind.DefaultEpg, token);
    }
    public static string BuildStreamUrl(string streamId, UrlTypeEnum urlType, string pathType, string channelId)
    {
        if (GetServerUrl().IsNullOrEmpty())
            return string.Empty;

        return urlType == UrlTypeEnum.Live ? channelId.IsNullOrEmpty() ? $"{GetServerUrl()}/{GetUserName()}/{GetPassword()}/{streamId}" : $"{GetServerUrl()}/{pathType}/{GetUserName()}/{GetPassword()}/{streamId}" + "|" + channelId : channelId.IsNullOrEmpty() ? $"{GetServerUrl()}/{pathType}/{GetUserName()}/{GetPassword()}/{streamId}" : $"{GetServerUrl()}/{pathType}/{GetUserName()}/{GetPassword()}/{streamId}" + "|" + channelId;
    }
}
