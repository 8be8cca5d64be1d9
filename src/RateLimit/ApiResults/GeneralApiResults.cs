/*
 * Rate-limit denial code 15, the number right after ApiResultStatusCode's last value, 14.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.RateLimit.ApiResults;

public enum GeneralApiResults
{
    [Display(Name = "General_RateLimitExceeded", ResourceType = typeof(ApiResultMessages))]
    TooManyRequests = 15
}
