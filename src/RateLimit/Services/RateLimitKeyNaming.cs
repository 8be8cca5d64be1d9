using System.Buffers;
using System.Text;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// The single home of rate-limit counter <em>naming</em> — the canonical key format and
/// every helper that places, escapes, or classifies a segment.
/// <para>
/// Anonymous counters use
/// <c>rate_limit:&lt;version&gt;:&lt;{bucket}&gt;:&lt;tier&gt;:&lt;client-kind&gt;:&lt;id&gt;</c>:
/// the <c>{bucket}</c> hash tag co-locates a policy's counters on one Redis Cluster slot,
/// and <c>client-kind</c> makes the scope explicit.
/// </para>
/// </summary>
public static class RateLimitKeyNaming
{
    /// <summary>Shared prefix of every rate-limit counter key.</summary>
    public const string Prefix = "rate_limit:";

    /// <summary>Format version stamped into anonymous counters.</summary>
    public const string AnonymousScopeVersion = "v2";

    /// <summary>
    /// These segments are part of stored key names. Changing one leaves existing counters under
    /// names nothing reads.
    /// </summary>
    public const string UnauthenticatedTier = "unauth";
    public const string UserClientKind = "user";
    public const string FingerprintClientKind = "fingerprint";
    public const string NoFingerprintClientKind = "no-fingerprint";
    public const string IpClientKind = "ip";

    /// <summary>
    /// Tier segments of an authenticated counter — the boundary that tells an authenticated
    /// counter apart from an anonymous one.
    /// </summary>
    private static readonly string[] AuthenticatedTiers = ["auth", "premium"];

    /// <summary>Markers that end an anonymous counter key; none of them may appear inside an identifier.</summary>
    private static readonly string[] IdentityMarkers = [UserClientKind, FingerprintClientKind, NoFingerprintClientKind, IpClientKind];

    /// <summary>Redis glob metacharacters, escaped before a caller-supplied identifier is embedded in a pattern.</summary>
    private static readonly SearchValues<char> GlobMetacharacters = SearchValues.Create(@"\*?[]");

    /// <summary>
    /// Builds a v2 anonymous counter key with its own <c>{bucket}</c> co-location hash tag,
    /// so every scope counter for one endpoint/group lands on the same cluster slot.
    /// </summary>
    public static string BuildAnonymousScopeKey(RateLimitScope scope, string identity, string endpoint, string controller, string? group = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identity);
        ArgumentException.ThrowIfNullOrWhiteSpace(endpoint);

        var bucket = BuildBucket(endpoint, controller, group);
        return $"{Prefix}{AnonymousScopeVersion}:{{{bucket}}}:{UnauthenticatedTier}:{ToClientKind(scope)}:{identity}";
    }

    /// <summary>
    /// Normalises an endpoint-group slug to the counter bucket: lower-cased, and dots become
    /// colons (<c>auth.login</c> → <c>auth:login</c>).
    /// </summary>
    public static string BuildBucket(string endpoint, string controller, string? group = null)
        => string.IsNullOrWhiteSpace(group) ? $"{controller.ToLowerInvariant()}:{endpoint.ToLowerInvariant()}" : group.ToLowerInvariant().Replace('.', ':');

    /// <summary>The client-kind tail segment for a scope.</summary>
    public static string ToClientKind(RateLimitScope scope) => scope switch
    {
        RateLimitScope.Fingerprint => FingerprintClientKind,
        RateLimitScope.NoFingerprint => NoFingerprintClientKind,
        RateLimitScope.Ip => IpClientKind,
        _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, "Unknown anonymous rate limit scope.")
    };

    /// <summary>
    /// The Redis <c>KEYS</c> glob matching every counter that ends in
    /// <c>user:&lt;id&gt;</c>. A user id is interpolated into the glob, so its
    /// metacharacters are escaped.
    /// </summary>
    public static string BuildUserPattern(string userId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId);
        // The '*' spans any bucket and tier, so anonymous keys whose identity ends in ":user:<id>"
        // also match. IsUserCounterKey is the stricter test.
        return $"{Prefix}*:{UserClientKind}:{EscapeGlob(userId)}";
    }

    /// <summary>
    /// Escapes Redis glob metacharacters. Idempotent on already-safe input.
    /// </summary>
    internal static string EscapeGlob(string value)
    {
        // Safe input is returned as the same instance.
        if (value.AsSpan().IndexOfAny(GlobMetacharacters) < 0)
            return value;

        var escaped = new StringBuilder(value.Length + 8);
        foreach (var ch in value)
        {
            // Backslash is escaped too, so a literal '\' in an id is not read as an escape. "a*b"
            // becomes "a\*b".
            if (ch is '*' or '?' or '[' or ']' or '\\')
                escaped.Append('\\');
            escaped.Append(ch);
        }

        return escaped.ToString();
    }

    /// <summary>
    /// True when a key is an <em>authenticated</em> counter of the given user:
    /// <c>rate_limit:&lt;bucket&gt;:auth|premium:user:&lt;id&gt;</c>.
    /// <para>
    /// v2 anonymous counters never match, and neither does a key whose bucket contains an
    /// identity marker segment (<c>user</c>, <c>fingerprint</c>, <c>no-fingerprint</c>,
    /// <c>ip</c>), so a crafted identifier cannot pass itself off as a user counter.
    /// </para>
    /// </summary>
    public static bool IsUserCounterKey(string? key, string userId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId);

        // A null, empty or unprefixed key is never a user counter.
        if (string.IsNullOrEmpty(key) || !key.StartsWith(Prefix, StringComparison.Ordinal))
            return false;

        // v2 counters are anonymous and never belong to an authenticated user.
        if (key.StartsWith(Prefix + AnonymousScopeVersion + ":", StringComparison.Ordinal))
            return false;

        // The raw id is compared ordinally, not its glob-escaped form.
        var userMarker = ":" + UserClientKind + ":" + userId;
        if (!key.EndsWith(userMarker, StringComparison.Ordinal))
            return false;

        // Example: "rate_limit:auth:login:premium:user:42" with userId "42" gives keyRoot
        // "auth:login:premium", tier "premium", bucket "auth:login".
        var keyRoot = key[Prefix.Length..^userMarker.Length];
        var separatorIndex = keyRoot.LastIndexOf(':');
        // This rejects a root with nothing before the tier, such as "premium" or ":premium".
        if (separatorIndex <= 0)
            return false;
        var tierSegment = keyRoot[(separatorIndex + 1)..];
        if (!AuthenticatedTiers.Contains(tierSegment, StringComparer.Ordinal))
            return false;

        // The bucket segment ahead of the tier must be identifier-free.
        var scopeSegment = keyRoot[..separatorIndex];
        // Every colon segment is checked. "rate_limit:login:unauth:fingerprint:z:auth:user:42" has
        // tier "auth", but its bucket contains "fingerprint", so it is rejected.
        return scopeSegment.Length > 0
            && !scopeSegment.Split(':').Any(segment => IdentityMarkers.Contains(segment, StringComparer.Ordinal));
    }
}
