/*
 * Catches exceptions thrown further down the ASP.NET Core request pipeline and turns each into a
 * JSON ApiResult carrying a failure flag, an API status code and an optional message. Invoke keeps
 * three locals (HTTP status, API status, message) that start at 500 and ServerError; each catch
 * block, directly or through a local setter function, overwrites them and then calls ReturnResult
 * to write them out. Catch order matters: the specific exception types come before AppException
 * and the general Exception, so the first matching type decides the codes. In Development, QA and
 * Staging the message holds serialized exception details; outside those environments only
 * AppException sets one.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Exceptions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Middlewares;

public class CustomExceptionHandlerMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IWebHostEnvironment _env;
    private readonly ILogger<CustomExceptionHandlerMiddleware> _logger;

    public CustomExceptionHandlerMiddleware(RequestDelegate next, IWebHostEnvironment env, ILogger<CustomExceptionHandlerMiddleware> logger)
    {
        _next = next;
        _env = env;
        _logger = logger;
    }

    public async Task Invoke(HttpContext context)
    {
        // The general Exception handler changes none of these, so an unrecognized exception yields
        // 500 with ServerError.
        string? message = null;
        var httpStatusCode = HttpStatusCode.InternalServerError;
        var apiStatusCode = ApiResultStatusCode.ServerError;

        try
        {
            // Runs the rest of the pipeline; anything it throws is caught below, and normal
            // completion skips all response writing here.
            await _next(context);
        }
        catch (ForbiddenException exception)
        {
            _logger.LogError(exception, exception.Message);
            // Unlike the other setters, this one never sets a message, so the response carries
            // only 403 and BadRequest, even in Development.
            SetForbiddenBadRequestCode(exception);

            await ReturnResult();
        }
        catch (PackageExpiredException exception)
        {
            _logger.LogError(exception, exception.Message);
            SetForbiddenBadRequestCodeForExpiredMessage(exception);

            await ReturnResult();
        }
        catch (NotEnoughCreditsException exception)
        {
            _logger.LogError(exception, exception.Message);
            SetForbiddenBadRequestCodeForNotEnoughCredits(exception);

            await ReturnResult();
        }
        catch (UnauthorizedAccessException exception)
        {
            _logger.LogError(exception, exception.Message);
            SetUnauthorizedStatusCode(exception);

            await ReturnResult();
        }
        catch (AppException exception)
        {
            _logger.LogError(exception, exception.Message);
            // AppException supplies its own HTTP and API codes instead of fixed ones.
            httpStatusCode = exception.HttpStatusCode;
            apiStatusCode = exception.ApiStatusCode;

            if (_env.IsDevelopment() || _env.IsQa() || _env.IsStaging())
            {
                // For example, an exception with an inner exception produces the keys Exception,
                // StackTrace, InnerException.Exception and InnerException.StackTrace.
                var dict = new Dictionary<string, string>
                {
                    { "Exception", exception.Message },
                    { "StackTrace", exception.StackTrace! }
                };

                if (exception.InnerException != null)
                {
                    dict.Add("InnerException.Exception", exception.InnerException.Message);
                    dict.Add("InnerException.StackTrace", exception.InnerException.StackTrace!);
                }

                if (exception.AdditionalData != null)
                {
                    // AdditionalData is serialized on its own, so it appears as a JSON string
                    // value inside the dictionary.
                    dict.Add("AdditionalData", JsonSerializer.Serialize(exception.AdditionalData));
                }

                // The dictionary becomes a JSON string that is then serialized again inside
                // ApiResult, so clients receive escaped JSON in the message field.
                message = JsonSerializer.Serialize(dict);
            }
            else
            {
                message = exception.Message;
            }

            await ReturnResult();
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, exception.Message);

            // Outside these environments the message stays null, so no exception text reaches the
            // client.
            if (_env.IsDevelopment() || _env.IsQa() || _env.IsStaging())
            {
                var dict = new Dictionary<string, string>
                {
                    { "Exception", exception.Message },
                    { "StackTrace", exception.StackTrace! }
                };
                message = JsonSerializer.Serialize(dict);
            }

            await ReturnResult();
        }

        return;

        // ReturnResult reads the captured locals when it runs, so every setter must finish before
        // it is called.
        async Task ReturnResult()
        {
            // Once headers are sent, the status code and content type can no longer change;
            // throwing here lets the new exception escape the middleware.
            if (context.Response.HasStarted)
            {
                throw new InvalidOperationException("The response has already started, the http status code middleware will not be executed.");
            }

            var result = new ApiResult(false, apiStatusCode, message);
            var json = JsonSerializer.Serialize(result);

            // The enum value is cast to its numeric code, for example HttpStatusCode.Forbidden
            // becomes 403.
            context.Response.StatusCode = (int)httpStatusCode;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(json);
        }

        void SetUnauthorizedStatusCode(Exception exception)
        {
            httpStatusCode = HttpStatusCode.Unauthorized;
            apiStatusCode = ApiResultStatusCode.UnAuthorized;

            if (_env.IsDevelopment() || _env.IsQa() || _env.IsStaging())
            {
                var dict = new Dictionary<string, string>
                {
                    { "Exception", exception.Message },
                    { "StackTrace", exception.StackTrace! }
                };
                message = JsonSerializer.Serialize(dict);
            }
        }

        // This setter and the next two follow one pattern: they set fixed codes, then add details
        // only in non-production environments.
        void SetForbiddenBadRequestCodeForNotEnoughCredits(Exception exception)
        {
            httpStatusCode = HttpStatusCode.Forbidden;
            apiStatusCode = ApiResultStatusCode.NotEnoughPackageCredits;

            if (_env.IsDevelopment() || _env.IsQa() || _env.IsStaging())
            {
                var dict = new Dictionary<string, string>
                {
                    { "Exception", exception.Message },
                    { "StackTrace", exception.StackTrace! }
                };
                message = JsonSerializer.Serialize(dict);
            }
        }

        void SetForbiddenBadRequestCodeForExpiredMessage(Exception exception)
        {
            httpStatusCode = HttpStatusCode.Forbidden;
            apiStatusCode = ApiResultStatusCode.PackageExpired;

            if (_env.IsDevelopment() || _env.IsQa() || _env.IsStaging())
            {
                var dict = new Dictionary<string, string>
                {
                    { "Exception", exception.Message },
                    { "StackTrace", exception.StackTrace! }
                };
                message = JsonSerializer.Serialize(dict);
            }
        }

        void SetForbiddenBadRequestCode(Exception exception)
        {
            httpStatusCode = HttpStatusCode.Forbidden;
            apiStatusCode = ApiResultStatusCode.BadRequest;
        }
    }
}
