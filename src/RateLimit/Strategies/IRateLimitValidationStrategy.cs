/*
 * Strategy contract that judges a RateLimitContext together with an int status code and returns a
 * RateLimitResult asynchronously.
 */
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Strategies;

public interface IRateLimitValidationStrategy
{
    Task<RateLimitResult> ValidateRequestAsync(RateLimitContext context, int statusCode, CancellationToken cancellationToken = default);
}
