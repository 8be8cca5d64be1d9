/*
 * Per-endpoint limits for each package tier, plus the opt-in anonymous IP limit and its optional
 * explicit ceiling.
 */
namespace Valmedex.Corelib.RateLimit.Configurations;

public class ApiEndpointConfig
{
    /// <summary>
    /// 60 * 100 is 6000 minutes (100 hours), unlike the 1440-minute daily windows of the other
    /// tiers.
    /// </summary>
    public PackageRateLimit Unauthenticated { get; set; } = new() { RequestsPerWindowSize = 5, WindowSizeMinutes = 60 * 100 };
    public PackageRateLimit Free { get; set; } = new() { RequestsPerWindowSize = 30, WindowSizeMinutes = 24 * 60 };
    public PackageRateLimit Person { get; set; } = new() { RequestsPerWindowSize = 200, WindowSizeMinutes = 24 * 60 };
    public PackageRateLimit Company { get; set; } = new() { RequestsPerWindowSize = 500, WindowSizeMinutes = 24 * 60 };
    public PackageRateLimit Corporate { get; set; } = new() { RequestsPerWindowSize = 1000, WindowSizeMinutes = 24 * 60 };
    public PackageRateLimit Gift { get; set; } = new() { RequestsPerWindowSize = 100, WindowSizeMinutes = 24 * 60 };

    /// <summary>
    /// Off by default. While it is false, the validator skips the window and overflow checks for
    /// this endpoint.
    /// </summary>
    public bool IsAnonymousIpLimitEnabled { get; set; }

    /// <summary>
    /// Null asks for the fallback derived from Unauthenticated.RequestsPerWindowSize. Zero denies
    /// all anonymous traffic, and a negative value fails validation.
    /// </summary>
    public int? AnonymousIpRequestsPerWindowSize { get; set; }
}
