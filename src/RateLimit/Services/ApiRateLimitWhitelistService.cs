using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.Security.ClientIp;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Valmedex.Corelib.RateLimit.Services
{
    /// <summary>
    /// Service for checking if requests should be whitelisted from rate limiting.
    /// </summary>
    public class ApiRateLimitWhitelistService : IApiRateLimitWhitelistService, IContextualApiRateLimitWhitelistService
    {
        private readonly ApiRateLimitWhitelistSettings _whitelistSettings;
        private readonly IDnsVerificationService _dnsVerificationService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<ApiRateLimitWhitelistService> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiRateLimitWhitelistService"/> class.
        /// </summary>
        /// <param name="rateLimitSettings">The rate limiting configuration settings.</param>
        /// <param name="dnsVerificationService">The DNS verification service.</param>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <param name="logger">The logger.</param>
        public ApiRateLimitWhitelistService(
            IOptions<ApiEndpointRateLimitSettings> rateLimitSettings,
            IDnsVerificationService dnsVerificationService,
            IHttpContextAccessor httpContextAccessor,
            ILogger<ApiRateLimitWhitelistService> logger)
        {
            _whitelistSettings = rateLimitSettings?.Value?.Whitelist;
            _dnsVerificationService = dnsVerificationService;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
        }

        /// <summary>
        /// Determines if a request should be whitelisted from rate limiting.
        /// </summary>
        /// <param name="endpoint">The endpoint being accessed. Can be null for basic checks.</param>
        /// <param name="ipAddress">The client IP address. Can be null for basic checks.</param>
        /// <param name="userAgent">The client user agent. Can be null for basic checks.</param>
        /// <returns>A task that represents the asynchronous operation, containing true if the request is whitelisted.</returns>
        public async Task<bool> IsWhitelisted(string endpoint, string ipAddress, string userAgent)
        {
            // Without whitelist settings nothing is exempt, so every request stays subject to the
            // limits.
            if (_whitelistSettings is null)
            {
                return false;
            }
            // Checks run cheapest first: endpoint, then user agent (which may do DNS lookups),
            // then address. The first match wins.
            if (IsEndpointWhitelisted(endpoint))
            {
                return true;
            }
            // This overload reads the caller's address from the current HTTP context rather than
            // from ipAddress, so DNS verification can check a different address than the one
            // tested last.
            if (await IsUserAgentWhitelistedAsync(userAgent))
            {
                return true;
            }

            return IsIpAddressWhitelisted(ipAddress);
        }

        /// <summary>
        /// Check if the endpoint is whitelisted.
        /// </summary>
        /// <param name="endpoint">The endpoint to check.</param>
        /// <returns>True if the endpoint is whitelisted.</returns>
        public bool IsEndpointWhitelisted(string endpoint)
        {
            if (_whitelistSettings?.Endpoints == null || !_whitelistSettings.Endpoints.Any())
            {
                return false;
            }

            // A null endpoint becomes an empty string, so it only matches an empty or null
            // allow-list entry.
            var normalizedEndpoint = endpoint?.ToLowerInvariant() ?? string.Empty;
            return _whitelistSettings.Endpoints.Any(whitelistEndpoint =>
            {
                // A null or empty allow-list entry normalises to an empty string, which every
                // endpoint contains, so such an entry exempts all endpoints.
                var normalizedWhitelistEndpoint = whitelistEndpoint?.ToLowerInvariant() ?? string.Empty;
                
                // Exact match
                if (normalizedEndpoint == normalizedWhitelistEndpoint)
                {
                    return true;
                }
                
                // Pattern matching - check if endpoint contains the whitelist pattern
                if (normalizedEndpoint.Contains(normalizedWhitelistEndpoint))
                {
                    return true;
                }
                
                // Wildcard matching
                if (normalizedWhitelistEndpoint.Contains("*"))
                {
                    // Each '*' stands for any run of characters, wherever it sits in the entry.
                    var pattern = Regex.Escape(normalizedWhitelistEndpoint).Replace("\\*", ".*");
                    return Regex.IsMatch(normalizedEndpoint, pattern);
                }
                
                return false;
            });
        }

        /// <summary>
        /// Check if the user agent is whitelisted.
        /// </summary>
        /// <param name="userAgent">The user agent to check.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <returns>True if the user agent is whitelisted.</returns>
        public async Task<bool> IsUserAgentWhitelistedAsync(string userAgent, CancellationToken cancellationToken = default)
        {
            if (_whitelistSettings?.UserAgents == null || !_whitelistSettings.UserAgents.Any())
            {
                return false;
            }


            if (string.IsNullOrWhiteSpace(userAgent))
            {
                return false;
            }

            // Matching ignores case. A null or empty agent entry matches every non-blank user
            // agent.
            var normalizedUserAgent = userAgent.ToLowerInvariant();
            var containsWhitelistedAgent = _whitelistSettings.UserAgents.Any(whitelistAgent =>
            {
                var normalized = whitelistAgent?.ToLowerInvariant() ?? string.Empty;
                return normalizedUserAgent.Contains(normalized);
            });

            // Only a user agent that names an allow-listed crawler goes on to DNS verification.
            // Others fail here without any lookup.
            if (!containsWhitelistedAgent)
            {
                return false;
            }

            // If DNS verification is enabled, verify authenticity
            if (_whitelistSettings.DnsVerification?.Enabled == true)
            {
                // The address comes from the ambient HTTP context. Outside a request HttpContext
                // is null, so verification then always fails.
                var ipAddress = _httpContextAccessor.HttpContext?.Request?.GetTrustedClientIpString();

                // An address that could not be resolved cannot be verified, so it is never accepted.
                if (!IsUsableAddress(ipAddress))
                {
                    _logger.LogWarning(
                        "Skipping the user agent whitelist for '{UserAgent}': DNS verification is enabled but the caller's address could not be resolved.",
                        Truncate(userAgent));
                    return false;
                }

                try
                {
                    // The address has passed IsUsableAddress, so it is non-blank here.
                    var isVerified = await _dnsVerificationService.VerifyUserAgentAsync(ipAddress!, userAgent, cancellationToken);
                    if (!isVerified)
                    {
                        _logger.LogWarning("DNS verification failed for user agent '{UserAgent}'", userAgent.Substring(0, Math.Min(userAgent.Length, 50)));
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup denies the exemption, so a DNS outage puts
                    // crawlers back under the limits rather than exempting them.
                    _logger.LogError(ex, "Error during DNS verification for user agent '{UserAgent}'", userAgent.Substring(0, Math.Min(userAgent.Length, 50)));
                    // Fail secure - deny access if DNS verification fails
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if a request should be whitelisted from API rate limiting.
        /// </summary>
        /// <param name="endpoint">The endpoint being accessed.</param>
        /// <param name="canonicalIpAddress">The canonical client IP address.</param>
        /// <param name="userAgent">The client user agent.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <returns>True if the request should be whitelisted.</returns>
        public async Task<bool> IsWhitelistedAsync(string endpoint, string? canonicalIpAddress, string? userAgent, CancellationToken cancellationToken = default)
        {
            if (_whitelistSettings is null)
            {
                return false;
            }

            if (IsEndpointWhitelisted(endpoint))
            {
                return true;
            }

            // Unlike the overload above, this verifies against the address the caller passed in,
            // so the user agent and address checks see the same address.
            if (await IsUserAgentWhitelistedAsync(userAgent, canonicalIpAddress, cancellationToken))
            {
                return true;
            }

            // Reached when neither the endpoint nor the user agent matched, or DNS verification
            // rejected the agent. A crawler that fails verification can still pass by address.
            return IsIpAddressWhitelisted(canonicalIpAddress);
        }

        /// <summary>
        /// Check if the user agent is whitelisted, using the caller's already-resolved address for DNS verification.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <param name="canonicalIpAddress">The caller's resolved address.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <returns>True if the user agent is whitelisted.</returns>
        public async Task<bool> IsUserAgentWhitelistedAsync(string userAgent, string? canonicalIpAddress, CancellationToken cancellationToken = default)
        {
            // This runs the name-only match first, so DNS lookups happen only for agents that
            // claim to be an allow-listed crawler.
            if (!IsUserAgentWhitelisted(userAgent))
            {
                return false;
            }

            // Nothing to verify against, so the address-matching branch has nothing to say.
            if (_whitelistSettings?.DnsVerification?.Enabled != true)
            {
                return true;
            }

            // An address that could not be resolved cannot be verified, so it is never accepted.
            if (!IsUsableAddress(canonicalIpAddress))
            {
                _logger.LogWarning(
                    "Skipping the user agent whitelist for '{UserAgent}': DNS verification is enabled but the caller's address could not be resolved.",
                    Truncate(userAgent));
                return false;
            }

            try
            {
                // Not null here because IsUsableAddress rejected null and blank values.
                var isVerified = await _dnsVerificationService.VerifyUserAgentAsync(canonicalIpAddress!, userAgent, cancellationToken);
                if (!isVerified)
                {
                    _logger.LogWarning("DNS verification failed for user agent '{UserAgent}'", Truncate(userAgent));
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions deny the exemption, the same as a failed verification.
                _logger.LogError(ex, "Error during DNS verification for user agent '{UserAgent}'", Truncate(userAgent));
                // Fail secure.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whether an address is one that could have been observed, rather than a stand-in.
        /// </summary>
        /// <param name="ipAddress">The address to check.</param>
        /// <returns>True if the address is present and not the "unknown" fallback.</returns>
        private static bool IsUsableAddress(string? ipAddress)
            => !string.IsNullOrWhiteSpace(ipAddress)
               && !string.Equals(ipAddress, RateLimitIpNormalizer.UnknownIpBucket, StringComparison.Ordinal);

        /// <summary>
        /// Shortens a user agent for logging.
        /// </summary>
        /// <param name="userAgent">The user agent.</param>
        /// <returns>The user agent truncated to 50 characters.</returns>
        private static string Truncate(string? userAgent)
            => string.IsNullOrEmpty(userAgent) ? string.Empty : userAgent.Substring(0, Math.Min(userAgent.Length, 50));

        /// <summary>
        /// Check if the user agent matches a whitelisted user agent, without DNS verification.
        /// </summary>
        /// <param name="userAgent">The user agent to check.</param>
        /// <returns>True if the user agent contains a whitelisted user agent.</returns>
        public bool IsUserAgentWhitelisted(string userAgent)
        {
            if (_whitelistSettings?.UserAgents == null || !_whitelistSettings.UserAgents.Any())
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(userAgent))
            {
                return false;
            }

            var normalizedUserAgent = userAgent.ToLowerInvariant();
            return _whitelistSettings.UserAgents.Any(whitelistAgent =>
            {
                var normalized = whitelistAgent?.ToLowerInvariant() ?? string.Empty;
                return normalizedUserAgent.Contains(normalized);
            });
        }

        /// <summary>
        /// Check if the IP address is whitelisted.
        /// </summary>
        /// <param name="ipAddress">The IP address to check.</param>
        /// <returns>True if the IP address is whitelisted.</returns>
        public bool IsIpAddressWhitelisted(string ipAddress)
        {
            if (_whitelistSettings is null)
            {
                return false;
            }
            // Unresolved addresses never match, even if "unknown" is listed in IpAddresses.
            if (!IsUsableAddress(ipAddress))
            {
                return false;
            }
            if (_whitelistSettings.IpAddresses?.Any() == true &&
                _whitelistSettings.IpAddresses!.Contains(ipAddress, StringComparer.OrdinalIgnoreCase))
            {
                return true;
            }
            
            if (_whitelistSettings.IpRanges?.Any() == true && IsIpInRanges(ipAddress, _whitelistSettings.IpRanges))
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Returns true if the address falls in any CIDR range. Malformed ranges are skipped
        /// instead of failing the whole check.
        /// </summary>
        private static bool IsIpInRanges(string ipAddress, System.Collections.Generic.List<string> ipRanges)
        {
            // An address that does not parse can never be in a range. Callers get false, not an
            // exception.
            if (!IPAddress.TryParse(ipAddress, out var ip))
            {
                return false;
            }

            foreach (var range in ipRanges)
            {
                try
                {
                    if (IsIpInRange(ip, range))
                    {
                        return true;
                    }
                }
                catch
                {
                    // Skip invalid ranges
                    continue;
                }
            }

            return false;
        }

        private static bool IsIpInRange(IPAddress ip, string cidr)
        {
            var parts = cidr.Split('/');
            // An entry without a '/' (a bare address) is never matched here. Put single addresses
            // in IpAddresses instead.
            if (parts.Length != 2)
            {
                return false;
            }

            if (!IPAddress.TryParse(parts[0], out var rangeIp) || !int.TryParse(parts[1], out var prefixLength))
            {
                return false;
            }

            if (ip.AddressFamily != rangeIp.AddressFamily)
            {
                return false;
            }

            var ipBytes = ip.GetAddressBytes();
            var rangeBytes = rangeIp.GetAddressBytes();

            if (ipBytes.Length != rangeBytes.Length)
            {
                return false;
            }

            var byteCount = prefixLength / 8;
            var bitCount = prefixLength % 8;

            // Compare full bytes
            for (int i = 0; i < byteCount; i++)
            {
                // A prefix longer than the address (for example /40 on IPv4) indexes past the end
                // and throws. IsIpInRanges catches that and skips the range.
                if (ipBytes[i] != rangeBytes[i])
                {
                    return false;
                }
            }

            // Compare remaining bits
            if (bitCount > 0 && byteCount < ipBytes.Length)
            {
                // The shift is done as an int and then cast. For bitCount 3: 0xFF << 5 = 0x1FE0,
                // which becomes 0xE0, keeping the top three bits.
                var mask = (byte)(0xFF << (8 - bitCount));
                if ((ipBytes[byteCount] & mask) != (rangeBytes[byteCount] & mask))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
