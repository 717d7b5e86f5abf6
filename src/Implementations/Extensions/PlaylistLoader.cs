/*
 * Turns a local file or a downloaded stream into a non-generic list by running Parser on a
 * thread-pool task, and fetches user info through the mac string's GetMagPlayerApi extension.
 * Except for ParseEntriesAsync, each public method catches every exception and returns null, so
 * callers must treat null as the single failure signal.
 */
using torvizo_player.M3U;
using torvizo_player.M3U.Models;
using torvizo_player.M3U.Xtream.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public sealed class PlaylistLoader
{
    public static async Task<IList> ReadPlaylistAsync(string url, CancellationToken cancellationToken)
    {
        try
        {
            return await ParseEntriesAsync(File.OpenRead(url), cancellationToken);
        }
        catch
        {
            // Covers a missing file, parse errors and cancellation alike.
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

            // A null stream falls through to return null.
            if (stream != null)
                return await ParseEntriesAsync(stream, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
        }

        return null;
    }

    public static async Task<IList> ParseEntriesAsync(Stream stream, CancellationToken cancellationToken)
    {
        // The token only stops the task before it starts and cannot interrupt a parse already
        // running.
        return await Task.Run(() => new Parser().Parse(stream), cancellationToken).ConfigureAwait(false);
    }

    public static async Task<MagUserInfo> GetUserInfoAsync(string address, string mac, CancellationToken cancellationToken)
    {
        try
        {
            var data = await GetMagPlayerApi(address, mac, cancellationToken);
            // A null response yields null rather than throwing.
            return data?.user_info;
        }
        catch
        {
        }
        return null;
    }

    private static async Task<MagPlayerApi> GetMagPlayerApi(string address, string mac, CancellationToken cancellationToken)
    {
        return await Task.Run(() => mac.GetMagPlayerApi(address), cancellationToken)
            .ConfigureAwait(false);
    }
}
