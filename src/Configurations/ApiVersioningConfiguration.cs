using Asp.Versioning;
using Microsoft.Extensions.DependencyInjection;

namespace Valmedex.Corelib.Configurations;

public static class ApiVersioningConfiguration
{
    /// <summary>
    /// Requests that name no version are served as version 1.0.
    /// </summary>
    public static void AddCustomApiVersioning(this IServiceCollection services)
    {
        services.AddApiVersioning(options =>
        {
            options.AssumeDefaultVersionWhenUnspecified = true;
            options.DefaultApiVersion = new ApiVersion(1, 0);
        })
        .AddMvc()
        // One API explorer group per version ("v1", "v2", ...), as Swagger's per-version documents expect.
        .AddApiExplorer(options => options.GroupNameFormat = "'v'VVV");
    }
}
