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
    /// The group parameter comes after cancellationToken, so passing it by name keeps the call
    /// clear.
    /// </summary>
    Task<bool> IsRateLimitExceededAsync(string clientIdentifier, string endpoint, bool isAuthenticated, string controller, PackageEnum? package = null, CancellationToken cancellationToken = default, string? group = null);

    Task IncrementRequestCountAsync(RateLimitContext context, string clientIdentifier, string endpoint, bool isAuthenticated, PackageEnum? package = null, CancellationToken cancellationToken = default);
}
