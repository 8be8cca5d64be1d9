namespace Valmedex.Corelib.Shared.Notifications.Models;

/// <summary>
/// Represents a simple email message DTO.
/// </summary>
public sealed record EmailMessage(
    string ToEmail,
    string Subject,
    string Body,
    string? ToName = null,
    bool IsHtml = false);
