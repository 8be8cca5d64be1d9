/*
 * Untyped success-or-failure outcome. Its constructor is protected, so instances come from Failed
 * and Ok, and Ok boxes any value into Value.
 */
namespace Valmedex.Corelib.Formatter;

public class Result
{
    public object Value { get; protected set; }
    public bool IsSuccess { get; protected set; }
    public bool IsFailure => !IsSuccess;
    public string ErrorMessage { get; protected set; }

    protected Result(bool isSuccess, object value = default, string error = default)
    {
        // These checks keep the invariant that a success has no error and a failure has a
        // non-blank one, so Failed(" ") throws InvalidOperationException.
        if (isSuccess && error != null)
            throw new InvalidOperationException("Success result must not contain an error");

        if (!isSuccess && string.IsNullOrWhiteSpace(error))
            throw new InvalidOperationException("Failure result must contain an error message");

        IsSuccess = isSuccess;
        ErrorMessage = error;
        Value = value;
    }

    public Dictionary<string, object> ToDictionary()
    {
        // A null Value is replaced by an empty object, and the error key is added only for
        // failures.
        var dictionaryResult = new Dictionary<string, object>
        {
            { "isSuccess", IsSuccess },
            { "value", Value ?? new object() }
        };

        if (!IsSuccess)
        {
            dictionaryResult["error"] = ErrorMessage ?? string.Empty;
        }

        return dictionaryResult;
    }

    public static Result Failed(string errorMessage)
    {
        return new Result(false, default, errorMessage);
    }

    public static Result Ok<T>(T value)
    {
        return new Result(true, value);
    }

    public static Result Ok(object value)
    {
        return new Result(true, value);
    }
}
