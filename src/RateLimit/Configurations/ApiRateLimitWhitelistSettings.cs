namespace Valmedex.Corelib.RateLimit.Configurations;

/// <summary>
/// Requests matching any of these lists skip rate limiting.
/// </summary>
public class ApiRateLimitWhitelistSettings
{
    public List<string> Endpoints { get; set; } = new();
    public List<string> UserAgents { get; set; } = new();
    public List<string> IpAddresses { get; set; } = new();
    public List<string> IpRanges { get; set; } = new();
    public DnsVerificationSettings? DnsVerification { get; set; }
}
