/*
 * Decides from one header whether a request may reach an [Internal] endpoint. A header value equal
 * to the configured SharedSecret allows it. Failing that, the header's mere presence allows it
 * when AllowLegacyHeaderPresence is set, and a warning is logged the first time. Anything else is
 * denied.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Valmedex.Corelib.Security.InternalAccess;

/// <inheritdoc cref="IInternalAccessEvaluator" />
public sealed class InternalAccessEvaluator : IInternalAccessEvaluator
{
    private readonly IOptionsMonitor<InternalAccessOptions> _options;
    private readonly ILogger<InternalAccessEvaluator> _logger;
    /// <summary>
    /// Stays 0 until the first legacy admission, then 1, so the warning is written once per
    /// evaluator instance.
    /// </summary>
    private int _legacyAdmissionLogged;

    public InternalAccessEvaluator(
        IOptionsMonitor<InternalAccessOptions> options,
        ILogger<InternalAccessEvaluator> logger)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public InternalAccessDecision Evaluate(HttpRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var current = _options.CurrentValue;
        // A blank configured name falls back to the same default the options class uses.
        var header = string.IsNullOrWhiteSpace(current.HeaderName)
            ? "front-forwarded-for"
            : current.HeaderName;

        var headerPresent = request.Headers.TryGetValue(header, out var supplied);

        // An empty SharedSecret disables this path. Repeated header values are joined by commas
        // when converted to a string, so a repeated header cannot match.
        if (!string.IsNullOrEmpty(current.SharedSecret) && headerPresent &&
            Matches(current.SharedSecret, supplied))
        {
            return InternalAccessDecision.AllowedBySharedSecret();
        }

        // Also reached when a secret is configured and the header is present but holds the wrong
        // value.
        if (current.AllowLegacyHeaderPresence && headerPresent)
        {
            WarnOnceAboutLegacyAdmission(header);
            return InternalAccessDecision.AllowedByLegacyHeaderPresence();
        }

        return InternalAccessDecision.Denied();
    }

    /// <summary>
    /// 旧方式での素通しが初めて発生したときに、一度だけ警告を残す。
    /// </summary>
    private void WarnOnceAboutLegacyAdmission(string headerName)
    {
        // Exchange returns the previous value, so among concurrent callers only the first sees 0
        // and logs.
        if (Interlocked.Exchange(ref _legacyAdmissionLogged, 1) != 0)
        {
            return;
        }

        _logger.LogWarning(
            "An [Internal] endpoint admitted a request because the {HeaderName} header was present, not because it carried a secret. " +
            "Any caller who can reach this endpoint can do the same. " +
            "Set {SecretConfigurationKey}, then set {LegacyConfigurationKey} to false.",
            headerName,
            "SecuritySettings:InternalAccess:SharedSecret",
            "SecuritySettings:InternalAccess:AllowLegacyHeaderPresence");
    }

    private static bool Matches(string expected, string supplied)
    {
        if (string.IsNullOrEmpty(supplied))
        {
            return false;
        }

        var expectedBytes = Encoding.UTF8.GetBytes(expected);
        var suppliedBytes = Encoding.UTF8.GetBytes(supplied);

        // Different lengths return false; for equal lengths, the time taken does not depend on
        // where the bytes differ.
        return CryptographicOperations.FixedTimeEquals(expectedBytes, suppliedBytes);
    }
}
