using System;
using System.IO;
using System.Net;
using System.Text;
using libmpv.Extensions;

namespace libmpv.HttpWeb
{
    public sealed class HttpWebClient : IDisposable
    {
        private HttpWebResponse response;

        public string UserAgent { get; set; }
        public string Referer { get; set; }
        public string Accept { get; set; }
        public string HttpProxy { get; set; }
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();

        public string GetString(string url)
        {
            using (var reader = new StreamReader(GetStream(url), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public string PostString(string url, string data)
        {
            HttpWebRequest request = CreateRequest(url);
            byte[] body = Encoding.UTF8.GetBytes(data);

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = body.Length;

            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            using (var reader = new StreamReader(Send(request), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public Stream GetStream(string url) => Send(CreateRequest(url));

        private HttpWebRequest CreateRequest(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Headers.Add(Headers);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            if (UserAgent.Any())
                request.UserAgent = UserAgent;
            if (Referer.Any())
                request.Referer = Referer;
            if (Accept.Any())
                request.Accept = Accept;
            if (HttpProxy.IsHttp())
                request.Proxy = new WebProxy(HttpProxy);

            return request;
        }

        private Stream Send(HttpWebRequest request)
        {
            response?.Dispose();
            response = (HttpWebResponse)request.GetResponse();

            return response.GetResponseStream();
        }

        public void Dispose()
        {
            response?.Dispose();
            response = null;
        }
    }
}
