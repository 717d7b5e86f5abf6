/*
 * Helper objects for a WPF player page. One loads on-demand entries from a portal for a category
 * and then starts loading live streams in the background. One builds quality menu items, one
 * reacts to player errors and to reload or retry requests, and one reads or downloads a playlist,
 * adds a channel entry and manages a wait dialog. They share the page's loadCancellation and
 * backgroundCancellation sources, and UI work goes through DispatcherHelper.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Player;
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.Helpers;
using torvizo_player.Pages.Other;

namespace Playback
{
    public sealed partial class PlayerPage : Page
    {
        private sealed partial class PortalLoadScope
        {
            /// <summary>
            /// Picks one of four loaders. A category name equal to the looked-up string selects the
            /// "all entries" call. UserPass portals use PortalClient, which gets null as the
            /// category in that case, and other portal types use PortalClient2. The result goes
            /// into context.Item for StartAsync.
            /// </summary>
            internal async Task LoadPortalAsync()
            {
                ProgramContext context = new ProgramContext();
                context.Context = this;
                if (this.categoryName == StringTable.Lookup(-383514121))
                {
                    if (this.page.GetPortalType() == PortalType.UserPass)
                    {
                        context.Item = await PortalClient.LoadVodEntriesAsync(null, this.page.loadCancellation.Token);
                    }
                    else
                    {
                        context.Item = await PortalClient2.LoadAllVodEntriesAsync(this.categoryName, this.page.loadCancellation.Token);
                    }
                }
                else
                {
                    if (this.page.GetPortalType() == PortalType.UserPass)
                    {
                        context.Item = await PortalClient.LoadVodEntriesAsync(this.categoryName, this.page.loadCancellation.Token);
                    }
                    else
                    {
                        context.Item = await PortalClient2.LoadVodEntriesAsync(this.categoryName, this.page.loadCancellation.Token);
                    }
                }
                // StartAsync runs on the UI thread at Send priority and is awaited, so the load
                // source below is only released after the loaded items have been handed to the UI.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(context.StartAsync, DispatcherPriority.Send);
                // When the foreground load finished without being cancelled, its source is
                // cancelled and dropped from the page. A source that was already cancelled is left
                // in place.
                if (this.page.loadCancellation != null && !this.page.loadCancellation.IsCancellationRequested)
                {
                    this.page.loadCancellation.Cancel();
                    this.page.loadCancellation = null;
                }
                // Live streams load with the background token only while live is enabled and that
                // source is still active. In every other case a remaining background source is
                // cancelled if needed and set to null. This includes a source that was already
                // cancelled while live is enabled.
                if (this.page.IsLiveEnabled() && this.page.backgroundCancellation != null && !this.page.backgroundCancellation.IsCancellationRequested)
                {
                    await this.page.LoadStreamsAsync(UrlTypeEnum.Live, this.page.backgroundCancellation.Token);
                }
                else if (this.page.backgroundCancellation != null)
                {
                    if (!this.page.backgroundCancellation.IsCancellationRequested)
                    {
                        this.page.backgroundCancellation.Cancel();
                    }
                    this.page.backgroundCancellation = null;
                }
            }
        }

        private sealed class OptionMenuHandler
        {
            public string SelectedValue;

            public PlayerPage Page;

            /// <summary>
            /// An empty key adds nothing. The key becomes the visible header, while the value is
            /// compared with SelectedValue to decide which item starts checked.
            /// </summary>
            internal void AddMenuItem(KeyValuePair<string, string> quality)
            {
                if (quality.Key.Any())
                {
                    MenuItem qualitySelector = new MenuItem
                    {
                        Header = quality.Key
                    };
                    if (this.SelectedValue == quality.Value)
                    {
                        qualitySelector.IsChecked = true;
                    }
                    qualitySelector.Click += this.Page.Quality_Click;
                    this.Page.QualityMenu.Items.Add(qualitySelector);
                }
            }
        }

        private sealed class PlayerEventHandlers
        {
            public PlayerPage Page;

            public MpvErrorEventArgs ErrorArgs;

            /// <summary>
            /// The error text is shown as the page notification and logged between two looked-up
            /// strings. The EPG "now" text is cleared before ResetAfterError runs.
            /// </summary>
            internal void OnPlayerError()
            {
                this.Page.NotificationMessage = this.ErrorArgs.Text;
                torvizo_player.MainWindow.Log.Error(StringTable.Lookup(-383514129) + this.ErrorArgs.Text + StringTable.Lookup(-383515051));
                this.Page.EpgNowText.Text = StringExtensions.Empty;
                this.Page.ResetAfterError();
            }

            /// <summary>
            /// The reload panel is disabled first, then the page's current M3U entry is played
            /// again through QueryPlay.
            /// </summary>
            internal void OnReloadRequested()
            {
                this.Page.ReloadPanel.IsEnabled = false;
                this.Page.QueryPlay(this.Page.GetCurrentM3UEntry());
                this.Page.NotificationMessage = StringTable.Lookup(-383514184);
            }

            /// <summary>
            /// The reload panel is disabled first, then ReloadMedia(true) is called.
            /// </summary>
            internal void OnRetryRequested()
            {
                this.Page.ReloadPanel.IsEnabled = false;
                this.Page.ReloadMedia(true);
                this.Page.NotificationMessage = StringTable.Lookup(-383514198);
            }
        }

        private sealed class ChannelAdder
        {
            public PleaseWait WaitDialog;

            public string ChannelName;

            public double Duration;

            public ChannelAddContext Context;

            /// <summary>
            /// Cancelling the shared load source stops the playlist read or download started by
            /// LoadEntriesAsync, which uses that source's token. The dialog reset is queued for the
            /// UI thread.
            /// </summary>
            internal void OnCancelClicked(object s, RoutedEventArgs evt)
            {
                if (this.Context.source.page.loadCancellation != null &&
                    !this.Context.source.page.loadCancellation.IsCancellationRequested)
                {
                    this.Context.source.page.loadCancellation.Cancel();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(this.ResetWaitDialog);
            }

            internal void ResetWaitDialog()
            {
                this.WaitDialog.IsArcsActive = false;
                this.Context.source.page.Refresh();
            }

            /// <summary>
            /// Mode 1 reads the location as a local playlist, and any other mode downloads it with
            /// the page's Referrer. Apply runs on the UI thread only when at least one entry came
            /// back, but the wait dialog is closed in both cases.
            /// </summary>
            internal async Task LoadEntriesAsync()
            {
                AddedEntriesContext context = new AddedEntriesContext();
                context.adder = this;
                IList entries;
                if (this.Context.source.mode == 1)
                {
                    entries = await PlaylistLoader.ReadPlaylistAsync(this.Context.source.location, this.Context.source.page.loadCancellation.Token);
                }
                else
                {
                    entries = await PlaylistLoader.DownloadPlaylistAsync(this.Context.source.location, this.Context.source.page.Referrer, this.Context.source.page.loadCancellation.Token);
                }
                context.entries = entries;
                if (context.entries != null && context.entries.Count > 0)
                {
                    await DispatcherHelper.RunAsyncOnUI(context.Apply);
                }
                DispatcherHelper.InvokeOnUI(this.CloseWaitDialog);
            }

            internal void CloseWaitDialog()
            {
                this.WaitDialog.IsArcsActive = false;
                this.Context.source.page.Refresh();
            }

            /// <summary>
            /// The new index is Count + 1, so numbering is 1-based: with 3 entries the new channel
            /// gets 4. The source location is used as its address, and the entry is typed as Live.
            /// </summary>
            internal void AddChannelEntry()
            {
                this.Context.source.page.channelEntries.Add(new M3UEntry(
                    this.Context.source.page.channelEntries.Count + 1,
                    this.ChannelName,
                    this.Context.source.location,
                    null,
                    this.Duration,
                    null,
                    null,
                    null,
                    0,
                    UrlTypeEnum.Live));
            }
        }
    }
}
