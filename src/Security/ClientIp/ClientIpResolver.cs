/*
 * Finds the client address behind a chain of trusted proxies. Forwarded headers are read only when
 * the direct peer matches a network from ClientIpOptions. They are read in the configured order,
 * from each header's rightmost entry leftward. Reading stops at the first untrusted or unparsable
 * hop, or once ForwardLimit entries have been used.
 */
using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Valmedex.Corelib.Security.ClientIp;

/// <summary>
/// 検証済みのクライアント IP と、その経緯。
/// </summary>
public readonly record struct ClientAddress(IPAddress? Address, bool IsTrusted)
{
    /// <summary>
    /// Unknown is the only value with IsTrusted false; every other result built here or by
    /// GetTrustedClientIp sets it to true.
    /// </summary>
    public static ClientAddress Unknown => new(null, false);

    public override string ToString() => Address?.ToString() ?? string.Empty;
}

/// <inheritdoc cref="IClientIpResolver" />
public sealed class TrustedProxyClientIpResolver : IClientIpResolver
{
    private readonly IOptionsMonitor<ClientIpOptions> _options;

    public TrustedProxyClientIpResolver(IOptionsMonitor<ClientIpOptions> options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public ClientAddress Resolve(HttpRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var remote = request.HttpContext.Connection.RemoteIpAddress;

        if (remote is null)
        {
            return ClientAddress.Unknown;
        }

        // Options and the proxy list are read again on each call, so reloaded configuration
        // applies from the next request.
        var current = _options.CurrentValue;
        var trusted = current.ParseTrustedProxies();

        if (trusted.Count == 0 || !IsTrusted(remote, trusted))
        {
            // 直付けの接続先が信頼されたプロキシでなければ、転送ヘッダーは
            // 誰でも付けられる経路から来た値にすぎない。読まずに捨てる。
            return new ClientAddress(Normalize(remote), IsTrusted: true);
        }

        var candidate = remote;
        // The budget is shared by all headers and counts parsed entries; a zero or negative
        // ForwardLimit reads none and returns the peer address.
        var budget = Math.Max(0, current.ForwardLimit);

        foreach (var headerName in current.ForwardedHeaderNames)
        {
            if (budget == 0)
            {
                break;
            }

            if (!request.Headers.TryGetValue(headerName, out var raw))
            {
                continue;
            }

            // Repeated header lines come back joined by commas, so they are read as one list.
            var entries = raw.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            // X-Forwarded-For は「左から 右へ、経由した順」で積まれる。後ろから読んで
            // 初めて、自分の直前に来たプロキシが見たままの送信元に辿り着く。前から読むと、
            // クライアントが自分で先頭に書き込んだ値を返してしまう。
            for (var i = entries.Length - 1; i >= 0 && budget > 0; i--)
            {
                if (!TryParseAddress(entries[i], out var hop))
                {
                    // 解釈できない要素があるなら、その先に何が書かれているかは
                    // 分からない。直前までに辿れた値を返す。
                    return new ClientAddress(Normalize(candidate), IsTrusted: true);
                }

                // The hop becomes the candidate before its trust check, so an untrusted hop is
                // itself the result.
                candidate = hop;
                budget--;

                if (!IsTrusted(hop, trusted))
                {
                    // 信頼できるのはここまで。それより左に置かれた値はクライアントが
                    // 自由に書き込めるので採用しない。
                    return new ClientAddress(Normalize(hop), IsTrusted: true);
                }
            }
        }

        return new ClientAddress(Normalize(candidate), IsTrusted: true);
    }

    private static bool TryParseAddress(string value, out IPAddress address)
    {
        if (IPAddress.TryParse(value, out var parsed))
        {
            address = parsed;
            return true;
        }

        // ポート付き（host:port）で届くアプリケーションに備える。
        var colon = value.LastIndexOf(':');
        if (colon > 0 && value.IndexOf(':') == colon &&
            IPAddress.TryParse(value[..colon], out parsed))
        {
            address = parsed;
            return true;
        }

        address = IPAddress.None;
        return false;
    }

    private static bool IsTrusted(IPAddress address, IReadOnlyList<IPNetwork> trusted)
    {
        var normalized = Normalize(address);

        foreach (var network in trusted)
        {
            // Both forms are tested, so a mapped address can match either an IPv4 or an IPv6
            // network.
            if (network.Contains(normalized) || network.Contains(address))
            {
                return true;
            }
        }

        return false;
    }

    private static IPAddress Normalize(IPAddress address) =>
        address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
}
