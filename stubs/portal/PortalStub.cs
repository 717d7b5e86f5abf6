// A stand-in for the Xtream Codes and MAG/Stalker portals that the player connects to, not a real portal server.
// It serves the catalogue in catalogue.json on 127.0.0.1 and does a portal's work on it: checks the user and password,
// the MAC and the session token, filters by category, pages lists, makes play links, and forgets its tokens when restarted.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

public sealed record Category(string category_id, string category_name);
public sealed record Channel(int stream_id, string name, string category_id, string stream_icon, string epg_channel_id, bool tmp_link);
public sealed record Vod(int stream_id, string name, string category_id, string container_extension, string stream_icon, string plot);
public sealed record Episode(string id, string title, string container_extension, string plot);
public sealed record Series(int series_id, string name, string category_id, string cover, string plot, Dictionary<string, List<Episode>> seasons);
public sealed record Programme(int stream_id, string title, string description, int start_minutes, int length_minutes);
public sealed record Catalogue(string username, string password, string mac, string exp_date, List<Category> live_categories, List<Category> vod_categories,
    List<Category> series_categories, List<Channel> live, List<Vod> vod, List<Series> series, List<Programme> epg);

public sealed class PortalStub : IDisposable
{
    private const int PageSize = 2;
    private static readonly Catalogue data = JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));
    private readonly HttpListener listener = new HttpListener();
    private readonly HashSet<string> tokens = new HashSet<string>();

    public PortalStub(int port)
    {
        Address = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string Address { get; }

    public static void Main(string[] args)
    {
        using var stub = new PortalStub(args.Length > 0 ? int.Parse(args[0]) : 8080);
        Console.WriteLine($"Portal stand-in on {stub.Address}: Xtream user {data.username}, password {data.password}; MAG portal {stub.Address}/c/, MAC {data.mac}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => listener.Close();

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        var query = HttpUtility.ParseQueryString(request.Url.Query);
        if (request.HttpMethod == "POST")
            query.Add(HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()));
        if (path.StartsWith("/username="))
            query.Add(HttpUtility.ParseQueryString(path.Substring(1)));

        (int status, string body) = path.EndsWith("/server/load.php") ? Stalker(query, request.Headers["Cookie"], request.Headers["Authorization"])
            : query["username"] != data.username || query["password"] != data.password ? (200, Json(new { user_info = new { auth = 0 } }))
            : path == "/get.php" ? (200, Playlist())
            : Xtream(query);

        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = body.StartsWith("#EXTM3U") ? "audio/x-mpegurl" : "application/json";
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private static string Json(object value) => JsonSerializer.Serialize(value);

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    private static bool InCategory(string category, string wanted) => wanted == null || wanted == "*" || category == wanted;

    private static IEnumerable<(Programme p, long start, long stop)> Epg(string streamId)
    {
        long hour = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 3600 * 3600;
        return data.epg.Where(p => p.stream_id.ToString() == streamId)
            .Select(p => (p, hour + p.start_minutes * 60L, hour + (p.start_minutes + p.length_minutes) * 60L));
    }

    private string Playlist()
    {
        var m3u = new StringBuilder("#EXTM3U\n");
        foreach (Channel c in data.live)
        {
            string group = data.live_categories.First(g => g.category_id == c.category_id).category_name;
            m3u.Append($"#EXTINF:-1 tvg-id=\"{c.epg_channel_id}\" tvg-logo=\"{c.stream_icon}\" group-title=\"{group}\",{c.name}\n");
            m3u.Append($"{Address}/live/{data.username}/{data.password}/{c.stream_id}.ts\n");
        }
        return m3u.ToString();
    }

    private (int, string) Xtream(System.Collections.Specialized.NameValueCollection query)
    {
        string category = query["category_id"];
        Series series = data.series.FirstOrDefault(s => s.series_id.ToString() == query["series_id"]);
        object reply = query["action"] switch
        {
            null => new
            {
                user_info = new { data.username, data.password, status = "Active", auth = 1, data.exp_date, active_cons = "0", max_connections = "1" },
                server_info = new { url = "127.0.0.1", port = new Uri(Address).Port.ToString() }
            },
            "get_live_categories" => data.live_categories,
            "get_vod_categories" => data.vod_categories,
            "get_series_categories" => data.series_categories,
            "get_live_streams" => data.live.Where(c => InCategory(c.category_id, category)),
            "get_vod_streams" => data.vod.Where(v => InCategory(v.category_id, category)),
            "get_series" => data.series.Where(s => InCategory(s.category_id, category)),
            "get_series_info" when series != null => new
            {
                episodes = series.seasons.ToDictionary(s => s.Key, s => s.Value.Select(e => new { e.id, e.title, e.container_extension, info = new { movie_image = series.cover, e.plot } }))
            },
            "get_simple_data_table" => new
            {
                epg_listings = Epg(query["stream_id"]).Select(e => new { title = Base64(e.p.title), description = Base64(e.p.description), start_timestamp = e.start, stop_timestamp = e.stop })
            },
            _ => null
        };
        return reply == null ? (404, Json(new { error = "unknown action" })) : (200, Json(reply));
    }

    private (int, string) Stalker(System.Collections.Specialized.NameValueCollection query, string cookie, string authorization)
    {
        string mac = cookie?.Split(';').Select(c => c.Trim()).Where(c => c.StartsWith("mac=")).Select(c => Uri.UnescapeDataString(c.Substring(4))).FirstOrDefault();
        string token = authorization?.StartsWith("Bearer ") == true ? authorization.Substring(7) : null;
        const string refused = "Authorization failed.";
        if (mac != data.mac)
            return (401, refused);
        if (query["action"] == "handshake")
        {
            token = Guid.NewGuid().ToString("N");
            lock (tokens)
                tokens.Add(token);
            return (200, Json(new { js = new { token } }));
        }
        lock (tokens)
            if (token == null || !tokens.Contains(token))
                return (401, refused);

        object reply = (query["type"], query["action"]) switch
        {
            ("stb", "get_profile") when query["sn"] != null && query["device_id"] != null && query["signature"] != null => new { id = 1, status = 0, sn = query["sn"] },
            ("itv", "get_genres") => Titles(data.live_categories),
            ("vod", "get_categories") => Titles(data.vod_categories),
            ("series", "get_categories") => Titles(data.series_categories),
            (string type, "get_ordered_list") => Page(List(type, query), int.Parse(query["p"] ?? "1")),
            (string type, "create_link") => new { cmd = Link(type, query["cmd"], query["series"], token) },
            ("itv", "get_short_epg") => Epg(query["ch_id"]).Select(e => new { name = e.p.title, descr = e.p.description, start_timestamp = e.start, stop_timestamp = e.stop }),
            ("account_info", "get_main_info") => new { mac, end_date = DateTimeOffset.FromUnixTimeSeconds(long.Parse(data.exp_date)).ToString("yyyy-MM-dd") },
            _ => null
        };
        return reply == null ? (404, Json(new { js = (object)null })) : (200, Json(new { js = reply }));
    }

    private static object Titles(List<Category> categories) => categories.Select(c => new { id = c.category_id, title = c.category_name });

    private static object Page(List<object> items, int page) =>
        new { total_items = items.Count, max_page_items = PageSize, data = items.Skip((page - 1) * PageSize).Take(PageSize) };

    private List<object> List(string type, System.Collections.Specialized.NameValueCollection query)
    {
        string category = query["genre"] ?? query["category"];
        string movie = query["movie_id"];
        if (type == "itv")
            return data.live.Where(c => InCategory(c.category_id, category)).Select(c => (object)new
            {
                id = c.stream_id.ToString(), c.name, logo = c.stream_icon, use_http_tmp_link = c.tmp_link ? 1 : 0,
                cmd = c.tmp_link ? $"ffmpeg http://localhost/ch/{c.stream_id}_" : $"ffmpeg {Address}/live/{c.stream_id}.ts"
            }).ToList();
        if (type == "vod")
            return data.vod.Where(v => InCategory(v.category_id, category)).Select(v => (object)new
            {
                id = v.stream_id.ToString(), v.name, cmd = $"/media/{v.stream_id}.{v.container_extension}", screenshot_uri = v.stream_icon, description = v.plot
            }).ToList();
        if (string.IsNullOrEmpty(movie))
            return data.series.Where(s => InCategory(s.category_id, category)).Select(s => (object)new
            {
                id = s.series_id.ToString(), s.name, cmd = "", screenshot_uri = s.cover, description = s.plot
            }).ToList();
        return data.series.Where(s => s.series_id.ToString() == movie).SelectMany(s => s.seasons.Select(season => new { s, season })).Select(x => new
        {
            id = $"{x.s.series_id}:{x.season.Key}", name = $"{x.s.name} S{x.season.Key}", cmd = $"/media/series/{x.s.series_id}/{x.season.Key}",
            screenshot_uri = x.s.cover, description = x.s.plot, series = Enumerable.Range(1, x.season.Value.Count)
        }).Where(x => string.IsNullOrEmpty(query["season_id"]) || x.id == query["season_id"]).Cast<object>().ToList();
    }

    private string Link(string type, string cmd, string episode, string token)
    {
        if (type == "itv")
        {
            Match id = Regex.Match(cmd ?? "", @"/(?:ch|live)/(\d+)");
            return id.Success && data.live.Any(c => c.stream_id.ToString() == id.Groups[1].Value) ? $"ffmpeg {Address}/play/live/{id.Groups[1].Value}.ts?token={token}" : "";
        }
        bool movie = data.vod.Any(v => cmd == $"/media/{v.stream_id}.{v.container_extension}");
        Match season = Regex.Match(cmd ?? "", @"^/media/series/(\d+)/(\w+)$");
        bool known = season.Success && data.series.Any(s => s.series_id.ToString() == season.Groups[1].Value && s.seasons.TryGetValue(season.Groups[2].Value, out var e)
            && int.TryParse(episode, out int n) && n >= 1 && n <= e.Count);
        return movie ? $"ffmpeg {Address}/play{cmd}?token={token}" : known ? $"ffmpeg {Address}/play{cmd}/{episode}.mkv?token={token}" : "";
    }
}
