using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using torvizo_player.M3U.Models;
using torvizo_player.MainWindow;

namespace torvizo_player.M3U
{
    /// <summary>
    /// The MAG/Stalker portal client: a session (handshake token, then the device's profile) for one portal address and MAC.
    /// </summary>
    public sealed class PortalClient2
    {
        public const string UserAgent = "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3";

        private sealed class Reply<T>
        {
            public T js;
        }

        private sealed class Session
        {
            public string token;
        }

        private sealed class ListPage
        {
            public int total_items;
            public List<ListItem> data;
        }

        private sealed class ListItem
        {
            public string id;
            public string name;
            public string cmd;
            public string logo;
            public string screenshot_uri;
            public string description;
            public int use_http_tmp_link;
            public List<int> series;
        }

        private sealed class AccountInfo
        {
            public string mac;
            public string end_date;
        }

        static string _address;
        static string _mac;
        static string _token;

        public static string GetHttpProxy()
        {
            string proxy = ConfigMng.Instance.HttpProxy.TrimFast();
            return proxy.IsHttp() ? proxy : null;
        }

        /// <summary>
        /// The stream URL of a command such as "ffmpeg http://...".
        /// </summary>
        public static string GetPlayUrl(string cmd)
        {
            cmd = cmd.TrimFast();
            return cmd.Substring(cmd.LastIndexOf(' ') + 1);
        }

        public static async Task<PortalItem> ConnectAsync(string address, string mac, CancellationToken token)
        {
            _address = address;
            _mac = mac;
            try
            {
                await RefreshSessionAsync(token);
                return await Task.Run(() => new PortalItem(null,
                    Call<List<MagCategory>>(_address, _mac, _token, "type=itv&action=get_genres"),
                    Call<List<MagCategory>>(_address, _mac, _token, "type=vod&action=get_categories"),
                    Call<List<MagCategory>>(_address, _mac, _token, "type=series&action=get_categories"),
                    PortalType.Mac, null), token);
            }
            catch
            {
                return new PortalItem(null, null, null, null, PortalType.Mac, null);
            }
        }

        public static async Task RefreshSessionAsync(CancellationToken token)
        {
            _token = await Task.Run(() => Login(_address, _mac), token);
        }

        public static Task<PortalItem> LoadLiveEntriesAsync(string category, CancellationToken token) =>
            LoadEntriesAsync($"type=itv&genre={category}", UrlTypeEnum.Live, token);

        public static Task<PortalItem> LoadAllVodEntriesAsync(string name, CancellationToken token) => LoadEntriesAsync("type=vod&category=*", UrlTypeEnum.Vod, token);

        public static Task<PortalItem> LoadVodEntriesAsync(string category, CancellationToken token) => LoadEntriesAsync($"type=vod&category={category}", UrlTypeEnum.Vod, token);

        /// <summary>
        /// Series by mode: 1 the series of a category, 2 the seasons (with their episodes) of a series, 3 the episodes of one season.
        /// </summary>
        public static Task<PortalItem> LoadPortalAsync(string category, string movieId, string seasonId, int mode, CancellationToken token)
        {
            string query = $"type=series&category={category}";
            if (mode >= 2)
                query += $"&movie_id={movieId}";
            if (mode >= 3)
                query += $"&season_id={seasonId}";
            return LoadEntriesAsync(query, UrlTypeEnum.Series, token);
        }

        public static async Task<PlayEntry> GetLinkPlayUrlAsync(UrlTypeEnum type, string cmd, string series, string id, CancellationToken token)
        {
            string kind = type == UrlTypeEnum.Live ? "itv" : "vod";
            try
            {
                ListItem link = await Task.Run(() => Call<ListItem>(_address, _mac, _token,
                    $"type={kind}&action=create_link&cmd={Uri.EscapeDataString(cmd)}&series={series}&forced_storage=0&disable_ad=0&download=0"), token);
                string url = GetPlayUrl(link?.cmd);
                if (url.IsNullOrEmpty())
                    return null;
                return new PlayEntry(url, type == UrlTypeEnum.Live ? await GetShortEpgInfoAsync(id, token) : null);
            }
            catch
            {
                return null;
            }
        }

