using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Security.ClientIp;
using System.Net;

namespace Valmedex.Corelib.Filters;


/// <summary>
/// A separate counter for OTP attempts: more than 10 within 10 minutes are refused.
/// </summary>
public class RequestLimitOtpAttribute : System.Attribute, IActionFilter
{
    public void OnActionExecuting(ActionExecutingContext context)
    {

        string ip = GetUserIP(context.HttpContext.Request);
       

        if (RequestLimitAttribute.IgnoreRequestLimitForIp(ip))
            return;

        var memoryCache = context.HttpContext.RequestServices.GetService<IMemoryCache>();
        RequestModel requestModel;
        // OTP attempts have a key of their own, apart from the page visits that [RequestLimit] counts.
        if (!memoryCache.TryGetValue("requestOtp" + ip, out requestModel))
        {

            requestModel = new RequestModel()
            {
                Ip = ip,
                Time = new List<DateTime>()
            };
            // Save data in cache.
            memoryCache.Set("requestOtp" + ip, requestModel,
                         new MemoryCacheEntryOptions().SetSlidingExpiration(TimeSpan.FromMinutes(30)));

        }

        var now = DateTime.Now;
        // The window is 10 minutes, while the cache entry's sliding expiry is 30 minutes.
        var whileAgo = now.AddMinutes(-10);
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
        // The 11th recent attempt is the first refused. IPs starting with "5." are never refused
        // here but are still recorded.
        if (visitCount > 10 && !ip.StartsWith("5."))
        {

            // Unlike RequestLimit, a notification is sent on every refused attempt. Failures while
            // building it are swallowed, and the refusal still follows.
            try
            {
                var headers = "";
                var userAgent = context.HttpContext.Request.GetUserAgent();
                foreach (var key in context.HttpContext.Request.Headers.Keys)
                {
                    if (string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase))
                        continue;
                    headers += key + ": " + context.HttpContext.Request.Headers[key].First() + "\n";
                }

                // The path is read now: the background task may run after the request has ended.
                var path = context.HttpContext.Request.Path.Value;
                Task.Run(() => StaticHelpers.BaleAsync("OTP: " + ip + " " + visitCount.ToString() + " / " + requestModel.Time.Count.ToString() + "\n" + userAgent + "\n" +
                        path + "\n" + headers));


            }
            catch (Exception)
            {

            }

            var apiResult = new ApiResult(false, ApiResultStatusCode.BadRequest, "به دلیل تلاش‌های بیش از حد، درحال حاضر نمی‌توانید به سایت ورود کنید. لطفا پس از 10 دقیقه تلاش کنید.");
            // The refusal is sent with status 200, so clients must read isSuccess rather than the
            // HTTP status.
            context.Result = new JsonResult(apiResult) { StatusCode = StatusCodes.Status200OK };

        }
        // Refused attempts count too, which keeps the block in force while attempts continue.
        lock (requestModel.Time)
            requestModel.Time.Add(DateTime.Now);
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
