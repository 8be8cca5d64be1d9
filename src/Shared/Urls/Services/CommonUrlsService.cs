/*
 * Picks the site's base URL from the static CommonUrls values. It tests the environment in the
 * order development, QA, staging, production, and the first match wins. An environment that
 * matches none, or one whose URL is blank, throws.
 */
using Valmedex.Corelib.Extensions;
using Microsoft.Extensions.Hosting;

namespace Valmedex.Corelib.Shared.Urls.Services;

public class CommonUrlsService
{
    private readonly IHostEnvironment _environment;
    
    public CommonUrlsService(IHostEnvironment hostEnvironment)
    {
        _environment = hostEnvironment;
    }
    
    public string GetCurrentEnvironmentUrl()
    {
        string url = string.Empty;
        
        if (_environment.IsDevelopment())
        {
            url = CommonUrls.DevelopmentUrl;
        }
        else if (_environment.IsQa())
        {
            url = CommonUrls.QaUrl;
        }
        else if (_environment.IsStaging())
        {
            url = CommonUrls.StagingUrl;
        }
        else if (_environment.IsProduction())
        {
            url = CommonUrls.ProductionUrl;
        }
        
        // For example, an environment named "Local" matches no branch, url stays empty and the
        // method throws. A matched property set to whitespace also throws.
        if (!string.IsNullOrWhiteSpace(url))
            return url;
        
        throw new InvalidOperationException($"Cannot determine the URL for environment '{_environment.EnvironmentName}'. Please ensure URLs are properly configured for all environments.");
    }
}
