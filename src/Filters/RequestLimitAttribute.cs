/*
 * Throttles requests per client address by keeping a list of timestamps in IMemoryCache and
 * rejecting with 400 once too many fall within the last 30 minutes. OnActionExecuting first lets
 * fixed addresses and agents through without counting them. It then counts the recent timestamps,
 * applies the limit and finally appends the current time, so a rejected request still counts
 * toward later ones. Each cached entry expires after 30 minutes without access.
 * IgnoreRequestLimitForIp is public and static, so the OTP limiter uses the same exemptions.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using OpenTelemetry.Trace;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Security.ClientIp;
using System.Net;

namespace Valmedex.Corelib.Filters;


public class RequestLimitAttribute : System.Attribute, IActionFilter
{
    public void OnActionExecuting(ActionExecutingContext context)
    {
        Tracer.CurrentSpan.AddEvent("RequestLimitAttribute_start");
        string ip = GetUserIP(context.HttpContext.Request);
        if (IgnoreRequestLimitForIp(ip))
            return;

        string userAgent = context.HttpContext.Request.GetUserAgent();

        if (ip.StartsWith("203.0.113.") || ip.StartsWith("192.168.100.") || userAgent == "axios/0.21.4" && ip == "127.0.0.1" || (userAgent.StartsWith("Uptime-Kuma") && ip.StartsWith("203.0.113.18") || ip.StartsWith("10.0.10.")))
        {
            return;
        }

        // The cached RequestModel is one object shared by every request from the same address. A
        // new entry is stored before counting, so concurrent requests from that address find and
        // share it.
        var memoryCache = context.HttpContext.RequestServices.GetService<IMemoryCache>();
        RequestModel requestModel;
        if (!memoryCache.TryGetValue("request" + ip, out requestModel))
        {

            requestModel = new RequestModel()
            {
                Ip = ip,
                Time = new List<DateTime>()
            };
            // Save data in cache.
            memoryCache.Set("request" + ip, requestModel,
                         new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(30)));
        }


        // Local time is used both for the window and for the stored stamps. Timestamps older than
        // 30 minutes stay in the list but are no longer counted.
        var now = DateTime.Now;
        var whileAgo = now.AddMinutes(-30);
        int visitCount = 0;
        // Requests from one IP share this list, so reads and writes take its lock.
        lock (requestModel.Time)
            for (int i = 0; i < requestModel.Time.Count; i++)
            {
                if (requestModel.Time[i] > whileAgo)
                {
                    visitCount++;
                }
            }

        if (context.HttpContext.Request.Headers.ContainsKey("Referer") &&
            context.HttpContext.Request.Headers["Referer"].First().Contains("rasm.io"))
        {
            var apiResult = new ApiResult(false, ApiResultStatusCode.BadRequest, "تعداد صفحات بازدید شده شما زیاد بوده. لطفا دقایقی صبر کنید سپس دوباره امتحان کنید: " + ip);
            context.Result = new JsonResult(apiResult) { StatusCode = StatusCodes.Status400BadRequest };
            return;
        }
        if (context.HttpContext.Request.Headers.ContainsKey("Authorization"))
        {
            // Requests with an Authorization header get ten times the allowance: 195 recent stamps
            // become 19 and pass, while 200 become 20 and are rejected.
            visitCount = visitCount / 10;
        }
        if (visitCount > 19)
        {

            try
            {
                // A client whose address resolves to a Google host, and back to the same address,
                // is let through; returning here also skips adding a timestamp. Any DNS failure is
                // swallowed, and the request is then rejected as usual.
                string hostname = Dns.GetHostEntry(ip).HostName;
                if (hostname.EndsWith("google.com") || hostname.EndsWith("googlebot.com"))
                {
                    if (Dns.GetHostEntry(hostname).AddressList.First().ToString() == ip)
                    {
                        return;
                    }
                }

            }
            catch (Exception)
            {

            }

            // A notification goes out only when the stored count is a multiple of ten.
            // Authorization and Cookie headers are left out of it, and it runs in the background
            // without being awaited.
            if (requestModel.Time.Count % 10 == 0)
            {
                var headers = "";
                foreach (var key in context.HttpContext.Request.Headers.Keys)
                {
                    if (string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase))
                        continue;
                    headers += key + ": " + context.HttpContext.Request.Headers[key].First() + "\n";
                }
                // The path is read now: the background task may run after the request has ended.
                var path = context.HttpContext.Request.Path.Value;
                Task.Run(() => StaticHelpers.BaleAsync("R: " + ip + " " + visitCount.ToString() + " / " + requestModel.Time.Count.ToString() + "\n" + userAgent + "\n" +
                        path + "\n" + headers));

            }

            var apiResult = new ApiResult(false, ApiResultStatusCode.BadRequest, "تعداد صفحات بازدید شده شما زیاد بوده. لطفا دقایقی صبر کنید سپس دوباره امتحان کنید: " + ip);
            context.Result = new JsonResult(apiResult) { StatusCode = StatusCodes.Status400BadRequest };

        }
        // Rejected requests reach this line too, so continued retries keep the count high.
        lock (requestModel.Time)
            requestModel.Time.Add(DateTime.Now);
        Tracer.CurrentSpan.AddEvent("RequestLimitAttribute_End");
    }
    
    public static bool IgnoreRequestLimitForIp(string ip)
    {
        // Strictly between 203.0.113.20 and 203.0.113.29, compared as numbers.
        if (IPAddress.TryParse(ip, out var address) && address.GetAddressBytes() is [203, 0, 113, > 20 and < 29]) {
            return true;
        }
        // This is an exact string match only, so another textual form of the same address is not
        // matched.
        return new[] { "203.0.113.196", "203.0.113.82", "203.0.113.1", "203.0.113.190", "203.0.113.191", "203.0.113.10" }.Contains(ip);
    }
    public void OnActionExecuted(ActionExecutedContext context)
    {

    }


    private string GetUserIP(HttpRequest request)
    {
        // Forwarded headers count only behind a trusted proxy (AddValmedexClientIp); otherwise the
        // connection's own address is used, since a client can write any header it likes.
        return request.GetTrustedClientIpString();
    }
}
