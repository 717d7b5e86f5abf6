using System;
using System.IO;
using Newtonsoft.Json;

namespace torvizo_player.MainWindow
{
    /// <summary>
    /// The program's settings, read from settings.json beside the program.
    /// </summary>
    public sealed class ConfigMng
    {
        private static readonly Lazy<ConfigMng> instance = new Lazy<ConfigMng>(() =>
            JsonConvert.DeserializeObject<ConfigMng>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json"))));

        public static ConfigMng Instance => instance.Value;

        public string HeaderFields { get; set; }
        public string Referrer { get; set; }
        public string PlayerUserAgent { get; set; }
        public int NetworkTimeout { get; set; }
        public string HttpProxy { get; set; }
        public int RepeatMode { get; set; }
        public string Pin { get; set; }
        public double LogoSize { get; set; }
    }
}
