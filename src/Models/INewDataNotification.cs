/*
 * Notification contract made of plain strings plus a long EntityId and a SubmitDate, classified by
 * the NotificationImportance and NotificationType enums.
 */
using Valmedex.Corelib.Enums;

namespace Valmedex.Corelib.Models;

public interface INewDataNotification
{
    long EntityId { get; set; }

    string Title { get; set; }

    string Link { get; set; }

    string Description { get; set; }

    string Content { get; set; }

    string Button { get; set; }

    string Picture { get; set; }

    string Icon { get; set; }

    DateTime SubmitDate { get; set; }

    NotificationImportance ImportanceLevel { get; set; }

    NotificationType Type { get; set; }
}
