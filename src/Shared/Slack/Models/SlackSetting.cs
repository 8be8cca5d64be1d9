/*
 * Options holder for the Slack access token, filled through IOptions by AddSlackIntegration.
 */
namespace Valmedex.Corelib.Shared.Slack.Models;

public class SlackSetting
{
    public SlackSetting() { }

    public string AccessToken { get; set; }
    
}
