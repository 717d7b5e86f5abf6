using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Player;
using torvizo_player.Controls.OpenDialog;
using torvizo_player.Helpers;
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using torvizo_player.Pages.Other;
using ConfigMng = torvizo_player.MainWindow.ConfigMng;

namespace Playback
{
    public enum IptvRepeat
    {
        None,
        RepeatList,
        RepeatOne
    }

    public sealed partial class PlayerPage
    {
        private static readonly Dictionary<string, string> qualities = new Dictionary<string, string> { ["Auto"] = "no", ["Highest"] = "max", ["Lowest"] = "min" };

        private readonly ObservableCollection<M3UEntry> channelEntries = new ObservableCollection<M3UEntry>();
        private readonly ObservableCollection<KeyValuePair<string, string>> categoryItems = new ObservableCollection<KeyValuePair<string, string>>();
        private CancellationTokenSource loadCancellation;
        private CancellationTokenSource backgroundCancellation;
        private PortalType portalType = PortalType.M3U;
        private PortalItem portal;
        private int connectionState;
        private List<M3UEntry> moreEntries;
        private int seriesMode;
        private string seriesCategory;
        private M3UEntry currentEntry;
        private bool isPlayerConfigured;
        private IptvRepeat iptvRepeat;
        private string selectedQuality = "no";

