using System.Net;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Exceptions;

/// <summary>
/// An error that carries the API status code and the HTTP status the handlers answer with.
/// </summary>
public class AppException : Exception
{
    public ApiResultStatusCode ApiStatusCode { get; set; }
    public HttpStatusCode HttpStatusCode { get; set; }
    public object? AdditionalData { get; set; }

    public AppException(ApiResultStatusCode apiStatusCode, string message,
        HttpStatusCode statusCode = HttpStatusCode.InternalServerError,
        Exception? exception = null, object? additionalData = null)
        : base(message, exception)
    {
        ApiStatusCode = apiStatusCode;
        HttpStatusCode = statusCode;
        AdditionalData = additionalData;
    }
}

public class BusinessException : AppException
{
    public BusinessException(string message, object? additionalData = null)
        : base(ApiResultStatusCode.LogicError, message, HttpStatusCode.BadRequest, null, additionalData) { }
}

public class ServiceException : AppException
{
    public ServiceException(string message, Exception? exception = null)
        : base(ApiResultStatusCode.LogicError, message, HttpStatusCode.BadRequest, exception) { }
}

public class ForbiddenException : AppException
{
    public ForbiddenException(string message = "Forbidden")
        : base(ApiResultStatusCode.BadRequest, message, HttpStatusCode.Forbidden) { }
}

public class PackageExpiredException : AppException
{
    public PackageExpiredException(string message = "Package expired")
        : base(ApiResultStatusCode.PackageExpired, message, HttpStatusCode.Forbidden) { }
}

public class NotEnoughCreditsException : AppException
{
    public NotEnoughCreditsException(string message = "Not enough package credits")
        : base(ApiResultStatusCode.NotEnoughPackageCredits, message, HttpStatusCode.Forbidden) { }
}

public class MaximumSessionsReachedException : AppException
{
    public MaximumSessionsReachedException(string message = "Maximum sessions reached")
        : base(ApiResultStatusCode.MaximumSessionsReached, message, HttpStatusCode.Forbidden) { }
}
