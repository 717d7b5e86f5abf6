using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace torvizo_player.M3U
{
    /// <summary>
    /// Reads an M3U playlist: #EXTINF lines (duration, attributes, the name after the comma), each followed by its URL line.
    /// </summary>
    public sealed class Parser
    {
        private static readonly Regex attribute = new Regex("([\\w-]+)=\"([^\"]*)\"", RegexOptions.Compiled);

        public List<M3UEntry> Parse(Stream stream)
        {
            var entries = new List<M3UEntry>();
            Dictionary<string, string> attributes = null;
            string title = null;
            double duration = -1;
            string line;

            using (var reader = new StreamReader(stream))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();

                    if (line.StartsWith("#EXTINF:"))
                    {
                        int comma = line.IndexOf(',', line.LastIndexOf('"') + 1);
                        string info = comma == -1 ? line.Substring(8) : line.Substring(8, comma - 8);

                        double.TryParse(info.Split(' ')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out duration);
                        title = comma == -1 ? "" : line.Substring(comma + 1).Trim();
                        attributes = new Dictionary<string, string>();

                        foreach (Match match in attribute.Matches(info))
                            attributes[match.Groups[1].Value] = match.Groups[2].Value;
                    }
                    else if (line.Length > 0 && line[0] != '#')
                    {
                        attributes ??= new Dictionary<string, string>();
                        attributes.TryGetValue("tvg-logo", out string logo);
                        attributes.TryGetValue("tvg-id", out string id);
                        attributes.TryGetValue("group-title", out string group);

                        entries.Add(new M3UEntry(entries.Count + 1, string.IsNullOrEmpty(title) ? line : title, line, logo, duration, null, id, null, 0, UrlTypeEnum.Live) { Group = group });
                        attributes = null;
                        title = null;
                        duration = -1;
                    }
                }
            }

            return entries;
        }
    }
}
