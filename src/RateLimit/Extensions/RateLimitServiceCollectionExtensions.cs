/*
 * Registers the rate limiting services and binds their settings from the
 * ApiEndpointRateLimitSettings section. Raw anonymous IP ceilings are rejected before binding if
 * they are not integers. Core services use TryAdd, so earlier registrations by the host take
 * precedence. The anonymous capability interfaces are then resolved by casting those same
 * instances, with a clear error if a replacement lacks the capability. An options validator runs
 * at host start.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Exceptions;
using Valmedex.Corelib.RateLimit.Services;
using Valmedex.Corelib.RateLimit.Strategies;
using System.Globalization;

namespace Valmedex.Corelib.RateLimit.Extensions;
public static class RateLimitServiceCollectionExtensions
{
    public static IServiceCollection AddRateLimiting(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();

        // An existing IMemoryCache registration is left in place.
        if (!services.Any(d => d.ServiceType == typeof(IMemoryCache)))
        {
            services.AddMemoryCache();
        }

        var settingsSection = configuration.GetSection("ApiEndpointRateLimitSettings");

        // This runs before binding, so a non-integer value fails during registration with the
        // policy name and value, and not as a generic binding error when options are first read.
        RejectMalformedAnonymousIpLimits(settingsSection);

        services.Configure<ApiEndpointRateLimitSettings>(settingsSection);

        // Exposes the options value directly as a singleton, so consumers take the settings object
        // that IOptions holds without depending on IOptions themselves.
        services.TryAddSingleton(sp =>
            sp.GetRequiredService<IOptions<ApiEndpointRateLimitSettings>>().Value);

        // Because these use TryAdd, a host that registered its own implementation first keeps it.
        // RequireCapability later checks that such replacements still support the anonymous
        // capabilities.
        services.TryAddSingleton<IRedisRateLimitStore, RedisRateLimitStore>();
        services.TryAddSingleton<IRateLimitKeyGenerator, RateLimitKeyGenerator>();
        services.TryAddSingleton<IApiRateLimitWhitelistService, ApiRateLimitWhitelistService>();
        services.TryAddSingleton<IDnsVerificationService, DnsVerificationService>();
        services.TryAddSingleton<IRateLimitConfigurationResolver, RateLimitConfigurationResolver>();
        services.TryAddSingleton<IApiEndpointRateLimitService, ApiEndpointRateLimitService>();
        services.TryAddScoped<IRateLimitValidationStrategy, DefaultRateLimitValidationStrategy>();

        AddAnonymousDualLimitCapabilities(services);

        return services;
    }

    private static void RejectMalformedAnonymousIpLimits(IConfigurationSection section)
    {
        foreach (var endpoint in section.GetSection("Endpoints").GetChildren())
        {
            var raw = endpoint["AnonymousIpRequestsPerWindowSize"];

            // Empty or whitespace is allowed and binds as null, which gives the fallback.
            // Surrounding spaces are trimmed, and parsing uses the invariant culture.
            if (!string.IsNullOrWhiteSpace(raw) && !int.TryParse(raw.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            {
                throw new RateLimitConfigurationException(
                    $"Rate limit policy '{endpoint.Key}' has AnonymousIpRequestsPerWindowSize='{raw}', which is not an "
                    + $"integer. Leave it empty for the ×3 fallback, or set a whole number of requests.");
            }
        }
    }

    private static void AddAnonymousDualLimitCapabilities(IServiceCollection services)
    {
        // Each capability is resolved by casting the already registered service, so both
        // interfaces share one instance. The check runs only when the capability is first
        // resolved.
        services.TryAddSingleton<IAtomicRedisRateLimitStore>(sp =>
            RequireCapability<IRedisRateLimitStore, IAtomicRedisRateLimitStore>(sp));

        services.TryAddSingleton<IAnonymousRateLimitPolicyResolver>(sp =>
            RequireCapability<IRateLimitConfigurationResolver, IAnonymousRateLimitPolicyResolver>(sp));

        services.TryAddSingleton<IContextualApiRateLimitWhitelistService>(sp =>
            RequireCapability<IApiRateLimitWhitelistService, IContextualApiRateLimitWhitelistService>(sp));

        // ValidateOnStart makes the host run this validator during startup, so invalid settings
        // stop the application before it serves requests.
        services.AddSingleton<IValidateOptions<ApiEndpointRateLimitSettings>, AnonymousRateLimitSettingsValidator>();
        services.AddOptions<ApiEndpointRateLimitSettings>().ValidateOnStart();
    }

    private static TCapability RequireCapability<TService, TCapability>(IServiceProvider serviceProvider)
        where TCapability : class
    {
        var service = serviceProvider.GetRequiredService<TService>();

        // The null-forgiving operator relies on GetRequiredService throwing when the service is
        // missing.
        if (service is not TCapability capability)
        {
            throw new RateLimitConfigurationException(
                $"The registered {typeof(TService).Name} ({service!.GetType().FullName}) does not implement "
                + $"{typeof(TCapability).Name}, which the anonymous dual rate limit requires. Implement the capability "
                + $"or leave IsAnonymousIpLimitEnabled off.");
        }

        return capability;
    }

    /// <summary>
    /// This overload applies the caller's action after the configuration binding, so values set in
    /// code override file values. The raw-string check still sees only the configuration.
    /// </summary>
    public static IServiceCollection AddRateLimiting(
        this IServiceCollection services,
        IConfiguration configuration,
        Action<ApiEndpointRateLimitSettings> configureOptions)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(configureOptions);

        services.AddRateLimiting(configuration);
        // The action is registered after the binding, so it runs later and its assignments win.
        // Start-up validation sees the combined result.
        services.Configure(configureOptions);

        return services;
    }
}
