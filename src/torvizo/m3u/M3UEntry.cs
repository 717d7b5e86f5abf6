namespace torvizo_player.M3U
{
    public enum UrlTypeEnum
    {
        Live,
        Vod,
        Series,
        Clipboard
    }

    public enum PortalType
    {
        M3U,
        Mac,
        UserPass
    }

    public sealed class M3UEntry
    {
        public M3UEntry(int index, string title, string url, string logoUrl, double duration, string streamType, string id, string description, int useHttpTmpLink, UrlTypeEnum urlType)
        {
            Index = index;
            Title = title;
            Url = url;
            LogoUrl = logoUrl;
            Duration = duration;
            StreamType = streamType;
            Id = id;
            Description = description;
            UseHttpTmpLink = useHttpTmpLink;
            UrlType = urlType;
        }

        public int Index { get; }
        public string Title { get; }
        public string Url { get; }
        public string LogoUrl { get; }
        public double Duration { get; }
        public string StreamType { get; }
        public string Id { get; }
        public string Description { get; }
        public int UseHttpTmpLink { get; }
        public UrlTypeEnum UrlType { get; }
        public string Group { get; set; }
    }
}
