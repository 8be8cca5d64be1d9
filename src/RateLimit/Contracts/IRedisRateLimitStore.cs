namespace Valmedex.Corelib.RateLimit.Contracts;

/// <summary>
/// Counts are returned as int, and DeleteByPatternAsync returns the number of keys removed as a
/// long.
/// </summary>
public interface IRedisRateLimitStore
{
    /// <summary>
    /// Reads the count without consuming a unit.
    /// </summary>
    Task<int> GetRequestCountAsync(string key, CancellationToken cancellationToken = default);
    
    /// <returns>
    /// The counter value after the increment — the number of this store's increment operations
    /// that have run against the key since it last expired, this one included.
    /// </returns>
    /// <remarks>
    /// The window is measured from the key's first increment rather than slid on each one; the
    /// expiry is armed only on that first increment — a Redis-side condition, not a client-side
    /// read of the count — so the hits that exhaust a counter are allowed to age out. The count
    /// is therefore bounded by the hits one window allows, which tells a legitimate client how
    /// long to wait instead of holding it off forever.
    /// </remarks>
    Task<int> IncrementRequestCountAsync(string key, TimeSpan expiration, CancellationToken cancellationToken = default);

    /// <summary>
    /// The limit is an int, and exceedance is decided inside the store.
    /// </summary>
    Task<bool> IsLimitExceededAsync(string key, int limit, CancellationToken cancellationToken = default);
    
    Task DeleteAsync(string key, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// A pattern can match many keys, so a broad pattern clears more counters than intended.
    /// </summary>
    Task<long> DeleteByPatternAsync(string pattern, CancellationToken cancellationToken = default);
}
