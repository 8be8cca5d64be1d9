/*
 * Registers the messenger integration after checking that a configuration exists and maps at least
 * one channel. It copies the channel map into IOptions, adds the named HttpClient and registers
 * MattermostService per scope.
 */
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Shared.Mattermost.Models;
using Valmedex.Corelib.Shared.Mattermost.Services;

namespace Valmedex.Corelib.Shared.Mattermost.Extensions;

public static class MattermostServiceExtensions
{
    public static IServiceCollection AddMattermostIntegration(
        this IServiceCollection services,
        MattermostSetting configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration), "Messenger configuration cannot be null.");
        }

        // Only the count is checked; a channel mapped to a blank URL passes here and fails later,
        // when a message is sent to it.
        if (configuration.ChannelWebhookUrls == null || configuration.ChannelWebhookUrls.Count == 0)
        {
            throw new ArgumentException("At least one channel webhook URL must be provided.", nameof(configuration));
        }

        services.Configure<MattermostSetting>(options =>
        {
            options.ChannelWebhookUrls = new Dictionary<Enums.MattermostChannel, string>(configuration.ChannelWebhookUrls);
        });

        services.AddHttpClient(MattermostService.HttpClientName);

        services.AddScoped<MattermostService>();

        return services;
    }
}
