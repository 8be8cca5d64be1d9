/*
 * Holds the client IP settings bound from SecuritySettings:ClientIp and turns the proxy strings
 * into networks, which the resolver does again on every request.
 */
using System.Net;
using System.Net.Sockets;

namespace Valmedex.Corelib.Security.ClientIp;

public sealed class ClientIpOptions
{
    public const string SectionName = "SecuritySettings:ClientIp";

    /// <summary>
    /// 転送ヘッダーを信頼する直付けプロキシ。単独の IP は /32（IPv6 は /128）として
    /// 扱い、空にしておけば転送ヘッダーはどこからの要求でも無視される。
    /// </summary>
    public IList<string> TrustedProxies { get; set; } = [];

    /// <summary>
    /// クライアント側が付け替えられない単一ヘッダーを優先する。未知の
    /// プロキシが偽装ヘッダーを付けてくるのを防ぐための順序。
    /// </summary>
    public IList<string> ForwardedHeaderNames { get; set; } =
        [
            "CF-Connecting-IP",
            "X-Forwarded-For",
            "X-Real-IP"
        ];

    /// <summary>
    /// 転送ヘッダーを遡る上限。不自然に長い連鎖は解析を打ち切り、入力の
    /// 長さだけ処理が走ることを防ぐ。
    /// </summary>
    public int ForwardLimit { get; set; } = 5;

    internal IReadOnlyList<IPNetwork> ParseTrustedProxies()
    {
        var networks = new List<IPNetwork>(TrustedProxies.Count);

        foreach (var entry in TrustedProxies)
        {
            if (string.IsNullOrWhiteSpace(entry))
            {
                continue;
            }

            if (IPNetwork.TryParse(entry.Trim(), out var network))
            {
                networks.Add(network);
                continue;
            }

            if (IPAddress.TryParse(entry.Trim(), out var address))
            {
                var prefix = address.AddressFamily == AddressFamily.InterNetworkV6 ? 128 : 32;
                networks.Add(new IPNetwork(address, prefix));
            }
        }

        return networks;
    }
}
