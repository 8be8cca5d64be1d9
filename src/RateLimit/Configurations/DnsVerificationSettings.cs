/*
 * Settings for checking search-engine and social crawlers by DNS. Each lowercase user-agent token
 * maps to the wildcard host pattern the crawler's hostname is expected to match. The settings also
 * hold a lookup timeout, a forward-lookup switch and a cache lifetime.
 */
namespace Valmedex.Corelib.RateLimit.Configurations;

public class DnsVerificationSettings
{
    /// <summary>
    /// Defaults to true, so verification is on unless configuration turns it off.
    /// </summary>
    public bool Enabled { get; set; } = true;
    public int TimeoutMilliseconds { get; set; } = 5000; // 5 seconds

    // Search engine bot DNS suffixes
    public Dictionary<string, string> UserAgentDnsMapping { get; set; } = new()
    {
        { "googlebot", "*.googlebot.com" },
        { "bingbot", "*.search.msn.com" },
        { "slurp", "*.crawl.yahoo.net" },
        { "duckduckbot", "*.duckduckgo.com" },
        { "baiduspider", "*.baidu.com" },
        { "facebookexternalhit", "*.facebook.com" },
        { "twitterbot", "*.twitter.com" },
        { "linkedinbot", "*.linkedin.com" }
    };

    // DNS verification strategy
    public bool EnableForwardVerification { get; set; } = true; // DNS -> IP resolution
    public int CacheExpirationMinutes { get; set; } = 60; // 1 hour cache
}
