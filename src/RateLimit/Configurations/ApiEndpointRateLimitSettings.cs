/*
 * Root options bound from the ApiEndpointRateLimitSettings configuration section. It holds global
 * switches, a default endpoint configuration, optional read and write defaults, and named
 * per-endpoint entries. HasAnyAnonymousIpLimitEnabled checks the named entries and all three
 * defaults and skips any default left null.
 */
namespace Valmedex.Corelib.RateLimit.Configurations;

public class ApiEndpointRateLimitSettings
{
    public bool IsEnabled { get; set; } = true;
    public bool IsDefaultEndpointEnabled { get; set; } = true;
    public bool IsReadEndpointEnabled { get; set; } = true;
    public bool IsWriteEndpointEnabled { get; set; } = true;
    public bool IsGiftEnabled { get; set; } = true;
    public int UnauthenticatedWithoutFingerprintDefaultRequestsPerWindowSize { get; set; } = 2;

    /// <summary>
    /// Each tier is set explicitly here, with the same values as the ApiEndpointConfig property
    /// defaults.
    /// </summary>
    public ApiEndpointConfig DefaultEndpoint { get; set; } = new()
    {
        Unauthenticated = new PackageRateLimit { RequestsPerWindowSize = 5, WindowSizeMinutes = 60 * 100 },
        Free = new PackageRateLimit { RequestsPerWindowSize = 30, WindowSizeMinutes = 24 * 60 },
        Person = new PackageRateLimit { RequestsPerWindowSize = 200, WindowSizeMinutes = 24 * 60 },
        Company = new PackageRateLimit { RequestsPerWindowSize = 500, WindowSizeMinutes = 24 * 60 },
        Corporate = new PackageRateLimit { RequestsPerWindowSize = 1000, WindowSizeMinutes = 24 * 60 },
        Gift = new PackageRateLimit { RequestsPerWindowSize = 100, WindowSizeMinutes = 24 * 60 }
    };

    /// <summary>
    /// Null unless configured. HasAnyAnonymousIpLimitEnabled tolerates null through its
    /// null-conditional comparison.
    /// </summary>
    public ApiEndpointConfig? DefaultReadEndpoint { get; set; }
    public ApiEndpointConfig? DefaultWriteEndpoint { get; set; }

    /// <summary>
    /// Keys are the policy names that appear in validator failures and in
    /// RateLimitConfigurationException messages.
    /// </summary>
    public Dictionary<string, ApiEndpointConfig> Endpoints { get; set; } = new();

    public ApiRateLimitWhitelistSettings? Whitelist { get; set; }

    /// <summary>
    /// True when a named endpoint, or the default, default-read or default-write configuration that
    /// unmatched endpoints fall back to, opts into the anonymous IP limit.
    /// </summary>
    public bool HasAnyAnonymousIpLimitEnabled() =>
        Endpoints.Values.Append(DefaultEndpoint).Append(DefaultReadEndpoint).Append(DefaultWriteEndpoint)
            .Any(endpoint => endpoint?.IsAnonymousIpLimitEnabled == true);
}
