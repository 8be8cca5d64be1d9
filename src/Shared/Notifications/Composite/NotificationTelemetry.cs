using System.Diagnostics.Metrics;

namespace Valmedex.Corelib.Shared.Notifications.Composite;

/// <summary>
/// Instruments for outbound SMS/email hand-offs, exported as the <c>Valmedex.Corelib.Notifications</c> meter.
///
/// One <see cref="long"/> value is recorded per hand-off, tagged with the provider and the outcome.
/// </summary>
internal static class NotificationTelemetry
{
    /// <summary>The name of the <see cref="System.Diagnostics.Metrics.Meter"/> holding the instruments.</summary>
    public const string MeterName = "Valmedex.Corelib.Notifications";

    /// <summary>
    /// Static and created once per process, so every caller shares the same instruments under this
    /// meter name.
    /// </summary>
    private static readonly Meter Meter = new(MeterName, "1.0.0");

    /// <summary>Number of SMS hand-offs, tags: provider, outcome.</summary>
    public static readonly Counter<long> SmsSends = Meter.CreateCounter<long>(
        "valmedex.sms.sends", unit: "{message}", description: "SMS hand-offs to a provider, by provider and outcome.");

    /// <summary>Number of email hand-offs, tags: provider, outcome.</summary>
    public static readonly Counter<long> EmailSends = Meter.CreateCounter<long>(
        "valmedex.email.sends", unit: "{message}", description: "Email hand-offs to a provider, by provider and outcome.");

    /// <summary>Records one hand-off outcome for the given counter.</summary>
    public static void Record(Counter<long> counter, string provider, bool succeeded)
    {
        // Each call adds exactly one, with the outcome tag fixed to "sent" or "failed", so
        // dashboards see only those two values.
        counter.Add(1, new KeyValuePair<string, object?>("provider", provider),
                        new KeyValuePair<string, object?>("outcome", succeeded ? "sent" : "failed"));
    }

    /// <summary>
    /// Masks a phone number for logs/traces: keeps only the last four characters.
    /// </summary>
    public static string MaskPhoneNumber(string? phoneNumber)
    {
        // Null, empty and whitespace-only input all give the same "***", so logs never show
        // whether a number was given.
        if (string.IsNullOrWhiteSpace(phoneNumber))
            return "***";

        var trimmed = phoneNumber.Trim();
        // Whitespace is trimmed before the length test, so a value of four or fewer characters
        // shows nothing. For example " +15551234 " becomes "***1234".
        return trimmed.Length <= 4 ? "***" : "***" + trimmed[^4..];
    }

    /// <summary>
    /// Masks an email address for logs/traces: keeps only the first character of the local part and the
    /// domain.
    /// </summary>
    public static string MaskEmail(string? email)
    {
        if (string.IsNullOrWhiteSpace(email))
            return "***";

        var at = email.IndexOf('@');
        return at > 0 ? email[..1] + "***" + email[at..] : "***";
    }
}
