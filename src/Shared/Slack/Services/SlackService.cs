/*
 * Posts plain-text messages to fixed Slack channels. Settings arrive through IOptions. The API
 * client is created on first use and reused for the rest of the service's lifetime.
 * SendMessageAsync checks the token, maps the channel enum to a channel ID, wraps the text in a
 * single section block with an optional accessory, and posts it.
 */
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Slack.Enums;
using Valmedex.Corelib.Shared.Slack.Models;
using Slack.NetStandard;
using Slack.NetStandard.Messages.Blocks;
using Slack.NetStandard.Messages.Elements;
using Slack.NetStandard.WebApi.Chat;

namespace Valmedex.Corelib.Shared.Slack.Services;

public class SlackService
{
    public SlackSetting SlackSetting { get; }
        
    private SlackWebApiClient SlackClient { get; set; }
        
    public SlackService(IOptions<SlackSetting> slackSetting)
    {
        SlackSetting = slackSetting.Value;
    }
        
    public SlackWebApiClient GetSlackClient()
    {
        // The client is created once from the token and cached in SlackClient, so later token
        // changes in SlackSetting have no effect on this instance.
        return SlackClient ??= new SlackWebApiClient(SlackSetting.AccessToken);
    }
    public async Task SendMessageAsync(SlackChannel channel, string message, IMessageElement accessory = null)
    {
        // The guard runs before any client is built or request is sent, so a blank token fails
        // fast with InvalidOperationException.
        if (SlackSetting == null || string.IsNullOrWhiteSpace(SlackSetting.AccessToken))
        {
            throw new InvalidOperationException("SlackService is not properly injected or SlackSetting is missing. Ensure you have registered SlackService using AddSlackIntegration and provided a valid access token in configuration.");
        }

        var channelString = GetChannelString(channel);
        
        var request = new PostMessageRequest
        {
            Channel = channelString,
            Blocks = new List<IMessageBlock>
            {
                new Section
                {
                    // PlainText means the message is shown literally and not parsed as markup. A
                    // null accessory leaves the section without one.
                    Text = new PlainText(message),
                    Accessory = accessory,
                }
            }
        };

        await GetSlackClient().Chat.Post(request);
    }
    /// <summary>
    /// Enum values not listed throw ArgumentOutOfRangeException. SendOtp and TempVerification map
    /// to the same channel ID.
    /// </summary>
    private static string GetChannelString(SlackChannel channel)
    {
        return channel switch
        {
            SlackChannel.Verification => "C08RQ52MAMT",
            SlackChannel.SendOtp => "C08TSTGQM1B",
            SlackChannel.ThreeDayGift => "C08UMKTT69Z",
            SlackChannel.TempVerification => "C08TSTGQM1B",
            SlackChannel.MyPanel => "C090N6AJMR8",
            _ => throw new ArgumentOutOfRangeException(nameof(channel), $"Unknown Slack channel: {channel}")
        };
    }
}
