using System.Text.Json;
using System.Security.Claims;
using System.Globalization;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Exceptions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Formatter;
using Resources;
using Sentry;
using FluentValidation;
using Valmedex.Corelib.Models;
using Valmedex.Corelib.Tracing;
using Microsoft.Extensions.Options;

namespace Valmedex.Corelib.Middlewares;

/// <summary>
/// Global exception handling middleware that catches all unhandled exceptions,
/// logs them, and returns standardized error responses.
///
/// Security notes:
/// - Response details (stack trace, inner exceptions) are exposed in Development,
///   QA and Staging environments. Production never receives these fields.
/// </summary>
public sealed class GlobalExceptionHandlerMiddleware : IDisposable
{
    private readonly RequestDelegate _next;
    private readonly ILogger<GlobalExceptionHandlerMiddleware> _logger;
    private readonly IWebHostEnvironment _env;
    private readonly IHub? _sentryHub;
    private readonly bool _isSentryEnabled;

    private const int RequestTimeoutSeconds = 60;
    private const string CorrelationHeaderName = "X-Correlation-ID";
    private const int MaxCorrelationIdLength = 64;
    internal const string CorrelationIdTag = "app.correlation_id";
    internal const int ClientClosedRequestStatusCode = 499;
    private bool _disposed;

