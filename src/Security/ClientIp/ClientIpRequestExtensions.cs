/*
 * Gives handlers one call for the client address: a registered IClientIpResolver decides,
 * otherwise the connection's peer address is used.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Valmedex.Corelib.Security.ClientIp;

public static class ClientIpRequestExtensions
{
    /// <summary>
    /// 検証済みのクライアント IP を返す。解決器が登録されていなければ、
    /// 直付けの接続先をそのまま返す。
    /// </summary>
    public static ClientAddress GetTrustedClientIp(this HttpRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // If RequestServices is null, the fallback below is used as though no resolver were
        // registered.
        var resolver = request.HttpContext.RequestServices?.GetService<IClientIpResolver>();

        if (resolver is not null)
        {
            return resolver.Resolve(request);
        }

        var remote = request.HttpContext.Connection.RemoteIpAddress;

        return remote is null
            ? ClientAddress.Unknown
            : new ClientAddress(remote.IsIPv4MappedToIPv6 ? remote.MapToIPv4() : remote, true);
    }

    public static string GetTrustedClientIpString(this HttpRequest request) =>
        request.GetTrustedClientIp().ToString();
}
