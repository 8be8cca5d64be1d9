/*
 * Carries the outcome of a reverse DNS check, built through the Success and Failure factories;
 * Timestamp is set to the UTC time at which the object is created.
 */
namespace Valmedex.Corelib.RateLimit.Models;

/// <summary>
/// Result of DNS reverse verification.
/// </summary>
public class DnsVerificationResult
{
    public bool IsVerified { get; set; }
    public string? Hostname { get; set; }
    public string? Reason { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public bool FromCache { get; set; }

    public static DnsVerificationResult Success(string hostname, bool fromCache = false)
    {
        return new DnsVerificationResult
        {
            IsVerified = true,
            Hostname = hostname,
            FromCache = fromCache,
            Reason = "DNS verification successful"
        };
    }

    /// <summary>
    /// Hostname stays null and FromCache stays false, so only a successful result can be marked as
    /// coming from the cache.
    /// </summary>
    public static DnsVerificationResult Failure(string reason)
    {
        return new DnsVerificationResult
        {
            IsVerified = false,
            Reason = reason
        };
    }
}
