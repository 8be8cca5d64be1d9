using Microsoft.Extensions.Options;
using Valmedex.Corelib.Enums;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Exceptions;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// Сервис для получения конфигурации rate limiting на основе эндпоинта и пакета пользователя
/// </summary>
public class RateLimitConfigurationResolver : IRateLimitConfigurationResolver, IAnonymousRateLimitPolicyResolver
{
    /// <summary>
    /// Conservative multiplier applied to the per-fingerprint quota when a policy doesn't configure an
    /// explicit <c>AnonymousIpRequestsPerWindowSize</c>. It only bounds an IP that enumerates
    /// fingerprints against an endpoint where the shared-IP limit is enabled — NAT-shared legitimate
    /// clients are still covered by their own fingerprint buckets.
    /// </summary>
    public const int AnonymousIpFallbackMultiplier = 3;

    private readonly ApiEndpointRateLimitSettings _settings;
    private readonly IApiRateLimitWhitelistService _whitelistService;

    /// <summary>
    /// Конструктор сервиса конфигурации rate limiting
    /// </summary>
    /// <param name="settings">Настройки rate limiting из appsettings</param>
    /// <param name="whitelistService"></param>
    public RateLimitConfigurationResolver(
        IOptions<ApiEndpointRateLimitSettings> settings,
        IApiRateLimitWhitelistService whitelistService)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(whitelistService);