        public PlayerPage()
        {
            InitializeComponent();
            DataContext = this;
            ChannelList.ItemsSource = channelEntries;
            CategoryList.ItemsSource = categoryItems;
            CollectionViewSource.GetDefaultView(channelEntries).Filter = o => FilterText.IsNullOrEmpty() || ((M3UEntry)o).Title.IndexOfAnyArrayInsensitive(new[] { FilterText }) != -1;
            ButtonProgressTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            ButtonProgressTimer.Tick += OnProgressTick;
            FillQualityMenu();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private CancellationTokenSource CancellationTokenSrc { get; set; }
        private DispatcherTimer ButtonProgressTimer { get; }
        public bool UsePortalUserAgent { get; set; }
        public string PlayerUserAgent { get; set; }
        private string Referrer => ConfigMng.Instance.Referrer;

        private bool isBuffering;
        public bool IsBuffering { get => isBuffering; set => Set(ref isBuffering, value); }

        private string notificationMessage;
        public string NotificationMessage { get => notificationMessage; set => Set(ref notificationMessage, value); }

        private Visibility mediaLoadedVisibility = Visibility.Collapsed;
        public Visibility MediaLoadedVisibility { get => mediaLoadedVisibility; set => Set(ref mediaLoadedVisibility, value); }

        private MagEpgItem epgDescription;
        public MagEpgItem EpgDescription { get => epgDescription; set => Set(ref epgDescription, value); }

        private ObservableCollection<MagEpgItem> epgListItems;
        public ObservableCollection<MagEpgItem> EpgListItems { get => epgListItems; set { Set(ref epgListItems, value); EpgPanel.Visibility = Visibility.Visible; } }

        private string epgNotification;
        public string EpgNotification { get => epgNotification; set => Set(ref epgNotification, value); }

        private double volumePlayer = 100;
        public double VolumePlayer { get => volumePlayer; set { Set(ref volumePlayer, value); TopPanelMpvPlayer.Volume = (int)value; } }

        private string filterText;
        public string FilterText { get => filterText; set { Set(ref filterText, value); RefreshView(); } }

        private bool toggleIsPlaying;
        public bool ToggleIsPlaying
        {
            get => toggleIsPlaying;
            set
            {
                Set(ref toggleIsPlaying, value);
                PlayPause.Content = value ? "Pause" : "Play";
            }
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        internal PortalType GetPortalType() => portalType;
        private bool IsConnecting() => connectionState == 2;
        private bool IsPlayerConfigured() => isPlayerConfigured;
        private void SetIsPlayerConfigured(bool value) => isPlayerConfigured = value;
        private void SetIsLoading(bool value) => Mouse.OverrideCursor = value ? Cursors.Wait : null;
        private bool IsShowImageLogo() => ConfigMng.Instance.LogoSize > 0;
        private void SetIptvRepeatMode(IptvRepeat mode) => iptvRepeat = mode;
        private void SetCurrentM3UEntry(M3UEntry entry) => currentEntry = entry;
        private M3UEntry GetCurrentM3UEntry() => currentEntry;
        private T GetResource<T>(string key) => (T)FindResource(key);
        private string GetPlayUrl(string url) => PortalClient2.GetPlayUrl(url);
        private bool IsSeriesEnabled() => portal?.SeriesCategories?.Count > 0;
        private bool IsLiveEnabled() => portal?.Items?.Count > 0;
        private void ClearFilter() => FilterText = StringExtensions.Empty;
        private void RefreshView() => CollectionViewSource.GetDefaultView(channelEntries).Refresh();
        private void StartProgressTimer() => ButtonProgressTimer.Start();

        private void ShowOverlay(UIElement content)
        {
            Overlay.Child = content;
            Overlay.Visibility = Visibility.Visible;
        }

        private void Refresh()
        {
            Overlay.Child = null;
            Overlay.Visibility = Visibility.Collapsed;
            mainContent.Visibility = Visibility.Visible;
            RefreshView();
        }

        private void HideWait(PleaseWait wait)
        {
            wait.IsArcsActive = false;
            Refresh();
        }

        private void CancelLoad(PleaseWait wait)
        {
            loadCancellation?.Cancel();
            backgroundCancellation?.Cancel();
            DispatcherHelper.CheckBeginInvokeOnUI(() => HideWait(wait));
        }

        private Task RunWithWait(PleaseWait wait, RoutedEventHandler cancel, Func<Task> load)
        {
            wait.CancelClick += cancel;
            loadCancellation = new CancellationTokenSource();
            backgroundCancellation = new CancellationTokenSource();
            ShowOverlay(wait);
            return Task.Run(load);
        }

        private void ReplaceEntries(IList entries)
        {
            seriesMode = 0;
            new EntriesReplacer { entries = entries, owner = new EntriesOwner { parent = new PageContext { page = this } } }.ReplaceEntries();
        }

        private async void Connect_Click(object sender, RoutedEventArgs e)
        {
            string address = PortalAddress.Text.TrimFast();
            string user = PortalUser.Text.TrimFast();
            string password = PortalPassword.Password;
            portalType = (PortalType)PortalKind.SelectedIndex;
            if (portalType == PortalType.M3U)
            {
                StartAddSource(address);
                return;
            }

            var wait = new PleaseWait();
            connectionState = 2;
            await RunWithWait(wait, new ConnectHandler { page = this, waitPage = wait }.OnCancelConnectClick, async () => portal = portalType == PortalType.UserPass
                ? await PortalClient.LoadPortalAsync(address, "", user, password, loadCancellation.Token)
                : await PortalClient2.ConnectAsync(address, user, loadCancellation.Token));
            UsePortalUserAgent = portalType == PortalType.Mac;
            PlayerUserAgent = UsePortalUserAgent ? PortalClient2.UserAgent : null;
            if (connectionState == 2)
            {
                NotificationMessage = portal?.Items == null ? "Connection failed" : portal.UserInfo?.exp_date.Any() == true ? "Expires " + portal.UserInfo.exp_date : "Connected";
                await ShowCategoriesAsync();
            }
            connectionState = 0;
            HideWait(wait);
        }

        private void CategoryKind_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
                _ = ShowCategoriesAsync();
        }

        private async Task ShowCategoriesAsync()
        {
            categoryItems.Clear();
            IList categories = CategoryKind.SelectedIndex == 0 ? portal?.Items : CategoryKind.SelectedIndex == 1 ? portal?.VodCategories : portal?.SeriesCategories;
            if (categories != null)
            {
                categoryItems.Add(new KeyValuePair<string, string>("", StringTable.Lookup(-383514121)));
                await new CategoryListLoader { loader = new CategoryLoader { owner = new CategoryLoadOwner { page = this } } }.LoadAsync(categories);
            }
        }

        private void AddCategory(CategoryLoader loader, int index, string id, string title)
        {
            loader.progress = index + 1;
            categoryItems.Add(new KeyValuePair<string, string>(id, title));
        }

        private void Category_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (!(CategoryList.SelectedItem is KeyValuePair<string, string> category))
                return;

            if (CategoryKind.SelectedIndex == 0)
            {
                LoadCategoryWithPinCheck(category.Key, category.Value);
            }
            else if (CategoryKind.SelectedIndex == 1)
            {
                var scope = new PortalLoadScope { page = this, categoryName = category.Key.Any() ? category.Key : category.Value, waitPage = new PleaseWait() };
                _ = RunWithWait(scope.waitPage, scope.OnCancelClick, scope.LoadPortalAsync);
            }
            else
            {
                seriesCategory = category.Key.Any() ? category.Key : "*";
                StartSeriesLoad(1, seriesCategory, null);
            }
        }