    public GlobalExceptionHandlerMiddleware(
        RequestDelegate next,
        ILogger<GlobalExceptionHandlerMiddleware> logger,
        IWebHostEnvironment env,
        IHub? sentryHub = null,
        IOptions<SentryConfiguration>? sentryConfig = null)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _env = env ?? throw new ArgumentNullException(nameof(env));
        _sentryHub = sentryHub;
        _isSentryEnabled = sentryHub is not null && sentryConfig?.Value?.Enabled == true;
    }

    /// <summary>
    /// Invokes the middleware to handle the HTTP request.
    /// </summary>
    /// <param name="context">The HTTP context for the current request.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task InvokeAsync(HttpContext context)
    {
        // The ID is stored in Items before anything downstream runs, so the rest of the pipeline
        // can read it under CorrelationIdTag.
        var correlationId = GetOrCreateCorrelationId(context);
        context.Items[CorrelationIdTag] = correlationId;

        // Each request gets its own timeout linked to the HTTP abort token; the original token
        // tells a client abort apart from the timeout.
        var requestAborted = context.RequestAborted;
        // The linked source cancels when the client aborts or after RequestTimeoutSeconds (60 s),
        // whichever comes first. Its using disposes it when the request finishes.
        using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(requestAborted);
        timeoutCts.CancelAfter(TimeSpan.FromSeconds(RequestTimeoutSeconds));
        // Downstream code that observes context.RequestAborted now also cancels on timeout. The
        // original token was captured above, before this overwrite, so the first catch filter can
        // still detect a real client abort.
        context.RequestAborted = timeoutCts.Token;
        // The scope is pushed after RequestAborted is replaced, so it carries the timeout-linked
        // token.
        using var correlationScope = CorrelationScope.Push(
            HttpContextRequestIdentity.CurrentCorrelationId(context),
            context.RequestAborted);

        // Catch order matters. A client abort also cancels the linked token, so the abort filter
        // must come first for aborts to get 499 rather than 504.
        try
        {
            await _next(context);
        }
        catch (OperationCanceledException) when (requestAborted.IsCancellationRequested)
        {
            // Cancellation is not necessarily a server failure: a caller-initiated abort
            // returns 499, while a normal timeout returns 504.
            HandleClientClosedRequest(context, correlationId);
        }
        catch (OperationCanceledException) when (timeoutCts.Token.IsCancellationRequested)
        {
            // Reached only when the 60 s timer fired and the client had not aborted.
            await HandleTimeoutException(context, correlationId);
        }
        catch (UnauthorizedAccessException ex)
        {
            // Always answers 401 and never goes through MapExceptionToResponse or Sentry.
            await HandleUnauthorizedAccessException(context, ex, correlationId);
        }
        catch (Exception ex)
        {
            // This includes an OperationCanceledException raised when neither token is cancelled;
            // the default mapping turns it into a 500.
            await HandleExceptionAsync(context, ex, correlationId);
        }
    }

    /// <summary>
    /// Ensures every request has a safe correlation identifier.
    /// </summary>
    /// <param name="context">The current HTTP context.</param>
    private static string GetOrCreateCorrelationId(HttpContext context)
    {
        // ASP.NET Core combines duplicate header values. Reject both absence and
        // combined values rather than logging an ambiguous or malicious list.
        if (context.Request.Headers.TryGetValue(CorrelationHeaderName, out var values)
            && values.Count == 1
            && IsValidCorrelationId(values[0]))
        {
            // IsValidCorrelationId has already rejected null and empty values, so the
            // null-forgiving operator holds here.
            return values[0]!;
        }

        // The "N" format gives 32 hex digits with no hyphens, which stays under
        // MaxCorrelationIdLength and passes IsValidCorrelationId.
        return Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Accepts only short ASCII tokens commonly used for request correlation.
    /// </summary>
    internal static bool IsValidCorrelationId(string? value)
    {
        // Empty values and values longer than 64 characters are rejected outright.
        if (string.IsNullOrEmpty(value) || value.Length > MaxCorrelationIdLength)
            return false;

        foreach (var character in value)
        {
            // IsAsciiLetterOrDigit excludes non-ASCII letters and digits. For example,
            // "req-42_a.b" is accepted, but "req 42" (space) and "req:42" are rejected.
            if (!char.IsAsciiLetterOrDigit(character) && character is not '-' and not '.' and not '_')
                return false;
        }

        return true;
    }

    /// <summary>
    /// Adds only the stable user identifier to nested log records.
    /// </summary>
    private IDisposable? BeginUserScope(HttpContext context)
    {
        var userId = TryGetUserId(context);
        // Returns null for anonymous requests; a using on a null resource does nothing, so callers
        // need no null check.
        return userId is null
            ? null
            : _logger.BeginScope(new Dictionary<string, object>
            {
                ["UserId"] = userId.Value
            });
    }

    /// <summary>
    /// Reads the authenticated numeric account identifier. Malformed or missing
    /// claims are treated as anonymous.
    /// </summary>
    private static long? TryGetUserId(HttpContext context)
    {
        // An unauthenticated principal yields null even if it carries a NameIdentifier claim.
        if (context.User?.Identity?.IsAuthenticated != true)
            return null;

        // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " -5 " parses
        // as -5. Values outside the long range, or non-numeric values, give null.
        return long.TryParse(
            context.User.FindFirst(ClaimTypes.NameIdentifier)?.Value,
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var userId)
            ? userId
            : null;
    }

    /// <summary>
    /// Handles timeout exceptions.
    /// </summary>
    /// <param name="context">The HTTP context.</param>
    /// <param name="correlationId">The correlation ID for tracking.</param>
    private async Task HandleTimeoutException(HttpContext context, string correlationId)
    {
        using var _ = BeginUserScope(context);
        _logger.LogWarning("Request {CorrelationId} timed out after {Timeout} seconds", correlationId, RequestTimeoutSeconds);

        // The timeout is logged first, so it is recorded even when no 504 can be written.
        if (context.Response.HasStarted)
        {
            // Headers/body are already on the wire; nothing we can do beyond
            // surfacing it in the logs so the truncation is not silent.
            _logger.LogWarning(
                "Cannot write timeout response because response has already started. CorrelationId: {CorrelationId}",
                correlationId);
            return;
        }

        context.Response.StatusCode = StatusCodes.Status504GatewayTimeout;
        context.Response.ContentType = "application/json";

        var timeoutResult = Result.Failed("Request timed out");

        await WriteJsonResponse(context, timeoutResult);
    }

    private void HandleClientClosedRequest(HttpContext context, string correlationId)
    {
        using var _ = BeginUserScope(context);
        // The client is gone, so only the status is set; nothing awaits and no body is written.
        _logger.LogInformation("Request {CorrelationId} was abandoned: client closed the request", correlationId);

        // If the response has not started, set the status without writing a body.
        if (!context.Response.HasStarted)
            context.Response.StatusCode = ClientClosedRequestStatusCode;
    }

    /// <summary>
    /// Handles unauthorized access exceptions.
    /// </summary>
    /// <param name="context">The HTTP context.</param>
    /// <param name="exception">The unauthorized access exception.</param>
    /// <param name="correlationId">The correlation id of the current request, if any.</param>
    private async Task HandleUnauthorizedAccessException(HttpContext context, Exception exception, string correlationId)
    {
        using var _ = BeginUserScope(context);
        // Although this is a 401, it is logged at Information through LogClientError.
        LogClientError(exception, StatusCodes.Status401Unauthorized, correlationId);

        if (context.Response.HasStarted)
        {
            _logger.LogWarning(
                "Cannot write unauthorized response because response has already started. CorrelationId: {CorrelationId}",
                correlationId);
            return;
        }

        // Details are pre-serialized into a JSON string, so they appear in the body as a string
        // value nested inside the ApiResult.
        var exceptionInfo = _env.IsDevelopment() || _env.IsQa() || _env.IsStaging()
            ? JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["Exception"] = exception.Message,
                ["StackTrace"] = exception.StackTrace ?? string.Empty
            })
            : null;

        var result = JsonSerializer.Serialize(
            new ApiResult(false, ApiResultStatusCode.UnAuthorized, exceptionInfo));

        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(result);
    }

    /// <summary>
    /// Handles general exceptions that are not timeout or unauthorized access exceptions.
    /// </summary>
    /// <param name="context">The HTTP context.</param>
    /// <param name="ex">The exception.</param>
    /// <param name="correlationId">The correlation ID for tracking.</param>
    private async Task HandleExceptionAsync(HttpContext context, Exception ex, string correlationId)
    {
        var mapping = MapExceptionToResponse(ex);
        // Any mapped status below 500 counts as a client error, including an AppException whose
        // HttpStatusCode is below 400. An AppException carrying a 5xx status goes to Sentry and is
        // logged at Error.
        var isClientError = mapping.StatusCode < 500;
        // The scope opens before Sentry capture and logging, so both log records carry UserId.
        using var _ = BeginUserScope(context);

        SentryId? sentryEventId = null;

        // Report genuine failures only: 5xx server faults are actionable. A 4xx
        // is a business/validation outcome. Captured before the error is logged,
        // since Sentry's logger integration would otherwise report the exception
        // first and the hub then drops this capture as a duplicate (empty id).
        if (_isSentryEnabled && !isClientError && !context.Response.HasStarted)
        {
            sentryEventId = await CaptureExceptionInSentry(context, ex, correlationId);
        }

        // Only genuine failures are logged at Error severity. Business 4xx
        // outcomes are normal behaviour and are logged at Information level.
        if (isClientError)
            LogClientError(ex, mapping.StatusCode, correlationId);
        else
            _logger.LogError(ex, "Request {CorrelationId} failed with unhandled {ExceptionType}",
                correlationId, ex.GetType().Name);

        // The error has already been logged above this check, so failures after streaming started
        // are not lost.
        if (context.Response.HasStarted)
        {
            _logger.LogWarning(
                "Cannot write error response because response has already started. CorrelationId: {CorrelationId}",
                correlationId);
            return;
        }

        var errorResponse = await CreateErrorResponse(context, ex, mapping, sentryEventId);
        await WriteJsonResponse(context, errorResponse);
    }

    /// <summary>
    /// Logs a client-error (4xx) outcome at Information level.
    /// </summary>
    private void LogClientError(Exception ex, int statusCode, string correlationId)
    {
        if (ex is AppException appException)
            _logger.LogInformation(
                "Request {CorrelationId} answered {StatusCode} for {ExceptionType} with {ApiStatusCode}",
                correlationId, statusCode, ex.GetType().Name, appException.ApiStatusCode.ToString());
        else
            _logger.LogInformation(
                "Request {CorrelationId} answered {StatusCode} for {ExceptionType}",
                correlationId, statusCode, ex.GetType().Name);
    }

    /// <summary>
    /// Creates an error response dictionary.
    /// </summary>
    /// <param name="context">The HTTP context.</param>
    /// <param name="ex">The exception.</param>
    /// <param name="mapping">The error code, message, and API code for the response.</param>
    /// <param name="sentryId">Optional Sentry event id to ship to the client.</param>
    private Task<Dictionary<string, object?>> CreateErrorResponse(
        HttpContext context, Exception ex, (int StatusCode, string Message, string? ApiStatusCode) mapping, SentryId? sentryId)
    {
        // The caller returns early once the response has started, so the status and content type
        // here are normally still writable.
        var (errorCode, message, apiStatusCode) = mapping;

        // Set status code (response may already be started)
        if (!context.Response.HasStarted)
        {
            context.Response.StatusCode = errorCode;
            context.Response.ContentType = "application/json";
        }
        else
        {
            _logger.LogWarning("Cannot set StatusCode to {StatusCode} because response has already started. Using current StatusCode: {CurrentStatusCode}",
                errorCode, context.Response.StatusCode);
        }

        var result = Result.Failed(message);

        // Only expose the internal ApiStatusCode. HttpStatusCode (errorCode) is
        // already exposed via the actual HTTP response status line.
        Dictionary<string, object?> response = result.ToDictionary();
        // Validation, business, service and unmapped exceptions carry a null API code, so the key
        // is omitted for them.
        if (!string.IsNullOrEmpty(apiStatusCode))
            response["apiStatusCode"] = apiStatusCode;

        // Present only when Sentry capture ran: Sentry enabled, a 5xx mapping, and the response
        // not yet started.
        if (sentryId.HasValue)
            response["sentryTraceId"] = sentryId.Value.ToString();

        // Only expose detailed exception info in non-production environments
        if (_env.IsDevelopment() || _env.IsQa() || _env.IsStaging())
        {
            // Only one level of inner exception is included; deeper inner exceptions are dropped.
            response["exception"] = new
            {
                ex.Message,
                ex.StackTrace,
                ex.Source,
                InnerException = ex.InnerException is not null
                    ? new
                    {
                        ex.InnerException.Message,
                        ex.InnerException.StackTrace
                    }
                    : null
            };
        }

        return Task.FromResult(response);
    }

    /// <summary>
    /// Maps exception types to HTTP status codes, error messages, and API status codes.
    /// </summary>
    /// <param name="ex">The exception to map.</param>
    private static (int StatusCode, string Message, string? ApiStatusCode) MapExceptionToResponse(Exception ex)
    {
        // Arms are tested top to bottom. The specific exception types must stay above the
        // AppException arm, and the discard arm must stay last.
        return ex switch
        {
            ValidationException => (
                StatusCodes.Status400BadRequest,
                ex.Message,
                null),
            BusinessException => (
                StatusCodes.Status400BadRequest,
                ex.Message,
                null),
            ServiceException => (
                StatusCodes.Status400BadRequest,
                ex.Message,
                null),
            ForbiddenException => (
                StatusCodes.Status403Forbidden,
                Messages.Errors.ServiceNotAvailable,
                "BadRequest"),
            PackageExpiredException => (
                StatusCodes.Status403Forbidden,
                ex.Message,
                "PackageExpired"),
            NotEnoughCreditsException => (
                StatusCodes.Status403Forbidden,
                ex.Message,
                "NotEnoughPackageCredits"),
            AppException appException => (
                (int)appException.HttpStatusCode,
                appException.ApiStatusCode != default ? $"{appException.ApiStatusCode}: {appException.Message}" : appException.Message,
                appException.ApiStatusCode.ToString()),
            _ => (
                StatusCodes.Status500InternalServerError,
                Messages.Errors.ServerError,
                null)
        };
    }

    /// <summary>
    /// Captures exception in Sentry and returns the event ID.
    /// </summary>
    /// <param name="context">The HTTP context.</param>
    /// <param name="ex">The exception to capture.</param>
    /// <param name="correlationId">The correlation ID for tracking.</param>
    private Task<SentryId> CaptureExceptionInSentry(HttpContext context, Exception ex, string correlationId)
    {
        // Callers only get here when _isSentryEnabled is true, which requires a non-null hub.
        if (_sentryHub is not null)
        {
            return Task.FromResult(_sentryHub.CaptureException(ex, scope =>
            {
                // This tag name differs from CorrelationIdTag, which is used only as the
                // HttpContext.Items key.
                scope.SetTag("correlation_id", correlationId);
                scope.SetTag("error_source", "global_handler");

                // Add request information
                scope.SetExtra("route", context.Request.Path);
                scope.SetExtra("method", context.Request.Method);

                // Sanitize headers - remove sensitive data
                var sanitizedHeaders = SanitizeHeaders(context.Request.Headers);
                // Headers with sensitive names are removed before attaching. User-Agent is not
                // sensitive, so it appears both here and in user_agent.
                scope.SetExtra("headers", sanitizedHeaders);
                scope.SetExtra("user_agent", context.Request.Headers.UserAgent.ToString());

                // Add user context if available
                CaptureUserContext(context, scope);

                // Add environment information
                scope.SetTag("environment", _env.EnvironmentName);
                scope.SetTag("application_name", _env.ApplicationName);

                // Add breadcrumb for better tracking
                scope.AddBreadcrumb(
                    message: $"Error in {context.Request.Path}",
                    category: "error",
                    level: BreadcrumbLevel.Error);
            }));
        }

        return Task.FromResult(SentryId.Empty);
    }

    /// <summary>
    /// Adds authenticated user data to the Sentry scope.
    /// </summary>
    private static void CaptureUserContext(HttpContext context, Scope scope)
    {
        if (context.User?.Identity?.IsAuthenticated == true)
        {
            // Capture only safe, non-sensitive user information
            var userContext = new Dictionary<string, string>();

            // Only the package claim and role names are copied; no name or email claims.
            var packageId = context.User.FindFirst("package")?.Value;
            if (!string.IsNullOrEmpty(packageId))
                userContext["UserPackageId"] = packageId;

            // Capture roles as string
            var roles = context.User.GetRoles();
            if (roles.Count > 0)
                userContext["Roles"] = string.Join(",", roles);

            // Store only technical identifier and safe context
            scope.User = new SentryUser
            {
                Id = TryGetUserId(context)?.ToString(CultureInfo.InvariantCulture),
                // Never add email addresses, names or other personal data
                Other = userContext
            };
        }
    }

    /// <summary>
    /// Sanitizes HTTP headers by removing sensitive information.
    /// </summary>
    /// <param name="headers">The headers to sanitize.</param>
    private static Dictionary<string, string> SanitizeHeaders(IHeaderDictionary headers)
    {
        // Header keys are unique case-insensitively, so ToDictionary cannot hit a duplicate key.
        // Multi-valued headers become one comma-joined string.
        return headers
            .Where(h => !IsSensitiveHeader(h.Key))
            .ToDictionary(h => h.Key, h => h.Value.ToString());
    }

    /// <summary>
    /// Checks if a header is sensitive and should be sanitized.
    /// </summary>
    /// <param name="headerName">The header name to check.</param>
    private static bool IsSensitiveHeader(string headerName)
    {
        var sensitiveHeaders = new[]
        {
            // Authentication & Authorization
            "authorization",
            "cookie",
            "x-api-key",
            "api-key",
            "token",

            // IP Address Headers (can reveal real client IP through
            // proxies/WAF/CDN chains)
            "x-forwarded-for",
            "x-real-ip",
            "forwarded",
            "front-forwarded-for",
            "x-valmedex-ip",
            "ar_real_ip",
            "ar-real-ip" // WAF forwarded real client IP — a potential PII leak if surfaced in Sentry
        };
        // This is a whole-name match after lowercasing. "X-Forwarded-For" is removed, but
        // "X-Forwarded-Host" is kept.
        return sensitiveHeaders.Contains(headerName.ToLowerInvariant());
    }

    /// <summary>
    /// Writes a JSON response to the HTTP context.
    /// </summary>
    /// <param name="context">The HTTP context.</param>
    /// <param name="response">The response object to serialize.</param>
    private static async Task WriteJsonResponse(HttpContext context, object response)
    {
        if (!context.Response.HasStarted)
        {
            context.Response.ContentType = "application/json";
        }

        // Default options keep dictionary keys and property names exactly as written. The
        // exception details therefore appear as Message, StackTrace, Source and InnerException.
        await JsonSerializer.SerializeAsync(
            context.Response.Body,
            response,
            new JsonSerializerOptions { WriteIndented = false });
    }

    /// <summary>
    /// Releases the unmanaged resources and disposes of managed resources used by the GlobalExceptionHandlerMiddleware.
    /// </summary>
    public void Dispose()
    {
        // No disposable fields are held. Dispose only sets the flag, and repeated calls return
        // early.
        if (_disposed)
            return;

        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
