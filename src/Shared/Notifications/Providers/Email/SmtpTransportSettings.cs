using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>
/// Provider-agnostic SMTP settings consumed by <see cref="SmtpMailSender"/>.
///
/// Providers differ only in which host/credentials they target, so the
/// transport logic can be shared and unit tested independently of
/// <see cref="Microsoft.Extensions.Options.IOptions{TOptions}"/> and DI.
/// </summary>
internal sealed record SmtpTransportSettings(
    string Host,
    int Port,
    bool EnableSsl,
    string Username,
    string Password,
    string FromEmail,
    string FromName,
    bool IgnoreCertificateErrors,
    int TimeoutSeconds,
    int MaxAttempts,
    int RetryDelayMilliseconds);

/// <summary>
/// Maps provider options onto <see cref="SmtpTransportSettings"/>.
/// </summary>
internal static class SmtpTransportSettingsExtensions
{
    /// <summary>
    /// Copies options without validation; range handling such as MaxAttempts below one is left to
    /// SmtpMailSender.
    /// </summary>
    internal static SmtpTransportSettings ToTransportSettings(this SmtpOptionsBase options)
    {
        // Arguments are positional and several are adjacent strings, so a reordering here would
        // silently swap values.
        return new SmtpTransportSettings(
            options.Host,
            options.Port,
            options.EnableSsl,
            options.Username,
            options.Password,
            options.FromEmail,
            options.FromName,
            options.IgnoreCertificateErrors,
            options.TimeoutSeconds,
            options.MaxAttempts,
            options.RetryDelayMilliseconds);
    }
}