        public static async Task<List<MagEpgItem>> GetShortEpgInfoAsync(string id, CancellationToken token)
        {
            try
            {
                return await Task.Run(() => Call<List<MagEpgItem>>(_address, _mac, _token, $"type=itv&action=get_short_epg&ch_id={id}&size=10"), token);
            }
            catch
            {
                return null;
            }
        }

        internal static MagPlayerApi LoadAccountInfo(string address, string mac)
        {
            AccountInfo info = Call<AccountInfo>(address, mac, Login(address, mac), "type=account_info&action=get_main_info");
            return info == null ? null : new MagPlayerApi { user_info = new MagUserInfo { username = info.mac, exp_date = info.end_date } };
        }

        private static async Task<PortalItem> LoadEntriesAsync(string query, UrlTypeEnum type, CancellationToken token)
        {
            List<M3UEntry> entries = new List<M3UEntry>();
            try
            {
                await Task.Run(() =>
                {
                    double size = ConfigMng.Instance.LogoSize;
                    int read = 0;
                    for (int p = 1; !token.IsCancellationRequested; p++)
                    {
                        ListPage page = Call<ListPage>(_address, _mac, _token, $"{query}&action=get_ordered_list&p={p}");
                        if (page?.data == null || page.data.Count == 0)
                            break;
                        foreach (ListItem item in page.data)
                        {
                            if (item.series == null || item.series.Count == 0)
                                entries.Add(new M3UEntry(entries.Count + 1, item.name, item.cmd, item.logo ?? item.screenshot_uri, size, null, item.id, item.description, item.use_http_tmp_link, type));
                            else
                                item.series.ForEach(episode => entries.Add(new M3UEntry(entries.Count + 1, $"{item.name} {episode}", item.cmd, item.screenshot_uri, size, null, episode.ToString(), item.description, 0, UrlTypeEnum.Series)));
                        }
                        read += page.data.Count;
                        if (read >= page.total_items)
                            break;
                    }
                }, token);
            }
            catch
            {
                entries = null;
            }
            return new PortalItem(null, entries, null, null, PortalType.Mac, null);
        }

        private static string Login(string address, string mac)
        {
            string token = Call<Session>(address, mac, null, "type=stb&action=handshake&token=")?.token;
            string sn = TokenHasher.ComputeMd5Truncated(mac);
            string profile = $"type=stb&action=get_profile&hd=1&stb_type=MAG250&sn={sn}&device_id={TokenHasher.ComputeSha256(sn)}&device_id2={TokenHasher.ComputeSha256Checked(mac)}" +
                $"&signature={TokenHasher.ComputeSha256Pair(sn, mac)}&hw_version_2={TokenHasher.ComputeSha1Truncated(mac)}&random={TokenHasher.RandomString(40, "0123456789abcdef")}";
            if (token.IsNullOrEmpty() || Call<object>(address, mac, token, profile) == null)
                throw new UnauthorizedAccessException(mac);
            return token;
        }

        private static T Call<T>(string address, string mac, string token, string query)
        {
            string api = address.TrimFast().TrimEnd('/');
            if (api.EndsWith("/c"))
                api = api.Substring(0, api.Length - 2);

            using (var client = new HttpWebClient())
            {
                client.UserAgent = UserAgent;
                client.Referer = address;
                client.Accept = HttpHeaders.allaccept;
                client.HttpProxy = GetHttpProxy();
                client.Headers["Cookie"] = $"mac={Uri.EscapeDataString(mac)}; stb_lang=en; timezone=UTC";
                if (token.Any())
                    client.Headers["Authorization"] = "Bearer " + token;
                return JsonSerializer.DeserializeObject<Reply<T>>(client.GetString($"{api}/server/load.php?{query}&JsHttpRequest=1-xml")).js;
            }
        }
    }
}
