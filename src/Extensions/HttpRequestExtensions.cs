using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using System.Security.Claims;
using System.Text;
using UAParser;

namespace Valmedex.Corelib.Extensions;

public static class HttpRequestExtensions
{
    /// <summary>
    /// Get User's Client Info From User-Agent. 
    /// Uses UAParser. Updated On 2025-05-30
    /// </summary>
    /// <param name="httpRequest"></param>
    /// <returns>UAParser.ClientInfo</returns>
    public static ClientInfo GetClientInfo(this HttpRequest httpRequest)
    {
        var userAgent = httpRequest.Headers.UserAgent;
        return Parser.GetDefault().Parse(userAgent);
    }

    /// <summary>
    /// Get User's Ip Address From http request. 
    /// Uses User's headers.
    /// Updated On 2025-05-30
    /// </summary>
    /// <param name="httpRequest"></param>
    /// <returns>byte[]</returns>
    public static byte[] GetIpAddress(this HttpRequest httpRequest)
    {
        // Priority: front-forwarded-for, x-forwarded-for, X-Real-IP, ar-real-ip, X-VALMEDEX-IP,
        // then the socket address. Forwarded headers keep only their first comma-separated entry.
        var ip = httpRequest.HttpContext.Connection.RemoteIpAddress.ToString();
        // StringValues converts to a string by joining repeated values with commas, so any
        // non-empty occurrence counts.
        if (!string.IsNullOrEmpty(httpRequest.Headers["front-forwarded-for"]))
            ip = httpRequest.Headers["front-forwarded-for"].FirstOrDefault()?.Split(',')[0].Trim();
        else if (!string.IsNullOrEmpty(httpRequest.Headers["x-forwarded-for"]))
            ip = httpRequest.Headers["x-forwarded-for"].FirstOrDefault()?.Split(',')[0].Trim();
        else if (!string.IsNullOrEmpty(httpRequest.Headers["X-Real-IP"]))
            ip = httpRequest.Headers["X-Real-IP"].FirstOrDefault();
        else if (!string.IsNullOrEmpty(httpRequest.Headers["ar-real-ip"]))
            ip = httpRequest.Headers["ar-real-ip"].FirstOrDefault();
        else if (!string.IsNullOrEmpty(httpRequest.Headers["X-VALMEDEX-IP"]))
            ip = httpRequest.Headers["X-VALMEDEX-IP"].FirstOrDefault();
        return Encoding.ASCII.GetBytes(ip);
    }
    /// <summary>
    /// Get User's Ip Address From http request. 
    /// Uses User's headers.
    /// Updated On 2025-05-30
    /// </summary>
    /// <param name="httpRequest"></param>
    /// <returns>string</returns>
    public static string GetIpAddressString(this HttpRequest httpRequest)
    {

        // Same priority as GetIpAddress, but returns text. Unlike HttpExtensions.GetIPAddress,
        // this also honours X-Real-IP.
        if (!string.IsNullOrEmpty(httpRequest.Headers["front-forwarded-for"]))
            return httpRequest.Headers["front-forwarded-for"].FirstOrDefault()?.Split(',')[0].Trim();
        if (!string.IsNullOrEmpty(httpRequest.Headers["x-forwarded-for"]))
            return httpRequest.Headers["x-forwarded-for"].FirstOrDefault()?.Split(',')[0].Trim();
        if (!string.IsNullOrEmpty(httpRequest.Headers["X-Real-IP"]))
            return httpRequest.Headers["X-Real-IP"].FirstOrDefault();
        if (!string.IsNullOrEmpty(httpRequest.Headers["ar-real-ip"]))
            return httpRequest.Headers["ar-real-ip"].FirstOrDefault();
        if (!string.IsNullOrEmpty(httpRequest.Headers["X-VALMEDEX-IP"]))
            return httpRequest.Headers["X-VALMEDEX-IP"].FirstOrDefault();
        return httpRequest.HttpContext.Connection.RemoteIpAddress.ToString();
    }
    /// <summary>
    /// Get User's User-Agent Header. It's SUGGESTED to NOT USE this function!
    /// Updated On 2025-05-30
    /// </summary>
    /// <param name="httpRequest"></param>
    /// <returns>string</returns>
    public static string GetUserAgent(this HttpRequest httpRequest)
    {
        // A missing header gives an empty string; when the header repeats, only the first value is
        // returned.
        return httpRequest.HttpContext.Request.Headers["User-Agent"].FirstOrDefault() ?? "";
    }

    /// <summary>
    /// Get current URL and makes it AMP
    /// Updated On 2025-05-30
    /// </summary>
    /// <param name="httpRequest"></param>
    /// <returns>string</returns>
    public static string GetAmpPath(this HttpRequest httpRequest)
    {
        // Trimming slashes makes "/a/b/" and "/a/b" both give "/a/b/AMP/". The query string is not
        // part of Path, so it is dropped.
        var path = httpRequest.Path.ToString().Trim('/');
        // The site root gives "/AMP/", not "//AMP/", which a browser reads as another host.
        return path.Length == 0 ? "/AMP/" : "/" + path + "/AMP/";
    }
}
