/*
 * Sends e-mail over SMTP with settings bound from LiaraSmtpOptions, which are read once when the
 * provider is built. Each send converts those options to transport settings and passes the message
 * to the shared SmtpMailSender.
 */
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>SMTP provider pointed at a Liara relay. Reads credentials once via <c>IOptions&lt;LiaraSmtpOptions&gt;</c>.</summary>
public sealed class LiaraSmtpEmailProvider : IEmailProvider
{
    private readonly LiaraSmtpOptions _options;

    public LiaraSmtpEmailProvider(IOptions<LiaraSmtpOptions> options)
    {
        _options = options.Value;
    }

    public string Name => "LiaraSmtp";

    /// <summary>
    /// The conversion runs again on every call, because its result is not stored.
    /// </summary>
    public Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
        => SmtpMailSender.SendAsync(_options.ToTransportSettings(), message, cancellationToken);
}
