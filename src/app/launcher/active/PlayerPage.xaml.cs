/*
 * Loads categories, playlists and portal sessions off the UI thread for the player page and sends
 * the results back through DispatcherHelper. Small helper classes capture the page, a wait
 * overlay, a category or a track label, so their methods can serve as event handlers or UI
 * callbacks. Two cancellation sources on the page coordinate the work: loadCancellation covers the
 * foreground load and backgroundCancellation covers follow-up work such as series loading. Each
 * new load cancels and replaces them, and cancel buttons on the PleaseWait overlay cancel them
 * before hiding the overlay's activity indicator and refreshing the page.
 */
using libmpv.Extensions;
using torvizo_player;
using torvizo_player.Controls;
using torvizo_player.Controls.MessageBox;
using torvizo_player.Controls.OpenDialog;
using torvizo_player.Helpers;
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using torvizo_player.Pages.Other;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Path = System.IO.Path;
using Timer = System.Timers.Timer;

namespace Playback
{
    public sealed partial class PlayerPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Async void, so callers cannot await it or catch its exceptions; it works as a
        /// fire-and-forget entry point from the UI.
        /// </summary>
        private async void LoadCategoryWithPinCheck(string categoryName, string categoryTitle)
        {
            PinLoadContext context = new PinLoadContext();
            context.page = this;
            context.categoryName = categoryName;
            // Pending background work is cancelled first, even when the PIN check below later
            // aborts this load, and the field is cleared so later null checks treat it as
            // inactive.
            if (backgroundCancellation != null && !backgroundCancellation.IsCancellationRequested)
            {
                backgroundCancellation.Cancel();
                backgroundCancellation = null;
            }
            // An empty category name is replaced by a fixed table string, and that same string is
            // one of the triggers for the PIN prompt below.
            if (context.categoryName.IsNullOrEmpty())
            {
                context.categoryName = StringTable.Lookup(-383514121);
            }
            // Clears any active filter so the newly loaded category is not shown through the old
            // filter text.
            if (FilterText.Any())
            {
                ClearFilter();
            }
            string pinSetting = torvizo_player.MainWindow.ConfigMng.Instance.Pin;
            // The PIN prompt appears only when a PIN is configured and either the category is the
            // default one or the title contains any of four table strings, matched
            // case-insensitively.
            if (pinSetting.Any()
                && (context.categoryName == StringTable.Lookup(-383514121)
                    || categoryTitle.IndexOfAnyArrayInsensitive(new string[]
                    {
                        StringTable.Lookup(-383513016),
                        StringTable.Lookup(-383513022),
                        StringTable.Lookup(-383513028),
                        StringTable.Lookup(-383507844)
                    }) != -1))
            {
                MsgBoxResult dialogResult = await PinDialog.Show(pinSetting, this);
                // Any result other than OK aborts the load; only No sets a notification, and any
                // other result returns silently.
                if (dialogResult != MsgBoxResult.OK)
                {
                    if (dialogResult == MsgBoxResult.No)
                    {
                        NotificationMessage = StringTable.Lookup(-383513053);
                    }
                    return;
                }
            }
            if (!categoryTitle.IsNullOrEmpty())
            {
                NotificationMessage = StringTable.Lookup(-383513129) + categoryTitle;
            }
            // The previous foreground load is cancelled before both sources are recreated; the
            // background source was already cancelled at the top of the method.
            if (loadCancellation != null && !loadCancellation.IsCancellationRequested)
            {
                loadCancellation.Cancel();
                loadCancellation = null;
            }
            loadCancellation = new CancellationTokenSource();
            backgroundCancellation = new CancellationTokenSource();
            // The overlay's cancel button is wired to this context before the overlay is shown, so
            // a click can reach the load.
            context.waitPage = new PleaseWait();
            context.waitPage.CancelClick += context.OnCancelClick;
            ShowOverlay(context.waitPage);
            mainContent.Visibility = Visibility.Collapsed;
            // A token passed to Task.Run only prevents the start if it is already cancelled; once
            // LoadAsync is running, cancellation depends on what LoadAsync checks.
            await Task.Run(() => context.LoadAsync(), loadCancellation.Token);
        }

        private sealed class CategoryLoadContext
        {
            public int index;
            public XtreamCategory category;
            public CategoryListLoader loader;
        }

        /// <summary>
        /// Both overloads pack the category and its index into a context and apply it on the UI
        /// thread at Send, the highest dispatcher priority.
        /// </summary>
        private sealed class CategoryLoader
        {
            public double progress;
            public CategoryLoadOwner owner;

            internal async Task LoadCategoryAsync(XtreamCategory category, int index)
            {
                XtreamCategoryUiContext uiContext = new XtreamCategoryUiContext();
                uiContext.owner = this;
                uiContext.index = index;
                uiContext.category = category;
                await DispatcherHelper.RunAsyncOnUI(uiContext.Apply, DispatcherPriority.Send);
            }

            internal async Task LoadCategoryAsync(MagCategory category, int index)
            {
                MagCategoryUiContext uiContext = new MagCategoryUiContext();
                uiContext.owner = this;
                uiContext.index = index;
                uiContext.category = category;
                await DispatcherHelper.RunAsyncOnUI(uiContext.Apply, DispatcherPriority.Send);
            }
        }

        private sealed class ArcsCancelHandler
        {
            public PleaseWait waitPage;

            public PlaylistContext playlistContext;

            /// <summary>
            /// Cancels the foreground token but leaves the field set, then schedules the overlay
            /// hide and page refresh on the UI thread.
            /// </summary>
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (playlistContext.page.loadCancellation != null && !playlistContext.page.loadCancellation.IsCancellationRequested)
                {
                    playlistContext.page.loadCancellation.Cancel();
                }
                DispatcherHelper.CheckBeginInvokeOnUI(HideArcsAndRefresh);
            }

