namespace Valmedex.Corelib.RateLimit.Contracts;

/// <summary>
/// Integrated-first DNS verification. Host-native DNS is the only implementation.
/// ValmedexCrawlerService uses its .NET 10 resolver directly; no Crawler API is called here.
/// </summary>
public interface IDnsVerificationService
{
    /// <summary>
    /// Verifies PTR/forward-DNS evidence for an already-canonical IP against expected UA hosts.
    /// Resolution failures, timeouts and non-matching DNS return false; only cancellation escapes.
    /// </summary>
    Task<bool> VerifyUserAgentAsync(
                string ipAddress,
                string? userAgent,
                CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs bounded PTR resolution. Invalid input, deadline, SocketError or exception
    /// returns null and keeps the caller on the safe subordinate path.
    /// </summary>
    Task<string?> GetHostnameAsync(string ipAddress, CancellationToken cancellationToken = default);

    /// <summary>
    /// Performs bounded forward DNS and confirms a resolved address for that exact IP.
    /// </summary>
    Task<bool> VerifyHostnameAsync(
                string hostname,
                string originalIpAddress,
                CancellationToken cancellationToken = default);

    /// <summary>
    /// This is the only member that does no DNS work. Both arguments may be null.
    /// </summary>
    bool MatchesExpectedHostnamePattern(string? hostname, string? userAgent);
}
