using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

public sealed class PlaylistLoader
{
    public static async Task<IList> ReadPlaylistAsync(string url, CancellationToken cancellationToken)
    {
        try
        {
            return await ParseEntriesAsync(UrlHelper.acs(url), cancellationToken);
        }
        catch
        {
            return null;
        }
    }

    public static async Task<IList> DownloadPlaylistAsync(string url, string referer, CancellationToken cancellationToken)
    {
        try
        {
            using var client = new libmpv.HttpWeb.HttpWebClient();

            client.Accept = HttpHeaders.allaccept;
            client.HttpProxy = PortalClient2.GetHttpProxy();

            using var stream = client.GetStream(url);

            if (stream != null)
                return await ParseEntriesAsync(stream, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static async Task<IList> ParseEntriesAsync(Stream stream, CancellationToken cancellationToken)
    {
        var mylist = await Task.Run(() => new Parser().Parse(stream), cancellationToken).ConfigureAwait(false);

        return mylist;
    }

    public static async Task<MagUserInfo> GetUserInfoAsync(string _address, string mac, CancellationToken cancellationToken)
    {
        try
        {
            var _data = await GetMagPlayerApi(_address, mac, cancellationToken);
            return _data?.user_info;
        }
        catch
        {
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static async Task<MagPlayerApi> GetMagPlayerApi(string _address, string mac, CancellationToken cancellationToken)
    {
        var
            baseAddress = _address;
        var account = mac;

        var result = await Task.Run(() => account.GetMagPlayerApi(baseAddress), cancellationToken)
            .ConfigureAwait(false);

        return result;
    }
}
