/*
 * Declares email and SMS senders whose SendAsync calls take an optional cancellation token and
 * return a NotificationResult.
 */
using Valmedex.Corelib.Shared.Notifications.Models;

namespace Valmedex.Corelib.Shared.Notifications;

public interface IEmailSender
{
    Task<NotificationResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
}

public interface ISmsSender
{
    Task<NotificationResult> SendAsync(SmsMessage message, CancellationToken cancellationToken = default);
}
