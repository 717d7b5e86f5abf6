using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.HttpWeb;
using torvizo_player.M3U;
using torvizo_player.MainWindow;

namespace torvizo_player.Helpers
{
    public static class DispatcherHelper
    {
        private static Dispatcher UI => Application.Current.Dispatcher;

        public static Task RunAsyncOnUI(Action action, DispatcherPriority priority = DispatcherPriority.Normal) => UI.InvokeAsync(action, priority).Task;

        public static void InvokeOnUI(Action action) => UI.Invoke(action);

        public static T InvokeSynchronouslyOnUI<T>(Func<T> func, DispatcherPriority priority) => UI.Invoke(func, priority);

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UI.CheckAccess())
                action();
            else
                UI.BeginInvoke(action);
        }
    }

    public static class ImageHelper
    {
        /// <summary>
        /// Downloads a logo with the user agent; a known image header gives a frozen bitmap of the logo size, anything else null.
        /// </summary>
        public static async Task<ImageSource> GetImageBitmapSourceAsync(string url, string userAgent, CancellationToken token)
        {
            if (!url.IsHttp())
                return null;

            try
            {
                byte[] data = await Task.Run(() =>
                {
                    using (var client = new HttpWebClient { UserAgent = userAgent, Accept = HttpHeaders.allaccept, HttpProxy = PortalClient2.GetHttpProxy() })
                    using (var memory = new MemoryStream())
                    {
                        client.GetStream(url).CopyTo(memory);
                        return memory.ToArray();
                    }
                }, token);

                if (data.Length < 3 || !ImageFormatDetector.IsKnownImageHeader(data[0], data[1], data[2]))
                    return null;

                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = (int)ConfigMng.Instance.LogoSize;
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
