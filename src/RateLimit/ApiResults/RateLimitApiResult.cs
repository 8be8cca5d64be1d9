using System.Text.Json.Serialization;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.ApiResults;

/// <summary>
/// Body of a 429 answer: the denial with the reason, solution and action that guide the caller.
/// </summary>
public class RateLimitApiResult
{
    public bool IsSuccess { get; set; }

    public int ErrorCode { get; set; }

    public string ExceptionMessage { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Reason { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Solution { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Action { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RateLimitActionType? ActionType { get; set; }

    public RateLimitApiResult(bool isSuccess, int errorCode, string exceptionMessage, string? reason = null,
        string? solution = null, string? action = null, RateLimitActionType? actionType = null)
    {
        IsSuccess = isSuccess;
        ErrorCode = errorCode;
        ExceptionMessage = exceptionMessage;
        Reason = reason;
        Solution = solution;
        Action = action;
        ActionType = actionType;
    }
}
