using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// Reduces a request to one canonical textual bucket for the shared anonymous IP
/// limiter. Every spelling of the same client address must derive an identical bucket,
/// or the cap splits in two: <c>::ffff:10.0.0.1</c> is a textual spelling of
/// <c>10.0.0.1</c>, not a different address.
/// </summary>
public static class RateLimitIpNormalizer
{
    /// <summary>
    /// One bucket for every request with no usable network peer.
    /// </summary>
    public const string UnknownIpBucket = "unknown";

    /// <summary>
    /// Forwarded headers checked for the client address, in priority order. The standard
    /// <c>Forwarded</c> header (RFC 7239, <c>for=192.0.2.1</c>) is not parsed.
    /// </summary>
    private static readonly string[] ForwardedHeaders =
    [
        "front-forwarded-for",
        "x-forwarded-for",
        "X-Real-IP",
        "ar-real-ip",
        "X-VALMEDEX-IP"
    ];

    public static string Normalize(HttpRequest? request)
    {
        if (request is null)
            return UnknownIpBucket;

        // First forwarded header wins in priority order. An absent, empty, or
        // unparsable value falls through to the next header and finally the socket peer.
        foreach (var header in ForwardedHeaders)
        {
            if (!request.Headers.TryGetValue(header, out var values))
                continue;

            var normalized = NormalizeAddress(TakeFirstChainEntry(values.FirstOrDefault()));
            if (normalized is not null)
                return normalized;
        }

        var remoteIp = request.HttpContext?.Connection?.RemoteIpAddress;
        return remoteIp is not null ? Canonicalize(remoteIp) : UnknownIpBucket;
    }

    /// <summary>Uses only the first entry of a comma-joined <c>X-Forwarded-For</c> chain.</summary>
    private static string? TakeFirstChainEntry(string? headerValue)
    {
        if (string.IsNullOrWhiteSpace(headerValue))
            return null;

        var comma = headerValue.IndexOf(',');
        return comma < 0 ? headerValue : headerValue[..comma];
    }

    /// <summary>
    /// Parses one address and returns its canonical form, or <see langword="null"/> when
    /// the value is missing or is not an address at all — which lets the caller fall
    /// through to the next header candidate instead of collapsing to a shared bucket.
    /// </summary>
    public static string? NormalizeAddress(string? candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
            return null;

        var value = candidate.Trim();

        if (IPAddress.TryParse(value, out var bare))
            return Canonicalize(bare);

        // Only an IPv4 or bracketed-IPv6 port is stripped.
        var withoutPort = StripPort(value);
        return withoutPort is not null && IPAddress.TryParse(withoutPort, out var addressWithoutPort)
            ? Canonicalize(addressWithoutPort)
            : null;
    }

    private static string Canonicalize(IPAddress address)
    {
        // ::ffff:a.b.c.d carries an IPv4 address; unmap it so both spellings share a
        // bucket. Every other IPv6 address keeps its full 128 bits.
        if (address.IsIPv4MappedToIPv6)
        {
            address = address.MapToIPv4();
        }
        else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && address.ScopeId != 0)
        {
            // scopeid is meaningless outside the sending host and only fragments the bucket.
            address = new IPAddress(address.GetAddressBytes());
        }

        return address.ToString();
    }

    private static string? StripPort(string value)
    {
        if (value.StartsWith('['))
        {
            // A lone '[' or an empty host both fail to strip.
            var close = value.IndexOf(']');
            return close > 1 ? value[1..close] : null;
        }

        var colon = value.LastIndexOf(':');
        return colon > 0 && value.IndexOf(':') == colon ? value[..colon] : null;
    }
}
