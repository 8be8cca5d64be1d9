/*
 * Numbers ten channels explicitly from 0 to 9; the first five match SlackChannel in both name and
 * number.
 */
namespace Valmedex.Corelib.Shared.Mattermost.Enums;

public enum MattermostChannel
{
    Verification=0,
    SendOtp=1,
    ThreeDayGift=2,
    TempVerification = 3,
    MyPanel = 4,
    BadMoney = 5,
    Crm = 6,
    Subscription = 7,
    RegistrationDeals = 8,
    AiLog = 9
}
