namespace torvizo_player.M3U.Models
{
    public sealed class MagUserInfo
    {
        public string username;
        public string password;
        public string status;
        public string exp_date;
        public string active_cons;
        public string max_connections;
    }

    public sealed class MagPlayerApi
    {
        public MagUserInfo user_info;
    }

    public sealed class MagEpgItem
    {
        public string name;
        public string descr;
        public long start_timestamp;
        public long stop_timestamp;
    }

    public sealed class MagCategory
    {
        public string id;
        public string title;
    }

    public static class MagExtensions
    {
        /// <summary>
        /// Logs in to a MAG portal with the MAC and reads the account's info.
        /// </summary>
        public static MagPlayerApi GetMagPlayerApi(this string mac, string baseAddress) => PortalClient2.LoadAccountInfo(baseAddress, mac);
    }
}
