/*
 * Typed counterpart of Result that System.Text.Json can also read back. JsonInclude lets the
 * serializer set the protected setters, and JsonConstructor binds the constructor's parameters by
 * name.
 */
using System.Text.Json.Serialization;

namespace Valmedex.Corelib.Formatter;

public class Result<T>
{
    [JsonInclude]
    public T Value { get; protected set; }
    [JsonInclude]
    public bool IsSuccess { get; protected set; }
    public bool IsFailure => !IsSuccess;
    [JsonInclude]
    public string ErrorMessage { get; protected set; }

    /// <summary>
    /// Unlike Result, nothing is checked here, so any mix of flag, value and message is kept.
    /// </summary>
    [JsonConstructor]
    public Result(bool isSuccess, T value, string errorMessage)
    {
        IsSuccess = isSuccess;
        Value = value;
        ErrorMessage = errorMessage;
    }

    public Dictionary<string, object> ToDictionary()
    {
        // Here a null Value stays null in the dictionary.
        var dictionaryResult = new Dictionary<string, object>
        {
            {"isSuccess", IsSuccess},
            {"value", Value ?? default(T)},
        };

        if (!IsSuccess)
        {
            dictionaryResult["error"] = ErrorMessage ?? String.Empty;
        }

        return dictionaryResult;
    }

    public static Result<T> Failed(string errorMessage)
    {
        return new Result<T>(false, default(T), errorMessage);
    }

    public static Result<T> Ok(T value)
    {
        return new Result<T>(true, value,null);
    }
}
