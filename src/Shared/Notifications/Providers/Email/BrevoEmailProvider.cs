/*
 * Sends one e-mail through Brevo's transactional API, building a new API client from the bound
 * options on every call. The configured sender name and address become the From, and the single
 * recipient comes from the message. Cancellation is checked once, before the client is built.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Models;
using brevo_csharp.Api;
using brevo_csharp.Model;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

public sealed class BrevoEmailProvider : IEmailProvider
{
    private readonly BrevoOptions _options;

    public BrevoEmailProvider(IOptions<BrevoOptions> options)
    {
        _options = options.Value;
    }

    public string Name => "Brevo";

    public async Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Each send gets its own configuration, carrying the configured timeout and the API key
        // under the "api-key" key name.
        var client = new TransactionalEmailsApi(new brevo_csharp.Client.Configuration
        {
            Timeout = _options.TimeoutMilliseconds,
            ApiKey =
            {
                ["api-key"] = _options.ApiKey
            }

        });

        var sender = new SendSmtpEmailSender(_options.FromName, _options.FromEmail);
        var toList = new List<SendSmtpEmailTo>
        {
            new SendSmtpEmailTo(message.ToEmail, message.ToName)
        };
        // Exactly one of htmlContent and textContent is filled, chosen by IsHtml; the other is
        // left null.
        var emailBody = new SendSmtpEmail(
            sender,
            toList,
            htmlContent: message.IsHtml ? message.Body : null,
            textContent: message.IsHtml ? null : message.Body,
            subject: message.Subject
        );
        await client.SendTransacEmailAsync(emailBody);
    }
}
