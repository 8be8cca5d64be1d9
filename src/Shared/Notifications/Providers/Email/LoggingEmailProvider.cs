/*
 * Stands in for a real e-mail sender by writing one information log entry with the recipient and
 * subject, then finishing with an already completed task.
 */
using Microsoft.Extensions.Logging;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Email;

/// <summary>Provider that only logs e-mails instead of sending them.</summary>
public sealed class LoggingEmailProvider : IEmailProvider
{
    private readonly ILogger<LoggingEmailProvider> _logger;

    public LoggingEmailProvider(ILogger<LoggingEmailProvider> logger)
    {
        _logger = logger;
    }

    public string Name => "Log";

    public Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        // Only the recipient address and subject reach the log; the body, recipient name and
        // IsHtml are dropped.
        _logger.LogInformation("[MOCK EMAIL] -> {ToEmail} | {Subject}", message.ToEmail, message.Subject);
        return Task.CompletedTask;
    }
}
