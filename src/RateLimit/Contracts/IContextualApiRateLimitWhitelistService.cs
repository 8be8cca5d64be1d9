namespace Valmedex.Corelib.RateLimit.Contracts;

/// <summary>
/// Implemented by the whitelist decorator for cached contextual lookups. The existing broad
/// whitelist contract remains intact for legacy Redis service registrations.
/// </summary>
public interface IContextualApiRateLimitWhitelistService : IApiRateLimitWhitelistService
{
    /// <summary>
    /// Validates an already-canonical IP against a versioned, TTL-bounded DTO cache.
    /// Positive and negative outcomes distinguish Google evidence from non-Google DNS
    /// ownership evidence. A configured fresh Redis DTO is authoritative, including a
    /// non-Crawler failure; only actual Redis read-path absence/failure permits
    /// in-memory visibility, which is itself bounded by the same TTL contract.
    /// Any outage-admitted request visibly loses positive whitelist authority.
    /// </summary>
    Task<bool> IsWhitelistedAsync(
                string endpoint,
                string canonicalIpAddress,
                string? userAgent,
                CancellationToken cancellationToken = default);

    /// <summary>
    /// Evaluates only the sanitized User-Agent through the same cache and DNS contract.
    /// An empty, uncached or non-Crawler signal cannot grant an IP-range user-agent policy.
    /// </summary>
    Task<bool> IsUserAgentWhitelistedAsync(
                string? userAgent,
                string canonicalIpAddress,
                CancellationToken cancellationToken = default);
}
