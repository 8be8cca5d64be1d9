/*
 * Clear scope numbered from 1, so its default value 0 matches no member.
 */
namespace Valmedex.Corelib.RateLimit.Enums;

public enum RateLimitClearScope
{
    Single = 1,
    Multiple = 2,
    All = 3
}
