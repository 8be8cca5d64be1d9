/*
 * Registers Slack support. It rejects a null setting, copies only AccessToken into the options
 * system, and adds SlackService as scoped, so each scope gets one instance that reads those
 * options.
 */
using Valmedex.Corelib.Shared.Slack.Models;
using Valmedex.Corelib.Shared.Slack.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Valmedex.Corelib.Shared.Slack.Extensions;

public static class SlackServiceExtensions
{
    public static IServiceCollection AddSlackIntegration(
        this IServiceCollection services,
        SlackSetting configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration), "Slack configuration cannot be null.");
        }
        
        // The lambda captures the passed object, so its token is read when the options are first
        // built, not at registration time.
        services.Configure<SlackSetting>(options =>
        {
            options.AccessToken = configuration.AccessToken;
        });
        
        services.AddScoped<SlackService>();

        return services;
    }
}
