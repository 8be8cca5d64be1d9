/*
 * Result filter that removes the X-Frame-Options header for one request path.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Valmedex.Corelib.Filters;

public class XFrameOptionFilter : ResultFilterAttribute
{
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        // The callback runs just before headers are sent, so it also sees a header added later in
        // the pipeline.
        context.HttpContext.Response.OnStarting(OnResponseStartingRemoveXFrameOptions, context.HttpContext);
        base.OnResultExecuting(context);
    }

    public Task OnResponseStartingRemoveXFrameOptions(object state)
    {
        // Only a request path equal to "/blah" is affected; all others keep the header.
        if (state is HttpContext httpContext && httpContext.Request.Path == "/blah")
        {
            httpContext.Response.Headers.Remove("X-Frame-Options");
        }

        return Task.CompletedTask;
    }
}
