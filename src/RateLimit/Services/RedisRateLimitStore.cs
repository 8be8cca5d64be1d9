using Microsoft.AspNetCore.Http;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Exceptions;
using Valmedex.Corelib.RateLimit.Models;
using StackExchange.Redis;

namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// Redis-based implementation of rate limit storage.
/// Uses Redis atomic commands to track request counts with expiration.
/// </summary>
public class RedisRateLimitStore : 
    IRedisRateLimitStore, 
    IAtomicRedisRateLimitStore
{
    private readonly IConnectionMultiplexer _redis;
    private readonly IDatabase _redisDatabase;
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Error codes the script prefixes onto every error it raises deliberately.
    /// </summary>
    private const string CorruptStateErrorCode = "RL_CORRUPT_STATE";
    private const string InvalidArgumentsErrorCode = "RL_INVALID_ARGUMENTS";

    public RedisRateLimitStore(IConnectionMultiplexer redis, IHttpContextAccessor httpContextAccessor)
    {
        ArgumentNullException.ThrowIfNull(redis);
        ArgumentNullException.ThrowIfNull(httpContextAccessor);

        _redis = redis;
        _redisDatabase = redis.GetDatabase();
        _httpContextAccessor = httpContextAccessor;
    }

/// <summary>
    /// Gets the current request count for a given key
    /// </summary>
    public async Task<int> GetRequestCountAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);

        RedisValue value = await _redisDatabase.StringGetAsync(key);
        // A missing key counts as zero requests.
        return value.HasValue ? (int)value : 0;
    }

    /// <summary>
    /// Increments the request count for a given key and sets expiration
    /// </summary>
    public async Task<int> IncrementRequestCountAsync(string key, TimeSpan expiration, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        if (expiration <= TimeSpan.Zero)
        {
            throw new ArgumentException("Expiration must be positive", nameof(expiration));
        }

        // Atomic increment
        long newCount = await _redisDatabase.StringIncrementAsync(key);

        // Only set expiration if it's the first increment or key doesn't have expiration
        if (newCount == 1 || (await _redisDatabase.KeyTimeToLiveAsync(key)) == null)
        {
            await _redisDatabase.KeyExpireAsync(key, expiration);
        }

        return (int)newCount;
    }

    /// <summary>
    /// Checks if the request limit has been exceeded for a specific key
    /// </summary>
    public async Task<bool> IsLimitExceededAsync(string key, int limit, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        
        if (limit <= 0)
        {
            throw new ArgumentException("Limit must be positive", nameof(limit));
        }

        int currentCount = await GetRequestCountAsync(key, cancellationToken);
        // Reaching the limit already counts as exceeded, so with a limit of 5 the sixth request is
        // the first one refused.
        return currentCount >= limit;
    }

    /// <summary>
    /// Deletes a rate limit entry (useful for cleanup or testing)
    /// </summary>
    public async Task DeleteAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        await _redisDatabase.KeyDeleteAsync(key);
    }

    /// <summary>
    /// Clears all rate limit entries matching a pattern
    /// </summary>
    public async Task<long> DeleteByPatternAsync(string pattern, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(pattern);

        // Keys are enumerated on the first endpoint only, so keys held by any other server are not
        // matched.
        var server = _redis.GetServer(_redis.GetEndPoints()[0]);
        var keys = server.Keys(pattern: pattern).ToArray();

        if (keys.Length == 0)
        {
            return 0;
        }

        // Matching keys are deleted in one call; a key that expires between the scan and the
        // delete is simply not counted.
        return await _redisDatabase.KeyDeleteAsync(keys);
    }
