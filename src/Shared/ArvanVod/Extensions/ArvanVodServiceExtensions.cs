using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Shared.ArvanVod.Models;
using Valmedex.Corelib.Shared.ArvanVod.Services;
using System;

namespace Valmedex.Corelib.Shared.ArvanVod.Extensions;

public static class ArvanVodServiceExtensions
{
    public static IServiceCollection AddArvanVodIntegration(this IServiceCollection services, ArvanVodSettings configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration), "ArvanVod configuration cannot be null.");
        }

        // 1. Guard clauses for required properties
        if (string.IsNullOrWhiteSpace(configuration.ApiKey))
        {
            throw new ArgumentException("ArvanVod ApiKey must be provided.", nameof(configuration));
        }
        if (string.IsNullOrWhiteSpace(configuration.ChannelId))
        {
            throw new ArgumentException("ArvanVod ChannelId must be provided.", nameof(configuration));
        }

        // 2. Adapt the Configure call to pass the constructed object's properties directly
        services.Configure<ArvanVodSettings>(options =>
        {
            options.ApiKey = configuration.ApiKey;
            options.ChannelId = configuration.ChannelId;
            options.BaseUrl = configuration.BaseUrl;
        });

        // 3. Adapt IHttpClientFactory
        services.AddHttpClient("ArvanVodClient", client =>
        {
            client.BaseAddress = new Uri(configuration.BaseUrl);
            client.DefaultRequestHeaders.Add("Authorization", configuration.ApiKey);
        });

        // 4. Register the concrete service implementation
        services.AddScoped<IArvanVodService, ArvanVodService>();

        return services;
    }
}
