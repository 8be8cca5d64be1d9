/*
 * Records that the current user used a given feature version, then lets the action go ahead. The
 * user id may be null. Logging is awaited before next() is called, so the action waits for it to
 * finish.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Helpers;
using static Valmedex.Corelib.Helpers.TempFeatureUsage;

namespace Valmedex.Corelib.Filters;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class LogFeatureUsageAttribute : ActionFilterAttribute
{
    private readonly LogableFeatures feature;
    private readonly int version;

    public LogFeatureUsageAttribute(LogableFeatures feature, int version)
    {
        this.feature = feature;
        this.version = version;
    }

    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        long? userId = context.HttpContext.User.Identity.GetUserId();

        await new TempFeatureUsage().LogFeatureUsageAsync(userId, feature, version);

        await next();
    }
}
