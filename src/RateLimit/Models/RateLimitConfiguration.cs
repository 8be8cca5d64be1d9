/*
 * A request ceiling paired with its time window.
 */
namespace Valmedex.Corelib.RateLimit.Models;

public class RateLimitConfiguration
{
    public int RequestLimit { get; set; }
    public TimeSpan TimeWindow { get; set; }
}
