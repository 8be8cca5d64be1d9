/*
 * Anonymous-caller contract with three parts: a synchronous policy lookup by endpoint, controller
 * and optional group, a global enabled check, and an asynchronous whitelist test on a canonical IP
 * and an optional user agent.
 */
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Contracts;

/// <summary>
/// Resolves anonymous IP policies from runtime ApiEndpoints keys.
/// </summary>
public interface IAnonymousRateLimitPolicyResolver
    {
        AnonymousRateLimitPolicy ResolveAnonymousPolicy(string endpoint, string controller, string? group = null);

        bool HasAnyAnonymousIpLimitEnabled();
        
        Task<bool> IsRequestWhitelistedAsync(string endpoint, string canonicalIpAddress, string? userAgent, CancellationToken cancellationToken = default);
    }
