namespace Valmedex.Corelib.RateLimit.Models;

/// <summary>
/// Gets requests scope type
/// </summary>
public enum RateLimitScope
{
    /// <summary>
    /// Starts at 1, so default(RateLimitScope) matches no member.
    /// </summary>
    Fingerprint = 1,
    
    NoFingerprint = 2,
    
    Ip = 3
}
