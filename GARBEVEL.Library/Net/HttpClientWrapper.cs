using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ModernHttpClient;

namespace GARBEVEL.Library.Net
{
    /// <summary>
    /// Plain GETs over the app's native HTTP handler.
    /// </summary>
    public class HttpClientWrapper
    {
        private static readonly HttpClient Client = new HttpClient(new NativeMessageHandler());

        public Task<HttpResponseMessage> GetAsync(string url)
        {
            return Client.GetAsync(url);
        }

        public Task<HttpResponseMessage> GetAsync(Uri uri)
        {
            return Client.GetAsync(uri);
        }

        /// <summary>The dictionary becomes the URL's query, each key and value escaped.</summary>
        public Task<HttpResponseMessage> GetAsync(string url, IDictionary<string, string> query)
        {
            var queryString = string.Join("&", query.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value ?? string.Empty)));
            return Client.GetAsync(queryString.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + queryString);
        }
    }
}
