namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// Lua source of the all-or-nothing acquisition that consumes one rate-limit unit from every
/// scope of a request. Kept free of <see cref="StackExchange.Redis"/> and Redis-server types so it
/// can be tested without a live server:
/// the contract it has to satisfy is exercised both as text (the single consumption event, the
/// fixed window, the exact reset time) and, when a Redis image is available, against the real
/// store.
///
/// The script runs inside Redis as one command. Redis executes a Lua script atomically and
/// completely — no other command, and no other instance of this script, runs while it is in
/// flight — so no interleaving of concurrent callers can distort a count. That serialisation is
/// the whole mechanism: it removes the lost updates described with
/// <see cref="IRedisRateLimitStore.IncrementRequestCountAsync"/> rather than shrinking them.
/// </summary>
internal static class RedisDualRateLimitScript
{
    /// <summary>
    /// KEYS are the scope ceilings; ARGV is (limit, windowMilliseconds) per scope, in the same
    /// order as KEYS.
    ///
    /// On success it returns { 1, usage1, pttl1, usage2, pttl2, ... }, one (usage, pttl) pair per
    /// scope in request order. pttl is milliseconds remaining on the counter's key, or -2 when
    /// the key was absent before this call; a key that is live always carries an expiry (see
    /// below).
    ///
    /// Rejection returns { 0, usage1, pttl1, ... } instead: the leading 0 or 1 lets the caller
    /// tell "denied" apart from a failure without parsing an error string. Usages and pttls are
    /// returned in both cases — a denial names the exhausted scope, and that needs the unchanged
    /// counter values.
    /// </summary>
    public const string Acquire = """
        local n = #KEYS
        if n == 0 then
          return redis.error_reply('RL_INVALID_ARGUMENTS empty 0')
        end
        if #ARGV ~= n * 2 then
          return redis.error_reply('RL_INVALID_ARGUMENTS argc 0')
        end

        local limits = {}
        local windows = {}
        local seen = {}
        for i = 1, n do
          if seen[KEYS[i]] then
            return redis.error_reply('RL_INVALID_ARGUMENTS duplicate ' .. i)
          end
          seen[KEYS[i]] = true

          local limit = tonumber(ARGV[i * 2 - 1])
          if limit == nil or limit < 0 or limit ~= math.floor(limit) then
            return redis.error_reply('RL_INVALID_ARGUMENTS limit ' .. i)
          end

          local window = tonumber(ARGV[i * 2])
          if window == nil or window <= 0 or window ~= math.floor(window) then
            return redis.error_reply('RL_INVALID_ARGUMENTS window ' .. i)
          end

          limits[i] = limit
          windows[i] = window
        end

        -- Read every counter first. Nothing is written until all of them are known to be admissible,
        -- so a denial cannot create the counterpart key of a scope that was still under its ceiling.
        local counts = {}
        local ttls = {}
        local blocked = false
        for i = 1, n do
          local key = KEYS[i]
          local keyType = redis.call('TYPE', key)['ok']
          if keyType ~= 'none' and keyType ~= 'string' then
            return redis.error_reply('RL_CORRUPT_STATE type ' .. i)
          end

          local raw = redis.call('GET', key)
          local count = 0
          if raw then
            count = tonumber(raw)
            if count == nil or count < 0 or count ~= math.floor(count) then
              return redis.error_reply('RL_CORRUPT_STATE value ' .. i)
            end

            local pttl = redis.call('PTTL', key)
            if pttl == -1 then
              -- A live counter with no expiry would reject this caller forever. Repairing it here
              -- would silently paper over however it got that way, so it is reported instead.
              return redis.error_reply('RL_CORRUPT_STATE ttl ' .. i)
            end
            ttls[i] = pttl
          else
            ttls[i] = -2
          end

          counts[i] = count
          if count >= limits[i] then
            blocked = true
          end
        end

        local result = {}
        if blocked then
          result[1] = 0
          for i = 1, n do
            result[#result + 1] = counts[i]
            result[#result + 1] = ttls[i]
          end
          return result
        end

        for i = 1, n do
          local newCount = redis.call('INCR', KEYS[i])
          if newCount == 1 then
            -- Only a counter this call created gets a window. Re-arming an existing key on every hit
            -- would turn the fixed window into a sliding one a caller could keep alive indefinitely.
            redis.call('PEXPIRE', KEYS[i], windows[i])
            ttls[i] = windows[i]
          end
          counts[i] = newCount
        end

        result[1] = 1
        for i = 1, n do
          result[#result + 1] = counts[i]
          result[#result + 1] = ttls[i]
        end
        return result
        """;
}
