using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Valmedex.Corelib.Helpers.Extensions;

/// <summary>
/// Registers <see cref="LegacyHelperOptions"/> and makes the configured provider settings
/// available to the static helpers (see <see cref="ValmedexLegacyConfig"/>).
/// </summary>
public static class LegacyHelperServiceExtensions
{
    /// <summary>
    /// Binds <see cref="LegacyHelperOptions"/> from <paramref name="sectionName"/>
    /// in <paramref name="configuration"/>, applies them as the process-wide helper config,
    /// registers them as options, and returns the same <see cref="IServiceCollection"/>.
    /// </summary>
    public static IServiceCollection AddValmedexLegacyHelpers(
        this IServiceCollection services,
        IConfiguration configuration,
        string sectionName = LegacyHelperOptions.SectionName)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        var section = configuration.GetSection(sectionName);

        var bound = new LegacyHelperOptions();
        section.Bind(bound);
        // Applied eagerly at registration because the static helpers read
        // ValmedexLegacyConfig.Current rather than resolving options from the container. They see
        // these values only after this call.
        ValmedexLegacyConfig.Apply(bound);

        // Binds the same section separately for consumers that inject LegacyHelperOptions.
        services.Configure<LegacyHelperOptions>(section);
        return services;
    }
}
