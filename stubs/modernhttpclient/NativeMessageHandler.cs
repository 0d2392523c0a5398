// Stand-in for the modernhttpclient package (ModernHttpClient.NativeMessageHandler), which can't be had here.
// It is a plain HttpClientHandler. When the setting TELLERO_SITE holds a base URL (the device's network
// pointing at this machine), every request is sent there with its path and query unchanged.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var site = Environment.GetEnvironmentVariable("TELLERO_SITE");
            if (!string.IsNullOrWhiteSpace(site) && request.RequestUri != null && request.RequestUri.IsAbsoluteUri)
            {
                request.RequestUri = new Uri(new Uri(site), request.RequestUri.PathAndQuery);
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
