using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Caching.Memory;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Models;
using System.Net;

namespace Valmedex.Corelib.Filters;


public class RequestLimitOtpAttribute : System.Attribute, IActionFilter
{
    public void OnActionExecuting(ActionExecutingContext context)
    {

        string ip = GetUserIP(context.HttpContext.Request);
       

        if (RequestLimitAttribute.IgnoreRequestLimitForIp(ip))
            return;

        var memoryCache = (IMemoryCache)context.HttpContext.RequestServices.GetService(typeof(IMemoryCache));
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

        var now = DateTime.Now;
        var whileAgo = now.AddMinutes(-10);
        int visitCount = 0;
        for (int i = 0; i < requestModel.Time.Count; i++)
        {
            if (requestModel.Time[i] > whileAgo)
            {
                visitCount++;
            }
        }
        if (visitCount > 10 && !ip.StartsWith("5."))
        {

            try
            {
                var hh = "";
                var userAgent = context.HttpContext.Request.GetUserAgent();
                foreach (var key in context.HttpContext.Request.Headers.Keys)
                {
                    if (string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(key, "Cookie", StringComparison.OrdinalIgnoreCase))
                        continue;
                    hh += key + ": " + context.HttpContext.Request.Headers[key].First() + "\n";
                }

                Task.Run(() => StaticHelpers.BaleAsync("OTP: " + ip + " " + visitCount.ToString() + " / " + requestModel.Time.Count.ToString() + "\n" + userAgent + "\n" +
                        context.HttpContext.Request.Path.Value + "\n" + hh));


            }
            catch (Exception)
            {

            }

            var apiResult = new ApiResult(false, ApiResultStatusCode.BadRequest, "به دلیل تلاش‌های بیش از حد، درحال حاضر نمی‌توانید به سایت ورود کنید. لطفا پس از 10 دقیقه تلاش کنید.");
            context.Result = new JsonResult(apiResult) { StatusCode = 200 };

        }
        requestModel.Time.Add(DateTime.Now);
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {

    }
    private string GetUserIP(Microsoft.AspNetCore.Http.HttpRequest Request)
    {

        string IPAddress;
        if (!string.IsNullOrEmpty(Request.Headers["x-forwarded-for"]))
            return IPAddress = Request.Headers["x-forwarded-for"].FirstOrDefault().Split(',')[0].Trim();
        else if (!string.IsNullOrEmpty(Request.Headers["X-Real-IP"]))
            return IPAddress = Request.Headers["X-Real-IP"].FirstOrDefault();
        else if (!string.IsNullOrEmpty(Request.Headers["ar-real-ip"]))
            return IPAddress = Request.Headers["ar-real-ip"].FirstOrDefault();
        else if (!string.IsNullOrEmpty(Request.Headers["X-VALMEDEX-IP"]))
            return IPAddress = Request.Headers["X-VALMEDEX-IP"].FirstOrDefault();

        return Request.HttpContext.Connection.RemoteIpAddress.ToString();
    }

}
