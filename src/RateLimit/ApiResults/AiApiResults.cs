/*
 * AI result code 5000, the block after account's 4000.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmedex.Corelib.RateLimit.ApiResults;

public enum AiApiResults
{
    [Display(Name = "AiChat_StreamChat", ResourceType = typeof(ApiResultMessages))]
    StreamChat = 5000
}