        private void StartSeriesLoad(int mode, string id, string movieId)
        {
            var handler = new ConnectHandler { page = this, waitPage = new PleaseWait(), portalMode = mode, id = id, category = seriesCategory, movieId = movieId };
            _ = RunWithWait(handler.waitPage, handler.OnCancelConnectClick, handler.ConnectAsync);
        }

        private void Channel_Activated(object sender, MouseButtonEventArgs e)
        {
            if (!(ChannelList.SelectedItem is M3UEntry entry))
                return;

            if (entry.UrlType == UrlTypeEnum.Series && seriesMode == 1)
                StartSeriesLoad(2, entry.Url, entry.Id);
            else
                QueryPlay(entry);
        }

        internal async Task LoadStreamsAsync(UrlTypeEnum type, CancellationToken token)
        {
            bool mac = GetPortalType() == PortalType.Mac;
            PortalItem item = type == UrlTypeEnum.Live
                ? mac ? await PortalClient2.LoadLiveEntriesAsync("*", token) : await PortalClient.LoadLiveChannelEntriesAsync(null, token)
                : mac ? await PortalClient2.LoadPortalAsync(seriesCategory, null, null, 1, token) : await PortalClient.LoadPortalByModeAsync(seriesCategory, 1, token);
            if (item?.Items == null || item.Items.Count == 0 || token.IsCancellationRequested)
                return;

            moreEntries = (List<M3UEntry>)item.Items;
            await DispatcherHelper.RunAsyncOnUI(() =>
            {
                loadMoreButton.IsEnabled = true;
                loadMorePanel.Visibility = Visibility.Visible;
            });
        }

        private void LoadMore_Click(object sender, RoutedEventArgs e)
        {
            loadCancellation = new CancellationTokenSource();
            ReplaceEntries(moreEntries);
            seriesMode = moreEntries[0].UrlType == UrlTypeEnum.Series ? 1 : 0;
        }

        private async void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            string path = PlaylistFileDialog.Pick();
            if (path == null)
                return;

            var handler = new ArcsCancelHandler { waitPage = new PleaseWait(), playlistContext = new PlaylistContext { page = this, playlistPath = path } };
            await RunWithWait(handler.waitPage, handler.OnCancelClick, handler.LoadDataAsync);
        }

        private void AddPlaylist_Click(object sender, RoutedEventArgs e) => StartAddSource(AddUrl.Text.TrimFast());

        private async void StartAddSource(string source)
        {
            var adder = new ChannelAdder { WaitDialog = new PleaseWait(), Context = new ChannelAddContext { source = new AddSource { page = this, mode = source.IsHttp() ? 2 : 1, location = source } } };
            await RunWithWait(adder.WaitDialog, adder.OnCancelClicked, adder.LoadEntriesAsync);
        }

        private void AddChannel_Click(object sender, RoutedEventArgs e)
        {
            if (AddUrl.Text.IsHttp())
                new ChannelAdder { ChannelName = AddName.Text.TrimFast(), Duration = -1, Context = new ChannelAddContext { source = new AddSource { page = this, location = AddUrl.Text.TrimFast() } } }.AddChannelEntry();
        }

        private void CloseEntry_Click(object sender, RoutedEventArgs e) => EpgPanel.Visibility = Visibility.Collapsed;

        private void ChannelButton_Click(object sender, RoutedEventArgs e) =>
            ChannelList.Visibility = ChannelList.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

        private void PlayPause_Click(object sender, RoutedEventArgs e)
        {
            if (TopPanelMpvPlayer.IsPlaying)
                TopPanelMpvPlayer.Pause();
            else
                TopPanelMpvPlayer.Resume();
        }

        private void Repeat_Click(object sender, RoutedEventArgs e)
        {
            int mode = ConfigMng.Instance.RepeatMode = (ConfigMng.Instance.RepeatMode + 1) % 3;
            SetIptvRepeatMode((IptvRepeat)mode);
            IconState.Data = GetResource<Geometry>(new[] { "repeat_white", "repeat_list_white", "repeat_one_white" }[mode]);
        }

