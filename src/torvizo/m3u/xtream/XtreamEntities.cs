using System.Collections.Generic;
using torvizo_player.M3U.Models;

namespace torvizo_player.M3U.Xtream.Entities
{
    public class XtreamPlayerApi
    {
        public MagUserInfo user_info;
        public XtreamServerInfo server_info;
    }

    public sealed class XtreamPanel : XtreamPlayerApi
    {
    }

    public sealed class XtreamServerInfo
    {
        public string url;
        public string port;
    }

    public sealed class XtreamCategory
    {
        public string category_id;
        public string category_name;
    }

    public sealed class XtreamChannels
    {
        public int stream_id;
        public string name;
        public string stream_icon;
        public string epg_channel_id;
        public string container_extension;
    }

    public sealed class XtreamSeries
    {
        public int series_id;
        public string name;
        public string cover;
        public string plot;
    }

    public sealed class XtreamSeriesInfo
    {
        public Dictionary<string, List<XtreamEpisode>> episodes;
    }

    public sealed class XtreamEpisode
    {
        public string id;
        public string title;
        public string container_extension;
        public XtreamEpisodeInfo info;
    }

    public sealed class XtreamEpisodeInfo
    {
        public string movie_image;
        public string plot;
    }

    public sealed class XtreamEpgListings
    {
        public List<XtreamEpg> epg_listings;
    }

    public sealed class XtreamEpg
    {
        public string title;
        public string description;
        public long start_timestamp;
        public long stop_timestamp;
    }
}
