using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Contracts;

/// <summary>
/// Reserves the request counters a rate-limited request was found to be under, atomically across
/// every scope the request touches.
///
/// This is its own interface rather than part of <see cref="IRedisRateLimitStore"/>: the
/// simple-hit-impact and anti-gift limiters keep the per-key atomicity under <c>LockToken</c>,
/// which is correct there and must not have its blast radius widened to theirs.
/// </summary>
public interface IAtomicRedisRateLimitStore : IRedisRateLimitStore
{
    /// <summary>
    /// Consumes one unit from every supplied scope, or from none. A denial identifies the scope
    /// that was already exhausted and reports the fixed-window boundary that will reset it.
    /// </summary>
    Task<RateLimitAcquisitionResult> TryAcquireAsync(IReadOnlyList<RateLimitScopeRequest> scopes, CancellationToken cancellationToken = default);
}
