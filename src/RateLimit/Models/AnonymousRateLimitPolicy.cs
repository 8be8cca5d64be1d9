/*
 * Holds the limits and time window for anonymous callers; GetIdentityRequestLimit picks the
 * per-identity ceiling based on whether the caller presented a valid fingerprint.
 */
namespace Valmedex.Corelib.RateLimit.Models;

public sealed class AnonymousRateLimitPolicy
{
    public required string PolicyKey { get; init; }
    public required bool IsEnabled { get; init; }
    public required int FingerprintRequestLimit { get; init; }
    public required int NoFingerprintRequestLimit { get; init; }
    public required int IpRequestLimit { get; init; }
    public required bool IpRequestLimitIsFallback { get; init; }
    public required TimeSpan TimeWindow { get; init; }

    /// <summary>
    /// The IP limit and its fallback flag are not consulted here.
    /// </summary>
    public int GetIdentityRequestLimit(bool hasValidFingerprint)
    {
        return hasValidFingerprint ? FingerprintRequestLimit : NoFingerprintRequestLimit;
    }
}
