/*
 * Registers the three security services, each through two overloads: one binds that service's
 * configuration section, and the other applies a delegate. Every overload checks its arguments
 * before touching the collection and adds the implementation as a singleton. Each implementation
 * reads options through IOptionsMonitor, so the single instance still sees reloaded settings.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Valmedex.Corelib.Security.ClientIp;
using Valmedex.Corelib.Security.Fingerprint;
using Valmedex.Corelib.Security.InternalAccess;

namespace Valmedex.Corelib.Security.Extensions;

/// <summary>
/// セキュリティ一式の登録経路。
/// </summary>
public static class SecurityServiceCollectionExtensions
{
    /// <summary>
    /// Calling more than one overload adds another singleton descriptor; resolving a single service
    /// returns the last one registered, while every Configure step still runs in registration
    /// order.
    /// </summary>
    public static IServiceCollection AddValmedexInternalAccess(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.Configure<InternalAccessOptions>(
            configuration.GetSection(InternalAccessOptions.SectionName));
        services.AddSingleton<IInternalAccessEvaluator, InternalAccessEvaluator>();

        return services;
    }

    public static IServiceCollection AddValmedexInternalAccess(
        this IServiceCollection services,
        Action<InternalAccessOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        services.Configure(configure);
        services.AddSingleton<IInternalAccessEvaluator, InternalAccessEvaluator>();

        return services;
    }

    /// <summary>
    /// Once this resolver is registered, GetTrustedClientIp applies the trusted-proxy rules instead
    /// of returning the raw peer address.
    /// </summary>
    public static IServiceCollection AddValmedexClientIp(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.Configure<ClientIpOptions>(configuration.GetSection(ClientIpOptions.SectionName));
        services.AddSingleton<IClientIpResolver, TrustedProxyClientIpResolver>();

        return services;
    }

    public static IServiceCollection AddValmedexClientIp(
        this IServiceCollection services,
        Action<ClientIpOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        services.Configure(configure);
        services.AddSingleton<IClientIpResolver, TrustedProxyClientIpResolver>();

        return services;
    }

    /// <summary>
    /// Until Secret is set, the validator's Issue throws in every mode except Md5Suffix.
    /// </summary>
    public static IServiceCollection AddValmedexClientFingerprint(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.Configure<ClientFingerprintOptions>(
            configuration.GetSection(ClientFingerprintOptions.SectionName));
        services.AddSingleton<IClientFingerprintValidator, ClientFingerprintValidator>();

        return services;
    }

    public static IServiceCollection AddValmedexClientFingerprint(
        this IServiceCollection services,
        Action<ClientFingerprintOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        services.Configure(configure);
        services.AddSingleton<IClientFingerprintValidator, ClientFingerprintValidator>();

        return services;
    }
}
