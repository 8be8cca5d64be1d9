/*
 * Configuration contract whose GetConfiguration selects settings by endpoint, controller,
 * authentication, package, fingerprint presence, gift flag and group. IsRateLimitingEnabled has a
 * global overload and a per-endpoint overload.
 */
using Valmedex.Corelib.Enums;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Contracts;
public interface IRateLimitConfigurationResolver
{
    RateLimitConfiguration GetConfiguration(string endpoint, bool isAuthenticated, string controller, PackageEnum? package = null, bool hasFingerprint = true, bool isGift = false, string? group = null);

    bool IsRateLimitingEnabled();

    bool IsGiftEnabled();

    bool IsRateLimitingEnabled(string endpoint, string? controller = null, string? group = null);

    Task<bool> IsRequestWhitelisted(string endpoint, string ipAddress, string userAgent);
}
