// Stand-in for the modernhttpclient package (ModernHttpClient.NativeMessageHandler), which can't be had here.
// It is a plain HttpClientHandler. When the setting TELLERO_SITE holds a base URL (the device's network
// pointing at this machine), every request is sent there with its path and query unchanged. Pending
// counts the requests under way, which the device reads to know when the app has settled.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        static int _pending;

        public static int Pending => _pending;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var site = Environment.GetEnvironmentVariable("TELLERO_SITE");
            if (!string.IsNullOrWhiteSpace(site) && request.RequestUri != null && request.RequestUri.IsAbsoluteUri)
            {
                request.RequestUri = new Uri(new Uri(site), request.RequestUri.PathAndQuery);
            }
            Interlocked.Increment(ref _pending);
            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Decrement(ref _pending);
            }
        }
    }
}
