/*
 * Binds BackofficeNotificationOptions from the named configuration section. It also registers
 * BackofficeNotificationClient as the typed HttpClient behind IBackofficeNotificationClient, with
 * requests timing out after timeoutSeconds, which defaults to 15.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Shared.BackofficeNotifications.Models;
using Valmedex.Corelib.Shared.BackofficeNotifications.Services;

namespace Valmedex.Corelib.Shared.BackofficeNotifications.Extensions;

public static class BackofficeNotificationServiceExtensions
{
    public static IServiceCollection AddBackofficeNotificationClient(
        this IServiceCollection services,
        IConfiguration configuration,
        string sectionName = BackofficeNotificationOptions.SectionName,
        int timeoutSeconds = 15)
    {
        services.Configure<BackofficeNotificationOptions>(
            configuration.GetSection(sectionName));

        // AddHttpClient registers the typed client as transient, and each instance is built on a
        // pooled handler from the client factory.
        services.AddHttpClient<IBackofficeNotificationClient, BackofficeNotificationClient>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
        });

        return services;
    }
}
