using System.Net;
using Microsoft.AspNetCore.Http;
using Valmedex.Corelib.Security.ClientIp;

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

    public static string Normalize(HttpRequest? request)
    {
        // Every request without a resolvable address shares this single counter.
        if (request is null)
            return UnknownIpBucket;

        // The client address comes from the trusted-proxy resolver (AddValmedexClientIp):
        // forwarded headers count only when the connection comes from a trusted proxy, since any
        // other client can write a fresh address into them on every request.
        var remoteIp = request.HttpContext is null ? null : request.GetTrustedClientIp().Address;
        // The address is canonicalised so IPv4-mapped and scoped spellings land in one bucket.
        return remoteIp is not null ? Canonicalize(remoteIp) : UnknownIpBucket;
    }

    /// <summary>
    /// Parses one address and returns its canonical form, or <see langword="null"/> when
    /// the value is missing or is not an address at all — which lets a caller fall
    /// through to another candidate instead of collapsing to a shared bucket.
    /// </summary>
    public static string? NormalizeAddress(string? candidate)
    {
        if (string.IsNullOrWhiteSpace(candidate))
            return null;

        var value = candidate.Trim();

        // The bare address is tried first, so an IPv6 literal's colons are never taken for a
        // host:port separator.
        if (IPAddress.TryParse(value, out var bare))
            return Canonicalize(bare);

        // Only an IPv4 or bracketed-IPv6 port is stripped.
        var withoutPort = StripPort(value);
        // Unparsable input returns null rather than the unknown bucket.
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

        // IPAddress.ToString gives a compressed IPv6 form, so "2001:db8:0:0::1" and "2001:db8::1"
        // produce the same bucket.
        return address.ToString();
    }

    private static string? StripPort(string value)
    {
        if (value.StartsWith('['))
        {
            // A lone '[' or an empty host both fail to strip.
            var close = value.IndexOf(']');
            // "[::1]:443" gives "::1". "[]" has close = 1 and yields null.
            return close > 1 ? value[1..close] : null;
        }

        var colon = value.LastIndexOf(':');
        return colon > 0 && value.IndexOf(':') == colon ? value[..colon] : null;
    }
}
