/*
 * Sends a GET and reports whether the reply looks like a successful sync: status 200, a body
 * containing failed":0, and no _id":null. Any exception, including a timeout, ends in false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Polly;

namespace Valmedex.Corelib.Helpers
{
    public static class CallApi
    {
        public static async Task<bool> GetSyncAsync(string url)
        {
            var httpStatusCodesWorthRetrying = new[] {
                System.Net.HttpStatusCode.RequestTimeout, // 408 
                System.Net.HttpStatusCode.InternalServerError, // 500
                System.Net.HttpStatusCode.BadGateway, // 502
                System.Net.HttpStatusCode.ServiceUnavailable, // 503
                System.Net.HttpStatusCode.GatewayTimeout // 504
            };
            // One try plus up to five immediate retries on HttpRequestException or the statuses
            // above; after the last retry, that response or exception passes through.
            var retryPolicy = Policy
                .Handle<HttpRequestException>()
                .OrResult<HttpResponseMessage>(r => httpStatusCodesWorthRetrying.Contains(r.StatusCode))
                .RetryAsync(5);

            // The five-second timeout is per attempt and surfaces as a cancellation, which the
            // policy does not handle, so no retry follows it.
            using var client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(5)
            };
            ProductInfoHeaderValue userAgent = new ProductInfoHeaderValue("Renterix", "1.0");
            client.DefaultRequestHeaders.UserAgent.Add(userAgent);
            try
            {
                using var result = await retryPolicy.ExecuteAsync(async ct =>
                   {

                       return    await client.GetAsync(url, ct);
                   }, CancellationToken.None);
                   // The checks below are plain substring matches on the raw body text.
                   var content = await result.Content.ReadAsStringAsync();
                   return result.StatusCode == HttpStatusCode.OK
                       && content.Contains("failed\":0")
                       && !content.Contains("_id\":null");
            }
            catch
            {
                return false;
            }
        }
    }
}
