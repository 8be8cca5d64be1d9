/*
 * Contract of four request-related queries; UrlHelperConfiguration registers WebHelper for it as a
 * singleton.
 */
namespace Valmedex.Corelib.Helpers;

public interface IWebHelper
{
    string GetCurrentIpAddress();
    string GetRawUrl();
    string GetUrlReferrer();
    bool IsAjaxRequest();
}
