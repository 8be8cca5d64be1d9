namespace Valmedex.Corelib.Shared.Notifications.Models;

/// <summary>
/// Represents an SMS message DTO.
/// </summary>
public sealed record SmsMessage(
    string PhoneNumber,
    string Message);
