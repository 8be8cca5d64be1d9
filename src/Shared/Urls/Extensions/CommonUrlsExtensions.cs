/*
 * Registers CommonUrlsService as scoped. The host environment argument is only null-checked here,
 * and the service receives its IHostEnvironment from the container.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Valmedex.Corelib.Shared.Urls.Extensions;

public static class CommonUrlsExtensions
{
    public static IServiceCollection AddCommonUrlsIntegration(
        this IServiceCollection services,
        IHostEnvironment hostEnvironment)
    {
        if (hostEnvironment == null)
        {
            throw new ArgumentNullException(nameof(hostEnvironment), "Host environment cannot be null.");
        }
        
        services.AddScoped<Urls.Services.CommonUrlsService>();

        return services;
    }
}
