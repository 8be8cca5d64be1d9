namespace Valmedex.Corelib.Tracing;

/// <summary>
/// Ambient correlation id of the current request, flowing with the async context.
/// </summary>
public static class CorrelationScope
{
    private static readonly AsyncLocal<string?> CurrentId = new();

    public static string? Current => CurrentId.Value;

    /// <summary>
    /// Makes <paramref name="correlationId"/> current until the returned scope is disposed.
    /// </summary>
    public static IDisposable Push(string? correlationId, CancellationToken cancellationToken)
    {
        var previous = CurrentId.Value;
        CurrentId.Value = correlationId;
        return new Scope(previous);
    }

    private sealed class Scope(string? previous) : IDisposable
    {
        public void Dispose() => CurrentId.Value = previous;
    }
}

public static class HttpContextRequestIdentity
{
    /// <summary>
    /// The correlation id that <see cref="Middlewares.GlobalExceptionHandlerMiddleware"/> stored for this request.
    /// </summary>
    public static string? CurrentCorrelationId(HttpContext context) =>
        context.Items.TryGetValue(Middlewares.GlobalExceptionHandlerMiddleware.CorrelationIdTag, out var id)
            ? id as string
            : null;
}
