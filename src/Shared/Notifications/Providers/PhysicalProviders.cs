/*
 * Declares email and SMS providers that expose a Name and send through a plain Task, with no
 * NotificationResult, unlike IEmailSender and ISmsSender.
 */
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications.Providers;

public interface IEmailProvider
{
    string Name { get; }

    Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
}

public interface ISmsProvider
{
    string Name { get; }

    Task SendAsync(SmsMessage message, CancellationToken cancellationToken = default);
}
