/*
 * Registers what URL building needs: singleton context accessors, a per-request IUrlHelper made
 * from the current action context, a PagingMetadataHelper built on that helper, and WebHelper as a
 * singleton IWebHelper.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Helpers;

namespace Valmedex.Corelib.Configurations;

public static class UrlHelperConfiguration
{
    public static void AddCustomUrlHelper(this IServiceCollection services)
    {
        services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
        services.AddScoped<IUrlHelper>(serviceProvider =>
        {
            // The action context is read when IUrlHelper is first resolved in a scope, and it is
            // null when that happens outside MVC action execution.
            var actionContext = serviceProvider.GetService<IActionContextAccessor>().ActionContext;
            return serviceProvider.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(actionContext);
        });
        services.AddScoped(serviceProvider =>
        {
            var urlHelper = serviceProvider.GetService<IUrlHelper>();
            return new PagingMetadataHelper(urlHelper);
        });
        services.AddSingleton<IWebHelper, WebHelper>();
    }
}
