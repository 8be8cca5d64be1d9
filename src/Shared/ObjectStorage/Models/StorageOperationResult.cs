/*
 * Immutable outcome of a storage operation. The private constructor forces creation through the
 * factories. Success carries data with no error, and failure carries default data plus a message.
 * The exception form also keeps the exception, taking its message from ex.Message.
 */
namespace Valmedex.Corelib.Shared.ObjectStorage.Models;

public class StorageOperationResult<T>
{
    public bool IsSuccess { get; }
    public T? Data { get; }
    public string? ErrorMessage { get; }
    public Exception? Exception { get; }

    private StorageOperationResult(bool isSuccess, T? data = default, string? errorMessage = null, Exception? exception = null)
    {
        IsSuccess = isSuccess;
        Data = data;
        ErrorMessage = errorMessage;
        Exception = exception;
    }

    // Static methods to create success and failure results
    public static StorageOperationResult<T> Success(T? data)
        => new(true, data, null, null);
    public static StorageOperationResult<T> Failure(string message)
        => new(false, default, message, null);
    public static StorageOperationResult<T> Failure(Exception ex)
        => new(false, default, ex.Message, ex);
}
