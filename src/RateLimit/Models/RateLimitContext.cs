using Valmedex.Corelib.Enums;

namespace Valmedex.Corelib.RateLimit.Models;

/// <summary>
/// Context information about a requester (IP or Fingerprint) and their request.
/// </summary>
public class RateLimitContext
{
    /// <summary>
    /// The string members default to empty rather than null. UserAgent is the exception and may be
    /// null.
    /// </summary>
    public string ClientIdentifier { get; set; } = string.Empty;
    
    public string NormalizedPath { get; set; } = string.Empty;
    
    public bool IsAuthenticated { get; set; }
    
    public string IpAddress { get; set; } = string.Empty;
    
    public string? UserAgent { get; set; }

    public string Endpoint { get; set; } = string.Empty;

    public string Controller { get; set; } = string.Empty;

    public string? Group { get; set; }

    public PackageEnum? Package { get; set; }

    public DateTime RequestTime { get; set; }

    public bool HasFingerprint { get; set; }

    public string? Fingerprint { get; set; }

    public bool IsGiftEligible { get; set; }

    public bool IsGift { get; set; }

    /// <summary>
    /// The normalized client IP that the anonymous dual policy keys and whitelists on.
    /// </summary>
    public string? CanonicalIpAddress { get; set; }

    public HttpRequest? HttpRequest { get; set; }

    /// <summary>
    /// The default scheme is "IpAddress" when the caller sets nothing.
    /// </summary>
    public string IpScheme { get; set; } = "IpAddress";
    
    /// <summary>
    /// Whether this represents a whitelisted IP.
    /// All traffic is fully unrestricted.
    /// </summary>
    public bool IsWhitelistedIp { get; set; }
    
    /// <summary>
    /// Whether this represents a whitelisted User-Agent (anonymous only).
    /// No rate limits applied, but security blocking still active.
    /// </summary>
    public bool IsWhitelistedUserAgent { get; set; }
    
    /// <summary>
    /// The default is LegacyValidated (0), so a context nobody updated counts as unverified, not as
    /// consumed or bypassed.
    /// </summary>
    public RateLimitDisposition Disposition { get; set; } = RateLimitDisposition.LegacyValidated;

    /// <summary>
    /// This flag and IpValidated are independent and may both be true.
    /// </summary>
    public bool LegacyFingerprintValidated { get; set; }

    public bool IpValidated { get; set; }

    /// <summary>
    /// Request-cost action. Not an endpoint key, core route, resource name or rule scope.
    /// </summary>
    public RateLimitActionType? ActionType { get; set; }
}

/// <summary>
/// Describes how a security or rate-limit hit was interpreted. This is not a block/pass outcome.
/// </summary>
public enum RateLimitDisposition
{
    /// <summary>A request is not verified by the account-aware middleware or has no concrete counter.</summary>
    LegacyValidated = 0,

    /// <summary>Both the no-fingerprint counterpart and the accountable fingerprint/HWID counter.</summary>
    DualConsumed = 1,

    /// <summary>Only the hostile-input guard applied; no rate counter was consumed.</summary>
    Bypassed = 2,
}