        _settings = settings.Value;
        _whitelistService = whitelistService;
    }

    /// <inheritdoc/>
    public RateLimitConfiguration GetConfiguration(string endpoint, bool isAuthenticated, string controller, PackageEnum? package = null, bool hasFingerprint = true, bool isGift = false, string? group = null)
    {
        // Resolved once for every branch below. With no exact key match, a read or write category
        // default is used, then DefaultEndpoint.
        var endpointConfig = GetEndpointConfiguration(controller, endpoint, group);

        // Anonymous callers never reach the gift or package tiers. Without a fingerprint they get
        // the global no-fingerprint limit (at least 1) over this endpoint's unauthenticated
        // window.
        if (!isAuthenticated)
        {
            if (!hasFingerprint)
                return GetConfigurationForUnauthenticatedWithoutFingerprint(endpointConfig);
            return MapToConfiguration(endpointConfig.Unauthenticated);
        }

        // Gift limits take precedence over the package tier only while gifting is globally
        // enabled. Otherwise a gift caller is rated by package.
        if (isGift && _settings.IsGiftEnabled)
            return MapToConfiguration(endpointConfig.Gift);

        // GetPackageTier maps Unlimited to "corporate", so Unlimited shares the Corporate limits.
        // A null or unlisted package falls to Free.
        var packageTier = GetPackageTier(package);
        return packageTier switch
        {
            "person" => MapToConfiguration(endpointConfig.Person),
            "company" => MapToConfiguration(endpointConfig.Company),
            "corporate" => MapToConfiguration(endpointConfig.Corporate),
            "unlimited" => MapToConfiguration(endpointConfig.Corporate),
            _ => MapToConfiguration(endpointConfig.Free)
        };
    }


    /// <inheritdoc/>
    public bool IsRateLimitingEnabled()
    {
        return _settings.IsEnabled;
    }
    
    /// <inheritdoc/>
    public bool IsGiftEnabled()
    {
        return _settings.IsGiftEnabled;
    }

    /// <summary>
    /// Проверяет, включен ли rate limiting для конкретного эндпоинта
    /// </summary>
    /// <param name="endpoint">Название эндпоинта</param>
    /// <param name="controller">Название контроллера</param>
    /// <returns>True если rate limiting включен для эндпоинта</returns>
    public bool IsRateLimitingEnabled(string endpoint, string? controller = null, string? group = null)
    {
        if (!_settings.IsEnabled)
            return false;

        // Every key built here is lower-case, so a configured key written in another case matches
        // only if the dictionary itself ignores case.
        var endpointLower = endpoint.ToLowerInvariant();

        // Проверяем специфичные настройки эндпоинта
        var endpointKey = BuildEndpointKey(controller, endpointLower, group);
        // An explicit entry enables limiting whatever the category flags below say.
        if (_settings.Endpoints.ContainsKey(endpointKey))
            return true;

        // Проверяем обратную совместимость для эндпоинтов без контроллера
        if (_settings.Endpoints.ContainsKey(endpointLower))
            return true;

        // Проверяем по категории операций
        if (IsReadOperation(endpointLower))
            return _settings.IsReadEndpointEnabled;

        // Read is tested first, so a name matching both lists counts as read. For example,
        // "getupdates" contains both "get" and "update".
        if (IsWriteOperation(endpointLower))
            return _settings.IsWriteEndpointEnabled;

        // Reached only by names matching neither pattern list.
        return _settings.IsDefaultEndpointEnabled;
    }

    /// <inheritdoc/>
    public async Task<bool> IsRequestWhitelisted(string endpoint, string ipAddress, string userAgent)
    {
        return await _whitelistService.IsWhitelisted(endpoint, ipAddress, userAgent);
    }

    /// <inheritdoc/>
    public async Task<bool> IsRequestWhitelistedAsync(string endpoint, string canonicalIpAddress, string userAgent, CancellationToken cancellationToken = default)
    {
        // Prefer the contextual path so the AnonymousIpLimitEnabled gate applies; fall back to
        // the bare check only if a replaced IApiRateLimitWhitelistService doesn't implement it.
        if (_whitelistService is IContextualApiRateLimitWhitelistService contextual)
            return await contextual.IsWhitelistedAsync(endpoint, canonicalIpAddress, userAgent, cancellationToken);

        return await _whitelistService.IsWhitelisted(endpoint, canonicalIpAddress, userAgent);
    }

    /// <summary>
    /// Determines whether any configured policy gates the anonymous IP limit. Boot-time validation uses
    /// it to decide if the shared-IP limiter must be registered even with no base IP policy. The
    /// default, default-read and default-write configurations count too, since unmatched endpoints
    /// fall back to them.
    /// </summary>
    public bool HasAnyAnonymousIpLimitEnabled()
        => _settings.HasAnyAnonymousIpLimitEnabled();

    /// <summary>
    /// Resolves the static anonymous policy (both limits + window) for the named policy. See the
    /// interface for precedence rules. The IP ceiling defaults to
    /// <c>fingerprint × AnonymousIpFallbackMultiplier</c> when the policy doesn't configure one.
    /// </summary>
    public AnonymousRateLimitPolicy ResolveAnonymousPolicy(string endpoint, string controller, string? group = null)
    {
        // Only the endpoint is checked. A blank controller with no group gives a key of the
        // lower-cased endpoint alone.
        ArgumentException.ThrowIfNullOrWhiteSpace(endpoint);

        // The same key as the configuration lookup uses, so an error message names the exact entry
        // to fix.
        var policyKey = BuildEndpointKey(controller, endpoint, group);
        var endpointConfig = GetEndpointConfiguration(controller, endpoint, group);

        var fingerprintLimit = endpointConfig.Unauthenticated.RequestsPerWindowSize;
        // A global setting, not per-endpoint, and never below 1.
        var noFingerprintLimit = ResolveNoFingerprintRequestLimit();

        var minutes = endpointConfig.Unauthenticated.WindowSizeMinutes;
        var ipLimitEnabled = endpointConfig.IsAnonymousIpLimitEnabled;

        // The ceiling is derived even for a disabled policy. Any throw for a bad value happens
        // only when ipLimitEnabled is true.
        var (ipRequestLimit, ipLimitIsFallback) = ResolveAnonymousIpRequestLimit(
            endpointConfig, fingerprintLimit, policyKey, ipLimitEnabled);

        // These checks apply only to an enabled IP limit. A disabled policy may carry a zero or
        // negative window or limit and still resolves.
        if (ipLimitEnabled)
        {
            if (minutes <= 0)
                throw new RateLimitConfigurationException(
                    $"Rate limit policy '{policyKey}' opts into the anonymous IP limit but its Unauthenticated.WindowSizeMinutes is {minutes}. A positive window is required.");

            if (fingerprintLimit < 0)
                throw new RateLimitConfigurationException(
                    $"Rate limit policy '{policyKey}' has a negative Unauthenticated.RequestsPerWindowSize ({fingerprintLimit}).");
        }

        // For a disabled policy with minutes <= 0, TimeWindow is zero or a negative TimeSpan.
        return new AnonymousRateLimitPolicy
        {
            PolicyKey = policyKey,
            IsEnabled = ipLimitEnabled,
            FingerprintRequestLimit = fingerprintLimit,
            NoFingerprintRequestLimit = noFingerprintLimit,
            IpRequestLimit = ipRequestLimit,
            IpRequestLimitIsFallback = ipLimitIsFallback,
            TimeWindow = TimeSpan.FromMinutes(minutes)
        };
    }

    /// <summary>
    /// Resolves the shared-IP ceiling and whether it is the fingerprint-derived fallback. Only a
    /// policy without an explicit ceiling takes the multiplied fallback.
    /// </summary>
    private static (int IpRequestLimit, bool IpLimitIsFallback) ResolveAnonymousIpRequestLimit(
        ApiEndpointConfig endpointConfig,
        int fingerprintLimit,
        string policyKey,
        bool isEnabled)
    {
        // An explicit value, including 0, always wins over the fallback. A negative one throws
        // only when the limit is enabled.
        if (endpointConfig.AnonymousIpRequestsPerWindowSize is { } configured)
        {
            if (configured < 0 && isEnabled)
                throw new RateLimitConfigurationException(
                    $"Rate limit policy '{policyKey}' has a negative AnonymousIpRequestsPerWindowSize ({configured}).");
            return (configured, false);
        }

        // Example: a fingerprint limit of 100 gives a ceiling of 300. checked makes anything above
        // 715827882 throw instead of wrapping negative. A negative fingerprint limit yields a
        // negative ceiling here, which ResolveAnonymousPolicy rejects when enabled.
        try
        {
            // On overflow an enabled policy gets a configuration exception, and a disabled one
            // gets int.MaxValue.
            return (checked(fingerprintLimit * AnonymousIpFallbackMultiplier), true);
        }
        catch (OverflowException ex) when (isEnabled)
        {
            // Only a policy that opts in needs a valid ceiling; a disabled policy stays stored-unused.
            throw new RateLimitConfigurationException(
                $"Rate limit policy '{policyKey}' cannot derive its anonymous IP ceiling: " +
                $"{fingerprintLimit} × {AnonymousIpFallbackMultiplier} overflows. Configure AnonymousIpRequestsPerWindowSize explicitly.",
                ex);
        }
        catch (OverflowException)
        {
            // Drained policy (enforcement disabled): the ceiling is stored but unread, and the
            // guidance above is irrelevant — the policy is off and nothing needs changing.
            return (int.MaxValue, true);
        }
    }

    #region Private

    /// <summary>
    /// Получает конфигурацию эндпоинта по названию контроллера и метода
    /// </summary>
    /// <param name="controller">Название контроллера (опционально для обратной совместимости)</param>
    /// <param name="endpoint">Название эндпоинта/метода</param>
    /// <returns>Конфигурация эндпоинта или дефолтная</returns>
    private ApiEndpointConfig GetEndpointConfiguration(string controller, string endpoint, string? group = null)
    {
        // An exact key match wins. Otherwise the category is matched against the whole built key,
        // so controller or group text counts too.
        var endpointKey = BuildEndpointKey(controller, endpoint, group);

        if (_settings.Endpoints.TryGetValue(endpointKey, out var config))
            return config;

        // Fallback to category-based defaults
        var categoryDefault = GetDefaultConfigurationByCategory(endpointKey);
        // Neither read nor write matched.
        return categoryDefault ?? _settings.DefaultEndpoint;
    }

    /// <summary>
    /// Строит ключ эндпоинта для поиска в конфигурации. When a valid explicit group is
    /// provided, it takes precedence over controller/method reflection.
    /// </summary>
    private static string BuildEndpointKey(string? controller, string endpoint, string? group = null)
    {
        // A group replaces controller and endpoint entirely, so every endpoint naming that group
        // shares one entry. Without a group, "Auth" + "Login" gives "auth.login".
        if (!string.IsNullOrWhiteSpace(group))
            return group.ToLowerInvariant();

        var endpointLower = endpoint.ToLowerInvariant();

        if (!string.IsNullOrWhiteSpace(controller))
            return $"{controller.ToLowerInvariant()}.{endpointLower}";

        return endpointLower;
    }

    /// <summary>
    /// Get default configuration by operation category when specific endpoint config is not found
    /// </summary>
    private ApiEndpointConfig? GetDefaultConfigurationByCategory(string endpoint)
    {
        ApiEndpointConfig? categoryDefault = null;

        // A missing category-specific default falls back to DefaultEndpoint. The result is null
        // only when neither category matches.
        if (IsReadOperation(endpoint))
            categoryDefault = _settings.DefaultReadEndpoint ?? _settings.DefaultEndpoint;
        else if (IsWriteOperation(endpoint))
            categoryDefault = _settings.DefaultWriteEndpoint ?? _settings.DefaultEndpoint;

        return categoryDefault;
    }

    /// <summary>
    /// Определяет, является ли операция операцией чтения
    /// </summary>
    private static bool IsReadOperation(string endpoint)
    {
        var readPatterns = new[] { "get", "list", "search", "find", "fetch", "retrieve", "view", "show" };
        // A case-insensitive substring match: a pattern anywhere in the name counts, not just at
        // the start.
        return readPatterns.Any(pattern => endpoint.Contains(pattern, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Определяет, является ли операция операцией записи
    /// </summary>
    private static bool IsWriteOperation(string endpoint)
    {
        var writePatterns = new[] { "create", "add", "insert", "update", "edit", "modify", "delete", "remove", "post", "put", "patch" };
        return writePatterns.Any(pattern => endpoint.Contains(pattern, StringComparison.OrdinalIgnoreCase));
    }

    private static RateLimitConfiguration MapToConfiguration(PackageRateLimit packageLimit)
    {
        return new RateLimitConfiguration
        {
            RequestLimit = packageLimit.RequestsPerWindowSize,
            TimeWindow = TimeSpan.FromMinutes(packageLimit.WindowSizeMinutes)
        };
    }

    private RateLimitConfiguration GetConfigurationForUnauthenticatedWithoutFingerprint(ApiEndpointConfig endpointConfig)
    {
        return new RateLimitConfiguration
        {
            RequestLimit = ResolveNoFingerprintRequestLimit(),
            TimeWindow = TimeSpan.FromMinutes(endpointConfig.Unauthenticated.WindowSizeMinutes)
        };
    }

    private int ResolveNoFingerprintRequestLimit()
    {
        // A zero or negative setting still admits one request per window.
        return Math.Max(1, _settings.UnauthenticatedWithoutFingerprintDefaultRequestsPerWindowSize);
    }

    /// <summary>
    /// Определяет tier пакета для rate limiting
    /// </summary>
    private string GetPackageTier(PackageEnum? package = null)
    {
        if (!package.HasValue)
            return "free"; // Default to free for unauthenticated users

        // Unlimited deliberately shares the Corporate tier. Values not listed become free.
        return package.Value switch
        {
            PackageEnum.Person => "person",
            PackageEnum.Company => "company", 
            PackageEnum.Corporate => "corporate",
            PackageEnum.Unlimited=> "corporate",
            _ => "free"
        };
    }
    #endregion
}
