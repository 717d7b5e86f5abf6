// A plain stand-in for the mpv player control (libmpv), not a player: it decodes and renders nothing. It keeps what the
// page sets (options, picture, volume, the loaded URL, the audio track) and raises the events that the page listens to;
// MediaFinished, the end of a stream, never comes, as nothing plays.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace libmpv.Player
{
    public sealed class MpvErrorEventArgs : EventArgs
    {
        public MpvErrorEventArgs(string text) => Text = text;

        public string Text { get; }
    }

    public sealed class MpvApi
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public void SetPropertyString(string name, string value) => Properties[name] = value;
    }

    public sealed class MpvPlayer : Border
    {
        public MpvPlayer() => Background = Brushes.Black;

        public event EventHandler MediaLoaded;
        public event EventHandler MediaPaused;
        public event EventHandler MediaResumed;
        public event EventHandler MediaFinished;
        public event EventHandler<MpvErrorEventArgs> MediaError;

        public MpvApi Api { get; } = new MpvApi();
        public string HeaderFields { get; set; }
        public string Referrer { get; set; }
        public string UserAgent { get; set; }
        public int NetworkTimeout { get; set; }
        public string HttpProxy { get; set; }
        public int Volume { get; set; }
        public long Contrast { get; set; }
        public long Brightness { get; set; }
        public long Saturation { get; set; }
        public long Hue { get; set; }
        public string AudioTrack { get; set; }
        public List<string> AudioTracks { get; } = new List<string>();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Takes a stream: an address that is no absolute URI raises MediaError, any other raises MediaLoaded with one audio track,
        /// both after the call returns, as a player does.
        /// </summary>
        public void Load(string url, string title, bool play)
        {
            Url = url;
            Title = title;
            AudioTracks.Clear();

            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                IsPlaying = false;
                Dispatcher.BeginInvoke(new Action(() => MediaError?.Invoke(this, new MpvErrorEventArgs("Failed to open " + url))));
                return;
            }

            AudioTracks.Add("1");
            AudioTrack = "1";
            IsPlaying = play;
            Dispatcher.BeginInvoke(new Action(() => MediaLoaded?.Invoke(this, EventArgs.Empty)));
        }

        public void Resume()
        {
            IsPlaying = Url != null;
            MediaResumed?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            IsPlaying = false;
            MediaPaused?.Invoke(this, EventArgs.Empty);
        }

        public void Stop() => IsPlaying = false;
    }
}
