/*
 * Turns one configured SMTP account into an e-mail provider whose Name is that account's name.
 * Sending is handed to the shared SmtpMailSender.
 */
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>
/// A single named SMTP provider, built from one configured SMTP account.
/// </summary>
public sealed class NamedSmtpEmailProvider : IEmailProvider
{
    private readonly SmtpTransportSettings _settings;

    public NamedSmtpEmailProvider(SmtpAccountOptions account)
    {
        ArgumentNullException.ThrowIfNull(account);
        // Both checks run before any field is set, so an invalid account fails construction.
        ArgumentException.ThrowIfNullOrWhiteSpace(account.Name);

        Name = account.Name;
        // Transport settings are built once here, whereas the options-bound SMTP providers convert
        // on every send.
        _settings = account.ToTransportSettings();
    }

    public string Name { get; }

    public Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
        => SmtpMailSender.SendAsync(_settings, message, cancellationToken);
}
