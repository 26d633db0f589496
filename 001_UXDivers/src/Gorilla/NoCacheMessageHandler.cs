/*
 * HTTP handler that asks the server and any proxy for a fresh answer on every request, so images
 * edited on the developer's machine are fetched again.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UXDivers.Gorilla
{
    internal class NoCacheMessageHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
            request.Headers.Pragma.ParseAdd("no-cache");
            return base.SendAsync(request, cancellationToken);
        }
    }
}