            internal void HideArcsAndRefresh()
            {
                waitPage.IsArcsActive = false;
                playlistContext.page.Refresh();
            }

            /// <summary>
            /// Reads the playlist with the page's current load token and applies the items only
            /// when the list is non-empty; the overlay is hidden and the page refreshed in either
            /// case.
            /// </summary>
            internal async Task LoadDataAsync()
            {
                ItemsContext itemsContext = new ItemsContext();
                itemsContext.handler = this;
                itemsContext.items = await PlaylistLoader.ReadPlaylistAsync(playlistContext.playlistPath, playlistContext.page.loadCancellation.Token);
                if (itemsContext.items != null && itemsContext.items.Count > 0)
                {
                    await DispatcherHelper.RunAsyncOnUI(itemsContext.Apply);
                }
                DispatcherHelper.InvokeOnUI(HideArcsAndRefreshAfterLoad);
            }

            internal void HideArcsAndRefreshAfterLoad()
            {
                waitPage.IsArcsActive = false;
                playlistContext.page.Refresh();
            }
        }

        private sealed class ConnectHandler
        {
            public PlayerPage page;
            public PleaseWait waitPage;
            public int portalMode;
            public string id;
            public string category;
            public string movieId;

            /// <summary>
            /// Sets connectionState to 1, then cancels both tokens without clearing the fields, so
            /// ConnectAsync's later checks see them as already cancelled.
            /// </summary>
            internal void OnCancelConnectClick(object sender, RoutedEventArgs e)
            {
                page.connectionState = 1;
                if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
                {
                    page.loadCancellation.Cancel();
                }
                if (page.backgroundCancellation != null && !page.backgroundCancellation.IsCancellationRequested)
                {
                    page.backgroundCancellation.Cancel();
                }
                DispatcherHelper.CheckBeginInvokeOnUI(HideArcsAndRefreshAfterCancel);
            }

            internal void HideArcsAndRefreshAfterCancel()
            {
                waitPage.IsArcsActive = false;
                page.Refresh();
            }

            internal async Task ConnectAsync()
            {
                SessionContext sessionContext = new SessionContext();
                sessionContext.handler = this;
                // Series loading follows the portal type: for UserPass only mode 2 qualifies, for
                // other types any mode of 3 or more. For example, mode 3 gives false on UserPass
                // and true otherwise.
                bool loadSeriesInBackground;
                if (page.GetPortalType() == PortalType.UserPass)
                {
                    loadSeriesInBackground = portalMode == 2;
                    sessionContext.session = await PortalClient.LoadPortalByModeAsync(id, portalMode, page.loadCancellation.Token);
                }
                else
                {
                    loadSeriesInBackground = portalMode >= 3;
                    sessionContext.session = await PortalClient2.LoadPortalAsync(category, movieId, id, portalMode, page.loadCancellation.Token);
                }
                // The session is applied on the UI thread and the returned task awaited, so it is
                // in place before the foreground token is cancelled below.
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(sessionContext.ApplyAsync, DispatcherPriority.Send);
                // Cancelling and clearing the foreground source here marks the connect as
                // finished, so its token no longer governs later work.
                if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
                {
                    page.loadCancellation.Cancel();
                    page.loadCancellation = null;
                }
                // Series streams load only when flagged, enabled and the background source is
                // still live; otherwise the background source is cancelled and cleared so nothing
                // keeps running in the background.
                if (loadSeriesInBackground && page.IsSeriesEnabled() && page.backgroundCancellation != null && !page.backgroundCancellation.IsCancellationRequested)
                {
                    await page.LoadStreamsAsync(UrlTypeEnum.Series, page.backgroundCancellation.Token);
                }
                else if (page.backgroundCancellation != null)
                {
                    if (!page.backgroundCancellation.IsCancellationRequested)
                    {
                        page.backgroundCancellation.Cancel();
                    }
                    page.backgroundCancellation = null;
                }
            }
        }

        private sealed class AudioTrackSelector
        {
            public string trackLabel;
            public PlayerPage page;

            /// <summary>
            /// Runs once per menu item and checks only the item whose header equals the stored
            /// label; items that are not MenuItem are ignored, and a header that is not a string
            /// makes the cast throw.
            /// </summary>
            internal void MarkSelectedAudioTrack(object item)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.IsChecked = (string)menuItem.Header == trackLabel;
                }
            }

            internal void ApplyAudioTrack()
            {
                page.TopPanelMpvPlayer.AudioTrack = trackLabel;
            }
        }

        private sealed class EntriesReplacer
        {
            public IList entries;
            public EntriesOwner owner;

            internal void ReplaceEntries()
            {
                // The entries must be a List<M3UEntry> at runtime for the cast, and the
                // replacement uses the page's load token; afterwards the load-more controls are
                // disabled and collapsed.
                owner.parent.page.channelEntries.ReplaceRange((List<M3UEntry>)entries, owner.parent.page.loadCancellation.Token);
                owner.parent.page.loadMoreButton.IsEnabled = false;
                owner.parent.page.loadMorePanel.Visibility = Visibility.Collapsed;
            }
        }

        private sealed class ErrorReporter
        {
            public Exception error;
            public PlayerPage page;

            internal void ShowError()
            {
                // The table string is used as a format with the exception type as argument 0 and
                // its message as argument 1.
                page.NotificationMessage = string.Format(StringTable.Lookup(-383512964), error.GetType(), error.Message);
            }
        }
    }
}
