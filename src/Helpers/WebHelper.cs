using Microsoft.AspNetCore.Http.Extensions;
using Valmedex.Corelib.Extensions;

namespace Valmedex.Corelib.Helpers;

/// <summary>
/// <see cref="IWebHelper"/> over the current request of <see cref="IHttpContextAccessor"/>.
/// </summary>
public class WebHelper : IWebHelper
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public WebHelper(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    private HttpRequest? Request => _httpContextAccessor.HttpContext?.Request;

    public string GetCurrentIpAddress() => Request?.GetIpAddressString() ?? string.Empty;

    public string GetRawUrl() => Request?.GetEncodedPathAndQuery() ?? string.Empty;

    public string GetUrlReferrer() => Request?.Headers.Referer.ToString() ?? string.Empty;

    public bool IsAjaxRequest() => Request?.Headers.XRequestedWith.ToString() == "XMLHttpRequest";
}
