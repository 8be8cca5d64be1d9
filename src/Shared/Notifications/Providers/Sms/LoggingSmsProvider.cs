/*
 * Stands in for a real SMS sender by logging the phone number and the full message text at
 * information level, then returning a completed task.
 */
using Microsoft.Extensions.Logging;
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers.Sms;

/// <summary>Provider that only logs messages instead of sending them.</summary>
public sealed class LoggingSmsProvider : ISmsProvider
{
    private readonly ILogger<LoggingSmsProvider> _logger;

    public LoggingSmsProvider(ILogger<LoggingSmsProvider> logger)
    {
        _logger = logger;
    }

    public string Name => "Log";

    public Task SendAsync(SmsMessage message, CancellationToken cancellationToken = default)
    {
        // Unlike the e-mail logging provider, this entry includes the whole message body.
        _logger.LogInformation("[MOCK SMS] -> {PhoneNumber}: {Message}", message.PhoneNumber, message.Message);
        return Task.CompletedTask;
    }
}
