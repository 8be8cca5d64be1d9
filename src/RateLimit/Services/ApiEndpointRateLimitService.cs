using Valmedex.Corelib.Enums;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// Service for managing API endpoint rate limiting
/// This is a domain service with no infrastructure dependencies
/// </summary>
public class ApiEndpointRateLimitService : IApiEndpointRateLimitService
{
    private readonly IRedisRateLimitStore _rateLimitStore;
    private readonly IRateLimitKeyGenerator _keyGenerator;
    private readonly IRateLimitConfigurationResolver _configurationResolver;

    public ApiEndpointRateLimitService(
        IRedisRateLimitStore rateLimitStore,
        IRateLimitKeyGenerator keyGenerator,
        IRateLimitConfigurationResolver configurationResolver)
    {
        ArgumentNullException.ThrowIfNull(rateLimitStore);
        ArgumentNullException.ThrowIfNull(keyGenerator);
        ArgumentNullException.ThrowIfNull(configurationResolver);

        _rateLimitStore = rateLimitStore;
        _keyGenerator = keyGenerator;
        _configurationResolver = configurationResolver;
    }

    /// <summary>
    /// Check if a client has exceeded the rate limit for a specific endpoint
    /// </summary>
    public async Task<bool> IsRateLimitExceededAsync(
        string clientIdentifier,
        string endpoint,
        bool isAuthenticated,
        string controller,
        PackageEnum? package = null,
        CancellationToken cancellationToken = default,
        string? group = null,
        bool isGift = false)
    {
        // A blank identifier or endpoint throws instead of being treated as not limited.
        ArgumentException.ThrowIfNullOrWhiteSpace(clientIdentifier);
        ArgumentException.ThrowIfNullOrWhiteSpace(endpoint);

        // First check if rate limiting is enabled for this endpoint
        if (!_configurationResolver.IsRateLimitingEnabled(endpoint, controller, group))
        {
            return false;
        }

        // Get configuration for the endpoint
        bool isFingerprint = isAuthenticated || IsFingerprintClientIdentifier(clientIdentifier);
        // The caller passes the same gift flag that the increment reads from context.IsGift, so the
        // check and the increment resolve the same configuration.
        var configuration = _configurationResolver.GetConfiguration(endpoint, isAuthenticated, controller, package, isFingerprint, isGift, group);
        
        // Generate cache key
        string key = _keyGenerator.GenerateKey(clientIdentifier, endpoint, isAuthenticated, controller, package, group);
       
        // Check if limit is exceeded
        return await _rateLimitStore.IsLimitExceededAsync(key, configuration.RequestLimit, cancellationToken);
    }

    /// <summary>
    /// Increment the request count for a client on a specific endpoint
    /// </summary>
    public async Task IncrementRequestCountAsync(
        RateLimitContext context,
        string clientIdentifier,
        string endpoint,
        bool isAuthenticated,
        PackageEnum? package = null,
        CancellationToken cancellationToken = default)
    {
        // Unlike the check method, this does not validate context. A null context throws
        // NullReferenceException at the first member access.
        ArgumentException.ThrowIfNullOrWhiteSpace(clientIdentifier);
        ArgumentException.ThrowIfNullOrWhiteSpace(endpoint);

        // First check if rate limiting is enabled for this endpoint
        if (!_configurationResolver.IsRateLimitingEnabled(endpoint, context.Controller, context.Group))
        {
            return;
        }

        // Get configuration for the endpoint
        bool isFingerprint = isAuthenticated || context.HasFingerprint;
        var configuration = _configurationResolver.GetConfiguration(endpoint, isAuthenticated, context.Controller, package, isFingerprint, context.IsGift, context.Group);
        
        // Generate cache key
        string key = _keyGenerator.GenerateKey(clientIdentifier, endpoint, isAuthenticated, context.Controller, package, context.Group);
        
        // Increment count
        await _rateLimitStore.IncrementRequestCountAsync(key, configuration.TimeWindow, cancellationToken);
    }

    private static bool IsFingerprintClientIdentifier(string clientIdentifier)
    {
        return clientIdentifier.StartsWith("fingerprint:", StringComparison.OrdinalIgnoreCase);
    }
}
