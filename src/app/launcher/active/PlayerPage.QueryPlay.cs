/*
 * Starts playback of a playlist entry in the embedded mpv player and fills the on-screen title,
 * logo and programme guide for it. The first call also configures the player once: event handlers,
 * headers, referrer, user agent, timeout and proxy. Each call then resets the previous entry's
 * state and works out a playable URL, which may need portal requests with one session refresh and
 * retry. Only then does it load the media, apply the UI's volume, picture and repeat settings, and
 * fetch the logo and EPG. Network calls share one CancellationTokenSource per call, and errors
 * become a logged, shortened notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using libmpv.Extensions;
using torvizo_player.Helpers;
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using ConfigMng = torvizo_player.MainWindow.ConfigMng;
using Log = torvizo_player.MainWindow.Log;

namespace Playback
{
    public sealed partial class PlayerPage
    {
        /// <summary>
        /// Async void, so callers cannot await it; exceptions raised inside the try block are
        /// turned into a notification here.
        /// </summary>
        private async void QueryPlay(M3UEntry m3UEntry)
        {
            // Returns at once while a connection is in progress, so overlapping calls do not start
            // a second load.
            if (IsConnecting())
            {
                return;
            }
            
            IsBuffering = false;
            
            // Loading is switched on here and switched off only in the finally block at the end of
            // the try that begins further down.
            SetIsLoading(true);

            ChannelButton.IsEnabled = false;

            // Player setup runs once: the configured flag is set at the end of this block. Later
            // calls therefore do not subscribe the media event handlers a second time.
            if (IsPlayerConfigured() == false)
            {
                TopPanelMpvPlayer.MediaPaused += OnMediaPauseChange;
                TopPanelMpvPlayer.MediaResumed += OnMediaResumed;
                TopPanelMpvPlayer.MediaLoaded += OnMediaLoaded;
                TopPanelMpvPlayer.MediaError += OnMediaEvent;
                TopPanelMpvPlayer.MediaFinished += OnMediaEvent;
                
                // Leading and trailing commas and spaces are trimmed. An empty result leaves the
                // player's header fields unchanged.
                string playerHeaderFields = ConfigMng.Instance.HeaderFields.TrimFast(',', ' ');
                
                if (playerHeaderFields.Any())
                {
                    TopPanelMpvPlayer.HeaderFields = playerHeaderFields;
                }
                
                string playerReferrer = ConfigMng.Instance.Referrer.TrimFast();
                
                if (playerReferrer.Any())
                {
                    TopPanelMpvPlayer.Referrer = playerReferrer;
                }

                string userAgent;

                // The portal's user agent wins only when it is enabled and non-empty. Otherwise
                // the configured one is used.
                if(UsePortalUserAgent && PlayerUserAgent.Any())
                {
                    userAgent = PlayerUserAgent;
                }
                else
                {
                    userAgent = ConfigMng.Instance.PlayerUserAgent.TrimFast();
                
                    // When no user agent is configured, a fixed default is used and written back
                    // to the config, so later runs read it from there.
                    if (userAgent.IsNullOrEmpty())
                    {
                        userAgent = "VLC/3.0.6 (Linux; Android 4.2.2)";
                        ConfigMng.Instance.PlayerUserAgent = userAgent;
                    }
                }
                
                TopPanelMpvPlayer.UserAgent = userAgent;

                TopPanelMpvPlayer.NetworkTimeout = ConfigMng.Instance.NetworkTimeout;

                string playerHttpProxy = ConfigMng.Instance.HttpProxy.TrimFast();
                
                // The proxy is applied only when the trimmed value passes the IsHttp check. Any
                // other value leaves the player's proxy untouched.
                if (playerHttpProxy.IsHttp())
                {
                    TopPanelMpvPlayer.HttpProxy = playerHttpProxy;
                }
                
                SetIsPlayerConfigured(true);
            }

            // Clears the previous entry's logo in every logo control, so nothing stale stays
            // visible if the new entry has no logo or logos are hidden.
            PlayerLogo.Visibility = Visibility.Collapsed;
            DefaultLogoChannelButton.LogoImage.Visibility = Visibility.Collapsed;
            PlayerLogo.Source = null;
            DefaultLogoChannelButton.LogoImage.Source = null;
            LogoChannelButton.LogoChannelView.Source = null;
            LogoChannelButton.LogoChannelView.Visibility = Visibility.Collapsed;

            // Repeat mode and the current entry are reset before the old entry is closed. Both are
            // set again further down, but only if the new entry has a URL and resolves to a
            // playable link.
            SetIptvRepeatMode(IptvRepeat.None);
            
            SetCurrentM3UEntry(null);
            
            CloseEntry_Click(null, new RoutedEventArgs());

            // The button progress timer is stopped while switching entries.
            if (ButtonProgressTimer != null && ButtonProgressTimer.IsEnabled)
            {
                ButtonProgressTimer.Stop();
            }

            // When something is still playing, the progress timer is started and the code waits
            // 100 ms before going on. Otherwise the EPG notification is cleared.
            if (TopPanelMpvPlayer.IsPlaying)
            {
                StartProgressTimer();

                await Task.Delay(100);
            }

            else
            {
                EpgNotification = null;
            }

            // Sets two player properties before loading. Any failure here is ignored so it cannot
            // block playback.
            try
            {
                TopPanelMpvPlayer.Api.SetPropertyString(StringTable.Lookup(-383512867), StringTable.Lookup(-383512873));
                
                TopPanelMpvPlayer.Api.SetPropertyString(StringTable.Lookup(-383512894), StringTable.Lookup(-383512873));
            }
            catch
            {
            }
            
            try
            {
                // A null entry or an empty URL skips all loading. The current entry stays null and
                // only the finally block runs.
                if (m3UEntry != null && m3UEntry.Url.Any())
                {
                    SetCurrentM3UEntry(m3UEntry);

                    // Any token source left from an earlier call is disposed before a fresh one is
                    // made for this load's network requests.
                    if (CancellationTokenSrc != null)
                    {
                        CancellationTokenSrc.Dispose();
                        CancellationTokenSrc = null;
                    }

                    CancellationTokenSrc = new CancellationTokenSource();

                    PlayEntry playEntry = null;
                    
                    string playUrl = null;
                    
                    // Non-Mac portals need no lookup request. UserPass portals build the stream
                    // URL through PortalClient, except for clipboard entries, which play their
                    // trimmed URL as is.
                    if (GetPortalType() != PortalType.Mac)
                    {
                        if (GetPortalType() == PortalType.UserPass && m3UEntry.UrlType != UrlTypeEnum.Clipboard)
                        {
                            // For live entries a looked-up value is passed as the last argument;
                            // for other types the entry Id is passed.
                            playUrl = PortalClient.BuildStreamUrl(m3UEntry.Url, m3UEntry.UrlType, m3UEntry.StreamType,
                                m3UEntry.UrlType == UrlTypeEnum.Live ? StringTable.Lookup(-383512900) : m3UEntry.Id);
                        }
                        
                        else
                        {
                            playUrl = m3UEntry.Url.TrimFast();
                        }
                    }
                    
                    else
                    {
                        // For Mac portals, live entries need a temporary link when the entry says
                        // so or when the URL contains one of the listed markers.
                        if (m3UEntry.UrlType == UrlTypeEnum.Live)
                        {
                            bool useTmpLink = m3UEntry.UseHttpTmpLink != 0;

                            if (useTmpLink == false)
                            {
                                useTmpLink = m3UEntry.Url.IndexOfAnyArray(new []
                                {
                                    "tmp-link", "token-link", "tmp/ch"
                                }) != -1;
                            }
                            
                            if (useTmpLink)
                            {
                                // The first link request uses the current session.
                                playEntry = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Live, m3UEntry.Url, StringTable.Lookup(-383511243),
                                    m3UEntry.Id, CancellationTokenSrc.Token).ConfigureAwait(true);

                                if (playEntry != null)
                                {
                                    playUrl = playEntry.Link;
                                }

                                else
                                {
                                    // On a null result the token source is replaced, the session
                                    // is refreshed and the request is tried once more. If that
                                    // also fails, GetPlayUrl on the raw URL is the fallback.
                                    if (CancellationTokenSrc != null)
                                    {
                                        CancellationTokenSrc.Dispose();
                                        CancellationTokenSrc = null;
                                    }
                                       
                                    CancellationTokenSrc = new CancellationTokenSource();
                                       
                                    await PortalClient2.RefreshSessionAsync(CancellationTokenSrc.Token).ConfigureAwait(true);
                                       
                                    playEntry = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Live, m3UEntry.Url, StringTable.Lookup(-383511243), m3UEntry.Id,
                                        CancellationTokenSrc.Token).ConfigureAwait(true);
                                       
                                    playUrl = playEntry != null ? playEntry.Link : GetPlayUrl(m3UEntry.Url);
                                }
                            }
                               
                            else
                            {
                                // Live entries without a temporary link play the URL from
                                // GetPlayUrl directly. A short EPG is also requested, and a
                                // PlayEntry is built only when that EPG has items, purely to carry
                                // it to the EPG step below.
                                playUrl = GetPlayUrl(m3UEntry.Url);
                                   
                                List<MagEpgItem> magEpgList = await PortalClient2.GetShortEpgInfoAsync(m3UEntry.Id, CancellationTokenSrc.Token).ConfigureAwait(true);

                                if (magEpgList != null && magEpgList.Count > 0)
                                {
                                    playEntry = new PlayEntry(playUrl, magEpgList);
                                }
                            }
                        }
                        
                        else if (m3UEntry.UrlType == UrlTypeEnum.Vod && m3UEntry.Url.IsHttp() == false)
                        {
                            playEntry = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Vod, m3UEntry.Url, StringTable.Lookup(-383511243),
                                m3UEntry.Id, CancellationTokenSrc.Token).ConfigureAwait(true);

                            if (playEntry != null)
                            {
                                playUrl = playEntry.Link;
                            }
                            
                            else
                            {
                                await PortalClient2.RefreshSessionAsync(CancellationTokenSrc.Token).ConfigureAwait(true);
                                
                                playEntry = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Vod, m3UEntry.Url, StringTable.Lookup(-383511243),
                                    m3UEntry.Id, CancellationTokenSrc.Token).ConfigureAwait(true);
                                
                                if (playEntry != null)
                                {
                                    playUrl = playEntry.Link;
                                }
                            }
                        }
                        
                        else if (m3UEntry.UrlType == UrlTypeEnum.Series && m3UEntry.Url.IsHttp() == false)
                        {
                            playEntry = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Series, m3UEntry.Url, m3UEntry.Id,
                                m3UEntry.Id, CancellationTokenSrc.Token).ConfigureAwait(true);

                            if (playEntry != null)
                            {
                                playUrl = playEntry.Link;
                            }
                            
                            else
                            {
                                await PortalClient2.RefreshSessionAsync(CancellationTokenSrc.Token).ConfigureAwait(true);
                                
                                playEntry = await PortalClient2.GetLinkPlayUrlAsync(UrlTypeEnum.Series, m3UEntry.Url, m3UEntry.Id,
                                    m3UEntry.Id, CancellationTokenSrc.Token).ConfigureAwait(true);

                                if (playEntry != null)
                                {
                                    playUrl = playEntry.Link;
                                }
                            }
                        }

                        else
                        {
                            // Any other Mac entry, including HTTP VOD or series URLs, goes through
                            // GetPlayUrl.
                            playUrl = GetPlayUrl(m3UEntry.Url);
                        }
                    }

                    // The old EPG text and list are cleared before new data is filled in. This
                    // happens even when no playable URL was found.
                    EpgDescription = null;

                    if (EpgListItems != null && EpgListItems.Count > 0)
                    {
                        EpgListItems.Clear();
                    }

                    // With no resolved URL, nothing is loaded and no message is set.
                    if (playUrl.IsNullOrEmpty() == false)
                    {
                        if (PlayPause.IsEnabled == false)
                        {
                            PlayPause.IsEnabled = true;
                        }

                        // The current UI values are pushed to the player before loading, so the
                        // new media starts with them. The casts drop any fraction: a slider at
                        // 12.7 gives 12.
                        TopPanelMpvPlayer.Volume = (int)VolumePlayer;
                        TopPanelMpvPlayer.Contrast = (long)ContrastSlider.Value;
                        TopPanelMpvPlayer.Brightness = (long)BrightnessSlider.Value;
                        TopPanelMpvPlayer.Saturation = (long)SaturationSlider.Value;
                        TopPanelMpvPlayer.Hue = (long)HueSlider.Value;

                        try
                        {
                            int repeatMode = ConfigMng.Instance.RepeatMode;

                            // RepeatMode 0 maps to None and 1 to RepeatList. Any other value, such
                            // as 2 or -1, maps to RepeatOne.
                            switch (repeatMode)
                            {
                                case 0:
                                    SetIptvRepeatMode(IptvRepeat.None);
                                    IconState.Data = GetResource<Geometry>("repeat_white");
                                    break;
                                case 1:
                                    SetIptvRepeatMode(IptvRepeat.RepeatList);
                                    IconState.Data = GetResource<Geometry>("repeat_list_white");
                                    break;
                                default:
                                    SetIptvRepeatMode(IptvRepeat.RepeatOne);
                                    IconState.Data = GetResource<Geometry>("repeat_one_white");
                                    break;
                            }
                        }
                        catch
                        {
                        }
                        
                        // Resume follows Load so the new media plays even if the player was paused
                        // before.
                        TopPanelMpvPlayer.Load(playUrl, m3UEntry.Title, true);

                        TopPanelMpvPlayer.Resume();

                        PlayerTitle.Text = m3UEntry.Title;

                        NotificationMessage = StringTable.Lookup(-383515612);

                        MediaLoadedVisibility = Visibility.Visible;
                        
                        ToggleIsPlaying = true;

                        // Buffering is shown from here on; the catch block clears it if anything
                        // below fails.
                        IsBuffering = true;
                            
                        if (IsShowImageLogo())
                        {
                            PlayerLogo.Visibility = Visibility.Visible;
                            
                            // The logo is fetched with the portal user agent and this call's
                            // token. The one bitmap is then shared by all three logo controls.
                            PlayerLogo.Source = await ImageHelper.GetImageBitmapSourceAsync(m3UEntry.LogoUrl, PlayerUserAgent,
                                CancellationTokenSrc.Token).ConfigureAwait(true);
                            
                            DefaultLogoChannelButton.LogoImage.Source = PlayerLogo.Source;
                            DefaultLogoChannelButton.LogoImage.Visibility = Visibility.Visible;

                            LogoChannelButton.LogoChannelView.Source = PlayerLogo.Source;
                            LogoChannelButton.LogoChannelView.Visibility = Visibility.Visible;
                        }

                        if (m3UEntry.UrlType == UrlTypeEnum.Live)
                        {
                            if (playEntry != null && playEntry.Epg != null && playEntry.Epg.Count > 0)
                            {
                                // Picks the programme running now: it must have started, and
                                // either not yet ended or have a stop time of 0. Example: at 1000,
                                // an item from 900 to 1000 is skipped and one from 1000 to 1100 is
                                // chosen. If none match, the first item is used.
                                long unixTimestamp = StringExtensions.CurrentUnixTimestamp();
                                
                                EpgDescription = playEntry.EpgFirstOrDefault(e => e.start_timestamp <= unixTimestamp &&
                                    (e.stop_timestamp > unixTimestamp || e.stop_timestamp == 0));

                                if (EpgDescription == null)
                                {
                                    EpgDescription = playEntry.Epg[0];
                                }

                                EpgListItems = new ObservableCollection<MagEpgItem>(playEntry.Epg);
                            }
                            
                            else if (GetPortalType() == PortalType.UserPass)
                            {
                                XtreamEpgListings xtreamEpgListings = await PortalClient.LoadEpgOrEmptyAsync(m3UEntry.Url, CancellationTokenSrc.Token).ConfigureAwait(true);
                                
                                if (xtreamEpgListings != null)
                                {
                                    EpgListItems = new ObservableCollection<MagEpgItem>();
                                    
                                    xtreamEpgListings.epg_listings.ForEachEnumerable(AddXtreamEpgToList, CancellationTokenSrc.Token);

                                    if (EpgListItems != null && EpgListItems.Count > 0)
                                    {
                                        EpgDescription = EpgListItems[0];
                                    }
                                }
                            }
                        }
                        
                        else if (m3UEntry.UrlType != UrlTypeEnum.Clipboard && m3UEntry.Id.Any())
                        {
                            EpgDescription = new MagEpgItem{name = m3UEntry.Title, descr = m3UEntry.Description};
                            EpgListItems = new ObservableCollection<MagEpgItem>(new []{EpgDescription});
                        }
                    }
                    
                    // Once this load completes, its token source is released; the next call
                    // creates its own.
                    if (CancellationTokenSrc != null)
                    {
                        CancellationTokenSrc.Dispose();
                        CancellationTokenSrc = null;
                    }
                }
            }
            catch (Exception e)
            {
                // On any failure inside the try, playback stops, buffering is cleared and the full
                // message is logged before it is changed for display.
                TopPanelMpvPlayer.Stop();
                
                IsBuffering = false;
                
                string errorMessage = e.Message.TrimFast();
                
                Log.Error(StringTable.Lookup(-383512763) + errorMessage);

                // For messages longer than 70 characters, the first space within the first 70 is
                // replaced by looked-up text. The message is not cut. Example: a 90-character
                // message whose first space is at index 7 becomes characters 0–6, then the
                // looked-up text, then everything from index 8. With no space in the first 70
                // characters, the message is shown unchanged.
                if (errorMessage.Length > 70)
                {
                    string truncatedMessage = errorMessage.UnsafeSubstring(0, 70);
                    
                    int spaceIndex = truncatedMessage.IndexOf(' ');

                    if (spaceIndex != -1)
                    {
                        errorMessage = errorMessage.UnsafeSubstring(0, spaceIndex) + StringTable.Lookup(-383514691) +
                                       errorMessage.UnsafeSubstring(spaceIndex + 1, errorMessage.Length - (spaceIndex + 1));
                    }
                }

                NotificationMessage = errorMessage;
            }
            finally
            {
                // Runs on success, on failure and on the skipped null-entry path, so the loading
                // state is always cleared once the try block is entered.
                SetIsLoading(false);
            }
        }

        /// <summary>
        /// Async void wrapper that lets callers on any thread run RefreshView through the
        /// dispatcher without awaiting it.
        /// </summary>
        private async void RefreshViewOnUi()
        {
            await DispatcherHelper.RunAsyncOnUI(RefreshView);
        }
    }
}
