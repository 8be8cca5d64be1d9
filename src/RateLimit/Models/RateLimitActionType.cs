namespace Valmedex.Corelib.RateLimit.Models;

/// <summary>
/// Backend-owned action concept for request-cost policy. Unknown wire values are rejected.
/// </summary>
public enum RateLimitActionType
{
    /// <summary>
    /// Starts at 1. ActionType on the context is nullable, and null means no action cost applies.
    /// </summary>
    GiftSubscription = 1,
    BuySubscription = 2
}
