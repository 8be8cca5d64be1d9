/*
 * Registers N8nOptions with the options system by binding the configuration section named below.
 * It throws ArgumentNullException if either argument is null and returns the same collection for
 * chaining.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.N8N.Configurations;

namespace Valmedex.Corelib.N8N.Extensions;

public static class N8nServiceCollectionExtension
{
    public static IServiceCollection AddN8n(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.Configure<N8nOptions>(configuration.GetSection("N8N"));

        return services;
    }
}
