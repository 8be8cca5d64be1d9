using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Models;

namespace Resources;

/// <summary>
/// User-facing texts of the error responses.
/// </summary>
public static class Messages
{
    public static class Errors
    {
        public static string ServiceNotAvailable => "سرویس در دسترس نیست";
        public static string ServerError => ApiResultStatusCode.ServerError.ToDisplay();
    }
}
