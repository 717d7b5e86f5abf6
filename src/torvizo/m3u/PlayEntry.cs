using System;
using System.Collections.Generic;
using System.Linq;
using torvizo_player.M3U.Models;

namespace torvizo_player.M3U
{
    public sealed class PlayEntry
    {
        public PlayEntry(string link, List<MagEpgItem> epg)
        {
            Link = link;
            Epg = epg;
        }

        public string Link { get; }
        public List<MagEpgItem> Epg { get; }

        public MagEpgItem EpgFirstOrDefault(Func<MagEpgItem, bool> predicate) => Epg?.FirstOrDefault(predicate);
    }
}
