using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>
/// Generic SMTP provider that can target any relay.
/// Reads credentials once via <c>IOptions&lt;SmtpOptions&gt;</c>.
/// </summary>
public sealed class SmtpEmailProvider : IEmailProvider
{
    private readonly SmtpOptions _options;

    public SmtpEmailProvider(IOptions<SmtpOptions> options)
    {
        _options = options.Value;
    }

    public string Name => "Smtp";

    /// <summary>
    /// The options are converted to transport settings on every send, so this provider follows the
    /// same SMTP path as the others.
    /// </summary>
    public Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
        => SmtpMailSender.SendAsync(_options.ToTransportSettings(), message, cancellationToken);
}
