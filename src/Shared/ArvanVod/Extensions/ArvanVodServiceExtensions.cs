/*
 * Registers the Arvan VOD integration. It checks the supplied settings, copies them into the
 * options system, configures a named HttpClient with the base address and Authorization header,
 * and registers IArvanVodService as scoped. ArvanVodService then reads ChannelId from those
 * options and sends its requests through that named client.
 */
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

        // Guard clauses for required properties
        if (string.IsNullOrWhiteSpace(configuration.ApiKey))
        {
            throw new ArgumentException("ArvanVod ApiKey must be provided.", nameof(configuration));
        }
        if (string.IsNullOrWhiteSpace(configuration.ChannelId))
        {
            throw new ArgumentException("ArvanVod ChannelId must be provided.", nameof(configuration));
        }

        // The lambda runs when the options are first built, so the service's ChannelId comes from
        // the same object that passed the checks above.
        services.Configure<ArvanVodSettings>(options =>
        {
            options.ApiKey = configuration.ApiKey;
            options.ChannelId = configuration.ChannelId;
            options.BaseUrl = configuration.BaseUrl;
        });

        services.AddHttpClient(ArvanVodService.HttpClientName, client =>
        {
            // Relative request paths resolve against this address. With the default BaseUrl,
            // "channels/c1/files" becomes .../vod/2.0/channels/c1/files. A BaseUrl without the
            // final slash would drop the "2.0" segment.
            client.BaseAddress = new Uri(configuration.BaseUrl);
            // The API key is sent as the whole Authorization value, with no scheme word in front
            // of it.
            client.DefaultRequestHeaders.Add("Authorization", configuration.ApiKey);
        });

        // Register the concrete service implementation
        services.AddScoped<IArvanVodService, ArvanVodService>();

        return services;
    }
}
