/*
 * Action filter that lets a request through only when an IInternalAccessEvaluator, resolved from
 * the request's services, reports it as allowed. In every other case it sets a ForbidResult and
 * the action never runs.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Valmedex.Corelib.Security.InternalAccess;
using System;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Security;

[AttributeUsage(AttributeTargets.Method)]
public class InternalAttribute : Attribute, IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(
        ActionExecutingContext context,
        ActionExecutionDelegate next)
    {
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(next);

        // A missing service provider or an unregistered evaluator counts as denied, so every
        // request is forbidden until an evaluator is registered.
        var evaluator = context.HttpContext.RequestServices?
            .GetService<IInternalAccessEvaluator>();

        var allowed = evaluator is not null
            && evaluator.Evaluate(context.HttpContext.Request).IsAllowed;

        if (!allowed)
        {
            context.Result = new ForbidResult();
            return;
        }

        await next();
    }
}
