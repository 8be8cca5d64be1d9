/*
 * Contract for building rate limit storage keys for clients, per-user patterns and anonymous
 * scopes.
 */
using Valmedex.Corelib.Enums;
using Valmedex.Corelib.RateLimit.Models;
using Valmedex.Corelib.RateLimit.Services;

namespace Valmedex.Corelib.RateLimit.Contracts;

public interface IRateLimitKeyGenerator
{
    /// <summary>
    /// Package and group are optional, and each defaults to null.
    /// </summary>
    public string GenerateKey(
        string clientIdentifier,
        string endpoint,
        bool isAuthenticated,
        string controller,
        PackageEnum? package = null,
        string? group = null);

    string GenerateUserPattern(string userId);

    /// <summary>
    /// Key for one scope of the anonymous dual limit.
    /// </summary>
    public string GenerateAnonymousScopeKey(
        RateLimitScope scope,
        string identity,
        string endpoint,
        string controller,
        string? group = null)
    {
        // A default interface implementation, so implementers get the shared anonymous scope key
        // format from RateLimitKeyNaming without overriding this member.
        return RateLimitKeyNaming.BuildAnonymousScopeKey(scope, identity, endpoint, controller, group);
    }
}
