/*
 * Numbers five channels from 0 to 4, matching the first five MattermostChannel members.
 */
namespace Valmedex.Corelib.Shared.Slack.Enums;

public enum SlackChannel
{
    Verification=0,
    SendOtp=1,
    ThreeDayGift=2,
    TempVerification=3,
    MyPanel=4
}
