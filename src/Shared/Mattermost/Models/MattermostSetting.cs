/*
 * Maps each channel enum value to the webhook URL its posts go to.
 */
using Valmedex.Corelib.Shared.Mattermost.Enums;

namespace Valmedex.Corelib.Shared.Mattermost.Models;

public class MattermostSetting
{
    public Dictionary<MattermostChannel, string> ChannelWebhookUrls { get; set; } = new();
}
