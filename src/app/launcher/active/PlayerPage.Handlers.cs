using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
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
            internal async Task LoadPortalAsync()
            {
                ProgramContext context = new ProgramContext();
                context.Context = this;
                if (this.bli == StringTable.Lookup(-383514121))
                {
                    if (this.blg.GetPortalType() == PortalType.UserPass)
                    {
                        context.Item = await PortalClient.LoadVodEntriesAsync(null, this.blg.loadCancellation.Token);
                    }
                    else
                    {
                        context.Item = await PortalClient2.LoadAllVodEntriesAsync(this.bli, this.blg.loadCancellation.Token);
                    }
                }
                else
                {
                    if (this.blg.GetPortalType() == PortalType.UserPass)
                    {
                        context.Item = await PortalClient.LoadVodEntriesAsync(this.bli, this.blg.loadCancellation.Token);
                    }
                    else
                    {
                        context.Item = await PortalClient2.LoadVodEntriesAsync(this.bli, this.blg.loadCancellation.Token);
                    }
                }
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(context.StartAsync), DispatcherPriority.Send);
                if (this.blg.loadCancellation != null && !this.blg.loadCancellation.IsCancellationRequested)
                {
                    this.blg.loadCancellation.Cancel();
                    this.blg.loadCancellation = null;
                }
                if (this.blg.cqm() && this.blg.backgroundCancellation != null && !this.blg.backgroundCancellation.IsCancellationRequested)
                {
                    await this.blg.LoadStreamsAsync(UrlTypeEnum.Live, this.blg.backgroundCancellation.Token);
                }
                else if (this.blg.backgroundCancellation != null)
                {
                    if (!this.blg.backgroundCancellation.IsCancellationRequested)
                    {
                        this.blg.backgroundCancellation.Cancel();
                    }
                    this.blg.backgroundCancellation = null;
                }
            }
        }

        private sealed class OptionMenuHandler
        {
            public string SelectedValue;

            public PlayerPage Page;

            internal void AddMenuItem(KeyValuePair<string, string> q)
            {
                if (libmpv.Extensions.StringExtensions.Any(q.Key))
                {
                    MenuItem qualitySelector = new MenuItem
                    {
                        Header = q.Key
                    };
                    if (this.SelectedValue == q.Value)
                    {
                        qualitySelector.IsChecked = true;
                    }
                    qualitySelector.Click += this.Page.bim;
                    this.Page.bga.Items.Add(qualitySelector);
                }
            }
        }

        private sealed class PlayerEventHandlers
        {
            public PlayerPage Page;

            public MpvErrorEventArgs ErrorArgs;

            internal void OnPlayerError()
            {
                this.Page.NotificationMessage = this.ErrorArgs.Text;
                torvizo_player.MainWindow.Log.Error(StringTable.Lookup(-383514129) + this.ErrorArgs.Text + StringTable.Lookup(-383515051));
                this.Page.bgg.Text = libmpv.Extensions.StringExtensions.Empty;
                this.Page.bit();
            }

            internal void OnReloadRequested()
            {
                this.Page.bgc.IsEnabled = false;
                this.Page.QueryPlay(this.Page.cql());
                this.Page.NotificationMessage = StringTable.Lookup(-383514184);
            }

            internal void OnRetryRequested()
            {
                this.Page.bgc.IsEnabled = false;
                this.Page.bip(true);
                this.Page.NotificationMessage = StringTable.Lookup(-383514198);
            }
        }

        private sealed class ChannelAdder
        {
            public PleaseWait WaitDialog;

            public string ChannelName;

            public double Duration;

            public jm Context;

            internal void OnCancelClicked(object s, RoutedEventArgs evt)
            {
                if (this.Context.cbc.bxy.loadCancellation != null &&
                    !this.Context.cbc.bxy.loadCancellation.IsCancellationRequested)
                {
                    this.Context.cbc.bxy.loadCancellation.Cancel();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.ResetWaitDialog));
            }

            internal void ResetWaitDialog()
            {
                this.WaitDialog.IsArcsActive = false;
                this.Context.cbc.bxy.Refresh();
            }

            internal async Task LoadEntriesAsync()
            {
                gz context = new gz();
                context.bpb = this;
                IList entries;
                if (this.Context.cbc.bxw == 1)
                {
                    entries = await PlaylistLoader.ReadPlaylistAsync(this.Context.cbc.bxx, this.Context.cbc.bxy.loadCancellation.Token);
                }
                else
                {
                    entries = await PlaylistLoader.DownloadPlaylistAsync(this.Context.cbc.bxx, this.Context.cbc.bxy.bef, this.Context.cbc.bxy.loadCancellation.Token);
                }
                context.bpa = entries;
                if (context.bpa != null && context.bpa.Count > 0)
                {
                    await DispatcherHelper.RunAsyncOnUI(new Action(context.bpc));
                }
                DispatcherHelper.InvokeOnUI(new Action(this.CloseWaitDialog));
            }

            internal void CloseWaitDialog()
            {
                this.WaitDialog.IsArcsActive = false;
                this.Context.cbc.bxy.Refresh();
            }

            internal void AddChannelEntry()
            {
                this.Context.cbc.bxy.channelEntries.Add(new M3UEntry(
                    this.Context.cbc.bxy.channelEntries.Count + 1,
                    this.ChannelName,
                    this.Context.cbc.bxx,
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
