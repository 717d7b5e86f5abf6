using System.Collections;
using torvizo_player.M3U.Models;

namespace torvizo_player.M3U
{
    /// <summary>
    /// What a portal gives: the categories after a login (Items holds the live ones), or the entries of a listing.
    /// </summary>
    public sealed class PortalItem
    {
        public PortalItem(string name, IList items, IList vodCategories, IList seriesCategories, PortalType type, MagUserInfo userInfo)
        {
            Name = name;
            Items = items;
            VodCategories = vodCategories;
            SeriesCategories = seriesCategories;
            Type = type;
            UserInfo = userInfo;
        }

        public string Name { get; }
        public IList Items { get; }
        public IList VodCategories { get; }
        public IList SeriesCategories { get; }
        public PortalType Type { get; }
        public MagUserInfo UserInfo { get; }
    }
}