        private void Picture_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded)
                return;

            TopPanelMpvPlayer.Contrast = (long)ContrastSlider.Value;
            TopPanelMpvPlayer.Brightness = (long)BrightnessSlider.Value;
            TopPanelMpvPlayer.Saturation = (long)SaturationSlider.Value;
            TopPanelMpvPlayer.Hue = (long)HueSlider.Value;
        }

        private void FillAudioMenu()
        {
            AudioMenu.Items.Clear();
            foreach (string track in TopPanelMpvPlayer.AudioTracks)
            {
                var selector = new AudioTrackSelector { trackLabel = track, page = this };
                var item = new MenuItem { Header = track, IsChecked = track == TopPanelMpvPlayer.AudioTrack };
                item.Click += (s, e) =>
                {
                    selector.ApplyAudioTrack();
                    foreach (object menuItem in AudioMenu.Items)
                        selector.MarkSelectedAudioTrack(menuItem);
                };
                AudioMenu.Items.Add(item);
            }
        }

        private void FillQualityMenu()
        {
            QualityMenu.Items.Clear();
            var handler = new OptionMenuHandler { SelectedValue = selectedQuality, Page = this };
            foreach (KeyValuePair<string, string> quality in qualities)
                handler.AddMenuItem(quality);
        }

        private void Quality_Click(object sender, RoutedEventArgs e)
        {
            selectedQuality = qualities[(string)((MenuItem)sender).Header];
            TopPanelMpvPlayer.Api.SetPropertyString("hls-bitrate", selectedQuality);
            FillQualityMenu();
        }

        private void Reload_Click(object sender, RoutedEventArgs e) => new PlayerEventHandlers { Page = this }.OnReloadRequested();

        private void Retry_Click(object sender, RoutedEventArgs e) => new PlayerEventHandlers { Page = this }.OnRetryRequested();

        private void ResetAfterError()
        {
            ButtonProgressTimer.Stop();
            ToggleIsPlaying = false;
            MediaLoadedVisibility = Visibility.Collapsed;
            ChannelButton.IsEnabled = true;
            ReloadPanel.IsEnabled = true;
        }

        private void ReloadMedia(bool play)
        {
            TopPanelMpvPlayer.Load(TopPanelMpvPlayer.Url, TopPanelMpvPlayer.Title, play);
            if (play)
                TopPanelMpvPlayer.Resume();
        }

        private void OnMediaPauseChange(object sender, EventArgs e) => ToggleIsPlaying = false;

        private void OnMediaResumed(object sender, EventArgs e) => ToggleIsPlaying = true;

        private void OnMediaLoaded(object sender, EventArgs e)
        {
            IsBuffering = false;
            ChannelButton.IsEnabled = true;
            ReloadPanel.IsEnabled = false;
            FillAudioMenu();
            StartProgressTimer();
        }

        private void OnMediaEvent(object sender, EventArgs e)
        {
            if (e is MpvErrorEventArgs error)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(new PlayerEventHandlers { Page = this, ErrorArgs = error }.OnPlayerError);
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ToggleIsPlaying = false;
                if (iptvRepeat == IptvRepeat.RepeatOne)
                    QueryPlay(GetCurrentM3UEntry());
                else if (iptvRepeat == IptvRepeat.RepeatList && channelEntries.Count > 0)
                    QueryPlay(channelEntries[(channelEntries.IndexOf(GetCurrentM3UEntry()) + 1) % channelEntries.Count]);
            });
        }

        private void OnProgressTick(object sender, EventArgs e)
        {
            long now = StringExtensions.CurrentUnixTimestamp();
            MagEpgItem current = EpgListItems?.FirstOrDefault(item => item.start_timestamp <= now && now < item.stop_timestamp);
            EpgNowText.Text = current?.name ?? StringExtensions.Empty;
            if (current == null)
                return;

            EpgDescription = current;
            EpgNotification = $"{DateTimeOffset.FromUnixTimeSeconds(current.start_timestamp).ToLocalTime():HH:mm} - {DateTimeOffset.FromUnixTimeSeconds(current.stop_timestamp).ToLocalTime():HH:mm}";
        }

        private void AddXtreamEpgToList(XtreamEpg epg)
        {
            EpgListItems.Add(new MagEpgItem
            {
                name = Encoding.UTF8.GetString(Convert.FromBase64String(epg.title ?? "")),
                descr = Encoding.UTF8.GetString(Convert.FromBase64String(epg.description ?? "")),
                start_timestamp = epg.start_timestamp,
                stop_timestamp = epg.stop_timestamp
            });
        }

        private class PageContext
        {
            public PlayerPage page;
        }

        private sealed class EntriesOwner
        {
            public PageContext parent;
        }

        private sealed class PinLoadContext : PageContext
        {
            public string categoryName;
            public PleaseWait waitPage;

            internal void OnCancelClick(object sender, RoutedEventArgs e) => page.CancelLoad(waitPage);

            internal async Task LoadAsync()
            {
                try
                {
                    string category = categoryName == StringTable.Lookup(-383514121) ? null : categoryName;
                    PortalItem item = page.GetPortalType() == PortalType.UserPass
                        ? await PortalClient.LoadLiveChannelEntriesAsync(category, page.loadCancellation.Token)
                        : await PortalClient2.LoadLiveEntriesAsync(category ?? "*", page.loadCancellation.Token);
                    if (item.Items != null)
                        await DispatcherHelper.RunAsyncOnUI(new EntriesReplacer { entries = item.Items, owner = new EntriesOwner { parent = this } }.ReplaceEntries);
                }
                catch (Exception e)
                {
                    await DispatcherHelper.RunAsyncOnUI(new ErrorReporter { error = e, page = page }.ShowError);
                }
                DispatcherHelper.InvokeOnUI(() => page.HideWait(waitPage));
            }
        }

        private sealed class CategoryLoadOwner
        {
            public PlayerPage page;
        }

        private sealed class CategoryListLoader
        {
            public CategoryLoader loader;

            internal async Task LoadAsync(IList categories)
            {
                for (int i = 0; i < categories.Count; i++)
                {
                    if (categories[i] is XtreamCategory xtream)
                        await loader.LoadCategoryAsync(xtream, i);
                    else
                        await loader.LoadCategoryAsync((MagCategory)categories[i], i);
                }
            }
        }

        private sealed class XtreamCategoryUiContext
        {
            public CategoryLoader owner;
            public int index;
            public XtreamCategory category;

            internal void Apply() => owner.owner.page.AddCategory(owner, index, category.category_id, category.category_name);
        }

        private sealed class MagCategoryUiContext
        {
            public CategoryLoader owner;
            public int index;
            public MagCategory category;

            internal void Apply() => owner.owner.page.AddCategory(owner, index, category.id, category.title);
        }

        private sealed class PlaylistContext : PageContext
        {
            public string playlistPath;
        }

        private sealed class ItemsContext
        {
            public ArcsCancelHandler handler;
            public IList items;

            internal void Apply()
            {
                handler.playlistContext.page.portalType = PortalType.M3U;
                handler.playlistContext.page.ReplaceEntries(items);
            }
        }

        private sealed class SessionContext
        {
            public ConnectHandler handler;
            public PortalItem session;

            internal Task ApplyAsync()
            {
                if (session?.Items != null)
                    handler.page.ReplaceEntries(session.Items);
                handler.page.seriesMode = handler.portalMode;
                handler.page.HideWait(handler.waitPage);
                return Task.CompletedTask;
            }
        }

        private sealed partial class PortalLoadScope
        {
            public PlayerPage page;
            public string categoryName;
            public PleaseWait waitPage;

            internal void OnCancelClick(object sender, RoutedEventArgs e) => page.CancelLoad(waitPage);
        }

        private sealed class ProgramContext
        {
            public PortalLoadScope Context;
            public PortalItem Item;

            internal Task StartAsync()
            {
                if (Item?.Items != null)
                    Context.page.ReplaceEntries(Item.Items);
                Context.page.HideWait(Context.waitPage);
                return Task.CompletedTask;
            }
        }

        private sealed class AddSource
        {
            public PlayerPage page;
            public int mode;
            public string location;
        }

        private sealed class ChannelAddContext
        {
            public AddSource source;
        }

        private sealed class AddedEntriesContext
        {
            public ChannelAdder adder;
            public IList entries;

            internal void Apply()
            {
                adder.Context.source.page.portalType = PortalType.M3U;
                adder.Context.source.page.ReplaceEntries(entries);
            }
        }
    }
}
