/*
 * Reads client details from an HTTP request: locale from a custom header, user agent, fingerprint,
 * and the client IP. The IP is looked up in a fixed order of forwarding headers, then the
 * connection's remote address.
 */
using Microsoft.AspNetCore.Http;
using Valmedex.Corelib.Enums;
using System.Net;

namespace Valmedex.Corelib.Extensions;

public static class HttpExtensions
{
    public static string GetLocale(this HttpRequest request)
        => request.Headers["valmedex-locale"].FirstOrDefault() ?? "fa-IR";
    /// <summary>
    /// Only "en-us" in any letter case gives English; a missing or any other header gives Farsi.
    /// </summary>
    public static Locale GetLocaleType(this HttpRequest request)
        => (request.Headers["valmedex-locale"].FirstOrDefault()?.ToLower()) switch
        {
            "en-us" => Locale.English,
            _ => Locale.Farsi,
        };

    private static string? GetHeaderIP(HttpRequest request, string headerKey, bool splitComma = false)
    {
        if (!request.Headers.TryGetValue(headerKey, out var values)) return null;

        var ip = values.FirstOrDefault();
        if (!string.IsNullOrEmpty(ip) & splitComma) ip = ip!.Split(',')[0].Trim();
        return ip;
    }

    public static byte[] GetIPAddressBytes(this HttpRequest request)
    {
        var ip = request.GetIPAddress();
        if (string.IsNullOrEmpty(ip)) return Array.Empty<byte>();

        try
        {
            // Yields 4 bytes for IPv4 and 16 for IPv6; text that does not parse as an address
            // gives an empty array.
            return IPAddress.Parse(ip).GetAddressBytes();
        }
        catch
        {
            return Array.Empty<byte>();
        }
    }

    public static string GetIPAddress(this HttpRequest request)
    {
        if (request is null) throw new ArgumentNullException(nameof(request));

        // The first header present wins, even over the socket address; a present but empty value
        // is returned as is.
        var ip = GetHeaderIP(request, "front-forwarded-for", splitComma: true)
            ?? GetHeaderIP(request, "x-forwarded-for", splitComma: true)
            ?? GetHeaderIP(request, "AR_REAL_IP")
            ?? GetHeaderIP(request, "X-VALMEDEX-IP")
            ?? request.HttpContext.Connection.RemoteIpAddress?.ToString();

        if (string.IsNullOrEmpty(ip)) return string.Empty;
        return ip;
    }

    public static string GetAgent(this HttpRequest request)
        => request.Headers["User-Agent"].ToString();

    public static string? GetFingerPrint(this HttpRequest request)
        => request.Headers["Fingerprint"].FirstOrDefault();
}
