/*
 * Builds a uniform response envelope for API actions: a success flag, an ApiResultStatusCode, a
 * message and, in the generic form, a data payload. Implicit conversions from ASP.NET Core MVC
 * result types let an action declared to return ApiResult or ApiResult<TData> still return
 * Ok(...), BadRequest(...), Unauthorized(...), NotFound(...) or Content(...), and the outcome is
 * mapped onto the envelope. Object results that hold a SerializableError, which is the shape
 * model-state errors take, are flattened into one message string.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Abstractions;

public class ApiResult
{
    public bool IsSuccess { get; set; }

    public ApiResultStatusCode StatusCode { get; set; }


    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string Message { get; set; }

    public ApiResult(bool isSuccess, ApiResultStatusCode statusCode, string message = null)
    {
        IsSuccess  = isSuccess;
        StatusCode = statusCode;
        // When no message is passed, the text comes from ToDisplay on the status code with
        // DisplayProperty.Name. Every conversion below that passes no message relies on this
        // fallback.
        Message    = message ?? statusCode.ToDisplay(DisplayProperty.Name);
    }

    public static implicit operator ApiResult(OkResult result)
    {
        return new ApiResult(true, ApiResultStatusCode.Success);
    }

    /// <summary>
    /// The result is still a success even when Value is a SerializableError. Any other value
    /// becomes the message through ToString, and a null Value leaves the message to the status-code
    /// fallback.
    /// </summary>
    public static implicit operator ApiResult(OkObjectResult result)
    {
        var message = result.Value?.ToString();

        if (result.Value is SerializableError serializableError)
        {
            // SerializableError maps each key to an object, and the cast needs every value to be a
            // string[]; any other value throws InvalidCastException. Example: Name→["Required"]
            // and Age→["Required","Too low"] flatten to Required, Required, Too low. Distinct
            // drops the repeat, and the join gives "Required | Too low".
            var errorMessages = serializableError.SelectMany(p => (string[])p.Value).Distinct();
            message = string.Join(" | ", errorMessages);
        }

        return new ApiResult(true, ApiResultStatusCode.Success, message);
    }

    public static implicit operator ApiResult(UnauthorizedResult result)
    {
        return new ApiResult(false, ApiResultStatusCode.UnAuthorized);
    }

    public static implicit operator ApiResult(UnauthorizedObjectResult result)
    {
        var message = result.Value?.ToString();

        if (result.Value is SerializableError serializableError)
        {
            var errorMessages = serializableError.SelectMany(p => (string[])p.Value).Distinct();
            message = string.Join(" | ", errorMessages);
        }

        return new ApiResult(false, ApiResultStatusCode.UnAuthorized, message);
    }

    public static implicit operator ApiResult(BadRequestResult result)
    {
        return new ApiResult(false, ApiResultStatusCode.BadRequest);
    }

    public static implicit operator ApiResult(BadRequestObjectResult result)
    {
        var message = result.Value?.ToString();

        if (result.Value is SerializableError serializableError)
        {
            var errorMessages = serializableError.SelectMany(p => (string[])p.Value).Distinct();
            message = string.Join(" | ", errorMessages);
        }

        return new ApiResult(false, ApiResultStatusCode.BadRequest, message);
    }

    /// <summary>
    /// The content string becomes the message. A null Content falls back to the status code's
    /// display text.
    /// </summary>
    public static implicit operator ApiResult(ContentResult result)
    {
        return new ApiResult(true, ApiResultStatusCode.Success, result.Content);
    }


    public static implicit operator ApiResult(NotFoundResult result)
    {
        return new ApiResult(false, ApiResultStatusCode.NotFound);
    }
}

/// <summary>
/// The class constraint is what lets the conversions below use the as operator and pass null for
/// Data.
/// </summary>
public class ApiResult<TData> : ApiResult where TData : class
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public TData Data { get; set; }

    public ApiResult(bool isSuccess, ApiResultStatusCode statusCode, TData data, string message = null) :
        base(isSuccess, statusCode, message)
    {
        Data = data;
    }

    /// <summary>
    /// Lets an action return its payload directly; it becomes a success result with the default
    /// message.
    /// </summary>
    public static implicit operator ApiResult<TData>(TData data)
    {
        return new ApiResult<TData>(true, ApiResultStatusCode.Success, data);
    }

    public static implicit operator ApiResult<TData>(OkResult result)
    {
        return new ApiResult<TData>(true, ApiResultStatusCode.Success, null);
    }

    /// <summary>
    /// Unlike the non-generic form, Value is kept as Data instead of being turned into a message.
    /// Data is null when Value is not a TData. The message stays at the fallback unless Value is a
    /// SerializableError.
    /// </summary>
    public static implicit operator ApiResult<TData>(OkObjectResult result)
    {
        string message = null;

        if (result.Value is SerializableError serializableError)
        {
            var errorMessages = serializableError.SelectMany(p => (string[])p.Value).Distinct();
            message = string.Join(" | ", errorMessages);
        }
            
        return new ApiResult<TData>(true, ApiResultStatusCode.Success, result.Value as TData, message);
    }

    public static implicit operator ApiResult<TData>(UnauthorizedResult result)
    {
        return new ApiResult<TData>(false, ApiResultStatusCode.UnAuthorized, null);
    }

    /// <summary>
    /// Error conversions never carry a payload: Data is null and only the message reflects Value.
    /// </summary>
    public static implicit operator ApiResult<TData>(UnauthorizedObjectResult result)
    {
        var message = result.Value?.ToString();

        if (result.Value is SerializableError serializableError)
        {
            var errorMessages = serializableError.SelectMany(p => (string[])p.Value).Distinct();
            message = string.Join(" | ", errorMessages);
        }
            
        return new ApiResult<TData>(false, ApiResultStatusCode.UnAuthorized, null, message);
    }

    public static implicit operator ApiResult<TData>(BadRequestResult result)
    {
        return new ApiResult<TData>(false, ApiResultStatusCode.BadRequest, null);
    }

    public static implicit operator ApiResult<TData>(BadRequestObjectResult result)
    {
        var message = result.Value?.ToString();

        if (result.Value is SerializableError serializableError)
        {
            var errorMessages = serializableError.SelectMany(p => (string[])p.Value).Distinct();
            message = string.Join(" | ", errorMessages);
        }
            
        return new ApiResult<TData>(false, ApiResultStatusCode.BadRequest, null, message);
    }

    public static implicit operator ApiResult<TData>(ContentResult result)
    {
        return new ApiResult<TData>(true, ApiResultStatusCode.Success, null, result.Content);
    }

    public static implicit operator ApiResult<TData>(NotFoundResult result)
    {
        return new ApiResult<TData>(false, ApiResultStatusCode.NotFound, null);
    }

    public static implicit operator ApiResult<TData>(NotFoundObjectResult result)
    {
        // Value is cast rather than converted with as. A Value of another type throws
        // InvalidCastException, while a null Value gives null Data.
        return new ApiResult<TData>(false, ApiResultStatusCode.NotFound, (TData)result.Value);
    }
}
