using Valmedex.Corelib.Enums;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Contracts;
/// <summary>
/// Counting and checking are two separate calls. Nothing in this contract makes the check and the
/// increment atomic together.
/// </summary>
public interface IApiEndpointRateLimitService
{
    /// <summary>
    /// The group and isGift parameters come after cancellationToken, so passing them by name keeps
    /// the call clear. isGift must match the context.IsGift that the increment reads.
    /// </summary>
    Task<bool> IsRateLimitExceededAsync(string clientIdentifier, string endpoint, bool isAuthenticated, string controller, PackageEnum? package = null, CancellationToken cancellationToken = default, string? group = null, bool isGift = false);

    Task IncrementRequestCountAsync(RateLimitContext context, string clientIdentifier, string endpoint, bool isAuthenticated, PackageEnum? package = null, CancellationToken cancellationToken = default);
}
