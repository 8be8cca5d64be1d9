using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.RateLimit.Configurations;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Models;
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Valmedex.Corelib.RateLimit.Services
{
    /// <summary>
    /// Service for performing DNS verification of user agents to prevent spoofing.
    /// </summary>
    public class DnsVerificationService : IDnsVerificationService
    {
        private readonly IMemoryCache _cache;
        private readonly ILogger<DnsVerificationService> _logger;
        private readonly DnsVerificationSettings? _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="DnsVerificationService"/> class.
        /// </summary>
        /// <param name="cache">The memory cache.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="rateLimitOptions">The rate limit configuration.</param>
        public DnsVerificationService(
            IMemoryCache cache, 
            ILogger<DnsVerificationService> logger,
            IOptions<ApiEndpointRateLimitSettings> rateLimitOptions)
        {
            _cache = cache;
            _logger = logger;
            // Settings are read once, when the service is constructed. Changes to the options
            // afterwards are not seen here.
            _settings = rateLimitOptions.Value?.Whitelist?.DnsVerification;
        }

        /// <summary>
        /// Verifies if a user agent request from an IP address is legitimate using DNS verification.
        /// </summary>
        /// <param name="ipAddress">The client IP address.</param>
        /// <param name="userAgent">The client user agent.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if the user agent is verified as legitimate.</returns>
        public async Task<bool> VerifyUserAgentAsync(string ipAddress, string userAgent, 
            CancellationToken cancellationToken = default)
        {
            if (_settings?.Enabled != true)
            {
                _logger.LogDebug("DNS verification is disabled");
                // With verification disabled, every caller counts as verified. The whitelist
                // service only calls this when verification is enabled.
                return true; // Return true when disabled as we're not blocking specifically
            }

            if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(userAgent))
            {
                _logger.LogWarning("Invalid parameters for DNS verification: HasIpAddress={HasIpAddress}, UserAgent={UserAgent}", 
                    !string.IsNullOrWhiteSpace(ipAddress), userAgent?.Substring(0, Math.Min(userAgent.Length, 50)));
                return false;
            }

            // The key includes the full lowercased user agent. Each distinct agent string from one
            // address gets its own cache entry, and each entry may need a lookup.
            var cacheKey = $"dns_verification_{ipAddress}_{userAgent.ToLowerInvariant()}";
            
            // Check cache first
            if (_cache.TryGetValue(cacheKey, out DnsVerificationResult? cachedResult) && cachedResult != null)
            {
                _logger.LogDebug("DNS verification result from cache: {IsVerified}", cachedResult.IsVerified);
                return cachedResult.IsVerified;
            }

            try
            {
                // Perform DNS verification with timeout
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(TimeSpan.FromMilliseconds(_settings?.TimeoutMilliseconds ?? 5000));

                var hostname = await GetHostnameAsync(ipAddress, cts.Token);
                // No reverse name means the caller cannot be verified. This is cached as a
                // failure.
                if (string.IsNullOrEmpty(hostname))
                {
                    var failureResult = DnsVerificationResult.Failure("Reverse DNS lookup failed");
                    CacheResult(cacheKey, failureResult);
                    return false;
                }

                // Check if hostname matches expected pattern for the user agent
                if (!MatchesExpectedHostnamePattern(hostname, userAgent))
                {
                    var failureResult = DnsVerificationResult.Failure($"Hostname '{hostname}' does not match expected pattern for user agent");
                    CacheResult(cacheKey, failureResult);
                    return false;
                }

                // Perform forward DNS verification if enabled
                if (_settings?.EnableForwardVerification == true)
                {
                    var forwardVerified = await VerifyHostnameAsync(hostname, ipAddress, cts.Token);
                    if (!forwardVerified)
                    {
                        var failureResult = DnsVerificationResult.Failure($"Forward DNS verification failed for hostname '{hostname}'");
                        CacheResult(cacheKey, failureResult);
                        return false;
                    }
                }

                var successResult = DnsVerificationResult.Success(hostname);
                CacheResult(cacheKey, successResult);
                
                _logger.LogInformation("DNS verification successful for UserAgent={UserAgent}, Hostname={Hostname}", 
                    userAgent.Substring(0, Math.Min(userAgent.Length, 50)), hostname);
                
                return true;
            }
            catch (OperationCanceledException)
            {
                _logger.LogWarning("DNS verification timeout for UserAgent={UserAgent}", 
                    userAgent.Substring(0, Math.Min(userAgent.Length, 50)));
                var timeoutResult = DnsVerificationResult.Failure("DNS verification timeout");
                CacheResult(cacheKey, timeoutResult);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DNS verification error for UserAgent={UserAgent}", 
                    userAgent.Substring(0, Math.Min(userAgent.Length, 50)));
                var errorResult = DnsVerificationResult.Failure($"DNS verification error: {ex.Message}");
                CacheResult(cacheKey, errorResult);
                return false;
            }
        }

        /// <summary>
        /// Performs reverse DNS lookup on an IP address to get the hostname.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The hostname or null if lookup fails.</returns>
        public async Task<string?> GetHostnameAsync(string ipAddress, CancellationToken cancellationToken = default)
        {
            if (!IPAddress.TryParse(ipAddress, out var parsedAddress))
            {
                _logger.LogWarning("Invalid IP address format for DNS verification");
                return null;
            }

            try
            {
                // This overload takes no cancellation token, so the wait for it is what the timeout
                // cuts short.
                var hostEntry = await Dns.GetHostEntryAsync(parsedAddress).WaitAsync(cancellationToken);
                // The name is lowercased so the domain suffix checks below ignore case.
                return hostEntry.HostName?.ToLowerInvariant();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Reverse DNS lookup failed");
                return null;
            }
        }

        /// <summary>
        /// Performs forward DNS lookup to check if hostname resolves to the supplied address.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="originalIpAddress">The caller's resolved address.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>True if the hostname resolves back to the original IP.</returns>
        public async Task<bool> VerifyHostnameAsync(string hostname, string originalIpAddress, CancellationToken cancellationToken = default)
        {
            try
            {
                var hostEntry = await Dns.GetHostEntryAsync(hostname, cancellationToken);
                // Addresses are compared as text from IPAddress.ToString(). The caller's address
                // must be in that same canonical form, or a genuine match is missed.
                var resolvedIps = hostEntry.AddressList.Select(addr => addr.ToString()).ToHashSet();
                
                var isVerified = resolvedIps.Contains(originalIpAddress);
                
                if (isVerified)
                {
                    _logger.LogDebug("Forward DNS verification successful: {Hostname} resolves to the caller's address", hostname);
                }
                else
                {
                    _logger.LogDebug("Forward DNS verification failed: {Hostname} resolves to [{ResolvedIps}], not to the caller's address", 
                        hostname, string.Join(", ", resolvedIps));
                }
                
                return isVerified;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Forward DNS lookup failed for hostname: {Hostname}", hostname);
                return false;
            }
        }

        /// <summary>
        /// Checks if a hostname matches the expected pattern for a user agent.
        /// </summary>
        /// <param name="hostname">The hostname from reverse DNS.</param>
        /// <param name="userAgent">The user agent to match against.</param>
        /// <returns>True if the hostname matches the expected pattern.</returns>
        public bool MatchesExpectedHostnamePattern(string hostname, string userAgent)
        {
            if (string.IsNullOrWhiteSpace(hostname) || string.IsNullOrWhiteSpace(userAgent))
            {
                return false;
            }

            var normalizedUserAgent = userAgent.ToLowerInvariant();
            var normalizedHostname = hostname.ToLowerInvariant();

            // Check configured mappings first
            foreach (var (userAgentKey, hostnamePattern) in _settings?.UserAgentDnsMapping ?? new System.Collections.Generic.Dictionary<string, string>())
            {
                if (normalizedUserAgent.Contains(userAgentKey.ToLowerInvariant()))
                {
                    // Convert wildcard pattern to regex
                    if (hostnamePattern.Contains('*'))
                    {
                        // The pattern is escaped first, so only '*' acts as a wildcard, and it
                        // matches across dots. "*.example.com" accepts "a.b.example.com" but not
                        // "example.com".
                        var regexPattern = "^" + Regex.Escape(hostnamePattern).Replace("\\*", ".*") + "$";
                        if (Regex.IsMatch(normalizedHostname, regexPattern, RegexOptions.IgnoreCase))
                        {
                            _logger.LogDebug("Hostname '{Hostname}' matches pattern '{Pattern}' for user agent containing '{UserAgentKey}'", 
                                hostname, hostnamePattern, userAgentKey);
                            return true;
                        }
                    }
                    else if (normalizedHostname.Equals(hostnamePattern.ToLowerInvariant()))
                    {
                        _logger.LogDebug("Hostname '{Hostname}' exactly matches '{Pattern}' for user agent containing '{UserAgentKey}'", 
                            hostname, hostnamePattern, userAgentKey);
                        return true;
                    }
                }
            }

            // Common patterns for major search engines and bots
            var commonPatterns = new System.Collections.Generic.Dictionary<string, string[]>
            {
                ["googlebot"] = new[] { "googlebot.com", "google.com" },
                ["bingbot"] = new[] { "search.msn.com" },
                ["slurp"] = new[] { "crawl.yahoo.net" },
                ["facebookexternalhit"] = new[] { "facebook.com" },
                ["twitterbot"] = new[] { "twitter.com" },
                ["linkedinbot"] = new[] { "linkedin.com" },
                ["applebot"] = new[] { "apple.com" },
                ["amazonbot"] = new[] { "amazon.com" }
            };

            foreach (var (agentKey, expectedDomains) in commonPatterns)
            {
                if (normalizedUserAgent.Contains(agentKey))
                {
                    foreach (var expectedDomain in expectedDomains)
                    {
                        // The leading dot requires a whole-label suffix. "evilgooglebot.com"
                        // fails, while "crawl.googlebot.com" and "googlebot.com" pass.
                        if (normalizedHostname.EndsWith($".{expectedDomain}") || normalizedHostname.Equals(expectedDomain))
                        {
                            _logger.LogDebug("Hostname '{Hostname}' matches common pattern for '{UserAgentKey}'", 
                                hostname, agentKey);
                            return true;
                        }
                    }
                }
            }

            _logger.LogDebug("Hostname '{Hostname}' does not match any expected patterns for user agent", hostname);
            return false;
        }

        private void CacheResult(string cacheKey, DnsVerificationResult result)
        {
            var cacheOptions = new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(_settings?.CacheExpirationMinutes ?? 60),
                Priority = CacheItemPriority.Low
            };
            
            _cache.Set(cacheKey, result, cacheOptions);
            _logger.LogDebug("Cached DNS verification result for key: {CacheKey}", cacheKey);
        }
    }
}
