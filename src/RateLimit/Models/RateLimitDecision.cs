namespace Valmedex.Corelib.RateLimit.Models;

/// <summary>
/// One scope the caller wants answered for, paired with the ceiling and window to answer against.
/// </summary>
public readonly record struct RateLimitScopeRequest(
    RateLimitScope Scope,
    string Key,
    int RequestLimit,
    TimeSpan TimeWindow);

/// <summary>
/// What a rate limit scope is currently at and whether this call was refused by it.
/// </summary>
public readonly record struct RateLimitScopeResult(
    RateLimitScope Scope,
    int RequestLimit,
    int CurrentRequests,
    int RemainingRequests,
    bool IsRejected,
    TimeSpan? RetryAfter);
