/*
 * Sends one e-mail through SendGrid over the injected HttpClient, using the API key and sender
 * taken from bound options. A SendGridClient is built per call around that HttpClient. The message
 * carries either plain text or HTML, depending on IsHtml.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Shared.Notifications.Models;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

public sealed class SendGridEmailProvider : IEmailProvider
{
    private readonly HttpClient _httpClient;
    private readonly SendGridOptions _options;

    public SendGridEmailProvider(HttpClient httpClient, IOptions<SendGridOptions> options)
    {
        _httpClient = httpClient;
        _options = options.Value;
    }

    public string Name => "SendGrid";

    public async Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        // Wrapping the injected HttpClient lets the host's handler and timeout setup apply to
        // SendGrid calls.
        var client = new SendGridClient(_httpClient, _options.ApiKey);

        var fromAddress = new EmailAddress(_options.FromEmail, _options.FromName);
        var toAddress = new EmailAddress(message.ToEmail, message.ToName);

        var plainTextContent = message.IsHtml ? null : message.Body;
        var htmlContent = message.IsHtml ? message.Body : null;

        var sendGridMessage = MailHelper.CreateSingleEmail(
            fromAddress,
            toAddress,
            message.Subject,
            plainTextContent,
            htmlContent);

        var response = await client.SendEmailAsync(sendGridMessage, cancellationToken);

        // Example: a 202 Accepted passes. A 400 reads the body and throws "SendGrid returned 400:
        // " followed by that body.
        if ((int)response.StatusCode >= 300)
        {
            var body = await response.Body.ReadAsStringAsync(cancellationToken);
            throw new InvalidOperationException($"SendGrid returned {(int)response.StatusCode}: {body}");
        }
    }
}
