/*
 * Declares two async calls that each return a bool and take an optional cancellation token: one
 * triggers by slug for a phone number with optional variables, and one runs scheduled work.
 */
namespace Valmedex.Corelib.Shared.BackofficeNotifications.Services;

public interface IBackofficeNotificationClient
{
    Task<bool> TriggerAsync(
        string slug,
        string phoneNumber,
        IReadOnlyDictionary<string, object>? variables = null,
        CancellationToken cancellationToken = default);

    Task<bool> RunScheduledAsync(CancellationToken cancellationToken = default);
}
