namespace Valmedex.Corelib.Shared.Notifications.Models;

/// <summary>
/// Outcome of one send: whether a provider delivered it, and each provider tried, in order.
/// </summary>
public sealed record NotificationResult(bool Succeeded, IReadOnlyList<ProviderDeliveryResult> Attempts);
