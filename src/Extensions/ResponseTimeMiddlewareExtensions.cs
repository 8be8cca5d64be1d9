/*
 * Adds ResponseTimeMiddleware to the pipeline at the point where this is called; middleware
 * registered earlier runs before it.
 */
using Microsoft.AspNetCore.Builder;
using Valmedex.Corelib.Middlewares;

namespace Valmedex.Corelib.Extensions;

public static class ResponseTimeMiddlewareExtensions
{
    public static IApplicationBuilder UseResponseTimeHandler(
        this IApplicationBuilder builder)
        => builder.UseMiddleware<ResponseTimeMiddleware>();
}
