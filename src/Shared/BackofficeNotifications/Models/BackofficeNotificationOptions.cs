/*
 * Binds the back-office section: base URL plus the two shared secrets sent as request headers.
 */
namespace Valmedex.Corelib.Shared.BackofficeNotifications.Models;

public sealed class BackofficeNotificationOptions
{
    public const string SectionName = "Backoffice";

    public string BaseUrl { get; set; } = string.Empty;

    public string FlowTriggerSecret { get; set; } = string.Empty;

    public string DispatchSecret { get; set; } = string.Empty;
}
