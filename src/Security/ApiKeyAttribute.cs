/*
 * Action filter that lets a request reach the action only when its X-API-Key header matches the
 * SecuritySettings:ApiKey configuration value, and answers 401 otherwise. The expected key is read
 * again from appsettings.json, the environment-specific appsettings file and environment variables
 * every time a supplied key is compared.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Valmedex.Corelib.Security;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ApiKeyAttribute : Attribute, IAsyncActionFilter
{
    private const string ApiKeyHeaderName = "X-API-Key";

    /// <summary>
    /// Throws when no source supplies the key. This can only happen after a request has sent the
    /// header, because the key is read only inside IsApiKeyMatch.
    /// </summary>
    private string ApiKey => Configuration.GetValue<string>("SecuritySettings:ApiKey") ?? throw new ArgumentNullException("SecuritySettings:ApiKey is not set in appsettings.json");

    /// <summary>
    /// Builds a new configuration on each access. Later sources win, so an environment variable
    /// named SecuritySettings__ApiKey overrides both JSON files.
    /// </summary>
    private IConfiguration Configuration => new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory())
                                           .AddJsonFile("appsettings.json", optional: true)
                                           .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")}.json", optional: true)
                                           .AddEnvironmentVariables().Build();

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        if (!context.HttpContext.Request.Headers.TryGetValue(ApiKeyHeaderName, out StringValues suppliedApiKey))
        {
            context.Result = new UnauthorizedResult();
            return;
        }

        if (!IsApiKeyMatch(suppliedApiKey))
        {
            context.Result = new UnauthorizedResult();
            return;
        }

        await next();
    }

    private bool IsApiKeyMatch(StringValues suppliedApiKey)
    {
        // The implicit conversion joins repeated header values with commas. Two X-API-Key headers
        // "a" and "b" are compared as "a,b", so the match fails unless the key is exactly that.
        string? suppliedKey = suppliedApiKey;
        if (suppliedKey is null)
            return false;

        byte[] expectedKeyBytes = Encoding.UTF8.GetBytes(ApiKey);
        byte[] suppliedKeyBytes = Encoding.UTF8.GetBytes(suppliedKey);

        // FixedTimeEquals returns false at once when the lengths differ. For equal lengths, the
        // time it takes does not depend on where the bytes differ.
        return CryptographicOperations.FixedTimeEquals(expectedKeyBytes, suppliedKeyBytes);
    }

}