/// <summary>
    /// Acquires every scope or none of them, atomically. The whole check-and-increment runs inside
    /// one Redis script, so no other caller can read a counter between this caller's check and its
    /// increment, and the script only increments once every scope is known to be under its limit.
    /// A denial therefore charges nothing.
    /// Each counter takes its remaining window from Redis's own TTL, read inside the script.
    /// </summary>
    public async Task<RateLimitAcquisitionResult> TryAcquireAsync(IReadOnlyList<RateLimitScopeRequest> scopes, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scopes);

        if (scopes.Count == 0)
        {
            throw new ArgumentException("At least one scope is required to acquire a rate limit.", nameof(scopes));
        }

        (List<RateLimitScopeRequest> distinctKeys, int[] scopeToKeyIndex) = Deduplicate(scopes);

        // Cancellation is checked only before the script runs; once it is sent, the increments
        // cannot be withdrawn.
        cancellationToken.ThrowIfCancellationRequested();

        var keys = new RedisKey[distinctKeys.Count];
        var args = new RedisValue[distinctKeys.Count * 2];
        for (int i = 0; i < distinctKeys.Count; i++)
        {
            keys[i] = distinctKeys[i].Key;
            args[i * 2] = distinctKeys[i].RequestLimit;
            // Fractional milliseconds are truncated, so a window under 1 ms reaches the script as
            // 0 and is rejected there as an invalid window.
            args[i * 2 + 1] = (long)distinctKeys[i].TimeWindow.TotalMilliseconds;
        }

        RedisResult raw;
        try
        {
            raw = await _redisDatabase.ScriptEvaluateAsync(RedisDualRateLimitScript.Acquire, keys, args);
        }
        catch (RedisServerException ex) when (ex.Message.Contains(CorruptStateErrorCode, StringComparison.Ordinal))
        {
            throw new RateLimitStoreIntegrityException(DescribeStoreFault(ex.Message, CorruptStateErrorCode, distinctKeys), ex);
        }
        catch (RedisServerException ex) when (ex.Message.Contains(InvalidArgumentsErrorCode, StringComparison.Ordinal))
        {
            // This library builds these arguments from validated sources, so reaching the script
            // with invalid ones is a caller contract breach, not a store fault.
            throw new ArgumentException(DescribeStoreFault(ex.Message, InvalidArgumentsErrorCode, distinctKeys), nameof(scopes), ex);
        }

        return Interpret(raw, scopes, distinctKeys, scopeToKeyIndex);
    }

    /// <summary>
    /// Collapses scopes that target the same counter into one evaluation. Both must then describe
    /// the same limits: two scopes sharing a key but disagreeing on the ceiling is a programming
    /// error, and answering it with either number would quietly grant more than one of them allows.
    /// </summary>
    private static (List<RateLimitScopeRequest> DistinctKeys, int[] ScopeToKeyIndex) Deduplicate(
        IReadOnlyList<RateLimitScopeRequest> scopes)
    {
        var distinctKeys = new List<RateLimitScopeRequest>(scopes.Count);
        var keyIndices = new Dictionary<string, int>(scopes.Count, StringComparer.Ordinal);
        var scopeToKeyIndex = new int[scopes.Count];

        for (int i = 0; i < scopes.Count; i++)
        {
            RateLimitScopeRequest scope = scopes[i];
            // Validation runs for every scope, duplicates included, so an invalid duplicate is
            // reported even when its key was seen earlier.
            ArgumentException.ThrowIfNullOrWhiteSpace(scope.Key, nameof(scopes));
            if (scope.RequestLimit < 0)
            {
                throw new ArgumentException($"Rate limit scope '{scope.Scope}' has a negative request limit ({scope.RequestLimit}).", nameof(scopes));
            }
            if (scope.TimeWindow <= TimeSpan.Zero)
            {
                throw new ArgumentException($"Rate limit scope '{scope.Scope}' has a non-positive time window ({scope.TimeWindow}).", nameof(scopes));
            }

            if (keyIndices.TryGetValue(scope.Key, out int existing))
            {
                RateLimitScopeRequest first = distinctKeys[existing];
                // Both the limit and the window must match: a different window would give the
                // shared counter a different expiry depending on which scope created it.
                if (first.RequestLimit != scope.RequestLimit || first.TimeWindow != scope.TimeWindow)
                {
                    throw new ArgumentException(
                        $"Rate limit scopes '{first.Scope}' and '{scope.Scope}' target the same counter with different limits or windows.",
                        nameof(scopes));
                }
                scopeToKeyIndex[i] = existing;
            }
            else
            {
                keyIndices[scope.Key] = distinctKeys.Count;
                scopeToKeyIndex[i] = distinctKeys.Count;
                distinctKeys.Add(scope);
            }
        }

        return (distinctKeys, scopeToKeyIndex);
    }

    /// <summary>
    /// Maps the script's flat return value back onto the scopes the caller asked about.
    /// </summary>
    private static RateLimitAcquisitionResult Interpret(
        RedisResult raw,
        IReadOnlyList<RateLimitScopeRequest> scopes,
        List<RateLimitScopeRequest> distinctKeys,
        int[] scopeToKeyIndex)
    {
        // A script error reply surfaces as an exception before this point, so anything other than
        // an array of the expected length means the store answered in an unexpected shape.
        var returned = (RedisResult[])raw!;
        int expected = distinctKeys.Count * 2 + 1;
        if (returned == null || returned.Length != expected)
        {
            throw new RateLimitStoreIntegrityException(
                $"The rate limit acquisition script returned {returned?.Length.ToString() ?? "no"} values for {distinctKeys.Count} counters; {expected} were expected.");
        }

        // A flag the script computed: 1 for granted, 0 for rejected.
        bool granted = (long)(RedisValue)returned[0] == 1L;

        var results = new RateLimitScopeResult[scopes.Count];
        for (int i = 0; i < scopes.Count; i++)
        {
            RateLimitScopeRequest scope = scopes[i];
            int keyIndex = scopeToKeyIndex[i];

            // The script returns a grant flag followed by one count and TTL pair per distinct key,
            // so key k's pair sits at 2k+1 and 2k+2. With two keys the array is [flag, c0, t0, c1,
            // t1].
            int count = (int)(long)(RedisValue)returned[keyIndex * 2 + 1];
            long millis = (long)(RedisValue)returned[keyIndex * 2 + 2];
            // Only a scope at or over its own ceiling is marked rejected on a denial; a scope
            // still under its limit in the same call reports its unchanged count without being
            // blamed.
            bool scopeRejected = !granted && count >= scope.RequestLimit;

            results[i] = new RateLimitScopeResult(
                scope.Scope,
                scope.RequestLimit,
                count,
                Math.Max(0, scope.RequestLimit - count),
                scopeRejected,
                millis < 0 ? null : TimeSpan.FromMilliseconds(millis));
        }

        return new RateLimitAcquisitionResult { Scopes = results };
    }

    /// <summary>
    /// Rebuilds a store-fault message from the sentinel the script embedded: the error code,
    /// the rejection type, and the 1-based distinct index.
    /// </summary>
    private static string DescribeStoreFault(string scriptError, string errorCode, List<RateLimitScopeRequest> distinctKeys)
    {
        // The script's error text is for example "RL_CORRUPT_STATE ttl 2": the code, then the
        // check that failed, then the 1-based position among distinct keys, which maps to
        // distinctKeys[1].
        string[] tokens = scriptError.Split([' ', ',', '\n'], StringSplitOptions.RemoveEmptyEntries);
        int index = Array.IndexOf(tokens, errorCode);
        string detail = index >= 0 && index + 1 < tokens.Length ? tokens[index + 1] : "unknown";
        // A missing, unparsable or out-of-range position falls back to "unknown" rather than
        // throwing while an exception is already being built.
        string scope = index >= 0 && index + 2 < tokens.Length && int.TryParse(tokens[index + 2], out int position) && position >= 1 && position <= distinctKeys.Count
            ? distinctKeys[position - 1].Scope.ToString()
            : "unknown";
        return $"The rate limit acquisition script rejected the '{scope}' counter: {detail}.";
    }
}
