namespace Valmedex.Corelib.RateLimit.Contracts;

/// <summary>
/// Service for checking if endpoints/IPs/User-Agents are whitelisted for rate limiting
/// </summary>
public interface IApiRateLimitWhitelistService
    {
        /// <summary>
        /// This is the only member taking both IP and user agent together. The single-factor checks
        /// below each look at one input.
        /// </summary>
        Task<bool> IsWhitelisted(string endpoint, string ipAddress, string userAgent);
        
        /// <summary>
        /// Check if endpoint is whitelisted
        /// </summary>
        bool IsEndpointWhitelisted(string endpoint);
        
        /// <summary>
        /// Check if User-Agent is whitelisted
        /// </summary>
        Task<bool> IsUserAgentWhitelistedAsync(string userAgent, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Check if User-Agent is whitelisted (synchronous, uses cached data)
        /// </summary>
        bool IsUserAgentWhitelisted(string userAgent);
        
        /// <summary>
        /// Check if IP address is whitelisted
        /// </summary>
        bool IsIpAddressWhitelisted(string ipAddress);
    }
