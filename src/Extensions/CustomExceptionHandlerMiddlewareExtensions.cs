/*
 * Registers the custom exception-handling middleware on an application pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Valmedex.Corelib.Middlewares;

namespace Valmedex.Corelib.Extensions;

public static class CustomExceptionHandlerMiddlewareExtensions
{
    public static IApplicationBuilder UseCustomExceptionHandler(
        this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<CustomExceptionHandlerMiddleware>();
    }
}
