/*
 * Outcome returned for a single rate limit check. The factory methods cover allow, bypass and
 * deny. Scopes, PolicyKey, Disposition and PrimaryRejectedScope are left at their defaults by the
 * factories, so callers set them afterwards. For example, Deny sets IsAllowed to false but leaves
 * Scopes empty.
 */
namespace Valmedex.Corelib.RateLimit.Models;

public class RateLimitResult
{
    public bool IsAllowed { get; set; }
    public string? ReasonCode { get; set; }
    public string? Message { get; set; }
    public string? Reason { get; set; }
    public string? Solution { get; set; }
    public string? Action { get; set; }
    public RateLimitActionType? ActionType { get; set; }
    public int RemainingRequests { get; set; }
    public int CurrentRequests { get; set; }
    public TimeSpan? RetryAfter { get; set; }

    public RateLimitDisposition Disposition { get; set; }

    /// <summary>
    /// Identifies the policy branch that produced the result.
    /// </summary>
    public string? PolicyKey { get; set; }

    public RateLimitScope? PrimaryRejectedScope { get; set; }

    /// <summary>
    /// Starts as an empty array, so a result never exposes a null Scopes.
    /// </summary>
    public IReadOnlyList<RateLimitScopeResult> Scopes { get; set; } = Array.Empty<RateLimitScopeResult>();

    /// <summary>
    /// Disposition keeps its enum default. Only Bypass sets it.
    /// </summary>
    public static RateLimitResult Allow(int remainingRequests)
    {
        return new RateLimitResult
        {
            IsAllowed = true,
            RemainingRequests = remainingRequests
        };
    }

    public static RateLimitResult Bypass()
    {
        // int.MaxValue marks the remaining count as unbounded for bypassed requests.
        return new RateLimitResult
        {
            IsAllowed = true,
            RemainingRequests = int.MaxValue,
            Disposition = RateLimitDisposition.Bypassed
        };
    }

    public static RateLimitResult Deny(
        string reasonCode,
        string message,
        int currentRequests,
        TimeSpan? retryAfter = null,
        string? reason = null,
        string? solution = null,
        string? action = null,
        RateLimitActionType? actionType = null)
    {
        // Encodes and decodes as UTF-8. Well-formed text comes back unchanged, while unpaired
        // surrogates are replaced with U+FFFD.
        var utf8Message = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(message));

        return new RateLimitResult
        {
            IsAllowed = false,
            ReasonCode = reasonCode,
            Message = utf8Message,
            Reason = reason,
            Solution = solution,
            Action = action,
            ActionType = actionType,
            RetryAfter = retryAfter,
            CurrentRequests = currentRequests
        };
    }
}
