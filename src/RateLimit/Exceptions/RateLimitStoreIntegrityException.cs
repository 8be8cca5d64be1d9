namespace Valmedex.Corelib.RateLimit.Exceptions;

/// <summary>
/// Raised when the limiter-state store fails for a reason outside a normal attempt outcome.
/// </summary>
public sealed class RateLimitStoreIntegrityException : InvalidOperationException
{
    /// <summary>
    /// This is kept separate from a normal denial so that callers cannot mistake a store failure
    /// for a rejected request.
    /// </summary>
    public RateLimitStoreIntegrityException(string message) : base(message)
    {
    }

    public RateLimitStoreIntegrityException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
