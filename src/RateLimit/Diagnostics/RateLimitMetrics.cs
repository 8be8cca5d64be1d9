/*
 * Publishes a counter of anonymous dual-limit rejections through System.Diagnostics.Metrics under
 * a fixed meter name, which listeners subscribe to.
 */
using System.Diagnostics.Metrics;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Diagnostics;

/// <summary>
/// Meter for per-scope rejection counts.
/// </summary>
public static class RateLimitMetrics
{
    public const string MeterName = "Valmedex.Corelib.RateLimit";

    /// <summary>
    /// A static meter, created once and shared by every caller for the life of the process.
    /// </summary>
    private static readonly Meter Meter = new(MeterName);

    private static readonly Counter<long> AnonymousDenials = Meter.CreateCounter<long>(
        "ratelimit.anonymous.denied",
        unit: "{rejection}",
        description: "Anonymous dual rate limit scope rejections, tagged by policy and scope.");

    public static void RecordAnonymousDenial(string policyKey, RateLimitScope scope)
    {
        // Each denial adds one, tagged with the policy key and the scope enum name. The number of
        // distinct series grows with the number of distinct policy keys.
        AnonymousDenials.Add(1,
            new KeyValuePair<string, object?>("ratelimit.policy", policyKey),
            new KeyValuePair<string, object?>("ratelimit.scope", scope.ToString()));
    }
}
