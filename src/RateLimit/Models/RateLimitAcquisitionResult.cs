/*
 * Combined outcome of acquiring several limiter scopes for one request. The request is allowed
 * only when no scope rejected it, so an empty scope list counts as allowed. The summary values
 * pick the most restrictive scope.
 */
namespace Valmedex.Corelib.RateLimit.Models;

public sealed class RateLimitAcquisitionResult
{
    public required IReadOnlyList<RateLimitScopeResult> Scopes { get; init; }

    public bool IsAllowed => !Scopes.Any(scope => scope.IsRejected);

    public IReadOnlyList<RateLimitScopeResult> RejectedScopes => [.. Scopes.Where(scope => scope.IsRejected)];

    /// <summary>
    /// The rejected IP scope when there is one, otherwise the first rejected scope.
    /// </summary>
    public RateLimitScopeResult? PrimaryRejectedScope
    {
        get
        {
            // RejectedScopes builds a new list on every access, so it is read once here.
            var rejected = RejectedScopes;

            if (rejected.Count == 0)
            {
                return null;
            }

            // An Ip rejection is preferred. Otherwise the first rejected scope in Scopes order is
            // returned.
            return rejected.FirstOrDefault(scope => scope.Scope == RateLimitScope.Ip, rejected[0]);
        }
    }

    /// <summary>
    /// The longest wait among the rejected scopes.
    /// </summary>
    public TimeSpan? RetryAfter
    {
        get
        {
            var retryAfters = RejectedScopes
                .Where(scope => scope.RetryAfter.HasValue)
                .Select(scope => scope.RetryAfter!.Value)
                .ToList();

            // Max picks the longest wait, e.g. waits of 30s and 5m give 5m. If no rejected scope
            // carries a wait, the result is null.
            return retryAfters.Count != 0 ? retryAfters.Max() : null;
        }
    }

    /// <summary>
    /// Takes the tightest allowed scope, e.g. 4 and 1 remaining give 1. When rejected or empty, the
    /// result is 0.
    /// </summary>
    public int RemainingRequests =>
        IsAllowed && Scopes.Count != 0 ? Scopes.Min(scope => scope.RemainingRequests) : 0;

    /// <summary>
    /// When rejected, this is the count from the primary rejected scope. Otherwise it is the
    /// highest count across scopes.
    /// </summary>
    public int CurrentRequests =>
        PrimaryRejectedScope is { } primary
            ? primary.CurrentRequests
            : Scopes.Count != 0 ? Scopes.Max(scope => scope.CurrentRequests) : 0;
}
