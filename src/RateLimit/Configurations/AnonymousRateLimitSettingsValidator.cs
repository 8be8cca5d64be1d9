/*
 * Checks the bound rate limit settings when options are validated and gathers every problem into
 * one failure, so a bad anonymous limit is found at startup and not while requests are served.
 * Only entries in Endpoints are visited; the default, default-read and default-write
 * configurations are not checked here. The negative-ceiling check runs for every entry. The window
 * and overflow checks run only for entries that opt into the anonymous IP limit.
 */
using Microsoft.Extensions.Options;
using Valmedex.Corelib.RateLimit.Services;

namespace Valmedex.Corelib.RateLimit.Configurations;

/// <summary>
/// Refuses to start on an anonymous limit that would be silently wrong, rather than degrade
/// per request.
/// </summary>
public sealed class AnonymousRateLimitSettingsValidator : IValidateOptions<ApiEndpointRateLimitSettings>
{
    public ValidateOptionsResult Validate(string? name, ApiEndpointRateLimitSettings options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // Failures are collected, not thrown at the first one, so a single startup error lists
        // every misconfigured endpoint.
        var failures = new List<string>();

        foreach (var (endpointName, endpoint) in options.Endpoints)
        {
            // A 0 ceiling is a legitimate "deny all anonymous traffic" control. Only a negative
            // one is nonsense, and only when it was set explicitly - null is the documented
            // fallback request.
            if (endpoint.AnonymousIpRequestsPerWindowSize is < 0)
            {
                failures.Add(
                    $"'{endpointName}': AnonymousIpRequestsPerWindowSize is {endpoint.AnonymousIpRequestsPerWindowSize}. "
                    + $"A ceiling cannot be negative; use 0 to deny all anonymous traffic, or leave it unset for the "
                    + $"×3 fallback.");
            }

            // Entries that do not opt in skip the remaining checks, so their Unauthenticated
            // values may be zero or negative without failing.
            if (!endpoint.IsAnonymousIpLimitEnabled)
            {
                continue;
            }

            if (endpoint.Unauthenticated.WindowSizeMinutes <= 0)
            {
                failures.Add(
                    $"'{endpointName}': opts into the anonymous IP limit but Unauthenticated.WindowSizeMinutes is "
                    + $"{endpoint.Unauthenticated.WindowSizeMinutes}. Every anonymous scope shares this window, so it must be "
                    + $"positive.");
            }

            // A negative ceiling takes the first branch, so it never reaches the overflow check
            // below.
            if (endpoint.Unauthenticated.RequestsPerWindowSize < 0)
            {
                failures.Add(
                    $"'{endpointName}': Unauthenticated.RequestsPerWindowSize is {endpoint.Unauthenticated.RequestsPerWindowSize}. "
                    + $"A ceiling cannot be negative.");
            }
            else if (endpoint.AnonymousIpRequestsPerWindowSize is null
                && (long)endpoint.Unauthenticated.RequestsPerWindowSize * RateLimitConfigurationResolver.AnonymousIpFallbackMultiplier > int.MaxValue)
            {
                // The product is computed as long so it cannot wrap. With the multiplier of 3 that
                // the message reports, 800000000 gives 2400000000, which is above int.MaxValue
                // (2147483647) and fails. An explicit AnonymousIpRequestsPerWindowSize skips this
                // check.
                failures.Add(
                    $"'{endpointName}': the anonymous IP fallback overflows ({endpoint.Unauthenticated.RequestsPerWindowSize} × "
                    + $"3). Configure AnonymousIpRequestsPerWindowSize explicitly.");
            }
        }

        // Fail carries all collected messages, and ValidateOnStart surfaces them together.
        return failures.Count == 0 ? ValidateOptionsResult.Success : ValidateOptionsResult.Fail(failures);
    }
}
