using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using libmpv.Player;
using sfvip_player.M3U;
using sfvip_player.M3U.Models;
using sfvip_player.Helpers;
using sfvip_player.Pages.Other;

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
                    if (this.blg.bik() == PortalType.UserPass)
                    {
                        context.Item = await PortalClient.LoadChannelEntriesAsync(null, this.blg.bdp.Token);
                    }
                    else
                    {
                        context.Item = await PortalClient2.nz(this.bli, this.blg.bdp.Token);
                    }
                }
                else
                {
                    if (this.blg.bik() == PortalType.UserPass)
                    {
                        context.Item = await PortalClient.LoadChannelEntriesAsync(this.bli, this.blg.bdp.Token);
                    }
                    else
                    {
                        context.Item = await PortalClient2.ob(this.bli, this.blg.bdp.Token);
                    }
                }
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(context.StartAsync), DispatcherPriority.Send);
                if (this.blg.bdp != null && !this.blg.bdp.IsCancellationRequested)
                {
                    this.blg.bdp.Cancel();
                    this.blg.bdp = null;
                }
                if (this.blg.cqm() && this.blg.bdo != null && !this.blg.bdo.IsCancellationRequested)
                {
                    await this.blg.bik(UrlTypeEnum.Live, this.blg.bdo.Token);
                }
                else if (this.blg.bdo != null)
                {
                    if (!this.blg.bdo.IsCancellationRequested)
                    {
                        this.blg.bdo.Cancel();
                    }
                    this.blg.bdo = null;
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
                sfvip_player.MainWindow.Log.anl(StringTable.Lookup(-383514129) + this.ErrorArgs.Text + StringTable.Lookup(-383515051));
                this.Page.bgg.Text = libmpv.Extensions.StringExtensions.Empty;
                this.Page.bit();
            }

            internal void OnReloadRequested()
            {
                this.Page.bgc.IsEnabled = false;
                this.Page.bil(this.Page.cql());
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
                if (this.Context.cbc.bxy.bdp != null &&
                    !this.Context.cbc.bxy.bdp.IsCancellationRequested)
                {
                    this.Context.cbc.bxy.bdp.Cancel();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.ResetWaitDialog));
            }

            internal void ResetWaitDialog()
            {
                this.WaitDialog.IsArcsActive = false;
                this.Context.cbc.bxy.cqn();
            }

            internal async Task LoadEntriesAsync()
            {
                gz context = new gz();
                context.bpb = this;
                IList entries;
                if (this.Context.cbc.bxw == 1)
                {
                    entries = await PlaylistLoader.ReadPlaylistAsync(this.Context.cbc.bxx, this.Context.cbc.bxy.bdp.Token);
                }
                else
                {
                    entries = await PlaylistLoader.DownloadPlaylistAsync(this.Context.cbc.bxx, this.Context.cbc.bxy.bef, this.Context.cbc.bxy.bdp.Token);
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
                this.Context.cbc.bxy.cqn();
            }

            internal void AddChannelEntry()
            {
                this.Context.cbc.bxy.bdv.Add(new M3UEntry(
                    this.Context.cbc.bxy.bdv.Count + 1,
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
