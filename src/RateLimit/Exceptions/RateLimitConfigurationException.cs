namespace Valmedex.Corelib.RateLimit.Exceptions;

/// <summary>
/// A rate limit <em>configuration</em> is invalid or missing.
/// </summary>
public sealed class RateLimitConfigurationException : InvalidOperationException
{
    /// <summary>
    /// Derives from InvalidOperationException, so existing catch blocks for that type also catch
    /// this one.
    /// </summary>
    public RateLimitConfigurationException(string message) : base(message)
    {
    }

    public RateLimitConfigurationException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
